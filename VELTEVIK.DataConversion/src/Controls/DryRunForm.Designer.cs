namespace VELTEVIK.DataConversion.Controls
{
    partial class DryRunForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DryRunForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lv_inputs = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lv_outputs = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.lb_currentStep = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.btn_getdata = new System.Windows.Forms.Button();
            this.bt_start = new System.Windows.Forms.Button();
            this.bt_step = new System.Windows.Forms.Button();
            this.bt_reset = new System.Windows.Forms.Button();
            this.bt_close = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.RunProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.groupBox1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupBox2, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.lb_currentStep, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.lv_inputs);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lv_inputs
            // 
            resources.ApplyResources(this.lv_inputs, "lv_inputs");
            this.lv_inputs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lv_inputs.FullRowSelect = true;
            this.lv_inputs.GridLines = true;
            this.lv_inputs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_inputs.MultiSelect = false;
            this.lv_inputs.Name = "lv_inputs";
            this.lv_inputs.UseCompatibleStateImageBehavior = false;
            this.lv_inputs.View = System.Windows.Forms.View.Details;
            this.lv_inputs.DoubleClick += new System.EventHandler(this.lv_inputs_DoubleClick);
            this.lv_inputs.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lv_inputs_KeyPress);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.lv_outputs);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // lv_outputs
            // 
            resources.ApplyResources(this.lv_outputs, "lv_outputs");
            this.lv_outputs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lv_outputs.GridLines = true;
            this.lv_outputs.Name = "lv_outputs";
            this.lv_outputs.UseCompatibleStateImageBehavior = false;
            this.lv_outputs.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // lb_currentStep
            // 
            resources.ApplyResources(this.lb_currentStep, "lb_currentStep");
            this.lb_currentStep.Name = "lb_currentStep";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.btn_getdata, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.bt_start, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.bt_step, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.bt_reset, 4, 0);
            this.tableLayoutPanel3.Controls.Add(this.bt_close, 5, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // btn_getdata
            // 
            resources.ApplyResources(this.btn_getdata, "btn_getdata");
            this.btn_getdata.Image = global::VELTEVIK.DataConversion.Properties.Resources.export22;
            this.btn_getdata.Name = "btn_getdata";
            this.btn_getdata.UseVisualStyleBackColor = true;
            this.btn_getdata.Click += new System.EventHandler(this.btn_getdata_Click);
            // 
            // bt_start
            // 
            resources.ApplyResources(this.bt_start, "bt_start");
            this.bt_start.Image = global::VELTEVIK.DataConversion.Properties.Resources.start22;
            this.bt_start.Name = "bt_start";
            this.bt_start.UseVisualStyleBackColor = true;
            this.bt_start.Click += new System.EventHandler(this.bt_start_Click);
            // 
            // bt_step
            // 
            resources.ApplyResources(this.bt_step, "bt_step");
            this.bt_step.Image = global::VELTEVIK.DataConversion.Properties.Resources.cont22;
            this.bt_step.Name = "bt_step";
            this.bt_step.UseVisualStyleBackColor = true;
            this.bt_step.Click += new System.EventHandler(this.bt_step_Click);
            // 
            // bt_reset
            // 
            resources.ApplyResources(this.bt_reset, "bt_reset");
            this.bt_reset.Image = global::VELTEVIK.DataConversion.Properties.Resources.back22;
            this.bt_reset.Name = "bt_reset";
            this.bt_reset.UseVisualStyleBackColor = true;
            this.bt_reset.Click += new System.EventHandler(this.bt_reset_Click);
            // 
            // bt_close
            // 
            resources.ApplyResources(this.bt_close, "bt_close");
            this.bt_close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_close.Image = global::VELTEVIK.DataConversion.Properties.Resources.cancel22;
            this.bt_close.Name = "bt_close";
            this.bt_close.UseVisualStyleBackColor = true;
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RunProgressBar});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // RunProgressBar
            // 
            resources.ApplyResources(this.RunProgressBar, "RunProgressBar");
            this.RunProgressBar.Name = "RunProgressBar";
            this.RunProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // DryRunForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DryRunForm";
            this.Load += new System.EventHandler(this.DryRunForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Button bt_start;
        private System.Windows.Forms.Button bt_step;
        private System.Windows.Forms.Button bt_reset;
        private System.Windows.Forms.Button bt_close;
        private System.Windows.Forms.ListView lv_inputs;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ListView lv_outputs;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Label lb_currentStep;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.Button btn_getdata;
        private System.Windows.Forms.ToolStripProgressBar RunProgressBar;
    }
}
