/*
 * Edits a case-conversion step: the user picks input columns from a combo box, and each column is
 * added to the list with the case chosen at that moment. LoadStep fills the combo from
 * InputColumns and rebuilds the list from the operation's TargetColumns and CaseList. SaveStep
 * writes the list back to the operation. Each list row keeps the column name in Tag and the case
 * text in its second sub-item, and SaveStep reads both. The Loading flag stops the name box from
 * raising OnChanges while LoadStep sets its text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Schema;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class UpperLowerCaseControl : OperationControl
    {
        public UpperLowerCaseControl()
        {
            InitializeComponent();
            // Index 0 maps to "upper" in the add handlers, so new columns get upper case until the
            // user picks another entry.
            cb_targetcase.SelectedIndex = 0;
        }

        /// <summary>
        /// A typed view of the base Operation; the cast throws if the base holds a different
        /// operation type.
        /// </summary>
        public Operations.UpperLowerCaseOperation ThisOperation
        {
            get => (Operations.UpperLowerCaseOperation)base.Operation;
            set => base.Operation = value;
        }
       
        public override void LoadStep()
        {
            try
            {
                // Stays true for the whole load so that tb_name_TextChanged ignores the text set
                // below.
                Loading = true;
                // Populate input columns
                if (InputColumns != null)
                {
                    // Clearing DataSource first lets the display and value members be set before
                    // the list is bound again. Binding may raise SelectedIndexChanged, which
                    // checks addColumn against whatever rows are in the list at that moment.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }
                // Load transformation parameters
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    if (Operation.TargetColumns != null)
                    {
                        // The list is cleared only when TargetColumns is present; otherwise rows
                        // from an earlier load remain.
                        selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem i = new ListViewItem(TargetColumn.Name);
                            i.Tag = TargetColumn.Name;

                            // take care of targetcase for existing columns
                            var targetCase = ThisOperation.CaseList.Find(item => item.Name == TargetColumn.Name);
                            if (targetCase != null)
                            {
                                i.SubItems.Add(targetCase.CaseType);
                            }
                            
                            // Here the column object is compared with Equals, while SaveStep
                            // matches by Name, so the two checks can disagree.
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                            {
                                // column doesn't exist anymore, we show it in red
                                i.ForeColor = Color.Red;
                            }
                            selectedColumnList.Items.Add(i);
                        }
                    }
                }
                // The catch block resets it too, so later name edits still mark the step as
                // changed.
                Loading = false;
            }
            catch (Exception ex)
            {
                Loading = false;
                OnError(ex);
            }
        }

        public override void SaveStep()
        {
            try
            {
                bool saveSetting = true;
                // Both checks run, so a step with no name and no columns shows both messages
                // before nothing is saved.
                if (tb_name.Text.Trim() == "")
                {
                    saveSetting = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"),
                        GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    saveSetting = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"),
                        GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                // save current setting
                if (saveSetting)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    // retrieve target columns
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    // get targetcase
                    ThisOperation.CaseList = new List<Operations.UpperLowerCaseOperation.CaseSet>();
                    // Each row is looked up by its Tag name. Rows whose name is no longer among
                    // InputColumns are left out of both TargetColumns and CaseList without any
                    // message.
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // find current input column from input tag (column name)
                        VeltevikSchemaColumn sel = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        // set new target columns
                        if (sel != null)
                        {
                            ThisOperation.TargetColumns.Add(sel);

                            // fill case list; a row loaded without a case keeps having none
                            if (lvi.SubItems.Count > 1)
                            {
                                ThisOperation.CaseList.Add(
                                    new Operations.UpperLowerCaseOperation.CaseSet(sel.Name, lvi.SubItems[1].Text));
                            }
                        }
                    }
                    // This runs only when both checks pass, so a failed save leaves the step
                    // marked as changed.
                    OnChanges(false); // no more changes for this step
                }               
            }
            catch (Exception ex)
            {
                // Errors from the lookup or from building the lists are passed to OnError, and the
                // changed state is left as it was.
                OnError(ex);
            }
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedValue is the column Name because ValueMember is "Name", and Tag holds
                // the same name.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                    foreach (ListViewItem listItem in selectedColumnList.Items)
                    {
                        // The add button stays disabled while the selected input is already
                        // listed, which keeps duplicates out of the list.
                        if (listItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    // This repeats the duplicate check, so a click on a listed column adds nothing
                    // even if the button state is stale.
                    bool doesExist = false;
                    foreach (ListViewItem listItem in selectedColumnList.Items)
                    {
                        if (listItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            doesExist = true;
                            break;
                        }
                    }
                    if (!doesExist)
                    {
                        // The combo index is used on InputColumns directly; this works because
                        // InputColumns is the combo's DataSource, so both share the same order.
                        ListViewItem lwi = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        lwi.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        // Index 0 gives "upper" and 1 gives "lower". Any other value, including
                        // -1, gives "capital"; for example, choosing the third entry stores
                        // "capital".
                        if (cb_targetcase.SelectedIndex == 0)
                        {
                            lwi.SubItems.Add("upper");
                        }
                        else if (cb_targetcase.SelectedIndex == 1)
                        {
                            lwi.SubItems.Add("lower");
                        }
                        else
                        {
                            lwi.SubItems.Add("capital");
                        }
                        
                        selectedColumnList.Items.Add(lwi);
                        OnChanges(true);
                        // The selected input is now listed, so adding it again is blocked until it
                        // is removed.
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // The loop counts combo items but indexes InputColumns, which are the same list
                // through the DataSource. Every column that is not yet listed is added with the
                // current case, and OnChanges fires once for each.
                for (int i = 0; i < cb_inputs.Items.Count; i++)
                {
                    bool doesExist = false;
                    foreach (ListViewItem listItem in selectedColumnList.Items)
                    {
                        if (listItem.Tag.ToString() == InputColumns[i].Name)
                        {
                            doesExist = true;
                            break;
                        }
                    }
                    if (!doesExist)
                    {
                        ListViewItem lwi = new ListViewItem(InputColumns[i].Name);
                        lwi.Tag = InputColumns[i].Name;
                        if (cb_targetcase.SelectedIndex == 0)
                        {
                            lwi.SubItems.Add("upper");
                        }
                        else if (cb_targetcase.SelectedIndex == 1)
                        {
                            lwi.SubItems.Add("lower");
                        }
                        else
                        {
                            lwi.SubItems.Add("capital");
                        }
                        
                        selectedColumnList.Items.Add(lwi);
                        OnChanges(true);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Walks from the last row down so that RemoveAt does not shift rows that are
                    // still to be checked. For example, with rows 1 and 3 of 4 selected, removing
                    // 3 first leaves row 1 where it was.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (int selIndex in selectedColumnList.SelectedIndices)
                        {
                            if (selIndex == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                OnChanges(true);
                            }
                        }
                    }
                    // A removal may have freed the selected input, so the add button is checked
                    // again the same way as in cb_inputs_SelectedIndexChanged.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        foreach (ListViewItem listItem in selectedColumnList.Items)
                        {
                            if (listItem.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                addColumn.Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                selectedColumnList.Items.Clear();
                OnChanges(true);
                // With every row gone, any selected input can be added again.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The remove button is enabled only while at least one row is selected.
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;
            }
            else
            {
                removeColumn.Enabled = false;
            }
        }

        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            // The name set by LoadStep is not a user edit, so it must not mark the step as
            // changed.
            if (!Loading)
            {
                OnChanges(true);
            }
        }
    }
}
