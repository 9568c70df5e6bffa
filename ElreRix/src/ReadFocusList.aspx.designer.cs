namespace ElreRix
{
    public partial class ReadFocusList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
