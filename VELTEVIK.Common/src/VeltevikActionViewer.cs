/*
 * Presents one queued action as a set of configuration pages: a property page of read-only action
 * fields and seven list pages, one each for the planned, successful, skipped, warned, failed and
 * repeat record collections, plus one for the action's parameters. GetAllConfigControls gets every
 * page through GetConfigControl and GetListControl. Each of those builds its control on first
 * request and caches it in a field, so later calls return the same control, filled from the data
 * as it stood at first build. The record lists pass each selected item's VeltevikParam to the
 * context-menu builders, whose click handlers hand the parameters to the service proxy's
 * START_Process with the action's ProcessId and ActionStartTypes.Single.
 */
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Read-only view of one queued VeltevikAction, shown as a details page plus one list page per
    /// record category and one for parameters. The context menus on the record lists send records
    /// back to the server as manual starts of the same process.
    /// </summary>
    public class VeltevikActionViewer : IVeltevikConfigurable<VeltevikActionViewer>
    {
        #region Properties

        /// <summary>
        /// The wrapped action; the constructor ensures it is non-null, and every property, page
        /// title and list row reads from it.
        /// </summary>
        private VeltevikAction Action;

        #endregion Properties

        #region Configuration

        /// <summary>
        /// Each page field below stays null until its page is first requested, then holds the built
        /// control for the life of this viewer.
        /// </summary>
        private DefaultPropertyControl<VeltevikActionViewer> ConfigDialog;
        private SimpleListView<VeltevikActionViewer> PlannedDialog;
        private SimpleListView<VeltevikActionViewer> SuccessfullDialog;
        private SimpleListView<VeltevikActionViewer> SkippedDialog;
        private SimpleListView<VeltevikActionViewer> WarnedDialog;
        private SimpleListView<VeltevikActionViewer> FailedDialog;
        private SimpleListView<VeltevikActionViewer> RepeatDialog;
        private SimpleListView<VeltevikActionViewer> ParamDialog;

        #endregion Configuration

        /// <summary>
        /// Used only by the menu click handlers; it is not checked for null here, so a null client
        /// fails only when a start is clicked.
        /// </summary>
        private IScsServiceClient<IGarriVio> ServiceClient;

        /// <summary>
        /// Returns German text when the current culture name starts with "de" (for example "de-DE"
        /// or "de-AT") and English otherwise; a key not matched in the chosen switch falls through
        /// to GlobalLocalizedStrings. The numeric prefixes fit between the fixed names "1. ID", "4.
        /// Status" and "5. Server", so sorting by display name gives the order 1 to 8.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            if (CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "CAT_Action": return "Aktion";
                    case "Process": return "2. Prozess";
                    case "Type": return "3. Typ";
                    case "CreatedDate": return "6. Erstellt am";
                    case "ExecuteDate": return "7. Geplante Ausführung";
                    case "FinishDate": return "8. Abschluss";
                    case "Dialog": return "Die einzelnen Listen zeigen die jeweiligen Quelldatensätze. Mit dem Kontextmenü kann eine Einzelübertragung gestartet werden, um z.B. einen fehlgeschlagenen Datensatz manuell zu wiederholen.";
                    case "Planned": return "Geplante: ";
                    case "RecordType": return "Typ";
                    case "Value": return "Wert";
                    case "Successfull": return "Erfolgreiche: ";
                    case "Skipped": return "Übersprungen: ";
                    case "Warned": return "Warnung: ";
                    case "Failed": return "Fehlgeschlagen: ";
                    case "Repeat": return "Wiederholen: ";
                }
            }
            else
            {
                switch (Key)
                {
                    case "CAT_Action": return "Action";
                    case "Process": return "2. Process";
                    case "Type": return "3. Type";
                    case "CreatedDate": return "6. Created date";
                    case "ExecuteDate": return "7. Execute date";
                    case "FinishDate": return "8. Finish date";
                    case "Dialog": return "The individual lists show the respective source data records. With the context menu, a single transmission can be started, e.g. Manually retry a failed record.";
                    case "Planned": return "Planned: ";
                    case "RecordType": return "Type";
                    case "Value": return "Value";
                    case "Successfull": return "Successfull: ";
                    case "Skipped": return "Skipped: ";
                    case "Warned": return "Warned: ";
                    case "Failed": return "Failed: ";
                    case "Repeat": return "Repeat: ";
                }
            }
            // Reached for any key neither switch handles, such as "MENU_StartAdhoc" or
            // "CONF_Queue" when they are requested through this method.
            return GlobalLocalizedStrings.Localize(Key);
        }

        #region Init

        public VeltevikActionViewer(VeltevikAction _Action, IScsServiceClient<IGarriVio> serviceClient)
        {
            Action = _Action;
            // A null action is replaced by an empty VeltevikAction so that the property getters and
            // list builders never dereference null.
            if (Action == null) Action = new VELTEVIK.Types.VeltevikAction();
            ServiceClient = serviceClient;
            // DialogInfo is set once here, in the culture that is current at construction; a later
            // culture change does not update it.
            DialogInfo = GetLocalizedString("Dialog");
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// The empty setter discards any assigned value, so ID stays equal to the action's ID
        /// whatever the grid writes.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID { get { return Action.ID; } set { } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikActionViewer), "Process")]
        [ReadOnly(true)]
        public string ProcessName { get { return Action.ProcessName; } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikActionViewer), "Type")]
        [ReadOnly(true)]
        public string StartTypeName { get { return Action.StartTypeName; } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [DisplayName("4. Status")]
        [ReadOnly(true)]
        public string StatusName { get { return Action.StatusName; } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [DisplayName("5. Server")]
        [ReadOnly(true)]
        public string Server { get { return Action.ServerName; } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikActionViewer), "CreatedDate")]
        [ReadOnly(true)]
        public DateTime CreatedDate { get { return Action.CreatedDate; } }

        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikActionViewer), "ExecuteDate")]
        [ReadOnly(true)]
        public DateTime ExecuteDate { get { return Action.ExecuteDate; } }

        /// <summary>
        /// Passed through as nullable, so the grid shows an empty value whenever the action's
        /// FinishDate is null.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikActionViewer), "FinishDate")]
        [ReadOnly(true)]
        public DateTime? FinishDate { get { return Action.FinishDate; } }

        #endregion Properties

        #region Config

        /// <summary>
        /// Haupt-Objektdialog
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikActionViewer>> GetAllConfigControls()
        {
            // The details page comes first and the parameter page last; because every entry comes
            // from a cached getter, calling this twice returns the same control instances.
            return new List<IVeltevikConfigControl<VeltevikActionViewer>>()
            {
                GetConfigControl(),
                GetListControl("Planned"),
                GetListControl("Successfull"),
                GetListControl("Skipped"),
                GetListControl("Warned"),
                GetListControl("Failed"),
                GetListControl("Repeat"),
                GetListControl("Param"),
            };
        }

        public IVeltevikConfigControl<VeltevikActionViewer> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultPropertyControl<VeltevikActionViewer>(this);
                // The page title is the fixed word "Details" and is not passed through
                // GetLocalizedString.
                ConfigDialog.DisplayName = "Details";
            }
            return ConfigDialog;
        }

        /// <summary>
        /// Param is stored on both the menu and its single item; Start_AdHoc_Click reads the item's
        /// Tag and casts it to VeltevikParam, so any other type fails only when the item is
        /// clicked.
        /// </summary>
        public ContextMenu GetContextMenu(object Param)
        {
            return new ContextMenu()
            {
                Tag = Param,
                MenuItems =
                    {
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAdhoc"), Start_AdHoc_Click) { Tag = Param },
                    }
            };
        }
        /// <summary>
        /// Used only by the Repeat list. The other lists send their VeltevikParam as it is, without
        /// stripping the name.
        /// </summary>
        public ContextMenu GetContextMenuRepeat(object Param)
        {
            ContextMenu ContextMenu = new ContextMenu();

            // Keeps the text before the first '|': a name "Customer|2" becomes "Customer", and a
            // name with no '|' is kept whole. The Value is passed on as the same object, and a
            // Param that is not a VeltevikParam throws InvalidCastException here.
            VeltevikParam p = new VeltevikParam(((VeltevikParam)Param).Name.Split('|')[0], ((VeltevikParam)Param).Value);
            ContextMenu.Tag = p;

            ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAdhoc"), Start_AdHoc_Click) { Tag = p });

            return ContextMenu;
        }

        public ContextMenu GetMultiContextMenu(List<object> ParamList)
        {
            return new ContextMenu()
            {
                Tag = ParamList,
                MenuItems =
                    {
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAdhoc"), Start_AdHocMulti_Click) { Tag = ParamList },
                    }
            };
        }

        /// <summary>
        /// Builds a new list of stripped copies, so the VeltevikParam objects shown in the Repeat list
        /// keep their full "name|suffix" names.
        /// </summary>
        public ContextMenu GetMultiContextMenuRepeat(List<object> ParamList)
        {
            ContextMenu ContextMenu = new ContextMenu();

            List<object> plist = new List<object>();
            // Each entry is cast to VeltevikParam, so anything else in the selection throws
            // InvalidCastException here, before the menu is built.
            foreach (VeltevikParam p in ParamList)
            {
                string[] parts = p.Name.Split('|');
                // Same stripping as the single case: "Order|1" and "Order|2" both become "Order",
                // each keeping its own Value.
                plist.Add(new VeltevikParam(parts[0], p.Value));
            }
            ContextMenu.Tag = plist;

            ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAdhoc"), Start_AdHocMulti_Click) { Tag = plist });

            return ContextMenu;
        }

        /// <summary>
        /// Starts the process for exactly one record, synchronously on the thread that raised the
        /// click, so the handler waits for START_Process to return.
        /// </summary>
        private void Start_AdHoc_Click(object sender, EventArgs e)
        {
            VeltevikParam p = (VeltevikParam)((MenuItem)sender).Tag;
            List<VeltevikParam> StartList = new List<VeltevikParam>() { p };

            // For an action created empty by the constructor, ProcessId holds its default value
            // and that is what is sent.
            ServiceClient.ServiceProxy.START_Process(Action.ProcessId, ActionStartTypes.Single, StartList, null); //and finally, trigger request
        }

        private void Start_AdHocMulti_Click(object sender, EventArgs e)
        {
            // The Tag is the List<object> placed there by GetMultiContextMenu or
            // GetMultiContextMenuRepeat.
            List<object> List = (List<object>)((MenuItem)sender).Tag;

            List<VeltevikParam> StartList = new List<VeltevikParam>();
            // Each entry is cast on the calling thread, so a non-VeltevikParam entry throws here,
            // before any request is sent.
            List.ForEach(p =>
            {
                StartList.Add((VeltevikParam)p);
            });

            // The returned Task is discarded, so the click returns at once and neither the outcome
            // nor any exception from START_Process reaches this handler.
            Task.Factory.StartNew(() =>
            {
                ServiceClient.ServiceProxy.START_Process(Action.ProcessId, ActionStartTypes.Single, StartList, null); //and finally, trigger request
            });
        }

        /// <summary>
        /// Maps a fixed key ("Planned", "Successfull", "Skipped", "Warned", "Failed", "Repeat" or
        /// "Param") to its page, building it once; records added to the action after that first
        /// build do not appear on the cached page.
        /// </summary>
        public IVeltevikConfigControl<VeltevikActionViewer> GetListControl(string ContentType)
        {
            if (ContentType == "Planned")
            {
                #region Planned

                if (PlannedDialog == null)
                {
                    PlannedDialog = new SimpleListView<VeltevikActionViewer>();
                    // The title carries the record count at build time: with 12 planned records it
                    // reads "Planned: 12", or "Geplante: 12" under a German culture.
                    PlannedDialog.DisplayName = GetLocalizedString("Planned") + Action.PlannedRecordIds.Count.ToString();

                    // Every record page has the same two columns, the record name and its value as
                    // text, each 150 pixels wide.
                    PlannedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    PlannedDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    // Each item's Tag holds its VeltevikParam. SimpleListView passes it to these
                    // delegates, so the context menu knows which record or records were selected.
                    PlannedDialog.GetContexMenuDelegate = GetContextMenu;
                    PlannedDialog.GetMultiContexMenuDelegate = GetMultiContextMenu;
                    // One row per record, in list order: the name in the first column, the value
                    // converted by ToVeltevikString in the second, and the record itself as the
                    // row's Tag.
                    Action.PlannedRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        PlannedDialog.DataListView.Items.Add(i);
                    });
                }
                return PlannedDialog;

                #endregion Planned
            }
            // Same layout and menus as the planned page, filled from SuccessfullRecordIds.
            if (ContentType == "Successfull")
            {
                #region Successfull

                if (SuccessfullDialog == null)
                {
                    SuccessfullDialog = new SimpleListView<VeltevikActionViewer>();
                    SuccessfullDialog.DisplayName = GetLocalizedString("Successfull") + Action.SuccessfullRecordIds.Count.ToString();

                    SuccessfullDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    SuccessfullDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    SuccessfullDialog.GetContexMenuDelegate = GetContextMenu;
                    SuccessfullDialog.GetMultiContexMenuDelegate = GetMultiContextMenu;
                    Action.SuccessfullRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        SuccessfullDialog.DataListView.Items.Add(i);
                    });
                }
                return SuccessfullDialog;

                #endregion Successfull
            }
            // Same layout and menus, filled from SkippedRecordIds.
            if (ContentType == "Skipped")
            {
                #region Skipped

                if (SkippedDialog == null)
                {
                    SkippedDialog = new SimpleListView<VeltevikActionViewer>();
                    SkippedDialog.DisplayName = GetLocalizedString("Skipped") + Action.SkippedRecordIds.Count.ToString();

                    SkippedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    SkippedDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    SkippedDialog.GetContexMenuDelegate = GetContextMenu;
                    SkippedDialog.GetMultiContexMenuDelegate = GetMultiContextMenu;
                    Action.SkippedRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        SkippedDialog.DataListView.Items.Add(i);
                    });
                }
                return SkippedDialog;

                #endregion Skipped
            }
            // Same layout and menus, filled from WarnedRecordIds.
            if (ContentType == "Warned")
            {
                #region Warned

                if (WarnedDialog == null)
                {
                    WarnedDialog = new SimpleListView<VeltevikActionViewer>();
                    WarnedDialog.DisplayName = GetLocalizedString("Warned") + Action.WarnedRecordIds.Count.ToString();

                    WarnedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    WarnedDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    WarnedDialog.GetContexMenuDelegate = GetContextMenu;
                    WarnedDialog.GetMultiContexMenuDelegate = GetMultiContextMenu;
                    Action.WarnedRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        WarnedDialog.DataListView.Items.Add(i);
                    });
                }
                return WarnedDialog;

                #endregion Warned
            }
            // Same layout and menus, filled from FailedRecordIds; starting a record from here
            // sends it unchanged as a single start.
            if (ContentType == "Failed")
            {
                #region Failed

                if (FailedDialog == null)
                {
                    FailedDialog = new SimpleListView<VeltevikActionViewer>();
                    FailedDialog.DisplayName = GetLocalizedString("Failed") + Action.FailedRecordIds.Count.ToString();

                    FailedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    FailedDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    FailedDialog.GetContexMenuDelegate = GetContextMenu;
                    FailedDialog.GetMultiContexMenuDelegate = GetMultiContextMenu;
                    Action.FailedRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        FailedDialog.DataListView.Items.Add(i);
                    });
                }
                return FailedDialog;

                #endregion Failed
            }
            // Built like the other record pages, but its menus strip the '|' suffix from each name
            // before sending.
            if (ContentType == "Repeat")
            {
                #region Repeat

                if (RepeatDialog == null)
                {
                    RepeatDialog = new SimpleListView<VeltevikActionViewer>();
                    RepeatDialog.DisplayName = GetLocalizedString("Repeat") + Action.RepeatRecordIds.Count.ToString();

                    RepeatDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"), 150);
                    RepeatDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    // Only this page uses the Repeat builders; the rows still hold the unstripped
                    // records as their Tags.
                    RepeatDialog.GetContexMenuDelegate = GetContextMenuRepeat;
                    RepeatDialog.GetMultiContexMenuDelegate = GetMultiContextMenuRepeat;
                    Action.RepeatRecordIds.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.Tag = p;
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        RepeatDialog.DataListView.Items.Add(i);
                    });
                }
                return RepeatDialog;

                #endregion Repeat
            }
            // The parameter page has no context-menu delegates and sets no row Tags, so no start
            // can be triggered from it.
            if (ContentType == "Param")
            {
                #region Param

                if (ParamDialog == null)
                {
                    ParamDialog = new SimpleListView<VeltevikActionViewer>();
                    // Unlike the record pages, the title prefix "Parameter: " and the column
                    // header "Name" are fixed text, not looked up through GetLocalizedString.
                    ParamDialog.DisplayName = "Parameter: " + Action.Params.Count.ToString();

                    ParamDialog.DataListView.Columns.Add("Name", 150);
                    ParamDialog.DataListView.Columns.Add(GetLocalizedString("Value"), 150);

                    Action.Params.ForEach(p =>
                    {
                        ListViewItem i = new ListViewItem(p.Name);
                        i.SubItems.Add(p.Value.ToVeltevikString());
                        ParamDialog.DataListView.Items.Add(i);
                    });
                }
                return ParamDialog;

                #endregion Param
            }
            // Any other key, including a different spelling or casing, yields null;
            // GetAllConfigControls passes only the seven handled keys.
            return null;
        }

        #endregion Config

        #region IVeltevikConfigurable Members

        /// <summary>
        /// Nothing in this class sets HasChanged, so it keeps whatever value its owner assigns,
        /// false by default.
        /// </summary>
        [Browsable(false)]
        public bool HasChanged { get; set; }

        [Browsable(false)]
        public string Name { get { return GetLocalizedString("CAT_Action"); } set { } }

        [Browsable(false)]
        public string AdapterName { get { return ""; } }

        /// <summary>
        /// XmlIgnore keeps this text out of XML serialization of the viewer.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Returns this same instance, so a "copy" shares the action, the service client and every
        /// cached page with the original.
        /// </summary>
        public VeltevikActionViewer Copy()
        {
            return this;
        }

        public override string ToString()
        {
            // Joins the localized "CONF_Queue" text and the process name with " - "; with an empty
            // action the process name part is whatever the empty action's ProcessName holds.
            return GlobalLocalizedStrings.Localize("CONF_Queue") + " - " + ProcessName;
        }

        #endregion IVeltevikConfigurable Members
    }
}
