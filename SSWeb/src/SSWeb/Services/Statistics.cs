/*
 * Web service returning hit, view, visit and bandwidth totals for every site on a server, or for
 * one site, over a date range. Each method authenticates, builds a query on the statistics
 * functions and passes it to GetActivityFromQuery. That method runs the query on the server's IP
 * and maps the rows into ActivityResult items. Failures are returned inside ActivityResultGroup
 * with Result false rather than thrown: ResultCode -403 means not authenticated, -1 any other
 * error, and 1 success.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using SmarterStats.Config;
using EvbeDex.Common;
using SSWeb.HelperClasses;

namespace SSWeb.Services
{
    [WebService(Namespace="http://www.vendor.example/webanalytics/Statistics.asmx")]
    [WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Statistics : System.Web.Services.WebService
    {


        [WebMethod(Description = "Returns activity stats for all sites on a server.  Dates should be passed in as yyyy-mm-dd")]
        public ActivityResultGroup GetActivityForServer(string authUserName, string authPassword, int ServerID, DateTime StartDate, DateTime EndDate)
        {
            ActivityResultGroup results = new ActivityResultGroup();
            
            // Authenticate
            try
            {
                // Throws on bad credentials, and the exception message is returned to the caller.
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                results.Result = false;
                results.ResultCode = -403;
                results.Message = ex.Message;
                return results;
            }

            // ServerID picks the server the query runs on.
            string query = string.Format("select * from fActivityGrandTotalForAllSites(0, '{0}', '{1}')", DateTimeHelper.ToString(StartDate), DateTimeHelper.ToString(EndDate));
            return GetActivityFromQuery(query, ServerID);
        }


        [WebMethod(Description = "Returns activity stats for a site.  Dates should be passed in as yyyy-mm-dd")]
        public ActivityResultGroup GetActivityForSite(string authUserName, string authPassword, int SiteID, DateTime StartDate, DateTime EndDate)
        {
            bool allowed = false;
            int intServerID = 0;
            ActivityResultGroup results = new ActivityResultGroup();
            
            // Authenticate
            allowed = ServiceFunctions.Authenticate(authUserName, authPassword);
            if (!allowed) {
                try {
                    ConfigSite c = ConfigSite.GetOne(SiteID);
                    ConfigUser[] users = c.GetUsers();
                    foreach (ConfigUser user in users) {
                        // Name and password must both match exactly. Any exception while loading
                        // the site leaves allowed false.
                        if (user.Password == authPassword && user.UserName == authUserName) {
                            allowed = true;
                        }
                    }
                } catch (Exception) {}
            }

            // If not allowed, send back code
            if (!allowed)
            {
                results.Result = false;
                results.ResultCode = -403;
                results.Message = "Not Authenticated";
                return results;
            }

            // Get the server
            try
            {
                // The site's own server decides where the query runs.
                intServerID = SmarterStats.Config.ConfigSite.GetOne(SiteID).GetServer().ID;
            }
            catch(Exception ex)
            {
                results.Result = false;
                results.ResultCode = -1;
                results.Message = "Server could not be loaded for site " + SiteID.ToString() + ".  Exception: " + ex.Message;
                return results;
            }
            
            // Do the query
            string query = string.Format("select * from fActivityGrandTotalForSite({0}, '{1}', '{2}')", SiteID.ToString(), DateTimeHelper.ToString(StartDate), DateTimeHelper.ToString(EndDate));
            return GetActivityFromQuery(query, intServerID);
        }

        private ActivityResultGroup GetActivityFromQuery(string Query, int ServerID)
        {
            ActivityResultGroup results = new ActivityResultGroup();
            ArrayList itemArray = new ArrayList();
            ConfigServer cServer;
            DataTable dt;
            ActivityResult r;
            
            try
            {
                cServer = ConfigServer.GetOne(ServerID);
                dt = ServiceCommunication.ExecuteQuery(cServer.IP, Query).TableData;

                foreach (DataRow dr in dt.Rows)
                {
                    r = new ActivityResult();
                    // Each row must have these columns. A missing column or DBNull value throws,
                    // and is returned below as -1.
                    r.SiteID = Convert.ToInt32(dr["SiteID"]);
                    r.SiteName = dr["SiteName"].ToString();
                    r.Hits = Convert.ToInt64(dr["Hits"]);
                    r.Views = Convert.ToInt64(dr["Views"]);
                    r.Visits = Convert.ToInt64(dr["Visits"]);
                    r.BandwidthBytes = Convert.ToInt64(dr["BandwidthBytes"]);
                    r.RawBandwidthBytes = Convert.ToInt64(dr["RawBandwidthBytes"]);
                    itemArray.Add(r);
                }

                // A typed array is needed for serialization. No rows gives an empty array and a
                // successful result.
                results.Items = (SSWeb.Services.Statistics.ActivityResult[])itemArray.ToArray(typeof(SSWeb.Services.Statistics.ActivityResult));

                results.Message = string.Empty;
                results.Result = true;
                results.ResultCode = 1;
                return results;
            }
            catch(Exception e)
            {
                results.Message = "An error occurred while processing the bandwidth. " + e.Message;
                results.Result = false;
                results.ResultCode = -1;
                return results;
            }
        }

        /// <summary>
        /// Public fields, so the web service serializes each item as plain data.
        /// </summary>
        public struct ActivityResult
        {
            public int SiteID;
            public string SiteName;
            public long Hits;
            public long Views;
            public long Visits;
            public long BandwidthBytes;
            public long RawBandwidthBytes;
        }

        /// <summary>
        /// Items is assigned only on success, so it is null whenever Result is false.
        /// </summary>
        public struct ActivityResultGroup
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public ActivityResult[] Items;
        }
    }
}
