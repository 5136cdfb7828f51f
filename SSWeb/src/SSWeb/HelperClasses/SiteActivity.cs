/*
 * Keeps a cached snapshot of each site's current activity and error status, refreshed on a
 * background thread, so page requests can read it without querying servers themselves. Start
 * launches a thread that runs Run. Run loops over every configured site, calls getCurrently for
 * each, and writes the results into two dictionaries under a shared lock. GetActivity reads from
 * the same dictionaries under that lock. getCurrently finds the site's server, queries
 * SiteCurrentStatus, and turns the reported action code into localized text. A site reads as empty
 * until a pass has stored a value for it.
 */
using System;
using System.Data;
using SmarterStats.Config;
using System.Threading;
using System.Collections.Generic;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Tracks the current activity and status of each site in the background.
    /// </summary>
    public class SiteActivity
    {
        /// <summary>
        /// Guards both dictionaries, so a site's activity and status are written together and read
        /// back as a pair.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// Site ID to the last localized activity text. Entries are overwritten on each pass and
        /// never removed.
        /// </summary>
        private static Dictionary<int, string> _siteActivityHash = new Dictionary<int, string>();
        private static Dictionary<int, string> _siteStatusHash = new Dictionary<int, string>();
        private static Thread runThread = null;
        /// <summary>
        /// Set true by Run, not by Start, so Start becomes a no-op only once the thread has begun
        /// running.
        /// </summary>
        private static bool isRunning = false;
             
        #region Thread (background) methods
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public static void Start()
        {
            if (isRunning) return;
            runThread = new Thread(new ThreadStart(Run));
            runThread.Start();                
        }
        private static void Run()
        {
            isRunning = true;
            while (isRunning)
            {
                try
                {
                    // The site list is re-read on every pass, so newly configured sites are picked
                    // up within one cycle.
                    ConfigSite[] sites = ConfigSite.GetAll();
                    foreach (ConfigSite site in sites)
                    {
                        // A failure here affects only this site, which keeps its previous values,
                        // and the pass moves on to the next one.
                        try
                        {
                            string status = string.Empty;
                            string activity = getCurrently(site.ID, out status);
                            lock (lockObj)
                            {
                                _siteActivityHash[site.ID] = activity;
                                _siteStatusHash[site.ID] = status;
                            }
                        }
                        catch { }
                        finally
                        {
                            // Runs in finally, so the 10 ms pause also follows a failed site. With
                            // 50 sites, a pass spends at least 0.5 s in these pauses.
                            Thread.Sleep(10);//sleep between sites
                        }
                    }
                }
                catch { }
                finally
                {
                    // The 10 s pause follows every pass, including one where GetAll threw.
                    Thread.Sleep(10000);//sleep 10 seconds before loops
                }
            }
        }
        
        #endregion
        #region Public Members

        /// <summary>
        /// Gets the activity.
        /// </summary>
        /// <param name="SiteID">The site ID.</param>
        /// <returns></returns>
        public static string GetActivity(int SiteID, out string status)
        {
            string ret = string.Empty;
            status = string.Empty;
            try
            {
                lock (lockObj)
                {
                    // TryGetValue leaves null on a miss, so status is reset to "" for an unknown
                    // site.
                    if (!_siteStatusHash.TryGetValue(SiteID, out status)) { status = string.Empty; }
                    // Status has already been set above, so it is returned even when the activity
                    // is unknown.
                    if (!_siteActivityHash.TryGetValue(SiteID, out ret)) { return string.Empty; }
                }
                return ret;
            }
            catch { return string.Empty; }
        }
        
        /// <summary>
        /// Throws if the site or its server cannot be found. getCurrently catches this.
        /// </summary>
        private static string GetServerIP(int SiteID)
        {
            ConfigServer srv = ConfigSite.GetOne(SiteID).GetServer();
            return srv.IP;
        }

        #endregion
        #region Local Methods


        /// <summary>
        /// Globals the string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string GlobalString(string key)
        {
            return EvbeDex.Common.ResourceManager.GetGlobalResourceString(key);
        }
        
        private static string getCurrently(int siteId, out string status)
        {            
            DataTable data;
            string currentActivity = "";
            status = "";
            string serverIP = "";
            try
            {
                // If the lookup throws, serverIP stays "" and the query below is still attempted.
                serverIP = GetServerIP(siteId);
            }
            catch { status = GlobalString("Error_FailedToGetServerIP");}          

            try
            {
                // The timeout setting is in seconds and is passed in milliseconds: 30 becomes
                // 30000.
                data = ServiceCommunication.ExecuteQuery(serverIP, "select * from SiteCurrentStatus(" + siteId + ")", XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                if (data.Rows.Count > 0)
                {
                    string mystatus = string.Empty;
                    // Only the first row of the result is used.
                    mystatus = data.Rows[0]["currentAction"].ToString();
                    if (mystatus == "")
                    {
                        currentActivity = "";
                    }
                    else
                    {
                        // The action code builds the resource key. For code X the text of
                        // "@SiteStatus_X" is loaded and currentActionData fills its {0}
                        // placeholder.
                        currentActivity = string.Format(GlobalString("@SiteStatus_" + mystatus), data.Rows[0]["currentActionData"].ToString());
                    }
                    // Each Windows line break in the error text becomes two HTML breaks for
                    // display.
                    status = data.Rows[0]["errors"].ToString().Replace("\r\n", "<br><br>");
                }
                else
                {
                    currentActivity = "";
                    status = "";
                }
            }
            catch { currentActivity = "";
            status = "";
            }
            // Any empty result from any path becomes the localized idle or OK text, so callers
            // never get "" from this method.
            if (currentActivity.Length == 0) { currentActivity = GlobalString("@Idle"); }
            if (status.Length == 0) { status = GlobalString("@OK"); }
            return currentActivity;
        } 
        #endregion

    }
}
