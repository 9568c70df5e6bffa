/*
 * Edits a replace step. LoadStep copies the operation's name, target columns and match/replace
 * pairs into the controls. The button handlers then let the user build a column list from the
 * input-column combo box and a list of value pairs. SaveStep checks the name and column list, then
 * writes everything back to the operation. Each column list item stores the column name in its
 * Tag; the handlers use it for duplicate checks and SaveStep uses it to look up InputColumns. The
 * Loading flag stops the name box from reporting a change while the control is being filled.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Properties;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class ReplaceControl : OperationControl
    {
        public ReplaceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base Operation to ReplaceOperation, so the control must only be given a
        /// ReplaceOperation, or the getter throws InvalidCastException.
        /// </summary>
        public VELTEVIK.DataConversion.Operations.ReplaceOperation ThisOperation
        {
            get { return (VELTEVIK.DataConversion.Operations.ReplaceOperation)Operation; }
            set { Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                // Set first so that assigning tb_name.Text below does not trigger OnChanges
                // through tb_name_TextChanged.
                Loading = true;

                if(InputColumns != null)
                {
                    // The source is cleared and both member names set to Name before the list is
                    // attached. As a result, SelectedValue is the column name, which the Tag
                    // comparisons in the handlers compare against.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;

                }

                if(Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    if(Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();

                        foreach(var TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem lvi = new ListViewItem(TargetColumn.Name);
                            lvi.Tag = TargetColumn.Name;
                            // A target column is shown in red when no input column is Equal to it,
                            // or when there are no input columns at all. SaveStep matches by Name
                            // instead, so a red item may still be saved if an input column shares
                            // its name.
                            if(InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                                lvi.ForeColor = Color.Red;
                            selectedColumnList.Items.Add(lvi);
                        }
                    }

                    // The lists are cleared only when the operation has data for them, so a null
                    // TargetColumns or Matching leaves the previous items in place.
                    if(ThisOperation.Matching != null) {
                        mappedValuesList.Items.Clear();
                        foreach (ReplaceOperation.MatchingPair pair in ThisOperation.Matching)
                        {
                            // Match goes in the first column and Replace in the subitem; SaveStep
                            // reads them back from SubItems[0] and SubItems[1].
                            ListViewItem lvi = new ListViewItem(pair.Match);
                            lvi.SubItems.Add(pair.Replace);
                            mappedValuesList.Items.Add(lvi);
                        }
                    }
                }

                // Reset on both the normal and the error path; without this, later name edits
                // would never report changes.
                Loading = false;
            }
            catch(Exception e1)
            {
                Loading = false;
                OnError(e1);
            }
        }

        public override void SaveStep()
        {
            try
            {

                // Both checks always run, so a missing name and an empty column list show two
                // message boxes in turn.
                bool Ok = true;

                if(tb_name.Text.Trim() == "")
                {

                    Ok = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);

                }

                if(selectedColumnList.Items.Count == 0)
                {                    
                    Ok = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if(Ok)
                {

                    ThisOperation.Name = tb_name.Text.Trim();

                    // The lists are rebuilt rather than edited in place, and NewOutputColumns is
                    // reset to an empty list on every save.
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();

                    foreach(ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Columns are resolved from InputColumns by the name held in Tag. A listed
                        // name that no longer exists among the inputs is dropped without a
                        // message.
                        var inputcol = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if(inputcol != null)
                            ThisOperation.TargetColumns.Add(inputcol);
                    }
                
                    ThisOperation.Matching = new List<ReplaceOperation.MatchingPair>();
                    foreach(ListViewItem lvi in mappedValuesList.Items)
                    {
                        // If two rows share the same Match text, only the first is kept. Values
                        // are stored with their quotes: typing abc and xyz saves Match "'abc'" and
                        // Replace "'xyz'", and LoadStep shows them unchanged.
                        var match = ThisOperation.Matching.Find(item => item.Match == lvi.SubItems[0].Text);
                        if(match == null)
                            ThisOperation.Matching.Add(new ReplaceOperation.MatchingPair(lvi.SubItems[0].Text, lvi.SubItems[1].Text));
                    }
                    // Called with false only after a successful save; a failed validation leaves
                    // the change state as it was.
                    OnChanges(false);
                }
            }
            catch (Exception e1) {
                OnError(e1);

            }
        }

        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            // Only edits made by the user, outside LoadStep, are reported.
            if(!Loading)
                OnChanges(true);
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // The combo box is bound to InputColumns, so SelectedIndex indexes that list
                // directly and SelectedValue is the column name.
                if(cb_inputs.SelectedIndex != -1)
                {
                    bool isPresent = false;
                    foreach(var lvitem in selectedColumnList.Items)
                    {
                        if(((ListViewItem)lvitem).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            isPresent = true;
                            break;
                        }
                    }
                    if(!isPresent)
                    {
                        ListViewItem lvi_var = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        lvi_var.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi_var);
                        OnChanges(true);
                        // Disabled because the selected column is now listed;
                        // cb_inputs_SelectedIndexChanged and the remove handlers enable it again.
                        addColumn.Enabled = false;
                    }
                }
            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {

                // Loops over the combo box's item count but reads InputColumns[i], relying on the
                // combo box being bound to that same list. OnChanges is raised once for each newly
                // added column.
                for(int i = 0; i < cb_inputs.Items.Count; i++)
                {
                    bool isPresent = false;

                    foreach(var lvitem in selectedColumnList.Items)
                    {
                        if(((ListViewItem)lvitem).Tag.ToString() == InputColumns[i].Name)
                        {
                            isPresent = true;
                            break;
                        }
                    }

                    if(!isPresent)
                    {
                        ListViewItem lvi_var = new ListViewItem(InputColumns[i].Name);
                        lvi_var.Tag = InputColumns[i].Name;
                        selectedColumnList.Items.Add(lvi_var);
                        OnChanges(true);
                    }
                }

            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if(selectedColumnList.SelectedIndices.Count > 0)
                {
                    // Walks from the last index down so each RemoveAt cannot shift an item that
                    // has not been checked yet. For example, with rows 1 and 3 selected out of 5,
                    // row 3 is removed before row 1.
                    for(int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach(var index in selectedColumnList.SelectedIndices)
                        {
                            if((int)index == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                OnChanges(true);
                            }
                        }
                    }

                    // After removal, addColumn is re-enabled unless the column currently selected
                    // in the combo box is still listed.
                    if(cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        foreach(var lvitem in selectedColumnList.Items)
                        {
                            if(((ListViewItem)lvitem).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                addColumn.Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                selectedColumnList.Items.Clear();
                OnChanges(true);
                // With the list empty, any selected input column can be added again.
                if(cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

        private void bt_addMapping_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty first value is ignored, but the second may be empty; abc with nothing
                // maps 'abc' to ''.
                if (firstValue.Text != "")
                {
                    bool present = false;
                    foreach(var item in mappedValuesList.Items)
                    {
                        // Compares against the quoted form, because rows are stored as "'" + text
                        // + "'".
                        if (((ListViewItem)item).Text == "'" + firstValue.Text + "'")
                        {
                            present = true;
                            break;
                        }
                    }

                    if (!present)
                    {
                        ListViewItem item = new ListViewItem("'" + firstValue.Text + "'");
                        item.SubItems.Add("'" + secondValue.Text + "'");
                        mappedValuesList.Items.Add(item);
                        OnChanges(true);
                    }
                }
            }
            catch (Exception e1) {
                OnError(e1);
            }
        }


        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The remove button is enabled only while at least one column row is selected.
            if(selectedColumnList.SelectedIndices.Count > 0)
                removeColumn.Enabled = true;
            else
                removeColumn.Enabled = false;
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // With no selection (-1), the button state is left unchanged.
                if(cb_inputs.SelectedIndex != -1)
                {

                    addColumn.Enabled = true;
                    foreach(var lvitem in selectedColumnList.Items)
                    {
                        if(((ListViewItem)lvitem).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

        private void mappedValuesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The remove button is enabled only while at least one pair is selected.
            if(mappedValuesList.SelectedIndices.Count > 0)
                bt_removeMapping.Enabled = true;
            else
                bt_removeMapping.Enabled = false;
        }

        private void bt_removeMapping_Click(object sender, EventArgs e)
        {
            try
            {
                if(mappedValuesList.SelectedIndices.Count > 0)
                {
                    // Removes from the end for the same index-shift reason as removeColumn_Click.
                    for(int i = mappedValuesList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach(var index in mappedValuesList.SelectedIndices)
                        {
                            if((int)index == i)
                            {
                                mappedValuesList.Items.RemoveAt(i);
                                OnChanges(true);
                            }
                        }
                    }
                }
            }
            catch(Exception e1)
            {
                OnError(e1);
            }
        }

    }
}
