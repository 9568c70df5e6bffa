/*
 * Edits a split-phone operation. LoadStep binds the combo box to InputColumns and fills the list
 * view from the operation's target columns. The user builds the list with the add and remove
 * buttons, and SaveStep validates the form, then writes the name, default country code, target
 * columns and four derived output columns per target back to the operation. Each list item keeps
 * its column name in Tag, and the duplicate checks, the Add button state and the save lookup all
 * compare against that Tag. Edits call OnChanges(true) unless Loading is set, a successful save
 * calls OnChanges(false), and handler exceptions go to base.OnError.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types;

using VELTEVIK.DataConversion.Operations;

#endregion

namespace VELTEVIK.DataConversion.Controls
{
    public partial class SplitPhoneControl : OperationControl
    {
        public SplitPhoneControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base Operation to SplitPhoneOperation, so the getter throws
        /// InvalidCastException if Operation holds a different type.
        /// </summary>
        public SplitPhoneOperation ThisOperation
        {
            get { return (SplitPhoneOperation)this.Operation; }
            set { this.Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                // Loading suppresses the change notifications that the TextChanged handlers would
                // otherwise raise while the fields are filled from the operation. If an exception
                // is thrown, the catch block resets it to false.
                this.Loading = true;
                if (this.InputColumns != null)
                {
                    // Clearing DataSource first means the list is bound again after the member
                    // names are set, even when InputColumns is the same instance as before.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    // DisplayMember and ValueMember are both Name, so SelectedValue is the column
                    // name string that the handlers compare with each item's Tag.
                    cb_inputs.DataSource = this.InputColumns;
                }

                if (this.Operation != null)
                {
                    tb_name.Text = this.Operation.Name;
                    tb_defaultcc.Text = this.ThisOperation.DefaultCountryCode;
                    if(this.Operation.TargetColumns!=null)
                    {
                        // Clearing first lets LoadStep run more than once without repeating items.
                        selectedColumnList.Items.Clear();
                        foreach (var TargetColumn in this.Operation.TargetColumns)
                        {
                            var lvi = new ListViewItem(TargetColumn.Name);
                            lvi.Tag = TargetColumn.Name;
                            // If the Name is not found in Data Flow Source columns, mark is as Red
                            if(this.InputColumns == null || this.InputColumns.FindIndex(item => item.Equals(TargetColumn))==-1)
                            {
                                // The match above uses the column objects' Equals, while SaveStep
                                // looks columns up by Name. A red item is still added to the list.
                                lvi.ForeColor = Color.Red;
                            }
                            selectedColumnList.Items.Add(lvi);
                        }
                    }
                }
                this.Loading = false;
            }
            catch (Exception ex)
            {
                this.Loading = false;
                base.OnError(ex);
            }
        }

        public override void SaveStep()
        {
            try
            {
                // Both checks run before deciding, so the user sees each message that applies.
                // When either fails, the operation is left unchanged and no change notification is
                // raised.
                bool SaveData = true;
                // A name of only whitespace counts as missing, and the name is saved trimmed.
                if (this.tb_name.Text.Trim() == "")
                {
                    SaveData = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    SaveData = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (SaveData)
                {
                    ThisOperation.Name = this.tb_name.Text.Trim();
                    // The default country code is stored exactly as typed and may be empty.
                    ThisOperation.DefaultCountryCode = this.tb_defaultcc.Text;

                    // Both lists are replaced rather than appended to, so every save rebuilds them
                    // from the current list view.
                    ThisOperation.TargetColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Items whose Tag names no column in InputColumns are skipped, so they end
                        // up in neither TargetColumns nor NewOutputColumns.
                        var existingcol = this.InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (existingcol != null)
                        {
                            // Dots become underscores in the new names. For example, a column
                            // named "home.phone" yields home_phone_country,
                            // home_phone_countrycode, home_phone_areacode and home_phone_number,
                            // in that order.
                            ThisOperation.TargetColumns.Add(existingcol);
                            // the task will add new columns. Add country, countrycode, areacode, number columns
                            var newcol = new VeltevikSchemaColumn(existingcol.Name.Replace(".", "_") + "_country", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newcol);
                            newcol = new VeltevikSchemaColumn(existingcol.Name.Replace(".", "_") + "_countrycode", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newcol);
                            newcol = new VeltevikSchemaColumn("" + existingcol.Name.Replace(".", "_") + "_areacode", ColumnTypes.String);
                            ThisOperation.NewOutputColumns.Add(newcol);
                            newcol = new VeltevikSchemaColumn("" + existingcol.Name.Replace(".", "_") + "_number", ColumnTypes.String);
                            // Only the number column copies the input's MaxLength. The other three
                            // keep whatever length the VeltevikSchemaColumn constructor gives
                            // them.
                            newcol.MaxLength = existingcol.MaxLength;
                            ThisOperation.NewOutputColumns.Add(newcol);
                        }
                    }
                    // Reached only when validation passed and the loop finished, so the state is
                    // marked unchanged after the operation has been updated.
                    base.OnChanges(false);
                }
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
        }

        /// <summary>
        /// Raises a change only for typing by the user, not while LoadStep fills the box.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if(!this.Loading)
            {
                base.OnChanges(true);
            }
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected, and then the Add button keeps its
                // current state.
                if (cb_inputs.SelectedIndex != -1)
                {
                    // The button is enabled first and is disabled again only if a list item's Tag
                    // equals the selected column name. This keeps Add from offering a column that
                    // is already listed.
                    addColumn.Enabled = true;
                    // if the selected item exists in the list, Disable the Add button
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString()== cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
        }

        /// <summary>
        /// Same rule as tb_name_TextChanged, for the default country code box.
        /// </summary>
        private void tb_defaultcc_TextChanged(object sender, EventArgs e)
        {
            if (!this.Loading)
            {
                base.OnChanges(true);
            }
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing when the combo box has no selection.
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool FoundMatch = false;
                    // Check if item is already added
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        // if the item is already added, don't add it and exit the loop
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            FoundMatch = true;
                            break;
                        }
                    }
                    // if the selection is not already added, add it
                    if (!FoundMatch)
                    {
                        // SelectedIndex is used as an index into InputColumns, which relies on the
                        // combo box being bound to that same list in LoadStep.
                        var lvi = new ListViewItem(this.InputColumns[cb_inputs.SelectedIndex].Name);
                        lvi.Tag = this.InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi);
                        base.OnChanges(true);
                        // The column just added is the current selection, so Add stays disabled
                        // until the selection changes or the column is removed.
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // The loop runs to the combo box item count but indexes InputColumns, which again
                // relies on the binding from LoadStep keeping both in the same order.
                for (int i = 0; i < cb_inputs.Items.Count; i++)
                {
                    bool FoundMatch = false;
                    // Check if item is already added
                    foreach (ListViewItem lvi in this.selectedColumnList.Items)
                    {
                        // if the item is already added, don't add it and exit the loop
                        if (lvi.Tag.ToString() == this.InputColumns[i].Name)
                        {
                            FoundMatch = true;
                            break;
                        }
                    }

                    // if the selection is not already added, add it
                    if (!FoundMatch)
                    {
                        var lvi = new ListViewItem(this.InputColumns[i].Name);
                        lvi.Tag = this.InputColumns[i].Name;
                        selectedColumnList.Items.Add(lvi);
                        // A change is raised once for each column actually added, and not at all
                        // if every column was already listed.
                        base.OnChanges(true);
                    }
                }
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing unless at least one list item is selected.
                if (selectedColumnList.SelectedIndices.Count > 0)
                {
                    // iterate through the listview items
                    for (int j = selectedColumnList.Items.Count - 1; j >= 0; j--)
                    {
                        // iterate through the listview selected indexes
                        foreach (int i in selectedColumnList.SelectedIndices)
                        {
                            // check if selected index is the same as j, if it is remove it, otherwise continue the loop
                            if (i == j)
                            {
                                // Items are scanned from the last index down, so removing item j
                                // never shifts the positions of items still to be checked. For
                                // example, with items 1 and 3 of five selected, j=4 removes
                                // nothing, j=3 removes item 3, and j=1 removes item 1.
                                selectedColumnList.Items.RemoveAt(j);
                                // Raised once for each removed item.
                                base.OnChanges(true);
                            }
                        }
                    }
                    // The removed column may be the one selected in the combo box, so the Add
                    // button state is worked out again as in cb_inputs_SelectedIndexChanged.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        // if the selected item exists in the list, Disable the Add button
                        foreach (ListViewItem lvi in this.selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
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
                base.OnError(ex);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                selectedColumnList.Items.Clear();
                base.OnChanges(true);
                // The list is now empty, so any selected column can be added again.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
        }

        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps Remove usable only while at least one list item is selected.
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;
            }
            else
            {
                removeColumn.Enabled = false;
            }
        }
    }
}
