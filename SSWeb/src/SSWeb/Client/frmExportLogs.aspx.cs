/*
 * Starts, tracks and cancels a log export for the active site. Each step is a query (export_log,
 * export_log_check, export_log_abort) sent to the site's server through
 * ServiceCommunication.ExecuteQuery. The ticket, dates and log type of an export live in session
 * state, so a running export survives postbacks and later visits. A held Ticket means the export
 * is running. CheckStatus queries the server at most once per request and caches what it finds in
 * _statusChecked and _isCompleted, which IsCompleted and SetVisibility read. SetVisibility
 * switches the form between editable pickers and read-only labels with a status row, and shows the
 * download link once an export has finished.
 */
namespace SSWeb.Client {
    using System;
    using System.Web.UI.WebControls;
    using EvbeDex.Common;
    using SmarterStats.Config;
    using System.Data;
    using SmarterStats.Data;
    using SSWeb.HelperClasses;
    using SSWeb.HelperClasses.Licensing;
    using SSWeb.HelperClasses.Skinning;
    using SSWeb.HelperClasses.Utility;
    using EvbeDex.Web.Controls;

    /// <summary>
    /// Page to export the log files of a site.
    /// </summary>
    public class frmExportLogs : CustomPage {
        #region events

        /// <summary>
        /// Ticket returned by export_log for the export in progress. CheckStatus clears it once the
        /// server reports Done, which ends IsRunning.
        /// </summary>
        public string Ticket { get { return (string)Session["ExportTicket"]; } set { Session["ExportTicket"] = value; } }
        /// <summary>
        /// Keeps the last ticket after completion has cleared Ticket, so CheckStatus can still look
        /// up a finished export's status and file.
        /// </summary>
        private string LastTicket { get { return (string)Session["ExportLastTicket"]; } set { Session["ExportLastTicket"] = value; } }

        /// <summary>
        /// Start date the running export was begun with, shown in the read-only label. With nothing
        /// stored it falls back to midnight seven days ago; for example, 15:00 on day 10 gives
        /// 00:00 on day 3.
        /// </summary>
        private System.DateTime ExportStartDate {
            get {
                object val = Session["ExportStartDate"];
                if (val != null) {
                    return (System.DateTime)val;
                } else {
                	return System.DateTime.Now.AddDays(-7).Date;
                }
            }
            set {
                Session["ExportStartDate"] = value;
            }
        }

        /// <summary>
        /// With nothing stored, the end date falls back to midnight today.
        /// </summary>
        private System.DateTime ExportEndDate {
            get {
                object val = Session["ExportEndDate"];
                if (val != null) {
                    return (System.DateTime)val;
                } else {
                	return System.DateTime.Now.Date;
                }
            }
            set {
                Session["ExportEndDate"] = value;
            }
        }

        private string ExportLogType {
            get {
                object val = Session["ExportLogType"];
                if (val != null) {
                    return (string)val ?? "";
                } else {
                	return "";
                }
            }
            set {
                Session["ExportLogType"] = value;
            }
        }

        /// <summary>
        /// Whether a ticket is held in session. This chooses between the two layouts in
        /// SetVisibility and decides whether the refresh timer stays on.
        /// </summary>
        private bool IsRunning {
            get {
                return Ticket.HasValue();
            }
        }

        private bool _statusChecked;
        private bool _isCompleted;
        /// <summary>
        /// Reading this may trigger CheckStatus and so cost one server query, at most once per
        /// request.
        /// </summary>
        private bool IsCompleted {
            get {
                if (!_statusChecked) { CheckStatus(); }
                return _isCompleted;
            }
        }
        protected override void OnInit(EventArgs e)
        {
            btnStopExport.Click += new System.EventHandler(btnStopExport_Click);
            btnExport.Click += new System.EventHandler(btnExport_Click);
            this.Load += new EventHandler(this.Page_Load);
            base.OnInit(e);
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every request, timer postbacks included, because the date pickers need setup
            // each time and the timer must be switched off once no ticket is held.
            AllPostbackInitialization();
            if (!IsPostBack) {
                InitializeControls();
                CheckStatus();
            }

            // Runs on every request, so each timer tick refreshes the status (with one query) and
            // updates the layout.
            SetVisibility();
        }

        private void SetVisibility() {
            // Everything optional is hidden first, and each branch below turns on only what it
            // needs.
            HideStatusControls();
            ResultSuccess = "";
            // The status is checked before IsRunning is read, because a Done result clears Ticket
            // and turns a running export into a completed one within this same request.
            CheckStatus();
            if (IsRunning) {
                ResultSuccess = this.PageString("ProgressExporting");

                btnExport.Visible = false;
                btnStopExport.Visible = true;

                radStartDate.Visible = false;
                radEndDate.Visible = false;
                lstLogType.Visible = false;

                lblStartDate.Visible = true;
                lblEndDate.Visible = true;
                lblLogType.Visible = true;

                trStatus.Visible = true;
                trDownloadLink.Visible = false;
            } else {
                btnExport.Visible = true;
                btnStopExport.Visible = false;

                radStartDate.Visible = true;
                radEndDate.Visible = true;
                lstLogType.Visible = true;

                lblStartDate.Visible = false;
                lblEndDate.Visible = false;
                lblLogType.Visible = false;

                trStatus.Visible = false;

                // Completed means CheckStatus saw Done without a ticket-not-found error.
                if (IsCompleted) {
                    ResultSuccess = this.PageString("ProgressCompleted");
                    trDownloadLink.Visible = true;
                } else {
                    trDownloadLink.Visible = false;
                }
            }
        }

        private void AllPostbackInitialization() {
            RadHelperStats.Setup(radStartDate, this.Page as CustomPage);
            RadHelperStats.Setup(radEndDate, this.Page as CustomPage);
            if (!IsRunning) {
                // The timer stays enabled only while a ticket is held. btnExport_Click turns it on
                // after starting an export.
                tmrRefreshPage.Enabled = false;
            }
        }

        private void InitializeControls() {
            SetVisibility();
            FillLists();
            // SetValues selects the site's log format in lstLogType, so it must run after
            // FillLists.
            SetValues();
        }

        private void HideStatusControls() {
            btnExport.Visible = false;
            btnStopExport.Visible = false;
            trDownloadLink.Visible = false;
            trStatus.Visible = false;
        }

        private void FillLists() {
            // The list is cleared first so a repeat call does not duplicate entries. SetValues
            // preselects an item by matching these values against the site's LogFileFormat.
            lstLogType.Items.Clear();
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_W3Cex"), "W3Cex"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_IIS"), "IIS"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_NCSA"), "NCSA"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheCLF"), "ApacheCLF"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheNCSAEx"), "ApacheNCSAEx"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_IPlanetCLF"), "IPlanetCLF"));
            lstLogType.Items.Add(new ListItem(GlobalString("@LogType_Friendly_CLF"), "CLF"));

        }

        private void SetValues() {
            try {
                ConfigSite config = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
                ConfigSiteSettings settings = config.GetSiteSettings();
                // A missing export path or URL is only reported here, while btnExport_Click
                // refuses to start an export in the same case.
                if (settings.LogFileExportPathURL == "" || settings.LogFileExportPath == "") {
                    this.ResultFailure = this.PageString("ErrorExportLocationNotSet");
                }
                // If no item has the site's format value, FindByValue returns null. The resulting
                // exception is caught by the empty catch, which leaves the default selection.
                lstLogType.Items.FindByValue(settings.LogFileFormat).Selected = true;

            } catch {
            }

            // On a visit during a running export the pickers are hidden, so the labels are
            // refilled from the session values.
            if (IsRunning) {
                lblStartDate.Text = ExportStartDate.ToShortDateString();
                lblEndDate.Text = ExportEndDate.ToShortDateString();
                lblLogType.Text = ExportLogType;
            }
        }
        private void btnExport_Click(object sender, System.EventArgs e) {
            ResultFailure = "";

            // SelectedDate is nullable, and both pickers must hold a date.
            if (radStartDate.SelectedDate == null || radEndDate.SelectedDate == null) {
                ResultFailure = this.PageString("ErrorDatesInvalid");
                return;
            }

            DateTime s = radStartDate.SelectedDate.Value;
            DateTime en = radEndDate.SelectedDate.Value;
            // The difference is taken in whole days, truncated toward zero, and either order of
            // dates is accepted. Dates 31 days apart pass and 32 apart fail; a gap of 31.9 days
            // counts as 31.
            int days = (int)en.Subtract(s).TotalDays;
            if (days > 31 || days < -31) {
                ResultFailure = string.Format(this.PageString("ErrorRangeTooBig"), 31);
                return;
            }

            try {
                ConfigSite config = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
                ConfigSiteSettings settings = config.GetSiteSettings();

                if (settings.LogFileExportPathURL == "" || settings.LogFileExportPath == "") {
                    this.ResultFailure = this.PageString("ErrorExportLocationNotSet");
                    return;
                }

                // The query takes the site ID, both dates formatted by DateTimeHelper and the
                // chosen log type. The Ticket column of its first row identifies the export for
                // the later check and abort queries.
                string sql = string.Format("select * from export_log({0}, '{1}', '{2}', '{3}')", config.ID, DateTimeHelper.ToString(radStartDate.SelectedDate.Value), DateTimeHelper.ToString(radEndDate.SelectedDate.Value), lstLogType.SelectedItem.Value);
                // The timeout setting is multiplied by 1000 before being passed, so 30 becomes
                // 30000.
                DataTable data = ServiceCommunication.ExecuteQuery(config.GetServer().IP, sql, XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                Ticket = (string)data.Rows[0]["Ticket"];
                LastTicket = Ticket;
                // Dates and type go into session so SetValues can refill the read-only labels on
                // later visits while the export runs.
                ExportStartDate = radStartDate.SelectedDate.Value;
                ExportEndDate = radEndDate.SelectedDate.Value;
                ExportLogType = lstLogType.SelectedValue;

                lblStartDate.Text = radStartDate.SelectedDate.Value.ToShortDateString();
                lblEndDate.Text = radEndDate.SelectedDate.Value.ToShortDateString();
                lblLogType.Text = lstLogType.SelectedValue;

                ResultSuccess = this.PageString("ProgressExporting");
                lblStatus.Text = this.PageString("StartingExport");
                // CheckStatus already ran earlier in this request, so this does not query the new
                // ticket. The running layout shows because Ticket is now set.
                SetVisibility();
                tmrRefreshPage.Enabled = true;
            } catch (Exception ex) {
                Log.Trace(ex);
                ErrorText = this.PageString("ErrorUnknown");
            }
        }

        private void btnStopExport_Click(object sender, System.EventArgs e) {
            ConfigSite config = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
            string sql = string.Format("select * from export_log_abort('{0}')", Ticket);
            try {
                // Any error from the abort query is ignored, and the page resets regardless of the
                // outcome.
                ServiceCommunication.ExecuteQuery(config.GetServer().IP, sql, XmlAppSettings.QueryTimeoutSeconds * 1000);
            } catch { }

            ResultFailure = "";

            // Clearing both tickets means later requests no longer look up this export.
            Ticket = "";
            LastTicket = "";
            SetVisibility();
            tmrRefreshPage.Enabled = false;
        }

        private void CheckStatus() {
            // Runs at most once per request. The finally block sets the flag even when the query
            // throws, so a failure is not retried within the request.
            if (_statusChecked) { return; }
            try {
                _isCompleted = false;
                ConfigSite config = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
                string ticket = Ticket;
                // Falls back to LastTicket so a finished export's result can still be shown after
                // Ticket has been cleared.
                if (!ticket.HasValue()) { ticket = LastTicket; }
                if (!ticket.HasValue()) { ticket = ""; }
                string sql = string.Format("select * from export_log_check('{0}')", ticket);
                DataTable data = ServiceCommunication.ExecuteQuery(config.GetServer().IP, sql, XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                lblStatus.Text = data.Rows[0]["Status"].ToString();

                // On Done, Ticket is cleared, which makes IsRunning false for the rest of this
                // request and for later ones.
                if ((bool)data.Rows[0]["Done"]) {
                    _isCompleted = true;
                    Ticket = "";

                    string link = "";
                    string origStatus = data.Rows[0]["Status"].ToString();
                    string loweredStatus = origStatus.Trim().ToLowerInvariant();
                    // Status text starting with error: in any letter case, after trimming, is
                    // shown as it stands. The exception is a ticket-not-found error, which is
                    // treated as having no completed export.
                    if (loweredStatus.StartsWith("error:")) {
                        if (loweredStatus.IndexOf("ticket not found") >= 0) { // Something must have restarted, thus losing the export source; do not show!
                            _isCompleted = false;
                        } else {
                            lblStatus.Text = origStatus;
                        }
                    } else {
                        link = config.GetSiteSettings().LogFileExportPathURL;
                        // A separator is added when the URL ends with neither a slash nor a
                        // backslash, so a base ending in exports becomes exports/ before the file
                        // name is appended.
                        if (!link.EndsWith("/") && !link.EndsWith("\\")) { link += "/"; }
                        if (data.Rows[0]["File"] != System.DBNull.Value) {
                            link += data.Rows[0]["File"];
                        }
                        lblDownloadLink.Text = "<a href=\"" + link + "\">" + link + "</a>";
                    }
                }

            } catch (Exception ex) {
                Log.Trace(ex);
                // If the query fails before Done is read, _isCompleted stays false and no download
                // link is offered.
                ResultFailure = this.PageString("ErrorUnknown");
            } finally {
                _statusChecked = true;
            }
        }

        private bool IsDate(string s) {
            DateTime parsedDate = DateTime.Now;
            return DateTime.TryParse(s, out parsedDate);
        }

        #endregion

        #region Controls

        protected System.Web.UI.UpdatePanel pnlButtonBarUpdate;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnExport;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnStopExport;
        protected System.Web.UI.UpdatePanel pnlUpdate;
        protected System.Web.UI.HtmlControls.HtmlTableRow trDownloadLink;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
        protected System.Web.UI.WebControls.Label lblDownloadLink;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
        protected Telerik.WebControls.RadDatePicker radStartDate;
        protected System.Web.UI.WebControls.Label lblStartDate;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected Telerik.WebControls.RadDatePicker radEndDate;
        protected System.Web.UI.WebControls.Label lblEndDate;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel3;
        protected System.Web.UI.WebControls.DropDownList lstLogType;
        protected System.Web.UI.WebControls.Label lblLogType;
        protected System.Web.UI.HtmlControls.HtmlTableRow trStatus;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
        protected System.Web.UI.WebControls.Label lblStatus;
        /// <summary>
        /// Its ticks post the page back while an export runs, which drives the status refresh in
        /// Page_Load.
        /// </summary>
        protected System.Web.UI.Timer tmrRefreshPage;

        #endregion

    }
}
