/*
 * Lets the user edit the field mappings of a process object (a ProcessBase) and offers to fix
 * mappings that do not fit. The constructor calls LoadParams, which fills two trees with the
 * columns of the source and target schema objects, records a ColumnNode for each column, and then
 * rebuilds the list of existing mappings. As the list shows each mapping, BeforeItemRefresh
 * matches its paths against those node lists, sets its error text and colour, and adds a " *"
 * marker to the tree nodes it uses. The add, update and remove buttons and the context menus
 * change SelectedObject.Mappings directly, set HasChanged, and reload the list. The type and
 * length fixes append a parsing or regex step to SelectedObject.ConversionSteps, point the mapping
 * at the new column, and rebuild everything.
 */
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Licence;
using VELTEVIK.DataConversion;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VELTEVIK.Common.Controls
{
    public partial class MainMappingControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        /// <summary>
        /// The caption comes from the localized string table each time the property is read, so it
        /// follows the current language rather than being fixed at construction.
        /// </summary>
        public string DisplayName { get { return GlobalLocalizedStrings.Localize("CAPT_MappingReceipt"); } }
        /// <summary>
        /// The process being edited. Its Mappings, ConversionSteps, Params, Source and Target
        /// schemas are read and changed in place by the handlers below; the control keeps no
        /// separate copy.
        /// </summary>
        public ProcessBase SelectedObject { get; set; }
        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
        public VoidDelegate BeforeOpen { get; set; }
        public VoidDelegate BeforeSave { get; set; }
        /// <summary>
        /// Raised with the key "Mappings" and the process's mapping list after an add, update,
        /// remove or automatic fix. It is raised only when a handler is subscribed.
        /// </summary>
        public event VoidDelegate<string, object> ValueChanged;
        public event VoidDelegate<bool, string> StatusChanged;
        /// <summary>
        /// Ties a schema column to the dotted path a mapping stores for it. Every column tree node
        /// carries one in its Tag, and the AllSourceColumnNodes and AllTargetColumnNodes lists hold
        /// the same instances for lookup by path.
        /// </summary>
        public class ColumnNode
        {
            public VeltevikSchemaColumn Column;
            public string ColumnPath;
            public ColumnNode(VeltevikSchemaColumn _Column, string _ColumnPath)
            {
                // Stores the result of Copy() rather than the column passed in, so changes made
                // through a mapping's column reference do not reach the schema object's own column
                // list through this node.
                Column = _Column.Copy();
                ColumnPath = _ColumnPath;
            }

            /// <summary>
            /// Compares column names only and ignores ColumnPath, so two nodes from different
            /// objects that share a column name count as equal. This is an overload with a
            /// ColumnNode parameter, not an override of object.Equals, so List.Find, Contains and
            /// similar calls do not use it.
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
        /// <summary>
        /// Rebuilt by LoadSourceTree and LoadTargetTree. BeforeItemRefresh searches them by
        /// ColumnPath to resolve each mapping, so a mapping whose path is not in the list is shown
        /// as missing its column.
        /// </summary>
        private List<ColumnNode> AllSourceColumnNodes = new List<ColumnNode>();
        private List<ColumnNode> AllTargetColumnNodes = new List<ColumnNode>();
        /// <summary>
        /// Replaced with a new instance on every LoadMappings call. Code that holds a reference to
        /// an earlier instance keeps a list that is no longer on screen.
        /// </summary>
        public DynamicListView<VeltevikMapping> MappingList = new DynamicListView<VeltevikMapping>();

        public MainMappingControl(ProcessBase selectedObject)
        {
			// Must run before LoadParams, because the tree loads and the mapping list use
			// tv_source, tv_target and MappingPanel, which the designer code creates.
			this.InitializeComponent();

            SelectedObject = selectedObject;

            // Load GUI
            LoadParams();
        }

        /// <summary>
        /// The trees are loaded before the mappings because BeforeItemRefresh resolves each mapping
        /// against the node lists that the tree loads fill, and it also marks their tree nodes. If
        /// the order were reversed, the lookups would find nothing and every mapping would be
        /// flagged as missing its source.
        /// </summary>
        public void LoadParams()
        {
            // Load Source tree
            LoadSourceTree();

            // Load Target tree
            LoadTargetTree();

            // Load Existing Mappings
            LoadMappings();
        }

        /// <summary>
        /// Throws away the current list control and builds a new one, so that after any change the
        /// grouping, columns and per-item checks are applied again to the current Mappings.
        /// </summary>
        public void LoadMappings()
        {
            // Clearing the panel first keeps exactly one list in MappingPanel. Without it, each
            // reload would stack another docked list behind the old one.
            this.MappingPanel.Controls.Clear();
            this.MappingList = new DynamicListView<VeltevikMapping>();
            this.MappingList.MultiSelect = true;
            // The lambda reads SelectedObject.Mappings each time it is called, not once here, so a
            // later Refresh shows mappings added or removed since this point.
            this.MappingList.GetDataMethod = () => { return this.SelectedObject.Mappings; };
            this.MappingList.GroupMember = "FullTargetObject";
            // Each pair is a localized column header and the member path read from the mapping.
            // Nested paths such as "SourceColumn.FullName" go through the resolved column objects
            // that BeforeItemRefresh assigns.
            this.MappingList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>() {
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingSource"), "FullSourceObject"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingSourceField"), "SourceColumn.FullName"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingSourceType"), "SourceColumn.ColumnTypeName"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingSourceLength"), "SourceColumn.DisplayMaxLength"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingTargetField"), "TargetColumn.FullName"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingTargetType"), "TargetColumn.ColumnTypeName"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingTargetLength"), "TargetColumn.DisplayMaxLength"),
                        new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_MappingMessage"), "Error")
                            });
            // Gives the list this control's per-item check. The check takes each mapping together
            // with its ListViewItem, so it can set both the mapping's Error text and the row
            // colour.
            this.MappingList.BeforeItemRefresh = BeforeItemRefresh;
            this.MappingList.Dock = DockStyle.Fill;
            this.MappingList.SelectedIndexChanged += MappingList_SelectedIndexChanged;
            this.MappingList.Title = GlobalLocalizedStrings.Localize("CAPT_ExistingMappings");
            // Two menu builders: one for a single selected mapping and one for several. Each
            // returns a fresh ContextMenu whose items carry the mapping or list in Tag for the
            // click handlers.
            this.MappingList.GetContexMenuDelegate = GetMappingContextMenu;
            this.MappingList.GetMultiContexMenuDelegate = GetMultiMappingContextMenu;
            this.MappingPanel.Controls.Add(this.MappingList);

            this.MappingList.Refresh();
        }

        /// <summary>
        /// Validates one mapping and marks the tree nodes it uses. The error checks run in order
        /// and the first that fails sets Error and turns the row red. If no check fails, Error
        /// becomes empty. Either way, the matching source and target tree nodes get a " *" suffix.
        /// </summary>
        private void BeforeItemRefresh(VeltevikMapping Mapping, ListViewItem li)
        {
            // Setting this makes the sub-items take the item's ForeColor, so a red row is red in
            // every column, not only the first.
            li.UseItemStyleForSubItems = true;
            // Lookup is by exact, case-sensitive ColumnPath, e.g. a mapping with SourcePath
            // "Orders.Amount" matches only a node built from object "Orders" and column "Amount".
            var SourceNode = this.AllSourceColumnNodes.Find(item => item.ColumnPath == Mapping.SourcePath);
            var TargetNode = this.AllTargetColumnNodes.Find(item => item.ColumnPath == Mapping.TargetPath);

            if (SourceNode != null)
            {
                // Replaces the stored column with the current schema's column for that path, so
                // type and length checks below use the schema as now loaded rather than what was
                // saved with the mapping.
                Mapping.SourceColumn = SourceNode.Column;
            }

            if (TargetNode != null)
            {
                Mapping.TargetColumn = TargetNode.Column;
            }

            // A missing source is checked before a missing target, so a mapping lacking both shows
            // only the source message.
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
            else if (VeltevikLicenceInfo.Instance.IsBasicVersion && !this.SelectedObject.IsAllowedMappingForBasic(Mapping))
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_MappingNotLicensed");
                li.ForeColor = Color.Red;
            }
            else if (Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString)
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_TypeMismatch");
                li.ForeColor = Color.Red;
            }
            else if (Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength &&
                Mapping.TargetColumn.MaxLength > 0)
            {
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
                // An empty Error means the mapping passed every check.
                Mapping.Error = "";
            }

            // Walks the top-level source nodes and, for group nodes (Tag null with children), one
            // level of their children. It appends " *" to a node whose ColumnPath equals
            // SourcePath unless it already ends with it, which keeps a column used by several
            // mappings from collecting several stars.
            foreach (TreeNode n in this.tv_source.Nodes)
            {
                if (n.Tag == null && n.Nodes.Count > 0)
                {
                    foreach (TreeNode n2 in n.Nodes)
                    {
                        if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == Mapping.SourcePath)
                        {
                            if (n2.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            else
                            {
                                n2.Text += " *";
                                break;
                            }
                        }
                    }
                }
                // A direct top-level match stops the scan at once. A match inside a group only
                // leaves that group's inner loop.
                if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == Mapping.SourcePath)
                {
                    if (n.Text.EndsWith(" *"))
                    {
                        break;
                    }
                    else
                    {
                        n.Text += " *";
                        break;
                    }
                }
            }

            // Same marking for the target tree, matched on TargetPath.
            foreach (TreeNode n in this.tv_target.Nodes)
            {
                if (n.Tag == null && n.Nodes.Count > 0)
                {
                    foreach (TreeNode n2 in n.Nodes)
                    {
                        if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == Mapping.TargetPath)
                        {
                            if (n2.Text.EndsWith(" *"))
                            {
                                break;
                            }
                            else
                            {
                                n2.Text += " *";
                                break;
                            }
                        }
                    }
                }
                if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == Mapping.TargetPath)
                {
                    if (n.Text.EndsWith(" *"))
                    {
                        break;
                    }
                    else
                    {
                        n.Text += " *";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the source tree and its node list from scratch. The list is replaced before
        /// loading, so nodes from a previous source object cannot satisfy lookups.
        /// </summary>
        public void LoadSourceTree()
        {
            this.AllSourceColumnNodes = new List<ColumnNode>();
            this.tv_source.Nodes.Clear();
            string SourceObjectName = this.SelectedObject.SourceObject;

            // With no source object name, no source connection or no schema objects, the tree
            // stays empty and every mapping will report a missing source column.
            if (!String.IsNullOrEmpty(SourceObjectName) && this.SelectedObject.Source != null && this.SelectedObject.Source.SchemaObjects != null)
            {
                // The object name is matched case-insensitively by lower-casing both sides. If no
                // object matches, the tree is left empty.
                VeltevikSchemaObject MainObject = this.SelectedObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObjectName.ToLower());

                if (MainObject != null)
                {
                    // True here asks LoadTree to add the columns produced by conversion steps, so
                    // mappings can use outputs of parsing or regex steps as sources.
                    this.LoadTree(this.tv_source, MainObject, true, this.AllSourceColumnNodes);
                }
            }
        }

        /// <summary>
        /// Mirror of LoadSourceTree for the target side. It passes false, so conversion outputs
        /// never appear as targets.
        /// </summary>
        public void LoadTargetTree()
        {
            this.AllTargetColumnNodes = new List<ColumnNode>();
            this.tv_target.Nodes.Clear();
            string TargetObjectName = this.SelectedObject.TargetObject;

            if (!String.IsNullOrEmpty(TargetObjectName) && this.SelectedObject.Target != null && this.SelectedObject.Target.SchemaObjects != null)
            {
                VeltevikSchemaObject MainObject = this.SelectedObject.Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObjectName.ToLower());

                if (MainObject != null)
                {
                    this.LoadTree(this.tv_target, MainObject, false, this.AllTargetColumnNodes);
                }
            }
        }

        /// <summary>
        /// Adds one flat node per column of TreeObject to TargetTree, with path
        /// "ObjectName.ColumnName", and records each ColumnNode in ColumnNodeList. Optionally it
        /// appends the columns reported by the conversion steps.
        /// </summary>
        public void LoadTree(TreeView TargetTree, VeltevikSchemaObject TreeObject, bool ShowConversionColumns, List<ColumnNode> ColumnNodeList)
        {           
            var ColumnList = new List<VeltevikSchemaColumn>(TreeObject.Columns);
            // Sorts on the same text the node will show, so the tree is alphabetical by what the
            // user sees: a column named "ID" with caption "Key" sorts as "Key (ID)", not as "ID".
            ColumnList.Sort(delegate (VeltevikSchemaColumn C1, VeltevikSchemaColumn C2)
                {
                    string Name1 = C1.Name;
                    string Name2 = C2.Name;
                    if (!String.IsNullOrEmpty(C1.Caption)) Name1 = C1.Caption + " (" + Name1 + ")";
                    if (!String.IsNullOrEmpty(C2.Caption)) Name2 = C2.Caption + " (" + Name2 + ")";
                    return Name1.CompareTo(Name2);
                });

            foreach (VeltevikSchemaColumn col in ColumnList)
            {
                TreeNode n2 = new TreeNode(col.Name);
                if (!String.IsNullOrEmpty(col.Caption))
                {
                    // A caption is shown first with the real name in brackets, e.g. "Key (ID)".
                    // BeforeItemRefresh may later append " *" to this text.
                    n2.Text = col.Caption + " (" + n2.Text + ")";
                }
                ColumnNode c = new ColumnNode(col, TreeObject.Name + "." + col.Name);
                n2.Tag = c;
                // These colour checks are not exclusive. A read-only key ends up gray, since the
                // read-only check runs after the key check, and red is used only for required
                // columns that are neither key nor read-only.
                if (col.IsUniqueKey)
                {
                    n2.ForeColor = Color.Blue;
                }
                if (col.ReadOnly)
                {
                    n2.ForeColor = Color.Gray;
                }
                if (!col.Nillable && !col.ReadOnly && !col.IsUniqueKey)
                {
                    n2.ForeColor = Color.Red;
                }
                n2.ToolTipText = GetToolTipText(col);
                // The same ColumnNode instance goes into the list and into the node's Tag, so
                // lookups by path and selections in the tree refer to one object.
                ColumnNodeList.Add(c);

                TargetTree.Nodes.Add(n2);
            }

            // Add columns produced by converson Steps
            if (ShowConversionColumns)
            {
                // A converter is built from the process's current conversion steps each time, so
                // columns added by SolveTypeError or SolveLengthError show up after the next tree
                // load.
                VeltevikDataConverter Converter = new VeltevikDataConverter(this.SelectedObject.ConversionSteps);

                foreach (var col in Converter.GetNewColumns())
                {
                    // Conversion output columns get no caption text or colour, only the name and a
                    // tooltip.
                    TreeNode n2 = new TreeNode(col.Name);
                    // Output columns are prefixed with the main object's name, giving paths of the
                    // same form as ordinary columns, such as "Orders.AMOUNT_NUM".
                    ColumnNode c = new ColumnNode(col, TreeObject.Name + "." + col.Name);
                    n2.Tag = c;
                    n2.ToolTipText = GetToolTipText(col);
                    ColumnNodeList.Add(c);

                    TargetTree.Nodes.Add(n2);
                }
            }
        }

        private TreeNode CreateNode(string NodeCaption, string TagPrefix, VeltevikSchemaObject TreeObject, List<ColumnNode> ColumnNodeList)
        {
            TreeNode n1 = new TreeNode(NodeCaption);

            if (TreeObject.ObjectGroups != null)
            {
                if (TreeObject.ObjectGroups.Count > 0)
                {
                    foreach (VeltevikSchemaObjectGroup Child in TreeObject.ObjectGroups)
                    {
                        VeltevikSchemaObject NewSchemaObject = Child.SchemaObject;
                        List<string> LinkTypes = Child.LinkTypes;
                        if (LinkTypes == null) LinkTypes = new List<string>();
                        if (LinkTypes.Count == 0) LinkTypes.Add("");

                        foreach (string LinkType in LinkTypes)
                        {
                            string NodeName = NewSchemaObject.Name + "." + LinkType;
                            string NewPrefix = TagPrefix + "." + NodeName;
                            n1.Nodes.Add(CreateNode(NodeName, NewPrefix, NewSchemaObject, ColumnNodeList));
                        }
                    }
                }
            }
                        
            var ColumnList = new List<VeltevikSchemaColumn>(TreeObject.Columns);
            ColumnList.Sort(delegate (VeltevikSchemaColumn C1, VeltevikSchemaColumn C2)
            {
                string Name1 = C1.Name;
                string Name2 = C2.Name;
                if (!String.IsNullOrEmpty(C1.Caption)) Name1 = C1.Caption + " (" + Name1 + ")";
                if (!String.IsNullOrEmpty(C2.Caption)) Name2 = C2.Caption + " (" + Name2 + ")";
                return Name1.CompareTo(Name2);
            });

            foreach (VeltevikSchemaColumn col in ColumnList)
            {
                TreeNode n2 = new TreeNode(col.Name);
                if (!String.IsNullOrEmpty(col.Caption))
                {
                    n2.Text = col.Caption + " (" + n2.Text + ")";
                }
                ColumnNode c = new ColumnNode(col, TagPrefix + "." + col.Name);
                n2.Tag = c;
                if (col.IsUniqueKey) {
                    n2.ForeColor = Color.Blue;
                }
                else if (col.ReadOnly)
                {
                    n2.ForeColor = Color.Gray;
                }
                else if (!col.Nillable)
                {
                    n2.ForeColor = Color.Red;
                }
                ColumnNodeList.Add(c);
                n2.ToolTipText = GetToolTipText(col);

                n1.Nodes.Add(n2);
            }

            return n1;
        }

        /// <summary>
        /// Builds "Name (type description" plus "[DisplayMaxLength]" for String and MultiString
        /// columns, then ")" and a line break, then the localized key, read-only and required
        /// labels joined with no separator.
        /// </summary>
        string GetToolTipText(VeltevikSchemaColumn col)
        {
            // Writes tooltip text for a schema column
            string result = "";
            result += col.Name + " (" + VeltevikUtils.GetEnumDescription(col.ColumnType);
            switch (col.ColumnType)
            {
                case ColumnTypes.String:
                case ColumnTypes.MultiString:
                    result += "[" + col.DisplayMaxLength.ToString() + "]";
                    break;
            }
            result += ")" + Environment.NewLine;
            if (col.IsUniqueKey)
                result += GlobalLocalizedStrings.Localize("PrimaryKey");
            if (col.ReadOnly)
                result += GlobalLocalizedStrings.Localize("ReadOnly");
            if (!col.Nillable)
                result += GlobalLocalizedStrings.Localize("Required");
            // Trim() removes surrounding whitespace, including the line break when no labels
            // follow, and Trim(',') then removes commas left at either end.
            return result.Trim().Trim(',');
        }

        private string GetParam(string Name)
        {
            if (this.SelectedObject.Params == null) 
            {
                return "";
            }
            VeltevikParam p = this.SelectedObject.Params.Find(item => item.Name == Name);
            if (p != null)
            {
                return p.Value.ToVeltevikString();
            }
            return "";
        }

        private void SetParam(string Name, string Value)
        {
            if (this.SelectedObject.Params == null)
            {
                this.SelectedObject.Params = new List<VeltevikParam>();
            }
            VeltevikParam p = this.SelectedObject.Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (p == null)
            {
                this.SelectedObject.Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                p.Value = Value;
            }
        }

        /// <summary>
        /// Offers at most one fix, matching the first of the type and length checks in
        /// BeforeItemRefresh that applies, followed by a separator and Delete. Delete is always
        /// offered. The mapping is stored in each item's Tag so the handler can recover it.
        /// </summary>
        private ContextMenu GetMappingContextMenu(VeltevikMapping Mapping)
        {
            ContextMenu m = new ContextMenu();
            m.Tag = Mapping;
            // Uses the same type condition as BeforeItemRefresh, so the convert option appears
            // exactly for mappings whose target is not a string type and whose type differs.
            if (Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString)
            {
                m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mapping_TypeError_Clicked) { Tag = Mapping });
                m.MenuItems.Add(new MenuItem("-"));
            }
            else if (Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength &&
                Mapping.TargetColumn.MaxLength > 0)
            {
                m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mapping_LengthError_Clicked) { Tag = Mapping });
                m.MenuItems.Add(new MenuItem("-"));
            }
            m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mapping_Delete_Clicked) { Tag = Mapping });
            return m;
        }

        /// <summary>
        /// Shows the convert option if any selected mapping has a type mismatch, otherwise the
        /// truncate option if any has a length overflow. The handlers then filter the list again,
        /// so only the mappings that qualify are changed.
        /// </summary>
        private ContextMenu GetMultiMappingContextMenu(List<VeltevikMapping> Mappings)
        {
            ContextMenu m = new ContextMenu();
            m.Tag = Mappings;

            if (Mappings.Find(Mapping => Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString) != null)
            {
                m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mappings_TypeError_Clicked) { Tag = Mappings });
                m.MenuItems.Add(new MenuItem("-"));
            }
            else if (Mappings.Find(Mapping => Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0) != null)
            {
                m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mappings_LengthError_Clicked) { Tag = Mappings });
                m.MenuItems.Add(new MenuItem("-"));
            }
            m.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mappings_Delete_Clicked) { Tag = Mappings });
            return m;
        }

        /// <summary>
        /// Removes the mapping, marks the process as changed and rebuilds the list, which also
        /// marks tree nodes again for the mappings that remain.
        /// </summary>
        private void Mapping_Delete_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping Mapping = (VeltevikMapping)((MenuItem)sender).Tag;
            Delete_Mapping(Mapping);
            this.SelectedObject.HasChanged = true;
            this.LoadMappings();
        }

        /// <summary>
        /// Each mapping is removed by its path pair, so deleting several mappings that share a pair
        /// is the same as deleting one of them.
        /// </summary>
        private void Mappings_Delete_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping>Mappings = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            foreach (var Mapping in Mappings)
            {
                Delete_Mapping(Mapping);
            }
            this.SelectedObject.HasChanged = true;
            this.LoadMappings();
        }

        /// <summary>
        /// Removes the " *" suffix from the first tree nodes matching the mapping's source and
        /// target paths, then removes every mapping in SelectedObject.Mappings with the same source
        /// and target path pair.
        /// </summary>
        private void Delete_Mapping(VeltevikMapping SelectedMapping)
        {
            // Remove Rename
            foreach (TreeNode n in this.tv_source.Nodes)
            {
                if (n.Tag == null && n.Nodes.Count > 0)
                {
                    foreach (TreeNode n2 in n.Nodes)
                    {
                        if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.SourcePath)
                        {
                            if (n2.Text.EndsWith(" *"))
                            {
                                // Dropping the last two characters removes exactly the " *" added
                                // in BeforeItemRefresh, e.g. "Key (ID) *" becomes "Key (ID)".
                                n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.SourcePath)
                {
                    if (n.Text.EndsWith(" *"))
                    {
                        n.Text = n.Text.Substring(0, n.Text.Length - 2);
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            foreach (TreeNode n in this.tv_target.Nodes)
            {
                if (n.Tag == null && n.Nodes.Count > 0)
                {
                    foreach (TreeNode n2 in n.Nodes)
                    {
                        if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.TargetPath)
                        {
                            if (n2.Text.EndsWith(" *"))
                            {
                                n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.TargetPath)
                {
                    if (n.Text.EndsWith(" *"))
                    {
                        n.Text = n.Text.Substring(0, n.Text.Length - 2);
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Remove the selcted Mapping
            for (int j = this.SelectedObject.Mappings.Count - 1; j >= 0; j--)
            {
                if (SelectedMapping.SourcePath == this.SelectedObject.Mappings[j].SourcePath &&
                    SelectedMapping.TargetPath == this.SelectedObject.Mappings[j].TargetPath)
                {
                    this.SelectedObject.Mappings.RemoveAt(j);
                }
            }
        }

        private void Mapping_TypeError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping Mapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveTypeError(Mapping);
        }

        /// <summary>
        /// Filters with the same type condition the menu used, so mappings in a multi-selection
        /// that have no type error are left as they are.
        /// </summary>
        private void Mappings_TypeError_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> Mappings = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            Mappings.FindAll(Mapping => Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString).ForEach(m =>
                {
                    SolveTypeError(m);
                });
        }

        /// <summary>
        /// Adds a parsing step that turns the source column into a new column of the target's type
        /// and points the mapping at that new column. For a String or MultiString target no parse
        /// entry is created, and the method changes nothing.
        /// </summary>
        private void SolveTypeError(VeltevikMapping SelectedMapping)
        {
            ParsingOperation NewOper = new ParsingOperation();
            NewOper.Name = SelectedMapping.SourceColumn.Name;
            NewOper.TargetColumns = new List<VeltevikSchemaColumn>();
            NewOper.ParsingList = new List<ParsingOperation.ParsingSet>();
            NewOper.NewOutputColumns = new List<VeltevikSchemaColumn>();

            // The new output column starts as a copy of the source column, so it keeps the
            // source's other settings while taking a new name and type below.
            VeltevikSchemaColumn Target = SelectedMapping.SourceColumn.Copy();

            // Existing columns of the source object, plus the outputs of the current conversion
            // steps, are collected so the new column's name can be made unique against both.
            VeltevikSchemaObject MainObject = this.SelectedObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == this.SelectedObject.SourceObject.ToLower());
            List<VeltevikSchemaColumn> AllColumns = VeltevikUtils.GetAllObjectColumns(MainObject);
            VeltevikDataConverter Converter = new VeltevikDataConverter(this.SelectedObject.ConversionSteps);
            AllColumns.AddRange(Converter.GetNewColumns());

            switch(SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    // Names are the upper-cased source name plus a type suffix, e.g. source
                    // "Amount" with an Integer target becomes "AMOUNT_INT", and with a Numeric
                    // target "AMOUNT_NUM".
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_INT";
                    Target.ColumnType = ColumnTypes.Integer;
                    break;
                case ColumnTypes.Numeric:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_NUM";
                    Target.ColumnType = ColumnTypes.Numeric;
                    break;
                case ColumnTypes.Datetime:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_DATE";
                    Target.ColumnType = ColumnTypes.Datetime;
                    break;
                case ColumnTypes.Boolean:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_BOOL";
                    Target.ColumnType = ColumnTypes.Boolean;
                    // Boolean outputs also get a MaxLength of 2, so the later length check
                    // compares against 2 rather than the source's length.
                    Target.MaxLength = 2;
                    break;
                case ColumnTypes.String:
                case ColumnTypes.MultiString:
                    break;
                    break;
            }

            // Add the new column
            if (AllColumns.Find(c => c.Name.ToLower() == Target.Name.ToLower()) != null)
            {
                int Counter = 1;
                while (AllColumns.Find(c => c.Name.ToLower() == (Target.Name.ToLower() + Counter.ToString()).ToLower()) != null)
                {
                    Counter++;
                }
                Target.Name = Target.Name + Counter.ToString();
            }
            NewOper.NewOutputColumns.Add(Target);

            switch (SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    // The parse input is the source path after its first dot, e.g. "Orders.Amount"
                    // gives "Amount". The output is the new column and "int" is the parse format.
                    NewOper.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "int", ""));
                    break;
                case ColumnTypes.Numeric:
                    NewOper.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "double", ""));
                    break;
                case ColumnTypes.Datetime:
                    NewOper.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "datetime", ""));
                    break;
                case ColumnTypes.Boolean:
                    NewOper.ParsingList.Add(new ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "bool", ""));
                    break;
                case ColumnTypes.String:
                case ColumnTypes.MultiString:
                    break;
                    break;
            }

            // With an empty parse list the step is not added and the mapping is left alone, so the
            // method changes nothing for string targets.
            if (NewOper.ParsingList.Count > 0)
            {
                // Order is one past the current number of steps, which places the new step after
                // the existing ones when steps are numbered 1 to n.
                NewOper.Order = this.SelectedObject.ConversionSteps.Count + 1;
                this.SelectedObject.ConversionSteps.Add(NewOper);

                // Set the new target
                SelectedMapping.SourceColumn = Target;
                // The new source path uses the same "ObjectName.ColumnName" form that LoadTree
                // gives to conversion output columns, so after the reload the mapping can resolve
                // to that tree node.
                SelectedMapping.SourcePath = MainObject.Name + "." + Target.Name;

                this.SelectedObject.HasChanged = true;
                if (ValueChanged != null) ValueChanged("Mappings", this.SelectedObject.Mappings);
                // LoadParams reloads both trees before the mapping list, so the converter's new
                // column can be in the source tree before the mapping is checked again.
                this.LoadParams();
            }
        }

        private void Mapping_LengthError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping Mapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveLengthError(Mapping);
        }

        /// <summary>
        /// Filters again with the length condition, so mappings in a multi-selection without a
        /// length problem are left unchanged.
        /// </summary>
        private void Mappings_LengthError_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> Mappings = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            Mappings.FindAll(Mapping => Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0).ForEach(m =>
                {
                    SolveLengthError(m);
                });
        }

        /// <summary>
        /// Adds a regex step that keeps at most the target's MaxLength characters of the source
        /// column in a new string column, then points the mapping at that column.
        /// </summary>
        private void SolveLengthError(VeltevikMapping SelectedMapping)
        {
            RegExOperation NewOper = new RegExOperation();
            NewOper.Name = SelectedMapping.SourceColumn.Name;
            NewOper.TargetColumns = new List<VeltevikSchemaColumn>();
            NewOper.NewOutputColumns = new List<VeltevikSchemaColumn>();
            NewOper.RegExList = new List<RegExOperation.RegExSet>();

            VeltevikSchemaColumn Target = SelectedMapping.SourceColumn.Copy();

            VeltevikSchemaObject MainObject = this.SelectedObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == this.SelectedObject.SourceObject.ToLower());

            List<VeltevikSchemaColumn> AllColumns = VeltevikUtils.GetAllObjectColumns(MainObject);
            VeltevikDataConverter Converter = new VeltevikDataConverter(this.SelectedObject.ConversionSteps);
            AllColumns.AddRange(Converter.GetNewColumns());

            // Add the new column
            NewOper.TargetColumns.Add(Target);
            // The pattern is built from the target length, e.g. a target MaxLength of 50 gives
            // ".{0,50}", which matches the first 50 characters. The step's input is the source
            // column's name.
            NewOper.RegExList.Add(new RegExOperation.RegExSet(Target.Name, @".{0," + SelectedMapping.TargetColumn.MaxLength.ToString() + "}", "Match", 1));
            // The output name replaces dots with underscores and adds "_match1", e.g. "Cust.Name"
            // becomes "Cust_Name_match1".
            VeltevikSchemaColumn NewCol = new VeltevikSchemaColumn(Target.Name.Replace(".", "_") + "_match1", ColumnTypes.String);
            NewOper.NewOutputColumns.Add(NewCol);

            // The step is added only if no column of that name exists yet. If one does, the
            // mapping is still redirected to it, so fixing the same source column twice reuses the
            // earlier output instead of adding a second step.
            if (AllColumns.Find(c => c.Name.ToLower() == (Target.Name.Replace(".","_") + "_match1").ToLower()) == null)
            {
                NewOper.Order = this.SelectedObject.ConversionSteps.Count + 1;
                this.SelectedObject.ConversionSteps.Add(NewOper);
            }
            // Set the new target
            SelectedMapping.SourceColumn = NewCol;
            SelectedMapping.SourcePath = MainObject.Name + "." + NewCol.Name;

            this.SelectedObject.HasChanged = true;
            if (ValueChanged != null) ValueChanged("Mappings", this.SelectedObject.Mappings);
            this.LoadParams();
        }

        /// <summary>
        /// Keeps the trees and buttons in step with the list selection. One selected mapping
        /// highlights its source and target nodes, several allow only Remove, and none disables
        /// both Remove and Update.
        /// </summary>
        private void MappingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count == 1)
            {
                // Select Source
                VeltevikMapping Mapping = (VeltevikMapping)this.MappingList.SelectedItems[0].Tag;
                // The selection is cleared first so a mapping whose column is no longer in the
                // tree leaves nothing selected, instead of an earlier node.
                this.tv_source.SelectedNode = null;
                foreach (TreeNode n in this.tv_source.Nodes)
                {
                    if (n.Tag == null && n.Nodes.Count > 0)
                    {
                        foreach (TreeNode n2 in n.Nodes)
                        {
                            if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == Mapping.SourcePath)
                            {
                                this.tv_source.SelectedNode = n2;
                                break;
                            }
                        }
                    }
                    if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == Mapping.SourcePath)
                    {
                        this.tv_source.SelectedNode = n;
                        break;
                    }
                }

                // Select Target
                this.tv_target.SelectedNode = null;
                foreach (TreeNode n in this.tv_target.Nodes)
                {
                    if (n.Tag == null && n.Nodes.Count > 0)
                    {
                        foreach (TreeNode n2 in n.Nodes)
                        {
                            if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == Mapping.TargetPath)
                            {
                                this.tv_target.SelectedNode = n2;
                                break;
                            }
                        }
                    }
                    if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == Mapping.TargetPath)
                    {
                        this.tv_target.SelectedNode = n;
                        break;
                    }
                }

                this.btn_remove.Enabled = true;

                // Update stays disabled unless both nodes of the selected mapping were found in
                // the trees.
                this.btn_update.Enabled = this.tv_source.SelectedNode != null && this.tv_target.SelectedNode != null;
            }
            else if (this.MappingList.SelectedItems.Count > 1)
            {
                this.btn_remove.Enabled = true;
                this.btn_update.Enabled = false;
            }
            else
            {
                this.btn_remove.Enabled = false;
                this.btn_update.Enabled = false;
            }
        }

        /// <summary>
        /// Add needs a selected node in both trees, and both must carry a ColumnNode. Group nodes
        /// have no Tag and so cannot be used as an end of a mapping.
        /// </summary>
        private void tv_source_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.tv_source.SelectedNode != null && this.tv_target.SelectedNode != null &&
                this.tv_source.SelectedNode.Tag != null && this.tv_target.SelectedNode.Tag != null)
            {
                this.btn_add.Enabled = true;
            }
            else
            {
                this.btn_add.Enabled = false;
            }
            // Update also requires exactly one mapping selected in the list, since it rewrites
            // that mapping's paths.
            this.btn_update.Enabled = this.btn_add.Enabled && this.MappingList.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Same rule as tv_source_AfterSelect, run when the target selection changes.
        /// </summary>
        private void tv_target_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.tv_source.SelectedNode != null && this.tv_target.SelectedNode != null && 
                this.tv_source.SelectedNode.Tag != null && this.tv_target.SelectedNode.Tag != null)
            {
                this.btn_add.Enabled = true;
            }
            else
            {
                this.btn_add.Enabled = false;
            }
            this.btn_update.Enabled = this.btn_add.Enabled && this.MappingList.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Relies on btn_add being enabled only when both trees have a column node selected. A
        /// mapping whose source and target paths are both already present is not added again, and
        /// the click changes nothing.
        /// </summary>
        private void btn_add_Click(object sender, EventArgs e)
        {
            if (this.SelectedObject.Mappings.Find(item => item.SourcePath == ((ColumnNode)this.tv_source.SelectedNode.Tag).ColumnPath && item.TargetPath == ((ColumnNode)this.tv_target.SelectedNode.Tag).ColumnPath) == null)
            {
                VeltevikMapping newMap = new VeltevikMapping();
                newMap.SourcePath = ((ColumnNode)this.tv_source.SelectedNode.Tag).ColumnPath;
                // The mapping takes the same column object that the tree node holds, which is the
                // copy made when the ColumnNode was created.
                newMap.SourceColumn = ((ColumnNode)this.tv_source.SelectedNode.Tag).Column;
                newMap.TargetPath = ((ColumnNode)this.tv_target.SelectedNode.Tag).ColumnPath;
                newMap.TargetColumn = ((ColumnNode)this.tv_target.SelectedNode.Tag).Column;
                this.SelectedObject.Mappings.Add(newMap);

                this.SelectedObject.HasChanged = true;
                if (ValueChanged != null) ValueChanged("Mappings", this.SelectedObject.Mappings);
                this.LoadMappings();
            }
        }

        /// <summary>
        /// For each selected row, removes the star markers of its paths and every mapping with the
        /// same path pair. Then it marks the process as changed, notifies listeners and rebuilds
        /// the list once.
        /// </summary>
        private void btn_remove_Click(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count > 0)
            {
                // The selection is read from the current list while Mappings is changed. The list
                // itself is replaced only after the loop by LoadMappings.
                for (int i = 0; i < this.MappingList.SelectedItems.Count; i++)
                {
                    VeltevikMapping SelectedMapping = (VeltevikMapping)this.MappingList.SelectedItems[i].Tag;

                    // Remove Rename
                    foreach (TreeNode n in this.tv_source.Nodes)
                    {
                        if (n.Tag == null && n.Nodes.Count > 0)
                        {
                            foreach (TreeNode n2 in n.Nodes)
                            {
                                if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.SourcePath)
                                {
                                    if (n2.Text.EndsWith(" *"))
                                    {
                                        n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.SourcePath)
                        {
                            if (n.Text.EndsWith(" *"))
                            {
                                n.Text = n.Text.Substring(0, n.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    foreach (TreeNode n in this.tv_target.Nodes)
                    {
                        if (n.Tag == null && n.Nodes.Count > 0)
                        {
                            foreach (TreeNode n2 in n.Nodes)
                            {
                                if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.TargetPath)
                                {
                                    if (n2.Text.EndsWith(" *"))
                                    {
                                        n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.TargetPath)
                        {
                            if (n.Text.EndsWith(" *"))
                            {
                                n.Text = n.Text.Substring(0, n.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    for (int j = this.SelectedObject.Mappings.Count - 1; j >= 0; j--)
                    {
                        if (SelectedMapping.SourcePath == this.SelectedObject.Mappings[j].SourcePath &&
                            SelectedMapping.TargetPath == this.SelectedObject.Mappings[j].TargetPath)
                        {
                            this.SelectedObject.Mappings.RemoveAt(j);
                        }
                    }
                }

                this.SelectedObject.HasChanged = true;
                if (ValueChanged != null) ValueChanged("Mappings", this.SelectedObject.Mappings);
                this.LoadMappings();
            }
        }

        /// <summary>
        /// Rewrites the first selected mapping to use the currently selected source and target
        /// nodes, after removing the star markers of its old paths. The rebuild then marks the new
        /// paths.
        /// </summary>
        private void btn_update_Click(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count > 0)
            {
                // Only the first selected row is updated. The button handlers enable Update only
                // for a single selection.
                VeltevikMapping SelectedMapping = (VeltevikMapping)this.MappingList.SelectedItems[0].Tag;
                if (SelectedMapping != null)
                {
                    // Remove Rename
                    foreach (TreeNode n in this.tv_source.Nodes)
                    {
                        if (n.Tag == null && n.Nodes.Count > 0)
                        {
                            foreach (TreeNode n2 in n.Nodes)
                            {
                                if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.SourcePath)
                                {
                                    if (n2.Text.EndsWith(" *"))
                                    {
                                        n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.SourcePath)
                        {
                            if (n.Text.EndsWith(" *"))
                            {
                                n.Text = n.Text.Substring(0, n.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    foreach (TreeNode n in this.tv_target.Nodes)
                    {
                        if (n.Tag == null && n.Nodes.Count > 0)
                        {
                            foreach (TreeNode n2 in n.Nodes)
                            {
                                if (n2.Tag != null && ((ColumnNode)n2.Tag).ColumnPath == SelectedMapping.TargetPath)
                                {
                                    if (n2.Text.EndsWith(" *"))
                                    {
                                        n2.Text = n2.Text.Substring(0, n2.Text.Length - 2);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (n.Tag != null && ((ColumnNode)n.Tag).ColumnPath == SelectedMapping.TargetPath)
                        {
                            if (n.Text.EndsWith(" *"))
                            {
                                n.Text = n.Text.Substring(0, n.Text.Length - 2);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // Assumes both trees have a column node selected, which the AfterSelect and
                    // list selection handlers require before enabling Update.
                    SelectedMapping.SourcePath = ((ColumnNode)this.tv_source.SelectedNode.Tag).ColumnPath;
                    SelectedMapping.SourceColumn = ((ColumnNode)this.tv_source.SelectedNode.Tag).Column;
                    SelectedMapping.TargetPath = ((ColumnNode)this.tv_target.SelectedNode.Tag).ColumnPath;
                    SelectedMapping.TargetColumn = ((ColumnNode)this.tv_target.SelectedNode.Tag).Column;

                    this.SelectedObject.HasChanged = true;
                    if (ValueChanged != null) ValueChanged("Mappings", this.SelectedObject.Mappings);
                    this.LoadMappings();
                }
            }
        }
    }
}
