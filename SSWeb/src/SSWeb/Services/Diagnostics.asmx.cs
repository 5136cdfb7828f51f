using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Web.Services;

using SmarterStats.Data;
using SmarterStats.Config;
using SmarterStats.Interface;

namespace SSWeb.Services
{
	[WebService(Namespace="http://stats.example/Diagnostics.asmx")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class Diagnostics : System.Web.Services.WebService
	{
		/// <summary>
		/// Gets current status for all sites on the server
		/// </summary>
		/// <param name="authUserName">The username for web services authentication.</param>
		/// <param name="authPassword">The password for the web services authentication.</param>
		/// <param name="ServerID">ID of the server to get data from.  0 for local. </param>
		/// <returns>SiteStatusResultGroup - a detailed list of sites and current server status</returns>
		[WebMethod(Description = "Returns current status for all sites on a server")]
		public SiteStatusResultGroup GetSiteStatusForServer(string authUserName, string authPassword, int ServerID)
		{
			// Authentication failures return -403 in the result object instead of raising a SOAP
			// fault.
			SiteStatusResultGroup ssrg = new SiteStatusResultGroup();

			try
			{
				ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
			}
			catch (Exception e)
			{
				ssrg.Result = false;
				ssrg.ResultCode = -403;
				ssrg.Message = e.Message;
				return ssrg;
			}

			// The same fixed query runs whatever ServerID is passed, and ServerID only picks which
			// server it is sent to.
			return GetSiteStatusFromQuery("select * from site_current_action(0)", ServerID);
		}

		private SiteStatusResultGroup GetSiteStatusFromQuery(string Query, int ServerID)
		{
			SiteStatusResultGroup ssrg = new SiteStatusResultGroup();

			try
			{
				var statusResults = new ArrayList();

				// If ServerID is unknown, the exception is caught below and turned into ResultCode
				// -1.
				ConfigServer s = ConfigServer.GetOne(ServerID);

				DataTable dt = SSWeb.HelperClasses.ServiceCommunication.ExecuteQuery(s.IP, Query).TableData;

				foreach (DataRow r in dt.Rows)
				{
					SiteStatusResult ssr = new SiteStatusResult();
					ssr.SiteID = Convert.ToInt32(r["siteID"]);
					ssr.StatusCode = r["currentAction"].ToString();
					ssr.StatusObject = r["currentActionData"].ToString();
					// ToString() on a DBNull returns "", so a null action is also reported as
					// Idle.
					if (ssr.StatusCode == null || ssr.StatusCode.Length == 0)
					{
						ssr.StatusMessage = "Idle";
						ssr.StatusCode = "Idle";
					}
					else
						ssr.StatusMessage = string.Format(EvbeDex.Common.ResourceManager.GetGlobalResourceString("@SiteStatus_" + ssr.StatusCode), ssr.StatusObject);

					ssr.Errors = r["errors"].ToString();
										
					 statusResults.Add(ssr);
				}

				ssrg.Items = (SiteStatusResult[])statusResults.ToArray(typeof(SiteStatusResult));

				ssrg.Message = string.Empty;
				ssrg.Result = true;
				ssrg.ResultCode = 1;
			}
			catch (Exception e)
			{
				// An error on any single row discards the results for every site.
				ssrg.Message = "An error occurred while getting the information. " + e.Message;
				ssrg.Result = false;
				ssrg.ResultCode = -1;
			}

			return ssrg;
		}

		/// <summary>
		/// Information about current site status for a single site.
		/// </summary>
		public struct SiteStatusResult
		{
			/// <summary>
			/// The ID of the site.
			/// </summary>
			public int SiteID;
			/// <summary>
			/// The status message.
			/// </summary>
			public string StatusMessage;
			/// <summary>
			/// The status code. This is used to look up the message (GlobalResource variable is @SiteStatus_[StatusCode])
			/// </summary>
			public string StatusCode;
			/// <summary>
			/// Object data to be formatted into the current status message (GlobalResource variable is @SiteStatus_[StatusCode])
			/// </summary>
			public string StatusObject;
			/// <summary>
			/// Any errors that may be associated with this site.
			/// </summary>
			public string Errors;
		}

		/// <summary>
		/// Information about current site status for a collection of sites.
		/// </summary>
		public struct SiteStatusResultGroup
		{
			/// <summary>
			/// A true/false indicator of the operation. 
			/// </summary>
			public bool Result;
			/// <summary>
			/// A code for the result. 
			/// 0 = Pending
			/// 1 = Success
			/// > 1 = Server Specific Code 
			/// negative value = Error 
			/// 
			/// Common errors
			/// -403 = Authentication Failure (standard HTTP status)
			/// -1 = Unspecified error
			/// </summary>
			public int ResultCode;
			/// <summary>
			/// A detailed message related to the result.
			/// </summary>
			public string Message;
			/// <summary>
			/// The current information for the sites
			/// </summary>
			public SiteStatusResult[] Items;
		}
	}
}
