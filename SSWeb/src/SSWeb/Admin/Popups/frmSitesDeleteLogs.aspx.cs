/*
 * Confirms and carries out the deletion of one or more sites whose ids arrive as a comma-separated
 * query value. On first load, Page_Load shows how many ids were requested, or redirects to
 * frmSites.aspx when the value is missing or empty. Clicking OK walks SiteIdList. For each site it
 * runs a delete statement through the service layer and then deletes the site's configuration.
 * Once every site is done, a startup script calls btnOK_Click() in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;

namespace SSWeb.Admin.Popups
{
    public class frmSitesDeleteLogs : CustomPage
    {
        protected ButtonBarIcon btnCancel;
        protected ButtonBarIcon btnOk;
        protected GlobalizedLabel lblNoteText;
        protected GlobalizedCheckbox chkRemoveLogs;

        /// <summary>
        /// Filled lazily on first read and cached for the rest of the request, so the query string
        /// is parsed once even if the list is read several times.
        /// </summary>
        private List<int> _siteIdList = null;
        public List<int> SiteIdList
        {
            get 
            {
                if (_siteIdList == null)
                {
                    _siteIdList = new List<int>();
                    // A missing parameter becomes an empty string, which splits into one empty
                    // piece; TryParse rejects it and the list stays empty. QueryString keys are
                    // case-insensitive, so this reads the same value as the "SiteID" lookup in
                    // Page_Load.
                    string siteIdStr = Request.QueryString["SiteId"] ?? "";
                    string[] siteIdSplit = siteIdStr.Split(new char[] { ',' });
                    int num = 0;
                    foreach (string s in siteIdSplit)
                    {
                        num = 0;
                        // Pieces that are not integers are skipped without error, e.g. "3,abc,7"
                        // yields [3, 7].
                        if (int.TryParse(s, out num))
                        {
                            _siteIdList.Add(num);
                        }
                    }
                }

                return _siteIdList;
            }
        }

        #region OnInit
        /// <summary>
        /// Both handlers are attached before base.OnInit, so they are in place before the Load and
        /// Click events fire later in the page life cycle.
        /// </summary>
        protected override void  OnInit(EventArgs e)
        {
            this.btnOk.Click += new EventHandler(OKButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);
 	        base.OnInit(e);
        }
        #endregion

        #region Page Load
        void Page_Load(object sender, EventArgs e)
        {
            // The labels and the popup style are set only on the first request; the OK postback
            // relies on view state and the query string instead.
            if (!IsPostBack)
            {
                //set properties to begin with
                ErrorText = "";
                PopupStyle = PopupType.Confirmation;
                try
                {
                    // Any exception while building the note is caught below and shown as the
                    // page's "ErrorLoading" string.
                    string SiteID = Request.QueryString["SiteID"];

                    if (SiteID != null && SiteID != "")
                        ShowSite(SiteID);
                    else
                        Response.Redirect("frmSites.aspx");
                }
                catch { ResultFailure = PageString("ErrorLoading"); }
            }
        }
        #endregion
        #region OK Button
        private void OKButton_Click(object sender, EventArgs e)
        {
            String sqlStatement;
            foreach(int siteId in SiteIdList)
            {                
                // The checkbox picks the table: checked deletes from config_sites, unchecked from
                // config_sites_no_delete. For site 4 left unchecked the text is "delete from
                // config_sites_no_delete where SiteID='4'". The id is an int, so only digits reach
                // the SQL text.
                sqlStatement = string.Format("delete from config_sites{0} where SiteID='{1}'", chkRemoveLogs.Checked ? "" : "_no_delete", siteId);
                HelperClasses.ServiceCommunication.ExecuteQueryOnSite(siteId.ToString(), sqlStatement);
                // Runs after the remote query for the same id, so each site is handled fully
                // before the next one starts.
                SmarterStats.Config.ConfigSite.Delete(siteId);
            }

            // Registered only after the loop; an exception thrown inside the loop stops the script
            // from being emitted.
            System.Web.UI.ScriptManager.RegisterStartupScript(Page, this.GetType(), "OkWindow", "btnOK_Click();", true);
            
        }
        #endregion

        #region show Site
        /// <summary>
        /// Counts the comma-separated pieces of the raw query value for the note text, e.g. "1,2,5"
        /// gives 3 and "9" gives 1.
        /// </summary>
        private void ShowSite(String SiteIDs)
        {
            int count = 0;
            if (SiteIDs.Contains(","))
            {
                string[] sIds = SiteIDs.Split(new char[] { ',' });
                foreach (string id in sIds)
                    count++;
            }
            else
            {
                count++;
            }

            // The "@GenericDelete" global string is expected to hold a {0} placeholder for the
            // count.
            lblNoteText.Text = string.Format(GlobalString("@GenericDelete"), count.ToString());
        }
        #endregion
    }
}
