/*
 * Hosts a conversion task editor for a process and keeps the process's conversion steps in step
 * with it. The constructor stores the process and calls LoadParams. LoadParams points the editor
 * at the process's source schema object, makes sure a converter exists, and gives it the stored
 * steps, source and target before loading the task. When the editor raises its own Save, OnSave
 * copies the converter's steps back onto the process, reports them through ValueChanged and then
 * raises this control's Save event. Editor errors are shown in a message box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;
using System.Xml.Serialization;
using DLTextEditor;

namespace VELTEVIK.Common.Controls
{
    public partial class DefaultProcessConversionControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        #region Members

        public delegate void SaveHandler();
        public new event SaveHandler Save;
        #endregion Members

        #region Properties

        #region IVeltevikConfigControl Members

        public string DisplayName
        {
            get { return "Transformation"; }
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

        public DefaultProcessConversionControl(ProcessBase selectedObject)
        {
            InitializeComponent();

            SelectedObject = selectedObject;
            LoadParams();
        }

        #endregion Constructors

        #region Methods

        public void OnSave()
        {
            // ValueChanged is raised only after this assignment, so listeners receive the stored
            // list under the name "ConversionSteps".
            SelectedObject.ConversionSteps = taskControl3.Converter.Steps;
            if (ValueChanged != null)
                ValueChanged("ConversionSteps", SelectedObject.ConversionSteps);

            if (Save != null)
                Save();
        }


        public void LoadParams()
        {
            //set InputColumn
            var SourceObjectName = SelectedObject.SourceObject;
            // With no source object name, no source or no schema list, the lookup is skipped and
            // the editor's schema and input columns stay as they were.
            if (!string.IsNullOrEmpty(SourceObjectName) && SelectedObject.Source != null && SelectedObject.Source.SchemaObjects != null)
            {
                // Names are compared in lower case, so a source object named "Orders" finds a
                // schema entry named "ORDERS".
                var SourceObject = SelectedObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObjectName.ToLower());
                if (SourceObject != null)
                {
                    this.taskControl3.SourceSchema = SourceObject;
                    this.taskControl3.InputColumns = VeltevikUtils.GetAllObjectColumns(SourceObject);
                } 
            }

            // The converter has to exist before its steps, source and target are assigned below.
            if (taskControl3.Converter == null)
            {
                taskControl3.Converter = new DataConversion.VeltevikDataConverter();
            }

            // Unsaved editor changes are offered for saving before the steps are replaced from the
            // process; choosing Cancel drops them.
            if (taskControl3.ChangesExists && MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_SaveTransformationChanges"), GlobalLocalizedStrings.Localize("CONF_SaveChanges"), MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                taskControl3.SaveCurrentStep();
            }

            taskControl3.Converter.Steps = SelectedObject.ConversionSteps;
            taskControl3.Converter.Source = SelectedObject.Source;
            taskControl3.Converter.Target = SelectedObject.Target;
            taskControl3.LoadTask();
        }




        private void taskControl3_Save()
        {
            OnSave();
        }

        private void taskControl3_Error(Exception Exc)
        {
            MessageBox.Show(VeltevikUtils.FormatException(Exc), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion Methods
    }


}
