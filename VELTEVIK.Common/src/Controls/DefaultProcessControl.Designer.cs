namespace VELTEVIK.Common.Controls
{
    partial class DefaultProcessControl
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
            this.ProcessProperties = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // ProcessProperties
            // 
            this.ProcessProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProcessProperties.Location = new System.Drawing.Point(0, 0);
            this.ProcessProperties.Name = "ProcessProperties";
            this.ProcessProperties.Size = new System.Drawing.Size(640, 480);
            this.ProcessProperties.TabIndex = 1;
            // 
            // DefaultProcessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ProcessProperties);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "DefaultProcessControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PropertyGrid ProcessProperties;
    }
}
