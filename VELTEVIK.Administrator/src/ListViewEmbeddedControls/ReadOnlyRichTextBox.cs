/*
 * A RichTextBox that is kept out of focus and tab order: the constructor clears the Selectable
 * style, the hiding ReadOnly and TabStop properties always report fixed values, and WndProc hands
 * focus back to the control that had it.
 */
using System.Linq;

using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ListViewEmbeddedControls
{
    public class ReadOnlyRichTextBox : RichTextBox
    {
        private const int WM_SETFOCUS = 0x0007;
        protected Font _font = new Font("Arial", 10);

        public ReadOnlyRichTextBox()
        {
            ReadOnly = true;
            TabStop = false;
            SetStyle(ControlStyles.Selectable, false);
        }

        public override Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        [Browsable(false)]
        public new bool ReadOnly
        {
            get { return true; }
            set { }
        }

        [Browsable(false)]
        public new bool TabStop
        {
            get { return false; }
            set { }
        }

        protected override void WndProc(ref Message m)
        {
            // For WM_SETFOCUS, WParam holds the handle of the window losing focus; reselecting it
            // returns focus there, and skipping base.WndProc keeps this box from taking focus.
            if (m.Msg == WM_SETFOCUS)
            {
                Control previous = FromHandle(m.WParam);
                if (previous != null)
                    previous.Select();
            }
            else
                base.WndProc(ref m);
        }
    }
}
