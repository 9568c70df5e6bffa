using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// Read-only console of messages, one line each, errors in red and warnings in orange, the
    /// newest at the bottom. Messages come from callback and worker threads and are added on the
    /// UI thread. The lines are painted by the control itself and the view follows by repainting,
    /// not by scrolling the window: Mono's window scroll waits for an X event that a dialog shown
    /// on a worker thread can take away, which would hang the UI thread.
    /// </summary>
    public class OutputConsole : UserControl
    {
        /// <summary>Lines kept before the oldest are dropped.</summary>
        private const int MaxLines = 5000;

        private List<KeyValuePair<string, Color>> Lines = new List<KeyValuePair<string, Color>>();
        private VScrollBar scrollBar = new VScrollBar() { Dock = DockStyle.Right, Minimum = 0, Maximum = 0 };

        public OutputConsole()
        {
            Font = new Font(FontFamily.GenericMonospace, 9);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.Fixed3D;
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            scrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(scrollBar);
        }

        public void AddMessages(List<VeltevikMessage> Messages)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<List<VeltevikMessage>>(AddMessages), Messages);
                return;
            }
            foreach (VeltevikMessage message in Messages)
                foreach (string line in message.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None))
                    Lines.Add(new KeyValuePair<string, Color>(line, GetColor(message.Level)));
            if (Lines.Count > MaxLines)
                Lines.RemoveRange(0, Lines.Count - MaxLines);
            UpdateScrollBar(true);
            Invalidate();
        }

        /// <summary>The text shown, for reading back what was written.</summary>
        public override string Text
        {
            get { return string.Join(Environment.NewLine, Lines.Select(l => l.Key)); }
            set { }
        }

        private int VisibleLines
        {
            get { return Math.Max(1, ClientSize.Height / Font.Height); }
        }

        private void UpdateScrollBar(bool ToEnd)
        {
            scrollBar.LargeChange = VisibleLines;
            scrollBar.Maximum = Math.Max(0, Lines.Count - 1);
            if (ToEnd)
                scrollBar.Value = Math.Max(0, Lines.Count - VisibleLines);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar(true);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int value = scrollBar.Value - Math.Sign(e.Delta) * 3;
            scrollBar.Value = Math.Max(0, Math.Min(value, Math.Max(0, Lines.Count - VisibleLines)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = 2;
            for (int i = scrollBar.Value; i < Lines.Count && y < ClientSize.Height; i++, y += Font.Height)
                using (Brush brush = new SolidBrush(Lines[i].Value))
                    e.Graphics.DrawString(Lines[i].Key, Font, brush, 2, y);
        }

        internal static Color GetColor(MessageLevels Level)
        {
            if (Level <= MessageLevels.Error)
                return Color.Red;
            if (Level == MessageLevels.Warning)
                return Color.DarkOrange;
            if (Level >= MessageLevels.Debug)
                return Color.Gray;
            return Color.Black;
        }
    }
}
