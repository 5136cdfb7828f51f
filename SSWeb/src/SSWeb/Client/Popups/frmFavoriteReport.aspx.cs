/*
 * Lets the current user save the report they are viewing as a favorite, in one of two forms chosen
 * by the ReportType query value: a report-item form or an interactive-report form. On the first
 * request Page_Load shows the matching table, fills its drop-down lists from the report
 * configuration, app settings and the user's filter sets, and then SetValues preselects entries
 * from the request. On Save a new FavoriteReportRequest is filled from the visible form's
 * controls, added to CurrentUser.FavoriteReports and persisted. The browser is then told to call
 * ReloadLeftBar; on failure the message goes to ResultFailure instead.
 */
namespace SSWeb.Client.Popups
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SSWeb.HelperClasses;
	using SmarterStats.Config;
	using SmarterStats.Config.V3;
	using EvbeDex.Common;

	public class frmFavoriteReport : CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;

		protected HtmlTable tblReportItem;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblReportItem;
		protected Label lblReportItemCont;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblName;
		protected TextBox txtName;

		protected HtmlTableRow trDateRange;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblDateRange;
		protected DropDownList lstDateRange;

		protected HtmlTableRow trRows;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblRows;
		protected DropDownList lstRows;

		protected HtmlTableRow trSort;
		protected EvbeDex.Web.Controls.GlobalizedLabel lbSort;
		protected DropDownList lstSort;

		protected HtmlTableRow trChart;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
		protected DropDownList lstChart;

		protected HtmlTableRow trValue1;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
		protected DropDownList lstValue1;

		protected HtmlTableRow trValue2;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel3;
		protected DropDownList lstValue2;

		protected HtmlTableRow trFilterSet;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
		protected DropDownList lstFilterSet;

		protected HtmlTableRow trSpiderFilter;
		protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
		protected DropDownList lstSpiderFilter;



		protected HtmlTable tblInteractive;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel10;
		protected TextBox txtName_Int;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel9;
		protected DropDownList lstInteractiveQuestions;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel12;
		protected TextBox txtResourceURL;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel13;
		protected DropDownList lstRows_Int;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel15;
		protected DropDownList lstDateRange_Int;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel14;
		protected DropDownList lstFilterSet_Int;
  
		protected override void OnInit(EventArgs e)
		{
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);		
		}

		/// <summary>
		/// Cached query value; the empty string means it has not been read yet. When ReportType is
		/// absent it becomes "unknown", which matches neither form, so no table is initialized and
		/// Save adds nothing.
		/// </summary>
		string _reportTypeStr = "";
		private string ReportTypeStr
		{
			get
			{
				if (_reportTypeStr.Length == 0)
				{
					_reportTypeStr = Request.QueryString["ReportType"];
					if (_reportTypeStr == null)
						_reportTypeStr = "unknown";
					}

				return _reportTypeStr;
			}
		}

		private bool IsReportItem
		{
			get
			{
				// Lowercasing makes the match case-insensitive, so "ReportItem" and "REPORTITEM"
				// both select the report-item form.
				return (ReportTypeStr.ToLowerInvariant() == "reportitem");
			}
		}

		private bool IsInteractiveReport
		{
			get
			{
				return (ReportTypeStr.ToLowerInvariant() == "interactive");
			}
		}


 
		string _reportId = "";
		private string ReportId
		{
			get
			{
				// Read from the ReportID query value on first use and reused on later calls while
				// it is non-empty.
				if (_reportId.Length == 0)
				{
					_reportId = Request.QueryString["ReportID"];
				}

				return _reportId;
			}
		}
 

		protected void Page_Load(object sender, EventArgs e)
		{
			// Lists are filled and preselected only on the first request; on postback their items
			// and selections come back from view state, so btnSave_Click reads what the user
			// chose.
			if (!IsPostBack)
			{
				if (IsReportItem)
					InitializeReportItem();
				else if (IsInteractiveReport)
					InitializeInteractiveReport();

				// Runs after the fill methods, so values passed in the request override the
				// defaults they set, such as the user's default row count or the report's default
				// sort.
				SetValues();
			}
   		}

		private void InitializeReportItem()
		{
			tblReportItem.Visible = true;
			tblInteractive.Visible = false;

			FillLists_ReportItem();
		}

		private void InitializeInteractiveReport()
		{
			tblInteractive.Visible = true;
			tblReportItem.Visible = false;

			FillLists_Interactive();
		}
  
		private void SetValues()
		{
			PopupValues popValues = new PopupValues(Request);
  
			if (IsReportItem)
			{
				// Any failure looking up the report title is swallowed and leaves the label
				// unchanged. A title starting with "@" is a resource key resolved through
				// GlobalString; any other title is shown as written.
				try
				{
					ReportItem item = Global.ReportConfig.GetReportItem(popValues.ReportID);
					lblReportItemCont.Text = item.TitleResourceName.StartsWith("@") ? GlobalString(item.TitleResourceName) : item.TitleResourceName;
				}
				catch {}

				// The row is hidden when ShowSpiderFilter rejected the report, and the list is
				// then empty, so the preset is skipped.
				if (trSpiderFilter.Visible)
				{
					SetListValue(lstSpiderFilter, popValues.SpiderFilter);
				}
			}
 
			// The item-count guards skip lists that were never filled, such as the chart lists
			// when the user has charts turned off, or all report-item lists on the interactive
			// form.
			if (lstChart.Items.Count > 0)
				SetListValue(lstChart, popValues.ChartType);
 
			if (lstValue1.Items.Count > 0)
				SetListValue(lstValue1, popValues.ChartValue1);
 
			if (lstValue2.Items.Count > 0)
				SetListValue(lstValue2, popValues.ChartValue2);
 
			if (lstRows.Items.Count > 0)
				SetListValue(lstRows, popValues.Rows.ToString());

			if (lstSort.Items.Count > 0)
				SetListValue(lstSort, popValues.Sort);

			SetListValue(lstFilterSet, popValues.FilterSetGuid);

 

			// Set in both modes; on the report-item form the interactive table is hidden, so the
			// text has no effect there.
			txtResourceURL.Text = popValues.INTFile;
 
			if (lstInteractiveQuestions.Items.Count > 0)
				SetListValue(lstInteractiveQuestions, popValues.ReportID);
 
			if (lstRows_Int.Items.Count > 0)
				SetListValue(lstRows_Int, popValues.Rows.ToString());

			SetListValue(lstFilterSet_Int, popValues.FilterSetGuid);
		}

		private void FillLists_ReportItem()
		{
			// Builds the sort choices from every column with a non-empty SortString. The label is
			// the global resource "@ReportHeader_" plus HeaderResourceID, or plus ColumnID when
			// that is empty; for example, ColumnID "Hits" looks up "@ReportHeader_Hits". "<br>"
			// becomes a space so the label fits on one option line. Values are lowercased to match
			// the lowercased DefaultSort and Sort presets.
			ReportItem item = Global.ReportConfig.GetReportItem(ReportId);

			foreach (TableColumn col in item.TableColumns)
			{
				if (col.SortString != null  &&  col.SortString != "")
				{
					string colName = "";
					if (col.HeaderResourceID != "")
						colName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + col.HeaderResourceID);
					else
						colName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + col.ColumnID);

					lstSort.Items.Add(new ListItem(colName.Replace("<br>", " "), col.SortString.ToLowerInvariant()));
				}
			}
			// With no sortable column the sort row is hidden and the empty list later saves an
			// empty sortBy.
			if (lstSort.Items.Count > 0)
			{
				trSort.Visible = true;
				SetListValue(lstSort, item.DefaultSort.ToLowerInvariant());
			}
			else
				trSort.Visible = false;


			FillRowOptions(lstRows);
			FillDateRange(lstDateRange);
			FillFilterSet(lstFilterSet);
			FillChartLists();

			// Without the spider filter the row stays hidden and lstSpiderFilter stays empty, so
			// the saved spiderFilter is empty.
			bool showSpidersFilter = ShowSpiderFilter(ReportId);
			if (showSpidersFilter)
			{
				FillSpiderFilter();
			}
			else
				trSpiderFilter.Visible = false;
		}

		private void FillSpiderFilter()
		{
			// The first entry, with an empty value, means all spiders. A name longer than 28
			// characters is shown as its first 25 plus "...", also 28 characters; a 30-character
			// name is shown as 25 characters plus "...", while the value always keeps the full
			// name.
			lstSpiderFilter.Items.Add(new ListItem(GlobalString("@AllSpiders"), ""));
			string[] spiders = SSWeb.HelperClasses.Utility.SpidersList.Spiders;

			foreach (string s in spiders)
			{
				string dispText = (s.Length > 28)?  s.Substring(0, 25) + "...": s;
				lstSpiderFilter.Items.Add(new ListItem(dispText, s));
			}
		}




		private void FillLists_Interactive()
		{
			FillRowOptions(lstRows_Int);
			FillDateRange(lstDateRange_Int);
			FillFilterSet(lstFilterSet_Int);

			// No question is preselected here; SetValues later selects the one matching the
			// request's ReportID.
			FillQuestion("");
		}

 
 
		private void FillRowOptions(DropDownList rowsList)
		{
			// RowOptionsList is comma-separated, and each entry goes through Convert.ToInt32, so a
			// blank or non-numeric entry throws FormatException. An entry of 0 is labelled with
			// the "@All" resource, and the value is re-rendered from the parsed int. For example,
			// "10, 25,0" gives options "10", "25" and "All", with values "10", "25" and "0". The
			// user's DefaultRowCount is then preselected.
			ConfigSettings config = AppConfigFile.Settings;

			string[] options = config.RowOptionsList.Split(',');
			string savedValue = CurrentUser.DefaultRowCount.ToString();
 
			ListItem ddItem;
			foreach (string o in options)
			{
				ddItem = new ListItem();
				if (Convert.ToInt32(o) == 0)
					ddItem.Text = GlobalString("@All");
				else
					ddItem.Text = o;
 
				ddItem.Value = Convert.ToInt32(o).ToString();
				rowsList.Items.Add(ddItem);
			}
 
			SetListValue(rowsList, savedValue);
		}
 
 
 
		private void FillFilterSet(DropDownList filterSetList)
		{
			// Clearing first keeps a second call from duplicating entries. The leading "None"
			// entry has an empty value, and each filter set is listed by name with its guid as the
			// value.
			filterSetList.Items.Clear();
			filterSetList.Items.Add(new ListItem(GlobalString("@None"), ""));

			foreach (FilterSet fs in CurrentUser.filterSets)
			{
				filterSetList.Items.Add(new ListItem(fs.name, fs.guid));
			}
		}
 
 
 
		private void FillDateRange(DropDownList dateRangeList)
		{
			// Each value is the enum member's name, which the save methods turn back into
			// ReportRequestDateRangeOption with a case-insensitive Enum.Parse. Last7Days is the
			// default selection.
			dateRangeList.Items.Clear();
 
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Today"), ReportRequestDateRangeOption.Today.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Yesterday"), ReportRequestDateRangeOption.Yesterday.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Last7Days"), ReportRequestDateRangeOption.Last7Days.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_Last30Days"), ReportRequestDateRangeOption.Last30Days.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_WeekToDate"), ReportRequestDateRangeOption.WeekToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_MonthToDate"), ReportRequestDateRangeOption.MonthToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_QuarterToDate"), ReportRequestDateRangeOption.QuarterToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_YearToDate"), ReportRequestDateRangeOption.YearToDate.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastWeek"), ReportRequestDateRangeOption.LastWeek.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastMonth"), ReportRequestDateRangeOption.LastMonth.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastQuarter"), ReportRequestDateRangeOption.LastQuarter.ToString()));
			dateRangeList.Items.Add(new ListItem(GlobalString("@DateRange_LastYear"), ReportRequestDateRangeOption.LastYear.ToString()));

			SetListValue(dateRangeList, ReportRequestDateRangeOption.Last7Days.ToString());
		}



		private void FillQuestion(string selectedValue)
		{
			// The values are the interactive question ids that SaveFavorite_Interactive stores as
			// the favorite's reportId.
			lstInteractiveQuestions.Items.Clear();
 
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DailyActivity"), "INT_DailyActivity"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DirectReferrers"), "INT_DirectReferrers"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_InitialReferrers"), "INT_InitialReferrers"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_IPBandwidth"), "INT_IPBandwidth"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_EntryPages"), "INT_EntryPages"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_ExitPages"), "INT_ExitPages"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_VisitsBeforeHit"), "INT_VisitsBeforeHit"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryStrings"), "INT_QueryStrings"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryItems"), "INT_QueryItems"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByIP"), "INT_TopPathsByIP"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopFilesByIP"), "INT_TopFilesByIP"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopIPsByFile"), "INT_TopIPsByFile"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByVisitorsToPage"), "INT_TopPathsByVisitorsToPage"));
			lstInteractiveQuestions.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_GeoGraphicsByFile"), "INT_GeographicsByFile"));
 
			SetListValue(lstInteractiveQuestions, selectedValue);
		}




		private void FillChartLists()
		{
 

			// With charts off, all three chart rows are hidden and the lists stay empty, so the
			// SetValues guards skip them and the saved chart fields are empty.
			if (!CurrentUser.ShowCharts)
			{
				trChart.Visible = false;
				trValue1.Visible = false;
				trValue2.Visible = false;
				return;
			}

			lstChart.Items.Clear();
			lstValue1.Items.Clear();
			lstValue2.Items.Clear();

 
 
 
 
			// Keeps the report's render engine for the value-2 visibility test below. Chart types
			// are listed only for the "DEFAULT" engine; other engines leave lstChart empty.
			string chartType = "";
 
			lstValue1.Items.Add(new ListItem(GlobalString("@None"), ""));
			lstValue2.Items.Add(new ListItem(GlobalString("@None"), ""));

			ReportItem item = Global.ReportConfig.GetReportItem(ReportId); 
 
			chartType = item.ChartRenderEngine;

			if (item.ChartRenderEngine == "DEFAULT")
			{

				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Bar3D"), "BAR3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_BarFlat"), "BAR"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Line3D"), "LINE3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_LineFlat"), "LINE"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Pie3D"), "PIE3D"));
				lstChart.Items.Add(new ListItem(GlobalString("@ChartType_PieFlat"), "PIE"));

				// A non-empty ChartRenderInfo preselects the report's own chart type.
				if (item.ChartRenderInfo != "")
				{
					SetListValue(lstChart, item.ChartRenderInfo);
				}
			}
 
			string chartValue1 = "";
			string chartValue2 = "";
			// The first two comma-separated ChartYColumns entries, trimmed and lowercased, become
			// the default value selections; for example, "Hits, Visits" gives "hits" and "visits".
			// Split always returns at least one element, so an empty ChartYColumns yields "" and
			// selects "None".
			string[] yCols = item.ChartYColumns.Split(',');
			if (yCols.Length >= 1)
				chartValue1 = yCols[0].Trim().ToLowerInvariant();
			if (yCols.Length >= 2)
				chartValue2 = yCols[1].Trim().ToLowerInvariant();


			// Only CanChart columns are offered, with the same header lookup as the sort list.
			// Values are lowercased column ids so they match the lowercased ChartYColumns
			// defaults.
			foreach (TableColumn col in item.TableColumns)
			{
				if (col.CanChart)
				{
					string colName = "";
					if (col.HeaderResourceID != "")
						colName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + col.HeaderResourceID);
					else
						colName = ResourceManager.GetGlobalResourceString("@ReportHeader_" + col.ColumnID);
 
					lstValue1.Items.Add(new ListItem(colName.Replace("<br>", " "), col.ColumnID.ToLowerInvariant()));
					lstValue2.Items.Add(new ListItem(colName.Replace("<br>", " "), col.ColumnID.ToLowerInvariant()));
				}
			}

			SetListValue(lstValue1, chartValue1);
			SetListValue(lstValue2, chartValue2);

			string repId = item.ReportID.Trim().ToLowerInvariant();
			// These two reports never show chart rows, whatever their columns.
			if (repId == "pages_notindexed"  ||  repId == "pages_indexed_nothitbypeople")
			{
				trChart.Visible = false;
				trValue1.Visible = false;
				trValue2.Visible = false;
			}
			else
			{
				// Counts include the leading "None" entry. The chart row needs some chart type and
				// at least one chartable column. Value 2 needs at least two chartable columns and
				// the "DEFAULT" engine; for example, one chartable column gives lstValue2 two
				// items, so its row is hidden.
				trChart.Visible = (lstChart.Items.Count > 1  &&  lstValue1.Items.Count > 1);
				trValue1.Visible = (lstValue1.Items.Count > 1);
				trValue2.Visible = (lstValue2.Items.Count > 2  &&  chartType == "DEFAULT");
			}
		}




		private void btnSave_Click(object sender, System.EventArgs e)
		{
			string errorText = "";
			// On failure the error text is shown through ResultFailure and nothing is registered;
			// on success a startup script calls ReloadLeftBar() in the browser.
			if (!Save(out errorText))
			{
				ResultFailure = errorText;
				return;
			}
 
			ScriptManager.RegisterStartupScript(Page, GetType(), "OkWindow", "ReloadLeftBar();", true);
		}
 
 
		private bool Save(out string errorText)
		{
			// Any exception, including a parse failure of a selected value or a failure in
			// CurrentUser.Save, ends in false with the "@FailedToSaveSettings" text.
			errorText = "";
			
			bool worked = false;
			try
			{
				FavoriteReportRequest favReport = new FavoriteReportRequest();
				// The GUID string without hyphens is 32 hex characters.
				favReport.guid = Guid.NewGuid().ToString().Replace("-", "");
				favReport.reportType = ReportTypeStr;

				// If the type is neither form, worked stays false, so Save returns false with an
				// empty error text and nothing is added.
				if (IsReportItem)
					worked = SaveFavorite_ReportItem(favReport, out errorText);
				else if (IsInteractiveReport)
					worked = SaveFavorite_Interactive(favReport, out errorText);
				
				if (!worked)
					return false;
 
				// Reached only after the form method has filled favReport, so a failed name check
				// adds no entry.
				CurrentUser.FavoriteReports.Add(favReport);
				CurrentUser.Save();
			}
			catch
			{
				errorText = GlobalString("@FailedToSaveSettings");
				return false;
			}
			
			return true;
		}


		private bool SaveFavorite_ReportItem(FavoriteReportRequest favReport, out string errorText)
		{
			errorText = "";
 
			string report = txtName.Text.Trim();
 
			// A name that is empty after trimming fails with the "@Error_Favorite_EmptyName" text
			// before anything is set.
			if (report.Length == 0)
			{
				errorText = GlobalString("@Error_Favorite_EmptyName");
				return false;
			}
 
			favReport.friendlyName = report;
 
			favReport.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), lstDateRange.SelectedValue, true);
			// The report id comes from the query string, not from a list on the form.
			favReport.reportId = ReportId;
 
			favReport.rowCount = int.Parse(lstRows.SelectedValue);
			favReport.sortBy = lstSort.SelectedValue == null ? "" : lstSort.SelectedValue;
 
			// The chart, value and spider lists may be empty when hidden; the null checks keep
			// each stored field a string.
			favReport.chartType = (lstChart.SelectedValue == null ? "" : lstChart.SelectedValue);
			favReport.chartValue1 = (lstValue1.SelectedValue == null ? "" : lstValue1.SelectedValue);
			favReport.chartValue2 = (lstValue2.SelectedValue == null ? "" : lstValue2.SelectedValue);
			favReport.filterSetGuid = lstFilterSet.SelectedValue;
			favReport.spiderFilter = (lstSpiderFilter.SelectedValue == null ? "" : lstSpiderFilter.SelectedValue);

			return true;
		}


		private bool SaveFavorite_Interactive(FavoriteReportRequest favReport, out string errorText)
		{
			errorText = "";
 
			string report = txtName_Int.Text.Trim();
 
			if (report.Length == 0)
			{
				errorText = GlobalString("@Error_Favorite_EmptyName");
				return false;
			}
 
			favReport.friendlyName = report;
 
			favReport.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), lstDateRange_Int.SelectedValue, true);
			// For the interactive form, the chosen question id serves as the report id, and the
			// resource path is stored trimmed.
			favReport.reportId = lstInteractiveQuestions.SelectedValue;
 
			favReport.rowCount = int.Parse(lstRows_Int.SelectedValue);
			favReport.interactiveFilePath = txtResourceURL.Text.Trim();
			favReport.filterSetGuid = lstFilterSet_Int.SelectedValue;
			return true;
		}
	}
}
