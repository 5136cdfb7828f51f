/*
 * Runs a first-run setup wizard that collects the admin login, the default log storage path and
 * time zone, and optionally a first site with its local or FTP log source. Each step is a view in
 * a MultiView. The current step index lives in ViewState. Next validates the step with
 * ValidateInput(int) and then shows the following step through WizardStep. Save optionally creates
 * the site through Add, which calls AddSite, then AddAdminUser, then SetSiteSettings, undoing a
 * failed creation. It then writes the app settings, including WelcomeWizardProgress, and
 * redirects. Remote checks are function queries sent through ServiceCommunication to the server
 * named localhost.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Utility;
using SSWeb.HelperClasses.Licensing;
using EvbeDex.Common.TimeZone;

namespace SSWeb.Admin
{
    public partial class frmWelcome : CustomPage
    {
        /// <summary>
        /// Step lastStep - 1 (5) is the finished view. Save stores page + 1, so finishing from step
        /// 5 records 6, and Page_Load then redirects any later visit to default.aspx.
        /// </summary>
        public int lastStep = 6;

        /// <summary>
        /// Reloaded from AppConfigFile in Page_Load on every request. Click handlers run after Load
        /// on a postback, so they can rely on it being set.
        /// </summary>
        private ConfigSettings settings;
        /// <summary>
        /// Receives the parsed site ID from the TryParse in ValidateInput step 3.
        /// </summary>
        private int siteID;

        #region Properties

        /// <summary>
        /// Current wizard step index, kept in ViewState so it survives postbacks. It reads as 0
        /// when nothing has been stored yet.
        /// </summary>
        private int page
        {
            get
            {
                if (this.ViewState["page"] == null)
                    this.ViewState["page"] = 0;
                return (int)this.ViewState["page"];
            }
            set { this.ViewState["page"] = value; }
        }

        /// <summary>
        /// Scans every configured server and returns the ID of the first one whose name,
        /// upper-cased with the invariant culture, equals LOCALHOST. It returns 0 when there is
        /// none. The scan is redone on each access, and both the FTP test and Add use this server.
        /// </summary>
        public int ServerID
        {
            get
            {
                int sID = 0;
                ConfigServer[] servers = ConfigServer.GetAll();
                foreach (ConfigServer s in servers)
                {
                    if (s.Name.ToUpperInvariant() == "LOCALHOST")
                    {
                        sID = s.ID;
                        break;
                    }
                }
                return sID;
            }
        }

        private ConfigSite _editSite = null;

        /// <summary>
        /// Loads the site for EditSiteId on first use and caches it for the request. A null result
        /// is not cached, so the lookup repeats on the next access.
        /// </summary>
        private ConfigSite EditSite
        {
            get
            {
                if (_editSite == null)
                    _editSite = ConfigSite.GetOne(EditSiteId);
                return _editSite;
            }
        }

        #region EditSiteId

        private int _editSiteId = -1;

        /// <summary>
        /// Reads the SiteId query parameter once per request and caches it, with -1 meaning not
        /// read yet. For example, ?SiteId=12 gives 12, while a missing or non-integer value such as
        /// ?SiteId=abc gives 0.
        /// </summary>
        int EditSiteId
        {
            get
            {
                if (_editSiteId != -1)
                    return _editSiteId;

                // Take it from the querystring
                string urlSiteID = Request.QueryString["SiteId"];
				int parseSiteID = 0;
                if (!string.IsNullOrEmpty(urlSiteID) && Int32.TryParse(urlSiteID, out parseSiteID))
                    _editSiteId = parseSiteID;
                else
                    _editSiteId = 0;

                return _editSiteId;
            }
        }
        #endregion
        
        /// <summary>
        /// Server ID of the site named in the query string, or 0 when that site does not exist.
        /// </summary>
        public int EditServerId
        {
            get
            {
                if (EditSite != null)
                    return EditSite.ServerID;

                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Wires the Load and button handlers before base.OnInit runs, so they are attached before
        /// the page raises its Load and postback events.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Load += new EventHandler(Page_Load);
            this.btnBack.Click += new EventHandler(btnBack_Click);
            this.btnNext.Click += new EventHandler(btnNext_Click);
            this.btnSave.Click += new EventHandler(btnSave_Click);
            this.btnFtpTestButton.Click += new EventHandler(btnFtpTestButton_Click); 

            base.OnInit(e);
        }

        /// <summary>
        /// On the first request it fills the controls and resumes the wizard at the stored
        /// progress, or leaves for default.aspx once the wizard is complete. Postbacks keep the
        /// control values and step from view state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            settings = AppConfigFile.Settings;

            if (!IsPostBack)
            {
                btnHelp.NavigateTarget = "HelpWindow";
                btnHelp.NavigateURL = Util.GetHelpUrl() + "&page=GettingStarted";

                SetFields();

                // Progress below lastStep means the wizard is unfinished, so it reopens at the
                // step saved last time.
                if (settings.WelcomeWizardProgress < lastStep)
                {
                     // The password fields are labeled optional unless the stored username and
                     // password both still equal the literal checked here. A blank password entry
                     // at step 0 then keeps the stored password, because ViewState["password"] is
                     // replaced only by non-empty input.
                     if (settings.SmarterStatsAdmin != "admin" || settings.SmarterStatsPassword != "admin")
                    {
                        lblOptionalPass.Text = GlobalString("@Optional");
                        lblOptionalVerifyPass.Text = GlobalString("@Optional");
                     }
                    // Called with next = false, so resuming at step 3 shows the add-site view
                    // instead of jumping ahead.
                    page = settings.WelcomeWizardProgress;
                    WizardStep(settings.WelcomeWizardProgress, false);
                }
                else
                    Response.Redirect(EvbeDex.Web.WebPath.VirtualAppPath + "default.aspx");
            }
        }

        /// <summary>
        /// Builds a testftpserver call from the FTP fields, with single quotes doubled inside each
        /// quoted argument, and runs it on the localhost server. It reads Success and Message from
        /// the first row. Two known failure messages get their own texts, and any other failure
        /// gets the general one. Any exception, including a missing server, no rows or a connection
        /// error, shows the could-not-connect message.
        /// </summary>
        void btnFtpTestButton_Click(object sender, EventArgs e)
        {
            // test button
            try
            {
                string strSQL = string.Format("select * from testftpserver('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');", txtFtpServer.Text.Replace("'", "''"), txtFtpPort.Text.Replace("'", "''"), txtFtpDirectory.Text.Replace("'", "''"), txtFtpUsername.Text.Replace("'", "''"), txtFtpPassword.Text.Replace("'", "''"), txtWildcardFTP.Text.Replace("'", "''"));
                ConfigServer server = ConfigServer.GetOne(ServerID);
                DataTable dt = ServiceCommunication.ExecuteQuery(server.IP, strSQL).TableData;
                bool bRes = (bool)dt.Rows[0]["Success"];
                string strMsg = (string)dt.Rows[0]["Message"];
                if (bRes)
                {
                    ResultSuccess = GlobalString("@FtpTestSucceeded");
                }
                else
                {
                    if (strMsg == "No files")
                        ResultFailure = GlobalString("@FtpTestSucceededButNoLogFilesFound");
                    else if (strMsg == "Could not find directory")
                        ResultFailure = GlobalString("@FtpTestFailedCoundNotFindDirectory");
                    else
                        ResultFailure = GlobalString("@FtpTestFailed");
                }
            }
            catch
            {
                ResultFailure = GlobalString("@FtpTestFailedCouldNotConnect");
            }
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Advances only when the current step validates. Passing next = true lets WizardStep skip
        /// the site steps when No was chosen.
        /// </summary>
        void btnNext_Click(object sender, EventArgs e)
        {
            if (ValidateInput(page))
            {
                page++;
                WizardStep(page, true);
            }
        }

        /// <summary>
        /// Step 4 is reached after a decrement only from step 5. If No is checked, the user skipped
        /// steps 3 and 4, so Back goes to 2 instead. Example: choosing No at step 2 makes Next jump
        /// to 5, and Back from there goes 5, then 4, then 2.
        /// </summary>
        void btnBack_Click(object sender, EventArgs e)
        {
            page--;
            if (page == 4 && rdoNo.Checked)
                page = page - 2;
            
            WizardStep(page, false);
        }

        /// <summary>
        /// Creates a site only when Yes is checked and a site name was entered. Any error text
        /// leaves the app settings unwritten and shows that text. Otherwise it stores the
        /// credentials, log path, time zone and progress (page + 1, so 6 from the last step) and
        /// redirects home.
        /// </summary>
        private void Save()
        {
            string errorText = "";

            if (rdoYes.Checked && txtSiteName.Text.Length > 0)
                Add(out errorText);

            if (errorText == "")
            {
                page++;
                settings.SmarterStatsAdmin = txtAdminUsername.Text;
                // Holds the stored password set by SetFields, replaced only by a non-empty
                // password entered at step 0.
                settings.SmarterStatsPassword = ViewState["password"] as string;
                settings.DefaultSmarterLogDir = txtSmarterLogsPath.Text;
                settings.DefaultTimeZone = Convert.ToInt32(lstTimeZone.SelectedValue);
                settings.WelcomeWizardProgress = page;
                AppConfigFile.Settings = settings;
                Response.Redirect(EvbeDex.Web.WebPath.VirtualAppPath + "default.aspx");
            }
            else
                ResultFailure = errorText;
        }

        #region Default Values

        /// <summary>
        /// A stored value of -1 means no default time zone is set. The index of the machine's
        /// current zone is used instead, or 85 if that lookup throws.
        /// </summary>
        private int GetDefaultTimeZone()
        {
            int defaultTZ = settings.DefaultTimeZone;
            if (defaultTZ == -1)
            {
                try
                {
                    defaultTZ = TimeZoneImporter.GetCurrentTimeZone().Index;
                }
                catch { defaultTZ = 85; }
            }

            return defaultTZ;
        }
        #endregion

        /// <summary>
        /// Runs only on the first request. The list items added here persist across postbacks
        /// through view state, which is why the lists are not rebuilt later.
        /// </summary>
        private void SetFields()
        {
            SetTimeZones();

            txtAdminUsername.Text = settings.SmarterStatsAdmin;
            ViewState["password"] = settings.SmarterStatsPassword;

            //Set the default timezone
            SetListValue(lstTimeZone, GetDefaultTimeZone().ToString());

            //Set the default path
            this.txtSmarterLogsPath.Text = settings.DefaultSmarterLogDir;

            //Set default siteID
            txtSiteId.Text = ConfigSite.GetFreeSiteID().ToString();

            rdoNo.Text = GlobalString("@NoAddSite");
            rdoYes.Text = GlobalString("@YesAddSite");

            //Set the default log format
            lstLogFormat.Items.Add(new ListItem(GlobalString("@AutoDetect"), "auto"));
            // Auto-detect is selected while it is the only item, so it stays the default after the
            // concrete formats are appended.
            SetListValue(lstLogFormat, "auto");
            lstLogFormat.Items.Add(new ListItem(GlobalString("@IISW3CexLogFormat"), "W3Cex"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@IISMicrosoftLogFormat"), "IIS"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@IISNCSALogFormat"), "NCSA"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheCLF"), "ApacheCLF"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheNCSAEx"), "ApacheNCSAEx"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@IPlanetLogFormat"), "IPlanetCLF"));
            lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_CLF"), "CLF"));

            // ftp log formats
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@IISW3CexLogFormat"), "W3Cex"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@IISMicrosoftLogFormat"), "IIS"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@IISNCSALogFormat"), "NCSA"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheCLF"), "ApacheCLF"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheNCSAEx"), "ApacheNCSAEx"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@IPlanetLogFormat"), "IPlanetCLF"));
            lstLogFormatFTP.Items.Add(new ListItem(GlobalString("@LogType_Friendly_CLF"), "CLF"));

            // log locations
            lstLogLocation.Items.Clear();
            lstLogLocation.Items.Add(new ListItem(GlobalString("@LocalOrUNCPath"), "Local"));
            lstLogLocation.Items.Add(new ListItem(GlobalString("@FTP"), "FTP"));
            // Local is selected by default, so step 4 shows the local-path view until the user
            // picks FTP.
            lstLogLocation.Items[0].Selected = true;

            // ftp intervals
            lstFtpInterval.Items.Clear();
            lstFtpInterval.Items.Add(new ListItem(GlobalString("@EveryHour"), "1"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 2), "2"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 3), "3"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 4), "4"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 5), "5"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 6), "6"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXHours"), 12), "12"));
            lstFtpInterval.Items.Add(new ListItem(GlobalString("@EveryDay"), "24"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXDays"), 2), "48"));
            lstFtpInterval.Items.Add(new ListItem(string.Format(GlobalString("@EveryXDays"), 3), "72"));
            lstFtpInterval.Items.Add(new ListItem(GlobalString("@EveryWeek"), "168"));

            btnFtpTestButton.Text = GlobalString("@FtpTest");
        }

        /// <summary>
        /// Fills the time zone list from the imported defaults, with each zone's Index as the item
        /// value so GetDefaultTimeZone's result can be selected. A name longer than 40 characters
        /// is cut to 37 plus "...", giving exactly 40.
        /// </summary>
        private void SetTimeZones()
        {
            this.lstTimeZone.Items.Clear();

            // Import the default timezones
            var defaultTimeZones = TimeZoneImporter.ImportDefaults();
            foreach (EvbeDex.Common.TimeZone.TimeZoneInfo tz in defaultTimeZones)
            {
                string tzName = tz.ToString();
                if (tzName.Length > 40)
                    tzName = tzName.Substring(0, 37) + "...";

                ListItem i = new ListItem(tzName, tz.Index.ToString());
                this.lstTimeZone.Items.Add(i);
            }
        }

        /// <summary>
        /// Sets the left-hand text and the active view for a step, then updates the buttons. A step
        /// outside 0–5 changes no view but still updates the buttons.
        /// </summary>
        private void WizardStep(int step, bool next)
        {
            switch (step)
            {
                case 0:
                    lblLeftTextArea.Text = PageString("SystemInfoStep");
                    mvWizard.SetActiveView(ViewUserPass);
                    break;
                case 1:
                    lblLeftTextArea.Text = PageString("SiteDefaultsStep");
                    mvWizard.SetActiveView(ViewSiteDefaults);
                    break;
                case 2:
                    lblLeftTextArea.Text = PageString("AddSiteQuestionStep");
                    mvWizard.SetActiveView(ViewAddSiteQuestion);
                    break;
                case 3:
                    // With No chosen and moving forward, it sets both page and step to 5 and
                    // recurses, so the wizard goes straight to the done view. Moving back, or
                    // resuming from Page_Load, still shows the add-site view.
                    if (rdoNo.Checked)
                    {
                        if (next)
                        {
                            page = step = 5;
                            WizardStep(step, true);
                        }
                        else
                        {
                            lblLeftTextArea.Text = PageString("AddSiteStep");
                            mvWizard.SetActiveView(ViewAddSite);
                        }
                    }
                    else
                    {
                        lblLeftTextArea.Text = PageString("AddSiteStep");
                        mvWizard.SetActiveView(ViewAddSite);
                    }
                    break;
                case 4:
                    // Index 0 is the Local item added in SetFields. Any other selection shows the
                    // FTP view.
                    if (lstLogLocation.SelectedIndex == 0)
                    {
                        lblLeftTextArea.Text = PageString("Logs");
                        mvWizard.SetActiveView(ViewLogLocation);
                    }
                    else
                    {
                        lblLeftTextArea.Text = PageString("LogsFTP");
                        mvWizard.SetActiveView(ViewLogLocationFTP);
                    }
                    break;
                case 5:
                    lblLeftTextArea.Text = string.Empty;
                    mvWizard.SetActiveView(ViewDone);
                    break;
            }

            // Also runs after the recursive call for step 3, and since step was reassigned to 5 it
            // sets the same buttons again.
            IsLastStep(step);
        }

        /// <summary>
        /// On step lastStep - 1 it swaps Next for Save and leaves Back as it was. On every other
        /// step Next is shown and Back is hidden only on step 0.
        /// </summary>
        private void IsLastStep(int step)
        {
            if (step == lastStep - 1)
            {
                this.btnNext.Visible = false;
                this.btnSave.Visible = true;
            }
            else
            {
                this.btnNext.Visible = true;
                this.btnSave.Visible = false;

                if (step != 0)
                    this.btnBack.Visible = true;
                else
                    this.btnBack.Visible = false;
            }
        }

        /// <summary>
        /// Validates the fields of one step, setting ResultFailure and returning false at the first
        /// failure. Steps without a case, such as 2 and 5, always pass.
        /// </summary>
        private bool ValidateInput(int pageIndex)
        {
            switch (pageIndex)
            {
                case 0:
                    // While the stored password is still the literal checked here, both a username
                    // and a password are required. Afterwards only the username is required and a
                    // blank password keeps the stored one.
                    if (settings.SmarterStatsPassword == "admin")
                    {
                        //Make sure there was something
                        if (txtAdminUsername.Text.Trim().Length == 0)
                        {
                            ResultFailure = GlobalString("@Error_AdminUsernameBlank");
                            return false;
                        }
                        else if (txtAdminPassword.Text.Trim().Length == 0)
                        {
                            ResultFailure = GlobalString("@Error_AdminPasswordBlank");
                            return false;
                        }
                        if (txtAdminPassword.Text != txtVerifyAdminPassword.Text)
                        {
                            ResultFailure = GlobalString("@ErrorPasswordNoMatch");
                            return false;
                        }
                    }
                    else
                    {
                        if (txtAdminUsername.Text.Trim().Length == 0)
                        {
                            ResultFailure = GlobalString("@Error_AdminUsernameBlank");
                            return false;
                        }
                        if (txtAdminPassword.Text != txtVerifyAdminPassword.Text)
                        {
                            ResultFailure = GlobalString("@ErrorPasswordNoMatch");
                            return false;
                        }
                    }

                    // A non-empty entry replaces the password that Save will write. A blank one
                    // leaves the stored password in ViewState.
                    if (txtAdminPassword.Text.Length > 0)
                    {
                        ViewState["password"] = txtAdminPassword.Text;
                    }
                    return true;
                case 1:
                    // The path must be at least 4 characters long. Add later applies
                    // ValidateInput(out), which requires a non-empty path containing a backslash.
                    if (txtSmarterLogsPath.Text.Length < 4)
                    {
                        ResultFailure = GlobalString("@Error_SmarterLogPath");
                        return false;
                    }
                    break;
                case 3:
                    if (!Int32.TryParse(txtSiteId.Text, out siteID))
                    {
                        ResultFailure = GlobalString("@Error_SiteIDMustBeNumeric");
                        return false;
                    }

                    if (txtSiteId.Text == "")
                    {
                        ResultFailure = GlobalString("@Error_SiteIDBlank");
                        return false;
                    }

                    if (!IsNumeric(txtSiteId.Text))
                    {
                        ResultFailure = GlobalString("@Error_SiteIDMustBeNumeric");
                        return false;
                    }

                    // Rejects an ID that already belongs to a site. AddSite checks this again when
                    // it creates the site.
                    if (ConfigSite.GetOne(Convert.ToInt32(txtSiteId.Text)) != null)
                    {
                        ResultFailure = GlobalString("@Error_SiteAlreadyExists");
                        return false;
                    }

                    txtSiteName.Text = txtSiteName.Text.Trim();
                    if (txtSiteName.Text == "" || txtSiteName.Text.ToLower() == "http://")
                    {
                        ResultFailure = GlobalString("@Error_SiteNameBlank");
                        return false;
                    }

                    if (txtSiteName.Text.ToLower().StartsWith("http://"))
                        txtSiteName.Text = txtSiteName.Text.Substring(7);

                    // check admin window data
                    string strAdminTemp = "";
                    string strPassTemp = "";
                    // The owner name and password are trimmed only for this emptiness check. The
                    // text boxes keep their original values.
                    strAdminTemp = txtAdminNewUserName.Text.Trim();
                    strPassTemp = txtAdminNewPassword.Text.Trim();
                    if (strAdminTemp.Length == 0)
                    {
                        ResultFailure = GlobalString("@Error_AdminUsernameBlank");
                        return false;
                    }
                    else if (strPassTemp.Length == 0)
                    {
                        ResultFailure = GlobalString("@Error_AdminPasswordBlank");
                        return false;
                    }
                    break;
                case 4:
                    if (lstLogLocation.SelectedValue == "Local")
                    {
                        txtWildcard.Text = txtWildcard.Text.Trim();

                        // The wildcard must contain * or ?. For example, "*.log" passes, while
                        // "access.log" fails here and "*" or "*.*" fails the next check.
                        if (txtWildcard.Text.IndexOf('*') == -1	&& txtWildcard.Text.IndexOf('?') == -1)
                        {
                            ResultFailure = GlobalString("@Error_LogWildcardsNotFound");
                            return false;
                        }
                        if (txtWildcard.Text == "*" || txtWildcard.Text == "*.*")
                        {
                            ResultFailure = GlobalString("@Error_LogWildcardsRequireExtension");
                            return false;
                        }

                        txtLogFileDirectory.Text = txtLogFileDirectory.Text.Trim();
                        if (txtLogFileDirectory.Text == "")
                        {
                            ResultFailure = GlobalString("@Error_LogFileLocationBlank");
                            return false;
                        }

                        // Requires a backslash anywhere in the directory, so "D:\logs" passes and
                        // "logs" fails.
                        if (txtLogFileDirectory.Text.IndexOf('\\') == -1)
                        {
                            ResultFailure = GlobalString("@Error_LogLocationMissingBackslash");
                            return false;
                        }
                    }
                    else
                    {
                        txtFtpServer.Text = txtFtpServer.Text.Trim();
                        if (txtFtpServer.Text == "")
                        {
                            ResultFailure = GlobalString("@Error_FtpServerBlank");
                            return false;
                        }

                        txtFtpPort.Text = txtFtpPort.Text.Trim();
                        if (txtFtpPort.Text == "")
                        {
                            ResultFailure = GlobalString("@Error_FtpPortBlank");
                            return false;
                        }
                        txtFtpUsername.Text = txtFtpUsername.Text.Trim();
                        if (txtFtpUsername.Text == "")
                        {
                            ResultFailure = GlobalString("@Error_FtpUsernameBlank");
                            return false;
                        }
                        
                        // Runs after the blank check, because IsNumeric accepts an empty string.
                        if (!this.IsNumeric(txtFtpPort.Text))
                        {
                            ResultFailure = GlobalString("@Error_FtpPortMustBeNumeric");
                            return false;
                        }
                        
                        // FTP logs cannot be auto-detected, so a concrete format is required. The
                        // check reads lstLogFormatFTP, the list whose value SetSiteSettings stores for FTP.
                        if (lstLogFormatFTP.SelectedValue == "auto")
                        {
                            ResultFailure = GlobalString("@WarningAutoDetect");
                            return false;
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns true with errorText empty on success. The steps run in this order: licence
        /// limit, log path check, localhost server lookup, a remote probe of the log source,
        /// creating the site and owner, then saving the site settings. Each failure puts a message
        /// in errorText and returns false.
        /// </summary>
        private bool Add(out string errorText)
        {
            errorText = "";
            if (Licensing.CheckIsOverLimit())
            {
                errorText = GlobalString("@SiteLimitReached");
                return false;
            }

            if (!ValidateInput(out errorText))
                return false;

            ConfigServer server = ConfigServer.GetOne(this.ServerID);
            if (server == null)
            {
                errorText = GlobalString("@Error_ServerDoesNotExist");
                return false;
            }
            DataTable dt;
            string strSQL;
            try
            {
                // Runs the same FTP test as the test button. A failure to reach the service, or a
                // result without the expected row or columns, throws into the catch below.
                if (lstLogLocation.SelectedValue == "FTP")
                {
                    strSQL = string.Format("select * from testftpserver('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');", txtFtpServer.Text.Replace("'", "''"), txtFtpPort.Text.Replace("'", "''"), txtFtpDirectory.Text.Replace("'", "''"), txtFtpUsername.Text.Replace("'", "''"), txtFtpPassword.Text.Replace("'", "''"), txtWildcardFTP.Text.Replace("'", "''"));
                    dt = ServiceCommunication.ExecuteQuery(server.IP, strSQL).TableData;
                    bool bRes = (bool)dt.Rows[0]["Success"];
                    string strMsg = (string)dt.Rows[0]["Message"];
                }
                else
                {
                    // verify_path reports whether the directory exists and how many files match
                    // the wildcard. When it is missing or has no matches, an auto format becomes
                    // W3Cex because there is nothing to detect from. Only with matching files is
                    // auto_detect run.
                    dt = ServiceCommunication.ExecuteQuery(server.IP, string.Format("select * from verify_path('{0}', '{1}')", txtLogFileDirectory.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"))).TableData;
                    if (!(bool)dt.Rows[0]["DirExists"])
                    {
                        if (lstLogFormat.SelectedValue == "auto")
                        {
                            CustomPage.SetListValue(lstLogFormat, "W3Cex");
                        }
                    }
                    else if (Convert.ToInt32(dt.Rows[0]["FileMatches"]) == 0)
                    {
                        if (lstLogFormat.SelectedValue == "auto")
                        {
                            CustomPage.SetListValue(lstLogFormat, "W3Cex");
                        }
                    }
                    else
                    {
                        if (lstLogFormat.SelectedValue == "auto")
                        {
                            try
                            {
                                dt = ServiceCommunication.ExecuteQuery(server.IP, string.Format("select * from auto_detect('{0}', '{1}')", txtLogFileDirectory.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"))).TableData;

                                // If detection fails or throws, W3Cex is used. Otherwise the
                                // returned LogType is selected, and it must equal one of the item
                                // values in lstLogFormat to be selected.
                                if (!(bool)dt.Rows[0]["CouldDetect"])
                                    CustomPage.SetListValue(lstLogFormat, "W3Cex");
                                else
                                    CustomPage.SetListValue(lstLogFormat, dt.Rows[0]["LogType"].ToString());
                            }
                            catch
                            {
                                CustomPage.SetListValue(lstLogFormat, "W3Cex");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                // The message includes the server IP, so the user can see which service could not
                // be reached.
                errorText = string.Format(GlobalString("@WarningCouldNotCommunicateWithServer"), server.IP);
                return false;
            }

            string strMessage = "";
            // The owner is created with empty first and last names, and the site ID text was
            // already validated as numeric at step 3.
            bool bSuccess = AddSite(txtAdminNewUserName.Text, txtAdminNewPassword.Text, "", "", Convert.ToInt32(txtSiteId.Text), txtSiteName.Text, server.ID, out strMessage);

            if (!bSuccess)
            {
                errorText = strMessage;
                return false;
            }

            // now lets set site settings
            try
            {
                // SetSiteSettings fills errorText itself; a false result without a text gives the
                // general settings-not-saved message, and the site is removed unless only the
                // service refused its saved settings.
                bSuccess = SetSiteSettings(out errorText);
                if (!bSuccess)
                {
                    if (errorText == "")
                        errorText = GlobalString("@ErrorSettingsNotSaved");
                    if (errorText != GlobalString("@Error_SiteSettingsSavedButMRSNotAuthorized"))
                        frmSite.RemoveAddedSite(Convert.ToInt32(txtSiteId.Text), txtAdminNewUserName.Text);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                errorText = string.Format(GlobalString("@ErrorCreatingSite"), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The local settings variable hides the page's settings field, so the app-wide defaults
        /// are read through this.settings. Integer conversions here throw on non-numeric text, and
        /// Add's catch turns that into a site-creation error.
        /// </summary>
        private bool SetSiteSettings(out string errorText)
        {
            errorText = "";

            ConfigSiteSettings settings = null;

            settings = new ConfigSiteSettings();
            settings.SiteID = Convert.ToInt32(txtSiteId.Text);
            settings.DomainName = txtSiteName.Text;
            settings.StripAfterSemicolon = false;
            settings.ServerID = this.ServerID;
            // The wildcard and format come from the FTP or local controls depending on the chosen
            // location. LogFilePath always takes the local directory text.
            settings.LogFileWildcard = lstLogLocation.SelectedValue == "FTP" ? txtWildcardFTP.Text : txtWildcard.Text;
            settings.LogFilePath = txtLogFileDirectory.Text;
            settings.LogFileFormat = lstLogLocation.SelectedValue == "FTP" ? lstLogFormatFTP.SelectedItem.Value : lstLogFormat.SelectedItem.Value;
            settings.SmarterLogPath = txtSmarterLogsPath.Text;
            settings.LogFileExportPath = "";
            settings.LogFileExportPathURL = "";
            settings.SmarterLogMaxMonths = this.settings.DefaultSmarterLogFileMonths;
            settings.TimeZoneIndex = Convert.ToInt32(lstTimeZone.SelectedItem.Value);
            settings.LogMaxDays = this.settings.DefaultLogFileDays;
            settings.DefaultDocument = this.settings.DefaultDocument;
            settings.FtpSettings.Enabled = lstLogLocation.SelectedValue.Trim().ToLowerInvariant() == "ftp";
            settings.FtpSettings.Server = txtFtpServer.Text;
            settings.FtpSettings.Directory = txtFtpDirectory.Text;
            settings.FtpSettings.Username = txtFtpUsername.Text;
            settings.FtpSettings.Password = txtFtpPassword.Text;
            settings.FtpSettings.Port = Convert.ToInt32(txtFtpPort.Text);
            settings.FtpSettings.Interval = Convert.ToInt32(lstFtpInterval.SelectedItem.Value);
            settings.FtpSettings.SupportsResume = chkFtpSupportsResume.Checked;

            try
            {
                // now save the new site settings
                settings.Save();

                // After the settings are saved locally, the service is told to reload the site. A
                // "not authorized" reply returns a specific message, which Add uses to decide to
                // keep the site.
                string strRes = ServiceCommunication.updateOneSite(settings.SiteID);
                if (strRes == "not authorized")
                {
                    errorText = GlobalString("@Error_SiteSettingsSavedButMRSNotAuthorized");
                    return false;
                }
            }
            catch (Exception e)
            {
                errorText = GlobalString("@Error_FailedToSaveSiteSettings") + " " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the site and its owner. If creation fails, the partially created site and owner are removed.
        /// </summary>
        public bool AddSite(string ownerUserName, string ownerPassword, string ownerFirstName, string ownerLastName, int siteID, string siteName, int serverID, out string message)
        {
            // The first invalid argument sets the message. The server and site existence checks
            // run in any case and can overwrite it. For example, a site ID of 0 with a missing
            // server reports that the server does not exist.
            message = "";
            ConfigSite site;
            string strSQL;
            try
            {
                #region validate input
                if (siteID < 1)
                    message = GlobalString("@Error_InvalidSiteID");
                else if (siteName == "")
                    message = GlobalString("@Error_InvalidSiteName");
                else if (serverID < 1)
                    message = GlobalString("@Error_InvalidServerID");
                else if (ownerUserName == "")
                    message = GlobalString("@Error_InvalidUserName");
                else if (ownerPassword == "")
                    message = GlobalString("@Error_InvalidPassword");

                if (ConfigServer.GetOne(serverID) == null)
                    message = GlobalString("@Error_ServerDoesNotExist");
                else if (ConfigSite.GetOne(siteID) != null)
                    message = GlobalString("@Error_SiteAlreadyExists");
                #endregion

                if (message != "")
                    return false;

                #region create site

                try
                {
                    site = new ConfigSite();
                    site.ID = siteID;
                    site.Name = siteName;
                    site.ServerID = serverID;
                    // The site record is saved before the owner, because AddAdminUser looks the
                    // site up. A non-OK result is thrown so that the rollback below runs.
                    site.Save();

                    // now add an admin specified
                    string adminResult = AddAdminUser(ownerFirstName, ownerLastName, ownerUserName, ownerPassword, siteID);
                    if (adminResult != "OK")
                        throw new Exception(adminResult);

                    message = ""; // success
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Trace(ex);
                    // Rollback first deletes the owner in its own try, so its failure does not
                    // stop the site cleanup. The no-delete query and the site delete share one
                    // try, so a failed query skips ConfigSite.Delete.
                    try
                    {
                        // now delete the site owner
                        ConfigUser.Delete(siteID, ownerUserName);
                    }
                    catch (Exception exx)
                    {
                        Log.Trace(exx);
                    }

                    try
                    {
                        strSQL = string.Format("delete from config_sites_no_delete where siteID='{0}'", siteID);
                        ServiceCommunication.ExecuteQueryOnSite(siteID.ToString(), strSQL);

                        ConfigSite.Delete(siteID);
                    }
                    catch (Exception e)
                    {
                        Log.Trace(e);
                    }
                    message = GlobalString("@Error_SiteNotCreated");
                }
                #endregion
            }
            catch
            {
                message = GlobalString("@Error_SiteNotCreated");
            }
            // True only when no step set a message, meaning the site and owner were both created.
            return (message == "");
        }

        /// <summary>
        /// Returns "OK" on success, or otherwise an error label followed by the reason. It repeats
        /// the argument checks and requires the site to exist already, then saves the user as the
        /// site owner with Admin security level.
        /// </summary>
        private string AddAdminUser(string fName, string lName, string userName, string pass, int siteID)
        {
            ConfigUser cu = new ConfigUser();

            if (userName == "")
                return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_InvalidUserName"));

            if (pass == "")
                return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_InvalidPassword"));

            if (siteID < 1)
                return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_InvalidSiteID"));

            try
            {
                //Verify site exists
                ConfigSite site = ConfigSite.GetOne(siteID);
                if (site == null)
                    return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_InvalidSiteID"));
            }
            catch
            {
                return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_FailedToGetSiteInformation"));
            }

            cu.FirstName = fName;
            cu.LastName = lName;
            cu.UserName = userName;
            cu.SiteID = siteID;
            cu.Password = pass;

            cu.IsSiteOwner = true;
            cu.SecurityLevel = "Admin";

            try
            {
                cu.Save();
            }
            catch
            {
                return string.Format("{0}: {1}", GlobalString("@Error"), GlobalString("@Error_FailedToSaveUserInformation"));
            }

            return "OK"; // success
        }

        /// <summary>
        /// Trims the default log storage path in place and requires it to be non-empty and to
        /// contain a backslash. Add calls this before contacting the server.
        /// </summary>
        private bool ValidateInput(out string errorText)
        {
            errorText = "";
            txtSmarterLogsPath.Text = txtSmarterLogsPath.Text.Trim();
            if (txtSmarterLogsPath.Text == "")
            {
                errorText = GlobalString("@Error_SmarterLogPath");
                return false;
            }

            if (txtSmarterLogsPath.Text.IndexOf('\\') == -1)
            {
                errorText = GlobalString("@Error_SmarterLogLocationMissingBackslash");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts only ASCII digits 0–9, so "8021" is true and "21a" or "-1" is false. An empty
        /// string returns true because the loop never runs.
        /// </summary>
        private bool IsNumeric(string s)
        {
            foreach (char c in s)
                if (c < '0' || c > '9')
                    return false;

            return true;
        }
    }
}
