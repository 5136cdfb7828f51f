/*
 * A user control for editing a processing server's session, log reader, worker and debug settings.
 * It can be filled from a live server's config_server table or from the application's default
 * settings, and saved back to either place. FillList has to run before a priority value is
 * selected; both load methods call it. Validation should pass before SaveDefaults or SaveToServer,
 * because both parse the text boxes with Convert.ToInt32.
 */
namespace SSWeb.UserControls
{
	using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	
    using SmarterStats.Interface;
    using SmarterStats.Config;
	
    using SSWeb.HelperClasses;
	
	
	/// <summary>
	///		Summary description for ProcServerFields.
	/// </summary>
	public class ProcServerFields : System.Web.UI.UserControl
	{
        /// <summary>
        /// Controls bound from the markup; the labels carry no logic here.
        /// </summary>
        protected HtmlTable tblOptions;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblSessionTimeout;
        protected System.Web.UI.WebControls.TextBox txtSessionTimeout;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblDSTO;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblMaxSessions;
        protected System.Web.UI.WebControls.TextBox txtMaxSessions;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblDMS;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblReaderTimeSlice;
        protected System.Web.UI.WebControls.TextBox txtReaderTimeSlice;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblReaderThreads;
        protected System.Web.UI.WebControls.TextBox txtReaderThreads;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblBasePriority;
        protected System.Web.UI.WebControls.DropDownList lstBasePriority;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblRowsBeforeSleep;
        protected System.Web.UI.WebControls.TextBox txtRowsBeforeSleep;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel3;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblRowSleepTime;
        protected System.Web.UI.WebControls.TextBox txtRowSleepTime;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblDebugLevel;
        protected System.Web.UI.WebControls.TextBox txtDebugLevel;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
    

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

        /// <summary>
        /// These properties expose the inner controls so a containing page can read or replace
        /// them. Most methods below go through the properties, but the disabling in LoadFromServer
        /// uses the fields directly.
        /// </summary>
        public TextBox TxtSessionTimeout
        {
            get { return this.txtSessionTimeout; }
            set { this.txtSessionTimeout = value; }
        }

        public TextBox TxtMaxSessions
        {
            get { return this.txtMaxSessions; }
            set { this.txtMaxSessions = value; }
        }

        public TextBox TxtReaderThreads
        {
            get { return this.txtReaderThreads; }
            set { this.txtReaderThreads = value; }
        }

        public TextBox TxtReaderTimeSlice
        {
            get { return this.txtReaderTimeSlice; }
            set { this.txtReaderTimeSlice = value; }
        }

        public TextBox TxtRowsBeforeSleep
        {
            get { return this.txtRowsBeforeSleep; }
            set { this.txtRowsBeforeSleep = value; }
        }

        public TextBox TxtRowSleepTime
        {
            get { return this.txtRowSleepTime; }
            set { this.txtRowSleepTime = value; }
        }

        public TextBox TxtDebugLevel
        {
            get { return this.txtDebugLevel; }
            set { this.txtDebugLevel = value; }
        }

        public DropDownList LstBasePriority
        {
            get { return this.lstBasePriority; }
            set { this.lstBasePriority = value; }
        }

        /// <summary>
        /// Items are appended, not replaced, so each load call adds three more entries; load once
        /// per control instance. Display text is localized, and the values are fixed lowercase
        /// keys.
        /// </summary>
        private void FillList()
        {
            CustomStatsPage csp = new CustomStatsPage();
            this.LstBasePriority.Items.Add(new ListItem(csp.GlobalString("@Idle"), "idle"));
            this.LstBasePriority.Items.Add(new ListItem(csp.GlobalString("@BelowNormal"), "belownormal"));
            this.LstBasePriority.Items.Add(new ListItem(csp.GlobalString("@Normal"), "normal"));
        }

        public void LoadFromServer(string serverID)
        {
            FillList();
            DataTable dt = new DataTable("data");
            dt.Columns.Add("ServerID");
            dt.Columns.Add("ServerName");
            dt.Columns.Add("status");
            dt.Columns.Add("DefaultSessionTimeout");
            dt.Columns.Add("DefaultMaxSessionsTrackedPerSite");
            dt.Columns.Add("LogReaderTimeSlice");
            dt.Columns.Add("LogReaderThreads");
            dt.Columns.Add("Priority");
            dt.Columns.Add("WorkerRowsBeforeSleep");
            dt.Columns.Add("WorkerSleepTime");
            dt.Columns.Add("DebugLevel");

            DataRow dr = dt.NewRow();
            try
            {
                ConfigServer server = ConfigServer.GetOne(System.Convert.ToInt32(serverID));
                // QueryTimeoutSeconds times 1000 gives milliseconds, so 30 seconds becomes 30000.
                DataTable proc = ServiceCommunication.ExecuteQuery(server.IP, "select * from config_server", new string[0], ((XmlAppSettings.QueryTimeoutSeconds*1000))).TableData;

                foreach (DataColumn dc in dt.Columns)
                {
                    // Only the first returned row is copied, and only into columns whose names
                    // match. An empty result throws at Rows[0] and takes the catch path. ServerID,
                    // ServerName and status are skipped and stay DBNull.
                    if(dc.ColumnName.ToLower()!="serverid" && dc.ColumnName.ToLower()!="servername" && dc.ColumnName.ToLower()!="status")
                        dr[dc.ColumnName] = proc.Rows[0][dc.ColumnName];
                }
            }
            catch
            {                
                // On any failure every input is disabled and the row keeps DBNull values, which
                // Convert.ToString turns into empty text below.
                this.txtDebugLevel.Enabled = false;
                this.txtMaxSessions.Enabled = false;
                this.txtReaderThreads.Enabled = false;
                this.txtReaderTimeSlice.Enabled = false;
                this.txtRowsBeforeSleep.Enabled = false;
                this.txtRowSleepTime.Enabled = false;
                this.txtSessionTimeout.Enabled = false;
                this.lstBasePriority.Enabled = false;
            }
            finally
            {
                // The row is added in finally so it belongs to the table whether or not the query
                // succeeded.
                lock (dt.Rows.SyncRoot)
                {
                    dt.Rows.Add(dr);
                }
            }
            
            // Lower-cased to match the list values idle, belownormal and normal.
            CustomPage.SetListValue(this.LstBasePriority, System.Convert.ToString(dr["Priority"]).ToLower());
            this.TxtSessionTimeout.Text = System.Convert.ToString(dr["DefaultSessionTimeout"]);
            this.TxtMaxSessions.Text = System.Convert.ToString(dr["DefaultMaxSessionsTrackedPerSite"]);
            this.TxtReaderThreads.Text = System.Convert.ToString(dr["LogReaderThreads"]);
            this.TxtReaderTimeSlice.Text = System.Convert.ToString(dr["LogReaderTimeSlice"]);
            
       
            this.TxtRowsBeforeSleep.Text = System.Convert.ToString(dr["WorkerRowsBeforeSleep"]);
            this.TxtRowSleepTime.Text = System.Convert.ToString(dr["WorkerSleepTime"]);
            this.TxtDebugLevel.Text = System.Convert.ToString(dr["DebugLevel"]);
        }

        public string SaveToServer(string serverIP)
        {
            try
            {
                System.Text.StringBuilder xml = new System.Text.StringBuilder();

                xml.Append("update config_server set ");
                // Each box is trimmed and parsed before anything is sent. Non-numeric text throws
                // here and is caught by the same handler as a failed call.
                xml.AppendFormat("DefaultSessionTimeout={0}, ", System.Convert.ToInt32(this.TxtSessionTimeout.Text.Trim()));
                xml.AppendFormat("DefaultMaxSessionsTrackedPerSite={0}, ", System.Convert.ToInt32(this.TxtMaxSessions.Text.Trim()));
                xml.AppendFormat("LogReaderTimeSlice={0}, ", System.Convert.ToInt32(this.TxtReaderTimeSlice.Text.Trim()));
                xml.AppendFormat("LogReaderThreads={0}, ", System.Convert.ToInt32(this.TxtReaderThreads.Text.Trim()));
                // Priority is written as the selected list value.
                xml.AppendFormat("Priority={0}, ", this.LstBasePriority.SelectedValue);
                xml.AppendFormat("WorkerRowsBeforeSleep={0}, ", System.Convert.ToInt32(this.TxtRowsBeforeSleep.Text.Trim()));
                xml.AppendFormat("WorkerSleepTime={0}, ", System.Convert.ToInt32(this.TxtRowSleepTime.Text.Trim()));
                xml.AppendFormat("DebugLevel={0} ", System.Convert.ToInt32(this.TxtDebugLevel.Text.Trim()));
                // The where clause matches every row, so all rows of config_server receive these
                // values.
                xml.Append("where 1=1");

                ServiceCommunication.ExecuteQuery(serverIP, xml.ToString(), new string[0]);
                // An empty string means success. Any exception, whether from parsing or from the
                // call, returns the same failure text.
                return "";
            }
            catch
            {
                return "Server Connection failed";
            }
     
        }

        public void LoadFromDefaults()
        {
            FillList();
            CustomStatsPage csp = new CustomStatsPage();
            ConfigSettings settings = AppConfigFile.Settings;

            // Lower-cased to match the list item values.
            CustomPage.SetListValue(this.LstBasePriority, settings.DefaultBasePriority.ToLower());
            this.TxtDebugLevel.Text = settings.DefaultDebugLevel.ToString();
            this.TxtMaxSessions.Text = settings.DefaultMaxSessionsPerSite.ToString();
            this.TxtReaderThreads.Text = settings.DefaultReaderThreads.ToString();
            this.TxtReaderTimeSlice.Text = settings.DefaultReaderTimeSlice.ToString();
            this.TxtRowsBeforeSleep.Text = settings.DefaultRowsBeforeSleep.ToString();
            this.TxtRowSleepTime.Text = settings.DefaultRowSleepTime.ToString();
            this.TxtSessionTimeout.Text = settings.DefaultSessionTimeout.ToString();
        }

        public void SaveDefaults()
        {
            ConfigSettings settings = AppConfigFile.Settings;
            settings.DefaultBasePriority = this.LstBasePriority.SelectedValue;
            // A non-numeric box throws FormatException from Convert.ToInt32 before the settings
            // are assigned back, so Validation should pass first.
            settings.DefaultDebugLevel = System.Convert.ToInt32(this.TxtDebugLevel.Text);
            settings.DefaultMaxSessionsPerSite = System.Convert.ToInt32(this.TxtMaxSessions.Text);
            settings.DefaultReaderThreads = System.Convert.ToInt32(this.TxtReaderThreads.Text);
            settings.DefaultRowsBeforeSleep = System.Convert.ToInt32(this.TxtRowsBeforeSleep.Text);
            settings.DefaultRowSleepTime = System.Convert.ToInt32(this.TxtRowSleepTime.Text);
            settings.DefaultSessionTimeout = System.Convert.ToInt32(this.TxtSessionTimeout.Text);
            settings.DefaultReaderTimeSlice = System.Convert.ToInt32(this.TxtReaderTimeSlice.Text);

            // Changes are published by assigning the object back through the Settings property.
            AppConfigFile.Settings = settings;
        }

        public bool Validation(out string message)
        {
            CustomStatsPage csp = new CustomStatsPage();
            // The || chain stops at the first failing field and leaves that field's error in
            // message. On full success, message ends as the empty string set by the last check.
            // Only DebugLevel passes nonNegative as false, so it alone may be negative.
            if (
                !ObjectIntValidation(this.TxtDebugLevel.Text, csp.GlobalString("@DebugLevel"), false, out message) ||
                !ObjectIntValidation(this.TxtMaxSessions.Text, csp.GlobalString("@MaxSessionsPerSite"), out message) ||
                !ObjectIntValidation(this.TxtReaderThreads.Text, csp.GlobalString("@ReaderThreads"), out message) ||
                !ObjectIntValidation(this.TxtRowsBeforeSleep.Text, csp.GlobalString("@RowsBeforeSleep"), out message) ||
                !ObjectIntValidation(this.TxtRowSleepTime.Text, csp.GlobalString("@RowSleepTime"), out message) ||
                !ObjectIntValidation(this.TxtSessionTimeout.Text, csp.GlobalString("@SessionTimeout"), out message) ||
                !ObjectIntValidation(this.TxtReaderTimeSlice.Text, csp.GlobalString("@ReaderTimeSlice"), out message)
               )
                return false;
            else
                return true;
        }

        private bool ObjectIntValidation(string value, string fieldName, out string message)
        {
            // nonNegative defaults to true for all callers of this overload.
            return ObjectIntValidation(value, fieldName, true, out message);
        }

        private bool ObjectIntValidation(string value, string fieldName, bool nonNegative, out string message)
        {
            message = "";
            // Checks run in this order: empty text, then not a valid Int32, then negative. A null
            // value is not equal to "" but fails TryParse, so it gets the invalid-characters
            // message, as does a number too large for Int32 such as 3000000000.
            if (value == "")
            {
                // fieldName is the format argument inserted into the localized message.
                message = String.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_CannotBeEmpty"), fieldName);
                return false;
            }
            int result;
            if (!int.TryParse(value, out result))
            {
                message = String.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_InvalidCharacters"), fieldName);
                return false;
            }
            else if (nonNegative && System.Convert.ToInt32(value) < 0)
            {
                message = String.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@ResultFailure_NumberMustBeGreaterOrEqualToZero"), fieldName);
                return false;
            }
            return true;
        }
    }
}
