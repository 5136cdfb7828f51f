/*
 * Builds the help-site link for the signed-in account, passing a role code, the product version
 * and the current thread culture.
 */
namespace SSWeb.HelperClasses.Utility
{
    using System;
    using Security;
    using EvbeDex.Web;

    public class Util
	{
	    private static string _versionForHelp = "";

		public Util()
		{
		}

        /// <summary>
        /// Returns the URL to the appropriate help page
        /// </summary>
        /// <returns></returns>
        public static string GetHelpUrl()
        {
            string securityLevelString = "U";

            // Domain admins map to DA, system admins to SA, and read-only or any other level to U.
            // A logged-in system administrator overrides the result with SA.
            switch (Authentication.ActiveAccount.SecurityLevel)
            {
                case AuthenticationSecurityLevel.DomainAdmin: securityLevelString = "DA"; break;
                case AuthenticationSecurityLevel.ReadOnly: securityLevelString = "U"; break;
                case AuthenticationSecurityLevel.SystemAdmin: securityLevelString = "SA"; break;
            }

            if (Authentication.SystemAdminLoggedIn)
            {
                securityLevelString = "SA";
            }

            string helpUrl = String.Format(@"http://www.vendor.example/Help/SmarterStats/v4/Default.aspx?p={0}&v={1}&lang={2}",
                securityLevelString, VersionForHelp, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            return helpUrl;
        }

        /// <summary>
        /// Gets the version of the software, formatted for proper registration
        /// </summary>
        public static string VersionForHelp
        {
            get
            {
                if (String.IsNullOrEmpty(_versionForHelp))
                {
                    System.Reflection.AssemblyName assembly = System.Reflection.Assembly.GetExecutingAssembly().GetName(false);

                    _versionForHelp = assembly.Version.ToString(3);
                }

                return _versionForHelp;
            }
        }
	}
}
