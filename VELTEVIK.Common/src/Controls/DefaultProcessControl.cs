/*
 * Shows a process object in a property grid that fills the control and reports edits. The
 * constructor binds the grid to the given object and subscribes to the grid's change event, and
 * each accepted change marks the object as changed and is passed on to ValueChanged listeners.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
    public partial class DefaultProcessControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        #region Members

        #endregion Members

        #region Properties

        #region IVeltevikConfigControl Members

        public string DisplayName
        {
            get { return GlobalLocalizedStrings.Localize("CAPT_Common"); }
        }

        public event VoidDelegate<string, object> ValueChanged;

        public event VoidDelegate<bool, string> StatusChanged;


        public ProcessBase SelectedObject { get; set; }

        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }

        public VoidDelegate BeforeOpen { get; set; }

        public VoidDelegate BeforeSave { get; set; }


        #endregion IVeltevikConfigControl Members

        #endregion Properties

        #region Constructors

        public DefaultProcessControl(ProcessBase selectedObject)
        {
            InitializeComponent();

            // SelectedObject is stored before the grid is bound, so the handler below already has
            // the object to flag when the first edit arrives.
            SelectedObject = selectedObject;
            ProcessProperties.SelectedObject = SelectedObject;
            ProcessProperties.PropertyValueChanged += ProcessProperties_PropertyValueChanged;
        }




        private void ProcessProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // The object is flagged and the change forwarded only when the new value is not the
            // old one; listeners get the property descriptor's name and the new value.
            if (e.ChangedItem.Value != e.OldValue)
            {
                SelectedObject.HasChanged = true;
                if (ValueChanged != null)
                    ValueChanged(e.ChangedItem.PropertyDescriptor.Name, e.ChangedItem.Value);
            }
        }

        #endregion Constructors
    }
}
