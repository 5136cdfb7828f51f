/*
 * Moves data between the web application and the backend services through .NET Remoting TCP
 * proxies on port 50003. A background thread started by StartThread waits about 15 seconds, then
 * calls reTransmit every 15 minutes. Each pass checks every configured server, updates local site
 * settings from the remote status of its sites (including finishing site moves), and pushes the
 * default settings and the full site list. Every remote call goes through a delegate's BeginInvoke
 * and is polled in 5 ms steps, so the caller can give up after its own time limit. The other
 * public methods run queries and ticket-based tasks against a server's SSQuery object, either by
 * IP or name or by looking up the server that hosts a site, with optional five-minute ASP.NET
 * caching of query results. Most failures are logged and replaced by one generic exception
 * message, while reTransmit and getServerStatus send error emails instead.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using SSWeb.HelperClasses.Utility;
using SmarterStats.Config;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// The purpose of this class is to communicate with the services running 
    /// on the backend.  All communication is sent and received via the SmarterStats.Interface 
    /// classes.  Many functions below are just wrappers.  If you need to make a 
    /// modification to this file, you usually need to modify the corresponding 
    /// Interface class.
    /// </summary>
    public class ServiceCommunication
    {
        /// <summary>
        /// The single worker thread. It is created on the first StartThread call and kept
        /// afterward, since nothing here sets it back to null.
        /// </summary>
        private static Thread thd;
        /// <summary>
        /// Stop flag shared by StopThread and doWork. The worker reads it about once a second
        /// during its waits, so a reTransmit pass already under way runs to its end before the flag
        /// is seen.
        /// </summary>
        private static bool abortThread = false;
        /// <summary>
        /// Only a thread still in the Unstarted state is started. A second call while it runs does
        /// nothing, and once the thread has run, the same Thread object is no longer Unstarted, so
        /// later calls start nothing.
        /// </summary>
        public static void StartThread()
        {
            if (thd == null)
                thd = new Thread(doWork);

            if (thd.ThreadState == ThreadState.Unstarted)
            {
                abortThread = false;
                // Background, so the worker doesn't keep the process alive when everything else
                // has stopped.
                thd.IsBackground = true;
                thd.Name = "ServiceCommunication";
                thd.Start();
            }
        }
        /// <summary>
        /// Only raises the flag and returns at once; it doesn't wait for the worker to exit.
        /// </summary>
        public static void StopThread()
        {
            abortThread = true;
        }

        // For each server, re-send its default settings and list of sites periodically.
        // This way, if the site list service gets restarted, it gets a fresh copy of everything.
        // Default settings don't change much, so this is mainly for the server list and the individual site list.
        private static void doWork()
        {
            // Make sure the web site service has had time to start, then send all server's settings to them.
            DateTime dtStart = DateTime.Now;
            TimeSpan ts;
            // Initial delay that wakes each second to check the stop flag. ts.Seconds is only the
            // seconds part of the elapsed time, which is enough here because 1-second steps reach
            // 15 long before that part would wrap at 60.
            do
            {
                if (abortThread) return;
                System.Threading.Thread.Sleep(1000); // Sleep 1 second
                ts = DateTime.Now.Subtract(dtStart);
            } while (ts.Seconds < 15);

            // Main loop: one retransmit pass, then a wait, repeated until StopThread sets the
            // flag.
            while (!abortThread)
            {
                try
                {
                    reTransmit();
                }
                catch (Exception ex)
                {
                    // An error from the pass is only logged, so the thread survives and tries
                    // again on the next cycle.
                    SSWeb.HelperClasses.Utility.Log.Trace(ex);
                }
                // The wait is measured from the end of a pass, so the time between pass starts is
                // 15 minutes plus however long the pass took.
                dtStart = DateTime.Now;
                // ts.Minutes is the minutes part of the elapsed time. 1-second steps reach 15
                // before it wraps at 60, so this waits about 15 minutes and still checks the stop
                // flag each second.
                do
                {
                    if (abortThread) return;
                    System.Threading.Thread.Sleep(1000); // Sleep 1 second
                    ts = DateTime.Now.Subtract(dtStart);
                } while (ts.Minutes < 15);
            }
        }

        /// <summary>
        /// One pass over all configured servers, handled one after another. For each server the
        /// order is: status check, remote status of all its sites, local site updates, then the
        /// defaults and the site list. A failure for one server is logged and emailed, and the loop
        /// goes on to the next server.
        /// </summary>
        private static void reTransmit()
        {
            ConfigServer[] Servers = ConfigServer.GetAll();

            // Built once and shared by every server in this pass. If building it fails, the string
            // starts with 'ERROR: ' and is still sent as it is.
            string sDefault = GetDefaultSettings();
            string sAllSites;

            foreach (ConfigServer TargetServer in Servers)
            {
                try
                {
                    // Logged before any remote work, so each server's attempt is recorded even
                    // when it fails.
                    SSWeb.HelperClasses.Utility.Log.Trace("Sending site list to " + TargetServer.Name, "ServiceCommunication.log");

                    // Activator.GetObject only builds a proxy for the server's SiteList object. No
                    // network traffic happens until a method is invoked, so an unreachable server
                    // first shows up in the calls below.
                    SmarterStats.Interface.ISiteList RemoteSL = (SmarterStats.Interface.ISiteList)
						Activator.GetObject(typeof(SmarterStats.Interface.ISiteList), string.Format("tcp://{0}:50003/SiteList", TargetServer.IP));

                    // Try check the active status of the service on the server
                    // Some sort of exception here lets us know when it isn't responding
                    try { getServerStatus(TargetServer.ID); }
                    catch { }

                    // Test for communication to server.  Get the status of all sites while we're at it
                    RemoteAsyncQueryStatusForAllSites RemoteDel1 = new RemoteAsyncQueryStatusForAllSites(RemoteSL.QueryStatusForAllSites);
                    // BeginInvoke runs the remote call on a thread-pool thread so this thread can
                    // enforce its own limit. The server's ServiceKey is passed as the
                    // authentication string.
                    IAsyncResult RemAr1 = RemoteDel1.BeginInvoke(TargetServer.ServiceKey, null, null);
                    DateTime dtStart1 = DateTime.Now;
                    while (!RemAr1.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(5);
                        // Polls every 5 ms. Minutes is the minutes part of the elapsed TimeSpan
                        // and reaches 5 long before wrapping, so this throws after about 5
                        // minutes. The throw goes to the per-server catch and skips the site
                        // updates and the site list push for this server.
                        if (DateTime.Now.Subtract(dtStart1).Minutes >= 5)
                        {
                            throw new Exception("5 Minute timeout reached getting site status from " + TargetServer.Name + " (" + TargetServer.IP + ")");
                        }
                    }
                    // EndInvoke returns the remote result or rethrows any exception the remote
                    // call raised, which also ends up in the per-server catch.
                    SmarterStats.Interface.QueryStatusReturn[] results = RemoteDel1.EndInvoke(RemAr1);

                    // Move Checking
                    foreach (ConfigSite cs in TargetServer.GetSites())
                    {
                        // Each site is handled in its own try, so one bad site is logged and the
                        // rest are still processed.
                        try
                        {
                            ConfigSiteSettings css = cs.GetSiteSettings();
                            // CurrentAction is compared in lower case. Sites marked moving are
                            // handled on their own, because finishing a move changes which server
                            // the site belongs to.
                            if (css.CurrentAction.ToLower() == "moving")
                            {
                                SSWeb.HelperClasses.Utility.Log.Trace("Site " + css.DomainName + " is moving.  Checking status", "Move.log");
                                // Only the first status entry with the same SiteID is used. A
                                // moving site with no entry in results is left as it is.
                                foreach (SmarterStats.Interface.QueryStatusReturn sr in results)
                                {
                                    if (sr.SiteID == css.SiteID)
                                    {
                                        SSWeb.HelperClasses.Utility.Log.Trace("Site " + css.DomainName + " is moving.  Remote status is " + sr.Status + ":" + sr.MoveStatus, "Move.log");
                                        // An empty remote status means the move is finished: each
                                        // Move* value becomes the live value and is then cleared.
                                        // For example, a site with ServerID 1 and MoveServerID 2
                                        // ends with ServerID 2 and MoveServerID 0.
                                        if (sr.Status == "") // No longer a problem with remote service having the task in its queue
                                        {
                                            css.MoveStatus = sr.MoveStatus;
                                            css.CurrentAction = sr.Status;
                                            css.MoveDestIP = "";
                                            css.ServerID = css.MoveServerID;
                                            css.MoveServerID = 0;
                                            css.SmarterLogPath = css.MoveSmarterLogPath;
                                            css.MoveSmarterLogPath = "";
                                            css.LogFilePath = css.MoveLogFilePath;
                                            css.MoveLogFilePath = "";
                                            // Settings are saved before the site record.
                                            // updateOneSite then loads the site again by ID and
                                            // uses its ServerID to pick the target server, so it
                                            // depends on both saves having happened first.
                                            css.Save();
                                            cs.ServerID = css.ServerID;
                                            cs.Save();
                                            // The return value of updateOneSite, including 'not
                                            // authorized', is not checked here.
                                            updateOneSite(cs.ID);
                                            break;
                                        }
                                        else // Still moving, sync up MoveStatus messages
                                        {
                                            // The move is still in progress, so only the remote
                                            // status and move message are copied. The Move* paths
                                            // and ServerID stay as they are until the remote
                                            // status turns empty.
                                            css.CurrentAction = sr.Status;
                                            css.MoveStatus = sr.MoveStatus;
                                            css.Save();
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Sites with an empty, 'disabled' or 'paused' action are skipped,
                                // so the remote status never overwrites those local states. Any
                                // other action is replaced by the remote status of the matching
                                // site.
                                if (css.CurrentAction.ToLower() != ""
                                    && css.CurrentAction.ToLower() != "disabled"
                                    && css.CurrentAction.ToLower() != "paused")
                                {
                                    foreach (SmarterStats.Interface.QueryStatusReturn sr in results)
                                    {
                                        if (sr.SiteID == css.SiteID)
                                        {
                                            css.CurrentAction = sr.Status;
                                            css.MoveStatus = sr.MoveStatus;
                                            css.Save();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exs)
                        {
                            // A per-site failure is only logged; no email is sent for it.
                            SSWeb.HelperClasses.Utility.Log.Trace("Exception caught** Server " + TargetServer.Name + " -  Site " + cs.ID + " - " + exs.ToString());
                        }
                    }

                    // Full site update, send site list
                    sAllSites = GetSiteList(TargetServer);
                    // GetSiteList reads each site's settings again through GetSiteSettings after
                    // the saves above. FullSiteUpdate sends that list together with the shared
                    // defaults and has the same 5-minute limit.
                    RemoteAsyncFullSiteUpdate RemoteDel11 = new RemoteAsyncFullSiteUpdate(RemoteSL.FullSiteUpdate);
                    IAsyncResult RemAr11 = RemoteDel11.BeginInvoke(TargetServer.ServiceKey, sDefault, sAllSites, null, null);
                    DateTime dtStart11 = DateTime.Now;
                    while (!RemAr11.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(5);
                        if (DateTime.Now.Subtract(dtStart11).Minutes >= 5)
                        {
                            throw new Exception("5 Minute timeout reached sending sites to " + TargetServer.Name + " (" + TargetServer.IP + ")");
                        }
                    }
                    RemoteDel11.EndInvoke(RemAr11);
                }
                catch (Exception ex)
                {
                    // Problem communicating with service                     
                    SSWeb.HelperClasses.Utility.Log.Trace("Exception caught** Server " + TargetServer.Name + " - " + ex.ToString());

                    // Send a diagnostic email about the issue
                    string msg = "SmarterStats: Server " + TargetServer.Name + " could not be contacted. This occurred while updating the site list.";
                    // The exception message is compared in lower case, so 'Not Authorized' in any
                    // case gets the extra hint. Any other error has its message appended instead.
                    if (ex.Message.ToLower() == "not authorized")
                    {
                        msg = msg + "  It could be due to an MRS Not Authorized exception, which can be diagnosed on the server status page.";
                    }
                    else
                    {
                        msg = msg + "  Error was: " + ex.Message;
                    }
                    // One email per failing server per pass, in addition to any email
                    // getServerStatus already sent. A server that stays unreachable therefore
                    // produces email every 15 minutes.
                    GEN_Functions.SendErrorEmail("SmarterStats: Server could not be contacted", msg);
                }
            }
        }

        #region RemoteAsyncDelegates
        /// <summary>
        /// Delegate types that match the remote interface methods. Wrapping a remote method in one
        /// of them gives BeginInvoke and EndInvoke, which every call in this class uses to wait
        /// with its own time limit.
        /// </summary>
        public delegate void RemoteAsyncFullSiteUpdate(string AuthString, string SiteDefaults, string SiteDetails);
        /// <summary>
        /// Same signature as RemoteAsyncFullSiteUpdate, but bound to SiteUpdate in updateOneSite,
        /// which sends a single site.
        /// </summary>
        public delegate void RemoteAsyncDelegateSiteUpdate(string AuthString, string SiteDefaults, string SiteDetails);
        public delegate SmarterStats.Interface.QueryDataReturn RemoteAsyncDelegate(string queryText, string[] otherVariables);
        /// <summary>
        /// Shared by StartTask and GetTaskStatus, since both take one string and return one string.
        /// </summary>
        public delegate string RemoteAsyncDelegateTask(string queryText);
        public delegate DataSet RemoteAsyncDelegateTaskResults(string Ticket);
        public delegate void RemoteAsyncDelegateTaskAbort(string Ticket);
        public delegate SmarterStats.Interface.QueryStatusReturn[] RemoteAsyncQueryStatusForAllSites(string AuthString);
        #endregion

        /// <summary>
        /// Checks one server and reports problems by email instead of throwing. The server lookup
        /// sits outside the try, so a missing server ID reaches the caller as an exception;
        /// reTransmit swallows it.
        /// </summary>
        public static void getServerStatus(int serverID)
        {
            // Gets the server status, which if it has an exception, we should alert to support.
            string query;
            ConfigServer cs = ConfigServer.GetOne(serverID);

            // The server's ServiceKey is put inside the query text as a quoted argument to
            // server_memory_usage.
            query = "select * from server_memory_usage('" + cs.ServiceKey + "')";

            SmarterStats.Interface.QueryDataReturn results;
            string msg;
            try
            {
                // Fixed 15-second limit rather than the configured query timeout.
                results = ExecuteQuery(cs.IP, query, 15000);

                // Check for paused
                foreach (DataRow dr in results.TableData.Rows)
                {
                    // One email per row whose GatherPaused is true, so several such rows send
                    // several emails. A value Convert.ToBoolean can't handle throws and ends in
                    // the 'could not be contacted' email below.
                    if (Convert.ToBoolean(dr["GatherPaused"]))
                    {
                        msg = "SmarterStats problem notification: Server " + cs.Name + " is paused.";
                        GEN_Functions.SendErrorEmail("SmarterStats: Server is Paused", msg);
                    }
                }
            }
            catch
            {
                // Any failure in the query or in reading its rows sends this email, and the
                // exception itself is not logged.
                msg = "SmarterStats problem notification: Server " + cs.Name + " could not be contacted.";
                GEN_Functions.SendErrorEmail("SmarterStats: Server could not be contacted", msg);
            }
        }

        /// <summary>
        /// Uploads a single site to the given server
        /// </summary>
        /// <returns>Nothing if successful, error message if not</returns>
        public static string updateOneSite(int SiteID)
        {
            // Get server information
            string sDefault = GetDefaultSettings();
            string sAllSites;
            // The site and server lookups are outside the try, so a missing site or server reaches
            // the caller as an exception.
            ConfigSite cs = ConfigSite.GetOne(SiteID);
            // Uses the same 'OK: ' prefix as the full list, but holds only this site's settings
            // string.
            sAllSites = "OK: " + cs.GetSiteSettings().ToString();
            // The target is whichever server the stored site record names, which after a finished
            // move is the new ServerID.
            ConfigServer cserver = ConfigServer.GetOne(cs.ServerID);

            SSWeb.HelperClasses.Utility.Log.Trace("Updating site " + SiteID + " on " + cserver.Name, "ServiceCommunication.log");

            try
            {
                SmarterStats.Interface.ISiteList RemoteSL = (SmarterStats.Interface.ISiteList)
					Activator.GetObject(typeof(SmarterStats.Interface.ISiteList), string.Format("tcp://{0}:50003/SiteList", cserver.IP));

                RemoteAsyncDelegateSiteUpdate RemoteDel = new RemoteAsyncDelegateSiteUpdate(RemoteSL.SiteUpdate);

                // Calls SiteUpdate rather than FullSiteUpdate, so only this site is sent along
                // with the defaults.
                IAsyncResult RemAr = RemoteDel.BeginInvoke(cserver.ServiceKey, sDefault, sAllSites, null, null);
                DateTime dtStart = DateTime.Now;
                // Like the other site-list calls, this wait is abandoned after 5 minutes.
                while (!RemAr.IsCompleted)
                {
                    System.Threading.Thread.Sleep(5);
                    if (DateTime.Now.Subtract(dtStart).Minutes >= 5)
                    {
                        throw new Exception("5 Minute timeout reached updating site on " + cserver.Name + " (" + cserver.IP + ")");
                    }
                }
                RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex);
                // Only a 'not authorized' message, in any case, is passed back. Every other
                // failure, the timeout included, is logged, and the method still returns an empty
                // string.
                if (ex.Message.ToLower() == "not authorized") return "not authorized";
            }
            return "";
        }

        /// <summary>
        /// Builds the defaults payload: 'OK: ' followed by eleven fields, each ending in '|'. The
        /// order is DefaultMaxMonthsHistory, DefaultMaxSpaceMegs, DefaultSMTPServer, then six
        /// comma-joined extension lists (page, dynamic page, download, document, hack attempt,
        /// image), then DefaultLogFileDays and DefaultSmarterLogFileMonths. Any exception returns
        /// 'ERROR: ' plus its message instead.
        /// </summary>
        private static string GetDefaultSettings()
        {
            // Setup server defaults
            StringBuilder sb;
            ConfigSettings cs = AppConfigFile.Settings;
            bool first;
            try
            {
                sb = new StringBuilder();
                sb.Append("OK: ");
                sb.Append(cs.DefaultMaxMonthsHistory.ToString());
                sb.Append('|');
                sb.Append(cs.DefaultMaxSpaceMegs.ToString());
                sb.Append('|');
                // Commas and pipes inside values are replaced with '@@COMMA@@' and '@@PIPE', so
                // they can't be read as list or field separators. The receiving side has to
                // reverse these exact marker strings.
                sb.Append(cs.DefaultSMTPServer.ToString().Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                sb.Append('|');
                // first suppresses the comma before the first item. Page extensions aspx and htm
                // become 'aspx,htm|', and an empty list leaves an empty field between two pipes.
                first = true;
                foreach (string b in cs.PageExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(b.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                first = true;
                foreach (string s in cs.DynamicPageExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(s.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                first = true;
                foreach (string b in cs.DownloadExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(b.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                first = true;
                foreach (string b in cs.DocumentExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(b.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                first = true;
                foreach (string b in cs.HackAttemptExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(b.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                first = true;
                foreach (string b in cs.ImageExtensions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(',');
                    sb.Append(b.Replace(",", "@@COMMA@@").Replace("|", "@@PIPE"));
                }
                sb.Append('|');
                sb.Append(cs.DefaultLogFileDays.ToString());
                sb.Append('|');
                sb.Append(cs.DefaultSmarterLogFileMonths.ToString());
                sb.Append('|');
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// Builds the full site payload: 'OK: ' followed by each site's settings string, with '|'
        /// between sites. With no sites the result is just 'OK: '. Any exception gives 'ERROR: '
        /// plus its message, which reTransmit sends unchanged.
        /// </summary>
        private static string GetSiteList(ConfigServer server)
        {
            // Get sites for this server
            StringBuilder sb = new StringBuilder();
            ConfigSite[] sites;
            int count = 0;
            try
            {
                sites = server.GetSites();
                sb.Append("OK: ");
                foreach (ConfigSite cs in sites)
                {
                    // Pauses at least 1 ms per site, so a server with 1,000 sites adds at least a
                    // second to the build.
                    System.Threading.Thread.Sleep(1);

                    // count only decides whether a separator goes in front; no pipe comes before
                    // the first site.
                    if (count > 0)
                    {
                        sb.Append("|");
                    }
                    sb.Append(cs.GetSiteSettings().ToString());
                    count++;
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns false rather than throwing in three cases: the server ID can't be loaded, the
        /// version_info query fails or runs past 30 seconds, or the reply has no TableData.
        /// ExecuteQuery already rejects replies with neither TableData nor MultiResultTables, so
        /// the last check also turns away a reply that has only MultiResultTables.
        /// </summary>
        public static bool PingServer(int ServerID)
        {
            ConfigServer cs;
            try
            {
                cs = ConfigServer.GetOne(ServerID);
            }
            catch
            {
                return false;
            }

            SmarterStats.Interface.QueryDataReturn returnVal;

            try
            {
                returnVal = ExecuteQuery(cs.IP, "select * from version_info", 30000);
            }
            catch
            {
                return false;
            }
            if (returnVal.TableData == null) return false;
            return true;
        }

        /// <summary>
        /// Same check as PingServer, but against an address given directly, without needing a
        /// configured server record.
        /// </summary>
        public static bool PingServerByIP(string ServerIP)
        {
            SmarterStats.Interface.QueryDataReturn returnVal;

            try
            {
                returnVal = ExecuteQuery(ServerIP, "select * from version_info", 30000);
            }
            catch
            {
                return false;
            }
            if (returnVal.TableData == null) return false;
            return true;
        }

        /// <summary>
        /// Uses the configured QueryTimeoutSeconds converted to milliseconds; for example, 120
        /// seconds gives 120000.
        /// </summary>
        public static string StartTask(string ServerIPOrName, string Query)
        {
            return StartTask(ServerIPOrName, Query, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        /// <summary>
        /// Starts a remote task on the host's SSQuery object and returns the string the remote
        /// StartTask gives back. The channel timeout is set where the sink allows it, and the local
        /// wait loop enforces the same limit on its own.
        /// </summary>
        public static string StartTask(string ServerIPOrName, string Query, int timeoutMS)
        {
            string returnVal;
            string remoteObject = string.Format("tcp://{0}:50003/SSQuery", ServerIPOrName);
            SmarterStats.Interface.ITask RemoteSL = (SmarterStats.Interface.ITask)Activator.GetObject(typeof(SmarterStats.Interface.ITask), remoteObject);
            System.Collections.IDictionary d = ChannelServices.GetChannelSinkProperties(RemoteSL);
            try { d["timeout"] = timeoutMS; } catch (NotSupportedException) { } // Mono's sink properties are read-only; the wait below still ends at timeoutMS
            string tHelper;
            try
            {
                RemoteAsyncDelegateTask RemoteDel = new RemoteAsyncDelegateTask(RemoteSL.StartTask);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(Query, null, null);
                DateTime dtStart = DateTime.Now;
                // Polls every 5 ms until the call completes or more than timeoutMS has passed.
                // With timeoutMS 30000, the loop stops after roughly 30 seconds.
                while (!RemAr.IsCompleted && DateTime.Now.Subtract(dtStart).TotalMilliseconds <= timeoutMS)
                {
                    System.Threading.Thread.Sleep(5);
                }
                // The timeout is thrown inside the try, so it is caught below and turned into the
                // same generic message as any remote failure. Only the log keeps 'Query timed
                // out'.
                if (DateTime.Now.Subtract(dtStart).TotalMilliseconds > timeoutMS) throw new Exception("Query timed out");
                returnVal = RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                tHelper = string.Format("{0}|Failed|Start {1}", ServerIPOrName, Query);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message + " - " + tHelper);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
            // A null or empty reply counts as a failure, so callers get either a non-empty string
            // or an exception.
            if (returnVal == null || returnVal.Length == 0) throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            return returnVal;
        }

        /// <summary>
        /// Resolves the server that hosts the site and starts the task there. A non-numeric SiteID
        /// fails in Convert.ToInt32. That error, and any other including the generic exception from
        /// StartTask, is logged by its message and rethrown as the generic message.
        /// </summary>
        public static string StartTaskOnSite(string SiteID, string Query)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                return StartTask(server.IP, Query, XmlAppSettings.QueryTimeoutSeconds * 1000);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        /// <summary>
        /// Same pattern as StartTask, but calls the remote GetTaskStatus with a ticket. A null or
        /// empty status string is reported as a failure.
        /// </summary>
        public static string GetTaskStatus(string ServerIPOrName, string Ticket, int timeoutMS)
        {
            string returnVal;
            string remoteObject = string.Format("tcp://{0}:50003/SSQuery", ServerIPOrName);
            SmarterStats.Interface.ITask RemoteSL = (SmarterStats.Interface.ITask)Activator.GetObject(typeof(SmarterStats.Interface.ITask), remoteObject);
            System.Collections.IDictionary d = ChannelServices.GetChannelSinkProperties(RemoteSL);
            try { d["timeout"] = timeoutMS; } catch (NotSupportedException) { } // Mono's sink properties are read-only; the wait below still ends at timeoutMS
            string tHelper;
            try
            {
                RemoteAsyncDelegateTask RemoteDel = new RemoteAsyncDelegateTask(RemoteSL.GetTaskStatus);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(Ticket, null, null);
                DateTime dtStart = DateTime.Now;
                while (!RemAr.IsCompleted && DateTime.Now.Subtract(dtStart).TotalMilliseconds <= timeoutMS)
                {
                    System.Threading.Thread.Sleep(5);
                }
                if (DateTime.Now.Subtract(dtStart).TotalMilliseconds > timeoutMS) throw new Exception("Query timed out");
                returnVal = RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                tHelper = string.Format("{0}|Failed|Status {1}", ServerIPOrName, Ticket);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message + " - " + tHelper);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
            if (returnVal == null || returnVal.Length == 0) throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            return returnVal;
        }

        public static string GetTaskStatus(string ServerIPOrName, string Ticket)
        {
            return GetTaskStatus(ServerIPOrName, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        /// <summary>
        /// Takes an int site ID, unlike the string IDs of the other OnSite methods, so there is no
        /// parsing step that can fail.
        /// </summary>
        public static string GetTaskStatusOnSite(int SiteID, string Ticket)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(SiteID);
                ConfigServer server = cs.GetServer();
                return GetTaskStatus(server.IP, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        /// <summary>
        /// Fetches a task's DataSet through the remote GetTaskResults. Only a null DataSet counts
        /// as a failure, so a DataSet with no tables is returned as it is.
        /// </summary>
        public static DataSet GetTaskResults(string ServerIPOrName, string Ticket, int timeoutMS)
        {
            DataSet returnVal;
            string remoteObject = string.Format("tcp://{0}:50003/SSQuery", ServerIPOrName);
            SmarterStats.Interface.ITask RemoteSL = (SmarterStats.Interface.ITask)Activator.GetObject(typeof(SmarterStats.Interface.ITask), remoteObject);
            System.Collections.IDictionary d = ChannelServices.GetChannelSinkProperties(RemoteSL);
            try { d["timeout"] = timeoutMS; } catch (NotSupportedException) { } // Mono's sink properties are read-only; the wait below still ends at timeoutMS
            string tHelper;
            try
            {
                RemoteAsyncDelegateTaskResults RemoteDel = new RemoteAsyncDelegateTaskResults(RemoteSL.GetTaskResults);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(Ticket, null, null);
                DateTime dtStart = DateTime.Now;
                while (!RemAr.IsCompleted && DateTime.Now.Subtract(dtStart).TotalMilliseconds <= timeoutMS)
                {
                    System.Threading.Thread.Sleep(5);
                }
                if (DateTime.Now.Subtract(dtStart).TotalMilliseconds > timeoutMS) throw new Exception("Query timed out");
                returnVal = RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                tHelper = string.Format("{0}|Failed|Results {1}", ServerIPOrName, Ticket);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message + " - " + tHelper);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
            if (returnVal == null) throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            return returnVal;
        }

        public static DataSet GetTaskResults(string ServerIPOrName, string Ticket)
        {
            return GetTaskResults(ServerIPOrName, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        /// <summary>
        /// Resolves the site's host server, then calls GetTaskResults with the configured timeout.
        /// Every failure is rethrown as the generic message.
        /// </summary>
        public static DataSet GetTaskResultsOnSite(string SiteID, string Ticket)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                return GetTaskResults(server.IP, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        /// <summary>
        /// Asks the host to abort a task. Nothing is returned, so success is simply the absence of
        /// an exception; a timeout or remote error raises the generic message.
        /// </summary>
        public static void AbortTask(string ServerIPOrName, string Ticket, int timeoutMS)
        {
            string remoteObject = string.Format("tcp://{0}:50003/SSQuery", ServerIPOrName);
            SmarterStats.Interface.ITask RemoteSL = (SmarterStats.Interface.ITask)Activator.GetObject(typeof(SmarterStats.Interface.ITask), remoteObject);
            System.Collections.IDictionary d = ChannelServices.GetChannelSinkProperties(RemoteSL);
            try { d["timeout"] = timeoutMS; } catch (NotSupportedException) { } // Mono's sink properties are read-only; the wait below still ends at timeoutMS
            string tHelper;
            try
            {
                RemoteAsyncDelegateTaskAbort RemoteDel = new RemoteAsyncDelegateTaskAbort(RemoteSL.AbortTask);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(Ticket, null, null);
                DateTime dtStart = DateTime.Now;
                while (!RemAr.IsCompleted && DateTime.Now.Subtract(dtStart).TotalMilliseconds <= timeoutMS)
                {
                    System.Threading.Thread.Sleep(5);
                }
                if (DateTime.Now.Subtract(dtStart).TotalMilliseconds > timeoutMS) throw new Exception("Query timed out");
                RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                tHelper = string.Format("{0}|Failed|Abort {1}", ServerIPOrName, Ticket);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message + " - " + tHelper);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        public static void AbortTask(string ServerIPOrName, string Ticket)
        {
            AbortTask(ServerIPOrName, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        /// <summary>
        /// The return inside the try ends the method after a successful abort. Errors, including a
        /// non-numeric SiteID, are logged and rethrown as the generic message.
        /// </summary>
        public static void AbortTaskOnSite(string SiteID, string Ticket)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                AbortTask(server.IP, Ticket, XmlAppSettings.QueryTimeoutSeconds * 1000);
                return;
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        /// <summary>
        /// Runs the query without the email-report trace lines.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQuery(string ServerIPOrName, string Query, string[] otherVariables, int timeoutMS)
        {
            return ExecuteQuery(ServerIPOrName, Query, otherVariables, timeoutMS, false);
        }

        /// <summary>
        /// Core query call used by every other ExecuteQuery overload and by the caching helpers. It
        /// sends the query and its extra variables to the host's IQuery object and waits up to
        /// timeoutMS. When LogToEmailReportLog is true, it writes start, expected timeout, finish
        /// and error lines to EmailReports_detailed.log.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQuery(string ServerIPOrName, string Query, string[] otherVariables, int timeoutMS, bool LogToEmailReportLog)
        {
            SmarterStats.Interface.QueryDataReturn returnVal;
            string remoteObject = string.Format("tcp://{0}:50003/SSQuery", ServerIPOrName);
            SmarterStats.Interface.IQuery RemoteSL = (SmarterStats.Interface.IQuery)Activator.GetObject(typeof(SmarterStats.Interface.IQuery), remoteObject);
            System.Collections.IDictionary d = ChannelServices.GetChannelSinkProperties(RemoteSL);
            try { d["timeout"] = timeoutMS; } catch (NotSupportedException) { } // Mono's sink properties are read-only; the wait below still ends at timeoutMS
            string tHelper;
            try
            {
                if (LogToEmailReportLog) SSWeb.HelperClasses.Utility.Log.Trace("      -- Beginning Query at " + DateTime.Now.ToShortTimeString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");

                // The expected end is logged as a short time; a 120000 ms limit starting at 10:00
                // logs 10:02.
                if (LogToEmailReportLog) SSWeb.HelperClasses.Utility.Log.Trace("      -- Should timeout at " + DateTime.Now.AddMilliseconds(timeoutMS).ToShortTimeString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");

                RemoteAsyncDelegate RemoteDel = new RemoteAsyncDelegate(RemoteSL.ExecuteReturnDataReturn);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(Query, otherVariables, null, null);
                DateTime dtStart = DateTime.Now;
                while (!RemAr.IsCompleted && DateTime.Now.Subtract(dtStart).TotalMilliseconds <= timeoutMS)
                {
                    System.Threading.Thread.Sleep(5);
                }
                if (DateTime.Now.Subtract(dtStart).TotalMilliseconds > timeoutMS)
                {
                    if (LogToEmailReportLog) SSWeb.HelperClasses.Utility.Log.Trace("      -- timed out", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");
                    throw new Exception("Query timed out");
                }

                if (LogToEmailReportLog) SSWeb.HelperClasses.Utility.Log.Trace("      -- query finished", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");

                returnVal = RemoteDel.EndInvoke(RemAr);
            }
            catch (Exception ex)
            {
                // Exceptions whose text contains 'CustomError' are rethrown unchanged, so the
                // caller sees that error. Everything else, timeouts included, is logged and
                // replaced by the generic message.
                if (ex.ToString().Contains("CustomError")) throw ex;

                if (LogToEmailReportLog) SSWeb.HelperClasses.Utility.Log.Trace("" + ex.ToString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging");
                tHelper = string.Format("{0}|Failed|{1}", ServerIPOrName, Query);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message + " - " + tHelper);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }

            // A reply with neither TableData nor MultiResultTables is a failure; a reply with
            // either one is returned.
            if (returnVal.TableData == null && returnVal.MultiResultTables == null) throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            return returnVal;
        }

        /// <summary>
        /// This overload and the next two fill in the configured timeout, an empty variable list,
        /// or both.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQuery(string ServerIPOrName, string Query, string[] otherVariables)
        {
            return ExecuteQuery(ServerIPOrName, Query, otherVariables, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        public static SmarterStats.Interface.QueryDataReturn ExecuteQuery(string ServerIPOrName, string Query)
        {
            return ExecuteQuery(ServerIPOrName, Query, new string[] { }, XmlAppSettings.QueryTimeoutSeconds * 1000);
        }

        public static SmarterStats.Interface.QueryDataReturn ExecuteQuery(string ServerIPOrName, string Query, int timeoutMS)
        {
            return ExecuteQuery(ServerIPOrName, Query, new string[] { }, timeoutMS);
        }

        /// <summary>
        /// Cached query that also traces to EmailReports_detailed.log and passes true, so the inner
        /// ExecuteQuery logs its own steps as well.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQueryWithCacheAndLog(string ServerIPOrName, string Query, string[] otherVariables)
        {
            SmarterStats.Interface.QueryDataReturn returnVal;

            string key = "Query: " + ServerIPOrName + ": " + Query.ToLower();

            foreach (string s in otherVariables)
            {
                key = key + " >> " + s;
            }

            object cached = null;
            // Without an HttpContext there is no cache to read, so cached stays null and the query
            // runs.
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Cache != null)
            {
                cached = System.Web.HttpContext.Current.Cache[key];
            }
            if (cached == null)
            {
                SSWeb.HelperClasses.Utility.Log.Trace("      -- Executing query: " + key, "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");

                returnVal = ExecuteQuery(ServerIPOrName, Query, otherVariables, XmlAppSettings.QueryTimeoutSeconds * 1000, true);

                SSWeb.HelperClasses.Utility.Log.Trace("      -- Result returned", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");

                // If the cache is null, we must be in a service -- don't do caching, just execute it every time.
                if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Cache != null)
                {
                    // Expires five minutes after insertion with no sliding expiry, at low priority
                    // so the cache may drop it sooner under memory pressure. Failed queries throw
                    // before this point, so only successful results are cached.
                    System.Web.HttpContext.Current.Cache.Insert(key, returnVal, null, System.DateTime.Now.AddMinutes(5.0), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Low, null);

                    SSWeb.HelperClasses.Utility.Log.Trace("      -- Added to Cache", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");
                }
            }
            else
            {
                returnVal = (SmarterStats.Interface.QueryDataReturn)cached;

                SSWeb.HelperClasses.Utility.Log.Trace("      -- Results in Cache", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebuggingFull, "Debugging");
            }
            return returnVal;
        }

        /// <summary>
        /// Same caching as ExecuteQueryWithCacheAndLog, but without the trace lines and with the
        /// plain ExecuteQuery. Both build identical keys, so either one can return an entry the
        /// other stored.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQueryWithCache(string ServerIPOrName, string Query, string[] otherVariables)
        {
            SmarterStats.Interface.QueryDataReturn returnVal;

            string key = "Query: " + ServerIPOrName + ": " + Query.ToLower();

            foreach (string s in otherVariables)
            {
                key = key + " >> " + s;
            }

            object cached = null;
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Cache != null)
            {
                cached = System.Web.HttpContext.Current.Cache[key];
            }
            if (cached == null)
            {
                returnVal = ExecuteQuery(ServerIPOrName, Query, otherVariables, XmlAppSettings.QueryTimeoutSeconds * 1000);
                // If the cache is null, we must be in a service -- don't do caching, just execute it every time.
                if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Cache != null)
                {
                    System.Web.HttpContext.Current.Cache.Insert(key, returnVal, null, System.DateTime.Now.AddMinutes(5.0), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Low, null);
                }
            }
            else
            {
                returnVal = (SmarterStats.Interface.QueryDataReturn)cached;
            }
            return returnVal;
        }

        /// <summary>
        /// Removes cached results whose key contains '(' + siteID + ','. For siteID 12 that is any
        /// key containing '(12,'; siteID 1 does not match it, because the comma has to follow the
        /// ID directly. Outside an HttpContext it does nothing, and any error is ignored.
        /// </summary>
        public static void ClearQuerySiteCache(string siteID)
        {
            try
            {
                System.Collections.ArrayList aKeys = new System.Collections.ArrayList();
                if (System.Web.HttpContext.Current == null) return;
                if (System.Web.HttpContext.Current.Cache == null) return;
                foreach (System.Collections.DictionaryEntry de in System.Web.HttpContext.Current.Cache)
                {
                    if (de.Key.ToString().IndexOf("(" + siteID + ",") >= 0)
                    {
                        aKeys.Add(de.Key.ToString());
                    }
                }
                // Keys are gathered first and removed afterward, so the cache isn't changed while
                // it is being enumerated.
                foreach (string s in aKeys)
                {
                    System.Web.HttpContext.Current.Cache.Remove(s);
                }
            }
            catch // if we error out here, it doesn't matter
            {
            }
        }

        /// <summary>
        /// Runs a query on the site's host server with the configured timeout and no caching.
        /// Lookup failures and query failures both come out as the generic message.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQueryOnSite(string SiteID, string Query)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                return ExecuteQuery(server.IP, Query, new string[] { }, XmlAppSettings.QueryTimeoutSeconds * 1000);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        public static SmarterStats.Interface.QueryDataReturn ExecuteQueryOnSite(string SiteID, string Query, string[] otherVariables)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                return ExecuteQuery(server.IP, Query, otherVariables, XmlAppSettings.QueryTimeoutSeconds * 1000);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }

        /// <summary>
        /// The cache key is built from the host server's IP, not the site. Two sites on one server
        /// sending the same query text and variables therefore share one cache entry.
        /// </summary>
        public static SmarterStats.Interface.QueryDataReturn ExecuteQueryOnSiteWithCache(string SiteID, string Query, string[] otherVariables)
        {
            try
            {
                ConfigSite cs = ConfigSite.GetOne(Convert.ToInt32(SiteID));
                ConfigServer server = cs.GetServer();
                return ExecuteQueryWithCache(server.IP, Query, otherVariables);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.Message);
                throw new Exception("There was a problem retrieving the information from the remote web server. Please contact support.");
            }
        }
    }
}
