/*
 * Code-behind for a page that creates or edits one of the current user's custom reports and lists
 * the report items inside it. A "guid" query-string value turns on edit mode and, through
 * WorkingCustomReport, picks the report whose name, date range, filter set and lock flags fill the
 * form and receive saved changes. The buttons save these fields, delete checked items, or redirect
 * to the item editor or report viewer, and each change is persisted with CurrentUser.Save().
 * GenerateGrid rebuilds the item grid from the report's reportItems array on first load in edit
 * mode and after handlers that stay on the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SmarterStats.Config;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using Telerik.WebControls;
using SSWeb.HelperClasses;

namespace SSWeb.Client
{
    public class frmCustomReport : SSWeb.HelperClasses.CustomPage
    {
        #region Web Controls
        protected ButtonBarIcon btnSave;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnAdd;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnEdit;
        protected EvbeDex.Web.Controls.ButtonBarDeleteIcon btnDelete;
        protected RadTabStrip TabStrip;
        protected Tab tabEditCustomReport;
        protected Tab tabEditReportItems;
        protected UpdatePanel updatePnl;
        protected RadMultiPage MP1;
        protected PageView PV1;
        protected EvbeDex.Web.Controls.GlobalizedLabel NameLabel;
        protected TextBox txtName;
        protected EvbeDex.Web.Controls.GlobalizedLabel DateRangeLabel;
        protected DropDownList lstDateRange;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected DropDownList lstFilterSet;
        protected CheckBox chkLockDateRange;
        protected CheckBox chkLockFilterSet;
        protected PageView PV2;
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;
        protected UpdatePanel UpdatePanel1;
        protected EvbeDex.HyperControls.HyperGrid HyperGrid1;
        #endregion 

        #region Constructors

        #endregion
        #region Variables
        /// <summary>
        /// Holds the mode worked out by IsEditMode; SaveCustomReport also sets it to true once a
        /// new report exists.
        /// </summary>
        private bool _editMode = false;
        /// <summary>
        /// Set by the first IsEditMode read so the query string is checked only once per request.
        /// </summary>
        private bool modeDetermined = false;
        private SmarterStats.Config.CustomReport _workingCustomReport;
        

        #endregion
        #region Properties
        /// <summary>
        /// Edit mode means the query string carries a "guid", whatever its value. SaveCustomReport
        /// reads this before setting _editMode, so the later assignment is never overwritten by a
        /// first-time evaluation.
        /// </summary>
        private bool IsEditMode
        {
            get
            {
                if (!modeDetermined)
                {
                    if (Request.QueryString["guid"] == null)
                    {
                        _editMode = false;
                    }
                    else
                    {
                        _editMode = true;
                    }
                    modeDetermined = true;
                }
                return _editMode;
            }

        }

        /// <summary>
        /// Looks the report up lazily by the query-string guid. Only a found report is cached, so a
        /// null result is searched again on every read until SaveCustomReport assigns a new report.
        /// </summary>
        private SmarterStats.Config.CustomReport WorkingCustomReport
        {
            get
            {
                if (_workingCustomReport == null)
                {
                    _workingCustomReport = GetCustomReport(Request.QueryString["guid"]);
                }
                return _workingCustomReport;

            }
        }
        #endregion
        #region Event Overrides
        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so they are in place before the page's load
            // and postback events fire.
            this.Load += new System.EventHandler(this.Page_Load);
            this.btnAdd.Click += new EventHandler(btnAdd_Click);
            this.btnSave.Click += new EventHandler(btnSave_Click);
            this.btnDelete.Click += new EventHandler(btnDelete_Click);
            this.btnEdit.Click +=new EventHandler(btnEdit_Click);
            base.OnInit(e);
        }
        #endregion
        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, so the grid's context menu always offers
            // the Edit and Delete buttons.
            HyperContextMenu1.CreateMenu(this.HyperGrid1, null, new object[] { btnEdit, btnDelete });

            // List items, checkbox captions and stored values are set only on first load;
            // postbacks keep what the user entered.
            if (!Page.IsPostBack)
            {
                RadHelper.Setup(TabStrip, MP1, Page);
                this.FillList();
                chkLockDateRange.Text = PageString("LockDateRange");
                chkLockFilterSet.Text = PageString("LockFilterSet");
                if (IsEditMode)
                {
                    // A guid that matches none of the user's reports opens the page for a new report.
                    if (WorkingCustomReport == null)
                        Response.Redirect("frmCustomReport.aspx");
                    // Loads the saved values after FillList, so they replace the list defaults
                    // that FillList selected.
                    this.SetValues();
                    // Index 1 on both the tab strip and the multipage shows the report items view.
                    TabStrip.SelectedIndex = 1;
                    MP1.SelectedIndex = 1;
                    this.GenerateGrid();
                }
            }
        }
        #endregion
        #region Button Events
        /// <summary>
        /// Copies the working report into the form; the report must be non-null, which Page_Load
        /// ensures before calling this.
        /// </summary>
        private void SetValues()
        {
            txtName.Text = WorkingCustomReport.name;
            
            CustomPage.SetListValue(lstDateRange, WorkingCustomReport.defaultDateRange.ToString());
            
            chkLockDateRange.Checked = WorkingCustomReport.lockDateRange;
            
            chkLockFilterSet.Checked = WorkingCustomReport.lockFilterSet;
            
            CustomPage.SetListValue(lstFilterSet, WorkingCustomReport.defaultFilterSetGuid);

        }

        /// <summary>
        /// Only the first checked row is opened; with nothing checked the handler just shows the
        /// items tab again.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (HyperGrid1.CheckedRows.Count > 0)
            {
                // CheckedRows holds values from the grid's ID column, which GenerateGrid fills
                // with each item's guid.
                string url = string.Format("{0}Client/frmCustomReportItem.aspx?edit=true&id={1}&guid={2}&updateLeft=true", WebPath.VirtualAppPath, this.HyperGrid1.CheckedRows[0], WorkingCustomReport.guid);
                Response.Redirect(url);
            }
            else
            {
                TabStrip.SelectedIndex = 1;
                MP1.SelectedIndex = 1;
                this.GenerateGrid();
            }
        }

        /// <summary>
        /// Each checked guid is removed and saved on its own before the grid is rebuilt once.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.HyperGrid1.CheckedRows.Count; i++)
            {
                DeleteReportItem(this.HyperGrid1.CheckedRows[i]);
            }
            this.GenerateGrid();
        }

        /// <summary>
        /// Rebuilds reportItems without every entry whose guid matches, so duplicates go as well; a
        /// guid that matches nothing leaves the array unchanged but it is still saved.
        /// </summary>
        private void DeleteReportItem(string guid)
        {
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < WorkingCustomReport.reportItems.Length; i++)
            {
                if (WorkingCustomReport.reportItems[i].guid != guid)
                {
                    arrayList.Add(WorkingCustomReport.reportItems[i]);
                }
            }
            WorkingCustomReport.reportItems = (SmarterStats.Config.CustomReportRequest[])arrayList.ToArray(typeof(SmarterStats.Config.CustomReportRequest));
            CurrentUser.Save();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The report is saved first so that a new report has a guid to pass to the item
            // editor.
            if (SaveCustomReport())
            {
                string url = string.Format("{0}Client/frmCustomReportItem.aspx?guid={1}&updateLeft=true", WebPath.VirtualAppPath, WorkingCustomReport.guid);
                Response.Redirect(url);
            }
            else
            {
                // Saving failed, so the page stays and the grid is rebuilt.
                this.GenerateGrid();
            }

        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (SaveCustomReport())
            {
                string url = string.Format("{0}Client/frmViewReports.aspx?ReportType=Custom&refreshmenu=true&ReportId={1}", WebPath.VirtualAppPath, WorkingCustomReport.guid);
                Response.Redirect(url);
            }
            else
            {
                // A new report has no items, so the grid is rebuilt only when editing.
                if (IsEditMode)
                {
                    this.GenerateGrid();
                }
            }

        }
        #endregion 
        #region Custom Functions
        #region Grid
        /// <summary>
        /// Rebuilds the columns and a DataTable of items. With no working report the array stays
        /// empty, so the loop, which reads WorkingCustomReport.guid, never runs.
        /// </summary>
        private void GenerateGrid()
        {
            SetupGrid();
            SmarterStats.Config.CustomReportRequest[] reports = new SmarterStats.Config.CustomReportRequest[0];
            if (WorkingCustomReport != null)
            {
                // Clone gives a shallow copy of the array, so the loop walks its own array while
                // sharing the item objects.
                reports = (SmarterStats.Config.CustomReportRequest[])WorkingCustomReport.reportItems.Clone();
            }

            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("ID");
            table.Columns.Add("Edit");
            table.Columns.Add("ReportName");


            // Index 2 is the Name data column, the third one added by SetupGrid, so this depends
            // on that column order and replaces its ReportItemName header.
            HyperGrid1.Columns[2].HeaderText = GlobalString("@Name");

            foreach (SmarterStats.Config.CustomReportRequest report in reports)
            {
                // skip items whose favorite report no longer exists
                SmarterStats.Config.FavoriteReportRequest fRequest = null;
                // An item linked to a favorite report shows that favorite's name; one with an
                // empty link shows its own friendlyName.
                if (report.favoriteReportGuid.Length > 0)
                {
                    fRequest = this.GetFavoriteReport(report.favoriteReportGuid);
                    if (fRequest == null) { continue; }
                }


                string aGuid = report.guid;
                // Only argument {1} is used, so the cell holds just the chosen friendly name.
                string name = string.Format("{1}",
                                            aGuid,
                                            fRequest == null ? report.friendlyName : fRequest.friendlyName);


                DataRow row = table.NewRow();
                row["Name"] = name;
                row["ID"] = aGuid;
                // The item guid fills both id and PageSrc, and the report guid fills guid.
                row["Edit"] = string.Format("{0}Client/frmCustomReportItem.aspx?edit=true&id={1}&guid={2}&PageSrc={2}", WebPath.VirtualAppPath, report.guid, WorkingCustomReport.guid);
                row["ReportName"] = report.reportId;

                table.Rows.Add(row);

            }
            HyperGrid1.DataSource = table;
            HyperGrid1.DataBind();
        }

        /// <summary>
        /// Columns are cleared and added in a fixed order: edit URL, checkbox, name, report name.
        /// GenerateGrid and the edit and delete buttons rely on this order.
        /// </summary>
        private void SetupGrid()
        {
            ShowGridFooter = true;
            HyperGrid1.Columns.Clear();
            EvbeDex.HyperControls.HGUrlColumn urlColumn = new EvbeDex.HyperControls.HGUrlColumn("Edit");
            HyperGrid1.Columns.Add(urlColumn);
            // Double-clicking a row opens the URL stored in that row's Edit cell.
            HyperGrid1.DoubleClickUrlColumn = urlColumn;
            HyperGrid1.Columns.Add(new EvbeDex.HyperControls.HGCheckBoxColumn("ID"));
            HyperGrid1.Columns.Add(new EvbeDex.HyperControls.HGDataColumn("Name", PageString("ReportItemName")));
            HyperGrid1.Columns.Add(new EvbeDex.HyperControls.HGDataColumn("ReportName", GlobalString("@ReportItem")));
        }
        #endregion

        /// <summary>
        /// Linear search of the user's favorite reports that returns the first guid match, or null.
        /// </summary>
        private SmarterStats.Config.FavoriteReportRequest GetFavoriteReport(string guid)
        {
            foreach (SmarterStats.Config.FavoriteReportRequest item in CurrentUser.FavoriteReports)
            {
                if (item.guid == guid)
                {
                    return item;
                }
            }
            return null;
        }

        private void FillList()
        {
            lstDateRange.Items.Clear();
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Today"), "Today"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Yesterday"), "Yesterday"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Last7Days"), "Last7Days"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_Last30Days"), "Last30Days"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_WeekToDate"), "WeekToDate"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_MonthToDate"), "MonthToDate"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_QuarterToDate"), "QuarterToDate"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_YearToDate"), "YearToDate"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastWeek"), "LastWeek"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastMonth"), "LastMonth"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastQuarter"), "LastQuarter"));
            lstDateRange.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@DateRange_LastYear"), "LastYear"));
            // Index 2 is the third item added above, Last7Days.
            lstDateRange.SelectedIndex = 2; // last 7 days is default
            lstFilterSet.Items.Clear();
            // The empty value stands for no filter set and is stored as defaultFilterSetGuid.
            lstFilterSet.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@None"), ""));
            System.Web.UI.WebControls.ListItem aItem;
            foreach (SmarterStats.Config.FilterSet item in CurrentUser.filterSets)
            {
                aItem = new System.Web.UI.WebControls.ListItem(item.name, item.guid);
                // The user's default filter set starts selected; in edit mode SetValues later
                // selects the report's stored filter set.
                if (item.guid == CurrentUser.DefaultFilterSetGuid)
                {
                    aItem.Selected = true;
                }
                lstFilterSet.Items.Add(aItem);
            }
        }

        private bool CheckInput()
        {
            ResultFailure = "";
            // Cleared first so a message left from an earlier check does not remain after a
            // passing one.
            if (this.txtName.Text.Trim().Length == 0)
            {
                ResultFailure = GlobalString("@Error_Custom_EmptyName");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first of the user's custom reports whose guid equals the argument, or null
        /// when none does.
        /// </summary>
        private SmarterStats.Config.CustomReport GetCustomReport(string guid)
        {
            List<SmarterStats.Config.CustomReport> customReports = new List<SmarterStats.Config.CustomReport>(CurrentUser.CustomReports);
            foreach (SmarterStats.Config.CustomReport item in customReports)
            {
                if (item.guid == guid)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when the name is empty. In create mode it adds a report with a new
        /// guid, makes it the working report and switches to edit mode, so later redirects use its
        /// guid.
        /// </summary>
        private bool SaveCustomReport()
        {
            if (!CheckInput())
            {
                return false;
            }
            if (IsEditMode)
            {
                SetCustomReportValues(WorkingCustomReport);
                CurrentUser.Save();
            }
            else
            {
                SmarterStats.Config.CustomReport newItem;
                // Dashes are removed, so the guid is 32 hex characters.
                string guid = Guid.NewGuid().ToString().Replace("-", "");
                
                newItem = new SmarterStats.Config.CustomReport();
                SetCustomReportValues(newItem);
                newItem.guid = guid;
                CurrentUser.CustomReports.Add(newItem);
                CurrentUser.Save();
                ResultSuccess = PageString("Success");
                // Caching the new report lets btnAdd_Click and btnSave_Click read its guid through
                // WorkingCustomReport.
                _workingCustomReport = newItem;
                _editMode = true;
            }
            // update navigation bar
            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "scriptRL", "parent.UpdateSection('reload');", true);
            return true;
        }

        /// <summary>
        /// The name is stored as typed, with no trimming, even though CheckInput only checks the
        /// trimmed text.
        /// </summary>
        private void SetCustomReportValues(SmarterStats.Config.CustomReport customReport)
        {
            customReport.name = this.txtName.Text;
            // List values are the enum member names from FillList, parsed without regard to case.
            customReport.defaultDateRange = (ReportRequestDateRangeOption)(Enum.Parse(typeof(ReportRequestDateRangeOption), lstDateRange.SelectedValue, true));
            
            customReport.lockDateRange = chkLockDateRange.Checked;
            customReport.defaultFilterSetGuid = lstFilterSet.SelectedValue;
            customReport.lockFilterSet = chkLockFilterSet.Checked;
        }
        #endregion
    }
}
