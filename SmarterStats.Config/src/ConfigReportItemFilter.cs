using System;
using System.Collections;
using System.Data;

namespace SmarterStats.Config
{
	[Serializable]
	public class ConfigReportItemFilter
	{
		public string ReportName=string.Empty;
		public string FilterQuery=string.Empty;
		public string FilterField=string.Empty;
		public string FriendlyName=string.Empty;

		public ConfigReportItemFilter()
		{
		}

		/// <summary>
		/// Returns the user's list of filters.
		/// </summary>
		/// <param name="user">User</param>
		/// <returns>An array of filters for the user.</returns>
		public static ConfigReportItemFilter[] getFilters(ConfigUser user) {
			return user.ReportItemFilters;
		}

		/// <summary>
		/// Returns an array of report filters for a specified report and user.
		/// </summary>
		/// <param name="reportName">Name of report.</param>
		/// <param name="user">User</param>
		/// <returns>Array of filters for report.</returns>
		public static ConfigReportItemFilter[] getReportFilters(string reportName, ConfigUser user) {
			ArrayList filterList=new ArrayList();
			// Report names are matched case-insensitively, and the result keeps the user's filter
			// order.
			foreach (ConfigReportItemFilter filter in user.ReportItemFilters) {
				if (String.Compare(filter.ReportName,reportName,true)==0) {
					filterList.Add(filter);
				}
			}
			return (ConfigReportItemFilter[])filterList.ToArray(typeof(ConfigReportItemFilter));
		}

	    /// <summary>
	    /// Returns an array of data rows for fields available for reporting.
	    /// </summary>
	    /// <param name="reportName">Name of report.</param>
	    /// <param name="custom">Is this report a custom report.</param>
	    /// <param name="user">User</param>
	    /// <returns>Array of DataRows containing fields for reporting.</returns>
		public static DataRow[] getFields(string reportName, bool custom, ConfigUser user) {
			// Single quotes are doubled for the DataTable.Select expression. A null reportName is
			// formatted as an empty string.
			string filter=string.Format("parent.ReportItemName='{0}'",reportName==null?reportName:reportName.Replace("'","''"));
			DataTable dt=null;
			// Custom reports read their fields from the user's site configuration. Other reports
			// use the shared report-item configuration.
			if (custom) {
				// Return custom report item fields.
				SiteConfigFile config=new SiteConfigFile();
				config.AssertLoaded(user.SiteID);
				dt=config.ConfigDataSet.Tables["TableItem"];
				return dt.Select(filter);
			} else {
				dt=SSReportItemConfigFile.ConfigDataSet.Tables["TableItem"];
				return dt.Select(filter);
			}
		}
	}
}
