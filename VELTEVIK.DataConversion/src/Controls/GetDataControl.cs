/*
 * Edits a get-data step: a name, a Source or Target connection, one of that connection's schema
 * objects, a where clause, a prefix, and the object's columns to fetch as checkboxes. The
 * drop-downs cascade: choosing a connection refills the schema objects, and choosing a schema
 * object refills the column list. LoadStep therefore sets them in that order before it restores
 * the checks. SaveStep writes the settings back and makes each checked column a new output column
 * named prefix, underscore and column name. Loading keeps these programmatic changes from being
 * reported through OnChanges(true).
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
    /// Editor for one get-data step: connection (Source or Target), schema object, where clause
    /// with #column# placeholders, prefix and the columns to fetch.
    /// </summary>
    public class GetDataControl : OperationControl
    {
        private TextBox tb_name = new TextBox { Dock = DockStyle.Fill };
        private ComboBox cb_connection = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox cb_schemaobject = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox tb_where = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 60, ScrollBars = ScrollBars.Vertical };
        private TextBox tb_prefix = new TextBox { Dock = DockStyle.Fill };
        private CheckedListBox clb_columns = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public GetDataControl()
        {
            TableLayoutPanel tlp = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            string[] labels = { "Name:", "Connection:", "Schema object:", "Where clause:", "Prefix:", "Columns:" };
            Control[] editors = { tb_name, cb_connection, cb_schemaobject, tb_where, tb_prefix, clb_columns };
            for (int i = 0; i < labels.Length; i++)
            {
                // Every row sizes to its content except the last, which gives the column list all
                // the remaining height.
                tlp.RowStyles.Add(i == labels.Length - 1 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
                // Labels anchor to the top so they line up with the first line of the taller where
                // box and column list.
                tlp.Controls.Add(new Label { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top }, 0, i);
                tlp.Controls.Add(editors[i], 1, i);
            }
            // Index 0 is Source and index 1 is Target; cb_connection_SelectedIndexChanged depends
            // on this order.
            cb_connection.Items.AddRange(new object[] { "Source", "Target" });
            cb_schemaobject.DisplayMember = "Name";
            clb_columns.DisplayMember = "Name";
            GroupBox groupBox1 = new GroupBox { Dock = DockStyle.Fill, Text = "Get data" };
            groupBox1.Controls.Add(tlp);
            Controls.Add(groupBox1);
            cb_connection.SelectedIndexChanged += cb_connection_SelectedIndexChanged;
            cb_schemaobject.SelectedIndexChanged += cb_schemaobject_SelectedIndexChanged;
            tb_name.TextChanged += Editor_Changed;
            tb_where.TextChanged += Editor_Changed;
            tb_prefix.TextChanged += Editor_Changed;
            // ItemCheck is raised before the check state changes, which does not matter here
            // because only the notification is needed.
            clb_columns.ItemCheck += (s, e) => Editor_Changed(s, e);
        }

        public GetDataOperation ThisOperation
        {
            get { return (GetDataOperation)Operation; }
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
                    tb_where.Text = ThisOperation.WhereClause;
                    tb_prefix.Text = ThisOperation.Prefix;
                    // Setting the connection raises SelectedIndexChanged, which refills the schema
                    // objects that the loop below searches. If the stored value equals the current
                    // one, no event fires and the existing items are kept.
                    cb_connection.SelectedItem = ThisOperation.Connection;
                    foreach (VeltevikSchemaObject so in cb_schemaobject.Items)
                        if (so.Name == ThisOperation.SchemaObject)
                            cb_schemaobject.SelectedItem = so;
                    // The output columns are the prefix, one separator and the fetched column.
                    for (int i = 0; i < clb_columns.Items.Count; i++)
                    {
                        // Example: prefix "cust" and column "Id" give "cust_Id"; the box is
                        // checked only if the step already has an output column with that name.
                        string name = ThisOperation.Prefix + "_" + ((VeltevikSchemaColumn)clb_columns.Items[i]).Name;
                        clb_columns.SetItemChecked(i, Operation.NewOutputColumns.Exists(c => c.Name == name));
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
                // A missing schema object or an empty prefix is reported with the missing-columns
                // message; at least one checked column is not required.
                if (cb_schemaobject.SelectedItem == null || tb_prefix.Text.Trim() == "")
                {
                    isValid = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (isValid)
                {
                    ThisOperation.Name = tb_name.Text.Trim();
                    ThisOperation.Connection = cb_connection.SelectedItem.ToString();
                    ThisOperation.SchemaObject = ((VeltevikSchemaObject)cb_schemaobject.SelectedItem).Name;
                    ThisOperation.WhereClause = tb_where.Text;
                    ThisOperation.Prefix = tb_prefix.Text.Trim();
                    // TargetColumns ends up empty; only NewOutputColumns is filled, from the
                    // checked columns.
                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();
                    foreach (VeltevikSchemaColumn col in clb_columns.CheckedItems)
                    {
                        VeltevikSchemaColumn newcol = col.Copy();
                        // The prefix used is the trimmed one just stored, which matches the names
                        // LoadStep looks for.
                        newcol.Name = ThisOperation.Prefix + "_" + col.Name;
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

        private void cb_connection_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any index other than 0, including -1 when nothing is chosen, picks Target.
                ConnectionBase connection = cb_connection.SelectedIndex == 0 ? Source : Target;
                cb_schemaobject.Items.Clear();
                if (connection != null && connection.SchemaObjects != null)
                    cb_schemaobject.Items.AddRange(connection.SchemaObjects.ToArray());
                Editor_Changed(sender, e);
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        private void cb_schemaobject_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The old columns and their checks are cleared on every object change, so checks
                // come back only when LoadStep restores them.
                clb_columns.Items.Clear();
                VeltevikSchemaObject so = cb_schemaobject.SelectedItem as VeltevikSchemaObject;
                if (so != null && so.Columns != null)
                    clb_columns.Items.AddRange(so.Columns.ToArray());
                Editor_Changed(sender, e);
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        /// <summary>
        /// Shared by the text boxes, the checklist and both drop-downs; calls OnChanges(true) only
        /// outside LoadStep.
        /// </summary>
        private void Editor_Changed(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }
    }
}
