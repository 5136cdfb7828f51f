namespace SSWeb.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.Script.Serialization;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using SmarterStats.Config;

    using EvbeDex.HyperControls;
    using EvbeDex.Web;

    using SSWeb.HelperClasses;
    using SSWeb.HelperClasses.Skinning;

    using Telerik.WebControls;

    /// <summary>
    /// The sites list.
    /// </summary>
    public class frmSites : CustomPage
    {
        protected UpdatePanel UpdatePanel4;

        /// <summary>
        /// The btn add.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarIcon btnAdd;

        /// <summary>
        /// The btn edit.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarEditIcon btnEdit;

        /// <summary>
        /// The btn delete.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarIcon btnDelete;

        /// <summary>
        /// The mnu action.
        /// </summary>
        protected RadMenu mnuAction;

        /// <summary>
        /// The actions menu.
        /// </summary>
        protected RadMenuItem ActionsMenu;

        /// <summary>
        /// The impersonate menu.
        /// </summary>
        protected RadMenu ImpersonateMenu;

        /// <summary>
        /// The rad menu item 1.
        /// </summary>
        protected RadMenuItem RadMenuItem1;

        /// <summary>
        /// The rad menu item 5.
        /// </summary>
        protected RadMenuItem RadMenuItem5;

        /// <summary>
        /// The rad menu item 6.
        /// </summary>
        protected RadMenuItem RadMenuItem6;

        /// <summary>
        /// The btn refresh.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarIcon btnRefresh;

        /// <summary>
        /// The lbl search.
        /// </summary>
        protected EvbeDex.Web.Controls.GlobalizedLabel lblSearch;

        /// <summary>
        /// The txt search string.
        /// </summary>
        protected TextBox txtSearchString;

        /// <summary>
        /// The btn go.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarIcon btnGo;

        /// <summary>
        /// The btn clear.
        /// </summary>
        protected EvbeDex.Web.Controls.ButtonBarIcon btnClear;

        /// <summary>
        /// The hyper context menu 1.
        /// </summary>
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;

        /// <summary>
        /// The update panel 1.
        /// </summary>
        protected UpdatePanel UpdatePanel1;

        /// <summary>
        /// The hyper grid 1.
        /// </summary>
        protected HyperGrid HyperGrid1;

        /// <summary>
        /// The update panel 2.
        /// </summary>
        protected UpdatePanel UpdatePanel2;

        /// <summary>
        /// The hyper pager 1.
        /// </summary>
        protected HyperPager HyperPager1;

        /// <summary>
        /// The update panel 3.
        /// </summary>
        protected UpdatePanel UpdatePanel3;

        /// <summary>
        /// The lbl site counter.
        /// </summary>
        protected Label lblSiteCounter;

        #region Properties

        /// <summary>
        /// Gets the select one item.
        /// </summary>
        public string SelectOneItem
        {
            get { return GlobalString("@EditNoSelectionErrorText"); }
        }

        /// <summary>
        /// Gets the no multiple items.
        /// </summary>
        public string NoMultipleItems
        {
            get { return GlobalString("@EditErrorText"); }
        }

        /// <summary>
        /// Gets or sets the sort string.
        /// </summary>
        public string SortString
        {
            // When the session holds no sort yet, the list is sorted by name ascending. The value
            // is kept per session, so it survives paging and later visits to this page.
            get { return Session["SiteSortString"] as string ?? "name asc"; }
            set { Session["SiteSortString"] = value; }
        }

        /// <summary>
        /// Gets or sets the search string.
        /// </summary>
        private string SearchString
        {
            get
            {
                if (Session["LastSiteSearchString"] != null)
                {
                    return (string)Session["LastSiteSearchString"];
                }

                return string.Empty;
            }

            set
            {
                Session["LastSiteSearchString"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the saved page num.
        /// </summary>
        private int SavedPageNum
        {
            get
            {
                if (Session["LastSiteSavedPageNum"] != null)
                {
                    // The cast assumes an int is stored under this key. Only the setter below
                    // writes it.
                    return (int)Session["LastSiteSavedPageNum"];
                }

                return 0;
            }

            set
            {
                Session["LastSiteSavedPageNum"] = value;
            }
        }

        /// <summary>
        /// Gets the reprocess postback script.
        /// </summary>
        public string ReprocessPostbackScript
        {
            // Client script that posts back as if the refresh button were clicked, which rebuilds
            // the grid.
            get { return ClientScript.GetPostBackEventReference(btnRefresh, string.Empty); }
        }

        /// <summary>
        /// Gets the delete.
        /// </summary>
        public string Delete
        {
            // Client script that posts back as if the delete button were clicked, which opens the
            // delete-logs popup for the checked rows.
            get { return ClientScript.GetPostBackEventReference(btnDelete, string.Empty); }
        }
        #endregion

        #region Events

        /// <summary>
        /// The on init.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnInit(EventArgs e)
        {
            this.mnuAction.ItemClick += this.mnuAction_ItemClick;

            this.HyperGrid1.SortChanged += this.HyperGrid1_SortChanged;
            this.HyperGrid1.RegenerateGrid += this.HyperGrid1_RegenerateGrid;

            this.btnGo.Click += this.btnGo_Click;
            this.btnClear.Click += this.btnClear_Click;
            this.btnDelete.Click += this.btnDelete_Click;

            this.btnRefresh.Click += this.btnRefresh_Click;

            this.Load += this.Page_Load;
            // The Load handler is attached before the base init runs, so Page_Load is in place
            // when the page raises Load.
            base.OnInit(e);
        }

        #endregion

        #region Code

        /// <summary>
        /// The page_ load.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Pressing Enter in the search box posts back through the Go button, so Enter runs the
            // search instead of submitting the form some other way.
            this.txtSearchString.Attributes.Add(
                "OnKeyPress", 
                "return EnterHandler(event, function(){" + this.ClientScript.GetPostBackEventReference(this.btnGo, string.Empty) + "});");

            this.ShowGridFooter = this.ShowSearchRow = true;
            this.HyperGrid1.UseAutoFocus = false;

            // The context menu is wired on every request, whether or not this is a postback.
            this.InitializeMenu();

            // Just load the grid on the first load. Future punBacks don't need to get fresh data
            if (!this.IsPostBack)
            {
                // On first load, the last search text and page number are restored from the
                // session, so returning to the list shows the same view.
                this.txtSearchString.Text = this.SearchString;
                this.HyperPager1.CurrentPageIndex = this.SavedPageNum;
                this.GenerateGrid();
            }

            // When the posted event target is this client id, the search runs directly. The sender
            // and args are passed as null, which btnGo_Click does not read.
            if (Request.Form["__EVENTTARGET"] == "ctl00_SPH_btnGo")
            {
                this.btnGo_Click(null, null);
            }
        }

        #region Menu creation

        /// <summary>
        /// The initialize menu.
        /// </summary>
        private void InitializeMenu()
        {
            // Menu items are added only on the first request.
            if (!this.IsPostBack)
            {
                this.FillActionMenu();
            }

            RadHelperStats.Setup(this.mnuAction, this);
            RadHelperStats.Setup(this.ImpersonateMenu, this);
            // The context menu for the grid reuses the action menu, so the action values in
            // FillActionMenu also apply to right-click actions.
            this.HyperContextMenu1.CreateMenu(this.HyperGrid1, this.mnuAction_ItemClick, this.btnEdit, this.mnuAction, this.ImpersonateMenu, this.btnDelete);
        }

        /// <summary>
        /// The make rad menu item.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="globalString">
        /// The global string.
        /// </param>
        private void MakeRadMenuItem(string value, string globalString)
        {
            RadMenuItem menuItem = new RadMenuItem();
            menuItem.Value = value;
            menuItem.Text = GlobalString(globalString);
            this.ActionsMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Adds all standard menu items.  This does not include menu items created for imports log files.
        /// </summary>
        private void FillActionMenu()
        {
            this.MakeRadMenuItem("mnuRunDiagnostics", "MENU_SiteDiagnostics");
            this.MakeRadMenuItem("mnuReprossSite", "MENU_ReprocessSite");
            this.MakeRadMenuItem("mnuImportSite", "MENU_ReimportSite");

            // The move action is offered only in the enterprise edition.
            if (this.IsEnterprise)
            {
                // Values are matched later after trimming and lowercasing, so the spelling here
                // must match the cases in mnuAction_ItemClick, "mnuReprossSite" included.
                this.MakeRadMenuItem("mnuMoveSite", "MENU_MoveSite");
            }

            this.MakeRadMenuItem("mnuLogsImported", "MENU_LogsImported");
        }
        #endregion

        /// <summary>
        /// The btn refresh_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            this.GenerateGrid();
        }

        /// <summary>
        /// The mnu action_ item click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void mnuAction_ItemClick(object sender, RadMenuEventArgs e)
        {
            string val = "";
            int id = 0;

            // Only the first checked row is acted on. With no checked row, or with a value that is
            // not an integer, the grid is rebuilt and nothing else happens.
            if (this.HyperGrid1.CheckedRows.Count > 0)
            {
                val = this.HyperGrid1.CheckedRows[0];
            }

            if (!int.TryParse(val, out id))
            {
                this.GenerateGrid();
                return;
            }

            string url = "";
            string popupUrl = "";
            
            // The menu value is trimmed and lowercased, so the case labels below must be all
            // lowercase.
            switch (e.Item.Value.Trim().ToLowerInvariant())
            {
                case "mnurundiagnostics":
                    url = string.Format("~/Admin/frmDiagnostics.aspx?SiteID={0}", id);
                    break;
                case "mnureprosssite":
                    popupUrl = string.Format("{0}Admin/frmReprocessSite.aspx?SiteID={1}", this.VPath, id);
                    break;
                case "mnuimportsite":
                    popupUrl = string.Format("{0}Admin/frmReImport.aspx?SiteID={1}", this.VPath, id);
                    break;
                case "mnumovesite":
                    url = string.Format("~/Admin/frmMoveSite.aspx?SiteID={0}", id);
                    break;
                case "mnulogsimported":
                    url = string.Format("~/Admin/frmLogsImported.aspx?SiteID={0}", id);
                    break;
            }

            // Reprocess and reimport open in a popup window and keep the user on this page. The
            // grid is rebuilt so the page re-renders with it.
            if (popupUrl.Length > 0)
            {
                string func = string.Format("ShowGenericRadWindow(\"{0}\", 300, 300);", popupUrl);
                // This uses the same script key as the delete popup, so only one of them is
                // registered per response.
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "ShowReprocess", func, true);
                this.GenerateGrid();
                return;
            }

            // Any other value redirects to a full page. A value that matches no case sets neither
            // URL, and nothing happens.
            if (url.Length > 0)
            {
                Response.Redirect(url);
            }
        }

        /// <summary>
        /// The hyper grid 1_ sort changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void HyperGrid1_SortChanged(object sender, HyperGrid.SortChangedEventArgs args)
        {
            // The new sort is saved to the session before the rebuild, because GenerateGrid and
            // SetupHyperGrid both read it from there.
            this.SortString = args.SortString;
            this.GenerateGrid();
        }

        /// <summary>
        /// The hyper grid 1_ regenerate grid.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void HyperGrid1_RegenerateGrid(object sender, EventArgs args)
        {
            // The page index is saved so that a first load later in the session reopens this page.
            this.SavedPageNum = this.HyperPager1.CurrentPageIndex;
            this.GenerateGrid();
        }

        /// <summary>
        /// The filters event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnGo_Click(object sender, EventArgs e)
        {
            // The search text is stored in upper case, and SearchFilter upper-cases each site name
            // too, so matching ignores case. For example, "Shop" becomes "SHOP" and matches
            // "myshop.com".
            this.SearchString = this.txtSearchString.Text.Trim().ToUpperInvariant();
            // Paging restarts at the first page, because the filtered list may have fewer pages
            // than the current index.
            this.SavedPageNum = 0;
            this.HyperPager1.CurrentPageIndex = 0;
            this.GenerateGrid();
        }

        /// <summary>
        /// The filters event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnClear_Click(object sender, EventArgs e)
        {
            this.SearchString = string.Empty;
            this.SavedPageNum = 0;
            this.HyperPager1.CurrentPageIndex = 0;
            this.GenerateGrid();
        }

        /// <summary>
        /// The btn delete_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            string val = "";
            int id = 0;

            // Get a list of id to pass to the logs delete popup
            foreach (string rowVal in this.HyperGrid1.CheckedRows)
            {
                id = 0;
                if (int.TryParse(rowVal, out id))
                {
                    if (val != "")
                    {
                        val += ", ";
                    }

                    val += id.ToString();
                }
            }

            // The id list is appended to the query string as SiteID.
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "ShowReprocess", "ShowGenericRadWindow(\"" + WebPath.VirtualAppPath + "Admin/Popups/frmSitesDeleteLogs.aspx?SiteID=" + val + "\", 300, 300);", true);
            this.GenerateGrid();
        }

        #region Grid Code

        /// <summary>
        /// Class to represent the return value from jQuery ajax calls
        /// </summary>
        public class SiteStatusData
        {
            /// <summary>
            /// Status
            /// </summary>
            public string status = "";

            /// <summary>
            /// Current data
            /// </summary>
            public string currently = "";

            /// <summary>
            /// Site ID
            /// </summary>
            public int siteId;
        }

        /// <summary>
        /// The generate grid.
        /// </summary>
        public void GenerateGrid()
        {
            try
            {
                SmarterStats.Config.ConfigSite[] sites = SmarterStats.Config.ConfigSite.GetAll();
                // The counter shows the count of all sites, taken before the search filter is
                // applied.
                this.lblSiteCounter.Text = string.Format(this.PageString("StatusBarText"), sites.Length);
                ConfigSettings config = SmarterStats.Config.AppConfigFile.Settings;
                // A configured RowsPerPage of 0 means 20. The skip count is rows times page index,
                // so page index 2 at 20 rows skips 40 sites.
                int rowsPerPage = (config.RowsPerPage == 0) ? 20 : config.RowsPerPage;
                int dataLoc = rowsPerPage * this.HyperPager1.CurrentPageIndex;
                int pageNum = this.HyperPager1.CurrentPageIndex;
                
                // To help display
                sites = SearchFilter(sites);
                sites = GetSitesSorted(sites);

                // For pagination
                int totalItems = sites.Length;

                // Just the sites within the page we are viewing. These will be sent to generate the rows
                sites = sites.Skip(dataLoc).Take(rowsPerPage).ToArray();

                // Format the results
                var results = from s in sites
                              select new
                              {
                                  // The "currently" and "status" cells are rendered as "Loading"
                                  // placeholders in spans whose ids end with the site id. The
                                  // client fills them in after the page renders.
                                  imgLink = StatusPicture(s.ID), 
                                  name = s.Name, 
                                  siteid = s.ID, 
                                  servername = this.GetServerName(s.ServerID), 
                                  editURL = "frmSite.aspx?SiteId=" + s.ID, 
                                  currentstate = GetCurrentState(s.ID), 
                                  currently = "<span id=\"spnCurrently" + s.ID.ToString() + "\">" + GlobalString("@Loading") + "</span>", 
                                  status = "<span id=\"spnCurrentState" + s.ID.ToString() + "\">" + GlobalString("@Loading") + "</span>"
                              };

                // Get a simple list of current site ids
                List<int> siteIds = (from s in sites select s.ID).ToList();

                // Set up a call back to retrieve the status of each site once the page is done rendering
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Passes only the ids on the current page to the client callback, for example
                // "SiteInfoCallback([3,7,12]);". The client then asks SiteInfoLookup for their
                // status.
                string callbackCode = string.Format("SiteInfoCallback({0});", serializer.Serialize(siteIds));
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "SiteIdList", callbackCode, true);

                ((EvbeDex.MasterPages.V5.Inner)this.Master).EnablePageMethods();

                this.SetupHyperGrid();
                // Page limits are set from the filtered total, not from the total of all sites.
                this.HyperPager1.SetupPageLimits(rowsPerPage, totalItems);
                this.HyperGrid1.QuickBind(results.ToList());

                // The pager is hidden when the filter leaves no rows.
                this.HyperPager1.Visible = (totalItems > 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Class to hold a site's status
        /// </summary>
        public class SiteStatusInfo
        {
            /// <summary>
            /// Status
            /// </summary>
            public string status = "";

            /// <summary>
            /// Currently data
            /// </summary>
            public string currently = "";

            /// <summary>
            /// Site ID
            /// </summary>
            public int siteId;

            /// <summary>
            /// Initializes a new instance of the <see cref="SiteStatusInfo"/> class.
            /// </summary>
            /// <param name="siteId">
            /// The site id.
            /// </param>
            /// <param name="status">
            /// The status.
            /// </param>
            /// <param name="currently">
            /// The currently.
            /// </param>
            public SiteStatusInfo(int siteId, string status, string currently)
            {
                this.siteId = siteId;
                this.status = status;
                this.currently = currently;
            }
        }

        /// <summary>
        /// The get sites for site list.
        /// </summary>
        /// <param name="siteIds">
        /// The site ids.
        /// </param>
        /// <returns>
        /// </returns>
        [WebMethod]
        public static SiteStatusData[] SiteInfoLookup(int[] siteIds)
        {
            // One entry is returned per id, in the order given, with the id echoed back so the
            // client can find the matching spans.
            List<SiteStatusData> results = new List<SiteStatusData>();
            foreach (int id in siteIds)
            {
                SmarterStats.Config.ConfigSite site = SmarterStats.Config.ConfigSite.GetOne(id);
                string status;
                // Each id triggers a query to its server. GetCurrently always returns text,
                // falling back to Idle and OK when lookups fail or return nothing.
                string currently = GetCurrently(id, out status);
                SiteStatusData info = new SiteStatusData { siteId = id, status = status, currently = currently };
                results.Add(info);
            }

            return results.ToArray();
        }

        /// <summary>
        /// The status picture.
        /// </summary>
        /// <param name="siteID">
        /// The site id.
        /// </param>
        /// <returns>
        /// The status picture.
        /// </returns>
        private string StatusPicture(int siteID)
        {
            SmarterStats.Config.ConfigSiteSettings config = SmarterStats.Config.ConfigSiteSettings.GetOne(siteID);

            // The action is matched without regard to case. Any action other than paused or
            // disabled, including moving or reprocessing, shows the open image.
            switch (config.CurrentAction.ToLower())
            {
                case "paused":
                    {
                        return "WaitingStatus.gif";
                    }

                case "disabled":
                    {
                        return "ClosedStatus.gif";
                    }
            }

            return "openstatus.gif";
        }

        /// <summary>
        /// The filter.
        /// </summary>
        /// <param name="sites">
        /// The sites.
        /// </param>
        /// <returns>
        /// </returns>
        private SmarterStats.Config.ConfigSite[] SearchFilter(SmarterStats.Config.ConfigSite[] sites)
        {
            if (string.IsNullOrEmpty(this.SearchString))
            {
                return sites;
            }

            // Names are upper-cased with the invariant culture to match how btnGo_Click stores the
            // search text. Any substring match counts.
            var filteredResults = from site in sites where site.Name.ToUpperInvariant().IndexOf(this.SearchString, StringComparison.InvariantCulture) != -1 select site;
            return filteredResults.ToArray();
        }

        /// <summary>
        /// The sethup hyper grid.
        /// </summary>
        private void SetupHyperGrid()
        {
            // have to prep
            this.HyperGrid1.SortDownImg = this.SkinImages + "Misc/down.gif";
            // The grid's sort indicator is set from the session value, so the arrow matches the
            // order GetSitesSorted applied.
            this.HyperGrid1.SortUpImg = this.SkinImages + "Misc/up.gif";
            this.HyperGrid1.SortString = this.SortString;

            // Set up the columns
            this.HyperGrid1.Columns.Clear();
            this.HyperGrid1.Columns.Add(new EvbeDex.HyperControls.HGCheckBoxColumn("siteid"));
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGImageColumn("imgLink", this.SkinImages + "16x16/{0}")).CssClass = "SmallImage";

            // The sort strings given to EnableSorting must use the field names GetSitesSorted
            // switches on. A field it does not know falls back to name ascending.
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGDataColumn("name", GlobalString("@SiteName"))).EnableSorting("name asc", "name desc");
            EvbeDex.HyperControls.HGNumberColumn siteIDColumn = new EvbeDex.HyperControls.HGNumberColumn("siteid", GlobalString("@SiteId"));
            siteIDColumn.EnableSorting("siteid asc", "siteid desc", "siteid desc");
            siteIDColumn.HorizontalAlign = HorizontalAlign.Center;
            siteIDColumn.CssClass = "FixedWidth";
            this.HyperGrid1.AddColumn(siteIDColumn);
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGDataColumn("servername", GlobalString("@ServerName"))).EnableSorting("servername asc", "servername desc", "servername desc");
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].HorizontalAlign = HorizontalAlign.Center;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].CssClass = "FixedWidth";
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGDataColumn("currentstate", GlobalString("@currentstate"))).EnableSorting("currentstate asc", "currentstate desc", "currentstate desc");
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].HorizontalAlign = HorizontalAlign.Center;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].CssClass = "FixedWidth";
            // The "currently" and "status" columns are not sortable, because their values arrive
            // from the client after render.
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGDataColumn("currently", GlobalString("@currently"))).HtmlEncode = false;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].HorizontalAlign = HorizontalAlign.Center;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].CssClass = "FixedWidth";
            this.HyperGrid1.AddColumn(new EvbeDex.HyperControls.HGDataColumn("status", GlobalString("@status"))).HtmlEncode = false;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].HorizontalAlign = HorizontalAlign.Center;
            this.HyperGrid1.Columns[this.HyperGrid1.Columns.Count - 1].CssClass = "FixedWidth";
            var linkColumn = new EvbeDex.HyperControls.HGUrlColumn("editURL");
            this.HyperGrid1.Columns.Add(linkColumn);
            // Double-clicking a row opens that site's edit page.
            this.HyperGrid1.DoubleClickUrlColumn = linkColumn;
        }

        /// <summary>
        /// The get sites sorted.
        /// </summary>
        /// <param name="sites">
        /// The sites.
        /// </param>
        /// <returns>
        /// The sites sorted.
        /// </returns>
        private SmarterStats.Config.ConfigSite[] GetSitesSorted(SmarterStats.Config.ConfigSite[] sites)
        {
            // The sort string is "field" or "field direction". For example, "servername desc"
            // gives the field servername with descending set. A single token, or any direction
            // other than "desc", sorts ascending.
            string[] sortTokens = this.SortString.Trim().ToLowerInvariant().Split(' ');
            string sortField = sortTokens[0];
            bool descending = sortTokens.Length == 2 && sortTokens[1] == "desc";

            switch (sortField)
            {
                case "name":
                    {
                        return descending ? sites.OrderByDescending(s => s.Name).ToArray() : sites.OrderBy(s => s.Name).ToArray();
                    }

                case "siteid":
                    {
                        return descending ? sites.OrderByDescending(s => s.ID).ToArray() : sites.OrderBy(s => s.ID).ToArray();
                    }

                case "servername":
                    {
                        // The server name is looked up once per site as the sort key. A server
                        // that cannot be read gives an empty name, which sorts first when
                        // ascending.
                        return descending ? sites.OrderByDescending(s => this.GetServerName(s.ServerID)).ToArray() : sites.OrderBy(s => this.GetServerName(s.ServerID)).ToArray();
                    }

                case "currentstate":
                    {
                        // Sorts by the localized label, so the order follows the display language,
                        // not the raw action value.
                        return descending ? sites.OrderByDescending(s => GetCurrentState(s.ID)).ToArray() : sites.OrderBy(s => GetCurrentState(s.ID)).ToArray();
                    }

                default:
                    {
                        return sites.OrderBy(s => s.Name).ToArray();
                    }
            }
        }

        /// <summary>
        /// The get server name.
        /// </summary>
        /// <param name="serverId">
        /// The server id.
        /// </param>
        /// <returns>
        /// </returns>
        private string GetServerName(int serverId)
        {
            // Any failure to read the server yields an empty name instead of an exception, so one
            // bad server does not stop the grid from rendering.
            string serverName = string.Empty;

            try
            {
                serverName = SmarterStats.Config.ConfigServer.GetOne(serverId).Name;
            }
            catch
            {
            }

            return serverName;
        }

        #endregion

        /// <summary>
        /// The get current state.
        /// </summary>
        /// <param name="siteID">
        /// The site id.
        /// </param>
        /// <returns>
        /// The get current state.
        /// </returns>
        private string GetCurrentState(int siteID)
        {
            SmarterStats.Config.ConfigSiteSettings configSiteSetting = SmarterStats.Config.ConfigSiteSettings.GetOne(siteID);

            // The action is matched without regard to case. An action that is not listed,
            // including an empty one, shows as Running.
            switch (configSiteSetting.CurrentAction.ToLower())
            {
                case "moving":
                    {
                        return this.PageString("Moving");
                    }

                case "reimporting":
                    {
                        return this.PageString("ReImporting");
                    }

                case "reprocessing":
                    {
                        return this.PageString("ReProcessingStats");
                    }

                // Both reprocessing actions show the same label.
                case "reprocessing2":
                    {
                        return this.PageString("ReProcessingStats");
                    }

                case "paused":
                    {
                        return this.PageString("Paused");
                    }

                case "disabled":
                    {
                        return this.PageString("Disabled");
                    }

                default:
                    {
                        return GlobalString("@Running");
                    }
            }
        }

        /// <summary>
        /// Gets the global version of the specified key
        /// </summary>
        /// <param name="key">
        /// </param>
        /// <returns>
        /// The global string.
        /// </returns>
        public static string GlobalString(string key)
        {
            return EvbeDex.Common.ResourceManager.GetGlobalResourceString(key);
        }

        #region Menu Management

        /// <summary>
        /// Gets server IP for given Site id
        /// </summary>
        /// <param name="SiteID">
        /// Site's ID
        /// </param>
        /// <returns>
        /// Server IP
        /// </returns>
        private static string GetServerIP(int SiteID)
        {
            // Exceptions from a missing site or server are not caught here. GetCurrently catches
            // them.
            ConfigServer server = ConfigSite.GetOne(SiteID).GetServer();

            // Return server IP
            return server.IP;
        }

        /// <summary>
        /// Gets the status of the current operations on a given site
        /// </summary>
        /// <param name="siteId">
        /// The site's ID
        /// </param>
        /// <param name="status">
        /// The site's error status
        /// </param>
        /// <returns>
        /// Site currently status
        /// </returns>
        public static string GetCurrently(int siteId, out string status)
        {
            DataTable dt;
            string currently = "";
            status = "";
            string serverIP = "";

            try
            {
                // If the server IP cannot be found, it stays empty and the query below is still
                // attempted.
                serverIP = GetServerIP(siteId);
            }
            catch
            {
                status = GlobalString("Error_FailedToGetServerIP");
            }

            try
            {
                // The timeout setting is in seconds and the query call takes milliseconds, so a
                // setting of 30 becomes 30000.
                dt = ServiceCommunication.ExecuteQuery(serverIP, "select * from SiteCurrentStatus(" + siteId + ")", XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                if (dt.Rows.Count > 0)
                {
                    string currentAction = string.Empty;
                    currentAction = dt.Rows[0]["currentAction"].ToString();
                    if (currentAction == "")
                    {
                        currently = "";
                    }
                    else
                    {
                        // The resource key is built from the action name, "@SiteStatus_" followed
                        // by the action. Its {0} placeholder is filled with the action data.
                        currently = string.Format(GlobalString("@SiteStatus_" + currentAction), dt.Rows[0]["currentActionData"].ToString());
                    }

                    // Line breaks in the error text become HTML breaks, because the value is
                    // written into an HTML cell.
                    status = dt.Rows[0]["errors"].ToString().Replace("\r\n", "<br><br>");
                }
                else
                {
                    currently = "";
                    status = "";
                }
            }
            catch
            {
                // On any query failure both values are cleared, so the defaults below apply.
                currently = "";
                status = "";
            }

            // An empty result shows as Idle and an empty status shows as OK, so the client never
            // receives blank cells.
            if (currently.Length == 0)
            {
                currently = GlobalString("@Idle");
            }

            if (status.Length == 0)
            {
                status = GlobalString(CustomPage.GLOBAL_OK);
            }

            return currently;
        }

        #endregion

        #endregion
    }
}
