/*
 * Exposes one SOAP method that runs a query passed in by the caller against one site's data and
 * returns the rows in a DataSet. A call must supply both the web service authorization code from
 * the application configuration and valid user credentials. Failures are thrown as exceptions and
 * reach the caller as SOAP faults.
 */
namespace SSWeb.Services
{
	using System;
	using System.ComponentModel;
	using System.Data;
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
	/// <summary>
	/// Summary description for Query.
	/// </summary>
	[WebService(Namespace="http://vendor.example/stats/query/"),
	WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1),
	ToolboxItem(false)]
	public class Query : System.Web.Services.WebService
	{
        [
        WebMethod(Description = "Returns the results of a query for a Site.  Note that the results of this function are not guaranteed to not change between product versions.  An example query is: select * from fTopDownloads(1, '2006-01-01', '2007-08-08') order by hits desc")
        ]
        public DataSet ExecuteQuery(string authUserName, string authPassword, string AuthorizationCode, int SiteID, string Query)
        {
            // The required code is read from the application configuration on every call.
            string reqAuthCode = SmarterStats.Config.AppConfigFile.Settings.WebServiceAuthorizationCode;
            // A configured code shorter than 10 characters, including an empty one, makes the
            // method throw for every caller.
            if (reqAuthCode.Length < 10)
                throw new Exception("SSWeb.AuthorizationCode in config\\AppConfig.xml file must be set and must be >= 10 characters long in order to use this web service.");
            // The || short-circuits, so credentials are checked only once the code matches.
            if (AuthorizationCode != reqAuthCode || !ServiceFunctions.Authenticate(authUserName, authPassword))
                throw new System.UnauthorizedAccessException("Authentication failure.  authUserName, authPassword, and AuthorizationCode must match settings");

            // The query text goes to the site unchanged. The returned table is placed in a new
            // DataSet to match the method's return type.
            QueryDataReturn rd = ServiceCommunication.ExecuteQueryOnSite(SiteID.ToString(), Query);
            DataSet ds = new DataSet();
            ds.Tables.Add(rd.TableData);
            return ds;
        }
    }
}
