/*
 * Edits a field-decision step. LoadStep fills the column picker from InputColumns and fills the
 * list from the operation's TargetColumns. The add, remove and move buttons edit that list by
 * column name. SaveStep turns the list back into target columns plus one new string output column.
 * Every list item keeps its column name in Tag, and SaveStep resolves those names against
 * InputColumns, so each column's list position becomes its Order. The Loading flag set during
 * LoadStep stops the text box handlers from reporting edits while fields are filled in code, and
 * handler errors go to OnError instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class FieldDecisionControl : OperationControl
    {
        public FieldDecisionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed view of the base Operation; the cast throws if Operation holds another operation
        /// type, and a null Operation comes back as null.
        /// </summary>
        public FieldDecisionOperation ThisOperation { get {return (FieldDecisionOperation)Operation;} set{Operation = value;} }
   
        public override void LoadStep()
        {
            try
            {
                // Raised first so that setting tb_name and tb_newcolumn below does not fire
                // OnChanges(true) through their TextChanged handlers.
                Loading = true;

                //set the Combobox for selecting columns
                if (InputColumns != null)
                {
                    // Clearing the data source before setting DisplayMember and ValueMember makes
                    // the combo box bind again to the new list, showing each column's Name and
                    // returning it as SelectedValue.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember="Name";
                    cb_inputs.DataSource = InputColumns;
                }

                if (Operation != null)
                {
                    tb_name.Text=Operation.Name;

                    if(Operation.TargetColumns!=null)
                    {
                        //sort by order in case it shifted around
                        Operation.TargetColumns.Sort((Column1, Column2) => Column1.Order.CompareTo(Column2.Order));
                        // The sort above reorders the operation's own list in place, so the
                        // display follows each column's Order value rather than its insertion
                        // order.
                        selectedColumnList.Items.Clear();
                        foreach(VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem i=new ListViewItem(TargetColumn.Name);
                            // Tag holds the name, which the duplicate checks and SaveStep match
                            // on; the move buttons swap Tag together with Text.
                            i.Tag = TargetColumn.Name;
                            //check if it still exists in the input
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                                i.ForeColor = System.Drawing.Color.Red;

                            // Items colored red have no Equals match in InputColumns, or all items
                            // are red when InputColumns is null; they stay listed, but SaveStep
                            // drops any whose name it cannot find.
                            selectedColumnList.Items.Add(i);
                        }
                    }
                    // The new column name is shown only when exactly one output column exists;
                    // with none or several, tb_newcolumn keeps its current text.
                    if(ThisOperation.NewOutputColumns!=null && ThisOperation.NewOutputColumns.Count == 1)
                    {
                        tb_newcolumn.Text = ThisOperation.NewOutputColumns[0].Name;
                    }
                }


                Loading = false;
            }
            catch (Exception error)
            {
                // Cleared here too so that a failed load does not leave the text box handlers
                // muted.
                Loading = false;
                OnError(error);
            }
        }

        public override void SaveStep()
        {
            try
            {
                // Each of the three checks shows its own message, so an empty name, an empty list
                // and an empty new column name give three message boxes in turn, and nothing is
                // written unless all three pass.
                bool good = true;
                    if (tb_name.Text.Trim() == "")
                    {
                        good = false;
                        MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);

                    }
                    if (selectedColumnList.Items.Count == 0)
                    {
                        good = false;
                        MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                    }
                    if (tb_newcolumn.Text.Trim() == "")
                    {
                        good = false;
                        MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_InvalidNewColumn"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);

                    }

                    if (good)
                    {

                        ThisOperation.Name = tb_name.Text.Trim();
                        // TargetColumns is rebuilt from the list rather than edited, so removed
                        // items disappear and the list order wins.
                        ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();

                        int maxSize = 0;
                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            // Looks up the full column by the name in Tag; an item whose name no
                            // longer exists in InputColumns is skipped and so is dropped from the
                            // saved step.
                            VeltevikSchemaColumn found = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                            if (found == null)
                                continue;
                            // The column returned by Copy takes its Order from the item's list
                            // position, e.g. the third item saves with Order 2, which LoadStep
                            // sorts by next time.
                            VeltevikSchemaColumn column = found.Copy();
                            column.Order = lvi.Index;
                            // Tracks the largest MaxLength among the saved targets; with targets
                            // of 10 and 25 the new column gets MaxLength 25, and with none found
                            // it stays 0.
                            if (column.MaxLength > maxSize)
                            {
                                maxSize = column.MaxLength;
                            }
                            if (InputColumns != null)
                                ThisOperation.TargetColumns.Add(column);
                        }

                        ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();

                        // The output is a single String column named by the text box text, and it
                        // replaces any earlier output columns.
                        VeltevikSchemaColumn newColumn = new VeltevikSchemaColumn(tb_newcolumn.Text, ColumnTypes.String);
                        newColumn.MaxLength = maxSize;

                        ThisOperation.NewOutputColumns.Add(newColumn);

                        // Passes false after a successful save, whereas every edit handler passes
                        // true.
                        OnChanges(false);

                    
                }

            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Enables Add unless the chosen column's name is already listed; with no selection
                // the button is left as it was.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                    foreach (object selected in selectedColumnList.Items)
                    {
                        if (((ListViewItem)selected).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }

                }
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {

                // The duplicate check is repeated here rather than relying on the button state, so
                // a name can appear in the list at most once.
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool exists = false;
                    foreach (object selected in selectedColumnList.Items)
                    {
                        if (((ListViewItem)selected).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        // The combo box index is used directly on InputColumns because that list
                        // is its DataSource, so both share the same order.
                        ListViewItem lvi = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        lvi.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi);
                        OnChanges(true);
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // Appends each input column not yet listed, in input order, and leaves listed ones
                // where they are; OnChanges fires once per added column.
                for (int f = 0; f < cb_inputs.Items.Count; f++)
                {
                    bool exists = false;
                    foreach (object selected in selectedColumnList.Items)
                    {
                        if (((ListViewItem)selected).Tag.ToString() == InputColumns[f].Name)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        ListViewItem lvi = new ListViewItem(InputColumns[f].Name);
                        lvi.Tag = InputColumns[f].Name;
                        selectedColumnList.Items.Add(lvi);
                        OnChanges(true);
                    }
                }
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Walks from the end so that removing an item does not shift the indices of
                    // items still to be checked.
                    for (int f = selectedColumnList.Items.Count - 1; f >= 0; f--)
                    {
                        foreach (int selected in selectedColumnList.SelectedIndices)
                        {
                            if (selected == f)
                            {
                                selectedColumnList.Items.RemoveAt(f);
                                OnChanges(true);
                            }
                        }

                    }
                    // Re-evaluates Add for the current combo box choice, since removing that
                    // column from the list makes it addable again.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        foreach (object selected in selectedColumnList.Items)
                        {
                            if (((ListViewItem)selected).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                addColumn.Enabled = false;
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                    // After clearing, any chosen column is addable, so Add only needs enabling
                    // when the combo box has a selection.
                    selectedColumnList.Items.Clear();
                    OnChanges(true);
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                    }

            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Up is enabled unless the first selected item is at the top, and Down unless the last
            // selected item is at the bottom; with three items and index 2 selected, Up is on and
            // Down is off.
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;
                if (selectedColumnList.SelectedIndices[0] > 0)
                    bt_up.Enabled = true;
                else
                    bt_up.Enabled = false;

                if (selectedColumnList.SelectedIndices[selectedColumnList.SelectedIndices.Count - 1] < selectedColumnList.Items.Count - 1)
                    bt_down.Enabled = true;
                else
                    bt_down.Enabled = false;
            }
            else
            {
                removeColumn.Enabled = false;
                bt_up.Enabled = false;
                bt_down.Enabled = false;
            }

        }

        private void bt_up_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected item moves. Its Text and Tag are swapped with the item
                // above rather than moving ListViewItem objects, and the selection then follows
                // the moved values. That selection change reruns the handler that sets the button
                // states.
                int OrigIndex = selectedColumnList.SelectedIndices[0];
                String NewValue = selectedColumnList.Items[OrigIndex].Text;
                String NewTag = selectedColumnList.Items[OrigIndex].Tag.ToString();

                selectedColumnList.Items[OrigIndex].Text = selectedColumnList.Items[OrigIndex - 1].Text;
                selectedColumnList.Items[OrigIndex].Tag = selectedColumnList.Items[OrigIndex - 1].Tag;

                selectedColumnList.Items[OrigIndex - 1].Text = NewValue;
                selectedColumnList.Items[OrigIndex - 1].Tag = NewTag;
                selectedColumnList.Items[OrigIndex - 1].Selected = true;
                selectedColumnList.Items[OrigIndex].Selected = false;
                OnChanges(true);
            }
            catch (Exception error)
            {
                OnError(error);
            }

        }

        private void bt_down_Click(object sender, EventArgs e)
        {

            try
            {
                // Mirrors bt_up_Click with the item below; Down is only enabled while the last
                // selected item is not at the bottom.
                int OrigIndex = selectedColumnList.SelectedIndices[0];
                String NewValue = selectedColumnList.Items[OrigIndex].Text;
                String NewTag = selectedColumnList.Items[OrigIndex].Tag.ToString();

                selectedColumnList.Items[OrigIndex].Text = selectedColumnList.Items[OrigIndex + 1].Text;
                selectedColumnList.Items[OrigIndex].Tag = selectedColumnList.Items[OrigIndex + 1].Tag;

                selectedColumnList.Items[OrigIndex + 1].Text = NewValue;
                selectedColumnList.Items[OrigIndex + 1].Tag = NewTag;
                selectedColumnList.Items[OrigIndex + 1].Selected = true;
                selectedColumnList.Items[OrigIndex].Selected = false;
                OnChanges(true);
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }

        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            // Ignored while LoadStep fills the box, so loading does not count as an edit.
            if (!Loading)
                OnChanges(true);
        }

        private void tb_newcolumn_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }
    }
}
