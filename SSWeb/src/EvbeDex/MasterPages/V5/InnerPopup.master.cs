/*
 * Popup master page that, just before rendering, copies the content page's title and tip text into
 * the shell and picks a CSS class for the content area from the page's popup style. It shows the
 * tab strip rows and the button bar only when their placeholders received content. Page_Load turns
 * off caching and registers the shared stylesheets. SetBlueButtonBar lets a content page force the
 * plain button-bar class. The decisions sit in OnPreRender because content pages have filled
 * placeholders and set their properties by then.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace EvbeDex.MasterPages.V5
{
    public partial class InnerPopup : SSWeb.HelperClasses.CustomMasterPage
    {
        /// <summary>
        /// While true, Padding is removed in OnPreRender even when there is no tip text, because
        /// Visible = false overrides the display style set just before it; a content page sets this
        /// to false to keep the padding.
        /// </summary>
        public bool HidePadding = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response no-cache so the browser requests the popup again instead of
            // reusing a stored copy.
            Response.CacheControl = "no-cache";

            // The stylesheets to register are given as one semicolon-separated list.
            EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");
        }

        /// <summary>
        /// Sets the same class the NoneBlueButtonBar popup style applies. The other popup styles in
        /// OnPreRender leave Button's class alone, so this setting survives them.
        /// </summary>
        public void SetBlueButtonBar()
        {
            Button.Attributes["class"] = "PopupButtonBarNone";
        }

        protected override void OnPreRender(EventArgs e)
        {
            SSWeb.HelperClasses.CustomPage CP = (this.Page as SSWeb.HelperClasses.CustomPage);
            if (CP != null)
            {
                Page.Header.Title = CP.Title;
            }

            #region Tip Text
            // Tip text and padding take turns: a non-empty TipText shows the tip div and hides
            // Padding, and an empty one does the reverse.
            if ((this.Page as SSWeb.HelperClasses.CustomPage).TipText.Length > 0)
            {
                litTipText.Text = (this.Page as SSWeb.HelperClasses.CustomPage).TipText;
                TipTextDiv.Style.Add("display", "");
                Padding.Style.Add("display", "none");
            }
            else
            {
                TipTextDiv.Style.Add("display", "none");
                Padding.Style.Add("display", "");
            }
            #endregion

            if (HidePadding)
            {
                Padding.Visible = false;
            }

            // ============================
            //  Tabstrip area
            // ============================
            trTabStripBreak.Visible = TPH.HasControls();
            // Both tab strip rows appear only when the content page put something into TPH.
            trTabStrip.Visible = (TPH.HasControls());

            #region Apply Popup Style
            // Each popup style maps to a class on PopupDisplay. Any value not listed falls back to
            // "ContentDiv", and None clears the class.
            switch (CP.PopupStyle)
            {
                case (SSWeb.HelperClasses.CustomPage.PopupType.None):
                    PopupDisplay.Attributes["class"] = "";
                    break;
                case (SSWeb.HelperClasses.CustomPage.PopupType.NoneBlueButtonBar):
                    PopupDisplay.Attributes["class"] = "ContentDiv";
                    Button.Attributes["class"] = "PopupButtonBarNone";
                    break;
                case (SSWeb.HelperClasses.CustomPage.PopupType.Confirmation):
                    PopupDisplay.Attributes["class"] = "ContentDiv_PopupConf";
                    break;
                case (SSWeb.HelperClasses.CustomPage.PopupType.Warning):
                    PopupDisplay.Attributes["class"] = "ContentDiv_PopupWarn";
                    break;
                case (SSWeb.HelperClasses.CustomPage.PopupType.DataEntry):
                    PopupDisplay.Attributes["class"] = "ContentDiv_PopupData";
                    break;
                case (SSWeb.HelperClasses.CustomPage.PopupType.Information):
                    PopupDisplay.Attributes["class"] = "ContentDiv_PopupInfo";
                    break;
                default:
                    PopupDisplay.Attributes["class"] = "ContentDiv";
                    break;
            }
            #endregion

            #region ButtonBar Styles
            // The button bar is shown when either button placeholder has content, and hidden when
            // both are empty.
            if (this.BPH.HasControls() || this.BrPH.HasControls())
            {
                Button.Visible = true;
            }
            else
            {
                Button.Visible = false;
            }

            #endregion

            base.OnPreRender(e);
        }
    }
}
