/*
 * Holds the details sent to a license server during activation, serialized as a Request XML
 * element with every field written as an attribute. VerifyAndClean trims surrounding whitespace
 * from each string field, and the three count fields start at -1 and are left unchanged.
 */
using System;
using System.Xml.Serialization;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Class to hold the data passed to the license server
    /// </summary>
    [XmlType("Request")]
    public class ActivationRequest
    {
        #region Private Fields

        #endregion

        #region Public Properties
        [XmlAttribute]
        public string LicenseKey = "";
        [XmlAttribute]
        public string Email = "";
        [XmlAttribute]
        public string Password = "";
        [XmlAttribute]
        public string MasterProductName = "";
        [XmlAttribute]
        public string MasterProductVersion = "";
        [XmlAttribute]
        public string MachineName = "";
        [XmlAttribute]
        public string SqlServer = "";
        [XmlAttribute]
        public int CurrentServers = -1;
        [XmlAttribute]
        public int CurrentSites = -1;
        [XmlAttribute]
        public int CurrentUsers = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ActivationRequest() { }

        #endregion

        public void VerifyAndClean()
        {
            // Each field must be non-null here. The fields start as empty strings, but one set to
            // null by a caller or by deserialization makes Trim throw.
            this.Email = this.Email.Trim();
            this.LicenseKey = this.LicenseKey.Trim();
            this.Password = this.Password.Trim();
            this.MasterProductName = this.MasterProductName.Trim();
            this.MasterProductVersion = this.MasterProductVersion.Trim();
            this.MachineName = this.MachineName.Trim();
            this.SqlServer = this.SqlServer.Trim();
        }
    }
}
