using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The servers registered in the database (name, guid, last update); delete in the context menu.
    /// </summary>
    public class ServerInfoControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<GarriVioInfo> DynamicInfoList;
        public List<GarriVioInfo> InfoList = new List<GarriVioInfo>();

        public event LocalEventDelegate<bool> RefreshInfoList;

        public ServerInfoControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicInfoList = new DynamicListView<GarriVioInfo>();
            DynamicInfoList.GetDataMethod = () => { return InfoList; };
            DynamicInfoList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Name", "Name"),
                new KeyValuePair<string, string>("Guid", "ServerGuid"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ModifiedDate"), "UpdatedDate")
            });
            DynamicInfoList.GetContexMenuDelegate = info => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        ServiceClient.ServiceProxy.DELETE_ServerInfo(info.ID);
                        Refresh();
                    });
                })
            });
            DynamicInfoList.Dock = DockStyle.Fill;
            DynamicInfoList.Title = "GarriVio";
            Controls.Add(DynamicInfoList);
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshInfoList != null) RefreshInfoList(this, false);
                try
                {
                    InfoList = ServiceClient.ServiceProxy.GET_ServerInfo_List();
                    DynamicInfoList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshInfoList != null) RefreshInfoList(this, true);
                }
            });
            base.Refresh();
        }
    }
}
