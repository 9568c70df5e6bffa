namespace VELTEVIK.Common.Controls
{
    partial class DefaultProcessConversionControl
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
            this.taskControl3 = new VELTEVIK.DataConversion.Controls.TaskControl();
            this.SuspendLayout();
            // 
            // taskControl3
            // 
            this.taskControl3.ChangesExists = false;
            this.taskControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskControl3.Location = new System.Drawing.Point(0, 0);
            this.taskControl3.Name = "taskControl3";
            this.taskControl3.Size = new System.Drawing.Size(500, 500);
            this.taskControl3.TabIndex = 0;
            this.taskControl3.Error += new VELTEVIK.DataConversion.Controls.TaskControl.ErrorHandler(this.taskControl3_Error);
            this.taskControl3.Save += new VELTEVIK.DataConversion.Controls.TaskControl.SaveHandler(this.taskControl3_Save);
            // 
            // DefaultProcessConversionControl
            // 
            this.Controls.Add(this.taskControl3);
            this.MinimumSize = new System.Drawing.Size(500, 500);
            this.Name = "DefaultProcessConversionControl";
            this.Size = new System.Drawing.Size(500, 500);
            this.ResumeLayout(false);
        }

        #endregion

        private VELTEVIK.DataConversion.Controls.TaskControl taskControl3;
    }
}
