using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Web;

using EvbeDex.Common;
using EvbeDex.Common.Text;
using EvbeDex.Ftp;
using EvbeDex.Licensing;
using EvbeDex.Web;
using EvbeDex.Web.WebServices;

using SSWeb.HelperClasses.DnsLib;
using SSWeb.HelperClasses.Licensing;

using SmarterStats.Config;
using SmarterStats.Data.Events;

namespace SSWeb.HelperClasses
{
	/// <summary>
    /// Handles daily running processing of reminders and stat feedback
	/// </summary>
	public class SendDailyData
	{
        private Thread runThread;
        private bool isRunning;

        /// <summary>
        /// DateTime.MinValue until Run starts; Run sets it to now so the first pass runs
        /// immediately.
        /// </summary>
        DateTime nextCheckTime = DateTime.MinValue;

        /// <summary>
        /// Starts processing daily information on a background thread.
        /// </summary>
        public void Start()
        {
            // Start is a no-op after the first call, so only one daily loop runs per instance.
            if (runThread != null)
                return;

            runThread = new Thread(Run);
            runThread.Start();
        }

        /// <summary>
        /// Stops processing daily information.
        /// </summary>
        public void Stop()
        {
            isRunning = false;
        }

        /// <summary>
        /// Daily processing loop
        /// </summary>
        private void Run()
        {
            // We want to start soon looking to see if we have missed doing something
            // but still don't want to take over at the start if there is an issue.
            Thread.Sleep(30000);

            // isRunning is set only after the delay. A Stop call made during the first 30 seconds
            // is overwritten and does not end the loop.
            isRunning = true;
            nextCheckTime = DateTime.Now;

            while (isRunning)
            {
                if (nextCheckTime <= DateTime.Now)
                {
                    // 1. Process Remote Reminders (news, warnings)
                    GetNewReminders();

                    // 2. Send Data
					SendData();

                    // 3. Key Revocation Check (conflict revocation or expiration)
                    PerformLicensingCheck();

                    // 4. Update ST Content (support links, keyword pro links, etc.)
                    UpdateSTContent();

                    // The next pass is scheduled one day after this one finished, so the start
                    // time drifts later by the length of each pass.
                    nextCheckTime = DateTime.Now.AddDays(1);
                }

                // This waits about five minutes in one-second steps, so Stop takes effect within
                // roughly a second.
                for (int index = 0; index < 300; index++)
                {
                    if (isRunning)
                        Thread.Sleep(1000); // Skip sleeping once the thread should no longer be running
                }
            }
        }

        public static void GetNewReminders()
        {
            try
            {
                var random = new Random();
                // Next(0, 50) picks one of hosts a0 to a49, spreading daily calls across servers.
                var nextNumber = random.Next(0, 50);
                var url = string.Format("https://a{0}.vendor-services.example/Activation.asmx", nextNumber);
                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                var key = Licensing.Licensing.ProductLicense.LicenseKey;

                var result = GetData.GetStatsData(url, key, Environment.MachineName, version);

                if (result.IsSuccessful)
                {
                    bool updated = false;
                    var settings = AppConfigFile.Settings;

                    foreach (var reminder in result.Reminders)
                    {
                        // Reminder IDs already stored are skipped, so each remote reminder is
                        // added only once. The settings are written back only when something new
                        // was added.
                        if (!AppConfigFile.Settings.UsedReminderIdList.Contains(reminder.ReminderID))
                        {
                            EventInterfaceHelper.AddManualReminder(reminder.subject, reminder.body, "Administrator", false);
                            updated = true;
                            settings.UsedReminderIdList.Add(reminder.ReminderID);
                        }
                    }

                    if (updated)
                        AppConfigFile.Settings = settings;
                }
            }
            catch
            {
                // Ignore all exceptions at this time.
            }
        }

		/// <summary>
		/// Sends daily stats data to the activation service
		/// </summary>
        /// <returns>Always true.</returns>
		private bool SendData()
		{
            string sendStatus = "";
            ConfigSettings settings = AppConfigFile.Settings;
            try
            {
                // Make a secure request to our server.
                sendStatus = DailyStats.SendStatsData(UrlHelper.ActivationUrlS,
                    ConfigServer.GetAll().Length, 
                    ConfigSite.GetAll().Length,
                    Licensing.Licensing.ProductLicense.LicenseKey,
                    Environment.MachineName.ToUpper(),
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                    Licensing.Licensing.CurrentActivationKey);
            }
            catch
            {
                // Always ignore
            }

			return true;
		}

        /// <summary>
        /// Performs license checks for two notifications:
        /// 1. Automatic revocation published through DNS TXT records
        /// 2. License expiration notification
        /// </summary>
        private void PerformLicensingCheck()
        {
            // Free installations have no paid key to revoke or to expire.
            if (Licensing.Licensing.IsFreeVersion)
                return;

            try
            {
                bool licenseRevoked = false;
                // Revocation is published as DNS TXT records under a host name built from the
                // license key. A record counts only if it verifies as a signature of "REVOKE" plus
                // the key.
                string lkrlHost = "LK" + Licensing.Licensing.CurrentLicenseKey + ".LKRL.vendor-services.example";
                string lkrlResolve;

                string[] records = TXTRecordLookup.GetTxtRecords(lkrlHost);
                foreach (string record in records)
                {
                    lkrlResolve = record;
                    if (Encryption.Verify("REVOKE" + Licensing.Licensing.CurrentLicenseKey, lkrlResolve))
                    {
                        licenseRevoked = true;
                        break;
                    }
                }

                if (licenseRevoked)
                {
                    EventInterfaceHelper.AddManualReminder(ResourceManager.GetGlobalResourceString("@LicenseConflictSubject"),
                        ResourceManager.GetGlobalResourceString("@LicenseConflictMessage") + "\r\n\r\n" + ResourceManager.GetGlobalResourceString("@ContactEvbeDex"),
                        "Administrator",
                        false);
                    // The activation key is cleared and the cache dropped, so the next license
                    // read falls back to free. The header counter forces the page headers to
                    // refresh.
                    Licensing.Licensing.CurrentActivationKey = string.Empty;
                    Licensing.Licensing.ReloadProductLicense();
                    CustomStatsPage.RefreshApplicationFriendlyName();
                    Global.refreshPageHeaderCounter = 100;
                    return;
                }
            }
            catch
            {
                // Ignore exception as we don't want this to cause issues in daily processing.
            }

            // Evaluation Expiration Check
            try
            {
                // Expiration information
                DateTime expirationDate = Licensing.Licensing.ProductLicense.ExpirationDate;
                // While running on the beta license, the beta end date is used instead of the
                // license's own date.
                if (Licensing.Licensing.isBeta)
                    expirationDate = Licensing.Licensing.BetaExpiration;

                if (expirationDate > DateTime.Now)
                {
                    // The warning is sent only in the last three days before expiry, and again on
                    // each daily pass in that window.
                    if (expirationDate < DateTime.Now.AddDays(3))
                    {
                        // Partial days round up; for example, 1.5 days left gives (int)1.5 + 1 =
                        // 2.
                        int diffToShow = (int)(expirationDate - DateTime.Now).TotalDays + 1;
                        string body = string.Format(ResourceManager.GetGlobalResourceString("@LicenseExpirationBody"), Licensing.Licensing.ProductLicense.LicensePurchaseType.ToString(), diffToShow);

                        EventInterfaceHelper.AddManualReminder(ResourceManager.GetGlobalResourceString("@LicenseExpirationSubject"),
                            body, "Administrator", false);
                    }
                }
            }
            catch
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Retrieves the latest product content variables (keyword, product, company and help links) from the
        /// product info service and saves them. The update runs at most once every seven days.
        /// </summary>
        private static void UpdateSTContent()
        {
            // If we updated less than our weekly limit ago then skip
            if (Global.Content_LastUpdate.AddDays(7) > DateTime.UtcNow)
                return;

			Random random = new Random();
			int nextNumber = random.Next(0, 50);

			// Web.config SSWeb.ProductInfoUrl, when set, replaces the vendor host (a run reaches no outside host).
			string url = System.Configuration.ConfigurationSettings.AppSettings["SSWeb.ProductInfoUrl"] ?? string.Format("https://a{0}.vendor-services.example/ProductInfo.asmx", nextNumber);

            try
            {
                ProductInfo productInfo = new ProductInfo();
                productInfo.Url = url;

                List<string> productVariableList = new List<string>();

                // Fill product variable list
                productVariableList.Add("MasterProductName=SmarterStats");
                productVariableList.Add("Version=" + EvbeDex.Web.Controls.ProductNameAndVersion.ProductVersion.ToString(3));
                if (CustomPage.HasEnterpriseFunctionality)
                    productVariableList.Add("Edition=Ent");
                else if (Licensing.Licensing.BetaVersion && Licensing.Licensing.BetaExpiration > DateTime.UtcNow)
                    productVariableList.Add("Edition=Beta");
                else if (Licensing.Licensing.IsFreeVersion)
                    productVariableList.Add("Edition=Free");
                else
                    productVariableList.Add("Edition=Pro");

                // Call webservice interface
                string[] productVariables = productInfo.GetProductVariables(productVariableList.ToArray());

                // Update content as required
                foreach (string currentVariable in productVariables)
                {
                    // A limit of 2 keeps any further '=' in the value; "a=b=c" gives key "a" and
                    // value "b=c". With empty entries removed, "key=" yields one part and is
                    // skipped.
                    string[] keyValuePair = currentVariable.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValuePair.Length == 2)
                    {
                        switch (keyValuePair[0].ToLowerInvariant())
                        {
                            case "stats_keywordtext":
                                Global.Content_KeywordText = keyValuePair[1];
                                break;

                            case "stats_keywordurl":
                                Global.Content_KeywordUrl = keyValuePair[1];
                                break;

                            case "stats_producturl":
                                Global.Content_ProductUrl = keyValuePair[1];
                                break;

                            case "companylinktext":
                                Global.Content_CompanyText = keyValuePair[1];
                                break;

                            case "companylinkurl":
                                Global.Content_CompanyUrl = keyValuePair[1];
                                break;

                            case "stats4_basehelpurl":
                                Global.Content_BaseHelpUrl = keyValuePair[1];
                                break;

                            default:
                                // Unknown variables are ignored.
                                break;
                        }
                    }
                }
            }
            catch
            {
                // Ignore for now.
            }

            // Set time of last update
            Global.Content_LastUpdate = DateTime.UtcNow;
            Global.ContentSave();
        }
    }
}
