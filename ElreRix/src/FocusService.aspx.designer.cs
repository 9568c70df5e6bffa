namespace ElreRix
{
    public partial class FocusService
    {
        protected global::System.Web.UI.WebControls.Label ServiceName;

        protected global::System.Web.UI.WebControls.Literal GridScript;
    }
}
