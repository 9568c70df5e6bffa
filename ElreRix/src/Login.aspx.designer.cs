namespace ElreRix
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.Login VeltevikUserLogin;
    }
}
