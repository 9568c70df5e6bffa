/*
 * Reads the service id from the query string and logs in to the server with the configured account
 * to fetch that service's definition, then disconnects. It then configures a grid whose columns
 * come from the definition's query schema and writes the grid's markup into the page. The
 * definition has to be fetched first, because the title and the columns depend on it.
 */
using System;
using System.Web;
using VELTEVIK.Types;
using ElreRix.Kendo;

namespace ElreRix
{
    /// <summary>
    /// The page that ReadFocusList links to: renders one data service as a Kendo grid, whose rows come from ReadFocusService.
    /// </summary>
    public partial class FocusService : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The id goes through an integer and back, so the grid name and the read URL carry the
            // same id text.
            string sisdataserviceId = Request.QueryString["veltevik_dataserviceid"].ToVeltevikString().ToInt().ToString();
            DataServiceBase DataService = null;

            Hik.Communication.ScsServices.Client.IScsServiceClient<VELTEVIK.ClientServer.Interfaces.IGarriVio> VeltevikService = Util.GetServiceClient();

            VeltevikService.Connect();

            // If the login fails, DataService stays null and the page still renders a grid, but
            // with no title and no columns.
            if (VeltevikService.ServiceProxy.SilentLogin(Properties.Settings.Default.ParamUsername, Properties.Settings.Default.ParamPassword))
            {
                DataService = VeltevikService.ServiceProxy.GET_DataServiceBase(sisdataserviceId.ToInt());
                VeltevikService.ServiceProxy.Logout();
            }

            VeltevikService.Disconnect();

            // the grid's name is the prefix of the session keys that ReadFocusService reads
            KendoGrid Grid = new KendoGrid("FocusService" + sisdataserviceId);
            Grid.Session = Session;
            Grid.ReadUrl = "ReadFocusService.aspx?veltevik_dataserviceid=" + sisdataserviceId;
            Grid.Pageable = true;
            Grid.Sortable = true;
            Grid.Filterable = true;

            if (DataService != null && DataService.Query != null)
            {
                // The name is HTML-encoded because the label writes it into the page as is.
                ServiceName.Text = HttpUtility.HtmlEncode(DataService.Name);

                foreach (VeltevikQuerySchemaColumn Column in DataService.Query.Columns)
                {
                    Grid.Columns.Add(new SchemaColumn(Column));
                }
            }

            GridScript.Text = "<div id=\"" + Grid.ControlName + "\"></div>" + Grid.ToHtmlString();
        }
    }
}
