namespace ElreRix
{
    public partial class ReadFocusService
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
