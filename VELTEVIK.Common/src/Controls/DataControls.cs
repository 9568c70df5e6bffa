/*
 * Pages for a configuration dialog that show an object as XML text, list a mapping's logs and
 * IntData fetched from the server, or edit the query of a data service or event process.
 * XmlTextControl renders its object with a per-subclass ToXml function, and when an Apply action
 * is given it adds a button that passes the edited text back. QueryControlBase takes getter
 * functions for the query and the source connection id, writes statement edits straight into the
 * query object, and merges in the columns the server reports. The list pages stay empty until
 * Refresh is called, and every edit reaches the dialog through OnValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DLTextEditor;
using DLTextEditor.Document;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
    /// <summary>An object as XML text; with an Apply button when the page may change the object</summary>
    public class XmlTextControl<T> : ConfigControlBase<T> where T : class, IVeltevikConfigurable<T>
    {
        /// <summary>
        /// The document holds the text shown by the editor control; ShowObject writes into it and
        /// the Apply button reads from it.
        /// </summary>
        protected readonly DefaultDocumentAggregator XmlDocument = new DefaultDocumentAggregator();
        private readonly Func<T, string> ToXml;

        public XmlTextControl(T SelectedObject, Func<T, string> ToXml, Action<T, string> Apply = null)
        {
            // ToXml must be stored before SelectedObject is assigned at the end of the
            // constructor, because that assignment calls ShowObject, which uses it.
            this.ToXml = ToXml;
            DisplayName = "XML";
            Controls.Add(new TextAreaControl(XmlDocument) { Dock = DockStyle.Fill });
            if (Apply != null)
            {
                // The button exists only when an Apply action is given; without it, edited text is
                // never taken into the object.
                var button = new Button() { Text = GlobalLocalizedStrings.Localize("Apply"), Dock = DockStyle.Bottom };
                button.Click += (s, e) =>
                {
                    try
                    {
                        // ValueChanged is raised only when Apply returns without an exception. On
                        // failure a message box shows the error and no change is reported.
                        Apply(this.SelectedObject, XmlDocument.TextContent);
                        OnValueChanged("XmlDocument", XmlDocument);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                Controls.Add(button);
            }
            // This assignment calls ShowObject, which fills the editor with the object's XML.
            this.SelectedObject = SelectedObject;
        }

        protected override void ShowObject()
        {
            // A null object shows empty text instead of calling ToXml.
            XmlDocument.TextContent = SelectedObject == null ? "" : ToXml(SelectedObject);
        }

        /// <summary>
        /// The value is serialized as type X. A null value gives an empty string, so a viewer whose
        /// inner object is missing shows a blank page.
        /// </summary>
        protected static string Xml<X>(object Value) where X : class
        {
            return Value == null ? "" : VeltevikUtils.SerializeIntoXml<X>(Value);
        }
    }

    public class DefaultLogXmlEditor : XmlTextControl<VeltevikLogViewer>
    {
        /// <summary>
        /// No Apply action is passed, so this page has no Apply button and only shows the log's
        /// operation object.
        /// </summary>
        public DefaultLogXmlEditor(VeltevikLogViewer Viewer) : base(Viewer, v => Xml<VeltevikObject>(v.Log.OperationObject)) { }
    }

    public class DefaultIntDataXmlEditor : XmlTextControl<VeltevikIntDataViewer>
    {
        public DefaultIntDataXmlEditor(VeltevikIntDataViewer Viewer) : base(Viewer, v => Xml<VeltevikObject>(v.IntData.Object)) { }
    }

    public class DefaultDataMappingXmlEditor : XmlTextControl<VeltevikDataMappingViewer>
    {
        /// <summary>
        /// Without an Apply action, the mapping's XML is shown and nothing typed is written back.
        /// </summary>
        public DefaultDataMappingXmlEditor(VeltevikDataMappingViewer Viewer) : base(Viewer, v => Xml<VeltevikDataMapping>(v.DataMapping)) { }
    }

    /// <summary>The data service as XML; Apply takes the edited values into it (the connections stay)</summary>
    public class DefaultDataServiceXmlEditor : XmlTextControl<DataServiceBase>
    {
        public DefaultDataServiceXmlEditor(DataServiceBase DataService)
            : base(DataService, d => VeltevikUtils.SerializeIntoXml<DataServiceBase>(d, Types(d)), (d, xml) =>
            {
                // Deserialization uses the same type list as serialization, including the object's
                // runtime type, so a derived data service reads back as that same subclass.
                var edited = VeltevikUtils.DeserializeFromXml<DataServiceBase>(xml, Types(d));
                // The connection objects and their ids are copied from the current object onto the
                // edited copy, so values in the XML cannot replace them.
                edited.Source = d.Source;
                edited.Target = d.Target;
                edited.SourceConnectionId = d.SourceConnectionId;
                edited.TargetConnectionId = d.TargetConnectionId;
                // SynchObjects receives the edited copy first and the shown object second; the
                // shown object d stays this page's SelectedObject.
                VeltevikUtils.SynchObjects(edited, d);
            })
        { }

        private static Type[] Types(DataServiceBase DataService)
        {
            // The runtime type and the two editor types are passed to the serializer as known
            // types for both writing and reading.
            return new[] { DataService.GetType(), typeof(VELTEVIK.Types.PropertyGridEditors.ProcessChoice), typeof(VELTEVIK.Types.PropertyGridEditors.ServerChoice) };
        }
    }

    /// <summary>The logs of a mapping's process that name its source record; a double click shows one</summary>
    public class DefaultLogListControl : ConfigControlBase<VeltevikDataMappingViewer>
    {
        private readonly ListView List = NewListView("Date", "Level", "Record", "Message");
        public VoidDelegate<VeltevikLog> ShowLogProperties;

        public DefaultLogListControl(VeltevikDataMappingViewer Viewer)
        {
            DisplayName = GlobalLocalizedStrings.Localize("CAPT_Logs");
            Controls.Add(List);
            // Only the first selected row is used; its Tag holds the VeltevikLog that Refresh
            // stored.
            List.DoubleClick += (s, e) => { if (ShowLogProperties != null && List.SelectedItems.Count > 0) ShowLogProperties((VeltevikLog)List.SelectedItems[0].Tag); };
            // No ShowObject override exists here, so the list stays empty until Refresh is called.
            SelectedObject = Viewer;
        }

        /// <summary>
        /// This method hides Control.Refresh rather than overriding it, so a call through a Control
        /// reference runs the base method and does not reload the list.
        /// </summary>
        public new void Refresh()
        {
            List.Items.Clear();
            var mapping = SelectedObject.DataMapping;
            // With no service client, or with a ProcessId of zero or less, the list is left empty.
            if (SelectedObject.ServiceClient == null || mapping.ProcessId <= 0)
                return;
            // A log matches when its RecordId equals the id or contains the id wrapped as "|:|" +
            // id + "|;|". For example, id 42 matches "…|:|42|;|…" but not "…|:|421|;|…".
            string id = mapping.SourceRecordId.ToVeltevikString();
            foreach (var log in SelectedObject.ServiceClient.ServiceProxy.GET_Logs(processId: mapping.ProcessId)
                .FindAll(l => l.RecordId == id || l.RecordId.ToVeltevikString().Contains("|:|" + id + "|;|")))
                List.Items.Add(new ListViewItem(new[] { log.CreatedDate.ToString(), log.LevelName, log.RecordId, log.LogMessage }) { Tag = log });
        }
    }

    /// <summary>The IntData (backups) of a mapping; a double click shows one</summary>
    public class DefaultIntDataListControl : ConfigControlBase<VeltevikDataMappingViewer>
    {
        private readonly ListView List = NewListView("ID", "Date");
        public VoidDelegate<VeltevikIntData> ShowIntDataProperties;

        public DefaultIntDataListControl(VeltevikDataMappingViewer Viewer)
        {
            DisplayName = GlobalLocalizedStrings.Localize("CAPT_IntData");
            Controls.Add(List);
            List.DoubleClick += (s, e) => { if (ShowIntDataProperties != null && List.SelectedItems.Count > 0) ShowIntDataProperties((VeltevikIntData)List.SelectedItems[0].Tag); };
            SelectedObject = Viewer;
        }

        public new void Refresh()
        {
            List.Items.Clear();
            // With no client, or with a mapping ID of zero or less (an unsaved mapping), the list
            // is left cleared.
            if (SelectedObject.ServiceClient == null || SelectedObject.DataMapping.ID <= 0)
                return;
            // Each row's Tag keeps the full VeltevikIntData for the double-click handler.
            foreach (var data in SelectedObject.ServiceClient.ServiceProxy.GET_IntData_List_ByMappingId(SelectedObject.DataMapping.ID, null))
                List.Items.Add(new ListViewItem(new[] { data.ID.ToString(), data.CreatedDate.ToString() }) { Tag = data });
        }
    }

    /// <summary>
    /// The query of a data service or an event process: its statement, and its columns as the source
    /// connection reports them (button "Columns", through the server).
    /// </summary>
    public class QueryControlBase<T> : ConfigControlBase<T> where T : class, IVeltevikConfigurable<T>
    {
        private readonly Func<T, VeltevikQuery> GetQuery;
        private readonly Func<T, int?> GetSourceConnectionId;
        private readonly TextBox Statement = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, AcceptsReturn = true };
        private readonly ListView ColumnList = NewListView("Name", "Type");
        protected readonly FlowLayoutPanel Bar = new FlowLayoutPanel() { Dock = DockStyle.Top, Height = 30 };
        /// <summary>
        /// Loading is set while LoadParams fills the text box, so TextChanged does not write the
        /// text back into the query or raise ValueChanged.
        /// </summary>
        private bool Loading;

        public QueryControlBase(T SelectedObject, Func<T, VeltevikQuery> GetQuery, Func<T, int?> GetSourceConnectionId)
        {
            this.GetQuery = GetQuery;
            this.GetSourceConnectionId = GetSourceConnectionId;
            DisplayName = GlobalLocalizedStrings.Localize("CAPT_Query");
            // The fill control is added first so it takes the space left over by the list docked
            // at the bottom and the bar docked at the top.
            ColumnList.Dock = DockStyle.Bottom;
            ColumnList.Height = 200;
            var read = new Button() { Text = "Columns", AutoSize = true };
            read.Click += (s, e) => ReadColumns();
            Bar.Controls.Add(read);
            Controls.Add(Statement);
            Controls.Add(ColumnList);
            Controls.Add(Bar);
            Statement.TextChanged += (s, e) =>
            {
                // Nothing is written while loading, with no object, or when the getter returns
                // null. The subclasses' getters create and store a new query when one is missing,
                // so this call can itself assign a query to the object.
                if (Loading || this.SelectedObject == null || GetQuery(this.SelectedObject) == null)
                    return;
                GetQuery(this.SelectedObject).Statement = Statement.Text;
                OnValueChanged("Query", GetQuery(this.SelectedObject));
            };
            this.SelectedObject = SelectedObject;
        }

        protected override void ShowObject()
        {
            LoadParams();
        }

        /// <summary>Shows the query of the selected object again</summary>
        public void LoadParams()
        {
            // The flag must be set before Statement.Text changes, because that change fires
            // TextChanged synchronously.
            Loading = true;
            var query = SelectedObject == null ? null : GetQuery(SelectedObject);
            Statement.Text = query == null ? "" : query.Statement;
            ColumnList.Items.Clear();
            if (query != null && query.Columns != null)
                foreach (var column in query.Columns)
                    ColumnList.Items.Add(new ListViewItem(new[] { column.Name, column.ColumnType.ToString() }));
            Loading = false;
        }

        private void ReadColumns()
        {
            try
            {
                // Returns silently when there is no query, no service client, or no source
                // connection id. Any exception, including one from the server call, ends in the
                // error box below.
                var query = GetQuery(SelectedObject);
                var connectionId = GetSourceConnectionId(SelectedObject);
                if (query == null || ServiceClient == null || !connectionId.HasValue)
                    return;
                var schema = ServiceClient.ServiceProxy.GET_DataServiceSchema(connectionId.Value, query);
                // Only columns whose names are not already in the query are appended, and existing
                // columns keep their types. For example, a query with A that gets A and B back
                // from the server ends with A and B. Names are compared case-sensitively.
                foreach (var column in schema.SchemaColumns.Where(c => query.Columns.Find(q => q.Name == c.Name) == null))
                    query.Columns.Add(column);
                // LoadParams redraws the list and resets the statement text under the Loading
                // flag, so only the single ValueChanged below is raised.
                LoadParams();
                OnValueChanged("Query", query);
            }
            catch (Exception ex)
            {
                MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    public class DefaultDataServiceQueryControl : QueryControlBase<DataServiceBase>
    {
        /// <summary>
        /// When the data service has no query, an empty one is created and stored on it, so the
        /// page always has a query to edit.
        /// </summary>
        public DefaultDataServiceQueryControl(DataServiceBase DataService)
            : base(DataService, d => d.Query ?? (d.Query = new VeltevikQuery()), d => d.SourceConnectionId) { }
    }

    /// <summary>The query of an event process and the target object that its rows are written to</summary>
    public class EventQueryControl : QueryControlBase<ProcessBase>
    {
        private readonly ComboBox TargetObject = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };

        /// <summary>
        /// The process must be an EventBase, or the cast throws; a missing query is created and
        /// stored just as for data services.
        /// </summary>
        public EventQueryControl(ProcessBase Process)
            : base(Process, p => ((EventBase)p).Query ?? (((EventBase)p).Query = new VeltevikQuery()), p => p.SourceConnectionId)
        {
            Bar.Controls.Add(TargetObject);
            TargetObject.SelectedIndexChanged += (s, e) =>
            {
                // Nothing happens when the selection already equals the object's TargetObject, so
                // refilling the box with the current value raises no ValueChanged.
                if (SelectedObject == null || TargetObject.SelectedItem == null || SelectedObject.TargetObject == (string)TargetObject.SelectedItem)
                    return;
                SelectedObject.TargetObject = (string)TargetObject.SelectedItem;
                OnValueChanged("TargetObject", SelectedObject.TargetObject);
            };
        }

        /// <summary>Lists the objects of the target connection's schema</summary>
        public void LoadSchemaObjects()
        {
            // The constructor does not call this, so the box stays empty until the caller calls
            // it.
            TargetObject.Items.Clear();
            if (SelectedObject.Target != null && SelectedObject.Target.SchemaObjects != null)
                TargetObject.Items.AddRange(SelectedObject.Target.SchemaObjects.Select(o => (object)o.Name).ToArray());
            // The match ignores case. If the object holds "ORDERS" and the schema lists "Orders",
            // selecting "Orders" fires SelectedIndexChanged, which writes the schema's spelling
            // back and raises ValueChanged. With no match, the selection is null.
            if (!string.IsNullOrEmpty(SelectedObject.TargetObject))
                TargetObject.SelectedItem = SelectedObject.Target == null ? null : SelectedObject.Target.SchemaObjects.Select(o => o.Name).FirstOrDefault(n => n.ToLower() == SelectedObject.TargetObject.ToLower());
        }
    }
}
