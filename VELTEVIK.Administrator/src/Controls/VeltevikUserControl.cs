/*
 * Lists the server's users through a RecordList that loads them with GET_User_List on a worker
 * thread. It offers activate or deactivate, delete after a confirmation, and a properties dialog.
 * Activate, deactivate and delete run through RunAndRefresh, which reports any error and reloads
 * the list either way. The properties dialog edits a VeltevikUserConfig built from a fresh
 * GET_User call and saves through the SaveMethod and ValidateMethod the caller set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The users of the server: properties (through SaveMethod and ValidateMethod), activate,
    /// deactivate and delete in the context menu.
    /// </summary>
    public class VeltevikUserControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private RecordList<VeltevikUser> Users;

        /// <summary>
        /// These are passed on unchanged to each properties dialog; if they are null, the dialog
        /// skips validation or saving.
        /// </summary>
        public ReturnValueDelegateWithProgress<int, VeltevikUserConfig> SaveMethod { get; set; }
        public ReturnValueDelegate<Exception, VeltevikUserConfig> ValidateMethod { get; set; }

        public event LocalEventDelegate<bool> RefreshUserList;

        public VeltevikUserControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            Users = new RecordList<VeltevikUser>(this, GlobalLocalizedStrings.Localize("CAPT_VeltevikUser"), () => ServiceClient.ServiceProxy.GET_User_List(null), () => RefreshUserList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Name", "Name"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_UserLogon"), "Logon"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_UserIsActive"), "IsActiveName"),
                new KeyValuePair<string, string>("E-Mail", "Emailaddress"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Language"), "LanguageName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_LastLogon"), "LastLogon"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_LastAddress"), "LastAddress"));
            // The menu is built at each opening from the user as last loaded, so both the toggle
            // label and the value sent to SET_ACTIVE_User follow IsActive as of the last refresh.
            Users.View.GetContexMenuDelegate = user => new ContextMenu(new MenuItem[]
            {
                new MenuItem(user.IsActive ? "Deactivate" : "Activate", (s, e) => RunAndRefresh(() => ServiceClient.ServiceProxy.SET_ACTIVE_User(user.ID, !user.IsActive))),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) =>
                {
                    // Button2 makes No the default button, so pressing Enter does not delete the
                    // user.
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("MENU_Delete") + ": " + user.Name + "?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        RunAndRefresh(() => ServiceClient.ServiceProxy.DELETE_User(user.ID));
                }),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), (s, e) => ShowProperties(user))
            });
            Users.View.ItemDoubleClick = ShowProperties;
            Controls.Add(Users.View);
        }

        public override void Refresh()
        {
            Users.Refresh();
            base.Refresh();
        }

        /// <summary>
        /// Runs the action on a worker thread. An exception is shown in a message box instead of
        /// ending the task, and Refresh follows whether or not the action succeeded.
        /// </summary>
        private void RunAndRefresh(Action action)
        {
            Task.Factory.StartNew(() =>
            {
                try { action(); }
                catch (Exception ex) { MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                Refresh();
            });
        }

        private void ShowProperties(VeltevikUser User)
        {
            // The user is read again from the server rather than taken from the list row, so the
            // dialog starts from the server's current state.
            VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikUserConfig> form = new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikUserConfig>(new VeltevikUserConfig(ServiceClient.ServiceProxy.GET_User(User.ID)));
            form.SaveMethod = SaveMethod;
            form.ValidateMethod = ValidateMethod;
            // ClassPropertyForm returns OK only after BeforeSave, validation and save all
            // completed without an exception; only then is the list reloaded.
            if (form.ShowDialog() == DialogResult.OK)
                Refresh();
        }
    }
}
