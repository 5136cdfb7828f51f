/*
 * Works out which skin name a request should use and checks names against the available skin list.
 * The server-wide skin from the app config is the starting point and the fallback. GetTheme starts
 * from the logged-in user. GetTheme2 starts from a site name, or the literal "Administration".
 * Where site overrides are allowed, a user's own skin is preferred when the site permits it, then
 * the site's skin. When an override is chosen, both methods write it to the "Theme" session value
 * and to a long-lived "SS4Skin" cookie.
 */
using System;
using System.Web.UI.WebControls;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Helper class to assist in controling the skin of SmarterStats.
    /// </summary>
    public class SkinHelper
    {
        public static string DefaultSkin = "Horizon";

        public const string LinkTemplate = "<a href=\"{0}\" class=\"ButtonBarImageButton\"><img src=\"{1}\" align=\"absmiddle\" border=\"0\"> {2}</a>";

        /// <summary>
        /// Gets whether the theme exists
        /// </summary>
        /// <param name="Theme">Name of the theme</param>
        /// <returns>Whether the theme exists</returns>
        public static bool ThemeExists(string Theme)
        {
            // "ss4" is rejected before the list is consulted, in any letter case, so it never
            // counts as existing even if the skin list contains it.
            if (Theme.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "ss4")
                return false;

            string[] s = EvbeDex.Web.SkinXml.GetV5Skins();
            foreach (string str in s)
            {
                // Both sides are lowered with the invariant culture, so "horizon" matches
                // "Horizon"; the first match returns true, and an empty list yields false.
                if (Theme.ToLower(System.Globalization.CultureInfo.InvariantCulture) == str.ToLower(System.Globalization.CultureInfo.InvariantCulture)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the key for the skin
        /// </summary>
        /// <returns>The key for the skin</returns>
        public static string GetTheme()
        {
            // Every early return below hands back this server-wide value (after the "default"
            // mapping), without touching session or cookie.
            string skin = SmarterStats.Config.AppConfigFile.Settings.Skin;

            //fix backwards compatibility
            if (skin.Trim().ToLower() == "default")
                skin = "Horizon";


            // With site overrides switched off in the server config, neither site nor user
            // settings are looked at.
            if (!SmarterStats.Config.AppConfigFile.Settings.AllowSkinOverrideBySite)
                return skin;

            SmarterStats.Config.ConfigUser u = Global.CurrentUser;
            if (u == null)
                return skin;

            // The site and its settings are both loaded by the user's SiteID; if either is
            // missing, the server skin is used.
            int CurrentSiteID = u.SiteID;

            SmarterStats.Config.ConfigSite Cursite = SmarterStats.Config.ConfigSite.GetOne(CurrentSiteID);
            SmarterStats.Config.ConfigSiteSettings SiteSettings = SmarterStats.Config.ConfigSiteSettings.GetOne(CurrentSiteID);

            if (Cursite == null || SiteSettings == null)
                return skin;

            bool wasSetup = false;
            // The user's skin wins only when the site allows user overrides and the value is
            // non-empty and not the "Use Site Default" marker. Otherwise the site skin is used
            // unless it is empty or "Use Server Default". For example, user "Use Site Default"
            // with site "Horizon" ends with "Horizon".
            if (SiteSettings.AllowSkinOverrideByUser && !String.IsNullOrEmpty(u.Skin) && u.Skin != "Use Site Default")
            {
                wasSetup = true;
                skin = u.Skin;
            }
            else if (!String.IsNullOrEmpty(SiteSettings.Skin) && SiteSettings.Skin != "Use Server Default")
            {
                wasSetup = true;
                skin = SiteSettings.Skin;
            }


            // Session and cookie are written only when a user or site skin was picked, so falling
            // back to the server skin leaves any earlier values in place.
            if (wasSetup)
            {
                System.Web.HttpContext.Current.Session["Theme"] = skin;
                System.Web.HttpCookie c = new System.Web.HttpCookie("SS4Skin", skin);
                // The cookie is set to expire ten years from the current local time.
                c.Expires = System.DateTime.Now.AddYears(10);
                System.Web.HttpContext.Current.Response.Cookies.Add(c);
            }

            return skin;
        }

        /// <summary>
        /// Returns the key for the skin of the given site
        /// </summary>
        /// <param name="CurrentUser">Name of the site, or Administration</param>
        /// <returns>The key for the skin</returns>
        public static string GetTheme2(string CurrentUser)
        {
            string skin = "";

            // "Administration" skips all site lookups and always takes the server skin.
            if (CurrentUser != "Administration")
            {
                if (SmarterStats.Config.AppConfigFile.Settings.AllowSkinOverrideBySite)
                {
                    SmarterStats.Config.ConfigSite site = SmarterStats.Config.ConfigSite.GetOneByName(CurrentUser);
                    SmarterStats.Config.ConfigSiteSettings SiteSettings = site.GetSiteSettings();

                    // Site administrators get the site skin whatever the user-override flag says;
                    // other accounts get their own user record's skin only when the site allows
                    // it.
                    if (Authentication.ActiveAccount.SecurityLevel == EvbeDex.Web.AuthenticationSecurityLevel.SiteAdmin)
                    {
                        skin = SiteSettings.Skin;
                    }
                    else if (SiteSettings.AllowSkinOverrideByUser)
                    {
                        SmarterStats.Config.ConfigUser u = SmarterStats.Config.ConfigUser.GetOne(site.ID, Authentication.ActiveAccount.Username);
                        skin = u.Skin;
                    }
                    else
                    {
                        skin = SiteSettings.Skin;
                    }

                    // The markers are resolved in this order, so a site skin that is itself "Use
                    // Server Default" is still caught by the next check. Example: user "Use Site
                    // Default", site "Use Server Default" gives "", which the final fallback turns
                    // into the server skin.
                    if (skin == "Use Site Default")
                        skin = SiteSettings.Skin;
                    if (skin == "Use Server Default")
                        skin = "";
                }
                else
                {
                    skin = SmarterStats.Config.AppConfigFile.Settings.Skin;
                }

                // Here the server skin is also written to session and cookie when site overrides
                // are off. Only an empty result skips the write.
                if (!String.IsNullOrEmpty(skin))
                {
                    System.Web.HttpContext.Current.Session["Theme"] = skin;
                    System.Web.HttpCookie c = new System.Web.HttpCookie("SS4Skin", skin);
                    c.Expires = System.DateTime.Now.AddYears(10);
                    System.Web.HttpContext.Current.Response.Cookies.Add(c);
                }
            }
            else
            {
                skin = SmarterStats.Config.AppConfigFile.Settings.Skin;
            }

            // Any empty result, including a cleared "Use Server Default", falls back to the
            // server-wide skin.
            if (String.IsNullOrEmpty(skin))
                skin = SmarterStats.Config.AppConfigFile.Settings.Skin;

            return skin;
        }
    }
}
