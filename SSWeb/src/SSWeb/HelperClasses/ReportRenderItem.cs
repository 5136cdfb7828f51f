/*
 * Holds one report item's settings and results, builds the SQL text for its table-valued query,
 * runs it through the cached service call and turns the returned rows into a table and a chart.
 * QueryData must run first, because it sets ri, site, user, resultData and footerData, and every
 * rendering path reads them. RenderObjects then fills TableHTML (HTML, plain-text, comma- or
 * tab-separated markup with footer rows) and ChartURL (a rendered chart file or a recolored map
 * image), which _GetChartHTMLCode wraps in markup. Load is a separate path that builds up to ten
 * chart points and registers a client-side chart script under an id kept in the session. Color
 * palettes are read once from a colors XML file into static arrays shared by every instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Globalization;
using System.Net.Mail;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;

using SmarterStats.Config;
using SmarterStats.Data;
using SmarterStats.Config.V3;

using EvbeDex.Web;
using EvbeDex.Common;
using SSWeb.HelperClasses.Utility;
using SSWeb.HelperClasses.TableRendering;
using SSWeb.HelperClasses.ChartRendering;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Callers set the public fields before calling Query. The same instance then carries the query
    /// results into the table, chart and map renderers, so its state is mutated along the way:
    /// MaxRows, OrderBy, ChartYVal2 and chartData can change during a call.
    /// </summary>
    public class ReportRenderItem
    {
        /// <summary>
        /// True when no user is signed in; otherwise it follows that user's setting. Render copies
        /// it onto the client-side chart helper.
        /// </summary>
        private bool EnableAnimation { get { return Global.CurrentUser == null || Global.CurrentUser.EnableAnimation; } }
        public ReportRenderer       Renderer;
        public string               ReportItemID;
        public DateTime             StartDate;
        public DateTime             StopDate;
        /// <summary>
        /// A value of zero or less means no limit, both in the query argument and in the row loops
        /// of the table renderers. FormatQuery forces it to 0 for activity reports.
        /// </summary>
        public int                  MaxRows;
        /// <summary>
        /// GenerateDefaultTable pads the table with blank rows until at least this many rows exist;
        /// zero or less adds no padding.
        /// </summary>
        public int                  MinRows;
        public Authentication       ActiveAccount;
        /// <summary>
        /// When this is empty, QueryData replaces it with the report's default sort. The text is
        /// then placed verbatim after "order by" in the query.
        /// </summary>
        public string               OrderBy = "";
        /// <summary>
        /// Load maps BAR, LINE, PIE and DOUGHNUT, with or without a 3D suffix, to client series.
        /// GenerateChart maps the same names (except doughnut) to chart classes, and NONE
        /// suppresses the chart there.
        /// </summary>
        public string               ChartType = "BAR";
        /// <summary>
        /// Names of the result columns plotted as the first and second series. "none" or an empty
        /// value turns a series off in Initer. GenerateChart clears the second name when it equals
        /// the first.
        /// </summary>
        public string               ChartYVal1 = "";
        public string               ChartYVal2 = "";
        /// <summary>
        /// Localized series labels written by Initer while it reads rows, and read later by Render
        /// when it adds the series.
        /// </summary>
        private string              ChartYVal1ToDisplay = "";
        private string              ChartYVal2ToDisplay = "";
        /// <summary>
        /// Default size is 520 by 230. GenerateChart uses it for image charts and Render uses it as
        /// the client chart's standard size.
        /// </summary>
        public Nevron.GraphicsCore.NSize  ChartDimensions = new Nevron.GraphicsCore.NSize(520, 230);
        /// <summary>
        /// Copied onto 3D line and bar charts in GenerateChart. For LINE3D the value "P" also
        /// fetches a new color array.
        /// </summary>
        public string               Perspective3D = "PR";
        /// <summary>
        /// When these are non-empty, QueryData sends them with the query as "Filters=..." and
        /// "SpiderFilter=..." entries. FilterSetName is inserted into the filtered-items footer
        /// title.
        /// </summary>
        public string               Filters = "";
        public string               FilterSetName = "";
        public string               SpiderFilter = "";
        /// <summary>
        /// GetRandomizer uses this as the color seed when ReportItemID is null.
        /// </summary>
        public string               NameOverride = "";
        public string               ReportIDForHelp = string.Empty;
        public int                  charterIding = 0;
        public string               InteractiveFileName = "";

        /// <summary>
        /// The SQL text produced by FormatQuery, kept after QueryData so it can be read back.
        /// </summary>
        public string               QueryString = "";
        
        /// <summary>
        /// Only GenerateDefaultTable reads these two flags. The by-engine table always writes
        /// headers and other/filter footer rows.
        /// </summary>
        public bool HideFooters;
        public bool HideHeaders;
        public bool DateRangeHasBeenOveridden;

        /// <summary>
        /// QueryData assigns these. ri is looked up only when ReportItemID is non-empty, so with an
        /// empty id the caller must have set ri already.
        /// </summary>
        public SmarterStats.Config.V3.ReportItem  ri;
        public SmarterStats.Config.ConfigSite     site;
        public SmarterStats.Config.ConfigUser     user;
        /// <summary>
        /// footerData rows are keyed by a string in column 0 ("other", "filter", "total",
        /// "average"). For "other" and "filter", column 1 holds a long count; the other columns
        /// hold per-column footer values.
        /// </summary>
        public DataTable            resultData;
        public DataTable            footerData;
        
        /// <summary>
        /// Outputs of RenderObjects. ChartURL is a file name or path returned by the chart renderer
        /// or GenerateMap, not markup.
        /// </summary>
        public string               TableHTML = "";
        public string               ChartURL = "";

        /// <summary>
        /// When true, GetColorArray shuffles the palette and GetRandomizer uses an unseeded
        /// generator, so colors differ on each render.
        /// </summary>
        public bool                 RandomizeColors = false;
        /// <summary>
        /// When true, Initer labels chart points with the first column's raw text instead of dates
        /// or running numbers.
        /// </summary>
        public bool                 ForceNaming = false;
        /// <summary>
        /// Turns on trace lines in the detailed email-report log and switches QueryData to the
        /// logging variant of the cached query.
        /// </summary>
        public bool                 SaveToEmailReportLog = false;
        public bool                 IsResultSetEmpty;
        /// <summary>
        /// Set by Load and used by Render to register the chart's startup script on the page.
        /// </summary>
        private Page thisPage;
        /// <summary>
        /// Chart points built by Initer and read by Render. Load replaces it with ten empty slots
        /// after rendering.
        /// </summary>
        private SSWeb.HelperClasses.ChartRendering.CChartData[] chartData;
        /// <summary>
        /// Holds the encoder found by GetEncoderInfo. It is static, so one lookup serves all
        /// instances.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo CachedCodecInfo = null;

        /// <summary>
        /// _colorArrayCache is hopefully populated once from an xml file containing colors in hex.  Quicker than generating each time.
        /// The current report, is given it's own array from this in the GetColorArray function.
        /// </summary>
        static private System.Drawing.Color[] _colorArrayCache = null;
        
        /// <summary>
        /// This is/can be a different set of colors from above.  Currently, only used for the pie chart.
        /// </summary>
        static private System.Drawing.Color[] _colorArrayCachePie = null;
        /// <summary>
        /// Map palette from the MapColor table of the colors file. It is not padded with random
        /// colors, so it can be empty.
        /// </summary>
        static private System.Drawing.Color[] _colorArrayCacheMap = null;
        /// <summary>
        /// _colorMapNeutral is the color that replaces the neutral color of the maps.
        /// </summary>
        static private System.Drawing.Color _colorMapNeutral = System.Drawing.Color.Gray;
        /// <summary>
        /// Replacement colors for the map image's ocean and neutral areas. The Gray and Blue
        /// defaults hold unless the colors file supplies values.
        /// </summary>
        static private System.Drawing.Color _colorMapOcean = System.Drawing.Color.Blue;

        /// <summary>
        /// Only the renderer is set here. Everything else is read from public fields when Query and
        /// the render calls run.
        /// </summary>
        public ReportRenderItem(ReportRenderer renderer)
        {
            this.Renderer = renderer;
        }

        public void Query() {
            this.QueryData();
        }

        public void RenderObjects() {
            RenderObjects(true, true);
        }
        
        /// <summary>
        /// Both outputs are cleared first, so a call with no rows leaves TableHTML and ChartURL
        /// empty and IsResultSetEmpty true. The chart is generated before the table, and one color
        /// array feeds both the chart and the debugging step.
        /// </summary>
        public void RenderObjects(bool _GenerateTable, bool _GenerateChart) {
            this.TableHTML = "";
            this.ChartURL = "";
            IsResultSetEmpty = true;

            if(resultData != null && resultData.Rows.Count > 0)
            {
                IsResultSetEmpty = false;
                System.Drawing.Color[] c = GetColorArray();

                // A missing user counts as wanting charts. Only a user with ShowCharts off skips
                // the chart.
                if(user == null || user.ShowCharts) {
                    if(_GenerateChart) {
                        if(SaveToEmailReportLog) Log.Trace("        -- Charts", "EmailReports_detailed.log");
                        GenerateChart(c); 
                    }
                }

                if(_GenerateTable) {
                    if(SaveToEmailReportLog) Log.Trace("        -- Tables", "EmailReports_detailed.log");
                    GenerateTable();
                }

                if(SaveToEmailReportLog) Log.Trace("        -- debugging info", "EmailReports_detailed.log");
                GenerateDebuggingInfo(c);
            }
        }

        /// <summary>
        /// Returns an img tag or an SVG script block for the current ChartURL, or an empty string
        /// when no chart was produced.
        /// </summary>
        public string GetChartHTMLCode() {
            return this._GetChartHTMLCode();
        }
        
        //
        // Query-related
        //
        protected string FormatQuery()
        {
            // The where clause joins the user's per-report exclusion filters and then the report's
            // fixed conditions with " and ". Parameters and the limit fill the function's argument
            // list, and the sort comes last.
            StringBuilder wheres = new StringBuilder();
            StringBuilder orderby = new StringBuilder();
            StringBuilder queryparams = new StringBuilder();

            // Each filter saved for this report id becomes a "not like" test, with single quotes
            // in the pattern doubled. For example, field url and pattern %o'k% give " (url not
            // like '%o''k%') ".
            foreach(ConfigReportItemFilter rif in user.ReportItemFilters)
            {
                if(rif.ReportName == ri.ReportID)
                {
                    if(wheres.Length > 0) 
                        wheres.Append(" and ");

                    wheres.AppendFormat(" ({0} not like '{1}') ", rif.FilterField, rif.FilterQuery == null ? rif.FilterQuery : rif.FilterQuery.Replace("'", "''"));
                }
            }
            // Blank or whitespace-only conditions are skipped. Every other condition is wrapped in
            // parentheses so that its own "or" terms stay grouped.
            foreach (string where in ri.QueryWheres)
            {
                if (where.Trim().Length > 0)
                {
                    if (wheres.Length > 0)
                        wheres.Append(" and ");

                    wheres.AppendFormat(" ({0}) ", where);
                }
            }

            // The " where " prefix is added only when at least one condition was collected, so a
            // report without filters gets no where keyword.
            if (wheres.Length > 0) wheres.Insert(0, " where ");

            // Each non-blank parameter gets a leading comma because it follows the maxrows
            // argument in the function call.
            foreach (string param in ri.QueryParams)
            {
                if (param.Trim().Length > 0)
                {
                    queryparams.AppendFormat(",{0}", param);
                }
            }

            if( OrderBy.Length > 0 )
                orderby.AppendFormat("order by {0}", OrderBy);

            // Activity reports, detected by an "ACT_" prefix (case-sensitive) or the daily
            // activity id (case-insensitive), set the instance's MaxRows to 0. The table renderers
            // then show all rows too, not only the query.
            if (ri.ReportID.StartsWith("ACT_") || ri.ReportID.ToUpper(CultureInfo.InvariantCulture) == "INT_DAILYACTIVITY")
            {
                this.MaxRows = 0;
            }
            int maxrows = this.MaxRows;
            // The by-engine table (type 1) asks the query for every row but keeps MaxRows, because
            // GenerateByEngineTable applies the limit separately within each search engine group.
            if(ri.TableType == 1) maxrows = 0;


            // For example, table fn_x, site 5, maxrows 10, parameter 1, no filters and OrderBy
            // "Hits desc" give "select * from fn_x(5,'start','stop',10,1)  order by Hits desc",
            // with the two dates formatted by DateTimeHelper.
            string sql = string.Format("select * from {0}({1},'{2}','{3}',{4}{5}) {6} {7}", ri.QueryTable, site.ID, DateTimeHelper.ToString(StartDate), DateTimeHelper.ToString(StopDate), maxrows, queryparams, wheres, orderby);
            
            return(sql);
        }

        protected void QueryData()
        {
            // An empty id keeps whatever ri the caller assigned beforehand.
            if(this.ReportItemID != "") {
                ri = Global.ReportConfig.GetReportItem(this.ReportItemID);
            }

            // Site and user are reloaded from the active account on every call, so changes to the
            // account's settings take effect the next time a query runs.
            site = SmarterStats.Config.ConfigSite.GetOne(this.ActiveAccount.SiteID);
            user = SmarterStats.Config.ConfigUser.GetOne(this.ActiveAccount.SiteID, this.ActiveAccount.Username, false);

            // The report's default sort is used only when no sort was set. After the first call
            // the field holds that sort, so it persists into later calls.
            if (OrderBy == "")
            {
                OrderBy = ri.DefaultSort;
            }

            this.QueryString = this.FormatQuery();

            // The filter strings travel beside the SQL as name=value entries rather than inside
            // it.
            List<string> prepParams = new List<string>();
            if (Filters != null && Filters != "")
                prepParams.Add("Filters=" + Filters);
            if (!String.IsNullOrEmpty(SpiderFilter))
                prepParams.Add("SpiderFilter=" + SpiderFilter);

            SmarterStats.Interface.QueryDataReturn queryReturn;
            // Both variants go through the query cache and are sent to the server that hosts the
            // site; the logging variant is used only for email reports.
            if (SaveToEmailReportLog)
                queryReturn = SSWeb.HelperClasses.ServiceCommunication.ExecuteQueryWithCacheAndLog(site.GetServer().IP, this.QueryString, prepParams.ToArray());
            else
                queryReturn = SSWeb.HelperClasses.ServiceCommunication.ExecuteQueryWithCache(site.GetServer().IP, this.QueryString, prepParams.ToArray());

            // footerData may come back null; GenerateFooterItems checks for that and then writes
            // only a blank footer row.
            this.resultData = queryReturn.TableData;
            this.footerData = queryReturn.FooterData;
        }

        /// <summary>
        /// A per-session counter that starts at 0 the first time it is read, so it needs a request
        /// with session state. Load reads it as the chart id and then increments it, so charts in
        /// one session get ids 0, 1, 2 and so on.
        /// </summary>
        public int IdCounter
        {
            get
            {
                if (HttpContext.Current.Session["idCounter"] == null)
                {
                    HttpContext.Current.Session["idCounter"] = 0;
                }
                return (int)HttpContext.Current.Session["idCounter"];
            }
            set
            {
                HttpContext.Current.Session["idCounter"] = value;
            }
        }

        /// <summary>
        /// The ChartType string selects the series kind and the 3D flag. Any other value, such as
        /// NONE, renders nothing but still advances the counter. Initer reads resultData and ri, so
        /// Query must have run.
        /// </summary>
        public string Load(Page ThisPage)
        {
            thisPage = ThisPage;
            // returnVal is a field, so it is cleared here; otherwise markup from an earlier Load
            // on this instance would be returned again.
            returnVal = "";
            Initer();
            switch (ChartType)
            {
                case "BAR3D":
                    returnVal = returnVal + Render(ChartTypeSL.Bar, true, IdCounter);
                    break;
                case "BAR":
                    returnVal = returnVal + Render(ChartTypeSL.Bar, false, IdCounter);
                    break;
                case "LINE3D":
                    returnVal = returnVal + Render(ChartTypeSL.Line, true, IdCounter);
                    break;
                case "LINE":
                    returnVal = returnVal + Render(ChartTypeSL.Line, false, IdCounter);
                    break;
                case "PIE3D":
                    returnVal = returnVal + Render(ChartTypeSL.Pie, true, IdCounter);
                    break;
                case "PIE":
                    returnVal = returnVal + Render(ChartTypeSL.Pie, false, IdCounter);
                    break;
                case "DOUGHNUT3D":
                    returnVal = returnVal + Render(ChartTypeSL.Doughnut, true, IdCounter);
                    break;
                case "DOUGHNUT":
                    returnVal = returnVal + Render(ChartTypeSL.Doughnut, false, IdCounter);
                    break;
            }

            // Replaces the points with ten empty slots once the markup and script have been
            // produced.
            chartData = new CChartData[10];
            // Advancing the session counter gives the next chart a different element id and script
            // key.
            IdCounter++;
            return returnVal;
        }

        /// <summary>
        /// Maps 0 through 6 to localized day names, starting with Sunday. Any other value returns a
        /// fixed literal text.
        /// </summary>
        private string IntToDay(int day)
        {
            switch (day)
            {
                case 0:
                    return ResourceManager.GetGlobalResourceString("@Sunday");
                case 1:
                    return ResourceManager.GetGlobalResourceString("@Monday");
                case 2:
                    return ResourceManager.GetGlobalResourceString("@Tuesday");
                case 3:
                    return ResourceManager.GetGlobalResourceString("@Wednesday");
                case 4:
                    return ResourceManager.GetGlobalResourceString("@Thursday");
                case 5:
                    return ResourceManager.GetGlobalResourceString("@Friday");
                case 6:
                    return ResourceManager.GetGlobalResourceString("@Saturday");
                default:
                    return "Invailed Day.";
            }
        }

        /// <summary>
        /// Replaces the HTML line break marker with a comma and three fixed token strings with
        /// display labels, each followed by a semicolon.
        /// </summary>
        private string IdToName(string name)
        {
            return name.Replace("<BR>", ", ")
                .Replace("21C077A7A4A14016825A775187E5D0D0", ResourceManager.GetGlobalResourceString("@ChartNoReferrer") + ";")
                .Replace("41406E01F8614e7eB2AE456551D96204", "Bots Spiders;")
                .Replace("32AAA9623EC348afB5AF8ECE5B7D452D", "Unknown;");
        }

        /// <summary>
        /// returnVal accumulates Load's markup. nameCounter numbers chart labels and is never
        /// reset, so a second Load on the same instance continues the numbering from where the
        /// first stopped.
        /// </summary>
        private string returnVal = "";
        private int nameCounter = 1;
        /// <summary>
        /// Stays 1 unless Initer sees an activity report with ten or more rows. In that case it
        /// becomes 7 and keeps that value for later calls on this instance.
        /// </summary>
        private int Interval = 1;

        /// <summary>
        /// Builds one chart point per result row, up to the array's size. Each point gets an x
        /// label and one or two y values, and the series display labels and show flags are set
        /// along the way.
        /// </summary>
        private void Initer()
        {
            // Both series start visible and are switched off only when their column name is "none"
            // or empty.
            show1Data = true;
            show2Data = true;
            int size = 0;

            // Fewer than ten rows gives one slot per row, so 4 rows give 4 points. An id
            // containing "ACT" (case-sensitive) keeps every row with a label interval of 7, so 30
            // rows give 30 points. Any other report is capped at ten points.
            if (resultData.Rows.Count < 10)
            {
                chartData = new CChartData[resultData.Rows.Count];
                size = resultData.Rows.Count;
            }
            else if (ReportItemID.Contains("ACT"))
            {
                chartData = new CChartData[resultData.Rows.Count];
                size = resultData.Rows.Count;
                Interval = 7;
            }
            else
            {
                chartData = new CChartData[10];
                size = 10;
            }

            // counter indexes chartData and stops the loop once size points have been written.
            int counter = 0;
            foreach (DataRow dr in resultData.Rows)
            {
                chartData[counter] = new CChartData();

                // The x column is looked up again for each row; it is the same column every time.
                SmarterStats.Config.V3.TableColumn tblCol = ri.GetColumn(ri.ChartXColumn);

                if (!ForceNaming)
                {
                    try
                    {
                        // A DATE_ render engine names the column: the suffix lowercased, so
                        // "DATE_DAY" reads column "day". Its value must be a long file time, which
                        // is formatted with the column's short date format.
                        if (tblCol != null && tblCol.RenderEngine.StartsWith("DATE_"))
                        {
                            chartData[counter].name = DateTime.FromFileTimeUtc((long)dr[tblCol.RenderEngine.Replace("DATE_", "").ToLower()]).ToString(tblCol.DateFormatStringShort);
                        }
                        else
                        {
                            // Non-date labels are running numbers. A first column starting with
                            // "." also shows its text, so the third row holding ".com" is labelled
                            // "3 .com".
                            if (dr[0].ToString().StartsWith("."))
                            {
                                chartData[counter].name = nameCounter.ToString() + " " + dr[0].ToString();
                            }
                            else
                            {
                                chartData[counter].name = nameCounter.ToString();
                            }

                            nameCounter = nameCounter + 1;
                        }

                    }
                    catch (Exception)
                    {
                        // Any failure above falls back in turn to a WeekDayInt day name, then a
                        // Day file time, then a Date file time, then the first column as a file
                        // time. The last attempt has no handler, so its exception leaves Initer.
                        try
                        {
                            int dayInt = Convert.ToInt32(dr["WeekDayInt"]);
                            chartData[counter].name = IntToDay(dayInt);
                        }
                        catch
                        {
                            try
                            {
                                chartData[counter].name = DateTime.FromFileTimeUtc((long)dr["Day"]).ToString(tblCol.DateFormatStringShort);
                            }
                            catch
                            {
                                try
                                {
                                    chartData[counter].name = DateTime.FromFileTimeUtc((long)dr["Date"]).ToString(tblCol.DateFormatStringShort);
                                }
                                catch
                                {
                                    chartData[counter].name = DateTime.FromFileTimeUtc((long)dr[0]).ToString(tblCol.DateFormatStringShort);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With ForceNaming, the first column's text is used unchanged and no counter
                    // is involved.
                    chartData[counter].name = dr[0].ToString();
                }

                // Bandwidth columns must hold doubles; Convert.ToInt32 rounds them to the nearest
                // integer. For example, 1234.6 becomes 1235, and a value above the int range
                // throws OverflowException.
                if (ChartYVal1.ToLowerInvariant() == "bandwidth")
                {
                    ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@Bandwidth");
                    // The label is written both to the shared display field and to this point's
                    // value1Str.
                    chartData[counter].value1 = Convert.ToInt32((double)dr["Bandwidth"]);
                }
                else if (ChartYVal1.ToLowerInvariant() == "bandwidthin")
                {
                    ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@BandwidthIn");
                    chartData[counter].value1 = Convert.ToInt32((double)dr["BandwidthIn"]);
                }
                else if (ChartYVal1.ToLowerInvariant() == "bandwidthout")
                {
                    ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@BandwidthOut");
                    chartData[counter].value1 = Convert.ToInt32((double)dr["BandwidthOut"]);
                }
                else if (ChartYVal1.ToLowerInvariant() == "avgbandwidthin")
                {
                    ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@AvgBandwidthIn");
                    chartData[counter].value1 = Convert.ToInt32((double)dr["AvgBandwidthIn"]);
                }
                else if (ChartYVal1.ToLowerInvariant() == "avgbandwidthout")
                {
                    ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@AvgBandwidthOut");
                    chartData[counter].value1 = Convert.ToInt32((double)dr["AvgBandwidthOut"]);
                }
                else if (ChartYVal1.ToLowerInvariant() == "none" || ChartYVal1.ToLowerInvariant() == "")
                {
                    show1Data = false;
                }
                else
                {
                    // Page reports plotting hits are labelled with the literal "Page Views". This
                    // branch leaves value1Str unset on the point.
                    if ((ri.ReportID == "Top_Pages" && ChartYVal1.ToLowerInvariant() == "hits") || ri.ReportID == "Top_Pages_Spider" && ChartYVal1.ToLowerInvariant() == "hits")
                    {
                        ChartYVal1ToDisplay = "Page Views";
                    }
                    else
                    {
                        // Other columns take their label from the resource "@ReportHeader_" plus
                        // the lowercased name, so "visits" looks up "@ReportHeader_visits".
                        ChartYVal1ToDisplay = chartData[counter].value1Str = ResourceManager.GetGlobalResourceString("@ReportHeader_" + ChartYVal1.ToLowerInvariant());
                    }
                    // The value is read through its string form, so any non-integer text throws a
                    // FormatException from Convert.ToInt32.
                    chartData[counter].value1 = Convert.ToInt32(dr[ChartYVal1.ToLowerInvariant()].ToString());
                }

                if (ChartYVal2.ToLowerInvariant() == "bandwidth")
                {
                    ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@Bandwidth");
                    chartData[counter].value2 = Convert.ToInt32((double)dr["Bandwidth"]);
                }
                else if (ChartYVal2.ToLowerInvariant() == "bandwidthin")
                {
                    ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@BandwidthIn");
                    chartData[counter].value2 = Convert.ToInt32((double)dr["BandwidthIn"]);
                }
                else if (ChartYVal2.ToLowerInvariant() == "bandwidthout")
                {
                    ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@BandwidthOut");
                    chartData[counter].value2 = Convert.ToInt32((double)dr["BandwidthOut"]);
                }
                else if (ChartYVal2.ToLowerInvariant() == "avgbandwidthin")
                {
                    ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@AvgBandwidthIn");
                    chartData[counter].value2 = Convert.ToInt32((double)dr["AvgBandwidthIn"]);
                }
                else if (ChartYVal2.ToLowerInvariant() == "avgbandwidthout")
                {
                    ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@AvgBandwidthOut");
                    chartData[counter].value2 = Convert.ToInt32((double)dr["AvgBandwidthOut"]);
                }
                else if (ChartYVal2.ToLowerInvariant() == "none" || ChartYVal2.ToLowerInvariant() == "")
                {
                    show2Data = false;
                }
                else
                {
                    // Because && binds tighter than ||, the last clause means an empty report id
                    // together with "views", which is also labelled "Page Views".
                    if ((ri.ReportID == "Top_Pages" && ChartYVal2.ToLowerInvariant() == "hits") || (ri.ReportID == "Top_Pages_Spider" && ChartYVal2.ToLowerInvariant() == "hits") || ri.ReportID == "" && ChartYVal2.ToLowerInvariant() == "views")
                    {
                        ChartYVal2ToDisplay = "Page Views";
                    }
                    else
                    {
                        ChartYVal2ToDisplay = chartData[counter].value2Str = ResourceManager.GetGlobalResourceString("@ReportHeader_" + ChartYVal2.ToLowerInvariant());
                    }
                    // Series 2 is read the same way as series 1: the column named by the
                    // lowercased value, converted through its text.
                    chartData[counter].value2 = Convert.ToInt32(dr[ChartYVal2.ToLowerInvariant()].ToString());
                }

                counter++;
                // Stops once size points are written, so with 25 rows and size 10 the eleventh row
                // is never read or stored.
                if (counter > size - 1) break;
            }
        }

        bool show1Data = true;
        bool show2Data = true;

        /// <summary>
        /// Creates a client chart helper for this id, feeds it the x labels and the series that
        /// match the chart type, then returns the helper's markup plus a closing div and registers
        /// its script. The helper is disposed when the using block ends.
        /// </summary>
        private string Render(ChartTypeSL chartType, bool ThreeD, int id)
        {
            string RetVal = "";

            using (EvbeDex.Web.HelperClasses.ChartHelperSL GraphHelper = new EvbeDex.Web.HelperClasses.ChartHelperSL(thisPage, id, ThreeD))
            {
                GraphHelper.EnableAnimation = this.EnableAnimation;

                GraphHelper.StandardSize = new System.Drawing.Size(ChartDimensions.Width, ChartDimensions.Height);
                GraphHelper.Interval = Interval;
                GraphHelper.YAxisPrefix = "";
                GraphHelper.YAxisTitle = "";
                try
                {
                    // An exception while setting the x labels is swallowed, so the series are
                    // still added and the chart renders without those labels.
                    GraphHelper.SetXAxisValues<CChartData>(chartData, p => p.name);
                } catch { }
                switch (chartType)
                {
                    case ChartTypeSL.Bar:
                        // Bar and line charts add up to two series. Area and stacked types use
                        // only series 1.
                        if (show1Data) GraphHelper.AddBarSeries<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        if (show2Data) GraphHelper.AddBarSeries<CChartData>(chartData, ChartYVal2ToDisplay, p => p.value2);
                        break;
                    case ChartTypeSL.Line:
                        if (show1Data) GraphHelper.AddLineSeries<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        if (show2Data) GraphHelper.AddLineSeries<CChartData>(chartData, ChartYVal2ToDisplay, p => p.value2);
                        break;
                    case ChartTypeSL.Area:
                        if (show1Data) GraphHelper.AddAreaSeries<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        break;
                    case ChartTypeSL.BarStacked:
                        if (show1Data) GraphHelper.AddBarSeriesStacked<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        break;
                    // Scales value1 by the largest value, so 50, 100 and 25 become 0.5, 1 and
                    // 0.25. This changes chartData itself, not a copy.
                    case ChartTypeSL.BarStacked100Percent:
                        {
                            double highValue = 0;
                            foreach (CChartData cd in chartData)
                            {
                                if (cd.value1 > highValue) highValue = cd.value1;
                            }
                            foreach (CChartData cd in chartData)
                            {
                                cd.value1 = (cd.value1 / highValue);
                            }

                            if (show1Data) GraphHelper.AddStackedBar100PercentSeries<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                            break;
                        }
                    // Pie and doughnut charts take one series: series 1 when shown, otherwise
                    // series 2.
                    case ChartTypeSL.Pie:
                        if (show1Data) GraphHelper.AddPie<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        else if (show2Data) GraphHelper.AddPie<CChartData>(chartData, ChartYVal2ToDisplay, p => p.value2);
                        break;
                    case ChartTypeSL.Doughnut:
                        if (show1Data) GraphHelper.AddDoughnut<CChartData>(chartData, ChartYVal1ToDisplay, p => p.value1);
                        else if (show2Data) GraphHelper.AddDoughnut<CChartData>(chartData, ChartYVal2ToDisplay, p => p.value2);
                        break;
                }
                // The 3D flag is set after the series are added and before the markup and script
                // are produced.
                GraphHelper.threeD = ThreeD;
                
                RetVal = RetVal + GraphHelper.ToString();

                // The key "aScript" plus the id keeps each chart's script separate on the page.
                // The final true asks the script manager to wrap the code in script tags.
                ScriptManager.RegisterStartupScript(thisPage, GetType(), "aScript" + id, GraphHelper.Render(), true);

                
                RetVal = RetVal + "</div>";
                
            }
            return RetVal;
        }
        
        /// <summary>
        /// Table type 1 groups the rows by search engine; every other value uses the plain table.
        /// </summary>
        protected void GenerateTable() {
            int type = ri.TableType;
            switch(type) {
                case 1: if(SaveToEmailReportLog) Log.Trace("        -- ENGINE table", "EmailReports_detailed.log");
                        TableHTML = this.GenerateByEngineTable(); break;
                default: if(SaveToEmailReportLog) Log.Trace("        -- DEFAULT table", "EmailReports_detailed.log");
                         TableHTML = this.GenerateDefaultTable();
                         break;
            }
        }

        /// <summary>
        /// Writes one sub-table per distinct search engine name, in sorted order. Each has a header
        /// row carrying the engine name, that engine's rows limited by MaxRows, and other/filter
        /// footer rows.
        /// </summary>
        protected string GenerateByEngineTable() {
            System.Text.StringBuilder tmpTable = new StringBuilder();
            if(resultData == null)
                return "";

            string returnValue;

            // Each column renderer may adjust resultData before any row is read, so this loop must
            // run before the rows are grouped and rendered.
            ColumnBase[] columnInfos = ColumnRenderer.Build(Renderer, ri, site, user);
            foreach(ColumnBase info in columnInfos) {
                info.ModifyDataTable(resultData);
            }

            string searchEngine;
            // we want the resultset sorted by search engine..let's do that
            System.Collections.SortedList se = new System.Collections.SortedList();
            foreach(DataRow dr in resultData.Rows) {
                searchEngine = dr["SearchEngineName"].ToString();
                if(!se.Contains(searchEngine))
                    se.Add(searchEngine, searchEngine);
            }


            #region Render
            // HTML output nests all sub-tables inside one row and cell of the outer report table;
            // plain text only gets a line break.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
            {
                tmpTable.Append("<tr><td>\r\n");
            } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                tmpTable.Append("\r\n");
            }
            

            #region Render Iteratively
            // Iterate through names we just got (engines)
            foreach(string curSearchEngine in se.Keys) {
                #region Column Headings
                // In HTML, each engine gets a one-cell spacer table followed by a new ReportTable
                // and its header row.
                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                {
                    tmpTable.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\"><tr><td>&nbsp;</td></tr></table>");

                    // style and engine header
                    tmpTable.Append("<table class='ReportTable' cellpadding='0' cellSpacing='0' align='center' width='100%'>\r\n");

                    // start header row
                    tmpTable.Append("<tr>\r\n");

                    // display all columns
                    bool leftSet = true;
                    // The first column is forced to left alignment with class lc and rendered
                    // through RenderFormatHeader with the engine name. The last column gets class
                    // rc. These property changes stay on the column objects for the row and footer
                    // rendering that follows.
                    for(int colcount = 0; colcount < columnInfos.Length; colcount++) {
                        ColumnBase colInfo = columnInfos[colcount];

                        if(leftSet) {
                            colInfo.Alignment = "left";
                            colInfo.CellClassString = "class='lc'";
                        }

                        if(leftSet)
                            colInfo.RenderFormatHeader(tmpTable, curSearchEngine);
                        else  {
                            // last cell?
                            if(colcount == columnInfos.Length - 1)
                                colInfo.CellClassString = "class='rc'";

                            colInfo.RenderHeader(tmpTable);
                        }
                        leftSet = false;
                    }

                    // end of header row
                    tmpTable.Append("</tr>\r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                {
                    // Plain text puts the engine name on its own line, followed by the column
                    // headers.
                    tmpTable.AppendFormat(" \r\n{0} \r\n", curSearchEngine);
                    foreach(ColumnBase colInfo in columnInfos) {
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append(" \r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated) {
                    tmpTable.AppendFormat(" \r\n{0} \r\n", curSearchEngine);
                    int z1 = 0;
                    foreach(ColumnBase colInfo in columnInfos) 
                    {
                        if (z1 == 0) z1 = 1; else tmpTable.Append(",");
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append("\r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited) {
                    // Tab-delimited output quotes the engine name, doubles any embedded quotes and
                    // drops "<br>", so A"B becomes "A""B".
                    tmpTable.AppendFormat(" \r\n\"{0}\" \r\n", curSearchEngine.Replace("\"", "\"\"").Replace("<br>", ""));
                    int z1 = 0;
                    foreach(ColumnBase colInfo in columnInfos) 
                    {
                        if (z1 == 0) z1 = 1; else tmpTable.Append("\t");
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append("\r\n");
                }
                #endregion

                // rowCounter restarts for each engine and counts only that engine's rows, so
                // MaxRows caps each group. With MaxRows 5, engines with 8 and 3 rows show 5 and 3.
                int rowCounter = 1;
                foreach(DataRow dr in resultData.Rows) {
                    if(MaxRows >= rowCounter || MaxRows <= 0) {
                        if(dr["SearchEngineName"].ToString() == curSearchEngine) {
                            ColumnRenderer.RenderRow(Renderer, columnInfos, tmpTable, dr, rowCounter++);
                        }
                    }
                }

                // Create FOOTERS
                bool doMean = false;
                bool doTotal = false;

                GenerateFooterItems(doMean, doTotal, tmpTable, columnInfos);

                // end table last row
                // end the other table without alot of cruft
                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                {
                    tmpTable.Append("</table>\r\n");
                }
                else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                {
                    tmpTable.Append("\r\n");
                }
            }
            #endregion

            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
            {
                tmpTable.Append("</td></tr>\r\n");
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                tmpTable.Append("\r\n");
            }
            
            // The builder is emptied once its text has been copied out.
            returnValue = tmpTable.ToString();
            tmpTable.Length = 0;

            return returnValue;
            #endregion
        }

        /// <summary>
        /// Writes the optional header row, up to MaxRows data rows, blank padding rows up to
        /// MinRows and the footer rows in the current delivery format. An empty result returns an
        /// empty string.
        /// </summary>
        protected string GenerateDefaultTable() {
            if(SaveToEmailReportLog) Log.Trace("        -- in table function", "EmailReports_detailed.log");
            StringBuilder tmpTable = new StringBuilder();
            if(resultData == null || resultData.Rows.Count == 0)
                return "";
            
            if(SaveToEmailReportLog) Log.Trace("        -- building columns", "EmailReports_detailed.log");
            string tmpString;
            // Column renderers are rebuilt and allowed to adjust resultData again before the rows
            // are written.
            ColumnBase[] columnInfos = ColumnRenderer.Build(Renderer, ri, site, user);
            foreach(ColumnBase info in columnInfos) {
                if(SaveToEmailReportLog) Log.Trace("          -- " + info.ColumnName, "EmailReports_detailed.log");
                info.ModifyDataTable(resultData);
            }

            // HTML output opens an outer row and cell that hold the ReportTable; the other formats
            // write only their content.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
            {
                tmpTable.Append("<tr><td>\r\n");
                tmpTable.Append("<table class='ReportTable' cellpadding='0' cellSpacing='0' align='center' width='100%'>\r\n");
            }

            #region render
            if(!HideHeaders) {
                if(SaveToEmailReportLog) Log.Trace("        -- building table headers", "EmailReports_detailed.log");
                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                {
                    tmpTable.Append("<tr>\r\n");

                    bool leftSet = true;

                    foreach(ColumnBase colInfo in columnInfos) {
                        if(leftSet) {
                            colInfo.Alignment = "left";
                            colInfo.CellClassString = "class='lc'";
                        }
                        colInfo.RenderHeader(tmpTable);
                        leftSet = false;
                    }

                    tmpTable.Append("</tr>\r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated) {
                    int z1 = 0;
                    foreach(ColumnBase colInfo in columnInfos) 
                    {
                        if (z1 == 0) z1 = 1; else tmpTable.Append(",");
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append("\r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited) {
                    int z1 = 0;
                    foreach(ColumnBase colInfo in columnInfos) 
                    {
                        if (z1 == 0) z1 = 1; else tmpTable.Append("\t");
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append("\r\n");
                } else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                {
                    // Plain-text headers are written with no separator between them.
                    int z1 = 0;
                    foreach(ColumnBase colInfo in columnInfos) 
                    {
                        if (z1 == 0) z1 = 1;
                        colInfo.RenderHeader(tmpTable);
                    }

                    tmpTable.Append(" \r\n");
                }
            }

            #region definition for all
            if(SaveToEmailReportLog) Log.Trace("        -- Building table rows (" + resultData.Rows.Count.ToString() + ")", "EmailReports_detailed.log");
            bool doMean = false;

            // rowCounter advances only for rendered rows. It is passed as the 1-based row number
            // and continues into the padding loop.
            int rowCounter = 1;
            foreach(DataRow dr in resultData.Rows) {
                if(MaxRows >= rowCounter || MaxRows <= 0) {
                    ColumnRenderer.RenderRow(Renderer, columnInfos, tmpTable, dr, rowCounter);
                    rowCounter++;
                }
            }
            // With 3 data rows and MinRows 5, rowCounter is 4 after the loop, so blank rows 4 and
            // 5 are added. With MaxRows 2 the blanks are 3, 4 and 5.
            while (MinRows > 0 && rowCounter <= MinRows)
            {
                ColumnRenderer.RenderBlankRow(Renderer, columnInfos, tmpTable, null, rowCounter);
                rowCounter++;
            }

            // Average and total footer rows appear only when at least one column asks for them.
            if(!HideFooters) {
                // Create FOOTERS
                bool doTotal = false;
                // check if we need to show the footers
                foreach(ColumnBase colInfo in columnInfos) {
                    if(colInfo.ShowAverage) doMean = true;
                    if(colInfo.ShowTotal) doTotal = true;
                }

                GenerateFooterItems(doMean, doTotal, tmpTable, columnInfos);
            }
            #endregion


            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
            {
                tmpTable.Append("</table></td></tr>\r\n");
            }

            if(SaveToEmailReportLog) Log.Trace("        -- Done with Tables", "EmailReports_detailed.log");
            tmpString = tmpTable.ToString();
            tmpTable.Length = 0;
            return tmpString;
            #endregion
        }

        /// <summary>
        /// Generates the footer information
        /// </summary>
        /// <param name="doMean">Whether or not to show the averages</param>
        /// <param name="doTotal">Whether or not to show the totals</param>
        /// <param name="sb">StringBuilder to append the footer to</param>
        protected void GenerateFooterItems(bool doMean, bool doTotal, StringBuilder sb, ColumnBase[] columnInfos) {
            // Only HTML and plain-text output get footer rows; CSV and tab exports get none. The
            // rows are written in the order other, filter, total, average. When footerData is
            // missing or none of them is written, HTML gets one blank footer row.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
            {
                bool hasOther = false;
                bool hasFiltered = false;
                if (footerData != null)
                {
                    hasOther = GenerateFooterItem(sb, columnInfos, "other");
                    hasFiltered = GenerateFooterItem(sb, columnInfos, "filter");
                }
                if (footerData != null) if (doTotal) GenerateFooterItem(sb, columnInfos, "total");
                if (footerData != null) if (doMean) GenerateFooterItem(sb, columnInfos, "average");
                if (footerData == null || (!doTotal && !doMean && !hasFiltered && !hasOther))
                {
                    if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                    {
                        // The blank row spans the sum of all visible columns, at least 1. For
                        // example, columns showing 1, 2 and 1 cells give colspan 4.
                        int colspan = 0;
                        foreach (ColumnBase info in columnInfos)
                        {
                            colspan += info.VisibleColumns;
                        }
                        if (colspan == 0) colspan = 1;
                        sb.AppendFormat("<tr><td class='FooterTotal' colspan='{0}'>&nbsp;</td></tr>\r\n", colspan);
                    }
                }
            }
        }

        /// <summary>
        /// Actually generates the footer item
        /// </summary>
        /// <param name="tmpTable">StringBuilder to append the footer to</param>
        /// <param name="itemName">Name of the footer item (total, average, min, max)</param>
        protected bool GenerateFooterItem(StringBuilder tmpTable, ColumnBase[] columnInfos, string itemName) {
            // Writes one footer row for each footerData row whose first column equals itemName,
            // with the localized title in the first cells and totals in the columns that show
            // them. Returns true when such a row was written.
            bool rsHad = false;
            string ItemTitle = itemName;
            string RowClass = "FooterTotal";
            if(itemName == "total")
            {
                ItemTitle = ResourceManager.GetGlobalResourceString("@ReportFooter_Totals");
            }
            else if(itemName == "average")
            {
                ItemTitle = ResourceManager.GetGlobalResourceString("@ReportFooter_Average");
                RowClass = "FooterAverages";
            }
            else if (itemName == "min")
            {
                ItemTitle = ResourceManager.GetGlobalResourceString("@ReportFooter_Minimum");
            }
            else if (itemName == "max")
            {
                ItemTitle = ResourceManager.GetGlobalResourceString("@ReportFooter_Maximum");
            }
            else if (itemName == "other")
            {
                ItemTitle = ResourceManager.GetGlobalResourceString("@OtherItems_Count");
            }
            else if (itemName == "filter")
            {
                // The first placeholder is kept and FilterSetName fills the second. For example, a
                // title "{0} filtered by {1}" with set Bots becomes "{0} filtered by Bots", and
                // the count is filled in later.
                ItemTitle = string.Format(ResourceManager.GetGlobalResourceString("@FilteredItems_Count"), "{0}", FilterSetName);
            }

            foreach(DataRow dr in footerData.Rows) {
                // Column 0 must hold a string here, or the cast throws.
                if((string)dr[0] == itemName) {
                    if (itemName == "other" || itemName == "filter")
                    {
                        // A zero count for "other" or "filter" ends the scan, so no row is written
                        // and the method returns false unless a row was already written.
                        if ((long)dr[1] == 0)
                            break;
                        // The long count fills the first placeholder, so "{0} filtered by Bots"
                        // with 12 becomes "12 filtered by Bots".
                        ItemTitle = string.Format(ItemTitle, (long)dr[1]);
                    }
                    // isSet records that the title has been written. shortBreak marks that the
                    // title cell's colspan already covers the next column.
                    rsHad = true;
                    // get the data for each cell in the row

                    // begin to build row
                    bool isSet = false;
                    bool shortBreak = false;

                    if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                    {
                        tmpTable.Append("<tr>\r\n");
                    }

                    for (int i = 0; i < columnInfos.Length; i++) 
                    {
                        ColumnBase curInfo = columnInfos[i];
                        bool isLastColumn = (i == columnInfos.Length - 1);
                        string classAddition = "";
                        // The first cell gets class lc. The last column gets rc here only when it
                        // spans a single cell; wider columns set rc on their last extra cell.
                        if (i == 0) classAddition = " lc";
                        if (isLastColumn && curInfo.VisibleColumns <= 1) classAddition = " rc";
                        // A rank or data-mining column holds the title once in a cell spanning 2
                        // columns, or 3 when the current column is a rank column and a data-mining
                        // column is also present.
                        if(curInfo is ColumnRank || curInfo is ColumnDataMining) {
                            if(!isSet) {
                                int colspan = 2;
                                foreach (ColumnBase info in columnInfos) {if (info is ColumnDataMining && !(curInfo is ColumnDataMining)) colspan = 3;}
                                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                                    tmpTable.AppendFormat("<td class='{2}' align='left' colspan={1}>{0}</td>\r\n", ItemTitle, colspan, RowClass + classAddition);
                                else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                                {
                                    tmpTable.AppendFormat("{0} ", ItemTitle);

                                    // Plain text pads the title with spaces to the column width. A
                                    // title longer than the width is not cut.
                                    for (int j = ItemTitle.Length; j < curInfo.ColWidth(); j++)
                                    {
                                        tmpTable.Append(' ');
                                    }
                                }
                                else
                                    tmpTable.AppendFormat("{0}\t", ItemTitle);
                                isSet = true;
                                shortBreak = true;
                            }
                        } else {
                            if(curInfo.ShowTotal) {
                                // Total values come from the footer row's column with the same
                                // name and are formatted with group separators, so 1234567 prints
                                // as 1,234,567 under an en-US culture.
                                long val = System.Convert.ToInt64(dr[curInfo.ColumnName]);
                                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                                    tmpTable.AppendFormat("<td class='{2}' align='{0}'>{1:N0}</td>\r\n", curInfo.Alignment, val, RowClass + classAddition);
                                else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                                {
                                    string value = string.Format("{0:N0}", val);
                                    tmpTable.AppendFormat("{0} ", value);
                                    for (int j = value.Length; j < curInfo.ColWidth(); j++)
                                    {
                                        tmpTable.Append(' ');
                                    }
                                }
                                else
                                    tmpTable.AppendFormat("{0:N0}\t", val);
                            } else if(shortBreak) {
                                // these columns will still have the 'label' that we need to account for.
                                // next column to render is the one with the label
                                shortBreak = false;
                            } else {
                                // The first plain column reached before the title was written
                                // holds the title; later plain columns get empty cells.
                                if(!isSet) {
                                    if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                                        tmpTable.AppendFormat("<td class='{1}' align='left'>{0}</td>\r\n", ItemTitle, RowClass + "" + classAddition);
                                    else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                                    {
                                        tmpTable.AppendFormat("{0} ", ItemTitle);

                                        for (int j = ItemTitle.Length; j < curInfo.ColWidth(); j++)
                                        {
                                            tmpTable.Append(' ');
                                        }
                                    }
                                    else
                                        tmpTable.AppendFormat("{0}\t", ItemTitle);
                                    isSet = true;
                                } else {
                                    if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                                        tmpTable.AppendFormat("<td class='{1}' align='{0}'>&nbsp;</td>\r\n", curInfo.Alignment, RowClass + "" + classAddition);
                                    else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                                        tmpTable.Append(' ');
                                    else
                                        tmpTable.Append(" \t");
                                }
                            }
                            // now, hide other columns
                            for (int j = 1; j < curInfo.VisibleColumns; j++) 
                            {
                                // Columns spanning several visible cells get empty filler cells,
                                // with rc on the last filler of the last column.
                                if (isLastColumn && j == curInfo.VisibleColumns - 1) classAddition = " rc";
                                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                                    tmpTable.AppendFormat("<td class='{0}'>&nbsp;</td>\r\n", RowClass + classAddition);
                                else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
                                    tmpTable.Append(' ');
                                else
                                    tmpTable.Append(" \t");
                            }
                            continue;
                        }
                    }
                    // HTML rows close with a tr tag; plain text ends the line.
                    if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.InteractiveHTML)
                    {
                        tmpTable.Append("</tr>\r\n");
                    }
                    else
                    {
                        tmpTable.Append(" \r\n");
                    }
                }
            }
            return rsHad;
        }

        /// <summary>
        /// Fills the color arrays from the report colors file, falling back to random colors
        /// </summary>
        protected void FillColorArrays() {
            // Fills the static palettes only when the main or pie palette is still null, so the
            // colors file is normally read once per process. Colors from the file come first, and
            // random colors pad the main palette to at least 4 and the pie palette to at least 10.
            Random r = new Random();
            DataSet ds = null;
            DataTable dt = null;
            System.Collections.ArrayList tempSet = new System.Collections.ArrayList();
            System.Collections.ArrayList tempSetPie = new System.Collections.ArrayList();
            System.Collections.ArrayList tempSetMap = new System.Collections.ArrayList();
            if (_colorArrayCache == null || _colorArrayCachePie == null) {              
                try 
                {
                    ds = new DataSet();
                    // The file is read from App_Data\Config under the application's physical path.
                    ds.ReadXml(WebPath.PhysicalAppPath + @"App_Data\Config\ReportColors.xml");
                    
                    // Each Color row is added to both the main and the pie palette, so the two
                    // start out identical.
                    dt = ds.Tables["Color"];
                    foreach(DataRow dr in dt.Rows) {
                        tempSet.Add(System.Drawing.ColorTranslator.FromHtml(dr["value"].ToString()));
                        tempSetPie.Add(System.Drawing.ColorTranslator.FromHtml(dr["value"].ToString()));
                    }
                    
                    dt = ds.Tables["MapColor"];
                    foreach(DataRow dr in dt.Rows) {
                        tempSetMap.Add(System.Drawing.ColorTranslator.FromHtml(dr["value"].ToString()));
                    }
                    // For the ocean and neutral tables, each row overwrites the previous one, so
                    // the last row's color wins.
                    dt = ds.Tables["MapColorOcean"];
                    foreach(DataRow dr in dt.Rows) {
                        _colorMapOcean = System.Drawing.ColorTranslator.FromHtml(dr["value"].ToString());
                    }
                    dt = ds.Tables["MapColorNeutral"];
                    foreach(DataRow dr in dt.Rows) {
                        _colorMapNeutral = System.Drawing.ColorTranslator.FromHtml(dr["value"].ToString());
                    }



                } catch {
                    // do nothing, fall back to random... something was wrong w/ the xml file
                } finally {
                    // dt refers only to the last table assigned, and disposing ds also covers the
                    // tables it contains.
                    if(dt != null) dt.Dispose();
                    if(ds != null) ds.Dispose();
                }
                
                while(tempSet.Count < 4) {
                    // Next(255) yields 0 to 254 for each channel.
                    tempSet.Add(System.Drawing.Color.FromArgb(r.Next(255), r.Next(255), r.Next(255)));
                }
                _colorArrayCache = (System.Drawing.Color[])tempSet.ToArray(typeof(System.Drawing.Color));
                
                while(tempSetPie.Count < 10)
                    tempSetPie.Add(System.Drawing.Color.FromArgb(r.Next(255), r.Next(255), r.Next(255)));
                _colorArrayCachePie = (System.Drawing.Color[])tempSetPie.ToArray(typeof(System.Drawing.Color));

                // The map palette is taken as read, so it can be empty when the file lacks
                // MapColor rows.
                _colorArrayCacheMap = (System.Drawing.Color[])tempSetMap.ToArray(typeof(System.Drawing.Color));

            }
        }

        /// <summary>
        /// Returns an unseeded generator when colors are randomized or no name is available.
        /// Otherwise the seed is the hash of the report id without its first four characters, so
        /// "ACT_Daily" seeds from "Daily". Ids of 8 characters or fewer are used whole, and
        /// NameOverride is used when the id is null.
        /// </summary>
        protected Random GetRandomizer(string rptID) {
            Random random;
            if(RandomizeColors || (ReportItemID == null && (NameOverride == null || NameOverride.Length == 0))) 
                random = new Random();
            else {
                string name = ReportItemID;
                if(name == null) name = NameOverride;
                if(ReportItemID != null && ReportItemID.Length > 8)
                    name = ReportItemID.Substring(4);
                random = new Random(name.GetHashCode());
            }
            return random;
        }
        
        /// <summary>
        /// Takes the global colorArrayCache and clones it (with a transform), for use in this currency report
        /// </summary>
        /// <returns>Transformed color array</returns>
        protected Color[] GetColorArray() {
            // Copies the shared palette into a list so each report gets its own array. With
            // RandomizeColors, colors are drawn out of the list one at a time into a shuffled
            // array of the same length; otherwise the copy keeps the file order.
            Random r = GetRandomizer(ReportItemID);
            List<Color> items = new List<Color>();
            
            // fill the arrays if necesary
            FillColorArrays();
            items.AddRange(_colorArrayCache);
            
            if(RandomizeColors) {
                System.Drawing.Color[] returnvalue = new System.Drawing.Color[items.Count];
                for(int i = 0; i < returnvalue.Length; i++) {
                    int index = r.Next(items.Count - 1);
                    returnvalue[i] = items[index];
                    items.RemoveAt(index);
                }
                return returnvalue;
            }
            return items.ToArray();
        }

        /// <summary>
        /// Gets the color array for the pies, since it is different...
        /// </summary>
        /// <returns>Pie color array</returns>
        protected Color[] GetPieColorArray() {
            // fill the arrays if necesary
            FillColorArrays();
            
            // Returns the shared static array itself, not a copy as GetColorArray does, so changes
            // made by a caller affect every later pie.
            return _colorArrayCachePie;
        }

        /// <summary>
        /// Like the pie palette, this returns the shared array. GenerateMap uses its length as the
        /// number of legend buckets.
        /// </summary>
        protected Color[] GetMapColorArray() {
            // fill the arrays if necesary
            FillColorArrays();
            
            return _colorArrayCacheMap;
        }

        #region Generate Chart, Map and Debug Info
        /// <summary>
        /// Joins the one or two y columns into a comma list, picks the image format from the user's
        /// setting, then either draws a map for geographic reports or fills and renders a chart
        /// object. The resulting file name is stored in ChartURL; with no y columns, ChartURL stays
        /// empty.
        /// </summary>
        protected void GenerateChart(System.Drawing.Color[] SeriesColors) {
            System.Random r = new Random(); 
            
            // Identical y columns would plot the same series twice, so the second is cleared, and
            // "hits" with "hits" becomes just "hits".
            if(ChartYVal1.Trim() == ChartYVal2.Trim()) {
                ChartYVal2 = "";
            }
            string tmpChartYVal1 = ChartYVal1.Trim();
            // "hits" and "visits" join as "hits,visits"; an empty first value with "visits" gives
            // "visits" with no leading comma.
            if(tmpChartYVal1.Length > 0 && ChartYVal2.Trim().Length > 0)
                tmpChartYVal1 += ",";
            tmpChartYVal1 += ChartYVal2.Trim();

            SSWeb.HelperClasses.ChartRendering.RenderType type = SSWeb.HelperClasses.ChartRendering.RenderType.Jpeg;
            
            // PNG and SVG are recognized; any other setting renders JPEG.
            switch(user.ChartRenderMethod) {
                case "PNG": type = SSWeb.HelperClasses.ChartRendering.RenderType.Png;
                    break;
                case "SVG": type = SSWeb.HelperClasses.ChartRendering.RenderType.Svg;
                    break;
                default: type = SSWeb.HelperClasses.ChartRendering.RenderType.Jpeg;
                    break;
                    
            }

            
            if(tmpChartYVal1 != "") {                
                // Geographic reports draw a map from the first y column only and return before the
                // chart type is checked.
                switch(ri.ChartRenderEngine) {
                    case "GEO_COUNTRY": ChartURL = this.GenerateMap(ri.ChartRenderInfo, tmpChartYVal1.Split(',')[0]);
                        return;
                    case "GEO_REGION": ChartURL = this.GenerateMap(ri.ChartRenderInfo, tmpChartYVal1.Split(',')[0]);
                        return;
                }

                if(this.ChartType == "NONE") {
                    ChartURL = "";
                    return;
                }
                ChartBase f = null;

                // Each chart type creates its chart class. DOUGHNUT and any other unlisted type
                // fall through to a plain ChartBase.
                if(this.ChartType == "LINE3D") {
                    f = new ChartLine(true);
                    f.Perspective3D = this.Perspective3D;
                    // 3d is a different color set here
                    if(f.Perspective3D == "P") 
                        SeriesColors = GetColorArray();
                } else if(this.ChartType == "LINE") {
                    f = new ChartLine(false);
                    SeriesColors = GetColorArray();
                } else if(this.ChartType == "BAR3D") {
                    f = new ChartVerticalBar(true);
                    f.Perspective3D = this.Perspective3D;
                } else if(this.ChartType == "BAR") {
                    f = new ChartVerticalBar(false);
                } else if(this.ChartType == "PIE3D") {
                    f = new ChartPie(true);
                    f.SetLabelMode(ChartBase.LabelModes.Value, "");
                    // Pies use the pie palette, which holds at least ten colors.
                    SeriesColors = GetPieColorArray();
                } else if(this.ChartType == "PIE") {
                    f = new ChartPie(false);
                    f.SetLabelMode(ChartBase.LabelModes.Value, "");
                    SeriesColors = GetPieColorArray();
                } else {
                    f = new ChartBase(true);
                }



                f.SeriesColors = SeriesColors;
                f.ChartDimensions = ChartDimensions;
                
                f.SetupChartObject();
                // modify the chart engine rendering by the type of column the x value is
                SmarterStats.Config.V3.TableColumn infoCol = ri.GetColumn(ri.ChartXColumn);

                // Day-of-week is tested first because its engine name also starts with DATE_, and
                // the general date branch would otherwise catch it.
                if(infoCol != null && infoCol.RenderEngine == "DATE_DAYOFWEEK") 
                {
                    f.SetLabelMode(ChartBase.LabelModes.DayOfWeek, infoCol.DateFormatStringShort);
                } 
                else if (infoCol != null && infoCol.RenderEngine.StartsWith("DATE_")) 
                {
                    f.SetLabelMode(ChartBase.LabelModes.Date, infoCol.DateFormatStringShort);
                } 
                else if (infoCol != null && infoCol.RenderEngine == "RESPONSE_CODES") 
                {
                    // Response-code labels are used only for pie charts; bar and line charts keep
                    // the default labels.
                    if(this.ChartType == "PIE3D" || this.ChartType == "PIE") {
                        f.SetLabelMode(ChartBase.LabelModes.ResponseCodes, "");
                    }
                }

                // prepare data
                ColumnBase[] columnInfos = ColumnRenderer.Build(Renderer, ri, site, user);
                // The column renderers adjust resultData before FillChart reads it, as the table
                // renderers do before writing rows.
                foreach(ColumnBase info in columnInfos) {
                    info.ModifyDataTable(resultData);
                }

                    ArrayList columnHeaders = new ArrayList();
                    // Headers follow the order of the y columns and are matched
                    // case-insensitively. A y name with no matching column adds no header, so the
                    // header array can be shorter than the column list.
                    foreach(string yVal in tmpChartYVal1.Split(',')) {
                        foreach(ColumnBase header in columnInfos) {
                            if(header.ColumnName.ToLowerInvariant() == yVal.ToLowerInvariant()) 
                            {
                                columnHeaders.Add(EvbeDex.Common.ResourceManager.GetGlobalResourceString(header.HeaderResourceID).Replace("\"", "\"\"").Replace("<br>", " "));
                            }
                        }
                    }
                    f.FillChart(resultData, ri.ChartXColumn, tmpChartYVal1.Split(','), (string[])columnHeaders.ToArray(typeof(string)));

                // The chart is written to a temporary file whose name becomes ChartURL, and the
                // chart object is cleaned up once the file is written.
                ChartURL = f.RenderToTempFolder(type);
                f.CleanUp();
            }
            return;
        }

        /// <summary>
        /// Reads the map's config, sums the y column per color bucket, sorts the totals to pick a
        /// value range, assigns each bucket a palette index and recolors the map image through a
        /// remap table. The image is scaled to fit 417 by 350, a legend strip is added below and
        /// the result is saved as a JPEG. Returns the new file's name.
        /// </summary>
        protected string GenerateMap(string MapID, string YVal) {
            DataSet ds = null;
            DataTable configTable = null;
            System.Drawing.Color neutralColor = System.Drawing.Color.Transparent;
            System.Drawing.Color oceanColor = System.Drawing.Color.Transparent;
            System.Drawing.Color[] ColorSet = GetMapColorArray();
            int[] ColorValues = new int[ColorSet.Length];
            Dictionary<string, System.Drawing.Color> Colors = new Dictionary<string, System.Drawing.Color>();
            System.Collections.Hashtable bucketTotals = new System.Collections.Hashtable();
            System.Collections.Hashtable ColorResults = new System.Collections.Hashtable();

            // The config file is named after the map id, so map "US" reads Maps\USConfig.xml under
            // the config path.
            string imgFileLocation = WebSiteConstants.PhysicalConfigPath + @"Maps\" + MapID + "Config.xml";
            string imgFile = "";
            bool usingRegions = false;
            System.Drawing.Color mapNeutralColor = _colorMapNeutral;
            System.Drawing.Color mapOceanColor = _colorMapOcean;

            // The US and Canada maps also color regions, so their rows add to both a region bucket
            // and a country bucket.
            if(MapID.ToUpper() == "CANADA" || MapID.ToUpper() == "US") {
                usingRegions = true;
            }

            // encase this stuff in a try block since it might not function in download situations.
            try {
                if(imgFileLocation != "") {
                    ds = new DataSet("Config");

                    // There is no catch here, so a missing or malformed config file throws out of
                    // GenerateMap after the finally block runs.
                    ds.ReadXml(imgFileLocation);

                    // NeutralColor and OceanColor give the image's original colors for those areas
                    // as red, green and blue values; they become the old colors in the remap
                    // table.
                    configTable = ds.Tables["NeutralColor"];
                    if(configTable != null && configTable.Rows.Count > 0) {
                        neutralColor = System.Drawing.Color.FromArgb(
                            Convert.ToInt32(configTable.Rows[0]["Red"]),
                            Convert.ToInt32(configTable.Rows[0]["Green"]), 
                            Convert.ToInt32(configTable.Rows[0]["Blue"]));
                    }

                    configTable = ds.Tables["OceanColor"];
                    if(configTable != null && configTable.Rows.Count > 0) {
                        oceanColor = System.Drawing.Color.FromArgb(
                            Convert.ToInt32(configTable.Rows[0]["Red"]), 
                            Convert.ToInt32(configTable.Rows[0]["Green"]), 
                            Convert.ToInt32(configTable.Rows[0]["Blue"]));
                    }

                    configTable = ds.Tables["Image"];
                    if(configTable != null && configTable.Rows.Count > 0) {
                        // The image file name is relative to the Maps folder.
                        imgFile = WebSiteConstants.PhysicalConfigPath + @"Maps\" + configTable.Rows[0]["File"];
                    }

                    configTable = ds.Tables["ColorMap"];
                    if(configTable != null) {
                        foreach(DataRow dr in configTable.Rows) {
                            // Every configured bucket starts at zero. Result codes are uppercased
                            // before lookup, so bucket ids must be upper case to collect any
                            // value.
                            bucketTotals[dr["BucketID"].ToString()] = (long)0;


                            // Colors maps each bucket id to the color that marks that area in the
                            // source image.
                            Colors[dr["BucketID"].ToString()] = System.Drawing.Color.FromArgb(
                                int.Parse(dr["Red"].ToString()), 
                                int.Parse(dr["Green"].ToString()), 
                                int.Parse(dr["Blue"].ToString()));
                        }
                    }
                }
            } finally  {
                if(configTable != null) configTable.Dispose();
                if(ds != null) ds.Dispose();
                configTable = null;
                ds = null;
            }
            string startval = "--";
            string search = "--|--";
            foreach(DataRow rss in resultData.Rows) {
                startval = "--";
                search = "--|--";
                // A region row adds its value to both its region bucket and its country bucket
                // when each exists. Codes with no bucket are ignored.
                if(usingRegions) {

                    search = rss["RegionCode"].ToString();
                    startval = rss["CountryCode"].ToString();

                    if(bucketTotals.ContainsKey(search.ToUpper())) {
                        object o = bucketTotals[search.ToUpper()];
                        long val;
                        if(o == null) val = 0;
                        else val = Convert.ToInt64(o);
                        // The y value is converted to a long, so integer or numeric string columns
                        // both work.
                        val += Convert.ToInt64(rss[YVal]);
                        bucketTotals[search.ToUpper()] = val;
                    }
                    if(bucketTotals.ContainsKey(startval.ToUpper())) {
                        object o = bucketTotals[startval.ToUpper()];
                        long val;
                        if(o == null) val = 0;
                        else val = Convert.ToInt64(o);
                        val += Convert.ToInt64(rss[YVal]);
                        bucketTotals[startval.ToUpper()] = val;
                    }
                } else {
                    startval = rss["CountryCode"].ToString();

                    if(bucketTotals.ContainsKey(startval.ToUpper())) {
                        object o = bucketTotals[startval.ToUpper()];
                        long val;
                        if(o == null) val = 0;
                        else val = Convert.ToInt64(o);
                        val += Convert.ToInt64(rss[YVal]);
                        bucketTotals[startval.ToUpper()] = val;
                    }
                }
            }

            // now that we have the values and the ids, time to construct
            // the colors that we will be using per id
            // take a LOOK at that data set so that we figure out the upper/lower bounds

            ArrayList values = new ArrayList(bucketTotals.Count);
            foreach(DictionaryEntry de in bucketTotals) {
                values.Add(long.Parse(de.Value.ToString()));
            }
            // Sorting the totals ascending lets the largest value and the lower bound be read by
            // index.
            values.Sort();

            // With no buckets, the range is 0 to 1.
            long maxValue = 1;
            long minValue = 0;
            if(values.Count > 0) {
                // When there are more buckets than MaxRows, the lower bound is the first nonzero
                // total among the top MaxRows. For example, totals 0, 0, 3, 5, 9 with MaxRows 3
                // give 3, and 0, 0, 0, 5, 9 give 5. Otherwise the lower bound is 0.
                if (values.Count > MaxRows && MaxRows > 0)
                {
                    minValue = (long)values[values.Count - MaxRows];
                    for (int k = values.Count - MaxRows; k < values.Count; k++)
                    {
                        if (minValue == 0)
                        {
                            minValue = (long)values[k];
                        }
                    }
                }
                else
                {
                    minValue = 0;
                }
                maxValue = (long)values[values.Count - 1];
            }
            // Legend thresholds: slot 0 is 0, and slot i is min plus (max minus min) times (i
            // minus 1) over (n minus 1), in integer arithmetic. With 5 colors, min 0 and max 100,
            // they are 0, 0, 25, 50, 75.
            for(int i = 0; i < ColorValues.Length; i++) {
                if(i == 0) {
                    ColorValues[i] = 0;
                } else {
                    ColorValues[i] = (int)(minValue + ((maxValue - minValue) * (i - 1) / (ColorSet.Length - 1)));
                }
            }

            // now take the results and fix them down
            foreach(DictionaryEntry de in bucketTotals) {
                // Zero-total buckets always take palette slot 0.
                if(System.Convert.ToInt32(de.Value) == 0) {
                    ColorResults[de.Key] = 0;
                    continue;
                }

                // The index is (value minus min) times (n minus 1), integer-divided by (max minus
                // min plus 1), plus one and clamped to 1 through n minus 1. With 5 colors, min 0
                // and max 100: 100 gives 4, 50 gives 2 and 10 gives 1.
                int index = (int)System.Math.Floor((double)((System.Convert.ToInt32(de.Value) - minValue) * (ColorSet.Length - 1) / (maxValue - minValue + 1)));
                if(index + 1 < 1)
                    ColorResults[de.Key] = 1;
                else if(index + 1 >= ColorSet.Length)
                    ColorResults[de.Key] = ColorSet.Length - 1;
                else
                    ColorResults[de.Key] = index + 1;

            }

            // now that we have some kind of indexing in place(?) :) remaps should be dirt simple
            Bitmap bmp = null;
            Bitmap mapImage = null;
            Graphics graphics = null;
            System.Drawing.Imaging.ImageAttributes attr = new System.Drawing.Imaging.ImageAttributes();
            try {

                bmp = (Bitmap)System.Drawing.Image.FromFile(imgFile);

                // The remap table has one entry per bucket, plus the neutral and ocean entries
                // when their replacement colors are not transparent.
                int remapsize = 0;
                if(mapNeutralColor.ToArgb() != System.Drawing.Color.Transparent.ToArgb())
                    remapsize++;
                if(mapOceanColor.ToArgb() != System.Drawing.Color.Transparent.ToArgb())
                    remapsize++;

                System.Drawing.Imaging.ColorMap[] remaps = new System.Drawing.Imaging.ColorMap[Colors.Count + remapsize];
                int row = 0;
                foreach(string key in Colors.Keys) {
                    remaps[row] = new System.Drawing.Imaging.ColorMap();
                    remaps[row].OldColor = Colors[key];
                    // Each bucket's image color is replaced by the palette color at its computed
                    // index.
                    remaps[row].NewColor = ColorSet[System.Convert.ToInt32(ColorResults[key])];
                    row++;
                }

                if(mapNeutralColor.ToArgb() != System.Drawing.Color.Transparent.ToArgb()) {
                    remaps[row] = new System.Drawing.Imaging.ColorMap();
                    remaps[row].OldColor = neutralColor;
                    remaps[row].NewColor = mapNeutralColor;
                    row++;
                }
                if(mapOceanColor.ToArgb() != System.Drawing.Color.Transparent.ToArgb()) {
                    remaps[row] = new System.Drawing.Imaging.ColorMap();
                    remaps[row].OldColor = oceanColor;
                    remaps[row].NewColor = mapOceanColor;
                    row++;
                }

                // SetRemapTable is called only when the table has entries.
                if(remaps.Length > 0)
                    attr.SetRemapTable(remaps);

                // The smaller scale factor keeps the aspect ratio. For example, an 834 by 500
                // image gives 0.5 and 0.7, so 0.5 is used and the map becomes 417 by 250.
                double FS_W = 417;
                double FS_H = 350;
                double scale;
                double scaleX = FS_W / bmp.Width;
                double scaleY = FS_H / bmp.Height;
                if(scaleX < scaleY)
                    scale = scaleX;
                else
                    scale = scaleY;

                

                int scaledWidth;
                int scaledHeight;
                
                scaledWidth = (int)(bmp.Width * scale);
                scaledHeight = (int)(bmp.Height * scale);

                // 20 extra pixels below the map hold the legend strip, which is filled white
                // first.
                mapImage = new Bitmap(scaledWidth, scaledHeight + 20);
                graphics = Graphics.FromImage(mapImage);

                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                graphics.DrawImage(bmp, new Rectangle(0, 0, scaledWidth, scaledHeight),
                    0, 0, bmp.Width, bmp.Height, 
                    GraphicsUnit.Pixel, attr);

                graphics.FillRectangle(new SolidBrush(Color.White), 0, scaledHeight, scaledWidth, 20);

                int column = 0;
                // Each palette entry gets a 15 by 10 swatch at 10 plus (width minus 20) times
                // column over n, with its label 20 pixels to the right.
                foreach(System.Drawing.Color bucketColor in ColorSet) {
                    graphics.FillRectangle(new SolidBrush(bucketColor), 10 + ((scaledWidth - 20) * column / ColorSet.Length), scaledHeight + 5, 15, 10);
                    graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.Black), 10 + ((scaledWidth - 20) * column / ColorSet.Length), scaledHeight + 5, 15, 10);
                    string unitSuffix = "";
                    int rangeStart;
                    int rangeEnd;
                    // The first swatch is the zero bucket and is labelled "0", plus a size suffix
                    // for bandwidth.
                    if(column == 0) {
                        if(YVal.ToLower() == "bandwidth") {
                            if(maxValue >= 100000000) {
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_Gigabyte");
                            } else if(maxValue >= 100000) {
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_MegaByte");
                            } else {
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_KiloByte");
                            }
                        }

                        rangeStart = (int)(((maxValue - minValue) + 1) * column / ColorSet.Length);
                        rangeEnd = (int)(((maxValue - minValue) + 1) * (column + 1) / ColorSet.Length - 1);
                        graphics.DrawString("0" + unitSuffix, new Font("arial", 10, GraphicsUnit.Pixel), new SolidBrush(Color.Black), 10 + ((scaledWidth - 20) * column / ColorSet.Length) + 20, scaledHeight + 5);
                    } else {
                        // Slot 1 starts at its threshold and later slots start one above theirs;
                        // each ends at the next threshold, and the last ends at the maximum. With
                        // max 250,000 and 5 colors, slot 2 covers 62,501 to 125,000.
                        if(column == 1) {
                            rangeStart = ColorValues[column];
                        } else {
                            rangeStart = ColorValues[column] + 1;
                        }
                        if(column == ColorSet.Length - 1)
                            rangeEnd = (int)maxValue;
                        else
                            rangeEnd = ColorValues[column + 1];

                        // Large ranges are shortened: a maximum of 100,000,000 or more divides the
                        // labels by 1,000,000, and 100,000 or more divides them by 1,000. So
                        // 62,501 to 125,000 prints as "62 - 125" with the thousands suffix.
                        if(maxValue >= 100000000) {
                            if(YVal.ToLower() == "bandwidth")
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_GigaByte");
                            else
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_Millions");
                            rangeStart = rangeStart / 1000000;
                            rangeEnd = rangeEnd / 1000000;
                        } else if(maxValue >= 100000) {
                            if(YVal.ToLower() == "bandwidth")
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_MegaByte");
                            else
                                unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_Thousands");
                            rangeStart = rangeStart / 1000;
                            rangeEnd = rangeEnd / 1000;
                        } else {
                            if(YVal.ToLower() == "bandwidth") unitSuffix = " " + ResourceManager.GetGlobalResourceString("@Abrev_KiloByte");
                        }
                        graphics.DrawString(string.Format("{0:N0} - {1:N0}{2}", rangeStart, rangeEnd, unitSuffix), new Font("arial", 10, GraphicsUnit.Pixel), new SolidBrush(Color.Black), 10 + ((scaledWidth - 20) * column / ColorSet.Length) + 20, scaledHeight + 5);
                    }
                    column++;
                }




                // A new GUID name keeps concurrent renders from overwriting each other's files.
                // Only the name is returned, not the folder.
                string fileName = Guid.NewGuid().ToString() + ".jpg";

                OutputJpegWithQualitySetting(mapImage, WebSiteConstants.PhysicalChartImagesPath + fileName, 80);

                return fileName;
            } finally {
                // The source bitmap, the output bitmap, the graphics object and the image
                // attributes are released whether saving succeeds or throws.
                if(graphics != null)
                    graphics.Dispose();
                if(bmp != null)
                    bmp.Dispose();
                if(mapImage != null)
                    mapImage.Dispose();
                attr.Dispose();
            }
        }

        protected void GenerateDebuggingInfo(System.Drawing.Color[] SeriesColors) {
        }

        /// <summary>
        /// Formats red, green and blue as lowercase two-digit hex and drops alpha, so (255, 128, 0)
        /// becomes "#ff8000".
        /// </summary>
        protected string colorstring(System.Drawing.Color c) {
            return String.Format("#{0:x2}{1:x2}{2:x2}", c.R, c.G, c.B);
        }

        
        
        /// <summary>
        /// Saves the bitmap as a JPEG with the given quality, on the usual 0 to 100 scale, passed
        /// as a single encoder parameter.
        /// </summary>
        protected static void OutputJpegWithQualitySetting(Bitmap bmp, string filename, long quality) {
            //
            // define an array big enough for one parameter
            // add encoder parameter for image quality
            System.Drawing.Imaging.EncoderParameters encParams = new System.Drawing.Imaging.EncoderParameters(1);

            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            //
            // get an ImageCodecInfo object that represents the JPEG codec
            System.Drawing.Imaging.ImageCodecInfo imageCodecInfo = GetEncoderInfo("image/jpeg");
            // save the original bitmap as a jpeg file with the image quality
            bmp.Save(filename, imageCodecInfo, encParams);
        }

        protected static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimetype) {
            // The cached encoder is returned without checking mimetype again, so the first
            // successful lookup serves every later call.
            if(CachedCodecInfo != null) return CachedCodecInfo;
            System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for(int j = 0; j < encoders.Length; j++) {
                // MIME types are compared case-insensitively.
                if(String.Compare(encoders[j].MimeType, mimetype, true) == 0) {
                    CachedCodecInfo = encoders[j];
                    return encoders[j];
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Builds the chart markup from ChartURL. Web output points into the application's Temp
        /// folder; email output uses ChartURL unchanged and takes the extension from the part
        /// before the first '@'.
        /// </summary>
        protected string _GetChartHTMLCode() {
            string chart = "";
            if(this.ChartURL != "") {
                string type = "";
                string fileName;

                fileName = string.Format("{0}{1}{2}", WebPath.VirtualAppPath, @"Temp/", ChartURL);
                if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml || Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText) 
                {
                    fileName = ChartURL;
                    // For example, "chart.png@part" gives the extension ".png" from "chart.png".
                    type = System.IO.Path.GetExtension(ChartURL.Split('@')[0].ToLower(CultureInfo.InvariantCulture));
                }
                else
                    type = System.IO.Path.GetExtension(this.ChartURL.ToLower(CultureInfo.InvariantCulture));

                // Raster files become an img tag, SVG files become a script block with a noscript
                // embed fallback, and any other extension yields an empty string.
                if(type.EndsWith("jpg") || type.EndsWith("gif") || type.EndsWith("png")) {
                    chart = string.Format("<img src=\"{0}\" />", fileName);
                } else if(type.EndsWith("svg") || type.EndsWith("svgz")) {
                    chart = string.Format(@"<script language=""JavaScript"">
  <!--
  checkAndGetSVGViewer();
  emitSVG('src=""{0}"" DefaultAntialias=""0"" name=""SVGEmbed"" height=""200"" width=""100%"" type=""image/svg-xml""');
  // -->
</script>
<noscript>
  <embed DefaultAntialias=""0"" src=""{0}"" name=""SVGEmbed"" height=""200"" width=""100%"" type=""image/svg-xml""     pluginspage=""http://www.adobe.com/svg/viewer/install/"">
</noscript>", fileName);
                } 
            }
            return chart;
        }

        /// <summary>
        /// The series kinds Render can draw. Load maps the ChartType strings onto Bar, Line, Pie
        /// and Doughnut.
        /// </summary>
        private enum ChartTypeSL
        {
            Bar, Line, Area, BarStacked, BarStacked100Percent, Pie, Doughnut
        }
    }
}
