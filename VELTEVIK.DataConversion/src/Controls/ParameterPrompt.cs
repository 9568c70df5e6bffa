/*
 * Prompts for one value per column in the given list: OnLoad adds a labeled text box for each
 * column, and every keystroke writes that box's text into its column's Value, leaving the entered
 * values in the objects the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.Types;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class ParameterPrompt : Form
    {
        List<VeltevikColumn> IdColumns = null;
        public ParameterPrompt(List<VeltevikColumn> idColumns)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            IdColumns = idColumns;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            //add text boxes
            bool first = true;
            foreach (VeltevikColumn c in IdColumns)
            {
                Panel p = new Panel() { Dock = DockStyle.Top, Height = 30 };
                Label l = new Label() { Text=c.Name + ": ", AutoSize=false, Dock = DockStyle.Left, Padding=new Padding(3), Width=100};
                // Tag carries the column so the shared handler knows which column to update.
                TextBox txt = new TextBox() { Dock = DockStyle.Fill, Tag=c, Text=""};
                txt.TextChanged += (object sender, EventArgs te) =>
                    {
                        ((VeltevikColumn)((TextBox)sender).Tag).Value=((TextBox)sender).Text;
                    };

                // Docking lays out the first-added control last, so adding the Fill box before the
                // Left label lets the box take the width the label leaves.
                p.Controls.Add(txt);
                p.Controls.Add(l);
                this.MainPanel.Controls.Add(p);
                if (first)
                {
                    first = false;
                    // Focus starts in the first column's box.
                    this.ActiveControl = txt;
                    txt.Focus();
                }
            }
        }
    }
}
