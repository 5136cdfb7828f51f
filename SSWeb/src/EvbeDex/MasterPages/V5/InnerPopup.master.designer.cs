namespace EvbeDex.MasterPages.V5
{
    public partial class InnerPopup
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl trTabStrip;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder TPH;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl trTabStripBreak;
        protected global::EvbeDex.Web.Controls.SpacerImage Spacer1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TipTextDiv;
        protected global::System.Web.UI.WebControls.Literal litTipText;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PopupDisplay;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Padding;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MPH;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Button;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder BPH;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder BrPH;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder Scripts;
    }
}
