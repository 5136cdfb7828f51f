namespace SSWeb
{
    public partial class frmKeepAlive
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label ContentLabel;
        protected global::System.Web.UI.WebControls.LinkButton lnkRefresh;
    }
}
