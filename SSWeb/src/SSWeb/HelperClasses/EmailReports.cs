/*
 * Runs one background thread that, every configured number of hours, sends email reports for each
 * configured server in turn. It records each server's start and end time in a shared static table.
 * start creates and starts that thread once, and StopThread only sets a flag that the thread
 * checks during its waits. SendReports blocks overlapping runs with its own flag and processes
 * servers one at a time by waiting on a shared counter.
 */
using System;
using System.Threading;
using System.Web.UI;
using System.Text;
using System.Diagnostics;
using SSWeb.HelperClasses.Utility;
using System.Data;
using SmarterStats.Config;

namespace SSWeb.HelperClasses
{
    public class EmailReports
    {
        public static DateTime startTime;
        public static DateTime endTime;
        public static DateTime checkTime;

        private static Thread thEmail = null;
        public static bool abortThread = false;
        private static int intThreadCount = 0;
        public static DataTable dtServers = new DataTable();
        private System.Web.UI.Page thisPage;
        private static object threadlocker = new object();
        private static bool IsRunning = false;
        private static object IsRunningLocker = new object();
        private static object GetServersLocker = new object();

        public EmailReports(System.Web.UI.Page ThisPage)
        {
            this.thisPage = ThisPage;
        }

        public static void start()
        {
            try
            {
                lock (threadlocker)
                {
                    // The thread object is created only once. Columns are added and Start is
                    // called only while the thread is still Unstarted, so a later call does
                    // nothing. IsBackground keeps the thread from holding the process open.
                    if (thEmail == null)
                    {
                        thEmail = new Thread(new ThreadStart(doWork));                       
                    }

                    if ( thEmail.ThreadState.ToString() == "Unstarted" )
                    {
                        dtServers.Columns.Add("ServerID");
                        dtServers.Columns.Add("StartTime");
                        dtServers.Columns.Add("EndTime");

                        abortThread = false;
                        thEmail.IsBackground = true;
                        thEmail.Name = "emailReports";
                        thEmail.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
            }
        }

        public static void StopThread()
        {
            abortThread = true;
        }

        private static void doWork()
        {
            // Nothing is sent until one second after start; the loop then runs until StopThread is
            // called. Reports go out only for Enterprise functionality or a license with exactly
            // one site license.
            if (WaitSecondsShouldAbort(1))
			    return;
            
            while( abortThread == false )
            {
                try
                {
                    ConfigSettings fg = AppConfigFile.Settings;

                    if (HelperClasses.Licensing.Licensing.Functionality == HelperClasses.Licensing.FunctionalityKeyType.Enterprise || HelperClasses.Licensing.Licensing.ProductLicense.SiteLicenses == 1)
                    {
                        SendReports();
                    }

                    // Waits the configured interval in hours before the next run: an interval of
                    // 24 means 86400 one-second waits, and 0 starts the next run at once. After an
                    // error the next attempt comes 120 seconds later.
                    if (WaitSecondsShouldAbort(3600 * fg.EmailReportsSendInterval))
                        break;
                }
                catch (Exception ex)
                {
                    Log.Trace(ex);
                    if (WaitSecondsShouldAbort(120))
                        break;
                }
            }
        }

        private static void SendReports()
        {
            // IsRunning is checked and set under one lock so two callers cannot both start a run.
            // The finally block clears it on every exit, including the early return on abort.
            lock (IsRunningLocker)
            {
                if (IsRunning)
                    return;
                IsRunning = true;
            }

            try
            {
                ConfigSettings cs = AppConfigFile.Settings;
				lock (GetServersLocker)
				{

					// The server table is rebuilt from config on each run, under GetServersLocker,
					// and sorted with ServerIDComparer. Its columns have no declared type, so they
					// hold strings: times are stored as text, and the unresponsive marker fits in
					// the same column.
					dtServers.Clear();
				
					ConfigServer[] cSarr = AppConfigFile.GetAllServers();
                System.Array.Sort(cSarr, null, 0, cSarr.Length, new ServerIDComparer());
					foreach (ConfigServer cS in cSarr)
					{
						DataRow dr = dtServers.NewRow();
						dr["ServerID"] = cS.ID;
						dtServers.Rows.Add(dr);
					}
				}
                EmailReports.startTime = System.DateTime.Now;

                Log.Trace("-- Starting Reports", "EmailReports.log");

                Log.Trace("----------------------- EMAIL REPORTS THREAD STARTED ----------------------", "EmailReports_detailed.log", Log.LogLevelDebugging, "Debugging", 0);
                 
                foreach (DataRow drow in dtServers.Rows)
                {
                    try
                    {
                        bool ProcessedSuccessfully = false;

                        if (ServiceCommunication.PingServer(Convert.ToInt32(drow["ServerID"].ToString())))
                        {
                            // Waits in 20 ms steps until no server is being processed, so servers
                            // run one after another. An abort here ends the whole run.
                            while (intThreadCount > 0)
                            {
                                if ( WaitMillisecondsShouldAbort(20) )
                                    return;
                            }

                            Log.Trace("  ~~ Server ID: " + drow["ServerID"] + " starting", "EmailReports.log");

                            try
                            {
                                Interlocked.Increment(ref intThreadCount);
                                // Set Start Time for the server ID
                                drow["StartTime"] = DateTime.UtcNow;
                                // The counter is raised before processing and lowered in finally,
                                // so it drops back even when Start throws, and the end time is
                                // recorded either way.
                                ProcessEmailReports per = new ProcessEmailReports();
                                ProcessedSuccessfully = per.Start(Convert.ToInt32(drow["ServerID"].ToString()));

                                Log.Trace("  ~~ Server ID: " + drow["ServerID"] + " done", "EmailReports.log");
                            }
                            catch (Exception ex)
                            {
                                Log.Trace(ex.ToString(), "EmailReports_detailed.log", Log.LogLevelDebugging, "Debugging", 0);
                                Log.Trace("  ~~ Server ID: " + drow["ServerID"] + " EXCEPTION: " + ex.ToString(), "EmailReports.log");
                            }
                            finally
                            {
                                Interlocked.Decrement(ref intThreadCount);
                                // Set End Time for the server ID
                                drow["EndTime"] = DateTime.UtcNow;
                            }
                            // An unsuccessful run clears the end time, so only servers whose
                            // processing reported success keep one.
                            if (ProcessedSuccessfully == false)
                            {
                                drow["EndTime"] = "";
                            }
                        }
                        else
                        {
                            Log.Trace("Exception: SERVER ID " + drow["ServerID"] + " IS UNRESPONSIVE", "EmailReports_detailed.log", Log.LogLevelDebugging, "Debugging", 0);
                            Log.Trace("  ~~ Server ID: " + drow["ServerID"] + " UNRESPONSIVE", "EmailReports.log");
                            // Unreachable servers are logged and, when error emails are enabled in
                            // settings, reported by email. Their start time holds a marker text
                            // instead of a time.
                            if (cs.EmailReportsSendErrorEmails)
                            {
                                Utility.GEN_Functions.SendErrorEmail("Server Unresponsive", "Server ID: " +
                                    drow["ServerID"] +
                                    " is unresponsive to pings.",
                                    "");
                            }
                            //For debugging purposes lets set the start time to some phrase saying it didnt start because of the error in the ping
                            drow["StartTime"] = "ERRORED - Not Started";
                        }
                    }
                    catch
                    {
                    }
                }

                Log.Trace("----------------------- EMAIL REPORTS THREAD ENDED ----------------------\r\n ", "EmailReports_detailed.log", Log.LogLevelDebugging, "Debugging", 0);

                bool AllServerThreadsComplete = false;
                try
                {
                    EmailReports.checkTime = System.DateTime.Now;
                    int MinutesToTimeout = 240;
                    int TotalElapsedMinutes = (int)EmailReports.checkTime.Subtract(EmailReports.startTime).TotalMinutes;
                    if (TotalElapsedMinutes > MinutesToTimeout && AllServerThreadsComplete == false)
                    {
                        AllServerThreadsComplete = true;
                    }

                    System.Threading.Thread.Sleep(500);
                }
                catch
                {
                }

                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in dtServers.Rows)
                {
                    sb.AppendFormat("<b>Server ID:</b> {0} &nbsp;&nbsp;<b>Start Time:</b> {1} &nbsp;&nbsp;<b>End Time:</b> {2}<br>", dr["ServerID"], dr["StartTime"], dr["EndTime"]);
                }

                Log.Trace("", "EmailReports.log");
            }
            finally
            {
                lock (IsRunningLocker)
                {
                    IsRunning = false;
                }
            }
        }
		
		/// <summary>
		/// Sleeps in one-second steps and checks the abort flag after each, so a stop is noticed
		/// within about a second. Returns true on abort and false after the full count, at once
		/// when seconds is 0 or less.
		/// </summary>
		private static bool WaitSecondsShouldAbort(int seconds)
		{
			for (int hai = 0; hai < seconds; hai++)
			{
				System.Threading.Thread.Sleep(1000);
				if (EmailReports.abortThread)
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Sleeps once for the given time, then reports whether a stop was requested.
		/// </summary>
		private static bool WaitMillisecondsShouldAbort( int ms )
		{
			System.Threading.Thread.Sleep(ms);
			
			if (EmailReports.abortThread)
				return true;
			
			return false;
		}
    }
}
