/*
 * Hosts a task editor for a multi-child process's child conversion steps and keeps those steps in
 * sync with it. The constructor casts the given process to MultiChildBase and calls LoadParams.
 * LoadParams points the editor at the matching source schema object and at a converter carrying
 * the process's steps, source and target. When the editor raises Save, OnSave copies the
 * converter's steps back onto the process, then raises ValueChanged and this control's own Save.
 * Editor errors are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.DataConversion;
using VELTEVIK.Types;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;

namespace VELTEVIK.Common.Controls
{
    public partial class ChildConversionControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        public delegate void SaveHandler();
        public event SaveHandler Save;

        public string DisplayName
        {
            get { return GlobalLocalizedStrings.Localize("CAPT_TransformationPosition"); }
        }

        public ProcessBase SelectedObject { get; set; }
        public MultiChildBase SelectedChildObject { get; set; }

        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }

        public VELTEVIK.Types.Delegates.VoidDelegate BeforeOpen { get; set; }
        public VELTEVIK.Types.Delegates.VoidDelegate BeforeSave { get; set; }



        public event VELTEVIK.Types.Delegates.VoidDelegate<string, object> ValueChanged;
        public event VELTEVIK.Types.Delegates.VoidDelegate<bool, string> StatusChanged;

        public ChildConversionControl(ProcessBase selectedObject)
        {
            InitializeComponent();
            // The cast throws InvalidCastException when the process is not a MultiChildBase; only
            // SelectedChildObject is filled here, and SelectedObject is left unset.
            this.SelectedChildObject = (MultiChildBase)selectedObject;

            LoadParams();
        }

        public void OnSave()
        {
            // Steps are read back from the converter, so edits made in the editor reach the
            // process only through this call.
            SelectedChildObject.ChildConversionSteps = taskControl1.Converter.Steps;
            if (ValueChanged != null)
            {
                // The property name is passed as a string key so listeners can tell which value
                // changed.
                ValueChanged("ChildConversionSteps", SelectedChildObject.ChildConversionSteps);
            }
            if (Save != null)
            {
                Save();
            }
        }

        public void LoadParams()
        {
            string SourceObjectName = SelectedChildObject.SourceObject;
            if (!string.IsNullOrEmpty(SourceObjectName) && SelectedChildObject.Source != null
                && SelectedChildObject.Source.SchemaObjects != null)
            {
                // The name match ignores case; when nothing matches, the editor gets no source
                // schema or input columns, but the converter below is still loaded.
                VeltevikSchemaObject sourceObject = SelectedChildObject.Source.SchemaObjects.Find(
                    item => item.Name.ToLower() == SourceObjectName.ToLower());
                if (sourceObject != null)
                {
                    // The original object goes to SourceSchema, while the input columns are built
                    // from a copy whose column list has been emptied.
                    VeltevikSchemaObject copiedSourceObject = sourceObject.Copy();
                    copiedSourceObject.Columns = new List<VeltevikSchemaColumn>();

                    this.taskControl1.SourceSchema = sourceObject;
                    this.taskControl1.InputColumns = VeltevikUtils.GetAllObjectColumns(copiedSourceObject);
                }
            }
            // An existing converter is reused, so repeated LoadParams calls replace its steps,
            // source and target rather than creating a new one.
            if (this.taskControl1.Converter == null)
            {
                this.taskControl1.Converter = new VeltevikDataConverter();
            }
            this.taskControl1.Converter.Steps = SelectedChildObject.ChildConversionSteps;
            this.taskControl1.Converter.Source = SelectedChildObject.Source;
            this.taskControl1.Converter.Target = SelectedChildObject.Target;
            this.taskControl1.LoadTask();
        }

        private void taskControl1_Error(Exception Exc)
        {
            MessageBox.Show(VeltevikUtils.FormatException(Exc), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void taskControl1_Save()
        {
            OnSave();
        }
    }
}
