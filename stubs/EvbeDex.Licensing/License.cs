// Stands in for EvbeDex.Licensing.License, the licensing library's licence, which decodes activation
// strings in a format the code doesn't show. This one decodes none: every licence stays unactivated,
// no key verifies and activation is always refused without any network call, so the program runs
// as its free edition under the code's own limits.
using System;
using System.Collections.Generic;

namespace EvbeDex.Licensing
{
    /// <summary>
    /// A product licence. The defaults are the free edition's: one server and one site, users
    /// unlimited, not activated.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Receives a line for each activation attempt.
        /// </summary>
        public static Action<string> logDelegate;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string LicenseKey = "";
        public string CustomerEmail = "";
        public string MachineName = "";
        public string MasterProductName = "";
        public string MasterVersion = "";
        public string ProductName = "";
        public string ProductVersion = "";
        public string FunctionalityKey = "";
        public int CustomerID;
        public int ProductID;
        public int ProductKeyID;
        public int MaxServers = 1;
        public int MaxSites = 1;
        public int MaxUsers = -1;
        public int MaxUsersPerServer = -1;
        public int MaxUsersPerSite = -1;
        public int ServerLicenses = 1;
        public int SiteLicenses = 1;
        public int UserLicenses = -1;
        public DateTime ExpirationDate = DateTime.MinValue;
        public bool IsTrialKey;
        public LicensePurchaseType LicensePurchaseType = LicensePurchaseType.None;

        /// <summary>
        /// Keeps the activation string as given; no key is decoded from it.
        /// </summary>
        public License(string activationString)
        {
            ActivationString = activationString ?? "";
        }

        /// <summary>
        /// The activation string to store; Activate never changes it.
        /// </summary>
        public string ActivationString { get; private set; }

        /// <summary>
        /// The activation granted by the service: none.
        /// </summary>
        public object activationKey
        {
            get { return ""; }
        }

        /// <summary>
        /// A further value sent with an activation request.
        /// </summary>
        public string this[string name]
        {
            set { values[name] = value; }
        }

        public bool IsActivated
        {
            get { return false; }
        }

        /// <summary>
        /// A licence that was never activated has no time left.
        /// </summary>
        public bool IsExpired
        {
            get { return !IsActivated || ExpirationDate < DateTime.Now; }
        }

        /// <summary>
        /// No key verifies.
        /// </summary>
        public static bool VerifyLicenseKey(string key)
        {
            return false;
        }

        /// <summary>
        /// Refuses, without calling the activation service: "no key" when no key is set, otherwise
        /// "no key matches".
        /// </summary>
        public string Activate(string url, string password)
        {
            string result = LicenseKey.Length == 0 ? "no key" : "no key matches";
            if (logDelegate != null)
                logDelegate("Activation of key '" + LicenseKey + "' refused: " + result);
            return result;
        }
    }
}
