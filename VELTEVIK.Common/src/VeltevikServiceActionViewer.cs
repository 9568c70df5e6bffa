/*
 * Wraps one queued VeltevikServiceAction so the configuration dialog framework can show it without
 * editing it. The constructor stores the action, and each read-only property reads straight
 * through to it for a property grid. GetAllConfigControls asks for three pages: a property grid
 * plus two list views filled from the action's planned and failed mapping lists. Every page is
 * built on first request and kept in a field, so its content is fixed from then on. All labels
 * pass through GetLocalizedString, which picks German or English from the current culture and
 * otherwise defers to GlobalLocalizedStrings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using System.Windows.Forms;
using System.Globalization;
using System.Xml.Serialization;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Read-only wrapper exposing one queued VeltevikServiceAction: a details page plus lists of
    /// the planned and failed mapping records.
    /// </summary>
    public class VeltevikServiceActionViewer : IVeltevikConfigurable<VeltevikServiceActionViewer>
    {
        /// <summary>
        /// Set only in the constructor and never null after it; every getter and both list builders
        /// read from this object.
        /// </summary>
        private VeltevikServiceAction Action;
        /// <summary>
        /// The three page controls stay null until first requested, then are reused for the life of
        /// the viewer.
        /// </summary>
        private DefaultPropertyControl<VeltevikServiceActionViewer> ConfigDialog;
        private SimpleListView<VeltevikServiceActionViewer> PlannedDialog;
        private SimpleListView<VeltevikServiceActionViewer> FailedDialog;

        /// <summary>
        /// German cultures get German text and all others English. Unmatched or null keys fall back
        /// to GlobalLocalizedStrings.Localize.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            // The culture is checked on every call, so a later culture change affects new lookups,
            // but pages already built keep the text they were given.
            if (CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                // A null key skips the whole chain and ends at the global localizer below.
                if (Key != null)
                {
                    // The category key gives an unnumbered label, "Aktion", which also serves as
                    // this viewer's Name.
                    if (Key != "CAT_Action")
                    {
                        if (Key != "DataService")
                        {
                            if (Key != "Type")
                            {
                                if (Key != "CreatedDate")
                                {
                                    if (Key != "ExecuteDate")
                                    {
                                        if (Key != "FinishDate")
                                        {
                                            // Planned, RecordType, Value and Failed label the list
                                            // pages, not grid rows, so they carry no numeric
                                            // prefix.
                                            if (Key != "Planned")
                                            {
                                                // RecordType and Value are the two column headers
                                                // shared by the planned and failed lists.
                                                if (Key != "RecordType")
                                                {
                                                    if (Key != "Value")
                                                    {
                                                        // "Failed" is matched only in the German branch; in
                                                        // English it falls through to the global localizer.
                                                        if (Key == "Failed")
                                                        {
                                                            return "Fehlgeschlagen: ";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        return "Wert";
                                                    }
                                                }
                                                else
                                                {
                                                    // The bare "Typ" is the column header; the numbered
                                                    // "3. Typ" further down is the grid label for
                                                    // StartTypeName.
                                                    return "Typ";
                                                }
                                            }
                                            else
                                            {
                                                // The trailing ": " is there because the record
                                                // count is appended directly, e.g. "Geplante: 12".
                                                return "Geplante: ";
                                            }
                                        }
                                        else
                                        {
                                            // Numeric prefixes order the grid: ID 1, data service
                                            // 2, type 3, status 4, server 5, created 6, execute 7,
                                            // finish 8.
                                            return "8. Abschluss";
                                        }
                                    }
                                    else
                                    {
                                        return "7. Geplante Ausführung";
                                    }
                                }
                                else
                                {
                                    return "6. Erstellt am";
                                }
                            }
                            else
                            {
                                return "3. Typ";
                            }
                        }
                        else
                        {
                            return "2. Datendienst";
                        }
                    }
                    else
                    {
                        return "Aktion";
                    }
                }
            }
            else
            {
                // The same chain in English. The keys and the numbering match the German branch,
                // except that there is no "Failed" case.
                if (Key != null)
                {
                    if (Key != "CAT_Action")
                    {
                        if (Key != "DataService")
                        {
                            if (Key != "Type")
                            {
                                if (Key != "CreatedDate")
                                {
                                    if (Key != "ExecuteDate")
                                    {
                                        if (Key != "FinishDate")
                                        {
                                            if (Key != "Planned")
                                            {
                                                if (Key != "RecordType")
                                                {
                                                    // This branch has no case for "Failed", so the
                                                    // English label comes from the global strings.
                                                    if (Key == "Value")
                                                    {
                                                        return "Value";
                                                    }
                                                }
                                                else
                                                {
                                                    return "Type";
                                                }
                                            }
                                            else
                                            {
                                                return "Planned: ";
                                            }
                                        }
                                        else
                                        {
                                            return "8. Finish date";
                                        }
                                    }
                                    else
                                    {
                                        return "7. Execute date";
                                    }
                                }
                                else
                                {
                                    return "6. Created date";
                                }
                            }
                            else
                            {
                                return "3. Type";
                            }
                        }
                        else
                        {
                            return "2. Data service";
                        }
                    }
                    else
                    {
                        return "Action";
                    }
                }
            }
            // Reached for null keys, unknown keys, and "Failed" under any culture whose name does
            // not start with "de".
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// A null action is replaced by an empty one, so the getters below never read from null.
        /// </summary>
        public VeltevikServiceActionViewer(VeltevikServiceAction _Action)
        {
            // Getters read the stored object on every call, so the grid shows whatever values it
            // holds when the grid reads them.
            Action = _Action;
            if (Action == null)
            {
                Action = new VeltevikServiceAction();
            }
        }

        /// <summary>
        /// All grid properties share the "CAT_Action" category. ID, Status and Server use a fixed
        /// DisplayName, so their labels are the same in every language. The numbers still fit the
        /// 1-to-8 order used by the localized labels.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID
        {
            get
            {
                return Action.ID;
            }
            // The empty setter ignores writes; the value always comes from the wrapped action.
            set
            {
            }
        }

        /// <summary>
        /// Shown as "2. Datendienst" or "2. Data service", depending on the culture.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikServiceActionViewer), "DataService")]
        [ReadOnly(true)]
        public string ServiceName
        {
            get
            {
                return Action.ServiceName;
            }
        }

        /// <summary>
        /// StartTypeName takes the "3." slot; RecordType is a different key and is used only as a
        /// list column header.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikServiceActionViewer), "Type")]
        [ReadOnly(true)]
        public string StartTypeName
        {
            get
            {
                return Action.StartTypeName;
            }
        }

        /// <summary>
        /// Fixed label with prefix 4, placed between the localized "3." and "6." entries.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [DisplayName("4. Status")]
        [ReadOnly(true)]
        public string StatusName
        {
            get
            {
                return Action.StatusName;
            }
        }

        /// <summary>
        /// The grid name is Server, but the value comes from the action's ServerName.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [DisplayName("5. Server")]
        [ReadOnly(true)]
        public string Server
        {
            get
            {
                return Action.ServerName;
            }
        }

        /// <summary>
        /// CreatedDate and ExecuteDate are plain DateTime, so they always show a date, unlike the
        /// nullable FinishDate.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikServiceActionViewer), "CreatedDate")]
        [ReadOnly(true)]
        public DateTime CreatedDate
        {
            get
            {
                return Action.CreatedDate;
            }
        }

        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikServiceActionViewer), "ExecuteDate")]
        [ReadOnly(true)]
        public DateTime ExecuteDate
        {
            get
            {
                return Action.ExecuteDate;
            }
        }

        /// <summary>
        /// Nullable, so an action with no finish date shows an empty cell instead of a placeholder
        /// date.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikServiceActionViewer), "CAT_Action")]
        [LocalizedDisplayName(typeof(VeltevikServiceActionViewer), "FinishDate")]
        [ReadOnly(true)]
        public DateTime? FinishDate
        {
            get
            {
                return Action.FinishDate;
            }
        }

        /// <summary>
        /// Pages appear in this order: details, then planned, then failed.
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikServiceActionViewer>> GetAllConfigControls()
        {
            // A new list is made on every call, but its entries are the cached controls, so
            // repeated calls hand back the same page instances.
            return new List<IVeltevikConfigControl<VeltevikServiceActionViewer>>()
            {
                GetConfigControl(),
                GetListControl("Planned"),
                GetListControl("Failed")
            };
        }

        public IVeltevikConfigControl<VeltevikServiceActionViewer> GetConfigControl()
        {
            // The first call builds the grid bound to this viewer; later calls return that same
            // control.
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultPropertyControl<VeltevikServiceActionViewer>(this);
                // The page title is a literal "Details" and does not go through
                // GetLocalizedString.
                ConfigDialog.DisplayName = "Details";
            }
            return ConfigDialog;
        }

        /// <summary>
        /// Only "Planned" and "Failed" are recognized; any other value returns null. Each list is
        /// built once and cached, so later changes to the action's mapping lists are not reflected.
        /// </summary>
        public IVeltevikConfigControl<VeltevikServiceActionViewer> GetListControl(string ContentType)
        {
            // The comparison is exact and case-sensitive, so "planned" or null gets no page.
            if (ContentType == "Planned")
            {
                if (PlannedDialog == null)
                {
                    // Unlike the property grid, the list view is not given this viewer. It only
                    // shows rows copied in here.
                    PlannedDialog = new SimpleListView<VeltevikServiceActionViewer>();
                    // The tab title includes the count taken at build time, e.g. "Planned: 3".
                    PlannedDialog.DisplayName = GetLocalizedString("Planned") + Action.PlannedMappingIds.Count.ToString();
                    // Columns are added before any rows, in this order: record type first, value
                    // second.
                    PlannedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"));
                    PlannedDialog.DataListView.Columns.Add(GetLocalizedString("Value"));
                    // Rows follow the order of PlannedMappingIds, one row per entry, duplicates
                    // included.
                    Action.PlannedMappingIds.ForEach(p =>
                    {
                        // The entry's Name fills the first column, and its Value, turned into
                        // text, fills the second.
                        ListViewItem item = new ListViewItem(p.Name);
                        item.SubItems.Add(p.Value.ToString());
                        PlannedDialog.DataListView.Items.Add(item);
                    });
                    // Auto-sizing to content runs only when there are rows; on an empty list the
                    // columns keep their default widths.
                    if (Action.PlannedMappingIds.Count > 0)
                    {
                        PlannedDialog.DataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                    }
                }
                return PlannedDialog;
            }
            else if (ContentType == "Failed")
            {
                // Mirrors the planned branch, but uses FailedMappingIds and the "Failed" label.
                if (FailedDialog == null)
                {
                    FailedDialog = new SimpleListView<VeltevikServiceActionViewer>();
                    // In German the title becomes, for example, "Fehlgeschlagen: 2". In other
                    // cultures the prefix is whatever the global localizer returns for "Failed",
                    // followed directly by the count.
                    FailedDialog.DisplayName = GetLocalizedString("Failed") + Action.FailedMappingIds.Count.ToString();
                    FailedDialog.DataListView.Columns.Add(GetLocalizedString("RecordType"));
                    FailedDialog.DataListView.Columns.Add(GetLocalizedString("Value"));
                    Action.FailedMappingIds.ForEach(p =>
                    {
                        ListViewItem item = new ListViewItem(p.Name);
                        item.SubItems.Add(p.Value.ToString());
                        FailedDialog.DataListView.Items.Add(item);
                    });
                    // Same rule as the planned list: auto-size only when at least one row exists.
                    if (Action.FailedMappingIds.Count > 0)
                    {
                        FailedDialog.DataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                    }
                }
                return FailedDialog;
            }
            // Any other content type gives null, so callers that pass their own value must check
            // for it; GetAllConfigControls passes only the two known values.
            return null;
        }

        /// <summary>
        /// A plain stored flag; nothing in this class sets or reads it.
        /// </summary>
        [Browsable(false)]
        public bool HasChanged { get; set; }

        [Browsable(false)]
        public string Name
        {
            get
            {
                // Uses the category text, so the name is "Aktion" or "Action" depending on the
                // culture.
                return GetLocalizedString("CAT_Action");
            }
            // Writes are ignored; the name is always the localized "CAT_Action" text.
            set
            {
            }
        }

        [Browsable(false)]
        public string AdapterName
        {
            get
            {
                // Always an empty string, whatever the wrapped action holds.
                return "";
            }
        }

        /// <summary>
        /// Excluded from XML serialization by XmlIgnore; this class only stores whatever is
        /// assigned to it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Returns this same instance, not a duplicate.
        /// </summary>
        public VeltevikServiceActionViewer Copy()
        {
            // Because the instance itself is returned, the cached pages and the wrapped action are
            // shared with the caller as well.
            return this;
        }

        public override string ToString()
        {
            // Gives the queue caption, a dash and the service name. With a null ServiceName,
            // string concatenation treats it as empty and the text ends in " - ".
            return GlobalLocalizedStrings.Localize("CONF_Queue") + " - " + ServiceName;
        }
    }
}
