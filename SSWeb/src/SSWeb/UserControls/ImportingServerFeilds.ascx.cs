/*
 * A form control for import settings: compression level 0–9, idle minutes between import loops,
 * and a daily processing time window. These are kept either as application defaults in
 * AppConfigFile or in a server's config_server table through ServiceCommunication. Setup prepares
 * the two time pickers and fills the compression list, and LoadDefaults and LoadServer then select
 * values in that list. LoadServer disables the inputs when the server cannot be read, and
 * SaveServer checks that state before writing. Validation covers the integer and time inputs that
 * the save methods convert without checking.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SSWeb.HelperClasses;
using EvbeDex.Common;
using System.Text;
using SmarterStats.Config;
using EvbeDex.Web.Controls;
using Telerik;
using Telerik.WebControls;
using SSWeb.HelperClasses.Skinning;
using System.Data.SqlClient;

namespace SSWeb.UserControls
{
    public class ImportingServerFeilds : System.Web.UI.UserControl
    {
        protected HtmlTable Table1;
        protected GlobalizedLabel lblCompressionLevel;
        protected DropDownList lstCompressionLevel;
        protected GlobalizedLabel lblIdleTimeBetweenLoops;
        protected TextBox txtIdleTimeBetweenLoops;
        protected GlobalizedLabel GlobalizedLabel7;
        protected GlobalizedLabel lblImportTimeRange;
        protected Telerik.WebControls.RadTimePicker StartDatePicker;
        protected Telerik.WebControls.RadTimePicker EndDatePicker;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Must run before LoadDefaults or LoadServer, since those select values in the list that
        /// FillList builds.
        /// </summary>
        public void Setup(CustomPage cPage)
        {
            RadHelperStats.Setup(StartDatePicker, cPage);
            RadHelperStats.Setup(EndDatePicker, cPage);
            FillList();
        }

        /// <summary>
        /// This and the following properties expose the child controls to the hosting page.
        /// </summary>
        public DropDownList LstCompressionLevel
        {
            get { return this.lstCompressionLevel; }
            set { this.lstCompressionLevel = value; }
        }


        public TextBox TxtIdleTimeBetweenLoops
        {
            get { return this.txtIdleTimeBetweenLoops; }
            set { this.txtIdleTimeBetweenLoops = value; }
        }

        public Telerik.WebControls.RadTimePicker startDatePicker
        {
            get { return this.StartDatePicker; }
            set { this.StartDatePicker = value; }
        }

        public Telerik.WebControls.RadTimePicker endDatePicker
        {
            get { return this.EndDatePicker; }
            set { this.EndDatePicker = value; }
        }

        private void FillList()
        {
            // Cleared first, so calling Setup again does not duplicate the items.
            this.lstCompressionLevel.Items.Clear();
            // Builds ten items. Each value is the bare digit, "0" to "9", and only the display
            // text of 0, 5 and 9 gets a label.
            for (int i = 0; i <= 9; i++)
            {
                ListItem li = new ListItem(i.ToString(), i.ToString());
                if (i == 0)
                {
                    li.Text = i.ToString() + " - " + EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoCompression");
                }
                if (i == 9)
                {
                    li.Text = i.ToString() + " - " + EvbeDex.Common.ResourceManager.GetGlobalResourceString("@MaxCompression");
                }
                if (i == 5)
                {
                    // Level 5 shows as "5 (default text)". Add mode in LoadServer preselects this
                    // item.
                    li.Text = i.ToString() + " (" + EvbeDex.Common.ResourceManager.GetGlobalResourceString("@default") + ")";
                }
                this.lstCompressionLevel.Items.Add(li);
            }
        }

        public void LoadDefaults()
        {
            ConfigSettings sett = AppConfigFile.Settings;
            this.lstCompressionLevel.SelectedValue = sett.DefaultCompressLevel.ToString();
            this.txtIdleTimeBetweenLoops.Text = sett.DefaultIdleLoopsTime.ToString();

            // Convert.ToDateTime on a time-only string gives today's date at that time. The start
            // picker reads DayTo and the end picker reads DayFrom, which mirrors SaveDefaults.
            this.StartDatePicker.SelectedDate = Convert.ToDateTime(sett.DefaultImportTimeDayTo);
            this.EndDatePicker.SelectedDate = Convert.ToDateTime(sett.DefaultImportTimeDayFrom);
        }

        public void SaveDefaults()
        {
            ConfigSettings sett = AppConfigFile.Settings;
            sett.DefaultCompressLevel = Convert.ToInt32(this.lstCompressionLevel.SelectedValue);
            // Convert.ToInt32 throws on non-numeric text, so Validation should pass first.
            sett.DefaultIdleLoopsTime = Convert.ToInt32(this.txtIdleTimeBetweenLoops.Text);
            // Saved as "h:mm tt", so 14:30 becomes "2:30 PM". .Value throws if no time is
            // selected.
            sett.DefaultImportTimeDayTo = StartDatePicker.SelectedDate.Value.ToString("h:mm tt");
            sett.DefaultImportTimeDayFrom = EndDatePicker.SelectedDate.Value.ToString("h:mm tt");
            AppConfigFile.Settings = sett;
        }

        /// <summary>
        /// Writes only when the list is enabled; LoadServer disables it when the server cannot be
        /// read, so a failed load never overwrites server values with form defaults. Returns the
        /// error, or "" when saved.
        /// </summary>
        public string SaveServer(string serverIP)
        {

            if (this.lstCompressionLevel.Enabled)
            {
                // Any failure, including a lost connection or bad input, is returned to the
                // caller.
                try
                {
                    StringBuilder qry = new StringBuilder();
                    qry.Append("update config_server set ");
                    // Re-parsing with Convert.ToInt32 puts only a number into the statement, or
                    // throws into the catch.
                    qry.AppendFormat("CompressionLevel={0}, ", Convert.ToInt32(this.lstCompressionLevel.SelectedValue));
                    qry.AppendFormat("SleepMinutesBetweenImportLoops={0}, ", Convert.ToInt32(this.txtIdleTimeBetweenLoops.Text.Trim()));
                    // Times are written with the current culture's default DateTime format, not
                    // the "h:mm tt" used for defaults.
                    qry.AppendFormat("ProcessingTimeMin={0}, ", StartDatePicker.SelectedDate.Value.ToString());
                    qry.AppendFormat("ProcessingTimeMax={0} ", EndDatePicker.SelectedDate.Value.ToString());
                    // The condition matches every row, so the update applies to the whole
                    // config_server table.
                    qry.Append("where 1=1");
                    SSWeb.HelperClasses.ServiceCommunication.ExecuteQuery(serverIP, qry.ToString(), new string[0]);
                }
                catch
                {
                    // Any exception, including a parse failure, becomes this fixed, unlocalized
                    // text.
                    return "Server Connection failed";
                }
            }
            return "";
        }

        public void LoadServer(bool IsAddMode, string serverID)
        {
            // Add mode fills fixed values without contacting a server: level 5, 15 minutes, and a
            // 00:00–23:59 window.
            if (IsAddMode)
            {
                this.lstCompressionLevel.SelectedValue = "5";
                this.txtIdleTimeBetweenLoops.Text = "15";
                this.StartDatePicker.SelectedDate = Convert.ToDateTime("00:00");
                this.EndDatePicker.SelectedDate = Convert.ToDateTime("23:59");
                return;
            }

            try
            {
                // Reads config_server and uses its first row. An empty table makes Rows[0] throw,
                // which goes to the catch.
                DataTable srvData = SSWeb.HelperClasses.ServiceCommunication.ExecuteQuery(serverID, "select * from config_server", new string[0], SSWeb.HelperClasses.XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                foreach (DataColumn col in srvData.Columns)
                {
                    string val = srvData.Rows[0][col.ColumnName].ToString();
                    // Column names match case-insensitively. Other columns are ignored, and a
                    // column that is absent leaves its control unchanged.
                    switch (col.ColumnName.ToLowerInvariant())
                    {
                        case "compressionlevel":
                            this.lstCompressionLevel.SelectedValue = val;
                            break;
                        case "sleepminutesbetweenimportloops":
                            this.txtIdleTimeBetweenLoops.Text = val;
                            break;
                        case "processingtimemin":
                            this.StartDatePicker.SelectedDate = Convert.ToDateTime(val);
                            break;
                        case "processingtimemax":
                            this.EndDatePicker.SelectedDate = Convert.ToDateTime(val);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
                // A failure partway through still disables all four inputs, which is the state
                // SaveServer checks before writing.
                this.lstCompressionLevel.Enabled = false;
                this.txtIdleTimeBetweenLoops.Enabled = false;
                this.startDatePicker.Enabled = false;
                this.endDatePicker.Enabled = false;
            }

        }

        public bool Validation(out string message)
        {

            this.txtIdleTimeBetweenLoops.Focus();

            message = "";
            // On failure, message holds the field-specific text from ObjectIntValidation.
            if (!ObjectIntValidation(this.txtIdleTimeBetweenLoops.Text, EvbeDex.Common.ResourceManager.GetGlobalResourceString("@IdleTimeBetweenLoops"), out message))
            {
                return false;
            }
            if (this.StartDatePicker.SelectedDate == null)
            {
                // The picker is filled with the current time before returning, so it shows a value
                // when the page is drawn again.
                this.StartDatePicker.SelectedDate = DateTime.Now;//Just in case one is null and the other fills right.
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }
            if (this.EndDatePicker.SelectedDate == null)
            {
                this.EndDatePicker.SelectedDate = DateTime.Now;//Just in case one is null and the other fills right.
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }
            // abort if start and end time is same
            
            if(StartDatePicker.SelectedDate.Value.ToString() == EndDatePicker.SelectedDate.Value.ToString())
            {
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_ImportTimesMustBeDifferent"), EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Accepts only text that int.TryParse reads as zero or more. "" gives the empty message;
        /// "12a" or "99999999999" (overflow) give invalid characters; "-3" gives must be ≥ 0. " 7"
        /// passes, since surrounding spaces are allowed.
        /// </summary>
        private bool ObjectIntValidation(string value, string feildName, out string message)
        {
            message = "";
            if (value == "")
            {
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), feildName);
                return false;
            }
            int outValue;
            if (!int.TryParse(value, out outValue))
            {
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_InvalidCharacters"), feildName);
                return false;
            }
            if (Convert.ToInt32(value) < 0)
            {
                message = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_NumberMustBeGreaterOrEqualToZero"), feildName);
                return false;
            }
            return true;
        }
    }
}
