/*
 * This confirmation page reprocesses one site whose ID comes from the SiteID query string. The
 * first load shows a note naming the site. OK marks the site's settings as reprocessing, saves
 * them, asks the service to update that site, clears its query cache and registers a startup
 * script that calls the client-side btnOK_Click.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SmarterStats.Config;
using EvbeDex.Common;
using SmarterStats.Data;
using System.Web.UI;

namespace SSWeb.Admin
{
	public class frmReprocessSite : SSWeb.HelperClasses.CustomPage
	{
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnOk;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblNote;
        protected override void OnInit(EventArgs e)
		{
            this.btnOk.Click += new EventHandler(btnOk_Click);
			this.Load += new System.EventHandler(this.Page_Load);
            base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.IsPostBack)
			{
				// Load the site if they clicked the edit button
                if (Request.QueryString["SiteID"] != null && Request.QueryString["SiteID"] != "")
					this.ShowSite(Convert.ToInt32(Request.QueryString["SiteID"]));
			}
		}

        private void ShowSite(int SiteID)
        {
            // -- Load the old site
            try
            {
                ConfigSite site = ConfigSite.GetOne(SiteID);
                // The "Note" page string is a format with {0} for the site name. Any load failure
                // shows the generic loading error instead.
                this.lblNote.Text = string.Format(PageString("Note"), site.Name);
            }
            catch { this.ErrorText = GlobalString("@Error_Loading"); }
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // SiteID is read again from the query string on the postback. A missing value converts
            // to 0.
            ConfigSiteSettings cs = ConfigSiteSettings.GetOne(Convert.ToInt32(Request.QueryString["SiteID"]));
            cs.CurrentAction = "reprocessing";
            cs.Save();
            SSWeb.HelperClasses.ServiceCommunication.updateOneSite(cs.SiteID);
            SSWeb.HelperClasses.ServiceCommunication.ClearQuerySiteCache(cs.SiteID.ToString());
            // The client script is registered only after the save and both service calls have
            // returned.
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "OkWindow", "btnOK_Click();", true);
        }
	}
}
