/*
 * Returns bandwidth totals per site, taken from one server's stats service. Each method first
 * authenticates the caller; on failure it returns ResultCode -403 and runs no query. It then fills
 * date and ID placeholders in a query string, runs the query against the server's IP, and maps
 * each row to a BandwidthResult. A successful result has ResultCode 1 and an empty message; other
 * errors give -1 and a message.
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
    /// <summary>
    /// WebService to handle any web services requests related to Bandwidth data.
    /// </summary>
    [WebService(Namespace = "http://www.vendor.example/analytics/Bandwidth.asmx")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Bandwidth : System.Web.Services.WebService
    {
        #region "Enums/Structs/Results/Classes"
        /// <summary>
        /// One row of output. Bandwidth holds the RawBandwidth column as a long.
        /// </summary>
        public struct BandwidthResult
        {
            public int SiteID;
            public string SiteName;
            public long Bandwidth;
        }

        /// <summary>
        /// Envelope for each method. On any failure brs is left at its default null; on success it
        /// is an array, which may be empty.
        /// </summary>
        public struct BandwidthResultWithArray
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public BandwidthResult[] brs;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Gets the bandwidth for a server, distributed out in to the sites
        /// </summary>
        [WebMethod(Description = "Returns the Bandwidth for a server By Site.  (This function is obsoleted by functions in Statistics.asmx)")]
        public BandwidthResultWithArray GetForServer(string authUserName, string authPassword, int ServerID, DateTime StartDate, DateTime EndDate)
        {
            DataTable dt;
            ArrayList brs = new ArrayList();
            // The first function argument is fixed at 0; only the two dates are substituted.
            string query = "select * from fBandwidthGrandTotalForAllSites(0, #!STARTDATE!#, #!ENDDATE!#)";

            BandwidthResultWithArray wresult = new BandwidthResultWithArray();

            try
            {
                // The exception's message goes straight into the result, and the method returns
                // before any query runs.
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                wresult.Result = false;
                wresult.ResultCode = -403;
                wresult.Message = ex.Message;

                return wresult;
            }


            // Dates are formatted by DateTimeHelper and wrapped in single quotes, so they reach
            // the query as string literals.
            query = query.Replace("#!STARTDATE!#", "'" + DateTimeHelper.ToString(StartDate) + "'");
            query = query.Replace("#!ENDDATE!#", "'" + DateTimeHelper.ToString(EndDate) + "'");

            try
            {
                // An unknown ServerID or a failed query ends up in the catch below with ResultCode
                // -1.
                ConfigServer server = ConfigServer.GetOne(ServerID);

                // Uses the uncached query path, unlike GetForSite.
                dt = ServiceCommunication.ExecuteQuery(server.IP, query).TableData;
                foreach (DataRow dr in dt.Rows)
                {
                    BandwidthResult tmpbr = new BandwidthResult();

                    // Convert throws on DBNull or on text that is not numeric, which turns the
                    // whole call into a -1 failure.
                    tmpbr.SiteID = Convert.ToInt32(dr["SiteID"]);
                    tmpbr.SiteName = dr["SiteName"].ToString();
                    tmpbr.Bandwidth = Convert.ToInt64(dr["RawBandwidth"]);

                    //Add it to the result
                    brs.Add(tmpbr);
                }

                // ToArray(typeof) gives a typed array. A query with no rows produces a zero-length
                // array, not null.
                wresult.brs = (BandwidthResult[])brs.ToArray(typeof(BandwidthResult));
                wresult.Message = string.Empty;
                wresult.Result = true;
                wresult.ResultCode = 1;

                return wresult;
            }
            catch (Exception ex)
            {
                // Includes the full exception text with stack trace, while GetForSite includes
                // only ex.Message.
                wresult.Message = "An error occurred while processing the bandwidth. " + ex.ToString();
                wresult.Result = false;
                wresult.ResultCode = -1;
                return wresult;
            }
        }

        /// <summary>
        /// Gets all Bandwidth for a site
        /// </summary>
        [WebMethod(Description = "Returns all bandwidth for a site.  (This function is obsoleted by functions in Statistics.asmx)")]
        public BandwidthResultWithArray GetForSite(string authUserName, string authPassword, int SiteID, DateTime StartDate, DateTime EndDate, int ServerID)
        {
            DataTable dt;

            BandwidthResultWithArray wresult = new BandwidthResultWithArray();

            ArrayList brs = new ArrayList();
            string query = "select * from fBandwidthGrandTotalForSite(#!SITEID!#, #!STARTDATE!#, #!ENDDATE!#)";

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                wresult.Result = false;
                wresult.ResultCode = -403;
                wresult.Message = ex.Message;

                return wresult;
            }

            // SiteID is an int, so only digits and a minus sign can reach the query here.
            query = query.Replace("#!SITEID!#", SiteID.ToString());
            query = query.Replace("#!STARTDATE!#", "'" + DateTimeHelper.ToString(StartDate) + "'");
            query = query.Replace("#!ENDDATE!#", "'" + DateTimeHelper.ToString(EndDate) + "'");

            try
            {
                ConfigServer server = ConfigServer.GetOne(ServerID);
                // Goes through the cached query path, with no parameters.
                dt = ServiceCommunication.ExecuteQueryWithCache(server.IP, query, new string[0]).TableData;

                foreach (DataRow dr in dt.Rows)
                {
                    BandwidthResult tmpbr = new BandwidthResult();

                    tmpbr.Bandwidth = Convert.ToInt64(dr["RawBandwidth"]);
                    tmpbr.SiteID = Convert.ToInt32(dr["SiteID"]);
                    tmpbr.SiteName = Convert.ToString(dr["SiteName"]);

                    //Add it to the result
                    brs.Add(tmpbr);
                }

                // As in GetForServer, an empty result is a zero-length array.
                wresult.brs = (BandwidthResult[])brs.ToArray(typeof(BandwidthResult));
                wresult.Message = string.Empty;
                wresult.Result = true;
                wresult.ResultCode = 1;

                return wresult;
            }
            catch (Exception ex)
            {
                // Only the exception message is passed back here.
                wresult.Message = "An error occurred while processing the bandwidth. " + ex.Message;
                wresult.Result = false;
                wresult.ResultCode = -1;
                return wresult;
            }
        }
        #endregion
    }
}
