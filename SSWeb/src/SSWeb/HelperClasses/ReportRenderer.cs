/*
 * Builds HTML or plain-text output for statistics reports, one report item at a time, for web
 * pages and for HTML or plain-text email. Standard, custom, favorite and interactive reports each
 * turn their configuration into per-item parameters, fill a ReportRenderItem bound to this
 * renderer, and pass it to GenerateReportItem(ReportRenderItem, bool). That method queries,
 * renders objects and assembles the header, chart and table markup. Several fields are shared
 * across those calls on one renderer: DeliveryFormat chooses the markup, IsEmptyResultSet records
 * whether any item returned rows, forceStandardCharts stays on once set, and
 * ImageMappingsLocalToCID collects local image files under cid: placeholders built from
 * MappingCode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Web;
using System.Text;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using SmarterStats.Config;
using SmarterStats.Config.V3;
using EvbeDex.Common;
using EvbeDex.Web;

namespace SSWeb.HelperClasses
{
    public class ReportRenderer
    {
        /// <summary>
        /// Key is the physical image path and value is its cid: placeholder string; AddMapping adds
        /// one entry per distinct path.
        /// </summary>
        public Hashtable ImageMappingsLocalToCID = new Hashtable();
        public ReportDeliveryFormat DeliveryFormat;
        /// <summary>
        /// Starts true and is set false by GenerateReportItem when an item has rows. The standard,
        /// custom and interactive entry points reset it to true first, so after a multi-item report
        /// it is false if any item had data.
        /// </summary>
        public bool IsEmptyResultSet = true;
        public bool ShowCharts = true;
        public string MappingCode;
        /// <summary>
        /// Once GenerateReportItem sees a GEO item it sets this true, and nothing here sets it
        /// back, so later items on the same renderer also use the standard chart engine.
        /// </summary>
        public bool forceStandardCharts;
        public Page thisPage;
        public bool SaveToEmailReportLog;

        /// <summary>
        /// Only LoadCurrentUser assigns this field.
        /// </summary>
        private int _mode = -1;   // -1 for unloaded, 0 for administration, 1 for user

        public ReportRenderer(Page ThisPage)
        {
            thisPage = ThisPage;
            Random rnd = new Random();
            // Random.Next returns a non-negative int, so each half is eight hex digits between
            // 00000000 and 7FFFFFFF, for example 1A2B3C4D.05F3E2A1. It becomes the domain part of
            // every placeholder that AddMapping builds.
            MappingCode = string.Format("{0:X8}.{1:X8}", rnd.Next(), rnd.Next());
        }

        /// <summary>
        /// Returns the first favorite whose guid equals the given one by ordinal, case-sensitive
        /// string equality, or null when none matches.
        /// </summary>
        public static FavoriteReportRequest GetFavoriteReport(string guid, ConfigUser user)
        {
            ConfigUser u = user;
            List<FavoriteReportRequest> fList = new List<FavoriteReportRequest>(u.FavoriteReports);
            foreach (FavoriteReportRequest f in fList)
            {
                if (f.guid == guid) return f;
            }
            return null;
        }

        /// <summary>
        /// Same search as GetFavoriteReport, over the user's custom reports; returns null when no
        /// guid matches.
        /// </summary>
        public static CustomReport GetCustomReport(string guid, ConfigUser user)
        {
            ConfigUser u = user;
            List<CustomReport> cList = new List<CustomReport>(u.CustomReports);
            foreach (CustomReport c in cList)
            {
                if (c.guid == guid) return c;
            }
            return null;
        }

        /// <summary>
        /// Picks a display title by report kind, matched case-insensitively: the data mining label,
        /// a favorite's or custom report's own name, or the localized title of a report item or
        /// standard report. An unknown kind, or any exception such as a lookup returning null,
        /// leaves the empty string as the result.
        /// </summary>
        public static string GetReportTitle(string reportType, string reportID, ConfigUser user)
        {
            string rv = "";
            try
            {
                switch (reportType.ToLower(CultureInfo.InvariantCulture))
                {
                    case "interactive":
                        rv = ResourceManager.GetGlobalResourceString("@ReportMenu_DataMining");
                        break;
                    case "favorite":
                        FavoriteReportRequest fr = GetFavoriteReport(reportID, user);
                        rv = fr.friendlyName;
                        break;
                    case "reportitem":
                        ReportItem ri = Global.ReportConfig.GetReportItem(reportID);
                        rv = ResourceManager.GetGlobalResourceString(ri.TitleResourceName);
                        break;
                    case "custom":
                        CustomReport cr = GetCustomReport(reportID, user);
                        rv = cr.name;
                        break;
                    case "standard":
                        StandardReport sr = Global.ReportConfig.GetStandardReport(reportID);
                        rv = ResourceManager.GetGlobalResourceString(sr.TitleResourceName);
                        break;
                }
            }
            catch { }
            return rv;
        }

        /// <summary>
        /// Adds a physical filename to the image mapping hashtable, returning the data placeholder
        /// </summary>
        /// <param name="physicalfilename">The physical filename</param>
        /// <returns>The data placeholder (as in "&lt;img src=<b>cid:ATT1@1234567a.b234cded@0edcb432.a123bcd8</b>&gt;")</returns>
        /// <remarks>This doesn't add the image to the email, it only does the mapping</remarks>
        public string AddMapping(string physicalfilename)
        {
            // A path that is already mapped returns its existing placeholder, so one image is
            // referenced once however many times it is drawn.
            object placeholder = ImageMappingsLocalToCID[physicalfilename];
            if (placeholder == null)
            {
                placeholder = string.Format("cid:ATT{0}{1}@{2}", ImageMappingsLocalToCID.Count, Path.GetExtension(physicalfilename), MappingCode);
                ImageMappingsLocalToCID[physicalfilename] = placeholder;
            }
            return (string)placeholder;
        }

        /// <summary>
        /// Returns the active site's name when the account is authenticated and tied to a site.
        /// Otherwise, for an unauthenticated account or site ID 0, it returns the literal
        /// Administration.
        /// </summary>
        private string CurrentUser()
        {
            if (Authentication.ActiveAccount.Authenticated && Authentication.ActiveAccount.SiteID != 0)
            {
                return ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name;
            }
            return "Administration";
        }

        /// <summary>
        /// Builds the help link and icon markup for a report item. The href and image source depend
        /// on DeliveryFormat, and any other format leaves both empty in the returned markup.
        /// </summary>
        public string DrawIcons(string reportItemID)
        {
            string help = "";
            string helppic = "";
            switch (DeliveryFormat)
            {
                case ReportDeliveryFormat.EmailHtml:
                    // Email gets a plain help URL and a cid: placeholder for the icon, so the
                    // image can travel inside the message; spaces in the item ID become %20.
                    help = string.Format("{0}?page=ReportItem_{1}", CustomPage.HelpURLBase, reportItemID.Replace(" ", "%20"));
                    helppic = AddMapping(WebPath.PhysicalAppPath + "App_Themes\\" + SkinHelper.GetTheme() + "\\Images\\Stats\\helpreport.gif");
                    break;
                case ReportDeliveryFormat.Web:
                    ConfigSettings appSettings = AppConfigFile.Settings;
                    // The web link calls a BringUpHelp script function and appends the permission,
                    // version and license-level strings as query parameters.
                    help = "Javascript:BringUpHelp('" + CustomPage.HelpURLBase + "?page=ReportItem_" + reportItemID.Replace(" ", "%20") + "&p=" + CustomPage.HelpPermissionString + "&v=" + CustomStatsPage.ApplicationVersion + "&lic=" + CustomPage.HelpLicenseLevelString + "')";
                    helppic = WebPath.PhysicalAppPath + "/App_Themes/" + SkinHelper.GetTheme() + "/Images/Stats/helpreport.gif";
                    break;
            }

            return "&nbsp;" +
                "<A class='headerlink' HREF=\"" + help +
                "\"><img alt=\"" + ResourceManager.GetGlobalResourceString("@ReportItemHelpText") +
                "\" border=0 align=absmiddle src=\"" + helppic + "\"></A>";
        }

        /// <summary>
        /// Looks up the report item by ID and, if found, passes the item's ReportID as both the
        /// main and item ID to the parameter overload. An unknown ID yields only the localized
        /// no-report text.
        /// </summary>
        public string GenerateReportItem(string ReportItemID, DateTime startDate, DateTime endDate, int numToShow, Authentication ActiveAccount, string OrderBy, string ChartType, string ChartY1, string ChartY2, string Filters, string FilterSetName, bool DateRangeHasBeenOveridden, string NameOverride, string SpiderFilter)
        {
            StringBuilder rv = new StringBuilder();

            // Get ReportItem
            ReportItem ri = null;

            ri = Global.ReportConfig.GetReportItem(ReportItemID);
            if (ri == null)
            {
                rv.Append(ResourceManager.GetGlobalResourceString("@NoReport"));
            }
            else
            {
                rv.Append(GenerateReportItem(ri.ReportID,
                                            false,
                                            ri.ReportID,
                                            startDate,
                                            endDate,
                                            numToShow,
                                            ActiveAccount,
                                            OrderBy,
                                            ChartType,
                                            ChartY1,
                                            ChartY2,
                                            Filters,
                                            FilterSetName,
                                            DateRangeHasBeenOveridden,
                                            NameOverride,
                                            SpiderFilter));
            }
            return rv.ToString();
        }

        /// <summary>
        /// Calls LoadCurrentUser on every read, so each access looks the user up in the
        /// configuration again instead of caching it.
        /// </summary>
        private ConfigUser GetCurrentUser
        {
            get
            {
                LoadCurrentUser();
                return _currentUser;
            }
        }
        private ConfigUser _currentUser;

        /// <summary>
        /// Sets _mode to 0 when there is no username or no matching user, and to 1 when one is
        /// found. With an empty username, _currentUser keeps whatever value it already had.
        /// </summary>
        private void LoadCurrentUser()
        {
            string user = Authentication.ActiveAccount.Username;
            if (string.IsNullOrEmpty(user))
            {
                _mode = 0;
            }
            else
            {
                _currentUser = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, user, false);
                _mode = _currentUser == null ? 0 : 1;
            }
        }

        /// <summary>
        /// Builds label/value pairs for the report header. The date range always comes first, then
        /// filter set, spider filter and interactive file path, each only when HasValue holds for
        /// it. Those three values are HTML-encoded here because GetReportItemHeaderHtml writes Text
        /// and Value without encoding.
        /// </summary>
        private List<ListItem> GetReportSummaryList(ReportRenderItem rri)
        {
            List<ListItem> list = new List<ListItem>();
            ListItem item;
            string className, value;
            className = ResourceManager.GetGlobalResourceString("@DateRangeWithColon");
            // The localized format receives the short date strings of StartDate and StopDate as
            // its two arguments.
            value = string.Format(ResourceManager.GetGlobalResourceString("@DateRangeValue"), rri.StartDate.ToShortDateString(), rri.StopDate.ToShortDateString());
            item = new ListItem(className, value);
            list.Add(item);

            if (rri.FilterSetName.HasValue())
            {
                className = ResourceManager.GetGlobalResourceString("@FilterSetWithColon");
                value = HttpUtility.HtmlEncode(rri.FilterSetName);
                item = new ListItem(className, value);
                list.Add(item);
            }

            if (rri.SpiderFilter.HasValue())
            {
                className = ResourceManager.GetGlobalResourceString("@SpiderWithColon");
                value = HttpUtility.HtmlEncode(rri.SpiderFilter);
                item = new ListItem(className, value);
                list.Add(item);
            }

            if (rri.InteractiveFileName.HasValue())
            {
                className = ResourceManager.GetGlobalResourceString("@FilePathWithColon");
                value = HttpUtility.HtmlEncode(rri.InteractiveFileName);
                item = new ListItem(className, value);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Returns a self-contained table with a title row, showing the encoded title and site name
        /// as Title [SiteName], followed by the summary rows; colspan 100 makes each cell span the
        /// full row.
        /// </summary>
        private string GetReportItemHeaderHtml(ReportRenderItem rri, string reportTitle)
        {
            StringBuilder sb = new StringBuilder(); //sb = one row = one report
            sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" id=\"Main\">");

            sb.Append("<tr><td class=\"ReportTitleCell\" colspan=\"100\"><table cellpadding=\"0\" cellspacing=\"0\" class=\"ReportTitleTable\">");
            sb.AppendFormat("<tr><td class=\"ReportTitleTDLeft\"><span class=\"ReportTitle\">{0} [{1}]</span></td></tr></table></td></tr>", HttpUtility.HtmlEncode(reportTitle), HttpUtility.HtmlEncode(rri.site.Name));
            List<ListItem> list = GetReportSummaryList(rri);
            StringBuilder sbSummary = new StringBuilder();
            // GetReportSummaryList always adds the date range line, so this branch is always taken
            // as the code stands.
            if (list.Count > 0)
            {

                sbSummary.Append("<tr><td class=\"ReportSummaryText\" colspan=\"100\">");
                sbSummary.Append("<table class=\"ReportSummaryTable\" cellpadding=\"0\" cellspacing=\"0\"><tr><td><div class=\"ReportSummary\">");
                foreach (ListItem i in list)
                {
                    sbSummary.AppendFormat("<div class=\"ReportSummaryLine\"><span class=\"ReportSummaryLabel\">{0} </span><span class=\"ReportSummaryField\">{1}</span></div>", i.Text, i.Value);
                }
                sbSummary.Append("</div></td></tr></table></td></tr>");
                sb.Append(sbSummary.ToString());
            }
            sb.Append("</table>");
            return sb.ToString();
        }

        // Create the HTML for all the data values
        public string GenerateReportItem(ReportRenderItem rri, bool custom)
        {
            // The match is case-sensitive, and the flag it sets persists on the renderer for later
            // items.
            if (rri.ReportItemID.Contains("GEO")) forceStandardCharts = true;

            StringBuilder rv = new StringBuilder();

            try
            {
                // Copied before Query and RenderObjects so the item sees the renderer's logging
                // setting during both calls.
                rri.SaveToEmailReportLog = SaveToEmailReportLog;
                // Query must run before RenderObjects, and both must run before IsResultSetEmpty,
                // ChartURL and TableHTML are read below.
                rri.Query();
                // Logged after each step, so a step that takes too long shows in the detailed log
                if (rri.SaveToEmailReportLog) Utility.Log.Trace("      -- Done querying, rendering objects", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
                rri.RenderObjects();
                if (rri.SaveToEmailReportLog) Utility.Log.Trace("      -- Done rendering objects, drawing", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);

                // A non-empty NameOverride wins; a null or empty one falls back to the item's
                // localized title.
                string title = (rri.NameOverride != null && rri.NameOverride.Length != 0) ? rri.NameOverride : ResourceManager.GetGlobalResourceString(rri.ri.TitleResourceName);
                string reportHeader = GetReportItemHeaderHtml(rri, title);

                if (rri.IsResultSetEmpty)
                {
                    if ((rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml) || (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.Web))
                    {
                        rv.Append(reportHeader);
                        // The no-data resource is a format string whose placeholder receives the
                        // item's localized title, not NameOverride. HTML formats also get the
                        // report header.
                        rv.AppendFormat("<br /><div class='NoItems'><font size=2>" + ResourceManager.GetGlobalResourceString("@ReportItem_NoData") + "</font></div><br>", ResourceManager.GetGlobalResourceString(rri.ri.TitleResourceName));
                    }
                    else
                    {
                        // Any other delivery format, such as plain text, gets only the no-data
                        // line without a header.
                        rv.AppendFormat(ResourceManager.GetGlobalResourceString("@ReportItem_NoData") + "\r\n", ResourceManager.GetGlobalResourceString(rri.ri.TitleResourceName));
                    }
                }
                else
                {
                    // This is the only place that sets the flag to false; the entry points are
                    // responsible for resetting it.
                    IsEmptyResultSet = false;

                    // *** Help Icon ***
                    if ((rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml) || (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.Web))
                    {
                        if ((rri.ReportIDForHelp != null) && (rri.ReportIDForHelp.Length > 0))
                        {
                            DrawIcons(rri.ReportIDForHelp);
                        }
                        else
                        {
                            DrawIcons(rri.ReportItemID);
                        }
                    }

                    if ((rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml) || (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.Web))
                    {
                        rv.Append(reportHeader);

                        // This outer table stays open through the chart row and is closed by the
                        // table-row markup further down.
                        rv.Append("<TABLE cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                    }
                    else if (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                    {
                        // Plain text gets only a title line before the table text.
                        rv.AppendFormat("\r\n{0} \r\n", title);
                    }

                    // *** CHART ***
                    if (rri.ChartURL != "")
                    {
                        // Charts are drawn only for HTML formats, and only when ChartURL is
                        // non-empty and ShowCharts is on.
                        if ((rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml) || (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.Web))
                        {
                            if (ShowCharts)
                            {
                                if (DeliveryFormat == ReportDeliveryFormat.EmailHtml)
                                {
                                    string tempdir;
                                    string chartpath;

                                    // For email, ChartURL is treated as a file name in the
                                    // application's Temp folder and replaced by its cid:
                                    // placeholder, so the chart markup below refers to the
                                    // embedded image.
                                    tempdir = System.IO.Path.Combine(WebPath.PhysicalAppPath, "Temp");
                                    chartpath = System.IO.Path.Combine(tempdir, rri.ChartURL);
                                    rri.ChartURL = AddMapping(chartpath);

                                }

                                rv.Append("<tr><td colspan=\"4\" class=\"ReportCell\">");
                                // The chart cell's height comes from the item's chart dimensions
                                // in pixels.
                                rv.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"ReportChart\"><tr><td style=\"height: " + rri.ChartDimensions.Height + "px\">");
                                int chartSetting = 0;
                                // With no current user the setting stays 0. The native engine is
                                // used only when the setting equals ChartBodyType.Native and no
                                // GEO item has forced standard charts.
                                if (Global.CurrentUser != null)
                                {
                                    chartSetting = Global.CurrentUser.ChartBodyType;
                                }

                                if (chartSetting == (int)ChartBodyType.Native && forceStandardCharts == false)
                                {
                                    rv.Append(rri.Load(thisPage)); // Native charting engine
                                }
                                else
                                {
                                    rv.Append(rri.GetChartHTMLCode()); // Standard charting engine
                                }
                                rv.Append("</td></tr></table></td></tr>");
                            }
                        }
                    }

                    // *** TABLE ***
                    if ((rri.Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml) || (rri.Renderer.DeliveryFormat == ReportDeliveryFormat.Web))
                    {
                        // The closing tags here also end the outer table opened before the chart
                        // row; plain text gets TableHTML without any wrapper.
                        rv.AppendFormat("<tr><td colspan=\"4\" align=\"center\" class=\"ReportCell\">\t<table width=\"100%\" class=\"fullw\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">{0}</table></td></tr></table>&nbsp;<br>", rri.TableHTML);
                    }
                    else
                    {
                        rv.Append(rri.TableHTML);
                    }
                }
            }
            catch (Exception e)
            {
                // When logging is on, the failure is logged first. It is then rethrown as a new
                // Exception whose message embeds the full original text, with CRLF turned into
                // <br> for display in HTML.
                if (rri.SaveToEmailReportLog) Utility.Log.Trace(e.ToString(), "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support." +
                    "<br><br>" + e.ToString().Replace("\r\n", "<br>"));  // Convert error to string and make the line breaks for HTML
            }
            if (rri.SaveToEmailReportLog) Utility.Log.Trace("      -- returning data from ReportRenderer.GenerateReportItem()", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
            // A space and CRLF follow every item, which separates items in the concatenated
            // output.
            return rv.ToString() + " \r\n";
        }

        /// <summary>
        /// The configured user supplies the 3D perspective and random-color chart settings; every
        /// other ReportRenderItem field is copied straight from the arguments before rendering.
        /// </summary>
        public string GenerateReportItem(string mainReportID, bool custom, string ReportItemID, DateTime startDate, DateTime endDate, int numToShow, Authentication ActiveAccount, string OrderBy, string ChartType, string ChartYVal1, string ChartYVal2, string Filters, string FilterSetName, bool DateRangeHasBeenOveridden, string NameOverride, string SpiderFilter)
        {
            // Get the configured user (to determine the chart parameters)
            ConfigUser cu = ConfigUser.GetOne(ActiveAccount.SiteID, ActiveAccount.Username, false);

            ReportRenderItem rri = new ReportRenderItem(this);
            rri.ReportItemID = ReportItemID;
            rri.StartDate = startDate;
            rri.StopDate = endDate;
            rri.MaxRows = numToShow;
            rri.ActiveAccount = ActiveAccount;
            rri.OrderBy = OrderBy;
            rri.ChartType = ChartType;
            rri.ChartYVal1 = ChartYVal1;
            rri.ChartYVal2 = ChartYVal2;
            rri.Perspective3D = cu.ChartPerspective3D;
            rri.RandomizeColors = cu.ChartRandomColors;
            rri.Filters = Filters;
            rri.FilterSetName = FilterSetName;
            rri.DateRangeHasBeenOveridden = DateRangeHasBeenOveridden;
            rri.NameOverride = NameOverride;
            rri.SpiderFilter = SpiderFilter;

            return GenerateReportItem(rri, custom);
        }

        /// <summary>
        /// Renders every item of a standard report in configured order and concatenates the
        /// results. A missing report or item throws instead of being skipped. Each item uses its
        /// configured default sort, chart type and Y columns, with no name override or spider
        /// filter.
        /// </summary>
        public string GenerateStandardReport(string standardReportID, DateTime startDate, DateTime endDate, int numToShow, Authentication ActiveAccount, string Filters, string FilterSetName)
        {
            IsEmptyResultSet = true;

            StringBuilder rv = new StringBuilder();

            StandardReport sr = null;


            sr = Global.ReportConfig.GetStandardReport(standardReportID);
            if (sr == null)
            {
                throw new Exception("Report not found: " + standardReportID);
            }

            foreach (StandardReportItem sri in sr.ReportItems)
            {
                ReportItem ri = null;

                ri = Global.ReportConfig.GetReportItem(sri.ReportItemID);
                if (ri == null)
                {
                    throw new Exception("Report not found: " + sri.ReportItemID);
                }


                string[] chartYColumns = new string[] { "", "" };
                // Split always yields at least one element, so the first Y column is always set.
                // For example, Visits,Hits gives Visits and Hits, while Visits alone leaves the
                // second empty.
                if (ri.ChartYColumns.Split(',').Length >= 1)
                {
                    chartYColumns[0] = ri.ChartYColumns.Split(',')[0];
                }
                if (ri.ChartYColumns.Split(',').Length >= 2)
                {
                    chartYColumns[1] = ri.ChartYColumns.Split(',')[1];
                }
                // DateRangeHasBeenOveridden is false because every item uses the caller's dates.
                rv.Append(GenerateReportItem(sri.ReportItemID,
                                            false,
                                            sri.ReportItemID,
                                            startDate,
                                            endDate,
                                            numToShow,
                                            ActiveAccount,
                                            ri.DefaultSort,
                                            ri.ChartRenderInfo,
                                            chartYColumns[0],
                                            chartYColumns[1],
                                            Filters,
                                            FilterSetName,
                                            false,
                                            "",
                                            ""));
            }

            return rv.ToString();
        }

        // Generate a custom report by guid
        public string GenerateCustomReport(string customReportGuid, DateTime startDate, DateTime endDate, Authentication ActiveAccount, string Filters, string FilterSetName)
        {
            // Any exception here, including a missing custom report or user, discards the partial
            // output and returns the localized no-report text instead.
            try
            {
                IsEmptyResultSet = true;

                StringBuilder rv = new StringBuilder();

                // Get the user for the current browser session
                Authentication a = ActiveAccount;
                // The user is needed for the filter-set lookups below.
                ConfigUser u = ConfigUser.GetOne(a.SiteID, a.Username, false);

                // Get the selected custom report
                CustomReport c = GetCustomReport(customReportGuid, ActiveAccount);


                // Once one item recomputes its dates this stays true for all later items in the
                // loop.
                bool DateRangeHasBeenOveridden = false;


                foreach (CustomReportRequest crr in c.reportItems)
                {
                    string reportTitle = "";

                    FavoriteReportRequest favReport = null;

                    // A favorite-backed item takes its date range type from the favorite, written
                    // onto the request object itself before the date range is computed.
                    if (crr.favoriteReportGuid.Length > 0)
                    {
                        favReport = GetFavoriteReport(crr.favoriteReportGuid, ActiveAccount);
                        crr.dateRangeType = favReport.dateRangeType;
                    }

                    DateTime dtStart = startDate;
                    DateTime dtStop = endDate;
                    string currentViewFilter = Filters;
                    string currentViewFilterName = FilterSetName;

                    // Unless the custom report locks the date range, each item gets its own range
                    // from its date range type, replacing the caller's dates.
                    if (!c.lockDateRange)
                    {
                        ReportRequest.GetDateRange(crr.dateRangeType, out dtStart, out dtStop);
                        DateRangeHasBeenOveridden = true;
                    }

                    // Unless filter sets are locked, the set looked up by the item's guid replaces
                    // the caller's filter string and name; a null result keeps the caller's
                    // values.
                    if (!c.lockFilterSet)
                    {
                        FilterSet fs = u.GetFilterSetWithDefault(crr.filterSetGuid);
                        if (fs != null)
                        {
                            currentViewFilter = fs.GetFilterString();
                            currentViewFilterName = fs.name;
                        }
                    }

                    // favReport is null here only when the request has no favorite guid, and in
                    // that case the item adds nothing. Otherwise the favorite's name is the title
                    // unless the request's own friendlyName is non-empty.
                    if (crr.reportType.ToLower(CultureInfo.InvariantCulture) == "favorite")
                    {
                        if (favReport != null)
                        {
                            reportTitle = favReport.friendlyName;
                            if (crr.friendlyName != "") reportTitle = crr.friendlyName;
                            rv.Append(GenerateFavoriteReport(favReport, dtStart, dtStop, ActiveAccount, currentViewFilter, currentViewFilterName, DateRangeHasBeenOveridden, reportTitle));
                        }
                    }
                    else
                    {
                        ReportItem ri = null;

                        ri = Global.ReportConfig.GetReportItem(crr.reportId);
                        if (ri == null)
                        {
                            throw new Exception("Report not found: " + crr.reportId);
                        }

                        // Y columns start from the item's configured list and are then replaced by
                        // the request's chart values whenever those are non-null, so even an empty
                        // string overrides.
                        string[] chartYColumns = new string[] { "", "" };
                        if (ri.ChartYColumns.Split(',').Length >= 1)
                        {
                            chartYColumns[0] = ri.ChartYColumns.Split(',')[0];
                        }
                        if (ri.ChartYColumns.Split(',').Length >= 2)
                        {
                            chartYColumns[1] = ri.ChartYColumns.Split(',')[1];
                        }

                        // override y cols
                        if (crr.chartValue1 != null) chartYColumns[0] = crr.chartValue1;
                        if (crr.chartValue2 != null) chartYColumns[1] = crr.chartValue2;

                        // The request's friendlyName becomes NameOverride; when it is empty,
                        // GenerateReportItem falls back to the localized item title.
                        reportTitle = crr.friendlyName;
                        // Chart type and sort order come from the request only when non-empty, and
                        // otherwise from the item's defaults.
                        string chartType = ri.ChartRenderInfo;
                        // override if provided
                        if (crr.chartType != null && crr.chartType != "")
                        {
                            chartType = crr.chartType;
                        }
                        string sortBy = crr.sortBy;
                        if (sortBy == null || sortBy == "")
                        {
                            sortBy = ri.DefaultSort;
                        }

                        // The row count comes from the request, and the spider filter is passed
                        // through unchanged.
                        rv.Append(GenerateReportItem(crr.reportId,
                                                    false,
                                                    crr.reportId,
                                                    dtStart,
                                                    dtStop,
                                                    crr.rowCount,
                                                    ActiveAccount,
                                                    sortBy,
                                                    chartType,
                                                    chartYColumns[0],
                                                    chartYColumns[1],
                                                    currentViewFilter,
                                                    currentViewFilterName,
                                                    DateRangeHasBeenOveridden,
                                                    reportTitle,
                                                    crr.spiderFilter));
                    }

                }

                return rv.ToString();

            }
            catch
            {
            }

            return ResourceManager.GetGlobalResourceString("@NoReport");
        }

        /// <summary>
        /// Finds the user from the account's site and username, then returns the custom report with
        /// a matching guid, or null. GenerateCustomReport passes an Authentication, so it binds to
        /// this overload rather than the static ConfigUser one.
        /// </summary>
        public CustomReport GetCustomReport(string guid, Authentication ActiveAccount)
        {
            ConfigSettings appSettings = AppConfigFile.Settings;
            Authentication a = ActiveAccount;
            ConfigUser u = ConfigUser.GetOne(a.SiteID, a.Username, false);
            List<CustomReport> cList = new List<CustomReport>(u.CustomReports);

            foreach (CustomReport c in cList)
            {
                if (c.guid == guid) return c;
            }
            return null;
        }

        /// <summary>
        /// Same lookup over the resolved user's favorites, returning null when no guid matches.
        /// </summary>
        private FavoriteReportRequest GetFavoriteReport(string guid, Authentication ActiveAccount)
        {
            ConfigSettings appSettings = AppConfigFile.Settings;
            Authentication a = ActiveAccount;
            ConfigUser u = ConfigUser.GetOne(a.SiteID, a.Username, false);
            List<FavoriteReportRequest> fList = new List<FavoriteReportRequest>(u.FavoriteReports);
            foreach (FavoriteReportRequest f in fList)
            {
                if (f.guid == guid) return f;
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the favorite's report type, case-insensitively. Interactive favorites
        /// render through the file-based path with the favorite's file and item ID. All others go
        /// through the report-item lookup with the favorite's sort, chart and row settings and no
        /// spider filter.
        /// </summary>
        public string GenerateFavoriteReport(FavoriteReportRequest req, DateTime dtStart, DateTime dtStop, Authentication ActiveAccount, string Filters, string FilterSetName, bool DateRangeHasBeenOveridden, string NameOverride)
        {
            if (req.reportType.ToLowerInvariant() == "interactive")
            {
                return GenerateInteractiveReport(req.interactiveFilePath, req.reportId, dtStart, dtStop, req.rowCount, ActiveAccount, Filters, FilterSetName, DateRangeHasBeenOveridden, NameOverride);
            }
            else
            {
                return GenerateReportItem(req.reportId, dtStart, dtStop, req.rowCount, ActiveAccount, req.sortBy, req.chartType, req.chartValue1, req.chartValue2, Filters, FilterSetName, DateRangeHasBeenOveridden, NameOverride, "");
            }
        }

        private string GenerateInteractiveReport(string filename, string reportItemID, DateTime dtStart, DateTime dtStop, int numToShow, Authentication ActiveAccount, string Filters, string FilterSetName, bool DateRangeHasBeenOveridden, string NameOverride)
        {
            // Reset here because this path can be reached directly through GenerateFavoriteReport.
            IsEmptyResultSet = true;

            ReportItem ri = Global.ReportConfig.GetReportItem(reportItemID);
            // The file name becomes a single quoted query parameter with embedded quotes doubled.
            // For example, O'Brien.log becomes 'O''Brien.log', and a null name becomes ''.
            ri.QueryParams = new string[] { "'" + (filename ?? "").Replace("'", "''") + "'" };

            ReportRenderItem rri = new ReportRenderItem(this);
            // With an empty item ID, the GEO check in GenerateReportItem never matches for
            // interactive reports.
            rri.ReportItemID = "";
            rri.DateRangeHasBeenOveridden = DateRangeHasBeenOveridden;
            rri.NameOverride = NameOverride;
            rri.StartDate = dtStart;
            rri.StopDate = dtStop;
            rri.MaxRows = numToShow;
            rri.ActiveAccount = ActiveAccount;
            rri.OrderBy = ri.DefaultSort;
            rri.ChartType = ri.ChartRenderInfo;
            // Missing Y columns fall back to empty strings by length check; for example, Visits
            // yields Visits and an empty second value.
            string[] chartYColumns = ri.ChartYColumns.Split(',');
            rri.ChartYVal1 = (chartYColumns.Length > 0) ? chartYColumns[0] : "";
            rri.ChartYVal2 = (chartYColumns.Length > 1) ? chartYColumns[1] : "";
            rri.Filters = Filters;
            rri.FilterSetName = FilterSetName;
            // Setting InteractiveFileName also adds the file path line to the header summary.
            rri.InteractiveFileName = filename;
            rri.ri = ri;

            return GenerateReportItem(rri, false);
        }
    }
}
