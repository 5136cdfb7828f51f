/*
 * Edits one stored favorite report, found through the FavoriteReportId query-string value. On the
 * first GET, Page_Load checks the report's reportType and shows one of two tables, report item or
 * interactive. InitializeControls fills that table's drop-down lists with their options, and
 * SetValues then selects the favorite's stored values in them. On a Save postback, the same cached
 * FavoriteReportRequest is reloaded, overwritten from the controls and written through
 * CurrentUser.Save, and the page redirects to the favorite's report view. The two lazy properties
 * are shared by all handlers, so each request looks up the favorite once it has been found.
 */
namespace SSWeb.Client
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using SmarterStats.Interface;
	using EvbeDex.Common;
	using SmarterStats.Data;
	using SSWeb.HelperClasses;

	/// <summary>
	/// Page for editing a favorite report.
	/// </summary>
	public partial class frmFavoriteReport : CustomPage
	{
		#region "Controls"
			
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;		

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable tblReportItem;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblReportItem;
		protected System.Web.UI.WebControls.Label lblReportItemCont;
			protected EvbeDex.Web.Controls.GlobalizedLabel lblName;
		protected System.Web.UI.WebControls.TextBox txtName;
		protected System.Web.UI.HtmlControls.HtmlTableRow trDateRange;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblDateRange;
		protected System.Web.UI.WebControls.DropDownList lstDateRange;
		protected System.Web.UI.HtmlControls.HtmlTableRow trRows;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblRows;
		protected System.Web.UI.WebControls.DropDownList lstRows;
		protected System.Web.UI.HtmlControls.HtmlTableRow trSort;
		protected EvbeDex.Web.Controls.GlobalizedLabel lbSort;
		protected System.Web.UI.WebControls.DropDownList lstSort;
		protected System.Web.UI.HtmlControls.HtmlTableRow trChart;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
		protected System.Web.UI.WebControls.DropDownList lstChart;
		protected System.Web.UI.HtmlControls.HtmlTableRow trValue1;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
		protected System.Web.UI.WebControls.DropDownList lstValue1;
		protected System.Web.UI.HtmlControls.HtmlTableRow trValue2;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel3;
		protected System.Web.UI.WebControls.DropDownList lstValue2;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFilterSet;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
		protected System.Web.UI.WebControls.DropDownList lstFilterSet;
		protected System.Web.UI.HtmlControls.HtmlTableRow trSpiderFilter;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
		protected System.Web.UI.WebControls.DropDownList lstSpiderFilter;
		protected System.Web.UI.HtmlControls.HtmlTable tblInteractive;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel10;
		protected System.Web.UI.WebControls.TextBox txtName_Int;		
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel9;
		protected System.Web.UI.WebControls.DropDownList lstInteractiveQuestions;		
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel12;
		protected System.Web.UI.WebControls.TextBox txtResourceURL;		
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel13;
		protected System.Web.UI.WebControls.DropDownList lstRows_Int;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel15;
		protected System.Web.UI.WebControls.DropDownList lstDateRange_Int;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel14;
		protected System.Web.UI.WebControls.DropDownList lstFilterSet_Int;

		#endregion

		#region "Events Handlers"

		/// Override web control designer generated code 

		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnInit(EventArgs e)
		{		
			// Both button handlers are attached on every request, including postbacks, because the
			// Click events are raised after Init during postback processing.
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);

			// Page_Load is wired here explicitly, so it runs once for each request through this
			// handler.
			this.Load += new System.EventHandler(this.Page_Load);
		
			base.OnInit(e);
		}
		#endregion


		#region "Properties"

		/// <summary>
		/// A null value means the query string has not been read yet; a missing parameter becomes
		/// "", so later reads return the cached value.
		/// </summary>
		private string _favoriteReportId;
		public string FavoriteReportId
		{
			get
			{
				if(_favoriteReportId == null)
					_favoriteReportId = Request.QueryString["FavoriteReportId"] ?? "";
				return _favoriteReportId;
			}
		}
				
		/// <summary>
		/// Only a non-null lookup result is cached; while GetFavoriteReport returns null, each read
		/// of FavoriteReport repeats the lookup.
		/// </summary>
		private SmarterStats.Config.FavoriteReportRequest _favoriteReport;
		private SmarterStats.Config.FavoriteReportRequest FavoriteReport
		{
			get
			{
				if(_favoriteReport == null)
				{
					_favoriteReport = GetFavoriteReport(FavoriteReportId);
				}
				return _favoriteReport;
			}
		}

		private bool IsReportItem
		{
			get
			{
				// Lowercasing makes the match case-insensitive. A reportType that matches neither
				// name leaves both flags false, so no list is filled and Save returns false with
				// an empty error text.
				return FavoriteReport.reportType.ToLowerInvariant() == "reportitem";
			}
		}	

		private bool IsInteractiveReport
		{
			get
			{
				return FavoriteReport.reportType.ToLowerInvariant() == "interactive";
			}
		}
		#endregion
		
		#region "Page Functions"

		/// <summary>
		///		Handles the Page_Load event of the Page control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(Object sender, EventArgs e)
		{
			// The controls are filled only on the first request; on a postback the lists and the
			// user's edits come back from view state, and refilling them would reset the choices
			// before the save handler reads them.
			if(!IsPostBack)
			{
				// If the favorite report is null, it wasn't found.
				if(FavoriteReport == null)
				{
					HandleReportNotFound();
				}
				else
				{
					// InitializeControls must run first: SetValues selects items by value, so it
					// needs the lists to be filled already.
					InitializeControls();
					SetValues();
				}
			}					
		}

		/// <summary>
		/// Shows the stored favorite's values in the controls that the save handlers read back.
		/// </summary>
		private void SetValues()
		{
			SmarterStats.Config.FavoriteReportRequest favReport = FavoriteReport;
			if (IsReportItem)
			{
				// If the title lookup throws, the label keeps its markup text and the editable
				// fields below still load.
				try
				{
					SmarterStats.Config.V3.ReportItem item = Global.ReportConfig.GetReportItem(favReport.reportId);
					// A title beginning with "@" is treated as a resource key and resolved through
					// GlobalString; any other title is shown as it stands.
					lblReportItemCont.Text = item.TitleResourceName.StartsWith("@") ? GlobalString(item.TitleResourceName) : item.TitleResourceName;
				}
				catch {}
				txtName.Text = favReport.friendlyName;
				// The enum's ToString gives the member name, such as "Last7Days", which is the
				// same value FillDateRange stores for each list item.
				SetListValue(lstDateRange, favReport.dateRangeType.ToString());
				// This matches the normalized values from FillRowOptions; for example a stored
				// rowCount of 25 selects the item with value "25".
				SetListValue(lstRows, favReport.rowCount.ToString());
				SetListValue(lstSort, favReport.sortBy);
				SetListValue(lstChart, favReport.chartType);
				SetListValue(lstValue1, favReport.chartValue1);
				SetListValue(lstValue2, favReport.chartValue2);
				SetListValue(lstFilterSet, favReport.filterSetGuid);
				SetListValue(lstSpiderFilter, favReport.spiderFilter);
			}
			else if (IsInteractiveReport)
			{
				txtName_Int.Text = favReport.friendlyName;
				SetListValue(lstDateRange_Int, favReport.dateRangeType.ToString());
				// For interactive favorites, reportId holds a question code such as
				// "INT_DailyActivity" from FillQuestion, not a report item ID.
				SetListValue(lstInteractiveQuestions, favReport.reportId);
				SetListValue(lstRows_Int, favReport.rowCount.ToString());
				txtResourceURL.Text = favReport.interactiveFilePath;
				SetListValue(lstFilterSet_Int, favReport.filterSetGuid);
			}
		}

		/// <summary>
		/// Initializes the different controls on the page
		/// </summary>
		private void InitializeControls()
		{			
			if(IsReportItem)
				InitializeReportItem();
			else if(IsInteractiveReport)
				InitializeInteractiveReport();
		}

		/// <summary>
		/// Initializes the different controls for report items
		/// </summary>
		private void InitializeReportItem()
		{
			tblReportItem.Visible = true;
			tblInteractive.Visible = false;

			FillLists_ReportItem();
		}

		/// <summary>
		/// Initializes the different controls for interactive reports
		/// </summary>
		private void InitializeInteractiveReport()
		{
			tblInteractive.Visible = true;
			tblReportItem.Visible = false;

			FillLists_Interactive();
		}

		private void FillLists_ReportItem()
		{

			// The report item definition supplies the sortable columns, the default sort and all
			// chart settings used below and in FillChartLists.
			SmarterStats.Config.V3.ReportItem ri = Global.ReportConfig.GetReportItem(FavoriteReport.reportId);

			// Sorts - only show sortable ones
			foreach (SmarterStats.Config.V3.TableColumn sc in ri.TableColumns)
			{
				// Only columns with a non-empty SortString are offered as sort choices.
				if (sc.SortString != null && sc.SortString != "")
				{
					string headerName = "";
					// Get header name
					if (sc.HeaderResourceID != "")
						headerName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + sc.HeaderResourceID);
					else
						headerName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + sc.ColumnID);
					// "<br>" in a header becomes a space because list item text is plain. The
					// value is lowercased, just as DefaultSort is below, so stored sort strings
					// compare the same way.
					lstSort.Items.Add(new ListItem(headerName.Replace("<br>", " "), sc.SortString.ToLowerInvariant()));
				}
			}

			// With no sortable columns the sort row is hidden; the empty list then gives an empty
			// SelectedValue, and the save stores "" for sortBy.
			if (lstSort.Items.Count > 0)
			{
				trSort.Visible = true;
				// The report's default sort is only a starting selection; SetValues replaces it
				// with the favorite's own sortBy.
				CustomPage.SetListValue(lstSort, ri.DefaultSort.ToLowerInvariant());
			}
			else
			{
				trSort.Visible = false;
			}
			// Rows
			FillRowOptions(lstRows);
			FillDateRange(lstDateRange);
			FillFilterSet(lstFilterSet);

			FillChartLists();

			// Spider Filter
			bool showSpiderFilter = ShowSpiderFilter(FavoriteReport.reportId);
			// When the spider filter is hidden, its list stays empty and a save writes "" into
			// spiderFilter.
			if(showSpiderFilter)
				FillSpiderFilter();
			else
				trSpiderFilter.Visible = false;
		
		}

		private void FillSpiderFilter()
		{
			// The empty value at the top of the list stands for no spider filtering.
			lstSpiderFilter.Items.Add(new ListItem(GlobalString("@AllSpiders"), ""));
			foreach (string row in SSWeb.HelperClasses.Utility.SpidersList.Spiders)
			{
				// Trim the row if necessary.
				string rowToShow = ((row.Length > 28) ? row.Substring(0, 25) + "..." : row);

				// Add the spider to the filter.
				lstSpiderFilter.Items.Add(new ListItem(rowToShow, row));
			}
		}

		private void FillLists_Interactive()
		{
			FillRowOptions(lstRows_Int);
			FillDateRange(lstDateRange_Int);
			FillFilterSet(lstFilterSet_Int);

			// No question is preselected here; SetValues selects the stored reportId afterwards.
			FillQuestion("");
		}
		private void FillRowOptions(DropDownList rowsList)
		{
			SmarterStats.Config.ConfigSettings oAppSettings = SmarterStats.Config.AppConfigFile.Settings;

			// Work with the default rows now.
			string[] sRowOptionList = oAppSettings.RowOptionsList.Split(",".ToCharArray());
			string sCurrentRows = CurrentUser.DefaultRowCount.ToString();

			foreach (string row in sRowOptionList)
			{
				ListItem rowItem = new ListItem();
				if (Convert.ToInt32(row) == 0)
				{
					rowItem.Text = GlobalString("@All");
				}
				else
				{
					rowItem.Text = row;
				}
				rowItem.Value = Convert.ToInt32(row).ToString();
				rowsList.Items.Add(rowItem);
			}

			// The user's default row count is the starting selection, which SetValues then
			// replaces with the favorite's rowCount.
			CustomPage.SetListValue(rowsList, sCurrentRows);
		}

		private void FillFilterSet(DropDownList filterSetList)
		{
			// Clearing first keeps the list from holding the entries twice if this is called
			// again.
			filterSetList.Items.Clear();
			// The empty value stands for no filter set and is what a save stores when "None" is
			// chosen.
			filterSetList.Items.Add(new ListItem(GlobalString("@None"), ""));

			// Filter Sets
			foreach (SmarterStats.Config.FilterSet fl in CurrentUser.filterSets)
			{
				filterSetList.Items.Add(new ListItem(fl.name, fl.guid));
			}
		}

		private void FillDateRange(DropDownList dateRangeList)
		{
			// Date Range
			dateRangeList.Items.Clear();
			// Each item's value is the enum member name, so Enum.Parse in the save methods can
			// turn it back into the same option.
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Today"), SmarterStats.Config.ReportRequestDateRangeOption.Today.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Yesterday"), SmarterStats.Config.ReportRequestDateRangeOption.Yesterday.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Last7Days"), SmarterStats.Config.ReportRequestDateRangeOption.Last7Days.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Last30Days"), SmarterStats.Config.ReportRequestDateRangeOption.Last30Days.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_WeekToDate"), SmarterStats.Config.ReportRequestDateRangeOption.WeekToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_MonthToDate"), SmarterStats.Config.ReportRequestDateRangeOption.MonthToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_QuarterToDate"), SmarterStats.Config.ReportRequestDateRangeOption.QuarterToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_YearToDate"), SmarterStats.Config.ReportRequestDateRangeOption.YearToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastWeek"), SmarterStats.Config.ReportRequestDateRangeOption.LastWeek.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastMonth"), SmarterStats.Config.ReportRequestDateRangeOption.LastMonth.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastQuarter"), SmarterStats.Config.ReportRequestDateRangeOption.LastQuarter.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastYear"), SmarterStats.Config.ReportRequestDateRangeOption.LastYear.ToString()));
			// Last7Days is only the initial selection before SetValues applies the stored range.
			CustomPage.SetListValue(dateRangeList, SmarterStats.Config.ReportRequestDateRangeOption.Last7Days.ToString());
		}

		private void FillQuestion(string selectedValue)
		{
			lstInteractiveQuestions.Items.Clear();
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DailyActivity"),"INT_DailyActivity"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DirectReferrers"),"INT_DirectReferrers"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_InitialReferrers"),"INT_InitialReferrers"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_IPBandwidth"),"INT_IPBandwidth"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_EntryPages"),"INT_EntryPages"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_ExitPages"),"INT_ExitPages"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_VisitsBeforeHit"), "INT_VisitsBeforeHit"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryStrings"), "INT_QueryStrings"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryItems"), "INT_QueryItems"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByIP"),"INT_TopPathsByIP"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopFilesByIP"), "INT_TopFilesByIP"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopIPsByFile"), "INT_TopIPsByFile"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByVisitorsToPage"), "INT_TopPathsByVisitorsToPage"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_GeoGraphicsByFile"),"INT_GeographicsByFile"));
			// The chosen value is written into reportId on save, so these codes are what the
			// favorite stores.
			CustomPage.SetListValue(lstInteractiveQuestions, selectedValue);
		}

		private void FillChartLists()
		{
			// With charts turned off for the user, the chart rows are hidden and the lists are not
			// filled, so a save stores "" for the chart type and both chart values.
			if(CurrentUser.ShowCharts == false)
			{
				trChart.Visible = false;
				trValue1.Visible = false;
				trValue2.Visible = false;
				return;
			}

			lstChart.Items.Clear();
			lstValue1.Items.Clear();
			lstValue2.Items.Clear(); 
			
			string sChartFormat = "";
			// Each value list starts with a "None" item whose value is empty, which is why the
			// visibility checks at the end require more than one item.
			lstValue1.Items.Add(new ListItem(GlobalString("@None"), ""));
			lstValue2.Items.Add(new ListItem(GlobalString("@None"), ""));
			SmarterStats.Config.V3.ReportItem ri = Global.ReportConfig.GetReportItem(FavoriteReport.reportId);

			sChartFormat = ri.ChartRenderEngine;

			// Chart types are listed only for the DEFAULT render engine. With any other engine
			// lstChart stays empty, so its row is hidden at the end.
			if(ri.ChartRenderEngine == "DEFAULT")
			{
				// Charts
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Bar3D"), "BAR3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_BarFlat"), "BAR"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Line3D"), "LINE3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_LineFlat"), "LINE"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Pie3D"), "PIE3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_PieFlat"), "PIE"));

				if (ri.ChartRenderInfo != "")
				{
					CustomPage.SetListValue(lstChart, ri.ChartRenderInfo);
				}
			}

			// Chart Y columns
			string value1 = "";
			string value2 = "";
			// For example "Hits, Visits" gives value1 "hits" and value2 "visits". Split always
			// returns at least one element, so a single entry fills value1 and leaves value2
			// empty.
			string[] sChartValues = ri.ChartYColumns.Split(',');
			if (sChartValues.Length >= 1)
				value1 = sChartValues[0].Trim().ToLowerInvariant();

			if (sChartValues.Length >= 2)
				value2 = sChartValues[1].Trim().ToLowerInvariant();
		
			// Get Table Columns
			foreach (SmarterStats.Config.V3.TableColumn tc in ri.TableColumns)
			{
				// Only chartable columns become Y-axis choices. Their values are the lowercased
				// ColumnID, to match the lowercased defaults above.
				if (tc.CanChart)
				{
					string headerName = "";
					// Defaults
					if (tc.HeaderResourceID != "")
						headerName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.HeaderResourceID);
					else
						headerName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.ColumnID);
					lstValue1.Items.Add(new ListItem(headerName.Replace("<br>", " "), tc.ColumnID.ToLowerInvariant()));
					lstValue2.Items.Add(new ListItem(headerName.Replace("<br>", " "), tc.ColumnID.ToLowerInvariant()));
				}
			}
			// These defaults are replaced in SetValues by the favorite's chartValue1 and
			// chartValue2.
			CustomPage.SetListValue(lstValue1, value1);
			CustomPage.SetListValue(lstValue2, value2);

			// Both lists are already filled at this point; for the two report IDs checked below,
			// the chart rows are hidden anyway.
			string reportId = ri.ReportID.Trim().ToLowerInvariant();
			// Handle Summary Table Nicities
			if((reportId == "pages_notindexed") || (reportId == "pages_indexed_nothitbypeople"))
			{
				// Special Case - if not found reports, only list tables
				trChart.Visible = false;
				trValue1.Visible = false;
				trValue2.Visible = false;
				return;
			}

			// Results
			trChart.Visible = ((lstChart.Items.Count > 1) && (lstValue1.Items.Count > 1));

			trValue1.Visible = (lstValue1.Items.Count > 1);
			// A second value needs two or more chartable columns and the DEFAULT engine. With one
			// chartable column, lstValue2 holds 2 items, so this row is hidden while the Value1
			// row is shown.
			trValue2.Visible = (lstValue2.Items.Count > 2) && (sChartFormat == "DEFAULT");
		}

		#endregion

		#region Button Handlers

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// FavoriteReport is reloaded from the query string on this postback; a report that
			// is not found has no report view to return to.
			if (FavoriteReport == null)
				Response.Redirect("frmCustomerWelcome.aspx");
			// The favorite's guid brings the user back to the view of this same favorite without
			// saving anything.
			string url = string.Format("{0}Client/frmViewReports.aspx?ReportType=Favorite&favoriteReport={1}", VPath, FavoriteReport.guid);
			Response.Redirect(url);
		}

		private void btnSave_Click(object sender, EventArgs e)
		{			
			string errorText;

			// See if we should refresh the left menu
			string refreshMenu = (FavoriteReport.friendlyName != txtName.Text.Trim()) ? "&RefreshMenu=true" : "";
			if(IsInteractiveReport)
				refreshMenu = (FavoriteReport.friendlyName != txtName_Int.Text.Trim()) ? "&RefreshMenu=true" : "";

			// On failure the page stays up and shows the error text, so the user can correct the
			// input and resubmit.
			if (!Save(out errorText))
			{
				ResultFailure = errorText;
				return;
			}

			// Redirect back to view reports.
			string url = string.Format("{0}Client/frmViewReports.aspx?ReportType=Favorite&FavoriteReport={1}{2}", VPath, FavoriteReport.guid, refreshMenu);
			// RefreshMenu is added only when the name changed, the case in which the left menu
			// needs updating.
			Response.Redirect(url);
		}

		private bool Save(out string errorText)
		{
			errorText = "";
			bool success = false;

			try
			{
				// The save methods change the cached FavoriteReport object in place.
				// CurrentUser.Save, which writes the changes, runs only when one of them succeeds.
				if(IsReportItem)
					success = SaveFavorite_ReportItem(FavoriteReport, out errorText);
				else if(IsInteractiveReport)
					success = SaveFavorite_Interactive(FavoriteReport, out errorText);

				if (!success)
					return false;

				// Save the user's configuration.
				CurrentUser.Save();
			}
			catch (Exception)
			{
				// Any exception, whether from parsing a selected value or from CurrentUser.Save,
				// is shown as the same generic failure message. Fields already assigned remain
				// changed on the in-memory object.
				errorText = GlobalString("@FailedToSaveSettings");
				return false;
			}

			return true;
		}

		#endregion

		#region Saving

		private bool SaveFavorite_ReportItem(SmarterStats.Config.FavoriteReportRequest favReport, out string errorText)
		{
			errorText = "";
			string name = txtName.Text.Trim();
			// A name that is empty after trimming is rejected before any field is assigned, so the
			// favorite is left unchanged.
			if (name.Length == 0)
			{
				errorText = GlobalString("@Error_Favorite_EmptyName");
				return false;
			}
			favReport.friendlyName = name;
			// Parsing ignores case and expects one of the enum names FillDateRange put in the
			// list; any other value throws, and Save catches that.
			favReport.dateRangeType = (SmarterStats.Config.ReportRequestDateRangeOption)Enum.Parse(typeof(SmarterStats.Config.ReportRequestDateRangeOption), lstDateRange.SelectedValue, true);
			favReport.rowCount = int.Parse(lstRows.SelectedValue);
			// The "?? \"\"" fallbacks mean a null from a list stores an empty string rather than
			// null.
			favReport.sortBy = lstSort.SelectedValue ?? "";
			favReport.chartType = lstChart.SelectedValue ?? "";
			favReport.chartValue1 = lstValue1.SelectedValue ?? "";
			favReport.chartValue2 = lstValue2.SelectedValue ?? "";
			favReport.filterSetGuid = lstFilterSet.SelectedValue ?? "";
			favReport.spiderFilter = lstSpiderFilter.SelectedValue ?? "";
			return true;
		}

		private bool SaveFavorite_Interactive(SmarterStats.Config.FavoriteReportRequest favReport, out string errorText)
		{
			errorText = "";
			string name = txtName_Int.Text.Trim();
			if (name.Length == 0)
			{
				errorText = GlobalString("@Error_Favorite_EmptyName");
				return false;
			}
			favReport.friendlyName = name;
			favReport.dateRangeType = (SmarterStats.Config.ReportRequestDateRangeOption)Enum.Parse(typeof(SmarterStats.Config.ReportRequestDateRangeOption), lstDateRange_Int.SelectedValue, true);
			favReport.reportId = lstInteractiveQuestions.SelectedValue;
			favReport.rowCount = int.Parse(lstRows_Int.SelectedValue);
			favReport.interactiveFilePath = txtResourceURL.Text.Trim();
			// Unlike the report-item save, this value is stored without a fallback to "".
			favReport.filterSetGuid = lstFilterSet_Int.SelectedValue;

			return true;
		}

		#endregion

		#region "Misc Functions
		#region Error Handlers

		/// <summary>
		/// Handles when a report was not found
		/// </summary>
		private void HandleReportNotFound()
		{
			// The report ID is inserted into the page's not-found message. The save button is
			// hidden, so only cancel is left, and it redirects to the welcome page.
			ResultFailure = String.Format(PageString("Error_ReportNotFound"), FavoriteReportId);
			btnSave.Visible = false;
		}

		#endregion
		#endregion
	}
}
