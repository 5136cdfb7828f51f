/*
 * Holds one shared License for the whole application and decides, from the keys stored in
 * AppConfigFile.Settings, which edition and limits apply. The ProductLicense getter builds that
 * license lazily under a lock: a built-in unlimited enterprise license while the beta flag is on
 * and BetaExpiration has not passed, or else a license parsed from the stored activation key with
 * missing product name and version filled in. The key setters save the new key to the settings
 * file and replace the cached license at once, and ReloadProductLicense clears it so the next read
 * rebuilds it. IsLicenseActivated, CheckIsFreeVersion and the site and server limit methods
 * compare that cached license with the stored license key, this machine's name, the product name
 * and the assembly's major version.
 */
using System;
using System.Reflection;
using System.Web;

using EvbeDex.Common;
using EvbeDex.Licensing;
using EvbeDex.Web;

using SmarterStats.Config;

namespace SSWeb.HelperClasses.Licensing
{
    /// <summary>
    /// Used to manage product licensing. This is a singleton class since it has to be shared for all users.
    /// </summary>
    public class Licensing
    {
        /// <summary>
        /// While true and DateTime.Now is at or before BetaExpiration, ProductLicense,
        /// Functionality, IsLicenseActivated and CheckIsFreeVersion all treat the product as a
        /// licensed enterprise edition.
        /// </summary>
        public static bool BetaVersion = false;
        public static DateTime BetaExpiration = new DateTime(2008, 7, 31);
        /// <summary>
        /// Records whether the cached license came from a beta branch; ProductLicense uses it to
        /// rebuild that license once BetaExpiration has passed.
        /// </summary>
        public static bool isBeta = false;
        /// <summary>
        /// License key value that selects the built-in professional license limited to one server
        /// and one site; IsLicenseActivated and CheckIsFreeVersion treat it like an empty key.
        /// </summary>
        public static string FreeKey = "XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX";	// Free Key SmarterStats PRO

        /// <summary>
        /// Only the ProductLicense getter takes this lock; the key setters and ReloadProductLicense
        /// assign _instance directly.
        /// </summary>
        private static object licenseLocker = new object();
        private static License _instance = null;
        public static License ProductLicense
        {
            get
            {
                lock (licenseLocker)
                {
                    // Rebuilds when nothing is cached or when a cached beta license has passed
                    // BetaExpiration; otherwise every caller gets the same object.
                    if (_instance == null || (isBeta && DateTime.Now > BetaExpiration))
                    {
                        // Beta within its expiration: the license is built in memory with -1
                        // limits, which GetLicenseSiteLimit and the limit checks treat as
                        // unlimited.
                        if (BetaVersion == true && DateTime.Now <= BetaExpiration)
                        {
                            _instance = new License("");
                            _instance.CustomerEmail = "freetrial@vendor-services.example";
                            _instance.CustomerID = 41;
                            _instance.ExpirationDate = DateTime.MaxValue;
                            _instance.FunctionalityKey = "ENT";
                            _instance.IsTrialKey = false;
                            _instance.LicenseKey = "";
                            _instance.MachineName = "";
                            _instance.MasterProductName = "SmarterStats";
                            _instance.MasterVersion = "" + 4;
                            _instance.MaxServers = -1;
                            _instance.MaxSites = -1;
                            _instance.MaxUsers = -1;
                            _instance.MaxUsersPerServer = -1;
                            _instance.MaxUsersPerSite = -1;
                            _instance.ProductID = 3;
                            _instance.ProductKeyID = 52;
                            _instance.ProductName = "SmarterStats(tm) Enterprise Edition";
                            _instance.ProductVersion = "4.0";
                            _instance.ServerLicenses = -1;
                            _instance.SiteLicenses = -1;
                            _instance.UserLicenses = -1;
                            isBeta = true;
                        }
                        else
                        {
                            // Outside beta, the license is parsed from the activation key stored
                            // in the settings file.
                            _instance = new License(CurrentActivationKey);

                            if (_instance.MasterProductName.HasValue() == false)
                                _instance.MasterProductName = "SmarterStats";

                            if (_instance.MasterVersion.HasValue() == false || _instance.MasterVersion == "*")
                            {
                                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString(1);
                                _instance.MasterVersion = version;
                            }

                            // The displayed product name and version follow the master values,
                            // whatever the activation key itself carried.
                            _instance.ProductName = _instance.MasterProductName;
                            _instance.ProductVersion = _instance.MasterVersion;

                            isBeta = false;
                        }
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Reads the key from the settings file on each get; the setter saves the key and rebuilds
        /// the cached license immediately instead of waiting for ProductLicense.
        /// </summary>
        public static string CurrentActivationKey
        {
            get
            {
                ConfigSettings settings = AppConfigFile.Settings;
                return settings.ActivationKey;
            }
            set
            {
                ConfigSettings settings = AppConfigFile.Settings;
                settings.ActivationKey = value;
                AppConfigFile.Settings = settings;

                if (BetaVersion == true && DateTime.Now <= BetaExpiration)
                {
					_instance = new License("");
					_instance.CustomerEmail = "freetrial@vendor-services.example";
					_instance.CustomerID = 41;
					_instance.ExpirationDate = DateTime.MaxValue;
					_instance.FunctionalityKey = "ENT";
					_instance.IsTrialKey = false;
					// This beta branch keeps the stored license key and sets master version "3",
					// while the getter's beta branch uses an empty key and "4".
					_instance.LicenseKey = settings.LicenseKey;
					_instance.MachineName = "";
					_instance.MasterProductName = "SmarterStats";
					_instance.MasterVersion = "" + 3;
					_instance.MaxServers = -1;
					_instance.MaxSites = -1;
					_instance.MaxUsers = -1;
					_instance.MaxUsersPerServer = -1;
					_instance.MaxUsersPerSite = -1;
					_instance.ProductID = 3;
					_instance.ProductKeyID = 52;
					_instance.ProductName = "SmarterStats(tm) Enterprise Edition";
					_instance.ProductVersion = "4.0";
					_instance.ServerLicenses = -1;
					_instance.SiteLicenses = -1;
					_instance.UserLicenses = -1;
					isBeta = true;
                }
                else
                {
                    // When the stored license key is the free key, the new activation key is saved
                    // but not parsed; the free professional license is cached and the setter
                    // returns.
                    if (FreeKey == settings.LicenseKey)
                    {
                        _instance = new License("");
                        _instance.CustomerEmail = "freetrial@vendor-services.example";
                        _instance.CustomerID = 41;
                        _instance.ExpirationDate = DateTime.MaxValue;
                        _instance.FunctionalityKey = "PRO";
                        _instance.IsTrialKey = false;
                        _instance.LicenseKey = FreeKey;
                        _instance.MachineName = "";
                        _instance.MasterProductName = "SmarterStats";
                        _instance.MasterVersion = "" + 3;
                        _instance.MaxServers = 1;
                        _instance.MaxSites = 1;
                        _instance.MaxUsers = -1;
                        _instance.MaxUsersPerServer = -1;
                        _instance.MaxUsersPerSite = -1;
                        _instance.ProductID = 3;
                        _instance.ProductKeyID = 52;
                        _instance.ProductName = "SmarterStats(tm) Professional Edition";
                        _instance.ProductVersion = "4.0";
                        _instance.ServerLicenses = 1;
                        _instance.SiteLicenses = 1;
                        _instance.UserLicenses = -1;
                        isBeta = false;

                        return;
                    }

                    // Any other key is parsed as given, without the product name and version
                    // defaults the getter applies.
                    _instance = new License(value);
                    isBeta = false;
                }
            }
        }

        public static void ReloadProductLicense()
        {
            // The next ProductLicense read rebuilds the license from the activation key currently
            // stored.
            _instance = null;
        }

        public static FunctionalityKeyType Functionality
        {
            get
            {
                // Any exception, for example while building ProductLicense, falls back to
                // Professional.
                try
                {
                    if (BetaVersion == true && DateTime.Now <= BetaExpiration)
                        return FunctionalityKeyType.Enterprise;

                    if (FreeKey == CurrentLicenseKey)
                    {
                        return FunctionalityKeyType.Professional;
                    }

                    // Only "ENT", compared without regard to case or surrounding spaces, gives
                    // Enterprise; every other value, including "PRO", gives Professional.
                    switch (ProductLicense.FunctionalityKey.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim())
                    {
                        case "ENT":
                            return FunctionalityKeyType.Enterprise;
                        default:
                            return FunctionalityKeyType.Professional;
                    }
                }
                catch
                {
                    return FunctionalityKeyType.Professional;
                }
            }
        }

        enum activationstate
        {
            notset,
            free,
            licensegood,
            licensefallback
        }
        /// <summary>
        /// Last result logged; a message is written only when the state changes, so repeated calls
        /// with the same outcome log once, and a second fallback reason that follows another logs
        /// nothing.
        /// </summary>
        static activationstate lastLicenseActivatedState = activationstate.notset;
        public static bool IsLicenseActivated
        {
            get
            {
                if (BetaVersion == true && DateTime.Now <= BetaExpiration)
                    return true;

                // An empty or free key counts as activated, meaning the product runs as the free
                // edition rather than falling back.
                if ((FreeKey == CurrentLicenseKey) || String.IsNullOrEmpty(CurrentLicenseKey))
                {
                    if (lastLicenseActivatedState != activationstate.free)
                    {
                        lastLicenseActivatedState = activationstate.free;
                        Global.ActivationLogger("Running as free version.  Key is empty or equal to free key.");
                    }
                    return true;
                }

                // The key carried inside the activation must match the license key field, ignoring
                // case; otherwise the product falls back to free.
                if (ProductLicense.LicenseKey.ToLower(System.Globalization.CultureInfo.InvariantCulture) != CurrentLicenseKey.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License in activation string not equal to license key field.");
                    }
                    return false;
                }

                if (ProductLicense.IsActivated == false)
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License is expired");
                    }
                    return false;
                }

                if (ProductLicense.IsExpired)
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License is trial and is expired");
                    }
                    return false;
                }

                // A mismatch counts only when both names are known; "NOMACHINENAMEAVAILABLE" on
                // either side skips the check. Names compare in upper case, while that marker must
                // match exactly.
                if (WebPath.MachineName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != ProductLicense.MachineName.ToUpper(System.Globalization.CultureInfo.InvariantCulture)
                    && WebPath.MachineName != "NOMACHINENAMEAVAILABLE"
                    && ProductLicense.MachineName != "NOMACHINENAMEAVAILABLE")
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  Machine Name Mismatch");
                    }
                    return false;
                }

                if (ProductLicense.MasterProductName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture) != "SMARTERSTATS")
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License not for SmarterStats, but for " + ProductLicense.MasterProductName);
                    }
                    return false;
                }

                // "*" accepts any version; otherwise the license must name the assembly's major
                // version, e.g. "4" for 4.x.
                if (ProductLicense.MasterVersion != "*" && ProductLicense.MasterVersion != Assembly.GetExecutingAssembly().GetName().Version.ToString(1))
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License Version Mismatch License is for SmarterStats Version " + ProductLicense.MasterVersion);
                    }
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the current license key
        /// </summary>
        public static string CurrentLicenseKey
        {
            get
            {
                // Read from the settings file on each call, so a change saved elsewhere is seen at
                // once.
                ConfigSettings settings = AppConfigFile.Settings;
                return settings.LicenseKey;
            }
            set
            {
                ConfigSettings settings = AppConfigFile.Settings;
                settings.LicenseKey = value;
                AppConfigFile.Settings = settings;

                // Only the free key replaces the cached license here; any other value leaves it
                // until ReloadProductLicense runs or an activation key is set.
                if (FreeKey == value)
                {
                    _instance = new License("");
                    _instance.CustomerEmail = "freetrial@vendor-services.example";
                    _instance.CustomerID = 41;
                    _instance.ExpirationDate = DateTime.MaxValue;
                    _instance.FunctionalityKey = "PRO";
                    _instance.IsTrialKey = false;
                    _instance.LicenseKey = FreeKey;
                    _instance.MachineName = "";
                    _instance.MasterProductName = "SmarterStats";
                    _instance.MasterVersion = "" + 3;
                    _instance.MaxServers = 1;
                    _instance.MaxSites = 1;
                    _instance.MaxUsers = -1;
                    _instance.MaxUsersPerServer = -1;
                    _instance.MaxUsersPerSite = -1;
                    _instance.ProductID = 3;
                    _instance.ProductKeyID = 52;
                    _instance.ProductName = "SmarterStats(tm) Professional Edition";
                    _instance.ProductVersion = "4.0";
                    _instance.ServerLicenses = 1;
                    _instance.SiteLicenses = 1;
                    _instance.UserLicenses = -1;
                }
            }
        }

        /// <summary>
        /// Gets whether or not the current version is a free version and not activated
        /// </summary>
        public static bool IsFreeVersion
        {
            get
            {
                try
                {
                    // Any exception, such as a failure while building ProductLicense, makes the
                    // product count as free.
                    return CheckIsFreeVersion(CurrentLicenseKey, ProductLicense);
                }
                catch
                {
                    return true;
                }
            }
        }

        public static bool CheckIsFreeVersion()
        {
            return CheckIsFreeVersion(CurrentLicenseKey, ProductLicense);
        }

        public static bool CheckIsFreeVersion(string licenseKeyStr, License productLicense)
        {
            // Checks run in order and the first match decides; an active beta is never free,
            // whatever the keys hold.
            if (BetaVersion == true && DateTime.Now <= BetaExpiration)
                return false;

            // License Key is blank and definitely free
			if (licenseKeyStr.HasValue() == false || licenseKeyStr == FreeKey)
				return true;

            // License Key is set but no actual license to go with it
            if (productLicense == null)
                return true;

            // License Key is set but actual license is invalid
            if (productLicense.LicenseKey.HasValue() == false)
                return true;

            // License key is not free but master version does not match field.
            // Go to free until we refresh the license from the tool.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString(1);
            // Same major-version rule as IsLicenseActivated: "*" or an exact match such as "4"
            // passes.
            if (productLicense.MasterVersion != version && productLicense.MasterVersion != "*")
                return true;

            // License is expired
            if (productLicense.IsExpired)
                return true;

            return false;
        }

        public static bool CheckIsOverLimit()
        {
            return CheckIsOverLimit(CurrentLicenseKey, ProductLicense);
        }

        public static bool CheckIsOverLimit(string licenseKeyStr, License productLicense)
        {
            // Example: MaxSites 5 with 5 configured sites gives false here but true from
            // CheckIsAtOrOverLimit; with 6 sites both return true.
            int licenseSiteLimit = GetLicenseSiteLimit(licenseKeyStr, productLicense);

            // -1 means unlimited, so neither limit check ever reports over limit.
            if (licenseSiteLimit == -1)
                return false;

            // Loads every configured site on each call just to count them.
            int siteCount = ConfigSite.GetAll().Length;

            return (siteCount > licenseSiteLimit);
        }

        public static bool CheckIsAtOrOverLimit()
        {
            return CheckIsAtOrOverLimit(CurrentLicenseKey, ProductLicense);
        }

        public static bool CheckIsAtOrOverLimit(string licenseKeyStr, License productLicense)
        {
            int licenseSiteLimit = GetLicenseSiteLimit(licenseKeyStr, productLicense);
            if (licenseSiteLimit == -1)
                return false;

            int siteCount = ConfigSite.GetAll().Length;

            return (siteCount >= licenseSiteLimit);
        }
        
        public static int GetLicenseSiteLimit(string licenseKeyStr, License productLicense)
        {
            // Free versions keep 1; a licensed version takes MaxSites as is, which may be -1 for
            // unlimited.
            int licenseSiteLimit = 1; // Always at least one.
            bool thisIsFreeVersion = CheckIsFreeVersion(licenseKeyStr, productLicense);

            if (thisIsFreeVersion == false)
                licenseSiteLimit = productLicense.MaxSites;

            return licenseSiteLimit;
        }

        public static int GetLicenseServerLimit(string licenseKeyStr, License productLicense)
        {
            bool thisIsFreeVersion = CheckIsFreeVersion(licenseKeyStr, productLicense);
            if (thisIsFreeVersion)
                return 1;

            // Any MaxServers other than -1 gives 1, not the licensed count; only -1 passes through
            // as unlimited.
            if (productLicense.MaxServers != -1)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Private constructor: every member is static, so no instance is ever created.
        /// </summary>
        private Licensing()
		{
		}
    }
}
