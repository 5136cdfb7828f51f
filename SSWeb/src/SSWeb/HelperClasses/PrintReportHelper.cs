/*
 * Builds the HTML body of a printable report from the values a popup gathered. GetReportHtml
 * copies the requested filter-set guid into activeFilterSet and resolves it through
 * ActiveFilterSetContent. That getter also fills activeFilterSetName as a side effect. It then
 * sets the renderer to web delivery with standard charts and sends work by report type to one of
 * five body builders. Each builder passes the resolved filter text and name to ReportRenderer, and
 * the interactive paths build a ReportRenderItem by hand.
 */
using SmarterStats.Config;
using System;
using System.Linq;
using System.Text;

namespace SSWeb.HelperClasses
{
    public class PrintReportHelper
    {
        #region Class attributes

            /// <summary>
            /// Used only when an interactive report body is built, where it is added after the file
            /// name in the query string.
            /// </summary>
            public string Question = "";
            public SSWeb.Client.Popups.PopupValues reportVals;
            public ReportRenderer renderer;
            public Authentication activeAccount;            
            private System.Web.UI.Page thisPage;
            /// <summary>
            /// Written only by the ActiveFilterSetContent getter, so it holds a useful value only
            /// after that getter has run.
            /// </summary>
            protected string activeFilterSetName = "";
            
            /// <summary>
            /// This initial value is a sentinel: while activeFilterSet still equals it, the getter
            /// returns no filters without loading the user.
            /// </summary>
            private string activeFilterSet = "32A21FBCC3ED4d24A2E81ABB427296FC";

        #endregion

        #region Class body

            #region LoadActiveFilterSet
                /// <summary>
                /// Reads the property only for its side effect of setting activeFilterSetName; the
                /// returned text is thrown away.
                /// </summary>
                protected void LoadActiveFilterSet()
                {
                    string n = ActiveFilterSetContent;
                }
            #endregion

            #region ActiveFilterSetContent
                /// <summary>
                /// Recomputed on every read: it loads the user and searches their filter sets each
                /// time, and it may change activeFilterSetName.
                /// </summary>
                public string ActiveFilterSetContent
                {
                    get
                    {
                        if (activeFilterSet == "32A21FBCC3ED4d24A2E81ABB427296FC")
                        {
                            return "";
                        }
                        else
                        {
                            Authentication authAccount = activeAccount;
                            // Loads the user from the active account's site id and username;
                            // impersonation is not requested here.
                            ConfigUser usr = ConfigUser.GetOne(authAccount.SiteID, authAccount.Username, false);
                            FilterSet selFilterSet = null;
                            // The loop does not stop at a match, so if two sets share the guid the
                            // last one wins.
                            foreach (FilterSet set in usr.filterSets)
                            {
                                if (set.guid == activeFilterSet)
                                {
                                    activeFilterSetName = set.name;
                                    selFilterSet = set;
                                }
                            }

                            // An unknown non-empty guid falls back to the user's default filter
                            // set. An empty guid skips this fallback and returns "".
                            if (selFilterSet == null && activeFilterSet != "")    //was deleted, selected default instead
                            {
                                foreach (FilterSet set in usr.filterSets)
                                {
                                    if (set.guid == usr.DefaultFilterSetGuid)
                                    {
                                        activeFilterSetName = set.name;
                                        selFilterSet = set;
                                    }
                                }
                            }

                            if (selFilterSet == null)
                            {
                                return "";
                            }
                            else
                            {
                                StringBuilder sb = new StringBuilder();
                                // Empty entries are dropped and the others are trimmed and joined
                                // with CRLF, e.g. ["a ", "", "b"] gives "a\r\nb" after the final
                                // Trim.
                                foreach (string filterName in selFilterSet.filters)
                                {
                                    if (filterName.Length > 0)
                                    {
                                        sb.Append(filterName.Trim());
                                        sb.Append("\r\n");
                                    }
                                }

                                return sb.ToString().Trim();
                            }                            
                        }
                    }
                }
            #endregion

            #region constructor
            /// <summary>
            /// The renderer is created from the page passed in, so it is bound to that page for the
            /// helper's whole life.
            /// </summary>
            public PrintReportHelper(Authentication activeAccount, SSWeb.Client.Popups.PopupValues popupValues, System.Web.UI.Page ThisPage)
            {
                this.thisPage = ThisPage;
                this.renderer = new ReportRenderer(thisPage);
                this.activeAccount = activeAccount;
                this.reportVals = popupValues;
            }
            #endregion

            #region GetReportHtml
            /// <summary>
            /// The guid must be copied before LoadActiveFilterSet runs, otherwise the sentinel
            /// value would be resolved and no filters applied.
            /// </summary>
            public string GetReportHtml()
            {
                activeFilterSet = reportVals.FilterSetGuid;
                LoadActiveFilterSet();
                renderer.forceStandardCharts = true;
                renderer.ShowCharts = true;
                renderer.DeliveryFormat = ReportDeliveryFormat.Web;

                return RenderReportContents();
            }
            #endregion

            #region ReportContents
            /// <summary>
            /// Matching is exact and case-sensitive; any other type, including a differently cased
            /// one, returns an empty string.
            /// </summary>
            private string RenderReportContents()
            {
                if (reportVals.ReportType == "reportitem")
                {
                    return GetReportItemBody();
                }
                else if (reportVals.ReportType == "standard")
                {
                    return GetStandardReportBody();
                }
                else if (reportVals.ReportType == "custom")
                {
                    return GetCustomReportBody();
                }
                else if (reportVals.ReportType == "favorite")
                {
                    return GetFavoriteReportBody();
                }
                else if (reportVals.ReportType == "interactive")
                {
                    return GetInteractiveReportBody();
                }

                return "";
            }

            private string GetReportItemBody()
            {
                StringBuilder b = new StringBuilder();
                renderer.SaveToEmailReportLog = true;
                // Arguments are evaluated left to right, so ActiveFilterSetContent runs before
                // activeFilterSetName is read and the name matches the filters passed.
                b.Append(renderer.GenerateReportItem(reportVals.ReportID, reportVals.StartDate, reportVals.EndDate, reportVals.Rows, activeAccount, reportVals.Sort, reportVals.ChartType, reportVals.ChartValue1, reportVals.ChartValue2, ActiveFilterSetContent, activeFilterSetName, false ,"", reportVals.SpiderFilter));
                return b.ToString();
            }

            private string GetStandardReportBody()
            {
                StringBuilder b = new StringBuilder();
                renderer.SaveToEmailReportLog = true;
                b.Append(renderer.GenerateStandardReport(reportVals.ReportID, reportVals.StartDate, reportVals.EndDate, reportVals.Rows, activeAccount, ActiveFilterSetContent, activeFilterSetName));
                return b.ToString();
            }

            private string GetCustomReportBody()
            {
                StringBuilder b = new StringBuilder();
                renderer.SaveToEmailReportLog = true;
                // The user and custom-report lookups after this call do not change the returned
                // HTML.
                b.Append(renderer.GenerateCustomReport(reportVals.ReportID, reportVals.StartDate, reportVals.EndDate, activeAccount, ActiveFilterSetContent, activeFilterSetName));
                ConfigUser usr = ConfigUser.GetOne(activeAccount.SiteID, activeAccount.Username, false);
                CustomReport r = renderer.GetCustomReport(reportVals.ReportID, activeAccount);
                return b.ToString();
            }

            /// <summary>
            /// Reads a saved favorite by its guid. This path uses the static
            /// Authentication.ActiveAccount, with impersonation honoured, instead of the
            /// activeAccount field.
            /// </summary>
            private string GetFavoriteReportBody()
            {
                string guid = reportVals.ReportID;
                Authentication auth = Authentication.ActiveAccount;
                ConfigUser user = ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);
                FavoriteReportRequest req = null;
                req = ReportRenderer.GetFavoriteReport(guid, user);
                StringBuilder b = new StringBuilder();
                try
                {
                    // Only "reportitem" and "interactive" favorites produce output; any other
                    // saved type leaves the builder empty. If req is null, the dereference throws
                    // inside the try and the catch appends "@NoReport".
                    switch (req.reportType.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        case "reportitem":
                            b.Append(renderer.GenerateReportItem(req.reportId, reportVals.StartDate, reportVals.EndDate, reportVals.Rows, Authentication.ActiveAccount, reportVals.Sort, reportVals.ChartType, reportVals.ChartValue1, reportVals.ChartValue2, ActiveFilterSetContent, activeFilterSetName, false ,"" , reportVals.SpiderFilter));
                            break;
                        case "interactive":
                            SmarterStats.Config.V3.ReportItem thisRI = Global.ReportConfig.GetReportItem(req.reportId);
                            string interactiveFileName = reportVals.INTFile;
                            // A file named by the popup takes priority; otherwise the file path
                            // saved with the favorite is used.
                            if (!interactiveFileName.HasValue())
                                interactiveFileName = req.interactiveFilePath;
                            // The file name becomes a single-quoted SQL literal with embedded
                            // quotes doubled, e.g. O'Neil.log becomes 'O''Neil.log'.
                            thisRI.QueryParams = new string[] { "'" + interactiveFileName.Replace("'", "''") + "'" };
                            ReportRenderItem rItem = new ReportRenderItem(renderer);
                            // The report item is set directly through ri, so ReportItemID is left
                            // empty and ReportIDForHelp carries the id instead.
                            rItem.ReportItemID = "";
                            rItem.StartDate = reportVals.StartDate;
                            rItem.StopDate = reportVals.EndDate;
                            rItem.MaxRows = reportVals.Rows;
                            rItem.ActiveAccount = Authentication.ActiveAccount;
                            rItem.OrderBy = reportVals.Sort;
                            rItem.ChartType = reportVals.ChartType;
                            rItem.ChartYVal1 = reportVals.ChartValue1;
                            rItem.ChartYVal2 = reportVals.ChartValue2;
                            rItem.Filters = ActiveFilterSetContent;
                            rItem.FilterSetName = activeFilterSetName;
                            rItem.ReportIDForHelp = req.reportId;
                            rItem.InteractiveFileName = interactiveFileName;
                            rItem.ri = thisRI;
                            b.Append(renderer.GenerateReportItem(rItem, false));
                            break;
                    }
                }
                catch
                {
                    b.Append(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport"));
                }

                return b.ToString();
            }

            private string GetInteractiveReportBody()
            {
                StringBuilder b = new StringBuilder();
                 
                try
                {
                    SmarterStats.Config.V3.ReportItem thisRI = Global.ReportConfig.GetReportItem(reportVals.ReportID);
                    // A null INTFile becomes the empty literal ''.
                    thisRI.QueryParams = new string[] { "'" + (reportVals.INTFile ?? "").Replace("'", "''") + "'" };
                    ReportRenderItem rItem = new ReportRenderItem(renderer);
                    rItem.ReportItemID = "";
                    rItem.StartDate = reportVals.StartDate;
                    rItem.StopDate = reportVals.EndDate;
                    rItem.MaxRows = reportVals.Rows;
                    rItem.ActiveAccount = activeAccount;
                    rItem.OrderBy = reportVals.Sort;
                    rItem.ChartType = reportVals.ChartType;
                    rItem.ChartYVal1 = reportVals.ChartValue1;
                    rItem.ChartYVal2 = reportVals.ChartValue2;
                    rItem.Filters = ActiveFilterSetContent;
                    rItem.FilterSetName = activeFilterSetName;
                    rItem.ReportIDForHelp = reportVals.ReportID;
                    // Joins the file and Question with a pipe, e.g. "a.int|" when Question is
                    // empty.
                    rItem.QueryString = reportVals.INTFile + "|" + Question;
                    rItem.InteractiveFileName = reportVals.INTFile;
                    rItem.ri = thisRI;
                    // Set here as in the other builders except the favorite one.
                    renderer.SaveToEmailReportLog = true;
                    b.Append(renderer.GenerateReportItem(rItem, false));
                }
                catch
                {
                    b.Append(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport"));
                }

                return b.ToString();
            }
            #endregion

        #endregion
    }
}
