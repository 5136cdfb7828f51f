/*
 * Edits one site's import settings: time zone, stripping URLs after a semicolon, query-string
 * items to ignore, and lists of directory, file, host header and IP exclusion or inclusion rules.
 * The rule lists live in a per-site session object, CurrentData, filled from the stored site
 * settings on first access and dropped on every first load, so each new visit starts from what is
 * stored. The grid is built from CurrentData, and deletes change it in place. Save then writes the
 * lists back as comma-joined strings together with the form fields, stores the settings and asks
 * ServiceCommunication to update the site and clear its query cache. Adding and editing a rule
 * redirect to the import filter page; adding saves first.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;
using System.Web.UI.WebControls.Expressions;

using Telerik.WebControls;

using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.HyperControls;
using EvbeDex.Common.TimeZone;

using SSWeb.HelperClasses;

using SmarterStats.Config;

namespace SSWeb.Client
{
    public class frmImportSettings : CustomPage
    {
        protected ButtonBarIcon btnSave;
        protected ButtonBarIcon btnReprocess;
        protected ButtonBarIcon btnAdd;
        protected ButtonBarIcon btnEdit;
        protected ButtonBarDeleteIcon btnDelete;
        protected Telerik.WebControls.RadTabStrip TabStrip;
        protected Telerik.WebControls.Tab tabEditCustomReport;
        protected Telerik.WebControls.Tab tabIgnoreItems;
        protected Telerik.WebControls.Tab tabEditReportItems;
        protected System.Web.UI.UpdatePanel pnlUpdate;
        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView PV1;
        protected GlobalizedLabel lblTZ;
        protected System.Web.UI.WebControls.DropDownList lstTimeZone;
        protected Telerik.WebControls.PageView PV3;
        protected GlobalizedLabel lblQueryString;
        protected System.Web.UI.WebControls.TextBox txtQueryStringItemsToIgnore;
        protected GlobalizedLabel lbltxtQueryStringItemsToIgnoreDetails;
        protected System.Web.UI.WebControls.CheckBox chkStripURL;
        protected Telerik.WebControls.PageView PV2;
        protected HyperContextMenu HyperContextMenu1;
        protected EvbeDex.HyperControls.HyperGrid HyperGrid1;
        protected System.Web.UI.WebControls.Button btnReprocessDummy;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Any account not at the Standard level is sent to the welcome page; the one-argument
            // Redirect ends the request, so the rest of Page_Load does not run.
            if (Authentication.ActiveAccount.SecurityLevel != AuthenticationSecurityLevel.Standard)
                Response.Redirect("frmCustomerWelcome.aspx");

            // The context menu is created on every request, postbacks included.
            HyperContextMenu1.CreateMenu(HyperGrid1, null, new object[] { btnEdit, btnDelete });

            if (!IsPostBack)
            {
                // Dropping the session copy on first load makes CurrentData reload from stored
                // settings, discarding rule edits from an earlier visit.
                ResetCurrentData();
                RadHelper.Setup(TabStrip, MP1, Page);
                chkStripURL.Text = GlobalString("@StripUrl");
                FillLists();
                LoadSettings();
                RefreshExclusionsGrid();

                // A Saved query string value opens the third tab; the tab strip and the multipage
                // are set to the same index so the tab and its view stay in step.
                if (Request.QueryString["Saved"] != null)
                {
                    TabStrip.SelectedIndex = 2;
                    MP1.SelectedIndex = 2;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            btnReprocessDummy.Click += new EventHandler(btnReprocessDummy_Click);
            Load += new EventHandler(Page_Load);
            btnAdd.Click += new EventHandler(btnAdd_Click);
            btnSave.Click += new EventHandler(btnSave_Click);
            btnDelete.Click += new EventHandler(btnDelete_Click);
            btnEdit.Click += new EventHandler(btnEdit_Click);
            base.OnInit(e);
        } // End Init

        /// <summary>
        /// Gives client script that posts back as if btnReprocessDummy were clicked, which raises
        /// btnReprocessDummy_Click.
        /// </summary>
        public string ReprocessPostbackScript { get { return ClientScript.GetPostBackEventReference(btnReprocessDummy, ""); } }
        #region Post Handlers

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Form values are saved before leaving, because the redirect ends the request and
            // nothing posted here would be stored otherwise.
            Save(false);
            Response.Redirect("~/Client/frmImportFilter.aspx");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Save(false);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            Delete();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            // Row ids have the form "type|encodedText|index", so split[0] is the rule type and
            // split[1] is the URL-encoded rule with any markers. Because Redirect ends the
            // request, only the first checked row is used.
            foreach (string row in HyperGrid1.CheckedRows)
            {
                string[] split = row.Split(new char[] { '|' });
                Response.Redirect("~/Client/frmImportFilter.aspx?type=" + split[0] + "&value=" + split[1]);
            }
        }

        private void btnReprocessDummy_Click(object sender, System.EventArgs e)
        {
            // Only sets the message; this handler starts no processing itself.
            ResultSuccess = PageString("ReprocessingNow");
        }
        #endregion
        #region Grid Functions

        public void SetupGrid()
        {
            ShowGridFooter = true;
            HyperGrid1.Columns.Clear();

            HGUrlColumn editcol = new HGUrlColumn("Edit");
            HyperGrid1.Columns.Add(editcol);
            HyperGrid1.DoubleClickUrlColumn = editcol;
            // The checkbox values are the composite row ids that Delete and btnEdit_Click split on
            // '|'.
            HyperGrid1.Columns.Add(new HGCheckBoxColumn("ID"));
            HyperGrid1.Columns.Add(new HGDataColumn("Type", GlobalString("@Type")));
            HyperGrid1.Columns.Add(new HGDataColumn("Text", GlobalString("@Value")));
        }
        
        public void RefreshExclusionsGrid()
        {
            SetupGrid();

            // Add Directory Exclusions
            ImportSettingsDataStore cd = CurrentData;

            System.Data.DataTable dtTemp = new System.Data.DataTable();
            dtTemp.Columns.Add("ID");
            dtTemp.Columns.Add("type");
            dtTemp.Columns.Add("text");
            dtTemp.Columns.Add("edit");

            // One counter runs across all four lists, so each row id stays unique even when the
            // same text occurs twice in one list or across lists.
            int i = 0;
            foreach (string text in cd.DirectoryExclusions)
            {
                System.Data.DataRow tempRow = dtTemp.NewRow();
                // Text wrapped as ">>text<<" and longer than 4 characters is an include rule shown
                // without its markers. For example ">>/img<<" shows "/img" as an included
                // directory, while the edit URL and id keep the full encoded text. A bare ">><<"
                // is treated as an exclusion and shown as is.
                if (text.StartsWith(">>") == true && text.EndsWith("<<") == true && text.Length > 4)
                {
                    tempRow["type"] = PageString("IncludeDirectory");
                    tempRow["text"] = text.Substring(2, text.Length - 4);
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=remdir&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "remdir|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                else
                {
                    tempRow["type"] = PageString("ExcludeDirectory");
                    tempRow["text"] = text;
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=exremdir&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "exremdir|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                dtTemp.Rows.Add(tempRow);
            }

            // File rules follow the same include and exclude pattern, with the remfile and
            // exremfile types.
            foreach (string text in cd.FileExclusions)
            {
                System.Data.DataRow tempRow = dtTemp.NewRow();
                if (text.StartsWith(">>") == true && text.EndsWith("<<") == true && text.Length > 4)
                {
                    tempRow["type"] = PageString("IncludeFile");
                    tempRow["text"] = text.Substring(2, text.Length - 4);
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=remfile&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "remfile|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                else
                {
                    tempRow["type"] = PageString("ExcludeFile");
                    tempRow["text"] = text;
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=exremfile&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "exremfile|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                dtTemp.Rows.Add(tempRow);
            }

            // Host header rules follow the same pattern, with the remhh and exremhh types.
            foreach (string text in cd.HostHeaderExclusions)
            {
                System.Data.DataRow tempRow = dtTemp.NewRow();
                if (text.StartsWith(">>") == true && text.EndsWith("<<") == true && text.Length > 4)
                {
                    tempRow["type"] = PageString("IncludeHostHeader");
                    tempRow["text"] = text.Substring(2, text.Length - 4);
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=remhh&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "remhh|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                else
                {
                    tempRow["type"] = PageString("ExcludeHostHeader");
                    tempRow["text"] = text;
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=exremhh&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "exremhh|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                dtTemp.Rows.Add(tempRow);
            }

            // IP rules follow the same pattern, with the remip and exremip types.
            foreach (string text in cd.IPExclusions)
            {
                System.Data.DataRow tempRow = dtTemp.NewRow();
                if (text.StartsWith(">>") && text.EndsWith("<<") == true && text.Length > 4)
                {
                    tempRow["type"] = PageString("IncludeIPs");
                    tempRow["text"] = text.Substring(2, text.Length - 4);
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=remip&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "remip|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                else
                {
                    tempRow["type"] = PageString("ExcludeIPs");
                    tempRow["text"] = text;
                    tempRow["edit"] = "~/Client/frmImportFilter.aspx?type=exremip&value=" + HttpUtility.UrlEncode(text);
                    tempRow["id"] = "exremip|" + HttpUtility.UrlEncode(text) + "|" + i++;
                }
                dtTemp.Rows.Add(tempRow);
            }


            // The whole table is bound at once; this grid has no pager.
            HyperGrid1.DataSource = dtTemp;
            HyperGrid1.DataBind();
        }
        #endregion
        #region Save/Delete Method

        private void Delete()
        {
            // split[1] is still URL-encoded here; DeleteReportItem undoes part of that encoding
            // before matching.
            foreach (string row in HyperGrid1.CheckedRows)
            {
                string[] split = row.Split(new char[] { '|' });
                DeleteReportItem(split[0], split[1]);
            }

            // Save(true) stores the shrunken lists without the "settings saved" message, and the
            // grid is then rebuilt from CurrentData.
            Save(true);
            RefreshExclusionsGrid();
        }

        void DeleteReportItem(string type, string ID)
        {
            // Only the lowercase escapes that HttpUtility.UrlEncode emits for '<', '>' and '/' are
            // reversed; for example "%3e%3e%2fimg%3c%3c" becomes ">>/img<<". The result is then
            // compared with the stored entries.
            ID = ID.Replace("%3c", "<").Replace("%3e", ">").Replace("%2f", "/");
            // Include and exclude rules of one kind share a single list and differ only by their
            // markers, so both type prefixes remove from the same list. ArrayList.Remove drops the
            // first equal entry, and an unknown type changes nothing.
            if (type == "remip" || type == "exremip")
                CurrentData.IPExclusions.Remove(ID);
            else if (type == "remdir" || type == "exremdir")
                CurrentData.DirectoryExclusions.Remove(ID);
            else if (type == "remfile" || type == "exremfile")
                CurrentData.FileExclusions.Remove(ID);
            else if (type == "remhh" || type == "exremhh")
                CurrentData.HostHeaderExclusions.Remove(ID);

        }

        /// <summary>
        /// Reads fresh settings for the active site, copies the session lists and form fields into
        /// them, stores them and notifies the service. deleteSave suppresses only the success
        /// message. Any exception is caught and turned into the save-failed message, and nothing is
        /// rethrown.
        /// </summary>
        private void Save(bool deleteSave)
        {
            try
            {
                Authentication Account = Authentication.ActiveAccount;
                ConfigSiteSettings settings = ConfigSiteSettings.GetOne(Account.SiteID);

                // The value is the time zone Index string that FillTimeZones put into each item; a
                // missing selection throws and ends up in the catch.
                settings.TimeZoneIndex = Convert.ToInt32(lstTimeZone.SelectedItem.Value);

                settings.StripAfterSemicolon = CurrentData.StripURLs;
                settings.RandomQuerystrings = CurrentData.QueryStringsToIgnore;

                // Joins entries with commas, putting none before the first: ["/a", ">>/b<<"]
                // becomes "/a,>>/b<<", and an empty list becomes an empty string.
                StringBuilder csvBuilder = new StringBuilder();
                
                foreach ( string dirExclusion in CurrentData.DirectoryExclusions )
                {
                    if (csvBuilder.Length > 0)
                        csvBuilder.Append(",");
                    csvBuilder.Append(dirExclusion);
                }

                settings.DirectoryExcludeList = csvBuilder.ToString();

                csvBuilder = new StringBuilder();
                foreach (string fileExclusion in CurrentData.FileExclusions)
                {
                    if (csvBuilder.Length > 0)
                        csvBuilder.Append(",");
                    csvBuilder.Append(fileExclusion);
                }
                settings.FileExcludeList = csvBuilder.ToString();

                csvBuilder = new StringBuilder();
                foreach (string hhExclusion in CurrentData.HostHeaderExclusions)
                {
                    if (csvBuilder.Length > 0)
                        csvBuilder.Append(",");
                    csvBuilder.Append(hhExclusion);
                }
                settings.HostHeaderExcludeList = csvBuilder.ToString();

                csvBuilder = new StringBuilder();
                foreach (string IPExclusion in CurrentData.IPExclusions)
                {
                    if (csvBuilder.Length > 0)
                        csvBuilder.Append(",");
                    csvBuilder.Append(IPExclusion);
                }
                settings.IPExcludeList = csvBuilder.ToString();

                // These form values overwrite the CurrentData values assigned above, so the
                // checkbox and text box decide what is stored.
                settings.StripAfterSemicolon = chkStripURL.Checked;
                settings.RandomQuerystrings = txtQueryStringItemsToIgnore.Text;

                // Settings are stored before the service is told to update the site and before its
                // query cache is cleared by site id.
                settings.Save();
                
                ServiceCommunication.updateOneSite(settings.SiteID);
                ServiceCommunication.ClearQuerySiteCache(settings.SiteID.ToString());

                if (deleteSave == false)
                    ResultSuccess = GlobalString(CustomPage.GLOBAL_SettingsSaved);
            }
            catch
            {
                ResultSuccess = GlobalString("@Error_SaveFailed");
            }
        }
        #endregion
        #region LoadMethods

        private void FillLists()
        {
            FillTimeZones();
        }

        private void FillTimeZones()
        {
            // Each default time zone is listed with its display text and its Index as the item
            // value, which Save parses back into TimeZoneIndex.
            foreach (EvbeDex.Common.TimeZone.TimeZoneInfo tz in TimeZoneImporter.ImportDefaults())
            {
                ListItem li = new ListItem(tz.ToString(), tz.Index.ToString());
                lstTimeZone.Items.Add(li);
            }
        }

        
        /// <summary>
        /// Fills only the form controls from stored settings; the rule lists reach the page through
        /// CurrentData.
        /// </summary>
        private void LoadSettings()
        {
            Authentication Account = Authentication.ActiveAccount;
            ConfigSiteSettings settings = ConfigSiteSettings.GetOne(Account.SiteID);

            SetListValue(lstTimeZone, settings.TimeZoneIndex.ToString());
            chkStripURL.Checked = settings.StripAfterSemicolon;
            txtQueryStringItemsToIgnore.Text = settings.RandomQuerystrings;
        }

        #endregion
        #region Storage Methods

        /// <summary>
        /// Marked serializable, which out-of-process session state requires for the objects it
        /// stores.
        /// </summary>
        [Serializable]
        public class ImportSettingsDataStore
        {
            public bool StripURLs = false;
            public ArrayList DirectoryExclusions = new ArrayList();
            public ArrayList HostHeaderExclusions = new ArrayList();
            public ArrayList IPExclusions = new ArrayList();
            public ArrayList FileExclusions = new ArrayList();
            public int TimeZoneIndex = SmarterStats.Config.TimeZoneList.GetDefaultID();
            public string QueryStringsToIgnore = "";
        }

        /// <summary>
        /// Keyed by the active site id, so each site has its own copy in the session. On a miss,
        /// each stored list is split on commas, trimmed and stripped of empty entries: "a, ,b"
        /// becomes ["a", "b"], and an empty list string gives an empty list.
        /// </summary>
        public ImportSettingsDataStore CurrentData
        {
            get
            {
                ImportSettingsDataStore oObj = null;
                oObj = (ImportSettingsDataStore)(Session["ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID]);
                if (oObj == null)
                {
                    oObj = new ImportSettingsDataStore();
                    ConfigSiteSettings settings = ConfigSiteSettings.GetOne(Authentication.ActiveAccount.SiteID);

                    oObj.DirectoryExclusions.AddRange(settings.DirectoryExcludeList.Split(new char[] { ',' }));

                    // Walking backwards lets RemoveAt drop an empty entry without shifting items
                    // the loop has not yet visited.
                    for (int i = oObj.DirectoryExclusions.Count - 1; i >= 0; i--)
                    {
                        oObj.DirectoryExclusions[i] = ((string)oObj.DirectoryExclusions[i]).Trim();
                        if ((string)oObj.DirectoryExclusions[i] == "")
                            oObj.DirectoryExclusions.RemoveAt(i);
                    }

                    oObj.FileExclusions.AddRange(settings.FileExcludeList.Split(new char[] { ',' }));

                    for (int i = oObj.FileExclusions.Count - 1; i >= 0; i--)
                    {
                        oObj.FileExclusions[i] = ((string)oObj.FileExclusions[i]).Trim();
                        if ((string)oObj.FileExclusions[i] == "")
                            oObj.FileExclusions.RemoveAt(i);
                    }

                    oObj.HostHeaderExclusions.AddRange(settings.HostHeaderExcludeList.Split(new char[] { ',' }));

                    for (int i = oObj.HostHeaderExclusions.Count - 1; i >= 0; i--)
                    {
                        oObj.HostHeaderExclusions[i] = ((string)oObj.HostHeaderExclusions[i]).Trim();
                        if ((string)oObj.HostHeaderExclusions[i] == "")
                            oObj.HostHeaderExclusions.RemoveAt(i);
                    }

                    oObj.IPExclusions.AddRange(settings.IPExcludeList.Split(new char[] { ',' }));

                    for (int i = oObj.IPExclusions.Count - 1; i >= 0; i--)
                    {
                        oObj.IPExclusions[i] = ((string)oObj.IPExclusions[i]).Trim();
                        if ((string)oObj.IPExclusions[i] == "")
                            oObj.IPExclusions.RemoveAt(i);
                    }
                    
                    oObj.QueryStringsToIgnore = settings.RandomQuerystrings;
                    oObj.StripURLs = settings.StripAfterSemicolon;
                    oObj.TimeZoneIndex = settings.TimeZoneIndex;
                    // Caching the object makes deletes on later postbacks change the same lists
                    // until ResetCurrentData removes it.
                    Session["ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID] = oObj;
                }

                return oObj;
            }
        }

        /// <summary>
        /// Removes the site's session copy so the next CurrentData read rebuilds it from storage;
        /// any exception on the way is ignored.
        /// </summary>
        public void ResetCurrentData()
        {
            try
            {
                Session.Remove("ImportSettingsDataStore_" + Authentication.ActiveAccount.SiteID);
            }
            catch
            {
            }
        }
        #endregion

    }
}
