/*
 * Lists the signed-in user's scheduled email reports in a sortable, paged grid and deletes the
 * ones that are checked. The sort string and the page index are kept in session state, so they
 * survive postbacks and later visits. The sort and regenerate events update them and then call
 * GenerateGrid. GenerateGrid drops reports whose standard or custom definition can't be found,
 * sorts the rest, turns each into a row of display text plus an edit link, rebuilds the grid
 * columns and binds the rows through the pager. Deleting changes the user's saved configuration
 * and then redraws the grid.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using SmarterStats.Config; 
using SmarterStats.Config.V3; 
using SSWeb.HelperClasses; 
using SSWeb.HelperClasses.Licensing;
using EvbeDex.HyperControls; 
using EvbeDex.Web.Controls;


namespace SSWeb.Client
{
	public partial class frmEmailReports : HelperClasses.CustomPage
	{
        /// <summary>
        /// Current grid sort as "column direction", for example "freq desc", or "report asc" when
        /// the session holds none. SetupHyperGrid passes it to the grid, and
        /// GetScheduledReportsSorted parses it.
        /// </summary>
        public string SortString
        {
            get { return this.Session["ServerSortString"] as string ?? "report asc"; }
            set { this.Session["ServerSortString"] = value; }
        }

        /// <summary>
        /// Grid page to reopen on first load, or 0 when the session holds none. It is written only
        /// when the grid asks to regenerate.
        /// </summary>
        private int SavedPageNum
        {
            get { return (this.Session["LastServerSavedPageNum"] == null) ? 0 : (int)this.Session["LastServerSavedPageNum"]; }
            set { this.Session["LastServerSavedPageNum"] = value; }
        }
		
		
		#region Web Form Designer generated code

		/// <summary>
		/// Wires the grid, button and load handlers before the base page initializes.
		/// </summary>
		protected override void OnInit( EventArgs e )
		{
            HyperGrid1.SortChanged += new EvbeDex.HyperControls.HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);
            HyperGrid1.RegenerateGrid += new EvbeDex.HyperControls.HyperGrid.RegenerateGridEventHandler(HyperGrid1_RegenerateGrid);
            this.btnAdd.Click += new System.EventHandler(this.AddButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);

            base.OnInit(e);
		}
		
		#endregion

		#region Page and Control Events

		private void Page_Load(object sender, EventArgs e)
		{
            // The context menu offers edit and delete on grid rows and is built on every request,
            // postback or not.
            HyperContextMenu1.CreateMenu(HyperGrid1, null, new object[] { btnEdit, btnDelete });
            ShowGridFooter = true;

            if (!IsPostBack)
            {
                // Without enterprise functionality, the page is open only when the license has
                // exactly one site; any other count redirects to the welcome page.
                if (Licensing.Functionality != FunctionalityKeyType.Enterprise && Licensing.ProductLicense.SiteLicenses != 1)
                    Response.Redirect("frmCustomerWelcome.aspx");

                // Restores the last saved page before the first bind.
                HyperPager1.CurrentPageIndex = this.SavedPageNum;
                GenerateGrid();
            }
		}

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            // CheckedRows holds values from the checkbox column, which is bound to the report
            // GUID.
            foreach (string s in HyperGrid1.CheckedRows)
            {
                string guid = s;
                if (guid != null && guid != "")
                {
                    // The user config is loaded again for each checked GUID, so each removal is
                    // saved before the next GUID is looked up. Only the first report with a
                    // matching GUID is removed.
                    ConfigUser user = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, Authentication.ActiveAccount.Username, Authentication.IsImpersonating);

                    ConfigScheduledReport removeReport = null;
                    foreach (ConfigScheduledReport r in user.ScheduledReports)
                    {
                        if (r.GUID == guid)
                        {
                            removeReport = r;
                            break;
                        }
                    }

                    if (removeReport != null)
                    {
                        user.ScheduledReports.Remove(removeReport);
                        user.Save();
                    }
                }
            }

            // Redraws the grid so the removed reports disappear from it.
            GenerateGrid();
        }

        private void AddButton_Click(object sender, System.EventArgs e)
        {
            Response.Redirect("frmEmailReport.aspx");
        }

		#endregion 

        private void HyperGrid1_RegenerateGrid(object sender, System.EventArgs args)
        {
            // Saves the pager's page so a later first load returns to it.
            this.SavedPageNum = HyperPager1.CurrentPageIndex;
            GenerateGrid();
        }

        private void HyperGrid1_SortChanged(object sender, EvbeDex.HyperControls.HyperGrid.SortChangedEventArgs args)
        {
            this.SortString = args.SortString;
            GenerateGrid();
        }

        private void GenerateGrid()
        {
            ConfigSettings s = SmarterStats.Config.AppConfigFile.Settings;
            // A setting of 0 means 20 rows per page.
            int rowsPerPage = s.RowsPerPage == 0 ? 20 : s.RowsPerPage;

            ConfigScheduledReport[] reports = GetScheduledReports(); 
            reports = GetScheduledReportsSorted(reports);

            // Row field names match the column keys set in SetupHyperGrid and the sort column
            // names. The id field feeds the checkbox column and editURL feeds the double-click
            // link.
            var rows = from r in reports
                       select new { id = r.GUID, report = GetReportName(r), freq = GetFrequencyText(r.Frequency), emailto = r.ToAddress, editURL = string.Format("frmEmailReport.aspx?edit={0}", r.GUID) };

            // Columns are cleared and rebuilt on every bind.
            SetupHyperGrid();
            HyperGridHelper.DataBindToLinq(HyperGrid1, HyperPager1, rowsPerPage, rows);
        }

        private ConfigScheduledReport[] GetScheduledReports()
        {
            // Keeps only the reports whose definition still resolves, so reports pointing at
            // missing definitions are not listed.
            List<ConfigScheduledReport> list = new List<ConfigScheduledReport>(); 
            foreach (ConfigScheduledReport r in CurrentUser.ScheduledReports)
            {
                StandardReport stdReport = null;
                CustomReport customReport = null;

                // Any type other than "standard" is looked up as a custom report.
                if (r.ReportType == "standard") 
                    stdReport = Global.ReportConfig.GetStandardReport(r.ReportID); 
                else 
                    customReport = GetCustomReport(r.ReportID);

                if (stdReport != null || customReport != null)
                    list.Add(r);
            }

            return list.ToArray();
        }

        private ConfigScheduledReport[] GetScheduledReportsSorted(ConfigScheduledReport[] scheduledReports)
        {
            // With "emailto desc" the column is "emailto" and the order is descending. A lone
            // column name, or any second word other than "desc", sorts ascending. A double space
            // splits into three parts, so it also sorts ascending.
            string[] sortParts = this.SortString.Trim().ToLowerInvariant().Split(' ');
            string column = sortParts[0];
            bool asc = sortParts.Length != 2 || sortParts[1] != "desc";

            switch (column)
            {
                case "report":
                    if (asc)
                        return (from r in scheduledReports
                                orderby GetReportName(r)
                                select r).ToArray();
                    return (from r in scheduledReports
                            orderby GetReportName(r) descending
                            select r).ToArray();

                case "freq":
                    if (asc)
                        return (from r in scheduledReports
                                orderby GetFrequencyText(r.Frequency)
                                select r).ToArray();
                    return (from r in scheduledReports
                            orderby GetFrequencyText(r.Frequency) descending
                            select r).ToArray();

                case "emailto":
                    if (asc)
                        return (from r in scheduledReports
                                orderby r.ToAddress
                                select r).ToArray();
                    return (from r in scheduledReports
                            orderby r.ToAddress descending
                            select r).ToArray();
            }

            // An unrecognized column sorts by report name, ascending.
            return (from r in scheduledReports
                    orderby GetReportName(r)
                    select r).ToArray();
        }

        /// <summary>
        /// Returns the localized title for a standard report or the stored name for a custom one.
        /// It falls back to the raw ReportID when the type is neither or the definition is missing.
        /// </summary>
        private string GetReportName(ConfigScheduledReport report)
        {
            switch (report.ReportType)
            {
                case "standard":
                    StandardReport standardReport = Global.ReportConfig.GetStandardReport(report.ReportID);
                    if (standardReport != null)
                        return this.GlobalString(standardReport.TitleResourceName);
                    break;

                case "custom":
                    CustomReport customReport = this.GetCustomReport(report.ReportID);
                    if (customReport != null)
                        return customReport.name;
                    break;
            }

            return report.ReportID;
        }

        /// <summary>
        /// Maps the day counts 1, 7 and 30 to localized text; any other value shows as daily.
        /// </summary>
        private string GetFrequencyText(int frequency)
        {
            switch (frequency)
            {
                case 1:
                    return GlobalString("@Daily");
                case 7:
                    return GlobalString("@Weekly");
                case 30:
                    return GlobalString("@Monthly");
                default:
                    return GlobalString("@Daily");
            }
        }

        private void SetupHyperGrid()
        {
            // The sort arrows and the current sort are set again on each rebuild, so the headers
            // match the order GenerateGrid used.
            HyperGrid1.SortDownImg = this.SkinImages + "Misc/down.gif";
            HyperGrid1.SortUpImg = this.SkinImages + "Misc/up.gif";
            HyperGrid1.SortString = this.SortString;

            HyperGrid1.Columns.Clear();
            HyperGrid1.Columns.Add(new HGCheckBoxColumn("id"));

            HGNumberColumn reportCol = new HGNumberColumn("report", this.PageString("ReportName"));
            // Sort strings given to a column come back through SortChanged into SortString. Each
            // must begin with a column name that GetScheduledReportsSorted recognizes, or the list
            // falls back to report-name order.
            reportCol.EnableSorting("report asc", "report desc", "report desc");
            reportCol.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            HyperGrid1.AddColumn(reportCol);

            HGNumberColumn freqCol = new HGNumberColumn("freq", this.GlobalString("@Frequency"));
            freqCol.EnableSorting("freq asc", "freq desc", "freq desc");
            freqCol.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            HyperGrid1.AddColumn(freqCol);

            HGNumberColumn emailtoCol = new HGNumberColumn("emailto", this.PageString("Recipient"));
            emailtoCol.EnableSorting("emailto asc", "emailto desc", "emailto desc");
            emailtoCol.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            HyperGrid1.AddColumn(emailtoCol);

            HGUrlColumn urlColumn = new HGUrlColumn("editURL");
            HyperGrid1.Columns.Add(urlColumn);
            // Double-clicking a row follows its editURL, and the Delete key runs the same command
            // as the delete button.
            HyperGrid1.DoubleClickUrlColumn = urlColumn;
            HyperGrid1.DeleteKeyCallback = btnDelete.GetJavascriptCommand();
        }
    }
}
