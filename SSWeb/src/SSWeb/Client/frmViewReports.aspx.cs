/*
 * Renders one statistics report on a web page, picked by query-string values: a report item, a
 * standard report, a custom report, a saved favorite, or an interactive question run against a
 * file. On first load, Page_Load checks that imported statistics exist, runs the matching
 * Initialize method to fill the option lists, and usually calls GenerateReport. GenerateReport
 * reads and checks the date range, then passes it with the selected options to a ReportRenderer,
 * whose HTML goes into ltrReport. Query-string values and imported dates are cached for the
 * request, the last chosen dates persist in Session, and choices that must survive postbacks sit
 * in ViewState.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SSWeb.HelperClasses;
using SmarterStats.Config;
using SSWeb.HelperClasses.Licensing;
using System.Text;
using SSWeb.HelperClasses.Skinning;
using SmarterStats.Config.V3;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.Common;
using Telerik.WebControls;
using Telerik.WebControls.Base.Calendar.Events;
using SSWeb.HelperClasses.Utility;
using EvbeDex.Licensing;
using System.Web;

namespace SSWeb.Client
{
    public partial class frmViewReports : CustomPage
    {
        #region Private Member Variables

        /// <summary>
        /// Per-request caches of query-string values, filled lazily by the properties below. Null
        /// means not yet read. A missing key is stored as an empty string, so each key is looked up
        /// at most once per request.
        /// </summary>
        private string _reportTypeStr;
        /// <summary>
        /// Unknown doubles as the not-yet-parsed marker. When the query string names no known type,
        /// ReportType repeats the parse on each read and still yields Unknown.
        /// </summary>
        private ReportTypes _reportType = ReportTypes.Unknown;
        private string _favoriteReportGuid;
        private string _fileName;

        /// <summary>
        /// Imported statistics range, read from Session by ImportedStatsStartDate and
        /// ImportedStatsEndDate. MinValue stands for no data, so the separate Determined flags are
        /// what record that the Session lookup already ran for this request.
        /// </summary>
        private DateTime _importedStatsStartDate = DateTime.MinValue;
        private DateTime _importedStatsEndDate = DateTime.MinValue;
        private bool _importedStatsStartDateDetermined;
        private bool _importedStatsEndDateDetermined;

        /// <summary>
        /// Working copies of the dates the user last picked. MinValue means the getter has not yet
        /// consulted Session; the getters and setters keep these fields and the Session entries in
        /// step.
        /// </summary>
        private DateTime _lastSelectedStartDate = DateTime.MinValue;
        private DateTime _lastSelectedEndDate = DateTime.MinValue;

        private string _subReportName;
        private string _reportId;

        /// <summary>
        /// Display name of the filter set in effect. It is set only as a side effect of reading
        /// ActiveFilterSetContent and is passed to the renderer next to the filter text.
        /// </summary>
        private string activeFilterSetName = "";
        /// <summary>
        /// GUID of the filter set to apply. The starting value equals the value of the None item
        /// that FillFilterSetList puts first, and ActiveFilterSetContent returns no filters for it.
        /// GenerateReport replaces it with the list's selection before rendering.
        /// </summary>
        private string activeFilterSet = "32A21FBCC3ED4d24A2E81ABB427296FC";


        #endregion

        #region Properties

        /// <summary>
        /// Raw value of the ReportType key, kept as typed. It is echoed into popup scripts and
        /// query strings, while ReportType parses a lowercased copy.
        /// </summary>
        private string ReportTypeStr
        {
            get
            {
                if (_reportTypeStr == null)
                    _reportTypeStr = Request.QueryString["ReportType"] ?? "";

                return _reportTypeStr;
            }
        }

        private ReportTypes ReportType
        {
            get
            {
                if (_reportType == ReportTypes.Unknown)
                {
                    // Matched case-insensitively, so the values Favorite and FAVORITE both give
                    // Favorite. Any other text, or an empty value, stays Unknown and matches no
                    // case in Page_Load's initializer switch or in GenerateReport's switch.
                    switch (ReportTypeStr.ToLowerInvariant())
                    {
                        case "reportitem":
                            _reportType = ReportTypes.ReportItem;
                            break;
                        case "interactive":
                            _reportType = ReportTypes.Interactive;
                            break;
                        case "favorite":
                            _reportType = ReportTypes.Favorite;
                            break;
                        case "custom":
                            _reportType = ReportTypes.Custom;
                            break;
                        case "standard":
                            _reportType = ReportTypes.Standard;
                            break;
                        default:
                            _reportType = ReportTypes.Unknown;
                            break;
                    }
                }

                return _reportType;
            }
        }

        /// <summary>
        /// Shorthand checks against the parsed ReportType. Each inherits its Unknown handling, so
        /// all four are false when the type is missing or not recognized.
        /// </summary>
        private bool IsFavoriteReport
        {
            get { return ReportType == ReportTypes.Favorite; }
        }

        private bool IsCustomReport
        {
            get { return ReportType == ReportTypes.Custom; }
        }

        private bool IsInteractiveReport
        {
            get { return ReportType == ReportTypes.Interactive; }
        }

        private bool IsReportItem
        {
            get { return ReportType == ReportTypes.ReportItem; }
        }

        /// <summary>
        /// Key of the saved favorite to load. InitializeFavoriteReport passes it to
        /// GetFavoriteReport and also embeds it, JsEncoded, in the delete popup call.
        /// </summary>
        private string FavoriteReportGuid
        {
            get
            {
                if (_favoriteReportGuid == null)
                    _favoriteReportGuid = Request.QueryString["FavoriteReport"] ?? "";

                return _favoriteReportGuid;            
            }
        }     
   
        
        /// <summary>
        /// Interactive file path from the File key. A non-empty value makes Page_Load generate an
        /// interactive report on first load, and InitializeInteractiveReport copies it into
        /// txtFilename.
        /// </summary>
        private string FileName
        {
            get 
            {
                if (_fileName == null)
                    _fileName = Request.QueryString["File"] ?? "";

                return _fileName;  
            }
        }


        /// <summary>
        /// Resolved once per request. Session holds the start as a Windows file time in a long. A
        /// missing entry or 0 gives MinValue; any other number is converted as UTC, so the result
        /// has Kind Utc.
        /// </summary>
        private DateTime ImportedStatsStartDate
        {
            get
            {
                if (!_importedStatsStartDateDetermined)
                {
                    long fileTime = 0;
                    if (Session["statsStartDate"] != null)
                    {
                        // A Session value that is not a boxed long fails the cast. The empty catch
                        // leaves fileTime at 0, which becomes MinValue below.
                        try { fileTime = (long)Session["statsStartDate"]; }
                        catch { }
                    }

                    if (fileTime == 0)
                        _importedStatsStartDate = DateTime.MinValue;
                    else
                        _importedStatsStartDate = DateTime.FromFileTimeUtc(fileTime);

                    _importedStatsStartDateDetermined = true;
                }

                return _importedStatsStartDate;
            }
        }

        /// <summary>
        /// Same scheme as the start date, applied to Session["statsEndDate"]: missing or 0 gives
        /// MinValue, otherwise the file time converted as UTC, worked out once per request.
        /// </summary>
        private DateTime ImportedStatsEndDate
        {
            get
            {
                if (!_importedStatsEndDateDetermined)
                {
                    long fileTime = 0;
                    if (Session["statsEndDate"] != null)
                        fileTime = (long)Session["statsEndDate"];

                    if (fileTime == 0)
                        _importedStatsEndDate = DateTime.MinValue;
                    else
                        _importedStatsEndDate = DateTime.FromFileTimeUtc(fileTime);

                    _importedStatsEndDateDetermined = true;
                }

                return _importedStatsEndDate;
            }
        }


        /// <summary>
        /// Report identifier for ReportItem and Standard pages. It selects the report to render and
        /// forms the help key; for example, ReportItem with SubReportName pages gives the help ID
        /// ReportItem_pages.
        /// </summary>
        private string SubReportName
        {
            get 
            {
                if (_subReportName == null)
                    _subReportName = Request.QueryString["SubReportName"] ?? "";

                return _subReportName;            
            }
        }

        /// <summary>
        /// GUID of the custom report from the ReportId key. It is used to load the report's
        /// defaults and to build the edit and delete actions.
        /// </summary>
        private string ReportId
        {
            get
            {
                if (_reportId == null)
                    _reportId = Request.QueryString["ReportId"] ?? "";

                return _reportId;            
            }
        }


        /// <summary>
        /// Kept in ViewState so the interactive question last generated survives postbacks.
        /// AllPostbackInitialization uses it to pick the help topic before the list is read. An
        /// absent entry reads as an empty string.
        /// </summary>
        private string SelectedInteractiveReport
        {
            get
            {
                object selREport = ViewState["SelectedInteractiveReport"];
                if (selREport == null)
                    return "";
                else
                    return (string)selREport;
            }
            set
            {
                ViewState["SelectedInteractiveReport"] = value;
            }
        }
        
        private DateTime LastSelectedStartDate
        {
            get
            {
                // Lookup order is the cached field, then Session, then the user's default date
                // range. The last case fills both dates at once through the out parameters and
                // writes both to Session, so the end-date getter then finds them without
                // recomputing.
                if (_lastSelectedStartDate == DateTime.MinValue)
                {
                    if (Session["lastSelectedStartDate"] != null)
                    {
                        _lastSelectedStartDate = (DateTime)Session["lastSelectedStartDate"];
                    }
                    else
                    {
                        ReportRequest.GetDateRange(CurrentUser.DefaultDateRange, out _lastSelectedStartDate, out _lastSelectedEndDate);
                        Session["lastSelectedStartDate"] = _lastSelectedStartDate;
                        Session["lastSelectedEndDate"] = _lastSelectedEndDate;
                    }
                    // If the default range still gives MinValue, the start falls back to six days
                    // before now. With now as the end, that is a seven-day span counting both
                    // ends.
                    if (_lastSelectedStartDate == DateTime.MinValue)
                        _lastSelectedStartDate = DateTime.Now.AddDays(-6);
                }
                return _lastSelectedStartDate;
            }
            set
            {
                // The setter updates the field and Session together, so later requests start from
                // this date.
                _lastSelectedStartDate = value;
                Session["lastSelectedStartDate"] = value;
            }
        }

        /// <summary>
        /// Mirror of LastSelectedStartDate: field, then Session, then the user's default range,
        /// which refreshes both fields and both Session entries.
        /// </summary>
        private DateTime LastSelectedEndDate
        {
            get
            {
                if (_lastSelectedEndDate == DateTime.MinValue)
                {
                    if (Session["lastSelectedEndDate"] != null)
                    {
                        _lastSelectedEndDate = (DateTime)Session["lastSelectedEndDate"];
                    }
                    else
                    {
                        ReportRequest.GetDateRange(CurrentUser.DefaultDateRange, out _lastSelectedStartDate, out _lastSelectedEndDate);
                        Session["lastSelectedStartDate"] = _lastSelectedStartDate;
                        Session["lastSelectedEndDate"] = _lastSelectedEndDate;
                    }
                    // The fallback end is the current moment, pairing with the start fallback of
                    // six days earlier.
                    if (_lastSelectedEndDate == DateTime.MinValue)
                        _lastSelectedEndDate = DateTime.Now;
                }
                return _lastSelectedEndDate;
            }
            set
            {
                _lastSelectedEndDate = value;
                Session["lastSelectedEndDate"] = value;
            }
        }

        /// <summary>
        /// Page the user lands on after deleting the report, set by InitializeFavoriteReport and
        /// InitializeCustomReport. ViewState keeps it across postbacks, and an unset value reads as
        /// an empty string.
        /// </summary>
        public string DeleteRedirectUrl
        {
            get { return (string)(ViewState["DeleteRedirectUrl"] ?? ""); }
            set { ViewState["DeleteRedirectUrl"] = value; }
        }

        /// <summary>
        /// Querystring variable indicating if the left menu needs to refresh.
        /// Usually set to true after adding/deleting custom reports or favorites.
        /// </summary>
        public bool RefreshLeftMenu
        {
            get
            {
                string sPostBack = Request.QueryString["RefreshMenu"];
                // Any casing of true turns the reload on; a missing key or any other text gives
                // false.
                if (!string.IsNullOrEmpty(sPostBack) && sPostBack.ToLowerInvariant() == "true")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Postback script equivalent to clicking btnGenerateReport2, or an empty string while that
        /// button is hidden, for example after HideChartControls ran for a site without imported
        /// data.
        /// </summary>
        public string EnterPressed
        {
            get
            {
                if (btnGenerateReport2.Visible)
                    return ClientScript.GetPostBackEventReference(btnGenerateReport2, "");
                else
                    return "";
            }
        }

        public int SiteId
        {
            get { return CurrentUser.SiteID; }
        }

        #endregion

        #region Event Handlers

        override protected void OnInit(EventArgs e)
        {
            // Makes ASP.NET submit the values of disabled controls. The interactive button script
            // disables btnGenerateReport2 and btnInteractiveBrowse just before posting back.
            Form.SubmitDisabledControls = true;
            btnGenerateReport2.Focus();

            // Handlers are wired here, before base.OnInit, so every handler, Page_Load included,
            // is attached before the Load and postback-event stages run.
            btnEditReport.Click += new EventHandler(btnEditReport_Click);

            RadCalendar1.DayRender += new Telerik.WebControls.Base.Calendar.Events.DayRenderEventHandler(RadCalendar1_DayRender);
            btnShowDateRange.Click += new EventHandler(btnShowDateRange_Click);
            btnShowCalendar.Click += new EventHandler(btnShowCalendar_Click);
            btnGenerateReport2.Click += new EventHandler(this.btnGenerateReport2_Click);
            btnGenerateReport.Click += new EventHandler(this.btnGenerateReport_Click);

            this.Load += new EventHandler(this.Page_Load);

            base.OnInit(e);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Unauthenticated requests go to the login page. Response.Redirect ends the request
            // here, so nothing below runs for them.
            if (!Authentication.ActiveAccount.Authenticated)
                Response.Redirect(string.Format(WebPath.VirtualAppPath + "Login.aspx"));

            // Include visifire chart for IE
            ScriptManager.RegisterClientScriptInclude(Page, GetType(), "Visifire", WebPath.VirtualAppPath + "HelperClasses/ChartRendering/Visifire3.js");

            // used to set up the chart rendering
            Session["idCounter"] = 0;

            // setup all postback actions
            AllPostbackInitialization();

            // Hide features for restricted licenses
            if (Licensing.Functionality != FunctionalityKeyType.Enterprise && Licensing.ProductLicense.SiteLicenses != 1)
                btnSendEmail.Visible = false;

            // First-load setup only. On postbacks the controls keep their state, and reports are
            // generated by the button handlers instead.
            if (!IsPostBack)
            {
                // A start of MinValue (no Session value) or equal to the fixed year-1900 value is
                // treated as no imported statistics. The options are hidden, the import status is
                // reported, and the early return also skips the chart-row check and the menu
                // reload below.
                if (ImportedStatsStartDate == DateTime.MinValue || ImportedStatsStartDate == new DateTime(1900, 1, 1).Date)
                {
                    HideChartControls();
                    DetectImportError();
                    return;
                }
                else
                {
                    // initialize the specified report type
                    switch (ReportType)
                    {
                        case ReportTypes.ReportItem:
                            InitializeReportItemReport();
                            break;
                        case ReportTypes.Standard:
                            InitializeStandardReport();
                            break;
                        case ReportTypes.Custom:
                            InitializeCustomReport();
                            break;
                        case ReportTypes.Favorite:
                            InitializeFavoriteReport();
                            break;
                        case ReportTypes.Interactive:
                            InitializeInteractiveReport();
                            break;
                        default:
                            break;
                    }

                    // if autoreports are disabled, don't autogenerate
                    bool autoGenerate = (ReportType != ReportTypes.Interactive);
                    // Outcome by type: Interactive generates only when the File key is non-empty.
                    // ReportItem and Standard follow the user's AutoGenReports setting and
                    // otherwise show instructions in ResultSuccess. Favorite, Custom and Unknown
                    // always generate. For example, Standard with AutoGenReports off shows the
                    // instructions and waits for a generate button click.
                    if (autoGenerate)
                    {
                        if (ReportType == ReportTypes.ReportItem || ReportType == ReportTypes.Standard)
                        {
                            if (!CurrentUser.AutoGenReports)
                            {
                                autoGenerate = false;
                                ResultSuccess = PageString("NoAutoGen_Instructions");
                            }
                        }
                    }
                    if (ReportType == ReportTypes.Interactive && FileName != "")
                        autoGenerate = true;

                    if (autoGenerate)
                        GenerateReport();
                }
            }

            // if one of the values is visible, make sure to show the parent as well, and vice-versa
            if (!lstValue1.Visible && !lstValue2.Visible)
                trChart.Visible = false;

            // Runs on first loads and postbacks alike whenever RefreshMenu=true is in the URL,
            // asking the parent frame's UpdateSection to reload the left menu.
            if (RefreshLeftMenu)
                ScriptManager.RegisterStartupScript(Page, GetType(), "ReloadMenu", "parent.UpdateSection('reload');", true);
        }
        
        /// <summary>
        /// Builds the message shown when no imported data exists. A failed status query gives the
        /// cannot-connect text, and no status row gives the no-data text. Otherwise a non-empty
        /// errors column is shown as stored, or failing that a processing message, naming the
        /// current action when one is recorded. Impersonating users get an extra hint line in the
        /// cannot-connect and stored-error cases.
        /// </summary>
        private void DetectImportError()
        {
            string error = "";
            string detectedError = "";
            string actionText = "";
            try
            {
                // The query text embeds the numeric site ID in the SiteCurrentStatus call. Any
                // exception here, including one from reading a column of the returned row, is
                // handled by the catch below.
                DataTable dtStatus = ServiceCommunication.ExecuteQueryOnSite(Authentication.ActiveAccount.SiteID.ToString(), "select * from SiteCurrentStatus(" + Authentication.ActiveAccount.SiteID.ToString() + ")").TableData;
                if (dtStatus.Rows.Count == 0)
                {
                    error = GlobalString("@ErrorNoImportedData");
                }
                else
                {
                    // The action name picks a resource key, and currentActionData fills its
                    // placeholder; an action X gives the key @SiteStatus_X formatted with that
                    // row's data.
                    string action = dtStatus.Rows[0]["currentAction"].ToString();
                    if (action == "")
                        actionText = "";
                    else
                        actionText = string.Format(GlobalString("@SiteStatus_" + action), dtStatus.Rows[0]["currentActionData"].ToString());

                    // Line breaks in the stored error text become double HTML breaks, so each
                    // entry shows as its own paragraph.
                    detectedError = dtStatus.Rows[0]["errors"].ToString().Replace("\r\n", "<br><br>");
                }
            }
            catch
            {
                error = GlobalString("@ErrorCannotConnect");
                if (Authentication.IsImpersonating)
                    error += "<br><br>" + GlobalString("@ErrorCannotConnectMore");
            }

            // error is still empty only when a status row was read, so a stored error text takes
            // priority over the generic processing message.
            if (error == "" && detectedError.Trim().Length > 0)
            {
                error = detectedError;
                if (Authentication.IsImpersonating)
                    error += "<br><br>" + GlobalString("@Error_MoreAssistance");
            }
            
            // With neither a failure nor a stored error, a processing message is shown; it names
            // the action when actionText was built.
            if (error == "")
            {
                if (actionText != "")
                    error = string.Format(GlobalString("@ErrorProcessingLogsActionKnown"), actionText);
                else
                    error = GlobalString("@ErrorProcessingLogs");
            }

            ResultFailure = error;
        }


        /// <summary>
        /// Hides the generate button and every option row. Page_Load uses it when the site has no
        /// imported statistics, so no report can be requested.
        /// </summary>
        private void HideChartControls()
        {
            btnGenerateReport2.Visible = false;
            trFilterSet.Visible = false;
            trSpiderFilter.Visible = false;
            trGenerateReport.Visible = false;
            trSort.Visible = false;
            trMaxRows.Visible = false;
            trChart.Visible = false;
            trVal1.Visible = false;
            trVal2.Visible = false;
        }

        /// <summary>
        /// Replaces the default click of btnGenerateReport2 with a client function. The function
        /// locks the fields, shows the generating message, disables both buttons and then posts
        /// back itself. Returning false stops the browser's own submit, so only the scripted
        /// postback happens. ClientID values are read at run time because naming containers change
        /// the rendered IDs.
        /// </summary>
        private void SetupInteractiveButtonScript()
        {
            // txtFilename gets the focus helper and the Enter-key handler used by the page script.
            txtFilename.Attributes["onfocus"] = "FieldFocus(this)";
            txtFilename.Attributes["onkeypress"] = "EnterKeyCheck";

            string postbackFunc = ClientScript.GetPostBackEventReference(btnGenerateReport2, "");
            string createScriptBlock = "function GetReportButton2Function()\r\n" +
                "\t\t\t\t{\r\n" +
                "\t\t\t\t\tlockFields = true;\r\n" +
                "\t\t\t\t\tdocument.getElementById(\"" + lblGeneratingReportSection.ClientID + "\").style.display = \"inline\";\r\n" +
                "\t\t\t\t\tdocument.getElementById(\"" + btnGenerateReport2.ClientID + "\").disabled = true;\r\n" +
                "\t\t\t\t\tdocument.getElementById(\"" + btnInteractiveBrowse.ClientID + "\").disabled = true;\r\n" +
                "\t\t\t\t\t" + postbackFunc + ";\r\n" +
                "\t\t\t\t\treturn false;\r\n" +
                "\t\t\t\t}";

            ScriptManager.RegisterClientScriptBlock(Page, GetType(), "GetReportButton2Event", createScriptBlock, true);

            btnGenerateReport2.Attributes["onclick"] = "GetReportButton2Function()";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every request, first loads and postbacks, to rebuild state that is not kept
        /// between requests: the help topic, date-control setup, stylesheet links, button texts and
        /// popup scripts.
        /// </summary>
        private void AllPostbackInitialization()
        {
            // The calendar is seeded from the last selected dates only on first load, so a
            // postback keeps the user's new selection.
            if (!IsPostBack)
                SetupCalendar();

            // Help topic key: CustomReport for custom reports; Interactive, or Interactive_ plus
            // the question once one was generated; otherwise the type name plus SubReportName,
            // such as Standard_traffic.
            if (ReportType == ReportTypes.Custom)
                ExtraHelpID = "CustomReport";
            else if (ReportType == ReportTypes.Interactive)
            {
                string quest = SelectedInteractiveReport;
                if (quest.HasValue())
                    ExtraHelpID = ReportType.ToString() + "_" + quest;
                else
                    ExtraHelpID = "Interactive";
            }
            else
                ExtraHelpID = ReportType.ToString() + "_" + SubReportName;

            RadHelper.Setup(RadSplitter1, Page);
            RadHelperStats.Setup(RadCalendar1, Page);
            RadHelperStats.Setup(RadEndDate, this as CustomPage);
            RadHelperStats.Setup(RadStartDate, this as CustomPage);
            // Each date popup button calls OpenDatePicker with its own control's client ID.
            RadEndDate.DatePopupButton.Attributes.Add("onclick", string.Format("return OpenDatePicker({0},'{1}');", RadEndDate.ClientID, "cal"));
            RadStartDate.DatePopupButton.Attributes.Add("onclick", string.Format("return OpenDatePicker({0},'{1}');", RadStartDate.ClientID, "cal"));
            AddDatePickerCssHeader();
            
            ScriptManager.RegisterStartupScript(Page, GetType(), "UpdateJS2", "AddEvent();", true);

            SetControlText();
            // Before any report is generated, the three buttons carry the NoReport ID.
            // GenerateReport rebuilds them with the report actually shown.
            SetupButtonClientClick("export", "NoReport");
            SetupButtonClientClick("email", "NoReport");
            SetupButtonClientClick("print", "NoReport");
        }

        #region Report Init

        /// <summary>
        /// Prepares a single report item: the row, sort, chart and filter-set lists; the spider
        /// filter row only when ShowSpiderFilter allows it; and the add-to-favorites script for
        /// SubReportName.
        /// </summary>
        private void InitializeReportItemReport()
        {
            FillRowsList();
            FillSortList(SubReportName);
            FillChartList(SubReportName);
            FillFilterSetList();

            bool showSpiderFilter = ShowSpiderFilter(SubReportName);
            if (showSpiderFilter)
                FillSpiderFilterList();
            else
                trSpiderFilter.Visible = false;

            if (IsFavoriteReport)
                btnAddToFavorites.Visible = false;
            else
            {
                btnAddToFavorites.Visible = true;
                SetupFavoritesButton(SubReportName);
            }
        }

        private void InitializeFavoriteReport()
        {
            // Loads the saved favorite and shows edit and delete actions in place of
            // add-to-favorites. The GUID is JsEncoded because it sits inside a quoted script
            // argument.
            FavoriteReportRequest favoriteReport = GetFavoriteReport(FavoriteReportGuid);
            btnAddToFavorites.Visible = false;
            btnEditReport.Visible = true;
            btnDeleteReport.Visible = true;
            btnDeleteReport.ClientSideScriptOnClick = string.Format("DeleteReportPopup('favorite', '{0}');", JsEncode(FavoriteReportGuid));

            FillRowsList();
            FillFilterSetList();

            // The layout follows the favorite's stored report type, not the page's Favorite type.
            // A report-item favorite for report abc redirects after deletion to
            // frmViewReports.aspx?ReportType=ReportItem&subReportName=abc, with the ID
            // URL-encoded.
            switch (favoriteReport.reportType.ToLowerInvariant())
            {
                case "reportitem":
                    DeleteRedirectUrl = string.Format("frmViewReports.aspx?ReportType=ReportItem&subReportName={0}", HttpUtility.UrlEncode(favoriteReport.reportId));
                    FillSortList(favoriteReport.reportId);
                    FillChartList(favoriteReport.reportId);

                    bool showSpiderFilter = ShowSpiderFilter(favoriteReport.reportId);
                    if (showSpiderFilter)
                        FillSpiderFilterList();
                    else
                        trSpiderFilter.Visible = false;
                    break;
                case "interactive":
                    DeleteRedirectUrl = string.Format("frmViewReports.aspx?ReportType=Interactive&file={0}", HttpUtility.UrlEncode(favoriteReport.interactiveFilePath));

                    // Interactive favorites switch to the data-mining layout, select the stored
                    // question and restore the file path, hiding the per-item chart, sort and
                    // spider rows.
                    divDataMining1.Visible = true;
                    tblDataMining2.Visible = true;
                    trGenerateReport.Visible = false;
                    trSort.Visible = false;
                    trChart.Visible = false;
                    trVal1.Visible = false;
                    trVal2.Visible = false;
                    trSpiderFilter.Visible = false;

                    FillInteractiveReportsList();
                    SetListValue(lstInteractiveReports, favoriteReport.reportId);
                    txtFilename.Text = favoriteReport.interactiveFilePath;
                    break;
                default:
                    break;
            }
            // Applied after the lists are filled, because SetListValue can only select items that
            // already exist.
            SetFavoriteReportValues(favoriteReport);
        }

        private void InitializeCustomReport()
        {
            // Custom reports expose only the date range, filter set and generation; the sort,
            // chart, row-count and spider options are hidden.
            btnEditReport.Visible = true;
            btnDeleteReport.Visible = true;

            trSort.Visible = false;
            trChart.Visible = false;
            trVal1.Visible = false;
            trVal2.Visible = false;
            trMaxRows.Visible = false;
            trSpiderFilter.Visible = false;

            btnAddToFavorites.Visible = false;
            btnDeleteReport.ClientSideScriptOnClick = string.Format("DeleteReportPopup('custom', '{0}');", JsEncode(ReportId));

            DeleteRedirectUrl = "frmCustomReport.aspx";

            FillRowsList();
            FillFilterSetList();

            // Defaults come from the stored custom report. They are read after FillFilterSetList
            // so that a locked filter set can be selected.
            CustomReport cr = GetCustomReport(ReportId);

            SetCustomReportValues(cr);
        }    
        
        /// <summary>
        /// Standard reports offer only the row count and the filter set.
        /// </summary>
        private void InitializeStandardReport()
        {
            trSort.Visible = false;
            trChart.Visible = false;
            trVal1.Visible = false;
            trVal2.Visible = false;
            trSpiderFilter.Visible = false;

            btnAddToFavorites.Visible = false;

            FillRowsList();

            FillFilterSetList();
        }

        private void InitializeInteractiveReport()
        {
            // Shows the interactive controls and hides the generate row and per-item options;
            // interactive reports take those values from the report configuration instead.
            divDataMining1.Visible = true;
            tblDataMining2.Visible = true;
            trGenerateReport.Visible = false;
            trSort.Visible = false;
            trChart.Visible = false;
            trVal1.Visible = false;
            trVal2.Visible = false;
            trSpiderFilter.Visible = false;

            btnAddToFavorites.Visible = true;
            
            // The question list is filled before SetupFavoritesButton, so its SelectedValue is the
            // mine preselection or the first question.
            FillInteractiveReportsList();
            FillRowsList();
            FillFilterSetList();

            SetupFavoritesButton(lstInteractiveReports.SelectedValue);
            // The browse button carries the current date range as query values.
            SetInteractiveBrowseButtonScript();

            txtFilename.Text = FileName;   
        }

        #endregion

        #region Filter Fill

        private void FillRowsList()
        {
            // Builds the row-count list from the comma-separated RowOptionsList. Entries that are
            // not integers are dropped, and 0 is shown with the all-rows text. For "10, 50,0,x"
            // the items are 10, 50 and all rows, with values 10, 50 and 0.
            ConfigSettings settings = AppConfigFile.Settings;
            string[] rowOptions = settings.RowOptionsList.Split(',');
            int numRows;
            string theText;
            foreach (string rowString in rowOptions)
            {
                numRows = 0;
                if (int.TryParse(rowString, out numRows))
                {
                    theText = numRows == 0 ? GlobalString("@AllRows") : rowString.Trim();
                    lstMaxRows.Items.Add(new ListItem(theText, numRows.ToString()));
                }
            }
            SetListValue(lstMaxRows, CurrentUser.DefaultRowCount.ToString());
        }

        private void FillSortList(string reportId)
        {
            // Sort options come from the report item's columns that define a SortString. Only the
            // ReportItem page type fills them, and an empty list hides the sort row.
            if (ReportType == ReportTypes.ReportItem)
            {
                ReportItem ri = Global.ReportConfig.GetReportItem(reportId);

                foreach (SmarterStats.Config.V3.TableColumn tc in ri.TableColumns)
                {
                    if (tc.SortString != null && tc.SortString != "")
                    {
                        string theText = "";
                        // Header text comes from HeaderResourceID when set, else from the column
                        // ID, under the @ReportHeader_ prefix, and <br> becomes a space for the
                        // one-line list. Values are lowercased to match the lowercased DefaultSort
                        // preselected below.
                        if (tc.HeaderResourceID != "")
                            theText = ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.HeaderResourceID);
                        else
                            theText = ResourceManager.GetGlobalResourceString("@ReportHeader_" + tc.ColumnID);
                        lstSort.Items.Add(new ListItem(theText.Replace("<br>", " "), tc.SortString.ToLowerInvariant()));
                    }
                }

                SetListValue(lstSort, ri.DefaultSort.ToLowerInvariant());
            }

            if (lstSort.Items.Count == 0)
                trSort.Visible = false;
        }

        private void FillChartList(string reportId)
        {
            // With charts turned off for the user, all three chart rows are hidden and no lists
            // are filled.
            if (!CurrentUser.ShowCharts)
            {
                trChart.Visible = false;
                trVal1.Visible = false;
                trVal2.Visible = false;
                return;
            }

            string renderEngine = "";

            // Both value lists begin with a None item of empty value, so a count of one means no
            // chartable column was found.
            lstValue1.Items.Add(new ListItem(GlobalString("@None"), ""));
            lstValue2.Items.Add(new ListItem(GlobalString("@None"), ""));
            ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
            renderEngine = ri.ChartRenderEngine;
            // Chart types are offered only for the DEFAULT engine. With any other engine, lstChart
            // stays empty and its row is hidden at the end.
            if (ri.ChartRenderEngine == "DEFAULT")
            {
                // Body type 1 gets the doughnut types and no 3D line. A configured LINE3D is
                // mapped to LINE so the preselection finds an item.
                if (CurrentUser.ChartBodyType == 1)
                {
                    lstChart.Items.Add(new ListItem(GlobalString("@None"), "NONE"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Bar3D"), "BAR3D"));
                    lstChart.Items.Add(new ListItem(PageString("ChartBar2D"), "BAR"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_LineFlat"), "LINE"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Pie3D"), "PIE3D"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_PieFlat"), "PIE"));
                    //doughnut renderer
                    lstChart.Items.Add(new ListItem(PageString("ChartType_Doughnut3D"), "DOUGHNUT3D"));
                    lstChart.Items.Add(new ListItem(PageString("ChartType_DoughnutFlat"), "DOUGHNUT"));
                    if (ri.ChartRenderInfo == "LINE3D")
                        ri.ChartRenderInfo = "LINE";

                    if (ri.ChartRenderInfo != "")
                        SetListValue(lstChart, ri.ChartRenderInfo);
                }
                else
                {
                    lstChart.Items.Add(new ListItem(GlobalString("@None"), "NONE"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Bar3D"), "BAR3D"));
                    lstChart.Items.Add(new ListItem(PageString("ChartBar2D"), "BAR"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Line3D"), "LINE3D"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_LineFlat"), "LINE"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_Pie3D"), "PIE3D"));
                    lstChart.Items.Add(new ListItem(GlobalString("@ChartType_PieFlat"), "PIE"));               
                    if (ri.ChartRenderInfo != "")
                        SetListValue(lstChart, ri.ChartRenderInfo);
                }
            }

            // Every column marked CanChart is offered in both value lists, keyed by its lowercased
            // column ID.
            foreach (SmarterStats.Config.V3.TableColumn tc in ri.TableColumns)
            {
                if (tc.CanChart)
                {
                    string resourceGlobalString;
                    if (string.IsNullOrEmpty(tc.HeaderResourceID))
                        resourceGlobalString = "@ReportHeader_" + tc.ColumnID;
                    else
                        resourceGlobalString = "@ReportHeader_" + tc.HeaderResourceID;
                    string theText = GlobalString(resourceGlobalString).Replace("<br>", " ");
                    lstValue1.Items.Add(new ListItem(theText, tc.ColumnID.ToLowerInvariant()));
                    lstValue2.Items.Add(new ListItem(theText, tc.ColumnID.ToLowerInvariant()));
                }
            }

            // The first two ChartYColumns entries preselect the two value lists; later entries are
            // ignored, and a failing selection is swallowed. For "Hits, Visits" the lists select
            // hits and visits.
            string[] yCols = ri.ChartYColumns.Split(',');
            for (int i = 0; i < yCols.Length; i++)
            {
                try
                {
                    switch (i)
                    {
                        case 0:
                            SetListValue(lstValue1, yCols[0].Trim().ToLowerInvariant());
                            break;
                        case 1:
                            SetListValue(lstValue2, yCols[1].Trim().ToLowerInvariant());
                            break;
                        default:
                            break;
                    }
                }
                catch { }
            }

            // These two report IDs never show chart options.
            switch (reportId.Trim().ToLowerInvariant())
            {
                case "pages_notindexed":
                case "pages_indexed_nothitbypeople":                
                    trChart.Visible = false;
                    trVal1.Visible = false;
                    trVal2.Visible = false;
                    break;
            }
           

            // Visibility follows the counts. The chart row needs a type besides None, and value 1
            // needs one chartable column. Value 2 needs at least two chartable columns (more than
            // two items with None) and the DEFAULT engine; one chartable column gives lstValue2
            // two items, so its row is hidden.
            if (lstChart.Items.Count <= 1)
                trChart.Visible = false;
            if (lstValue1.Items.Count <= 1)
                trVal1.Visible = false;

            if (lstValue2.Items.Count <= 2 || renderEngine != "DEFAULT")
                trVal2.Visible = false;
        }


        private void FillFilterSetList()
        {
            // The None item carries the same value activeFilterSet starts with, which
            // ActiveFilterSetContent maps to no filters.
            lstFilterSet.Items.Add(new ListItem(GlobalString("@None"), "32A21FBCC3ED4d24A2E81ABB427296FC"));

            string itemText;
            foreach (FilterSet fs in CurrentUser.filterSets)
            {
                // Names are cut by SizeDownString(13), and when the result is shorter than the
                // name, ... marks the cut. The item value keeps the full GUID.
                itemText = fs.name.SizeDownString(13);
                if(itemText.Length < fs.name.Length)
                    itemText += "...";
                lstFilterSet.Items.Add(new ListItem(itemText, fs.guid));
            }
        }

        private void FillSpiderFilterList()
        {
            // The first item has an empty value. ShowReport passes a spider filter only when an
            // item after it is chosen.
            lstSpiderFilter.Items.Add(new ListItem(GlobalString("@AllSpiders"), ""));

            string itemText;
            foreach (string s in SpidersList.Spiders)
            {
                // Same cut-and-ellipsis rule as the filter sets, at 18 characters; the value keeps
                // the full spider name.
                itemText = s.SizeDownString(18);
                if (itemText.Length < s.Length)
                    itemText += "...";
                lstSpiderFilter.Items.Add(new ListItem(itemText, s));
            }
        }

        /// <summary>
        /// Fill the Interactive Reports list
        /// </summary>
        private void FillInteractiveReportsList()
        {
            // Please let the page know to handle them in specific ways by adding the prefix to your reports "INT_".
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DailyActivity"), "INT_DailyActivity"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_DirectReferrers"), "INT_DirectReferrers"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_InitialReferrers"), "INT_InitialReferrers"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_IPBandwidth"), "INT_IPBandwidth"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_EntryPages"), "INT_EntryPages"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_ExitPages"), "INT_ExitPages"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_VisitsBeforeHit"), "INT_VisitsBeforeHit"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryStrings"), "INT_QueryStrings"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_QueryItems"), "INT_QueryItems"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByIP"), "INT_TopPathsByIP"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopFilesByIP"), "INT_TopFilesByIP"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopIPsByFile"), "INT_TopIPsByFile"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_TopPathsByVisitorsToPage"), "INT_TopPathsByVisitorsToPage"));
            lstInteractiveReports.Items.Add(new ListItem(GlobalString("@InteractiveQuestions_GeoGraphicsByFile"), "INT_GeographicsByFile"));

            // A mine query value preselects that question, matched against item values such as
            // INT_ExitPages.
            if (Request.QueryString["mine"] != null)
            {
                SetListValue(lstInteractiveReports, Request.QueryString["mine"]);
            }
        }

        #endregion

        #region Reload data from favorite or custom report requests

        /// <summary>
        /// Applies a favorite's saved settings. The date range comes from its saved range type
        /// through ReportRequest.GetDateRange, and any failure there leaves the date widgets
        /// unchanged.
        /// </summary>
        private void SetFavoriteReportValues(FavoriteReportRequest favoriteReport)
        {
            try
            {
                DateTime startDate = DateTime.Now;
                DateTime endDate = DateTime.Now;

                ReportRequest.GetDateRange(favoriteReport.dateRangeType, out startDate, out endDate);

                SetDateRange(
                    startDate,
                    endDate
                    );
            }
            catch { }

            SetListValue(lstMaxRows, favoriteReport.rowCount.ToString());
            SetListValue(lstSort, favoriteReport.sortBy);
            SetListValue(lstChart, favoriteReport.chartType);
            SetListValue(lstValue1, favoriteReport.chartValue1);
            SetListValue(lstValue2, favoriteReport.chartValue2);
            SetListValue(lstSpiderFilter, favoriteReport.spiderFilter);
            // The saved filter set becomes active only when it has a value and SetListValue
            // reports that it selected it; otherwise activeFilterSet keeps its value.
            if (favoriteReport.filterSetGuid.HasValue() && SetListValue(lstFilterSet, favoriteReport.filterSetGuid))
            {
                activeFilterSet = favoriteReport.filterSetGuid;
            }
        }

        private void SetCustomReportValues(CustomReport customReport)
        {
            try
            {
                DateTime startDate = DateTime.Now;
                DateTime endDate = DateTime.Now;

                ReportRequest.GetDateRange(customReport.defaultDateRange, out startDate, out endDate);

                SetDateRange(
                    startDate,
                    endDate
                    );
            }
            catch { }

            try
            {
                // A locked filter set is selected and made active; without the lock, the
                // filter-set row is hidden. Exceptions are ignored, leaving the list at its
                // defaults.
                if (customReport.lockFilterSet)
                {
                    SetListValue(lstFilterSet, customReport.defaultFilterSetGuid);
                    activeFilterSet = customReport.defaultFilterSetGuid;
                }
                else
                {
                    trFilterSet.Visible = false;
                }
            }
            catch { }
        }

        #endregion

        #region Interface Setting Functions

        private void SetupCalendar()
        {
            // Navigation images come from the current theme's folder. The selection starts from
            // the last chosen dates, which come from Session or from the user's default range.
            RadCalendar1.RowHeaderImage = WebPath.VirtualSkinPath + Page.Theme + "/Images/misc/right.gif";
            RadCalendar1.ViewSelectorImage = WebPath.VirtualSkinPath + Page.Theme + "/Images/misc/right2.gif";
            RadCalendar1.EnableViewSelector = true;
            RadCalendar1.UseColumnHeadersAsSelectors = false;
            SetDateRangeToCalendar(LastSelectedStartDate, LastSelectedEndDate);
        }

        private void SetupFavoritesButton(string reportId)
        {
            // Every value placed inside the quoted script arguments goes through JsEncode. popupQs
            // captures the dates and selections current when this runs, so the favorite saves the
            // options in effect at that moment.
            string antiXss = JsEncode(txtFilename.Text);
            string popupQs = GetPopupQueryString(reportId);

            // Interactive pages call AddFavoritePopup_Interactive and others call
            // AddFavoritePopup, for example
            // AddFavoritePopup_Interactive('Interactive','INT_ExitPages','file','query').
            btnAddToFavorites.ClientSideScriptOnClick = string.Format("AddFavoritePopup{0}('{1}','{2}','{3}','{4}')", ReportType == ReportTypes.Interactive ? "_Interactive" : "", JsEncode(ReportTypeStr), JsEncode(reportId), antiXss, JsEncode(popupQs));
        }

        private void SetupButtonClientClick(string buttonType, string reportId)
        {
            string scriptText = "";
            string antiXss = JsEncode(txtFilename.Text);
            string popupQs = GetPopupQueryString(reportId);
            ButtonBarIcon button = null;
            // Maps the button type to its popup function and button. An unknown type leaves every
            // button unchanged.
            switch (buttonType)
            {
                case "export":
                    scriptText = "ExportReportPopup";
                    button = btnExport;
                    break;
                case "email":
                    scriptText = "EmailReportPopup";
                    button = btnSendEmail;
                    break;
                case "print":
                    scriptText = "PrintReportPopup";
                    button = btnPrint;
                    break;
                default:
                    break;
            }

            if (button == null)
                return;

            // The call shape matches the favorites script: type, report ID, file name and popup
            // query, each JsEncoded.
            button.ClientSideScriptOnClick = string.Format("{0}('{1}','{2}','{3}','{4}')", scriptText, JsEncode(ReportTypeStr), JsEncode(reportId), antiXss, JsEncode(popupQs));
        }

        private string GetPopupQueryString(string reportId)
        {
            // Builds the query for the export, email, print and favorite popups, such as
            // reportType=ReportItem&reportId=pages&StartDate=yyyy-MM-dd&EndDate=yyyy-MM-dd&Rows=25&Sort=...
            // . The type and ID are inserted without URL encoding, and the callers JsEncode the
            // whole string.
            string qs = string.Format("reportType={0}&reportId={1}", ReportTypeStr, reportId);

            DateTime start = DateTime.Now;
            DateTime stop = DateTime.Now;
            string errorText = "";
            // Dates are added only when TryGetDateRange succeeds. That call also stores them in
            // Session as the last selected dates.
            if (TryGetDateRange(out start, out stop, out errorText))
            {
                qs += string.Format("&StartDate={0}", start.ToString("yyyy-MM-dd"));
                qs += string.Format("&EndDate={0}", stop.ToString("yyyy-MM-dd"));
            }

            if (lstMaxRows.SelectedValue != null)
                qs += string.Format("&Rows={0}", lstMaxRows.SelectedValue);

            // Interactive reports hide the sort and chart lists, so those values come from the
            // report item's configuration, with the first two ChartYColumns entries as values 1
            // and 2.
            if (ReportType == ReportTypes.Interactive)
            {
                ReportItem ri = Global.ReportConfig.GetReportItem(reportId);
                if (ri != null)
                {
                    string[] chartValues = ri.ChartYColumns.Split(',');
                    qs += string.Format("&Sort={0}", ri.DefaultSort);
                    qs += string.Format("&ChartType={0}", ri.ChartRenderInfo);
                    qs += string.Format("&ChartValue1={0}", chartValues.Length > 0 ? chartValues[0] : "");
                    qs += string.Format("&ChartValue2={0}", chartValues.Length > 1 ? chartValues[1] : "");
                }
            }
            else
            {
                if (lstSort.SelectedValue != null)
                    qs += string.Format("&Sort={0}", lstSort.SelectedValue);
                if (lstChart.SelectedValue != null)
                    qs += string.Format("&ChartType={0}", lstChart.SelectedValue);
                if (lstValue1.SelectedValue != null)
                    qs += string.Format("&ChartValue1={0}", lstValue1.SelectedValue);
                if (lstValue2.SelectedValue != null)
                    qs += string.Format("&ChartValue2={0}", lstValue2.SelectedValue);
            }

            if (lstFilterSet.SelectedValue != null)
                qs += string.Format("&FilterSetGuid={0}", lstFilterSet.SelectedValue);

            // Only the spider filter value is URL-encoded here.
            if (lstSpiderFilter.SelectedValue != null)
                qs += string.Format("&SpiderFilter={0}", HttpUtility.UrlEncode(lstSpiderFilter.SelectedValue));

            return qs;
        }

        private void SetControlText()
        {
            // Button and label texts are set on every request from page and global resources.
            btnShowDateRange.Text = PageString("ShowDateRanges");
            btnGenerateReport.Text = GlobalString("@GetReport");
            btnGenerateReport2.Text = GlobalString("@GetReport");
            btnShowCalendar.Text = PageString("ShowCalendar");
            btnInteractiveBrowse.Text = GlobalString("@browsebutton");
            lblGeneratingReportSection.Text = string.Format("&nbsp;&nbsp;<FONT color\"red\">{0}</FONT>", PageString("GeneratingWaitMessage"));
        }

        private void AddDatePickerCssHeader()
        {
            // Adds the current theme's calendar and input stylesheets to the page header. This
            // runs on each request because controls added in code are not kept between requests.
            HtmlLink css1 = new HtmlLink();
            css1.Href = WebPath.VirtualSkinPath + Page.Theme + "/Controls/Calendar/Calendar.css";
            css1.Attributes.Add("rel", "stylesheet");
            css1.Attributes.Add("type", "text/css");
            Page.Header.Controls.Add(css1);
            css1 = new HtmlLink();
            css1.Href = WebPath.VirtualSkinPath + Page.Theme + "/Controls/Input/styles.css";
            css1.Attributes.Add("rel", "stylesheet");
            css1.Attributes.Add("type", "text/css");
            Page.Header.Controls.Add(css1);
        }

        #endregion

        #region Event Handlers

        private void btnEditReport_Click(object sender, System.EventArgs e)
        {
            string url = "";
            // Favorites open frmFavoriteReport by GUID, and custom reports open frmCustomReport
            // under VPath. Other types have no edit page, so the click does nothing.
            if (ReportType == ReportTypes.Favorite)
                url = string.Format("frmFavoriteReport.aspx?favoriteReportId={0}", FavoriteReportGuid);
            else if (ReportType == ReportTypes.Custom)
                url = string.Format("{0}Client/frmCustomReport.aspx?guid={1}", VPath, ReportId);

            if (url.Length > 0)
                Response.Redirect(url);
        }

        private void btnShowDateRange_Click(object sender, EventArgs e)
        {
            // The calendar's range is copied so the date pickers show the same dates when they
            // appear.
            CopyDateRangeFromCalendarToDatePicker();
            divCalendar.Visible = false;
            divDatePicker.Visible = true;
        }

        private void btnShowCalendar_Click(object sender, EventArgs e)
        {
            // The pickers' range is copied so the calendar shows the same dates when it reappears.
            CopyDateRangeFromDatePickerToCalendar();
            divCalendar.Visible = true;
            divDatePicker.Visible = false;
        }

        private void btnGenerateReport2_Click(object sender, EventArgs e)
        {
            // Generates as the main button does, then rebuilds the browse button script so it
            // carries the newly chosen dates.
            btnGenerateReport_Click(sender, e);
            SetInteractiveBrowseButtonScript();
        }

        private void btnGenerateReport_Click(object sender, EventArgs e)
        {
            GenerateReport();
        }

        private void RadCalendar1_DayRender(object sender, Telerik.WebControls.Base.Calendar.Events.DayRenderEventArgs e)
        {
            DateTime focus = RadCalendar1.FocusedDate;
            int selmonth = focus.Month;
            StringBuilder sb = new StringBuilder();

            // Replaces each day cell with a styled div. Class precedence: days outside the focused
            // month are disabled, then today, then selected, so a selected today gets CalDayToday.
            string sOut = "CalDay";
            if (e.Day.Date.Month != selmonth) sOut = "CalDayDisabled";
            else if (e.Day.IsToday) sOut = "CalDayToday";
            else if (e.Day.IsSelected) sOut = "CalDayHover";

            sb.AppendFormat("<div class=\"{0}\">", sOut);
            sb.Append(e.Day.Date.Day);
            sb.AppendFormat("</div>");
            e.Cell.Text = sb.ToString();
        }

        #endregion

        #region Report Generating

        /// <summary>
        /// Renders the requested report. It reads the dates from the visible widget, rejects ranges
        /// outside the imported data, applies per-type day limits, dispatches to the matching Show
        /// method, and finally rebuilds the export, email and print scripts.
        /// </summary>
        private void GenerateReport()
        {
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            string errorText = "";

            // A visible date widget supplies the dates. If neither is visible, start and end stay
            // at now and ValidateReportDates skips its range check.
            bool usingCalendar = divDatePicker.Visible || divCalendar.Visible;
            SSWeb.HelperClasses.Utility.GEN_Functions.GetStatsDates(CurrentUser.SiteID); // no matter what, we need the imported stat dates, so this is for sure

            if (usingCalendar)
            {
                if (!TryGetDateRange(out startDate, out endDate, out errorText))
                {
                    ResultFailure = errorText;
                    return;
                }
            }

            // Make sure the dates are within the range of calculated stats, or at least are on the same day
            if (!ValidateReportDates(startDate, endDate, out errorText))
            {
                ResultFailure = errorText;
                return;
            }

            string reportId = "";
            ConfigSettings settings = AppConfigFile.Settings;
            int numDays = 0;
            int maxAllowedDaysStandard;
            int maxAllowedDaysCustom;
            // The row count comes from the selected list value, which FillRowsList stores as an
            // integer string.
            int maxRows = int.Parse(lstMaxRows.SelectedValue);
            string activeReportID = "";

            // The list's filter-set selection replaces any value set during initialization, so the
            // list decides which filters apply.
            this.activeFilterSet = lstFilterSet.SelectedValue;

            // Grab the data according to their report type
            switch (ReportType)
            {
                // The selected question is rendered and remembered in ViewState for the help topic
                // on later postbacks.
                case ReportTypes.Interactive:
                    reportId = lstInteractiveReports.SelectedValue;
                    ShowInteractiveReport(lstInteractiveReports.SelectedValue, startDate, endDate, maxRows, txtFilename.Text);
                    SelectedInteractiveReport = reportId;
                    ExtraHelpID = ReportType.ToString() + "_" + reportId;
                    activeReportID = reportId;
                    break;
                case ReportTypes.Favorite:
                    // The favorite is loaded again on each generation. Interactive favorites
                    // render from the question list and file box, which InitializeFavoriteReport
                    // filled from the favorite on first load.
                    string favoriteGuid = Request.QueryString["favoriteReport"];
                    reportId = favoriteGuid;
                    activeReportID = favoriteGuid;
                    FavoriteReportRequest fr = null;
                    fr = GetFavoriteReport(favoriteGuid);
                    if (fr.reportType.ToLower() == "interactive")
                    {
                        ShowInteractiveReport(lstInteractiveReports.SelectedValue, startDate, endDate, maxRows, txtFilename.Text);
                    }
                    else
                    {
                        ShowReport(fr.reportId, startDate, endDate, maxRows, false);
                    }
                    break;
                case ReportTypes.ReportItem:
                    reportId = SubReportName;
                    ShowReport(SubReportName, startDate, endDate, maxRows, false);
                    activeReportID = reportId;
                    break;
                case ReportTypes.Custom:
                    reportId = Request.QueryString["reportId"];
                    // The day count is the whole days between the dates, with fractions dropped:
                    // dates 31 days apart give 31, which is rejected when the setting is 30. On
                    // rejection, activeReportID stays empty for the buttons below.
                    TimeSpan diff = endDate.Subtract(startDate);
                    numDays = (int)diff.TotalDays;
                    maxAllowedDaysCustom = settings.DefaultCustomReportDayRange;
                    if (numDays > maxAllowedDaysCustom)
                    {
                        ResultFailure = string.Format(PageString("ErrorCustomDateRangeTooBig"), maxAllowedDaysCustom);
                    }
                    else
                    {
                        ShowCustomReport(Request.QueryString["reportId"], startDate, endDate);
                        activeReportID = reportId;
                    }
                    break;
                case ReportTypes.Standard:
                    reportId = SubReportName;
                    // Same whole-day limit check, against DefaultStandardReportDayRange.
                    numDays = (int)endDate.Subtract(startDate).TotalDays;
                    maxAllowedDaysStandard = settings.DefaultStandardReportDayRange;
                    if (numDays > maxAllowedDaysStandard)
                    {
                        ResultFailure = string.Format(PageString("ErrorStandardDateRangeTooBig"), maxAllowedDaysStandard);
                    }
                    else
                    {
                        ShowStandardReport(SubReportName, startDate, endDate, int.Parse(lstMaxRows.SelectedItem.Value));
                        activeReportID = reportId;
                    }
                    break;
                default:
                    break;
            }

            // Export, email and print are rebuilt with the report just shown, or with an empty ID
            // when nothing was rendered.
            SetupButtonClientClick("export", activeReportID);
            SetupButtonClientClick("email", activeReportID);
            SetupButtonClientClick("print", activeReportID);

            // Records in ViewState that a report was generated on this page.
            ViewState["reportDisplayed"] = true;
        }

        private void ShowReport(string reportItemId, DateTime startDate, DateTime endDate, int numRows, bool custom)
        {
            // Refreshes the favorites script with this report's ID and the current options before
            // rendering.
            SetupFavoritesButton(reportItemId);

            ConfigReport reportArchitecture = new ConfigReport();
            Authentication active = Authentication.ActiveAccount;
            ConfigUser fullUser = ConfigUser.GetOne(active.SiteID, active.Username, Authentication.IsImpersonating);
            DateTime stopDate = DateTime.Today;
            DateTime startDt = DateTime.Today;
            ReportRequest.GetDateRange(fullUser.DefaultDateRange, out startDt, out stopDate);
            DateTime start;
            DateTime stop;
            StringBuilder sb = new StringBuilder();
            SSWeb.HelperClasses.Utility.GEN_Functions.GetStatsDates(fullUser.SiteID);
            string result;

            // Row count after GetMaxRowsToShow, which may also save a new default for the user.
            int maxRows = GetMaxRowsToShow(numRows);

            start = startDate;
            stop = endDate;
            try
            {
                // Sort, chart and value selections are passed straight from the lists. The spider
                // filter is passed only when its row is shown and an item past the all-spiders
                // entry is chosen.
                string orderBy = "";
                if (lstSort.SelectedValue != null)
                    orderBy = lstSort.SelectedValue;

                string updatedSpiderFilter = "";
                if (trSpiderFilter.Visible && lstSpiderFilter.SelectedIndex > 0)
                    updatedSpiderFilter = lstSpiderFilter.SelectedValue;

                ReportItem ri = Global.ReportConfig.GetReportItem(reportItemId);
                sb.Append("<div class=\"Report\">");
                ReportRenderer rr = new ReportRenderer(Page);
                // Reading ActiveFilterSetContent sets activeFilterSetName, so the name is ready
                // before the arguments below are built.
                LoadActiveFilterSet();
                result = rr.GenerateReportItem(reportItemId, start, stop, maxRows, Authentication.ActiveAccount, orderBy, lstChart.SelectedValue, lstValue1.SelectedValue, lstValue2.SelectedValue, ActiveFilterSetContent, activeFilterSetName, false, "", updatedSpiderFilter);
                sb.Append(result);
                sb.Append("</div>");
                ltrReport.Text = sb.ToString();
                sb.Length = 0;
            }
            catch (Exception ex)
            {
                // Any failure shows the error text with the full exception and appends it to
                // ViewReportsExceptions.log; ltrReport is not updated.
                ResultFailure = PageString("ErrorGeneratingReport") + "<br><br>" + ex.ToString();
                SSWeb.HelperClasses.Utility.Log.Trace("View Report: " + ex.ToString(), "ViewReportsExceptions.log");
            }
        }

        private void ShowInteractiveReport(string reportItemId, DateTime startDate, DateTime endDate, int numRows, string filename)
        {
            SetupFavoritesButton(reportItemId);

            ConfigReport reportArchitecture = new ConfigReport();
            Authentication active = Authentication.ActiveAccount;
            ConfigUser fullUser = ConfigUser.GetOne(active.SiteID, active.Username, Authentication.IsImpersonating);
            DateTime stopDate = DateTime.Today;
            DateTime startDt = DateTime.Today;
            ReportRequest.GetDateRange(fullUser.DefaultDateRange, out startDt, out stopDate);
            StringBuilder sb = new StringBuilder();
            SSWeb.HelperClasses.Utility.GEN_Functions.GetStatsDates(fullUser.SiteID);
            string result;

            // Row cap applied as in ShowReport, with the same possible save of the user's default.
            int maxRows = GetMaxRowsToShow(numRows);
            try
            {
                ReportRenderer rr = new ReportRenderer(Page);

                ReportItem ri = Global.ReportConfig.GetReportItem(reportItemId);
                // The file name is passed as one quoted query parameter with apostrophes doubled,
                // so a'b.htm becomes 'a''b.htm', and null becomes ''.
                ri.QueryParams = new string[] { "'" + (filename ?? "").Replace("'", "''") + "'" };
                ReportRenderItem rri = new ReportRenderItem(rr);
                rri.ReportItemID = "";
                rri.StartDate = startDate;
                rri.StopDate = endDate;
                rri.MaxRows = maxRows;
                rri.ActiveAccount = Authentication.ActiveAccount;
                // Sort, chart type and chart values come from the report configuration, not from
                // the hidden lists. ReportItemID is left empty while the item itself travels in
                // rri.ri and its ID in ReportIDForHelp.
                rri.OrderBy = ri.DefaultSort;
                rri.ChartType = ri.ChartRenderInfo;
                string[] chartVals = ri.ChartYColumns.Split(',');
                rri.ChartYVal1 = chartVals.Length > 0 ? chartVals[0] : "";
                rri.ChartYVal2 = chartVals.Length > 1 ? chartVals[1] : "";
                LoadActiveFilterSet();
                rri.Filters = ActiveFilterSetContent;
                rri.FilterSetName = activeFilterSetName;
                rri.ReportIDForHelp = reportItemId;
                rri.InteractiveFileName = filename;
                rri.ri = ri;
                sb.Append("<div class=\"Report\">");
                rr.thisPage = this.Page;
                result = rr.GenerateReportItem(rri, false);
                sb.Append(result);
                sb.Append("</div>");
                ltrReport.Text = sb.ToString();
                sb.Length = 0;
            }
            catch (Exception ex)
            {
                ResultFailure = PageString("ErrorGeneratingReport") + "<br><br>" + ex.ToString();
                SSWeb.HelperClasses.Utility.Log.Trace("View Report: " + ex.ToString(), "ViewReportsExceptions.log");
            }
        }

        private void ShowCustomReport(string guid, DateTime startDate, DateTime endDate)
        {
            StringBuilder sb = new StringBuilder();
            string report;

            Authentication active = Authentication.ActiveAccount;
            ConfigUser fullUser = ConfigUser.GetOne(active.SiteID, active.Username, Authentication.IsImpersonating);
            DateTime stopDate = DateTime.Today;
            DateTime startDt = DateTime.Today;
            ReportRequest.GetDateRange(fullUser.DefaultDateRange, out startDt, out stopDate);
            CustomReport customReport = GetCustomReport(guid);

            // The throw sits before the try block, so a missing custom report leaves
            // ShowCustomReport and GenerateReport as an exception rather than becoming a page
            // message.
            if (customReport == null)
                throw new Exception(string.Format(PageString("ErrorReportNotFound"), guid));

            SSWeb.HelperClasses.Utility.GEN_Functions.GetStatsDates(fullUser.SiteID);

            try
            {
                sb.Append("<div class=\"Report\">");
                ReportRenderer rr = new ReportRenderer(Page);
                LoadActiveFilterSet();
                report = rr.GenerateCustomReport(guid, startDate, endDate, Authentication.ActiveAccount, ActiveFilterSetContent, activeFilterSetName);

                // An empty result is replaced by a no-reports table, so the report area shows a
                // message instead of nothing.
                if (report.Length == 0)
                    report = "<table id=\"Main\"><tr><td class=\"ReportNoData\" align=\"center\">" + GlobalString("@NoReports") + "</td></tr></table>";

                sb.Append(report);

                sb.Append("</div>");

                ltrReport.Text = sb.ToString();
                sb.Length = 0;
            }
            catch (Exception ex)
            {
                ResultFailure = PageString("ErrorGeneratingReport") + "<br /><br />" + ex.ToString();
                SSWeb.HelperClasses.Utility.Log.Trace("View Report: " + ex.ToString(), "ViewReportsExceptions.log");
            }
        }

        private void ShowStandardReport(string standardReportID, DateTime startDate, DateTime endDate, int numRows)
        {
            Authentication active = Authentication.ActiveAccount;
            ConfigUser fullUser = ConfigUser.GetOne(active.SiteID, active.Username, Authentication.IsImpersonating);
            DateTime stopDate = DateTime.Today;
            DateTime startDt = DateTime.Today;
            ReportRequest.GetDateRange(fullUser.DefaultDateRange, out startDt, out stopDate);
            StringBuilder sb = new StringBuilder();
            SSWeb.HelperClasses.Utility.GEN_Functions.GetStatsDates(fullUser.SiteID);
            string result;
            int maxRows = GetMaxRowsToShow(numRows);

            try
            {
                // Renders the standard report with the capped row count and the active filter set.
                StandardReport sr = Global.ReportConfig.GetStandardReport(standardReportID);
                sb.Append("<div class=\"Report\">");
                ReportRenderer rr = new ReportRenderer(Page);
                LoadActiveFilterSet();
                result = rr.GenerateStandardReport(standardReportID, startDate, endDate, maxRows, Authentication.ActiveAccount, ActiveFilterSetContent, activeFilterSetName);
                sb.Append(result);
                sb.Append("</div>");

                ltrReport.Text = sb.ToString();
                sb.Length = 0;
            }
            catch (Exception ex)
            {
                ResultFailure = PageString("ErrorGeneratingReport") + "<br><br>" + ex.ToString();
                SSWeb.HelperClasses.Utility.Log.Trace("View Report: " + ex.ToString(), "ViewReportsExceptions.log");
            }
        }

        #endregion

        #region Methods for date range selection

        private bool ValidateReportDates(DateTime startDate, DateTime endDate, out string errorText)
        {
            errorText = "";

            // The range check below applies only when a date widget supplied the dates.
            bool usingCalendar = divDatePicker.Visible || divCalendar.Visible;

            // No imported data at all is reported first, before any range check.
            if (ImportedStatsStartDate == DateTime.MinValue && ImportedStatsEndDate == DateTime.MinValue)
            {
                errorText = GlobalString("@ErrorNoImportedData");
                return false;
            }
           
            if (usingCalendar)
            {
                // Rejects only ranges wholly outside the imported span; a partial overlap passes.
                // With data from day 1 to day 10, a request for days 8 to 15 passes and one for
                // days 11 to 15 fails.
                if (endDate < ImportedStatsStartDate || startDate > ImportedStatsEndDate)
                {
                    errorText = string.Format(PageString("ErrorDateOutOfRange"),
                        ImportedStatsStartDate.ToShortDateString(),
                        ImportedStatsEndDate.ToShortDateString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the date range in both calendars.
        /// </summary>
        /// <param name="startDate">The start.</param>
        /// <param name="endDate">The end.</param>
        public void SetDateRange(DateTime startDate, DateTime endDate)
        {
            // Both widgets get the range, so switching between them shows the same dates.
            SetDateRangeToCalendar(startDate, endDate);
            SetDateRangeToDatePicker(startDate, endDate);
        }

        /// <summary>
        /// Attempts to get the date range from one of the calendars.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="errorText">The error description.</param>
        /// <returns>True if the retrieval was a success, false otherwise.</returns>
        public bool TryGetDateRange(out DateTime startDate, out DateTime endDate, out string errorText)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            errorText = "";

            bool success = false;
            // The calendar takes precedence when it is visible, and its range is stored as the
            // last selection.
            if (divCalendar.Visible)
            {
                success = TryGetDateRangeFromCalendar(out startDate, out endDate, out errorText);
                LastSelectedStartDate = startDate;
                LastSelectedEndDate = endDate;
                return true;
            }
            else if (divDatePicker.Visible)
            {
                success = TryGetDateRangeFromDatePicker(out startDate, out endDate, out errorText);
            }

            // Successful picker dates persist through the property setters into Session. On
            // failure both dates become now and false is returned, which is also the result when
            // neither widget is visible.
            if (success)
            {
                LastSelectedStartDate = startDate;
                LastSelectedEndDate = endDate;
            }
            else
            {
                startDate = DateTime.Now;
                endDate = DateTime.Now;
            }

            return success;
        }

        /// <summary>
        /// Copies the date range from the radio calendar to the datepickers.
        /// </summary>
        private void CopyDateRangeFromCalendarToDatePicker()
        {
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            string errorText = "";

            // The read result is not checked; on failure, the helper's current-time defaults are
            // what get copied.
            TryGetDateRangeFromCalendar(out startDate, out endDate, out errorText);
            SetDateRangeToDatePicker(startDate, endDate);
        }

        /// <summary>
        /// Copies the date range from the datepickers to the radio calendar.
        /// </summary>
        private void CopyDateRangeFromDatePickerToCalendar()
        {
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            string errorText = "";

            // The read result is not checked; on failure, the helper's current-time defaults are
            // what get copied.
            TryGetDateRangeFromDatePicker(out startDate, out endDate, out errorText);
            SetDateRangeToCalendar(startDate, endDate);
        }


        /// <summary>
        /// Tries to get a date range from the radio calendar.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="errorText">The error text.</param>
        /// <returns>True if the retrieval was a success, false otherwise.</returns>
        private bool TryGetDateRangeFromCalendar(out DateTime startDate, out DateTime endDate, out string errorText)
        {
            startDate = DateTime.Now;
            endDate = DateTime.Now;
            errorText = "";

            try
            {
                // Zero selected dates is an error. Otherwise the scan keeps the earliest and
                // latest, so selecting days 3, 7 and 5 gives 3 to 7, with any gaps inside.
                int numSelectedDates = RadCalendar1.SelectedDates.Count;
                if (numSelectedDates == 0)
                {
                    errorText = PageString("Error_NoCalendarDatesSelected");
                    return false;
                }

                startDate = RadCalendar1.SelectedDates[0].Date;
                endDate = RadCalendar1.SelectedDates[0].Date;
                for (int i = 0; i < numSelectedDates; i++)
                {
                    DateTime calDate = RadCalendar1.SelectedDates[i].Date;
                    if (startDate > calDate)
                        startDate = calDate;
                    if (endDate < calDate)
                        endDate = calDate;
                }
            }
            catch (Exception ex)
            {
                // Errors from the control become the page's message, with the exception text
                // filled in.
                errorText = string.Format(PageString("Error_FailedRetrieveCalendarDates"), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the calendar to a range of dates that begin on startdate and end on endDate.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        private void SetDateRangeToCalendar(DateTime startDate, DateTime endDate)
        {
            // If dates are reversed, just swap them so it works
            if (startDate > endDate)
                SwapDates(ref startDate, ref endDate);

            // Select the dates from start to end
            RadCalendar1.SelectedDates.Clear();
            // Adds one selection per day with the end day included, because the bound is the day
            // after endDate; days 1 to 3 add three dates. FocusedDate then shows the end date's
            // month.
            for (DateTime loopDate = startDate; loopDate < endDate.AddDays(1); loopDate = loopDate.AddDays(1))
                RadCalendar1.SelectedDates.Add(new RadDate(loopDate));

            // Make sure the proper month is visible
            RadCalendar1.FocusedDate = endDate;
        }


        /// <summary>
        /// Tries to get a date range from datepickers.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="errorText">The error text.</param>
        /// <returns>True if the retrieval was a success, false otherwise.</returns>
        private bool TryGetDateRangeFromDatePicker(out DateTime startDate, out DateTime endDate, out string errorText)
        {
            startDate = DateTime.Now;
            endDate = DateTime.Now;
            errorText = "";

            try
            {
                // Both pickers must hold a date. A reversed pair is returned in order, so start 9
                // and end 4 gives 4 to 9.
                if (!RadStartDate.SelectedDate.HasValue || !RadEndDate.SelectedDate.HasValue)
                {
                    errorText = PageString("Error_DatePickerHasNoDate");
                    return false;
                }

                if (RadStartDate.SelectedDate.Value <= RadEndDate.SelectedDate.Value)
                {
                    startDate = RadStartDate.SelectedDate.Value;
                    endDate = RadEndDate.SelectedDate.Value;
                }
                else
                {
                    startDate = RadEndDate.SelectedDate.Value;
                    endDate = RadStartDate.SelectedDate.Value;
                }
            }
            catch (Exception ex)
            {
                errorText = string.Format(PageString("Error_FailedRetrieveDatePickerDates"), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the calendar to a range of dates that begin on startdate and end on endDate.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        private void SetDateRangeToDatePicker(DateTime startDate, DateTime endDate)
        {
            // If dates are reversed, just swap them so it works
            if (startDate > endDate)
                SwapDates(ref startDate, ref endDate);

            // After the swap, the start picker always receives the earlier date.
            RadStartDate.SelectedDate = startDate;
            RadEndDate.SelectedDate = endDate;
        }


        /// <summary>
        /// Swaps the dates.
        /// </summary>
        /// <param name="date1">The date1.</param>
        /// <param name="date2">The date2.</param>
        private void SwapDates(ref DateTime date1, ref DateTime date2)
        {
            DateTime temp = date1;
            date1 = date2;
            date2 = temp;
        }

        private void SetInteractiveBrowseButtonScript()
        {
            string errorText = "";
            DateTime start = DateTime.MinValue;
            DateTime stop = DateTime.MinValue;

            // Set the prefix values for browsing if the date is valid
            if (TryGetDateRange(out start, out stop, out errorText))
            {
                // Short date strings follow the current culture. When no range is available, the
                // button keeps its previous onclick.
                string qs = string.Format("dtStart={0}&dtEnd={1}", start.ToShortDateString(), stop.ToShortDateString());
                btnInteractiveBrowse.Attributes["onclick"] = string.Format("return BrowseSitePopup('{0}');", qs);
            }
        }

        #endregion

        #region Filter Methods

        /// <summary>
        /// Reads ActiveFilterSetContent only for its side effect of setting activeFilterSetName;
        /// the text itself is discarded.
        /// </summary>
        private void LoadActiveFilterSet()
        {
            string fs = ActiveFilterSetContent;
        }

        /// <summary>
        /// Gets the filter set contents as one string so it can be used in the rest of the rendering.
        /// </summary>
        private string ActiveFilterSetContent
        {
            get
            {
                // The None value means no filtering. Otherwise the GUID is looked up in the
                // current user's filter sets, falling back to the user's default set when it is
                // not found; with no match either way, the result is empty. Each read loads the
                // user configuration again.
                if (activeFilterSet == "32A21FBCC3ED4d24A2E81ABB427296FC")
                    return "";

                Authentication active = Authentication.ActiveAccount;
                ConfigUser fullUser = ConfigUser.GetOne(active.SiteID, active.Username, false);
                FilterSet foundFilterSet = null;
                foreach (FilterSet fs in fullUser.filterSets)
                {
                    // If two sets share the GUID, the last one wins, and its name becomes
                    // activeFilterSetName.
                    if (fs.guid == activeFilterSet)
                    {
                        activeFilterSetName = fs.name;
                        foundFilterSet = fs;
                    }
                }
                if (foundFilterSet == null && activeFilterSet != "")
                {
                    foreach (FilterSet fs in fullUser.filterSets)
                    {
                        if (fs.guid == fullUser.DefaultFilterSetGuid)
                        {
                            activeFilterSetName = fs.name;
                            foundFilterSet = fs;
                        }
                    }
                }
                if (foundFilterSet == null) return "";

                StringBuilder sb = new StringBuilder();

                // Non-empty filter lines are trimmed and joined with CRLF, and the final Trim
                // drops the trailing break, so ["a ", "", " b"] gives "a\r\nb".
                foreach (string s in foundFilterSet.filters)
                {
                    if (s.Length > 0)
                    {
                        sb.Append(s.Trim());
                        sb.Append("\r\n");
                    }
                }
                return sb.ToString().Trim();
            }
        }

        #endregion

        #region Misc methods

        /// <summary>
        /// Escapes a value for use inside a single-quoted script string. Null or empty input
        /// becomes an empty string.
        /// </summary>
        private static string JsEncode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '_' || c == '-' || c == '.' || c == ',')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns a requested row count into the count to render. Some branches also save that count
        /// as the user's new default.
        /// </summary>
        private int GetMaxRowsToShow(int numRows)
        {
            ConfigSettings settings = AppConfigFile.Settings;
            string[] rowOptions = settings.RowOptionsList.Split(',');

            int maxRows = CurrentUser.DefaultRowCount;
            bool changeDefaultRows = false;
            // -1 means use the default. The default is kept when it appears in RowOptionsList; the
            // match is exact text, so an entry with spaces such as " 25" does not match. Otherwise
            // the first option is used and saved.
            if (numRows == -1)
            {
                bool found = false;
                foreach (string row in rowOptions)
                    if (row == CurrentUser.DefaultRowCount.ToString())
                    {
                        maxRows = CurrentUser.DefaultRowCount;
                        found = true;
                        break;
                    }
                if(!found)
                {
                    maxRows = Convert.ToInt32(rowOptions[0]);
                    changeDefaultRows = true;
                }
            }
            else if (numRows == 0)
            {
                // 0 picks the last option and saves it as the default; with options "10,50,100"
                // the result is 100.
                maxRows = Convert.ToInt32(rowOptions[rowOptions.Length - 1]);
                changeDefaultRows = true;
            }
            else
            {
                // For other counts, the saved default is compared with GetMaxRowOption. While the
                // default is below that cap, the requested count is used; otherwise the cap is
                // used and saved.
                int maxRowsCheck = GEN_Functions.GetMaxRowOption();
                if (maxRows < maxRowsCheck)
                    maxRows = numRows;
                else
                {
                    maxRows = maxRowsCheck;
                    changeDefaultRows = true;
                }
            }

            // Saving writes the new default row count to the user's configuration, so later pages
            // start from it.
            if (changeDefaultRows)
            {
                CurrentUser.DefaultRowCount = maxRows;
                CurrentUser.Save();
            }

            return maxRows;
        }

        #endregion

        #endregion
    }
}
