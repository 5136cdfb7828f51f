/*
 * Marks the signed-in account's site for reprocessing when the popup's OK button is clicked. The
 * site's settings are saved with the "reprocessing" action, the service is told to update that
 * site, and the site's query cache is cleared. A client startup script that calls btnOK_Click() is
 * then registered. The script is registered whether or not the save worked; a failure only sets
 * ResultFailure.
 */
using System;
using EvbeDex.Common;
using EvbeDex.Web;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SSWeb.Client.Popups
{
    public class Reprocess : SSWeb.HelperClasses.CustomPage
    {
        protected EvbeDex.Web.Controls.GlobalizedLabel lblReprocess;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnOk;

        protected override void OnInit(EventArgs e)
        {
            // Only OK has a server handler.
            this.btnOk.Click += new EventHandler(btnOk_Click);
            base.OnInit(e);
        }

        /// <summary>
        /// Saves and closes the window.
        /// </summary>
        private void btnOk_Click(Object sender, EventArgs e)
        {
            Save();
            ScriptManager.RegisterStartupScript(this.Page, GetType(), "OkWindow", "btnOK_Click();", true);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Marks the site for reprocessing.
        /// </summary>
        private void Save()
        {
            try
            {
                HelperClasses.Authentication acct = HelperClasses.Authentication.ActiveAccount;
                // The site to reprocess is the active account's site, so this popup can only act
                // on the caller's own site.
                SmarterStats.Config.ConfigSiteSettings css = SmarterStats.Config.ConfigSiteSettings.GetOne(acct.SiteID);
                css.CurrentAction = "reprocessing";
                css.Save();

                // The settings are saved before the service is notified, so the update sees the
                // new action.
                HelperClasses.ServiceCommunication.updateOneSite(css.SiteID);
                HelperClasses.ServiceCommunication.ClearQuerySiteCache(css.SiteID.ToString());
            }
            catch
            {
                ResultFailure = GlobalString("@Error_SaveFailed");
                return;
            }
        }
    }
}
