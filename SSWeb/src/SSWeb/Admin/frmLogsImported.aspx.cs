/*
 * Shows an admin grid of the log files imported for the site whose ID is in the SiteID query
 * string, one page at a time. Each build first asks the stats service on the site's server for any
 * move or reimport status and copies it into the saved site settings. It then queries the import
 * history, cuts out the current page and binds it to the grid. The sort order lives in session
 * state, and the refresh button, sort changes and page changes all rebuild through the same
 * GenerateGrid path.
 */
using System;
using System.Data;
using SmarterStats.Config;
using SSWeb.Client;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Linq;

using EvbeDex.Common;
using EvbeDex.Web.Controls;
using System.Security.Permissions;


namespace SSWeb.Admin {
    public class frmLogsImported : HelperClasses.CustomPage
    {
        const string PAGE_FileName = "FileName";
        const string PAGE_LastTimeStamp = "LastTimeStamp";
        const string PAGE_GoodRows = "GoodRows";
        const string PAGE_Moving = "Moving";
        const string PAGE_ReImporting = "ReImporting";
        const string PAGE_ReProcessingStats = "ReProcessingStats";
        const string PAGE_Paused = "Paused";
        const string PAGE_Disabled = "Disabled";
        const string PAGE_WaitForMoveToFinish = "WaitForMoveToFinish";
        const string PAGE_EmailReportsProcessedSuccessfully = "EmailReportsProcessedSuccessfully";
        const string PAGE_Update = "Update";

        /// <summary>
        /// Only these exact strings, compared without regard to case, are ever spliced into the
        /// ORDER BY clause. They match the sort strings the columns register in SetupHyperGrid. Any
        /// other stored value falls back to ordering by file name descending.
        /// </summary>
        private static readonly string[] AllowedSortStrings = {
            "FileName asc", "FileName desc",
            "LastTimeStampHolder asc", "LastTimeStampHolder desc",
            "RowsProcessed asc", "RowsProcessed desc",
            "RowsSkipped asc", "RowsSkipped desc" };

        protected EvbeDex.Web.Controls.ButtonBarIcon btnBack;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnRefresh;
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected EvbeDex.HyperControls.HyperGrid HyperGrid1;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected EvbeDex.HyperControls.HyperPager HyperPager1;

        /// <summary>
        /// Handlers are attached before base.OnInit so they are in place for the first Load and for
        /// postback events from the grid, pager and buttons.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.Load += new EventHandler(Page_Load);
            HyperGrid1.SortChanged += new EvbeDex.HyperControls.HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);
            btnBack.Click += new EventHandler(btnBack_Click);
            btnRefresh.Click += new EventHandler(btnRefresh_Click);
            HyperPager1.PageChanged += new EvbeDex.HyperControls.HyperPager.PageChangedEventHandler(HyperPager1_PageChanged);

            base.OnInit(e);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Only the first request resets paging and builds the grid here; on postbacks the
            // sort, page and refresh handlers rebuild it.
            if (!IsPostBack)
            {
                ShowGridFooter = true;
                ShowSearchRow = false;


                SavedPageNum = 0;
                HyperPager1.CurrentPageIndex = SavedPageNum;

                GenerateGrid();

            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            GenerateGrid();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Admin/frmSites.aspx");
        }


        private void HyperGrid1_SortChanged(object sender, EvbeDex.HyperControls.HyperGrid.SortChangedEventArgs args)
        {            
            // The new sort is stored before the rebuild because GenerateGrid reads the sort from
            // session, not from the event.
            SortString = args.SortString;
            GenerateGrid();
        }

        private void HyperPager1_PageChanged(object sender, EvbeDex.HyperControls.HyperPager.PageChangedEventArgs args)
        {
            GenerateGrid();
        }

        /// <summary>
        /// The getter returns "LastTimeStampHolder desc" when nothing is stored, so it never
        /// returns null.
        /// </summary>
        public string SortString
        {
            get
            {
                return Session["SiteSortStringLI"] as string ?? "LastTimeStampHolder desc";
            }
            set
            {
                Session["SiteSortStringLI"] = value;
            }
        }

        /// <summary>
        /// Holds a boxed int in session and reads as 0 when absent. GenerateGrid multiplies it by
        /// rows per page to get the starting row counter.
        /// </summary>
        private int SavedPageNum
        {
            get
            {
                if (Session["LastSiteSavedPageNum"] != null)
                {
                    return (int)Session["LastSiteSavedPageNum"];
                }
                else
                {
                    return 0;
                }
                
            }
            set
            {
                Session["LastSiteSavedPageNum"] = value;
            }
        }


        /// <summary>
        /// Rebuilds the columns, syncs the site's remote status into its settings, loads the import
        /// history and binds only the rows of the pager's current page.
        /// </summary>
        void GenerateGrid()
        {
            try
            {
		        SetupHyperGrid();

                System.Data.DataTable gridTable;

                int defaultRowsPerPage = 20;
	 	 	 	 
                // A configured RowsPerPage of 0 means unset, so 20 rows per page are used instead.
                int rowsPerPage = 0;
                ConfigSettings cs = AppConfigFile.Settings;
                if (cs.RowsPerPage == 0) 
                {
	 	 	 	    rowsPerPage = defaultRowsPerPage;
                }
	 	 	 	else 
                {
                    rowsPerPage = cs.RowsPerPage;
                }
                                
                //==============================================
                //Perform Site Move Updates, Import Rule Updates -- Do this separately, we dont want our code to crash this page.
                //==============================================
                ConfigSiteSettings csSettings = ConfigSiteSettings.GetOne(Convert.ToInt32(Request.QueryString["SiteID"]));
                // Only a site whose lower-cased current action is moving, reimporting,
                // reprocessing or reprocessing2 triggers a call to the stats service. Any other
                // action goes straight to the history query.
                if (csSettings.CurrentAction.ToLower() == "moving")
                {
                    ConfigSite cSite = ConfigSite.GetOne(csSettings.SiteID);
                    ConfigServer cSource = ConfigServer.GetOne(csSettings.ServerID);
                    // Activator.GetObject only builds a remoting proxy to the SiteList endpoint on
                    // port 50003. The network call happens in QueryStatusForSite inside the try
                    // below, so its failures are logged rather than shown. The config lookups
                    // above the try are outside it.
                    SmarterStats.Interface.ISiteList SLSource =
                            ((SmarterStats.Interface.ISiteList)Activator.GetObject(
                            typeof(SmarterStats.Interface.ISiteList), string.Format("tcp://{0}:50003/SiteList", cSource.IP)));

                    try
                    {
                        SmarterStats.Interface.QueryStatusReturn qsrSource = SLSource.QueryStatusForSite(cSource.ServiceKey, csSettings.SiteID);
                        // The remote status is applied only when the reply is for this same site
                        // ID; otherwise the saved settings stay unchanged.
                        if (qsrSource.SiteID == csSettings.SiteID) //if the statuses match
                        {
                            HelperClasses.Utility.Log.Trace("Site " + csSettings.DomainName + " is moving.  Remote status is " + qsrSource.Status + ":" + qsrSource.MoveStatus, "Move.log");
                            // An empty remote status means the move has finished. The pending
                            // Move* server, log path and Smarter log path become the active values
                            // and the Move* fields are cleared. Both the site settings and the
                            // site record are saved with the new server ID, and the service is
                            // told to reload this site.
                            if (qsrSource.Status == "")
                            {

                                //remote site has completed its import!  we shouldnt ever see this since the config service is the one moving the site, but
                                //just for the sake of things lets do a check anyway.

                                csSettings.MoveStatus = qsrSource.MoveStatus;
                                csSettings.CurrentAction = qsrSource.Status;
                                csSettings.MoveDestIP = "";
                                csSettings.ServerID = csSettings.MoveServerID;
                                csSettings.MoveServerID = 0;
                                csSettings.SmarterLogPath = csSettings.MoveSmarterLogPath;
                                csSettings.MoveSmarterLogPath = "";
                                csSettings.LogFilePath = csSettings.MoveLogFilePath;
                                csSettings.MoveLogFilePath = "";
                                csSettings.Save();

                                cSite.ServerID = csSettings.ServerID;
                                cSite.Save();

                                HelperClasses.ServiceCommunication.updateOneSite(cSite.ID);
                                ErrorText = PageString(PAGE_WaitForMoveToFinish);
                            }
                            else
                            {
                                //the site is still actually moving
                                csSettings.CurrentAction = qsrSource.Status;
                                // The site is still moving, so only the action and move status are
                                // copied.
                                csSettings.MoveStatus = qsrSource.MoveStatus;
                                csSettings.Save();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperClasses.Utility.Log.Trace(ex);
                    }
                }
                else if ((csSettings.CurrentAction.ToLower() == "reimporting") ||
                    (csSettings.CurrentAction.ToLower() == "reprocessing") || (csSettings.CurrentAction.ToLower() == "reprocessing2"))
                {
                    // This is the same remote query as for a move, but only the current action is
                    // copied. An empty remote status therefore clears the action.
                    ConfigServer cSource = ConfigServer.GetOne(csSettings.ServerID);
                    SmarterStats.Interface.ISiteList SLSource =
                            ((SmarterStats.Interface.ISiteList)Activator.GetObject(
                            typeof(SmarterStats.Interface.ISiteList), string.Format("tcp://{0}:50003/SiteList", cSource.IP)));

                    try
                    {
                        SmarterStats.Interface.QueryStatusReturn qsrSource = SLSource.QueryStatusForSite(cSource.ServiceKey, csSettings.SiteID);
                        if (qsrSource.SiteID == csSettings.SiteID) //if the statuses match
                        {
                            csSettings.CurrentAction = qsrSource.Status;
                            csSettings.Save();
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperClasses.Utility.Log.Trace(ex);
                    }
                }
                
                //==============================================
                
                int siteId = Convert.ToInt32(Request.QueryString["SiteID"]);
                // siteId is an int, so only a number reaches the query text. The default order is
                // file name descending, replaced only when the session sort is one of
                // AllowedSortStrings.
                string strComm = "select * from site_import_history(" + siteId + ") order by filename desc";
                if (SortString != "" && AllowedSortStrings.Contains(SortString, StringComparer.OrdinalIgnoreCase))
                {
                    strComm = "select * from site_import_history(" + siteId + ") order by " + SortString;
                }
                try
                {
                    // When the service call fails, a localized error is shown and the method
                    // returns without binding new data.
                    gridTable = HelperClasses.ServiceCommunication.ExecuteQueryOnSite(Request.QueryString["SiteID"], strComm).TableData;
                }
                catch
                {
                    ErrorText = PageString("Error_FailedToContactService");
                    return;
                }

	 	 	 	// This extra column on the source table lets each row carry its display timestamp
	 	 	 	// into the paged table through ImportRow.
	 	 	 	gridTable.Columns.Add("LastTimeStampFormatted");
                
                //--------------------------------------
	 	 	 	int totalRows = 0;

	 	 	 	foreach (DataRow row in gridTable.Rows) 
                {
	 	 	 	    totalRows++;
	 	 	 	}

	 	 	 	HyperPager1.HyperGridControl = this.HyperGrid1.ClientID;
	 	 	 	HyperPager1.SetupPageLimits(rowsPerPage, totalRows);

                // rowIndex counts every source row, starting from SavedPageNum * rowsPerPage. A
                // row is kept while the counter is at least CurrentPageIndex * rowsPerPage and
                // below (CurrentPageIndex + 1) * rowsPerPage. Example: with 20 rows per page,
                // saved page 0 and the pager on page 2, source rows 40 through 59 are copied.
                int rowIndex = (SavedPageNum * rowsPerPage);
	 	 	 	// Imported rows fill only these columns; source columns with no matching name here
	 	 	 	// are dropped.
	 	 	 	DataTable pagedTable = new DataTable();
                pagedTable.Columns.Add("Filename");
                pagedTable.Columns.Add(PAGE_LastTimeStamp);
                pagedTable.Columns.Add("LastTimeStampHolder");
                pagedTable.Columns.Add("RowsProcessed");
                pagedTable.Columns.Add("RowsSkipped");
                pagedTable.Columns.Add("LastTimeStampFormatted");
                pagedTable.Columns.Add("RowsParsed");
	 	 	 	foreach (DataRow row in gridTable.Rows) 
                {
	 	 	 		if ( (rowIndex<((HyperPager1.CurrentPageIndex +1) * rowsPerPage)) && (rowIndex>((HyperPager1.CurrentPageIndex * rowsPerPage)-1) ) ) 
                    {
                        long lastTimeStamp = Convert.ToInt64(row[PAGE_LastTimeStamp]);
                        // A zero timestamp marks a file still being imported: it shows
                        // "Importing..." and its raw value becomes the current time as a UTC file
                        // time. Otherwise the stored UTC file time is converted to local time and
                        // formatted.
                        if (lastTimeStamp == 0)
                        {
                            row["LastTimeStampFormatted"] = "Importing...";
                            row[PAGE_LastTimeStamp] = System.DateTime.Now.ToFileTimeUtc();
                        }
                        else
                        {
                            row["LastTimeStampFormatted"] = System.DateTime.FromFileTimeUtc(lastTimeStamp).ToLocalTime().ToShortDateAndTimeString();
                        }
		    	 	 	 	pagedTable.ImportRow(row);
                    }

                    rowIndex++;
		 	 	}

                HyperGrid1.SortString = SortString;
	 	 	 	HyperGrid1.DataSource = pagedTable;
	 	 	 	HyperGrid1.DataBind();
		    	string target = string.Format("frmSiteStatus.aspx?SiteID={0}&page={{0}}", Request.QueryString["SiteID"]);

            }
            catch
            {
                throw;
            }
        }



        /// <summary>
        /// The columns are recreated on every build, and clearing them first keeps repeated
        /// GenerateGrid calls from stacking duplicates. Captions come from global resources and
        /// sort arrows from the current skin's image folder.
        /// </summary>
        void SetupHyperGrid()
        {
            HyperGrid1.SortDownImg = SkinImages + "Misc/down.gif";
            HyperGrid1.SortUpImg = SkinImages + "Misc/up.gif";
            HyperGrid1.Columns.Clear();
            EvbeDex.HyperControls.HGDataColumn tmpCol;

            tmpCol = new EvbeDex.HyperControls.HGDataColumn(PAGE_FileName, GlobalString("@FileName"));
            tmpCol.EnableSorting("FileName asc", "FileName desc");
            tmpCol.HorizontalAlign = HorizontalAlign.Left;
            HyperGrid1.AddColumn(tmpCol);



            // This column shows the formatted text but sorts through LastTimeStampHolder, whose
            // strings are in AllowedSortStrings so the sort reaches the query.
            tmpCol = new EvbeDex.HyperControls.HGDataColumn("LastTimeStampFormatted", GlobalString("@LastTimeStampFormatted"));
            tmpCol.EnableSorting("LastTimeStampHolder asc", "LastTimeStampHolder desc");
            tmpCol.HorizontalAlign = HorizontalAlign.Center;
            HyperGrid1.AddColumn(tmpCol);

            tmpCol = new EvbeDex.HyperControls.HGDataColumn("RowsProcessed", GlobalString("@RowsProcessed"));
            tmpCol.EnableSorting("RowsProcessed asc", "RowsProcessed desc");
            tmpCol.HorizontalAlign = HorizontalAlign.Center;
            HyperGrid1.AddColumn(tmpCol);

            tmpCol = new EvbeDex.HyperControls.HGDataColumn("RowsSkipped", GlobalString("@RowsSkipped"));
            tmpCol.EnableSorting("RowsSkipped asc", "RowsSkipped desc");
            tmpCol.HorizontalAlign = HorizontalAlign.Center;
            HyperGrid1.AddColumn(tmpCol);
        }

       
    }
}
