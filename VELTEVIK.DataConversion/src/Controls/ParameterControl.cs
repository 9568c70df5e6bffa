/*
 * Edits a parameter step: the user enters pairs of column name and value into a list, and each
 * pair becomes a new String output column whose Parameter holds the value. LoadStep rebuilds the
 * list from the step's NewOutputColumns. SaveStep replaces NewOutputColumns with one column per
 * row and leaves TargetColumns empty. Adding a name that is already listed replaces its earlier
 * row. Loading keeps the name box from reporting changes while LoadStep fills it.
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
    /// Editor for one parameter step: new columns, each with the fixed value it is filled with.
    /// </summary>
    public class ParameterControl : OperationControl
    {
        private TextBox tb_name = new TextBox { Dock = DockStyle.Fill };
        private TextBox tb_column = new TextBox { Dock = DockStyle.Fill };
        private TextBox tb_value = new TextBox { Dock = DockStyle.Fill };
        private Button addParameter = new Button { Image = Properties.Resources.add1_22, Size = new System.Drawing.Size(30, 30) };
        private Button removeParameter = new Button { Image = Properties.Resources.remove1_22, Size = new System.Drawing.Size(30, 30) };
        /// <summary>
        /// HideSelection is off so chosen rows stay visible while the remove button has focus.
        /// </summary>
        private ListView lv_parameters = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, HideSelection = false };

        public ParameterControl()
        {
            // Two equal-width boxes for column and value sit between the label column and the
            // button column; the list spans the first three columns.
            TableLayoutPanel tlp = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 3 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlp.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            tlp.Controls.Add(tb_name, 1, 0);
            tlp.SetColumnSpan(tb_name, 3);
            tlp.Controls.Add(new Label { Text = "Column / value:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            tlp.Controls.Add(tb_column, 1, 1);
            tlp.Controls.Add(tb_value, 2, 1);
            tlp.Controls.Add(addParameter, 3, 1);
            tlp.Controls.Add(lv_parameters, 0, 2);
            tlp.SetColumnSpan(lv_parameters, 3);
            tlp.Controls.Add(removeParameter, 3, 2);
            lv_parameters.Columns.Add("Column", 200);
            lv_parameters.Columns.Add("Value", 200);
            GroupBox groupBox1 = new GroupBox { Dock = DockStyle.Fill, Text = "Parameters" };
            groupBox1.Controls.Add(tlp);
            Controls.Add(groupBox1);
            tb_name.TextChanged += tb_name_TextChanged;
            addParameter.Click += addParameter_Click;
            removeParameter.Click += removeParameter_Click;
        }

        public ParameterOperation ThisOperation
        {
            get { return (ParameterOperation)Operation; }
            set { Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                Loading = true;
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    lv_parameters.Items.Clear();
                    foreach (VeltevikSchemaColumn NewColumn in Operation.NewOutputColumns)
                        lv_parameters.Items.Add(new ListViewItem(new string[] { NewColumn.Name, NewColumn.Parameter }));
                }
                Loading = false;
            }
            catch (Exception X)
            {
                // Loading is reset on failure as well; otherwise the name box would stay silent
                // afterwards.
                Loading = false;
                OnError(X);
            }
        }

        public override void SaveStep()
        {
            try
            {
                bool isValid = true;
                if (tb_name.Text.Trim() == "")
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                // A step with no parameter rows is rejected.
                if (lv_parameters.Items.Count == 0)
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (isValid)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    // Both lists are replaced, so rows removed in the editor vanish from the step
                    // on save.
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    foreach (ListViewItem lvi in lv_parameters.Items)
                    {
                        // Every parameter column is created as String, whatever its value looks
                        // like; for example, the row "Region" / "North" yields a String column
                        // Region with Parameter "North".
                        VeltevikSchemaColumn newcol = new VeltevikSchemaColumn(lvi.Text, ColumnTypes.String);
                        newcol.Parameter = lvi.SubItems[1].Text;
                        ThisOperation.NewOutputColumns.Add(newcol);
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
        /// Only the name box reports edits itself; the column and value boxes count only once their
        /// pair is added to the list.
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }

        private void addParameter_Click(object sender, EventArgs e)
        {
            try
            {
                // A blank or spaces-only column name is ignored; the value may be empty and is
                // kept untrimmed.
                if (tb_column.Text.Trim() != "")
                {
                    // A column already listed takes the new value.
                    for (int i = lv_parameters.Items.Count - 1; i >= 0; i--)
                        if (lv_parameters.Items[i].Text == tb_column.Text.Trim())
                            lv_parameters.Items.RemoveAt(i);
                    // The loop above matches the trimmed name exactly and case-sensitively,
                    // running backwards so removals keep the pending indexes valid; the
                    // replacement row is appended last.
                    lv_parameters.Items.Add(new ListViewItem(new string[] { tb_column.Text.Trim(), tb_value.Text }));
                    OnChanges(true);
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        private void removeParameter_Click(object sender, EventArgs e)
        {
            try
            {
                // SelectedItems is copied before removing because removing changes that
                // collection; OnChanges runs once per removed row.
                foreach (ListViewItem lvi in new System.Collections.ArrayList(lv_parameters.SelectedItems))
                {
                    lv_parameters.Items.Remove(lvi);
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
