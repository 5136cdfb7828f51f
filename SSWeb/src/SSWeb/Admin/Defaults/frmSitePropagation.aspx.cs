/*
 * Lets an administrator copy the server-wide default SmarterLog directory, default documents and
 * log retention periods onto every existing site, one checkbox per setting. On the first request
 * the page sets up its tab strip and labels each checkbox with the current default value, trimmed
 * to fit. On save it walks all sites and overwrites only the checked fields with the values from
 * AppConfigFile.Settings. Any exception while loading or saving is caught and shown as a failure
 * message.
 */
using System;
using SSWeb.HelperClasses;
using EvbeDex.Web.Controls;

using SmarterStats.Config;

namespace SSWeb.Admin.Defaults
{
    /// <summary>
    /// Applies the default log and document settings to all existing sites.
    /// </summary>
    public class frmSitePropagation : CustomPage
    {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView pvOptions;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.HtmlControls.HtmlTable tblAdministraativeEmails;
        protected System.Web.UI.WebControls.CheckBox chkSmarterLogDir;
        protected System.Web.UI.WebControls.CheckBox chkDefaultDocuments;
        protected Telerik.WebControls.PageView pvAutoDeletion;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.HtmlControls.HtmlTable tblOptions;
        protected System.Web.UI.WebControls.CheckBox chkSmarterLog;
        protected System.Web.UI.WebControls.CheckBox chkOriginalLog;
		protected Telerik.WebControls.RadTabStrip TabStrip;
		protected Telerik.WebControls.Tab Tab1;
		protected Telerik.WebControls.Tab Tab2;

        protected override void OnInit(EventArgs e)
        {
            // Both handlers are attached before base.OnInit runs, so they are in place when the
            // Load and Click events fire later in the page lifecycle.
            Load += new EventHandler(Page_Load);
            btnSave.Click += new EventHandler(btnSave_Click);
            base.OnInit(e);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs only on the first request, so a postback from the save button does not rebuild
            // the tabs and labels before the click handler reads the checkboxes.
            if (!IsPostBack)
            {
				EvbeDex.Web.RadHelper.Setup(TabStrip, MP1, this);
                LoadInfo();
            }
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            // Clears any earlier failure text, so the page shows only the outcome of this save.
            ResultFailure = "";
            Save();
        }

        private void LoadInfo()
        {
			try
			{
				// Label width passed to TrimString, so a long path or document list does not
				// stretch the option table.
				int maxLength = 42;
				ConfigSettings set = AppConfigFile.Settings;
                string smarterLogDir = TrimString(set.DefaultSmarterLogDir, maxLength);
                // Documents stored as "a.aspx;b.htm" are shown as "a.aspx, b.htm" before trimming.
                string defaultDocument = TrimString(set.DefaultDocument.Replace(";", ", "), maxLength);

                // The page resource strings are format strings whose {0} receives the default
                // value.
                chkSmarterLogDir.Text = String.Format(PageString("SmarterLogDir"), smarterLogDir);
                chkDefaultDocuments.Text = String.Format(PageString("DefaultDoc"), defaultDocument);
                chkOriginalLog.Text = String.Format(PageString("OriginalLog"), set.DefaultLogFileDays.ToString());
                chkSmarterLog.Text = String.Format(PageString("SmarterLog"), set.DefaultSmarterLogFileMonths.ToString());
			}
			catch
			{
                ResultFailure = GlobalString("@Error_LoadingFailed");
			}
        }

        private void Save()
        {
            try
            {
                ConfigSettings settings = AppConfigFile.Settings;
                // SetSitePropagation returns true whenever it finishes, so the success message
                // appears unless an exception reaches the catch below; sites saved before that
                // exception keep their new values.
                if (SetSitePropagation(settings))
                    ResultSuccess = PageString("SettingsSaved");
            }
			catch
			{
				ResultFailure = GlobalString("@Error_SaveFailed");
			}
        }

        private bool SetSitePropagation(ConfigSettings settings)
        {
            // Each site's settings are loaded, changed only in the checked fields and saved on
            // their own; with no box checked, every site is still saved unchanged.
            foreach (ConfigSite confSite in ConfigSite.GetAll())
            {
                ConfigSiteSettings confSiteSettings = ConfigSiteSettings.GetOne(confSite.ID);

                if (chkSmarterLogDir.Checked)
                    confSiteSettings.SmarterLogPath = settings.DefaultSmarterLogDir;

                if (chkOriginalLog.Checked)
                    confSiteSettings.LogMaxDays = settings.DefaultLogFileDays;

                if (chkDefaultDocuments.Checked)
                    confSiteSettings.DefaultDocument = settings.DefaultDocument;

                if (chkSmarterLog.Checked)
                    confSiteSettings.SmarterLogMaxMonths = settings.DefaultSmarterLogFileMonths;

                confSiteSettings.Save();
            }
            return true;
        }

        private string TrimString(string fullString, int maxLength)
        {
            // A string no longer than maxLength is returned as is, and so is any string when
            // maxLength is below 3, since there is no room for the ellipsis. Example: a
            // 50-character path with maxLength 42 becomes its first 39 characters plus "...", 42
            // characters in all.
            if (fullString.Length <= maxLength || maxLength < 3)
                return fullString;

            return string.Format("{0}...", fullString.Substring(0, maxLength - 3));
        }

    }
}
