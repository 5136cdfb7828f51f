/*
 * Builds a client's welcome page. On first load it shows the site-local date and checks the stored
 * statistics date range. It then either explains why no statistics are shown or renders six
 * reports covering today and the six days before it. Page_Load calls RenderPage, which calls
 * GEN_Functions.GetStatsDates, reads the range from session, and sends missing data to
 * DetectImportError and stale data to a failure message. Otherwise it calls GenerateCharts, which
 * runs one cached multi-table query and reuses a single ReportRenderItem for every section, so
 * settings from one section carry into the next unless reset.
 */
using EvbeDex.Common;
using EvbeDex.Web.Controls;
using SmarterStats.Config;
using SmarterStats.Interface;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using SSWeb.HelperClasses.Utility;
using System;
using System.Collections;
using System.Data;
using Nevron.GraphicsCore;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.WebControls;

namespace SSWeb.Client
{
	public class frmCustomerWelcome : CustomPage
	{
		
		protected System.Web.UI.WebControls.Literal ltrlCurrentDate;
		protected System.Web.UI.HtmlControls.HtmlTable MainTable;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		/// <summary>
		/// Report1 to Report6 receive the HTML built in GenerateCharts, and their numbers do not
		/// follow render order. Report4 is bandwidth by day, Report1 activity by day, Report2
		/// referrer hosts, Report5 search engines, Report6 search phrases and Report3 top pages.
		/// </summary>
		protected System.Web.UI.WebControls.Literal Report1;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow4;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected System.Web.UI.WebControls.Literal Report4;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow3;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected System.Web.UI.WebControls.Literal Report3;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow2;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;
		protected System.Web.UI.WebControls.Literal Report2;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow5;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
		protected System.Web.UI.WebControls.Literal Report5;
		protected System.Web.UI.HtmlControls.HtmlTable ReportRow6;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.WebControls.Literal Report6;
		
		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load is attached here before base.OnInit runs, so it fires during the page's Load
		/// event.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
			
		}
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			// All rendering happens only on the first request; postbacks keep what view state
			// restored and run no queries.
			if (!this.IsPostBack)
			{
				DateTime localTime = GetSiteLocalTimeFromUtc(DateTime.UtcNow);

				ltrlCurrentDate.Text = localTime.ToLongDateString();

				int siteID = Authentication.ActiveAccount.SiteID;
				// The SVG block is registered only for users whose chart render method is exactly
				// "SVG", before any chart markup is produced.
				if (CurrentUser.ChartRenderMethod == "SVG")
					RegisterSVGBlock();

                

				RenderPage(CurrentUser);
			}
		}

		#region Rendering Part
		private void RenderPage(ConfigUser user)
		{
            // If anything in this block throws, the catch drops it and execution continues to
            // GenerateCharts without a success or failure message.
            try
            {
                GEN_Functions.GetStatsDates(SSWeb.HelperClasses.Authentication.ActiveAccount.SiteID);

                // The session values are cast straight to Int64 file times right after
                // GetStatsDates runs. A value of 0 maps to DateTime.MinValue and Int64.MaxValue
                // maps to DateTime.MaxValue; any other value goes through FromFileTimeUtc.
                Int64 startDateNumber = (Int64)Session["statsStartDate"];
                DateTime startDate = (startDateNumber == 0 ? DateTime.MinValue : (startDateNumber == Int64.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(startDateNumber)));
                Int64 endDateNumber = (Int64)Session["statsEndDate"];
                DateTime endDate = (endDateNumber == 0 ? DateTime.MinValue : (endDateNumber == Int64.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(endDateNumber)));

                // A start date of MinValue, or one falling on 1900-01-01, is treated as having no
                // imported statistics. DetectImportError then works out the message, and the
                // return skips GenerateCharts.
                if (startDate == DateTime.MinValue || startDate.Date == new DateTime(1900, 1, 1))
                {
                    DetectImportError();
                    return;
                }
                else
                {
                    //Check if data is too old (used for guery statistics)
                    DateTime now = DateTime.Now;
                    // The end date is compared against today's date at midnight, so fractional
                    // days count. An end date eight days back gives 8 > 6 and hides the table. An
                    // end date of six days back at noon gives 5.5 and passes. An end of MinValue
                    // always fails this check, and MaxValue always passes it.
                    if (now.Date.Subtract(endDate).TotalDays > 6)
                    {
                        MainTable.Visible = false;
                        // InfoNotAvailable and WelcomeMessage1 are format strings that receive the
                        // start date as {0} and the end date as {1}.
                        ResultFailure = string.Format(PageString("InfoNotAvailable"), startDate, endDate);
                        return;
                    }
                    else
                    {
                        ResultSuccess = string.Format(PageString("WelcomeMessage1"), startDate, endDate);
                    }
                }
            }
            catch
            {
                //Ignore
            }

			// Chart failures become a message through GenerateErrorMessage, which also hides
			// MainTable, so a partly filled page is not shown.
			try
			{
				GenerateCharts();
			}
			catch (Exception ex)
			{
				ResultFailure = GenerateErrorMessage(ex);
                return;
			}
            
			
		}

		/// <summary>
		/// Exception messages containing "refused" or "remote web server" map to the cannot-connect
		/// string and are not traced. Every other exception is logged. Only impersonating users get
		/// the full exception text appended after a &lt;br&gt;.
		/// </summary>
		private string GenerateErrorMessage(Exception ex)
		{
			MainTable.Visible = false;

			if(ex.Message.IndexOf("refused") > -1 || ex.Message.IndexOf("remote web server") > -1)
			{
				return GlobalString("@ErrorCannotConnect");
			}
			else
			{
				Log.Trace(ex);
				if (Authentication.IsImpersonating)
				{
					return GlobalString("@ErrorUnknown") + "<br>" + ex.ToString();
				}
				else
				{
					return GlobalString("@ErrorUnknown");
				}
			}
		}

        /// <summary>
        /// Chooses one failure message by precedence. A failed status query wins first, then the
        /// error text stored on the site's status row, then a generic processing-logs message that
        /// names the current action when one is known.
        /// </summary>
        private void DetectImportError()
        {
            string welcomeMessage = "";
            string errors = "";
            string statusMessage = "";

            try
            {
                DataTable dt = ServiceCommunication.ExecuteQueryOnSite(Authentication.ActiveAccount.SiteID.ToString(), 
                        "select * from SiteCurrentStatus(" + Authentication.ActiveAccount.SiteID.ToString() + ")"
                        ).TableData;

                // No status row at all means nothing has been imported yet. This message then
                // blocks both later fallbacks, because they only run while welcomeMessage is
                // empty.
                if (dt.Rows.Count == 0)
                {
                    welcomeMessage = GlobalString("@ErrorNoImportedData");
                }
                else
                {
                    string currentAction = dt.Rows[0]["currentAction"].ToString();
                    if (currentAction == "")
                        statusMessage = "";
                    else
                        statusMessage = String.Format(GlobalString("@SiteStatus_" + currentAction), dt.Rows[0]["currentActionData"].ToString());

                    // Each CRLF in the stored errors becomes two <br> tags, so multi-line errors
                    // show as separate paragraphs in the HTML result.
                    errors = dt.Rows[0]["errors"].ToString().Replace("\r\n", "<br><br>");
                }

                
            }
            catch
            {
                welcomeMessage = GlobalString("@ErrorCannotConnect");
                if (Authentication.IsImpersonating)
                    welcomeMessage += "<br><br>" + GlobalString("@ErrorCannotConnectMore");

                
            }

            // Whitespace-only error text is ignored here, so the processing-logs message is used
            // instead.
            if (welcomeMessage == "" && errors.Trim().Length > 0)
            {
                welcomeMessage = errors;
                if (Authentication.IsImpersonating)
                    welcomeMessage += "<br><br>" + GlobalString("@Error_MoreAssistance");
            }
            if (welcomeMessage == "")
            {
                if (statusMessage != "")
                    welcomeMessage = string.Format(GlobalString("@ErrorProcessingLogsActionKnown"), statusMessage);
                else
                    welcomeMessage = GlobalString("@ErrorProcessingLogs");
            }

            // MainTable stays visible only when the chosen message is empty; ResultFailure is
            // assigned either way.
            if (welcomeMessage.Length > 0)
				MainTable.Visible = false;
			ResultFailure = welcomeMessage;
        }


		private void GenerateCharts()
		{
			// dates needed by all rendining operations
            DateTime endDate = DateTime.Today;
            // The window is seven calendar days inclusive: today and the six days before it.
            DateTime startDate = endDate.AddDays(-6);

            ConfigSite site = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
            string serverIP = site.GetServer().IP;

			
			//** get default filter
			string filter = null;
			// The user's default filter set, when one exists, filters both the query, through the
			// "Filters=" extra parameter, and the rendered output, through ri.Filters. An empty
			// filter string adds no parameter.
			FilterSet defaultSet = GetFilterSet(this.CurrentUser.DefaultFilterSetGuid);
			if(defaultSet != null)
				filter = defaultSet.GetFilterString();

			ArrayList extraParams = new ArrayList();
			if(filter != null && filter != "")
				extraParams.Add("Filters=" + filter);

            // The query function takes the site ID, both dates formatted by DateTimeHelper, and a
            // trailing 0. It returns several named tables in MultiResultTables, and each section
            // below picks one of them by key.
            string query = string.Format("select * from {0}({1},'{2}','{3}',0)", "fWelcomePageVar1", Authentication.ActiveAccount.SiteID, DateTimeHelper.ToString(startDate), DateTimeHelper.ToString(endDate));
            QueryDataReturn RetVal = ServiceCommunication.ExecuteQueryOnSiteWithCache(Authentication.ActiveAccount.SiteID.ToString(), query, (string[])extraParams.ToArray(typeof(string)));
			
			//** render
			ReportRenderItem ri = new ReportRenderItem(new ReportRenderer(this.Page) { DeliveryFormat = ReportDeliveryFormat.Web });
			ri.StartDate = startDate;
			ri.StopDate = endDate;
			

			if(defaultSet != null)
			{
				ri.Filters = defaultSet.GetFilterString();
				ri.FilterSetName = defaultSet.name;
			}

            ri.MinRows = 1;
            ri.MaxRows = 10;
			ri.ActiveAccount = Authentication.ActiveAccount;
			ri.ChartDimensions = new NSize(350, 200);
			ri.footerData = RetVal.FooterData;

            ri.site = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
            ri.user = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, Authentication.ActiveAccount.Username, false);
			ri.resultData = (DataTable)RetVal.MultiResultTables["activitybyday"];

            #region render report for bandwidth by day
            // The bandwidth chart uses a fresh ReportItem whose columns are Date and bandwidth,
            // with Date on the X axis.
            ri.ri = new SmarterStats.Config.V3.ReportItem();
            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[0];
            ri.ri.ChartRenderEngine = "DEFAULT";
            ri.ri.ShowRank = false;

            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[2];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[0].ColumnID = "Date";
            ri.ri.TableColumns[0].RenderEngine = "DATE_DATE";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].ColumnID = "bandwidth";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "Date";

            // A ChartBodyType of 1 selects a 3D bar chart rendered through Load(Page) with its own
            // IdCounter. Any other value selects a flat bar chart taken from GetChartHTMLCode.
            ri.ChartType = this.CurrentUser.ChartBodyType == 1 ? "BAR3D" : "BAR";
            ri.Perspective3D = "PR";
            ri.ChartYVal1 = "bandwidth";
            // RenderObjects(false, true) is used where chart output is read afterwards.
            // RenderObjects(true, false) is used where TableHTML is read.
            ri.RenderObjects(false, true);
            if (CurrentUser.ChartBodyType == 1)
            {
                ri.IdCounter = 555;
                Report4.Text = ri.Load(Page);
            }
            else
                Report4.Text = ri.GetChartHTMLCode();
            #endregion

            #region render report for activity by day
            // The activity chart reuses the same resultData table as bandwidth, the
            // "activitybyday" table. Only the columns and chart type change.
            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[3];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[0].ColumnID = "Date";
            ri.ri.TableColumns[0].RenderEngine = "DATE_DATE";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].ColumnID = "Visits";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.TableColumns[2] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[2].ColumnID = "Views";
            ri.ri.TableColumns[2].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "Date";

            ri.ChartType = "LINE";
            ri.Perspective3D = "P";
            ri.ChartYVal1 = "visits";
            // ChartYVal2 set here stays set until the search-engine section clears it. Any section
            // inserted between the two would inherit a second series.
            ri.ChartYVal2 = "views";
            ri.RenderObjects(false, true);
            if (CurrentUser.ChartBodyType == 1)
            {
                ri.IdCounter = 42;
                Report1.Text = ri.Load(Page);
            }
            else
                Report1.Text = ri.GetChartHTMLCode();
            #endregion

            #region render report for top referrer hosts
            // From here on each section swaps resultData for another named table and rebuilds
            // TableColumns, because earlier columns would otherwise remain.
            ri.resultData = (DataTable)RetVal.MultiResultTables["topreferrers"];

            ri.ri.ShowRank = false;

            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[2];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[0].ColumnID = "ReferrerHost";
            ri.ri.TableColumns[0].RenderEngine = "URL_POPUP";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].ColumnID = "Visits";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "ReferrerHost";

            // HideFooters and HideHeaders are set for each table section. This one is the first to
            // set them, and nothing resets them afterwards.
            ri.HideFooters = true;
            ri.HideHeaders = false;
            ri.RenderObjects(true, false);
            Report2.Text = "<table width=100%>" + ri.TableHTML + "</table>";
            // The table HTML is built first and then replaced when the result table has no rows,
            // giving a single NoItems cell with the localized no-data text.
            if (ri.resultData.Rows.Count == 0)
                Report2.Text = @"<table width=100%><tr><td class=""NoItems"">" + GlobalString("@ReportItem_NoData") + "</td></tr></table>";
            #endregion

            #region render report for top search engines
            ri.resultData = (DataTable)RetVal.MultiResultTables["searchengines"];

            ri.ri.ShowRank = false;

            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[2];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[0].ColumnID = "SearchEngineName";
            ri.ri.TableColumns[0].RenderEngine = "TEXT";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].ColumnID = "Visits";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "SearchEngineName";

            // The search-engine pie allows zero rows and at most five, and ForceNaming is turned
            // on. The phrase section restores the 1-to-10 limits, but ForceNaming stays true for
            // the remaining sections.
            ri.MinRows = 0;
            ri.MaxRows = 5;
            ri.ChartType = "PIE3D";
            ri.ChartYVal1 = "Visits";
            ri.ChartYVal2 = "";
            ri.ForceNaming = true;
                
            ri.RenderObjects(false, true);
            // With no rows the pie is skipped entirely and the no-data cell is shown. Otherwise
            // the same 3D versus flat choice as the other charts applies.
            if (ri.resultData.Rows.Count == 0)
                Report5.Text = @"<table width=100%><tr><td class=""NoItems"">" + GlobalString("@ReportItem_NoData") + "</td></tr></table>";
            else if (CurrentUser.ChartBodyType == 1)
                Report5.Text = ri.Load(Page);
            else
                Report5.Text = ri.GetChartHTMLCode();
            #endregion

            #region render report for top search phrases
            ri.resultData = (DataTable)RetVal.MultiResultTables["searchphrases"];

            ri.MinRows = 1;
            ri.MaxRows = 10;
               
            ri.ri.ShowRank = false;

            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[2];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[0].ColumnID = "Phrase";
            ri.ri.TableColumns[0].RenderEngine = "TEXT";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].ColumnID = "Visits";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "Phrase";

            ri.HideFooters = true;
            ri.HideHeaders = false;
            ri.RenderObjects(true, false);
            Report6.Text = "<table width=100%>" + ri.TableHTML + "</table>";
            if (ri.resultData.Rows.Count == 0)
                Report6.Text = @"<table width=100%><tr><td class=""NoItems"">" + GlobalString("@ReportItem_NoData") + "</td></tr></table>";
            #endregion

            #region render report for top pages
            ri.resultData = (DataTable)RetVal.MultiResultTables["toppages"];
               
            ri.ri.ShowRank = false;

            ri.ri.TableColumns = new SmarterStats.Config.V3.TableColumn[2];
            ri.ri.TableColumns[0] = new SmarterStats.Config.V3.TableColumn();
            // The top-pages columns set HeaderResourceID explicitly, so the Hits column is
            // labelled with the Views resource and the URI stem with Page.
            ri.ri.TableColumns[0].HeaderResourceID = "Page";
            ri.ri.TableColumns[0].ColumnID = "URIStemText";
            ri.ri.TableColumns[0].RenderEngine = "TEXT";

            ri.ri.TableColumns[1] = new SmarterStats.Config.V3.TableColumn();
            ri.ri.TableColumns[1].HeaderResourceID = "Views";
            ri.ri.TableColumns[1].ColumnID = "Hits";
            ri.ri.TableColumns[1].RenderEngine = "COUNTER";

            ri.ri.ChartXColumn = "URIStemText";

            ri.HideFooters = true;
            ri.HideHeaders = false;
            ri.RenderObjects(true, false);
            Report3.Text = "<table width=100%>" + ri.TableHTML + "</table>";
            if (ri.resultData.Rows.Count == 0)
                Report3.Text = @"<table width=100%><tr><td class=""NoItems"">" + GlobalString("@ReportItem_NoData") + "</td></tr></table>";
            #endregion
		}
		#endregion
	}
}
