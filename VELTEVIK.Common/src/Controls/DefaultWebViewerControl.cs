/*
 * Renders the selected object as HTML inside the embedded browser. The closed type T decides two
 * things: which stylesheet is taken from the resources, and which part of the object is serialized
 * to XML. That XML is run through the stylesheet, and the result becomes the browser's document
 * text. All of this happens once, inside the constructor.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using VELTEVIK.Common.Properties;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Common.Controls
{
    public partial class DefaultWebViewerControl<T> : UserControl, IVeltevikConfigControl<T> where T : class, IVeltevikConfigurable<T>
    {
        private string _DisplayName = GlobalLocalizedStrings.Localize("CAPT_Data");
        /// <summary>
        /// A non-null argument that is not a T makes the cast throw InvalidCastException before
        /// anything is rendered.
        /// </summary>
        public DefaultWebViewerControl(object selectedObject)
        {
            InitializeComponent();
            SelectedObject = (T)selectedObject;
            // Rendering runs here, so only the object passed to the constructor is shown.
            // Properties set after construction do not affect the page.
            LoadWebContent();
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }
        public T SelectedObject { get; set; }
        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
        public VoidDelegate BeforeOpen { get; set; }
        public VoidDelegate BeforeSave { get; set; }

        public event VoidDelegate<string, object> ValueChanged;
        public event VoidDelegate<bool, string> StatusChanged;


        //
        // General methods
        //
        private void LoadWebContent()
        {
            try
            {
                // Only the log branch clears this flag, when the log has no operation object. The
                // browser then keeps whatever content it already had.
                bool isElementDefined = true;
                string xmlString = "";

                XslCompiledTransform xslt = new XslCompiledTransform();
                XmlWriterSettings settings = new XmlWriterSettings();
                // Fragment conformance with no declaration lets the transform emit markup without
                // a single XML root, which suits browser document text.
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.CloseOutput = false;
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);

                // These checks are independent. If T matches none of them, nothing is written, the
                // stream stays empty, and loading the stylesheet throws into the catch below.
                if (typeof(T) == typeof(VeltevikIntDataViewer))
                {
                    writer.Write(Resources.VeltevikObject);
                    xmlString = VeltevikUtils.SerializeIntoXml<VeltevikObject>(((VeltevikIntDataViewer)Convert.ChangeType(SelectedObject, typeof(VeltevikIntDataViewer))).IntData.Object);
                }
                if (typeof(T) == typeof(VeltevikChangedDataViewer))
                {
                    writer.Write(Resources.VeltevikObject);
                    xmlString = VeltevikUtils.SerializeIntoXml<VeltevikObject>(((VeltevikChangedDataViewer)Convert.ChangeType(SelectedObject, typeof(VeltevikChangedDataViewer))).ChangedData.DataObject);
                }
                if (typeof(T) == typeof(VeltevikDataMappingViewer))
                {
                    writer.Write(Resources.VeltevikDataMapping);
                    xmlString = VeltevikUtils.SerializeIntoXml<VeltevikDataMapping>(((VeltevikDataMappingViewer)Convert.ChangeType(SelectedObject, typeof(VeltevikDataMappingViewer))).DataMapping);
                }
                if (typeof(T) == typeof(VeltevikLogViewer))
                {
                    VeltevikLogViewer logViewer = (VeltevikLogViewer)Convert.ChangeType(SelectedObject, typeof(VeltevikLogViewer));
                    writer.Write(Resources.VeltevikObject);
                    xmlString = VeltevikUtils.SerializeIntoXml<VeltevikObject>(logViewer.Log.OperationObject);
                    if (logViewer.Log.OperationObject == null) isElementDefined = false;
                }

                // Flushing pushes the buffered stylesheet text into the stream. Rewinding to zero
                // lets the reader start at the first byte; without both steps the reader would see
                // no content.
                writer.Flush();
                stream.Position = 0; 
                XmlReader descriptorXmlReader = XmlReader.Create(stream);
                xslt.Load(descriptorXmlReader); 

                StringReader xmlStringReader = new StringReader(xmlString);
                XmlReader xmlObjectReader = XmlReader.Create(xmlStringReader);

                StringBuilder output = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(output, settings);
                xslt.Transform(xmlObjectReader, xmlWriter);

                if (isElementDefined) webBrowser1.DocumentText = output.ToString();

                writer.Close();
                descriptorXmlReader.Close();
                stream.Close();
                xmlWriter.Close();
                xmlObjectReader.Close();
                xmlStringReader.Close();
            }
            catch (Exception ex)
            {
                // Any failure in serializing, loading or transforming is reported here as a modal
                // error box, and the browser is left unchanged.
                MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
