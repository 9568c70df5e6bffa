/*
 * Edits the conversion steps of a process through an embedded task control. The constructor builds
 * the task control and then calls LoadParams, which passes the process's source schema, input
 * columns, steps, source and target to it. When the task control raises Save, OnSave writes the
 * edited steps back to the process and notifies listeners. Errors from the task control are shown
 * in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Types;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.DataConversion;
using VELTEVIK.DataConversion.Controls;
using System.Linq.Expressions;
using System.Windows.Forms.Design;

namespace VELTEVIK.Common.Controls
{
    public class MainConversionControl : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        public delegate void SaveHandler();

        private IContainer components;
        private TaskControl taskControl1;
        
        public string DisplayName => GlobalLocalizedStrings.Localize("CAPT_TransformationReceipt");
        public ProcessBase SelectedObject { get; set; }
        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
        public VELTEVIK.Types.Delegates.VoidDelegate BeforeOpen { get; set; }
        public VELTEVIK.Types.Delegates.VoidDelegate BeforeSave { get; set; }
        public event VELTEVIK.Types.Delegates.VoidDelegate<string, object> ValueChanged;
        public event VELTEVIK.Types.Delegates.VoidDelegate<bool, string> StatusChanged;
        public event SaveHandler Save;
        
        /// <summary>
        /// The order matters, because LoadParams writes into the task control that
        /// InitializeComponent creates.
        /// </summary>
        public MainConversionControl(ProcessBase selectedObject)
        {
            InitializeComponent();
            SelectedObject = selectedObject;
            LoadParams();
        }

        /// <summary>
        /// The process is updated before ValueChanged, with the name "ConversionSteps", and Save
        /// are raised, so both sets of listeners see the new steps.
        /// </summary>
        public void OnSave()
        {
            SelectedObject.ConversionSteps = taskControl1.Converter.Steps;
            if (ValueChanged != null)
                ValueChanged("ConversionSteps", SelectedObject.ConversionSteps);
            Save?.Invoke();
        }

        public void LoadParams()
        {
            // Without a source object name, a source, or schema objects, the schema setup is
            // skipped and the task control keeps its earlier schema and columns.
            var SourceObjectName = SelectedObject.SourceObject;
            if (!String.IsNullOrEmpty(SourceObjectName) && SelectedObject.Source != null && SelectedObject.Source.SchemaObjects != null)
            {
                // Both names are lowered before comparing, so "Orders" matches "ORDERS". The first
                // match is used, and if there is no match the schema setup is skipped.
                var obj = SelectedObject.Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObjectName.ToLower());
                if (obj != null)
                {
                    // Input columns come from a copy whose object groups are replaced by an empty
                    // list, while SourceSchema receives the object as it was found.
                    var SourceSchemaObject = obj.Copy();
                    SourceSchemaObject.ObjectGroups = new List<VeltevikSchemaObjectGroup>();
                    taskControl1.SourceSchema = obj;
                    taskControl1.InputColumns = VeltevikUtils.GetAllObjectColumns(SourceSchemaObject);
                }
            }
            // An existing converter is reused, and its steps, source and target are set before
            // LoadTask reads them.
            if (taskControl1.Converter == null)
                taskControl1.Converter = new VeltevikDataConverter();
            taskControl1.Converter.Steps = SelectedObject.ConversionSteps;
            taskControl1.Converter.Source = SelectedObject.Source;
            taskControl1.Converter.Target = SelectedObject.Target;
            taskControl1.LoadTask();
        }
        
        private void taskControl1_Save()
        {
            OnSave();
        }        

        private void taskControl1_Error(Exception Exc)
        {
            MessageBox.Show(VeltevikUtils.FormatException(Exc), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            taskControl1 = new TaskControl();
            SuspendLayout();
            taskControl1.ChangesExists = false;
            taskControl1.Dock = DockStyle.Fill;
            taskControl1.Location = new Point(0, 0);
            taskControl1.Name = "taskControl1";
            taskControl1.Size = new Size(500, 500);
            taskControl1.TabIndex = 0;
            taskControl1.Error += taskControl1_Error;
            taskControl1.Save += taskControl1_Save;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(taskControl1);
            MinimumSize = new Size(500, 500);
            Name = "MainConversionControl";
            Size = new Size(500, 500);
            ResumeLayout(false);
        }
    }
}
