namespace VELTEVIK.Common.Controls
{
    partial class ChildConversionControl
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

        private void InitializeComponent()
        {
            this.taskControl1 = new VELTEVIK.DataConversion.Controls.TaskControl();
            this.SuspendLayout();
            // 
            // taskControl1
            // 
            this.taskControl1.ChangesExists = false;
            this.taskControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskControl1.Location = new System.Drawing.Point(0, 0);
            this.taskControl1.Name = "taskControl1";
            this.taskControl1.Size = new System.Drawing.Size(500, 500);
            this.taskControl1.TabIndex = 0;
            this.taskControl1.Error += new VELTEVIK.DataConversion.Controls.TaskControl.ErrorHandler(this.taskControl1_Error);
            this.taskControl1.Save += new VELTEVIK.DataConversion.Controls.TaskControl.SaveHandler(this.taskControl1_Save);
            // 
            // ChildConversionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.taskControl1);
            this.MinimumSize = new System.Drawing.Size(500, 500);
            this.Name = "ChildConversionControl";
            this.Size = new System.Drawing.Size(500, 500);
            this.ResumeLayout(false);
        }

        private VELTEVIK.DataConversion.Controls.TaskControl taskControl1;
    }
}
