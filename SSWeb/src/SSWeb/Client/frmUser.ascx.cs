/*
 * Drives a user-settings form that adds a user to the active account's site, edits a user named by
 * the username query value, or, when the query action is mysettings, edits the logged-in account
 * itself. The mode and the edited user are worked out lazily by LoadEditUser on first read of
 * IsAddMode, IsEditMode or EditUser, then cached for the rest of the request. On first load the
 * page checks permissions, fills the dropdowns, sets which rows are visible, copies stored values
 * into the controls and loads skins. On save, validation and password handling run before
 * FillUserSettings copies the controls back onto the user, which is then saved.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Telerik.WebControls;
using SSWeb.HelperClasses;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.Web.ValidatedControls;
using SmarterStats.Config;

namespace SSWeb.Client
{
	public partial class frmUser : CustomPage
	{
		/// <summary>
		/// Null until first read. It then caches whether the action query value, trimmed and
		/// lower-cased, equals mysettings, so " MySettings " also counts.
		/// </summary>
		private bool? _isMySettings = null;
		private bool IsMySettings
		{
			get
			{
				if (!_isMySettings.HasValue)
				{
					string check = Request.QueryString["action"];
					if (!string.IsNullOrEmpty(check) && check.Trim().ToLowerInvariant() == "mysettings")
					{
						_isMySettings = true;
					}
					else
					{
						_isMySettings = false;
					}
				}

				return _isMySettings.Value;
			}
		}

		/// <summary>
		/// Mode flag: -1 means not yet worked out, 0 means add and 1 means edit. Each property
		/// below calls LoadEditUser while the flag is still -1, so callers can read them in any
		/// order.
		/// </summary>
		private int _mode = -1;

		private bool IsAddMode
		{
			get
			{
				if (_mode == -1)
				{
					LoadEditUser();
				}

				return _mode == 0;
			}
		}

		private bool IsEditMode
		{
			get
			{
				if (_mode == -1)
				{
					LoadEditUser();
				}

				return _mode == 1;
			}
		}

		private ConfigUser _editUser;
		private ConfigUser EditUser
		{
			get
			{
				if (_mode == -1)
				{
					LoadEditUser();
				}

				return _editUser;
			}
		}

		/// <summary>
		/// In my-settings mode the name comes from the active account, otherwise from the query. A
		/// missing or empty name gives add mode with no lookup. A name not found on the active site
		/// also falls back to add mode: ?username=bob with no such user gives _mode 0 and _editUser
		/// null.
		/// </summary>
		private void LoadEditUser()
		{
			string username = "";

			if (IsMySettings)
			{
				username = Authentication.ActiveAccount.Username;
			}
			else
			{
				username = Request.QueryString["username"];
			}

			if (string.IsNullOrEmpty(username))
			{
				_mode = 0;
				return;
			}

			_editUser = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, username, false);
			_mode = _editUser == null ? 0 : 1;
		}

		private ConfigSite activeSite;
		/// <summary>
		/// Looks the site up by ID, then fetches it again by that site's name, and keeps the result
		/// for the request.
		/// </summary>
		private ConfigSite ActiveSite
		{
			get
			{
				if (activeSite == null)
					activeSite = ConfigSite.GetOneByName(ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name);

				return activeSite;
			}
		}

		#region Page Life Cycle Events
		/// <summary>
		/// Handlers are attached here, before base.OnInit, so they are wired on every request,
		/// postbacks included.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			btnShowPassword.Click += new EventHandler(btnShowPassword_Click);
			btnSave.Click += new EventHandler(btnSave_Click);

			this.lstChartType.SelectedIndexChanged += new EventHandler(lstChartType_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		/// <summary>
		/// A permission failure redirects to logout before any control is touched. SetControlText
		/// runs on every request. The fill-and-set steps run only on first load, because FillLists
		/// adds items and running it again would add them a second time.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!CheckHasPermissions())
			{
				Response.Redirect(WebPath.VirtualAppPath + "Logout.aspx");
				return;
			}

			SetControlText();

			if (!IsPostBack)
			{
				// With updateSection=true in the query, a script asks the parent window to refresh
				// its UserSettings section.
				if (Request.QueryBool("updateSection") == true)
				{
					ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "UpdateSectionSettings", "parent.UpdateSection('UserSettings');", true);
				}

				// Tabstrip stuff
				RadHelper.Setup(TabStrip, MP1, this);

				Title = IsMySettings ? PageString("MySettings") : GlobalString("@Users");

				// FillLists must run before SetFields, which selects values that must already be
				// in the lists. ChartTypeChanged runs last because it reads the chart type that
				// SetFields selected.
				FillLists();
				ShowHideElements();
				SetFields();
				LoadSkins();
				ChartTypeChanged();
			}
		}

		#endregion

		#region Sub procedures

		private void SetControlText()
		{
			// In add mode the field is the password itself. Otherwise it is a new password, and
			// leaving it blank keeps the old one.
			lblNewPassword.Text = IsAddMode ? GlobalString("@Password") : GlobalString("@PasswordNew");
		}

		private void FillLists()
		{
			lstChartType.Items.Add(new ListItem(PageString("ChartType_SilverLight"), "1"));
			lstChartType.Items.Add(new ListItem(PageString("ChartType_Standard"), "2"));

			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Today"), ReportRequestDateRangeOption.Today.ToString()));
			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Yesterday"), ReportRequestDateRangeOption.Yesterday.ToString()));
			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Last7Days"), ReportRequestDateRangeOption.Last7Days.ToString()));
			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_WeekToDate"), ReportRequestDateRangeOption.WeekToDate.ToString()));
			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Last30Days"), ReportRequestDateRangeOption.Last30Days.ToString()));
			lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_MonthToDate"), ReportRequestDateRangeOption.MonthToDate.ToString()));

			ListItem li;
			// The row choices come from a comma-separated config setting, and the value 0 is shown
			// with the All text. For example, "10,25,0" gives the items 10, 25 and All.
			string[] lstRowOptions = AppConfigFile.Settings.RowOptionsList.Split(',');
			foreach (string li_string in lstRowOptions)
			{
				li = new ListItem();
				if (li_string == "0")
				{
					li.Text = GlobalString("@All");
					li.Value = li_string;
				}
				else
				{
					li.Text = li_string;
					li.Value = li_string;
				}

				lstDefaultRows.Items.Add(li);
			}

			lstChartPerspective3d.Items.Add(new ListItem(PageString("ChartPerspective3D_Perspective"), "P"));
			lstChartPerspective3d.Items.Add(new ListItem(PageString("ChartPerspective3D_PerspectiveRotated"), "PR"));
			lstChartPerspective3d.Items.Add(new ListItem(PageString("ChartPerspective3D_PerspectiveTilted"), "PT"));
		}

		private void ShowHideElements()
		{
			// The stored-password row starts hidden. The domain-admin row shows only for admin or
			// system-admin levels, and show-password only for a logged-in system admin in edit
			// mode. My-settings mode then overrides these: it hides the admin row, show-password
			// and cancel, and shows the current-password row.
			trPassword.Visible = false;
			if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.SysAdmin || Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.Admin)
			{
				trDomainAdmin.Visible = true;
			}
			else
			{
				trDomainAdmin.Visible = false;
			}

			btnShowPassword.Visible = false;
			if (Authentication.SystemAdminLoggedIn && IsEditMode)
			{
				btnShowPassword.Visible = true;
			}

			if (IsMySettings)
			{
				trDomainAdmin.Visible = false;
				btnShowPassword.Visible = false;
				btnCancel.Visible = false;
				trCurrentPassword.Visible = true;
			}
			else
			{
				trCurrentPassword.Visible = false;
			}

			txtUserName.ShowAsLabel = !IsAddMode;
		}
		private void SetFields()
		{
			// New users get these defaults: last 7 days, 25 rows, the rotated perspective and
			// chart type 1, with charts, auto-generation and animation on.
			if (IsAddMode)
			{
				SetListValue(lstDefaultDateRange, ReportRequestDateRangeOption.Last7Days.ToString());
				SetListValue(lstDefaultRows, "25");
				SetListValue(lstChartPerspective3d, "PR");
				SetListValue(lstChartType, "1");
				chkShowCharts.Checked = true;
				chkAutoGenerate.Checked = true;
				chkResolveIps.Checked = false;
				chkRandomizeChartColors.Checked = false;
				chkEnableAnimation.Checked = true;
			}
			else
			{
				ConfigUser existingUser = EditUser;

				txtUserName.Text = existingUser.UserName;
				SetListValue(lstChartType, existingUser.ChartBodyType.ToString());
				// A site owner shows as checked even when the stored level is not admin. The box
				// is then disabled, so FillUserSettings leaves the owner's level as it was.
				chkDomainAdmin.Checked = (existingUser.SecurityLevel.ToLowerInvariant() == "admin" || existingUser.IsSiteOwner);

				if (existingUser.IsSiteOwner)
				{
					chkDomainAdmin.Enabled = false;
				}

				if (Authentication.SystemAdminLoggedIn)
				{
					// The stored password goes into the label of the password row, which is
					// displayed only once btnShowPassword_Click makes that row visible.
					lblPassword.Text = existingUser.Password;
				}


				SetListValue(lstChartType, existingUser.ChartBodyType.ToString());
				SetListValue(lstDefaultDateRange, existingUser.DefaultDateRange.ToString());
				SetListValue(lstDefaultRows, existingUser.DefaultRowCount.ToString());
				SetListValue(lstChartPerspective3d, existingUser.ChartPerspective3D);
				chkShowCharts.Checked = existingUser.ShowCharts;
				chkResolveIps.Checked = existingUser.ResolveIPs;
				chkAutoGenerate.Checked = existingUser.AutoGenReports;
				chkRandomizeChartColors.Checked = existingUser.ChartRandomColors;
				chkEnableAnimation.Checked = existingUser.EnableAnimation;
			}
		}
		private void btnShowPassword_Click(object sender, EventArgs e)
		{
			trPassword.Visible = true;
		}
		private void btnSave_Click(object sender, EventArgs e)
		{
			// The resolved mode picks add or save. On success, my-settings stays on the page with
			// a message and the other modes redirect to the user list. On failure, the failing
			// step's error text is shown. ChartTypeChanged then reapplies row visibility. If the
			// skin differs from the one selected at load, refresh() is run so the page picks up
			// the new skin.
			bool success = false;
			string errorText;
			if (IsAddMode)
				success = AddUser(out errorText);
			else
				success = SaveUser(out errorText);

			if (success)
			{
				if (IsMySettings)
				{
					ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
				}
				else
				{
					Response.Redirect("frmUsers.aspx");
				}
			}
			else
			{
				ResultFailure = errorText;
			}

			ChartTypeChanged();

			if (SkinLoadedOnLoad != lstSkins.SelectedValue)
			{
				ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "refreshSkin", "refresh();", true);
			}
		}

		#endregion
		private void lstChartType_SelectedIndexChanged(object sender, EventArgs e)
		{
			ChartTypeChanged();
		}


		#region Sub Function calls

		private void SetSkinSessionAndCookie()
		{
			// Writes the selected skin to the SS4Skin cookie for ten days and clears the Theme
			// value kept in session.
			HttpCookie skincookie = new HttpCookie("SS4Skin", lstSkins.SelectedItem.Value);
			skincookie.Expires = DateTime.Now.AddDays(10);
			Response.Cookies.Add(skincookie);

			Session["Theme"] = null;
		}

		/// <summary>
		/// Any exception, whether from validation, filling or saving, is caught and replaced with
		/// the generic failed-to-save text, so the caller only sees false.
		/// </summary>
		private bool AddUser(out string errorText)
		{
			errorText = "";

			try
			{
				if (!ValidateInput(out errorText))
				{
					return false;
				}

				ConfigUser newUser = new ConfigUser();
				newUser.SiteID = Authentication.ActiveAccount.SiteID;
				newUser.UserName = txtUserName.Text.Trim();
				newUser.Password = txtNewPassword.Text.Trim();

				FillUserSettings(newUser);
				newUser.Save();

				if (SkinRow.Visible)
					SetSkinSessionAndCookie();
			}
			catch
			{
				errorText = GlobalString("@FailedToSaveSettings");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The order matters. Input is validated, then the new password is set on the cached
		/// EditUser, then the other settings are copied onto that same object. The single Save
		/// therefore stores the password and the settings together.
		/// </summary>
		private bool SaveUser(out string errorText)
		{
			errorText = "";

			try
			{
				if (!ValidateInput(out errorText))
				{
					return false;
				}

				if (!HandlePasswordChange(out errorText))
				{
					return false;
				}

				FillUserSettings(EditUser);

				EditUser.Save();

				if (SkinRow.Visible)
					SetSkinSessionAndCookie();
			}
			catch
			{
				errorText = GlobalString("@FailedToSaveSettings");
				return false;
			}

			return true;
		}

		/// <summary>
		/// A non-empty new password must match the confirmation. In my-settings mode, typing either
		/// a current or a new password requires the current one to equal the stored password; both
		/// blank passes with no change. Outside my-settings no current password is asked for.
		/// </summary>
		private bool HandlePasswordChange(out string errorText)
		{
			errorText = "";

			string strCurrPassword = txtCurrentPassword.Text.Trim();
			string strNewPassword = txtNewPassword.Text.Trim();
			string strNewPasswordConfirmed = txtNewPasswordConfirmed.Text.Trim();

			if (strNewPassword.Length > 0 && strNewPassword != strNewPasswordConfirmed)
			{
				errorText = GlobalString("@ErrorPasswordNoMatch");
				return false;
			}

			if (IsMySettings && (strCurrPassword.Length > 0 || strNewPassword.Length > 0) && strCurrPassword != EditUser.Password)
			{
				errorText = GlobalString("@Error_CurrentPassword");
				return false;
			}

			if (strNewPassword.Length > 0)
			{
				EditUser.Password = strNewPassword;
			}

			return true;
		}

		private void FillUserSettings(ConfigUser user)
		{
			// TryParse writes straight into the field. A non-numeric selection sets
			// DefaultRowCount to 0, the same value the list uses for All.
			int.TryParse(lstDefaultRows.SelectedValue, out user.DefaultRowCount);
			
			user.ShowCharts = chkShowCharts.Checked;
			user.ResolveIPs = chkResolveIps.Checked;
			user.AutoGenReports = chkAutoGenerate.Checked;
			user.ChartRandomColors = chkRandomizeChartColors.Checked;
			user.ChartPerspective3D = lstChartPerspective3d.SelectedValue;
			// A non-numeric value throws here, and AddUser or SaveUser turn that into the
			// failed-to-save message.
			user.ChartBodyType = System.Convert.ToInt32(lstChartType.SelectedValue);
			user.EnableAnimation = chkEnableAnimation.Checked;
			try
			{
				// A value that fails to parse is ignored, leaving DefaultDateRange as it was.
				user.DefaultDateRange = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), lstDefaultDateRange.SelectedValue);
			}
			catch { }

			if (SkinRow.Visible)
			{
				user.Skin = lstSkins.SelectedValue;
			}

			// The level is written only when the admin row is shown and the box is enabled.
			// My-settings users, viewers below admin level and site owners therefore leave it
			// unchanged through this form.
			if (trDomainAdmin.Visible && chkDomainAdmin.Enabled)
			{
				user.SecurityLevel = chkDomainAdmin.Checked ? "Admin" : "User";
			}
		}

		/// <summary>
		/// Only add mode has checks here: a non-empty name, a non-empty password, a matching
		/// confirmation, and no existing user of that name on the site. Edit mode returns true and
		/// leaves the password rules to HandlePasswordChange.
		/// </summary>
		private bool ValidateInput(out string errorText)
		{
			errorText = "";

			string strNewPassword = txtNewPassword.Text.Trim();
			string strNewPasswordConfirmed = txtNewPasswordConfirmed.Text.Trim();
			if (IsAddMode)
			{
				string strUserName = txtUserName.Text.Trim();
				if (strUserName.Length == 0)
				{
					errorText = PageString("Error_EmptyName");
					return false;
				}

				if (strNewPassword.Length == 0)
				{
					errorText = PageString("Error_EmptyPassword");
					return false;
				}

				if (strNewPassword != strNewPasswordConfirmed)
				{
					errorText = GlobalString("@ErrorPasswordNoMatch");
					return false;
				}

				ConfigUser existingUser = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, strUserName, false);
				if (existingUser != null)
				{
					errorText = PageString("Error_UserAlreadyExists");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Check if logged in user has permissions to VIEW this page. This does not includes settings save permissions.
		/// </summary>
		private bool CheckHasPermissions()
		{
			//If System Admin is logged in and Impersonating then skip security level checks.
			if (Authentication.SystemAdminLoggedIn && Authentication.IsImpersonating)
				return true;

			// The Admin level may view every mode, and the User level only the my-settings form.
			// Any other level returns false.
			if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.Admin)
				return true;

			if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.User && IsMySettings)
				return true;

			return false;
		}
		#endregion

		/// <summary>
		/// Holds the skin selected when the form was first built. It is kept in view state so a
		/// save postback can compare it with the current choice, and it reads as empty when never
		/// set.
		/// </summary>
		public string SkinLoadedOnLoad
		{
			get { return (this.ViewState["SkinLoadedOnLoad"] ?? "").ToString(); }
			set { this.ViewState["SkinLoadedOnLoad"] = value; }
		}
		/// <summary>
		/// Skins are offered only when both the site setting and the app config allow user
		/// overrides. Otherwise the row is hidden, and that hidden row also keeps FillUserSettings
		/// and the save methods from touching the skin. The first item, with an empty value, stands
		/// for the site default.
		/// </summary>
		private void LoadSkins()
		{
			ConfigSiteSettings siteSettings = this.ActiveSite.GetSiteSettings();
			if (!siteSettings.AllowSkinOverrideByUser || !AppConfigFile.Settings.AllowSkinOverrideBySite)
			{
				this.SkinRow.Visible = false;
				return;
			}

			string[] v5skins = SkinXml.GetV5Skins();
			this.lstSkins.Items.Add(new ListItem(GlobalString("@UseSiteDefault"), ""));
			foreach (string skin in v5skins)
			{
				lstSkins.Items.Add(new ListItem(skin, skin));
			}

			string selectedSkin = "";
			if (IsEditMode)
				selectedSkin = EditUser.Skin;

			// The match is by item text, which for skin items equals the value. When nothing
			// matches, SkinLoadedOnLoad is never set and reads as empty.
			foreach (ListItem li in this.lstSkins.Items)
			{
				if (li.Text == selectedSkin)
				{
					CustomPage.SetListValue(this.lstSkins, li.Text);
					this.SkinLoadedOnLoad = lstSkins.SelectedValue;
					break;
				}
			}
		}

		/// <summary>
		/// Chart type 1 shows only the animation row. Any other value shows the random-colors and
		/// 3D perspective rows and hides animation.
		/// </summary>
		private void ChartTypeChanged()
		{
			if (lstChartType.SelectedValue == "1")
			{
				this.RandomizeChartColorsRow.Visible = ChartPerspective3dRow.Visible = false;
				this.EnableAnimationRow.Visible = true;
			}
			else
			{
				this.RandomizeChartColorsRow.Visible = ChartPerspective3dRow.Visible = true;
				this.EnableAnimationRow.Visible = false;
			}
		}
	}
}
