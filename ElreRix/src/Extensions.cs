using System;
using System.Collections.Generic;
using System.Web.UI;
using VELTEVIK.Types;

namespace ElreRix
{
    /// <summary>
    /// Server calls of the pages (020's Extensions holds the conversions).
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The rows of a data service for the session's user: connects, logs in silently, asks the server and disconnects again.
        /// </summary>
        public static VeltevikQueryResult GET_ServiceData(Page Page, string ServiceId, string TargetObject, string TargetId, int Take, int Skip, string OrderBy, List<VeltevikQueryFilter> Filters, bool WithServiceInfos)
        {
            VeltevikQueryResult Result = null;

            Hik.Communication.ScsServices.Client.IScsServiceClient<VELTEVIK.ClientServer.Interfaces.IGarriVio> VeltevikService = Util.GetServiceClient();

            VeltevikService.Connect();

            if (VeltevikService.ServiceProxy.SilentLogin(Properties.Settings.Default.ParamUsername, Properties.Settings.Default.ParamPassword))
            {
                Result = VeltevikService.ServiceProxy.GET_ServiceData(ServiceId.ToInt(), TargetId, Take, Skip, OrderBy, Filters, Page.Session["VeltevikUserService"].ToVeltevikString(), null, Page.Session["VeltevikUserPermissionGroups"].ToVeltevikString(), WithServiceInfos);
                VeltevikService.ServiceProxy.Logout();
            }

            VeltevikService.Disconnect();

            return Result;
        }
    }
}
