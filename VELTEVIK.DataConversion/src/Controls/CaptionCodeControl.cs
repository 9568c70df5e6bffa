/*
 * Provides the editing panel for a caption code workflow step. LoadStep binds the combo box to
 * InputColumns and fills the name, language and target column list from Operation, with the
 * Loading flag set so those writes do not count as user edits. The buttons then move column names
 * between the combo box and the list, and each edit reports OnChanges(true). SaveStep checks that
 * there is a name and at least one column. It then rebuilds TargetColumns by looking up each list
 * entry's name in InputColumns, stores the language (defaulting to "DE"), and ends with
 * OnChanges(false).
 */
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// This class implements the caption code workflow operation control
    /// </summary>
    public class CaptionCodeControl : VELTEVIK.Types.DataConversion.OperationControl
    {
        #region fields

        /// <summary>
        /// Container for designer components; Dispose frees it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the chosen columns, one item per name; each item's Tag holds the column name,
        /// which the duplicate checks and SaveStep compare against.
        /// </summary>
        private System.Windows.Forms.ListView selectedColumnList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button addColumn;
        private System.Windows.Forms.Button addAllColumns;
        private System.Windows.Forms.Button removeColumn;
        private System.Windows.Forms.Button removeAllColumns;
        /// <summary>
        /// LoadStep binds this to InputColumns with Name as both display and value member, so
        /// SelectedValue is a column name and SelectedIndex indexes InputColumns directly.
        /// </summary>
        private System.Windows.Forms.ComboBox cb_inputs;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_name;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_language;

        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public CaptionCodeControl() : base()
        {
            // Creates the child controls and attaches every event handler below, so the handlers
            // do nothing until this has run.
            InitializeComponent();
        }

        #endregion

        #region public properties

        /// <summary>
        /// This property represents the capetion code operation
        /// </summary>
        public CaptionCodeOperation ThisOperation
        {
            get 
            { 
                // The cast throws InvalidCastException if the base Operation holds a different
                // operation type; a null Operation yields null.
                return ((CaptionCodeOperation)Operation); 
            }

            set
            {
                // Writes through to the base Operation, which LoadStep and SaveStep read back.
                Operation = ((CaptionCodeOperation)value);
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// detects changes of operation name (tb_Name textbox content has changed)
        /// </summary>
        private void tb_name_TextChanged(object sender, EventArgs e)
        {
            // Loading is true while LoadStep fills the text boxes, so only edits made after
            // loading mark the step as changed.
            if (!Loading)
            {
                OnChanges(true);
            }
        }

        /// <summary>
        /// detect changes of language (tb_language textbox content has changed)
        /// </summary>
        private void tb_language_TextChanged(object sender, EventArgs e)
        {
            if (!Loading)
            {
                OnChanges(true);
            }
        }                

        /// <summary>
        /// detects changes at the input column selection combobox, enables/disables the addColumn
	    /// button which allows to add the by the combobox selected column to the right listview
        /// which contains all selected columns
        /// </summary>
        private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Index -1 means nothing is selected, for example while LoadStep resets
                // DataSource; the add button then keeps its current state.
                if (cb_inputs.SelectedIndex != -1)
                {
                    // enable adding
                    addColumn.Enabled = true;

                    // search if the column is already added and if so disable add
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // SelectedValue is the column name through ValueMember, so this matches
                        // the stored Tag; if the list holds "Price" and "Price" is selected,
                        // adding is disabled.
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            // disable add
                            addColumn.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a null Tag or SelectedValue, go to OnError instead of escaping
                // the UI event.
                OnError(ex);
            }   
        }  

        /// <summary>
        /// adds a column to the outputs (from cb_inputs to selectedColumnList)
        /// </summary>
        private void addColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (cb_inputs.SelectedIndex != -1)
                {
                    // check if this column is already added
                    bool isInList = false;

                    // The duplicate check is repeated here because the button state alone does not
                    // guarantee the name is absent, and the list must hold each name only once.
                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                        {
                            isInList = true;
                            break;
                        }
                    }

                    if (!isInList)
                    {
                        // add entry
                        ListViewItem LVI = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
                        // The display text and the Tag both carry the name; SelectedIndex is valid
                        // for InputColumns only because the combo box is bound to that same list.
                        LVI.Tag = InputColumns[cb_inputs.SelectedIndex].Name;

                        selectedColumnList.Items.Add(LVI); // add only column name

                        // Marks the step as having unsaved changes.
                        OnChanges(true);

                        // disable addColumn (nothing selected in input list)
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
        /// adds all columns to the outputs (from cb_inputs to selectedColumnList)
        /// </summary>
        private void addAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // Counts the combo box items but indexes InputColumns, which relies on the binding
                // keeping both the same length and order; with inputs A, B, C and B already
                // listed, only A and C are appended, in that order.
                for (int i = 0; i < cb_inputs.Items.Count; i++)
                {
                    bool isInList = false;

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        if (lvi.Tag.ToString() == InputColumns[i].Name)
                        {
                            isInList = true;
                            break;
                        }
                    }

                    if (!isInList)
                    {
                        // add entry
                        ListViewItem LVI = new ListViewItem(InputColumns[i].Name);
                        LVI.Tag = InputColumns[i].Name;

                        selectedColumnList.Items.Add(LVI); // add only column name

                        // Runs once for each column added, so adding two columns reports two
                        // changes.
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
        /// removes a column from the outputs
        /// </summary>
        private void removeColumn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedColumnList.SelectedIndices.Count != 0)
                {
                    // Walks from the last index down, so RemoveAt never shifts the positions of
                    // lower items still to be checked; with items 0 to 3 and 1 and 3 selected, 3
                    // is removed first and index 1 still points at the same item.
                    for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
                    {
                        foreach (int index in selectedColumnList.SelectedIndices)
                        {
                            if (index == i)
                            {
                                selectedColumnList.Items.RemoveAt(i);
                                // Reported once for each removed item.
                                OnChanges(true);
                            }
                        }
                    }

                    // enable/disable add button
                    if (cb_inputs.SelectedIndex != -1)
                    {
                        // enable adding
                        addColumn.Enabled = true;

                        // search if the column is already added and if so disable add
                        foreach (ListViewItem lvi in selectedColumnList.Items)
                        {
                            // The removed items may include the name currently selected in the
                            // combo box, so the add button state is worked out again against what
                            // remains.
                            if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
                            {
                                // disable add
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
        /// removes all column from the outputs
        /// </summary>
        private void removeAllColumns_Click(object sender, EventArgs e)
        {
            try
            {
                // Clears the list unconditionally and reports a change even if it was already
                // empty.
                selectedColumnList.Items.Clear();
                OnChanges(true);

                // enable add button
                if (cb_inputs.SelectedIndex != -1)
                {
                    // enable adding
                    addColumn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// detects selection changes at the selected output columns list, enables/disables the
        /// removeColumn button depending on the currently selected items
        /// </summary>
        private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The remove button is enabled only while at least one list item is selected.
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

        #region public methods

        /// <summary>
        /// loads the workflow step
        /// </summary>
        public override void LoadStep()
        {
            try
            {
                // begin loading
                Loading = true;

                if (InputColumns != null)
                {
                    // Detaches the old binding before the member names are set, then rebinds to
                    // InputColumns so the display and value members apply to the new list.
                    cb_inputs.DataSource = null;
                    cb_inputs.DisplayMember = "Name";
                    cb_inputs.ValueMember = "Name";
                    cb_inputs.DataSource = InputColumns;
                }

                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;

                    // An empty stored language is shown as "DE", the same default SaveStep writes
                    // back.
                    if (!String.IsNullOrEmpty(ThisOperation.Language))
                    {
                        tb_language.Text = ThisOperation.Language;
                    }
                    else
                    {
                        tb_language.Text = "DE";
                    }

                    // The list is cleared only when TargetColumns exists; with null TargetColumns,
                    // any items already present stay.
                    if (Operation.TargetColumns != null)
                    {
                        selectedColumnList.Items.Clear();

                        // add all current assigned columns
                        foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
                        {
                            ListViewItem LVI = new ListViewItem(TargetColumn.Name);
                            LVI.Tag = TargetColumn.Name;

                            // search if column is missing in inputs
                            if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                            {
                                // Red marks a saved column not found in InputColumns by Equals, or
                                // any column when InputColumns is null. SaveStep looks columns up
                                // by name, so a red entry is dropped on save unless an input
                                // column has the same name.
                                LVI.ForeColor = Color.Red;
                            }

                            selectedColumnList.Items.Add(LVI); // add only column name
                        }
                    }
                }

                // end loading
                Loading = false;
            }
            catch (Exception ex)
            {
                // Loading is reset in finally, so an exception here still leaves later text edits
                // reported as changes.
                OnError(ex);
            }
            finally
            {
                // Guarantees that later user edits are tracked even if loading failed partway.
                Loading = false;
            }
        } 

        /// <summary>
        /// saves the workflow step
        /// </summary>
        public override void SaveStep()
        {
            try
            {
                bool succeed = true;

                // A name of only spaces counts as missing; both checks always run, so the user may
                // see two messages in a row.
                if (tb_name.Text.Trim() == "")
                {
                    succeed = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                if (selectedColumnList.Items.Count == 0)
                {
                    succeed = false;
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns") , GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }

                // On failed validation nothing is written to the operation and the change flag is
                // left set.
                if (succeed)
                {
                    // save name to operation
                    ThisOperation.Name = tb_name.Text.Trim();

                    // save new table schema

                    ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
                    // Cleared on every save; this control adds nothing to it.
                    ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();

                    // save language
                    if (!String.IsNullOrEmpty(tb_language.Text))
                    {
                        // Stored without trimming, so text of only spaces is kept as the language
                        // instead of falling back to "DE".
                        ThisOperation.Language = tb_language.Text;
                    }
                    else
                    {
                        ThisOperation.Language = "DE";
                    }

                    foreach (ListViewItem lvi in selectedColumnList.Items)
                    {
                        // Matches by name, and Find returns the first input column with that name;
                        // a null InputColumns throws here and is passed to OnError.
                        VeltevikSchemaColumn sourceColumn = InputColumns.Find(item => item.Name == lvi.Tag.ToString());

                        if (sourceColumn != null)
                        {
                            // Target columns keep the order of the list, and names with no
                            // matching input column are left out.
                            ThisOperation.TargetColumns.Add(sourceColumn);                            
                        }
                    }

                    // Clears the unsaved-changes flag only after every value has been written.
                    OnChanges(false);
                }
            }
            catch (Exception ex)
            {
                OnError(ex); 
            }
        }

        #endregion

        #region Dispose and InitializeComponent

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are freed only on explicit disposal, not when the finalizer calls
            // with disposing false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaptionCodeControl));
            this.selectedColumnList = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.addColumn = new System.Windows.Forms.Button();
            this.addAllColumns = new System.Windows.Forms.Button();
            this.removeColumn = new System.Windows.Forms.Button();
            this.removeAllColumns = new System.Windows.Forms.Button();
            this.cb_inputs = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_language = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // selectedColumnList
            // 
            resources.ApplyResources(this.selectedColumnList, "selectedColumnList");
            this.selectedColumnList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.selectedColumnList.FullRowSelect = true;
            this.selectedColumnList.GridLines = true;
            this.selectedColumnList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.selectedColumnList.HideSelection = false;
            this.selectedColumnList.Name = "selectedColumnList";
            this.selectedColumnList.ShowGroups = false;
            this.selectedColumnList.UseCompatibleStateImageBehavior = false;
            this.selectedColumnList.View = System.Windows.Forms.View.Details;
            this.selectedColumnList.SelectedIndexChanged += new System.EventHandler(this.selectedColumnList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.addColumn, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.addAllColumns, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.removeColumn, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.removeAllColumns, 0, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // addColumn
            // 
            resources.ApplyResources(this.addColumn, "addColumn");
            this.addColumn.Image = VELTEVIK.DataConversion.Properties.Resources.add1_22;
            this.addColumn.Name = "addColumn";
            this.addColumn.UseVisualStyleBackColor = true;
            this.addColumn.Click += new System.EventHandler(this.addColumn_Click);
            // 
            // addAllColumns
            // 
            resources.ApplyResources(this.addAllColumns, "addAllColumns");
            this.addAllColumns.Image = VELTEVIK.DataConversion.Properties.Resources.add2_22;
            this.addAllColumns.Name = "addAllColumns";
            this.addAllColumns.UseVisualStyleBackColor = true;
            this.addAllColumns.Click += new System.EventHandler(this.addAllColumns_Click);
            // 
            // removeColumn
            // 
            resources.ApplyResources(this.removeColumn, "removeColumn");
            this.removeColumn.Image = VELTEVIK.DataConversion.Properties.Resources.remove1_22;
            this.removeColumn.Name = "removeColumn";
            this.removeColumn.UseVisualStyleBackColor = true;
            this.removeColumn.Click += new System.EventHandler(this.removeColumn_Click);
            // 
            // removeAllColumns
            // 
            resources.ApplyResources(this.removeAllColumns, "removeAllColumns");
            this.removeAllColumns.Image = VELTEVIK.DataConversion.Properties.Resources.remove2_22;
            this.removeAllColumns.Name = "removeAllColumns";
            this.removeAllColumns.UseVisualStyleBackColor = true;
            this.removeAllColumns.Click += new System.EventHandler(this.removeAllColumns_Click);
            // 
            // cb_inputs
            // 
            resources.ApplyResources(this.cb_inputs, "cb_inputs");
            this.cb_inputs.FormattingEnabled = true;
            this.cb_inputs.Name = "cb_inputs";
            this.cb_inputs.SelectedIndexChanged += new System.EventHandler(this.cb_inputs_SelectedIndexChanged);
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.selectedColumnList, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_name, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.cb_inputs, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.tb_language, 1, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tb_name
            // 
            resources.ApplyResources(this.tb_name, "tb_name");
            this.tb_name.Name = "tb_name";
            this.tb_name.TextChanged += new System.EventHandler(this.tb_name_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tb_language
            // 
            resources.ApplyResources(this.tb_language, "tb_language");
            this.tb_language.Name = "tb_language";
            this.tb_language.TextChanged += new System.EventHandler(this.tb_language_TextChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // CaptionCodeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "CaptionCodeControl";
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
