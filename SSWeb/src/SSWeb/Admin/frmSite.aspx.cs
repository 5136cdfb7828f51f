/*
 * Admin page that creates a new site or edits an existing one, chosen by the SiteId query value: a
 * missing or non-numeric value means add (0), and a positive number means edit. On the first load
 * it fills the dropdowns, then fills the fields from the stored site settings or from the app
 * defaults. Later postbacks keep those values through view state and only reapply the label text
 * and the visibility rules. Saving runs ValidateInput and then either Add (AddSite, then
 * SetSiteSettings, with rollback through RemoveAddedSite) or Save. Both of these set the siteID
 * field, which the run, pause and disable calls read afterwards. Other buttons test FTP access,
 * open popups for changing the server or importing web server settings, and read the popup results
 * back on postback.
 */
using System;
using Telerik.WebControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI;
using EvbeDex.Common.TimeZone;
using SmarterStats.Config;
using EvbeDex.Common;
using SSWeb.HelperClasses.Utility;
using EvbeDex.Web;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using TimeZoneInfo = EvbeDex.Common.TimeZone.TimeZoneInfo;

namespace SSWeb.Admin
{
	///<summary>Site Editing Page</summary>
	public class frmSite : CustomPage
	{
		/// <summary>
		/// -1 marks the id as not yet read. EditSiteID replaces it on first use with the parsed
		/// query value or 0.
		/// </summary>
		private int _editSiteId = -1;
		/// <summary>
		/// Per-request caches filled lazily by EditSite and EditSiteSettings. A null lookup result
		/// is fetched again on the next access.
		/// </summary>
		private ConfigSite _editSite;
		private ConfigSiteSettings _editSiteSettings;
		/// <summary>
		/// Set by Add (from the site id box) or by Save (from the query string). DoRunSite,
		/// DoPauseSite and DoDisableSite read it, so they only get a real id after one of those has
		/// run in the same request.
		/// </summary>
		private int siteID;

		#region Declarations
		// server controls

		protected UpdatePanel pnlUpdate2;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnChangeServer;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnImportSettingsFromIIS;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnRefresh;
		protected Telerik.WebControls.RadTabStrip TabStrip;
		protected Telerik.WebControls.Tab Tab1;
		protected Telerik.WebControls.Tab Tab2;
		protected Telerik.WebControls.Tab Tab3;
		protected System.Web.UI.UpdatePanel UpdatePanel2;
		protected Telerik.WebControls.RadMultiPage MP1;
		protected Telerik.WebControls.PageView PageViewOptions;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.HtmlControls.HtmlTable tblContent;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteIDLabel;
		protected System.Web.UI.WebControls.Label lblSiteId;
		protected System.Web.UI.WebControls.TextBox txtSiteId;
		protected System.Web.UI.HtmlControls.HtmlTableRow trServer;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblServerA;
		public System.Web.UI.WebControls.Label lblServerName;
		protected System.Web.UI.WebControls.DropDownList lstServer;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteName;
		protected System.Web.UI.WebControls.TextBox txtDomainName;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblTimeZoneLabel;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblTimeZone;
		protected System.Web.UI.WebControls.DropDownList lstTimeZone;
		protected System.Web.UI.WebControls.CheckBox chkStripAfterSemi;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblDefaultDocuments;
		protected System.Web.UI.WebControls.TextBox txtDefaultDocument;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblStatus;
		protected System.Web.UI.WebControls.DropDownList lstStatus;
		protected System.Web.UI.HtmlControls.HtmlTable tblAdminCreate;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel12;
		protected EvbeDex.Web.Controls.ValidatedTextBox txtAdminNewUserName;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel13;
		protected EvbeDex.Web.Controls.ValidatedTextBox txtAdminNewPassword;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel14;
		protected System.Web.UI.WebControls.TextBox txtAdminNewFullName;
		protected System.Web.UI.HtmlControls.HtmlTable tblAdminChange;
		protected System.Web.UI.WebControls.RadioButton rbUseExistingUser;
		protected System.Web.UI.WebControls.DropDownList lstSiteAdmin;
		protected System.Web.UI.WebControls.RadioButton rbCreatePrimaryUser;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblUsernameA;
		protected System.Web.UI.WebControls.TextBox txtAdminEditUserName;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblPasswordA;
		protected System.Web.UI.WebControls.TextBox txtAdminEditPassword;
		protected Telerik.WebControls.PageView PageViewLogLocation;
		protected System.Web.UI.UpdatePanel UP1;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblLogLocation;
		protected System.Web.UI.WebControls.DropDownList lstLogLocation;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblLogWildCard;
		protected System.Web.UI.WebControls.TextBox txtWildcard;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblLogFormat;
		protected System.Web.UI.WebControls.DropDownList lstLogFormat;
		protected System.Web.UI.HtmlControls.HtmlTable tblLogPath;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblFullPath;
		protected System.Web.UI.WebControls.TextBox txtLogFileDirectory;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblAutoDeletion;
		protected System.Web.UI.WebControls.DropDownList lstDefaultLogFileDays;
		/// <summary>
		/// Carries the imported site text from the client. LoadImportedIISSettings reads it and
		/// then empties it.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtImportedSettingsFromIIS;
		protected System.Web.UI.HtmlControls.HtmlTable tblFtp;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblServer;
		protected System.Web.UI.WebControls.TextBox txtFtpServer;
		protected System.Web.UI.WebControls.Button btnFtpTestButton;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblPort;
		protected System.Web.UI.WebControls.TextBox txtFtpPort;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkFtpSupportsResume;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblUserName;
		protected System.Web.UI.WebControls.TextBox txtFtpUsername;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblPassword;
		protected System.Web.UI.WebControls.TextBox txtFtpPassword;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblDirectory;
		protected System.Web.UI.WebControls.TextBox txtFtpDirectory;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblInterval;
		protected System.Web.UI.WebControls.DropDownList lstFtpInterval;
		protected Telerik.WebControls.PageView PageViewLogOptions;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblAutoDeletionLabel;
		protected System.Web.UI.WebControls.DropDownList lstMonthsToKeepSmStats;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSmarterLogPath;
		protected System.Web.UI.WebControls.TextBox txtSmarterLogDirectory;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblExportDirectory;
		protected System.Web.UI.WebControls.TextBox txtExportLogDirectory;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblExportUrl;
		protected System.Web.UI.WebControls.TextBox txtLogFileExportLocURL;
		protected System.Web.UI.WebControls.Button btnApplyIISImportSettings;
		#endregion

		#region Properties
		/// <summary>
		/// Add mode covers a missing, empty or non-numeric SiteId, since EditSiteID turns all of
		/// these into 0.
		/// </summary>
		private bool IsAddMode { get { return EditSiteID == 0; } }

		/// <summary>
		/// A negative SiteId such as -5 is neither add nor edit. Code that branches on IsAddMode,
		/// such as SetVisibility and SetSiteSettings, then treats the page as editing.
		/// </summary>
		private bool IsEditMode { get { return EditSiteID > 0; } }

		private ConfigSite EditSite
		{
			get
			{
				if (_editSite == null)
					_editSite = ConfigSite.GetOne(EditSiteID);
				return _editSite;
			}
		}
		/// <summary>
		/// Client script that posts back as btnRefresh. Its handler copies a server name left in
		/// session into lblServerName.
		/// </summary>
		public string UpdateServerPicked { get { return ClientScript.GetPostBackEventReference(btnRefresh, ""); } }
		private ConfigSiteSettings EditSiteSettings
		{
			get
			{
				if (_editSiteSettings == null)
					_editSiteSettings = ConfigSiteSettings.GetOne(EditSiteID);
				return _editSiteSettings;
			}
		}

		private int EditSiteID
		{
			get
			{
				if (_editSiteId != -1)
					return _editSiteId;

				// Request.QueryString ignores key case, so this read and the "siteid" reads in
				// FillLists and Save see the same value.
				string q = Request.QueryString["SiteId"];
				int i = 0;

				if (!string.IsNullOrEmpty(q) && int.TryParse(q, out i))
                {
                    _editSiteId = i;
                }
				else
                {
                    _editSiteId = 0;
                }

                return _editSiteId;
			}
		}

		/// <summary>
		/// Falls back to server 1 whenever EditSite is null.
		/// </summary>
		public int EditServerId
		{
			get
			{
				if (EditSite != null)
					return EditSite.ServerID;
				return 1;
			}
		}

		/// <summary>
		/// Script for client code to run when an import is ready. It posts back as
		/// btnApplyIISImportSettings, which hands txtImportedSettingsFromIIS to
		/// LoadImportedIISSettings.
		/// </summary>
		public string ImportSettingsFromIISPostBackScript
		{
			get
			{
				return ClientScript.GetPostBackEventReference(btnApplyIISImportSettings, "");
			}
		}

		public int ServerID
		{
            get
            {
                // In add mode the selected dropdown value is the id. FillLists disables saving
                // when the list is empty, because int.Parse would throw on an empty selection.
                if (IsAddMode)
                {
                    return int.Parse(lstServer.SelectedValue);
                }

                // In edit mode the id is found by matching lblServerName against the server names.
                // A name copied in by btnRefresh_Click therefore changes the server that Save and
                // SetSiteSettings store; with no match the id stays 1.
                int i = 1;
                ConfigServer[] arr = ConfigServer.GetAll();

                foreach (ConfigServer server in arr)
                {
                    if (lblServerName.Text == server.Name)
                    {
                        i = server.ID;
                        break;
                    }
                }

                return i;
            }
		}
		#endregion

		#region Page Load/Init Events

		/// <summary>
		/// Load is hooked here, so Page_Load runs on every request. Click handlers fire after Load
		/// in the postback cycle, so they see the layout Page_Load has already set.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.btnApplyIISImportSettings.Click += new System.EventHandler(this.btnApplyIISImportSettings_Click);
			this.btnFtpTestButton.Click += new System.EventHandler(this.btnFtpTestButton_Click);
			this.btnImportSettingsFromIIS.Click += new System.EventHandler(this.btnImportSettingsFromIIS_Click);
			this.btnChangeServer.Click += new System.EventHandler(this.btnChangeServer_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			base.Load += new System.EventHandler(this.Page_Load);

			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Registered on every request, including partial postbacks from the update panels,
				// so the client script reapplies the log location layout after each refresh.
				ScriptManager.RegisterStartupScript(this, GetType(), "logLocationVisibility", "ShowHideLogSettings();", true);

				SetControlText();

				// Lists and field values are loaded only on the first GET. On postbacks they come
				// back through view state, so the user's edits are not overwritten.
				if (!IsPostBack)
				{
					if (!IsEnterprise)
						trServer.Visible = false;

					RadHelper.Setup(TabStrip, MP1, this);
					FillLists();
					SetFields();
				}

				// Also runs on postbacks, before any click handler, so the add or edit layout
				// always follows the query string.
				SetVisibility();
			}
			catch
			{ }
		}

		private void SetControlText()
		{
			rbUseExistingUser.Text = PageString("rbUseExistingUser+");
			rbCreatePrimaryUser.Text = GlobalString("@NewUser");
			chkStripAfterSemi.Text = GlobalString("@StripUrl");
			btnFtpTestButton.Text = GlobalString("@FtpTest");

			// In edit mode the time zone is shown read-only. A lookup failure is swallowed, and
			// the label keeps its previous text.
			if (IsEditMode)
			{
				try
				{
					int timeZone = EditSiteSettings.TimeZoneIndex;
					lblTimeZone.Text = GetTimeZone(timeZone);
				}
				catch { }
			}
		}

		/// <summary>
		/// Add mode shows the editable id, the server list and the new-admin fields. Edit mode
		/// swaps these for labels and the owner-change table, and shows the change-server button
		/// when IsEnterprise is true.
		/// </summary>
		private void SetVisibility()
		{
            if (IsAddMode)
            {
                tblAdminCreate.Visible = true;
                tblAdminChange.Visible = false;

                txtSiteId.Visible = true;
                lblSiteId.Visible = false;

                lstServer.Visible = true;
                lblServerName.Visible = false;
                btnChangeServer.Visible = false;

                lblTimeZone.Visible = false;

                tblAdminCreate.Visible = true;
                tblAdminChange.Visible = false;
            }
            else
            {
                tblAdminChange.Visible = true;
                tblAdminCreate.Visible = false;
                btnChangeServer.Visible = IsEnterprise;

                txtSiteId.Visible = false;
                lblSiteId.Visible = true;

                lstTimeZone.Visible = false;
                lblTimeZone.Visible = true;

                lstServer.Visible = false;
                lblServerName.Visible = true;
                tblAdminCreate.Visible = false;
                tblAdminChange.Visible = true;
            }
        }

		/// <summary>
		/// Linear search over the default zone list by index. Returns an empty string when no zone
		/// has that index.
		/// </summary>
		private string GetTimeZone(int timeZone)
		{
			foreach (TimeZoneInfo zone in TimeZoneImporter.ImportDefaults())
			{
				if (timeZone == zone.Index)
				{
					return zone.ToString();
				}
			}
			return "";
		}

		private void FillLists()
		{
			ConfigServer[] serverArr = ConfigServer.GetAll();
			foreach (ConfigServer configServer in serverArr)
			{
				lstServer.Items.Add(new ListItem(configServer.Name, configServer.ID.ToString()));
			}
			lstStatus.Items.Clear();
			lstStatus.Items.Add(new ListItem(GlobalString("@Start"), "Start"));
			lstStatus.Items.Add(new ListItem(GlobalString("@Pause"), "Pause"));
			// Stop is the value btnSave_Click maps to DoDisableSite.
			lstStatus.Items.Add(new ListItem(GlobalString("@Disable"), "Stop"));

            // Preselects the status from the stored CurrentAction, compared case-insensitively:
            // "paused" gives Pause, "disabled" gives Stop, and anything else gives Start.
            // Convert.ToInt32 turns a missing query key into 0.
            ConfigSiteSettings cs = ConfigSiteSettings.GetOne(Convert.ToInt32(Request.QueryString["siteid"]));
            var siteStatus = cs.CurrentAction;

            switch (siteStatus.ToLower())
            {
                case "paused":
                    SetListValue(lstStatus, "Pause");
                    break;
                case "disabled":
                    SetListValue(lstStatus, "Stop");
                    break;
                default:
                    SetListValue(lstStatus, "Start");
                    break;
            }
            
			lstLogLocation.Items.Clear();

			lstLogLocation.Items.Add(new ListItem(GlobalString("@LocalOrUNCPath"), "Local"));
			lstLogLocation.Items.Add(new ListItem(GlobalString("@FTP"), "FTP"));
			lstLogLocation.Items[0].Selected = true;

			lstLogFormat.Items.Clear();

			// Auto-detect is offered only when adding, as the first item. Add replaces it with a
			// concrete format before saving, so Add never saves "auto".
			if (IsAddMode)
			{
				lstLogFormat.Items.Add(new ListItem(GlobalString("@AutoDetect"), "auto"));
				SetListValue(lstLogFormat, "auto");
			}

			lstLogFormat.Items.Add(new ListItem(GlobalString("@IISW3CexLogFormat"), "W3Cex"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@IISMicrosoftLogFormat"), "IIS"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@IISNCSALogFormat"), "NCSA"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheCLF"), "ApacheCLF"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_ApacheNCSAEx"), "ApacheNCSAEx"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@IPlanetLogFormat"), "IPlanetCLF"));
			lstLogFormat.Items.Add(new ListItem(GlobalString("@LogType_Friendly_CLF"), "CLF"));

			lstFtpInterval.Items.Clear();
			// Values are hours. For example, every 2 days stores 48 and every week stores 168.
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

			//lstMonthsToKeepSmStats (smarterlog options)
			lstMonthsToKeepSmStats.Items.Clear();
			// Value 0 means never delete, followed by 1 to 36 months.
			lstMonthsToKeepSmStats.Items.Add(new ListItem(GlobalString("@NeverDelete"), "0"));
			lstMonthsToKeepSmStats.SelectedIndex = 0;

			for (int i = 1; i <= 36; i++)
			{
				lstMonthsToKeepSmStats.Items.Add(new ListItem(string.Format(GlobalString("@DeleteAfterXMonths"), i), i.ToString()));
			}

			//lstDefaultLogFileDays (log files)
			lstDefaultLogFileDays.Items.Clear();
			// Values are days: 0 (never), 1 to 14, then 21, then months stored as multiples of 30.
			// So deleting after 3 months stores 90, and the largest value is 1080.
			lstDefaultLogFileDays.Items.Add(new ListItem(GlobalString("@NeverDelete"), "0"));
			lstDefaultLogFileDays.SelectedIndex = 0;

			for (int i = 1; i <= 14; i++)
			{
				lstDefaultLogFileDays.Items.Add(new ListItem(string.Format(GlobalString("@DeleteAfterXDays"), i), i.ToString()));
			}

			lstDefaultLogFileDays.Items.Add(new ListItem(string.Format(GlobalString("@DeleteAfterXDays"), 21), 21.ToString()));

			for (int i = 1; i <= 36; i++)
			{
				lstDefaultLogFileDays.Items.Add(new ListItem(string.Format(GlobalString("@DeleteAfterXMonths"), i), (i * 30).ToString()));
			}

			lstTimeZone.Items.Clear();
			foreach (TimeZoneInfo zone in TimeZoneImporter.ImportDefaults())
			{
				ListItem item = new ListItem(zone.ToString(), zone.Index.ToString());
				lstTimeZone.Items.Add(item);
			}

            // With no server there is nowhere to place a site, so saving is blocked and an error
            // is shown.
            if (lstServer.Items.Count == 0)
            {
                ErrorText = PageString("ErrorAddServerFirst");
                btnSave.Enabled = false;
            }
        }

		/// <summary>
		/// Unlike SetListValue, whose bool result callers test, this always ends with a selection.
		/// A value missing from the list is appended as a new selected item, with the value as its
		/// text; a configured default of 45 days would appear as "45".
		/// </summary>
		private void SelectValue(DropDownList lst, string value)
		{
			bool found = false;

			foreach (ListItem item in lst.Items)
			{
				if (item.Value == value)
				{
					item.Selected = true;
					found = true;
				}
				else
				{
					item.Selected = false;
				}
			}

			if (!found)
			{
				ListItem li = new ListItem(value, value);
				li.Selected = true;
				lst.Items.Add(li);
			}
		}

		private void SetFields()
		{
			try
			{
				if (IsAddMode)
				{
					// Add mode fills the fields from app defaults. Default documents are shown one
					// per line, so "index.htm;default.aspx" becomes two lines.
					txtDomainName.Focus();

					// default site ID
					txtSiteId.Text = ConfigSite.GetFreeSiteID().ToString();

					// defaults
					txtDefaultDocument.Text = SplitToMultiline(AppConfigFile.Settings.DefaultDocument, new char[] { ';', ',', ' ', '\r', '\n' });
					txtSmarterLogDirectory.Text = AppConfigFile.Settings.DefaultSmarterLogDir;

					SetListValue(lstMonthsToKeepSmStats, AppConfigFile.Settings.DefaultSmarterLogFileMonths.ToString());
					// SelectValue is used so a configured day count outside the fixed list still
					// shows as selected.
					SelectValue(lstDefaultLogFileDays, AppConfigFile.Settings.DefaultLogFileDays.ToString());

					ConfigSettings DefaultSettings = AppConfigFile.Settings;

					// Only a starting value. In add mode the label is hidden and ServerID reads
					// lstServer instead.
					lblServerName.Text = "localhost";
					lstStatus.SelectedIndex = 0;

                    // A negative default means no zone is configured, so the server's current zone
                    // is used.
                    if (DefaultSettings.DefaultTimeZone > -1)
                    {
                        SetListValue(lstTimeZone, DefaultSettings.DefaultTimeZone.ToString());
                    }
                    else
                    {
                        SetListValue(lstTimeZone, TimeZoneImporter.GetCurrentTimeZone().ToString());
                    }
                }
                else
                {
                    // setup for editing a site

                    // Site and columns
                    ConfigServer server = ConfigServer.GetOne(EditSite.ServerID);
                    ConfigUser[] users = ConfigUser.GetAllForSite(EditSiteID);

                    // A site that does not exist has already thrown when its ServerID was read
                    // above, and reaches the outer catch with the same ErrorLoading text. This
                    // check covers missing settings or a missing server.
                    if (EditSite == null || EditSiteSettings == null || server == null)
                    {
                        ResultFailure = PageString("ErrorLoading");
                        btnSave.Visible = false;
                        return;
                    }

                    ConfigUser siteOwner = null;

                    // Every user of the site is listed by user name. If several are flagged as
                    // owner, the last one becomes the preselected admin.
                    foreach (ConfigUser user in users)
                    {
                        ListItem item = new ListItem();
                        item.Text = user.UserName;
                        item.Value = user.UserName;
                        lstSiteAdmin.Items.Add(item);
                        if (user.IsSiteOwner)
                        {
                            siteOwner = user;
                        }
                    }
                    lblSiteId.Text = EditSiteID.ToString();
                    txtDomainName.Text = EditSiteSettings.DomainName;
                    // If the stored server id is not in the list, the Save button is hidden.
                    bool successSet = SetListValue(lstServer, EditSiteSettings.ServerID.ToString());
                    if (!successSet)
                    {
                        btnSave.Visible = false;
                    }
                    lblServerName.Text = server.Name;
                    chkStripAfterSemi.Checked = EditSiteSettings.StripAfterSemicolon;
                    // Skipped when the site has no owner user, so the rest of the fields still load.
                    if (siteOwner != null)
                        SetListValue(lstSiteAdmin, siteOwner.UserName);

                    // A stored format missing from the list falls back to the first item, which in
                    // edit mode is W3Cex because auto is only added when adding. Otherwise the
                    // current selection is cleared first, since a DropDownList cannot render with
                    // two selected items.
                    ListItem liMatchFormat = lstLogFormat.Items.FindByValue(EditSiteSettings.LogFileFormat);
                    if (liMatchFormat == null)
                    {
                        lstLogFormat.SelectedIndex = 0;
                    }
                    else
                    {
                        lstLogFormat.SelectedItem.Selected = false;
                        liMatchFormat.Selected = true;
                    }

                    // Log location
                    txtWildcard.Text = EditSiteSettings.LogFileWildcard;
                    txtLogFileDirectory.Text = EditSiteSettings.LogFilePath;
                    txtSmarterLogDirectory.Text = EditSiteSettings.SmarterLogPath;
                    txtExportLogDirectory.Text = EditSiteSettings.LogFileExportPath;
                    txtLogFileExportLocURL.Text = EditSiteSettings.LogFileExportPathURL;
                    // Stored as a semicolon list and shown one entry per line. SetSiteSettings
                    // joins the lines back with semicolons.
                    txtDefaultDocument.Text = EditSiteSettings.DefaultDocument.Replace(";", "\r\n");
                    // The location list is set from the FTP enabled flag, not from a stored
                    // location value.
                    SetListValue(lstLogLocation, EditSiteSettings.FtpSettings.Enabled ? "FTP" : "Local");

                    // FTP Options
                    txtFtpServer.Text = EditSiteSettings.FtpSettings.Server;
                    txtFtpDirectory.Text = EditSiteSettings.FtpSettings.Directory;
                    txtFtpUsername.Text = EditSiteSettings.FtpSettings.Username;
                    txtFtpPassword.Text = EditSiteSettings.FtpSettings.Password;
                    txtFtpPort.Text = EditSiteSettings.FtpSettings.Port.ToString();
                    chkFtpSupportsResume.Checked = EditSiteSettings.FtpSettings.SupportsResume;
                    SetListValue(lstFtpInterval, EditSiteSettings.FtpSettings.Interval.ToString());

                    // Log Cleaning
                    bool success = SetListValue(lstDefaultLogFileDays, EditSiteSettings.LogMaxDays.ToString());
                    // Fallback chain: the stored day count, then the app default, then 0 (never
                    // delete). For example, a stored 45 is not in the list, so an app default of 7
                    // would be selected instead.
                    if (!success)
                    {
                        success = SetListValue(lstDefaultLogFileDays, AppConfigFile.Settings.DefaultLogFileDays.ToString());
                    }

                    if (!success)
                    {
                        SetListValue(lstDefaultLogFileDays, "0");
                    }

                    // The same three-step fallback, applied to the months list.
                    success = SetListValue(lstMonthsToKeepSmStats, EditSiteSettings.SmarterLogMaxMonths.ToString());
                    if (!success)
                    {
                        success = SetListValue(lstMonthsToKeepSmStats, AppConfigFile.Settings.DefaultSmarterLogFileMonths.ToString());
                    }

                    if (!success)
                    {
                        SetListValue(lstMonthsToKeepSmStats, "0");
                    }
                }
			}
			catch
			{
				// Any exception while loading ends here, leaving the fields partly filled.
				ResultFailure = PageString("ErrorLoading");
			}
		}

		/// <summary>
		/// Fired by the UpdateServerPicked postback script. The session value is used once and then
		/// cleared, so later refreshes keep the label.
		/// </summary>
		private void btnRefresh_Click(object sender, EventArgs e)
		{
			if (Session["ServerName"] != null)
			{
				lblServerName.Text = Session["ServerName"].ToString();
				Session["ServerName"] = null;
			}
		}

		private void btnChangeServer_Click(object sender, EventArgs e)
		{
			// Opens the server-change popup with the current site id and the displayed server
			// name, both URL-encoded into its query string.
			ScriptManager.RegisterStartupScript(Page, GetType(), "ShowReprocess", "ShowGenericRadWindow(\"" + WebPath.VirtualAppPath + "admin/popups/frmServerChange.aspx?siteId=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["SiteId"]) + "&server=" + System.Web.HttpUtility.UrlEncode(lblServerName.Text) + "\", 100, 300);", true);
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			string error = "";
			bool success = false;

			// Add and Save both set the siteID field, which the status calls below depend on.
			if (IsAddMode)
				success = Add(out error);
			else
				success = Save(out error);

			if (success)
			{
				// Stop disables the site. Pause first runs the site and then pauses it. Any other
				// choice runs it. Errors from these calls only set ErrorText and do not prevent
				// the redirect.
				if (lstStatus.SelectedValue == "Stop")
					DoDisableSite();
				else if (lstStatus.SelectedValue == "Pause")
				{
					DoRunSite();
					DoPauseSite();
				}
				else
					DoRunSite();

				// Close out of this mode.
				Response.Redirect("frmSites.aspx");
			}
			else
			{
				ResultFailure = error;
			}
		}

		/// <summary>
		/// Errors are shown through ErrorText rather than thrown, so a failed run does not undo the
		/// save that came before it.
		/// </summary>
		private void DoRunSite()
		{
			try
			{
				ConfigSite.Run(siteID);
			}
			catch (Exception ex)
			{
				ErrorText = ex.Message;
			}
		}

		private void btnShowServerList_Click(object sender, System.EventArgs e)
		{
			lstServer.Visible = true;
			lblServerName.Visible = false;
			ResultSuccess = PageString("EditServerWarning");
		}

		private void btnImportSettingsFromIIS_Click(object sender, EventArgs e)
		{
			// Uses ServerID, so in add mode it follows the server dropdown and in edit mode the
			// displayed server name.
			ConfigServer configServer = ConfigServer.GetOne(ServerID);

			// The popup gets the server id. Its result comes back through
			// txtImportedSettingsFromIIS and the btnApplyIISImportSettings postback.
			var script = string.Format("IISSettingsImportPopup('{0}');", configServer.ID);
			ScriptManager.RegisterStartupScript(this, GetType(), "IISSettingsImportPopup", script, true);
		}

		/// <summary>
		/// Triggered by the script from ImportSettingsFromIISPostBackScript.
		/// </summary>
		private void btnApplyIISImportSettings_Click(object sender, EventArgs e)
		{
			LoadImportedIISSettings();
		}

		private void DoDisableSite()
		{
			try
			{
				ConfigSite.Disable(siteID);
			}
			catch (Exception ex)
			{
				ErrorText = ex.Message;
			}
		}

		private void btnFtpTestButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Builds a call to the service's FTP test function with each value quoted and each
				// single quote doubled, so ab'c is sent as ab''c. The wildcard is sent as well.
				string query = string.Format("select * from testftpserver('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');", txtFtpServer.Text.Replace("'", "''"), txtFtpPort.Text.Replace("'", "''"), txtFtpDirectory.Text.Replace("'", "''"), txtFtpUsername.Text.Replace("'", "''"), txtFtpPassword.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"));

				ConfigServer cs = ConfigServer.GetOne(ServerID);
				// The query is sent to the IP of the server chosen through ServerID.
				DataTable dt = ServiceCommunication.ExecuteQuery(cs.IP, query).TableData;

				// The first row must carry Success and Message. A missing row or column throws and
				// is reported as a connection failure.
				bool success = (bool)(dt.Rows[0]["Success"]);
				string resultMessage = (string)(dt.Rows[0]["Message"]);

				if (success)
					ResultSuccess = GlobalString("@FtpTestSucceeded");
				else
                {
                    // Failure messages are matched as exact strings from the service; any other
                    // text gives the generic failure message.
                    if (resultMessage == "No files")
                        ResultFailure = GlobalString("@FtpTestSucceededButNoLogFilesFound");
                    else if (resultMessage == "Could not find directory")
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

		private bool Add(out string errorText)
		{
			errorText = "";

			// Parses into the siteID field, which later calls read. A value too large for int also
			// fails here.
			if (!int.TryParse(txtSiteId.Text, out siteID))
			{
				errorText = GlobalString("@Error_SiteIDMustBeNumeric");
				return false;
			}

			// The license limit is checked before any input validation or server contact.
			if (Licensing.CheckIsAtOrOverLimit())
			{
				errorText = GlobalString("@SiteLimitReached");
				return false;
			}

			// ValidateInput rejects auto-detect for FTP, so the FTP branch below never has to
			// resolve the format.
			if (!ValidateInput(out errorText))
				return false;

			ConfigServer server = ConfigServer.GetOne(Convert.ToInt32(lstServer.SelectedItem.Value));

			try
			{
				// If either probe cannot reach the server or returns no row, Add stops with a
				// warning naming the server IP, before anything is created.
				if (lstLogLocation.SelectedValue == "FTP")
				{
					string query = string.Format("select * from testftpserver('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');", txtFtpServer.Text.Replace("'", "''"), txtFtpPort.Text.Replace("'", "''"), txtFtpDirectory.Text.Replace("'", "''"), txtFtpUsername.Text.Replace("'", "''"), txtFtpPassword.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"));
					DataTable dt = ServiceCommunication.ExecuteQuery(server.IP, query).TableData;

                    bool success = (bool)dt.Rows[0]["Success"];
                    string results = (string)dt.Rows[0]["Message"];
				}
				else
				{
					// The DirExists and FileMatches columns of the first row decide how
					// auto-detect is resolved.
					string query = string.Format("select * from verify_path('{0}', '{1}')", txtLogFileDirectory.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"));
					DataTable dt = ServiceCommunication.ExecuteQuery(server.IP, query).TableData;

					// Auto-detect needs an existing directory with matching files. When the
					// directory is missing or nothing matches, auto becomes W3Cex. A format the
					// user picked explicitly is left unchanged.
					if (!(bool)dt.Rows[0]["DirExists"])
					{
						if (lstLogFormat.SelectedValue == "auto")
						{
							SetListValue(lstLogFormat, "W3Cex");
						}
					}
					else if (Convert.ToInt32(dt.Rows[0]["FileMatches"]) == 0)
					{
						if (lstLogFormat.SelectedValue == "auto")
						{
							SetListValue(lstLogFormat, "W3Cex");
						}
					}
					else if (lstLogFormat.SelectedValue == "auto")
					{
						try
						{
							// When detection fails, whether reported through CouldDetect or by an
							// exception, the format also falls back to W3Cex. Otherwise the
							// detected LogType is selected.
							query = string.Format("select * from auto_detect('{0}', '{1}')", txtLogFileDirectory.Text.Replace("'", "''"), txtWildcard.Text.Replace("'", "''"));
							dt = ServiceCommunication.ExecuteQuery(server.IP, query).TableData;

							if (!(bool)dt.Rows[0]["CouldDetect"])
							{
								SetListValue(lstLogFormat, "W3Cex");
							}
							else
							{
								SetListValue(lstLogFormat, dt.Rows[0]["LogType"].ToString());
							}
						}
						catch
						{
							SetListValue(lstLogFormat, "W3Cex");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Trace(ex);
				errorText = string.Format(GlobalString("@WarningCouldNotCommunicateWithServer"), server.IP);
				return false;
			}

			string message = "";

			// Creates the site and its owner user with empty first and last names. The site id is
			// parsed again from the box, which TryParse above has already checked.
			bool returnValue = AddSite(txtAdminNewUserName.Text, txtAdminNewPassword.Text, "", "", Convert.ToInt32(txtSiteId.Text), txtDomainName.Text, server.ID, out message);

			if (!returnValue)
			{
				errorText = message;
				return false;
			}

			try
			{
				// Settings are saved only after the site exists. Failures here undo the new site
				// and owner through RemoveAddedSite, with the single exception noted below.
				returnValue = SetSiteSettings(out errorText);
				if (!returnValue)
				{
					if (errorText == "")
						errorText = GlobalString("@ErrorSettingsNotSaved");
					// When only the service refused them, the settings are saved and the site stays.
					if (errorText != GlobalString("@Error_SiteSettingsSavedButMRSNotAuthorized"))
						RemoveAddedSite(siteID, txtAdminNewUserName.Text);
                    return false;
				}
			}
			catch (Exception ex)
			{
				// An exception also rolls back, for example a non-numeric port reaching
				// Convert.ToInt32 in SetSiteSettings.
				Log.Trace(ex);
				errorText = string.Format(GlobalString("@ErrorCreatingSite"), ex.Message);
				RemoveAddedSite(siteID, txtAdminNewUserName.Text);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Add a new site to the configuration
		/// </summary>
		/// <param name="ownerUserName">The site's owner username</param>
		/// <param name="ownerPassword">The site's owner password</param>
		/// <param name="ownerFirstName">The site's owner's first name</param>
		/// <param name="ownerLastName">The site's owner's last name</param>
		/// <param name="siteID">The ID of the site</param>
		/// <param name="siteName">The name of the site</param>
		/// <param name="serverID">The ID of the server that processes the site</param>
		/// <param name="message">Out - The message containing any errors that were found while adding the site</param>
		/// <returns>Whether or not the site was added without error</returns>
		public bool AddSite(string ownerUserName, string ownerPassword, string ownerFirstName, string ownerLastName, int siteID, string siteName, int serverID, out string message)
		{
			message = "";

			try
			{
				// Any failed check sets message and stops before the create below.
				if (siteID < 1)
					message = PageString("Error_InvalidSiteID");
				else if (siteName == "")
					message = PageString("Error_InvalidSiteName");
				else if (serverID < 1)
					message = PageString("Error_InvalidServerID");
				else if (ownerUserName == "")
					message = PageString("Error_InvalidUserName");
				else if (ownerPassword == "")
					message = PageString("Error_InvalidPassword");

				// These two checks run even when the chain above has set a message, and they
				// overwrite it. Any non-empty message returns false.
				if (ConfigServer.GetOne(serverID) == null)
					message = PageString("Error_ServerDoesNotExist");
				else if (ConfigSite.GetOne(siteID) != null)
					message = PageString("Error_SiteAlreadyExists");

				if (message != "")
					return false;

				try
				{
					// The site is saved before the owner user, so AddAdminUser can find it through
					// ConfigSite.GetOne.
					var cs = new ConfigSite();
					cs.ID = siteID;
					cs.Name = siteName;
					cs.ServerID = serverID;
					cs.Save();

					// AddAdminUser reports failure through its return string, which is turned into
					// an exception so that the rollback below runs.
					string userResult = AddAdminUser(ownerFirstName, ownerLastName, ownerUserName, ownerPassword, siteID);
					if (userResult != "OK")
						throw new InvalidOperationException(userResult);
					message = "";
					return true;
				}
				catch (Exception ex)
				{
					// Rollback removes the user, then the remote no-delete row, then the site.
					// User removal has its own try, so its failure does not skip the site
					// deletion.
					Log.Trace(ex);
					try
					{
						ConfigUser.Delete(siteID, ownerUserName);
					}
					catch (Exception ex2)
					{
						Log.Trace(ex2);
					}
					try
					{
						string query = string.Format("delete from config_sites_no_delete where siteID='{0}'", siteID);
						ServiceCommunication.ExecuteQueryOnSite(siteID.ToString(), query);
						//before calling ConfigSite.Delete, you MUST update the table config_sites_no_delete in smarterstats
						//on the remote server for the site you are adding. In fact, for any other sites you worry about.
						//If a site is in the admin server's table, it cannot be deleted.
						ConfigSite.Delete(siteID);
					}
					catch (Exception ex3)
					{
						Log.Trace(ex3);
					}
					message = PageString("Error_SiteNotCreated");
				}
			}
			catch
			{
				message = PageString("Error_SiteNotCreated");
			}

            // True only when no step above left a message.
            return message == "";
		}

		private bool Save(out string errorText)
		{
			errorText = "";

			// Edit mode takes the id from the query string, not from a form field.
			siteID = Convert.ToInt32(Request.QueryString["siteid"]);

			if (!ValidateInput(out errorText))
				return false;

			try
			{
				bool returnValue;

				// Name and server are changed in memory first, but EditSite.Save runs only after
				// SetSiteSettings succeeds. On any failure, including the saved-but-not-authorized
				// case, the site record keeps its old name and server.
				EditSite.Name = txtDomainName.Text;
				EditSite.ServerID = ServerID;
				returnValue = SetSiteSettings(out errorText);
				if (!returnValue)
				{
					return false;
				}
				EditSite.Save();
				// With a blank user name or password, AddAdminUser returns an error text before
				// saving anything. So when the existing user is chosen and the fields are empty,
				// no user is written.
				AddAdminUser("", "", txtAdminEditUserName.Text, txtAdminEditPassword.Text, Convert.ToInt32(lblSiteId.Text));
			}
			catch (Exception ex)
			{
				Log.Trace(ex);
				errorText = GlobalString("@FailedToSaveSettings");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Undoes AddSite on behalf of Add: the owner user first, then the remote no-delete row and
		/// the site. Each group has its own try, so errors are only traced.
		/// </summary>
		internal static void RemoveAddedSite(int siteID, string ownerUserName)
		{
			try
			{
				ConfigUser.Delete(siteID, ownerUserName);
			}
			catch (Exception ex)
			{
				Log.Trace(ex);
			}
			try
			{
				// The remote row is removed before ConfigSite.Delete, the same order AddSite uses.
				string query = string.Format("delete from config_sites_no_delete where siteID='{0}'", siteID);
				ServiceCommunication.ExecuteQueryOnSite(siteID.ToString(), query);
				ConfigSite.Delete(siteID);
			}
			catch (Exception ex)
			{
				Log.Trace(ex);
			}
		}

		private void DoPauseSite()
		{
			try
			{
				ConfigSite.Pause(siteID);
			}
			catch (Exception ex)
			{
				ErrorText = ex.Message;
			}
		}

		private bool SetSiteSettings(out string errorText)
		{
			errorText = "";

			ConfigSiteSettings settings = null;

			// Add mode builds new settings with the id and the chosen time zone. Edit mode reuses
			// the cached EditSiteSettings, so the stored time zone is kept, since the zone list is
			// hidden there.
			if (IsAddMode)
			{
				settings = new ConfigSiteSettings();
				settings.SiteID = Convert.ToInt32(txtSiteId.Text);
				settings.TimeZoneIndex = Convert.ToInt32(lstTimeZone.SelectedItem.Value);
			}
			else
			{
				settings = EditSiteSettings;
			}

			settings.DomainName = txtDomainName.Text;
			settings.StripAfterSemicolon = chkStripAfterSemi.Checked;
			settings.ServerID = ServerID;
			settings.LogFileWildcard = txtWildcard.Text;
			settings.LogFilePath = txtLogFileDirectory.Text;
			settings.LogFileFormat = lstLogFormat.SelectedItem.Value;
			settings.SmarterLogPath = txtSmarterLogDirectory.Text;
			settings.LogFileExportPath = txtExportLogDirectory.Text;
			settings.LogFileExportPathURL = txtLogFileExportLocURL.Text;
			settings.SmarterLogMaxMonths = Convert.ToInt32(lstMonthsToKeepSmStats.SelectedItem.Value);
			settings.LogMaxDays = Convert.ToInt32(lstDefaultLogFileDays.SelectedItem.Value);
			settings.DefaultDocument = txtDefaultDocument.Text.Replace("\r\n", ";");
			// FTP is enabled when the location value, trimmed and lower-cased, equals "ftp".
			settings.FtpSettings.Enabled = lstLogLocation.SelectedValue.Trim().ToLowerInvariant() == "ftp";
			settings.FtpSettings.Server = txtFtpServer.Text;
			settings.FtpSettings.Directory = txtFtpDirectory.Text;
			settings.FtpSettings.Username = txtFtpUsername.Text;
			settings.FtpSettings.Password = txtFtpPassword.Text;
			// Converted outside the try below, so a blank or non-numeric port throws to the
			// caller.
			settings.FtpSettings.Port = Convert.ToInt32(txtFtpPort.Text);
			settings.FtpSettings.Interval = Convert.ToInt32(lstFtpInterval.SelectedItem.Value);
			settings.FtpSettings.SupportsResume = chkFtpSupportsResume.Checked;

			try
			{
				settings.Save();

				// The settings are stored locally first, and then the service is told to update
				// the site. A "not authorized" reply is returned as an error even though the
				// settings are already stored.
				string resultMessage = ServiceCommunication.updateOneSite(settings.SiteID);
				if (resultMessage == "not authorized")
				{
				    errorText = GlobalString("@Error_SiteSettingsSavedButMRSNotAuthorized");
                    return false;
                }
			}
			catch (Exception ex)
			{
				errorText = GlobalString("@Error_FailedToSaveSiteSettings") + " " + ex.Message;
                return false;
            }

			return true;
		}

		private bool ValidateInput(out string errorText)
		{
			// Checks run in a fixed order and stop at the first failure. Several also write
			// trimmed or normalized text back into the boxes, and later steps read that text.
			errorText = "";
			if (IsAddMode)
			{
				if (txtSiteId.Text == "")
				{
					errorText = GlobalString("@Error_SiteIDBlank");
					return false;
				}

				if (!IsNumeric(txtSiteId.Text))
				{
					errorText = GlobalString("@Error_SiteIDMustBeNumeric");
					return false;
				}

				// In add mode a duplicate id is rejected here, and AddSite checks again later.
				if (ConfigSite.GetOne(Convert.ToInt32(txtSiteId.Text)) != null)
				{
					errorText = GlobalString("@Error_SiteAlreadyExists");
					return false;
				}
			}

			txtDomainName.Text = txtDomainName.Text.Trim();
			if (txtDomainName.Text == "" || txtDomainName.Text.ToLower() == "http://")
			{
				errorText = GlobalString("@Error_SiteNameBlank");
				return false;
			}

			if (txtDomainName.Text.ToLower().StartsWith("http://"))
				txtDomainName.Text = txtDomainName.Text.Substring(7);

			// Validate Admins
			string username = "";
			string password = "";

			if (IsAddMode)
			{
				username = txtAdminNewUserName.Text.Trim();
				password = txtAdminNewPassword.Text.Trim();
			}
			else
			{
				if (rbCreatePrimaryUser.Checked)
				{
					username = txtAdminEditUserName.Text.Trim();
					password = txtAdminEditPassword.Text.Trim();
				}
			}

			// Admin fields are required in add mode, and in edit mode unless the existing-user
			// option is checked. In edit mode with neither radio checked, the blank user name
			// fails.
			if (!IsEditMode || !rbUseExistingUser.Checked)
			{
				if (username.Length == 0)
				{
					errorText = GlobalString("@Error_AdminUsernameBlank");
					return false;
				}

				if (password.Length == 0)
				{
					errorText = GlobalString("@Error_AdminPasswordBlank");
					return false;
				}
			}

			// Validate Log Options
			txtWildcard.Text = txtWildcard.Text.Trim();
			// The wildcard must contain * or ?, and a bare * or *.* is rejected. So "ex*.log"
			// passes and "access.log" fails.
			if (txtWildcard.Text.IndexOf('*') == -1 && txtWildcard.Text.IndexOf('?') == -1)
			{
				errorText = GlobalString("@Error_LogWildcardsNotFound");
				return false;
			}
			if (txtWildcard.Text == "*" || txtWildcard.Text == "*.*")
			{
				errorText = GlobalString("@Error_LogWildcardsRequireExtension");
				return false;
			}

			// A local path needs a backslash. Drive or UNC paths such as C:\logs pass, while a
			// path written only with forward slashes fails.
			if (lstLogLocation.SelectedValue == "Local")
			{
				txtLogFileDirectory.Text = txtLogFileDirectory.Text.Trim();
				if (txtLogFileDirectory.Text == "")
				{
					errorText = GlobalString("@Error_LogFileLocationBlank");
					return false;
				}
				if (txtLogFileDirectory.Text.IndexOf('\\') == -1)
				{
					errorText = GlobalString("@Error_LogLocationMissingBackslash");
					return false;
				}
			}
			else
			{
				txtFtpServer.Text = txtFtpServer.Text.Trim();
				if (txtFtpServer.Text == "")
				{
					errorText = GlobalString("@Error_FtpServerBlank");
					return false;
				}

				txtFtpPort.Text = txtFtpPort.Text.Trim();
				if (txtFtpPort.Text == "")
				{
					errorText = GlobalString("@Error_FtpPortBlank");
					return false;
				}

				txtFtpUsername.Text = txtFtpUsername.Text.Trim();
				if (txtFtpUsername.Text == "")
				{
					errorText = GlobalString("@Error_FtpUsernameBlank");
					return false;
				}

				if (!IsNumeric(txtFtpPort.Text))
				{
					errorText = GlobalString("@Error_FtpPortMustBeNumeric");
					return false;
				}

				// Auto-detect is refused for FTP because only the local branch of Add resolves
				// auto to a concrete format.
				if (lstLogFormat.SelectedValue == "auto")
				{
					errorText = GlobalString("@WarningAutoDetect");
					return false;
				}
			}

			txtSmarterLogDirectory.Text = txtSmarterLogDirectory.Text.Trim();
			if (txtSmarterLogDirectory.Text == "")
			{
				errorText = GlobalString("@Error_SmarterLogPath");
				return false;
			}

			// The same backslash rule applies to the stats log directory.
			if (txtSmarterLogDirectory.Text.IndexOf('\\') == -1)
			{
				errorText = GlobalString("@Error_SmarterLogLocationMissingBackslash");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accepts only ASCII digits, with no sign or separators. An empty string returns true, so
		/// callers test for blank first. Size is not checked, so a long digit string passes here
		/// and fails later in Convert.ToInt32.
		/// </summary>
		private bool IsNumeric(string s)
		{
			foreach (char c in s)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns "OK" on success. Otherwise it returns the page Error text, a colon and the
		/// reason. The user is always saved as site owner with Admin security level.
		/// </summary>
		private string AddAdminUser(string fName, string lName, string userName, string pass, int siteID)
		{
			ConfigUser user = new ConfigUser();

			if (userName == "")
				return string.Format("{0}: {1}", PageString("Error"), PageString("Error_InvalidUserName"));
			if (pass == "")
				return string.Format("{0}: {1}", PageString("Error"), PageString("Error_InvalidPassword"));
			if (siteID < 1)
				return string.Format("{0}: {1}", PageString("Error"), PageString("Error_InvalidSiteID"));

			try
			{
				// The site must already exist, which is why AddSite saves it before calling this.
				ConfigSite site = ConfigSite.GetOne(siteID);
				if (site == null)
					return string.Format("{0}: {1}", PageString("Error"), PageString("Error_InvalidSiteID"));
			}
			catch
			{
				return string.Format("{0}: {1}", PageString("Error"), PageString("Error_FailedToGetSiteInformation"));
			}

			user.FirstName = fName;
			user.LastName = lName;
			user.UserName = userName;
			user.SiteID = siteID;
			user.Password = pass;
			user.IsSiteOwner = true;
			user.SecurityLevel = "Admin";

			try
			{
				user.Save();
			}
			catch
			{
				return string.Format("{0}: {1}", PageString("Error"), PageString("Error_FailedToSaveUserInformation"));
			}

			return "OK";
		}

		#endregion

		/// <summary>
		/// Pulls the default documents and the log path out of the imported site element. Each
		/// value starts at a fixed offset after its attribute name, runs up to the next attribute
		/// and is trimmed.
		/// </summary>
		private void LoadImportedIISSettings()
		{
			try
			{
				string tmp = txtImportedSettingsFromIIS.Text;

				if (!string.IsNullOrEmpty(tmp))
				{
					//<site siteName="1" bindings="http/*:80:" id="1" state="unknown" defaultDocs=" Default.htm  Default.asp default.aspx Default.aspx iisstart.htm Default.htm " logPath="%IIS_LOG_PATH_BASE%W3SVC1" hostHeaders="localhost">
					//<site siteName="Default Web Site" bindings="http/*:80:" id="2" state="2" defaultDocs=" iisstart.asp  default.htm  index.htm  index.asp  Default.htm " logPath="%IIS_LOG_PATH_BASE%W3SVC2" hostHeaders="">
					int siteNamePos = tmp.IndexOf("siteName");
					int defaultDocsPos = tmp.IndexOf("defaultDocs");
					int logPathPos = tmp.IndexOf("logPath");
					int hostHeadersPos = tmp.IndexOf("hostHeaders");
					// The four attributes must appear in this order so every Substring length
					// stays positive. Otherwise no field is changed.
					if (siteNamePos >= 8 && defaultDocsPos > siteNamePos && logPathPos > defaultDocsPos && hostHeadersPos > logPathPos)
					{
						string val = "";
						val = tmp.Substring(defaultDocsPos + 12, logPathPos - defaultDocsPos - 12);
						val = val.Trim();
						txtDefaultDocument.Text = val;

						val = tmp.Substring(logPathPos + 8, hostHeadersPos - logPathPos - 8);
						val = val.Trim();
						txtLogFileDirectory.Text = val;
					}
				}
			}
			catch
			{ }
			finally
			{
				// The hidden box is emptied in every case, so a later postback does not apply the
				// same import again.
				txtImportedSettingsFromIIS.Text = "";
			}

		}

		/// <summary>
		/// Takes a field of delimited data and converts it to a new line based delimited field.
		/// </summary>
		/// <param name="val">Values to process</param>
		/// <param name="splits">Characters to split on</param>
		/// <returns>Multiline string</returns>
		private string SplitToMultiline(string val, char[] splits)
		{
			// Empty pieces from adjacent delimiters are dropped. For example, "index.htm;
			// default.aspx" splits on ';' and ' ' into index.htm and default.aspx, joined by CRLF.
			// The final Trim removes the trailing line break.
			string[] splitData = val.Split(splits);
			string ret = "";

			foreach (string str in splitData)
			{
				if (str.Trim().Length > 0)
				{
					ret += str + "\r\n";
				}
			}

			return ret.Trim();
		}
	}
}
