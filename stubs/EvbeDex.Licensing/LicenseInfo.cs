// Stands in for EvbeDex.Licensing.LicenseInfo, the licensing library's key look-up at the vendor
// activation service. This one calls no service: every look-up reports an error.
namespace EvbeDex.Licensing
{
    /// <summary>
    /// What the activation service knows of a licence key.
    /// </summary>
    public class LicenseInfo
    {
        public bool error;
        public bool exists;
        public LicensePurchaseType purchaseType = LicensePurchaseType.None;

        /// <summary>
        /// Fails as though the service could not be reached; no call is made.
        /// </summary>
        public void GetLicenseInformation(string url, string licenseKey)
        {
            error = true;
            exists = false;
        }
    }
}
