/*
 * Reads integer application settings from the config file's appSettings section and falls back to
 * fixed defaults.
 */
namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Proxy for extracted XML properties
    /// </summary>
    public sealed class XmlAppSettings
    {
        #region Constructors
        /// <summary>
        /// Private constructor, so the class is used only through its static properties.
        /// </summary>
        private XmlAppSettings() { }
        #endregion

        #region Properties
        public static int QueryTimeoutSeconds
        {
            get
            {
                try
                {
                    // A missing key gives null, so int.Parse throws and the catch returns 600, as
                    // it does for text that is not a number.
                    return int.Parse(System.Configuration.ConfigurationSettings.AppSettings["SSWeb.QueryTimeoutSeconds"]);
                }
                catch
                {
                    return 600;
                }
            }
        }

        public static int LoggingLevel
        {
            get
            {
                try
                {
                    // Missing or non-numeric values give -1.
                    return int.Parse(System.Configuration.ConfigurationSettings.AppSettings["SSWeb.LoggingLevel"]);
                }
                catch
                {
                    return -1;
                }
            }
        }
        #endregion
    }
}
