/*
 * Background loop that, for leased product licenses, re-activates the license on a schedule and
 * emails a warning when activation fails. Start creates the thread once; Run waits 30 seconds,
 * loads the next check time from the app config, then wakes about every five minutes. A successful
 * check moves the next one a day ahead, and a failed one moves it an hour ahead and sends a
 * notification. Each new time is saved back to the config so it survives restarts.
 */
namespace SSWeb.HelperClasses
{
    using System;
    using System.Threading;
    using System.Web.Mail;
    using SmarterStats.Config;
    using SSWeb.HelperClasses.Licensing;

    public class LeaseCheckerThread
    {
        Thread runThread;
        bool isRunning;
        DateTime nextCheckTime = DateTime.MinValue;
        
        public void Start()
        {
            // A second Start call does nothing, even after Stop, since the thread field is never
            // cleared.
            if (runThread == null)
            {
                runThread = new Thread(new ThreadStart(Run));
                runThread.Start();
            }
        }
        
        public void Stop()
        {
            // Only clears the flag; the loop notices within about a second because the sleep loop
            // below checks the flag before each one-second sleep.
            isRunning = false;
        }
        
        private void Run()
        {
            // give the app some time to start up
            Thread.Sleep(30000);
            isRunning = true;

            LoadNextCheckTime();

            while (isRunning)
            {
                bool isLeasedProductLicense = (Licensing.Licensing.ProductLicense.LicensePurchaseType == 
                    EvbeDex.Licensing.LicensePurchaseType.Leased);

                // nextCheckTime starts at MinValue, so with nothing saved the first pass checks
                // right away.
                if (isLeasedProductLicense && nextCheckTime <= DateTime.Now)
                {
                    bool success = CheckLeaseStatus();
                    
                    if (success)
                        nextCheckTime = DateTime.Now.AddDays(1);
                    else
                    {
                        nextCheckTime = DateTime.Now.AddHours(1);
                        SendNotification();
                    }

                    SaveNextCheckTime();
                }
                
                // 300 one-second sleeps give a five-minute cycle that still reacts quickly to
                // Stop.
                for (int i = 0; i < 300; i++)
                {
                    if (isRunning)
                        Thread.Sleep(1000);
                }
            }
        }

        private void LoadNextCheckTime()
        {
            try
            {
                ConfigSettings cfg = AppConfigFile.Settings;
                string nextCheckString = cfg.NextLeaseAutomaticActivation;

                // An empty saved value keeps MinValue, and a value that fails to parse is
                // swallowed by the catch with the same result.
                if (nextCheckString.Length > 0)
                    nextCheckTime = DateTime.Parse(nextCheckString);

                AppConfigFile.Settings = cfg;
            }
            catch { }
        }
        
        private void SaveNextCheckTime()
        {
            try
            {
                ConfigSettings cfg = AppConfigFile.Settings;
                // Stored as short date plus short time, which LoadNextCheckTime reads back with
                // DateTime.Parse under the current culture; seconds are dropped.
                cfg.NextLeaseAutomaticActivation = nextCheckTime.ToShortDateString() + " " + nextCheckTime.ToShortTimeString();
                AppConfigFile.Settings = cfg;
            }
            catch { }
        }
        
        private void SendNotification()
        {
            try
            {
                ConfigSettings cfg = AppConfigFile.Settings;
                DateTime expirationDate = Licensing.Licensing.ProductLicense.ExpirationDate;
                string lastNotificationDateString = cfg.LastLeaseExpirationNotificationDate;
                DateTime lastNotificationDate = DateTime.MinValue;

                if (lastNotificationDateString.Length > 0)
                    lastNotificationDate = DateTime.Parse(lastNotificationDateString);
                
                // Only the calendar day is compared, so once a warning for an expiration date is
                // recorded, later failed checks send nothing more for that date.
                if (expirationDate.Year == lastNotificationDate.Year
                    && expirationDate.Month == lastNotificationDate.Month
                    && expirationDate.Day == lastNotificationDate.Day)
                    return;

                string smtpServer = cfg.ProblemSMTPServer;
                string recipient = cfg.ProblemEmailAddress;
                // With no SMTP server configured no mail is sent; the recipient is not checked.
                if (smtpServer.Length == 0)
                    return;
                
                // The last-notified date is written only after a successful send, so a failed send
                // is retried on the next failed check.
                bool success = SendLeaseExpirationNotification(smtpServer, recipient, expirationDate);
                if (success)
                    cfg.LastLeaseExpirationNotificationDate = expirationDate.ToShortDateString()
                        + " " + expirationDate.ToShortTimeString();
                
                AppConfigFile.Settings = cfg;
            }
            catch { }
        }
        
        private bool SendLeaseExpirationNotification(string smtpServer, string recipient, DateTime expirationDate)
        {
            try
            {
                SmtpMail.SmtpServer = smtpServer;
                MailMessage message = new MailMessage();
                message.From = "support@vendor.example";
                message.To = recipient;
                message.Subject = "Lease expiration notification";
                message.Body = "The lease for SmarterTicket is set to expire on " + expirationDate.ToShortDateString();

                SmtpMail.Send("support@vendor.example", recipient, message.Subject, message.Body);
            }
            catch(Exception ex)
            {
                string message = ex.Message;
                return false;
            }

            return true;
        }
        
        private bool CheckLeaseStatus()
        {
            bool valid = false;
            string errorMessage = "";
            ActivationResult result = null;            
            ConfigSettings cfg = AppConfigFile.Settings;
            
            // Up to three attempts, but only an exception leads to another try; a normal true or
            // false result ends the loop at once. The last outcome is recorded in
            // LastActivationResult, and the config is saved once after the loop.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    valid = Licensing.ActivationHelper.Activate(Licensing.Licensing.CurrentLicenseKey, "", "", 
                        out errorMessage, out result);

                    if (valid)
                        cfg.LastActivationResult = "Success";
                    else
                        cfg.LastActivationResult = "Error: " + result.ResultMessage;
                }
                catch(Exception ex)
                {
                    cfg.LastActivationResult = String.Format("Error: {0}", ex.Message);
                    errorMessage = String.Format("Error: {0}", ex.Message);
                    continue;
                }

                break;
            }

            AppConfigFile.Settings = cfg;
            return valid;
        }
    }
}
