/*
 * Provides a WinForms control for editing the column mappings of a process: each mapping pairs a
 * column of the process's source schema object with a column of its target schema object and lives
 * in SelectedObject.Mappings. LoadParams builds both trees first (LoadSourceTree and
 * LoadTargetTree call LoadTree, which recurses through CreateNode) and fills the two ColumnNode
 * lists. It then builds the mapping list, whose row hook resolves each mapping's paths against
 * those lists, validates it and appends " *" to mapped tree nodes. Buttons and context menus add,
 * update or delete mappings, or append a parsing or truncation conversion step and repoint the
 * mapping at its output column. Edits set HasChanged, most raise ValueChanged, and each edit
 * rebuilds the list or reloads everything.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Licence;
using VELTEVIK.DataConversion;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;

#endregion

namespace VELTEVIK.Common.Controls
{
    public class DefaultProcessMappingControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        /// <summary>
        /// Ties a schema column to the dotted path that mappings store as SourcePath or TargetPath.
        /// An instance sits in each column TreeNode's Tag and in the matching All*ColumnNodes list,
        /// so the path is the key that joins tree nodes, node lists and mappings.
        /// </summary>
        public class ColumnNode
        {
            public VeltevikSchemaColumn Column;
            public string ColumnPath;

            public ColumnNode(VeltevikSchemaColumn _Column, string _ColumnPath)
            {
                // Keeps the value returned by Copy(), not the column instance passed in. Mappings
                // that are resolved or created from this node receive this stored instance.
                Column = _Column.Copy();
                ColumnPath = _ColumnPath;
            }


            /// <summary>
            /// Compares only the column names and ignores ColumnPath. Two nodes for same-named
            /// columns in different groups, such as "Order.Id" and "Order.Customer.Bill.Id",
            /// compare equal.
            /// </summary>
            public bool Equals(ColumnNode CompareInfo)
            {
                if (Column.Name != CompareInfo.Column.Name)
                {
                    return false;
                }

                return true;
            }
        }

        private IContainer components;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TreeView tv_source;
        private TreeView tv_target;
        private TableLayoutPanel tableLayoutPanel3;
        private Button btn_add;
        private Button btn_remove;
        private Label label2;
        private Label label1;
        private Button btn_update;
        private Panel MappingPanel;
        private TableLayoutPanel tableLayoutPanel4;
        private TextBox tb_searchsource;
        private Label label3;
        private TableLayoutPanel tableLayoutPanel5;
        private TextBox tb_searchtarget;
        private Label label4;

        /// <summary>
        /// Return a user-readable name for the object that is being selected
        /// </summary>
        public string DisplayName
        {
            get { return GlobalLocalizedStrings.Localize("CAPT_Mappings"); }
        }

        /// <summary>
        /// The process that is being configured
        /// </summary>
        public ProcessBase SelectedObject { get; set; }

        /// <summary>
        /// The Connection to the server
        /// </summary>
        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }

        /// <summary>
        /// Code that is triggered before the gui is opened
        /// </summary>
        public VoidDelegate BeforeOpen { get; set; }

        /// <summary>
        /// Code that is triggered before the gui is saved
        /// </summary>
        public VoidDelegate BeforeSave { get; set; }

        /// <summary>
        /// Raised with the key "Mappings" and the current mapping list after an add, remove, update
        /// or conversion fix, so the host can pick up the change.
        /// </summary>
        public event VoidDelegate<string, object> ValueChanged;

        public event VoidDelegate<bool, string> StatusChanged;

        /// <summary>
        /// Flat lists of every column node in each tree: the object's own columns, the columns of
        /// nested groups at any depth and, for the source side, the conversion output columns. They
        /// are replaced on each tree reload, and BeforeItemRefresh searches them by path.
        /// </summary>
        private List<ColumnNode> AllSourceColumnNodes = new List<ColumnNode>();
        private List<ColumnNode> AllTargetColumnNodes = new List<ColumnNode>();

        /// <summary>
        /// LoadMappings replaces this with a new instance each time, so handlers read whichever
        /// list is currently shown in MappingPanel.
        /// </summary>
        public DynamicListView<VeltevikMapping> MappingList = new DynamicListView<VeltevikMapping>();

        /// <summary>
        /// SelectedObject must be assigned before LoadParams, because every loader reads it.
        /// InitializeComponent runs first so the tree views and panel exist when they are filled.
        /// </summary>
        public DefaultProcessMappingControl(ProcessBase selectedObject)
        {
            InitializeComponent();
            SelectedObject = selectedObject;
            LoadParams();
        }

        /// <summary>
        /// The order is required. BeforeItemRefresh looks mapping paths up in the node lists and
        /// writes " *" into tree nodes. If mappings were loaded first, every row would report a
        /// missing source column, and the later tree reload would clear the stars.
        /// </summary>
        public void LoadParams()
        {
            LoadSourceTree();
            LoadTargetTree();
            LoadMappings();
        }


        /// <summary>
        /// Discards the list in the panel and builds a fresh one. GetDataMethod is a lambda, so it
        /// reads SelectedObject.Mappings whenever it is called and not a copy taken here. Rows are
        /// grouped by the target object, and each column entry pairs a localized header with a
        /// property path on VeltevikMapping.
        /// </summary>
        public void LoadMappings()
        {
            MappingPanel.Controls.Clear();

            MappingList = new DynamicListView<VeltevikMapping>();
            MappingList.MultiSelect = true;
            MappingList.GetDataMethod = (() => SelectedObject.Mappings);
            MappingList.GroupMember = "FullTargetObject";
            MappingList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>
                              {
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSource"), "FullSourceObject"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceField"), "SourceColumn.FullName"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceType"), "SourceColumn.ColumnTypeName"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceLength"), "SourceColumn.DisplayMaxLength"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetField"), "TargetColumn.FullName"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetType"), "TargetColumn.ColumnTypeName"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetLength"),"TargetColumn.DisplayMaxLength"),
                                      new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingMessage"),"Error"),
                              });
            // This per-row hook validates each mapping and marks its tree nodes. Column-dependent
            // checks only give real results after the trees are loaded.
            MappingList.BeforeItemRefresh = BeforeItemRefresh;
            MappingList.Dock = DockStyle.Fill;
            MappingList.SelectedIndexChanged += MappingList_SelectedIndexChanged;
            MappingList.Title = GlobalLocalizedStrings.Localize("CAPT_ExistingMappings");
            // The single-row and multi-row menus carry the selected mapping or mappings in their
            // Tag, and their click handlers read it back from there.
            MappingList.GetContexMenuDelegate = GetMappingContextMenu;
            MappingList.GetMultiContexMenuDelegate = GetMultiMappingContextMenu;
            MappingPanel.Controls.Add(MappingList);
            MappingList.Refresh();
        }

        /// <summary>
        /// Resolves the mapping's paths against the current node lists. It then records the first
        /// failing check in Mapping.Error and colors the row red. The checks run in this order:
        /// missing source, missing target, licence, type mismatch, length, read-only target. When a
        /// column is found, the mapping's SourceColumn or TargetColumn is replaced by the tree's
        /// instance, so later checks see the current schema data.
        /// </summary>
        private void BeforeItemRefresh(VeltevikMapping Mapping, ListViewItem li)
        {
            li.UseItemStyleForSubItems = true;
            var SourceNode = AllSourceColumnNodes.Find(item => (item.ColumnPath == Mapping.SourcePath));
            var TargetNode = AllTargetColumnNodes.Find(item => (item.ColumnPath == Mapping.TargetPath));
            if (SourceNode != null)
            {
                Mapping.SourceColumn = SourceNode.Column;
            }
            if (TargetNode != null)
            {
                Mapping.TargetColumn = TargetNode.Column;
            }

            // The missing-column checks run first because the later checks read SourceColumn and
            // TargetColumn, which are only refreshed from the trees when both nodes were found.
            if (SourceNode == null)
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_MissingSourceColumn");
                li.ForeColor = Color.Red;
            }
            else if (TargetNode == null)
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_MissingTargetColumn");
                li.ForeColor = Color.Red;
            }
            else if (VeltevikLicenceInfo.Instance.IsBasicVersion && !SelectedObject.IsAllowedMappingForBasic(Mapping))
            {
                // Applies only under a basic licence; SelectedObject.IsAllowedMappingForBasic
                // decides which mappings that licence allows.
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_MappingNotLicensed");
                li.ForeColor = Color.Red;
            }
            else if ((Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString))
            {
                // The types count as mismatched only when they differ and the target is neither
                // String nor MultiString. For example, Integer to Numeric is flagged, while
                // Integer to String passes. GetMappingContextMenu uses the same test to offer a
                // type conversion.
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_TypeMismatch");
                li.ForeColor = Color.Red;
            }
            else if ((Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength) && (Mapping.TargetColumn.MaxLength > 0))
            {
                // Flagged only when the target has a positive MaxLength that is smaller than the
                // source's. A source of 255 into a target of 80 is flagged; a source of 255 into a
                // target of 0 is not.
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_TargetLength");
                li.ForeColor = Color.Red;
            }
            else if (Mapping.TargetColumn.ReadOnly)
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_TargetReadonly");
                li.ForeColor = Color.Red;
            }
            else
            {
                // An empty Error marks the mapping as valid. The row's ForeColor is not reset in
                // this branch.
                Mapping.Error = "";
            }

            // Update SourceTree and TargetTree
            foreach (TreeNode TN in tv_source.Nodes)
            {
                // Appends " *" to the tree node whose path matches the mapping, so the user can
                // see which columns are already used. Only top-level nodes and the direct children
                // of group nodes (Tag null with children) are inspected. The EndsWith check keeps
                // the marker single when the list is refreshed again.
                if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                {
                    foreach (TreeNode SubTN in TN.Nodes)
                    {
                        if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == Mapping.SourcePath)
                        {
                            if (!SubTN.Text.EndsWith(" *"))
                            {
                                SubTN.Text += " *";
                            }
                            break;
                        }
                    }
                }
                if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == Mapping.SourcePath)
                {
                    if (!TN.Text.EndsWith(" *"))
                    {
                        TN.Text += " *";
                    }
                    // Stops the walk over the source tree at the first top-level node with this
                    // path.
                    break;
                }
            }
            // Does the same marking in the target tree for Mapping.TargetPath.
            foreach (TreeNode TN in tv_target.Nodes)
            {
                if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                {
                    foreach (TreeNode SubTN in TN.Nodes)
                    {
                        if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == Mapping.TargetPath)
                        {
                            if (!SubTN.Text.EndsWith(" *"))
                            {
                                SubTN.Text += " *";
                            }
                            break;
                        }
                    }
                }
                if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == Mapping.TargetPath)
                {
                    if (!TN.Text.EndsWith(" *"))
                    {
                        TN.Text += " *";
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the source tree and its node list, then loads the schema object whose name
        /// matches SourceObject, ignoring case. If the name is empty, Source or its SchemaObjects
        /// is null, or no object matches, the tree stays empty and every mapping will report a
        /// missing source column. Passing true adds the conversion output columns.
        /// </summary>
        public void LoadSourceTree()
        {
            AllSourceColumnNodes = new List<ColumnNode>();
            tv_source.Nodes.Clear();
            string SourceObjectName = SelectedObject.SourceObject;
            if (!string.IsNullOrEmpty(SourceObjectName) && (SelectedObject.Source != null) && (SelectedObject.Source.SchemaObjects != null))
            {
                var so = SelectedObject.Source.SchemaObjects.Find(item => (item.Name.ToLower() == SourceObjectName.ToLower()));
                if (so != null)
                {
                    LoadTree(tv_source, so, true, AllSourceColumnNodes);
                }
            }

        }

        /// <summary>
        /// Loads the target side like LoadSourceTree, but without conversion columns, because
        /// conversion steps only create source-side columns.
        /// </summary>
        public void LoadTargetTree()
        {
            AllTargetColumnNodes = new List<ColumnNode>();
            tv_target.Nodes.Clear();
            string TargetObjectName = SelectedObject.TargetObject;
            if (!string.IsNullOrEmpty(TargetObjectName) && (SelectedObject.Target != null) && (SelectedObject.Target.SchemaObjects != null))
            {
                var so = SelectedObject.Target.SchemaObjects.Find(item => (item.Name.ToLower() == TargetObjectName.ToLower()));
                if (so != null)
                {
                    LoadTree(tv_target, so, false, AllTargetColumnNodes);
                }
            }
        }




        /// <summary>
        /// Adds one group node for each pair of object group and link type, then the object's own
        /// columns sorted by display text, then conversion columns if requested. For object "Order"
        /// with group "Customer" and link types "Bill" and "Ship", it adds nodes "Customer.Bill"
        /// and "Customer.Ship", and column Name in the first gets path "Order.Customer.Bill.Name".
        /// Own columns get "Order.Name".
        /// </summary>
        public void LoadTree(TreeView TargetTree, VeltevikSchemaObject TreeObject, bool ShowConversionColumns, List<ColumnNode> ColumnNodeList)
        {
            if ((TreeObject.ObjectGroups != null) && (TreeObject.ObjectGroups.Count > 0))
            {
                foreach (VeltevikSchemaObjectGroup soGroup in TreeObject.ObjectGroups)
                {
                    VeltevikSchemaObject so = soGroup.SchemaObject;
                    List<string> linkTypes = soGroup.LinkTypes;
                    if (linkTypes == null)
                    {
                        linkTypes = new List<string>();
                    }
                    // An empty or missing link-type list still yields one group node, with the
                    // link type "". The caption is then "Customer." and column paths look like
                    // "Order.Customer..Name". When the group's list exists but is empty, the ""
                    // entry is added to that same list object.
                    if (linkTypes.Count == 0)
                    {
                        linkTypes.Add("");
                    }
                    foreach (string linkType in linkTypes)
                    {
                        string nodeCaption = so.Name + "." + linkType;
                        TargetTree.Nodes.Add(CreateNode(nodeCaption, TreeObject.Name + "." + nodeCaption, so, ColumnNodeList));
                    }
                }
            }


            // Sorts a copy so the schema object's column order is left as it is. The sort key
            // matches the node text: "Caption (Name)" when a caption exists, otherwise Name. For
            // example, Caption "Amount" with Name "AMT" sorts as "Amount (AMT)". String.CompareTo
            // uses the current culture.
            List<VeltevikSchemaColumn> Columns = new List<VeltevikSchemaColumn>(TreeObject.Columns);
            Columns.Sort((C1, C2) =>
                            {
                                var c1Description = C1.Name;
                                var c2Description = C2.Name;
                                if( !string.IsNullOrEmpty(C1.Caption))
                                {
                                    c1Description = C1.Caption + " (" + c1Description + ")";
                                }
                                if (!string.IsNullOrEmpty(C2.Caption))
                                {
                                    c2Description = C2.Caption + " (" + c2Description + ")";
                                }
                                return c1Description.CompareTo(c2Description);
                            });
            foreach (VeltevikSchemaColumn col in Columns)
            {
                TreeNode TN = new TreeNode(col.Name);
                if (!string.IsNullOrEmpty(col.Caption))
                {
                    TN.Text = col.Caption + " (" + TN.Text + ")";
                }
                var columnNode = new ColumnNode(col, TreeObject.Name + "." + col.Name);
                TN.Tag = columnNode;
                // The three color rules run in sequence and later ones overwrite earlier ones. A
                // read-only unique key ends up gray. Red is used only for columns that are
                // writable, not a key and not nillable.
                if (col.IsUniqueKey)
                {
                    TN.ForeColor = Color.Blue;
                }
                if (col.ReadOnly)
                {
                    TN.ForeColor = Color.Gray;
                }
                if (!col.ReadOnly && !col.IsUniqueKey && !col.Nillable)
                {
                    TN.ForeColor = Color.Red;
                }
                TN.ToolTipText = GetToolTipText(col);
                ColumnNodeList.Add(columnNode);
                TargetTree.Nodes.Add(TN);
            }
            // Conversion output columns come from the process's ConversionSteps. Steps added by
            // SolveTypeError or SolveLengthError appear here after the next LoadParams. These
            // nodes get no caption or color, and their path is the object name plus the column
            // name.
            if (ShowConversionColumns)
            {
                VeltevikDataConverter Converter = new VeltevikDataConverter(SelectedObject.ConversionSteps);
                foreach (VeltevikSchemaColumn col in Converter.GetNewColumns())
                {
                    TreeNode TN = new TreeNode(col.Name);
                    var newCol = new ColumnNode(col, TreeObject.Name + "." + col.Name);
                    TN.Tag = newCol;
                    TN.ToolTipText = GetToolTipText(col);
                    ColumnNodeList.Add(newCol);
                    TargetTree.Nodes.Add(TN);
                }
            }
        }


        /// <summary>
        /// Builds the subtree for a group recursively. Nested groups come first and their prefix
        /// grows with each level, then the group's own sorted columns get the path TagPrefix + "."
        /// + Name. The group node's Tag stays null; the tree walkers elsewhere use that, together
        /// with having children, to recognize groups.
        /// </summary>
        private TreeNode CreateNode(string NodeCaption, string TagPrefix, VeltevikSchemaObject TreeObject, List<ColumnNode> ColumnNodeList)
        {
            TreeNode Res = new TreeNode(NodeCaption);
            if ((TreeObject.ObjectGroups != null) && (TreeObject.ObjectGroups.Count > 0))
            {
                foreach (VeltevikSchemaObjectGroup soGroup in TreeObject.ObjectGroups)
                {
                    VeltevikSchemaObject so = soGroup.SchemaObject;                    
                    List<string> linkTypes = soGroup.LinkTypes;
                    if (linkTypes == null)
                    {
                        linkTypes = new List<string>();
                    }
                    if (linkTypes.Count == 0)
                    {
                        linkTypes.Add("");
                    }
                    foreach (string linkType in linkTypes)
                    {
                        string nodeCaption = so.Name + "." + linkType;
                        string nodeTag = TagPrefix + "." + nodeCaption;
                        Res.Nodes.Add(CreateNode(nodeCaption, nodeTag, so, ColumnNodeList));
                    }
                }
            }


            List<VeltevikSchemaColumn> Columns = new List<VeltevikSchemaColumn>(TreeObject.Columns);
            Columns.Sort((C1, C2) =>
                            {
                                var c1Description = C1.Name;
                                var c2Description = C2.Name;
                                if (!string.IsNullOrEmpty(C1.Caption))
                                {
                                    c1Description = C1.Caption + " (" + c1Description + ")";
                                }
                                if (!string.IsNullOrEmpty(C2.Caption))
                                {
                                    c2Description = C2.Caption + " (" + c2Description + ")";
                                }
                                return c1Description.CompareTo(c2Description);
                            });


            foreach (VeltevikSchemaColumn col in Columns)
            {
                TreeNode TN = new TreeNode(col.Name);
                if (!string.IsNullOrEmpty(col.Caption))
                {
                    TN.Text = col.Caption + " (" + TN.Text + ")";
                }

                var NewCol = new ColumnNode(col, TagPrefix + "." + col.Name);
                TN.Tag = NewCol;
                // Here the colors form an else-if chain, so the first matching rule wins. A
                // read-only unique key stays blue, unlike the top-level columns built in LoadTree.
                if (col.IsUniqueKey)
                {
                    TN.ForeColor = Color.Blue;
                }
                else if (col.ReadOnly)
                {
                    TN.ForeColor = Color.Gray;
                }
                else if (!col.Nillable)
                {
                    TN.ForeColor = Color.Red;
                }
                TN.ToolTipText = GetToolTipText(col);
                ColumnNodeList.Add(NewCol);
                Res.Nodes.Add(TN);
            }
            return Res;
        }



        /// <summary>
        /// Builds the text "Name (TypeDescription[MaxLength])", with the length bracket only for
        /// String, Numeric and MultiString, followed by a line break. Then the localized key,
        /// read-only and required flags are appended directly after one another. The final Trim
        /// removes surrounding whitespace, including a trailing line break when no flag applies,
        /// and Trim(',') then strips leading or trailing commas.
        /// </summary>
        private string GetToolTipText(VeltevikSchemaColumn col)
        {
            string ToolTipText = "";
            ToolTipText += col.Name + " (" + col.ColumnType.GetEnumDescription();
            switch (col.ColumnType)
            {
                case ColumnTypes.String:
                case ColumnTypes.Numeric:
                case ColumnTypes.MultiString:
                    ToolTipText += "[" + col.DisplayMaxLength + "]";
                    break;
            }

            ToolTipText += ")" + Environment.NewLine;
            if (col.IsUniqueKey)
            {
                ToolTipText += GlobalLocalizedStrings.Localize("PrimaryKey");
            }
            if (col.ReadOnly)
            {
                ToolTipText += GlobalLocalizedStrings.Localize("ReadOnly");
            }
            if (!col.Nillable)
            {
                ToolTipText += GlobalLocalizedStrings.Localize("Required");
            }
            return ToolTipText.Trim().Trim(',');
        }

        /// <summary>
        /// Returns "" when the process has no parameter list or no parameter with exactly this name
        /// (case-sensitive). Otherwise it returns the value converted with ToVeltevikString.
        /// </summary>
        private string GetParam(string Name)
        {
            if (SelectedObject.Params == null)
            {
                return "";
            }
            VeltevikParam param = SelectedObject.Params.Find(item => (item.Name == Name));
            if (param != null)
            {
                return param.Value.ToVeltevikString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Creates the parameter list when it is missing, then either adds a new parameter or
        /// overwrites the value of an existing one. The name is matched ignoring case, unlike
        /// GetParam.
        /// </summary>
        private void SetParam(string Name, string Value)
        {
            if (SelectedObject.Params == null)
            {
                SelectedObject.Params = new List<VeltevikParam>(); 
            }
            VeltevikParam param = SelectedObject.Params.Find(item => (item.Name.ToLower() == Name.ToLower()));
            if (param == null)
            {
                SelectedObject.Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                param.Value = Value;
            }
        }


        /// <summary>
        /// Offers at most one fix: a type conversion when the types mismatch by the same test as
        /// BeforeItemRefresh, otherwise truncation when the length check fails. A separator follows
        /// the fix. Delete is always added. The mapping is stored in each item's Tag so the click
        /// handler can read it back.
        /// </summary>
        private ContextMenu GetMappingContextMenu(VeltevikMapping Mapping)
        {
            ContextMenu ToolMenu = new ContextMenu();
            ToolMenu.Tag = Mapping;
            if ((Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString))
            {
                MenuItem Item = new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mapping_TypeError_Clicked);
                Item.Tag = Mapping;
                ToolMenu.MenuItems.Add(Item);
                ToolMenu.MenuItems.Add(new MenuItem("-"));
            }
            else if ((Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength) && (Mapping.TargetColumn.MaxLength > 0))
            {
                MenuItem Item = new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mapping_LengthError_Clicked);
                Item.Tag = Mapping;
                ToolMenu.MenuItems.Add(Item);
                ToolMenu.MenuItems.Add(new MenuItem("-"));
            }
            MenuItem DeleteItem = new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mapping_Delete_Clicked);
            DeleteItem.Tag = Mapping;
            ToolMenu.MenuItems.Add(DeleteItem);

            return ToolMenu;
        }


        /// <summary>
        /// Offers the type conversion if any selected mapping has a type mismatch, otherwise
        /// truncation if any has a length problem, plus Delete in every case. The fix handlers
        /// filter the list again, so mappings without that problem are left alone.
        /// </summary>
        private ContextMenu GetMultiMappingContextMenu(List<VeltevikMapping> Mappings)
        {
            ContextMenu ToolMenu = new ContextMenu();
            ToolMenu.Tag = Mappings;
            if (Mappings.Find(Mapping => ((Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString))) != null)
            {
                MenuItem Item = new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mappings_TypeError_Clicked);
                Item.Tag = Mappings;
                ToolMenu.MenuItems.Add(Item);
                ToolMenu.MenuItems.Add(new MenuItem("-"));
            }
            else if (Mappings.Find(Mapping => ((Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength) && (Mapping.TargetColumn.MaxLength > 0))) != null)
            {
                MenuItem Item = new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mappings_LengthError_Clicked);
                Item.Tag = Mappings;
                ToolMenu.MenuItems.Add(Item);
                ToolMenu.MenuItems.Add(new MenuItem("-"));
            }
            MenuItem DeleteItem = new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mappings_Delete_Clicked);
            DeleteItem.Tag = Mappings;
            ToolMenu.MenuItems.Add(DeleteItem);

            return ToolMenu;
        }

        /// <summary>
        /// Removes the clicked mapping, marks the process as changed and rebuilds the list. Because
        /// the trees are not reloaded, the stars of the remaining mappings come back through
        /// BeforeItemRefresh.
        /// </summary>
        void Mapping_Delete_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            Delete_Mapping(SelectedMapping);
            SelectedObject.HasChanged = true;
            LoadMappings();
        }

        void Mappings_Delete_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> SelectedMappings = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            foreach (VeltevikMapping SelectedMapping in SelectedMappings)
            {
                Delete_Mapping(SelectedMapping);
            }
            SelectedObject.HasChanged = true;
            LoadMappings();
        }

        /// <summary>
        /// First strips the trailing " *" (two characters) from the mapping's source and target
        /// nodes. It then removes every mapping with the same source and target path, not only this
        /// instance. If another mapping still uses one of these columns, the next list refresh adds
        /// its star back.
        /// </summary>
        private void Delete_Mapping(VeltevikMapping SelectedMapping)
        {
            foreach (TreeNode TN in tv_source.Nodes)
            {
                if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                {
                    foreach (TreeNode SubTN in TN.Nodes)
                    {
                        if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == SelectedMapping.SourcePath)
                        {
                            if (!SubTN.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                            break;
                        }
                    }
                }
                if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == SelectedMapping.SourcePath)
                {
                    if (!TN.Text.EndsWith(" *"))
                    {
                        break;
                    }
                    TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                    break;
                }
            }
            foreach (TreeNode TN in tv_target.Nodes)
            {
                if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                {
                    foreach (TreeNode SubTN in TN.Nodes)
                    {
                        if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == SelectedMapping.TargetPath)
                        {
                            if (!SubTN.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                            break;
                        }
                    }
                }
                if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == SelectedMapping.TargetPath)
                {
                    if (!TN.Text.EndsWith(" *"))
                    {
                        break;
                    }
                    TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                    break;
                }
            }
            // Iterates backward so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int X = SelectedObject.Mappings.Count - 1; X >= 0; X--)
            {
                if ((SelectedMapping.SourcePath == SelectedObject.Mappings[X].SourcePath) && (SelectedMapping.TargetPath == SelectedObject.Mappings[X].TargetPath))
                {
                    SelectedObject.Mappings.RemoveAt(X);
                }
            }
        }

        void Mapping_TypeError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveTypeError(SelectedMapping);
        }
        void Mappings_TypeError_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> SelectedMappings = (List < VeltevikMapping >)((MenuItem)sender).Tag;
            // Runs the fix only for the selected mappings that fail the type test. Each call to
            // SolveTypeError reloads the whole control.
            SelectedMappings.FindAll(Mapping => ((Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.String) && (Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString))).ForEach(m => SolveTypeError(m));
        }


        /// <summary>
        /// Adds a parsing step that turns the source column into a new column of the target's type
        /// and repoints the mapping at it. First the object prefix is removed from SourcePath: with
        /// SourceObject "Order", "Order.Customer.Bill.Amount" becomes "Customer.Bill.Amount". That
        /// name is then looked up among the object's columns plus existing conversion outputs, and
        /// a copy of the found column becomes the new output column.
        /// </summary>
        private void SolveTypeError(VeltevikMapping SelectedMapping)
        {
            ParsingOperation TypeConversionRegEx = new ParsingOperation();
            TypeConversionRegEx.Name = SelectedMapping.SourceColumn.Name;
            TypeConversionRegEx.TargetColumns = new List<VeltevikSchemaColumn>();
            TypeConversionRegEx.ParsingList = new List<ParsingOperation.ParsingSet>();
            TypeConversionRegEx.NewOutputColumns = new List<VeltevikSchemaColumn>();

            string SourcePath = SelectedMapping.SourcePath;
            if (SourcePath.StartsWith(SelectedMapping.SourceObject))
            {
                SourcePath = SourcePath.Substring(SelectedMapping.SourceObject.Length + 1);
            }
            VeltevikSchemaObject so = SelectedObject.Source.SchemaObjects.Find(item => (item.Name.ToLower() == SelectedObject.SourceObject.ToLower()));
            List<VeltevikSchemaColumn> ObjectColumns = VeltevikUtils.GetAllObjectColumns(so);

            VeltevikDataConverter TempConverter = new VeltevikDataConverter(SelectedObject.ConversionSteps);
            ObjectColumns.AddRange(TempConverter.GetNewColumns());
            VeltevikSchemaColumn Source = ObjectColumns.Find(c => c.Name == SourcePath).Copy();
            // The new column's name gets a suffix for the target type: AMOUNT becomes AMOUNT_INT,
            // AMOUNT_NUM, AMOUNT_DATE or AMOUNT_BOOL. A Date target also produces a Datetime
            // column. For any other target type the copy keeps its name and type.
            switch (SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    Source.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_INT";
                    Source.ColumnType = ColumnTypes.Integer;
                    Source.MaxLength = 0;
                    break;
                case ColumnTypes.Numeric:
                    Source.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_NUM";
                    Source.ColumnType = ColumnTypes.Numeric;
                    Source.MaxLength = 0;
                    break;
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    Source.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_DATE";
                    Source.ColumnType = ColumnTypes.Datetime;
                    Source.MaxLength = 0;
                    break;
                case ColumnTypes.Boolean:
                    Source.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_BOOL";
                    Source.ColumnType = ColumnTypes.Boolean;
                    Source.MaxLength = 2;
                    break;

            }

            // Makes the name unique, ignoring case. If AMOUNT_INT exists, it tries AMOUNT_INT1,
            // then AMOUNT_INT2, and so on, and takes the first that is free.
            if (ObjectColumns.Find(c => c.Name.ToLower() == Source.Name.ToLower()) != null)
            {
                // Create unique name
                int Counter = 1;
                while (ObjectColumns.Find(c => c.Name.ToLower() == (Source.Name.ToLower() + Counter.ToString())) != null)
                {
                    Counter++;
                }
                Source.Name += Counter.ToString();
            }
            TypeConversionRegEx.NewOutputColumns.Add(Source);
            switch (SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    // The input name is SourcePath after its first dot, so
                    // "Order.Customer.Bill.Amount" yields "Customer.Bill.Amount". The third
                    // argument names the parse type.
                    TypeConversionRegEx.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Source.Name, "int", ""));
                    break;
                case ColumnTypes.Numeric:
                    TypeConversionRegEx.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Source.Name, "double", ""));
                    break;
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    TypeConversionRegEx.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Source.Name, "datetime", ""));
                    break;
                case ColumnTypes.Boolean:
                    TypeConversionRegEx.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Source.Name, "bool", ""));
                    break;
            }

            // The step is only added when the target type was one of the four handled above;
            // otherwise nothing changes. Order continues after the existing steps. LoadParams then
            // rebuilds the source tree, which now contains the new output column, so the mapping's
            // new path resolves.
            if (TypeConversionRegEx.ParsingList.Count > 0)
            {
                TypeConversionRegEx.Order = SelectedObject.ConversionSteps.Count + 1;
                SelectedObject.ConversionSteps.Add(TypeConversionRegEx);
                SelectedMapping.SourceColumn = Source;
                SelectedMapping.SourcePath = so.Name + "." + Source.Name;
                SelectedObject.HasChanged = true;
                ValueChanged?.Invoke("Mappings", SelectedObject.Mappings);

                LoadParams();
            }

        }

        void Mapping_LengthError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveLengthError(SelectedMapping);
        }

        void Mappings_LengthError_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> SelectedMappings = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            // Applies the truncation only to the selected mappings that fail the length test. Each
            // call reloads the control.
            SelectedMappings.FindAll(Mapping => ((Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength) && (Mapping.TargetColumn.MaxLength > 0))).ForEach(m => SolveLengthError(m));

        }

        /// <summary>
        /// Adds a regex step whose pattern ".{0,N}" matches at most N characters, with N the
        /// target's MaxLength, and maps the match into a new String column. The new column is named
        /// after the source name with dots replaced by underscores plus "_match1"; for example,
        /// "Customer.Bill.Name" becomes "Customer_Bill_Name_match1". The mapping is then repointed
        /// to "Object.Customer_Bill_Name_match1".
        /// </summary>
        private void SolveLengthError(VeltevikMapping SelectedMapping)
        {
            RegExOperation MaxLengthRegEx = new RegExOperation();
            MaxLengthRegEx.Name = SelectedMapping.SourceColumn.Name;
            MaxLengthRegEx.TargetColumns = new List<VeltevikSchemaColumn>();
            MaxLengthRegEx.NewOutputColumns = new List<VeltevikSchemaColumn>();
            MaxLengthRegEx.RegExList = new List<RegExOperation.RegExSet>();
            string SourcePath = SelectedMapping.SourcePath;
            if (SourcePath.StartsWith(SelectedMapping.SourceObject))
            {
                SourcePath = SourcePath.Substring(SelectedMapping.SourceObject.Length + 1);
            }
            VeltevikSchemaObject so = SelectedObject.Source.SchemaObjects.Find(item => (item.Name.ToLower() == SelectedObject.SourceObject.ToLower()));
            List<VeltevikSchemaColumn> ObjectColumns = VeltevikUtils.GetAllObjectColumns(so);
            VeltevikDataConverter TempConverter = new VeltevikDataConverter(SelectedObject.ConversionSteps);
            ObjectColumns.AddRange(TempConverter.GetNewColumns());
            VeltevikSchemaColumn Source = ObjectColumns.Find(c => c.Name == SourcePath);

            MaxLengthRegEx.TargetColumns.Add(Source);
            MaxLengthRegEx.RegExList.Add(new RegExOperation.RegExSet(Source.Name, ".{0," + SelectedMapping.TargetColumn.MaxLength + "}", "Match", 1));
            VeltevikSchemaColumn Target = new VeltevikSchemaColumn(Source.Name.Replace(".", "_") + "_match1", ColumnTypes.String);
            MaxLengthRegEx.NewOutputColumns.Add(Target);
            // If a column with that output name already exists (ignoring case), no second step is
            // appended. The mapping is still repointed to the existing output column.
            if (ObjectColumns.Find(c => c.Name.ToLower() == (Source.Name.Replace(".", "_") + "_match1").ToLower()) == null)
            {
                MaxLengthRegEx.Order = SelectedObject.ConversionSteps.Count + 1;
                SelectedObject.ConversionSteps.Add(MaxLengthRegEx);
            }
            SelectedMapping.SourceColumn = Target;
            SelectedMapping.SourcePath = so.Name + "." + Target.Name;
            SelectedObject.HasChanged = true;
            ValueChanged?.Invoke("Mappings", SelectedObject.Mappings);
            LoadParams();

        }

        /// <summary>
        /// With exactly one row selected, selects the matching nodes in both trees and enables
        /// Update only when both were found. With several rows selected, only Remove is enabled,
        /// and with none, both are disabled. Setting SelectedNode raises AfterSelect, which also
        /// sets btn_update; the assignment at the end runs afterwards, so its value is the one that
        /// remains.
        /// </summary>
        private void MappingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MappingList.SelectedItems.Count == 1)
            {
                VeltevikMapping map = (VeltevikMapping)MappingList.SelectedItems[0].Tag;
                // Source Tree
                tv_source.SelectedNode = null;
                // The selection was cleared just before, so a path that isn't found leaves no node
                // selected instead of keeping the previous one. The search covers top-level nodes
                // and the direct children of groups.
                foreach (TreeNode TN in tv_source.Nodes)
                {
                    if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                    {
                        foreach (TreeNode SubTN in TN.Nodes)
                        {
                            if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == map.SourcePath)
                            {
                                tv_source.SelectedNode = SubTN;
                                break;
                            }
                        }
                    }
                    if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == map.SourcePath)
                    {
                        tv_source.SelectedNode = TN;
                        break;
                    }
                }


                // Target Tree
                tv_target.SelectedNode = null;
                foreach (TreeNode TN in tv_target.Nodes)
                {
                    if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                    {
                        foreach (TreeNode SubTN in TN.Nodes)
                        {
                            if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == map.TargetPath)
                            {
                                tv_target.SelectedNode = SubTN;
                                break;
                            }
                        }
                    }
                    if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == map.TargetPath)
                    {
                        tv_target.SelectedNode = TN;
                        break;
                    }
                }
                btn_remove.Enabled = true;
                btn_update.Enabled = tv_source.SelectedNode != null && tv_target.SelectedNode != null;
            }
            else if (MappingList.SelectedItems.Count > 1)
            {
                btn_remove.Enabled = true;
                btn_update.Enabled = false;
            }
            else
            {
                btn_remove.Enabled = false;
                btn_update.Enabled = false;
            }
        }

        /// <summary>
        /// Add is enabled only when both trees have a column node selected. Group nodes have a null
        /// Tag, so they can never be mapped. Update also requires exactly one selected mapping row.
        /// </summary>
        private void tv_source_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tv_source.SelectedNode != null && tv_target.SelectedNode != null && tv_source.SelectedNode.Tag != null && tv_target.SelectedNode.Tag != null)
            {
                btn_add.Enabled = true;
            }
            else
            {
                btn_add.Enabled = false;
            }
            btn_update.Enabled = btn_add.Enabled && MappingList.SelectedItems.Count == 1;
        }

        private void tv_target_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tv_source.SelectedNode != null && tv_target.SelectedNode != null && tv_source.SelectedNode.Tag != null && tv_target.SelectedNode.Tag != null)
            {
                btn_add.Enabled = true;
            }
            else
            {
                btn_add.Enabled = false;
            }
            btn_update.Enabled = btn_add.Enabled && MappingList.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Add runs only while both trees have a column node selected, because the Tags are cast to
        /// ColumnNode. A pair with the same source and target paths as an existing mapping is
        /// ignored. The new mapping uses the Column instances held by the tree nodes.
        /// </summary>
        private void btn_add_Click(object sender, EventArgs e)
        {
            if (SelectedObject.Mappings.Find(item => (item.SourcePath == ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath && item.TargetPath == ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath)) == null)
            {
                VeltevikMapping map = new VeltevikMapping();
                map.SourcePath = ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath;
                map.SourceColumn = ((ColumnNode)tv_source.SelectedNode.Tag).Column;
                map.TargetPath = ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath;
                map.TargetColumn = ((ColumnNode)tv_target.SelectedNode.Tag).Column;

                SelectedObject.Mappings.Add(map);
                SelectedObject.HasChanged = true;
                ValueChanged?.Invoke("Mappings", SelectedObject.Mappings);
                LoadMappings();
            }
        }

        /// <summary>
        /// For each selected row, strips the tree stars and removes every mapping with the same
        /// pair of paths. The list is rebuilt only once after the loop, so the selected rows stay
        /// valid while it runs.
        /// </summary>
        private void btn_remove_Click(object sender, EventArgs e)
        {
            if (MappingList.SelectedItems.Count > 0)
            {
                for (int X = 0; X < MappingList.SelectedItems.Count; X++)
                {

                    VeltevikMapping map = (VeltevikMapping)MappingList.SelectedItems[X].Tag;
                    foreach (TreeNode TN in tv_source.Nodes)
                    {
                        if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                        {
                            foreach (TreeNode SubTN in TN.Nodes)
                            {
                                if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == map.SourcePath)
                                {
                                    if (!SubTN.Text.EndsWith(" *"))
                                    {
                                        break;
                                    }
                                    SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == map.SourcePath)
                        {
                            if (!TN.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                            break;
                        }
                    }
                    foreach (TreeNode TN in tv_target.Nodes)
                    {
                        if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                        {
                            foreach (TreeNode SubTN in TN.Nodes)
                            {
                                if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == map.TargetPath)
                                {
                                    if (!SubTN.Text.EndsWith(" *"))
                                    {
                                        break;
                                    }
                                    SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == map.TargetPath)
                        {
                            if (!TN.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                            break;
                        }
                    }

                    for (int i = SelectedObject.Mappings.Count - 1; i >= 0; i--)
                    {
                        if ((map.SourcePath == SelectedObject.Mappings[i].SourcePath) && (map.TargetPath == SelectedObject.Mappings[i].TargetPath))
                        {
                            SelectedObject.Mappings.RemoveAt(i);
                        }
                    }
                }
                SelectedObject.HasChanged = true;
                ValueChanged?.Invoke("Mappings", SelectedObject.Mappings);
                LoadMappings();
            }
        }

        /// <summary>
        /// Uses only the first selected row. It strips the stars from the old nodes and then
        /// rewrites that same mapping object in place with the currently selected source and target
        /// nodes. Update is enabled only when both trees have a node selected. The refresh in
        /// LoadMappings puts the stars on the new nodes.
        /// </summary>
        private void btn_update_Click(object sender, EventArgs e)
        {
            if (MappingList.SelectedItems.Count > 0)
            {
                {
                    VeltevikMapping OldMap = (VeltevikMapping)MappingList.SelectedItems[0].Tag;
                    if (OldMap != null)
                    {
                        foreach (TreeNode TN in tv_source.Nodes)
                        {
                            if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                            {
                                foreach (TreeNode SubTN in TN.Nodes)
                                {
                                    if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == OldMap.SourcePath)
                                    {
                                        if (!SubTN.Text.EndsWith(" *"))
                                        {
                                            break;
                                        }
                                        SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                                        break;
                                    }
                                }
                            }
                            if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == OldMap.SourcePath)
                            {
                                if (!TN.Text.EndsWith(" *"))
                                {
                                    break;
                                }
                                TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                                break;
                            }
                        }
                        foreach (TreeNode TN in tv_target.Nodes)
                        {
                            if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                            {
                                foreach (TreeNode SubTN in TN.Nodes)
                                {
                                    if (SubTN.Tag != null && ((ColumnNode)SubTN.Tag).ColumnPath == OldMap.TargetPath)
                                    {
                                        if (!SubTN.Text.EndsWith(" *"))
                                        {
                                            break;
                                        }
                                        SubTN.Text = SubTN.Text.Substring(0, SubTN.Text.Length - 2);
                                        break;
                                    }
                                }
                            }

                            if (TN.Tag != null && ((ColumnNode)TN.Tag).ColumnPath == OldMap.TargetPath)
                            {
                                if (!TN.Text.EndsWith(" *"))
                                {
                                    break;
                                }
                                TN.Text = TN.Text.Substring(0, TN.Text.Length - 2);
                                break;
                            }
                        }

                        OldMap.SourcePath = ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath;
                        OldMap.SourceColumn = ((ColumnNode)tv_source.SelectedNode.Tag).Column;
                        OldMap.TargetPath = ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath;
                        OldMap.TargetColumn = ((ColumnNode)tv_target.SelectedNode.Tag).Column;

                        SelectedObject.HasChanged = true;
                        ValueChanged?.Invoke("Mappings", SelectedObject.Mappings);
                        LoadMappings();
                    }
                }
            }
        }

        /// <summary>
        /// Searches only once at least two characters are entered. The text is matched
        /// case-insensitively as a substring of each node's displayed text, which includes the
        /// caption and any " *". Every match turns orange and is selected in turn, so the last
        /// match stays selected, and non-matches are reset. Group nodes themselves are never
        /// matched. Shorter text leaves the earlier highlights as they were.
        /// </summary>
        private void tb_searchsource_KeyUp(object sender, KeyEventArgs e)
        {
            if (tb_searchsource.Text.Length >= 2)
            {
                bool Found = false;
                foreach (TreeNode TN in tv_source.Nodes)
                {
                    if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                    {
                        foreach (TreeNode SubTN in TN.Nodes)
                        {
                            if (SubTN.Text.ToLower().Contains(tb_searchsource.Text.ToLower()))
                            {
                                SubTN.EnsureVisible();
                                tv_source.SelectedNode = SubTN;
                                SubTN.BackColor = Color.Orange;
                                Found = true;
                            }
                            else
                            {
                                SubTN.BackColor = SystemColors.Window;
                            }
                        }
                    }
                    if (TN.Tag != null)
                    {
                        if (TN.Text.ToLower().Contains(tb_searchsource.Text.ToLower()))
                        {
                            TN.EnsureVisible();
                            tv_source.SelectedNode = TN;
                            TN.BackColor = Color.Orange;
                            Found = true;
                        }
                        else
                        {
                            TN.BackColor = SystemColors.Window;
                        }
                    }
                }
                if (Found)
                {
                    tb_searchsource.BackColor = Color.LawnGreen;
                }
                else
                {
                    tb_searchsource.BackColor = Color.Salmon;
                }
            }
        }

        /// <summary>
        /// Resets only the search box color when it is blank; node highlights stay until the next
        /// search.
        /// </summary>
        private void tb_searchsource_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tb_searchsource.Text.Trim()))
            {
                tb_searchsource.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// Same search as for the source tree, applied to the target tree and its search box.
        /// </summary>
        private void tb_searchtarget_KeyUp(object sender, KeyEventArgs e)
        {

            if (tb_searchtarget.Text.Length >= 2)
            {
                bool Found = false;
                foreach (TreeNode TN in tv_target.Nodes)
                {
                    if (TN.Tag == null && TN.Nodes.Count > 0)// its a group:
                    {
                        foreach (TreeNode SubTN in TN.Nodes)
                        {
                            if (SubTN.Text.ToLower().Contains(tb_searchtarget.Text.ToLower()))
                            {
                                SubTN.EnsureVisible();
                                tv_target.SelectedNode = SubTN;
                                SubTN.BackColor = Color.Orange;
                                Found = true;
                            }
                            else
                            {
                                SubTN.BackColor = SystemColors.Window;
                            }
                        }
                    }
                    if (TN.Tag != null)
                    {
                        if (TN.Text.ToLower().Contains(tb_searchtarget.Text.ToLower()))
                        {
                            TN.EnsureVisible();
                            tv_target.SelectedNode = TN;
                            TN.BackColor = Color.Orange;
                            Found = true;
                        }
                        else
                        {
                            TN.BackColor = SystemColors.Window;
                        }
                    }
                }
                if (Found)
                {
                    tb_searchtarget.BackColor = Color.LawnGreen;
                }
                else
                {
                    tb_searchtarget.BackColor = Color.Salmon;
                }
            }
        }

        private void tb_searchtarget_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tb_searchtarget.Text.Trim()))
            {
                tb_searchtarget.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// Disposes the designer's component container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from resources and attaches the tree, button and search-box handlers.
        /// The mapping list's handler is attached separately in LoadMappings because that list is
        /// recreated each time.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DefaultProcessMappingControl));
            groupBox1 = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            tv_source = new TreeView();
            tv_target = new TreeView();
            tableLayoutPanel4 = new TableLayoutPanel();
            label1 = new Label();
            tb_searchsource = new TextBox();
            label3 = new Label();
            tableLayoutPanel5 = new TableLayoutPanel();
            tb_searchtarget = new TextBox();
            label4 = new Label();
            label2 = new Label();
            tableLayoutPanel3 = new TableLayoutPanel();
            btn_update = new Button();
            btn_add = new Button();
            btn_remove = new Button();
            MappingPanel = new Panel();
            groupBox1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            tableLayoutPanel5.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(tableLayoutPanel1);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel3, 0, 1);
            tableLayoutPanel1.Controls.Add(MappingPanel, 0, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
            tableLayoutPanel2.Controls.Add(tv_source, 0, 1);
            tableLayoutPanel2.Controls.Add(tv_target, 1, 1);
            tableLayoutPanel2.Controls.Add(tableLayoutPanel4, 0, 0);
            tableLayoutPanel2.Controls.Add(tableLayoutPanel5, 1, 0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tv_source
            // 
            resources.ApplyResources(tv_source, "tv_source");
            tv_source.HideSelection = false;
            tv_source.Name = "tv_source";
            tv_source.ShowNodeToolTips = true;
            tv_source.AfterSelect += new TreeViewEventHandler(tv_source_AfterSelect);
            // 
            // tv_target
            // 
            resources.ApplyResources(tv_target, "tv_target");
            tv_target.HideSelection = false;
            tv_target.Name = "tv_target";
            tv_target.ShowNodeToolTips = true;
            tv_target.AfterSelect += new TreeViewEventHandler(tv_target_AfterSelect);
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(tableLayoutPanel4, "tableLayoutPanel4");
            tableLayoutPanel4.Controls.Add(label1, 0, 0);
            tableLayoutPanel4.Controls.Add(tb_searchsource, 2, 0);
            tableLayoutPanel4.Controls.Add(label3, 1, 0);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // tb_searchsource
            // 
            resources.ApplyResources(tb_searchsource, "tb_searchsource");
            tb_searchsource.Name = "tb_searchsource";
            tb_searchsource.TextChanged += new EventHandler(tb_searchsource_TextChanged);
            tb_searchsource.KeyUp += new KeyEventHandler(tb_searchsource_KeyUp);
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(tableLayoutPanel5, "tableLayoutPanel5");
            tableLayoutPanel5.Controls.Add(tb_searchtarget, 2, 0);
            tableLayoutPanel5.Controls.Add(label4, 1, 0);
            tableLayoutPanel5.Controls.Add(label2, 0, 0);
            tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // tb_searchtarget
            // 
            resources.ApplyResources(tb_searchtarget, "tb_searchtarget");
            tb_searchtarget.Name = "tb_searchtarget";
            tb_searchtarget.TextChanged += new EventHandler(tb_searchtarget_TextChanged);
            tb_searchtarget.KeyUp += new KeyEventHandler(tb_searchtarget_KeyUp);
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(tableLayoutPanel3, "tableLayoutPanel3");
            tableLayoutPanel3.Controls.Add(btn_update, 0, 0);
            tableLayoutPanel3.Controls.Add(btn_add, 0, 0);
            tableLayoutPanel3.Controls.Add(btn_remove, 2, 0);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // btn_update
            // 
            resources.ApplyResources(btn_update, "btn_update");
            btn_update.Name = "btn_update";
            btn_update.UseVisualStyleBackColor = true;
            btn_update.Click += new EventHandler(btn_update_Click);
            // 
            // btn_add
            // 
            resources.ApplyResources(btn_add, "btn_add");
            btn_add.Name = "btn_add";
            btn_add.UseVisualStyleBackColor = true;
            btn_add.Click += new EventHandler(btn_add_Click);
            // 
            // btn_remove
            // 
            resources.ApplyResources(btn_remove, "btn_remove");
            btn_remove.Name = "btn_remove";
            btn_remove.UseVisualStyleBackColor = true;
            btn_remove.Click += new EventHandler(btn_remove_Click);
            // 
            // MappingPanel
            // 
            resources.ApplyResources(MappingPanel, "MappingPanel");
            MappingPanel.Name = "MappingPanel";
            // 
            // DefaultProcessMappingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(groupBox1);
            this.Name = "DefaultProcessMappingControl";
            groupBox1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            tableLayoutPanel5.ResumeLayout(false);
            tableLayoutPanel5.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
