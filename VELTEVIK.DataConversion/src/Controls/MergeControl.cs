/*
 * Edits one merge step. The user picks input columns from a combo box, arranges them in an ordered
 * list, and enters a step name, a separator and the name of one new output column. LoadStep fills
 * the controls from the bound operation and the available input columns. SaveStep validates them
 * and writes them back to the operation. Each list item keeps its column name in Tag, and that
 * name is the key used to find, deduplicate, reorder and save columns. The Loading flag, set only
 * during LoadStep, keeps the text boxes' TextChanged handlers from reporting changes while the
 * controls are filled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Operations;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class MergeControl : OperationControl
    {

        public MergeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base Operation to a MergeOperation, so reading it throws InvalidCastException
        /// if a different operation type is bound.
        /// </summary>
        public MergeOperation ThisOperation
        {
            get { return (MergeOperation)this.Operation; }
            set { this.Operation = value; }
        }

        #region OperationControl overrides

        /// <summary>
        /// Loading stays true for the whole fill so that setting tb_name, tb_separator and
        /// tb_newcolumn does not call OnChanges(true).
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                Loading = true;

                if (this.InputColumns != null)
                {
                    // DataSource is cleared first so both member names are set before the list is
                    // bound again; the combo then lists InputColumns in their own order, which the
                    // add handlers rely on when they index InputColumns by combo position.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = this.InputColumns;
                }

                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;

                    if (Operation.TargetColumns != null)
                    {
                        // Sort columns by their order before display
                        Operation.TargetColumns.Sort((Column1, Column2) => Column1.Order.CompareTo(Column2.Order));

                        // The sort above works on the operation's own list, so its TargetColumns
                        // stay reordered after loading.
                        selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem LVI = new ListViewItem(TargetColumn.Name);
                            LVI.Tag = TargetColumn.Name;

                            // A saved column that is not found among the current inputs, or any
                            // column when there are no inputs, is shown in red; SaveStep later
                            // drops such columns because it cannot find them by name.
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                                LVI.ForeColor = Color.Red;

                            selectedColumnList.Items.Add(LVI);
                        }
                    }

                    tb_separator.Text = ThisOperation.Separator;

                    // The text box is filled only when there is exactly one new output column;
                    // with none or several, it keeps its previous text.
                    if (ThisOperation.NewOutputColumns != null &&
                        ThisOperation.NewOutputColumns.Count == 1)
                    {
                        tb_newcolumn.Text = ThisOperation.NewOutputColumns[0].Name;
                    }
                }

                Loading = false;
            }
            catch (Exception exc)
            {
                // Loading is reset here as well, or later edits would never be reported.
                Loading = false;
                OnError(exc);
            }
        }

        /// <summary>
        /// All three checks run before deciding, so the user may see up to three message boxes; the
        /// operation is changed only when every check passes.
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                bool success = true;

                // Check formData validity
                if (tb_name.Text.Trim() == "")
                {
                    success = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (selectedColumnList.Items.Count == 0)
                {
                    success = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (tb_newcolumn.Text.Trim() == "")
                {
                    success = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_InvalidNewColumn"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                // Save the data if it is valid
                if (success)
                {
                    // Estimated length of the merged value: the sum of the column MaxLengths plus
                    // one separator between each pair. With lengths 10 and 5 and separator ", ",
                    // the loop adds 10+2+5+2 = 19, and the subtraction below gives 17.
                    int OutColumnLength = 0;

                    // Name
                    ThisOperation.Name = tb_name.Text.Trim();

                    // Target Columns
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Columns are matched by the name stored in Tag; an item whose name is not
                        // in InputColumns is skipped and does not appear in the saved
                        // TargetColumns.
                        VeltevikSchemaColumn FoundColumn = InputColumns.Find(item => { return item.Name == lvi.Tag.ToString(); });
                        if (FoundColumn != null)
                        {
                            FoundColumn = FoundColumn.Copy();
                            // The order is the item's position in the list, which LoadStep sorts
                            // by the next time the step is loaded.
                            FoundColumn.Order = lvi.Index;
                            ThisOperation.TargetColumns.Add(FoundColumn);
                            OutColumnLength += FoundColumn.MaxLength;
                            OutColumnLength += tb_separator.Text.Length;
                        }
                    }
                    // Takes off the separator added after the last column; with no matched columns
                    // the result is zero or negative and the default MaxLength is kept below.
                    OutColumnLength -= tb_separator.Text.Length;

                    // Separator
                    ThisOperation.Separator = tb_separator.Text;

                    // New Columns
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    // The new column is always a String column; its name is the raw text, although
                    // validation looked at the trimmed text.
                    VeltevikSchemaColumn NewColumn = new VeltevikSchemaColumn(tb_newcolumn.Text, ColumnTypes.String);
                    if(OutColumnLength > 0)
                        NewColumn.MaxLength = OutColumnLength;
                    ThisOperation.NewOutputColumns.Add(NewColumn);

                    // Called with false only after a successful save, while every edit handler
                    // passes true.
                    OnChanges(false);
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Disables Add when the chosen input is already in the list, comparing the combo's bound
        /// Name value with each item's Tag; with no selection the button keeps its current state.
        /// </summary>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                    ListViewItem SelectedItem;
                    foreach (object item in selectedColumnList.Items)
                    {
                        SelectedItem = (ListViewItem)item;
                        if (SelectedItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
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

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {


                // Checks again for a duplicate before adding, so the list never holds the same
                // name twice, whatever state the button is in.
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool bAlreadyContained = false;
                    ListViewItem SelectedItem;
                    foreach (object item in selectedColumnList.Items)
                    {
                        SelectedItem = (ListViewItem)item;

                        if (SelectedItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            bAlreadyContained = true;
                            break;
                        }
                    }

                    if (!bAlreadyContained)
                    {

                        // The combo index is used directly on InputColumns, which matches only
                        // because the combo is bound to that same list.
                        ListViewItem LVI = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        LVI.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(LVI);
                        OnChanges(true);
                        // The chosen input is now in the list, so adding it again is blocked until
                        // it is removed.
                        this.addColumn.Enabled = false;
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
                // Counts the combo items but reads InputColumns[i], which relies on both having
                // the same length; OnChanges runs once for each column actually added.
                for (int i = 0; i < cb_inputs.Items.Count; i++) // check each and add them
                {
                    bool bAlreadyContained = false;
                    foreach (object item in selectedColumnList.Items)
                    {
                        ListViewItem SelectedItem = (ListViewItem)item;
                        if (SelectedItem.Tag.ToString() == InputColumns[i].Name)
                        {
                            bAlreadyContained = true;
                            break;
                        }
                    }
                    if (!bAlreadyContained)
                    {
                        ListViewItem LVI = new ListViewItem(InputColumns[i].Name);
                        LVI.Tag = InputColumns[i].Name;
                        selectedColumnList.Items.Add(LVI);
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
                    // Walks the items from the highest index down so that removing one does not
                    // shift the indices of selected items not yet visited.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                        foreach (int selOpt in selectedColumnList.SelectedIndices)
                            if (selOpt == i)
                            {
                                selectedColumnList.Items.RemoveAt(selOpt);
                                OnChanges(true);
                            }

                    // After the removal, Add is enabled again unless the current combo choice is
                    // still in the list.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        bool bAlreadyContained = false;
                        addColumn.Enabled = true;
                        ListViewItem SelectedItem;
                        foreach (object item in selectedColumnList.Items)
                        {
                            SelectedItem = (ListViewItem)item;
                            if (SelectedItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                bAlreadyContained = true;
                                break;
                            }

                        }
                        if (bAlreadyContained)
                            addColumn.Enabled = false;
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
                // With the list empty, any chosen input can be added, so Add is enabled whenever
                // the combo has a selection.
                selectedColumnList.Items.Clear();
                OnChanges(true);
                if (cb_inputs.SelectedIndex != -1)
                {
                    this.addColumn.Enabled = true;
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Up is enabled when the first selected item is not at the top, and Down when the last
        /// selected item is not at the bottom; for example, with 3 items and only index 2 selected,
        /// Up is on and Down is off.
        /// </summary>
        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                this.removeColumn.Enabled = true;
                if (this.selectedColumnList.SelectedIndices[0] > 0)
                {
                    this.bt_up.Enabled = true;
                }
                else
                {
                    this.bt_up.Enabled = false;
                }
                if (this.selectedColumnList.SelectedIndices[this.selectedColumnList.SelectedIndices.Count - 1] < (selectedColumnList.Items.Count - 1))
                {
                    this.bt_down.Enabled = true;
                }
                else
                {
                    this.bt_down.Enabled = false;
                }
            }
            else
            {
                this.removeColumn.Enabled = false;
                this.bt_up.Enabled = false;
                this.bt_down.Enabled = false;
            }
        }

        private void bt_up_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected item moves. Index 0 is kept out by the disabled Up
                // button; if it were reached, index - 1 would throw and end up in OnError.
                int index = this.selectedColumnList.SelectedIndices[0];

                string selectedText = this.selectedColumnList.Items[index].Text;
                string selectedTag = selectedColumnList.Items[index].Tag.ToString();

                // The two items swap only Text and Tag, so other item properties such as the red
                // ForeColor stay at their positions.
                this.selectedColumnList.Items[index].Text = this.selectedColumnList.Items[index - 1].Text;
                this.selectedColumnList.Items[index].Tag = this.selectedColumnList.Items[index - 1].Tag;

                this.selectedColumnList.Items[index - 1].Text = selectedText;
                this.selectedColumnList.Items[index - 1].Tag = selectedTag;

                // Moving the selection raises SelectedIndexChanged, which updates the Up and Down
                // buttons for the new position.
                this.selectedColumnList.Items[index - 1].Selected = true;
                this.selectedColumnList.Items[index].Selected = false;
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        private void bt_down_Click(object sender, EventArgs e)
        {
            try
            {
                // Mirror of bt_up_Click: the item at index + 1 must exist, which the disabled Down
                // button on the last row keeps true.
                int index = this.selectedColumnList.SelectedIndices[0];

                string selectedText = this.selectedColumnList.Items[index].Text;
                string selectedTag = selectedColumnList.Items[index].Tag.ToString();

                this.selectedColumnList.Items[index].Text = this.selectedColumnList.Items[index + 1].Text;
                this.selectedColumnList.Items[index].Tag = this.selectedColumnList.Items[index + 1].Tag;

                this.selectedColumnList.Items[index + 1].Text = selectedText;
                this.selectedColumnList.Items[index + 1].Tag = selectedTag;

                this.selectedColumnList.Items[index + 1].Selected = true;
                this.selectedColumnList.Items[index].Selected = false;
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// The three TextChanged handlers report user edits only, not text set while LoadStep runs.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }
        
        private void tb_separator_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }

        private void tb_newcolumn_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }

        #endregion

    }
}
