/*
 * Confirms and starts a reimport for either one site or every site of one server, chosen by the
 * SiteID or ServerID query value. On first load the confirmation note is filled with the site or
 * server name. The OK click then marks the matching site settings with the reimporting action and
 * saves them, and finally runs a client-side btnOK_Click script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;
using EvbeDex.Common;

namespace SSWeb.Admin
{
    public class frmReImport : CustomPage
    {
        protected ButtonBarIcon btnCancel;
        protected ButtonBarIcon btnOk;
        protected GlobalizedLabel lblNoteText;

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // Only the OK button gets a server-side handler here; the cancel button is not wired
            // in this class.
            this.btnOk.Click += new System.EventHandler(this.OKButton_Click);

            this.Load += new System.EventHandler(this.Page_Load);
            base.OnInit(e);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!this.IsPostBack)
            {
                ErrorText = "";
                try
                {
                    string siteId = Request.QueryString["SiteID"];

                    string serverid = Request.QueryString["ServerID"];

                    // SiteID wins when both values are present, and with neither the user is
                    // redirected to the site list. A non-numeric value or a failed lookup lands in
                    // the catch and shows the load error.
                    if(siteId != null && siteId != "")
                        ShowSite(Convert.ToInt32(siteId));
                    else if (serverid != null && serverid != "")
                        ShowServer(Convert.ToInt32(serverid));
                    else
                        Response.Redirect("frmSites.aspx");
                }
                catch
                {
                    ResultFailure = PageString("ErrorLoading");
                }
            }
        }

        private void OKButton_Click(object sender, System.EventArgs e)
        {
            string siteId = Request.QueryString["SiteID"];

            string serverid = Request.QueryString["ServerID"];

            if (siteId != null && siteId != "")
            {
                SmarterStats.Config.ConfigSiteSettings one;

                // After saving, the service is told to refresh this site and its cached query
                // results are cleared.
                one = SmarterStats.Config.ConfigSiteSettings.GetOne(Convert.ToInt32(siteId));
                one.CurrentAction = "reimporting";
                one.Save();
                ServiceCommunication.updateOneSite(one.SiteID);
                ServiceCommunication.ClearQuerySiteCache(one.SiteID.ToString());
            }
            else if (serverid != null && serverid != "")
            {
                SmarterStats.Config.ConfigServer one;

                one = SmarterStats.Config.ConfigServer.GetOne(Convert.ToInt32(serverid));
                SmarterStats.Config.ConfigSite[] sites;
                sites = one.GetSites();
                
                SmarterStats.Config.ConfigSiteSettings temp;
                // Each site of the server gets its own settings object marked and saved in turn.
                foreach (SmarterStats.Config.ConfigSite si in sites)
                {
                    temp = si.GetSiteSettings();
                    temp.CurrentAction = "reimporting";
                    temp.Save();
                }
            }
            // This is registered through ScriptManager so it also runs after a partial postback.
            // It is emitted even when neither query value is present.
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "OkWindow", "btnOK_Click();", true);
        }

        private void ShowSite(int SiteID)
        {
            SmarterStats.Config.ConfigSite current;
            current = SmarterStats.Config.ConfigSite.GetOne(SiteID);
            this.lblNoteText.Text = string.Format(PageString("NoteReimportSite"), current.Name);
        }
        private void ShowServer(int ServerID)
        {
            this.lblNoteText.Text = PageString("NoteReimportServer");

            SmarterStats.Config.ConfigServer one;

            one = SmarterStats.Config.ConfigServer.GetOne(ServerID);


            this.lblNoteText.Text = string.Format(PageString("NoteReimportServer"), one.Name);
        }
    }
}
