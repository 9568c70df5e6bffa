/*
 * Edits a regular-expression step: the user picks input columns and gives each a type (Match or
 * Split), an expression and a match count, and the choices are kept as rows in a list view.
 * LoadStep fills the input combo from InputColumns and rebuilds the rows from the operation's
 * TargetColumns and RegExList. SaveStep turns the rows back into new TargetColumns, RegExList and
 * NewOutputColumns lists. Every row carries the column name in its Tag and three sub-items in a
 * fixed order, and all handlers find rows by comparing that Tag with a column name. InputColumns
 * and Operation must be set before LoadStep runs, because both the combo and the row colouring
 * read them.
 */
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Operations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Editor control built on OperationControl, whose Operation, InputColumns, Loading, OnChanges
    /// and OnError members are the only link between this editor and the step it edits.
    /// </summary>
    public class RegExControl : VELTEVIK.Types.DataConversion .OperationControl
    {
        #region Variables
        /// <summary>
        /// Holds designer components and is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox tb_exp;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// One row per chosen column: the text and Tag are the column name, and sub-items 1 to 3
        /// hold type, expression and match count; its headers are added in the order 1, 4, 2, 3 to
        /// line up with those sub-items.
        /// </summary>
        private System.Windows.Forms.ListView selectedColumnList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button addColumn;
        private System.Windows.Forms.Button addAllColumns;
        private System.Windows.Forms.Button removeColumn;
        private System.Windows.Forms.Button removeAllColumns;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cb_inputs;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_name;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Limited to 1 through 20 in InitializeComponent, so every saved row yields between 1 and
        /// 20 output columns.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nud_matchcount;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Index 0 is written to rows as "Match" and any other index as "Split"; the displayed item
        /// texts come from resources and are not stored.
        /// </summary>
        private System.Windows.Forms.ComboBox cb_type;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        #endregion

        #region Public methods
        public RegExControl()
        {
            this.InitializeComponent();
            // Preselects the first type so rows added before the user touches this combo are
            // recorded as "Match".
            this.cb_type.SelectedIndex = 0;
        }

        /// <summary>
        /// Casts Operation to RegExOperation on every read, so an Operation of another type throws
        /// here; LoadStep and SaveStep go through it to reach RegExList.
        /// </summary>
        public VELTEVIK.DataConversion.Operations.RegExOperation ThisOperation
        {
            get { return (VELTEVIK.DataConversion.Operations.RegExOperation)this.Operation; }
            set { this.Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                // Loading suppresses change notifications from controls filled programmatically;
                // the catch block also resets it, so later edits are still reported.
                this.Loading = true;
                #region Inputs
                if (this.InputColumns != null)
                {
                    // DisplayMember and ValueMember are both "Name", so SelectedValue is the
                    // column name that the add and selection handlers compare with row Tags.
                    this.cb_inputs.DataSource = null;
                    this.cb_inputs.DisplayMember = "Name";
                    this.cb_inputs.ValueMember = "Name";
                    this.cb_inputs.DataSource = this.InputColumns;
                }
                #endregion

                if (this.Operation != null)
                {
                    #region Name
                    this.tb_name.Text = this.Operation.Name;
                    #endregion

                    if (Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem lvi = new ListViewItem(TargetColumn.Name);
                            lvi.Tag = TargetColumn.Name;
                            // Marks a saved column red when no current input equals it, which
                            // warns the user before SaveStep drops that row because its name match
                            // fails.
                            if (this.InputColumns == null || this.InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                            {
                                lvi.ForeColor = Color.Red;
                            }
                            // A target column with no saved pattern set gets no sub-items, so its
                            // row shows only the name and SaveStep leaves it out.
                            RegExOperation.RegExSet rs = ThisOperation.RegExList.Find(item => item.Name == TargetColumn.Name);
                            if (rs != null)
                            {
                                lvi.SubItems.Add(rs.RegExType);
                                lvi.SubItems.Add(rs.Expression);
                                lvi.SubItems.Add(rs.MatchCount.ToString());

                            }

                            selectedColumnList.Items.Add(lvi);
                        }
                    }
                }
                // Cleared only after all controls are filled, so the tb_name change raised above
                // is ignored.
                this.Loading = false;
            }
            catch (Exception x)
            {

                this.Loading = false;
                // Reports the failure through the base class instead of letting it escape to the
                // caller.
                this.OnError(x);
            }

        }

        /// <summary>
        /// Validates first: a blank name and an empty list each show their own message, both can
        /// appear, and on either failure the operation is left unchanged. On success the three
        /// lists are replaced outright, so rows skipped below disappear from the operation.
        /// </summary>
        public override void SaveStep()
        {
            try
            {

                bool bOK = true;
                if (this.tb_name.Text.Trim() == "")
                {
                    bOK = false;
                    MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_MissingName"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (this.selectedColumnList.Items.Count == 0)
                {
                    bOK = false;
                    MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_MissingColumns"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }



                if (bOK)
                {
                    ThisOperation.Name = this.tb_name.Text.Trim();
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.RegExList = new List<RegExOperation.RegExSet>();

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Columns are matched by name through the row's Tag, so a saved column
                        // that is no longer among the inputs gives c as null and is skipped
                        // below, as is a row loaded without its pattern set.
                        VeltevikSchemaColumn c = InputColumns.Find(item => item.Name == lvi.Tag.ToString());

                        if (c != null && lvi.SubItems.Count > 3)
                        {
                            #region TargetColumns

                            // The list view sub-items are read by position: 1 is the type, 2 the
                            // expression, 3 the match count, the order in which addColumn_Click
                            // and addAllColumns_Click append them. Changing that order breaks these
                            // reads.
                            int iMatchCount = Convert.ToInt32(lvi.SubItems[3].Text);
                            string sType = lvi.SubItems[1].Text;
                            ThisOperation.TargetColumns.Add(c);

                            // Passed as column name, expression (sub-item 2), type (sub-item 1)
                            // and count, an order that differs from the sub-item order.
                            ThisOperation.RegExList.Add(new RegExOperation.RegExSet(c.Name, lvi.SubItems[2].Text,lvi.SubItems[1].Text,iMatchCount));

                            for (int i = 1; i <= iMatchCount; i++)
                            {
                                // Builds one String column per match. Example: column
                                // "Sales.Code", type "Match", count 2 gives "Sales_Code_match1"
                                // and "Sales_Code_match2"; dots become underscores and the type is
                                // lower-cased.
                                VeltevikSchemaColumn newOutput = new VeltevikSchemaColumn(c.Name.Replace(".", "_") + "_" + sType.ToLower() + i.ToString(), ColumnTypes.String);
                                ThisOperation.NewOutputColumns.Add(newOutput);
                            }
                            #endregion
                        }
                    }

                    // Called with false only after a successful save, while edits call it with
                    // true.
                    this.OnChanges(false);
                }
            }
            catch (Exception x)
            {

                this.OnError(x);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reports name edits only outside loading, so filling tb_name in LoadStep does not flag
        /// the step as changed.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!this.Loading)
            {
                this.OnChanges(true);

            }
        }

        /// <summary>
        /// Adds the column selected in the combo, but only with a non-blank expression and only if
        /// no row has that name yet; a duplicate is ignored without a message. The expression is
        /// stored untrimmed even though the check trims it.
        /// </summary>
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {

                if (this.cb_inputs.SelectedIndex != -1)
                {
                    if (this.tb_exp.Text.Trim() != "")
                    {
                        #region

                        bool bExists = false;
                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                            {
                                bExists = true;
                                break;
                            }
                        }
                        if (!bExists)
                        {

                            // Indexes InputColumns by the combo's SelectedIndex, which relies on
                            // the combo being bound to that same list in LoadStep.
                            ListViewItem lvi = new ListViewItem(InputColumns[this.cb_inputs.SelectedIndex].Name);
                            lvi.Tag = InputColumns[this.cb_inputs.SelectedIndex].Name;
                            if (this.cb_type.SelectedIndex == 0)
                            {
                                lvi.SubItems.Add("Match");
                            }
                            else
                            {
                                lvi.SubItems.Add("Split");
                            }
                            lvi.SubItems.Add(this.tb_exp.Text);
                            // Stored as text, for example "3", and parsed back with
                            // Convert.ToInt32 in SaveStep.
                            lvi.SubItems.Add(this.nud_matchcount.Value.ToString());
                            selectedColumnList.Items.Add(lvi);
                            this.OnChanges(true);
                            // The selected column now has a row, so adding it again is blocked
                            // until the selection changes or rows are removed.
                            this.addColumn.Enabled = false;
                        }
                        #endregion
                    }
                    else
                    {
                        MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_InvalidExpression"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                }


            }
            catch (Exception x)
            {
                this.OnError(x);
            }
        }

        /// <summary>
        /// Gives every input column not yet listed the current type, expression and count; rows
        /// already present keep their own settings. OnChanges is raised once for each row added,
        /// and nothing is raised when all columns are already listed.
        /// </summary>
        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.tb_exp.Text.Trim() != "")
                {
                    #region
                    // Counts combo items but indexes InputColumns, relying on the combo being
                    // bound to that list.
                    for (int inputIndex = 0; inputIndex < this.cb_inputs.Items.Count; inputIndex++)
                    {
                        bool bExists = false;
                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == InputColumns[inputIndex].Name)
                            {
                                bExists = true;
                                break;
                            }
                        }
                        if (!bExists)
                        {

                            ListViewItem lvi = new ListViewItem(InputColumns[inputIndex].Name);
                            lvi.Tag = InputColumns[inputIndex].Name;
                            if (this.cb_type.SelectedIndex == 0)
                            {
                                lvi.SubItems.Add("Match");
                            }
                            else
                            {
                                lvi.SubItems.Add("Split");
                            }
                            lvi.SubItems.Add(this.tb_exp.Text);
                            lvi.SubItems.Add(this.nud_matchcount.Value.ToString());
                            selectedColumnList.Items.Add(lvi);

                            this.OnChanges(true);
                        }
                    }
                    #endregion
                }
                else
                {
                    MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_InvalidExpression"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            catch (Exception x)
            {

                this.OnError(x);
            }
        }

        /// <summary>
        /// Walks rows from last to first so that RemoveAt shifts only rows already checked.
        /// Example: with rows 1 and 3 of five selected, row 3 is removed before row 1, so row 1
        /// keeps its index.
        /// </summary>
        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (int selectedIndex in selectedColumnList.SelectedIndices)
                        {
                            if (selectedIndex == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                this.OnChanges(true);
                            }
                        }
                    }
                    // Recomputes whether the combo's column can be added now that rows are gone,
                    // using the same Tag test as cb_inputs_SelectedIndexChanged.
                    if (this.cb_inputs.SelectedIndex != -1)
                    {
                        this.addColumn.Enabled = true;
                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                            {

                                this.addColumn.Enabled = false;
                                break;

                            }
                        }
                    }

                }
            }
            catch (Exception x)
            {

                this.OnError(x);
            }
        }

        /// <summary>
        /// Clears every row and raises OnChanges even when the list was already empty; the add
        /// button is re-enabled only if a combo item is selected.
        /// </summary>
        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {

                selectedColumnList.Items.Clear();

                this.OnChanges(true);

                if (this.cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;

                }

            }
            catch (Exception x)
            {

                this.OnError(x);
            }
        }

        /// <summary>
        /// Enables adding only when the selected column has no row yet; with nothing selected the
        /// button keeps its current state.
        /// </summary>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                        {

                            this.addColumn.Enabled = false;
                            break;

                        }
                    }
                }
            }
            catch (Exception x)
            {

                this.OnError(x);
            }
        }

        /// <summary>
        /// Remove is available only while at least one row is selected.
        /// </summary>
        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.selectedColumnList.SelectedIndices.Count > 0)
            {
                this.removeColumn.Enabled = true;
            }
            else
            {
                this.removeColumn.Enabled = false;
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer components before the base class disposes the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegExControl));
            this.tb_exp = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.selectedColumnList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.addColumn = new System.Windows.Forms.Button();
            this.addAllColumns = new System.Windows.Forms.Button();
            this.removeColumn = new System.Windows.Forms.Button();
            this.removeAllColumns = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.cb_inputs = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nud_matchcount = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.cb_type = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_matchcount)).BeginInit();
            this.SuspendLayout();
            // 
            // tb_exp
            // 
            resources.ApplyResources(this.tb_exp, "tb_exp");
            this.tb_exp.Name = "tb_exp";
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
            this.columnHeader1,
            this.columnHeader4,
            this.columnHeader2,
            this.columnHeader3});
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
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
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
            // addColumn
            // 
            resources.ApplyResources(this.addColumn, "addColumn");
            this.addColumn.Image = global::VELTEVIK.DataConversion.Properties.Resources.add1_22;
            this.addColumn.Name = "addColumn";
            this.addColumn.UseVisualStyleBackColor = true;
            this.addColumn.Click += new System.EventHandler(this.addColumn_Click);
            // 
            // addAllColumns
            // 
            resources.ApplyResources(this.addAllColumns, "addAllColumns");
            this.addAllColumns.Image = global::VELTEVIK.DataConversion.Properties.Resources.add2_22;
            this.addAllColumns.Name = "addAllColumns";
            this.addAllColumns.UseVisualStyleBackColor = true;
            this.addAllColumns.Click += new System.EventHandler(this.addAllColumns_Click);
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
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tb_exp, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.cb_inputs, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_name, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.nud_matchcount, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.label5, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.cb_type, 1, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nud_matchcount
            // 
            resources.ApplyResources(this.nud_matchcount, "nud_matchcount");
            this.nud_matchcount.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nud_matchcount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_matchcount.Name = "nud_matchcount";
            this.nud_matchcount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cb_type
            // 
            resources.ApplyResources(this.cb_type, "cb_type");
            this.cb_type.FormattingEnabled = true;
            this.cb_type.Items.AddRange(new object[] {
            resources.GetString("cb_type.Items"),
            resources.GetString("cb_type.Items1")});
            this.cb_type.Name = "cb_type";
            // 
            // RegExControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "RegExControl";
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_matchcount)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
