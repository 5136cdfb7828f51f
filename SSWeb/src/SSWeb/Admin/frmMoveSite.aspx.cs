/*
 * Admin page that moves a site's logs and settings to another log server. On first load it reads
 * SiteID from the query string and shows the site, its current server, the other servers and four
 * path settings. It disables the form when the site is on localhost or fewer than two servers
 * exist. Save reads SiteID from the query string again and the target from the drop-down, and
 * refuses localhost on either side. It then calls the site admin service and redirects when the
 * reply starts with "OK".
 */
namespace SSWeb.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.Web.Controls;
	using SmarterStats.Config;


	public class frmMoveSite : SSWeb.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteId2;
		protected System.Web.UI.WebControls.Label lblSiteID;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteName2;
		protected System.Web.UI.WebControls.Label lblSiteName;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label2;
		protected System.Web.UI.WebControls.Label lblServerCurrent;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label4;
		protected System.Web.UI.WebControls.DropDownList lstDestinationServer;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label5;
		protected System.Web.UI.WebControls.TextBox SmarterLogPath;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label6;
		protected System.Web.UI.WebControls.TextBox LogPath;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label7;
		protected System.Web.UI.WebControls.TextBox LogExportPath;
		protected EvbeDex.Web.Controls.GlobalizedLabel Label8;
		protected System.Web.UI.WebControls.TextBox LogExportURL;
	
        /// <summary>
        /// Handlers are attached before base.OnInit, so Page_Load is registered before the Load
        /// event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.Load += new EventHandler(this.Page_Load);
            base.OnInit(e);
        }
		
		#region Event Handlers
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on every request, postbacks included. Response.Redirect(string) ends the
			// response, so nothing below runs for this licence type.
			if (HelperClasses.Licensing.Licensing.Functionality == SSWeb.HelperClasses.Licensing.FunctionalityKeyType.Professional)
				Response.Redirect("frmSites.aspx");
				
			if (!Page.IsPostBack)
			{
				ErrorText = "";

				// A missing or empty SiteID sends the user back to the site list. The form is
				// filled only on the first request, and postbacks keep the edited values.
				if (Request.QueryString["SiteID"] != null && Request.QueryString["SiteID"] != "")
				{
					ShowSite(Convert.ToInt32(Request.QueryString["SiteID"]));
				}
				else
				{
					Response.Redirect("frmSites.aspx");
				}
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("~/admin/frmSites.aspx");
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			DoMove();
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Move the log files and settings for this site to a new 
		/// log server.
		/// </summary>
		private void DoMove()
		{	
			Services.SiteAdmin admin = new Services.SiteAdmin();
			string ret = "";
			// The site comes from the query string again, not from the label shown, so the URL
			// must keep SiteID across the postback.
			ConfigSite s = ConfigSite.GetOne(Convert.ToInt32(Request.QueryString["SiteID"]));
			ConfigServer serverCurr = s.GetServer();
			ConfigServer serverDest = ConfigServer.GetOne(Convert.ToInt32(lstDestinationServer.SelectedItem.Value));

            // Rechecked at save time with trimmed IPs, because the destination is known only now.
            if (serverCurr.IP.Trim() == "127.0.0.1" || serverDest.IP.Trim() == "127.0.0.1")
            {
                base.ResultFailure = PageString("Error_CannotMoveSiteToOrFromLocalhost");
                return;
            }

			// The four text boxes are passed as the user edited them, which may differ from the
			// stored settings.
			ret = admin.internalMoveSite(Convert.ToInt32(Request.QueryString["SiteID"]), Convert.ToInt32(lstDestinationServer.SelectedItem.Value), SmarterLogPath.Text, LogPath.Text, LogExportPath.Text, LogExportURL.Text);
			
			// The move service reports success as a string beginning with "OK"; anything else, its
			// own "ERROR" text or a remote check's status, is shown and traced, and the user stays
			// on the page.
			if (!ret.StartsWith("OK"))
			{
				ErrorText = ret;
				SSWeb.HelperClasses.Utility.Log.Trace(ErrorText, "99");
			}
			else
			{
				// Success returns to the site list with the moved site's ID.
				Response.Redirect("frmSites.aspx?siteID=" + Request.QueryString["SiteID"]);
			}
		}
		
		/// <summary>
		/// Toggles only the inputs; the save button's visibility is set separately by the caller.
		/// </summary>
		private void Enable(bool enable)
		{
			lstDestinationServer.Enabled = enable; 
			SmarterLogPath.Enabled       = enable;
			LogPath.Enabled              = enable;
			LogExportPath.Enabled        = enable;
			LogExportURL.Enabled         = enable;
		}

        /// <summary>
        /// Show the site for moving
        /// </summary>
        /// <param name="SiteID">The ID of the site to display</param>
		private void ShowSite(int SiteID)
		{
			try
			{
				ConfigSite s = ConfigSite.GetOne(SiteID);
				lblSiteID.Text = s.ID.ToString();
				ConfigServer serverCurr = s.GetServer();

                // In both refusal cases below, the labels and server list are still filled so the
                // page can show the site.
                if (serverCurr.IP == "127.0.0.1")
                {
                    ErrorText = PageString("Error_CannotMoveSiteToOrFromLocalhost");
                    btnSave.Visible = false;
                    Enable(false);
                }
                else if (ConfigServer.GetAll().Length < 2)
                {
                    ErrorText = PageString("Error_TwoServersMustExistToMove");
                    btnSave.Visible = false;
                    Enable(false);
                }
                else
                {
                    Enable(true);
                    btnSave.Visible = true;
                }

				lblServerCurrent.Text = serverCurr.Name + " (" + serverCurr.ID + ")";
				lblSiteName.Text = s.Name;
				
				lstDestinationServer.Items.Clear();
				ConfigServer[] servers = ConfigServer.GetAll();
				foreach (ConfigServer s2 in servers)
				{
					// Leaves out the current server. Example: servers 1, 2 and 3 with current 2
					// list "name (1)" and "name (3)" with values "1" and "3".
					if (serverCurr.ID != s2.ID)
						lstDestinationServer.Items.Add(new ListItem(s2.Name + " (" + s2.ID + ")", s2.ID.ToString()));
				}
				
				// Get the settings to know where the files go
				ConfigSiteSettings siteCfg = s.GetSiteSettings();
				SmarterLogPath.Text    = siteCfg.SmarterLogPath;
				LogPath.Text           = siteCfg.LogFilePath;
				LogExportPath.Text	   = siteCfg.LogFileExportPath;
				LogExportURL.Text	   = siteCfg.LogFileExportPathURL;
			}
			catch
			{
				// Any load failure, including an unknown site ID, shows one generic message.
				base.ResultFailure = GlobalString("@Error_LoadingFailed");
			}
		}
		#endregion
	}
}
