/*
 * Shows the running assembly's version on the login page and authenticates users against the
 * remote service. Authentication first logs the service client in with the configured account. It
 * then logs the user on with the entered name, password and client address. A returned user fills
 * the session keys that other pages read later, such as the permission groups and the language.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VELTEVIK.ClientServer.Classes;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;

namespace ElreRix
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string Vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (Vers.Length > 2)
            {
                Vers = Vers.Substring(0, Vers.Length - 2);
            }

            System.Web.UI.WebControls.Label VersionLabel = (System.Web.UI.WebControls.Label)VeltevikUserLogin.FindControl("VersionInfo");
            VersionLabel.Text = "Version: " + Vers;

        }

        protected void VeltevikUserLogin_Authenticate(object sender, AuthenticateEventArgs e)
        {
            Hik.Communication.ScsServices.Client.IScsServiceClient<IGarriVio> VeltevikService = Util.GetServiceClient();

            // Connect runs before the try block, so the Disconnect in finally runs only once a
            // connection exists.
            VeltevikService.Connect();
            try
            {

            // first of all: silent login to enable all further actions
            if (VeltevikService.ServiceProxy.SilentLogin(Properties.Settings.Default.ParamUsername, Properties.Settings.Default.ParamPassword))
            {
                // silent login ok, logon user:
                VeltevikUser sUser = VeltevikService.ServiceProxy.LOGON_User(VeltevikUserLogin.UserName, VeltevikUserLogin.Password, Request.UserHostAddress);

                // session variables anlegen
                if (sUser != null)
                {
                    Session["VeltevikUserSessionId"] = sUser.SessionId;
                    Session["VeltevikUserLanguage"] = sUser.Language;
                    Session["VeltevikUserService"] = sUser.UserService;
                    Session["VeltevikUserPermissionGroups"] = sUser.PermissionGroups;
                    e.Authenticated = true;
                }
                else
                {
                    e.Authenticated = false;
                }
            }
            else
            {
                e.Authenticated = false;
            }
            }
            finally
            {
                VeltevikService.Disconnect();
            }
        }
    }
}
