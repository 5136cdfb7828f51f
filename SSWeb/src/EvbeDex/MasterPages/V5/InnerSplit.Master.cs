/*
 * Configures a content-page frame that lays out a grid pane and an optional preview pane inside a
 * splitter, with no left navigation. OnLoad picks one of three layouts from the NoPreview and
 * verticalSplit flags. It then registers shared CSS, applies the splitter setup, restores pane
 * sizes from cookies and, on the first request, tells the parent frame which page is showing.
 * OnPreRender runs after the content page has filled the placeholders, so it can show or hide the
 * search row and hook the search key handler based on what was added. Both events assume the
 * hosting page derives from CustomPage.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SSWeb.HelperClasses;
using EvbeDex.Web;
using EvbeDex.Web.HttpHandlers;
using EvbeDex.Common;
using SSWeb.UserControls;

using Telerik.WebControls;

namespace EvbeDex.MasterPages.V5
{
    /// <summary>
    /// Imitates the Main, without a left navigation menu
    /// </summary>
    public class InnerSplit : CustomMasterPage
    {
        protected HtmlHead Head1;
        protected HtmlForm form;
        protected System.Web.UI.ScriptManager ScriptManager;
        protected CommonScripts Scripts1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected EvbeDex.Web.Controls.CustomPageTitle CustomPageTitle1;
        protected ContentPlaceHolder BPH;
        protected ContentPlaceHolder BrPH;
        protected HtmlGenericControl SearchRow;
        protected ContentPlaceHolder SPH;
        protected RadSplitter Split;
        protected RadPane GridPane;
        protected HtmlGenericControl ShareInfo;
        protected ContentPlaceHolder ShPH;
        protected ContentPlaceHolder MPH;
        protected HtmlGenericControl Footer;
        protected ContentPlaceHolder NavPH;
        protected ContentPlaceHolder CntPH;
        protected RadSplitBar RadSplitBar1;
        protected RadPane PreviewPane;
        protected ContentPlaceHolder M2PH;
        protected HtmlGenericControl FooterVert;
        protected ContentPlaceHolder Scripts;

        /// <summary>
        /// Fixed at false; with NoPreview fixed at true as well, OnLoad takes the full-width layout
        /// with the preview pane hidden.
        /// </summary>
        public bool verticalSplit
        {
            get { return false; }
        }
        public bool NoPreview
        {
            get { return true; }
        }
        
        /// <summary>
        /// Layout is applied before base.OnLoad raises this master's Load event, so handlers of
        /// that event see the final pane sizes.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The preview pane and its split bar are hidden, and the grid takes the full width
            // with a tall fixed height.
            if (NoPreview)
            {
                Split.Width = new System.Web.UI.WebControls.Unit("100%");
                PreviewPane.Visible = false;
                RadSplitBar1.Visible = false;
                GridPane.Width = new Unit("100%");
                GridPane.Height = new Unit("1600px");
            }
            else if (verticalSplit)
            {
                GridPane.Width = new Unit("300px");
                GridPane.Height = new Unit("1600px");
                Split.Orientation = RadSplitterOrientation.Vertical;
            }
            else
            {
                Split.Width = new System.Web.UI.WebControls.Unit("100%");
                GridPane.Width = new Unit("100%");
                GridPane.Height = new Unit("300px");
                Split.Orientation = RadSplitterOrientation.Horizontal;
                FooterVert.Visible = false;
            }
            CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");
            RadHelper.Setup(Split, Page as CustomPage);
            
            // Saved grid sizes are restored only when a preview pane is shown, while the preview
            // pane's own cookie is read in every case.
            if (!NoPreview)
                RadHelper.ReadCookiedValuesSplit(GridPane, "SplitGrid", this.Request, verticalSplit);

            RadHelper.ReadCookiedValues(PreviewPane, "SplitPreview", this.Request);
            // On the first request only, the path and query string are escaped before going into
            // the single-quoted script string. The call is skipped in the browser when the parent
            // frame has no UpdateHash member.
            if (!IsPostBack)
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "UpdateHash", "if (parent.UpdateHash) { parent.UpdateCurrentPage('" + TextHelper.EscapeString(this.Request.Path) + "?" + TextHelper.EscapeString(this.Request.QueryString.ToString()) + "'); }", true);
            base.OnLoad(e);
        }

        public string HideButtonBarIfNeeded
        {
            get
            {
                // This is an exact string match, so any cookie value other than true yields an
                // empty script.
                if (CookieParser.GetCookieHashValue(this.Request, "SplitGridHid") == "true")
                    return "GridCollapsed();";
                else
                    return "";
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // A page that is not a CustomPage makes this cast yield null and the line throw.
            if (!(Page as CustomPage).ShowSearchRow)
            {
                SearchRow.Style["display"] = "none";
            }
            else
            {
                SearchRow.Style["display"] = "";
            }

            ShareInfo.Visible = false;
            // The search key handler is registered only when the content page put controls into
            // the search placeholder.
            if (SPH.HasControls())
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(Page, GetType(), "CtrlShiftS", "document.onkeypress = DetectSearch;", true);
            }
            base.OnPreRender(e);
        }
    }
}
