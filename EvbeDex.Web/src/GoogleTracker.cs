using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace EvbeDex.Web
{
    /// <summary>
    /// Generation of GoogleTracker script block
    /// </summary>
	public class GoogleTracker
	{
		private const string trackingScriptHttp1 = "<script src=\"http://www.google-analytics.com/urchin.js\" type=\"text/javascript\"></script>";
		private const string trackingScriptHttps1 = "<script src=\"https://ssl.google-analytics.com/urchin.js\" type=\"text/javascript\"></script>";

        /// <summary>
        /// Tracker account number
        /// </summary>
		public static string AccountNumber = "";
        /// <summary>
        /// Tracker domain name
        /// </summary>
		public static string DomainName = "";

        /// <summary>
        /// <para>Writes tracking code to page</para>
        /// </summary>
		public static string GoogleScriptBlock()
		{
			return GoogleScriptBlock(null);
		}

        /// <summary>
        /// <para>Writes tracking code to page. Includes logical page name to enable
        /// better tracking and reporting</para>
        /// </summary>
        /// <param name="logicalPageName">Logical name of the page (custom name)</param>
        /// <returns>HTML code to perform tracking</returns>
		public static string GoogleScriptBlock(string logicalPageName)
		{
			StringBuilder sb = new StringBuilder();
			// Picks the HTTPS or HTTP script host to match the current request, so secure pages do
			// not load mixed content. It needs a current HttpContext.
			if (HttpContext.Current.Request.IsSecureConnection)
				sb.Append(trackingScriptHttps1);
			else
				sb.Append(trackingScriptHttp1);

			sb.Append("\r\n<script type=\"text/javascript\">\r\n");
			sb.AppendFormat("  _uacct = \"{0}\";\r\n", AccountNumber);
			// DomainName must not be null. An empty value omits _udn.
			if (DomainName.Length > 0)
				sb.AppendFormat("  _udn=\"{0}\";\r\n", DomainName);
			// A non-blank logical page name is tracked first, trimmed, and the plain
			// urchinTracker() call always follows it. The name is written inside a double-quoted
			// JavaScript string without escaping.
			if (logicalPageName != null && logicalPageName.Trim().Length > 0)
				sb.AppendFormat("  urchinTracker(\"{0}\");\r\n", logicalPageName.Trim());
			sb.Append("  urchinTracker();\r\n");
			sb.Append("</script>");
			return sb.ToString();
		}
	}
}
