namespace VELTEVIK.DataConversion.Controls
{
    partial class TaskControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.menu_task = new System.Windows.Forms.MenuStrip();
            this.menu_new = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_mapping = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_merge = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_encoding = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_fromoadate = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_parameter = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_case = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_trim = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_phone = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_parsing = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_rtf = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_regex = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_replace = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_pattern = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_copy = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_fielddecision = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_splitname = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_getdata = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_captioncode = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_new_csscript = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_save = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_dryrun = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.btn_stepup = new System.Windows.Forms.Button();
            this.btn_stepdown = new System.Windows.Forms.Button();
            this.lv_steps = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.label1 = new System.Windows.Forms.Label();
            this.PlaceHolder = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.menu_task.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel2);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.PlaceHolder);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.menu_task, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.lv_steps, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // menu_task
            // 
            resources.ApplyResources(this.menu_task, "menu_task");
            this.menu_task.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_new,
            this.menu_save,
            this.menu_delete,
            this.toolStripMenuItem7,
            this.menu_dryrun});
            this.menu_task.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.menu_task.Name = "menu_task";
            // 
            // menu_new
            // 
            resources.ApplyResources(this.menu_new, "menu_new");
            this.menu_new.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_new_mapping,
            this.menu_new_merge,
            this.menu_new_encoding,
            this.menu_new_fromoadate,
            this.menu_new_parameter,
            this.menu_new_case,
            this.menu_new_trim,
            this.menu_new_phone,
            this.menu_new_parsing,
            this.menu_new_rtf,
            this.menu_new_regex,
            this.menu_new_replace,
            this.menu_new_pattern,
            this.menu_new_copy,
            this.menu_new_fielddecision,
            this.menu_new_splitname,
            this.menu_new_getdata,
            this.menu_new_captioncode,
            this.menu_new_csscript});
            this.menu_new.Image = global::VELTEVIK.DataConversion.Properties.Resources.add1_22;
            this.menu_new.Name = "menu_new";
            this.menu_new.Padding = new System.Windows.Forms.Padding(5);
            // 
            // menu_new_mapping
            // 
            resources.ApplyResources(this.menu_new_mapping, "menu_new_mapping");
            this.menu_new_mapping.Name = "menu_new_mapping";
            this.menu_new_mapping.Click += new System.EventHandler(this.menu_new_mapping_Click);
            // 
            // menu_new_merge
            // 
            resources.ApplyResources(this.menu_new_merge, "menu_new_merge");
            this.menu_new_merge.Name = "menu_new_merge";
            this.menu_new_merge.Click += new System.EventHandler(this.menu_new_merge_Click);
            // 
            // menu_new_encoding
            // 
            resources.ApplyResources(this.menu_new_encoding, "menu_new_encoding");
            this.menu_new_encoding.Name = "menu_new_encoding";
            this.menu_new_encoding.Click += new System.EventHandler(this.menu_new_encoding_Click);
            // 
            // menu_new_fromoadate
            // 
            resources.ApplyResources(this.menu_new_fromoadate, "menu_new_fromoadate");
            this.menu_new_fromoadate.Name = "menu_new_fromoadate";
            this.menu_new_fromoadate.Click += new System.EventHandler(this.menu_new_fromoadate_Click);
            // 
            // menu_new_parameter
            // 
            resources.ApplyResources(this.menu_new_parameter, "menu_new_parameter");
            this.menu_new_parameter.Name = "menu_new_parameter";
            this.menu_new_parameter.Click += new System.EventHandler(this.menu_new_parameter_Click);
            // 
            // menu_new_case
            // 
            resources.ApplyResources(this.menu_new_case, "menu_new_case");
            this.menu_new_case.Name = "menu_new_case";
            this.menu_new_case.Click += new System.EventHandler(this.menu_new_case_Click);
            // 
            // menu_new_trim
            // 
            resources.ApplyResources(this.menu_new_trim, "menu_new_trim");
            this.menu_new_trim.Name = "menu_new_trim";
            this.menu_new_trim.Click += new System.EventHandler(this.menu_new_trim_Click);
            // 
            // menu_new_phone
            // 
            resources.ApplyResources(this.menu_new_phone, "menu_new_phone");
            this.menu_new_phone.Name = "menu_new_phone";
            this.menu_new_phone.Click += new System.EventHandler(this.menu_new_phone_Click);
            // 
            // menu_new_parsing
            // 
            resources.ApplyResources(this.menu_new_parsing, "menu_new_parsing");
            this.menu_new_parsing.Name = "menu_new_parsing";
            this.menu_new_parsing.Click += new System.EventHandler(this.menu_new_parsing_Click);
            // 
            // menu_new_rtf
            // 
            resources.ApplyResources(this.menu_new_rtf, "menu_new_rtf");
            this.menu_new_rtf.Name = "menu_new_rtf";
            this.menu_new_rtf.Click += new System.EventHandler(this.menu_new_rtf_Click);
            // 
            // menu_new_regex
            // 
            resources.ApplyResources(this.menu_new_regex, "menu_new_regex");
            this.menu_new_regex.Name = "menu_new_regex";
            this.menu_new_regex.Click += new System.EventHandler(this.menu_new_regex_Click);
            // 
            // menu_new_replace
            // 
            resources.ApplyResources(this.menu_new_replace, "menu_new_replace");
            this.menu_new_replace.Name = "menu_new_replace";
            this.menu_new_replace.Click += new System.EventHandler(this.menu_new_replace_Click);
            // 
            // menu_new_pattern
            // 
            resources.ApplyResources(this.menu_new_pattern, "menu_new_pattern");
            this.menu_new_pattern.Name = "menu_new_pattern";
            this.menu_new_pattern.Click += new System.EventHandler(this.menu_new_pattern_Click);
            // 
            // menu_new_copy
            // 
            resources.ApplyResources(this.menu_new_copy, "menu_new_copy");
            this.menu_new_copy.Name = "menu_new_copy";
            this.menu_new_copy.Click += new System.EventHandler(this.toolStripMenuItem23_Click);
            // 
            // menu_new_fielddecision
            // 
            resources.ApplyResources(this.menu_new_fielddecision, "menu_new_fielddecision");
            this.menu_new_fielddecision.Name = "menu_new_fielddecision";
            this.menu_new_fielddecision.Click += new System.EventHandler(this.menu_new_fielddecision_Click);
            // 
            // menu_new_splitname
            // 
            resources.ApplyResources(this.menu_new_splitname, "menu_new_splitname");
            this.menu_new_splitname.Name = "menu_new_splitname";
            this.menu_new_splitname.Click += new System.EventHandler(this.menu_new_splitname_Click);
            // 
            // menu_new_getdata
            // 
            resources.ApplyResources(this.menu_new_getdata, "menu_new_getdata");
            this.menu_new_getdata.Name = "menu_new_getdata";
            this.menu_new_getdata.Click += new System.EventHandler(this.menu_new_getdata_Click);
            // 
            // menu_new_captioncode
            // 
            resources.ApplyResources(this.menu_new_captioncode, "menu_new_captioncode");
            this.menu_new_captioncode.Name = "menu_new_captioncode";
            this.menu_new_captioncode.Click += new System.EventHandler(this.menu_new_captioncode_Click);
            // 
            // menu_new_csscript
            // 
            resources.ApplyResources(this.menu_new_csscript, "menu_new_csscript");
            this.menu_new_csscript.Name = "menu_new_csscript";
            this.menu_new_csscript.Click += new System.EventHandler(this.menu_new_csscript_Click);
            // 
            // menu_save
            // 
            resources.ApplyResources(this.menu_save, "menu_save");
            this.menu_save.Image = global::VELTEVIK.DataConversion.Properties.Resources.save22;
            this.menu_save.Name = "menu_save";
            this.menu_save.Padding = new System.Windows.Forms.Padding(5);
            this.menu_save.Click += new System.EventHandler(this.menu_save_Click);
            // 
            // menu_delete
            // 
            resources.ApplyResources(this.menu_delete, "menu_delete");
            this.menu_delete.Image = global::VELTEVIK.DataConversion.Properties.Resources.delete22;
            this.menu_delete.Name = "menu_delete";
            this.menu_delete.Padding = new System.Windows.Forms.Padding(5);
            this.menu_delete.Click += new System.EventHandler(this.menu_delete_Click);
            // 
            // toolStripMenuItem7
            // 
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            // 
            // menu_dryrun
            // 
            resources.ApplyResources(this.menu_dryrun, "menu_dryrun");
            this.menu_dryrun.Image = global::VELTEVIK.DataConversion.Properties.Resources.cont22;
            this.menu_dryrun.Name = "menu_dryrun";
            this.menu_dryrun.Padding = new System.Windows.Forms.Padding(5);
            this.menu_dryrun.Click += new System.EventHandler(this.menu_dryrun_Click);
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.btn_stepup, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btn_stepdown, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // btn_stepup
            // 
            resources.ApplyResources(this.btn_stepup, "btn_stepup");
            this.btn_stepup.Image = global::VELTEVIK.DataConversion.Properties.Resources.up22;
            this.btn_stepup.Name = "btn_stepup";
            this.btn_stepup.UseVisualStyleBackColor = true;
            this.btn_stepup.Click += new System.EventHandler(this.btn_stepup_Click);
            // 
            // btn_stepdown
            // 
            resources.ApplyResources(this.btn_stepdown, "btn_stepdown");
            this.btn_stepdown.Image = global::VELTEVIK.DataConversion.Properties.Resources.down22;
            this.btn_stepdown.Name = "btn_stepdown";
            this.btn_stepdown.UseVisualStyleBackColor = true;
            this.btn_stepdown.Click += new System.EventHandler(this.btn_stepdown_Click);
            // 
            // lv_steps
            // 
            resources.ApplyResources(this.lv_steps, "lv_steps");
            this.lv_steps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lv_steps.FullRowSelect = true;
            this.lv_steps.GridLines = true;
            this.lv_steps.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_steps.HideSelection = false;
            this.lv_steps.MultiSelect = false;
            this.lv_steps.Name = "lv_steps";
            this.lv_steps.UseCompatibleStateImageBehavior = false;
            this.lv_steps.View = System.Windows.Forms.View.Details;
            this.lv_steps.DoubleClick += new System.EventHandler(this.lv_steps_DoubleClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PlaceHolder
            // 
            resources.ApplyResources(this.PlaceHolder, "PlaceHolder");
            this.PlaceHolder.Name = "PlaceHolder";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.splitContainer1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // TaskControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "TaskControl";
            this.Load += new System.EventHandler(this.TaskControl_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.menu_task.ResumeLayout(false);
            this.menu_task.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lv_steps;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Button btn_stepup;
        private System.Windows.Forms.Button btn_stepdown;
        private System.Windows.Forms.MenuStrip menu_task;
        private System.Windows.Forms.ToolStripMenuItem menu_new;
        private System.Windows.Forms.ToolStripMenuItem menu_save;
        private System.Windows.Forms.ToolStripMenuItem menu_delete;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem menu_dryrun;
        private System.Windows.Forms.ToolStripMenuItem menu_new_mapping;
        private System.Windows.Forms.ToolStripMenuItem menu_new_case;
        private System.Windows.Forms.ToolStripMenuItem menu_new_trim;
        private System.Windows.Forms.ToolStripMenuItem menu_new_regex;
        private System.Windows.Forms.ToolStripMenuItem menu_new_phone;
        private System.Windows.Forms.ToolStripMenuItem menu_new_merge;
        private System.Windows.Forms.ToolStripMenuItem menu_new_replace;
        private System.Windows.Forms.ToolStripMenuItem menu_new_pattern;
        private System.Windows.Forms.ToolStripMenuItem menu_new_rtf;
        private System.Windows.Forms.ToolStripMenuItem menu_new_encoding;
        private System.Windows.Forms.ToolStripMenuItem menu_new_parsing;
        private System.Windows.Forms.ToolStripMenuItem menu_new_fromoadate;
        private System.Windows.Forms.ToolStripMenuItem menu_new_parameter;
        private System.Windows.Forms.ToolStripMenuItem menu_new_copy;
        private System.Windows.Forms.Panel PlaceHolder;
        private System.Windows.Forms.ToolStripMenuItem menu_new_fielddecision;
        private System.Windows.Forms.ToolStripMenuItem menu_new_splitname;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripMenuItem menu_new_getdata;
        private System.Windows.Forms.ToolStripMenuItem menu_new_captioncode;
        private System.Windows.Forms.ToolStripMenuItem menu_new_csscript;
    }
}
