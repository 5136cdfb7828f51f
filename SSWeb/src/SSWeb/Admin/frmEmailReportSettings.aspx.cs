/*
 * Shows the SMTP settings used for emailed reports (server, from address, optional authentication)
 * and writes them back. On the first request SetFields copies AppConfigFile.Settings into the
 * boxes. On a postback, btnSave_Click runs Vailidate and then Save, which reads the settings
 * object, overwrites it from the boxes and assigns it back. Every problem is shown by putting a
 * localized message in ResultFailure, and success by putting one in ResultSuccess.
 */
using System;
using System.Web.UI.WebControls;
using SmarterStats.Config;
using EvbeDex.Web.Controls;

namespace SSWeb.Admin
{
    public class frmEmailReportSettings : HelperClasses.CustomPage
    {
        protected ButtonBarIcon btnSave;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
        protected System.Web.UI.WebControls.TextBox txtSMTPServer;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
        protected System.Web.UI.WebControls.TextBox txtFromAddress;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblAuthenticationUsername;
        protected System.Web.UI.WebControls.TextBox txtAuthUsername;
        protected EvbeDex.Web.Controls.AutoCheckbox chkUseAuth;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblAuthenticationPassword;
        protected System.Web.UI.WebControls.TextBox txtAuthPassword;

        protected override void OnInit(EventArgs e)
        {
            // These two lines attach the save click and Page_Load. Without them neither handler
            // would run.
            btnSave.Click += new EventHandler(btnSave_Click);
            Load += new EventHandler(Page_Load);
            base.OnInit(e);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Fields are filled only on the first request. Refilling them on a postback would
            // replace what the user typed before btnSave_Click reads it.
            if (!IsPostBack)
            {
                SetFields();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (Vailidate())
            {
                Save();
                // Save sets ResultFailure when writing fails, so an empty value means the write
                // went through. Save has already set this same success message.
                if (ResultFailure == "")
                {
                    ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
                }
            }
        }

        private void SetFields()
        {
            try
            {
                // If reading any setting throws, the boxes keep whatever was already filled in and
                // a load error is shown instead of the page failing.
                ConfigSettings _set = AppConfigFile.Settings;
                txtSMTPServer.Text = _set.DefaultSMTPServer;
                txtFromAddress.Text = _set.FromEmailAddress;
                chkUseAuth.Checked = _set.EnableSmtpAuth;
                txtAuthUsername.Text = _set.SmtpAuthUsername;
                txtAuthPassword.Text = _set.SmtpAuthPassword;
            }
            catch
            {
                ResultFailure = GlobalString("@Error_LoadingFailed");
            }
        }

        private void Save()
        {
            try
            {
                ConfigSettings _set = AppConfigFile.Settings;
                _set.DefaultSMTPServer = txtSMTPServer.Text;
                _set.FromEmailAddress = txtFromAddress.Text;
                _set.EnableSmtpAuth = chkUseAuth.Checked;
                // The username and password are trimmed before they are stored. The server and
                // from address are stored exactly as typed.
                _set.SmtpAuthUsername = txtAuthUsername.Text.Trim();
                _set.SmtpAuthPassword = txtAuthPassword.Text.Trim();

                // The changed object is assigned back to AppConfigFile.Settings to store it.
                AppConfigFile.Settings = _set;
                ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
            }
            catch
            {
                ResultFailure = GlobalString("@Error_SaveFailed");
            }
        }

        private bool ValidateSMTP()
        {
            // These checks apply only when authentication is on. Each field needs at least one
            // character, so a value of only spaces passes here. The first blank field sets its
            // message and returns false.
            if (chkUseAuth.Checked)
            {
                if (txtAuthUsername.Text.Length < 1)
                {
                    ResultFailure = GlobalString("@AuthUsernameBlank");
                    return false;
                }
                if (txtAuthPassword.Text.Length < 1)
                {
                    ResultFailure = GlobalString("@AuthPasswordBlank");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, leaving its message in
        /// ResultFailure: the auth fields, then VerifyEmail on the from address, then a non-blank
        /// trimmed username, then a rough shape test of the address.
        /// </summary>
        private bool Vailidate()
        {
            if (!ValidateSMTP())
            {
                return false;
            }

            if (!EvbeDex.Common.Parser.VerifyEmail(txtFromAddress.Text))
            {
                ResultFailure = GlobalString("@Error_BadFromEmail");
                return false;
            }

            // This check trims the username, unlike ValidateSMTP, so a username made only of
            // spaces is rejected here.
            if (chkUseAuth.Checked && txtAuthUsername.Text.Trim() == "")
            {
                ResultFailure = GlobalString("@Error_NoAuthUsername");
                return false;
            }

            if (txtFromAddress.Text == "" || !txtFromAddress.Text.Contains("@") || !txtFromAddress.Text.Contains("."))
            {
                ResultFailure = GlobalString("@Error_InvalidEmail");
                return false;
            }
            string[] emailTest = txtFromAddress.Text.Split('@');
            int j = 0;
            foreach (string et in emailTest)
            {
                j++;
            }
            if (j > 2)
            {
                ResultFailure = GlobalString("@Error_InvalidEmail");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Selects every item whose Value equals value and clears the selection on all others. If
        /// nothing matches, a new item using value as both text and value is added and selected, so
        /// value always ends up selected.
        /// </summary>
        private void SelectValue(DropDownList lst, string value)
        {
            bool found = false;
            foreach (ListItem li in lst.Items)
            {
                if (li.Value == value)
                {
                    li.Selected = true;
                    found = true;
                }
                else
                {
                    li.Selected = false;
                }
            }
            if (!found)
            {
                ListItem li = new ListItem(value, value);
                li.Selected = true;
                lst.Items.Add(li);
            }
        }
    }
}
