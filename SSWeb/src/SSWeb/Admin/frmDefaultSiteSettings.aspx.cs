/*
 * Edits the application-wide default settings for new sites: how long processed and original logs
 * are kept, the processed-log directory, default documents and the time zone. On first load,
 * Page_Load sets up the tab strip, fills the drop-downs and then selects the stored values. The
 * lists must be filled before LoadInfo, because selecting a value needs the items to exist. Saving
 * validates the directory, copies every control back into the settings object and assigns it to
 * AppConfigFile.Settings.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SmarterStats.Config;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;

namespace SSWeb.Admin
{
    public class frmDefaultSiteSettings : CustomPage
    {
        #region Controls

        protected ButtonBarIcon btnSave;
        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView pvOptions;
        protected UpdatePanel UpdatePanel2;
        protected HtmlTable tblAdministraativeEmails;
        protected GlobalizedLabel lblSmarterLogDirectory;
        protected TextBox txtDefaultSmarterLogDirText;
        protected GlobalizedLabel lblDefaultDocuments;
        protected TextBox txtDefaultDocument;
        protected GlobalizedLabel lblTimeZone;
        protected DropDownList lstTimeZone;
        protected Telerik.WebControls.PageView pvAutoDeletion;
        protected UpdatePanel UpdatePanel1;
        protected HtmlTable tblOptions;
        protected GlobalizedLabel lblSmarterLogs;
        protected DropDownList lstMonthsToKeepSmStats;
        protected GlobalizedLabel lblOriginalLogs;
        protected DropDownList lstDefaultLogFileDays;
        protected Telerik.WebControls.RadTabStrip TabStrip;
        protected Telerik.WebControls.Tab Tab1;
        protected Telerik.WebControls.Tab Tab2;

        #endregion

        #region OnInit

        /// <summary>
        /// Load and Click are wired here rather than in markup; base.OnInit is called last.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.btnSave.Click += new EventHandler(btnSave_Click);
            base.OnInit(e);
        }

        #endregion
        #region Page Load
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Filling and loading only on the first request keeps the user's selections on the
            // save postback; refilling would reset them before btnSave_Click reads them.
            if (!IsPostBack)
            {
                
                RadHelper.Setup(TabStrip, MP1, this);
                FillLists();
                LoadInfo();
            }
        }
        #endregion

        #region fill lists
        /// <summary>
        /// Item values are stored numbers, while item texts come from localized format strings.
        /// </summary>
        private void FillLists()
        {
            lstMonthsToKeepSmStats.Items.Clear();
            // Value "0" stands for never deleting; it is also the default selection when nothing
            // else is chosen.
            lstMonthsToKeepSmStats.Items.Add(new ListItem(GlobalString("@NeverDelete"), "0"));
            lstMonthsToKeepSmStats.SelectedIndex = 0;
            

            // Adds one item per month from 1 to 36, so the months list holds 37 items in all.
            for (int i = 1; i <= 36; i++)
                lstMonthsToKeepSmStats.Items.Add(new ListItem(String.Format(GlobalString("@DeleteAfterXMonths"), i), i.ToString()));

            lstDefaultLogFileDays.Items.Clear();
            lstDefaultLogFileDays.Items.Add(new ListItem(GlobalString("@NeverDelete"), "0"));            
            lstDefaultLogFileDays.SelectedIndex = 0;

            // The days list offers 1–14 days, then 21 days, then 1–36 months stored as days.
            for (int i = 1; i <= 14; i++)
                lstDefaultLogFileDays.Items.Add(new ListItem(String.Format(GlobalString("@DeleteAfterXDays"), i), i.ToString()));
            lstDefaultLogFileDays.Items.Add(new ListItem(String.Format(GlobalString("@DeleteAfterXDays"), 21), 21.ToString()));
            // Months are converted to a day count of i * 30, e.g. 12 months is stored as "360", so
            // DefaultLogFileDays is always a day count.
            for (int i = 1; i <= 36; i++)
                lstDefaultLogFileDays.Items.Add(new ListItem(String.Format(GlobalString("@DeleteAfterXMonths"), i), (i * 30).ToString()));
               
            lstTimeZone.Items.Clear();
            EvbeDex.Common.TimeZone.TimeZoneInfo[] zones = EvbeDex.Common.TimeZone.TimeZoneImporter.ImportDefaults();
            ListItem li;
            foreach (EvbeDex.Common.TimeZone.TimeZoneInfo tz in zones)
            {
                // The zone's Index is the item value and is the number stored in DefaultTimeZone.
                li = new ListItem(tz.ToString(), tz.Index.ToString());
                lstTimeZone.Items.Add(li);
            }
        }
        #endregion

        #region Load Info
        private void LoadInfo()
        {
            try
            {                
                ConfigSettings s = AppConfigFile.Settings;                

                // -1 is shown as the "0" (never delete) item; every other number is selected as
                // is.
                if (s.DefaultSmarterLogFileMonths != -1)
                    SetListValue(lstMonthsToKeepSmStats, s.DefaultSmarterLogFileMonths.ToString());
                else
                    SetListValue(lstMonthsToKeepSmStats, "0");                

                // Any negative day count, not just -1, maps to the "0" item.
                if (s.DefaultLogFileDays > -1)
                    SetListValue(lstDefaultLogFileDays, s.DefaultLogFileDays.ToString());
                else
                    SetListValue(lstDefaultLogFileDays, "0");


                txtDefaultSmarterLogDirText.Text = s.DefaultSmarterLogDir;
                // Stored default documents are semicolon-separated; each one is shown on its own
                // line, e.g. "index.htm;default.htm" becomes two lines.
                txtDefaultDocument.Text = s.DefaultDocument.Replace(";", "\r\n");

                // Selects the stored zone first; -1 is handled just below.
                SetListValue(lstTimeZone, s.DefaultTimeZone.ToString());
                int zInd = s.DefaultTimeZone;
                // -1 means no stored zone. The server's current zone index is used instead, and if
                // that lookup throws, the fixed index 85 is used.
                if (zInd == -1)
                {
                    try
                    {
                        zInd = EvbeDex.Common.TimeZone.TimeZoneImporter.GetCurrentTimeZone().Index;
                    }
                    catch
                    {
                        zInd = 85;
                    }
                    SetListValue(lstTimeZone, zInd.ToString());
                }
            }
            catch { ResultFailure = GlobalString("@Error_LoadingFailed"); }
        }
        #endregion

        #region save / defaults
        private void btnSave_Click(object sender, EventArgs e)
        {
            ResultFailure = "";
            Save();
        }

        private void Save()
        {
            try
            {
                if (CustomValidate())
                {
                    // Reads the current settings, changes only these fields, and then writes the
                    // whole object back through the setter below.
                    ConfigSettings s = AppConfigFile.Settings;
                    s.DefaultSmarterLogFileMonths = Convert.ToInt32(lstMonthsToKeepSmStats.SelectedItem.Value);
                    s.DefaultLogFileDays = Convert.ToInt32(lstDefaultLogFileDays.SelectedItem.Value);
                    s.DefaultSmarterLogDir = txtDefaultSmarterLogDirText.Text;
                    // Reverses the display format from LoadInfo, e.g. "index.htm\r\ndefault.htm"
                    // is stored as "index.htm;default.htm".
                    s.DefaultDocument = txtDefaultDocument.Text.Replace("\r\n", ";");
                    s.DefaultTimeZone = Convert.ToInt32(lstTimeZone.SelectedValue);
                    // The assignment is what saves the changes; if it throws, the success message
                    // is not set.
                    AppConfigFile.Settings = s;
                    ResultSuccess = GlobalString(CustomPage.GLOBAL_SettingsSaved);
                }
            }
            catch { ResultFailure = GlobalString("@Error_SaveFailed"); }
        }

        /// <summary>
        /// The only check is that the processed-log directory is not empty; a failure sets the
        /// page's "ErrorNoSmarterLogDir" message and stops the save.
        /// </summary>
        private bool CustomValidate()
        {
            if (txtDefaultSmarterLogDirText.Text.Length == 0)
            {
                ResultFailure = PageString("ErrorNoSmarterLogDir");
                return false;
            }

            return true;
        }
        #endregion
    }
}
