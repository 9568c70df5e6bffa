/*
 * Edits a pattern operation. LoadStep copies the operation's name, pattern and target columns into
 * the fields and binds the available input columns to the combo box. The user then builds a list
 * of target columns with the add and remove buttons. SaveStep checks the fields, writes them back
 * and creates one string output column per placeholder for each target column. Each list item
 * stores its column name in Tag, and that name is the key for duplicate checks and for finding the
 * column again on save. InputColumns and Operation must be set before LoadStep runs, and the
 * Loading flag stops change notices while the fields are being filled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class PatternControl : VELTEVIK.Types.DataConversion.OperationControl
    {
        public PatternControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the current operation being managed by this component
        /// </summary>
        public VELTEVIK.DataConversion.Operations.PatternOperation ThisOperation
        {
            // The cast throws InvalidCastException if Operation holds any other operation type.
            get { return (VELTEVIK.DataConversion.Operations.PatternOperation)Operation; }
            set { Operation = value; }
        }

        #region IOperationControl Members

        /// <summary>
        /// Load the current component
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                // While Loading is set, the TextChanged handlers do not report changes, because
                // filling the fields is not a user edit. If an exception happens, the flag is
                // cleared before it goes to OnError.
                base.Loading = true;

                if (InputColumns != null)
                {
                    // The data source is cleared first so the rebinding uses the new member names.
                    // Both members are Name, so SelectedValue is the column name string that the
                    // other handlers compare against each item's Tag.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }

                if (Operation != null)
                {
                    // General values
                    tb_name.Text = Operation.Name;
                    tb_pattern.Text = ThisOperation.Pattern;

                    if (Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();
                        foreach (VELTEVIK.Types.VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem lvi = new ListViewItem(TargetColumn.Name);
                            // Tag holds the name, not the column object. SaveStep and the
                            // duplicate checks match columns by this string.
                            lvi.Tag = TargetColumn.Name;

                            // A target column missing from the current inputs stays in the list
                            // but is shown in red. SaveStep later drops it, because Find returns
                            // null for it.
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                                lvi.ForeColor = System.Drawing.Color.Red;

                            selectedColumnList.Items.Add(lvi);
                        }
                    }
                }
                base.Loading = false;
            }
            catch (Exception exc)
            {
                base.Loading = false;
                OnError(exc);
            }
        }

        /// <summary>
        /// Save the information on the component
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                // All three checks run before ok is tested, so the user sees a message for every
                // problem, not only the first.
                bool ok = true;

                if (tb_name.Text.Trim() == "")
                {
                    ok = false;
                    System.Windows.Forms.MessageBox.Show(Types.GlobalLocalizedStrings.Localize("ERR_MissingName"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (tb_pattern.Text.Trim() == "")
                {
                    ok = false;
                    MessageBox.Show(Types.GlobalLocalizedStrings.Localize("ERR_InvalidTemplate"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (selectedColumnList.Items.Count == 0)
                {
                    ok = false;
                    MessageBox.Show(Types.GlobalLocalizedStrings.Localize("ERR_MissingColumns"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (ok)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    ThisOperation.Pattern = tb_pattern.Text.Trim();

                    // New lists replace the previous ones, so columns removed from the list do not
                    // survive the save.
                    ThisOperation.TargetColumns = new List<VELTEVIK.Types.VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VELTEVIK.Types.VeltevikSchemaColumn>();

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {

                        // Matching is by name only. Items with no matching input column are
                        // skipped without a message. A null InputColumns throws here, and OnError
                        // receives the exception.
                        VELTEVIK.Types.VeltevikSchemaColumn TargetColumn = InputColumns.Find(item => item.Name == lvi.Tag.ToString());

                        if (TargetColumn != null)
                        {
                            ThisOperation.TargetColumns.Add(TargetColumn);

                            // Create columns depending on the pattern
                            for (int i = 1; i <= ThisOperation.PlaceHolderCount; i++)
                            {
                                // Dots become underscores. For example, column "order.id" with
                                // PlaceHolderCount 2 yields "order_id_part1" and "order_id_part2",
                                // both of type String. PlaceHolderCount is read after Pattern has
                                // been assigned above.
                                VELTEVIK.Types.VeltevikSchemaColumn new_col = new Types.VeltevikSchemaColumn(TargetColumn.Name.Replace(".", "_") + "_part" + i.ToString(), VELTEVIK.Types.ColumnTypes.String);
                                ThisOperation.NewOutputColumns.Add(new_col);
                            }
                        }

                    }
                    // The changes flag is cleared only on a successful save. A failed check leaves
                    // the operation and the flag as they were.
                    OnChanges(false);
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        #endregion

        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading) OnChanges(true);
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Add is enabled only when the selected input column is not already in the target
                // list. With no selection, the button keeps its current state.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                    foreach (object obj in selectedColumnList.Items)
                    {
                        if (((ListViewItem)obj).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void tb_pattern_TextChanged(object sender, EventArgs e)
        {
            if (!Loading) OnChanges(true);
        }

        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectedColumnList.SelectedIndices.Count > 0)
                removeColumn.Enabled = true;
            else
                removeColumn.Enabled = false;
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    // AddItem becomes true when the column is already listed, so an item is added
                    // only while it stays false.
                    bool AddItem = false;
                    foreach (object obj in selectedColumnList.Items)
                    {
                        if (((ListViewItem)obj).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            AddItem = true;
                            break;
                        }
                    }

                    if (!AddItem)
                    {
                        // SelectedIndex indexes InputColumns directly. This relies on the combo
                        // box being bound to InputColumns in the same order by LoadStep.
                        ListViewItem lvi = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        lvi.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi);

                        OnChanges(true);
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // The count comes from the combo box, but the index goes into InputColumns.
                // OnChanges is raised once for each column actually added, and columns already
                // listed are skipped.
                for (int i = 0; i < cb_inputs.Items.Count; i++)
                {
                    bool AddItem = false;
                    foreach (object obj in selectedColumnList.Items)
                    {
                        if (((ListViewItem)obj).Tag.ToString() == InputColumns[i].Name)
                        {
                            AddItem = true;
                            break;
                        }
                    }
                    if (!AddItem)
                    {
                        ListViewItem lvi = new ListViewItem(InputColumns[i].Name);
                        lvi.Tag = InputColumns[i].Name;
                        selectedColumnList.Items.Add(lvi);

                        OnChanges(true);
                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    // The loop walks from the last item down, so RemoveAt does not shift the
                    // positions of items that are still to be checked.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (object itemIndex in selectedColumnList.SelectedIndices)
                        {
                            if ((int)itemIndex == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                OnChanges(true);
                            }
                        }
                    }

                    // Add is re-enabled if the removal freed the column currently selected in the
                    // combo box, using the same test as the selection handler.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        foreach (object obj in selectedColumnList.Items)
                        {
                            if (((ListViewItem)obj).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                addColumn.Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                selectedColumnList.Items.Clear();
                OnChanges(true);

                // After the list is cleared, no input is listed any more, so any selected input
                // can be added.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void bn_insert_Click(object sender, EventArgs e)
        {
            try
            {
                bool ok = true;
                // The expression matches "#part", one digit, then "#". A placeholder with two
                // digits, such as "#part10#", is not counted.
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"#part[0-9]#");
                System.Text.RegularExpressions.MatchCollection mc = re.Matches(tb_pattern.Text);
                // Two placeholders may not touch, so insertion is refused while the text ends
                // exactly at the last match. For "#part1#", the last match starts at 0 and has
                // length 7, which equals the text length 7, so an error is shown. For "#part1#-",
                // 7 does not equal 8, so insertion goes ahead.
                if (mc.Count > 0 && mc[mc.Count - 1].Index + mc[mc.Count - 1].Value.Length == tb_pattern.Text.Length)
                {
                    ok = false;
                    MessageBox.Show(Types.GlobalLocalizedStrings.Localize("ERR_InsertSeparator"), Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (ok)
                {
                    // The new number is the match count plus one. For example, "#part1#,#part2#,"
                    // has two matches and gets "#part3#" appended. A repeated or deleted
                    // placeholder changes the count and therefore the number.
                    tb_pattern.Text += "#part" + (mc.Count + 1).ToString() + "#";
                }

            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }
    }
}
