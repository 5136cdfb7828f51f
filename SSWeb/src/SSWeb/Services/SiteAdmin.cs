/*
 * Provides site administration as SOAP web methods: adding a site with local or FTP log sources,
 * updating and deleting sites, listing them, reading a site's status and moving a site to another
 * server. Each web method first calls ServiceFunctions.AuthenticateWithException and reports
 * failure in a result struct with a negative ResultCode. The add paths save a ConfigSite, then
 * create the owner account through addAdminUser, then save ConfigSiteSettings, and try to delete
 * what was saved if a later step fails. The add, update and set paths push changes with
 * ServiceCommunication.updateOneSite after the local save and ignore any failure of that push. A
 * move runs a source check, a destination check and a start query against the servers' IPs,
 * guarded by the CurrentAction value in the site settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using SSWeb.HelperClasses.Utility;
using SmarterStats.Config;

namespace SSWeb.Services
{
    /// <summary>
    /// The class has no fields of its own, so calls share state only through the stored
    /// configuration read and written by ConfigSite, ConfigSiteSettings, ConfigServer and
    /// ConfigUser.
    /// </summary>
    [WebService(Namespace = "http://www.stats-vendor.example/stats/SiteAdmin.asmx")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class SiteAdmin : WebService
    {
        /// <summary>
        /// Returns a status string instead of a result struct: "OK: Move initiated", a text
        /// starting "ERROR: ", or a remote check's Status text passed through unchanged. It loads
        /// the site and both servers, asks the source server how much space the site needs, asks
        /// the destination whether that space is free under the target path, marks the site as
        /// moving, and then asks the destination to start the move. MoveSite turns the string into
        /// a GenericResult.
        /// </summary>
        public string internalMoveSite(int siteID, int MoveServerID, string MoveSmarterLogPath, string MoveLogFilePath, string newLogFileExportPath, string newLogFileExportPathURL)
        {
            ConfigSite thisSite;
            // Set to null before the try so the catch can tell whether settings were ever loaded
            // before it tries to clear the move flag.
            ConfigSiteSettings thisSiteSettings = null;
            ConfigServer sourceServer, destServer;
            DataTable dt;
            // Holds the SizeRequired value from the source check; it stays 0 until that check
            // passes and is then sent unchanged to the destination check.
            long size = 0;
            try
            {
                // Each numbered step is written to MoveLog.log, so the last step number in that
                // log shows how far a failed move got.
                Log.Trace(string.Format("Moving {0} - Step 1", siteID), "MoveLog.log");
                thisSite = ConfigSite.GetOne(siteID);
                // A null from ConfigSite.GetOne is treated as an unknown site; nothing has been
                // changed yet, so an early return needs no cleanup.
                if (thisSite == null) return "ERROR: Site does not exist";
                thisSiteSettings = thisSite.GetSiteSettings();
                Log.Trace(string.Format("Moving {0} - Step 2", siteID), "MoveLog.log");
                // Only an empty CurrentAction counts as idle; any other value, such as the
                // "Moving" set further down, refuses a second action and names the one already
                // running.
                if (thisSiteSettings.CurrentAction != "") return "ERROR: Site already performing action: " + thisSiteSettings.CurrentAction;

                //figure out server information
                sourceServer = ConfigServer.GetOne(thisSite.ServerID);
                // Both servers are loaded before either is checked, so when both are missing the
                // source error is the one returned.
                destServer = ConfigServer.GetOne(MoveServerID);
                if (sourceServer == null) return "ERROR: Source server doesn't exist";
                if (destServer == null) return "ERROR: Destination server doesn't exist";

                Log.Trace(string.Format("Moving {0} - Step 3 - from {1} to {2}", siteID, sourceServer.Name, destServer.Name), "MoveLog.log");

                // source server check
                dt = ServiceCommunication.ExecuteQuery(sourceServer.IP, "select * from move_source_check(" + siteID + ")", XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                // The source query returns a table whose first row carries Status and, when Status
                // is "OK", SizeRequired. An empty table makes Rows[0] throw, and the catch turns
                // that into an "ERROR: " string.
                if (dt.Rows[0]["Status"].ToString() == "OK")
                {
                    // This is an unboxing cast: SizeRequired must come back as a 64-bit integer,
                    // or an InvalidCastException goes to the catch.
                    size = (long)dt.Rows[0]["SizeRequired"];
                }
                else
                {
                    // A non-"OK" status is returned as the remote server wrote it. Nothing has
                    // been saved at this point, so no flag needs clearing.
                    return (string)dt.Rows[0]["Status"];
                }

                Log.Trace(string.Format("Moving {0} - Step 4 - Source check ok", siteID), "MoveLog.log");

                // do destination server check
                dt = ServiceCommunication.ExecuteQuery(destServer.IP, "select * from move_destination_check('" + (MoveSmarterLogPath ?? string.Empty).Replace("'", "''") + "\\WebLogs\\" + siteID.ToString() + "', " + size.ToString() + ")", XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                // The query above sends the destination the target folder and the size. Single
                // quotes in the path are doubled to fit inside the SQL string literal, and a null
                // path becomes empty. For example, path D:\Data, site 42 and size 1000 give
                // move_destination_check('D:\Data\WebLogs\42', 1000).
                if (dt.Rows[0]["Status"].ToString() != "OK")
                {
                    // A refusal from the destination also returns before anything is saved.
                    return (string)dt.Rows[0]["Status"];
                }

                Log.Trace(string.Format("Moving {0} - Step 5 - Dest check ok", siteID), "MoveLog.log");

                // we are ready, so start the move using a flag in configSite
                thisSiteSettings.CurrentAction = "Moving";
                // CurrentAction and the move target fields are all written before the single Save
                // below, so they reach storage together.
                thisSiteSettings.MoveServerID = MoveServerID;
                thisSiteSettings.MoveSmarterLogPath = MoveSmarterLogPath;
                thisSiteSettings.MoveLogFilePath = MoveLogFilePath;
                thisSiteSettings.MoveDestIP = destServer.IP;
                // The export path and its URL are replaced here, before the destination has agreed
                // to start; a refusal below resets only CurrentAction and leaves these new values
                // saved.
                thisSiteSettings.LogFileExportPath = newLogFileExportPath;
                thisSiteSettings.LogFileExportPathURL = newLogFileExportPathURL;
                // From the assignment of "Moving" onward, the catch clears the flag on any
                // exception, even when this Save is the call that throws, because the flag is
                // already set in memory.
                thisSiteSettings.Save();

                Log.Trace(string.Format("Moving {0} - Step 6", siteID), "MoveLog.log");

                // The destination is told the source server's address, where it fetches the site
                // from. It is quoted the same way as the path in the destination check.
                dt = ServiceCommunication.ExecuteQuery(destServer.IP, string.Format("select * from move_begin_moving({0}, '{1}')", siteID, (sourceServer.IP ?? string.Empty).Replace("'", "''")), XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                // The start request is the only remote step after the flag is saved. A refusal
                // clears the flag so the site can be moved again, and the remote status is
                // returned as is.
                if (dt.Rows[0]["Status"].ToString() != "OK")
                {
                    // The move did not start, so the site is idle again.
                    thisSiteSettings.CurrentAction = "";
                    thisSiteSettings.Save();
                    return (string)dt.Rows[0]["Status"];
                }

                Log.Trace(string.Format("Moving {0} - Step 7 - Move Started", siteID), "MoveLog.log");

                // Pushes the changed settings to the site's server. Here the call is not wrapped,
                // so an exception from it goes to the catch below.
                ServiceCommunication.updateOneSite(siteID);
                Log.Trace(string.Format("Moving {0} - Step 8 - Site updated", siteID), "MoveLog.log");
                return "OK: Move initiated";
            }
            catch (Exception ex)
            {
                // ex.ToString() writes the full exception, including the stack trace, to the move
                // log, while the caller receives only ex.Message.
                Log.Trace(string.Format("Moving {0} - Exception: {1}", siteID, ex.ToString()), "MoveLog.log");
                // A failure after the "Moving" flag was saved leaves the site idle again, so a
                // later move is not refused.
                if (thisSiteSettings != null && thisSiteSettings.CurrentAction == "Moving")
                {
                    thisSiteSettings.CurrentAction = "";
                    thisSiteSettings.Save();
                }
                // Every exception path ends in an "ERROR: " string, which MoveSite maps to
                // ResultCode -3.
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// Creates the owner account for a site that already exists in configuration. The checks
        /// run in order and the first failure sets the code: empty user name -1, empty password -2,
        /// siteID below 1 -3, no such site -4. On success the user is saved with IsSiteOwner true
        /// and security level "Admin", and ResultCode 1 is returned.
        /// </summary>
        private GenericResult addAdminUser(string firstName, string lastName, string userName, string pass, int siteID)
        {
            ConfigUser newAdmin = new ConfigUser();
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };

            // The string checks compare against "" only, so a null userName or pass passes them.
            if (userName == "")
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "Invalid Username";
                return genericResult;
            }
            if (pass == "")
            {
                genericResult.Result = false;
                genericResult.ResultCode = -2;
                genericResult.Message = "Invalid Password";
                return genericResult;
            }
            if (siteID < 1)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -3;
                genericResult.Message = "Invalid Site ID";
                return genericResult;
            }

            // The add paths call this only after saving the ConfigSite, so this lookup finds the
            // newly added site.
            var thisSite = ConfigSite.GetOne(siteID);
            if (thisSite == null)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -4;
                genericResult.Message = "Invalid Site ID";
                return genericResult;
            }

            newAdmin.FirstName = firstName;
            newAdmin.LastName = lastName;
            newAdmin.UserName = userName;
            newAdmin.SiteID = siteID;
            newAdmin.Password = pass;
            newAdmin.IsSiteOwner = true;
            newAdmin.SecurityLevel = "Admin";
            // Save is not wrapped. An exception from it propagates to the caller, where the add
            // paths catch it, delete the site and return -9.
            newAdmin.Save();

            genericResult.Result = true;
            genericResult.ResultCode = 1;
            genericResult.Message = string.Empty;
            return genericResult;
        }

        /// <summary>
        /// Switches an existing site to fetching its logs over FTP with the given server,
        /// credentials, interval, directory and proxy, then pushes the change to the site's server.
        /// Authentication is checked first (-403), then the proxy type (-1), then the site ID (-1).
        /// Any exception while saving returns -3 with the exception message.
        /// </summary>
        public GenericResult SetFTPLogDetails(string Server, int Port, string Username, string Password, int IntervalHours, string Directory, string ProxyType, string ProxyAddress, int ProxyPort, string ProxyUserName, string ProxyPassword, string authUserName, string authPassword, int SiteID)
        {
            ConfigSiteSettings thisSite;
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            try
            {
                // An exception of any type from authentication becomes a -403 result that carries
                // its message.
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;

            }

            // The allowed proxy types, compared after ToUpper so case does not matter, are blank,
            // NONE, SOCKS4, SOCKS5, USER, SITE, PROXY, OPEN, PIPE and HTTPTUNNEL. Only the blank
            // test trims, so "socks5" passes but " SOCKS5" with a leading space is rejected.
            if (ProxyType.Trim() != "" && ProxyType.ToUpper() != "NONE" && ProxyType.ToUpper() != "SOCKS4" && ProxyType.ToUpper() != "SOCKS5" && ProxyType.ToUpper() != "USER" && ProxyType.ToUpper() != "SITE" && ProxyType.ToUpper() != "PROXY" && ProxyType.ToUpper() != "OPEN" && ProxyType.ToUpper() != "PIPE" && ProxyType.ToUpper() != "HTTPTUNNEL")
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "The Proxy type you have chosen is not supported at this time.";
                return genericResult;
            }

            try
            {
                if (SiteID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -1;
                    genericResult.Message = "Invalid Site ID.";
                    return genericResult;
                }

                // If GetOne returns null for this ID, the next line throws and the catch reports
                // -3.
                thisSite = ConfigSiteSettings.GetOne(SiteID);
                // Enabled is set to true together with every FTP field, so any field the caller
                // leaves empty is stored empty rather than keeping its old value.
                thisSite.FtpSettings.Enabled = true;
                thisSite.FtpSettings.Server = Server;
                thisSite.FtpSettings.Port = Port;
                thisSite.FtpSettings.Username = Username;
                thisSite.FtpSettings.Password = Password;
                thisSite.FtpSettings.Interval = IntervalHours;
                thisSite.FtpSettings.Directory = Directory;
                thisSite.FtpSettings.ProxyType = ProxyType;
                thisSite.FtpSettings.ProxyAddress = ProxyAddress;
                thisSite.FtpSettings.ProxyPort = ProxyPort;
                thisSite.FtpSettings.ProxyUsername = ProxyUserName;
                thisSite.FtpSettings.ProxyPassword = ProxyPassword;
                // The settings are saved before the push, so the stored change stands even if
                // updateOneSite fails.
                thisSite.Save();

                // A failed push is ignored and the method still reports success.
                try
                {
                    ServiceCommunication.updateOneSite(thisSite.SiteID);
                }
                catch
                {
                }

                genericResult.Result = true;
                genericResult.ResultCode = 1;
                genericResult.Message = string.Empty;
                return genericResult;
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -3;
                genericResult.Message = "An error occurred while saving the ftp settings. " + ex.Message;
                return genericResult;
            }
        }

        /// <summary>
        /// Switches a site back to reading logs from a local directory. FTP is disabled and every
        /// FTP field is reset to the same defaults the add path uses (port 21, user Anonymous,
        /// interval 24, the rest empty or 0), and then LogFilePath and LogMaxDays are set. The
        /// codes are -403 for authentication, -1 for a site ID below 1, -2 for an empty directory
        /// and -3 for a save error.
        /// </summary>
        public GenericResult SetLocalLogDetails(string authUserName, string authPassword, int SiteID, string LogDirectory, int DaysToKeepLogFiles)
        {
            ConfigSiteSettings thisSite;
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;

            }

            try
            {
                if (SiteID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -1;
                    genericResult.Message = "Invalid Site ID.";
                    return genericResult;
                }

                // Only exactly "" is refused; a whitespace-only or null directory gets past this
                // check.
                if (LogDirectory == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -2;
                    genericResult.Message = "Invalid Log File Directory.";
                    return genericResult;
                }

                thisSite = ConfigSiteSettings.GetOne(SiteID);
                thisSite.FtpSettings.Enabled = false;
                thisSite.FtpSettings.Server = string.Empty;
                thisSite.FtpSettings.Port = 21;
                thisSite.FtpSettings.Username = "Anonymous";
                thisSite.FtpSettings.Password = string.Empty;
                thisSite.FtpSettings.Interval = 24;
                thisSite.FtpSettings.Directory = string.Empty;
                thisSite.FtpSettings.ProxyType = string.Empty;
                thisSite.FtpSettings.ProxyAddress = string.Empty;
                thisSite.FtpSettings.ProxyPort = 0;
                thisSite.FtpSettings.ProxyUsername = string.Empty;
                thisSite.FtpSettings.ProxyPassword = string.Empty;
                thisSite.LogFilePath = LogDirectory;
                // DaysToKeepLogFiles is stored as given; the -1-to-default replacement used by the
                // add and update paths does not happen here.
                thisSite.LogMaxDays = DaysToKeepLogFiles;
                thisSite.Save();

                try
                {
                    // As in the FTP setter, a push failure is ignored after the save has
                    // succeeded.
                    ServiceCommunication.updateOneSite(thisSite.SiteID);
                }
                catch
                {
                }

                genericResult.Result = true;
                genericResult.ResultCode = 1;
                genericResult.Message = string.Empty;
                return genericResult;
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -3;
                genericResult.Message = "An error occurred while saving the ftp settings. " + ex.Message;
                return genericResult;
            }
        }


        /// <summary>
        /// Takes an older time zone ID, which TimeZoneList converts to the time zone index before
        /// the shared add path runs.
        /// </summary>
        [WebMethod(Description = "Adds a site to the MRS.")]
        public GenericResult AddSite(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneID)
        {
            int newTimeZoneId = TimeZoneList.ConvertOldTimeZoneIDToNewID(TimeZoneID); 
            return AddSiteWithTimeZoneIndex(authUserName,authPassword,soUserName,soPassword,soFirstName,soLastName,ServerID,SiteID,DomainName,LogDirectory,LogFormat,LogWildcard,LogDaysBeforeDelete,SmarterLogDirectory,SmarterLogMonthsBeforeDelete,ExportPath,ExportPathURL,newTimeZoneId);
        }

        /// <summary>
        /// Same as AddSite except that TimeZoneIndex is passed through without conversion.
        /// </summary>
        [WebMethod(Description = "Adds a site to the MRS.")]
        public GenericResult AddSite2(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneIndex)
        {
            return AddSiteWithTimeZoneIndex(authUserName, authPassword, soUserName, soPassword, soFirstName, soLastName, ServerID, SiteID, DomainName, LogDirectory, LogFormat, LogWildcard, LogDaysBeforeDelete, SmarterLogDirectory, SmarterLogMonthsBeforeDelete, ExportPath, ExportPathURL, TimeZoneIndex);
        }

        /// <summary>
        /// The shared add path. After authentication, site ID allocation and the site limit check,
        /// it validates the input, saves a ConfigSite, creates the owner through addAdminUser, and
        /// then builds and saves new ConfigSiteSettings with FTP disabled. If the owner or settings
        /// step fails, it deletes what it saved. The codes are -403 for authentication, -409 for
        /// the site limit, -1 to -7 for the input checks, -8 and -9 for owner failures, -10 for a
        /// bad format, -2 for a settings error and -1 for any other exception.
        /// </summary>
        private GenericResult AddSiteWithTimeZoneIndex(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneIndex)
        {
            ConfigSite newSite = new ConfigSite();
            ConfigSiteSettings newSiteSettings;
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            // Holds addAdminUser's result so that its message can be passed on as the -8 message.
            GenericResult genericResultAddAdmin = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch(Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;
                
            }

            // Both 0 and -1 request a free ID from AppConfigFile. Any other value below 1, such as
            // -2, is kept and refused later with -1.
            if (SiteID == 0 || SiteID == -1)
            {
                SiteID = AppConfigFile.GetFreeSiteID();
            }

            // A SiteLicenses value of -1 means no limit. Otherwise the number of configured sites
            // must be below it: with 5 licences and 5 sites the add is refused with -409, and with
            // 4 sites it goes on. The check runs before input validation, so a refused request is
            // never validated.
            if (ConfigSite.GetAll().Length >= Licensing.ProductLicense.SiteLicenses && Licensing.ProductLicense.SiteLicenses!=-1)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -409;
                genericResult.Message = string.Format("You have reached the maximum number of sites that your license allows.  Please contact Example Software to learn how to increase the number of sites you can run concurrently.");
                return genericResult;
            }

            try
            {
                // The checks stop at the first failure: -1 for a site ID below 1, -2 for an empty
                // name, -3 for a server ID below 1, -4 for an empty owner name, -5 for an empty
                // owner password, -6 for an unknown server and -7 for an ID already in use.
                if (SiteID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -1;
                    genericResult.Message = "Invalid site ID";
                    return genericResult;
                } 

                if (DomainName == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -2;
                    genericResult.Message = "Invalid Site Name";
                    return genericResult;
                }

                if (ServerID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -3;
                    genericResult.Message = "Invalid Server ID";
                    return genericResult;
                }

                if (soUserName == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -4;
                    genericResult.Message = "Invalid Username";
                    return genericResult;
                }

                if (soPassword == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -5;
                    genericResult.Message = "Invalid Password";
                    return genericResult;
                    
                }

                if (ConfigServer.GetOne(ServerID) == null)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -6;
                    genericResult.Message = "Server Does not Exist";
                    return genericResult;
                }

                // Nothing has been saved before this point, so every refusal up to here returns
                // without cleanup.
                if (ConfigSite.GetOne(SiteID) != null)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -7;
                    genericResult.Message = "Site already exists";
                    return genericResult;
                }

                
                // A value of -1 means use the default from AppConfigFile.Settings. Any other
                // value, including 0 or other negatives, is stored as given.
                if (LogDaysBeforeDelete == -1) LogDaysBeforeDelete = AppConfigFile.Settings.DefaultLogFileDays;
                if (SmarterLogMonthsBeforeDelete == -1) SmarterLogMonthsBeforeDelete = AppConfigFile.Settings.DefaultSmarterLogFileMonths;

                
                newSite.ServerID = ServerID;
                newSite.ID = SiteID;
                newSite.Name = DomainName;
                // From this save on, every failure path tries to delete the new site, so that the
                // ID is not left taken by a half-built site.
                newSite.Save();

                // add the site admin, if it fails try to delete the site
                try
                {
                    // A false Result from addAdminUser first removes the owner account in case it
                    // was partly written, then the site, and returns -8 with addAdminUser's own
                    // message.
                    genericResultAddAdmin = addAdminUser(soFirstName, soLastName, soUserName, soPassword, SiteID);
                    if (!genericResultAddAdmin.Result)
                    {
                        // delete the site account
                        try
                        {
                            ConfigUser.Delete(SiteID, soUserName);
                        }
                        catch
                        {
                        }

                        // delete the site
                        try
                        {
                            // Cleanup sends a delete against config_sites_no_delete to the site's
                            // server, which is the same table DeleteSite targets when DeleteFiles
                            // is false, and then removes the local record. Each cleanup step has
                            // its own empty catch, so one failing step neither stops the next nor
                            // replaces the result being returned.
                            string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                            ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                            ConfigSite.Delete(SiteID);
                        }
                        catch
                        {
                        }

                        genericResult.Result = false;
                        genericResult.ResultCode = -8;
                        genericResult.Message = genericResultAddAdmin.Message;
                        return genericResult;
                    }
                }
                catch (Exception ex)
                {
                    // delete the site
                    try
                    {
                        // This path is reached when addAdminUser throws, for example from its
                        // Save. This branch deletes only the site, not the owner account, and
                        // returns -9.
                        string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                        ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                        ConfigSite.Delete(SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = false;
                    genericResult.ResultCode = -9;
                    genericResult.Message = "An error occurred while adding the admin account. " + ex.Message;
                    return genericResult;
                }


                try
                {
                    // A new settings object is built rather than loaded, and its ServerID and
                    // SiteID are copied from the ConfigSite saved above.
                    newSiteSettings = new ConfigSiteSettings();
                    newSiteSettings.ServerID = newSite.ServerID;
                    newSiteSettings.SiteID = newSite.ID;

                    // pick the right log file format
                    switch (LogFormat.Trim().ToLowerInvariant())
                    {
                        // LogFormat is trimmed and lower-cased before matching, so " W3CEX " maps
                        // to "W3Cex". A null LogFormat throws, and the settings catch below cleans
                        // up and returns -2.
                        case "apacheclf":
                            newSiteSettings.LogFileFormat = "ApacheCLF";
                            break;
                        case "apachencsaex":
                            newSiteSettings.LogFileFormat = "ApacheNCSAEx";
                            break;
                        case "iplanetclf":
                            newSiteSettings.LogFileFormat = "IPlanetCLF";
                            break;
                        case "clf":
                            newSiteSettings.LogFileFormat = "CLF";
                            break;
                        case "w3cex":
                            newSiteSettings.LogFileFormat = "W3Cex";
                            break;
                        case "ncsa":
                            newSiteSettings.LogFileFormat = "NCSA";
                            break;
                        case "iis":
                            newSiteSettings.LogFileFormat = "IIS";
                            break;
                    }

                    // validate the format
                    if (newSiteSettings.LogFileFormat != "W3Cex" && newSiteSettings.LogFileFormat != "NCSA" && newSiteSettings.LogFileFormat != "IIS" && newSiteSettings.LogFileFormat != "CLF" && newSiteSettings.LogFileFormat != "ApacheCLF" && newSiteSettings.LogFileFormat != "ApacheNCSAEx" && newSiteSettings.LogFileFormat != "IPlanetCLF")
                    {
                        // The test above accepts only the seven canonical names the switch
                        // produces. If no case matched, LogFileFormat keeps the new object's
                        // initial value. Any value other than those names leads to deletion of the
                        // owner and the site and a -10 result.
                        try
                        {
                            ConfigUser.Delete(SiteID, soUserName);
                        }
                        catch
                        {
                        }

                        // delete the site
                        try
                        {
                            string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                            ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                            ConfigSite.Delete(SiteID);
                        }
                        catch
                        {
                        }


                        genericResult.Result = false;
                        genericResult.ResultCode = -10;
                        genericResult.Message = "Invalid log file format.";
                        return genericResult;
                    }

                    // Paths, retention values and the time zone index are stored as received,
                    // after the -1 replacements made earlier.
                    newSiteSettings.DomainName = DomainName;
                    newSiteSettings.LogFilePath = LogDirectory;
                    newSiteSettings.LogFileWildcard = LogWildcard;
                    newSiteSettings.LogMaxDays = LogDaysBeforeDelete;
                    newSiteSettings.SmarterLogPath = SmarterLogDirectory;
                    newSiteSettings.SmarterLogMaxMonths = SmarterLogMonthsBeforeDelete;
                    newSiteSettings.LogFileExportPath = ExportPath;
                    newSiteSettings.LogFileExportPathURL = ExportPathURL;
                    newSiteSettings.TimeZoneIndex = TimeZoneIndex;
                    // FTP starts disabled, with the same values SetLocalLogDetails writes: port
                    // 21, user Anonymous, interval 24, and every other field empty or 0.
                    newSiteSettings.FtpSettings.Enabled = false;
                    newSiteSettings.FtpSettings.Server = string.Empty;
                    newSiteSettings.FtpSettings.Port = 21;
                    newSiteSettings.FtpSettings.Username = "Anonymous";
                    newSiteSettings.FtpSettings.Password = string.Empty;
                    newSiteSettings.FtpSettings.Interval = 24;
                    newSiteSettings.FtpSettings.Directory = string.Empty;
                    newSiteSettings.FtpSettings.ProxyType = string.Empty;
                    newSiteSettings.FtpSettings.ProxyAddress = string.Empty;
                    newSiteSettings.FtpSettings.ProxyPort = 0;
                    newSiteSettings.FtpSettings.ProxyUsername = string.Empty;
                    newSiteSettings.FtpSettings.ProxyPassword = string.Empty;
                    // The site is complete only after this save. An exception here or earlier in
                    // this block runs the owner and site cleanup in the catch below.
                    newSiteSettings.Save();

                    // The new site is announced to its server. If that fails, the site still
                    // exists in configuration and success is returned.
                    try
                    {
                        ServiceCommunication.updateOneSite(newSiteSettings.SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = true;
                    genericResult.ResultCode = 1;
                    // The message names the stored ID, for example "Saved Site 42". This is how a
                    // caller that passed 0 or -1 learns the allocated ID.
                    genericResult.Message = string.Format("Saved Site {0}", newSiteSettings.SiteID);
                    return genericResult;
                }
                catch(Exception ex)
                {
                    // delete the site account
                    try
                    {
                        // Cleanup after a settings failure removes the owner account first, then
                        // the site, in the same order as the other failure paths.
                        ConfigUser.Delete(SiteID, soUserName);
                    }
                    catch
                    {
                    }

                    // delete the site
                    try
                    {
                        string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                        ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                        ConfigSite.Delete(SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = false;
                    genericResult.ResultCode = -2;
                    // This message uses ex.ToString(), which includes the stack trace, where most
                    // other branches use ex.Message.
                    genericResult.Message = "An error occurred while saving the site settings. " + ex.ToString();
                    return genericResult;
                }

            }
            catch (Exception ex)
            {
                // This catch handles exceptions not caught by the inner blocks, such as those from
                // the checks or from the first ConfigSite save; no cleanup runs here.
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "An error occurred while saving the site.  " + ex.Message;
                return genericResult;
            }
        }

        /// <summary>
        /// Converts the older time zone ID with TimeZoneList, as AddSite does, and then runs the
        /// FTP add path.
        /// </summary>
        [WebMethod(Description = "Adds a site with ftp logs to the MRS.")]
        public GenericResult AddSiteWithFTP(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID, string DomainName, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneID, 
            string Directory, string ProxyType, string ProxyAddress, int ProxyPort, string ProxyUserName, string ProxyPassword, string Server, int Port, string Username, string Password, 
            int IntervalHours)
        {
            int newTimeZoneId = TimeZoneList.ConvertOldTimeZoneIDToNewID(TimeZoneID);
            return AddSiteWithFtpWithTimeZoneIndex(authUserName,authPassword,soUserName,soPassword,soFirstName,soLastName,ServerID,SiteID,DomainName,LogFormat,LogWildcard,LogDaysBeforeDelete,
                SmarterLogDirectory,SmarterLogMonthsBeforeDelete,ExportPath,ExportPathURL,newTimeZoneId,Directory,ProxyType,ProxyAddress,ProxyPort,ProxyUserName,ProxyPassword,Server,Port,
                Username,Password,IntervalHours);
        }

        /// <summary>
        /// Same as AddSiteWithFTP except that TimeZoneIndex is passed through without conversion.
        /// </summary>
        [WebMethod(Description = "Adds a site with ftp logs to the MRS.")]
        public GenericResult AddSiteWithFTP2(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID, 
            string DomainName, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, 
            string ExportPathURL, int TimeZoneIndex, string Directory, string ProxyType, string ProxyAddress, int ProxyPort, string ProxyUserName, string ProxyPassword, 
            string Server, int Port, string Username, string Password, int IntervalHours)
        {
            return AddSiteWithFtpWithTimeZoneIndex(authUserName, authPassword, soUserName, soPassword, soFirstName, soLastName, ServerID, SiteID, DomainName, LogFormat, LogWildcard,
                LogDaysBeforeDelete, SmarterLogDirectory, SmarterLogMonthsBeforeDelete, ExportPath, ExportPathURL, TimeZoneIndex, Directory, ProxyType, ProxyAddress, ProxyPort, ProxyUserName, 
                ProxyPassword, Server, Port, Username, Password, IntervalHours);
        }

        /// <summary>
        /// Follows the same order of checks, result codes and cleanup as AddSiteWithTimeZoneIndex.
        /// The differences are that the settings take the caller's FTP fields, FTP is enabled, the
        /// local log path is cleared, and success returns an empty message rather than the site ID.
        /// </summary>
        private GenericResult AddSiteWithFtpWithTimeZoneIndex(string authUserName, string authPassword, string soUserName, string soPassword, string soFirstName, string soLastName, int ServerID, int SiteID,
            string DomainName, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath,
            string ExportPathURL, int TimeZoneIndex, string Directory, string ProxyType, string ProxyAddress, int ProxyPort, string ProxyUserName, string ProxyPassword,
            string Server, int Port, string Username, string Password, int IntervalHours)
        {
            ConfigSite newSite = new ConfigSite();
            ConfigSiteSettings SiteSettings;
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            GenericResult genericResultAddAdmin = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;

            }

            // As in the other add path, 0 and -1 both request a free ID.
            if (SiteID == 0 || SiteID == -1)
            {
                SiteID = AppConfigFile.GetFreeSiteID();
            }

            // Same limit rule as the other add path, with -1 meaning no limit.
            if (ConfigSite.GetAll().Length >= Licensing.ProductLicense.SiteLicenses && Licensing.ProductLicense.SiteLicenses != -1)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -409;
                genericResult.Message = string.Format("You have reached the maximum number of sites that your license allows.  Please contact Example Software to learn how to increase the number of sites you can run concurrently.");
                return genericResult;
            }

            try
            {
                // The same input checks with the same codes, -1 to -7, stopping at the first
                // failure.
                if (SiteID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -1;
                    genericResult.Message = "Invalid site ID";
                    return genericResult;
                }

                if (DomainName == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -2;
                    genericResult.Message = "Invalid Site Name";
                    return genericResult;
                }

                if (ServerID < 1)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -3;
                    genericResult.Message = "Invalid Server ID";
                    return genericResult;
                }

                if (soUserName == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -4;
                    genericResult.Message = "Invalid Username";
                    return genericResult;
                }

                if (soPassword == "")
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -5;
                    genericResult.Message = "Invalid Password";
                    return genericResult;
                    
                }

                if (ConfigServer.GetOne(ServerID) == null)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -6;
                    genericResult.Message = "Server Does not Exist";
                    return genericResult;
                }

                if (ConfigSite.GetOne(SiteID) != null)
                {
                    genericResult.Result = false;
                    genericResult.ResultCode = -7;
                    genericResult.Message = "Site already exists";
                    return genericResult;
                }


                // -1 again stands for the configured default.
                if (LogDaysBeforeDelete == -1) LogDaysBeforeDelete = AppConfigFile.Settings.DefaultLogFileDays;
                if (SmarterLogMonthsBeforeDelete == -1) SmarterLogMonthsBeforeDelete = AppConfigFile.Settings.DefaultSmarterLogFileMonths;

                
                newSite.ServerID = ServerID;
                newSite.ID = SiteID;
                newSite.Name = DomainName;
                // From this save on, failures try to remove the site again.
                newSite.Save();

                // add the site admin, if it fails try to delete the site
                try
                {
                    // A false Result removes the owner and the site and returns -8 with
                    // addAdminUser's message.
                    genericResultAddAdmin = addAdminUser(soFirstName, soLastName, soUserName, soPassword, SiteID);
                    if (!genericResultAddAdmin.Result)
                    {
                        // delete the site account
                        try
                        {
                            ConfigUser.Delete(SiteID, soUserName);
                        }
                        catch
                        {
                        }

                        // delete the site
                        try
                        {
                            string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                            ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                            ConfigSite.Delete(SiteID);
                        }
                        catch
                        {
                        }

                        genericResult.Result = false;
                        genericResult.ResultCode = -8;
                        genericResult.Message = genericResultAddAdmin.Message;
                        return genericResult;
                    }
                }
                catch (Exception ex)
                {
                    // delete the site
                    try
                    {
                        // As in the other add path, this branch deletes only the site and returns
                        // -9.
                        string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                        ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                        ConfigSite.Delete(SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = false;
                    genericResult.ResultCode = -9;
                    genericResult.Message = "An error occurred while adding the admin account. " + ex.Message;
                    return genericResult;
                }


                try
                {
                    // Unlike the other add path, existing settings for the new site ID are loaded
                    // first, and a new object is used only when GetSiteSettings returns null. If
                    // no format case matches below, the loaded object's LogFileFormat is the value
                    // that gets validated.
                    SiteSettings = newSite.GetSiteSettings();
                    if (SiteSettings == null) SiteSettings = new ConfigSiteSettings();

                    SiteSettings.ServerID = newSite.ServerID;
                    SiteSettings.SiteID = newSite.ID;

                    // pick the right log file format
                    switch (LogFormat.Trim().ToLowerInvariant())
                    {
                        // The same trimmed, lower-cased mapping to the seven canonical format
                        // names as in the other add path.
                        case "apacheclf":
                            SiteSettings.LogFileFormat = "ApacheCLF";
                            break;
                        case "apachencsaex":
                            SiteSettings.LogFileFormat = "ApacheNCSAEx";
                            break;
                        case "iplanetclf":
                            SiteSettings.LogFileFormat = "IPlanetCLF";
                            break;
                        case "clf":
                            SiteSettings.LogFileFormat = "CLF";
                            break;
                        case "w3cex":
                            SiteSettings.LogFileFormat = "W3Cex";
                            break;
                        case "ncsa":
                            SiteSettings.LogFileFormat = "NCSA";
                            break;
                        case "iis":
                            SiteSettings.LogFileFormat = "IIS";
                            break;
                    }

                    // validate the format
                    if (SiteSettings.LogFileFormat != "W3Cex" && SiteSettings.LogFileFormat != "NCSA" && SiteSettings.LogFileFormat != "IIS" && SiteSettings.LogFileFormat != "CLF" && SiteSettings.LogFileFormat != "ApacheCLF" && SiteSettings.LogFileFormat != "ApacheNCSAEx" && SiteSettings.LogFileFormat != "IPlanetCLF")
                    {
                        // An invalid format removes the owner and the site, then returns -10.
                        try
                        {
                            ConfigUser.Delete(SiteID, soUserName);
                        }
                        catch
                        {
                        }

                        // delete the site
                        try
                        {
                            string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                            ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                            ConfigSite.Delete(SiteID);
                        }
                        catch
                        {
                        }


                        genericResult.Result = false;
                        genericResult.ResultCode = -10;
                        genericResult.Message = "Invalid log file format.";
                        return genericResult;
                    }

                    SiteSettings.DomainName = DomainName;
                    // With FTP as the log source, the local log path is set to empty and
                    // LogMaxDays to 0.
                    SiteSettings.LogFilePath = string.Empty;
                    SiteSettings.LogFileWildcard = LogWildcard;
                    SiteSettings.LogMaxDays = 0;
                    SiteSettings.SmarterLogPath = SmarterLogDirectory;
                    SiteSettings.SmarterLogMaxMonths = SmarterLogMonthsBeforeDelete;
                    SiteSettings.LogFileExportPath = ExportPath;
                    SiteSettings.LogFileExportPathURL = ExportPathURL;
                    SiteSettings.TimeZoneIndex = TimeZoneIndex;
                    // FTP is enabled, and every FTP field is taken directly from the parameters.
                    SiteSettings.FtpSettings.Enabled = true;
                    SiteSettings.FtpSettings.Server = Server;
                    SiteSettings.FtpSettings.Port = Port;
                    SiteSettings.FtpSettings.Username = Username;
                    SiteSettings.FtpSettings.Password = Password;
                    SiteSettings.FtpSettings.Interval = IntervalHours;
                    SiteSettings.FtpSettings.Directory = Directory;
                    SiteSettings.FtpSettings.ProxyType = ProxyType;
                    SiteSettings.FtpSettings.ProxyAddress = ProxyAddress;
                    SiteSettings.FtpSettings.ProxyPort = ProxyPort;
                    SiteSettings.FtpSettings.ProxyUsername = ProxyUserName;
                    SiteSettings.FtpSettings.ProxyPassword = ProxyPassword;
                    // An exception from this save runs the owner and site cleanup below and
                    // returns -2.
                    SiteSettings.Save();

                    try
                    {
                        // A push failure is ignored, as in the other add path.
                        ServiceCommunication.updateOneSite(SiteSettings.SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = true;
                    genericResult.ResultCode = 1;
                    genericResult.Message = string.Empty;
                    // Success returns an empty message, so a caller that passed 0 or -1 does not
                    // learn the allocated ID from this result.
                    return genericResult;
                }
                catch (Exception ex)
                {
                    // delete the site account
                    try
                    {
                        ConfigUser.Delete(SiteID, soUserName);
                    }
                    catch
                    {
                    }

                    // delete the site
                    try
                    {
                        string sql = string.Format("delete from config_sites_no_delete where siteID='{0}'", SiteID);
                        ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                        ConfigSite.Delete(SiteID);
                    }
                    catch
                    {
                    }

                    genericResult.Result = false;
                    genericResult.ResultCode = -2;
                    // The message carries the full exception text, including the stack trace.
                    genericResult.Message = "An error occurred while saving the site settings. " + ex.ToString();
                    return genericResult;
                }

            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                // Exceptions outside the inner blocks return -1, with no cleanup.
                genericResult.Message = "An error occurred while saving the site.  " + ex.Message;
                return genericResult;
            }
        }

        /// <summary>
        /// Passes the time zone index through without conversion.
        /// </summary>
        [WebMethod(Description = "Updates a site that exists in the MRS.")]
        public GenericResult UpdateSite2(string authUserName, string authPassword, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneIndex)
        {
            return UpdateSiteWithTimeZoneIndex(authUserName, authPassword, SiteID, DomainName, LogDirectory, LogFormat, LogWildcard, LogDaysBeforeDelete, SmarterLogDirectory, SmarterLogMonthsBeforeDelete, ExportPath, ExportPathURL, TimeZoneIndex);
        }


        /// <summary>
        /// Converts the older time zone ID with TimeZoneList before the shared update path runs.
        /// </summary>
        [WebMethod(Description = "Updates a site that exists in the MRS.")]
        public GenericResult UpdateSite(string authUserName, string authPassword, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneID)
        {
            int newTimeZoneId = TimeZoneList.ConvertOldTimeZoneIDToNewID(TimeZoneID);
            return UpdateSiteWithTimeZoneIndex(authUserName, authPassword, SiteID, DomainName, LogDirectory, LogFormat, LogWildcard, LogDaysBeforeDelete, SmarterLogDirectory, SmarterLogMonthsBeforeDelete, ExportPath, ExportPathURL, newTimeZoneId);
        }

        /// <summary>
        /// Renames the ConfigSite and overwrites its settings' log path, format, wildcard,
        /// retention, export and time zone fields. FTP settings, server and CurrentAction are left
        /// unchanged. It returns -403 for authentication and -1 for every other failure, which can
        /// be told apart only by Message.
        /// </summary>
        private GenericResult UpdateSiteWithTimeZoneIndex(string authUserName, string authPassword, int SiteID, string DomainName, string LogDirectory, string LogFormat, string LogWildcard, int LogDaysBeforeDelete, string SmarterLogDirectory, int SmarterLogMonthsBeforeDelete, string ExportPath, string ExportPathURL, int TimeZoneIndex)
        {
            ConfigSiteSettings thisSite;
            ConfigSite replicatingSite;
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;
                
            }

            if (SiteID < 1)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "Invalid Site ID.";
                return genericResult;
            }

            // Only exactly "" is refused.
            if (DomainName == "")
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "Invalid Site Name.";
                return genericResult;
            }

            // The ConfigSite lookup is the existence check; a missing site returns before anything
            // is changed.
            replicatingSite = ConfigSite.GetOne(SiteID);
            if (replicatingSite == null)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "Site does not exist";
                return genericResult;
            }
            
            // -1 is replaced with the configured default, as in the add paths.
            if (LogDaysBeforeDelete == -1) LogDaysBeforeDelete = AppConfigFile.Settings.DefaultLogFileDays;
            if (SmarterLogMonthsBeforeDelete == -1) SmarterLogMonthsBeforeDelete = AppConfigFile.Settings.DefaultSmarterLogFileMonths;

            // Loaded outside the try. If this comes back null, the first assignment inside the try
            // throws after the new name has already been saved, and -1 is returned with the rename
            // kept.
            thisSite = ConfigSiteSettings.GetOne(SiteID);

            try
            {
                // The name is saved on the site record first and then copied into the settings
                // DomainName, so both carry the same value once both saves succeed.
                replicatingSite.Name = DomainName;
                replicatingSite.Save();

                System.Threading.Thread.Sleep(5);

                //now we can setup the settings
                thisSite.DomainName = DomainName;
                thisSite.LogFilePath = LogDirectory;
                // LogFormat is stored as passed, without the mapping to canonical names that the
                // add paths apply.
                thisSite.LogFileFormat = LogFormat;
                thisSite.LogFileWildcard = LogWildcard;
                thisSite.LogMaxDays = LogDaysBeforeDelete;
                thisSite.SmarterLogPath = SmarterLogDirectory;
                thisSite.SmarterLogMaxMonths = SmarterLogMonthsBeforeDelete;
                thisSite.LogFileExportPath = ExportPath;
                thisSite.LogFileExportPathURL = ExportPathURL;
                thisSite.TimeZoneIndex = TimeZoneIndex;
                // The settings are saved before the push, so a failed push does not undo the
                // update.
                thisSite.Save();

                try
                {
                    // A push failure is ignored and the update still reports success.
                    ServiceCommunication.updateOneSite(thisSite.SiteID);
                }
                catch
                {
                }
                System.Threading.Thread.Sleep(5);

                genericResult.Result = true;
                genericResult.ResultCode = 1;
                genericResult.Message = string.Empty;
                return genericResult;
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "An error occurred while saving the site settings. " + ex.Message;
                return genericResult;
            }
        }

        /// <summary>
        /// Sends a delete for the site to its server and then removes the local ConfigSite.
        /// DeleteFiles picks the table: true gives config_sites and false gives
        /// config_sites_no_delete. For site 7 with DeleteFiles false, the query is delete from
        /// config_sites_no_delete where siteID='7'. There is no existence check.
        /// </summary>
        [WebMethod(Description = "Deletes a site that exists in the MRS.")]
        public GenericResult DeleteSite(string authUserName, string authPassword, int SiteID, bool DeleteFiles)
        {
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;
                
            }

            try
            {
                string sql = string.Format("delete from config_sites{0} where siteID='{1}'", DeleteFiles ? "" : "_no_delete", SiteID);
                // The remote delete runs first, so if it throws, the local record stays and -1 is
                // returned.
                ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), sql);
                ConfigSite.Delete(SiteID);

                genericResult.Result = true;
                genericResult.ResultCode = 1;
                genericResult.Message = string.Empty;
                return genericResult;

            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = "An error occurred while deleting the site. " + ex.Message;
                return genericResult;
            }
        }

        /// <summary>
        /// Finds a configured site whose Name matches SiteName by EqualsInvariant and deletes it
        /// through DeleteSite, which authenticates again. When no name matches, SiteID stays 0 and
        /// DeleteSite is called with 0.
        /// </summary>
        [WebMethod(Description = "Deletes a site that exists in the MRS by using the site name.")]
        public GenericResult DeleteSiteByName(string authUserName, string authPassword, string SiteName, bool DeleteFiles)
        {
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            int SiteID = 0;

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;
                
            }

            var sites = ConfigSite.GetAll();
            foreach (ConfigSite currSite in sites)
            {
                // break keeps the first match when several sites share a name.
                if (currSite.Name.EqualsInvariant(SiteName))
                {
                    SiteID = currSite.ID;
                    break;
                }
            }

            return DeleteSite(authUserName, authPassword, SiteID, DeleteFiles);
        }

        /// <summary>
        /// Common reply for the write methods: Result is the success flag, ResultCode is 1 on
        /// success and negative on failure, and Message carries the error text or, for the non-FTP
        /// add path, the saved site ID.
        /// </summary>
        public struct GenericResult
        {
            public bool Result;
            /// <summary>
            /// -403 marks failed authentication and -409 the site limit; the other negative values
            /// depend on the method that returned them.
            /// </summary>
            public int ResultCode;
            public string Message;
        }   // end of GenericResult


        /// <summary>
        /// Flat copy of a site record, its settings and its FTP settings for replies; any field a
        /// method does not fill keeps its default value.
        /// </summary>
        public struct SiteInfo
        {
            public int ServerID;
            public int SiteID;
            public string DomainName;
            /// <summary>
            /// Filled from the settings' LogFilePath.
            /// </summary>
            public string LogDirectory;
            public string LogFormat;
            public string LogWildcard;
            /// <summary>
            /// Filled from LogMaxDays; retention is in days, while SmarterLogMonthsBeforeDelete
            /// below is in months.
            /// </summary>
            public int LogDaysBeforeDelete;
            public string SmarterLogDirectory;
            public int SmarterLogMonthsBeforeDelete;
            public string ExportPath;
            public string ExportPathURL;
            public int TimeZoneIndex;
            /// <summary>
            /// GetSite and the listing methods fill this from the stored CurrentAction, for example
            /// "Moving". GetSiteStatus fills it from the Status column of the server's site_status
            /// table.
            /// </summary>
            public string SiteStatus;
            /// <summary>
            /// The ftp_ fields mirror FtpSettings one to one; ftp_port is FtpSettings.Port.
            /// </summary>
            public bool ftp_Enabled;
            public string ftp_Server;
            public int ftp_port;
            public string ftp_Username;
            public string ftp_Password;
            public int ftp_Interval;
            public string ftp_Directory;
            public string ftp_ProxyType;
            public string ftp_ProxyAddress;
            public int ftp_ProxyPort;
            public string ftp_ProxyUsername;
            public string ftp_ProxyPassword;
        }

        /// <summary>
        /// Reply for the listing methods; Sites stays null when authentication or the listing
        /// fails.
        /// </summary>
        public struct SiteInfoArrayResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public SiteInfo[] Sites;
        }

        /// <summary>
        /// Reply for GetSite and GetSiteStatus. Site keeps its default on failure, except in
        /// GetSiteStatus's null-table case, which sets SiteStatus to empty.
        /// </summary>
        public struct SiteInfoResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public SiteInfo Site;
        }

        /// <summary>
        /// Lists every configured site. Without IncludeDetails, only ServerID, SiteID and
        /// DomainName are filled and no settings are read. With it, each site's settings are loaded
        /// in turn, so an exception for any one site fails the whole call with -1 and no list.
        /// </summary>
        [WebMethod(Description = "Returns all sites listed in the MRS.")]
        public SiteInfoArrayResult GetAllSites(string authUserName, string authPassword, bool IncludeDetails)
        {

            SiteInfoArrayResult SiteResult = new SiteInfoArrayResult();
            SiteResult.Result = true;
            SiteResult.ResultCode = 1;
            SiteResult.Message = string.Empty;

            // The ArrayList holds boxed SiteInfo values; ToArray(typeof(SiteInfo)) below turns
            // them into a typed array, which is empty when no sites are configured.
            ArrayList sites = new ArrayList();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -403;
                SiteResult.Message = ex.Message;
                return SiteResult;

            }

            try
            {
                var allSites = ConfigSite.GetAll();
                foreach (ConfigSite currSite in allSites)
                {
                    SiteInfo newSite = new SiteInfo();

                    if (IncludeDetails)
                    {
                        var currSiteSettings = ConfigSiteSettings.GetOne(currSite.ID);
                        var currSiteSettingsFtp = currSiteSettings.FtpSettings;

                        newSite.ExportPath = currSiteSettings.LogFileExportPath;
                        newSite.ExportPathURL = currSiteSettings.LogFileExportPathURL;
                        newSite.LogDaysBeforeDelete = currSiteSettings.LogMaxDays;
                        newSite.LogDirectory = currSiteSettings.LogFilePath;
                        newSite.LogFormat = currSiteSettings.LogFileFormat;
                        newSite.LogWildcard = currSiteSettings.LogFileWildcard;
                        newSite.SmarterLogDirectory = currSiteSettings.SmarterLogPath;
                        newSite.SmarterLogMonthsBeforeDelete = currSiteSettings.SmarterLogMaxMonths;
                        newSite.TimeZoneIndex = currSiteSettings.TimeZoneIndex;
                        newSite.SiteStatus = currSiteSettings.CurrentAction;
                        newSite.ftp_Enabled = currSiteSettingsFtp.Enabled;
                        newSite.ftp_Server = currSiteSettingsFtp.Server;
                        newSite.ftp_port = currSiteSettingsFtp.Port;
                        newSite.ftp_Username = currSiteSettingsFtp.Username;
                        newSite.ftp_Password = currSiteSettingsFtp.Password;
                        newSite.ftp_Directory = currSiteSettingsFtp.Directory;
                        newSite.ftp_Interval = currSiteSettingsFtp.Interval;
                        newSite.ftp_ProxyAddress = currSiteSettingsFtp.ProxyAddress;
                        newSite.ftp_ProxyPassword = currSiteSettingsFtp.ProxyPassword;
                        newSite.ftp_ProxyPort = currSiteSettingsFtp.ProxyPort;
                        newSite.ftp_ProxyType = currSiteSettingsFtp.ProxyType;
                        newSite.ftp_ProxyUsername = currSiteSettingsFtp.ProxyUsername;
                    }

                    // The identity fields come from the ConfigSite record, not from the settings,
                    // whether or not details were loaded.
                    newSite.ServerID = currSite.ServerID;
                    newSite.SiteID = currSite.ID;
                    newSite.DomainName = currSite.Name;
                    sites.Add(newSite);
                }

                SiteResult.Result = true;
                SiteResult.ResultCode = 1;
                SiteResult.Message = string.Empty;
                // The order of the returned array follows the order GetAll returns the sites in.
                SiteResult.Sites = (SiteInfo[])sites.ToArray(typeof(SiteInfo));
                return SiteResult;

            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -1;
                SiteResult.Message = "An error occurred while getting the sites. " + ex.Message;
                return SiteResult;
            }
        }

        /// <summary>
        /// Same as GetAllSites, but limited to the sites GetAllForServer returns for ServerID.
        /// IncludeDetails controls settings loading in the same way.
        /// </summary>
        [WebMethod(Description = "Returns all site for a Server listed in the MRS.")]
        public SiteInfoArrayResult GetSitesForServer(string authUserName, string authPassword, int ServerID, bool IncludeDetails)
        {

            SiteInfoArrayResult SiteResult = new SiteInfoArrayResult();
            SiteResult.Result = true;
            SiteResult.ResultCode = 1;
            SiteResult.Message = string.Empty;

            ArrayList sites = new ArrayList();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -403;
                SiteResult.Message = ex.Message;
                return SiteResult;

            }

            try
            {
                var allSites = ConfigSite.GetAllForServer(ServerID);
                foreach (ConfigSite currSite in allSites)
                {

                    SiteInfo newSite = new SiteInfo();

                    if (IncludeDetails )
                    {
                        var currSiteSettings = ConfigSiteSettings.GetOne(currSite.ID);
                        var currSiteSettingsFtp = currSiteSettings.FtpSettings;

                        newSite.ExportPath = currSiteSettings.LogFileExportPath;
                        newSite.ExportPathURL = currSiteSettings.LogFileExportPathURL;
                        newSite.LogDaysBeforeDelete = currSiteSettings.LogMaxDays;
                        newSite.LogDirectory = currSiteSettings.LogFilePath;
                        newSite.LogFormat = currSiteSettings.LogFileFormat;
                        newSite.LogWildcard = currSiteSettings.LogFileWildcard;
                        newSite.SmarterLogDirectory = currSiteSettings.SmarterLogPath;
                        newSite.SmarterLogMonthsBeforeDelete = currSiteSettings.SmarterLogMaxMonths;
                        newSite.TimeZoneIndex = currSiteSettings.TimeZoneIndex;
                        newSite.SiteStatus = currSiteSettings.CurrentAction;
                        newSite.ftp_Enabled = currSiteSettingsFtp.Enabled;
                        newSite.ftp_Server = currSiteSettingsFtp.Server;
                        newSite.ftp_port = currSiteSettingsFtp.Port;
                        newSite.ftp_Username = currSiteSettingsFtp.Username;
                        newSite.ftp_Password = currSiteSettingsFtp.Password;
                        newSite.ftp_Directory = currSiteSettingsFtp.Directory;
                        newSite.ftp_Interval = currSiteSettingsFtp.Interval;
                        newSite.ftp_ProxyAddress = currSiteSettingsFtp.ProxyAddress;
                        newSite.ftp_ProxyPassword = currSiteSettingsFtp.ProxyPassword;
                        newSite.ftp_ProxyPort = currSiteSettingsFtp.ProxyPort;
                        newSite.ftp_ProxyType = currSiteSettingsFtp.ProxyType;
                        newSite.ftp_ProxyUsername = currSiteSettingsFtp.ProxyUsername;
                    }
                    
                    newSite.ServerID = currSite.ServerID;
                    newSite.SiteID = currSite.ID;
                    newSite.DomainName = currSite.Name;
                    sites.Add(newSite);
                }

                SiteResult.Result = true;
                SiteResult.ResultCode = 1;
                SiteResult.Message = string.Empty;
                // With no sites for the server, the call still succeeds and returns an empty
                // array.
                SiteResult.Sites = (SiteInfo[])sites.ToArray(typeof(SiteInfo));
                return SiteResult;

            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -1;
                SiteResult.Message = "An error occurred while getting the sites. " + ex.Message;
                return SiteResult;
            }
        }

        /// <summary>
        /// Reads one site's record and settings. No null check is made, so if either lookup returns
        /// null, a property read throws and -1 is returned with the exception message. SiteStatus
        /// is the stored CurrentAction; the server is not queried.
        /// </summary>
        [WebMethod(Description = "Returns one site listed in the MRS.")]
        public SiteInfoResult GetSite(string authUserName, string authPassword, int SiteID)
        {
            ConfigSite thisSite;
            ConfigSiteSettings thisSiteSettings;

            SiteInfoResult SiteResult = new SiteInfoResult();
            SiteResult.Result = true;
            SiteResult.ResultCode = 1;
            SiteResult.Message = string.Empty;
                
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -403;
                SiteResult.Message = ex.Message;
                return SiteResult;

            }

            SiteInfo newSite = new SiteInfo();
            try
            {
                thisSite = ConfigSite.GetOne(SiteID);
                thisSiteSettings = ConfigSiteSettings.GetOne(SiteID);
                var thisSiteSettingsFtp = thisSiteSettings.FtpSettings;

                newSite.ExportPath = thisSiteSettings.LogFileExportPath;
                newSite.ExportPathURL = thisSiteSettings.LogFileExportPathURL;
                newSite.LogDaysBeforeDelete = thisSiteSettings.LogMaxDays;
                newSite.LogDirectory = thisSiteSettings.LogFilePath;
                newSite.LogFormat = thisSiteSettings.LogFileFormat;
                newSite.LogWildcard = thisSiteSettings.LogFileWildcard;
                newSite.SmarterLogDirectory = thisSiteSettings.SmarterLogPath;
                newSite.SmarterLogMonthsBeforeDelete = thisSiteSettings.SmarterLogMaxMonths;
                newSite.TimeZoneIndex = thisSiteSettings.TimeZoneIndex;
                newSite.ServerID = thisSite.ServerID;
                newSite.SiteID = thisSite.ID;
                newSite.DomainName = thisSite.Name;
                newSite.SiteStatus = thisSiteSettings.CurrentAction;
                newSite.ftp_Enabled = thisSiteSettingsFtp.Enabled;
                newSite.ftp_Server = thisSiteSettingsFtp.Server;
                newSite.ftp_port = thisSiteSettingsFtp.Port;
                newSite.ftp_Username = thisSiteSettingsFtp.Username;
                newSite.ftp_Password = thisSiteSettingsFtp.Password;
                newSite.ftp_Directory = thisSiteSettingsFtp.Directory;
                newSite.ftp_Interval = thisSiteSettingsFtp.Interval;
                newSite.ftp_ProxyAddress = thisSiteSettingsFtp.ProxyAddress;
                newSite.ftp_ProxyPassword = thisSiteSettingsFtp.ProxyPassword;
                newSite.ftp_ProxyPort = thisSiteSettingsFtp.ProxyPort;
                newSite.ftp_ProxyType = thisSiteSettingsFtp.ProxyType;
                newSite.ftp_ProxyUsername = thisSiteSettingsFtp.ProxyUsername;

                SiteResult.Result = true;
                SiteResult.ResultCode = 1;
                SiteResult.Message = string.Empty;
                SiteResult.Site = newSite;
                return SiteResult;

            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -1;
                SiteResult.Message = "An error occurred while getting the site. " + ex.Message;
                return SiteResult;
            }
        }

        /// <summary>
        /// Asks the site's server for its current status. The whole site_status table is fetched
        /// and then filtered locally; only SiteStatus is filled in the returned SiteInfo.
        /// </summary>
        [WebMethod(Description = "Returns the status for one site listed in the MRS.")]
        public SiteInfoResult GetSiteStatus(string authUserName, string authPassword, int SiteID)
        {
            SiteInfo s = new SiteInfo();

            SiteInfoResult SiteResult = new SiteInfoResult();
            SiteResult.Result = true;
            SiteResult.ResultCode = 1;
            SiteResult.Message = string.Empty;

            ConfigSite thisSite;
            ConfigServer thisServer;
            String Status = "";
                
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -403;
                SiteResult.Message = ex.Message;
                return SiteResult;

            }

            try
            {
                thisSite = ConfigSite.GetOne(SiteID);
                // If the site is not configured, thisSite is null and this line throws, and the
                // catch reports -1.
                thisServer = ConfigServer.GetOne(thisSite.ServerID);

                DataTable siteStatusTable = ServiceCommunication.ExecuteQuery(thisServer.IP, "select * from site_status", XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
                if (siteStatusTable != null)
                {
                    // The filter is a DataColumn expression such as siteID='42'. The first
                    // matching row gives the status; with no match, Status stays empty and Result
                    // is still true.
                    DataRow[] allSitesStatus = siteStatusTable.Select("siteID='" + SiteID + "'");
                    foreach (DataRow currSiteStatus in allSitesStatus)
                    {
                        Status = (string)currSiteStatus["Status"];
                        break;
                    }
                    s.SiteStatus = Status;
                }
                else
                {
                    // A null table means the query returned no data; -1 is returned with
                    // SiteStatus set to empty.
                    SiteResult.Message = "Cannot retrieve site status.";
                    SiteResult.Result = false;
                    SiteResult.ResultCode = -1;
                    s.SiteStatus = string.Empty;
                    SiteResult.Site = s;
                    return SiteResult;
                }

                SiteResult.Message = string.Empty;
                SiteResult.Result = true;
                SiteResult.ResultCode = 1;
                SiteResult.Site = s;
                return SiteResult;
                
            }
            catch (Exception ex)
            {
                SiteResult.Result = false;
                SiteResult.ResultCode = -1;
                SiteResult.Message = "An error occurred while getting the site status. " + ex.Message;
                return SiteResult;
            }
        }

        /// <summary>
        /// Starts a move through internalMoveSite and wraps its status string in a GenericResult.
        /// CopyFiles is not passed on. The switch reads the word before the first colon, so "OK: ..."
        /// and "ERROR: ..." match; a remote check's own text lands in the default branch with
        /// ResultCode -2 and the text as the message.
        /// </summary>
        [WebMethod(Description = "Moves one site from one Server to another Server listed in the MRS.")]
        public GenericResult MoveSite(string authUserName, string authPassword, int SiteID, int DestServerID, string DestSmarterLogPath, string DestLogFilePath, string DestExportPath, string DestExportPathURL, bool CopyFiles)
        {
            GenericResult genericResult = new GenericResult { Result = true, ResultCode = 1, Message = string.Empty };
            // Starts empty so that the final catch has a message even if internalMoveSite never
            // returned.
            string ret = "";

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                genericResult.Result = false;
                genericResult.ResultCode = -403;
                genericResult.Message = ex.Message;
                return genericResult;
                
            }

            try
            {
                // internalMoveSite catches its own exceptions and reports them in its return
                // string, so failures inside the move arrive in ret rather than as exceptions.
                ret = internalMoveSite(SiteID, DestServerID, DestSmarterLogPath, DestLogFilePath, DestExportPath, DestExportPathURL);
                switch (ret.Split(':')[0])
                {
                    // -3 marks messages built by internalMoveSite itself, such as a missing site
                    // or server, a busy site or a caught exception.
                    case "ERROR":
                        genericResult.Result = false;
                        genericResult.ResultCode = -3;
                        genericResult.Message = ret;
                        return genericResult;

                    case "OK":
                        genericResult.Result = true;
                        genericResult.ResultCode = 1;
                        genericResult.Message = string.Empty;
                        return genericResult;

                    default:
                        genericResult.Result = false;
                        genericResult.ResultCode = -2;
                        genericResult.Message = ret;
                        return genericResult;
                }
            }
            catch
            {
                // Returns -1, with ret as the message, which is empty when internalMoveSite did
                // not return.
                genericResult.Result = false;
                genericResult.ResultCode = -1;
                genericResult.Message = ret;
                return genericResult;
            }
        }
    }   // end of SiteAdmin
}
