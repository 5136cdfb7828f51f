/*
 * Page for adding or editing one item of a custom report, where the item is either a standard
 * report or one of the user's favorite reports. Query-string values (guid, id, edit, UpdateLeft)
 * are read lazily and cached in properties. The first request fills the dropdowns, then
 * UpdateSelection shows either editable inputs for a standard report or read-only labels for a
 * favorite. In edit mode it then loads the stored values. Save copies the inputs into a
 * CustomReportRequest, appends it to the report's item list in add mode, saves the user and
 * redirects back to the custom report page.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using SmarterStats.Config;
using SmarterStats.Config.V3;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Utility;

#endregion

namespace SSWeb.Client
{
    /// <summary>
    /// New or Edit Custom Report Item
    /// </summary>
    public partial class frmCustomReportItem : CustomPage
    {
        #region Private Properties

        /// <summary>
        /// Tri-state cache: -1 means the query string has not been read yet, 0 is false and 1 is
        /// true.
        /// </summary>
        private int _updateLeft = -1;
        private bool UpdateLeft
        {
            get
            {
                if (_updateLeft == -1)
                {
                    string updateLeft = Request.QueryString["UpdateLeft"] ?? "";
                    // Only the value "true" in any letter case turns the flag on; a missing or
                    // empty parameter gives false.
                    if(updateLeft.HasValue() && updateLeft.ToLowerInvariant() == "true")
                    {
                        _updateLeft = 1;
                    }
                    else
                    {
                        _updateLeft = 0;
                    }
                }
                return _updateLeft == 1;
            }
        }

        private string ViewState_FriendlyName
        {
            get
            {
                string friendlyName = (string)ViewState["--friendlyName--"];
                if (friendlyName != null)
                {
                    return friendlyName;
                }
                return "";
            }
            set
            {
                ViewState["--friendlyName--"] = value;
            }
        }

        private bool editMode = false;
        private bool editModeDetermined = false;

        /// <summary>
        /// Edit mode is on whenever an "edit" parameter is present, whatever its value, and the
        /// result is cached after the first read.
        /// </summary>
        private bool EditMode
        {
            get
            {
                if (!editModeDetermined)
                {
                    if (Request.QueryString["edit"] != null)
                    {
                        editMode = true;
                    }
                    else
                    {
                        editMode = false;
                    }
                    editModeDetermined = true;
                }
                return editMode;
            }
        }

        private CustomReportRequest workingReportRequest = null;
        private CustomReportRequest WorkingReportRequest
        {
            get
            {
                if(workingReportRequest == null)
                {
                    string rrGuid = Request.QueryString["id"] ?? "";
                    // Single throws if no item, or more than one item, of the working report has
                    // this guid, so edit mode requires a valid id parameter.
                    workingReportRequest = WorkingCustomReport.reportItems.Single(r => r.guid == rrGuid);
                }
                return workingReportRequest;
            }
        }

        private CustomReport workingCustomReport = null;
        private CustomReport WorkingCustomReport
        {
            get
            {
                if(workingCustomReport == null)
                {
                    // Loads the report named by the guid query parameter once per request; every
                    // later property and method reads this cached instance.
                    workingCustomReport = GetCustomReport(Request.QueryString["guid"]);
                }
                return workingCustomReport;
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Override onInit.  Initialize events.
        /// </summary>
        /// <param name="e">Extra data</param>
        protected override void OnInit(EventArgs e)
        {
            lstReports.SelectedIndexChanged += new EventHandler(lstReports_SelectedIndexChanged);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnSave.Click += new EventHandler(btnSave_Click);
            Load += new EventHandler(Page_Load);
            base.OnInit(e);
        }
        #endregion

        #region Page Events

        /// <summary>
        /// Page Load.
        /// </summary>
        /// <param name="sender">Object firing event.</param>
        /// <param name="e">Extra data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Setup runs only on the first request; on postbacks the controls keep their items and
            // selections from view state.
            if (!IsPostBack)
            {
                if (UpdateLeft)
                {
                    // Asks the parent frame to reload its section menu once the page is shown.
                    System.Web.UI.ScriptManager.RegisterStartupScript(Page, GetType(), "ReloadMenu", "parent.UpdateSection('reload');", true);
                }
                Initialize();
            }
        }

        /// <summary>
        /// Initializes the values
        /// </summary>
        private void Initialize()
        {
            // Lists must be filled before SetListValue below can select the stored report in them.
            FillLists();

            #region Get user values

            if (EditMode)
            {
                string reportId = WorkingReportRequest.reportId;
                if (WorkingReportRequest.reportType.ToLowerInvariant() == "favorite")
                {
                    // For reports with the same name but different types, the select list uses the following arrangement:
                    // fav=FavoriteReportGuid, reportId
                    reportId = "fav=" + WorkingReportRequest.favoriteReportGuid;
                }
                SetListValue(lstReports, reportId);
            }

            #endregion Get user values

            // When the report locks its filter set, the row is hidden and saving falls back to the
            // report's default filter set.
            if(WorkingCustomReport.lockFilterSet)
            {
                trFilterSet.Visible = false;
            }

            // UpdateSelection must run before SetFieldValues, because it rebuilds the sort and
            // chart lists that SetFieldValues then selects values in.
            UpdateSelection();

            if (EditMode)
            {
                // Runs last so the stored name replaces any title UpdateSelection put into the
                // name box.
                SetFieldValues();
            }

        }

        #endregion

        #region Methods for getting things set up

        #region FillLists

        /// <summary>
        /// Fills filter lists, etc.
        /// </summary>
        private void FillLists()
        {
            FillReportsList();
            FillRowOptionsList();
            FillDateRangeList();
            FillFilterSetList();
        }

        /// <summary>
        /// Fills report list.
        /// </summary>
        private void FillReportsList()
        {
            // When the user has favorites, the list gets a "--FavoriteReports" header at index 0,
            // then one "fav=" entry per favorite, then "--blank" and "--Reports" separators before
            // the standard reports. With two favorites, the standard reports start at index 5.
            FavoriteReportRequest[] favReportRequests = CurrentUser.FavoriteReports.ToArray();

            if (favReportRequests.Length > 0)
            {
                lstReports.Items.Add(new System.Web.UI.WebControls.ListItem(string.Format("{0}", PageString("FavoriteReports")), "--FavoriteReports"));

                foreach (FavoriteReportRequest frr in favReportRequests)
                {
                    // For reports with the same name as favorite reports, the select list uses the following arrangement:
                    // fav=FavoriteReportGuid, reportId
                    lstReports.Items.Add(new System.Web.UI.WebControls.ListItem(frr.friendlyName, string.Format("fav={0}", frr.guid)));
                }

                lstReports.Items.Add(new System.Web.UI.WebControls.ListItem("", "--blank"));
                lstReports.Items.Add(new System.Web.UI.WebControls.ListItem(string.Format("{0}", GlobalString("@Reports")), "--Reports"));

                // Index 1 is the first favorite, so the header entry is never the initial
                // selection.
                lstReports.SelectedIndex = 1;
            }


            // Use the ReportMenuFile instead, in case v3 reports have been added, etc.
            foreach (ReportMenuSection reportSection in Global.ReportMenuFile.ReportSections)
            {
                foreach (ReportMenuFileItem rmfi in reportSection.reportItems)
                {
                    // Standard reports use their plain reportId as the value, which is what
                    // SetReportItem and SetSortByList look up.
                    lstReports.Items.Add(new System.Web.UI.WebControls.ListItem(rmfi.name, rmfi.reportId));
                }
            }

        }

        /// <summary>
        /// Fills date range list
        /// </summary>
        private void FillDateRangeList()
        {
            lstDateRange.Items.Clear();
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Today"), ReportRequestDateRangeOption.Today.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Yesterday"), ReportRequestDateRangeOption.Yesterday.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Last7Days"), ReportRequestDateRangeOption.Last7Days.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Last30Days"), ReportRequestDateRangeOption.Last30Days.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_WeekToDate"), ReportRequestDateRangeOption.WeekToDate.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_MonthToDate"), ReportRequestDateRangeOption.MonthToDate.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_QuarterToDate"), ReportRequestDateRangeOption.QuarterToDate.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_YearToDate"), ReportRequestDateRangeOption.YearToDate.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastWeek"), ReportRequestDateRangeOption.LastWeek.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastMonth"), ReportRequestDateRangeOption.LastMonth.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastQuarter"), ReportRequestDateRangeOption.LastQuarter.ToString()));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastYear"), ReportRequestDateRangeOption.LastYear.ToString()));

            // Last 7 days is preselected; in edit mode SetFieldValues later replaces it with the
            // stored range.
            SetListValue(lstDateRange, ReportRequestDateRangeOption.Last7Days.ToString());
        }

        /// <summary>
        /// Fills filter set list
        /// </summary>
        private void FillFilterSetList()
        {
            // With a locked filter set the list stays empty, and SetReportRequestValues ignores
            // it.
            if(WorkingCustomReport.lockFilterSet)
            {
                return;
            }
            lstFilterSet.Items.Clear();

            // The None entry is added first, so it is the selection unless a stored filter set is
            // applied later.
            lstFilterSet.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@None"), "32A21FBCC3ED4d24A2E81ABB427296FC"));
            foreach (FilterSet fs in CurrentUser.filterSets)
            {
                lstFilterSet.Items.Add(new System.Web.UI.WebControls.ListItem(fs.name, fs.guid));
            }
        }

        /// <summary>
        /// Fills rows options list
        /// </summary>
        private void FillRowOptionsList()
        {
            // Each comma-separated setting becomes one row option. For "10,25,0" the entries read
            // 10, 25 and All, with values "10", "25" and "0". A non-numeric entry makes
            // Convert.ToInt32 throw.
            string[] opts = AppConfigFile.Settings.RowOptionsList.Split(',');
            System.Web.UI.WebControls.ListItem li;
            foreach (string opt in opts)
            {
                li = new System.Web.UI.WebControls.ListItem();
                if (Convert.ToInt32(opt) == 0)
                    li.Text = GlobalString("@All");
                else
                    li.Text = opt;

                // The value is rebuilt from the parsed integer, so it has the same form as
                // rowCount.ToString() used by SetFieldValues.
                li.Value = Convert.ToInt32(opt).ToString();
                lstRows.Items.Add(li);
            }
        }

        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Report selection change event.
        /// </summary>
        /// <param name="sender">Object firing event</param>
        /// <param name="e">Extra information</param>
        private void lstReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            string reportId = lstReports.SelectedValue;
            // Header and separator entries start with "--" and jump to the next real entry.
            // "--FavoriteReports" moves by one to the first favorite, "--Reports" moves by one to
            // the first report, and "--blank" moves by two past the "--Reports" header.
            if (reportId.StartsWith("--"))
                lstReports.SelectedIndex += (reportId == "--blank" ? 2 : 1);

            UpdateSelection();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A blank name stops the save, and CheckInput sets the error text shown to the
                // user.
                if (!CheckInput())
                {
                    return;
                }

                Save();
                // Returns to the custom report the item belongs to, using the same guid the page
                // was opened with.
                Response.Redirect(string.Format("frmCustomReport.aspx?guid={0}", WorkingCustomReport.guid));
            }
            catch (Exception ex)
            {
                // Any exception during saving is shown as error text, and the page stays open.
                ErrorText = ex.Message;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(string.Format("frmCustomReport.aspx?guid={0}", WorkingCustomReport.guid));
        }
        #endregion

        #region Methods for updating the UI
        #region Save


        /// <summary>
        /// Performs actual save.
        /// </summary>
        private void Save()
        {
            if (EditMode)
            {
                // In edit mode the cached request object, which is already in the report's list,
                // is changed in place.
                SetReportRequestValues(WorkingReportRequest);
            }
            else
            {
                CustomReportRequest rr = new CustomReportRequest();
                // New items get a 32-character hex id: a new Guid with its dashes removed.
                rr.guid = Guid.NewGuid().ToString().Replace("-", "");
                SetReportRequestValues(rr);
                AddNewReportRequest(rr);
            }

            // Both branches change the report held by the current user, so one user save persists
            // the change.
            CurrentUser.Save();
        }

        private void SetReportRequestValues(CustomReportRequest rr)
        {
            string reportId = lstReports.SelectedValue;
            // Favorites carry the "fav=" prefix added in FillReportsList; the remaining text after
            // four characters is the favorite's guid.
            bool isFav = reportId.StartsWith("fav=");
            rr.friendlyName = txtName.Text.Trim();

            if (isFav)
            {
                rr.favoriteReportGuid = reportId.Substring(4);
                rr.reportType = "Favorite";
                // A favorite item stores only its name, guid and type; its other fields are left
                // as they were.
                return;
            }
            rr.reportId = lstReports.SelectedValue;
            rr.reportType = "ReportItem";
            // Row values are integers by construction in FillRowOptionsList, so int.Parse accepts
            // them.
            rr.rowCount = int.Parse(lstRows.SelectedValue);
            rr.sortBy = lstSortBy.SelectedValue == null ? "" : lstSortBy.SelectedValue;

            rr.chartType = lstChart.SelectedValue == null ? "" : lstChart.SelectedValue;
            rr.chartValue1 = lstValue1.SelectedValue == null ? "" : lstValue1.SelectedValue;
            rr.chartValue2 = lstValue2.SelectedValue == null ? "" : lstValue2.SelectedValue;
            // A locked date range, or no selection, stores the report's default range instead of
            // the list value.
            if (!WorkingCustomReport.lockDateRange && lstDateRange.SelectedValue != null && lstDateRange.SelectedValue.Length > 0)
            {
                // Enum.Parse with ignoreCase accepts the enum names that FillDateRangeList stored
                // as item values.
                rr.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), lstDateRange.SelectedValue, true);
            }
            else
            {
                rr.dateRangeType = WorkingCustomReport.defaultDateRange;
            }
            if (!WorkingCustomReport.lockFilterSet && lstFilterSet.SelectedValue.HasValue())
            {
                rr.filterSetGuid = lstFilterSet.SelectedValue;
            }
            else
            {
                rr.filterSetGuid = WorkingCustomReport.defaultFilterSetGuid;
            }
            // The spider filter is stored only when its row is shown for this report; otherwise
            // the field keeps its previous value.
            if (trSpiderFilter.Visible)
            {
                rr.spiderFilter = lstSpiderFilter.SelectedValue;
            }
        }

        private void AddNewReportRequest(CustomReportRequest rr)
        {
            List<CustomReportRequest> newReportRequestList = new List<CustomReportRequest>();
            // Existing items are renumbered 0..n-1 in their current array order, and the new item
            // gets order n. Orders 0, 5 and 9 become 0, 1 and 2, and the new item gets 3.
            CustomReportRequest[] reportRequests = WorkingCustomReport.reportItems.ToArray();
            int order = 0;
            foreach(CustomReportRequest rreq in reportRequests)
            {
                rreq.order = order++;
                newReportRequestList.Add(rreq);
            }
            rr.order = order; // Set the order of the item
            newReportRequestList.Add(rr); // Add the new item

            // The array is replaced, not appended to, so the report ends up holding the renumbered
            // list.
            WorkingCustomReport.reportItems = newReportRequestList.ToArray();
        }
        #endregion

        /// <summary>
        /// Update the displayed items based on the selection.
        /// </summary>
        private void UpdateSelection()
        {
            // Every option row is hidden first; the chosen branch then shows only the rows that
            // apply.
            ShowHideAll(false);

            string reportId = lstReports.SelectedValue;

            // For reports with the same name but different types, the select list uses the following arrangement:
            // fav=FavoriteReportGuid, reportId
            if(reportId.StartsWith("fav="))
            {
                SetFavoriteReport(reportId.Substring(4));
            }
            else
            {
                SetReportItem(reportId);
            }
        }

        /// <summary>
        /// Sets display fields for a Report
        /// </summary>
        /// <param name="reportId">Report ID</param>
        private void SetReportItem(string reportId)
        {
            // A standard report is edited through the dropdowns, so labels are hidden and inputs
            // shown.
            ShowInputsHideLabels();

            ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
            // Lowercased because the sort list values are lowercased sort strings in
            // SetSortByList.
            string defaultSort = ri.DefaultSort.ToLowerInvariant();

            SetSortByList(reportId, defaultSort);
            // Chart selections are passed empty, so the report's configured defaults are used;
            // SetFieldValues reapplies stored choices in edit mode.
            SetChartLists("ReportItem", reportId, "", "", "");

            // The name is replaced only while it still equals the last value filled in
            // automatically, so a name the user typed survives a change of report. On first load
            // both are empty, so the title is filled in.
            if (txtName.Text == ViewState_FriendlyName)
            {
                // Titles starting with "@" are resource keys and are localized; any other title is
                // used as written.
                txtName.Text = ri.TitleResourceName.StartsWith("@") ? GlobalString(ri.TitleResourceName) : ri.TitleResourceName;
                ViewState_FriendlyName = txtName.Text;
            }

            bool spiderFilter = ShowSpiderFilter(reportId);
            if (spiderFilter)
            {
                trSpiderFilter.Visible = true;
                FillSpiderFilter();
            }
            else
            {
                trSpiderFilter.Visible = false;
            }

            // Hides the chart-type row when neither value list is shown.
            if (!lstValue1.Visible && !lstValue2.Visible)
                trChart.Visible = false;

            // Undoes the blanket hide from ShowHideAll for the date range, unless the report locks
            // it.
            trDateRange.Visible = !WorkingCustomReport.lockDateRange;

        }

        private void SetFavoriteReport(string guid)
        {
            FavoriteReportRequest frr = GetFavoriteReport(guid);
            // An unknown favorite guid leaves every option row hidden and shows nothing.
            if(frr == null)
            {
                return;
            }
            SetFavoriteReport(frr);
        }

        /// <summary>
        /// Sets display fields for a favorite report
        /// </summary>
        /// <param name="favoriteReport">Favorite report info</param>
        private void SetFavoriteReport(FavoriteReportRequest favoriteReport)
        {
            SetFavoriteLabels(favoriteReport);
        }

        /// <summary>
        /// Shows a favorite's stored values as labels; a favorite item keeps only its name and
        /// guid, so its other values are not edited here.
        /// </summary>
        /// <param name="favoriteReport">Favorite report info</param>
        private void SetFavoriteLabels(FavoriteReportRequest favoriteReport)
        {
            // Rows are shown all at once, then the inputs are swapped for labels holding the
            // favorite's stored settings.
            ShowHideAll(true);
            ShowLabelsHideInputs();
            // A row count of 0 means all rows, the same rule the row options list uses.
            lblRows.Text = favoriteReport.rowCount == 0 ? GlobalString("@All") : favoriteReport.rowCount.ToString();
            lblSortBy.Text = favoriteReport.sortBy;
            lblDateRange.Text = GetDateRangeFriendlyName(favoriteReport.dateRangeType);
            lblChart.Text = favoriteReport.chartType;
            lblValue1.Text = favoriteReport.chartValue1;
            lblValue2.Text = favoriteReport.chartValue2;
            FilterSet filterSet = GetFilterSet(favoriteReport.filterSetGuid);
            // A guid that matches no filter set is shown as None.
            lblFilterSet.Text = filterSet == null ? GlobalString("@None") : filterSet.name;
            lblSpiderFilter.Text = favoriteReport.spiderFilter.HasValue() ? favoriteReport.spiderFilter : GlobalString("@AllSpiders");
            trSpiderFilter.Visible = ShowSpiderFilter(favoriteReport.reportId);
            // Uses the same rule as SetReportItem: the favorite's name fills the box only if the
            // user has not typed over the automatic name.
            if (txtName.Text == ViewState_FriendlyName)
            {
                txtName.Text = favoriteReport.friendlyName;
                ViewState_FriendlyName = txtName.Text;
            }
        }

        /// <summary>
        /// Puts the stored values of the item being edited into the inputs, once UpdateSelection
        /// has filled the lists for its report.
        /// </summary>
        private void SetFieldValues()
        {
            CustomReportRequest rr = WorkingReportRequest;
            txtName.Text = rr.friendlyName;
            // Stores the name as the automatic value too, so a later report change in this session
            // may replace it.
            ViewState_FriendlyName = rr.friendlyName;
            // Favorites have no editable options, so only the name is restored.
            if (rr.reportType.ToLowerInvariant() == "favorite")
            {
                return;
            }
            SetListValue(lstRows, rr.rowCount.ToString());
            SetListValue(lstSortBy, rr.sortBy);
            SetListValue(lstDateRange, rr.dateRangeType.ToString());
            SetListValue(lstFilterSet, rr.filterSetGuid);
            // Rebuilds the chart lists with the stored chart type and values selected, replacing
            // the report defaults chosen by UpdateSelection.
            SetChartLists(rr.reportType, rr.reportId, rr.chartType, rr.chartValue1, rr.chartValue2);
        }

        /// <summary>
        /// Sets display of rows with top rows
        /// </summary>
        /// <param name="visible">True=Visible; False=Hidden</param>
        private void ShowHideAll(bool visible)
        {
            trDateRange.Visible = visible;
            trSortBy.Visible = visible;
            trChart.Visible = visible;
            trValue1.Visible = visible;
            trValue2.Visible = visible;
            trSpiderFilter.Visible = visible;
        }

        /// <summary>
        /// Sets visibility of top rows to display labels only
        /// </summary>
        private void ShowLabelsHideInputs()
        {
            SetLabelVisibility(true);
            SetInputVisibility(false);
        }

        /// <summary>
        /// Sets visibility of top rows to display inputs only
        /// </summary>
        private void ShowInputsHideLabels()
        {
            SetLabelVisibility(false);
            SetInputVisibility(true);
        }

        /// <summary>
        /// Sets visibility of top rows to display labels only
        /// </summary>
        private void SetLabelVisibility(bool visible)
        {
            lblRows.Visible = visible;
            lblSortBy.Visible = visible;
            lblDateRange.Visible = visible;
            lblChart.Visible = visible;
            lblValue1.Visible = visible;
            lblValue2.Visible = visible;
            lblFilterSet.Visible = visible;
        }

        /// <summary>
        /// Sets visibility of top rows to display inputs only
        /// </summary>
        private void SetInputVisibility(bool visible)
        {
            lstRows.Visible = visible;
            lstDateRange.Visible = visible;
            lstSortBy.Visible = visible;
            lstChart.Visible = visible;
            lstValue1.Visible = visible;
            lstValue2.Visible = visible;
            lstFilterSet.Visible = visible;
        }

        #region Filters

        private void FillSpiderFilter()
        {
            // Spiders
            if (lstSpiderFilter.Items.Count == 0)
            {
                lstSpiderFilter.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@AllSpiders"), ""));

                string spiderName;
                foreach (string spider in SpidersList.Spiders)
                {
                    // Display text is capped at 28 characters: longer names keep their first 25
                    // characters plus "...". The item value keeps the full name so the saved
                    // filter is exact.
                    spiderName = spider.Length > 28 ? spider.Substring(0, 25) + "..." : spider;
                    lstSpiderFilter.Items.Add(new System.Web.UI.WebControls.ListItem(spiderName, spider));
                }

            }

            // In edit mode the stored spider filter is reselected on every report change;
            // otherwise the first entry, all spiders with an empty value, is chosen.
            if (EditMode)
            {
                SetListValue(lstSpiderFilter, WorkingReportRequest.spiderFilter);
            }
            else
            {
                lstSpiderFilter.SelectedIndex = 0;
            }
        }

        #endregion

        private void SetChartLists(string reportType, string reportId, string selectedChartType, string selectedValue1, string selectedValue2)
        {
            #region show chart

            // With charts turned off for the user, the chart rows are hidden and the lists are
            // left as they are. An empty dropdown's SelectedValue is an empty string, so nothing
            // is stored for the chart when saving.
            if (!CurrentUser.ShowCharts)
            {
                trChart.Visible = false;
                trValue1.Visible = false;
                trValue2.Visible = false;
                return;
            }

            #endregion

            lstChart.Items.Clear();
            lstValue1.Items.Clear();
            lstValue2.Items.Clear();

            string chartRenderEngine = "";

            // A None entry with an empty value comes first in both value lists, so the visibility
            // checks below count items beyond this one.
            lstValue1.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@None"), ""));
            lstValue2.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@None"), ""));

            switch (reportType)
            {
                case "ReportItem":
                {
                    ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
                    chartRenderEngine = ri.ChartRenderEngine;
                    // Chart types are offered only for the DEFAULT render engine; other engines
                    // leave the chart list empty.
                    if (ri.ChartRenderEngine == "DEFAULT")
                    {
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_Bar3D"), "BAR3D"));
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_BarFlat"), "BAR"));
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_Line3D"), "LINE3D"));
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_LineFlat"), "LINE"));
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_Pie3D"), "PIE3D"));
                        lstChart.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@ChartType_PieFlat"), "PIE"));

                        // Preselects the report's configured chart type; a non-empty
                        // selectedChartType applied further down is meant to override it.
                        if (ri.ChartRenderInfo != "")
                        {
                            SetListValue(lstChart, ri.ChartRenderInfo);
                        }

                    }

                    // With no stored values, the first two configured Y columns become the
                    // defaults. "Hits, Visits" gives "hits" and "visits", lowercased to match the
                    // item values built below.
                    if (selectedValue1.Length == 0 && selectedValue2.Length == 0)
                    {
                        string[] cols = ri.ChartYColumns.Split(',');
                        if (cols.Length >= 1)
                            selectedValue1 = cols[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (cols.Length >= 2)
                            selectedValue2 = cols[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    }

                    foreach (TableColumn tc in ri.TableColumns)
                    {
                        // Only columns marked as chartable appear, each as a localized header with
                        // line breaks turned into spaces.
                        if (tc.CanChart)
                        {
                            string headerText = "";
                            if (tc.HeaderResourceID != "")
                                headerText = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.HeaderResourceID);
                            else
                                headerText = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.ColumnID);

                            lstValue1.Items.Add(new System.Web.UI.WebControls.ListItem(headerText.Replace("<br>", " "), tc.ColumnID.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
                            lstValue2.Items.Add(new System.Web.UI.WebControls.ListItem(headerText.Replace("<br>", " "), tc.ColumnID.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }

                    SetListValue(lstChart, selectedChartType);
                    SetListValue(lstValue1, selectedValue1);
                    SetListValue(lstValue2, selectedValue2);
                    break;
                }
            }

            switch (reportId.Trim().ToLowerInvariant())
            {
                // These two reports never show the chart rows, whatever their configuration.
                case "pages_notindexed":
                case "pages_indexed_nothitbypeople":
                    trChart.Visible = false;
                    trValue1.Visible = false;
                    trValue2.Visible = false;
                    break;
                default:
                    // Chart type needs more than one chart type and at least one chartable column.
                    // Value 1 needs at least one column. Value 2 needs at least two columns beyond
                    // None and the DEFAULT engine.
                    trChart.Visible = (lstChart.Items.Count > 1 && lstValue1.Items.Count > 1);
                    trValue1.Visible = (lstValue1.Items.Count > 1);
                    trValue2.Visible = (lstValue2.Items.Count > 2 && chartRenderEngine == "DEFAULT");
                    break;
            }
        }

        /// <summary>
        /// Set the values of the "SortBy" list box based on the report type
        /// </summary>
        /// <param name="reportId">Report Id</param>
        /// <param name="selectedValue">Value</param>
        private void SetSortByList(string reportId, string selectedValue)
        {
            // Standard reports are the only type this page builds a sort list for.
            SetSortByList("ReportItem", reportId, selectedValue);
        }

        /// <summary>
        /// Set the values of the "SortBy" list box based on the report type
        /// </summary>
        /// <param name="reportType">Type of report </param>
        /// <param name="reportId">Report ID or favorite report guid</param>
        /// <param name="selectedValue">Value</param>
        private void SetSortByList(string reportType, string reportId, string selectedValue)
        {
            lstSortBy.Items.Clear();

            switch (reportType)
            {
                case "ReportItem":
                {
                    ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
                    foreach (TableColumn tc in ri.TableColumns)
                    {
                        // Only columns with a sort string can be sorted on; the item value is that
                        // string lowercased.
                        if (tc.SortString != null && tc.SortString != "")
                        {
                            string headerText = "";
                            if (tc.HeaderResourceID != "")
                                headerText = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.HeaderResourceID);
                            else
                                headerText = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.ColumnID);

                            lstSortBy.Items.Add(new System.Web.UI.WebControls.ListItem(headerText.Replace("<br>", " "), tc.SortString.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }
                    break;
                }
            }

            // The row is shown only when at least one sortable column exists; the given value is
            // then selected.
            if (lstSortBy.Items.Count > 0)
            {
                trSortBy.Visible = true;
                SetListValue(lstSortBy, selectedValue);
            }
            else
            {
                trSortBy.Visible = false;
            }
        }
        #endregion

        #region Methods for retrieving a value from the UI

        /// <summary>
        /// Checks input and possibly adds error text
        /// </summary>
        private bool CheckInput()
        {
            // A name made only of whitespace counts as empty.
            if (txtName.Text.Trim().Length == 0)
            {
                ErrorText = GlobalString("@Error_Custom_EmptyName");
                return false;
            }
            return true;
        }
        #endregion
        
        #region Methods for getting text values

        /// <summary>
        /// Returns report title
        /// </summary>
        /// <param name="reportId">Report Id</param>
        /// <returns>Report Title</returns>
        private string GetReportTitle(string reportId)
        {
            // Falls back to the raw report id when the report config has no item for it.
            string title = reportId;
            ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
            if (ri != null)
                title = ri.TitleResourceName.StartsWith("@") ? GlobalString(ri.TitleResourceName) : ri.TitleResourceName;
            return title;
        }

        /// <summary>
        /// Returns date range friendly name
        /// </summary>
        /// <param name="dateRangeOption">Date range option</param>
        /// <returns>Friendly name</returns>
        private string GetDateRangeFriendlyName(ReportRequestDateRangeOption dateRangeOption)
        {
            // Builds the same resource key used in FillDateRangeList. Last7Days becomes
            // "@DateRange_Last7Days".
            return GlobalString("@DateRange_" + dateRangeOption.ToString());
        }
        #endregion Methods for getting text values
    }
}
