/*
 * Builds the help popup's links. Page_Load reads the url and extraInfo query values, turns them
 * into a link to help for the calling page, adds links to the help contents and help search, and
 * shows the product name with its version. It runs as an Information popup on the CustomPage base,
 * whose OnLoad only raises Load after HasPermissions passes.
 */
namespace SSWeb.UserControls.Popups
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using SSWeb.HelperClasses;
    using EvbeDex.Common;
    using EvbeDex.Web.Controls;
    using SSWeb.HelperClasses.Utility;

    /// <summary>
    ///		Help popup page with links to the help system.
    /// </summary>
    public class frmHelp : CustomPage
    {
        #region web designer declarations
        protected EvbeDex.Web.Controls.ButtonBarIcon CancelButton;
        protected System.Web.UI.WebControls.Label InjectScript;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected System.Web.UI.WebControls.Literal HelpForThisPage;
        protected System.Web.UI.WebControls.Literal HelpContents;
        protected System.Web.UI.WebControls.Literal HelpSearch;
        protected System.Web.UI.WebControls.Literal ProductName;
        protected GlobalizedLabel GlobalizedLabel2;
        protected GlobalizedLabel Globalizedlabel3;
        protected HtmlAnchor STLink;
        #endregion

        #region "Page Events"

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PopupStyle = CustomPage.PopupType.Information;
            string url = Request.QueryString["url"];
            // A missing or empty query value becomes "" so the Trim and encoding below never see
            // null.
            if (string.IsNullOrEmpty(url))
                url = "";
            string extraInfo = Request.QueryString["extraInfo"];
            if (string.IsNullOrEmpty(extraInfo))
                extraInfo = "";

            // For example, "/Admin/Settings/" becomes "admin/settings".
            url = url.Trim(' ', '/').ToLowerInvariant();

            // A non-empty extraInfo replaces url as the page value and is UrlEncoded; otherwise
            // url is UrlPathEncoded, which keeps its slashes. The whole link is attribute-encoded
            // before it goes into href.
            HelpForThisPage.Text = string.Format("<a target=\"_blank\" href=\"{1}\">{0}</a>", GlobalString("MENU_HelpForThisPage"), System.Web.HttpUtility.HtmlAttributeEncode(string.Format(Util.GetHelpUrl() + "&page={0}", string.IsNullOrEmpty(extraInfo) ? System.Web.HttpUtility.UrlPathEncode(url) : System.Web.HttpUtility.UrlEncode(extraInfo))));

            HelpContents.Text = string.Format("<a target=\"_blank\" href=\"{1}\">{0}</a>", GlobalString("MENU_HelpTopics"), Util.GetHelpUrl());
            HelpSearch.Text = string.Format("<a target=\"_blank\" href=\"{1}\">{0}</a>", GlobalString("MENU_HelpSearch"), Util.GetHelpUrl() + "&page=search");
            // The version has three parts with no build number.
            ProductName.Text = ApplicationFriendlyName + " " + ApplicationFullVersionNoBuild;
        }
        #endregion
    }
}
