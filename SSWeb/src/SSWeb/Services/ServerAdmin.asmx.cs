/*
 * SOAP methods for listing, adding, updating, deleting and pinging the processing servers
 * registered with this installation, plus one method that returns the global configuration
 * defaults. Every method first calls ServiceFunctions.AuthenticateWithException. If it throws, the
 * method returns Result false, ResultCode -403 and the exception text. Other outcomes are also
 * reported through result structs rather than exceptions: ResultCode 1 means success, and negative
 * codes name the step that failed. Server records are read and written through ConfigServer, and
 * duplicate IDs and IPs are checked only when adding.
 */
namespace SSWeb.Services
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Web;
	using System.Web.Services;
    using System.Web.Security;
	using System.Security;
	using System.Security.Principal;
	

    using SmarterStats.Config;
    using SmarterStats.Interface;
    using SmarterStats.Data;
    
    using SSWeb.HelperClasses;
    using EvbeDex.Common;

	[WebService(Namespace="http://www.vendor.example/stats/ServerAdmin.asmx"),
	WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1),
	ToolboxItem(false)]
	public class ServerAdmin : System.Web.Services.WebService
	{
        private bool IsValidIP(string ip)
        {
            bool valid = true;
            string[] sections = ip.Split('.');
            if (sections.Length == 4)
            {
                int item;
                foreach (string i in sections)
                {
                    try
                    {
                        // A non-numeric or empty part, as in "1..2.3", throws FormatException and
                        // is caught as invalid.
                        item = System.Convert.ToInt32(i);
                        if (item>255 || item<0)
                        {
                            valid = false; break;
                        }
                    }
                    catch
                    {
                        valid = false; break;
                    }
                }
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Holds one server's ID, IP and name as stored in ConfigServer.
        /// </summary>
        public struct ServerInfo
        {
            public int ServerID;
            public string IP;
            public string Name;
        }

        /// <summary>
        /// Result is the success flag, ResultCode is 1 on success or a negative code specific to
        /// the method, and Message holds the error text, which is empty on success.
        /// </summary>
        public struct GenericResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
        }

        public struct ServerInfoResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public ServerInfo[] Servers;
        }

        /// <summary>
        /// Returned by GetServers. Servers is set only on success and stays null after an
        /// authentication failure.
        /// </summary>
        public struct ServerInfoArrayResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public ServerInfo[] Servers;
        }

        /// <summary>
        /// Mirrors ConfigSettings fields for SOAP callers. GetGlobalDefaults does not fill
        /// EmailReportsSendOverTimeEmail or EmailReportsMaxRowsToReturn, so they keep their
        /// defaults of false and 0.
        /// </summary>
        public struct GlobalDefaultsResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public string SmarterStatsAdmin;
            public string SmarterStatsPassword;
            public int DefaultMaxMonthsHistory;
            public int DefaultMaxSpaceMegs;
            public string DefaultSMTPServer;
            public int DefaultCustomReportItemLimit;
            public int DefaultStandardReportDayRange;
            public int DefaultCustomReportDayRange;
            public string FromEmailAddress;
            public ArrayList PageExtensions;
            public ArrayList DynamicPageExtensions;
            public ArrayList DownloadExtensions;
            public ArrayList DocumentExtensions;
            public ArrayList HackAttemptExtensions;
            public ArrayList ImageExtensions;
            public int StandardFontSize;
            public int DefaultLogFileDays;
            public int DefaultSmarterLogFileMonths;
            public int DefaultNumberOfIPToResolve;
            public int DefaultNumberOfMiliSecondsToTryResolveIP;
            public int MaxThreadsToResolveAtOnce;
            public int DefaultLengthToKeepDNSCache;
            public int EmailReportsSleepTime;
            public int EmailReportsSendInterval;
            public bool EmailReportsSendErrorEmails;
            public bool EmailReportsSendOverTimeEmail;
            public string EmailReportsTotalTimeToProcess;
            public int EmailReportsThreadsToRunAtOnce;
            public int EmailReportsMaxRowsToReturn;
            public string ProblemEmailAddress;
            public string ProblemSMTPServer;
            public string RowOptionsList;
            public string LicenseKey;
            public string ActivationKey;
        }

        [
        WebMethod(Description = "Returns the Global defaults for the MRS.")
        ]
        public ServerAdmin.GlobalDefaultsResult GetGlobalDefaults(string authUserName, string authPassword)
        {
            // Settings are read before authentication, but nothing from them is returned unless
            // authentication succeeds.
            ConfigSettings configSettings = AppConfigFile.Settings;
            ServerAdmin.GlobalDefaultsResult result = new ServerAdmin.GlobalDefaultsResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }


            // Values come straight from the settings, including the admin credentials and the
            // license and activation keys.
            result.Result = true;
            result.ResultCode = 1;
            result.Message = string.Empty;
            result.ActivationKey = configSettings.ActivationKey;
            result.DefaultCustomReportDayRange = configSettings.DefaultCustomReportDayRange;
            result.DefaultCustomReportItemLimit = configSettings.DefaultCustomReportItemLimit;
            result.DefaultLengthToKeepDNSCache = configSettings.DefaultLengthToKeepDNSCache;
            result.DefaultLogFileDays = configSettings.DefaultLogFileDays;
            result.DefaultMaxMonthsHistory = configSettings.DefaultMaxMonthsHistory;
            result.DefaultMaxSpaceMegs = configSettings.DefaultMaxSpaceMegs;
            result.DefaultNumberOfIPToResolve = configSettings.DefaultNumberOfIPToResolve;
            result.DefaultNumberOfMiliSecondsToTryResolveIP = configSettings.DefaultNumberOfMiliSecondsToTryResolveIP;
            result.DefaultSmarterLogFileMonths = configSettings.DefaultSmarterLogFileMonths;
            result.DefaultSMTPServer = configSettings.DefaultSMTPServer;
            result.DefaultStandardReportDayRange = configSettings.DefaultStandardReportDayRange;
            result.DocumentExtensions = configSettings.DocumentExtensions;
            result.DownloadExtensions = configSettings.DownloadExtensions;
            result.DynamicPageExtensions = configSettings.DynamicPageExtensions;
            result.EmailReportsSendErrorEmails = configSettings.EmailReportsSendErrorEmails;
            result.EmailReportsSendInterval = configSettings.EmailReportsSendInterval;
            result.EmailReportsSleepTime = configSettings.EmailReportsSleepTime;
            result.EmailReportsThreadsToRunAtOnce = configSettings.EmailReportsThreadsToRunAtOnce;
            result.EmailReportsTotalTimeToProcess = configSettings.EmailReportsTotalTimeToProcess;
            result.FromEmailAddress = configSettings.FromEmailAddress;
            result.HackAttemptExtensions = configSettings.HackAttemptExtensions;
            result.ImageExtensions = configSettings.ImageExtensions;
            result.LicenseKey = configSettings.LicenseKey;
            result.MaxThreadsToResolveAtOnce = configSettings.MaxThreadsToResolveAtOnce;
            result.PageExtensions = configSettings.PageExtensions;
            result.ProblemEmailAddress = configSettings.ProblemEmailAddress;
            result.ProblemSMTPServer = configSettings.ProblemSMTPServer;
            result.RowOptionsList = configSettings.RowOptionsList;
            result.SmarterStatsAdmin = configSettings.SmarterStatsAdmin;
            result.SmarterStatsPassword = configSettings.SmarterStatsPassword;
            result.StandardFontSize = configSettings.StandardFontSize;

            return result;
        }

        [
        WebMethod(Description = "Returns all servers associated with the MRS.")
        ]
        public ServerAdmin.ServerInfoArrayResult GetServers(string authUserName, string authPassword)
        {
            ServerAdmin.ServerInfoArrayResult result = new ServerAdmin.ServerInfoArrayResult();
            ConfigServer[] cs;
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }

            // Exceptions from GetAll are not caught here and reach the caller as a SOAP fault.
            cs = ConfigServer.GetAll();
            foreach (ConfigServer item in cs)
            {
                // Each ConfigServer is copied into a ServerInfo, keeping the order GetAll returns.
                ServerAdmin.ServerInfo newItem = new ServerInfo();
                newItem.IP = item.IP;
                newItem.Name = item.Name;
                newItem.ServerID = item.ID;

                list.Add(newItem);
            }
             
            // Produces a typed ServerInfo array. With no servers configured, Servers is an empty
            // array rather than null.
            result.Servers = (ServerAdmin.ServerInfo[])list.ToArray(typeof(ServerInfo));
            result.Result = true;
            result.ResultCode = 1;
            result.Message = string.Empty;


            return result;
        }

        [
        WebMethod(Description = "Returns results from a ping to a server.")
        ]
        public ServerAdmin.GenericResult PingServer(string authUserName, string authPassword, int ServerID)
        {
            ServerAdmin.GenericResult result = new ServerAdmin.GenericResult();
            bool bresult = false;
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }

            try
            {
                // A false ping result becomes ResultCode -2 with a timeout message. A thrown
                // exception becomes -1 with the exception text appended.
                bresult = ServiceCommunication.PingServer(ServerID);
                if (!bresult)
                {
                    result.Result = false;
                    result.ResultCode = -2;
                    result.Message = "The server did not respond in a timely manner.";
                    return result;
                }
                result.Result = true;
                result.ResultCode = 1;
                result.Message = string.Empty;
           }
            catch (Exception e)
            {
                result.Result = false;
                result.ResultCode = -1;
                result.Message = "An error occurred while pinging the server. " + e.Message;
            }
            return result;
        }

        [
        WebMethod(Description = "Adds a server to the MRS.")
        ]
        public ServerAdmin.GenericResult AddServer(string authUserName, string authPassword, int ServerID, string ServerIP, string ServerName)
        {
            ServerAdmin.GenericResult result = new ServerAdmin.GenericResult();
            ConfigServer NewServer = new ConfigServer();
            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }

            // Duplicate checks run before any input validation, so an existing ID or IP is
            // reported even when the name or IP is malformed. Codes in order of checking: -6
            // duplicate ID, -5 duplicate IP, -1 name containing a space, -2 invalid IP, -3 ID
            // conversion, -4 save failure.
            if (ConfigServer.ServerIDExists(ServerID) == false)
            {
                if (ConfigServer.ServerIPExists(ServerIP) == false)
                {
                    try
                    {
                        // Only the plain space character is rejected. A null name throws here and
                        // is reported as -4 by the outer catch.
                        if (ServerName.IndexOf(" ") > -1)
                        {
                            result.Result = false; result.ResultCode = -1;
                            result.Message = "The servers name cannot contain spaces.";
                            return result;
                        }

                        // Fields are set on NewServer as each check passes, but nothing is stored
                        // unless Save is reached.
                        NewServer.Name = ServerName;

                        if (!IsValidIP(ServerIP))
                        {
                            result.Result = false; result.ResultCode = -2;
                            result.Message = "The IP was invalid, please enter a valid IP Address.";
                            return result;
                        }

                        NewServer.IP = ServerIP;

                        try
                        {
                            Convert.ToInt32(ServerID);
                            NewServer.ID = ServerID;
                        }
                        catch
                        {
                            result.Result = false; result.ResultCode = -3;
                            result.Message = "The server ID must be an int.";
                            return result;
                        }

                        // Save runs only after every check has passed. An exception from it is
                        // reported as -4 with its message appended.
                        NewServer.Save();

                        result.Result = true;
                        result.ResultCode = 1;
                        result.Message = string.Empty;
                        return result;
                    }
                    catch (Exception e)
                    {
                        result.Result = false; result.ResultCode = -4;
                        result.Message = "An error occurred while saving the new server. " + e.Message;
                        return result;
                    }
                }
                else
                {
                    result.Result = false; result.ResultCode = -5;
                    result.Message = "Server IP already exists on MRS";
                    return result;
                }
            }
            else
            {
                result.Result = false; result.ResultCode = -6;
                result.Message = "Server ID already exists on MRS";
                return result;
            }
        }

        [
        WebMethod(Description = "Deletes a server from the MRS.")
        ]
        public ServerAdmin.GenericResult DeleteServer(string authUserName, string authPassword, int ServerID)
        {
            ServerAdmin.GenericResult result = new ServerAdmin.GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }

            try
            {
                // Any exception from Delete is returned as -1 with its message appended.
                ConfigServer.Delete(ServerID);

                result.Result = true;
                result.ResultCode = 1;
                result.Message = string.Empty;
                return result;
            }
            catch (Exception e)
            {
                result.Result = false; result.ResultCode = -1;
                result.Message = "An error occurred while deleting the server. " + e.Message;
                return result;
            }
        }

        [
        WebMethod(Description = "Updates a server in the MRS.")
        ]
        public ServerAdmin.GenericResult UpdateServer(string authUserName, string authPassword, int ServerID, string ServerIP, string ServerName)
        {
            ServerAdmin.GenericResult result = new ServerAdmin.GenericResult();

            ConfigServer server;

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ResultCode = -403;
                result.Message = ex.Message;
                return result;
            }

            try
            {
                // Lookup, both assignments and Save share one try, so a failure in any of them is
                // reported as -1 with its message.
                server = ConfigServer.GetOne(ServerID);

                server.IP = ServerIP;
                server.Name = ServerName;

                server.Save();

                result.Result = true;
                result.ResultCode = 1;
                result.Message = string.Empty;
                return result;
            }
            catch (Exception e)
            {
                result.Result = false; result.ResultCode = -1;
                result.Message = "An error occurred while saving the server. " + e.Message;
                return result;
            }
        }
    }
}
