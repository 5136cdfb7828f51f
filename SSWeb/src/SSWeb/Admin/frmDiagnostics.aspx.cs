/*
 * Runs consistency checks on the configuration on one background thread shared by all requests,
 * and shows the accumulated report. The start button fills in the thread's options and scope from
 * the SiteID and ServerID query strings, then starts it unless a run is already alive. Timer1 then
 * polls on each tick until PercentComplete reaches 100 and copies Results into txtResults. The
 * worker first runs remote history and zip checks on each server, then checks each site's
 * settings, server link and user list.
 */
using System;
using System.Collections;
using System.Data;
using SmarterStats.Config;
using System.Threading;
using System.Text;

namespace SSWeb.Admin
{
	public class frmDiagnostics : SSWeb.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnStartCheck;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnBack;
        protected System.Web.UI.UpdatePanel updatePnl;
        protected EvbeDex.Web.Controls.WarningMessage lblMessage;
        protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL4;
        protected System.Web.UI.WebControls.Label lblSiteID;
        protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL5;
        protected System.Web.UI.WebControls.Label lblSiteName;
        protected System.Web.UI.WebControls.CheckBox chkXML;
        protected System.Web.UI.WebControls.CheckBox chkSiteHistory;
        protected System.Web.UI.WebControls.CheckBox chkZipFiles;
        protected System.Web.UI.WebControls.TextBox txtResults;
        protected System.Web.UI.Timer Timer1;

        /// <summary>
        /// Keys passed to PageString for localized text. SiteX and AllSitesForServerX are format
        /// strings that take the name or ID as {0}.
        /// </summary>
        protected const string PAGE_SiteX = "SiteX";
        protected const string PAGE_DefaultTip = "DefaultTip";
        protected const string PAGE_AllSitesForServerX = "AllSitesForServerX";
        protected const string PAGE_AllSites = "AllSites";
        protected const string PAGE_CompletedLine = "CompletedLine";
        protected const string PAGE_NowChecking = "NowChecking";
        protected const string PAGE_NotStarted = "NotStarted";

        /// <summary>
        /// Static, so one diagnostic run and its report are shared by every request and user.
        /// Locking on it below makes the check-and-start step happen one request at a time.
        /// </summary>
        public static DiagnosticThread diagThread = new DiagnosticThread();
        
        protected override void OnInit(EventArgs e)
        {
            this.btnStartCheck.Click += new System.EventHandler(this.StartCheckButton_Click);
            this.btnBack.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            base.OnInit(e);
        }

        #region --[ Local Methods ]---------------------------------------------

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
                // A missing SiteID converts to 0, because Convert.ToInt32 of null returns 0.
                ShowSite(Convert.ToInt32(Request.QueryString["SiteID"]));

                LabelItems();
			}
		}

		private void LabelItems()
		{
            chkSiteHistory.Text = PageString("CheckSiteHistory+");
			chkXML.Text = PageString("CheckXML+");
            chkZipFiles.Text = PageString("CheckZipFiles+");
            // The wait message is shown from the first load until the report replaces it.
            lblMessage.Text = GlobalString("@PleaseWait");
            lblMessage.Visible = true;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("~/admin/frmSites.aspx");
		}

        #region Async version

        private void StartCheckButton_Click(object sender, EventArgs e)
        {
            // Enabling the timer is what drives Timer1_Tick to poll for progress after this
            // postback.
            Timer1.Enabled = true;
            lock (diagThread) {
                // Options are only replaced when no run is alive. Otherwise the running check
                // keeps its settings and this click just shows its current output.
                if (diagThread.thd == null || !diagThread.thd.IsAlive) {
                    diagThread.DoXml = chkXML.Checked;
                    diagThread.DoHistory = chkSiteHistory.Checked;
                    diagThread.DoZip = chkZipFiles.Checked;
                    // 0 means no limit. Resetting both stops a previous run's scope from carrying
                    // over.
                    diagThread.LimitToSite = 0;
                    diagThread.LimitToServer = 0;

                    // A malformed ID is ignored and leaves the limit at 0, so the check runs
                    // unlimited.
                    try {
                        if (Request.QueryString["SiteID"] != null && Request.QueryString["SiteID"].Length > 0) {
                            diagThread.LimitToSite = Convert.ToInt32(Request.QueryString["SiteID"]);
                        }
                    } catch { }
                    try {
                        if (Request.QueryString["ServerID"] != null && Request.QueryString["ServerID"].Length > 0) {
                            diagThread.LimitToServer = Convert.ToInt32(Request.QueryString["ServerID"]);
                        }
                    } catch { }

                    diagThread.EnsureStarted();
                }
            }

            StringBuilder sb = new StringBuilder();
            // EnsureStarted resets PercentComplete to 0, so 100 here means the run has already
            // finished.
            if (diagThread.PercentComplete == 100) {
                string strScope = GetScopeString(diagThread.LimitToServer.ToString(), diagThread.LimitToSite.ToString());
                sb.AppendFormat("<b>" + PageString(PAGE_CompletedLine) + "</b><br>", strScope);
            }
            sb.Append(diagThread.Results);
            txtResults.Text = sb.ToString();
        }

        /// <summary>
        /// When the run is complete, the report is headed by the completed line with its scope. If
        /// Results is empty, which only happens before any run has finished, the not-started text
        /// is shown instead. Otherwise the request waits until the run ends and then shows the full
        /// results.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            if (diagThread.PercentComplete == 100) {
                if (diagThread.Results.Length == 0) {
                    sb.Append(PageString(PAGE_NotStarted) + "\r\n");
                } else {
                    string strScope = GetScopeString(diagThread.LimitToServer.ToString(), diagThread.LimitToSite.ToString());
                    sb.AppendFormat(PageString(PAGE_CompletedLine) + "\r\n\r\n", strScope);
                }
                txtResults.Visible = true;
            } else {
                // Checks every 20 ms and only returns once the worker sets PercentComplete to 100.
                while (diagThread.PercentComplete != 100) {
                    Thread.Sleep(20);
                    lblMessage.Text = GlobalString("@PleaseWait");
                }
            }
            sb.Append(diagThread.Results);
            txtResults.Text = sb.ToString();
        }

        /// <summary>
        /// Turns the timer off once the run is complete, but still refreshes on this tick so the
        /// final report is rendered.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            if (diagThread.PercentComplete == 100)
                Timer1.Enabled = false;
            Refresh_Click(this, new EventArgs());
        }

		#endregion

        #endregion

        #region --[ Helper Methods ]---------------------------------------------
		/// <summary>
		/// Looks up the site by ID and shows its ID and name in the header labels.
		/// </summary>
		private void ShowSite(int SiteID)
		{
			ConfigSite configSite = ConfigSite.GetOne(SiteID);

			lblSiteID.Text = configSite.ID.ToString();
			lblSiteName.Text = configSite.Name;
		}

        /// <summary>
        /// Site scope takes precedence whenever SiteID is non-empty. The server scope is used only
        /// when SiteID is null or empty and ServerID is not "0". For example, ("5", "") formats
        /// AllSitesForServerX with server 5's name. If a lookup fails, the raw ID is formatted
        /// instead. With neither, the text for all sites is returned.
        /// </summary>
        public string GetScopeString(string ServerID, string SiteID)
        {
            if (SiteID != null && SiteID.Length > 0 && SiteID != "")
            {
                try
                {
                    ConfigSite configSite = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                    return string.Format(this.PageString(PAGE_SiteX), configSite.Name);
                }
                catch
                {
                    return string.Format( this.PageString( PAGE_SiteX ), SiteID);
                }
            }
            else if (ServerID != null && ServerID.Length > 0 && ServerID != "0")
            {
                try
                {
                    ConfigServer configServer = ConfigServer.GetOne(Convert.ToInt32(ServerID));
                    return string.Format(this.PageString(PAGE_AllSitesForServerX), configServer.Name);
                }
                catch
                {
                    return string.Format(this.PageString(PAGE_AllSitesForServerX), ServerID);
                }
            }
            return this.PageString(PAGE_AllSites);
        }
        #endregion

		#region --[ Classes ]----------------------------------------------------
        /// <summary>
        /// Holds the options, progress and output of one diagnostic run. Its public fields are
        /// written by the page and read by the worker thread in Go.
        /// </summary>
        public class DiagnosticThread
        {
            public int LimitToSite = 0;
            public int LimitToServer = 0;
            public Thread thd = null;
            public bool DoXml = false;
            public bool DoZip = false;
            public bool DoHistory = false;
            public string CurrentSite = "";
            /// <summary>
            /// Starts at 100 so an idle instance reads as finished. EnsureStarted sets it to 0, and
            /// Go sets it back to 100 when done.
            /// </summary>
            public int PercentComplete = 100;

            private ConfigSite[] sites = new ConfigSite[0];
            private ConfigServer[] servers = new ConfigServer[0];

            /// <summary>
            /// Report buffer. It is replaced with a new builder at the start of each run.
            /// </summary>
            private StringBuilder sb = new StringBuilder();

            public DiagnosticThread()
            { }

            /// <summary>
            /// Returns a snapshot of the report text built so far.
            /// </summary>
            public string Results
            {
                get {return sb.ToString(); }
            }

            /// <summary>
            /// Does nothing while a thread is alive. Otherwise it resets progress and output and
            /// starts Go on a background thread at below-normal priority, so the thread does not
            /// keep the process running.
            /// </summary>
            public void EnsureStarted()
            {
                if (thd != null && thd.IsAlive)
                    return;

                CurrentSite = "";
                PercentComplete = 0;

                this.sb = new StringBuilder();

                thd = new Thread(new ThreadStart(this.Go));
                thd.IsBackground = true;
                thd.Priority = ThreadPriority.BelowNormal;
                thd.Name = "ConfigFilesDiagnostic";
                thd.Start();
            }
            
            /// <summary>
            /// Progress runs 0–50 across servers and 50–100 across sites. With 4 servers, the first
            /// gives Math.Round(1*50/4) = Math.Round(12.5) = 12 under round-half-to-even. With 3
            /// sites, the first gives Math.Round(50+50/3) = 67.
            /// </summary>
            public void Go()
            {
                double NumSites = 0.0;
                double CurrNum = 0.0;
                ConfigSiteSettings configSite = null;
                ConfigUser[] users = new ConfigUser[0];

                this.sb = new StringBuilder();

                // Load the sites and servers
                try
                {
                    // A server limit takes precedence over a site limit. A site limit loads just
                    // that site and the server it belongs to. With neither, all sites and servers
                    // are loaded.
                    if (LimitToServer != 0)
                    {
                        servers = new ConfigServer[] { ConfigServer.GetOne(LimitToServer) };
                        sites = servers[0].GetSites();
                        NumSites = sites.Length;
                    }
                    else if (LimitToSite != 0)
                    {
                        sites = new ConfigSite[] { ConfigSite.GetOne(LimitToSite) };
                        servers = new ConfigServer[] { sites[0].GetServer() };
                        NumSites = sites.Length;
                    }
                    else
                    {
                        sites = ConfigSite.GetAll();
                        servers = ConfigServer.GetAll();
                        NumSites = sites.Length;
                    }
                }
                catch
                {
                    // A load failure is reported, and the loops below then run over the sites and
                    // servers arrays as they stand.
                    sb.Append("    The file Config\\AppSettings.xml is corrupted or contains invalid data.\r\n\r\n");
                }
                
                // For each server
                CurrNum = 0.0;
                foreach (ConfigServer server in servers) {
                    CurrNum++;
                    PercentComplete = (int)Math.Round((CurrNum * 50) / (servers.Length));
                    CurrentSite = "Server: " + server.Name;

                    // On application shutdown the loop stops early, but PercentComplete is still
                    // set to 100 at the end.
                    if (Global.IsApplicationEnding)
                        break;

                    // Sleeping 1 ms between items gives other threads a turn.
                    Thread.Sleep(1);

                    // With a site limit the single-site query is used with that site ID. Otherwise
                    // the server checks all of its sites.
                    if (DoHistory)
                    {
                        // Do site history check
                        try {
                            DataTable dt = null;
                            if (LimitToSite != 0)
                                dt = HelperClasses.ServiceCommunication.ExecuteQuery(server.IP, "select * from check_site_history_one(0,'2000-1-1','2000-1-1',0," + LimitToSite.ToString() + ")", 180000).TableData;
                            else
                                dt = HelperClasses.ServiceCommunication.ExecuteQuery(server.IP, "select * from check_site_history_all", 180000).TableData;

                            // For each row in result
                            foreach (DataRow dr in dt.Rows) {
                                // If we're missing a config file
                                if (dr["status"].ToString() != "OK") {
                                    // Any status other than "OK" is reported for that site.
                                    sb.Append("    The siteconfig.xml file is missing or corrupted for site " + dr["siteid"] + " on server " + server.Name + " (" + server.ID + ").\r\n\r\n");
                                }
                            }
                        } catch (Exception ex) {
                            // Any failure on one server is recorded with the full exception text,
                            // and the loop moves on to the next server.
                            sb.AppendFormat("    Could not perform remote diagnostics on server {0} ({1}).  {2}\r\n\r\n", server.Name, server.ID, ex.ToString());
                        }
                    }

                    if (DoZip) {
                        // Do zip file check
                        try {
                            DataTable dt = null;
                            if (LimitToSite != 0)
                                dt = HelperClasses.ServiceCommunication.ExecuteQuery(server.IP, "select * from check_zip_files_one(0,'2000-1-1','2000-1-1',0," + LimitToSite.ToString() + ")", 180000).TableData;
                            else
                                dt = HelperClasses.ServiceCommunication.ExecuteQuery(server.IP, "select * from check_zip_files_all", 180000).TableData;

                            // For each row in result
                            foreach (DataRow dr in dt.Rows) {
                                // Only the ZIPError and Exception statuses are reported. Any other
                                // status is ignored.
                                if (dr["status"].ToString() == "ZIPError") {
                                    sb.Append("    The file " + dr["fullpath"] + " is corrupted on server " + server.Name + " (" + server.ID + ").\r\n\r\n");
                                }
                                else if (dr["status"].ToString() == "Exception") {
                                    sb.Append("    There was an exception accessing file " + dr["fullpath"] + " on server " + server.Name + " (" + server.ID + "): " + dr["text"] + "\r\n\r\n");
                                }
                            }
                        } catch {
                            // Any failure is reported without details, and checking continues with
                            // the next server.
                            sb.Append("    Could not perform remote zip file check on server " + server.Name + " (" + server.ID + ").\r\n\r\n");
                        }
                    }
                }

                // For each website
                CurrNum = 0.0;
                // When DoXml is off, progress stays at 50 or below until the final set to 100.
                if (DoXml) {
                    foreach (ConfigSite site in sites) {
                        bool bolServerIDExists = false;
                        CurrNum++;
                        PercentComplete = (int)Math.Round(50 + (CurrNum * 50) / (NumSites));
                        CurrentSite = site.Name;

                        if (Global.IsApplicationEnding)
                            break;

                        Thread.Sleep(1);

                        try {
                            // Get the site config
                            configSite = site.GetSiteSettings();
                            // The site's ServerID must match one of the loaded servers. Under a
                            // server limit, that is only the limited server.
                            foreach (ConfigServer server in servers) {
                                if (site.ServerID != server.ID)
                                    bolServerIDExists = false;
                                else {
                                    bolServerIDExists = true;
                                    break;
                                }
                            }

                            if (!bolServerIDExists)
                                sb.Append("    The serverID setting for site ID: " + site.ID + " does not exist in Config\\AppConfig.xml.\r\n\r\n");
                            // Compares the per-site settings file against the site's entry in the
                            // main configuration.
                            if (configSite.ServerID != site.ServerID)
                                sb.Append("    The serverID setting for Config\\Sites\\Site" + site.ID + ".xml does not match that in Config\\AppConfig.xml.\r\n\r\n");
                            if (configSite.DomainName != site.Name)
                                sb.Append("    The DomainName setting for Config\\Sites\\Site" + site.ID + ".xml does not match that in Config\\AppConfig.xml.\r\n\r\n");
                        } catch {
                            sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml is corrupted or contains invalid data.\r\n\r\n");
                        }

                        // ToString is called on both objects as a probe. Any exception it raises
                        // is reported as invalid data.
                        try {
                            // Load config data
                            if (configSite != null)
                                configSite.ToString();
                            site.ToString();
                        } catch {
                            sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains invalid data.\r\n\r\n");
                        }

                        try {
                            // Check users
                            users = site.GetUsers();
                            if (users.Length == 0)
                                sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains no users.  At least one user is required.\r\n\r\n");
                            else {
                                int siteOwnerCount = 0;
                                ArrayList usernames = new ArrayList();
                                bool owner = false;
                                foreach (ConfigUser user in users) {
                                    // Usernames are compared in lower case, so "Admin" and "admin"
                                    // count as duplicates.
                                    if (usernames.Contains(user.UserName.ToLower()))
                                        sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains duplicate users defined for username " + user.UserName + ".\r\n\r\n");
                                    else
                                        usernames.Add(user.UserName.ToLower());

                                    // Counts site owners. Exactly one is required: zero or more
                                    // than one is reported.
                                    if (user.IsSiteOwner) {
                                        owner = true;
                                        siteOwnerCount += 1;
                                    }
                                }

                                if (!owner) {
                                    sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains no user defined site owner.  A site owner must be defined.\r\n\r\n");
                                } else if (siteOwnerCount > 1) {
                                    sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains multiple users defined site owner.  Only one site owner is allowed.\r\n\r\n");
                                }
                            }
                        } catch {
                            sb.Append("    The file Config\\Sites\\Site" + site.ID + ".xml contains invalid data.\r\n\r\n");
                        }
                    }
                }
                
                // A finished run always leaves non-empty Results. Refresh_Click relies on this to
                // tell a finished run from one that never started.
                if (sb.ToString() == "")
                    sb.Append("    No errors found.\r\n\r\n");

                // Set only after all output is appended, so pollers that see 100 read the final
                // report.
                PercentComplete = 100;
                CurrentSite = "";
            }
        }
        #endregion
	}
}
