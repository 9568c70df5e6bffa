namespace  VELTEVIK.Common.Controls
{
    using Hik.Communication.ScsServices.Client;
    using VELTEVIK.ClientServer.Interfaces;
    using System.ComponentModel;
    using System.Windows.Forms;
    using VELTEVIK.Types;
    using VELTEVIK.Types.Delegates;
    using VELTEVIK.Types.Interfaces;
    using System.Drawing;

    /// <summary>
    /// Default property grid control.
    /// </summary>
    /// <typeparam name="T">The configurable type edited by the control.</typeparam>
    public class DefaultPropertyControl<T> : UserControl, IVeltevikConfigControl<T> where T : class, IVeltevikConfigurable<T>
    {
        /// <summary>
        /// The display name for the control.
        /// </summary>
        private string _DisplayName = GlobalLocalizedStrings.Localize("CAPT_Settings");
        /// <summary>
        /// The display name for the control.
        /// </summary>
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }
        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="selectedObject">The object shown in the property grid.</param>
        public DefaultPropertyControl(object selectedObject)
        {
            InitializeComponent();
            // The grid accepts any object, but SelectedObject casts it to T, so anything that is
            // not a T throws InvalidCastException on the first edit.
            propertyGrid1.SelectedObject = selectedObject;
            propertyGrid1.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid1_PropertyValueChanged);
        }

        /// <summary>
        /// Change the HasChanged property on value change.
        /// </summary>
        void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Compares the new and old values as object references, so an edit that yields a
            // different object is treated as a change, even when it holds an equal value.
            if (e.ChangedItem.Value != e.OldValue)
            {
                this.SelectedObject.HasChanged = true;  
                 // HasChanged is already set before listeners run, so they see the object marked
                 // as changed. They receive the grid's property name and the new value.
                 if(ValueChanged!=null) ValueChanged(e.ChangedItem.PropertyDescriptor.Name, e.ChangedItem.Value);
            }
        }
        /// <summary>
        /// Get or set the selected object.
        /// </summary>
        public T SelectedObject
        {
            // Reads the grid's current object on each call, so it reflects a replacement made
            // through either setter.
            get { return (T)this.propertyGrid1.SelectedObject; }
            set { this.propertyGrid1.SelectedObject = value; }
        }
        /// <summary>
        /// Get or set the SCS service client for server operations.
        /// </summary>
        public IScsServiceClient<IGarriVio> ServiceClient
        {
            get;
            set;
        }
        /// <summary>
        /// Override for Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The base class also disposes child controls, including the grid.
            base.Dispose(disposing);
        }
        /// <summary>
        /// The method property changed event to notify the parent.
        /// </summary>
        public event VoidDelegate<string,object> ValueChanged;
        /// <summary>
        /// Status changed event.
        /// </summary>
        public event VoidDelegate<bool, string> StatusChanged;

        /// <summary>
        /// Initialize visual components.
        /// </summary>
        private void InitializeComponent()
        {
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            //
            //propertyGrid1
            //
            this.propertyGrid1.Dock = DockStyle.Fill;
            this.propertyGrid1.Location = new Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new Size(640, 480);
            this.propertyGrid1.TabIndex = 0;
            //
            //DefaultPropertyControl
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(propertyGrid1);
            this.MinimumSize = new Size(640, 480);
            this.Name = "DefaultPropertyControl";
            this.Size = new Size(640, 480);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// The initialization method before opening.
        /// </summary>
        public VoidDelegate BeforeOpen
        {
            get;
            set;
        }
        /// <summary>
        /// The initialization method before saving.
        /// </summary>
        public VoidDelegate BeforeSave
        {
            get;
            set;
        }


        private PropertyGrid propertyGrid1;
        /// <summary>
        /// The components container.
        /// </summary>
        private IContainer components;
    }
}
