/*
 * A Windows Forms base control for one conversion step: it holds the step's operation, source and
 * target connections and its input columns, and reports errors and edits to subscribers through
 * two events. Subclasses override the empty LoadStep and SaveStep hooks. AddInputs appends a
 * column only when no equal one is listed, and turns any exception, such as from an unset
 * InputColumns list, into an Error event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VELTEVIK.Types.DataConversion
{
    public class OperationControl : UserControl
    {
        private System.ComponentModel.IContainer components;

        public delegate void ChangesHandler( bool changes );
        public event ChangesHandler Changes;

        public delegate void ErrorHandler(Exception Exc);
        public event  ErrorHandler Error;

        public OperationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Browsable(false) keeps these runtime-only properties out of the designer's property
        /// grid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Loading
        { get; set; } = false;

        [System.ComponentModel.Browsable(false)]
        public List<VeltevikSchemaColumn> InputColumns
            { get; set; }

        [System.ComponentModel.Browsable(false)]
        public OperationBase Operation { get; set; } = null;
        [System.ComponentModel.Browsable(false)]
        public ConnectionBase Source { get; set; } = null;
        [System.ComponentModel.Browsable(false)]
        public ConnectionBase Target { get; set; } = null;

        public void OnError(Exception Exc)
        {
            // With no subscriber the exception is dropped, not rethrown.
            if (Error != null)
            {
                Error(Exc);
            }
        }

        public void OnChanges(bool changes )
        {
            if (this.Changes != null)
            {
                Changes(changes);
            }
        }

        public void AddInputs(VeltevikSchemaColumn Column)
        {
            try
            {
                if (InputColumns.FindIndex(item => item.Equals(Column)) == -1)
                {
                    InputColumns.Add(Column);
                }
            }
            catch (Exception Exc)
            {
                OnError(Exc);
            }
        }

        public virtual void LoadStep()
        {
        }

        public virtual void SaveStep()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
