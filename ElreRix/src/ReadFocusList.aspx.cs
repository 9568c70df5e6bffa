/*
 * Answers with a JSON array of the visible data services for the connection, target and permission
 * groups kept in session, sorted by name. Each entry carries the service id, its name and a link
 * to the focus page for that id.
 */
using System;
using System.Collections.Generic;
using System.Web;
using VELTEVIK.Types;

using ElreRix;

namespace ElreRix
{
    public partial class ReadFocusList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            List<DataServiceBase> Result = new List<DataServiceBase>();

            Hik.Communication.ScsServices.Client.IScsServiceClient<VELTEVIK.ClientServer.Interfaces.IGarriVio> VeltevikService = Util.GetServiceClient();

            VeltevikService.Connect();

            // If the service-level login fails, no services are fetched and the list stays empty.
            if (VeltevikService.ServiceProxy.SilentLogin(Properties.Settings.Default.ParamUsername, Properties.Settings.Default.ParamPassword))
            {
                Result.AddRange(VeltevikService.ServiceProxy.GET_DataServiceBase_List(Session["VeltevikConnectionId"].ToVeltevikString().ToInt(), Session["VeltevikTargetObject"].ToVeltevikString(), Session["VeltevikTargetId"].ToVeltevikString(), Session["VeltevikUserPermissionGroups"].ToVeltevikString()));
                VeltevikService.ServiceProxy.Logout();
            }

            VeltevikService.Disconnect();

            Result.Sort(delegate(DataServiceBase S1, DataServiceBase S2)
            {
                return S1.Name.CompareTo(S2.Name);
            });

            List < Dictionary<string, object>> Names = new List<Dictionary<string, object>>();



            foreach (DataServiceBase D in Result)
            {
                if (D.Visible)
                {
                    Dictionary<string, object> Elem = new Dictionary<string, object>();

                    Elem.Add("ID", D.ID);
                    Elem.Add("Name", D.Name);
                    // The link passes the id as veltevik_dataserviceid, the query key the focus
                    // data page reads.
                    Elem.Add("Url", "FocusService.aspx?veltevik_dataserviceid=" + D.ID);
                    Names.Add(Elem);
                }
            }

            string output = Names.ToJSON();


            // Cuts the text after the array's last closing bracket; if there is none, LastIndexOf
            // yields -1 and the output becomes empty.
            output = output.Substring(0, output.LastIndexOf(']') + 1);

            Response.Clear();
            Response.CacheControl = "no-cache";
            Response.ContentType = "application/json";
            Response.Write(output);
            Response.End();


        }
    }
}
