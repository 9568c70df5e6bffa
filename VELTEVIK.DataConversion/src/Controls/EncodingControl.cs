/*
 * Edits a change-encoding operation through three paths. The constructor fills both encoding lists
 * from Encoding.GetEncodings(), LoadStep copies the operation's name, target columns and encoding
 * names into the controls, and SaveStep validates the controls and writes them back. Encodings are
 * matched by position: list index i is the i-th entry of GetEncodings, and the lists show
 * DisplayName while the operation stores Name. The Loading flag keeps the event handlers from
 * reporting changes while controls are filled in code. Each column list item carries the column
 * name in Tag, which the add and remove handlers compare with the combo's selected value to avoid
 * duplicates and to set addColumn's enabled state.
 */
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Control managing parameters defining how to encode texts.
    /// </summary>
    public partial class EncodingControl : OperationControl
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of the EncodingControl class.
        /// </summary>
        public EncodingControl()
        {
            // InitializeComponent must run first so the list boxes exist before items are added to
            // them.
            InitializeComponent();

            // Both lists get display names in GetEncodings order, and LoadStep and SaveStep rely
            // on that same order to turn a list index back into an encoding Name, so these items
            // must not be sorted or reordered.
            foreach (var item in Encoding.GetEncodings())
            {
                sourceEncoding.Items.Add(item.DisplayName);
                targetEncoding.Items.Add(item.DisplayName);
            }

            // Clearing the flag lets later user edits raise change notifications.
            this.Loading = false;
        }

        #endregion

        #region Public methods and properties

        /// <summary>
        /// Gets or sets the change encoding operation whose data are displayed in this control.
        /// </summary>
        public ChangeEncodingOperation ThisOperation
        {
            get
            {
                // The cast throws InvalidCastException if Operation holds a different operation
                // type.
                return (ChangeEncodingOperation)this.Operation;
            }
            set
            {
                this.Operation = value;
            }
        }

        /// <summary>
        /// Loads the data from the change encoding operation to this control.
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                // Set before any control is touched, so the TextChanged and SelectedIndexChanged
                // handlers fired by the assignments below do not report changes.
                this.Loading = true;

                if (this.InputColumns != null)
                {
                    // The DataSource is cleared before the members are set and the list is
                    // rebound, so the combo shows each column's Name and SelectedValue yields that
                    // name, which the handlers compare with item Tags.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";

                    cb_inputs.DataSource = this.InputColumns;
                }

                if (this.Operation != null)
                {
                    tb_name.Text = this.Operation.Name;

                    if (this.Operation.TargetColumns != null)
                    {
                        // The list is cleared only when TargetColumns is non-null; with null,
                        // items from an earlier load stay.
                        selectedColumnList.Items.Clear();
                        foreach (VeltevikSchemaColumn TargetColumn in this.Operation.TargetColumns)
                        {
                            ListViewItem lvi = new ListViewItem(TargetColumn.Name);
                            // The Tag holds the name, which SaveStep uses to look the column up
                            // again in InputColumns.
                            lvi.Tag = TargetColumn.Name;
                            // check if the column exists in the input field list
                            if (this.InputColumns == null || this.InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                            {
                                // Red marks a target column that equals no input column, or every
                                // column when InputColumns is null; such items remain shown, but
                                // SaveStep drops any whose name matches no input column.
                                lvi.ForeColor = Color.Red;
                            }

                            selectedColumnList.Items.Add(lvi);
                        }
                    }

                    // i tracks the position in GetEncodings, which equals the list index set in
                    // the constructor; if no Name matches the stored value, that list keeps its
                    // previous selection.
                    System.Int32 i = 0;
                    foreach (var item in Encoding.GetEncodings())
                    {
                        if (item.Name == this.ThisOperation.SourceEncoding)
                            sourceEncoding.SelectedIndex = i;
                        if (item.Name == this.ThisOperation.TargetEncoding)
                            targetEncoding.SelectedIndex = i;

                        i++;
                    }
                }

                this.Loading = false;
            }
            catch (System.Exception ex)
            {
                // Loading is also reset here because an exception skips the reset above, which
                // would otherwise leave change notifications suppressed.
                this.Loading = false;
                this.OnError(ex);
            }
        }

        /// <summary>
        /// Saves the data from the controls into the change encoding operation.
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                // Every check runs even after one fails, so a single save can show up to four
                // message boxes.
                bool AllDataPresent = true;

                // A whitespace-only name counts as missing; the trimmed name is what gets saved.
                if (tb_name.Text.Trim() == "")
                {
                    AllDataPresent = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (selectedColumnList.Items.Count == 0)
                {
                    AllDataPresent = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                if (sourceEncoding.SelectedIndex == -1)
                {
                    AllDataPresent = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingSourceEncoding"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }


                if (targetEncoding.SelectedIndex == -1)
                {
                    AllDataPresent = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingTargetEncoding"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }


                if (AllDataPresent)
                {
                    this.ThisOperation.Name = tb_name.Text.Trim();

                    // The list is replaced, not edited; an item whose Tag matches no input column
                    // name is skipped, so the saved list can be shorter than the displayed one.
                    this.ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        VeltevikSchemaColumn NewTargetColumn = this.InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (NewTargetColumn != null)
                            this.ThisOperation.TargetColumns.Add(NewTargetColumn);
                    }

                    // Reverses the LoadStep mapping: selected index 3, for example, stores the
                    // Name of the fourth GetEncodings entry.
                    System.Int32 i = 0;
                    foreach (var item in Encoding.GetEncodings())
                    {
                        if (this.sourceEncoding.SelectedIndex == i)
                            this.ThisOperation.SourceEncoding = item.Name;
                        if (this.targetEncoding.SelectedIndex == i)
                            this.ThisOperation.TargetEncoding = item.Name;

                        i++;
                    }
                    // Reached only when all four checks passed; the edit handlers pass true
                    // instead.
                    this.OnChanges(false);
                }
            }
            catch (System.Exception ex)
            {
                this.OnError(ex);
            }
        }


        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // removeColumn is enabled only while an item is selected.
            if (this.selectedColumnList.SelectedIndices.Count > 0)
            {
                removeColumn.Enabled = true;
            }
            else
            {
                removeColumn.Enabled = false;
            }
        }

        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // addColumn ends up enabled only when the selected column's name is not yet in the
                // list; with no selection its state is left unchanged.
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                        {
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.cb_inputs.SelectedIndex != -1)
                {
                    // check if the column is not already added
                    bool Added = false;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
                        {
                            Added = true;
                            break;
                        }
                    }

                    if (!Added)
                    {
                        // SelectedIndex can index InputColumns because the combo is bound to that
                        // list; the add button is then disabled since the selected column is now
                        // present.
                        ListViewItem lvi = new ListViewItem(this.InputColumns[this.cb_inputs.SelectedIndex].Name);
                        lvi.Tag = this.InputColumns[this.cb_inputs.SelectedIndex].Name;
                        selectedColumnList.Items.Add(lvi);
                        this.OnChanges(true);

                        this.addColumn.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }

        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // Counts combo items but reads InputColumns[i], relying on the combo being bound
                // to that same list; OnChanges is raised once per column actually added, and not
                // at all when every column is already present.
                for (Int32 i = 0; i < this.cb_inputs.Items.Count; i++)
                {
                    // check if the column is not already added
                    bool Added = false;
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == this.InputColumns[i].Name)
                        {
                            Added = true;
                            break;
                        }
                    }

                    if (!Added)
                    {
                        ListViewItem lvi = new ListViewItem(this.InputColumns[i].Name);
                        lvi.Tag = this.InputColumns[i].Name;
                        selectedColumnList.Items.Add(lvi);
                        this.OnChanges(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Walking from the end keeps RemoveAt from shifting indices of items not yet
                    // visited.
                    for (Int32 i = this.selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (Int32 j in this.selectedColumnList.SelectedIndices)
                        {
                            if (i == j)
                            {
                                this.selectedColumnList.Items.RemoveAt(i);
                                this.OnChanges(true);
                            }
                        }
                    }

                    // The removed column may be the one selected in the combo, so the add button
                    // state is recomputed the same way as in cb_inputs_SelectedIndexChanged.
                    if (this.cb_inputs.SelectedIndex != -1)
                    {
                        addColumn.Enabled = true;

                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            if (lvi.Tag.ToString() == this.cb_inputs.SelectedValue.ToString())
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
                this.OnError(ex);
            }
        }

        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // OnChanges is raised even when the list was already empty; with nothing listed,
                // any selected input can be added again.
                this.selectedColumnList.Items.Clear();
                this.OnChanges(true);

                if (this.cb_inputs.SelectedIndex != -1)
                {
                    addColumn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }

        #endregion

        private void sourceEncoding_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selections made by LoadStep are ignored so that loading does not count as a user
            // change.
            if (!this.Loading)
            {
                this.OnChanges(true);
            }
        }

        private void targetEncoding_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.Loading)
            {
                this.OnChanges(true);
            }
        }

        /// <summary>
        /// Same rule as the encoding lists: the name assigned during LoadStep does not raise a
        /// change.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!this.Loading)
            {
                this.OnChanges(true);
            }
        }

    }
}
