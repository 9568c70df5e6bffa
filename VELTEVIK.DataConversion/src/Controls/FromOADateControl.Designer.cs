namespace VELTEVIK.DataConversion.Controls
{
    partial class FromOADateControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FromOADateControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.selectedColumnList = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.addColumn = new System.Windows.Forms.Button();
            this.addAllColumns = new System.Windows.Forms.Button();
            this.removeColumn = new System.Windows.Forms.Button();
            this.removeAllColumns = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.cb_inputs = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.selectedColumnList, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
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
            this.addColumn.Image = global::VELTEVIK.DataConversion.Properties.Resources.add1_22;
            this.addColumn.Name = "addColumn";
            this.addColumn.UseVisualStyleBackColor = true;
            this.addColumn.Click += new System.EventHandler(this.addColumn_Click);
            // 
            // addAllColumns
            // 
            resources.ApplyResources(this.addAllColumns, "addAllColumns");
            this.addAllColumns.Image = global::VELTEVIK.DataConversion.Properties.Resources.add2_22;
            this.addAllColumns.Name = "addAllColumns";
            this.addAllColumns.UseVisualStyleBackColor = true;
            this.addAllColumns.Click += new System.EventHandler(this.addAllColumns_Click);
            // 
            // removeColumn
            // 
            resources.ApplyResources(this.removeColumn, "removeColumn");
            this.removeColumn.Image = global::VELTEVIK.DataConversion.Properties.Resources.remove1_22;
            this.removeColumn.Name = "removeColumn";
            this.removeColumn.UseVisualStyleBackColor = true;
            this.removeColumn.Click += new System.EventHandler(this.removeColumn_Click);
            // 
            // removeAllColumns
            // 
            resources.ApplyResources(this.removeAllColumns, "removeAllColumns");
            this.removeAllColumns.Image = global::VELTEVIK.DataConversion.Properties.Resources.remove2_22;
            this.removeAllColumns.Name = "removeAllColumns";
            this.removeAllColumns.UseVisualStyleBackColor = true;
            this.removeAllColumns.Click += new System.EventHandler(this.removeAllColumns_Click);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.cb_inputs, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_name, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // cb_inputs
            // 
            resources.ApplyResources(this.cb_inputs, "cb_inputs");
            this.cb_inputs.FormattingEnabled = true;
            this.cb_inputs.Name = "cb_inputs";
            this.cb_inputs.SelectedIndexChanged += new System.EventHandler(this.cb_inputs_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            // FromOADateControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "FromOADateControl";
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.ListView selectedColumnList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button addColumn;
        private System.Windows.Forms.Button addAllColumns;
        private System.Windows.Forms.Button removeColumn;
        private System.Windows.Forms.Button removeAllColumns;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.ComboBox cb_inputs;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_name;
    }
}
