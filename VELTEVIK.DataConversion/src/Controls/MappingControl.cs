using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Operations;
namespace VELTEVIK.DataConversion.Controls
{
    public partial class MappingControl : OperationControl
    {
        public MappingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Local property to the class of operation being controlled
        /// </summary>
        public MappingOperation ThisOperation
        {
            // This cast assumes the operation assigned to this control is a MappingOperation.
            get { return (MappingOperation)Operation; }
            set { Operation = value; }
        }

        /// <summary>
        /// Load operation details into the control
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                // While Loading is set, tb_name_TextChanged does not report a change, so filling
                // the name field is not treated as a user edit.
                Loading = true;

                //First load the input columns
                if (InputColumns != null)
                {
                    // The data source is cleared before the display and value members are set, so
                    // the new list binds with those members in place.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    //Load Targets
                    if (Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();
                        foreach (var TargetColumn in Operation.TargetColumns)
                        {
                            //Load Targets into list view.  If the target column is NOT in the list of input columns show RED.
                            var item = new ListViewItem(TargetColumn.Name) { Tag = TargetColumn.Name };
                            // A target column that is not among the current input columns is shown
                            // in red so the user can see it no longer exists upstream.
                            if (InputColumns == null || InputColumns.FindIndex(item1 => item1.Equals(TargetColumn)) == -1)
                            {
                                item.ForeColor = System.Drawing.Color.Red;
                            }
                            selectedColumnList.Items.Add(item);
                        }
                    }
                    //Load Mappings
                    if (ThisOperation.Mappings != null)
                    {

                        mappedValuesList.Items.Clear();
                        foreach (var pair in ThisOperation.Mappings)
                        {

                            var item = new ListViewItem(pair.Match);
                            item.SubItems.Add(pair.Replace);
                            mappedValuesList.Items.Add(item);


                        }
                    }
                }
                Loading = false;
            }
            catch (Exception ex)
            {
                Loading = false;
                OnError(ex);
            }
        }

        /// <summary>
        /// Exporting values back out to the operation.
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                var saveGo = true;
                // Both checks run before either one stops the save, so the user sees every missing
                // item at once.
                if (tb_name.Text.Trim() == "")
                {
                    saveGo = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    saveGo = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (saveGo)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    // Targets and mappings are rebuilt from the lists each time, replacing
                    // whatever the operation held before.
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.Mappings = new List<MappingOperation.MappingPair>();
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {

                        // Target columns are looked up again by name in the current input columns.
                        // A name that is no longer there is dropped, so red entries are not saved.
                        var column = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (column != null)
                        {
                            ThisOperation.TargetColumns.Add(column);
                        }
                    }
                    foreach (ListViewItem lvi in mappedValuesList.Items)
                    {
                        ThisOperation.AddMapping(lvi.Text, lvi.SubItems[1].Text);
                    }
                    // Reports that the saved step now matches the screen.
                    OnChanges(false);
                }

            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Add button (single) - adds the currently selected column from the dropdown to the target columns list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool found = false;
                    foreach (var lvi in selectedColumnList.Items)
                    {
                        if (((ListViewItem)lvi).Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // This indexes InputColumns by the combo box position, which relies on the
                        // combo box being bound to InputColumns in the same order.
                        var item = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name) { Tag = InputColumns[cb_inputs.SelectedIndex].Name };
                        selectedColumnList.Items.Add(item);
                        OnChanges(true);
                        // The selected column is now in the list, so adding it again is blocked
                        // until the selection or the list changes.
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Add all columns to the target columns list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // This loops over the combo box count but reads InputColumns, so both must hold
                // the same columns in the same order.
                for (var idx = 0; idx < cb_inputs.Items.Count; idx++)
                {

                    bool found = false;
                    foreach (var lvi in selectedColumnList.Items)
                    {
                        if (((ListViewItem)lvi).Tag.ToString() == InputColumns[idx].Name)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        var item = new ListViewItem(InputColumns[idx].Name) { Tag = InputColumns[idx].Name };
                        selectedColumnList.Items.Add(item);
                        // The change is reported once for each column added, not once for the
                        // whole batch.
                        OnChanges(true);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Remove a column from the target column list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeColumn_Click(object sender, EventArgs e)
        {
            // must use reverse 'for' loops below so counters don't get out of sync
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Removing from the end first keeps the indices still to be visited valid. For
                    // example, removing index 1 before index 3 would shift the old item 3 to index
                    // 2.
                    for (var iidx = selectedColumnList.Items.Count - 1; iidx >= 0; iidx--)
                    {
                        foreach (var lvi in selectedColumnList.SelectedIndices)
                        {
                            if ((int)lvi == iidx)
                            {
                                selectedColumnList.Items.RemoveAt(iidx);
                                OnChanges(true);
                            }
                        }
                    }
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        // The add button is re-enabled after removal, then disabled again if the
                        // selected column is still in the list.
                        addColumn.Enabled = true;
                        // loop current listview and see if we have to disable the add button again
                        foreach (var lvi in selectedColumnList.Items)
                        {
                            if (((ListViewItem)lvi).Tag.ToString() == cb_inputs.SelectedValue.ToString())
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

        /// <summary>
        /// Add the mapping combination to the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_addMapping_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty match value is never added, but an empty replacement is allowed.
                if (firstValue.Text != "")
                {
                    bool found = false;
                    foreach (ListViewItem lvi in mappedValuesList.Items)
                    {
                        // Duplicates are checked on the match value only, ignoring case, against
                        // the quoted form of the new entry. This keeps "ABC" from being added when
                        // 'abc' is already listed.
                        if (lvi.Text.ToVeltevikString().Equals("'" + firstValue.Text + "'", StringComparison.InvariantCultureIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // Both sides are stored wrapped in single quotes, for example abc becomes
                        // 'abc'. Saving to a file and the duplicate check both depend on this
                        // wrapping.
                        var lvitem = new ListViewItem("'" + firstValue.Text + "'");
                        lvitem.SubItems.Add("'" + secondValue.Text + "'");

                        mappedValuesList.Items.Add(lvitem);
                        OnChanges(true);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Remove the selected rows from the mappings list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_removeMapping_Click(object sender, EventArgs e)
        {
            // must use reverse 'for' loops below so counters don't get out of sync
            try
            {
                if (mappedValuesList.SelectedIndices.Count != 0)
                {
                    // Removing from the end backwards keeps the remaining selected indices
                    // pointing at the right rows.
                    for (var iidx = mappedValuesList.Items.Count - 1; iidx >= 0; iidx--)
                    {
                        foreach (var lvi in mappedValuesList.SelectedIndices)
                        {
                            if ((int)lvi == iidx)
                            {
                                mappedValuesList.Items.RemoveAt(iidx);
                                OnChanges(true);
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

        /// <summary>
        /// Manage the remove button if lines are selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mappedValuesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mappedValuesList.SelectedIndices.Count > 0)
            {
                bt_removeMapping.Enabled = true;
            }
            else
            {
                bt_removeMapping.Enabled = false;
            }
        }

        /// <summary>
        /// Remove all columns from the target columns list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                selectedColumnList.Items.Clear();
                OnChanges(true);
                if (cb_inputs.SelectedIndex != -1)
                {
                    // After clearing the list, any selected column can be added again.
                    addColumn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Manage the remove button as items are selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;
            }
            else
            {
                removeColumn.Enabled = false;
            }
        }


        /// <summary>
        /// Open an OpenFileDialog and read in the file specified.  Load the mappings into a list view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_loadmapping_Click(object sender, EventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog { CheckFileExists = true, DefaultExt = "xml", Filter = "XML |*.xml", Multiselect = false };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var xml = new XmlWrapper();
                    xml.LoadFromFile(dlg.FileName);
                    if (xml.GoToFirst())
                    {
                        do
                        {
                            // Only nodes named mapping are read, and any other nodes are passed
                            // over.
                            if (xml.CurrentName == "mapping")
                            {
                                var matchvalue = xml.GetAttributeFromCurrent("matchvalue");
                                var replacevalue = xml.GetAttributeFromCurrent("replacevalue");

                                // Entries with a missing or empty matchvalue are skipped. Loaded
                                // rows are appended to the rows already listed and are not checked
                                // for duplicates.
                                if (!string.IsNullOrEmpty(matchvalue))
                                {
                                    // Rows are wrapped in quotes here, as they are when typed in,
                                    // so saving can strip them again.
                                    var item = new ListViewItem("'" + matchvalue + "'");
                                    item.SubItems.Add("'" + replacevalue + "'");
                                    mappedValuesList.Items.Add(item);
                                    OnChanges(true);
                                }
                            }
                        } while (xml.GoToNext());
                    }
                }


            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Save the mappings in the list to an xml file.  Uses the Filename given in the dialog unless it doesnt have an extension.
        /// Then the '.xml' extension is added.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_savemapping_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is saved, and no dialog is shown, when there are no mappings.
                if (mappedValuesList.Items.Count != 0)
                {
                    var dlg = new SaveFileDialog { DefaultExt = "xml", Filter = "XML |*.xml" };
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Every pair becomes a mapping node under the mappings root, in the same
                        // form that the load button reads.
                        var xml = new XmlWrapper("mappings");
                        foreach (ListViewItem item in mappedValuesList.Items)
                        {
                            xml.NewNode("mapping");
                            // Strips the first and last character, which are the single quotes
                            // wrapped around each row when it is added or loaded, so the file
                            // holds raw values. For example, the row 'abc' is written as
                            // matchvalue="abc". A row shorter than two characters cannot be cut
                            // this way, so every row here is expected to carry its quotes.
                            xml.SetAttributeToCurrent("matchvalue", item.Text.Substring(1, item.Text.Length - 2));
                            // The replace column is unwrapped the same way. An empty replacement
                            // shows as '' and is saved as an empty attribute.
                            xml.SetAttributeToCurrent("replacevalue", item.SubItems[1].Text.Substring(1, item.SubItems[1].Text.Length - 2));
                        }
                        // The extension check ignores case, so "MAP.XML" is kept as it is, while
                        // "map" is saved as "map.xml".
                        if (!dlg.FileName.ToLower().EndsWith(".xml"))
                        {
                            xml.SaveToDisk(dlg.FileName + ".xml");
                        }
                        else
                        {
                            xml.SaveToDisk(dlg.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Check if the add button should be enabled/disabled based on whether the selected column is already in the target columns list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    // The add button is enabled only when the selected column is not already a
                    // target.
                    addColumn.Enabled = true;
                    // loop current listview and see if we have to disable the add button again
                    foreach (var lvi in selectedColumnList.Items)
                    {
                        if (((ListViewItem)lvi).Tag.ToString() == cb_inputs.SelectedValue.ToString())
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

        /// <summary>
        /// Tell the host something has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            // Edits made while LoadStep is filling the screen are not reported to the host.
            if (!Loading)
            {
                OnChanges(true);
            }
        }

    }
}
