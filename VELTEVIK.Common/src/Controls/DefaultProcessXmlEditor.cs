/*
 * Lets a user edit a process object as raw XML. Assigning the process serializes it into a new
 * text document and a new editor, which replace whatever was in MainPanel. Apply parses the text
 * back with the same set of extra types and keeps the current Source and Target. It then copies
 * the result into the selected object and raises ValueChanged. Text edits change nothing until
 * Apply succeeds, and parse or copy errors are shown in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.ClientServer.Interfaces;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.DataConversion;
using DLTextEditor;

namespace VELTEVIK.Common.Controls
{
    /// <summary>
    /// XML text editor for a process.
    /// </summary>
    public class DefaultProcessXmlEditor : UserControl, IVeltevikConfigControl<ProcessBase>
    {
        ProcessBase _SelectedObject;

        TextAreaControl XmlEditor;
        DLTextEditor.Document.DefaultDocumentAggregator XmlDocument;

        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private Button btnApply;
        private Panel MainPanel;

        public string DisplayName
        {
            get
            {
                return GlobalLocalizedStrings.Localize("CAPT_Experts");
            }
        }
        public ProcessBase SelectedObject
        {
            // The setter goes through SetProcess, so each assignment rebuilds the document and the
            // editor.
            get{return _SelectedObject;}
            set
            {
                SetProcess(value);
            }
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

        public DefaultProcessXmlEditor()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Chains to the parameterless constructor so that MainPanel exists before SetProcess adds
        /// the editor to it.
        /// </summary>
        public DefaultProcessXmlEditor(ProcessBase selectedObject):this()
        {
            SetProcess(selectedObject);
        }


        private void SetProcess(ProcessBase selectedObject)
        {
            _SelectedObject = selectedObject;
            Type[] extraTypes = ExtraTypes();
            // A fresh document is made on each call, so the change handler is attached to the new
            // document.
            XmlDocument = new DLTextEditor.Document.DefaultDocumentAggregator();
            XmlDocument.DocumentChanged += my_DocumentChanged;
            XmlDocument.TextContent = VeltevikUtils.SerializeIntoXml<ProcessBase>(_SelectedObject, extraTypes);
            XmlEditor = new TextAreaControl(XmlDocument);
            XmlEditor.Dock = DockStyle.Fill;
            this.MainPanel.Controls.Clear();
            this.MainPanel.Controls.Add(XmlEditor);

        }
        /// <summary>
        /// The types the process XML may hold, for writing and reading it alike.
        /// </summary>
        private static Type[] ExtraTypes()
        {
            // GetType is taken from each registered instance, so the runtime types of those
            // instances are what the serializer learns.
            var connections = VeltevikGlobalConfig.Instance.ConnectionTypes;
            var processes = VeltevikGlobalConfig.Instance.ProcessTypes;
            var operations = VeltevikGlobalConfig.Instance.OperationTypes;

            // The array is laid out as connections, then operations, then processes, then two
            // fixed types. For 2 connections, 4 operations and 3 processes the length is 11:
            // connections at 0–1, operations at 2–5, processes at 6–8, ProcessChoice at 9 and
            // ServerChoice at 10.
            Type[] extraTypes = new Type[connections.Count + processes.Count+operations.Count+2];
            for(int i = 0; i < connections.Count;i++)
                extraTypes[i] = connections[i].GetType();
            for(int i = 0; i < operations.Count;i++)
                extraTypes[i+connections.Count] = operations[i].GetType();
            for(int i = 0; i < processes.Count;i++)
                extraTypes[i+connections.Count+operations.Count] = processes[i].GetType();

            extraTypes[extraTypes.Length-2] = typeof(VELTEVIK.Types.PropertyGridEditors.ProcessChoice);
            extraTypes[extraTypes.Length-1] = typeof(VELTEVIK.Types.PropertyGridEditors.ServerChoice);
            return extraTypes;
        }

        void my_DocumentChanged(object sender, DLTextEditor.Document.DocumentAggregatorEventArgs e)
        {
        }
        void btnApply_Click(object sender, EventArgs e)
        {
            // Built the same way as in SetProcess, so any type that could be written can also be
            // read back.
            Type[] extraTypes = ExtraTypes();
            try
            {
                var process = VeltevikUtils.DeserializeFromXml<ProcessBase>(this.XmlDocument.TextContent, extraTypes);
                // Source and Target come from the live object rather than the XML, and they are
                // set before SynchObjects so they are carried into the sync.
                process.Source = SelectedObject.Source;
                process.Target = SelectedObject.Target;
                VeltevikUtils.SynchObjects(process, SelectedObject);
                // The value passed is the document aggregator, not the parsed process.
                if(ValueChanged != null) ValueChanged("XmlDocument", XmlDocument);
            }
            catch(Exception ex)
            {
                // Exceptions from parsing or syncing land here, so ValueChanged is not raised.
                System.Windows.Forms.MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"),System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultProcessXmlEditor));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnApply = new System.Windows.Forms.Button();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.btnApply);
            this.panel2.Name = "panel2";
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // MainPanel
            // 
            resources.ApplyResources(this.MainPanel, "MainPanel");
            this.MainPanel.Name = "MainPanel";
            // 
            // DefaultProcessXmlEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.panel1);
            this.Name = "DefaultProcessXmlEditor";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
