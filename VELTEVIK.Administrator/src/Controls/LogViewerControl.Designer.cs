namespace VELTEVIK.Administrator.Controls
{
    partial class LogViewerControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogViewerControl));
            this.btn_prev = new System.Windows.Forms.Button();
            this.btn_next = new System.Windows.Forms.Button();
            this.panelList = new System.Windows.Forms.Panel();
            this.btn_refresh = new System.Windows.Forms.Button();
            this.lblposition = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.cb_loglevel = new System.Windows.Forms.ComboBox();
            this.tb_search = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_export = new System.Windows.Forms.Button();
            this.cb_pageselect = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_prev
            // 
            resources.ApplyResources(this.btn_prev, "btn_prev");
            this.btn_prev.Image = global::VELTEVIK.Administrator.Properties.Resources.prev22;
            this.btn_prev.Name = "btn_prev";
            this.toolTip1.SetToolTip(this.btn_prev, resources.GetString("btn_prev.ToolTip"));
            this.btn_prev.UseVisualStyleBackColor = true;
            this.btn_prev.Click += new System.EventHandler(this.btn_prev_Click);
            // 
            // btn_next
            // 
            resources.ApplyResources(this.btn_next, "btn_next");
            this.btn_next.Image = global::VELTEVIK.Administrator.Properties.Resources.cont22;
            this.btn_next.Name = "btn_next";
            this.toolTip1.SetToolTip(this.btn_next, resources.GetString("btn_next.ToolTip"));
            this.btn_next.UseVisualStyleBackColor = true;
            this.btn_next.Click += new System.EventHandler(this.btn_next_Click);
            // 
            // panelList
            // 
            resources.ApplyResources(this.panelList, "panelList");
            this.panelList.Name = "panelList";
            this.toolTip1.SetToolTip(this.panelList, resources.GetString("panelList.ToolTip"));
            // 
            // btn_refresh
            // 
            resources.ApplyResources(this.btn_refresh, "btn_refresh");
            this.btn_refresh.Image = global::VELTEVIK.Administrator.Properties.Resources.refresh322;
            this.btn_refresh.Name = "btn_refresh";
            this.toolTip1.SetToolTip(this.btn_refresh, resources.GetString("btn_refresh.ToolTip"));
            this.btn_refresh.UseVisualStyleBackColor = true;
            this.btn_refresh.Click += new System.EventHandler(this.btn_refresh_Click);
            // 
            // lblposition
            // 
            resources.ApplyResources(this.lblposition, "lblposition");
            this.lblposition.Name = "lblposition";
            this.toolTip1.SetToolTip(this.lblposition, resources.GetString("lblposition.ToolTip"));
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btn_prev, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btn_next, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.btn_refresh, 8, 0);
            this.tableLayoutPanel2.Controls.Add(this.cb_loglevel, 5, 0);
            this.tableLayoutPanel2.Controls.Add(this.tb_search, 7, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 6, 0);
            this.tableLayoutPanel2.Controls.Add(this.btn_export, 9, 0);
            this.tableLayoutPanel2.Controls.Add(this.cb_pageselect, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblposition, 4, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.toolTip1.SetToolTip(this.tableLayoutPanel2, resources.GetString("tableLayoutPanel2.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.toolTip1.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // cb_loglevel
            // 
            resources.ApplyResources(this.cb_loglevel, "cb_loglevel");
            this.cb_loglevel.FormattingEnabled = true;
            this.cb_loglevel.Items.AddRange(new object[] {
            resources.GetString("cb_loglevel.Items"),
            resources.GetString("cb_loglevel.Items1"),
            resources.GetString("cb_loglevel.Items2"),
            resources.GetString("cb_loglevel.Items3"),
            resources.GetString("cb_loglevel.Items4"),
            resources.GetString("cb_loglevel.Items5")});
            this.cb_loglevel.Name = "cb_loglevel";
            this.toolTip1.SetToolTip(this.cb_loglevel, resources.GetString("cb_loglevel.ToolTip"));
            // 
            // tb_search
            // 
            resources.ApplyResources(this.tb_search, "tb_search");
            this.tb_search.Name = "tb_search";
            this.toolTip1.SetToolTip(this.tb_search, resources.GetString("tb_search.ToolTip"));
            this.tb_search.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tb_search_KeyUp);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.toolTip1.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // btn_export
            // 
            resources.ApplyResources(this.btn_export, "btn_export");
            this.btn_export.Image = global::VELTEVIK.Administrator.Properties.Resources.export22;
            this.btn_export.Name = "btn_export";
            this.toolTip1.SetToolTip(this.btn_export, resources.GetString("btn_export.ToolTip"));
            this.btn_export.UseVisualStyleBackColor = true;
            this.btn_export.Click += new System.EventHandler(this.btn_export_Click);
            // 
            // cb_pageselect
            // 
            resources.ApplyResources(this.cb_pageselect, "cb_pageselect");
            this.cb_pageselect.FormattingEnabled = true;
            this.cb_pageselect.Name = "cb_pageselect";
            this.toolTip1.SetToolTip(this.cb_pageselect, resources.GetString("cb_pageselect.ToolTip"));
            this.cb_pageselect.SelectedIndexChanged += new System.EventHandler(this.cb_pageselect_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panelList, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.toolTip1.SetToolTip(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.ToolTip"));
            // 
            // LogViewerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LogViewerControl";
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btn_prev;
        private System.Windows.Forms.Button btn_next;
        private System.Windows.Forms.Panel panelList;
        private System.Windows.Forms.Button btn_refresh;
        private System.Windows.Forms.Label lblposition;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox cb_loglevel;
        private System.Windows.Forms.TextBox tb_search;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_export;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cb_pageselect;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
