// Stand-in for the Nevron chart library's licence classes (Nevron.NLicense, Nevron.NLicenseManager),
// as Global.asax.cs SetNevronLicense calls them. The stand-in has no licensing of its own: it keeps
// the licence it is given.
namespace Nevron
{
    /// <summary>
    /// A licence key for the chart library.
    /// </summary>
    public class NLicense
    {
        private string key;

        public NLicense(string key)
        {
            this.key = key;
        }
    }

    /// <summary>
    /// Holds the licence set for the application.
    /// </summary>
    public class NLicenseManager
    {
        private static NLicenseManager instance = new NLicenseManager();
        private NLicense license;
        private bool lockLicense;

        public static NLicenseManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Sets the licence; once locked it is kept.
        /// </summary>
        public void SetLicense(NLicense license)
        {
            if (!lockLicense)
                this.license = license;
        }

        public bool LockLicense
        {
            set { lockLicense = value; }
        }
    }
}
