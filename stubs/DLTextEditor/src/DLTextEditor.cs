// Stand-in for the DLTextEditor library (a text-area control and its document), which is not
// served: only the members that the project calls, written from its callers. The text area is a
// plain multi-line TextBox in a fixed-width font that edits the document's text, docked on a Panel
// (on a plain Control, Mono keeps the docked TextBox one line high).
using System;
using System.Drawing;
using System.Windows.Forms;
using DLTextEditor.Document;

namespace DLTextEditor.Document
{
    public class DocumentAggregatorEventArgs : EventArgs
    {
        public DocumentAggregatorEventArgs(DefaultDocumentAggregator document) { Document = document; }

        public DefaultDocumentAggregator Document { get; private set; }
    }

    public delegate void DocumentAggregatorEventHandler(object sender, DocumentAggregatorEventArgs e);

    /// <summary>The text of a document; every change of TextContent raises DocumentChanged</summary>
    public class DefaultDocumentAggregator
    {
        private string _TextContent = "";

        public event DocumentAggregatorEventHandler DocumentChanged;

        public string TextContent
        {
            get { return _TextContent; }
            set
            {
                if (_TextContent == (value ?? ""))
                    return;
                _TextContent = value ?? "";
                if (DocumentChanged != null)
                    DocumentChanged(this, new DocumentAggregatorEventArgs(this));
            }
        }
    }
}

namespace DLTextEditor
{
    /// <summary>Edits the text of a DefaultDocumentAggregator</summary>
    public class TextAreaControl : Panel
    {
        private readonly TextBox TextBox = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9F) };

        public TextAreaControl(DefaultDocumentAggregator document)
        {
            Document = document;
            TextBox.Text = document.TextContent;
            TextBox.TextChanged += (s, e) => Document.TextContent = TextBox.Text;
            document.DocumentChanged += (s, e) => { if (TextBox.Text != Document.TextContent) TextBox.Text = Document.TextContent; };
            Controls.Add(TextBox);
        }

        public DefaultDocumentAggregator Document { get; private set; }
    }
}
