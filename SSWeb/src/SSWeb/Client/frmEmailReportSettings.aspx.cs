/*
 * Administrator page for the mail settings used by e-mailed reports: the SMTP server, the from
 * address and optional SMTP authentication credentials, all stored in the current site's
 * ConfigSiteSettings. Page_Load redirects away unless the license is Enterprise or allows exactly
 * one site, and unless the active account is an administrator. On first load it copies the stored
 * values into the form. Saving runs ValidateForm, which calls ValidateSMTP first. It then checks
 * the stored user is Admin or site owner, copies the trimmed fields into the settings under the
 * same license test, and reports the outcome through the page's result properties.
 */
namespace SSWeb.Client
{
	using System;
	using SmarterStats.Config;
	using SSWeb.HelperClasses;
	using SSWeb.HelperClasses.Licensing;
	using EvbeDex.Web;
	using EvbeDex.Common;
	using EvbeDex.Web.Controls;

	/// <summary>
	/// Page to set up the mail server used for e-mailed reports.
	/// </summary>
	public class frmEmailReportSettings : CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected System.Web.UI.UpdatePanel pnlUpdate;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected System.Web.UI.WebControls.TextBox txtSMTPServer;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
		protected System.Web.UI.WebControls.TextBox txtFromAddress;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblAuthenticationUsername;
		protected System.Web.UI.WebControls.TextBox txtAuthUsername;
		protected EvbeDex.Web.Controls.AutoCheckbox chkUseAuth;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblAuthenticationPassword;
		protected System.Web.UI.WebControls.TextBox txtAuthPassword;

		#region events

		protected override void OnInit(EventArgs e)
		{
            btnSave.Click += new System.EventHandler(SaveButton_Click);
			this.Load += new EventHandler(this.Page_Load);

			base.OnInit (e);
		}
		protected void Page_Load(object sender, System.EventArgs e)
		{

            // Either an Enterprise license or a license for exactly one site is needed. For
            // example, a non-Enterprise license with 5 site licenses is redirected.
            if ((Licensing.Functionality != FunctionalityKeyType.Enterprise)
                && Licensing.ProductLicense.SiteLicenses != 1)
            {
                // The single-argument Redirect ends the current response, so a redirected request
                // does not reach the checks and loading below.
                Response.Redirect("frmCustomerWelcome.aspx");
            }


            if (Authentication.ActiveAccount.SecurityLevel != AuthenticationSecurityLevel.administrator)
            {
                Response.Redirect("frmCustomerWelcome.aspx");
            }

            // Values are loaded only on the first request, so the edits posted back are not
            // overwritten before SaveButton_Click reads them.
            if (!IsPostBack)
            {
                SetValues();
            }
		}

		private void SetValues()
		{
			ConfigSiteSettings config = ConfigSiteSettings.GetOne(CurrentUser.SiteID);
			this.txtSMTPServer.Text = config.SMTPServer;
            this.txtFromAddress.Text = config.EmailReportFromAddress;
            this.chkUseAuth.Checked = config.EnableSmtpAuth;
            this.txtAuthUsername.Text = config.SmtpAuthUsername;
            this.txtAuthPassword.Text = config.SmtpAuthPassword;
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
            // Clearing first keeps an error message from an earlier postback from staying visible
            // after this attempt.
            ErrorText = ""; // Clear error control
            bool valid = ValidateForm();
            if (valid)
            {
                Authentication auth = Authentication.ActiveAccount;
                // Permission is checked again against the stored user record, read with the
                // impersonation flag. A user who is neither Admin nor site owner gets no save and
                // no message.
                ConfigUser user = ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);
                if (user.SecurityLevel == "Admin" || user.IsSiteOwner)
                {
                    ConfigSiteSettings siteSettings = ConfigSiteSettings.GetOne(auth.SiteID);
                    // If this license test fails, the settings object is saved unchanged.
                    // Page_Load normally redirects such requests before they get here.
                    if ((Licensing.Functionality == FunctionalityKeyType.Enterprise)
                        || Licensing.ProductLicense.SiteLicenses == 1)
                    {
                        siteSettings.SMTPServer = txtSMTPServer.Text.Trim();
                        siteSettings.EmailReportFromAddress = txtFromAddress.Text.Trim();
                        siteSettings.EnableSmtpAuth = this.chkUseAuth.Checked;
                        siteSettings.SmtpAuthUsername = txtAuthUsername.Text.Trim();
                        siteSettings.SmtpAuthPassword = txtAuthPassword.Text.Trim();
                    }

                    try
                    {
                        siteSettings.Save();
                        this.ResultSuccess = this.GlobalString(GLOBAL_SettingsSaved);
                        ErrorText = "";
                    }
                    catch (Exception)
                    {
                        // A failed save leaves ResultSuccess unset and shows the page-specific
                        // error text instead.
                        ErrorText = this.PageString("Error_FailedToSaveSettings");
                        return;
                    }
                }
            }
		}

        /// <summary>
        /// Validates if this form is valid enough to save
        /// </summary>
        /// <returns>True = form passes validation, False = form fails validation</returns>
        private bool ValidateSMTP()
        {
            // Credentials are required only when authentication is ticked. The username is checked
            // before the password, so only the first blank field is reported.
            if (this.chkUseAuth.Checked)
            {
                if (this.txtAuthUsername.Text.Length < 1)
                {
                    this.ResultFailure = this.GlobalString("@AuthUsernameBlank");
                    return false;
                }
                else if (this.txtAuthPassword.Text.Length < 1)
                {
                    this.ResultFailure = this.GlobalString("@AuthPasswordBlank");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates if this form is valid enough to save
        /// </summary>
        /// <returns>True = form passes validation, False = form fails validation</returns>
        private bool ValidateForm()
        {
            // Lengths are measured after trimming, so a field holding only spaces counts as empty.
            int numSmtpServers = txtSMTPServer.Text.Trim().Length;
            int numFromAddresses = txtFromAddress.Text.Trim().Length;

            if (!ValidateSMTP())
            {
                return false;
            }
            else if (numSmtpServers == 0 && numFromAddresses == 0)
            {
                // Leaving both fields empty is accepted, which lets the e-mail settings be
                // cleared. Filling only one of them is rejected by the branches below.
                return true;
            }
            else if (numSmtpServers == 0)
            {
                this.ResultFailure = this.PageString("Error_SmtpServerRequired");
                return false;
            }
            else if (numFromAddresses == 0)
            {
                this.ResultFailure = this.PageString("Error_EmailFromAddressRequired");
                return false;
            }
            else
            {
                // The from address is checked for e-mail format only once both the server and the
                // address are present.
                if (!Parser.VerifyEmail(this.txtFromAddress.Text))
                {
                    ResultFailure = GlobalString("@Error_BadFromEmail");
                    return false;
                }
                // With authentication on, a username made only of spaces passes ValidateSMTP's
                // length check but is rejected here, because this test trims first.
                if (this.chkUseAuth.Checked && this.txtAuthUsername.Text.Trim() == "")
                {
                    ResultFailure = GlobalString("@Error_NoAuthUsername");
                    return false;
                }
            }
            return true;
        }

		#endregion
	}
}
