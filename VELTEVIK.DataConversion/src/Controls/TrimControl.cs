/*
 * Edits a trim step. The user picks input columns and, for each, a trim side and either a
 * character or the "spaces" option. Each choice becomes a ListView row whose Tag holds the column
 * name and whose sub-items hold the side and the character. The add and remove handlers change
 * only that list. LoadStep fills the input combo box from InputColumns and rebuilds the rows from
 * the operation's TargetColumns and TrimList. SaveStep writes the rows back into the operation.
 * Edits raise OnChanges(true), and a successful save raises OnChanges(false).
 */
namespace VELTEVIK.DataConversion.Controls
{
    using Operations;
    using VELTEVIK.Types;
    using VELTEVIK.Types.DataConversion;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class TrimControl : OperationControl
    {
        private IContainer components;
        private Button addAllColumns;
        private Button addColumn;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ComboBox cb_inputs;
        private CheckBox cb_spaces;
        private ComboBox cb_trimtype;
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private ListView selectedColumnList;
        private Button removeAllColumns;
        private Button removeColumn;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel5;
        private TextBox tb_char;
        private TextBox tb_name;

        public TrimControl()
        {
            this.InitializeComponent();
            // Starts on the first trim-type entry, which the add handlers map to "start", so a
            // fresh control never adds rows with an empty side.
            this.cb_trimtype.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds a row for every column in cb_inputs that is not yet listed, all with the current
        /// side and character. Columns already present are skipped and keep their earlier settings.
        /// A column's position i in the combo box is used as an index into InputColumns, which
        /// holds because LoadStep binds cb_inputs to that same list.
        /// </summary>
        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // A whitespace-only character box is rejected here, because Trim turns it into "".
                // When this check fails, an error box is shown and nothing is added.
                if (this.cb_spaces.Checked || (this.tb_char.Text.Trim() != ""))
                {
                    for (int i = 0; i < this.cb_inputs.Items.Count; i++)
                    {
                        // Duplicates are found by comparing each row's Tag, which holds the column
                        // name, with the candidate's name.
                        bool alreadyListed = false;
                        foreach (ListViewItem itm in this.selectedColumnList.Items)
                        {
                            if (itm.Tag.ToString() == base.InputColumns[i].Name)
                            {
                                alreadyListed = true;
                                break;
                            }
                        }
                        if (!alreadyListed)
                        {
                            ListViewItem item = new ListViewItem(base.InputColumns[i].Name);
                            item.Tag = base.InputColumns[i].Name;
                            // Maps the combo index to the stored word: 0 gives "start", 1 gives
                            // "end" and 2 gives "both". Anything else, such as -1 with no
                            // selection, stores an empty string.
                            if (this.cb_trimtype.SelectedIndex == 0)
                            {
                                item.SubItems.Add("start");
                            }
                            else if (this.cb_trimtype.SelectedIndex == 1)
                            {
                                item.SubItems.Add("end");
                            }
                            else if (this.cb_trimtype.SelectedIndex == 2)
                            {
                                item.SubItems.Add("both");
                            }
                            else
                            {
                                item.SubItems.Add("");
                            }
                            // "spaces" is stored in place of a character, and tb_char is ignored
                            // while the box is checked.
                            if (this.cb_spaces.Checked)
                            {
                                item.SubItems.Add("spaces");
                            }
                            else
                            {
                                // The text is stored untrimmed, so an input of " x " passes the
                                // check above and is kept as " x ".
                                item.SubItems.Add(this.tb_char.Text);
                            }
                            this.selectedColumnList.Items.Add(item);
                            // Raised once per added row, so if every column is already listed no
                            // change is flagged.
                            base.OnChanges(true);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_InvalidCharacter"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Adds only the column selected in cb_inputs and does nothing if none is selected. Apart
        /// from that, the side and character rules match addAllColumns_Click.
        /// </summary>
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    if (this.cb_spaces.Checked || (this.tb_char.Text.Trim() != ""))
                    {
                        bool alreadyListed = false;
                        foreach (ListViewItem itm in this.selectedColumnList.Items)
                        {
                            // SelectedValue is the column name, because LoadStep sets ValueMember
                            // to "Name", so it compares directly with the row Tag.
                            if (itm.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                            {
                                alreadyListed = true;
                                break;
                            }
                        }
                        if (!alreadyListed)
                        {
                            ListViewItem item = new ListViewItem(base.InputColumns[this.cb_inputs.SelectedIndex].Name);
                            item.Tag = base.InputColumns[this.cb_inputs.SelectedIndex].Name;
                            if (this.cb_trimtype.SelectedIndex == 0)
                            {
                                item.SubItems.Add("start");
                            }
                            else if (this.cb_trimtype.SelectedIndex == 1)
                            {
                                item.SubItems.Add("end");
                            }
                            else if (this.cb_trimtype.SelectedIndex == 2)
                            {
                                item.SubItems.Add("both");
                            }
                            else
                            {
                                item.SubItems.Add("");
                            }
                            if (this.cb_spaces.Checked)
                            {
                                item.SubItems.Add("spaces");
                            }
                            else
                            {
                                item.SubItems.Add(this.tb_char.Text);
                            }
                            this.selectedColumnList.Items.Add(item);
                            base.OnChanges(true);
                            // The selected column is now listed, so adding it again is blocked
                            // until cb_inputs_SelectedIndexChanged sees a different column.
                            this.addColumn.Enabled = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_InvalidCharacter"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Keeps the add button enabled only while the selected input column is not yet in the
        /// list.
        /// </summary>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;
                    foreach (ListViewItem itm in this.selectedColumnList.Items)
                    {
                        if (itm.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                        {
                            this.addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// The character box is only meaningful when "spaces" is unchecked.
        /// </summary>
        private void cb_spaces_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cb_spaces.Checked)
            {
                this.tb_char.Enabled = false;
            }
            else
            {
                this.tb_char.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events. Texts, sizes and the three trim-type entries
        /// come from the resource file. The order of those entries matters, because the add
        /// handlers turn the selected index into "start", "end" or "both".
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TrimControl));
            this.label3 = new Label();
            this.cb_inputs = new ComboBox();
            this.label1 = new Label();
            this.addColumn = new Button();
            this.addAllColumns = new Button();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.label4 = new Label();
            this.tb_name = new TextBox();
            this.label2 = new Label();
            this.cb_trimtype = new ComboBox();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.tb_char = new TextBox();
            this.cb_spaces = new CheckBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.selectedColumnList = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.removeColumn = new Button();
            this.removeAllColumns = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.groupBox1 = new GroupBox();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            resources.ApplyResources(this.cb_inputs, "cb_inputs");
            this.cb_inputs.FormattingEnabled = true;
            this.cb_inputs.Name = "cb_inputs";
            this.cb_inputs.SelectedIndexChanged += new EventHandler(this.cb_inputs_SelectedIndexChanged);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.addColumn, "addColumn");
            this.addColumn.Image = Properties.Resources.add1_22;
            this.addColumn.Name = "addColumn";
            this.addColumn.UseVisualStyleBackColor = true;
            this.addColumn.Click += new EventHandler(this.addColumn_Click);
            resources.ApplyResources(this.addAllColumns, "addAllColumns");
            this.addAllColumns.Image = Properties.Resources.add2_22;
            this.addAllColumns.Name = "addAllColumns";
            this.addAllColumns.UseVisualStyleBackColor = true;
            this.addAllColumns.Click += new EventHandler(this.addAllColumns_Click);
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.cb_inputs, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_name, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.cb_trimtype, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel5, 1, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            resources.ApplyResources(this.tb_name, "tb_name");
            this.tb_name.Name = "tb_name";
            this.tb_name.TextChanged += new EventHandler(this.tb_name_TextChanged);
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.cb_trimtype, "cb_trimtype");
            this.cb_trimtype.FormattingEnabled = true;
            this.cb_trimtype.Items.AddRange(new object[] { resources.GetString("cb_trimtype.Items"), resources.GetString("cb_trimtype.Items1"), resources.GetString("cb_trimtype.Items2") });
            this.cb_trimtype.Name = "cb_trimtype";
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.tb_char, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.cb_spaces, 0, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            resources.ApplyResources(this.tb_char, "tb_char");
            this.tb_char.Name = "tb_char";
            resources.ApplyResources(this.cb_spaces, "cb_spaces");
            this.cb_spaces.Checked = true;
            this.cb_spaces.CheckState = CheckState.Checked;
            this.cb_spaces.Name = "cb_spaces";
            this.cb_spaces.UseVisualStyleBackColor = true;
            this.cb_spaces.CheckedChanged += new EventHandler(this.cb_spaces_CheckedChanged);
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.selectedColumnList, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            resources.ApplyResources(this.selectedColumnList, "selectedColumnList");
            this.selectedColumnList.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3 });
            this.selectedColumnList.FullRowSelect = true;
            this.selectedColumnList.GridLines = true;
            this.selectedColumnList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.selectedColumnList.HideSelection = false;
            this.selectedColumnList.Name = "selectedColumnList";
            this.selectedColumnList.ShowGroups = false;
            this.selectedColumnList.UseCompatibleStateImageBehavior = false;
            this.selectedColumnList.View = View.Details;
            this.selectedColumnList.SelectedIndexChanged += new EventHandler(this.selectedColumnList_SelectedIndexChanged);
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.addColumn, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.addAllColumns, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.removeColumn, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.removeAllColumns, 0, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            resources.ApplyResources(this.removeColumn, "removeColumn");
            this.removeColumn.Image = Properties.Resources.remove1_22;
            this.removeColumn.Name = "removeColumn";
            this.removeColumn.UseVisualStyleBackColor = true;
            this.removeColumn.Click += new EventHandler(this.removeColumn_Click);
            resources.ApplyResources(this.removeAllColumns, "removeAllColumns");
            this.removeAllColumns.Image = Properties.Resources.remove2_22;
            this.removeAllColumns.Name = "removeAllColumns";
            this.removeAllColumns.UseVisualStyleBackColor = true;
            this.removeAllColumns.Click += new EventHandler(this.removeAllColumns_Click);
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.groupBox1);
            base.Name = "TrimControl";
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the editor from InputColumns and the current Operation. Either may be null, and
        /// that part is then skipped.
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                // Loading stops tb_name_TextChanged from flagging changes while the saved name is
                // put into the box. If an exception is thrown, the catch block resets the flag.
                base.Loading = true;
                if (base.InputColumns != null)
                {
                    // Clearing the data source first lets DisplayMember and ValueMember change
                    // without binding against the old source. The list is then rebound so its
                    // items and positions follow InputColumns.
                    this.cb_inputs.DataSource = null;
                    this.cb_inputs.DisplayMember = "Name";
                    this.cb_inputs.ValueMember = "Name";
                    this.cb_inputs.DataSource = base.InputColumns;
                }
                if (base.Operation != null)
                {
                    this.tb_name.Text = base.Operation.Name;
                    if (base.Operation.TargetColumns != null)
                    {
                        // Rows are cleared only when TargetColumns exists. With a null list, any
                        // earlier rows stay.
                        this.selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in base.Operation.TargetColumns)
                        {
                            ListViewItem lvi = new ListViewItem(TargetColumn.Name);
                            lvi.Tag = TargetColumn.Name;
                            // Red marks a target column that is missing from the current inputs.
                            // SaveStep looks columns up by name and drops rows whose name is not
                            // found among InputColumns.
                            if (base.InputColumns == null || base.InputColumns.FindIndex((item) => item.Equals(TargetColumn)) == -1)
                            {
                                lvi.ForeColor = Color.Red;
                            }
                            // A target column with no entry in TrimList still gets a row, but with
                            // no sub-items, so SaveStep stores no trim set for it.
                            TrimOperation.TrimSet ts = this.ThisOperation.TrimList.Find((item) => item.Name == TargetColumn.Name);
                            if (ts != null)
                            {
                                lvi.SubItems.Add(ts.TrimType);
                                lvi.SubItems.Add(ts.TrimChar);
                            }
                            this.selectedColumnList.Items.Add(lvi);
                        }
                    }
                }
                base.Loading = false;
            }
            catch (Exception exception)
            {
                // Resetting here keeps a failed load from leaving tb_name edits unflagged for
                // good.
                base.Loading = false;
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Clears every row and flags a change even if the list was already empty. With nothing
        /// listed, the selected input can be added again.
        /// </summary>
        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                this.selectedColumnList.Items.Clear();
                base.OnChanges(true);
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Removes every selected row and then recomputes the add button the same way
        /// cb_inputs_SelectedIndexChanged does.
        /// </summary>
        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Walks from the last row down so a removal never shifts the index of a row
                    // still to be checked. For example, with rows 0–4 and rows 1 and 3 selected,
                    // row 3 goes first and row 1 keeps its index.
                    for (int i = this.selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (int idx in this.selectedColumnList.SelectedIndices)
                        {
                            if (idx == i)
                            {
                                this.selectedColumnList.Items.RemoveAt(i);
                                base.OnChanges(true);
                            }
                        }
                    }
                    if (this.cb_inputs.SelectedIndex != -1)
                    {
                        this.addColumn.Enabled = true;
                        foreach (ListViewItem itm in this.selectedColumnList.Items)
                        {
                            if (itm.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                            {
                                this.addColumn.Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Checks that the name is not blank and that at least one row is listed. Both checks run,
        /// so the user may see two messages. When either fails, the operation is left untouched and
        /// no change state is raised.
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                bool proceed = true;
                if (this.tb_name.Text.Trim() == "")
                {
                    proceed = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (this.selectedColumnList.Items.Count == 0)
                {
                    proceed = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (proceed)
                {
                    this.ThisOperation.Name = this.tb_name.Text.Trim();
                    // The three lists are replaced wholesale rather than merged. NewOutputColumns
                    // is left empty.
                    this.ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    this.ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    this.ThisOperation.TrimList = new List<TrimOperation.TrimSet>();
                    foreach (ListViewItem itm in this.selectedColumnList.Items)
                    {
                        // The lookup needs InputColumns to be non-null, and it matches by name. A
                        // listed name with no matching input column adds neither a target nor a
                        // trim set.
                        VeltevikSchemaColumn scol = base.InputColumns.Find((item) => item.Name == itm.Tag.ToString());
                        if (scol != null)
                        {
                            this.ThisOperation.TargetColumns.Add(scol);
                            // SubItems[0] is the column name itself, so index 1 is the trim side
                            // and index 2 the trim character or "spaces". A row loaded without
                            // them keeps having no trim set.
                            if (itm.SubItems.Count > 2)
                            {
                                this.ThisOperation.TrimList.Add(new TrimOperation.TrimSet(scol.Name, itm.SubItems[1].Text, itm.SubItems[2].Text));
                            }
                        }
                    }
                    // Marks the editor as saved, which happens only when validation passed.
                    base.OnChanges(false);
                }
            }
            catch (Exception exception)
            {
                base.OnError(exception);
            }
        }

        /// <summary>
        /// Enables removal only while at least one row is selected.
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

        /// <summary>
        /// While LoadStep fills the box, the Loading flag stops programmatic text changes from
        /// counting as edits.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!base.Loading)
            {
                base.OnChanges(true);
            }
        }

        /// <summary>
        /// Gives typed access to base.Operation. The getter's cast throws if the operation is not a
        /// TrimOperation, and in LoadStep and SaveStep that exception ends up in OnError.
        /// </summary>
        public TrimOperation ThisOperation
        {
            get
            {
                return (TrimOperation)base.Operation;
            }
            set
            {
                base.Operation = value;
            }
        }
    }
}
