/*
 * Builds a modal editor for one configurable object. On load it hands the caller's choice lists to
 * the object, asks the object for its config controls and puts each one on its own tab. Opening a
 * tab runs that control's BeforeOpen. OK runs every BeforeSave, then ValidateMethod, then
 * SaveMethod, and closes with OK only if none of them throws. The Available lists, ServiceClient
 * and the two delegates are read at load and at OK, so they must be set before ShowDialog. Errors
 * go to the status line at the bottom and to a message box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Administrator.Forms
{
    /// <summary>
    /// Property dialog of a configurable object: one tab per control of T.GetAllConfigControls(),
    /// OK saves the object through SaveMethod after ValidateMethod, Cancel closes. The object is
    /// edited in place, so the caller's instance holds the changes and the saved ID.
    /// </summary>
    public class ClassPropertyForm<T> : Form, IVeltevikConfigControlContainer<T> where T : class, IVeltevikConfigurable<T>
    {
        private TabControl tabControl;
        private Label lblStatus;
        private Button btnOK;
        private Button btnCancel;
        private List<IVeltevikConfigControl<T>> ConfigControls;

        public ClassPropertyForm(T Object)
        {
            // Both properties refer to the same instance and nothing is copied, so edits to it are
            // not undone by Cancel.
            OriginalObject = Object;
            WorkingObject = Object;

            Text = Object.ToString();
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;

            tabControl = new TabControl() { Dock = DockStyle.Fill };
            // Selecting fires before the page changes, so cancelling it keeps the current page.
            tabControl.Selecting += tabControl_Selecting;
            lblStatus = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            btnOK = new Button() { Text = "OK", Dock = DockStyle.Right, Width = 90 };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button() { Text = "Cancel", Dock = DockStyle.Right, Width = 90 };
            // Setting DialogResult on a form shown with ShowDialog closes it.
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; };

            Panel bottom = new Panel() { Dock = DockStyle.Bottom, Height = 34 };
            bottom.Controls.Add(lblStatus);
            bottom.Controls.Add(btnOK);
            // Docked controls are laid out starting from the last one added. Cancel therefore
            // takes the far right, OK sits to its left and the label fills the rest. The same
            // order lets the tab control fill the space above the bottom panel.
            bottom.Controls.Add(btnCancel);
            Controls.Add(tabControl);
            Controls.Add(bottom);
            // Enter clicks OK and Escape clicks Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        #region IVeltevikConfigControlContainer

        public T OriginalObject { get; set; }
        public T WorkingObject { get; set; }
        public bool HasChanges { get; set; }
        public List<ConnectionBase> AvailableSourceConnections { get; set; }
        public List<ConnectionBase> AvailableTargetConnections { get; set; }
        public List<ProcessBase> AvailableProcesses { get; set; }
        public List<DataServiceBase> AvailableDataServices { get; set; }
        public List<GarriVioInfo> AvailableServers { get; set; }
        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
        public ReturnValueDelegateWithProgress<int, T> SaveMethod { get; set; }
        public ReturnValueDelegate<Exception, T> ValidateMethod { get; set; }

        public void OnError(Exception Exp)
        {
            OnMessage(MessageLevels.Error, Exp.Message);
            MessageBox.Show(this, VeltevikUtils.FormatException(Exp), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void OnMessage(MessageLevels level, string message)
        {
            // Levels ordered at or below Warning, which includes Error, show in red; all other
            // levels use the normal text color.
            lblStatus.ForeColor = level <= MessageLevels.Warning ? Color.Red : SystemColors.ControlText;
            lblStatus.Text = message;
            // Refresh repaints the label at once, so progress reported during SaveMethod shows
            // while OK's handler is still running on the UI thread.
            lblStatus.Refresh();
        }

        public void OnAction(string message)
        {
            // OnAction is passed to SaveMethod as its progress callback, so save progress appears
            // in the status line.
            OnMessage(MessageLevels.Feedback, message);
        }

        public void OnChanges(bool changes)
        {
            HasChanges = changes;
        }

        #endregion

        /// <summary>
        /// The choices given by the caller go to the object before its controls are built, since
        /// the drop-downs of the property grid read them from the object.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                // Each list is assigned only when the caller supplied one, so a null list leaves
                // whatever the object already holds.
                if (WorkingObject is IVeltevikProvidesConnectionChoice)
                {
                    if (AvailableSourceConnections != null)
                        ((IVeltevikProvidesConnectionChoice)WorkingObject).AvailableSourceConnections = AvailableSourceConnections;
                    if (AvailableTargetConnections != null)
                        ((IVeltevikProvidesConnectionChoice)WorkingObject).AvailableTargetConnections = AvailableTargetConnections;
                }
                if (WorkingObject is IVeltevikProvidesProcessChoice && AvailableProcesses != null)
                    ((IVeltevikProvidesProcessChoice)WorkingObject).AvailableProcesses = AvailableProcesses;
                if (WorkingObject is IVeltevikProvidesDataServiceChoice && AvailableDataServices != null)
                    ((IVeltevikProvidesDataServiceChoice)WorkingObject).AvailableDataServices = AvailableDataServices;
                if (WorkingObject is IVeltevikProvidesServerChoice && AvailableServers != null)
                    ((IVeltevikProvidesServerChoice)WorkingObject).AvailableServers = AvailableServers;

                // The object's own hint fills the status line until the first message replaces it.
                if (!string.IsNullOrEmpty(WorkingObject.DialogInfo))
                    lblStatus.Text = WorkingObject.DialogInfo;

                ConfigControls = WorkingObject.GetAllConfigControls();
                foreach (IVeltevikConfigControl<T> configControl in ConfigControls)
                {
                    // Null entries get no tab here and are skipped again at OK.
                    if (configControl == null)
                        continue;
                    configControl.ServiceClient = ServiceClient;
                    // Any value change marks the form as changed; the name and value themselves
                    // are not used.
                    configControl.ValueChanged += (name, value) => { OnChanges(true); };
                    configControl.StatusChanged += (ok, message) => { OnMessage(ok ? MessageLevels.Message : MessageLevels.Error, message); };

                    Control control = (Control)configControl;
                    control.Dock = DockStyle.Fill;
                    // The tab keeps its config control in Tag, where tabControl_Selecting looks it
                    // up.
                    TabPage page = new TabPage(configControl.DisplayName) { Tag = configControl };
                    page.Controls.Add(control);
                    tabControl.TabPages.Add(page);
                }
            }
            catch (Exception exp)
            {
                // Without its pages the object cannot be edited, so it is not saved either.
                btnOK.Enabled = false;
                // The error is shown, and the return skips opening the first tab.
                OnError(exp);
                return;
            }
            // The handler is called directly so that the first tab's BeforeOpen runs the same way
            // it does for tabs the user opens. If it throws, the error is shown.
            if (tabControl.TabPages.Count > 0)
                tabControl_Selecting(tabControl, new TabControlCancelEventArgs(tabControl.TabPages[0], 0, false, TabControlAction.Selecting));
        }

        private void OpenControl(IVeltevikConfigControl<T> configControl)
        {
            if (configControl.BeforeOpen != null)
                configControl.BeforeOpen();
        }

        /// <summary>
        /// A page whose BeforeOpen throws is not opened; the error shows and the current page stays.
        /// </summary>
        private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // There is nothing to open when no page is being selected.
            if (e.TabPage == null)
                return;
            try
            {
                OpenControl((IVeltevikConfigControl<T>)e.TabPage.Tag);
            }
            catch (Exception exp)
            {
                // Cancelling the selection keeps the current page, so the failing control is never
                // shown.
                e.Cancel = true;
                OnError(exp);
            }
        }

        /// <summary>
        /// BeforeSave of every page, then validation, then the save; the ID the save returns is
        /// kept on the object. Any exception keeps the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // ConfigControls is still null if GetAllConfigControls threw during load, and then
                // there are no BeforeSave calls to make.
                if (ConfigControls != null)
                    foreach (IVeltevikConfigControl<T> configControl in ConfigControls)
                        if (configControl != null && configControl.BeforeSave != null)
                            configControl.BeforeSave();

                if (ValidateMethod != null)
                {
                    // ValidateMethod reports a problem by returning it rather than throwing.
                    // Throwing it here sends it down the same catch as any other failure, so the
                    // dialog stays open.
                    Exception validation = ValidateMethod(WorkingObject);
                    if (validation != null)
                        throw validation;
                }
                if (SaveMethod != null)
                {
                    int id = SaveMethod(WorkingObject, OnAction);
                    // Only a positive id is stored, so a save that returns 0 or less keeps the
                    // object's existing ID.
                    if (id > 0)
                        WorkingObject.ID = id;
                }
                // This runs only after every earlier step finished without throwing, and before
                // the assignment to DialogResult closes the form.
                WorkingObject.HasChanged = false;
                DialogResult = DialogResult.OK;
            }
            catch (Exception exp)
            {
                OnError(exp);
            }
            finally
            {
                // In finally, so the wait cursor is cleared even when a step throws.
                Cursor = Cursors.Default;
            }
        }
    }
}
