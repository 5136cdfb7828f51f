/*
 * Master page for wizard screens. On each load it registers the shared CSS groups, configures the
 * Telerik window manager and makes it visible. Just before rendering, it shows or hides the tip
 * panel depending on whether the content page supplies tip text. The tip check runs in
 * OnPreRender, after the content page's load and postback handlers, so any TipText they set is
 * shown.
 */
#region Using Directives

using System;
using Telerik.WebControls;

#endregion

namespace EvbeDex.MasterPages.V5
{
    /// <summary>
    /// Master page for Custom Wizards
    /// </summary>
    public partial class Wizard : SSWeb.HelperClasses.CustomMasterPage
    {
        /// <summary>
        /// Initialization of page
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInit(EventArgs e)
        {
            // Page_Load is attached to the Load event here, before base initialization runs.
            Load += new EventHandler(Page_Load);
            base.OnInit(e);
        }

        #region Event handlers

        /// <summary>
        /// Loading of the page
        /// </summary>
        /// <param name="sender">Object calling this page</param>
        /// <param name="e">EventArgs</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the shared stylesheets for the listed groups, passed as one
            // semicolon-separated string.
            EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");
            EvbeDex.Web.RadHelper.Setup(RadWindowManager1, Page);

            RadWindowManager1.Visible = true;
        }
        #endregion

        protected override void OnPreRender(EventArgs e)
        {

            // Reads TipText from the content page cast to CustomPage; the cast yields null for any
            // other page type, so this master needs a CustomPage content page.
            if (!string.IsNullOrEmpty((Page as SSWeb.HelperClasses.CustomPage).TipText))
            {
                litTipText.Text = (Page as SSWeb.HelperClasses.CustomPage).TipText;
                TipTextDiv.Visible = true;
            }
            else TipTextDiv.Visible = false;
            base.OnPreRender(e);
        }

        #region Designer generated code

        /// <summary>
        /// Controls declared in the master markup, assigned by ASP.NET when the control tree is
        /// built.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected EvbeDex.Web.Controls.FavIconControl FavIcon1;
        protected SSWeb.UserControls.CommonScripts Scripts1;
        protected System.Web.UI.WebControls.ContentPlaceHolder Scripts;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager2;
        protected EvbeDex.Web.Controls.CustomPageTitle CustomPageTitle1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl TipTextDiv;
        protected System.Web.UI.WebControls.Literal litTipText;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.WebControls.ContentPlaceHolder LPH;
        protected System.Web.UI.WebControls.ContentPlaceHolder MPH;
        protected System.Web.UI.WebControls.ContentPlaceHolder BPH;
        protected System.Web.UI.WebControls.ContentPlaceHolder BrPH;
        protected System.Web.UI.WebControls.Literal lblCopyright;
        protected RadWindowManager RadWindowManager1;
        protected RadWindow HelpWindow;
        protected RadWindow LogoutWindow;
        protected RadWindow ConfirmWindow;
        protected RadWindow GenericWindow;

        #endregion
    }
}
