/*
 * Sets up Telerik date, time and calendar controls for a page, and fills and filters its
 * navigation tree and menus. The pickers get date ranges, time-list layouts, popup button images
 * from the page's skin image path, a skin folder under the page theme, and client onclick
 * handlers. For trees, LoadSavedNodes adds child nodes under any of three known section nodes
 * found in the tree. Those children come from the active user's custom or favorite reports, sorted
 * by title. Trees and menus are walked recursively, and each item's "Requires" attribute is
 * checked by HasPermissions to set its visibility. Menu items are also given help or about links
 * by their "MenuID" attribute.
 */
using Telerik.WebControls;
using System.Web.UI;

using EvbeDex.Common;
using EvbeDex.Web;

using SSWeb.HelperClasses.Utility;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Data;
using SSC = SmarterStats.Config;

namespace SSWeb.HelperClasses.Skinning
{
    /// <summary>
    /// Helper class for things specific to SmarterStats
    /// </summary>
    public class RadHelperStats
    {


        /// <summary>
        /// Formats a Rad Date Time Picker
        /// </summary>
        /// <param name="dtpick">Picker to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(RadDateTimePicker dtpick, CustomPage thePage)
        {
            // Every picker set up here accepts dates from 1900-01-01 up to 2100-01-01.
            dtpick.MinDate = new System.DateTime(1900, 1, 1);
            dtpick.MaxDate = new System.DateTime(2100, 1, 1);

            // Normal and hover states use the same icon from the page's skin image folder.
            dtpick.TimePopupButton.ImageUrl = thePage.SkinImages + "16x16/Upcoming.gif";
            dtpick.TimePopupButton.HoverImageUrl = thePage.SkinImages + "16x16/Upcoming.gif";
            dtpick.DatePopupButton.ImageUrl = thePage.SkinImages + "16x16/CalendarMonth.gif";
            dtpick.DatePopupButton.HoverImageUrl = thePage.SkinImages + "16x16/CalendarMonth.gif";

            RadDateInput dateInput = dtpick.DateInput;
            RadTimeView timeView = dtpick.TimeView;
            RadCalendar calendar = dtpick.Calendar;

            calendar.ShowRowHeaders = false;

            // The time list runs from 07:00 to 19:00 in 15-minute steps, laid out in 4 columns.
            timeView.StartTime = new System.TimeSpan(7, 0, 0);
            timeView.EndTime = new System.TimeSpan(19, 0, 0);
            timeView.Interval = new System.TimeSpan(0, 15, 0);
            timeView.Columns = 4;
            timeView.Width = new System.Web.UI.WebControls.Unit("250px");

            // The input skin is looked up under the virtual skin path plus the page theme plus
            // "/Controls/"; for example, theme "Horizon" gives a folder ending
            // "Horizon/Controls/".
            dateInput.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
            dateInput.Skin = "Input";

            // The client ID is inserted without quotes, as a script expression, and the second
            // argument tells CalendarPopup which popup to open ("cal" or "time"). The handler
            // returns whatever CalendarPopup returns.
            dtpick.DatePopupButton.Attributes.Add("onclick", string.Format("return CalendarPopup({0},'{1}');", dtpick.ClientID, "cal"));
            dtpick.TimePopupButton.Attributes.Add("onclick", string.Format("return CalendarPopup({0},'{1}');", dtpick.ClientID, "time"));
        }

        /// <summary>
        /// Formats a Rad Time Picker
        /// </summary>
        /// <param name="dtpick">Picker to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(RadTimePicker dtpick, CustomPage thePage)
        {
            dtpick.MinDate = new System.DateTime(1900, 1, 1);
            dtpick.MaxDate = new System.DateTime(2100, 1, 1);

            dtpick.TimePopupButton.ImageUrl = thePage.SkinImages + "16x16/Upcoming.gif";
            dtpick.TimePopupButton.HoverImageUrl = thePage.SkinImages + "16x16/Upcoming.gif";

            RadDateInput dateInput = dtpick.DateInput;
            dateInput.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
            dateInput.Skin = "Input";

            RadTimeView timeView = dtpick.TimeView;
            // Unlike the date-time picker, this list covers the whole day, 00:00 to 24:00 in
            // 15-minute steps. It uses 6 columns at 375px.
            timeView.StartTime = new System.TimeSpan(0, 0, 0);
            timeView.EndTime = new System.TimeSpan(24, 0, 0);
            timeView.Interval = new System.TimeSpan(0, 15, 0);
            timeView.Columns = 6;
            timeView.Width = new System.Web.UI.WebControls.Unit("375px");

            // On the time-only picker this handler goes on DatePopupButton, with the "time" mode.
            dtpick.DatePopupButton.Attributes.Add("onclick", string.Format("return CalendarPopup({0},'{1}');", dtpick.ClientID, "time"));
        }

        /// <summary>
        /// Formats a Rad Date Picker
        /// </summary>
        /// <param name="dtpick">Picker to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(RadDatePicker dtpick, CustomPage thePage)
        {
            dtpick.MinDate = new System.DateTime(1900, 1, 1);
            dtpick.MaxDate = new System.DateTime(2100, 1, 1);

            dtpick.DatePopupButton.ImageUrl = thePage.SkinImages + "16x16/CalendarMonth.gif";
            dtpick.DatePopupButton.HoverImageUrl = thePage.SkinImages + "16x16/CalendarMonth.gif";

            dtpick.Calendar.ShowRowHeaders = false;

            RadDateInput dateInput = dtpick.DateInput;
            dateInput.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
            dateInput.Skin = "Input";

            dtpick.DatePopupButton.Attributes.Add("onclick", string.Format("return CalendarPopup({0},'{1}');", dtpick.ClientID, "cal"));
        }

        /// <summary>
        /// Formats a Rad Calendar
        /// </summary>
        /// <param name="calendar">Calendar to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(RadCalendar calendar, System.Web.UI.Page thePage)
        {
            // Calendars use the same theme-based skin folder as the date inputs, with the
            // "Calendar" skin.
            calendar.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
            calendar.Skin = "Calendar";
        }

        #region Setup - Menu

        /// <summary>
        /// Sets up the saved report nodes
        /// </summary>
        /// <param name="tree">The tree view to use</param>
        /// <param name="thePage">Page the tree view is on</param>
        public static void LoadSavedNodes(RadTreeView tree, CustomPage thePage)
        {
            // Each section is filled only if the tree already contains a node with that value, so
            // one tree can carry any subset of the three sections.
            if (tree.FindNodeByValue("ReportFavorites") != null)
            {
                FillTreeItem_ReportFavorites(tree);
            }

            if (tree.FindNodeByValue("ReportCustom") != null)
            {
                FillTreeItem_ReportCustom(tree);
            }

            if (tree.FindNodeByValue("AdminDiagnostic") != null)
            {
                FillTreeItem_AdminSettings(tree);
            }
        }

        /// <summary>
        /// Sets up the diagnostic node
        /// </summary>
        private static void FillTreeItem_AdminSettings(RadTreeView tvAdminSettings)
        {
            RadTreeNode rtnRoot = tvAdminSettings.FindNodeByValue("AdminDiagnostic");
            // The node's own NavigateUrl is embedded in a GenericPopup call, so clicking it opens
            // a fixed 700 by 850 window instead of navigating.
            rtnRoot.Attributes["ClientSideCommand"] = "GenericPopup(\"" + rtnRoot.NavigateUrl + "\", \"CheckupWindow\", \"width=700,height=850,resizable=no,scrollbars=yes,status=no,toolbar=no\");";
        }

        /// <summary>
        /// Sets up the custom reports node
        /// </summary>
        private static void FillTreeItem_ReportCustom(RadTreeView tvCustomReports)
        {
            RadTreeNode rtnRoot = tvCustomReports.FindNodeByValue("ReportCustom");
            // Entries arrive sorted by title; each becomes a child node whose link carries the
            // report guid as ReportId and whose value is that guid.
            var items = SortListItems("custom");
            foreach (ListItem li in items)
            {
                string text = li.Text;
                string value = li.Value;
                RadTreeNode rtnCurrent = new RadTreeNode(text, "", string.Format("{0}/Client/frmViewReports.aspx?ReportType=Custom&ReportId={1}", WebPath.VirtualAppPathNS, value));
                rtnCurrent.Value = value;
                rtnCurrent.ImageUrl = "Article.gif";
                rtnRoot.Nodes.Add(rtnCurrent);
            }
        }

        /// <summary>
        /// Sets up the favorite report nodes
        /// </summary>
        private static void FillTreeItem_ReportFavorites(RadTreeView tvFavoriteReports)
        {
            RadTreeNode rtnRoot = tvFavoriteReports.FindNodeByValue("ReportFavorites");
            var items = SortListItems("favorite");

            // With no favorites, a single placeholder node with the "@NoItems" text and no link is
            // added. The custom reports section gets no placeholder when empty.
            if (items.Count > 0)
            {
                foreach (ListItem li in items)
                {
                    string text = li.Text;
                    string value = li.Value;
                    string url = string.Format("{0}Client/frmViewReports.aspx?ReportType=Favorite&favoriteReport={1}", WebPath.VirtualAppPath, value);
                    RadTreeNode rtnCurrent = new RadTreeNode(text, "", url);
                    rtnCurrent.Value = value;
                    rtnCurrent.ImageUrl = "Article.gif";
                    rtnRoot.Nodes.Add(rtnCurrent);
                }
            }
            else
            {
                RadTreeNode rtnCurrent = new RadTreeNode(ResourceManager.GetGlobalResourceString("@NoItems"), "");
                rtnCurrent.ImageUrl = "s.gif";
                rtnRoot.Nodes.Add(rtnCurrent);
            }
        }

        /// <summary>
        /// Loads the active account's custom or favorite reports into a two-column table and sorts
        /// them by title. It returns them as ListItems, with the title as text and the guid as
        /// value. Any other rptType matches no case and returns an empty list.
        /// </summary>
        private static List<ListItem> SortListItems(string rptType)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Title", typeof(string));
            dt.Columns.Add("ID", typeof(string));

            Authentication auth = Authentication.ActiveAccount;

            // The user record is found by the active account's site ID and username, plus whether
            // the account is impersonating.
            SSC.ConfigUser user = SSC.ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);

            switch (rptType.ToLowerInvariant())
            {
                case "custom":
                    List<SSC.CustomReport> crs = new List<SSC.CustomReport>(user.CustomReports);
                    foreach (SSC.CustomReport cr in crs)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Title"] = cr.name;
                        dr["ID"] = cr.guid;
                        dt.Rows.Add(dr);
                    }
                    break;
                case "favorite":
                    List <SSC.FavoriteReportRequest> frs = new List <SSC.FavoriteReportRequest>(user.FavoriteReports);
                    foreach (SSC.FavoriteReportRequest fr in frs)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Title"] = fr.friendlyName;
                        dr["ID"] = fr.guid;
                        dt.Rows.Add(dr);
                    }
                    break;
            }

            // An empty filter selects every row; the sort string orders them by Title ascending.
            DataRow[] rows = dt.Select("", "[Title] ASC");
            List<ListItem> lis = new List<ListItem>();
            foreach (DataRow row in rows)
            {
                ListItem li = new ListItem();
                li.Text = row["Title"].ToString();
                li.Value = row["ID"].ToString();
                lis.Add(li);
            }
            return lis;
        }
        #endregion

        #region Setup - TreeView (Admin)
        /// <summary>
        /// Formats a Rad TreeView
        /// </summary>
        /// <param name="RTV">Tree View to Setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(Telerik.WebControls.RadTreeView RTV, System.Web.UI.Page thePage)
        {
            // The shared RadHelper setup runs first, then visibility is applied to every node by
            // AdjustTree.
            RadHelper.Setup(RTV, thePage);
            AdjustTree(RTV.Nodes, thePage);
        }

        /// <summary>
        /// Adjusts the visibility of nodes on a Rad TreeView
        /// </summary>
        /// <param name="RTNC">Node Collection</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void AdjustTree(Telerik.WebControls.RadTreeNodeCollection RTNC, System.Web.UI.Page thePage)
        {
            // Recursion goes into child nodes even when the parent has just been hidden, so every
            // level is evaluated.
            foreach (RadTreeNode rtn in RTNC)
            {
                string requires = rtn.Attributes["Requires"];
                rtn.Visible = HasPermissions(requires);

                if (rtn.Nodes.Count > 0)
                {
                    AdjustTree(rtn.Nodes, thePage);
                }
            }
        }
        #endregion

        #region Setup - Menu (Client)

        /// <summary>
        /// Sets up a Rad Menu
        /// </summary>
        /// <param name="menu">Menu to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void Setup(RadMenu menu, System.Web.UI.Page thePage)
        {
            RadHelper.Setup(menu, thePage);
            // The page is passed as CustomPage; for any other page type the cast yields null, and
            // AdjustMenu then leaves out the page-specific help link.
            AdjustMenu(menu.Items, thePage as CustomPage);
        }

        /// <summary>
        /// Adjusts the visibility of items on a Rad Menu
        /// </summary>
        /// <param name="RMIC">Menu items to setup</param>
        /// <param name="thePage">Page the date picker is on</param>
        public static void AdjustMenu(RadMenuItemCollection RMIC, CustomPage thePage)
        {
            foreach (RadMenuItem rmi in RMIC)
            {
                string requires = rmi.Attributes["Requires"];
                string menuID = rmi.Attributes["MenuID"];

                // Visibility is set first; the MenuID switch below still runs for hidden items.
                rmi.Visible = HasPermissions(requires);

                switch (menuID)
                {
                    case "HelpForThisPage":
                        {
                            if (thePage != null)
                            {
                                // The page's ID is URL-path-encoded and appended as "&page=" to
                                // the help URL.
                                rmi.NavigateUrl = "javascript:BringUpHelp('" + Util.GetHelpUrl() + string.Format("&page={0}", HttpUtility.UrlPathEncode(thePage.GetPageID())) + "')";
                            }
                            rmi.PostBack = false;
                        }
                        break;
                    case "HelpTopics":
                        {
                            // Help topics open the help URL with no page parameter; like the other
                            // links here, PostBack is turned off so the click runs the script
                            // only.
                            rmi.NavigateUrl = "javascript:BringUpHelp('" + Util.GetHelpUrl() + "')";
                            rmi.PostBack = false;
                        }
                        break;
                    case "GettingStarted":
                        {
                            rmi.NavigateUrl = "javascript:BringUpHelp('" + Util.GetHelpUrl() + string.Format("&page={0}", HttpUtility.UrlPathEncode("Getting Started")) + "')";
                            rmi.PostBack = false;
                        }
                        break;
                    case "About":
                        {
                            rmi.NavigateUrl = "javascript:BringUpAbout('" + WebPath.VirtualAppPath + "About/frmAbout.aspx')";
                            rmi.PostBack = false;
                        }
                        break;
                    case "EvbeDexSite":
                        {
                            // The link's program parameter is "SM" followed by
                            // Util.VersionForHelp.
                            rmi.NavigateUrl = string.Format("javascript:BringUpWindow_SSVersion('http://www.vendor.example/default.aspx?_prg={0}&_camp=1')", "SM" + Util.VersionForHelp);
                            rmi.PostBack = false;
                        }
                        break;
                }


                if (rmi.Items.Count > 0)
                {
                    AdjustMenu(rmi.Items, thePage);
                }

                // Requires and MenuID are removed after use so they are not rendered into the
                // page markup; this must come after both the switch and the recursion into
                // children.
                rmi.Attributes.Remove("Requires");
                rmi.Attributes.Remove("MenuID");
            }
        }

        /// <summary>
        /// Determines whether the current user has the specified permissions
        /// </summary>
        /// <param name="req">Permissions (comma separated)</param>
        /// <returns>Whether the current user has the permissions</returns>
        private static bool HasPermissions(string req)
        {
            // A null or empty requirement string means no restriction and yields true.
            bool ret = true;

            if (req != null)
            {
                if (req.Length > 0)
                {
                    // Tokens are upper-cased but not trimmed. Anything that does not exactly match
                    // a case below, such as " SITEADMIN" after a comma and space, adds no
                    // requirement.
                    string[] requires = req.Split(',');
                    foreach (string require in requires)
                    {
                        switch (require.ToUpper())
                        {
                            case "ENTERPRISE":
                                {
                                    // ENTERPRISE passes on an Enterprise licence or on the free
                                    // version; any other licence fails the whole check at once.
                                    if (Licensing.Licensing.Functionality != Licensing.FunctionalityKeyType.Enterprise && Licensing.Licensing.IsFreeVersion == false)
                                        return false;
                                }
                                break;
                            case "SITEADMIN":
                                {
                                    if (Authentication.ActiveAccount.SecurityLevel != EvbeDex.Web.AuthenticationSecurityLevel.SiteAdmin)
                                        return false;
                                }
                                break;
                            case "EXPORTLOGS":
                                {
                                    // EXPORTLOGS returns at once, so its result decides the check
                                    // and later tokens are never examined. It is true only when
                                    // both the export path and its URL are set. Any exception,
                                    // such as a missing current user, gives false.
                                    try
                                    {
                                        SmarterStats.Config.ConfigSiteSettings sett = SmarterStats.Config.ConfigSiteSettings.GetOne(Global.CurrentUser.SiteID);
                                        return (!string.IsNullOrEmpty(sett.LogFileExportPathURL) && !string.IsNullOrEmpty(sett.LogFileExportPath));
                                    }
                                    catch { return false; }
                                }
                            case "ALLOWSKINOVERRIDE":
                                {
                                    // ALLOWSKINOVERRIDE stores its result in ret instead of
                                    // returning, so the loop goes on to later tokens. Site admins
                                    // are judged by the server's site-override flag, other
                                    // accounts by their site's user-override flag.
                                    if (Authentication.ActiveAccount.SecurityLevel == EvbeDex.Web.AuthenticationSecurityLevel.SiteAdmin)
                                    {
                                        ret = SmarterStats.Config.AppConfigFile.Settings.AllowSkinOverrideBySite;
                                    }
                                    else
                                    {
                                        // The site is loaded by ID, then loaded again by its name
                                        // before its settings are read.
                                        SmarterStats.Config.ConfigSite s = SmarterStats.Config.ConfigSite.GetOneByName(SmarterStats.Config.ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name);
                                        SmarterStats.Config.ConfigSiteSettings ss = s.GetSiteSettings();
                                        ret = ss.AllowSkinOverrideByUser;
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // Reached only when no token returned early; ret is false only if an ALLOWSKINOVERRIDE
            // token denied access.
            if (ret == false)
                return false;

            return true;
        }
        #endregion
    }
}
