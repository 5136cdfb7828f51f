/*
 * Backs a page that adds or edits one import filter entry for the active site: an excluded IP, IP
 * range, file, directory or host header, or an included directory or host header. Site settings
 * are loaded once into a session-held ImportSettingsDataStore keyed by site ID (CurrentData). Each
 * page action reads and changes that copy. On save, the chosen entry is validated, the entry being
 * edited is removed, and the new one is added. All lists are then written back as comma-joined
 * strings to ConfigSiteSettings, the service is told to reload the site, and the browser returns
 * to frmImportSettings. Include entries share the exclusion lists, wrapped in ">>" and "<<".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Web.UI;
using EvbeDex.Common.TimeZone;
using EvbeDex.Web.Controls;
using SmarterStats.Config;
using EvbeDex.Common;
using SSWeb.HelperClasses;
using System.Net;
using System.Linq;

namespace SSWeb.Client
{
    public class frmImportFilter : SSWeb.HelperClasses.CustomPage
    {
        protected ButtonBarIcon btnSave;
        protected ButtonBarIcon btnCancel;
        protected UpdatePanel UP1;
        protected GlobalizedLabel lblType;
        protected DropDownList lstType;
        protected HtmlTableRow trIPAddress;
        protected GlobalizedLabel lblIPAddress;
        protected TextBox txtIPAddress;
        protected HtmlTableRow IPRange;
        protected GlobalizedLabel lblIPRange;
        protected TextBox txtStartIPRange;
        protected TextBox txtEndIPRange;
        protected HtmlTableRow PathAndFileName;
        protected GlobalizedLabel lblPathAndFileName;
        protected TextBox txtPathAndFileName;
        protected HtmlTableRow Directory;
        protected GlobalizedLabel lblDirectory;
        protected TextBox txtDirectory;
        protected HtmlTableRow HostHeader;
        protected GlobalizedLabel lblHostHeader;
        protected TextBox txtHostHeader;

        #region Events

        /// <summary>
        /// The handlers are attached before base.OnInit, so the events raised later in the page
        /// lifecycle reach them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
          this.Load += new System.EventHandler(this.Page_Load);
          this.lstType.SelectedIndexChanged += new EventHandler(this.lstType_SelectedIndexChanged);
          this.btnSave.Click += new EventHandler(this.btnSave_Click);
          this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
          base.OnInit(e);
        }

        /// <summary>
        /// On the first request this fills the type list, clears OrgVal, and pre-fills the form
        /// when both the type and value query parameters are present. It then shows only the row
        /// for the selected type. FillList must come before Edit, because Edit selects one of the
        /// list items.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
          if (!this.IsPostBack)
          {
            this.FillList();
            // The OrgVal getter calls ToString on this session value, so it is seeded here before
            // any read.
            this.Session["OrgVal"] = "";

            if (Request.QueryString["type"] != null && Request.QueryString["value"] != null)
            {
              this.Edit();
            }

            this.ShowHideListItems(false);
            this.VisibleRows();
          }
        }

        /// <summary>
        /// Hides every input row and then shows only the one that matches the newly chosen type.
        /// </summary>
        private void lstType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ShowHideListItems(false);
            this.VisibleRows();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
          this.Back("?Saved=false");
        }

        /// <summary>
        /// When editing, this removes the original entry before the new one is added, so saving
        /// replaces the entry instead of adding a second copy. It removes the raw query value,
        /// including any "&gt;&gt;" and "&lt;&lt;" markers, by exact string match, and does nothing
        /// if that value is not in the list.
        /// </summary>
        private void DeleteEditedItem()
        {
            if (Request.QueryString["type"] != null && Request.QueryString["value"] != null)
            {
                this.DeleteReportItem(Request.QueryString["type"], Request.QueryString["value"]);
            }
        }

        /// <summary>
        /// If validation fails, the verify method sets ResultFailure and nothing is changed. On
        /// success, the edited entry is removed, the new text is added to the session copy, and
        /// Save and Back run in that order. Back does not redirect if Save failed.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            switch (lstType.SelectedValue)
            {
                case"EX-IP":
                    if (this.VerifyExclusionIP())
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.IPExclusions.Add(txtIPAddress.Text.Trim());
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"EX-IPR":
                    if (this.VerifyExclusionIPRange())
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.IPExclusions.Add(txtStartIPRange.Text.Trim() + "-" + txtEndIPRange.Text.Trim());
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"EX-DIR":
                    if (this.VerifyExclusionDirectory(lstType.SelectedValue))
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.DirectoryExclusions.Add(txtDirectory.Text.Trim());
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"IN-DIR":
                    if (this.VerifyExclusionDirectory(lstType.SelectedValue))
                    {
                        this.DeleteEditedItem();
                        // Include entries are marked by wrapping them, for example ">>/docs/<<".
                        // Edit strips these markers to show the bare path.
                        this.CurrentData.DirectoryExclusions.Add(">>" + txtDirectory.Text.Trim() + "<<");
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"EX-HH":
                    if (this.VerifyExclusionHostHeader(lstType.SelectedValue))
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.HostHeaderExclusions.Add(txtHostHeader.Text.Trim());
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"IN-HH":
                    if (this.VerifyExclusionHostHeader(lstType.SelectedValue))
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.HostHeaderExclusions.Add(">>" + txtHostHeader.Text.Trim() + "<<");
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
                case"EX-FILE":
                    if (this.VerifyExclusionFile(lstType.SelectedValue))
                    {
                        this.DeleteEditedItem();
                        this.CurrentData.FileExclusions.Add(txtPathAndFileName.Text.Trim());
                        this.Save();
                        this.Back("?Saved=true");
                    }
                    break;
            }
        }
        #endregion

        private string OrgVal
        {
            get
            {
                return this .Session["OrgVal"].ToString() ;
            }

            set
            {
                this .Session["OrgVal"] = value ;
            }
        }

        /// <summary>
        /// Maps the query type to a list value and a text box, with "&gt;" and "&lt;" removed from
        /// the value. For example, type "remdir" with value "&gt;&gt;/docs/&lt;&lt;" selects IN-DIR
        /// and shows "/docs/". An exremip value containing '-' is treated as a range.
        /// </summary>
        private void Edit()
        {
          string type = Request.QueryString["type"].ToString();
          string ID = Request.QueryString["value"].ToString();

          ID = ID.Replace(">", "").Replace("<", "");

          switch (type)
          {
              case"remip":
                  SetListValue(lstType, "IN-IP");
                  txtIPAddress.Text = ID;
                  this .OrgVal = ID;
                  break;
              case"remdir":
                  SetListValue(lstType, "IN-DIR");
                  txtDirectory.Text = ID;
                  this .OrgVal = ID;
                  break;
              case"remhh":
                  SetListValue(lstType, "IN-HH");
                  txtHostHeader.Text = ID;
                  this .OrgVal = ID;
                  break;
              case"exremip":
                  if (ID.Contains("-"))
                  {
                      string[] range = ID.Split('-');
                      SetListValue(lstType, "EX-IPR");
                      txtStartIPRange.Text = range[0];
                      txtEndIPRange.Text = range[1];
                      this .OrgVal = ID;
                  }
                  else
                  {
                      SetListValue(lstType, "EX-IP");
                      txtIPAddress.Text = ID;
                      this .OrgVal = ID;
                  }
                  break;
              case"exremdir":
                  SetListValue(lstType, "EX-DIR");
                  txtDirectory.Text = ID;
                  this .OrgVal = ID;
                  break;
              case"exremfile":
                  SetListValue(lstType, "EX-FILE");
                  txtPathAndFileName.Text = ID;
                  this .OrgVal = ID;
                  break;
              case"exremhh":
                  SetListValue(lstType, "EX-HH");
                  txtHostHeader.Text = ID;
                  this .OrgVal = ID;
                  break;
          }
        }

        /// <summary>
        /// Include and exclude entries live in the same four lists, so removing every "ex" lets the
        /// prefixed and plain types share one case per list. For example, "exremdir" becomes
        /// "remdir".
        /// </summary>
        private void DeleteReportItem(string type, string ID)
        {
            type = type.Replace("ex", "");

            switch (type)
            {
                case"remip":
                    this.CurrentData.IPExclusions.Remove(ID);
                    break;
                case"remdir":
                    this .CurrentData.DirectoryExclusions .Remove( ID);
                    break;
                case "remfile":
                    this.CurrentData.FileExclusions.Remove(ID);
                    break;
                case "remhh":
                    this.CurrentData.HostHeaderExclusions.Remove(ID);
                    break;
            }

        }

        /// <summary>
        /// Writes the whole session copy into the site's stored settings. Each list is joined with
        /// commas, for example ["/a/", "/b/"] becomes "/a/,/b/". After saving, the service reloads
        /// the site and the site's query cache is cleared. If any step throws, saveFailed is set,
        /// an error is shown, and the session copy is dropped, which discards the change already
        /// added to it.
        /// </summary>
        private void Save()
        {
          try
          {
            Authentication acc = Authentication.ActiveAccount;

            ConfigSiteSettings importSettings = ConfigSiteSettings.GetOne(acc.SiteID);

            TimeZoneImporter.GetValidTimeZone(CurrentData.TimeZoneIndex, true);

            importSettings.TimeZoneIndex = CurrentData.TimeZoneIndex;

            importSettings.StripAfterSemicolon = CurrentData.StripURLs;

            importSettings.RandomQuerystrings = CurrentData.QueryStringsToIgnore;

            StringBuilder tempString = new StringBuilder();
            foreach (string s in CurrentData.DirectoryExclusions)
            {
              // A comma goes only between items, so an empty list is stored as an empty string.
              if ( tempString.Length > 0) tempString.Append( ",");
                
              tempString.Append( s);
            }
            importSettings.DirectoryExcludeList = tempString.ToString();

            tempString = new StringBuilder();
            foreach (string s in CurrentData.FileExclusions)
            {
              if ( tempString.Length > 0) tempString.Append( ",");

              tempString.Append( s);
            }
            importSettings.FileExcludeList = tempString.ToString();

            tempString = new StringBuilder();
            foreach (string s in CurrentData.HostHeaderExclusions)
            {
              if ( tempString.Length > 0) tempString.Append( ",");
              tempString.Append( s);
            }
            importSettings.HostHeaderExcludeList = tempString.ToString();

            tempString = new StringBuilder();
            foreach (string s in CurrentData.IPExclusions)
            {
              if ( tempString.Length > 0) tempString.Append( ",");
              
              tempString.Append( s);
            }
            importSettings.IPExcludeList = tempString.ToString();

            importSettings.Save();

            SSWeb.HelperClasses.ServiceCommunication.updateOneSite(importSettings.SiteID);
            SSWeb.HelperClasses.ServiceCommunication.ClearQuerySiteCache(importSettings.SiteID.ToString());
          }
          catch
          {
            this.saveFailed = true;
            this.ResetCurrentData();
            this.ErrorText = this.GlobalString("@Error_SaveFailed");
          }


        }

        /// <summary>
        /// Set only by Save within the current request, and read by Back to cancel the redirect.
        /// </summary>
        private bool saveFailed;

        /// <summary>
        /// Skipping the redirect after a failed save keeps the user on this page so the error text
        /// is visible.
        /// </summary>
        private void Back( string qs)
        {
          if (this.saveFailed) return;
          Response.Redirect( "~/Client/frmImportSettings.aspx" + qs);
        }

        private bool VerifyExclusionHostHeader(string type)
        {
            // The text box is trimmed in place, so the trimmed value is what btnSave_Click stores.
            txtHostHeader.Text = txtHostHeader.Text.Trim();

            if (txtHostHeader.Text.Length == 0)
            {
                base.ResultFailure = this.PageString("Error_EmptyHostHeaderName");

                return false;
            }

            if (txtHostHeader.Text.Contains("/") || txtHostHeader.Text.Contains(@"\"))
            {
                base.ResultFailure = this.PageString("Error_HostHeaderNoSlashes");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalizes the directory in the text box: trims it, turns backslashes into forward
        /// slashes, collapses "//", requires a leading "/" and adds a trailing "/". For example,
        /// "\docs" becomes "/docs/". The root "/" is rejected only for EX-DIR, so IN-DIR may name
        /// the root.
        /// </summary>
        private bool VerifyExclusionDirectory(string type)
        {
          txtDirectory.Text = txtDirectory.Text.Trim().Replace("\\", "/").Replace("//", "/");

          if (txtDirectory.Text.Length == 0)
          {
            base.ResultFailure = this.PageString("Error_EmptyDirectoryName");

            return false;
          }

          if (!txtDirectory.Text.StartsWith("/"))
          {
            base.ResultFailure = this.PageString("Error_DirectoryNeedsSlashPrefix");

            return false;
          }

          if (!txtDirectory.Text.EndsWith("/"))
          {
            txtDirectory.Text = txtDirectory.Text + "/";
          }

          if (txtDirectory.Text == "/" && type == "EX-DIR")
          {
            base.ResultFailure = this.PageString("Error_CannotExcludeRootDirectory");

            return false;
          }

          return true;
        }

        /// <summary>
        /// Uses the same slash normalization and leading "/" rule as directories, but adds no
        /// trailing slash.
        /// </summary>
        private bool VerifyExclusionFile(string type)
        {
            txtPathAndFileName.Text = txtPathAndFileName.Text.Trim().Replace("\\", "/").Replace("//", "/");

            if (txtPathAndFileName.Text.Length == 0)
            {
                base.ResultFailure = this.PageString("Error_EmptyFileName");

                return false;
            }

            if (!txtPathAndFileName.Text.StartsWith("/"))
            {
                base.ResultFailure = this.PageString("Error_FileNeedsSlashPrefix");

                return false;
            }

            return true;
        }

        /// <summary>
        /// The address must pass the shared regex and IPAddress.Parse. Any exception is reported
        /// with the same invalid-IP message.
        /// </summary>
        private bool VerifyExclusionIP()
        {
            try
            {
                if (!GeneralRegularExpressions.rxIPAddress.IsMatch(txtIPAddress.Text.Trim()))
                {
                  base.ResultFailure = GlobalString("@Error_InvalidIP");
                    return false;
                }

                System.Net.IPAddress.Parse(txtIPAddress.Text.Trim());
            }
            catch
            {
                base.ResultFailure = GlobalString("@Error_InvalidIP");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Both ends must be valid addresses, and the start must not be numerically greater than
        /// the end after ConvertHelper.IPToLong. Equal ends, a one-address range, are accepted.
        /// </summary>
        private bool VerifyExclusionIPRange()
        {
            try
            {
                if (!GeneralRegularExpressions.rxIPAddress.IsMatch(txtStartIPRange.Text.Trim()) || !GeneralRegularExpressions.rxIPAddress.IsMatch(txtEndIPRange.Text.Trim()))
                {
                  base.ResultFailure = GlobalString("@Error_InvalidIP");
                    return false;
                }

                IPAddress startAddress = IPAddress.Parse(txtStartIPRange.Text.Trim());
                IPAddress endAddress = IPAddress.Parse(txtEndIPRange.Text.Trim());

                if (ConvertHelper.IPToLong(startAddress) > ConvertHelper.IPToLong(endAddress))
                {
                  base.ResultFailure = GlobalString("@Error_InvalidIP");

                  return false;
                }
            }
            catch
            {
              base.ResultFailure = GlobalString("@Error_InvalidIP");

              return false;
            }
            return true;
        }

        /// <summary>
        /// Only ever sets rows to visible, so it relies on ShowHideListItems(false) running first
        /// to hide the others.
        /// </summary>
        private void VisibleRows()
        {
            switch (lstType.SelectedValue)
            {
                case"EX-IP":
                    trIPAddress.Visible = true;
                    break;
                case"EX-IPR":
                    IPRange.Visible = true;
                    break;
                case"EX-DIR":
                    Directory.Visible = true;
                    break;
                case"IN-DIR":
                    Directory.Visible = true;
                    break;
                case"EX-HH":
                    HostHeader.Visible = true;
                    break;
                case"IN-HH":
                    HostHeader.Visible = true;
                    break;
                case"EX-FILE":
                    PathAndFileName.Visible = true;
                    break;
            }
        }

        private void ShowHideListItems(bool visible)
        {
            trIPAddress.Visible =  visible;
            IPRange.Visible =  visible;
            Directory.Visible =  visible;
            HostHeader.Visible =  visible;
            PathAndFileName.Visible =  visible;
        }

        /// <summary>
        /// These item values are the keys that btnSave_Click, VisibleRows and Edit switch on.
        /// </summary>
        private void FillList()
        {
            lstType.Items.Add(new ListItem(this.PageString( "ExcludeIPAddress"), "EX-IP"));
            lstType.Items.Add(new ListItem(this.PageString( "ExcludeIPRange"), "EX-IPR"));
            lstType.Items.Add(new ListItem(this.PageString( "ExcludeFile"), "EX-FILE"));
            lstType.Items.Add(new ListItem(this.PageString( "ExcludeDirectoryAndChildren"), "EX-DIR"));
            lstType.Items.Add(new ListItem(this.PageString( "IncludeDirectoryOthersAreIgnored"), "IN-DIR"));
            lstType.Items.Add(new ListItem(this.PageString( "ExcludeHostHeader"), "EX-HH"));
            lstType.Items.Add(new ListItem(this.PageString( "IncludeHostHeader"), "IN-HH"));

        }

        #region CurrentData

        /// <summary>
        /// Marked serializable so it can be kept in session state that serializes its values.
        /// </summary>
        [System.SerializableAttribute]
        public class ImportSettingsDataStore
        {
          public bool StripURLs;
          public ArrayList DirectoryExclusions = new ArrayList( );
          public ArrayList HostHeaderExclusions = new ArrayList( );
          public ArrayList IPExclusions = new ArrayList( );
          public ArrayList FileExclusions = new ArrayList( );
          /// <summary>
          /// Only a default; it is replaced by the stored time zone when CurrentData loads
          /// settings.
          /// </summary>
          public int TimeZoneIndex = TimeZoneList.GetDefaultID();
          public string QueryStringsToIgnore = "";
        }

        /// <summary>
        /// Returns the session copy for the active site ID, or builds one from ConfigSiteSettings
        /// on first use or after ResetCurrentData. A failed session read is swallowed and treated
        /// as missing. Each comma list is split, trimmed and stripped of empty items; for example,
        /// "/a/, ,/b/" becomes ["/a/", "/b/"], and an empty string becomes an empty list.
        /// </summary>
        public ImportSettingsDataStore CurrentData
        {
          get
          {
            ImportSettingsDataStore tmp = null;

            try
            {
              tmp = ( ImportSettingsDataStore) Session[ "ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID];
            }
            catch { }

            if ( tmp == null)
            {
              tmp = new ImportSettingsDataStore( );

              ConfigSiteSettings importSettings = ConfigSiteSettings.GetOne( Authentication.ActiveAccount.SiteID);

              tmp.DirectoryExclusions.AddRange( importSettings.DirectoryExcludeList.Split(','));

              // Walking backwards lets RemoveAt drop an item without shifting the entries still to
              // be checked.
              for ( int i = tmp.DirectoryExclusions.Count - 1; i >= 0; i--)
              {
                tmp.DirectoryExclusions[i] = ((string) tmp.DirectoryExclusions[i] ).Trim();

                if ( (string) tmp.DirectoryExclusions[i] == "")
                {
                  tmp.DirectoryExclusions.RemoveAt( i);
                }
              }

              tmp.FileExclusions.AddRange( importSettings.FileExcludeList.Split(','));

              for ( int i = tmp.FileExclusions.Count - 1; i >= 0; i--)
              {
                tmp.FileExclusions[i] = ((string) tmp.FileExclusions[i] ).Trim();

                if ( (string) tmp.FileExclusions[i] == "")
                {
                  tmp.FileExclusions.RemoveAt( i);
                }
              }

              tmp.HostHeaderExclusions.AddRange( importSettings.HostHeaderExcludeList.Split(','));

              for ( int i = tmp.HostHeaderExclusions.Count - 1; i >= 0; i--)
              {
                tmp.HostHeaderExclusions[i] = ((string) tmp.HostHeaderExclusions[i] ).Trim();

                if ( (string) tmp.HostHeaderExclusions[i] == "")
                {
                  tmp.HostHeaderExclusions.RemoveAt( i);
                }
              }

              tmp.IPExclusions.AddRange( importSettings.IPExcludeList.Split(','));

              for ( int i = tmp.IPExclusions.Count - 1; i >= 0; i--)
              {
                tmp.IPExclusions[i] = ((string) tmp.IPExclusions[i] ).Trim();

                if ( (string) tmp.IPExclusions[i] == "")
                {
                  tmp.IPExclusions.RemoveAt( i);
                }
              }

              tmp.QueryStringsToIgnore = importSettings.RandomQuerystrings;
              tmp.StripURLs = importSettings.StripAfterSemicolon;
              tmp.TimeZoneIndex = importSettings.TimeZoneIndex;

              // Caching per site ID means later requests in this session change the same lists
              // until they are saved or reset.
              Session[ "ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID] = tmp;
            }
            return tmp;
          }
        }

        /// <summary>
        /// Dropping the session copy makes the next CurrentData read reload from the stored
        /// settings. Errors here are ignored.
        /// </summary>
        public void ResetCurrentData()
        {
          try
          {
            this.Session.Remove( "ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID);
          }
          catch { }
        }

        #endregion
    }
}
