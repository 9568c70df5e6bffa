/*
 * Shows a connection object in a property grid and reports each edit back to the host. When a grid
 * value differs from its old one, the object is marked as changed and ValueChanged is raised with
 * the property name and its new value. A checkbox copies its state into the object's
 * ForceSchemaRefresh flag. If the edited property carries the RequiresSchemaRefresh attribute, the
 * checkbox is checked and then locked.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.ClientServer.Interfaces;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
    /// <summary>
    /// Property grid editor for a connection.
    /// </summary>
    public  class DefaultConnectionControl : UserControl, IVeltevikConfigControl<ConnectionBase>
    {
        private IContainer components;
        private Panel panel1;
        private System.Windows.Forms.PropertyGrid ConnectionProperties;
        private System.Windows.Forms.CheckBox cbForceSchemaRefresh;
        public string DisplayName
        {
            get
            {
                return GlobalLocalizedStrings.Localize("MENU_Properties");
            }
        }
        public ConnectionBase SelectedObject
        {
            get;
            set;
        }
        public IScsServiceClient<IGarriVio> ServiceClient
        {
            get;
            set;
        }
        public VoidDelegate BeforeOpen {get;set;}
        public VoidDelegate BeforeSave {get;set;}

        public event VoidDelegate<string,object> ValueChanged;
        public event VoidDelegate<bool,string> StatusChanged;



        /// <summary>
        /// InitializeComponent must run first, because it creates the grid and the checkbox that
        /// the next lines bind to and hook. The grid is bound only here, so a later assignment to
        /// SelectedObject does not change what the grid shows.
        /// </summary>
        public DefaultConnectionControl(ConnectionBase selectedObject)
        {
            InitializeComponent();
            this.SelectedObject = selectedObject;
            ConnectionProperties.SelectedObject = SelectedObject;
            ConnectionProperties.PropertyValueChanged += ConnectionProperties_PropertyValueChanged;
			// Unchecking sets the flag back to false, but only while the checkbox is still
			// enabled.
			cbForceSchemaRefresh.CheckedChanged += delegate {
				SelectedObject.ForceSchemaRefresh = cbForceSchemaRefresh.Checked;
			};
        }

        private void ConnectionProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // On object values, != compares references, not Equals.
            if(e.ChangedItem.Value != e.OldValue)
            {
                SelectedObject.HasChanged = true;
                // The null check lets the grid be edited with no subscribers attached.
                if (ValueChanged != null) ValueChanged (e.ChangedItem.PropertyDescriptor.Name, e.ChangedItem.Value);
                // The attribute collection indexer gives null when the property lacks the
                // attribute.
                if (e.ChangedItem.PropertyDescriptor.Attributes[typeof(RequiresSchemaRefresh)] != null)
                {
                    // Checking the box fires the CheckedChanged handler hooked in the constructor,
                    // which sets ForceSchemaRefresh to true. Disabling it means the user cannot
                    // clear the flag again, and nothing in this control re-enables it.
                    cbForceSchemaRefresh.Checked = true;
                    cbForceSchemaRefresh.Enabled = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultConnectionControl));
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbForceSchemaRefresh = new System.Windows.Forms.CheckBox();
            this.ConnectionProperties = new System.Windows.Forms.PropertyGrid();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.cbForceSchemaRefresh);
            this.panel1.Name = "panel1";
            // 
            // cbForceSchemaRefresh
            // 
            resources.ApplyResources(this.cbForceSchemaRefresh, "cbForceSchemaRefresh");
            this.cbForceSchemaRefresh.Name = "cbForceSchemaRefresh";
            this.cbForceSchemaRefresh.UseVisualStyleBackColor = true;
            // 
            // ConnectionProperties
            // 
            resources.ApplyResources(this.ConnectionProperties, "ConnectionProperties");
            this.ConnectionProperties.LineColor = System.Drawing.SystemColors.ControlDark;
            this.ConnectionProperties.Name = "ConnectionProperties";
            // 
            // DefaultConnectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ConnectionProperties);
            this.Controls.Add(this.panel1);
            this.Name = "DefaultConnectionControl";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
