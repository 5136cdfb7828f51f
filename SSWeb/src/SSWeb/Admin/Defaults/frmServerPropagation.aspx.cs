/*
 * Pushes this installation's default settings out to every server that ThreadHelper.GetInfo lists,
 * sending one SQL update per server. On the first request, non-enterprise installations are
 * redirected away. Otherwise fillCheckboxName labels each checkbox with the current default read
 * from AppConfigFile.Settings. On Save, btnSave_Click reads those settings again and builds an
 * "update config_server set ..." statement holding only the ticked fields. It sends that statement
 * to each server's IP through ServiceCommunication.ExecuteQuery, storing the fetched server list
 * in session state along the way. The outcome goes to ResultSuccess, or to ResultFailure with the
 * exception text.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using Telerik.WebControls;
using System.Web.UI;
using SmarterStats.Config;

namespace SSWeb.Admin.Defaults
{
    public class frmServerPropagation : SSWeb.HelperClasses.CustomPage
    {
        #region Controls
        protected ButtonBarIcon btnSave;
        protected RadTabStrip TabStrip;
        protected Tab Tab1;
        protected Tab Tab2;
        protected UpdatePanel UpdatePanel1;
        protected RadMultiPage MP1;
        protected PageView pvImporting;
        protected HtmlTable tblProcessing;
        protected System.Web.UI.WebControls.CheckBox chkCompressionLevel;
        protected System.Web.UI.WebControls.CheckBox chkIdleTimeLoops;
        protected System.Web.UI.WebControls.CheckBox chkImportTimeDay;
        protected PageView pvProcessing;
        protected HtmlTable tblImporting;
        protected System.Web.UI.WebControls.CheckBox chkSessionTimeout;
        protected System.Web.UI.WebControls.CheckBox chkMaxSessions;
        protected System.Web.UI.WebControls.CheckBox chkReaderTimeSlice;
        protected System.Web.UI.WebControls.CheckBox chkReaderThreads;
        protected System.Web.UI.WebControls.CheckBox chkBasePrioritys;
        protected System.Web.UI.WebControls.CheckBox chkRowsBeforeSleep;
        protected System.Web.UI.WebControls.CheckBox chkRowSleepTime;
        protected System.Web.UI.WebControls.CheckBox chkDebugLevel;
        #endregion

        #region Properties
        //get current server data information.
        private DataTable data
        {
            // The getter casts whatever is stored under this session key, so it returns null until
            // a save has stored a table in this session.
            get
            {
                return (DataTable)Session["__serverSettingsData"];
            }
            set
            {
                Session["__serverSettingsData"] = value;
            }
        }
        /// <summary>
        /// This is kept in session under its own key, apart from data, so a value set here lasts
        /// across postbacks of the same session.
        /// </summary>
        public DataTable OriginalData
        {
            get
            {
                return (DataTable)Session["__originalServerSettingsData"];
            }
            set
            {
                Session["__originalServerSettingsData"] = value;
            }
        }

        #endregion

        #region Initialize
        /// <summary>
        /// Both handlers are attached on every request, postbacks included, before base.OnInit
        /// runs. Without the Click hookup, pressing Save would never reach btnSave_Click.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.Load += Page_Load;
            btnSave.Click += btnSave_Click;
            base.OnInit(e);
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Tabs and checkbox labels are set up only on the first request; on postbacks the page
            // relies on the controls keeping the text and checked states they already have.
            if (!IsPostBack)
            {
                // redirect if not enterprise
                if (!IsEnterprise)
                {
                    // Response.Redirect with only a URL ends the response, so the setup below does
                    // not run for a non-enterprise installation.
                    Response.Redirect("~/admin/frmSites.aspx");
                }

                RadHelper.Setup(TabStrip, MP1, this);
                fillCheckboxName();
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Save button click event.  Create an update query to be sent to the server.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            // An exception from any server stops the loop, so servers updated earlier keep their
            // new values and later ones are not touched. ex.ToString() also carries the stack
            // trace into the message.
            try
            {
                // The update runs when any checkbox is ticked and sends the ticked settings.
                if (chkSessionTimeout.Checked  //DefaultSessionTimeout
                    || chkMaxSessions.Checked  //DefaultMaxSessionsTrackedPerSite
                    || chkReaderTimeSlice.Checked  //LogReaderTimeSlice
                    || chkReaderThreads.Checked  //LogReaderThreads
                    || chkBasePrioritys.Checked  //Priority
                    || chkRowsBeforeSleep.Checked  //WorkerRowsBeforeSleep
                    || chkRowSleepTime.Checked  //WorkerSleepTime
                    || chkDebugLevel.Checked  //DebugLevel
                    || chkCompressionLevel.Checked  //CompressionLevel
                    || chkIdleTimeLoops.Checked  //SleepMinutesBetweenImportLoops
                    || chkImportTimeDay.Checked  //ProcessingTimeMax, ProcessingTimeMin
                    )
                {
                    // The settings are read once and reused for every server, so each server
                    // receives identical values.
                    ConfigSettings cfgGl = AppConfigFile.Settings;
                    DataTable dt = new DataTable("tbl");
                    dt.Columns.Add("serverid");
                    dt.Columns.Add("servername");
                    dt.Columns.Add("status");
                    dt.Columns.Add("DefaultSessionTimeout");
                    dt.Columns.Add("DefaultMaxSessionsTrackedPerSite");
                    dt.Columns.Add("LogReaderTimeSlice");
                    dt.Columns.Add("LogReaderThreads");
                    dt.Columns.Add("Priority");
                    dt.Columns.Add("WorkerRowsBeforeSleep");
                    dt.Columns.Add("WorkerSleepTime");
                    dt.Columns.Add("DebugLevel");

                    // The server list is fetched again on every save and stored in session through
                    // the data property. Each row must hold a serverid that Convert.ToInt32
                    // accepts.
                    data = ThreadHelper.GetInfo();
                    foreach (DataRow row in data.Rows)
                    {
                        // The configured server with this id supplies the IP address that the
                        // statement is sent to.
                        ConfigServer cs = ConfigServer.GetOne(Convert.ToInt32(row["serverid"]));
                        // A new builder is made per server, but its text depends only on the
                        // checkboxes and the global settings, so it comes out the same for every
                        // server.
                        StringBuilder sbCmd = new StringBuilder();
                        sbCmd.Append("update config_server set ");
                        if (chkSessionTimeout.Checked) //DefaultSessionTimeout
                        {
                            // Each ticked field adds "Column=value, " with the value in its
                            // default string form and no quotes. For example, a timeout of 20
                            // appends "DefaultSessionTimeout=20, ".
                            sbCmd.AppendFormat("DefaultSessionTimeout={0}, ", cfgGl.DefaultSessionTimeout);
                        }
                        if (chkMaxSessions.Checked) //DefaultMaxSessionsTrackedPerSite
                        {
                            sbCmd.AppendFormat("DefaultMaxSessionsTrackedPerSite={0}, ", cfgGl.DefaultMaxSessionsPerSite);
                        }
                        if (chkReaderTimeSlice.Checked)  //LogReaderTimeSlice
                        {
                            sbCmd.AppendFormat("LogReaderTimeSlice={0}, ", cfgGl.DefaultReaderTimeSlice);
                        }
                        if (chkReaderThreads.Checked)  //LogReaderThreads
                        {
                            sbCmd.AppendFormat("LogReaderThreads={0}, ", cfgGl.DefaultReaderThreads);
                        }
                        if (chkBasePrioritys.Checked)  //Priority
                        {
                            sbCmd.AppendFormat("Priority={0}, ", cfgGl.DefaultBasePriority);
                        }
                        if (chkRowsBeforeSleep.Checked)  //WorkerRowsBeforeSleep
                        {
                            sbCmd.AppendFormat("WorkerRowsBeforeSleep={0}, ", cfgGl.DefaultRowsBeforeSleep);
                        }
                        if (chkRowSleepTime.Checked)  //WorkerSleepTime
                        {
                            sbCmd.AppendFormat("WorkerSleepTime={0}, ", cfgGl.DefaultRowSleepTime);
                        }
                        if (chkDebugLevel.Checked)  //DebugLevel
                        {
                            sbCmd.AppendFormat("DebugLevel={0}, ", cfgGl.DefaultDebugLevel);
                        }

                        if (chkCompressionLevel.Checked)  //CompressionLevel
                        {
                            sbCmd.AppendFormat("CompressionLevel={0}, ", cfgGl.DefaultCompressLevel);
                        }
                        if (chkIdleTimeLoops.Checked)  //SleepMinutesBetweenImportLoops
                        {
                            sbCmd.AppendFormat("SleepMinutesBetweenImportLoops={0}, ", cfgGl.DefaultIdleLoopsTime);
                        }
                        if (chkImportTimeDay.Checked)  //ProcessingTimeMax, ProcessingTimeMin
                        {
                            // ProcessingTimeMin gets the "From" default and ProcessingTimeMax the
                            // "To" default. This is the last clause, with no trailing comma,
                            // so it must stay last whenever the WHERE is appended.
                            sbCmd.AppendFormat("ProcessingTimeMin={0}, ", cfgGl.DefaultImportTimeDayFrom);
                            sbCmd.AppendFormat("ProcessingTimeMax={0} ", cfgGl.DefaultImportTimeDayTo);
                        }

                        // The where 1=1 clause matches every row of config_server on the target
                        // server.
                        sbCmd.Append("where 1=1");
                        // One call is made per row, in the order the rows were returned.
                        SSWeb.HelperClasses.ServiceCommunication.ExecuteQuery(cs.IP, sbCmd.ToString());
                    }
                }
                
                // This line is also reached when no box was ticked, so the saved message appears
                // even though no statement was sent.
                this.ResultSuccess = PageString("SettingsSaved");
            }
            catch (Exception ex)
            {
                this.ResultFailure = ex.ToString();
            }
        }


        #endregion

        #region Functions
        /// <summary>
        /// Set a description message for each propagetion's attribute on Checkboxs.
        /// </summary>
        private void fillCheckboxName()
        {
            // The labels draw on the same settings source that btnSave_Click sends, so each label
            // shows the value a save would push.
            ConfigSettings cfg = AppConfigFile.Settings;
            // Base priority is stored as a string, so it goes through BasePriorityDisplayStr to
            // get localized words before formatting.
            chkBasePrioritys.Text = string.Format(PageString("BasePrioritys"), BasePriorityDisplayStr(cfg.DefaultBasePriority));
            chkDebugLevel.Text = string.Format(PageString("debugLevel"), cfg.DefaultDebugLevel);
            chkMaxSessions.Text = string.Format(PageString("MaxSessions"), cfg.DefaultMaxSessionsPerSite);
            chkReaderThreads.Text = string.Format(PageString("ReaderThreads"), cfg.DefaultReaderThreads);
            chkReaderTimeSlice.Text = string.Format(PageString("ReaderTimeSlice"), cfg.DefaultReaderTimeSlice);
            chkRowsBeforeSleep.Text = string.Format(PageString("RowsBeforeSleep"), cfg.DefaultRowsBeforeSleep);
            chkRowSleepTime.Text = string.Format(PageString("RowSleepTime"), cfg.DefaultRowSleepTime);
            chkSessionTimeout.Text = string.Format(PageString("SessionTimeout"), cfg.DefaultSessionTimeout);
            //New
            chkCompressionLevel.Text = string.Format(PageString("CompressLevel"), cfg.DefaultCompressLevel);
            chkIdleTimeLoops.Text = string.Format(PageString("IdleTimeBetweenLoops"), cfg.DefaultIdleLoopsTime);
            // Argument 0 is the "From" time and argument 1 is the "To" time.
            chkImportTimeDay.Text = string.Format(PageString("ImportTimeOfDay"), cfg.DefaultImportTimeDayFrom, cfg.DefaultImportTimeDayTo);
        }

        /// <summary>
        /// Format display string.
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private string BasePriorityDisplayStr(string inStr)
        {
            // "belownormal" must be replaced before "normal", because "normal" is inside it. In
            // the other order, "belownormal" would become "below" followed by the localized
            // Normal. Matching is case-sensitive, so "Normal" is left unchanged.
            inStr = inStr.Replace("belownormal", GlobalString("@BelowNormal"));
            inStr = inStr.Replace("normal", GlobalString("@Normal"));
            inStr = inStr.Replace("idle", GlobalString("@Idle"));
            return inStr;
        }
        #endregion
    }
}
