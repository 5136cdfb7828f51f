/*
 * Sends the scheduled email reports that are due for every user of every site on one server.
 * Control flows from Start to checkReportsServer, then checkReportsSite for each site,
 * checkReportsUser for each user, and checkScheduledReport for each schedule, which calls
 * SendDaily, SendWeekly or SendMonthly and finally SendRpt. A false result stops the whole pass.
 * Below server level, false comes only from a failed server ping after a user. SendRpt and
 * checkReportsUser share ReportsToRemove, where schedules pointing at deleted custom reports are
 * collected so they can be dropped once enumeration ends. thisPage is handed to every
 * EmailReportSender, so it has to be set before Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using EvbeDex.Common.TimeZone;
using SSWeb.Client;
using SSWeb.Client.Popups;
using SmarterStats.Config;
using SSWeb.HelperClasses.Utility;
using System.Threading;

namespace SSWeb.HelperClasses
{
    public class ProcessEmailReports
    {
        public SortedList errors;
        public Page thisPage;
        /// <summary>
        /// SendRpt fills this list, and checkReportsUser empties it at its start and end, so it
        /// only ever holds schedules that belong to the user being processed.
        /// </summary>
        private ArrayList ReportsToRemove = new ArrayList();

        public ProcessEmailReports()
        {
        }

        public bool Start(int serverID)
        {
            return checkReportsServer(serverID);
        }

        public bool checkReportsServer(int serverID)
        {
            ConfigSettings _set = AppConfigFile.Settings;
            ConfigSite[] _sites;
            try
            {
                SSWeb.HelperClasses.Utility.Log.Trace(string.Format("** SERVER: {0} **", serverID), "EmailReports_bigpicture.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                SSWeb.HelperClasses.Utility.Log.Trace(string.Format("** SERVER: {0} **", serverID), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);

                _sites = ConfigSite.GetAllForServer(serverID);
                // Sites are sorted with SiteIDComparer, so they are handled in the comparer's
                // order rather than the order GetAllForServer returns.
                Array.Sort(_sites, 0, _sites.Length, new SiteIDComparer());
                foreach (ConfigSite site in _sites)
                {
                    if (checkReportsSite(_set, serverID, site) == false)
                    {
                        // A false from a site means the server stopped answering pings, so the
                        // remaining sites are skipped.
                        return false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ignore
                SSWeb.HelperClasses.Utility.Log.Trace("Exception: ThreadAbortException", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.ToString(), "EmailReports_bigpicture.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                SSWeb.HelperClasses.Utility.Log.Trace(ex.ToString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                SSWeb.HelperClasses.Utility.Log.Trace("   ~~ ERROR: " + ex.ToString(), "EmailReports.log");
                // An error email is sent only when the setting is on and a problem address is
                // present.
                if (_set.EmailReportsSendErrorEmails &&
                    _set.ProblemEmailAddress != "")
                {
                    SSWeb.HelperClasses.Utility.GEN_Functions.SendErrorEmail("Email Report Error", ex.Message, "");
                }

                return false;
            }
            SSWeb.HelperClasses.Utility.Log.Trace(string.Format("   DONE WITH SERVER: {0} ", serverID), "EmailReports_bigpicture.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);

            return true;
        }

        /// <summary>
        /// Loads the site's time zone and users and checks each user against the site's local
        /// clock. An exception is logged, and emailed when enabled, but the method still returns
        /// true, so one failing site does not stop the server pass. It returns false only when a
        /// user check does.
        /// </summary>
        public bool checkReportsSite(ConfigSettings settings, int serverID, ConfigSite site)
        {
            EvbeDex.Common.TimeZone.TimeZoneInfo tz;
            ConfigSiteSettings _st;
            ConfigUser[] _users;
            string errMsg;

            try
            {
                _st = ConfigSiteSettings.GetOne(site.ID);
                tz = TimeZoneImporter.GetValidTimeZone(_st.TimeZoneIndex, true);

                _users = ConfigUser.GetAllForSite(site.ID);

                SSWeb.HelperClasses.Utility.Log.Trace(string.Format("SITE: {0}", site.ID), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);

                foreach (ConfigUser user in _users)
                {
                    if (checkReportsUser(settings, serverID, site, user, tz) == false)
                    {
                        return false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ignore
                SSWeb.HelperClasses.Utility.Log.Trace("Exception: ThreadAbortException", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.ToString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                errMsg = ex.ToString();
                if (ex.InnerException != null)
                {
                    errMsg += "\r\n" + ex.InnerException.ToString();
                }
                // Replaces "<br>" with line breaks so the plain-text log and email are readable.
                errMsg = errMsg.Replace("<br>", "\r\n");
                SSWeb.HelperClasses.Utility.Log.Trace("     - Site:" + site.ID + " EXCEPTION\r\n=========================\r\n" + errMsg + "\r\n=========================", "EmailReports.log");
                if (settings.EmailReportsSendErrorEmails)
                {
                    if (settings.ProblemEmailAddress != "")
                    {
                        SSWeb.HelperClasses.Utility.GEN_Functions.SendErrorEmail("Email Report Error - " + site.ID, errMsg, site.ID.ToString());
                    }
                }
            }
            return true;
        }

        public bool checkReportsUser(ConfigSettings settings, int serverID, ConfigSite site, ConfigUser user, EvbeDex.Common.TimeZone.TimeZoneInfo tz)
        {
            bool modified = false;

            // The list is cleared first, so schedules left over from an earlier user can never be
            // removed from this user.
            ReportsToRemove.Clear();
            SSWeb.HelperClasses.Utility.Log.Trace(string.Format("-- USER: {0} (Current Date: {1})", user.UserName, tz.ConvertFromUtc(DateTime.UtcNow)), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
            foreach (ConfigScheduledReport schReport in user.ScheduledReports)
            {
                // A true result means the report was stamped with a new DateLastSentUTC. Saving
                // right away keeps that stamp even if a later schedule in the loop fails.
                if (checkScheduledReport(settings, serverID, site, user, tz, schReport))
                {
                    SSWeb.HelperClasses.Utility.Log.Trace("  -- User updated", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    user.Save();
                }
            }

            // Schedules are removed after the loop, so ScheduledReports is not changed while it is
            // being enumerated.
            foreach (ConfigScheduledReport schReport in ReportsToRemove)
            {
                user.ScheduledReports.Remove(schReport);
            }

            // The user is saved again and the thread pauses for EmailReportsSleepTime when dropped
            // schedules changed the user.
            if (modified || ReportsToRemove.Count > 0)
            {
                SSWeb.HelperClasses.Utility.Log.Trace("  -- User updated", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                user.Save();
                System.Threading.Thread.Sleep(settings.EmailReportsSleepTime);
            }

            ReportsToRemove.Clear();

            Thread.Sleep(5);
            // The server is pinged after each user. If it does not answer, an error email is sent
            // (this path checks only the setting, not the problem address), and false ends the
            // whole server pass.
            bool ret = ServiceCommunication.PingServer(serverID);
            if (!ret)
            {
                SSWeb.HelperClasses.Utility.Log.Trace("PING FAILED for Server " + serverID, "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                if (settings.EmailReportsSendErrorEmails)
                {
                    SSWeb.HelperClasses.Utility.GEN_Functions.SendErrorEmail("Server Unresponsive", "Server ID: " + serverID + " is unresponsive to pings.", "");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when a report was sent and stamped. If sending throws, DateLastSentUTC
        /// stays unchanged and false is returned, so the report is due again on the next pass.
        /// </summary>
        public bool checkScheduledReport(ConfigSettings settings, int serverID, ConfigSite site, ConfigUser user, EvbeDex.Common.TimeZone.TimeZoneInfo tz, ConfigScheduledReport schReport)
        {
            bool modified = false;
            string errMsg;
            DateTime dtNowSite;
            DateTime dtLastSent;
            try
            {
                dtNowSite = tz.ConvertFromUtc(DateTime.UtcNow);
                dtLastSent = schReport.DateLastSentUTC;
                // DateTime.MinValue means the report was never sent and is left unconverted. Its
                // date never equals today, and both DifferentWeek and DifferentMonth treat it as
                // another period, so a new schedule becomes due at the first pass after 02:00.
                if (dtLastSent != DateTime.MinValue)
                {
                    dtLastSent = tz.ConvertFromUtc(dtLastSent);
                }
                // The log label shows MONTHLY for any frequency other than 1 or 7, but only a
                // frequency of 30 actually sends a monthly report.
                SSWeb.HelperClasses.Utility.Log.Trace(string.Format("  -- REPORT: {0} [{1}] (last sent: {2})", schReport.Frequency == 1 ? "DAILY" : (schReport.Frequency == 7 ? "WEEKLY" : "MONTHLY"), schReport.ReportID, dtLastSent.Date.ToShortDateString()), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                // Example of a daily send: a report sent at 02:15 local time is skipped on the
                // next day until 02:00, then goes out on the first pass after that. Any frequency
                // other than 1, 7 or 30 is never sent.
                if (schReport.Frequency == 1 && (dtLastSent.Date != dtNowSite.Date && dtNowSite.Hour >= 2))
                {
                    SSWeb.HelperClasses.Utility.Log.Trace(string.Format("     - Site:{0} User:{1} ReportID:{2} Freq:Daily SendingTo:{3}", user.SiteID, user.UserName, schReport.ReportID, schReport.ToAddress), "EmailReports.log");
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sending to " + schReport.ToAddress, "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SendDaily(schReport, user, site, dtNowSite);
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sent", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SSWeb.HelperClasses.Utility.Log.Trace("       - Sent", "EmailReports.log");
                    // The stamp uses UTC and is converted to site time on the next check. It is
                    // also set when SendRpt returned early because a custom report was missing.
                    schReport.DateLastSentUTC = DateTime.UtcNow;
                    modified = true;
                }
                else if (schReport.Frequency == 7 && (DifferentWeek(dtNowSite, dtLastSent) && dtNowSite.Hour >= 2))
                {
                    SSWeb.HelperClasses.Utility.Log.Trace(string.Format("     - Site:{0} User:{1} ReportID:{2} Freq:Weekly SendingTo:{3}", user.SiteID, user.UserName, schReport.ReportID, schReport.ToAddress), "EmailReports.log");
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sending to " + schReport.ToAddress, "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SendWeekly(schReport, user, site, dtNowSite);
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sent", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SSWeb.HelperClasses.Utility.Log.Trace("       - Sent", "EmailReports.log");
                    schReport.DateLastSentUTC = DateTime.UtcNow;
                    modified = true;
                }
                else if (schReport.Frequency == 30 && (DifferentMonth(dtNowSite, dtLastSent) && dtNowSite.Hour >= 2))
                {
                    SSWeb.HelperClasses.Utility.Log.Trace(string.Format("     - Site:{0} User:{1} ReportID:{2} Freq:Monthly SendingTo:{3}", user.SiteID, user.UserName, schReport.ReportID, schReport.ToAddress), "EmailReports.log");
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sending to " + schReport.ToAddress, "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SendMonthly(schReport, user, site, dtNowSite);
                    SSWeb.HelperClasses.Utility.Log.Trace("    -- Sent", "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                    SSWeb.HelperClasses.Utility.Log.Trace("       - Sent", "EmailReports.log");
                    schReport.DateLastSentUTC = DateTime.UtcNow;
                    modified = true;
                }
            }
            catch (System.Threading.ThreadAbortException abex)
            {
                //ignore
                SSWeb.HelperClasses.Utility.Log.Trace(abex.ToString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                SSWeb.HelperClasses.Utility.Log.Trace(abex.ToString(), "EmailReports.log");
            }
            catch (Exception ex)
            {
                SSWeb.HelperClasses.Utility.Log.Trace(ex.ToString(), "EmailReports_detailed.log", SSWeb.HelperClasses.Utility.Log.LogLevelDebugging, "Debugging", 0);
                try
                {
                    errMsg = ex.ToString();
                    if (ex.InnerException != null)
                    {
                        errMsg += "\r\n" + ex.InnerException.ToString();
                    }
                    errMsg = errMsg.Replace("<br>", "\r\n");
                    // The label is "Daily" for any frequency that is not 7 or 30.
                    string rpt = "Daily";
                    if (schReport.Frequency == 7)
                    {
                        rpt = "Weekly";
                    }
                    else if (schReport.Frequency == 30)
                    {
                        rpt = "Monthly";
                    }
                    SSWeb.HelperClasses.Utility.Log.Trace(string.Format("     - Site:{0} User:{1} ReportID:{2} Freq:{4} SendingTo:{3} EXCEPTION\r\n=========================\r\n" + errMsg + "\r\n=========================", user.SiteID, user.UserName, schReport.ReportID, schReport.ToAddress, rpt), "EmailReports.log");
                    if (settings.EmailReportsSendErrorEmails)
                    {
                        SSWeb.HelperClasses.Utility.GEN_Functions.SendErrorEmail("Email Report Error - " + site.ID, errMsg, site.ID + " - " + user.UserName + " - " + schReport.ReportID);
                    }
                }
                catch (Exception iee)
                {
                    // If building the error report itself throws, both exceptions are logged.
                    SSWeb.HelperClasses.Utility.Log.Trace(ex.ToString(), "EmailReports.log");
                    SSWeb.HelperClasses.Utility.Log.Trace(iee.ToString(), "EmailReports.log");
                }
            }
            return modified;
        }

        private bool DifferentMonth(DateTime dtNow, DateTime dt2)
        {
            // Compares both month and year, so the same month in two different years still counts
            // as different.
            return (dtNow.Month != dt2.Month || dtNow.Year != dt2.Year); ;
        }

        /// <summary>
        /// Returns true when dt2 falls before the Monday of dtNow's week. For example, with dtNow
        /// on a Wednesday that Monday is two days back. A dt2 on the Sunday before gives 1 day, so
        /// true; a dt2 on that Monday gives 0, so false.
        /// </summary>
        private bool DifferentWeek(DateTime dtNow, DateTime dt2)
        {
            DateTime mondayThisWeek;

            if (dtNow.Date == dt2.Date)
            {
                return false;
            }

            mondayThisWeek = dtNow.Date;
            while (mondayThisWeek.DayOfWeek != DayOfWeek.Monday)
            {
                mondayThisWeek = mondayThisWeek.AddDays(-1.0);
            }
            return mondayThisWeek.Date.Subtract(dt2.Date).TotalDays >= 1.0;
        }

        public void SendDaily(ConfigScheduledReport schReport, ConfigUser user, ConfigSite site, DateTime dtNowSite)
        {
            // The start and end are both yesterday's date at midnight, which covers a single day.
            SendRpt(schReport, user, site, dtNowSite.Date.AddDays(-1.0), dtNowSite.AddDays(-1.0).Date, "Daily");
        }

        public void SendWeekly(ConfigScheduledReport schReport, ConfigUser user, ConfigSite site, DateTime dtNowSite)
        {
            // The range runs from 7 days before today through yesterday. Run on a Monday, it
            // covers the previous Monday through Sunday.
            SendRpt(schReport, user, site, dtNowSite.Date.AddDays(-7.0), dtNowSite.AddDays(-1.0).Date, "Weekly");
        }

        public void SendMonthly(ConfigScheduledReport schReport, ConfigUser user, ConfigSite site, DateTime dtNowSite)
        {
            // The range runs from the same day last month through yesterday. Run on 1 March, it
            // covers 1 February through the last day of February.
            SendRpt(schReport, user, site, dtNowSite.Date.AddMonths(-1), dtNowSite.AddDays(-1.0).Date, "Monthly");
        }

        /// <summary>
        /// Works out the report's display name, fills an EmailReportSender with recipients,
        /// subject, date range and report values, and sends it as the schedule's user. A custom
        /// schedule whose report no longer exists is queued in ReportsToRemove and nothing is sent.
        /// </summary>
        private void SendRpt(ConfigScheduledReport schReport, ConfigUser user, ConfigSite site, DateTime dtStart, DateTime dtEnd, string SubjectTag)
        {
            EmailReportSender emailer;
            string rptName = "";

            if (String.Compare(schReport.ReportType, "Custom", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                bool found = false;
                foreach (CustomReport cr in user.CustomReports)
                {
                    // The guid comparison ignores case. If several custom reports share the guid,
                    // the last one's name is used.
                    if (String.Compare(cr.guid, schReport.ReportID, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        found = true;
                        rptName = cr.name;
                    }
                }
                if (!found)
                {
                    // The schedule is queued here and removed by checkReportsUser once its loop
                    // ends.
                    ReportsToRemove.Add(schReport);
                    return;
                }
            }
            else
            {
                rptName = EvbeDex.Common.ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent("@ReportItem_" + schReport.ReportID);
            }

            emailer = new EmailReportSender(thisPage);
            emailer.ToAddress = schReport.ToAddress;
            emailer.CCAddress = schReport.CCAddress;
            string siteName = site.Name;
            if (siteName.Length > 30)
            {
                // Long site names are cut so the subject part is at most 30 characters: 27
                // characters plus "...".
                siteName = siteName.Substring(0, 27) + "...";
            }
            if (schReport.SubjectOverride != "")
            {
                emailer.Subject = schReport.SubjectOverride;
            }
            else
            {
                // Without an override, the subject looks like "SiteName - [Weekly] ReportName".
                emailer.Subject = siteName + " - [" + SubjectTag + "] " + rptName;
            }
            emailer.Message = schReport.Message;
            emailer.ReportVals = new PopupValues();
            emailer.ShowCharts = schReport.ShowCharts;
            emailer.EmailFormat = schReport.EmailFormat;
            emailer.ReportVals.ReportType = schReport.ReportType;
            emailer.ReportVals.ReportID = schReport.ReportID;
            emailer.ReportVals.StartDate = dtStart;
            emailer.ReportVals.EndDate = dtEnd;
            emailer.ReportVals.Rows = user.DefaultRowCount;
            // The user's default row count is capped at 1000 rows for emailed reports.
            if (emailer.ReportVals.Rows > 1000)
            {
                Log.Trace("Reducing max rows from " + emailer.ReportVals.Rows + " to 1000", "EmailReports_detailed.log", Log.LogLevelDebugging, "Debugging", 0);
                emailer.ReportVals.Rows = 1000;
            }
            emailer.ReportVals.Sort = "";
            emailer.ReportVals.ChartType = "";
            emailer.ReportVals.ChartValue1 = "";
            emailer.ReportVals.ChartValue2 = "";
            emailer.ReportVals.INTFile = "";
            // The sender runs under an account built from the user's stored name and password,
            // marked as authenticated for this site, so the report is rendered for that user
            // without a login.
            emailer.ActiveAccount = new Authentication();
            emailer.ActiveAccount.Authenticated = true;
            emailer.ActiveAccount.SiteID = site.ID;
            emailer.ActiveAccount.SiteName = site.Name;
            emailer.ActiveAccount.Username = user.UserName;
            emailer.ActiveAccount.Password = user.Password;
            emailer.Renderer.SaveToEmailReportLog = true;
            emailer.DoSend();
        }
    }
}
