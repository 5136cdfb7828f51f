/*
 * Lets an administrator push setting values to every configured site and its users in one
 * background pass, through three authenticated web methods. UpdateAllDomainSettings checks the
 * admin name and password against the app config and rejects out-of-range values. It then resets
 * the shared status, stores the field list in a static and starts a thread running UpdateFunction.
 * That thread walks all sites, writing site-level limits into each site's settings and preferences
 * into every user of the site, and records progress in the static status struct.
 * GetGlobalUpdateStatus hands that struct back for polling, and ListGlobalUpdateFields describes
 * the accepted names, types and defaults.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Collections;
using System.Xml.Serialization;
using System.Security.Cryptography;
using SmarterStats.Config;
using System.Threading;

namespace SSWeb.Services
{
	[WebService(Namespace = "http://tempuri.org/SSWeb/svcGlobalUpdate")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
    public class svcGlobalUpdate : WebService
    {
        /// <summary>
        /// Static so the thread outlives the request that started it; each request gets its own
        /// service instance, so instance fields would not carry over between calls.
        /// </summary>
        static Thread thd = null;
        /// <summary>
        /// Serialises the two web methods that touch status, so two start requests cannot both pass
        /// the isRunning check.
        /// </summary>
        static object statusLocker = new object();
        /// <summary>
        /// Progress shared between the worker and every caller; being a struct, each return from
        /// GetGlobalUpdateStatus hands out a copy taken at that moment.
        /// </summary>
        static GlobalUpdateStatusResult status = new GlobalUpdateStatusResult();

        /// <summary>
        /// Field list of the run in progress, read by the worker thread; replaced only by a start
        /// request that passed the busy check.
        /// </summary>
        private static DomainSettingFieldStruct[] fields;

        /// <summary>
        /// One name/value pair from a caller. The name is matched after trimming and upper-casing,
        /// so "logmaxdays " and "LogMaxDays" hit the same case; the value is text parsed with
        /// Convert.ToInt32 or Convert.ToBoolean depending on the field.
        /// </summary>
        public struct DomainSettingFieldStruct
        {
            public string name;
            public string val;

            public DomainSettingFieldStruct(string name, string val)
            {
                this.name = name;
                this.val = val;
            }
        }

        /// <summary>
        /// Outcome of a start request: ResultCode 0 on success, -1 for a failed login or a run
        /// already in progress, -2 for a value out of range.
        /// </summary>
        public struct GenericResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
        }

        [WebMethod(Description = "Changes the specified domain's name and/or path")]
        public GenericResult UpdateAllDomainSettings(string AuthUserName, string AuthPassword, DomainSettingFieldStruct[] fields)
        {
            // The whole check-and-start sequence runs under the lock, so isRunning is tested and
            // set as one step.
            lock (statusLocker)
            {
                GenericResult res = new GenericResult();
                res.Message = "";
                res.ResultCode = 0;
                res.Result = true;
                // Plain string comparison against the configured admin name and password; any
                // mismatch returns before status is touched.
                if (AppConfigFile.Settings.SmarterStatsAdmin != AuthUserName || AppConfigFile.Settings.SmarterStatsPassword != AuthPassword)
                {
                    res.ResultCode = -1;
                    res.Message = "Failed to log in.";
                    res.Result = false;
                    return res;
                }
                // Only one run at a time; the rejected call leaves the running update and its
                // field list untouched.
                if (status.isRunning == true)
                {
                    res.ResultCode = -1;
                    res.Message = "Process already running.  Please wait for it to complete";
                    res.Result = false;
                    return res;
                }

                // Validation pass before any work starts. Only the five numeric fields have bounds
                // here; other names pass through unchecked, and names the worker does not know are
                // ignored there. A value that is not an integer makes Convert.ToInt32 throw a
                // FormatException out of this method, so nothing is started.
                foreach (DomainSettingFieldStruct f in fields)
                {
                    switch (f.name.Trim().ToUpper())
                    {
                        case "SMARTERLOGMAXMONTHS":
                            // -1 means unlimited; otherwise at least 2 is required. E.g. 1 is
                            // rejected with -2, while -1, 2 and 24 pass.
                            if (Convert.ToInt32(f.val) < 2 && Convert.ToInt32(f.val) != -1)
                            {
                                res.ResultCode = -2;
                                res.Message = "SmarterLogMaxMonths cannot be less than 2 unless it is -1 (unlimited)";
                                res.Result = false;
                                return res;
                            }
                            break;
                        case "LOGMAXDAYS":
                            // Same pattern with a floor of 8, so 7 fails and -1 or 8 pass.
                            if (Convert.ToInt32(f.val) < 8 && Convert.ToInt32(f.val) != -1)
                            {
                                res.ResultCode = -2;
                                res.Message = "LogMaxDays cannot be less than 8 unless it is -1 (unlimited)";
                                res.Result = false;
                                return res;
                            }
                            break;
                        case "ACCURACYTHRESHOLD":
                            // Inclusive range 1..10; 0 and 11 are rejected.
                            if (Convert.ToInt32(f.val) < 1 || Convert.ToInt32(f.val) > 10)
                            {
                                res.ResultCode = -2;
                                res.Message = "AccuracyThreshold must be between 1 && 10";
                                res.Result = false;
                                return res;
                            }
                            break;
                        case "DEFAULTROWCOUNT":
                            if (Convert.ToInt32(f.val) < 1)
                            {
                                res.ResultCode = -2;
                                res.Message = "DefaultRowCount must be greater than 0";
                                res.Result = false;
                                return res;
                            }
                            break;
                        case "DEFAULTREPORTRANGEDAYS":
                            // Any positive count is accepted here, although the worker gives only
                            // 1 and 30 their own date range.
                            if (Convert.ToInt32(f.val) < 1)
                            {
                                res.ResultCode = -2;
                                res.Message = "DefaultReportRangeDays must be greater than 0";
                                res.Result = false;
                                return res;
                            }
                            break;
                    }
                }

                // it's ok to start the process.  Clear existing status and set the field list
                status.finishedCount = 0;
                // Setting isRunning here, under the lock and before the thread starts, means a
                // second request arriving before the thread is scheduled is already turned away.
                status.isRunning = true;
                status.Message = "Starting update process";
                status.Result = true;
                status.ResultCode = 0;
                status.totalUpdateCount = 0;

                // Stored for the worker to read; the array reference is kept, so the worker sees
                // the same elements the caller sent.
                svcGlobalUpdate.fields = fields;

                // The thread runs UpdateFunction on this request's service object, but the method
                // only works with static state.
                thd = new Thread(new ThreadStart(this.UpdateFunction));
                // A background thread does not keep the process alive, so if the host shuts down
                // the run stops partway with only some sites updated.
                thd.IsBackground = true;
                thd.Start();

                // return an OK response.
                return res;
            }
        }

        /// <summary>
        /// Applies every stored field to every site in turn. Site fields (the two retention limits
        /// and the accuracy threshold) go into the site's settings; the rest are written to each
        /// user of the site. The first exception ends the whole run, leaving earlier sites changed
        /// and later ones untouched.
        /// </summary>
        private void UpdateFunction()
        {
            // Repeats the reset made under the lock by UpdateAllDomainSettings; totalUpdateCount
            // stays 0 until the site list is loaded.
            status.finishedCount = 0;
            status.isRunning = true;
            status.Message = "Starting update process";
            status.Result = true;
            status.ResultCode = 0;
            status.totalUpdateCount = 0;
            // Declared outside the try so the catch can name the site being processed; stays empty
            // if loading the site list itself throws.
            string curSite = "";

            try
            {

                // get all sites
                ConfigSite[] sites = ConfigSite.GetAll();
                // The total is known only after loading the site list; with no sites the loop is
                // skipped and the run completes at 0/0.
                status.totalUpdateCount = sites.Length;
                foreach (ConfigSite site in sites)
                {
                    curSite = site.Name + " " + site.ID;

                    // update status
                    status.finishedCount++;
                    // finishedCount is bumped before the site is processed, so with 10 sites the
                    // message "3/10" means the third site is in progress, not done.
                    status.Message = "Now updating " + curSite + ".  " + status.finishedCount + "/" + status.totalUpdateCount;

                    // Fields are applied in the caller's order; a name sent twice is applied twice
                    // and the later value stays.
                    foreach (DomainSettingFieldStruct f in fields)
                    {
                        switch (f.name.Trim().ToUpper())
                        {
                            case "SMARTERLOGMAXMONTHS":
                                // Same bounds as the request check, so only values the request
                                // accepted are written; each site field loads, changes and saves
                                // the settings separately.
                                if (Convert.ToInt32(f.val) >= 2 || Convert.ToInt32(f.val) == -1)
                                {
                                    ConfigSiteSettings sett = site.GetSiteSettings();
                                    sett.SmarterLogMaxMonths = Convert.ToInt32(f.val);
                                    sett.Save();
                                }
                                break;
                            case "LOGMAXDAYS":
                                if (Convert.ToInt32(f.val) >= 8 || Convert.ToInt32(f.val) == -1)
                                {
                                    ConfigSiteSettings sett = site.GetSiteSettings();
                                    sett.LogMaxDays = Convert.ToInt32(f.val);
                                    sett.Save();
                                }
                                break;
                            case "ACCURACYTHRESHOLD":
                                if (Convert.ToInt32(f.val) >= 1 && Convert.ToInt32(f.val) <= 10)
                                {
                                    ConfigSiteSettings sett = site.GetSiteSettings();
                                    sett.AccuracyThreshold = Convert.ToInt32(f.val);
                                    sett.Save();
                                }
                                break;
                            case "DEFAULTROWCOUNT":
                                // This value is stored per user, so every user of the site gets it
                                // and is saved one at a time.
                                if (Convert.ToInt32(f.val) >= 1)
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.DefaultRowCount = Convert.ToInt32(f.val);
                                        u.Save();
                                    }
                                }
                                break;
                            case "DEFAULTREPORTRANGEDAYS":
                                if (Convert.ToInt32(f.val) >= 1)
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        int days = Convert.ToInt32(f.val);
                                        // Only 1 and 30 have their own range; any other count
                                        // falls back to Last7Days. E.g. 1 gives Today, 30 gives
                                        // Last30Days, and 7 or 14 both give Last7Days.
                                        u.DefaultDateRange = days == 1 ? ReportRequestDateRangeOption.Today : (days == 30 ? ReportRequestDateRangeOption.Last30Days : ReportRequestDateRangeOption.Last7Days);
                                        u.Save();
                                    }
                                }
                                break;
                            // The boolean fields have no check at request time; Convert.ToBoolean
                            // accepts "true" or "false" in any case and throws FormatException for
                            // other text, which ends the run through the catch.
                            case "SHOWCHARTS":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.ShowCharts = Convert.ToBoolean(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                            case "RESOLVEIPS":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.ResolveIPs = Convert.ToBoolean(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                            case "AUTOGENREPORTS":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.AutoGenReports = Convert.ToBoolean(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                            case "CHARTBODYTYPE":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        // Any integer is written as is; no range is applied to
                                        // this field or to WizardStep.
                                        u.ChartBodyType = Convert.ToInt32(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                            case "WIZARDSTEP":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.WizardStep = Convert.ToInt32(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                            case "ENABLEANIMATION":
                                {
                                    // update all users for this site
                                    ConfigUser[] users = site.GetUsers();
                                    foreach (ConfigUser u in users)
                                    {
                                        u.EnableAnimation = Convert.ToBoolean(f.val);
                                        u.Save();
                                    }

                                }
                                break;
                        }
                    }
                }

                // Reached only when every site finished without an exception.
                status.isRunning = false;
                status.Message = "Completed";
                status.Result = true;
                status.ResultCode = 0;
            }
            catch (Exception ex)
            {
                status.isRunning = false;
                // The message names the site being processed when the exception happened. Result
                // is false so callers can tell a failure from success.
                status.Message = "Exception during update: Site " + curSite + " - " + ex.ToString();
                status.Result = false;
                // Unlike the request-time errors, a failure here leaves ResultCode at 0.
                status.ResultCode = 0;
            }
        }

        /// <summary>
        /// Progress record: totalUpdateCount is the number of sites, finishedCount the sites
        /// started so far, and isRunning is cleared when the worker ends, whether it succeeded or
        /// failed.
        /// </summary>
        public struct GlobalUpdateStatusResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public bool isRunning;
            public int totalUpdateCount;
            public int finishedCount;
        }

        [WebMethod(Description = "Changes the specified domain's name and/or path")]
        public GlobalUpdateStatusResult GetGlobalUpdateStatus(string AuthUserName, string AuthPassword)
        {
            // Serialised with start requests, so the copy is not taken while
            // UpdateAllDomainSettings is resetting status.
            lock (statusLocker)
            {
                // This fresh result is returned only on a failed login; a good login returns the
                // shared status instead.
                GlobalUpdateStatusResult res = new GlobalUpdateStatusResult();
                res.Message = "";
                res.ResultCode = 0;
                res.Result = true;
                res.isRunning = false;
                res.totalUpdateCount = 0;
                res.finishedCount = 0;

                if (AppConfigFile.Settings.SmarterStatsAdmin != AuthUserName || AppConfigFile.Settings.SmarterStatsPassword != AuthPassword)
                {
                    res.ResultCode = -1;
                    res.Message = "Failed to log in.";
                    res.Result = false;
                    return res;
                }

                // Returns a copy of the struct, so later worker progress does not change what this
                // caller holds.
                return status;
            }
        }

        /// <summary>
        /// Describes one accepted field; type is "int" or "bool" and tells the caller which text
        /// form the value must take.
        /// </summary>
        public struct GlobalUpdateFieldInfoResult
        {
            public string name;
            public string description;
            public string type;
            public string defaultValue;
        }

        public struct GlobalUpdateFieldListResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public GlobalUpdateFieldInfoResult[] fields;
        }

        /// <summary>
        /// Returns the eleven field names the worker recognises, with type and default; it takes no
        /// lock because it reads no shared state.
        /// </summary>
        [WebMethod(Description = "Gets a list of all fields that can be globally configured")]
        public GlobalUpdateFieldListResult ListGlobalUpdateFields(string AuthUserName, string AuthPassword)
        {
            GlobalUpdateFieldListResult res = new GlobalUpdateFieldListResult();
            res.fields = new GlobalUpdateFieldInfoResult[] { };
            res.Message = "";
            res.ResultCode = 0;
            res.Result = true;
            // Non-generic list collecting the descriptions; converted to a typed array at the end.
            System.Collections.ArrayList fs = new System.Collections.ArrayList();

            if (AppConfigFile.Settings.SmarterStatsAdmin != AuthUserName || AppConfigFile.Settings.SmarterStatsPassword != AuthPassword)
            {
                res.ResultCode = -1;
                res.Message = "Failed to log in.";
                res.Result = false;
                return res;
            }

            GlobalUpdateFieldInfoResult h;

            h = new GlobalUpdateFieldInfoResult();
            // Names here match the worker's cases once upper-cased, so a caller can send them back
            // unchanged.
            h.name = "SmarterLogMaxMonths";
            h.type = "int";
            h.description = "Maximum months to keep SmarterLog Files.  -1 means never delete the files.  Be careful when setting this to anything besides -1.";
            h.defaultValue = "-1";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "LogMaxDays";
            h.type = "int";
            h.description = "Maximum days to keep original log files.  -1 means never delete the files.  Be careful when setting this to anything besides -1.  Not advisable to set below 8 days.";
            h.defaultValue = "-1";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "AccuracyThreshold";
            h.type = "int";
            h.description = "Number from 1 to 10 that represents accuracy for user-agent based reports.  10=highest accuracy.  1=fastest speed";
            h.defaultValue = "7";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "DefaultRowCount";
            h.type = "int";
            h.description = "Default number of rows to return on reports";
            h.defaultValue = "10";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "DefaultReportRangeDays";
            h.type = "int";
            h.description = "Default number of days to report on.  This will override every user's setting, so warn your users first.";
            // The default of 7 maps to Last7Days in the worker.
            h.defaultValue = "7";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "ShowCharts";
            h.type = "bool";
            h.description = "Whether to show charts in reports || not.  This will override every user's setting, so warn your users first.";
            h.defaultValue = "true";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "ResolveIPs";
            h.type = "bool";
            h.description = "Whether to resolve IPs in reports || not.  This will override every user's setting, so warn your users first.";
            h.defaultValue = "false";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "AutoGenReports";
            h.type = "bool";
            h.description = "Whether to automatically generate reports without requiring a click on [generate reports].  This will override every user's setting, so warn your users first.";
            h.defaultValue = "false";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "ChartBodyType";
            h.type = "int";
            h.description = "Uses Silverlight charts are the standard ones";
            h.defaultValue = "1";
            fs.Add(h);

            h = new GlobalUpdateFieldInfoResult();
            h.name = "WizardStep";
            h.type = "int";
            h.description = "This is used to tell the system what step of the wizard the user has saved up to.";
            h.defaultValue = "0"; 
            fs.Add(h);


            h = new GlobalUpdateFieldInfoResult();
            h.name = "EnableAnimation";
            h.type = "bool";
            h.description = "This is used to let the silverlight charts know if it usesing animation";
            h.defaultValue = "true";
            fs.Add(h);


            // ToArray with the element type yields a typed array in insertion order, matching the
            // order the fields were added above.
            res.fields = (GlobalUpdateFieldInfoResult[])fs.ToArray(typeof(GlobalUpdateFieldInfoResult));
            return res;
        }

        /// <summary>
        /// Name/value pair carrying the same result fields as the other responses.
        /// </summary>
        public struct GlobalUpdateFieldResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public string name;
            public string val;
        }
    }
}
