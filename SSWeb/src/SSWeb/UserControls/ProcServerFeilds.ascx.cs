/*
 * A form control for processing settings: session timeout, maximum sessions per site, reader
 * threads and time slice, base priority, worker rows before sleep, worker sleep time and debug
 * level. Values come from either application defaults or a server's config_server table. Both load
 * methods first call FillList to add the three priority choices. LoadFromServer copies server
 * values into a one-row buffer table and then into the controls, and disables the inputs if the
 * read fails. SaveToServer builds one UPDATE from the inputs, and SaveDefaults writes them into
 * AppConfigFile. Validation checks the seven integer boxes that both save methods convert.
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

namespace SSWeb.UserControls
{
    public class ProcServerFeilds : System.Web.UI.UserControl
    {
        protected HtmlTable tblOptions;
        protected GlobalizedLabel lblSessionTimeout;
        protected TextBox txtSessionTimeout;
        protected GlobalizedLabel lblMaxSessions;
        protected TextBox txtMaxSessions;
        protected GlobalizedLabel lblReaderTimeSlice;
        protected TextBox txtReaderTimeSlice;
        protected GlobalizedLabel lblReaderThreads;
        protected TextBox txtReaderThreads;
        protected GlobalizedLabel lblBasePriority;
        protected DropDownList lstBasePriority;
        protected GlobalizedLabel lblRowsBeforeSleep;
        protected TextBox txtRowsBeforeSleep;
        protected GlobalizedLabel lblRowSleepTime;
        protected TextBox txtRowSleepTime;
        protected GlobalizedLabel lblDebugLevel;
        protected TextBox txtDebugLevel;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        #region Properties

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
        #endregion

        private void FillList()
        {
            
            // A CustomStatsPage is created here only to reach its GlobalString lookup.
            CustomStatsPage page = new CustomStatsPage();

            // Item values are lower-case keys. Both load methods lower-case the incoming priority
            // to match them, and SaveToServer accepts only these three.
            this.LstBasePriority.Items.Add(new ListItem(page.GlobalString("@Idle"), "idle"));
            this.LstBasePriority.Items.Add(new ListItem(page.GlobalString("@BelowNormal"), "belownormal"));
            this.LstBasePriority.Items.Add(new ListItem(page.GlobalString("@Normal"), "normal"));

        }

        public void LoadFromServer(string serverID)
        {
            FillList();
            // The buffer's column list decides which server columns are copied into the form.
            DataTable dtdef = new DataTable("data");
            dtdef.Columns.Add("ServerID");
            dtdef.Columns.Add("ServerName");
            dtdef.Columns.Add("status");

            dtdef.Columns.Add("DefaultSessionTimeout");
            dtdef.Columns.Add("DefaultMaxSessionsTrackedPerSite");
            dtdef.Columns.Add("LogReaderTimeSlice");
            dtdef.Columns.Add("LogReaderThreads");
            dtdef.Columns.Add("Priority");
            dtdef.Columns.Add("WorkerRowsBeforeSleep");
            dtdef.Columns.Add("WorkerSleepTime");
            dtdef.Columns.Add("DebugLevel");
            // A detached row whose columns stay DBNull until the loop fills them.
            DataRow defdr = dtdef.NewRow();

            try
            {
                ConfigServer srv = ConfigServer.GetOne(Convert.ToInt32(serverID));
                DataTable srvData = ServiceCommunication.ExecuteQuery(srv.IP, "select * from config_server", new string[0], XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                foreach (DataColumn col in dtdef.Columns)
                {
                    // ServerID, ServerName and status are never copied and stay DBNull.
                    if (col.ColumnName.ToLower() != "serverid" && col.ColumnName.ToLower() != "servername" && col.ColumnName.ToLower() != "status")
                    {
                        // Throws if the server table has no rows or lacks a listed column. Columns
                        // copied before the failure keep their values, and the catch disables the
                        // inputs.
                        defdr[col.ColumnName] = srvData.Rows[0][col.ColumnName];
                    }
                }
            }
            catch
            {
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
                lock (dtdef.Rows.SyncRoot)
                {
                    // Runs in finally, so the row is attached after both a successful and a failed
                    // read.
                    dtdef.Rows.Add(defdr);
                }
            }

            // Convert.ToString turns DBNull into "", so the boxes show blank after a failed read.
            // A value such as "Normal" is lower-cased to "normal" to match the list.
            this.LstBasePriority.SelectedValue = Convert.ToString(defdr["Priority"]).ToLower();
            this.TxtSessionTimeout.Text = Convert.ToString(defdr["DefaultSessionTimeout"]);
            this.TxtMaxSessions.Text = Convert.ToString(defdr["DefaultMaxSessionsTrackedPerSite"]);
            this.TxtReaderThreads.Text = Convert.ToString(defdr["LogReaderThreads"]);
            this.TxtReaderTimeSlice.Text = Convert.ToString(defdr["LogReaderTimeSlice"]);
            this.TxtRowsBeforeSleep.Text = Convert.ToString(defdr["WorkerRowsBeforeSleep"]);
            this.TxtRowSleepTime.Text = Convert.ToString(defdr["WorkerSleepTime"]);
            this.TxtDebugLevel.Text = Convert.ToString(defdr["DebugLevel"]);
        }

        /// <summary>
        /// Writes regardless of whether the inputs are enabled. Returns "" on success or a fixed
        /// message on any exception.
        /// </summary>
        public string SaveToServer(string serverIP)
        {
            try
            {
                StringBuilder qry = new StringBuilder();

                qry.Append("update config_server set ");
                qry.AppendFormat("DefaultSessionTimeout={0}, ", Convert.ToInt32(this.TxtSessionTimeout.Text.Trim()));
                qry.AppendFormat("DefaultMaxSessionsTrackedPerSite={0}, ", Convert.ToInt32(this.TxtMaxSessions.Text.Trim()));
                qry.AppendFormat("LogReaderTimeSlice={0}, ", Convert.ToInt32(this.TxtReaderTimeSlice.Text.Trim()));
                qry.AppendFormat("LogReaderThreads={0}, ", Convert.ToInt32(this.TxtReaderThreads.Text.Trim()));
                string priority = this.LstBasePriority.SelectedValue;
                // Only the three list values pass. Anything else throws and is reported by the
                // catch as a connection failure.
                if (priority != "idle" && priority != "belownormal" && priority != "normal")
                {
                    throw new ArgumentException("Invalid priority value.");
                }
                qry.AppendFormat("Priority={0}, ", priority);
                qry.AppendFormat("WorkerRowsBeforeSleep={0}, ", Convert.ToInt32(this.TxtRowsBeforeSleep.Text.Trim()));
                qry.AppendFormat("WorkerSleepTime={0}, ", Convert.ToInt32(this.TxtRowSleepTime.Text.Trim()));
                qry.AppendFormat("DebugLevel={0} ", Convert.ToInt32(this.TxtDebugLevel.Text.Trim()));

                // The condition matches every row of config_server.
                qry.Append("where 1=1");
                SSWeb.HelperClasses.ServiceCommunication.ExecuteQuery(serverIP, qry.ToString(), new string[0]);
                return "";
            }
            catch
            {
                // Parse errors and the priority check end here too, under the same unlocalized
                // text.
                return "Server Connection failed";
            }
        }

        public void LoadFromDefaults()
        {
            FillList();
            CustomStatsPage page = new CustomStatsPage();
            ConfigSettings sett = AppConfigFile.Settings;
            // A stored "BelowNormal" becomes "belownormal" so it matches the item value.
            this.LstBasePriority.SelectedValue = sett.DefaultBasePriority.ToLower();
            this.TxtDebugLevel.Text = sett.DefaultDebugLevel.ToString();
            this.TxtMaxSessions.Text = sett.DefaultMaxSessionsPerSite.ToString();
            this.TxtReaderThreads.Text = sett.DefaultReaderThreads.ToString();
            this.TxtReaderTimeSlice.Text = sett.DefaultReaderTimeSlice.ToString();
            this.TxtRowsBeforeSleep.Text = sett.DefaultRowsBeforeSleep.ToString();
            this.TxtRowSleepTime.Text = sett.DefaultRowSleepTime.ToString();
            this.TxtSessionTimeout.Text = sett.DefaultSessionTimeout.ToString();
        }

        public void SaveDefaults()
        {
            ConfigSettings sett = AppConfigFile.Settings;
            // Stored exactly as the lower-case item value.
            sett.DefaultBasePriority = this.LstBasePriority.SelectedValue;
            // Each Convert.ToInt32 throws on bad text. Validation checks these same boxes.
            sett.DefaultDebugLevel = Convert.ToInt32(this.TxtDebugLevel.Text);
            sett.DefaultMaxSessionsPerSite = Convert.ToInt32(this.TxtMaxSessions.Text);
            sett.DefaultReaderThreads = Convert.ToInt32(this.TxtReaderThreads.Text);
            sett.DefaultRowsBeforeSleep = Convert.ToInt32(this.TxtRowsBeforeSleep.Text);
            sett.DefaultRowSleepTime = Convert.ToInt32(this.TxtRowSleepTime.Text);
            sett.DefaultSessionTimeout = Convert.ToInt32(this.TxtSessionTimeout.Text);
            sett.DefaultReaderTimeSlice = Convert.ToInt32(this.txtReaderTimeSlice.Text);

            AppConfigFile.Settings = sett;
        }


        /// <summary>
        /// Checks the seven numeric boxes in a fixed order and stops at the first failure, whose
        /// message names that field. The priority list is not checked here.
        /// </summary>
        public bool Validation(out string message)
        {
            CustomStatsPage page = new CustomStatsPage();
            if (!ObjectIntValidation(this.TxtDebugLevel.Text, page.GlobalString("@DebugLevel"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtMaxSessions.Text, page.GlobalString("@MaxSessionsPerSite"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtReaderThreads.Text, page.GlobalString("@ReaderThreads"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtRowsBeforeSleep.Text, page.GlobalString("@RowsBeforeSleep"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtRowSleepTime.Text, page.GlobalString("@RowSleepTime"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtSessionTimeout.Text, page.GlobalString("@SessionTimeout"), out message)) { return false; }
            if (!ObjectIntValidation(this.TxtReaderTimeSlice.Text, page.GlobalString("@ReaderTimeSlice"), out message)) { return false; }



            return true;
        }

        /// <summary>
        /// Same rules as the import control's check. "" is reported as empty, "5x" or an
        /// overflowing number as invalid characters, and "-1" as must be ≥ 0. "0" and " 8" pass.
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
