/*
 * Reads the settings of each configured server in parallel and offers a page for editing
 * processing and importing defaults. ThreadHelper starts one thread per ConfigServer, and each
 * thread runs DoWork, which queries config_server on that server's IP and adds one row to the
 * shared DataTable. GetTheInfo polls the threads until they finish or 45 seconds pass. The
 * frmServerDefaults page is for enterprise installs only: it loads values into two user controls
 * on first request and saves them only when both controls validate.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Threading;
using SmarterStats.Config;
using EvbeDex.Web;
using SSWeb.HelperClasses;
using Telerik.WebControls;

namespace SSWeb.Admin.Defaults
{
    /// <summary>
    ///  Data holder class to make async processing easier
    /// </summary>
    public class ThreadHelper
    {
        /// <summary>
        /// Shared result table, one row per server. Worker threads create and add rows only while
        /// holding data.Rows.SyncRoot.
        /// </summary>
        public DataTable data;
        /// <summary>
        /// When null, status cells get plain keys such as "TimedOut" instead of localized strings.
        /// </summary>
        public CustomPage page;
        /// <summary>
        /// Names of aborted threads, in the same "ID|Name" form used to start them.
        /// </summary>
        public ArrayList timedOut = new ArrayList();
        /// <summary>
        /// Error text from worker threads, added under errors.SyncRoot. The overload with
        /// parameters swaps in the caller's list, so the caller sees these entries.
        /// </summary>
        public ArrayList errors = new ArrayList();

        /// <summary>
        /// Entry point for pages: the caller's error list and page are put in place before any
        /// thread starts, so workers write into them.
        /// </summary>
        public static DataTable GetInfo(ArrayList errors, CustomPage page)
        {
            ThreadHelper obj = new ThreadHelper();
            obj.errors = errors;
            obj.page = page;
            return obj.GetTheInfo();
        }

        /// <summary>
        /// Variant without a page: status text stays as raw keys and errors are kept only in the
        /// helper instance.
        /// </summary>
        public static DataTable GetInfo()
        {
            ThreadHelper obj = new ThreadHelper();
            return obj.GetTheInfo();
        }

        public DataTable GetTheInfo()
        {
            ArrayList myPool = new ArrayList();
            // Deadline for the whole batch. It is shared by all threads, not applied to each one.
            DateTime max_end = System.DateTime.Now.AddSeconds(45);
            bool isDone = false;

            data = new System.Data.DataTable("data");
            data.Columns.Add("ServerID");
            data.Columns.Add("ServerName");
            data.Columns.Add("status");
            data.Columns.Add("DefaultSessionTimeout");
            data.Columns.Add("DefaultMaxSessionsTrackedPerSite");
            data.Columns.Add("LogReaderTimeSlice");
            data.Columns.Add("LogReaderThreads");
            data.Columns.Add("Priority");
            data.Columns.Add("WorkerRowsBeforeSleep");
            data.Columns.Add("WorkerSleepTime");
            data.Columns.Add("DebugLevel");

            Thread t;
            foreach (ConfigServer server in ConfigServer.GetAll())
            {
                t = new Thread(DoWork);
                // The thread name is the only way the server ID and name reach DoWork, so this
                // "ID|Name" format must match the split there.
                t.Name = server.ID + "|" + server.Name;
                t.Start();
                myPool.Add(t);
            }

            // Polls every 40 ms. Each pass stops at the first live thread it finds, so a pass
            // sleeps at most once.
            while (!isDone)
            {
                if(System.DateTime.Now > max_end)
                {
                    foreach(Thread td in myPool)
                    {
                        // Once the deadline passes, each thread in the pool is aborted and its
                        // name is recorded.
                        td.Abort();
                        timedOut.Add(td.Name);
                    }
                    break;
                }

                //Loop through to see if they are all done
                isDone = true;
                foreach (Thread td in myPool)
                {
                    if (td.IsAlive)
                    {
                        isDone = false;
                        Thread.Sleep(40);
                        break;
                    }
                }
            }

            string[] arr;
            DataRow dr;
            // For each recorded name, builds a row holding the ID, the name and a timed-out
            // status.
            foreach (string err in timedOut)
            {
                arr = err.Split('|');
                lock (data.Rows.SyncRoot)
                {
                    dr = data.NewRow();

                    dr["ServerID"] = arr[0];
                    dr["ServerName"] = arr[1];
                    dr["status"] = page != null ? page.GlobalString("@TimedOut") : "TimedOut";
                }
            }

            return data;
        }

        /// <summary>
        /// Handles a single non blocking connection to the SS service to grab that server's configuration.
        /// </summary>
        protected void DoWork()
        {
            try
            {
                // Splits into at most two parts, so a server name that contains '|' stays whole.
                // For example, "3|web|east" gives ID 3 and name "web|east".
                string[] arr = Thread.CurrentThread.Name.Split("|".ToCharArray(), 2);
                int id = Convert.ToInt32(arr[0]);
                string name = arr[1];
                DataRow dr;
                // NewRow changes table state, so it is called under the same lock that the other
                // threads use.
                lock (data.Rows.SyncRoot)
                {
                    dr = data.NewRow();
                    dr["ServerID"] = id;
                    dr["ServerName"] = name;
                }

                try
                {
                    ConfigServer server = ConfigServer.GetOne(id);
                    // The query timeout setting is in seconds and is converted here to
                    // milliseconds.
                    DataTable dt = ServiceCommunication.ExecuteQuery(server.IP, "select * from config_server", new string[] { }, XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                    lock (data.Rows.SyncRoot)
                    {
                        // Copies each settings column from the first result row by name, so these
                        // column names must exist in config_server. The three local columns are
                        // skipped.
                        foreach(DataColumn col in data.Columns)
                        {
                            if(col.ColumnName.ToLower() != "serverid" && col.ColumnName.ToLower() != "servername" && col.ColumnName.ToLower() != "status")
                            {
                                dr[col.ColumnName] = dt.Rows[0][col.ColumnName];
                            }
                        }

                        dr["status"] = "OK";
                    }
                }
                catch (Exception ex)
                {
                    lock (errors.SyncRoot)
                    {
                        // The thread name is joined directly to the exception text, with no
                        // separator.
                        errors.Add(Thread.CurrentThread.Name + ex.ToString());
                    }
                    lock (data.Rows.SyncRoot)
                    {
                        dr["status"] = page != null ? page.PageString("ErrorLoadingSettings") : "ErrorLoadingSettings";
                    }
                }
                finally
                {
                    // Runs on success and on failure, so each server that gets this far adds
                    // exactly one row, marked "OK" or with an error status.
                    lock (data.Rows.SyncRoot)
                    {
                        data.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached if parsing the thread name fails. In that case no row is added; only the
                // error is recorded.
                lock (errors.SyncRoot)
                {
                    errors.Add(Thread.CurrentThread.Name + ex.ToString());
                }
            }
        }
    }

    /// <summary>
    /// UI for setting processing and importing defaults.  
    /// </summary>
    public partial class frmServerDefaults : CustomPage
    {
        /// <summary>
        /// Page Init event. Set all the Click events
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so they are in place for the rest of the
            // page lifecycle.
            this.btnSave.Click += new EventHandler(btnSave_Click);
            this.Load += new EventHandler(Page_Load); 
            
            base.OnInit(e);
        }

        /// <summary>
        /// Page Load event.  Set tab and multipage display names and fill combo boxes.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Response.Redirect ends the response by default, so non-enterprise users never
                // reach the setup code below.
                if (!IsEnterprise)
                    Response.Redirect("~/admin/frmSites.aspx");

                // Setup and loading happen on the first request only; on postbacks the controls
                // keep the values the user posted.
                RadHelper.Setup(this.TabStrip, this.MP1, this);
                this.ImportingServerFields1.Setup(this);
                FillLists();
            }
        }
        
        #region " Event Handlers "

        /// <summary>
        /// Validates the fields and if valid, saves the defaults for processing and importing data x servers.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string retError = "";

            // Processing fields are checked first. Importing fields are checked only if those
            // pass, so retError holds the message from whichever check failed first.
            if (ProcServerFields1.Validation(out retError))
            {
                if (ImportingServerFields1.Validation(out retError))
                {
                    // An empty string from Save means success.
                    retError = Save();
                    if (retError == "")
                        this.ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
                    else
                        this.ResultFailure = retError;
                }
                else
                {
                    this.ResultFailure = retError;
                }
            }
            else
            {
                this.ResultFailure = retError;
            }
        }
        #endregion
        #region " Private Methods "
        /// <summary>Saves the processing and importing option</summary>
        private string Save()
        {
            string retError = "";
            try
            {
                // If the processing save throws, the importing save is skipped.
                ProcServerFields1.SaveDefaults();
                ImportingServerFields1.SaveDefaults();
            }
            catch (Exception ex)
            {
                // The message shown to the user includes the full exception text.
                retError = GlobalString("@FailedToSaveSettings") + ex.ToString();
            }
            return retError;
        }
        /// <summary>Fills controls with settings.</summary>
        private void FillLists()
        {
            ProcServerFields1.LoadFromDefaults();
            ImportingServerFields1.LoadDefaults();
        }
        #endregion
    }
}
