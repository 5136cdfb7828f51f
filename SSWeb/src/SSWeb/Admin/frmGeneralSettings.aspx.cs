/*
 * This admin page edits application-wide settings: the admin username and password,
 * problem-notification email, rows per page and reminder popups. The first load sets up the tabs,
 * fills the rows list and copies the current settings into the controls. A save click runs
 * ValidateInput, which stops at the first failing check and may turn on password saving through
 * ValidatePassword. Save then reads the settings object, copies the form values into it and
 * assigns it back to persist it, including the new password only when saving was turned on.
 * Failures are reported through ResultFailure and successes through ResultSuccess.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex;
using EvbeDex.Common;
using SmarterStats.Config;
using Telerik.WebControls;
using EvbeDex.Web.Controls;

namespace SSWeb.Admin
{
	public class frmGeneralSettings : SSWeb.HelperClasses.CustomPage
	{
        #region Page structure
        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView pvOptions;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.HtmlControls.HtmlTable tblOptions;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteIDLabel;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblSiteId;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblUserName;
        protected System.Web.UI.WebControls.TextBox txtAdminUsername;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblPasswordOld;
        protected System.Web.UI.WebControls.TextBox txtAdminOldPassword;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblPasswordNew;
        protected System.Web.UI.WebControls.TextBox txtAdminNewPassword;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblPasswordConfirm;
        protected System.Web.UI.WebControls.TextBox txtAdminConfirmPassword;
        protected Telerik.WebControls.PageView pvAdministrativeEmails;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.HtmlControls.HtmlTable tblAdministraativeEmails;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblSmtpServer;
        protected System.Web.UI.WebControls.TextBox txtSmtpServer;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblEmailAddress;
        protected System.Web.UI.WebControls.TextBox txtProblemsEmailAddress;
        protected EvbeDex.Web.Controls.GlobalizedCheckbox chkProblemEmailsEnabled;
        protected Telerik.WebControls.PageView pvWebSettings;
        protected System.Web.UI.UpdatePanel UpdatePanel3;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel6;
        protected System.Web.UI.WebControls.DropDownList lstRows;
        protected EvbeDex.Web.Controls.GlobalizedCheckbox chkEnableAutoReminderPopups;
        protected Telerik.WebControls.RadTabStrip TabStrip;
        protected Telerik.WebControls.Tab Tab1;
        protected Telerik.WebControls.Tab Tab2;
        protected Telerik.WebControls.Tab Tab3;
        #endregion

		/// <summary>
		/// Per-request flag, false by default. ValidateInput sets it only when the password fields
		/// pass ValidatePassword, and Save reads it in the same request.
		/// </summary>
		bool savePassword = false;
		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before the base OnInit so that the Load event raised
			// afterwards reaches Page_Load.
			this.Load += new System.EventHandler(this.Page_Load);
            this.btnSave.Click += new EventHandler(btnSave_Click);

			base.OnInit(e);
		}
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// ---- Page load only needs to be handled the first time.	---- //
			if (!this.IsPostBack)
			{
                // ---- Setup the Tabs ---- //
                EvbeDex.Web.RadHelper.Setup(this.TabStrip, this.MP1, this);

				// ---- Fill the lists with initial data ----//
				FillLists();

				// ---- Fill in the controls with values ----- //
				this.SetFields();
			}
		}

		
		private void FillLists()
		{
			lstRows.Items.Add(new ListItem("10", "10"));
			lstRows.Items.Add(new ListItem("25", "25"));
			lstRows.Items.Add(new ListItem("100", "100"));
			lstRows.Items.Add(new ListItem("500", "500"));
			lstRows.Items.Add(new ListItem("1000", "1000"));
			// "All" is stored as value "0", which Save converts to the integer 0.
			lstRows.Items.Add(new ListItem(this.GlobalString("@All"), "0"));
		}


		

		
		private void SetFields()
		{
			try
			{
				ConfigSettings currentSettings = AppConfigFile.Settings;
				// ------ What to display ------ //				
				this.txtAdminUsername.Text = currentSettings.SmarterStatsAdmin;
				this.txtProblemsEmailAddress.Text = currentSettings.ProblemEmailAddress;
				this.txtSmtpServer.Text = currentSettings.ProblemSMTPServer;
				this.chkProblemEmailsEnabled.Checked = currentSettings.SendProblemEmails;

				// The stored row count is matched against list values as text, e.g. 25 selects the
				// "25" item.
				SetListValue(lstRows, currentSettings.RowsPerPage.ToString());
                chkEnableAutoReminderPopups.Checked = currentSettings.ShowAutoReminderPopups;
			}
			catch
			{
				// Any exception while reading settings shows one generic load error; fields set
				// before the failure keep their new values.
				this.ResultFailure = this.GlobalString("@Error_FailedToLoadSettings");
			}
		}
		
		
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// Verify the fields are valid and password matches
			string errorText;
			if (!this.ValidateInput(out errorText))
			{
				this.ResultFailure = errorText;
				return;
			}

			// Save runs only after every check in ValidateInput has passed.
			Save();
		}


		private void Save()
		{
			// Save settings
			try
			{
				// Changes take effect only through the assignment back to AppConfigFile.Settings
				// further down.
				ConfigSettings settings = AppConfigFile.Settings;

				settings.SmarterStatsAdmin = txtAdminUsername.Text;
				// Without a validated change the stored password is left as it was.
				if (savePassword)
					settings.SmarterStatsPassword = txtAdminNewPassword.Text;
				settings.ProblemSMTPServer = txtSmtpServer.Text;
				settings.SendProblemEmails = chkProblemEmailsEnabled.Checked;
				settings.ProblemEmailAddress = txtProblemsEmailAddress.Text;
				settings.RowsPerPage = Convert.ToInt32(lstRows.SelectedValue);
                settings.ShowAutoReminderPopups = chkEnableAutoReminderPopups.Checked;

				try
				{
					AppConfigFile.Settings = settings;
					this.ResultSuccess = this.GlobalString(GLOBAL_SettingsSaved);
				}
				catch
				{
					// A failure while writing settings reports a save error and returns, while
					// failures while reading or converting values fall to the outer load-error
					// message.
					this.ResultFailure = this.PageString("Error_FailedToSave");
					return;
				}
			}
			catch
			{
				this.ResultFailure = this.GlobalString("@Error_FailedToLoadSettings");
			}
			
		}


		
		/// <summary>
		/// Checks run in order and the first failure sets errorText and returns false. Password
		/// checks run only when the old password is filled and the new or confirm field is too. So
		/// old "" with new "x" and confirm "" passes with no error and saves no password, and old
		/// "" with both new fields filled fails at the first check.
		/// </summary>
		private bool ValidateInput(out string errorText)
		{
			errorText = "";

			// Password and confirm password must be blank or filled out
			if (this.txtAdminOldPassword.Text == "" && this.txtAdminConfirmPassword.Text != "" && this.txtAdminNewPassword.Text != "")
			{
				errorText = this.GlobalString("@Error_CurrentPassword");
				return false;
			}

			// This tests the raw length, so "   " passes here but fails the trimmed check below.
			if (this.txtAdminUsername.Text.Length < 1)
			{
				errorText = this.GlobalString("@Error_BlankUsername");
				return false;
			}

			// Validate the changes to the password fields
			if (this.txtAdminOldPassword.Text != "" && (this.txtAdminNewPassword.Text != "" || this.txtAdminConfirmPassword.Text != ""))
			{
				// When this succeeds, savePassword stays true even if a later check fails, but
				// Save is not reached then.
				savePassword = this.ValidatePassword(out errorText);
				if (!savePassword)
					return false;
			}
			// Ok - verify the email address
			if (!Parser.VerifyEmail(this.txtProblemsEmailAddress.Text))
			{
				// The address is verified whether or not problem emails are enabled.
				errorText = this.PageString("Error_InvalidProblemsEmailAddress");
				return false;
			}

			// ---- Admin username ----//
			if (this.txtAdminUsername.Text.Trim().Length < 1)
			{
				errorText = this.PageString("Error_PleaseEnterTheUsername");
				return false;
			}
			// ---- Problem email address ----//
			if (this.chkProblemEmailsEnabled.Checked)
			{
				// The empty-address and empty-server checks apply only when problem emails are
				// enabled.
				if (this.txtProblemsEmailAddress.Text == "")
				{
					errorText = this.PageString("Error_PleaseEnterAProblemsEmailAddress");
					return false;
				}
				if (this.txtSmtpServer.Text == "")
				{
					errorText = this.PageString("Error_PleaseEnterAProblemsMailServer");
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// The old password must equal the stored one as an exact string comparison, and the new
		/// and confirm fields must be identical.
		/// </summary>
		private bool ValidatePassword(out string errorText)
		{
			errorText = "";

			// Check the old password
			ConfigSettings s = AppConfigFile.Settings;

			if (this.txtAdminOldPassword.Text != s.SmarterStatsPassword)
			{
				errorText = this.GlobalString("@Error_CurrentPassword");
				return false;
			}

			// Check the new password
			if (this.txtAdminNewPassword.Text != this.txtAdminConfirmPassword.Text)
			{
				errorText = this.GlobalString("@ErrorPasswordNoMatch");
				return false;
			}

			return true;
		}
	}
}
