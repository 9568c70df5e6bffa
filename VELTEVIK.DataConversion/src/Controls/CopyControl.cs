/*
 * Edits a copy step: the user picks an input column and a copy count from 1 to 99, then adds the
 * pair to a list that holds one row per column. LoadStep binds the column drop-down to
 * InputColumns and rebuilds the list from CopyCountList. SaveStep turns the list back into
 * CopyCountList, TargetColumns and one new output column per copy. Each list row keeps the column
 * name in its Tag, which SaveStep and addColumn_Click use to match rows to input columns. Loading
 * suppresses change notifications while LoadStep fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Editor for one copy step: each listed column gets its number of copies.
    /// </summary>
    public class CopyControl : OperationControl
    {
        private TextBox tb_name = new TextBox { Dock = DockStyle.Fill };
        private ComboBox cb_inputs = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Counts are whole numbers from 1 to 99, so the text stored in the list parses back with
        /// int.Parse in SaveStep.
        /// </summary>
        private NumericUpDown nud_count = new NumericUpDown { Minimum = 1, Maximum = 99, Value = 1, Dock = DockStyle.Fill };
        private Button addColumn = new Button { Image = Properties.Resources.add1_22, Size = new System.Drawing.Size(30, 30) };
        private Button removeColumn = new Button { Image = Properties.Resources.remove1_22, Size = new System.Drawing.Size(30, 30) };
        /// <summary>
        /// HideSelection is off so selected rows stay highlighted while the remove button has
        /// focus.
        /// </summary>
        private ListView selectedColumnList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, HideSelection = false };

        public CopyControl()
        {
            // Four columns: labels, the wide drop-down, a fixed 60-pixel count box and the
            // buttons; the list spans the first three.
            TableLayoutPanel tlp = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 3 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlp.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            tlp.Controls.Add(tb_name, 1, 0);
            tlp.SetColumnSpan(tb_name, 3);
            tlp.Controls.Add(new Label { Text = "Column / copies:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            tlp.Controls.Add(cb_inputs, 1, 1);
            tlp.Controls.Add(nud_count, 2, 1);
            tlp.Controls.Add(addColumn, 3, 1);
            tlp.Controls.Add(selectedColumnList, 0, 2);
            tlp.SetColumnSpan(selectedColumnList, 3);
            tlp.Controls.Add(removeColumn, 3, 2);
            selectedColumnList.Columns.Add("Column", 200);
            selectedColumnList.Columns.Add("Copies", 80);
            GroupBox groupBox1 = new GroupBox { Dock = DockStyle.Fill, Text = "Copy columns" };
            groupBox1.Controls.Add(tlp);
            Controls.Add(groupBox1);
            tb_name.TextChanged += tb_name_TextChanged;
            addColumn.Click += addColumn_Click;
            removeColumn.Click += removeColumn_Click;
        }

        public CopyOperation ThisOperation
        {
            get { return (CopyOperation)Operation; }
            set { Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                Loading = true;
                // InputColumns is bound first; addColumn_Click relies on the drop-down's selected
                // index matching this same list.
                if (InputColumns != null)
                {
                    // DataSource is cleared before DisplayMember and ValueMember are set and is
                    // then reassigned, so the drop-down rebinds to the current InputColumns list.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    selectedColumnList.Items.Clear();
                    // Each saved CopyCount becomes one row holding the name, the count as text,
                    // and the name again as Tag.
                    foreach (CopyOperation.CopyCount count in ThisOperation.CopyCountList)
                    {
                        ListViewItem lvi = new ListViewItem(new string[] { count.Name, count.Number.ToString() });
                        lvi.Tag = count.Name;
                        // A column missing from the input is shown in red, as in the other editors.
                        if (InputColumns == null || InputColumns.FindIndex(item => item.Name == count.Name) == -1)
                            lvi.ForeColor = System.Drawing.Color.Red;
                        selectedColumnList.Items.Add(lvi);
                    }
                }
                Loading = false;
            }
            catch (Exception X)
            {
                Loading = false;
                OnError(X);
            }
        }

        /// <summary>
        /// Rebuilds TargetColumns, CopyCountList and the copy columns (name with dots as
        /// underscores, "_copy" and the number) that CopyOperation fills.
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                // Both checks run so the user sees every problem at once; nothing is written
                // unless both pass.
                bool isValid = true;
                if (tb_name.Text.Trim() == "")
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                // An empty list is rejected, because a copy step needs at least one column.
                if (selectedColumnList.Items.Count == 0)
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (isValid)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    // The three lists are replaced, not merged, so the saved step matches exactly
                    // the rows shown now.
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.CopyCountList = new List<CopyOperation.CopyCount>();
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // A row whose column is no longer in InputColumns is left out of all three
                        // lists, so red rows are dropped from the step on save.
                        VeltevikSchemaColumn selectedColumn = InputColumns.Find(item => item.Name == lvi.Tag.ToString());
                        if (selectedColumn != null)
                        {
                            int number = int.Parse(lvi.SubItems[1].Text);
                            ThisOperation.TargetColumns.Add(selectedColumn);
                            ThisOperation.CopyCountList.Add(new CopyOperation.CopyCount(selectedColumn.Name, number));
                            // Example: column "Order.Id" with 2 copies yields output columns
                            // "Order_Id_copy1" and "Order_Id_copy2", each a Copy of the source
                            // column given the new name.
                            for (int i = 1; i <= number; i++)
                            {
                                VeltevikSchemaColumn newcol = selectedColumn.Copy();
                                newcol.Name = selectedColumn.Name.Replace(".", "_") + "_copy" + i.ToString();
                                ThisOperation.NewOutputColumns.Add(newcol);
                            }
                        }
                    }
                    OnChanges(false);
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        /// <summary>
        /// Only the name box reports edits itself; changes to the list are reported by the add and
        /// remove handlers.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }

        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    // A column already listed gets the new number of copies.
                    string name = InputColumns[cb_inputs.SelectedIndex].Name;
                    // The loop runs backwards so that removing a row does not shift the indexes
                    // still to be checked.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                        if (selectedColumnList.Items[i].Tag.ToString() == name)
                            selectedColumnList.Items.RemoveAt(i);
                    // The new row goes to the end of the list, so changing a count also moves that
                    // column last; SaveStep writes the rows in this order.
                    ListViewItem item = new ListViewItem(new string[] { name, nud_count.Value.ToString() });
                    item.Tag = name;
                    selectedColumnList.Items.Add(item);
                    OnChanges(true);
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // SelectedItems is copied first because removing an item changes that collection
                // during enumeration; OnChanges runs once per removed row.
                foreach (ListViewItem lvi in new System.Collections.ArrayList(selectedColumnList.SelectedItems))
                {
                    selectedColumnList.Items.Remove(lvi);
                    OnChanges(true);
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }
    }
}
