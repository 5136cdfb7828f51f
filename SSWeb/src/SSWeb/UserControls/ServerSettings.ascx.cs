/*
 * Edits a statistics server's import settings: compression level 0 to 9, idle minutes between
 * import loops, and a daily processing time window. Values go to and from the application-wide
 * defaults in AppConfigFile.Settings, or the config_server table on a server through
 * ServiceCommunication.ExecuteQuery. The host page calls Setup before any load, and Validation
 * before a save, because the save methods convert the fields without checking them. A failed
 * server load disables the fields, and SaveServer then skips writing.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SmarterStats.Config;
using Telerik.WebControls;
using EvbeDex.Web.Controls;
using EvbeDex.Common;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Skinning;
namespace SSWeb.UserControls
{
    public class ImportingServerFields : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected GlobalizedLabel lblCompressionLevel;
        protected DropDownList lstCompressionLevel;
        protected GlobalizedLabel lblIdleTimeBetweenLoops;
        protected TextBox txtIdleTimeBetweenLoops;
        protected GlobalizedLabel GlobalizedLabel7;
        protected GlobalizedLabel lblImportTimeRange;
        protected RadTimePicker StartDatePicker;
        protected RadTimePicker EndDatePicker;

        public DropDownList LstCompressionLevel
        {
            get { return lstCompressionLevel; }
            set { lstCompressionLevel = value; }
        }
        public TextBox TxtIdleTimeBetweenLoops
        {
            get { return txtIdleTimeBetweenLoops; }
            set { txtIdleTimeBetweenLoops = value; }
        }
        public RadTimePicker startDatePicker
        {
            get { return StartDatePicker; }
            set { StartDatePicker = value; }
        }
        public RadTimePicker endDatePicker
        {
            get { return EndDatePicker; }
            set { EndDatePicker = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Must run before LoadDefaults or LoadServer, because those select compression items that
        /// FillList adds here.
        /// </summary>
        public void Setup(CustomPage cPage)
        {
            RadHelperStats.Setup(StartDatePicker, cPage);
            RadHelperStats.Setup(EndDatePicker, cPage);

            FillList();
        }

        /// <summary>
        /// Items 0 to 9 use the number as their value. Items 0, 9 and 5 get localized labels; for
        /// example, item 5 reads "5 (" plus the default text plus ")" while its value stays "5".
        /// The list is cleared first, so repeated Setup calls do not duplicate items.
        /// </summary>
        private void FillList()
        {
            lstCompressionLevel.Items.Clear();
            for (int x = 0; x <= 9; x++)
            {
                ListItem li = new ListItem(x.ToString(), x.ToString());

                if (x == 0)
                {
                    li.Text = x.ToString() + " - " + ResourceManager.GetGlobalResourceString("@NoCompression");
                }

                if (x == 9)
                {
                    li.Text = x.ToString() + " - " + ResourceManager.GetGlobalResourceString("@MaxCompression");
                }

                if (x == 5)
                {
                    li.Text = x.ToString() + " (" + ResourceManager.GetGlobalResourceString("@default") + ")";
                }

                lstCompressionLevel.Items.Add(li);
            }
        }

        public void LoadDefaults()
        {
            ConfigSettings settings = AppConfigFile.Settings;
            CustomPage.SetListValue(lstCompressionLevel, settings.DefaultCompressLevel.ToString());
            txtIdleTimeBetweenLoops.Text = settings.DefaultIdleLoopsTime.ToString();
            // The start picker is loaded from DefaultImportTimeDayFrom and the end picker from
            // DefaultImportTimeDayTo, matching SaveDefaults.
            StartDatePicker.SelectedDate = Convert.ToDateTime(settings.DefaultImportTimeDayFrom);
            EndDatePicker.SelectedDate = Convert.ToDateTime(settings.DefaultImportTimeDayTo);
        }

        /// <summary>
        /// Writes the four fields into the config settings and assigns them back to
        /// AppConfigFile.Settings. Times are stored as "h:mm tt" text, so 13:05 becomes "1:05 PM"
        /// under an English culture and the date is dropped; LoadDefaults parses that text back
        /// with Convert.ToDateTime. Convert.ToInt32 throws on non-numeric text and
        /// SelectedDate.Value throws on an empty picker, so Validation must pass first.
        /// </summary>
        public void SaveDefaults()
        {
            ConfigSettings settings = AppConfigFile.Settings;

            settings.DefaultCompressLevel = Convert.ToInt32(lstCompressionLevel.SelectedValue);
            settings.DefaultIdleLoopsTime = Convert.ToInt32(txtIdleTimeBetweenLoops.Text);
            settings.DefaultImportTimeDayFrom = StartDatePicker.SelectedDate.Value.ToString("h:mm tt");
            settings.DefaultImportTimeDayTo = EndDatePicker.SelectedDate.Value.ToString("h:mm tt");

            AppConfigFile.Settings = settings;
        }

        /// <summary>
        /// Updates this server record with the given fields, and returns the error, or "" when
        /// saved.
        /// </summary>
        public string SaveServer(string serverIP)
        {
            // A disabled compression list means LoadServer could not read this server, so nothing
            // is sent and "" is returned just as for a save.
            if (lstCompressionLevel.Enabled)
            {
                try
                {
                    // Build query
                    StringBuilder sbQuery = new StringBuilder();
                    // The where 1=1 clause filters nothing, so the update applies to every row of
                    // config_server on that server.
                    sbQuery.Append("update config_server set ");
                    sbQuery.AppendFormat("CompressionLevel={0}, ", Convert.ToInt32(lstCompressionLevel.SelectedValue));
                    sbQuery.AppendFormat("SleepMinutesBetweenImportLoops={0}, ", Convert.ToInt32(txtIdleTimeBetweenLoops.Text.Trim()));
                    sbQuery.AppendFormat("ProcessingTimeMin={0}, ", StartDatePicker.SelectedDate.Value.ToString());
                    sbQuery.AppendFormat("ProcessingTimeMax={0}, ", EndDatePicker.SelectedDate.Value.ToString());
                    sbQuery.Append("where 1=1");

                    // Any failure while building or sending the query is returned, as ProcServerFields
                    // does.
                    ServiceCommunication.ExecuteQuery(serverIP, sbQuery.ToString(), new string[0]);
                }
                catch
                {
                    return "Server Connection failed";
                }
            }
            return "";
        }

        /// <summary>
        /// In add mode, fills fixed starting values: compression 5, 15 idle minutes and a 00:00 to
        /// 23:59 window, which Convert.ToDateTime places on today's date. Otherwise it reads
        /// config_server from the server, with QueryTimeoutSeconds converted to milliseconds as the
        /// timeout.
        /// </summary>
        public void LoadServer(bool IsAddMode, string serverID)
        {
            if (IsAddMode)
            {
                CustomPage.SetListValue(lstCompressionLevel, "5");
                txtIdleTimeBetweenLoops.Text = "15";
                StartDatePicker.SelectedDate = Convert.ToDateTime("00:00");
                EndDatePicker.SelectedDate = Convert.ToDateTime("23:59");
            }
            else
            {

                try
                {
                    // Load server
                    DataTable server = ServiceCommunication.ExecuteQuery(serverID, "select * from config_server", new string[0], XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;

                    // Get parameter
                    foreach (DataColumn dc in server.Columns)
                    {
                        // Only the first row is read, and columns are matched by lowercase name,
                        // so column order does not matter and unknown columns are ignored. An
                        // empty table throws here and ends in the catch below.
                        string columnValue = server.Rows[0][dc.ColumnName].ToString();

                        switch (dc.ColumnName.ToLowerInvariant())
                        {
                            case "compressionlevel":
                                CustomPage.SetListValue(lstCompressionLevel, columnValue);
                                break;
                            case "sleepminutesbetweenimportloops":
                                txtIdleTimeBetweenLoops.Text = columnValue;
                                break;
                            case "processingtimemin":
                                StartDatePicker.SelectedDate = Convert.ToDateTime(columnValue);
                                break;
                            case "processingtimemax":
                                EndDatePicker.SelectedDate = Convert.ToDateTime(columnValue);
                                break;
                        }
                    }
                }
                catch
                {
                    // Any failure, whether from the query, a missing row or an unparsable value,
                    // disables all four inputs. Fields set before the failure keep their loaded
                    // values.
                    lstCompressionLevel.Enabled = false;
                    txtIdleTimeBetweenLoops.Enabled = false;
                    startDatePicker.Enabled = false;
                    endDatePicker.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first problem, returning false with a
        /// localized message. Focus goes to the idle box whichever check fails. An empty picker is
        /// set to the current time before returning. Start and end are compared through ToString,
        /// so they fail only when date and time are both equal; for example, 08:00 and 08:00 on the
        /// same date fail.
        /// </summary>
        public bool Validation(out string message)
        {
            txtIdleTimeBetweenLoops.Focus();
            message = "";
            if (!ObjectIntValidation(txtIdleTimeBetweenLoops.Text, ResourceManager.GetGlobalResourceString("@IdleTimeBetweenLoops"), out message))
                return false;

            if (StartDatePicker.SelectedDate == null)
            {
                StartDatePicker.SelectedDate = DateTime.Now;
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }

            if (EndDatePicker.SelectedDate == null)
            {
                EndDatePicker.SelectedDate = DateTime.Now;
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }

            if (StartDatePicker.SelectedDate.Value.ToString() == EndDatePicker.SelectedDate.Value.ToString())
            {
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_ImportTimesMustBeDifferent"), ResourceManager.GetGlobalResourceString("@ImportTimeRange"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only non-empty text that parses as an Int32 and is zero or more. "" gives the
        /// cannot-be-empty message, "12a" or "99999999999" (beyond Int32) the invalid-characters
        /// message, "-5" the must-be-zero-or-more message, and "15" passes.
        /// </summary>
        private bool ObjectIntValidation(string value, string fieldName, out string message)
        {
            message = "";

            if (value == "")
            {
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), fieldName);
                return false;
            }

            int i;
            if (!Int32.TryParse(value, out i))
            {
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_InvalidCharacters"), fieldName);
                return false;
            }

            if (Convert.ToInt32(value) < 0)
            {
                message = string.Format(ResourceManager.GetGlobalResourceString("@ResultFailure_NumberMustBeGreaterOrEqualToZero"), fieldName);
                return false;
            }


            return true;
        }
    }
}
