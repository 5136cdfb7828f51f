/*
 * Checks credentials against the SmarterStatsAdmin name and SmarterStatsPassword from the
 * application config settings, which are read again on each call.
 */
using System;
using System.Web;
using SmarterStats.Config;
using EvbeDex.Common;

namespace SSWeb.Services
{
    public class ServiceFunctions
    {
        /// <summary>
        /// Expects the admin name, a slash and the password as one string, compared
        /// case-sensitively as a whole. With admin "Admin" and password "pw", only "Admin/pw"
        /// passes and "admin/pw" fails.
        /// </summary>
        public static bool Authenticate(string authString)
        {
            string checkString;
            ConfigSettings settings = AppConfigFile.Settings;
            checkString = settings.SmarterStatsAdmin + "/" + settings.SmarterStatsPassword;

            if (String.Compare(authString, checkString) == 0)
                return true;

            return false;
        }
        /// <summary>
        /// Throws a plain Exception with the message "Not Authorized" instead of returning false.
        /// </summary>
        public static void AuthenticateWithException(string authString)
        {
            if (!Authenticate(authString))
                throw new Exception("Not Authorized");
        }

        /// <summary>
        /// Here the user name is matched ignoring case, while the password must match exactly.
        /// </summary>
        public static bool Authenticate(string UserName, string Password)
        {
            ConfigSettings settings = AppConfigFile.Settings;

            if (UserName.ToLower() == settings.SmarterStatsAdmin.ToLower())
            {
                if (Password == settings.SmarterStatsPassword)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        public static void AuthenticateWithException(string UserName, string Password)
        {
            if (!Authenticate(UserName, Password))
                throw new Exception("Not Authorized");
        }
    }
   
}
