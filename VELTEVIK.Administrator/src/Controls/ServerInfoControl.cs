/*
 * Lists the server records that GET_ServerInfo_List returns, through a RecordList that loads them
 * on a worker thread and raises RefreshInfoList before and after each load. The context menu
 * offers only delete, which calls DELETE_ServerInfo for each record and then refreshes the page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The servers registered in the database (name, guid, last update); delete in the context menu.
    /// </summary>
    public class ServerInfoControl : UserControl
    {
        private RecordList<GarriVioInfo> Infos;

        public event LocalEventDelegate<bool> RefreshInfoList;

        public ServerInfoControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            // The event is passed inside a lambda rather than as its current value, so handlers
            // added after construction are still raised. Each pair gives a column header and the
            // property that column shows.
            Infos = new RecordList<GarriVioInfo>(this, "GarriVio", () => serviceClient.ServiceProxy.GET_ServerInfo_List(), () => RefreshInfoList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Name", "Name"),
                new KeyValuePair<string, string>("Guid", "ServerGuid"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ModifiedDate"), "UpdatedDate"));
            Infos.DeleteMethod = info => serviceClient.ServiceProxy.DELETE_ServerInfo(info.ID);
            // The page sets its own one-item menu and never calls AddDeleteAndProperties, so a
            // record can only be deleted and has no properties dialog or double click.
            Infos.View.GetContexMenuDelegate = info => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => Infos.Delete(new List<GarriVioInfo>() { info }))
            });
            Controls.Add(Infos.View);
        }

        public override void Refresh()
        {
            // Infos.Refresh only starts the load on a worker thread and returns at once, so
            // base.Refresh repaints before the new rows arrive.
            Infos.Refresh();
            base.Refresh();
        }
    }
}
