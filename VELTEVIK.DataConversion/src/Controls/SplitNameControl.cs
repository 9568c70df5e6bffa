/*
 * Provides the editor step for a name-splitting operation: the user names the operation, picks one
 * of eight name schemas and chooses which input columns to split. LoadStep copies the operation's
 * name, schema and target columns into the controls while the Loading flag holds back change
 * notifications. The add and remove handlers keep the selected-column list free of duplicate names
 * and report each edit through OnChanges(true). SaveStep checks the input, then writes the name
 * and schema back and rebuilds the target columns plus four derived string output columns for each
 * one. Combo positions and NameSchemas values are mapped by hand in both directions, so the two
 * chains must follow the order of the combo's resource items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.DataConversion.Operations;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Builds on OperationControl, whose Operation, InputColumns, Loading flag, OnChanges and
    /// OnError members carry the state and notifications used throughout this class.
    /// </summary>
    public class SplitNameControl : OperationControl
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplitNameControl));
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.cb_inputs = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.cb_nameschema = new System.Windows.Forms.ComboBox();
            this.addAllColumns = new System.Windows.Forms.Button();
            this.addColumn = new System.Windows.Forms.Button();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.selectedColumnList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.removeColumn = new System.Windows.Forms.Button();
            this.removeAllColumns = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.cb_inputs, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_name, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.cb_nameschema, 1, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // cb_inputs
            // 
            resources.ApplyResources(this.cb_inputs, "cb_inputs");
            this.cb_inputs.FormattingEnabled = true;
            this.cb_inputs.Name = "cb_inputs";
            this.cb_inputs.SelectedIndexChanged += new System.EventHandler(this.cb_inputs_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tb_name
            // 
            resources.ApplyResources(this.tb_name, "tb_name");
            this.tb_name.Name = "tb_name";
            this.tb_name.TextChanged += new System.EventHandler(this.tb_name_TextChanged);
            // 
            // cb_nameschema
            // 
            resources.ApplyResources(this.cb_nameschema, "cb_nameschema");
            this.cb_nameschema.FormattingEnabled = true;
            this.cb_nameschema.Items.AddRange(new object[] {
            resources.GetString("cb_nameschema.Items"),
            resources.GetString("cb_nameschema.Items1"),
            resources.GetString("cb_nameschema.Items2"),
            resources.GetString("cb_nameschema.Items3"),
            resources.GetString("cb_nameschema.Items4"),
            resources.GetString("cb_nameschema.Items5"),
            resources.GetString("cb_nameschema.Items6"),
            resources.GetString("cb_nameschema.Items7")});
            this.cb_nameschema.Name = "cb_nameschema";
            this.cb_nameschema.SelectedIndexChanged += new System.EventHandler(this.cb_nameschema_SelectedIndexChanged);
            // 
            // addAllColumns
            // 
            resources.ApplyResources(this.addAllColumns, "addAllColumns");
            this.addAllColumns.Image = global::VELTEVIK.DataConversion.Properties.Resources.add2_22;
            this.addAllColumns.Name = "addAllColumns";
            this.addAllColumns.UseVisualStyleBackColor = true;
            this.addAllColumns.Click += new System.EventHandler(this.addAllColumns_Click);
            // 
            // addColumn
            // 
            resources.ApplyResources(this.addColumn, "addColumn");
            this.addColumn.Image = global::VELTEVIK.DataConversion.Properties.Resources.add1_22;
            this.addColumn.Name = "addColumn";
            this.addColumn.UseVisualStyleBackColor = true;
            this.addColumn.Click += new System.EventHandler(this.addColumn_Click);
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.selectedColumnList, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // selectedColumnList
            // 
            resources.ApplyResources(this.selectedColumnList, "selectedColumnList");
            this.selectedColumnList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.selectedColumnList.FullRowSelect = true;
            this.selectedColumnList.GridLines = true;
            this.selectedColumnList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.selectedColumnList.HideSelection = false;
            this.selectedColumnList.Name = "selectedColumnList";
            this.selectedColumnList.ShowGroups = false;
            this.selectedColumnList.UseCompatibleStateImageBehavior = false;
            this.selectedColumnList.View = System.Windows.Forms.View.Details;
            this.selectedColumnList.SelectedIndexChanged += new System.EventHandler(this.selectedColumnList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.addColumn, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.addAllColumns, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.removeColumn, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.removeAllColumns, 0, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // removeColumn
            // 
            resources.ApplyResources(this.removeColumn, "removeColumn");
            this.removeColumn.Image = global::VELTEVIK.DataConversion.Properties.Resources.remove1_22;
            this.removeColumn.Name = "removeColumn";
            this.removeColumn.UseVisualStyleBackColor = true;
            this.removeColumn.Click += new System.EventHandler(this.removeColumn_Click);
            // 
            // removeAllColumns
            // 
            resources.ApplyResources(this.removeAllColumns, "removeAllColumns");
            this.removeAllColumns.Image = global::VELTEVIK.DataConversion.Properties.Resources.remove2_22;
            this.removeAllColumns.Name = "removeAllColumns";
            this.removeAllColumns.UseVisualStyleBackColor = true;
            this.removeAllColumns.Click += new System.EventHandler(this.removeAllColumns_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // SplitNameControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "SplitNameControl";
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Every event handler below is attached inside InitializeComponent, so none fires before
        /// this call returns.
        /// </summary>
        public SplitNameControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Typed view of the base Operation; the getter's cast throws InvalidCastException if
        /// Operation holds a different operation type, while a null Operation comes back as null.
        /// </summary>
        public VELTEVIK.DataConversion.Operations.SplitNameOperation ThisOperation
        {
            get { return (VELTEVIK.DataConversion.Operations.SplitNameOperation)Operation; }
            set { Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                // Setting Text and SelectedIndex in code fires the TextChanged and
                // SelectedIndexChanged handlers, and those handlers check Loading so that loading
                // is not reported as a user edit.
                Loading = true;

                if (InputColumns != null)
                {
                    // Clearing DataSource first means that assigning the same list instance again
                    // still rebinds, and the display and value members are in place before the new
                    // binding is built.
                    this.cb_inputs.DataSource = null;
                    this.cb_inputs.DisplayMember = "Name";
                    this.cb_inputs.ValueMember = "Name";
                    this.cb_inputs.DataSource = InputColumns;
                }
                if (Operation != null)
                {
                    this.tb_name.Text = Operation.Name;
                    // Maps the schema to its combo position, for example AUTO_MIDDLE to 7 and
                    // LAST_COMMA_FIRST to 1; any value not tested here falls to 0, which SaveStep
                    // turns back into SAL_FIRST_LAST.
                    if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.AUTO_MIDDLE)
                        this.cb_nameschema.SelectedIndex = 7;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.AUTO)
                        this.cb_nameschema.SelectedIndex = 6;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_MIDDLE_SAL)
                        this.cb_nameschema.SelectedIndex = 5;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_MIDDLE)
                        this.cb_nameschema.SelectedIndex = 4;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.SAL_FIRST_MIDDLE_LAST)
                        this.cb_nameschema.SelectedIndex = 3;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_SAL)
                        this.cb_nameschema.SelectedIndex = 2;
                    else if (ThisOperation.NameSchema == SplitNameOperation.NameSchemas.LAST_COMMA_FIRST)
                        this.cb_nameschema.SelectedIndex = 1;
                    else
                        this.cb_nameschema.SelectedIndex = 0;
                    if (Operation.TargetColumns != null)
                    {
                        // The list is cleared only when the operation has target columns, so a
                        // null TargetColumns leaves whatever items are already shown.
                        this.selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem i = new ListViewItem(TargetColumn.Name);
                            // Tag holds the column name, and every duplicate check and the lookup
                            // in SaveStep compare against this string rather than the item text.
                            i.Tag = TargetColumn.Name;
                            // Red marks a saved target column that no input column equals, or
                            // every target when no inputs are set; SaveStep looks targets up by
                            // name and skips any with no input column of that name.
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                                i.ForeColor = Color.Red;
                            this.selectedColumnList.Items.Add(i);
                        }
                    }
                }
                Loading = false;
            }
            catch (System.Exception ex)
            {
                // Loading is reset here as well, so a failed load does not leave later user edits
                // unreported.
                Loading = false;
                OnError(ex);
            }
        }

        public override void SaveStep()
        {
            try
            {
                bool ok = true;
                // Both checks always run, so a missing name and an empty column list each show
                // their own message before the save is refused.
                if (tb_name.Text.Trim() == "") 
                {
                    ok = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    ok = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (ok) 
                {
                    ThisOperation.Name = this.tb_name.Text.Trim();
                    // Reverse of the mapping in LoadStep; an index of -1 (nothing selected) falls
                    // through to SAL_FIRST_LAST, like index 0.
                    if (this.cb_nameschema.SelectedIndex == 7)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.AUTO_MIDDLE;
                    else if (this.cb_nameschema.SelectedIndex == 6)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.AUTO;
                    else if (this.cb_nameschema.SelectedIndex == 5)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_MIDDLE_SAL;
                    else if (this.cb_nameschema.SelectedIndex == 4)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_MIDDLE;
                    else if (this.cb_nameschema.SelectedIndex == 3)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.SAL_FIRST_MIDDLE_LAST;
                    else if (this.cb_nameschema.SelectedIndex == 2)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.LAST_COMMA_FIRST_SAL;
                    else if (this.cb_nameschema.SelectedIndex == 1)
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.LAST_COMMA_FIRST;
                    else
                        this.ThisOperation.NameSchema = SplitNameOperation.NameSchemas.SAL_FIRST_LAST;
                    // Fresh lists replace the old ones, so columns removed from the view disappear
                    // from the operation instead of piling up across saves.
                    ThisOperation.TargetColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        VeltevikSchemaColumn schemaColumn = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (schemaColumn != null)
                        {
                            ThisOperation.TargetColumns.Add(schemaColumn);


                            // For each target, four output columns are derived from its name with
                            // dots replaced by underscores; a column "person.name" yields
                            // person_name_salutation, person_name_firstname,
                            // person_name_middlename and person_name_lastname, and only the
                            // last-name column copies the source MaxLength.
                            VeltevikSchemaColumn newColumn = new VeltevikSchemaColumn(schemaColumn.Name.Replace(".", "_") + "_salutation", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newColumn);

                            newColumn = new VeltevikSchemaColumn(schemaColumn.Name.Replace(".", "_") + "_firstname", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newColumn);

                            newColumn = new VeltevikSchemaColumn(schemaColumn.Name.Replace(".", "_") + "_middlename", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newColumn);

                            newColumn = new VeltevikSchemaColumn(schemaColumn.Name.Replace(".", "_") + "_lastname", ColumnTypes.String);
                            newColumn.MaxLength = schemaColumn.MaxLength;
                            ThisOperation.NewOutputColumns.Add(newColumn);
                        }
                    }

                    // The save itself reports with false, whereas every edit handler reports with
                    // true.
                    OnChanges(false);
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }
        
        /// <summary>
        /// Enables the add button only when the newly chosen input is not already in the list;
        /// SelectedValue is the column name because ValueMember is "Name".
        /// </summary>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            this.addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }
        private void tb_defaultcc_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }

        
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is used as an index into InputColumns, which works because
                // cb_inputs is bound to that same list in LoadStep.
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool found = false;
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ListViewItem i = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        i.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        this.selectedColumnList.Items.Add(i);
                        OnChanges(true);
                        // The chosen column is now listed, so adding it again is blocked until it
                        // is removed or a different input is chosen.
                        this.addColumn.Enabled = false;

                    }
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }

        }


        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // Walks the combo items by index and reads InputColumns at the same index, relying
                // on the binding to keep both in one order; OnChanges fires once per column added,
                // and not at all if every input is already listed.
                for (int k = 0; k < cb_inputs.Items.Count; k++)
                {
                    bool found = false;
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == InputColumns[k].Name)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ListViewItem i = new ListViewItem(InputColumns[k].Name);
                        i.Tag = InputColumns[k].Name;
                        this.selectedColumnList.Items.Add(i);
                        OnChanges(true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.selectedColumnList.SelectedIndices.Count > 0)
                {
                    // Runs from the last index down to 0 so that removing an item never shifts the
                    // positions of items still to be checked; each removal reports a change.
                    for (int idx = selectedColumnList.Items.Count - 1; idx >= 0; --idx)
                        foreach (int index in this.selectedColumnList.SelectedIndices)
                            if (index == idx)
                            {
                                selectedColumnList.Items.RemoveAt(idx);
                                OnChanges(true);
                            }
                    // After a removal the combo's current input may no longer be listed, so the
                    // add button is re-enabled unless a matching item remains.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        this.addColumn.Enabled = true;
                        foreach (ListViewItem lvi in this.selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                this.addColumn.Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // With the list empty nothing can collide, so the add button comes back whenever
                // an input is selected; a change is reported even if the list was already empty.
                this.selectedColumnList.Items.Clear();
                OnChanges(true);
                if (cb_inputs.SelectedIndex != -1)
                    this.addColumn.Enabled = true;
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }

        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove is only possible while at least one row is selected.
            if (this.selectedColumnList.SelectedIndices.Count > 0)
                this.removeColumn.Enabled = true;
            else
                this.removeColumn.Enabled = false;
        }

        private void cb_nameschema_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Like the name box, schema changes made while loading are not reported.
            if (!Loading)
                OnChanges(true);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer-style disposal: the components container is disposed only on an explicit
            // Dispose, then the base class releases the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private Label label2;
        private TableLayoutPanel tableLayoutPanel2;
        private ComboBox cb_inputs;
        private Label label1;
        private Label label4;
        private TextBox tb_name;
        private Button addAllColumns;
        private Button addColumn;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// Each item's text and Tag carry a column name; the list is the working set that SaveStep
        /// turns into TargetColumns.
        /// </summary>
        private ListView selectedColumnList;
        private ColumnHeader columnHeader1;
        private TableLayoutPanel tableLayoutPanel4;
        private Button removeColumn;
        private Button removeAllColumns;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Holds eight items loaded from resources, and their order must match indices 0 to 7 in
        /// LoadStep and SaveStep.
        /// </summary>
        private ComboBox cb_nameschema;
    }
}
