namespace SSWeb.HelperClasses
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using EvbeDex.Common;
    using EvbeDex.Web;
    using EvbeDex.Web.Controls;
    using SSWeb.HelperClasses.Licensing;
    using SSWeb.HelperClasses.Security;

    /// <summary>
    /// Base class for all CSControls2 pages
    /// </summary>
    public class CustomPage : CustomStatsPage
    {
        #region Constants
        #region "Global Resource Strings"
        /// <summary>@deleteLower</summary>
        public const string GLOBAL_DeleteLower = "@deleteLower";
        /// <summary>@OK</summary>
        public const string GLOBAL_OK = "@OK";
        /// <summary>@Cancel</summary>
        public const string GLOBAL_Cancel = "@Cancel";
        /// <summary>@SettingsSaved</summary>
        public const string GLOBAL_SettingsSaved = "@SettingsSaved";
        /// <summary>@Yes</summary>
        public const string GLOBAL_Yes = "@Yes";
        /// <summary>@No</summary>
        public const string GLOBAL_No = "@No";
        #endregion
        #endregion

        #region public PopupType Enum
        public enum PopupType
        {
            /// <summary>The page is being loaded in the main frame (or past the window popup timeout to load) or
            /// falls back to this</summary>
            None,
            /// <summary>The page is being loaded in the main frame (or past the window popup timeout to load) or
            /// falls back to this.  Displays a blue button header</summary>
            NoneBlueButtonBar,
            /// <summary>The page is being loaded in a popup that has a message we ask the user to confirm.</summary>
            Confirmation,
            /// <summary>The page is being loaded in a popup as another CSControl2 page is requesting information</summary>
            DataEntry,
            /// <summary>The page is being loaded in a popup that is merely giving them information</summary>
            Information,
            /// <summary>The page is being loaded in a popup indicate warning</summary>
            Warning
        }
        #endregion

        #region public Fields
        public bool ShowSearchRow;
        public string ExtraHelpID = "";
        public PopupType PopupStyle;
        #endregion

        #region Constructors
        public CustomPage()
        {
            // Pages are main-frame pages with the blue button bar unless a subclass changes
            // PopupStyle, as frmHelp does.
            PopupStyle = PopupType.NoneBlueButtonBar;
        }
        #endregion
        #region public Properties
        // This SHOULD report the proper relative virtual path from this page.
        public string VPath { get { return WebPath.VirtualAppPath; } }

        /// <summary>
        /// Gets the code to display success and failure messages
        /// </summary>
        public string TipText
        {
            get
            {
                StringBuilder rValue = new StringBuilder();
                if (!string.IsNullOrEmpty(ResultSuccess))
                {
                    // The message goes in without HTML encoding, so callers must set ResultSuccess
                    // and ResultFailure to text that is safe to render. Success takes priority,
                    // and a failure message only shows when there is no success message.
                    rValue.AppendFormat("<div class=\"TipTextSuccess\"><img src=\"{1}\" alt=\"\"/ align=\"absmiddle\"> {0}</div>", ResultSuccess, WebPath.VirtualSkinPath + this.Page.Theme + "/Images/Icons/TipText/Success.gif");
                }
                else if (!string.IsNullOrEmpty(ResultFailure))
                {
                    rValue.AppendFormat("<div class=\"TipTextFailure\"><img src=\"{1}\" alt=\"\"/ align=\"absmiddle\"> {0}</div>", ResultFailure, WebPath.VirtualSkinPath + this.Page.Theme + "/Images/Icons/TipText/Failure.gif");
                }
                return rValue.ToString();
            }
        }


        /// <summary>
        /// Gets Or Sets whether or not the breaking bar above a tabstrip control renders over the water panel showing water underneath
        /// </summary>
        public bool HideTabStripBreak
        {
            set
            {
                this.ViewState["_hTSB"] = value;
            }
            get
            {
                object sf = this.ViewState["_hTSB"];
                // A missing ViewState entry means false. The value is a bool, so it round-trips
                // through ViewState across postbacks.
                if (sf == null)
                    return false;
                return (bool)sf;
            }
        }

        /// <summary>
        /// Gets Or Sets whether or not the content area displays the default "Admin footer" which is expected to display a Grid-like value.
        /// This property is e free to not do anything and has no correlation with the grid or site search controls.
        /// </summary>
        public bool ShowGridFooter
        {
            set
            {
                this.ViewState["_sGF"] = value;
            }
            get
            {
                object sf = this.ViewState["_sGF"];
                if (sf == null)
                    return false;
                return (bool)sf;
            }
        }

        /// <summary>
        /// Gets Or Sets the HTML to inject at the bottom of the content area between the main content area and the HelpAndImage row.  Used, for
        /// example, spots like a GridFooter on the Admin Menu which is put in it's own SMALL bar at the bottom of a page.
        /// This property is e free to not do anything and has no correlation with the grid or site search controls.
        /// </summary>
        public string FooterContent
        {
            set
            {
                _footercontent = value;
            }
            get
            {
                return _footercontent;
            }
        }
        /// <summary>
        /// Flags internally if the current functionality is Enterprise (returns true), or if it is not,  then flags internally if it's the free version (i.e. a
        /// Northwind database, in which case we will show limited Enterprise options and set reports to load).  Used to determine when it is appropriate to show
        /// enterprise customization.
        /// </summary>
        protected bool IsEnterprise
        {
            get
            {
                // Free installs are treated as Enterprise here so they can see the enterprise
                // options. HasEnterpriseFunctionality does not do this.
                if (Licensing.Licensing.Functionality == FunctionalityKeyType.Enterprise || Licensing.Licensing.IsFreeVersion)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Gets whether or not the current site has enterprise functionality enabled, for now just used to determine if raw log file import
        /// should be displayed.
        /// </summary>
        public static bool HasEnterpriseFunctionality
        {
            get
            {
                return (Licensing.Licensing.Functionality == FunctionalityKeyType.Enterprise);
            }
        }
        #endregion

        #region Theme Settings
        public override string StyleSheetTheme
        {
            get
            {
                //disable stylesheet themes
                return "";
            }
        }
        #endregion

        #region Page Events
        /// <summary>
        /// Page_PreInit event handler -- Check for popup overload and update PopupStyle Property accordingly
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            // A changeskin query value is stored in the session, so it lasts for every later page
            // in the session and not just this request.
            if (Request.QueryString["changeskin"] != null)
                Session["Theme"] = Request.QueryString["changeskin"];

            //set the theme
            if (Session["Theme"] != null)
            {
                Theme = (string)Session["Theme"];
            }
            else
            {
                //set to customized theme, default to default name
                try
                {
                    Theme = SkinHelper.GetTheme();
                }
                catch
                {
                    Theme = SkinHelper.DefaultSkin;
                }
            }

            // Checked after every source, whether session, query or configuration, so a stored
            // name that doesn't exist falls back to the default skin.
            if (!SkinHelper.ThemeExists(Theme))
                Theme = SkinHelper.DefaultSkin;

            string masterPageFile = MasterPageMappings.GetMasterPage(HttpContext.Current);

            // Only a page that already declares a master page is moved into the master page folder
            // of the chosen theme. This has to happen in PreInit, because ASP.NET rejects changes
            // to Theme or MasterPageFile after that stage.
            if (!String.IsNullOrEmpty(MasterPageFile))
                MasterPageFile = WebPath.VirtualAppPath + "/MasterPages/" + Theme + "/" + masterPageFile;

            base.OnPreInit(e);
        }
        #endregion


        #region "AutoFocus"
        private Control _AutoFocusControl;

        /// <summary>
        /// Gets or sets an Control that should have focus when the page is loaded
        /// </summary>
        public Control AutoFocusControl
        {
            get
            {
                return _AutoFocusControl;
            }
            set
            {
                _AutoFocusControl = value;
            }
        }

        /// <summary>
        /// Retrieves the javascript required to programmatically set focus to the AutoFocusControl
        /// </summary>
        public string AutoFocusScript
        {
            get
            {
                if (_AutoFocusControl != null)
                    return string.Format("<script language=\"javascript\">window.onload = function() {{ if (document.getElementById('{0}') != null) document.getElementById('{0}').focus(); }} </script>", _AutoFocusControl.UniqueID);
                else
                    return string.Empty;
            }
        }
        #endregion

        public void RegisterSVGBlock()
        {
            this.AddHeadItem(string.Format("<script type=\"text/javascript\" language=\"JavaScript\" src=\"{0}aspnet_client/svgcheck.js\"></script>", VPath));
            this.AddHeadItem(string.Format("<script language=\"VBScript\" src=\"{0}aspnet_client/svgcheck.vbs\"></script>", VPath));
        }

        #region "Help Routines & properties"

        public static string HelpURLBase
        {
            get
            {
                string baseURL = "http://www.vendor-help.example/Help/SmarterStats/v4/Default.aspx";
                return baseURL;
            }
        }
        /// <summary>
        /// Gets the URL to the help file with the page appeneded
        /// </summary>
        public string HelpURLPage { get { return this.HelpURLPageRoot + "&page=" + this.HelpPageID; } }

        /// <summary>
        /// Gets the URL to the help file with the getting started appeneded
        /// </summary>
        public string HelpURLPageGettingStarted { get { return this.HelpURLPageRoot + "&page=GettingStarted"; } }

        /// <summary>
        /// Gets the URL to the help file without a page
        /// </summary>
        public string HelpURLPageRoot
        {
            get
            {
                return string.Format("{0}?p={1}&v={2}&lic={3}", HelpURLBase, HelpPermissionString, ApplicationVersion, HelpLicenseLevelString);
            }
        }

        public static string HelpPermissionString
        {
            get
            {
                // The code levels are "SA" for a system admin, "A" for a domain admin, and "U" for
                // everyone else. If any authentication check throws, the result falls back to "U".
                string perm = "U";
                try
                {
                    if (Authentication.SystemAdminLoggedIn)
                        perm = "SA";
                    else if (Authentication.ActiveAccount != null && Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.DomainAdmin)
                        perm = "A";
                }
                catch { }
                return perm;
            }
        }

        public static string HelpLicenseLevelString
        {
            get
            {
                string lic = "PRO";
                // Checks run in order. An activated Enterprise licence gives "ENT", otherwise a
                // licence with exactly one site gives "FREE", and everything else gives "PRO".
                if (Licensing.Licensing.IsLicenseActivated && Licensing.Licensing.Functionality == FunctionalityKeyType.Enterprise)
                    lic = "ENT";
                else if (Licensing.Licensing.ProductLicense.SiteLicenses == 1)
                    lic = "FREE";
                return lic;
            }
        }
        /// <summary>
        /// Gets or sets a string containing the HelpID for the current page.  Gets the
        /// automatically generate id by default, since most pages' ID's match the help ID.
        /// </summary>
        public string HelpPageID
        {
            get
            {
                if (this._helpPageID == null)
                {
                    // Built from the path the same way as GetPageID, but with invariant
                    // lowercasing. The result is cached for the request unless a page sets its own
                    // id.
                    string path = HttpContext.Current.Request.FilePath.ToLower(CultureInfo.InvariantCulture);
                    string virtApp = WebPath.VirtualAppPath.ToLower(CultureInfo.InvariantCulture);
                    if (path.StartsWith(virtApp) && path.Length > virtApp.Length)
                        path = path.Substring(virtApp.Length);

                    if (path.EndsWith(".aspx") && path.Length > 5)
                        path = path.Substring(0, path.Length - 5);

                    this._helpPageID = path;
                }
                return this._helpPageID;
            }
            set
            {
                // Setting null clears the override, so the next read builds the id from the path
                // again.
                if (value == null)
                    this._helpPageID = value;
                else
                    this._helpPageID = value.Trim();
            }
        }
        private string _helpPageID;
        #endregion

        #region "Permissions"

        // Does the checking, handles redirecting for the non-logged in user
        private bool HasPermissions()
        {
            bool rValue = true;
            // cycle through the roles retrieved for this page (or ones it inherits from)
            foreach (string role in PagePermissions.GetRolesForPage(HttpContext.Current))
            {
                // Make sure it matches one of our well known roles
                switch (role.ToLowerInvariant())
                {
                    case "*":  // Catch all security role to open up anything
                        break;

                    case "user":
                        // a plain user who is not impersonating is refused
                        if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.User && !Authentication.IsImpersonating)
                            rValue = false;
                        break;

                    case "domainadmin":
                        // makes sure we are a domain level admin (and not impersonating)
                        if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.User && !Authentication.IsImpersonating)
                        {
                            rValue = false;
                            break;
                        }
                        // if we are a domain admin so far, we'll let it pass
                        if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.DomainAdmin)
                        {
                            break;
                        }
                        // last state is for system admin (or admin while impersonating perhaps)
                        rValue = false;
                        break;

                    case "systemadmin": // requires system level (root) admin login
                        if (!Authentication.SystemAdminLoggedIn)
                            rValue = false;
                        break;
                }
                // if we have determined that this user does NOT  have right to the page, just bail out and send the user to login.aspx
                if (!rValue)
                {
                    // Response.Redirect(string) ends the request with a thread abort, so the
                    // return after it is not reached in practice.
                    Response.Redirect(string.Format("{0}Login.aspx", WebPath.VirtualAppPath));
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Gets the application ID as it is represented in the help system
        /// </summary>
        public static new string ApplicationID { get { return HelpApplicationID; } }
        /// <summary>
        /// Const storing the application ID as it should be represented in the help system
        /// </summary>
        public const string HelpApplicationID = "SmarterStats";
        /// <summary>
        /// Const storing the application version as it should be represented in the help system
        /// </summary>
        public const string HelpVersion = "v4";



        /// <summary>
        /// text of the interface/domain name, displayed at the top of the page
        /// </summary>
        public string DomainTitle
        {
            get
            {
                try
                {
                    // An empty cached title is treated as missing, so a failed lookup is retried
                    // on the next read.
                    if (ViewState["___DomainTitle"] == null || ViewState["___DomainTitle"].ToString() == "")
                    {
                        if (Authentication.ActiveAccount.Authenticated && Authentication.ActiveAccount.SiteID != 0)
                            ViewState["___DomainTitle"] = SmarterStats.Config.ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name;
                        else
                            ViewState["___DomainTitle"] = GlobalString("@Administration");
                    }
                }
                catch
                {
                    // After any failure the title becomes an empty string, which is cached in
                    // ViewState for this read.
                    ViewState["___DomainTitle"] = "";
                }
                return ViewState["___DomainTitle"].ToString();
            }
            set { ViewState["___DomainTitle"] = value; }
        }

        #region "Misc Functions"

        public string _footercontent = "";

        /// <summary>
        /// Sets the Variable in the viewstate
        /// </summary>
        /// <param name="varname"></param>
        /// <param name="value"></param>
        private void SetVSString(string varname, string value)
        {
            if (value == null)
                ViewState[varname] = "";
            else
                ViewState[varname] = value.Trim();
        }

        /// <summary>
        /// Gets a string from the viewstate
        /// </summary>
        /// <param name="varname"></param>
        /// <returns></returns>
        private string GetVSString(string varname)
        {
            if (ViewState[varname] == null)
                return "";
            else
                return ViewState[varname].ToString();
        }

        public static bool SetListValue(DropDownList ddList, string selectedValue)
        {
            try
            {
                // Setting a value that isn't in the list throws, and that is reported by returning
                // false instead.
                ddList.SelectedValue = selectedValue;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets Or Sets the error text for the page
        /// </summary>
        /// <remarks>This parameter is for use prior to any page autonomously
        /// displaying an error text prompt.
        /// </remarks>
        public string ErrorText { get { return ResultFailure; } set { ResultFailure = value; } }

        protected override void OnLoad(EventArgs e)
        {
            // Messages are cleared before the permission check, so a redirected or refused request
            // doesn't show messages left from a previous request.
            ResultFailure = string.Empty;
            ResultSuccess = string.Empty;

            // Stops base.OnLoad when access is denied, so the page's Load handlers don't run for a
            // refused user.
            if (!HasPermissions())
                return;

            base.OnLoad(e);

            //It seems nice to do this on every load, but who says it will be better in 4.9 than 5.0, so
            //deal with it when it's expected to be different...
            Page.Title = ApplicationTitleString;
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (AutoFocusScript.Length > 0)
            {
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AutoFocus", AutoFocusScript);
            }
            base.OnPreRender(e);
        }
        protected override void OnInit(EventArgs e)
        {
            //Default localized title, some pages overwrite this after OnInit->LoadForm or in LoadForm but no longer call
            //base.LoadForm, thus breaking this, this way is quick and simple to use since it's automatic and uses resources
            //Ideally this would be set through the aspx however we cannot do that as all pages are totally different
            //and we'd rather not make hundreds of custom title resources...
            //CHECK IF CLIENT USER
            if (Request.Url.AbsolutePath.ToLower().StartsWith((VPath + "Client").ToLower()))
            {
                if (!Authentication.AuthenticatedUser.Authenticated || Authentication.ActiveAccount.SiteID == 0)
                    Response.Redirect(VPath + "login.aspx");
            }
            //CHECK IF ADMIN PAGE
            else if (Request.Url.AbsolutePath.ToLower().StartsWith((VPath + "Admin").ToLower()))
            {
                if (!Authentication.SystemAdminLoggedIn)
                    Response.Redirect(VPath + "login.aspx");
            }

            // Strips the red font markup that some title resources contain, so the browser title
            // shows plain text.
            Title = GetPageResourceString("TITLE").Replace("<font color=red>", "").Replace("</font>", "");
            base.OnInit(e);
        }
        #endregion

        private HtmlForm GetFormControlRecursive(ControlCollection coll)
        {
            // A depth-first search of the control tree that returns the first HtmlForm found, or
            // null if there is none.
            foreach (Control c in coll)
            {
                if (c is HtmlForm)
                    return (HtmlForm)c;
                else
                {
                    HtmlForm f = GetFormControlRecursive(c.Controls);
                    if (f != null)
                        return f;
                }
            }
            return null;
        }
    }
}
