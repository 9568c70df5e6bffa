/*
 * Lets the user map columns of a child object's source schema object onto columns of its target
 * schema object, edit those mappings, and repair type or length conflicts by appending conversion
 * steps. LoadParams builds the two column trees first and the mapping list last. This order is
 * needed because the per-item check in BeforeItemRefresh looks each mapping up by path in the flat
 * AllSourceColumnNodes and AllTargetColumnNodes lists, and marks mapped tree nodes with a trailing
 * " *". Edits go straight into SelectedChildObject (ChildMappings, ChildConversionSteps,
 * HasChanged), after which ValueChanged is raised in most paths and the list or the whole control
 * is rebuilt. A column is identified only by its dotted path string, so the tree builders, the
 * error check, the repair routines and the button handlers all rely on one path format.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Hik.Communication.Scs.Communication;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.Scs.Communication.Channels;
using Hik.Communication.Scs.Communication.Channels.Tcp;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Licence;
using VELTEVIK.DataConversion;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{ 
    /// <summary>
    /// Configuration page typed for ProcessBase, but all of its work is done on
    /// SelectedChildObject, which the constructor fills by casting its argument.
    /// </summary>
    public class ChildMappingControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        #region --> Events <--
        /// <summary>
        /// Raised with the name of the changed collection ("ChildMappings") and the collection
        /// itself.
        /// </summary>
        public event Delegates.VoidDelegate<string, object> ValueChanged;
        public event Delegates.VoidDelegate<bool, string> StatusChanged;
        #endregion

        #region --> Internal Types <--
        /// <summary>
        /// Payload stored in each column tree node. It pairs a schema column with its full dotted
        /// path. The path, not the column, is what mappings store and what every lookup in this
        /// control compares.
        /// </summary>
        public class ColumnNode
        {
            public VeltevikSchemaColumn Column;
            public string ColumnPath;
        
            public ColumnNode(VeltevikSchemaColumn _Column, string _ColumnPath)
            {
                // Holds whatever Copy returns. This stored Column is what btn_add_Click,
                // btn_update_Click and BeforeItemRefresh assign to mappings.
                Column = _Column.Copy();
                ColumnPath = _ColumnPath;
            }

            /// <summary>
            /// Compares column names only and ignores ColumnPath, so nodes for same-named columns
            /// under different groups count as equal. This is an overload, not an override of
            /// object.Equals, so List lookups that use the default comparer still compare
            /// references.
            /// </summary>
            public bool Equals(ColumnNode CompareInfo)
            {
                if (this.Column.Name != CompareInfo.Column.Name)
                    return false;

                return true;
            }
        }
        #endregion

        #region --> Private Members <--
        /// <summary>
        /// Flat list of every column node built for the source tree, at every nesting depth, plus
        /// the conversion columns. BeforeItemRefresh resolves SourcePath against it. LoadSourceTree
        /// replaces the list rather than clearing it.
        /// </summary>
        private List<ColumnNode> AllSourceColumnNodes = new List<ColumnNode>();
        /// <summary>
        /// Flat list of every column node in the target tree. BeforeItemRefresh resolves TargetPath
        /// against it, and LoadTargetTree replaces it on each load.
        /// </summary>
        private List<ColumnNode> AllTargetColumnNodes = new List<ColumnNode>();
        #endregion

        #region --> Public Members <--
        /// <summary>
        /// Localized caption under which this page is shown.
        /// </summary>
        public string DisplayName
        {
            get {return GlobalLocalizedStrings.Localize("CAPT_MappingPosition");}
        }

        public ProcessBase SelectedObject { get; set; }
        public MultiChildBase SelectedChildObject { get; set; }

        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }

        public Delegates.VoidDelegate BeforeOpen { get; set; }
        public Delegates.VoidDelegate BeforeSave { get; set; }

        /// <summary>
        /// Recreated by every LoadMappings call, so a reference taken before a reload points at a
        /// list view that is no longer on the panel.
        /// </summary>
        public DynamicListView<VeltevikMapping> MappingList = new DynamicListView<VeltevikMapping>();         
        #endregion

        #region --> Constructor <--
        /// <summary>
        /// The argument is cast to MultiChildBase, so any other ProcessBase throws
        /// InvalidCastException here. Trees and list are loaded at once, so the child object must
        /// already carry its Source, Target, object names and mappings.
        /// </summary>
        public ChildMappingControl(ProcessBase selectedObject)
        {
            this.InitializeComponent();

            this.SelectedChildObject = (MultiChildBase)selectedObject;

            LoadParams();
        }
        #endregion

        #region --> Control Loading <--
        /// <summary>
        /// Order matters: both trees and their column-node lists must exist before LoadMappings,
        /// since BeforeItemRefresh resolves each mapping's paths against them. Reversed, every
        /// mapping would show a missing-column error and no tree node would get its marker.
        /// </summary>
        public void LoadParams()
        {
            LoadSourceTree();
            LoadTargetTree();
            LoadMappings();
        }

        public void LoadMappings()
        {
            // The old list view is dropped from the panel and a new one is built, so column setup
            // and event handlers are never attached twice to the same list.
            MappingPanel.Controls.Clear();
            MappingList = new DynamicListView<VeltevikMapping>();

            MappingList.MultiSelect = true;
            // The list reads ChildMappings through this delegate rather than from a copy, so edits
            // to that collection show after the next Refresh.
            MappingList.GetDataMethod = () => SelectedChildObject.ChildMappings;
            // Rows are grouped by the mapping's FullTargetObject. Each column is given a member
            // path on VeltevikMapping, including nested ones such as SourceColumn.FullName. The
            // last column shows Error, which BeforeItemRefresh fills.
            MappingList.GroupMember = "FullTargetObject";
            MappingList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSource"), "FullSourceObject"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceField"), "SourceColumn.FullName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceType"), "SourceColumn.ColumnTypeName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceLength"), "SourceColumn.DisplayMaxLength"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetField"), "TargetColumn.FullName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetType"), "TargetColumn.ColumnTypeName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetLength"), "TargetColumn.DisplayMaxLength"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingMessage"), "Error"),            
            });
            
            // BeforeItemRefresh is handed to the list with each mapping and its ListViewItem. It
            // sets the Error text and the red colour shown for faulty mappings.
            MappingList.BeforeItemRefresh = BeforeItemRefresh;
            MappingList.Dock = DockStyle.Fill;
            MappingList.SelectedIndexChanged += MappingList_SelectedIndexChanged;
            MappingList.Title = GlobalLocalizedStrings.Localize("CAPT_ExistingMappings");
            // Single- and multi-selection context menus are built on demand by these delegates, so
            // the offered repair reflects the mappings' current column types.
            MappingList.GetContexMenuDelegate = GetMappingContextMenu;            
            MappingList.GetMultiContexMenuDelegate = GetMultiMappingContextMenu;                                   

            MappingPanel.Controls.Add(MappingList);
            MappingList.Refresh();          
        }

        /// <summary>
        /// Validates one mapping and marks its columns in both trees. Checks run in a fixed order
        /// and only the first failure is reported: missing source, missing target, licence, type,
        /// length, read-only target. For example, a source of MaxLength 100 mapped to a String
        /// target of MaxLength 50 passes the type test, since String targets accept any type, and
        /// so gets ERR_TargetLength.
        /// </summary>
        private void BeforeItemRefresh(VeltevikMapping Mapping, ListViewItem li)
        {            
            li.UseItemStyleForSubItems = true;

            //Set columns (useful in case of loading a saved query with inaccessible objects, so columns will be blank)
            ColumnNode SourceNode = this.AllSourceColumnNodes.Find(item => item.ColumnPath == Mapping.SourcePath);
            ColumnNode TargetNode = this.AllTargetColumnNodes.Find(item => item.ColumnPath == Mapping.TargetPath);
            if (SourceNode != null)
                Mapping.SourceColumn = SourceNode.Column;
            if (TargetNode != null)
                Mapping.TargetColumn = TargetNode.Column;

            // Both null checks come first because every later branch dereferences SourceColumn and
            // TargetColumn. When a node is missing, only the error is set and the mapping keeps
            // its earlier column object.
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
            else if (VeltevikLicenceInfo.Instance.IsBasicVersion && !SelectedChildObject.IsAllowedMappingForBasic(Mapping))
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_MappingNotLicensed");
                li.ForeColor = Color.Red;
            }
            else if (Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.Filepath
                    )
            {
                Mapping.Error = GlobalLocalizedStrings.Localize("ERR_TypeMismatch");
                li.ForeColor = Color.Red;
            }
            else if (Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0)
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
                // An empty Error clears any message that an earlier check set on this mapping.
                Mapping.Error = "";                
            }                  
            

            // Update tree view to indicate mapped column.
            foreach (TreeNode node in tv_source.Nodes)
            {
                if (node.Tag == null && node.Nodes.Count > 0)
                {
                    foreach (TreeNode node2 in node.Nodes)
                    {
                        if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == Mapping.SourcePath))
                        {
                            if (node2.Text.EndsWith(" *")) break;
                            node2.Text += " *";
                            break;
                        }
                    }
                }
                else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == Mapping.SourcePath))
                {
                    if (node.Text.EndsWith(" *")) break;
                    node.Text += " *";
                    break;
                }
            }
            // Same marking pass for the target tree, keyed on TargetPath.
            foreach (TreeNode node in tv_target.Nodes)
            {
                if (node.Tag == null && node.Nodes.Count > 0)
                {
                    foreach (TreeNode node2 in node.Nodes)
                    {
                        if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == Mapping.TargetPath))
                        {
                            if (node2.Text.EndsWith(" *")) break;
                            node2.Text += " *";
                            break;
                        }
                    }
                }
                else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == Mapping.TargetPath))
                {
                    if (node.Text.EndsWith(" *")) break;
                    node.Text += " *";
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the source tree from the schema object whose name equals SourceObject, compared
        /// after ToLower. If the name is empty, Source or its SchemaObjects is null, or no object
        /// matches, the tree and AllSourceColumnNodes stay empty. BeforeItemRefresh then flags
        /// every mapping with a missing source column.
        /// </summary>
        public void LoadSourceTree()
        {            
            this.AllSourceColumnNodes = new List<ColumnNode>();
            tv_source.Nodes.Clear();

            string SourceObjectName = this.SelectedChildObject.SourceObject;

            if (!string.IsNullOrEmpty(SourceObjectName) && this.SelectedChildObject.Source != null && this.SelectedChildObject.Source.SchemaObjects != null)
            {
                VeltevikSchemaObject SourceObject = this.SelectedChildObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObjectName.ToLower());
                if (SourceObject != null)
                    LoadTree(tv_source, SourceObject, true, this.AllSourceColumnNodes);
            }
        }

        /// <summary>
        /// Mirror of LoadSourceTree for TargetObject. It passes false, so no conversion columns are
        /// listed on the target side.
        /// </summary>
        public void LoadTargetTree()
        {
            this.AllTargetColumnNodes = new List<ColumnNode>();
            tv_target.Nodes.Clear();

            string TargetObjectName = this.SelectedChildObject.TargetObject;

            if (!string.IsNullOrEmpty(TargetObjectName) && this.SelectedChildObject.Target != null && this.SelectedChildObject.Target.SchemaObjects != null)
            {
                VeltevikSchemaObject TargetObject = this.SelectedChildObject.Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObjectName.ToLower());
                if(TargetObject != null)
                    LoadTree(tv_target, TargetObject, false, this.AllTargetColumnNodes);
            }
        }

        /// <summary>
        /// Adds one top-level node per object group and link type, each built recursively by
        /// CreateNode. When ShowConversionColumns is set, it also adds one top-level node per
        /// column that the child conversion steps create. Columns of TreeObject itself are not
        /// listed at the root. Every column node is appended to ColumnNodeList, which is how paths
        /// at any depth are found later.
        /// </summary>
        public void LoadTree(TreeView TargetTree, VeltevikSchemaObject TreeObject, bool ShowConversionColumns, List<ColumnNode> ColumnNodeList)
        {
            if (TreeObject.ObjectGroups != null && TreeObject.ObjectGroups.Count > 0)
            {
                foreach (VeltevikSchemaObjectGroup ObjectGroup in TreeObject.ObjectGroups)
                {
                    VeltevikSchemaObject ChildObject = ObjectGroup.SchemaObject;
                    List<string> ChildTypes = ObjectGroup.LinkTypes;                    
                    // A group with no link types still yields one node, under a blank type. When
                    // LinkTypes is an empty list, the blank entry is added to that same list on
                    // the group, not to a copy.
                    if (ChildTypes == null) ChildTypes = new List<string>();
                    if (ChildTypes.Count == 0) ChildTypes.Add("");
                    foreach(string ChildType in ChildTypes)
                    {
                        // Example: root Order with group Line and link type Items gives caption
                        // "Line.Items" and tag prefix "Order.Line.Items". With the blank type, the
                        // caption is "Line." and the prefix is "Order.Line.".
                        string NodeCaption = ChildObject.Name + "." + ChildType;
                        TargetTree.Nodes.Add(CreateNode(NodeCaption, TreeObject.Name + "." + NodeCaption, ChildObject, ColumnNodeList));
                    }
                }
            }

            //Add columns that will be created by our conversion
            if (ShowConversionColumns)
            {
                // Conversion columns get the path TreeObject.Name + "." + column name, with no
                // group part. SolveTypeError and SolveLengthError build SourcePath in exactly this
                // form, so their repaired mappings resolve after the reload.
                VeltevikDataConverter Converter = new VeltevikDataConverter(this.SelectedChildObject.ChildConversionSteps);
                List<VeltevikSchemaColumn> ConversionColumns = Converter.GetNewColumns();
                foreach (VeltevikSchemaColumn Col in ConversionColumns)
                {
                    TreeNode Node = new TreeNode(Col.Name);
                    ColumnNode lNode = new ColumnNode(Col, TreeObject.Name + "." + Col.Name);
                    Node.Tag = lNode;
                    Node.ToolTipText = GetToolTipText(Col);
                    ColumnNodeList.Add(lNode);
                    TargetTree.Nodes.Add(Node);
                }
            }
        }

        /// <summary>
        /// Builds the node for one schema object reached through a group. Nested groups come first,
        /// recursing with the prefix extended by "Child.Type", and then the object's own columns
        /// follow. Each column path is TagPrefix + "." + column name, for example
        /// "Order.Line.Items.Qty". Group nodes get no Tag, which is how the marking and selection
        /// loops tell them apart from column nodes.
        /// </summary>
        private TreeNode CreateNode(string NodeCaption, string TagPrefix, VeltevikSchemaObject TreeObject, List<ColumnNode> ColumnNodeList)
        {
            TreeNode Node = new TreeNode(NodeCaption);
            if (TreeObject.ObjectGroups != null && TreeObject.ObjectGroups.Count > 0)
            {
                foreach (VeltevikSchemaObjectGroup ObjectGroup in TreeObject.ObjectGroups)
                {
                    VeltevikSchemaObject ChildObject = ObjectGroup.SchemaObject;

                    List<string> ChildTypes = ObjectGroup.LinkTypes;
                    if (ChildTypes == null) ChildTypes = new List<string>();
                    if (ChildTypes.Count == 0) ChildTypes.Add("");
                    foreach (string ChildType in ChildTypes)
                    {
                        string NodeCaption2 = ChildObject.Name + "." + ChildType;
                        string TagPrefix2 = TagPrefix + "." + NodeCaption2;
                        Node.Nodes.Add(CreateNode(NodeCaption2, TagPrefix2, ChildObject, ColumnNodeList));
                    }
                }
            }

            //Add columns 
            List<VeltevikSchemaColumn> ColumnList = new List<VeltevikSchemaColumn>(TreeObject.Columns);
            //Re-sort columns for display
            ColumnList.Sort(delegate(VeltevikSchemaColumn C1, VeltevikSchemaColumn C2)
            {
                string S1 = C1.Name;
                string S2 = C2.Name;
                if (!string.IsNullOrEmpty(C1.Caption))
                    S1 = C1.Caption + " (" + S1 + ")";
                if (!string.IsNullOrEmpty(C2.Caption))
                    S2 = C2.Caption + " (" + S2 + ")";
                return S1.CompareTo(S2);                
            });

            foreach (VeltevikSchemaColumn Col in ColumnList)
            {
                TreeNode Node2 = new TreeNode(Col.Name);
                if (!string.IsNullOrEmpty(Col.Caption))
                    Node2.Text = Col.Caption + " (" + Node2.Text + ")";
                ColumnNode lNode = new ColumnNode(Col, TagPrefix + "." + Col.Name);
                Node2.Tag = lNode;
                // Only one colour applies, in this priority: unique key blue, then read-only grey,
                // then required (not nillable) red.
                if (Col.IsUniqueKey)
                    Node2.ForeColor = Color.Blue;
                else if (Col.ReadOnly)
                    Node2.ForeColor = Color.Gray;
                else if (!Col.Nillable)
                    Node2.ForeColor = Color.Red;
                Node2.ToolTipText = GetToolTipText(Col);
                ColumnNodeList.Add(lNode);
                Node.Nodes.Add(Node2);
            }
            return Node;
        }

        /// <summary>
        /// Builds "Name (TypeDescription[Length])" plus a line break, showing the length only for
        /// String, Filepath and MultiString. It then appends the localized PrimaryKey, ReadOnly and
        /// Required texts for each flag that applies, with no separator added. Whitespace and then
        /// commas are trimmed from both ends, so with no flags the trailing line break disappears.
        /// </summary>
        private string GetToolTipText(VeltevikSchemaColumn col)
        {
            string txtMouseOver = "";
            txtMouseOver += col.Name + " (" + col.ColumnType.GetEnumDescription();

            switch (col.ColumnType)
            {
                case ColumnTypes.String:
                case ColumnTypes.Filepath:
                case ColumnTypes.MultiString:
                    txtMouseOver += "[" + col.DisplayMaxLength + "]";
                    break;
            }

            txtMouseOver += ")" + Environment.NewLine;
            if (col.IsUniqueKey) { txtMouseOver += GlobalLocalizedStrings.Localize("PrimaryKey"); }
            if (col.ReadOnly) { txtMouseOver += GlobalLocalizedStrings.Localize("ReadOnly"); }
            if (!col.Nillable) { txtMouseOver += GlobalLocalizedStrings.Localize("Required"); }
            return txtMouseOver.Trim().Trim(new char[] { ',' });
        }
        #endregion

        #region --> Params and Mappings & Conversion <--
        /// <summary>
        /// Returns the Value of the first param whose Name matches exactly, converted with
        /// ToVeltevikString. It returns an empty string when there is no Params list or no match.
        /// </summary>
        private string GetParam(string Name)
        {
            if (this.SelectedChildObject.Params == null) return "";

            VeltevikParam Param = this.SelectedChildObject.Params.Find(item => item.Name == Name);
            if (Param != null)
                return Param.Value.ToVeltevikString();

            return "";
        }

        /// <summary>
        /// Creates the Params list when it is absent. It then updates the first param whose name
        /// matches ignoring case, or adds a new one.
        /// </summary>
        private void SetParam(string Name, string Value)
        {
            if (this.SelectedChildObject.Params == null) this.SelectedChildObject.Params = new List<VeltevikParam>();

            VeltevikParam Param = this.SelectedChildObject.Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (Param == null)
                this.SelectedChildObject.Params.Add(new VeltevikParam(Name, Value));
            else
                Param.Value = Value;
        }

        /// <summary>
        /// Offers at most one repair item, using the same tests as BeforeItemRefresh; type
        /// conversion takes precedence over truncation. A separator and Delete follow. Each item
        /// carries the mapping in its Tag, which the click handlers read back.
        /// </summary>
        private ContextMenu GetMappingContextMenu(VeltevikMapping Mapping)
        {
            ContextMenu Menu = new ContextMenu();            
            Menu.Tag = Mapping;

            if (Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.Filepath
                    )
            {
                Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mapping_TypeError_Clicked) { Tag = Mapping });
                Menu.MenuItems.Add(new MenuItem("-"));
            }
            else if (Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0)
            {
                Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mapping_LengthError_Clicked) { Tag = Mapping });
                Menu.MenuItems.Add(new MenuItem("-"));
            }

            Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mapping_Delete_Clicked) { Tag = Mapping });

            return Menu;
        }

        /// <summary>
        /// For a multi-selection, the conversion item appears if any mapping has a type conflict.
        /// Only otherwise is truncation offered, if any mapping has a length conflict. The handlers
        /// filter the list again, so each repair touches only the mappings that need it.
        /// </summary>
        private ContextMenu GetMultiMappingContextMenu(List<VeltevikMapping> Mappings)
        {
            ContextMenu Menu = new ContextMenu();
            Menu.Tag = Mappings;

            if (Mappings.Find(Mapping => Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.Filepath
                    ) != null)
            {
                Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ConvertFieldType"), Mappings_TypeError_Clicked) { Tag = Mappings });
                Menu.MenuItems.Add(new MenuItem("-"));
            }
            else if (Mappings.Find(Mapping => Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0) != null)
            {
                Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_TruncateValue"), Mappings_LengthError_Clicked) { Tag = Mappings });
                Menu.MenuItems.Add(new MenuItem("-"));
            }

            Menu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Mappings_Delete_Clicked) { Tag = Mappings });

            return Menu;
        }

        /// <summary>
        /// Removes the mapping, flags the child object as changed and rebuilds only the list. The
        /// trees are not reloaded, which is why Delete_Mapping adjusts their markers directly.
        /// </summary>
        private void Mapping_Delete_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            Delete_Mapping(SelectedMapping);
            this.SelectedChildObject.HasChanged = true;
            this.LoadMappings();
        }

        /// <summary>
        /// Deletes each selected mapping in turn and reloads the list once at the end.
        /// </summary>
        private void Mappings_Delete_Clicked(object sender, EventArgs e)
        {
            List<VeltevikMapping> SelectedMappingList = (List<VeltevikMapping>)((MenuItem)sender).Tag;
            foreach (VeltevikMapping SelectedMapping in SelectedMappingList)
            {
                Delete_Mapping(SelectedMapping);
            }
            this.SelectedChildObject.HasChanged = true;
            this.LoadMappings();
        }

        /// <summary>
        /// Strips the " *" marker from the mapping's nodes in both trees, for example "Price
        /// (PRICE) *" becomes "Price (PRICE)". It then removes every mapping with the same source
        /// and target path. A column still used by another mapping also loses its marker here, and
        /// regains it when the caller's LoadMappings runs BeforeItemRefresh for the remaining
        /// mappings.
        /// </summary>
        private void Delete_Mapping(VeltevikMapping SelectedMapping)
        {
            // Update tree views to remove unmapped indicator.
            foreach (TreeNode node in tv_source.Nodes)
            {
                if (node.Tag == null && node.Nodes.Count > 0)
                {
                    foreach (TreeNode node2 in node.Nodes)
                    {
                        if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.SourcePath))
                        {
                            if (!node2.Text.EndsWith(" *")) break;
                            node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                            break;
                        }
                    }
                }
                else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.SourcePath))
                {
                    if (!node.Text.EndsWith(" *")) break;
                    node.Text = node.Text.Substring(0, node.Text.Length - 2);
                    break;
                }
            }
            foreach (TreeNode node in tv_target.Nodes)
            {
                if (node.Tag == null && node.Nodes.Count > 0)
                {
                    foreach (TreeNode node2 in node.Nodes)
                    {
                        if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.TargetPath))
                        {
                            if (!node2.Text.EndsWith(" *")) break;
                            node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                            break;
                        }
                    }
                }
                else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.TargetPath))
                {
                    if (!node.Text.EndsWith(" *")) break;
                    node.Text = node.Text.Substring(0, node.Text.Length - 2);
                    break;
                }
            }
            
            // Remove mapping.
            for (int i = this.SelectedChildObject.ChildMappings.Count - 1; i >= 0; i--)
            {
                if (SelectedMapping.SourcePath == this.SelectedChildObject.ChildMappings[i].SourcePath && SelectedMapping.TargetPath == this.SelectedChildObject.ChildMappings[i].TargetPath)
                {
                    this.SelectedChildObject.ChildMappings.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Repairs the single mapping stored in the clicked menu item's Tag.
        /// </summary>
        private void Mapping_TypeError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveTypeError(SelectedMapping);
        }

        /// <summary>
        /// Applies SolveTypeError to each selected mapping that still fails the type test. Each
        /// call adds its own conversion step, raises ValueChanged and reloads the whole control.
        /// </summary>
        private void Mappings_TypeError_Clicked(object sender, EventArgs e)
        {
            ((List<VeltevikMapping>)((MenuItem)sender).Tag).FindAll(Mapping => Mapping.SourceColumn.ColumnType != Mapping.TargetColumn.ColumnType &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.String &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.MultiString &&
                       Mapping.TargetColumn.ColumnType != ColumnTypes.Filepath
                    ).ForEach(m =>
                    {
                        SolveTypeError(m);
                    }
                    );
        }

        /// <summary>
        /// Adds a ParsingOperation that parses the source column into a new output column of the
        /// target's type, then points the mapping at that new column. Only Integer, Numeric,
        /// Currency, Datetime, Date and Boolean targets produce a parsing entry. For any other
        /// target type the parsing list stays empty and nothing is changed.
        /// </summary>
        private void SolveTypeError(VeltevikMapping SelectedMapping)
        {
            VELTEVIK.DataConversion.Operations.ParsingOperation NewConversion = new VELTEVIK.DataConversion.Operations.ParsingOperation();
            NewConversion.Name = SelectedMapping.SourceColumn.Name;            
            NewConversion.TargetColumns = new List<VeltevikSchemaColumn>();
            NewConversion.ParsingList = new List<VELTEVIK.DataConversion.Operations.ParsingOperation.ParsingSet>();
            NewConversion.NewOutputColumns = new List<VeltevikSchemaColumn>();

            // The new column starts from the source column's definition and then receives a
            // suffixed name and the target-compatible type.
            VeltevikSchemaColumn Target = SelectedMapping.SourceColumn.Copy();
            
            // The source object is looked up again by name, ignoring case. Its columns plus those
            // created by existing conversion steps form the set that the new name must not clash
            // with.
            VeltevikSchemaObject MappingObject = this.SelectedChildObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == this.SelectedChildObject.SourceObject.ToLower());
            List<VeltevikSchemaColumn> AllColumns = MappingObject.GetAllObjectColumns();
            VELTEVIK.DataConversion.VeltevikDataConverter Converter = new VELTEVIK.DataConversion.VeltevikDataConverter(this.SelectedChildObject.ChildConversionSteps);
            List<VeltevikSchemaColumn> NewColumns = Converter.GetNewColumns();
            AllColumns.AddRange(NewColumns);


            // Currency targets are parsed to Numeric and Date targets to Datetime. Example: source
            // column price mapped to a Currency target gives the name PRICE_NUM.
            switch (SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_INT";
                    Target.ColumnType = ColumnTypes.Integer;
                    break;
                case ColumnTypes.Numeric:
                case ColumnTypes.Currency:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_NUM";
                    Target.ColumnType = ColumnTypes.Numeric;
                    break;
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_DATE";
                    Target.ColumnType = ColumnTypes.Datetime;
                    break;
                case ColumnTypes.Boolean:
                    Target.Name = SelectedMapping.SourceColumn.Name.ToUpper() + "_BOOL";
                    Target.ColumnType = ColumnTypes.Boolean;
                    Target.MaxLength = 2;
                    break;
                case ColumnTypes.String:
                case ColumnTypes.Filepath:
                case ColumnTypes.MultiString:
                    break;
            }

            // Name clashes are checked ignoring case and resolved by appending the smallest free
            // counter. If PRICE_NUM and PRICE_NUM1 both exist, the new column becomes PRICE_NUM2.
            if (AllColumns.Find(c => c.Name.ToLower() == Target.Name.ToLower()) != null) //Need to rename to make a unique column name
            {
                int Counter = 1;
                while (AllColumns.Find(c => c.Name.ToLower() == (Target.Name.ToLower() + Counter.ToString())) != null)
                {
                    Counter++;
                }
                Target.Name = Target.Name + Counter.ToString();
            }

            //Add to Conversion and Mapping
            NewConversion.NewOutputColumns.Add(Target);
            
            
            // The parsing input is the source path without its first dotted segment, so
            // "Order.Line.Items.Price" becomes "Line.Items.Price". A path with no dot is used
            // whole, because IndexOf returns -1 and the substring starts at 0.
            switch (SelectedMapping.TargetColumn.ColumnType)
            {
                case ColumnTypes.Integer:
                    NewConversion.ParsingList.Add(new VELTEVIK.DataConversion.Operations.ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "int", ""));
                    break;
                case ColumnTypes.Numeric:
                case ColumnTypes.Currency:
                    NewConversion.ParsingList.Add(new VELTEVIK.DataConversion.Operations.ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "double", ""));
                    break;
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    NewConversion.ParsingList.Add(new VELTEVIK.DataConversion.Operations.ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "datetime", ""));
                    break;
                case ColumnTypes.Boolean:
                    NewConversion.ParsingList.Add(new VELTEVIK.DataConversion.Operations.ParsingOperation.ParsingSet(SelectedMapping.SourcePath.Substring(SelectedMapping.SourcePath.IndexOf(".") + 1), Target.Name, "bool", ""));
                    break;
                case ColumnTypes.String:
                case ColumnTypes.Filepath:
                case ColumnTypes.MultiString:
                    break;
            }

            // The step is numbered one past the current step count and appended. The mapping's
            // SourcePath is then rewritten to ObjectName.NewColumn, the form LoadTree gives
            // conversion columns, so BeforeItemRefresh finds it after LoadParams rebuilds the
            // trees.
            if (NewConversion.ParsingList.Count > 0)
            {
                NewConversion.Order = this.SelectedChildObject.ChildConversionSteps.Count + 1;
                this.SelectedChildObject.ChildConversionSteps.Add(NewConversion);
                SelectedMapping.SourceColumn = Target;
                SelectedMapping.SourcePath = MappingObject.Name + "." + Target.Name;
                this.SelectedChildObject.HasChanged = true;
                if (this.ValueChanged != null)
                    this.ValueChanged("ChildMappings", this.SelectedChildObject.ChildMappings);
                this.LoadParams();
            }
        }


        /// <summary>
        /// Repairs the single mapping stored in the clicked menu item's Tag.
        /// </summary>
        private void Mapping_LengthError_Clicked(object sender, EventArgs e)
        {
            VeltevikMapping SelectedMapping = (VeltevikMapping)((MenuItem)sender).Tag;
            SolveLengthError(SelectedMapping);
        }

        /// <summary>
        /// Applies SolveLengthError to each selected mapping whose source is longer than a positive
        /// target MaxLength. Each call raises ValueChanged and reloads the control.
        /// </summary>
        private void Mappings_LengthError_Clicked(object sender, EventArgs e)
        {
            ((List<VeltevikMapping>)((MenuItem)sender).Tag).FindAll(Mapping => Mapping.SourceColumn.MaxLength > Mapping.TargetColumn.MaxLength && Mapping.TargetColumn.MaxLength > 0)
                .ForEach(m => { SolveLengthError(m); });
        }

        /// <summary>
        /// Truncates by adding a RegExOperation that matches at most the target's MaxLength
        /// characters of the source column and writes the match into a new String column. The
        /// mapping is then repointed at that column. Example: source column Desc with target
        /// MaxLength 50 gives pattern ".{0,50}" and output column Desc_match1.
        /// </summary>
        private void SolveLengthError(VeltevikMapping SelectedMapping)
        {
            VELTEVIK.DataConversion.Operations.RegExOperation NewConversion = new VELTEVIK.DataConversion.Operations.RegExOperation();
            NewConversion.Name = SelectedMapping.SourceColumn.Name;
            NewConversion.TargetColumns = new List<VeltevikSchemaColumn>();
            NewConversion.NewOutputColumns = new List<VeltevikSchemaColumn>();
            NewConversion.RegExList = new List<VELTEVIK.DataConversion.Operations.RegExOperation.RegExSet>();

            VeltevikSchemaColumn Target = SelectedMapping.SourceColumn.Copy();

            VeltevikSchemaObject MappingObject = this.SelectedChildObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == this.SelectedChildObject.SourceObject.ToLower());
            List<VeltevikSchemaColumn> AllColumns = MappingObject.GetAllObjectColumns();
            VELTEVIK.DataConversion.VeltevikDataConverter Converter = new VELTEVIK.DataConversion.VeltevikDataConverter(this.SelectedChildObject.ChildConversionSteps);
            List<VeltevikSchemaColumn> NewColumns = Converter.GetNewColumns();
            AllColumns.AddRange(NewColumns);


            //Add to Conversion and Mapping
            NewConversion.TargetColumns.Add(Target);
            // The RegExSet takes the input column name, the pattern, "Match" and 1. The output
            // column name below is derived from the same source name, so the two must be kept in
            // step.
            NewConversion.RegExList.Add(new VELTEVIK.DataConversion.Operations.RegExOperation.RegExSet(Target.Name, ".{0," + SelectedMapping.TargetColumn.MaxLength.ToString() + "}", "Match", 1));

            // Dots in the source name become underscores in the output name, so "A.B" yields
            // "A_B_match1".
            VeltevikSchemaColumn NewCol = new VeltevikSchemaColumn(Target.Name.Replace(".", "_") + "_match1", ColumnTypes.String);
            NewConversion.NewOutputColumns.Add(NewCol);

            // Only add if not already there.
            if (AllColumns.Find(c => c.Name.ToLower() == (Target.Name.Replace(".", "_") + "_match1").ToLower()) == null)
            {
                NewConversion.Order = this.SelectedChildObject.ChildConversionSteps.Count + 1;
                this.SelectedChildObject.ChildConversionSteps.Add(NewConversion);
            }

            // The mapping is repointed in either case, using the ObjectName.Column path form that
            // LoadTree gives conversion columns.
            SelectedMapping.SourceColumn = NewCol;
            SelectedMapping.SourcePath = MappingObject.Name + "." + NewCol.Name;
            this.SelectedChildObject.HasChanged = true;

            if (this.ValueChanged != null)
                this.ValueChanged("ChildMappings", this.SelectedChildObject.ChildMappings);
            this.LoadParams();
        }
        #endregion

        #region --> Mapping Events <--
        /// <summary>
        /// Keeps the trees in step with the list. With exactly one mapping selected, both trees
        /// select the nodes at its source and target paths, or nothing when no node is found.
        /// Remove is enabled for one or more selected mappings; update is enabled only for exactly
        /// one, and only when both nodes were found.
        /// </summary>
        private void MappingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count == 1)
            {                
                VeltevikMapping Mapping = (VeltevikMapping)this.MappingList.SelectedItems[0].Tag;

                tv_source.SelectedNode = null;
                // Only top-level nodes and their direct children are searched. A top-level match
                // ends the loop, while a match inside a group ends only that group's inner loop.
                foreach (TreeNode L1Node in tv_source.Nodes)
                {
                    if (L1Node.Tag == null && L1Node.Nodes.Count > 0) //Group Node
                    {
                        foreach (TreeNode SubNode in L1Node.Nodes)
                        {
                            if (SubNode.Tag != null && ((ColumnNode)SubNode.Tag).ColumnPath == Mapping.SourcePath)
                            {
                                tv_source.SelectedNode = SubNode;
                                break;
                            }
                        }
                    }
                    if (L1Node.Tag != null && ((ColumnNode)L1Node.Tag).ColumnPath == Mapping.SourcePath)
                    {
                        tv_source.SelectedNode = L1Node;
                        break;
                    }
                }

                tv_target.SelectedNode = null;
                foreach (TreeNode L1Node in tv_target.Nodes)
                {
                    if (L1Node.Tag == null && L1Node.Nodes.Count > 0) //Group Node
                    {
                        foreach (TreeNode SubNode in L1Node.Nodes)
                        {
                            if (SubNode.Tag != null && ((ColumnNode)SubNode.Tag).ColumnPath == Mapping.TargetPath)
                            {
                                tv_target.SelectedNode = SubNode;
                                break;
                            }
                        }
                    }
                    if (L1Node.Tag != null && ((ColumnNode)L1Node.Tag).ColumnPath == Mapping.TargetPath)
                    {
                        tv_target.SelectedNode = L1Node;
                        break;
                    }
                }                                   

                btn_remove.Enabled = true;
                btn_update.Enabled = tv_source.SelectedNode != null && tv_target.SelectedNode != null;

            }
            else if (this.MappingList.SelectedItems.Count > 1 )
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
        /// Add requires a column node, one with a non-null Tag, selected in both trees. Group nodes
        /// have no Tag and keep Add disabled. Update additionally needs exactly one mapping
        /// selected in the list.
        /// </summary>
        private void tv_source_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tv_source.SelectedNode != null && tv_target.SelectedNode != null && tv_source.SelectedNode.Tag != null && tv_target.SelectedNode.Tag != null)
                btn_add.Enabled = true;
            else
                btn_add.Enabled = false;
            btn_update.Enabled = btn_add.Enabled && this.MappingList.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Same rule as tv_source_AfterSelect, so the buttons reflect whichever tree changed last.
        /// </summary>
        private void tv_target_AfterSelect(object sender, TreeViewEventArgs e)
        {
              if (tv_source.SelectedNode != null && tv_target.SelectedNode != null && tv_source.SelectedNode.Tag != null && tv_target.SelectedNode.Tag != null)
                btn_add.Enabled = true;
            else
                btn_add.Enabled = false;
            btn_update.Enabled = btn_add.Enabled && this.MappingList.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Adds a mapping from the two selected column nodes unless one with the same source and
        /// target path already exists; in that case nothing happens. The column objects are the
        /// ones held by the tree nodes.
        /// </summary>
        private void btn_add_Click(object sender, EventArgs e)
        {
            if (this.SelectedChildObject.ChildMappings.Find(item => item.SourcePath == ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath && item.TargetPath == ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath ) == null)
            {
                VeltevikMapping newMapping = new VeltevikMapping();
                newMapping.SourcePath = ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath;
                newMapping.SourceColumn = ((ColumnNode)tv_source.SelectedNode.Tag).Column;
                newMapping.TargetPath = ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath;
                newMapping.TargetColumn = ((ColumnNode)tv_target.SelectedNode.Tag).Column;
                this.SelectedChildObject.ChildMappings.Add(newMapping);
                this.SelectedChildObject.HasChanged = true;
                if (this.ValueChanged != null)
                    this.ValueChanged("ChildMappings", this.SelectedChildObject.ChildMappings);
                // Only the list is reloaded. Its BeforeItemRefresh pass adds the " *" markers for
                // the new mapping.
                this.LoadMappings();                
            }
        }

        /// <summary>
        /// For each selected row, strips the markers from both trees and deletes every mapping with
        /// the same path pair. It then raises ValueChanged once and reloads the list, which marks
        /// again the columns still used by remaining mappings.
        /// </summary>
        private void btn_remove_Click(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count > 0)
            {
                for(int i=0; i < this.MappingList.SelectedItems.Count; i++)
                {
                    VeltevikMapping SelectedMapping = (VeltevikMapping)this.MappingList.SelectedItems[i].Tag;

                    // Reset text in tv_source.
                    foreach (TreeNode node in tv_source.Nodes)
                    {
                        if (node.Tag == null && node.Nodes.Count > 0)
                        {
                            foreach (TreeNode node2 in node.Nodes)
                            {
                                if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.SourcePath))
                                {
                                    if (!node2.Text.EndsWith(" *")) break;
                                    node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.SourcePath))
                        {
                            if (!node.Text.EndsWith(" *")) break;
                            node.Text = node.Text.Substring(0, node.Text.Length - 2);
                            break;
                        }
                    }

                    // Restore text in tv_target.
                    foreach (TreeNode node in tv_target.Nodes)
                    {
                        if (node.Tag == null && node.Nodes.Count > 0)
                        {
                            foreach (TreeNode node2 in node.Nodes)
                            {
                                if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.TargetPath))
                                {
                                    if (!node2.Text.EndsWith(" *")) break;
                                    node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.TargetPath))
                        {
                            if (!node.Text.EndsWith(" *")) break;
                            node.Text = node.Text.Substring(0, node.Text.Length - 2);
                            break;
                        }
                    }

                    // Runs backwards so that RemoveAt does not skip entries; every mapping with
                    // the same path pair is removed.
                    for (int j = this.SelectedChildObject.ChildMappings.Count - 1; j >= 0; j--)
                    {
                        if (SelectedMapping.SourcePath == this.SelectedChildObject.ChildMappings[j].SourcePath && SelectedMapping.TargetPath == this.SelectedChildObject.ChildMappings[j].TargetPath)
                        {
                            this.SelectedChildObject.ChildMappings.RemoveAt(j);
                        }
                    }

                }
                
                this.SelectedChildObject.HasChanged = true;
                if (this.ValueChanged != null)
                    this.ValueChanged("ChildMappings", this.SelectedChildObject.ChildMappings);
                this.LoadMappings();

            }
        }

        /// <summary>
        /// Repoints the first selected mapping at the currently selected tree nodes. Old markers
        /// are removed first, the four path and column fields are then overwritten on the existing
        /// mapping object, and the list reload marks the new columns.
        /// </summary>
        private void btn_update_Click(object sender, EventArgs e)
        {
            if (this.MappingList.SelectedItems.Count > 0)
            {
                VeltevikMapping SelectedMapping = (VeltevikMapping)this.MappingList.SelectedItems[0].Tag;
                if (SelectedMapping != null)
                {
                    // Remove indicator that tells the user a node is mapped and unmapped.

                    // Reset text in tv_source.
                    foreach (TreeNode node in tv_source.Nodes)
                    {
                        if (node.Tag == null && node.Nodes.Count > 0)
                        {
                            foreach (TreeNode node2 in node.Nodes)
                            {
                                if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.SourcePath))
                                {
                                    if (!node2.Text.EndsWith(" *")) break;
                                    node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        else if ((node.Tag != null) && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.SourcePath))
                        {
                            if (!node.Text.EndsWith(" *")) break;
                            node.Text = node.Text.Substring(0, node.Text.Length - 2);
                            break;
                        }
                    }

                    // Restore text in tv_target.
                    foreach (TreeNode node in tv_target.Nodes)
                    {
                        if (node.Tag == null && node.Nodes.Count > 0)
                        {
                            foreach (TreeNode node2 in node.Nodes)
                            {
                                if ((node2.Tag != null) && (((ColumnNode)node2.Tag).ColumnPath == SelectedMapping.TargetPath))
                                {
                                    if (!node2.Text.EndsWith(" *")) break;
                                    node2.Text = node2.Text.Substring(0, node2.Text.Length - 2);
                                    break;
                                }
                            }
                        }
                        else if ((node.Tag != null && (((ColumnNode)node.Tag).ColumnPath == SelectedMapping.TargetPath)))
                        {
                            if (!node.Text.EndsWith(" *")) break;
                            node.Text = node.Text.Substring(0, node.Text.Length - 2);
                            break;
                        }
                    }


                    // Relies on both trees having a selected node. The handlers that enable the
                    // update button do so only when both trees have one.
                    SelectedMapping.SourcePath = ((ColumnNode)tv_source.SelectedNode.Tag).ColumnPath;
                    SelectedMapping.SourceColumn = ((ColumnNode)tv_source.SelectedNode.Tag).Column;
                    SelectedMapping.TargetPath = ((ColumnNode)tv_target.SelectedNode.Tag).ColumnPath;
                    SelectedMapping.TargetColumn = ((ColumnNode)tv_target.SelectedNode.Tag).Column;

                    this.SelectedChildObject.HasChanged = true;
                    if (this.ValueChanged != null)
                        this.ValueChanged("ChildMappings", this.SelectedChildObject.ChildMappings);
                    this.LoadMappings();
                }                
            }
            
        }
        #endregion

        #region --> Designer <--
        private IContainer components;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label2;
        private TreeView tv_source;
        private TreeView tv_target;
        private Label label1;
        private TableLayoutPanel tableLayoutPanel3;
        private Button btn_update;
        private Button btn_add;
        private Button btn_remove;
        private Panel MappingPanel;

        /// <summary>
        /// Disposes the designer components container when disposing, then lets the base control
        /// release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls: the two trees side by side, the button row, and the panel
        /// that LoadMappings fills. Sizes, positions and texts come from the resource file through
        /// ApplyResources, and the tree and button event handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChildMappingControl));
            this.groupBox1 = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.label2 = new Label();
            this.tv_source = new TreeView();
            this.tv_target = new TreeView();
            this.label1 = new Label();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.btn_update = new Button();
            this.btn_add = new Button();
            this.btn_remove = new Button();
            this.MappingPanel = new Panel();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();

            // groupBox1
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;

            // tableLayoutPanel1
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.MappingPanel, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";

            // tableLayoutPanel2
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label2, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.tv_source, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tv_target, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";

            // label2
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";

            // tv_source
            resources.ApplyResources(this.tv_source, "tv_source");
            this.tv_source.HideSelection = false;
            this.tv_source.Name = "tv_source";
            this.tv_source.ShowNodeToolTips = true;
            this.tv_source.AfterSelect += new TreeViewEventHandler(this.tv_source_AfterSelect);

            // tv_target
            resources.ApplyResources(this.tv_target, "tv_target");
            this.tv_target.HideSelection = false;
            this.tv_target.Name = "tv_target";
            this.tv_target.ShowNodeToolTips = true;
            this.tv_target.AfterSelect += new TreeViewEventHandler(this.tv_target_AfterSelect);

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            // tableLayoutPanel3
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.btn_update, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btn_add, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btn_remove, 2, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";

            // btn_update
            resources.ApplyResources(this.btn_update, "btn_update");
            this.btn_update.Name = "btn_update";
            this.btn_update.UseVisualStyleBackColor = true;
            this.btn_update.Click += new EventHandler(this.btn_update_Click);

            // btn_add
            resources.ApplyResources(this.btn_add, "btn_add");
            this.btn_add.Name = "btn_add";
            this.btn_add.UseVisualStyleBackColor = true;
            this.btn_add.Click += new EventHandler(this.btn_add_Click);

            // btn_remove
            resources.ApplyResources(this.btn_remove, "btn_remove");
            this.btn_remove.Name = "btn_remove";
            this.btn_remove.UseVisualStyleBackColor = true;
            this.btn_remove.Click += new EventHandler(this.btn_remove_Click);

            // MappingPanel
            resources.ApplyResources(this.MappingPanel, "MappingPanel");
            this.MappingPanel.Name = "MappingPanel";

            // ChildMappingControl
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ChildMappingControl";
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
