/*
 * Points the app and site config files at a temp folder once for the class. It then checks that
 * with no key, or with a key and activation string that still leave the free edition, the limit is
 * not reached with no sites and is reached after one site is saved. It also checks that activating
 * either sample key fails with the invalid-key error, leaving the activation key empty and the
 * edition free.
 */
using System.IO;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using Xunit;
using LicensingRules = SSWeb.HelperClasses.Licensing.Licensing;

namespace Tests.Licensing
{
    /// <summary>
    /// The free edition's rules in Licensing.cs and the activation path, on a config store in a
    /// temporary folder.
    /// </summary>
    public class FreeEditionTests
    {
        static FreeEditionTests()
        {
            // The static constructor runs once for the class, so both tests share one config
            // folder; GetRandomFileName keeps it apart from other runs.
            string folder = Path.Combine(Path.GetTempPath(), "FreeEditionTests" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            AppConfigFile.AppConfigFilename = Path.Combine(folder, "AppConfig.xml");
            SiteConfigFile.SiteConfigFileFormatString = Path.Combine(folder, "Site{0}.xml");
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF", "any activation string")]
        public void FreeEditionAllowsTheFirstSiteAndRefusesTheNext(string licenseKey, string activationKey)
        {
            // Every saved site is deleted first, because the store is shared across cases and a
            // site left by an earlier case would already reach the limit.
            foreach (ConfigSite site in ConfigSite.GetAll())
                ConfigSite.Delete(site.ID);
            LicensingRules.CurrentLicenseKey = licenseKey;
            LicensingRules.CurrentActivationKey = activationKey;
            // The reload comes after both keys are set, so the checks below see this case's key
            // pair.
            LicensingRules.ReloadProductLicense();

            Assert.True(LicensingRules.IsFreeVersion);
            Assert.False(LicensingRules.CheckIsAtOrOverLimit());

            // One saved site is enough to reach the free edition's limit.
            new ConfigSite { ID = 1, ServerID = 1, Name = "first" }.Save();

            Assert.True(LicensingRules.CheckIsAtOrOverLimit());
        }

        [Theory]
        [InlineData("ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF")]
        [InlineData("XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX")]
        public void ActivatingAnyKeyFails(string licenseKey)
        {
            LicensingRules.CurrentLicenseKey = "";
            LicensingRules.CurrentActivationKey = "";
            string errorText;
            ActivationResult result;

            Assert.False(ActivationHelper.Activate(licenseKey, "admin@example.test", "password", out errorText, out result));
            Assert.Equal("ActivationErrorLicenseKeyInvalid", errorText);
            // The stored activation key stays the empty string set above.
            Assert.Equal("", LicensingRules.CurrentActivationKey);
            Assert.True(LicensingRules.IsFreeVersion);
        }
    }
}
