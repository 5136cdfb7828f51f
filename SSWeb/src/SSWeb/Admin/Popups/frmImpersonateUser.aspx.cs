using System;
using System.Web.UI;
using SmarterStats.Config;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;

namespace SSWeb.Admin.Popups
{
    /// <summary>
    /// Helper UI class to impersonate other users.
    /// </summary>
    public partial class frmImpersonateUser : CustomPage
    {
        #region "Fields"
        /// <summary>
        /// SiteId to impersonate
        /// </summary>
        private int SiteId
        {
            get
            {
                //Use -1 as the default, so we can cache so that we don't have to do this everytime.
                if (_siteId == -1)
                {
                    string s = Request.QueryString["siteId"] ?? "";

                    if (!int.TryParse(s, out _siteId))
                        _siteId = 0;
                }

                return _siteId;
            }
        }
        private int _siteId = -1;

        /// <summary>
        /// Select user or just login a particular site.
        /// </summary>
        private bool SelectUser
        {
            get
            {
                //Use -1 as default so we can cache the value
                if (_selectUser == -1)
                {
                    string s = Request.QueryString["SelectUser"] ?? "";
                    // Only "true" counts, in any case and with surrounding spaces, so " TRUE "
                    // selects a user. "1" or "yes" falls back to logging in as the site.
                    if (!string.IsNullOrEmpty(s) && s.Trim().ToLowerInvariant() == "true")
                        _selectUser = 1;
                    else
                        _selectUser = 0;
                }
                return (_selectUser == 1);
            }
        }
        private int _selectUser = -1;
        #endregion
        #region " Event Handlers "
        /// <summary>
        /// Code-Behind Page Init code.  
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.Load += new EventHandler(Page_Load); 
            base.OnInit(e);
        }

        /// <summary>
        /// Code-Behind Page Load code.  Do license check and if not over license limit and no user is to be selected,
        /// impersonate the site and redirect to its default page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The license check runs before either impersonation path. When over the limit,
                // the page stays open showing the failure and nothing is impersonated.
                if (Licensing.CheckIsOverLimit())
                {
                    this.ResultFailure = PageString("SiteLimitExceeded");
                    return;
                }
                
                // With no user to pick, the site is impersonated on the first GET and the popup
                // never shows its form.
                if (!SelectUser)
                {
                    Authentication.Impersonate(SiteId);
                    Response.Redirect(VPath + "Default.aspx?Impersonating=true");
                    return;
                }
            }
        }

        /// <summary>
        /// Check for license over-limit and if not over, look for the username they chose in the site.  
        /// If the user is found, impersonate them and open the new window through a startup script.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (Licensing.CheckIsOverLimit())
            {
                this.ResultFailure = PageString("SiteLimitExceeded");
                return;
            }

            ConfigSite site = ConfigSite.GetOne(this.SiteId);

            string username = txtUsername.Text.Trim().ToLowerInvariant();

            //See if user is in this site configuration
            ConfigUser[] users = site.GetUsers();
            bool isFound = false;
            foreach (ConfigUser user in users)
            {
                // Both sides are trimmed and lower-cased, so "Bob " matches "bob". The lowered
                // name is what gets impersonated.
                if (username == user.UserName.Trim().ToLowerInvariant())
                {
                    isFound = true;
                    break;
                }
            }

            if (isFound)
            {
                Authentication.Impersonate(SiteId, username);
                
                // Opening the window from a startup script lets it run after the async postback
                // has set the impersonation.
                ScriptManager.RegisterStartupScript(this.Page, GetType(), "ShowReprocess", "OpenNewWindow();", true);
            }
            else
            {
                this.ResultFailure = PageString("UserNotFound");
            }
        }
        #endregion
    }
}
