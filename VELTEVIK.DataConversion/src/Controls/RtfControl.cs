/*
 * Edits an RtfExtractOperation through the designer-built form. LoadStep binds the input combo to
 * InputColumns and fills the list from the operation's TargetColumns, where each list item's Tag
 * holds a column name. The add and remove buttons change only that list, and SaveStep checks the
 * name and the list, then rebuilds TargetColumns by looking each tagged name up in InputColumns.
 * The Loading flag keeps the name box from reporting changes while the form is being filled. The
 * add button is kept disabled whenever the combo's selected name is already in the list.
 */
using VELTEVIK.DataConversion.Operations;
using System;
using System.Collections.Generic;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System.Windows.Forms;
namespace VELTEVIK.DataConversion.Controls
{
    public partial class RtfControl : OperationControl
    {
        #region public RtfControl()
        public RtfControl()
        {
            InitializeComponent();
        }
        #endregion

        #region public RtfExtractOperation ThisOperation
        /// <summary>
        /// The getter casts the base Operation, so it throws InvalidCastException if Operation
        /// holds some other operation type; the setter stores straight into the base property.
        /// </summary>
        public RtfExtractOperation ThisOperation
        {
            get
            {
                return (RtfExtractOperation)Operation;
            }
            set
            {
                Operation = value;
            }
        }
        #endregion

        #region public override void LoadStep()
        public override void LoadStep()
        {
            try
            {
                // Loading stays true until the form is filled, so assigning tb_name.Text below
                // does not reach OnChanges through tb_name_TextChanged.
                Loading = true;
                if (InputColumns != null)
                {
                    // The data source is cleared first so the display and value members are set
                    // before InputColumns is bound again; both use the column Name, which is what
                    // SelectedValue returns later.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;

                    if (Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            var lvi = new ListViewItem(TargetColumn.Name);
                            lvi.Tag = TargetColumn.Name;
                            // A target column shows in red when there are no inputs or no input
                            // column Equals it; it stays in the list, but SaveStep's name lookup
                            // skips it unless an input column of that name exists.
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                            {
                                lvi.ForeColor = System.Drawing.Color.Red;
                            }
                            selectedColumnList.Items.Add(lvi);
                        }
                    }

                }
                Loading = false;
            }
            catch (Exception X)
            {
                // Loading is reset on failure too, otherwise later name edits would never report
                // changes.
                Loading = false;
                OnError(X);
            }
        }
        #endregion

        #region public override void SaveStep()
        public override void SaveStep()
        {
            try
            {
                bool isValid = true;
                // Both checks always run, so a blank name and an empty list show two message
                // boxes; nothing is written to the operation unless both pass.
                if (tb_name.Text.Trim() == "")
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }


                if (isValid)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    // Both lists are replaced with new empty ones; NewOutputColumns is left empty
                    // here.
                    ThisOperation.TargetColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new System.Collections.Generic.List<VeltevikSchemaColumn>();

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Matching is by the name stored in Tag, so list entries with no input
                        // column of that name are dropped, e.g. three listed names with one
                        // unknown give two TargetColumns; a null InputColumns throws here and ends
                        // in OnError.
                        VeltevikSchemaColumn selectedColumn = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (selectedColumn != null)
                        {
                            ThisOperation.TargetColumns.Add(selectedColumn);
                        }

                    }

                    // A successful save reports false, while every edit handler reports true.
                    OnChanges(false);
                }

            }
            catch (Exception X)
            {
                OnError(X);
            }
        }
        #endregion

        #region private void tb_name_TextChanged(object sender, EventArgs e)
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
            {
                OnChanges(true);
            }
        }
        #endregion

        #region private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                // With no selection (-1) the add button keeps its current state; otherwise it is
                // disabled when the selected name is already tagged in the list.
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }

                }

            }
            catch (Exception X)
            {
                OnError(X);
            }
        }
        #endregion

        #region private void addColumn_Click(object sender, EventArgs e)
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {

                // The duplicate check is repeated here so a name is never listed twice, whatever
                // state the button is in.
                if (cb_inputs.SelectedIndex != -1)
                {
                    bool isSelected = false;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            isSelected = true;
                            break;
                        }
                    }
                    if (!isSelected)
                    {
                        // The combo index is used directly on InputColumns, which holds because
                        // LoadStep bound the combo to that same list.
                        var lvi = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        lvi.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi);
                        OnChanges(true);
                        addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }
        #endregion

        #region private void addAllColumns_Click(object sender, EventArgs e)
        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {

                // The loop counts combo items but reads InputColumns by the same index, relying on
                // the binding from LoadStep; OnChanges fires once for each name added, so three
                // new names give three calls.
                for (int c = 0; c < cb_inputs.Items.Count; c++)
                {
                    bool isSelected = false;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == InputColumns[c].Name)
                        {
                            isSelected = true;
                            break;
                        }
                    }
                    if (!isSelected)
                    {
                        var lvi = new ListViewItem(InputColumns[c].Name);
                        lvi.Tag = InputColumns[c].Name;
                        selectedColumnList.Items.Add(lvi);
                        OnChanges(true);
                    }
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }

        }
        #endregion

        #region private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Removal is possible only while at least one row is selected.
            if (selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;

            }
            else
            {
                removeColumn.Enabled = false;

            }
        }

        #endregion

        #region private void removeColumn_Click(object sender, EventArgs e)
        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {

                if (selectedColumnList.SelectedIndices.Count > 0)
                {
                    // The walk goes from the last row down so that RemoveAt(i) never shifts rows
                    // not yet visited; with rows 1 and 3 of five selected, row 3 is removed first
                    // and row 1 is still at index 1.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {

                        foreach (int itemSelectedIndex in selectedColumnList.SelectedIndices)
                        {
                            if (itemSelectedIndex == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                OnChanges(true);
                            }
                        }
                    }

                    // Removal may have freed the name selected in the combo, so the add button is
                    // worked out again by the same check as in cb_inputs_SelectedIndexChanged.
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;
                        foreach (ListViewItem lvi in selectedColumnList.Items)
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
            catch (Exception X)
            {
                OnError(X);
            }
        }
        #endregion

        #region private void removeAllColumns_Click(object sender, EventArgs e)
        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // After clearing, nothing is listed, so any selected input can be added again and
                // the button is simply enabled.
                selectedColumnList.Items.Clear();
                OnChanges(true);
                if (cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }
        #endregion
    }
}
