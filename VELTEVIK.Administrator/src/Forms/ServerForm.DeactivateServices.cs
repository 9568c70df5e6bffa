/*
 * Turns off scheduling for each data service in the given list, reporting failures one service at
 * a time. Each service goes through a server-side check, deletion of its pending actions and an
 * unscheduled save, and only then are its local flags updated.
 */
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm : Form
    {
        void Deactivate_Click(List<DataServiceBase> DataServiceList)
        {
            OnAction(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules"));

            foreach (DataServiceBase l_DataService in DataServiceList)
            {
                try
                {
                    // A running action refuses the service; the throw skips the delete and save,
                    // so that service stays scheduled on the server.
                    if (Server.ServiceProxy.GET_ServiceAction_List(l_DataService.ID, ServiceActionStatus.InProgress, null, null, null, null, null, null, null).Count > 0)
                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateServiceSchedules"));

                    // Only Pending actions are deleted here, since InProgress ones were already
                    // ruled out above.
                    Server.ServiceProxy.DELETE_ServiceActions(l_DataService.ID, null, ServiceActionStatus.Pending, null, null, null, "");
                    Server.ServiceProxy.SAVE_DataServiceScheduled(l_DataService.ID, false);

                    // These flags change only after both server calls return, so a failure leaves
                    // the local object as it was.
                    l_DataService.IsScheduled = false;
                    l_DataService.HasScheduledActions = false;
                }
                catch (Exception l_Exc)
                {
                    // The error is reported and the loop moves on to the next service.
                    OnLocalError(l_Exc);
                }
            }
            // Invoke runs the refresh on the form's UI thread.
            Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
            OnAction(GlobalLocalizedStrings.Localize("Ready"));
        }
    }
}
