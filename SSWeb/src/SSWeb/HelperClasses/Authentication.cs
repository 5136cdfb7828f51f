/*
 * Keeps two accounts per session: AuthenticatedUser is who actually logged in, and ActiveAccount
 * is the site account that pages act under. Login checks credentials against either the system
 * admin in the application config or a site user. For a site login it then copies that user into
 * ActiveAccount. A system admin gets an ActiveAccount only by calling Impersonate with a site ID,
 * which fills it from the site's config and picks the site owner when no user name is given. Both
 * accounts are created on first access and kept in session state.
 */
using System;
using System.Globalization;
using System.Web;
using SmarterStats.Config;

namespace SSWeb.HelperClasses
{
    public class Authentication : EvbeDex.Web.AuthenticationBase
    {
        #region User Access Flags

        /// <summary>
        /// These are indexes into Flags, which the constructor sizes to NUM_FLAGS, so adding a flag
        /// means raising NUM_FLAGS as well.
        /// </summary>
        public const int FLAG_PRIMARYADMIN = 0;
        public const int FLAG_CANEXPORTLOGS = 1;
        public const int NUM_FLAGS = 2;

        #endregion

        /// <summary>
        /// A SiteID of 0 with an empty name means no site is bound, as after a system admin login
        /// or after Clear.
        /// </summary>
        public int SiteID = 0;
        public string SiteName = "";

        public Authentication()
        {
            Flags = new bool[NUM_FLAGS];
        }


        // ================ Impersonation methods =================
        #region Impersonation methods

        public static bool SystemAdminLoggedIn
        {
            get
            {
                return (AuthenticatedUser.SecurityLevel == EvbeDex.Web.AuthenticationSecurityLevel.System);
            }
        }
        public static bool IsImpersonating
        {
            get
            {
                return (AuthenticatedUser.SecurityLevel == EvbeDex.Web.AuthenticationSecurityLevel.System);
            }
        }

        /// <summary>
        /// Created empty on first access and stored in session, so every later request in the same
        /// session gets the same object.
        /// </summary>
        public static Authentication ActiveAccount
        {
            get
            {
                Authentication acc = (Authentication)HttpContext.Current.Session["Authentication.ActiveAccount"];
                if (acc == null)
                {
                    acc = new Authentication();
                    HttpContext.Current.Session["Authentication.ActiveAccount"] = acc;
                }
                return acc;
            }
        }

        /// <summary>
        /// The siteID is either "ADMIN" in any case, or a number. For example, "12" authenticates
        /// against site 12 and then loads that user into ActiveAccount. The conversion cannot fail
        /// here, because Authenticate already required int.TryParse to succeed. The method returns
        /// true once authentication succeeds, whatever the impersonation returns.
        /// </summary>
        public static bool Login(string siteID, string username, string password)
        {
            if (Authentication.AuthenticatedUser.Authenticate(siteID, username, password))
            {
                if (siteID.ToUpper(CultureInfo.InvariantCulture) != "ADMIN")
                {
                    PrivateImpersonate(Convert.ToInt32(siteID), username);
                }
                return true;
            }
            return false;
        }

        private static bool PrivateImpersonate(int siteID, string username)
        {
            try
            {
                ConfigSite site = ConfigSite.GetOne(siteID);
                if (site == null)
                    return false;

                ConfigSiteSettings ss = site.GetSiteSettings();

                // An empty user name selects the site owner; if several users are owners, the last
                // one in the list wins.
                if (username.Length == 0)
                {
                    ConfigUser[] users = site.GetUsers();

                    foreach (ConfigUser user in users)
                    {
                        if (user.IsSiteOwner)
                            username = user.UserName;
                    }
                }

                ConfigUser cu = ConfigUser.GetOne(siteID, username, true);

                // Clearing first keeps fields from an earlier impersonation from carrying over.
                ActiveAccount.Clear();
                ActiveAccount.Authenticated = true;
                ActiveAccount.Username = cu.UserName;
                ActiveAccount.Password = cu.Password;
                ActiveAccount.SiteName = site.Name;
                ActiveAccount.SiteID = siteID;

                // Log export is allowed only when both the export path and its URL are set.
                ActiveAccount.Flags[Authentication.FLAG_CANEXPORTLOGS] = ss.LogFileExportPath.Length > 0 && ss.LogFileExportPathURL.Length > 0;

                if (cu.SecurityLevel.ToUpper(CultureInfo.InvariantCulture) == "ADMIN")
                {
                    ActiveAccount.SecurityLevel = EvbeDex.Web.AuthenticationSecurityLevel.Admin;
                    ActiveAccount.Flags[Authentication.FLAG_PRIMARYADMIN] = cu.IsSiteOwner;
                }
                else
                {
                    ActiveAccount.SecurityLevel = EvbeDex.Web.AuthenticationSecurityLevel.User;
                }
                return true;
            }
            catch { }
            // Any exception in the steps above ends here and yields false.
            return false;
        }


        public static bool Impersonate(int siteID, string username)
        {
            // Only a user authenticated at System level may switch the active account.
            if (AuthenticatedUser.SecurityLevel != EvbeDex.Web.AuthenticationSecurityLevel.System)
                return false;

            return PrivateImpersonate(siteID, username);
        }

        public static bool Impersonate(int siteID)
        {
            if (AuthenticatedUser.SecurityLevel != EvbeDex.Web.AuthenticationSecurityLevel.System)
                return false;

            return PrivateImpersonate(siteID, "");
        }

        #endregion

        public static Authentication AuthenticatedUser
        {
            get
            {
                Authentication acc = (Authentication)HttpContext.Current.Session["Authentication.AuthenticatedUser"];
                if (acc == null)
                {
                    acc = new Authentication();
                    HttpContext.Current.Session["Authentication.AuthenticatedUser"] = acc;
                }
                return acc;
            }
        }

        public override void Clear()
        {
            SiteID = 0;
            SiteName = "";
            base.Clear();
        }

        public override bool Authenticate(string domain, string username, string password)
        {
            // Clearing first means a failed attempt leaves this session's user unauthenticated.
            Clear();

            // If they chose to login as a system admin
            if (domain.ToUpper(CultureInfo.InvariantCulture) == "ADMIN")
            {
                return this.AuthenticateSystemAdminLogin(username, password);
            }
            else
            {
                // An empty domain falls through to false.
                if (domain != "")
                {
                    int siteID;
                    if (!int.TryParse(domain, out siteID))
                        return false;
                    ConfigSite site = ConfigSite.GetOne(siteID);
                    if (site == null)
                        return false;

                    // The password is checked before the user record is loaded, so a bad password
                    // returns false without touching these fields.
                    if (!ConfigUser.ValidatePassword(siteID, username, password, false))
                        return false;

                    ConfigUser user = ConfigUser.GetOne(siteID, username, false);

                    Authenticated = true;
                    Username = user.UserName;
                    Password = user.Password;
                    SiteName = site.Name;
                    SiteID = siteID;

                    if (user.SecurityLevel.ToUpper(CultureInfo.InvariantCulture) == "ADMIN")
                    {
                        SecurityLevel = EvbeDex.Web.AuthenticationSecurityLevel.Admin;
                        Flags[Authentication.FLAG_PRIMARYADMIN] = user.IsSiteOwner;
                    }
                    else
                    {
                        SecurityLevel = EvbeDex.Web.AuthenticationSecurityLevel.User;
                    }
                    return true;
                }
            }

            return false;
        }

        private bool AuthenticateSystemAdminLogin(string username, string password)
        {
            SmarterStats.Config.ConfigSettings settings = SmarterStats.Config.AppConfigFile.Settings;
            // The user name matches without regard to case, but the password must match exactly.
            if (string.Compare(username, settings.SmarterStatsAdmin, true, CultureInfo.InvariantCulture) == 0 &&
                password == settings.SmarterStatsPassword)
            {
                Authenticated = true;
                Username = username;
                Password = password;
                SiteName = "";
                SiteID = 0;
                SecurityLevel = EvbeDex.Web.AuthenticationSecurityLevel.System;
                Flags[Authentication.FLAG_PRIMARYADMIN] = true;
                return true;
            }

            return false;
        }
    }
}
