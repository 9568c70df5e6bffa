/*
 * Shows the data object held by a changed-data viewer as XML text in an embedded text editor.
 * Setting SelectedObject, or passing it to the constructor, runs SetChangedData. That method
 * serializes the object into a new document, wraps the document in a new editor and makes that
 * editor the only child of the main panel. The panel is created in InitializeComponent, so that
 * must run before any object is assigned.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Hik.Communication.ScsServices.Client;
using DLTextEditor;
using DLTextEditor.Document;
using VELTEVIK.Types;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
	public class DefaultChangedDataXmlEditor : UserControl, IVeltevikConfigControl<VeltevikChangedDataViewer>
	{
		private DefaultDocumentAggregator XmlDocument;
        private VeltevikChangedDataViewer _SelectedObject;
		private TextAreaControl XmlEditor;
		private IContainer components;
		private Panel MainPanel;
		
		public string DisplayName => "XML"; 
        /// <summary>
        /// The setter does not just store the value; it goes through SetChangedData, which rebuilds
        /// the editor each time.
        /// </summary>
        public VeltevikChangedDataViewer SelectedObject { get => _SelectedObject; set => SetChangedData(value); }
		public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
		public VELTEVIK.Types.Delegates.VoidDelegate BeforeOpen { get; set; }
        public VELTEVIK.Types.Delegates.VoidDelegate BeforeSave { get; set; }
        public event VELTEVIK.Types.Delegates.VoidDelegate<string, object> ValueChanged;
        public event VELTEVIK.Types.Delegates.VoidDelegate<bool, string> StatusChanged;

        public DefaultChangedDataXmlEditor()
		{			               
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

        /// <summary>
        /// Chaining to the parameterless constructor creates MainPanel before SetChangedData adds
        /// the editor to it.
        /// </summary>
        public DefaultChangedDataXmlEditor(VeltevikChangedDataViewer selectedObject) : this()
        {
            SetChangedData(selectedObject);
        }

        /// <summary>
        /// A null argument fails as soon as ChangedData is read. When DataObject is null, only the
        /// stored viewer changes and the panel keeps any editor it already shows.
        /// </summary>
        private void SetChangedData(VeltevikChangedDataViewer selectedObject)
        {
            _SelectedObject = selectedObject;
            if (_SelectedObject.ChangedData.DataObject != null)
            {
                XmlDocument = new DefaultDocumentAggregator();
                XmlDocument.DocumentChanged += my_DocumentChanged;
                // The data object is always serialized as VeltevikObject, whatever its runtime
                // type.
                XmlDocument.TextContent = VeltevikUtils.SerializeIntoXml<VeltevikObject>(_SelectedObject.ChangedData.DataObject);
                XmlEditor = new TextAreaControl(XmlDocument);
                XmlEditor.Dock = DockStyle.Fill;
                // Clearing the panel first means that replacing the object leaves a single editor
                // in it, not a stack of them.
                MainPanel.Controls.Clear();
                MainPanel.Controls.Add(XmlEditor);
            }
        }

		private void my_DocumentChanged(object sender, DocumentAggregatorEventArgs e)
		{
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
			MainPanel = new Panel();
			SuspendLayout();
			MainPanel.Dock = DockStyle.Fill;
			MainPanel.Location = new Point(0, 0);
			MainPanel.Name = "MainPanel";
			MainPanel.Size = new Size(636, 520);
			MainPanel.TabIndex = 1;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(MainPanel);
			Name = "DefaultLogXmlEditor";
			Size = new Size(636, 520);
			ResumeLayout(false);
		}
	}
}
