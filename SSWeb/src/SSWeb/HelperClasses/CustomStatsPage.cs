using System;
using System.Collections.Generic;
using System.Resources;
using System.Web;
using System.Web.UI;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.Common;
using System.Reflection;
using System.Web.UI.WebControls;
using SSWeb.HelperClasses.Utility;
using SmarterStats.Interface;
using SmarterStats.Data;
using SmarterStats.Config;
using SSWeb.HelperClasses.Licensing;
using SSWeb.HelperClasses.Security;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// used as a base page type to consolodate common page functions/methods/properties
    /// </summary>
    public class CustomStatsPage : CustomPageBase
    {
        private ConfigUser _currentUser;
        private ConfigSite _currentSite;

        #region "Resource String Methods"


        /// <summary>
        /// Gets a value from the Global resource file using the key passed in
        /// </summary>
        /// <param name="ID">The key value of a string in the resource file</param>
        /// <returns>Localized string stored in the resource file</returns>
        public string GlobalString(string ID)
        {
            return EvbeDex.Common.ResourceManager.GetGlobalResourceString(ID);
        }

        /// <summary>
        /// Provides the language resource string for the current page.
        /// The specific key identified by its 'ID' is obtained from the resource file matching the scheme of "page_id" and   /// the page requesting the new language resource because of the altered key.
        /// </summary>
        /// <param name="ID">The key of the specific resource to be obtained</param>
        /// <returns>The language resource identified by the passed ID</returns>
        public string PageString(string ID)
        {
            return GetPageResourceString(ID);
        }

        /// <summary>
        /// Provides the language resource string for the current page.
        /// The specific key identified by its 'ID' is obtained from the resource file matching the
        /// scheme of "page_id" and the page requesting the new language resource because of the altered key.
        /// </summary>
        /// <param name="ID">The key of the specific resource to be obtained</param>
        /// <returns>The language resource identified by the passed ID</returns>
        protected string GetPageResourceString(string ID)
        {
            string prefix = "SSWeb.";

            // Uses the base type's name, because the running page is the generated subclass of
            // this code-behind class. Example: SSWeb.Admin.Settings gives the prefix
            // "Admin.Settings_".
            string type = this.GetType().BaseType.ToString();
            if (type.StartsWith(prefix))
                type = type.Substring(prefix.Length);

            // The key is the page prefix plus the ID, and the prefix goes in as the second
            // argument, so the lookup can tell one page's keys from another's.
            return EvbeDex.Common.ResourceManager.GetGlobalResourceString(type + "_" + ID, type + "_");
        }
        #endregion

        #region Current User and Site Properties

        /// <summary>
        /// Current User
        /// </summary>
        protected ConfigUser CurrentUser
        {
            get
            {
                // Loaded once per page instance and then cached. A null result from GetOne is
                // never cached, so the lookup runs again on the next read.
                if (_currentUser == null)
                {
                    Authentication auth = Authentication.ActiveAccount;
                    // The impersonation flag goes into the lookup, so an admin who is
                    // impersonating loads the account of the site user being viewed.
                    _currentUser = ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);
                }
                return _currentUser;
            }

        }
        /// <summary>
        /// Current Site
        /// </summary>
        protected ConfigSite CurrentSite
        {
            get
            {
                if (_currentSite == null)
                {
                    // Depends on CurrentUser, so reading this loads the user first if that hasn't
                    // happened yet.
                    _currentSite = ConfigSite.GetOne(CurrentUser.SiteID);
                }
                return _currentSite;
            }

        }

        #endregion

        #region "Events"

        protected override void OnPreInit(EventArgs e)
        {
            //See if they need to refrest the page header, and do so
            if (Global.refreshPageHeaderCounter > 0)
            {
                // Rewrites the version text in the parent frame's header. It only runs while the
                // shared counter is above zero. The script is inlined in single quotes, so the
                // rendered string must not contain an unescaped quote.
                ScriptManager.RegisterStartupScript(Page, GetType(), "Annoying", "var el = parent.document.getElementById('PageHeaderVersion'); if (el) el.innerHTML = '"+ ProductNameAndVersion.GetRenderedString(2) + "';", true);
                // The counter is static and shared across all requests, so each decrement uses up
                // one refresh, whichever user's page gets it. It is not synchronized between
                // concurrent requests.
                Global.refreshPageHeaderCounter--;
            }
            base.OnPreInit(e);
        }

        #endregion

        /// <summary>
        /// Takes a UTC time and tries to convert it to the current site's timezone for display (or whatever the configured "local" time on that site is)
        /// </summary>
        /// <param name="utcTime">Time in UTC, typically the configured stats timezone</param>
        /// <returns>Fails safe and returns given time in UTC if conversion fails</returns>
        protected DateTime GetSiteLocalTimeFromUtc(DateTime utcTime)
        {
            // Any failure here, from loading the settings, resolving the time zone or converting,
            // returns the input unchanged. The displayed time is then UTC and not site time.
            try
            {
                //Load up the desired time zone info from the Config DB.
                EvbeDex.Common.TimeZone.TimeZoneInfo timeZone = EvbeDex.Common.TimeZone.TimeZoneImporter.GetValidTimeZone(this.CurrentSite.GetSiteSettings().TimeZoneIndex, true);

                //This converts the time from UTC to the time in the time zone that the user has chosen for SmarterStats to display the times in.
                DateTime resultTime = timeZone.ConvertFromUtc(utcTime);
                return resultTime;
            }
            catch
            {
                return utcTime;
            }
        }

        /// <summary>
        /// Gets the folder to the current theme's images
        /// </summary>
        public string SkinImages
        {
            get
            {
                return WebPath.VirtualSkinPath + this.Page.Theme + "/Images/";
            }
        }

        /// <summary>
        /// Gets the ID of the current page for use with permissions
        /// </summary>
        public virtual string GetPageID()
        {
            string path = HttpContext.Current.Request.FilePath.ToLower();
            // The length check keeps a path equal to the application root from being cut to an
            // empty string. Example: "/stats/admin/users.aspx" with app path "/stats/" becomes
            // "admin/users".
            if (path.StartsWith(WebPath.VirtualAppPath.ToLower()) && path.Length > WebPath.VirtualAppPath.Length)
                path = path.Substring(WebPath.VirtualAppPath.Length);

            // The path was lowercased above, so ".ASPX" is matched too. A bare ".aspx" is left as
            // it is.
            if (path.EndsWith(".aspx") && path.Length > 5)
                path = path.Substring(0, path.Length - 5);

            return path;
        }

        #region Application Version Properties

        /// <summary>
        /// Application friendly name.  Should be used on every page in <title></title> or preferably use the ApplicationTitleString property.
        /// </summary>
        public static string ApplicationFriendlyNameShort
        {
            get
            {
                return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ProductName_Short");
            }
        }

        public string ApplicationTitleString
        {
            get
            {
                // Gives "<page title> - <short product name>". ApplicationVersion is passed in as
                // argument 1 but the format string never uses it.
                return string.Format("{2} - {0}", ApplicationFriendlyNameShort, ApplicationVersion, Title);
            }
        }
        protected static string _ApplicationFullVersion;
        /// <summary>
        /// 4-digit Version (X.X.X.X), suitable to identify the exact installed build (but should not be displayed).
        /// </summary>
        public static string ApplicationFullVersion
        {
            get
            {
                // Cached in a static field for the life of the application domain. The check and
                // the assignment are not locked, but every thread computes the same value.
                if (_ApplicationFullVersion == null)
                    _ApplicationFullVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(4);
                return _ApplicationFullVersion;
            }
        }
        protected static string _ApplicationFullVersionNoBuild;
        /// <summary>
        /// Intended for displaying on the screen.  3-Digit Version (X.X.X), but with the build removed (ex: 4.0.40)
        /// </summary>
        public static string ApplicationFullVersionNoBuild
        {
            get
            {
                if (_ApplicationFullVersionNoBuild == null)
                    _ApplicationFullVersionNoBuild = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3);
                return _ApplicationFullVersionNoBuild;
            }
        }

        /// <summary>
        /// Gets the long friendly name of the Application, with the version name
        /// </summary>
        public static string ApplicationFriendlyName
        {
            get
            {
                // The friendly name is resolved on first use only. After a licence changes,
                // RefreshApplicationFriendlyName must be called, or the old edition name stays.
                if (string.IsNullOrEmpty(_applicationFriendlyName))
                    RefreshApplicationFriendlyName();

                return EvbeDex.Common.ResourceManager.GetGlobalResourceString(_applicationFriendlyName);
            }
        }

        /// <summary>
        /// Gets the short friendly name of the Application, with the version name
        /// </summary>
        public static string ShortApplicationFriendlyName
        {
            get
            {
                if (_applicationFriendlyName == null || _applicationFriendlyName.Length == 0)
                    RefreshApplicationFriendlyName();

                // Swaps the key prefix, for example "@ProductName_Enterprise" becomes
                // "@ShortProductName_Enterprise". Resources must define a short key for every
                // edition.
                return EvbeDex.Common.ResourceManager.GetGlobalResourceString(_applicationFriendlyName.Replace("@ProductName", "@ShortProductName"));
            }
        }

        /// <summary>
        /// Sets the application name using the correct resource string
        /// </summary>
        public static void RefreshApplicationFriendlyName()
        {
            //reset back to free
            try
            {
                // Resets to the free name first, so a licence that isn't activated, is free, or
                // has some other functionality type, or a licence check that throws, all end as
                // the free name.
                _applicationFriendlyName = "@ProductName_Free";

                //get full version name
                if (Licensing.Licensing.IsLicenseActivated && !Licensing.Licensing.IsFreeVersion)
                    if (Licensing.Licensing.Functionality == FunctionalityKeyType.Professional)
                    {
                        _applicationFriendlyName = "@ProductName_Professional";
                    }
                    else if (Licensing.Licensing.Functionality == FunctionalityKeyType.Enterprise)
                    {
                        _applicationFriendlyName = "@ProductName_Enterprise";
                    }
            }
            catch { }

            // Runs even when the licence checks threw, so the global name and version are always
            // pushed again.
            Global.SetApplicationNameAndVersion();
        }
        private static string _applicationFriendlyName = string.Empty;

        /// <summary>
        /// Gets the application version number (just the three-numeral representation, like 5.2.1 as opposed to 5.2.1144)
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                // An empty string means not yet computed. If reading the assembly version fails,
                // the fixed "4.0.0" is cached and never retried.
                if (_applicationVersion.Length == 0)
                    try
                    {
                        _applicationVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3);
                    }
                    catch
                    {
                        _applicationVersion = "4.0.0";
                    }
                return _applicationVersion;
            }
        }
        private static string _applicationVersion = "";
        #endregion

        /// <summary>
        /// Gets a favorite report from the current user for a given guid
        /// </summary>
        /// <param name="guid">Unique guid of report</param>
        /// <returns>Returns null if no report is found with the given GUID</returns>
        protected FavoriteReportRequest GetFavoriteReport(string guid)
        {
            // Searches a copy of the list, so a change to the user's favourites during the loop
            // can't break the enumeration. The guid match is exact and case-sensitive, and the
            // first match wins.
            List<FavoriteReportRequest> currentFavs = new List<FavoriteReportRequest>(CurrentUser.FavoriteReports);
            foreach (FavoriteReportRequest req in currentFavs)
                if (req.guid == guid)
                    return req;
            return null;
        }
        
        /// <summary>
        /// Used to determine whether or not to show the spider filter (i.e. Show Spiders and Humans) in the report options dropdown
        /// </summary>
        /// <param name="reportId">The id of the report we are looking at</param>
        /// <returns>True if we should show the spider filter for the given report</returns>
        protected bool ShowSpiderFilter(string reportId)
        {
            // Rule order matters. The two named reports are always shown, ids without "_spider"
            // are never shown, and "act_" ids are excluded even when they contain "_spider". A
            // null id throws.
            reportId = reportId.ToLowerInvariant();
            if (reportId == "pages_notindexed")
                return true;
            if (reportId == "pages_indexed_nothitbypeople")
                return true;

            if (!reportId.Contains("_spider")) 
                return false;

            if (reportId.StartsWith("act_"))
                return false;

            return true;
        }

        /// <summary>
        /// Gets a CustomReport from the current user for a given guid
        /// </summary>
        /// <param name="guid">Unique guid of report</param>
        /// <returns>Returns null if no report is found with the given GUID</returns>
        protected CustomReport GetCustomReport(string guid)
        {
            // Searches a copy, the same way as GetFavoriteReport. An exact, case-sensitive guid
            // match returns the first hit, and null is returned when nothing matches.
            List<CustomReport> reports = new List<CustomReport>(CurrentUser.CustomReports);
            foreach (CustomReport report in reports)
                if (report.guid == guid)
                    return report;
            return null;
        }

        /// <summary>
        /// Gets a FilterSet from the current user for a given guid
        /// </summary>
        /// <param name="guid">Unique guid of filter set</param>
        /// <returns>Returns null if no filter set is found with the given GUID</returns>
        protected FilterSet GetFilterSet(string guid)
        {
            // Clones the array so the loop is not affected by changes to the user's filter sets. A
            // null filterSets array throws here.
            FilterSet[] sets = (FilterSet[])CurrentUser.filterSets.Clone();
            foreach (FilterSet set in sets)
                if (set.guid == guid)
                    return set;
            return null;
        }
    }
}
