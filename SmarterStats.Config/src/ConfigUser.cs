/*
 * Holds one stats user's profile, display preferences, password hash and saved report collections,
 * and moves them between a DataRow, an XML writer and the per-site SiteConfigFile store. The
 * static getters each build a fresh SiteConfigFile, fetch the site's user array and scan it,
 * either by case-insensitive user name or for the first site owner. When a site has no owner, an
 * unsaved Administrator user is made up. FillUser and FillRow map the scalar fields to and from a
 * DataRow, while SaveToXmlWriter writes the whole profile, report lists included, as child
 * elements. The Password property and ValidatePassword decode PasswordHash through
 * CryptographyHelper with the instance key, while GetPasswordOldMethod uses the site ID instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using SmarterStats.Data;
using EvbeDex.Common;

namespace SmarterStats.Config
{
	/// <summary>
	/// User that has access to view stats in ss
	/// </summary>
    public class ConfigUser : IComparable
    {
        /// <summary>
        /// Store the user came from; in the code shown it is set only on the Administrator user
        /// that GetSiteOwner and the protected GetOne make up when a site has no owner.
        /// </summary>
        public SiteConfigFile confFile;
        
        public string UserName = string.Empty;
        /// <summary>
        /// Set by FillUser from its argument; Save uses it to choose which site the store loads
        /// before saving.
        /// </summary>
        public int SiteID;
        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        public string Skin = string.Empty;
        /// <summary>
        /// Zero means unset: FillUser replaces it with the first row option of the application
        /// settings, and SaveToXmlWriter leaves the element out.
        /// </summary>
        public int DefaultRowCount = 0;
		/// <summary>
		/// FillUser and FillRow neither read nor write this; it is stored only through
		/// SaveToXmlWriter, which always writes its enum name.
		/// </summary>
		public ReportRequestDateRangeOption DefaultDateRange	= ReportRequestDateRangeOption.Last7Days;
		/// <summary>
		/// Guid of the filter set that GetFilterSetWithDefault falls back to; SaveToXmlWriter skips
		/// it when empty.
		/// </summary>
		public string DefaultFilterSetGuid	= "";
        /// <summary>
        /// Kept as a level name in text; FillUser reads it with "User" as the SafeString second
        /// argument, and the made-up owner gets the name of ConfigAdminSecurityLevels.Admin.
        /// </summary>
        public string SecurityLevel = string.Empty;

        public string Email1 = string.Empty;
        public string Email2 = string.Empty;
        public string Email3 = string.Empty;
        public bool IsSiteOwner = false;
        public bool ShowCharts = true;
        public bool ResolveIPs = false;
		public int WizardStep = 0;
		public bool AutoGenReports = true;

		public int ChartBodyType = 1;

		public bool EnableAnimation = true;

		/// <summary>
		/// Allowed values of ChartPerspective3D; the rotated perspective is the default, and
		/// SaveToXmlWriter writes the field only when it differs from that.
		/// </summary>
		public const string CHARTPERSPECTIVE3D_PERSPECTIVE 				= "P";
		public const string CHARTPERSPECTIVE3D_PERSPECTIVEROTATED			= "PR";
		public const string CHARTPERSPECTIVE3D_PERSPECTIVEHORIZONTALLEFT	= "PHL";
		public const string CHARTPERSPECTIVE3D_PERSPECTIVETILTED			= "PT";
		public string ChartPerspective3D = CHARTPERSPECTIVE3D_PERSPECTIVEROTATED;

		/// <summary>
		/// Allowed values of ChartRenderMethod; JPEG is the default, so SaveToXmlWriter writes the
		/// field only for the other two.
		/// </summary>
		public const string CHARTRENDERMETHOD_JPEG	= "JPEG";
		public const string CHARTRENDERMETHOD_SVG	= "SVG";
		public const string CHARTRENDERMETHOD_PNG	= "PNG";

		public string ChartRenderMethod = CHARTRENDERMETHOD_JPEG;
		public bool ChartRandomColors = false;


        /// <summary>
        /// Key that the Password property and ValidatePassword hand to CryptographyHelper; every
        /// instance starts with the same value.
        /// </summary>
        private string passwordKey = "PASSWORD_KEY_PLACEHOLDER";
        /// <summary>
        /// Stored form of the password; FillUser, FillRow and SaveToXmlWriter copy this value,
        /// never the plain text.
        /// </summary>
        public string PasswordHash = string.Empty;
        /// <summary>
        /// Both an empty hash and a decode call that throws yield an empty string, so callers
        /// cannot tell a missing password from an unreadable one. Setting the property replaces
        /// PasswordHash with the encoded value.
        /// </summary>
        public string Password
        {
            get
            {
                if (PasswordHash.Length == 0)
                    return string.Empty;
                try
                {
                    return CryptographyHelper.DecodeFromBase64(0, passwordKey, PasswordHash);
                }
                catch
                {
                    return string.Empty;
                }
            }
            set
            {
                PasswordHash = CryptographyHelper.EncodeToBase64(0, passwordKey, value);
            }
        }
        /// <summary>
        /// Decodes PasswordHash with the site ID passed in instead of passwordKey, returning an
        /// empty string on an empty hash or a throwing decode. The parameter shadows the SiteID
        /// field, so the field plays no part.
        /// </summary>
        public string GetPasswordOldMethod(int SiteID)
        {
            if (PasswordHash.Length == 0)
                return string.Empty;
            try
            {
                return CryptographyHelper.DecodeFromBase64(0, SiteID, PasswordHash);
            }
            catch
            {
                return string.Empty;
            }
        }

		/// <summary>
		/// Entries are "Group=Value" strings; SaveToXmlWriter splits each one at its first '=' and
		/// tags it Add, or Del for entries in UserExtensionDeletions.
		/// </summary>
		public List<string> UserExtensionAdditions    = new List<string>();
		public List<string> UserExtensionDeletions    = new List<string>();
		/// <summary>
		/// FillUser and FillRow leave these collections alone. SaveToXmlWriter writes scheduled,
		/// custom and favorite reports and then filter sets; ReportItemFilters and GlobalFilters
		/// are not written there.
		/// </summary>
		public List<ConfigScheduledReport>  ScheduledReports = new List<ConfigScheduledReport>();
		public List<CustomReport>			CustomReports = new List<CustomReport>();
		public List<FavoriteReportRequest>	FavoriteReports = new List<FavoriteReportRequest>();
        public ConfigReportItemFilter[] ReportItemFilters = new ConfigReportItemFilter[0];
		public ConfigGlobalFilters[] GlobalFilters = new ConfigGlobalFilters[0];
		public FilterSet[] filterSets = new FilterSet[0];

        public ConfigUser()
        {
        }

		/// <summary>
		/// Linear scan with an exact, case-sensitive guid match that does not stop early. With
		/// duplicate guids the last matching set wins, and null is returned when none matches.
		/// </summary>
		public FilterSet GetFilterSet(string guid)
		{
			FilterSet fs = null;
			foreach (FilterSet set in filterSets)
			{
				if (set.guid == guid) fs = set;
			}
			return fs;
		}
		/// <summary>
		/// Tries the requested guid, then DefaultFilterSetGuid; if neither guid names a set, for
		/// example an unknown guid with an unknown default, the result is still null.
		/// </summary>
		public FilterSet GetFilterSetWithDefault(string guid)
		{
			FilterSet fs = GetFilterSet(guid);
			if (fs == null) fs = GetFilterSet(this.DefaultFilterSetGuid);
			return fs;
		}

        /// <summary>
        /// Orders users by UserName using string.CompareTo, which is culture-sensitive and
        /// case-sensitive. A non-ConfigUser argument throws InvalidCastException, and null throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return UserName.CompareTo(((ConfigUser)obj).UserName);
        }

        #region Personal Settings

        /// <summary>
        /// Joins the non-empty addresses with "; " and leaves no separator for blanks: Email1 "A",
        /// Email2 "" and Email3 "C" give "A; C". All three empty give an empty string.
        /// </summary>
        public string EmailString
        {
            get
            {
                string emails = "";
                if (Email1.Length > 0) emails += Email1;
                if (Email2.Length > 0) emails += (emails.Length > 0 ? "; " : "") + Email2;
                if (Email3.Length > 0) emails += (emails.Length > 0 ? "; " : "") + Email3;
                return emails;
            }
        }

        #endregion

        #region Account Functions
        /// <summary>
        /// Overload that compares the password with exact case.
        /// </summary>
        public static bool ValidatePassword(int SiteID, string UserName, string Password)
        {
            return ValidatePassword(SiteID, UserName, Password, false);
        }
        /// <summary>
        /// Looks the user up by case-insensitive name, so an unknown name gives false. If a stored
        /// hash makes the decode call throw, the result is false; without this check the Password
        /// getter would turn the failure into an empty string that matches an empty supplied
        /// password. With an empty stored hash only an empty supplied password matches. Otherwise
        /// the decoded password is compared, ignoring case only when IgnoreCase is set.
        /// </summary>
        public static bool ValidatePassword(int SiteID, string UserName, string Password, bool IgnoreCase)
        {
            ConfigUser u = GetOne(SiteID, UserName);

            if (u == null)
                return false;

            if (u.PasswordHash.Length > 0)
            {
                try
                {
                    CryptographyHelper.DecodeFromBase64(0, u.passwordKey, u.PasswordHash);
                }
                catch
                {
                    return false;
                }
            }

            return (string.Compare(u.Password, Password, IgnoreCase) == 0);
        }
        #endregion

        #region Save / Load Logic

        /// <summary>
        /// Copies the scalar fields from a user row; PasswordHash takes the stored hash as it is.
        /// Chart perspective, render method, random colors, DefaultDateRange and
        /// DefaultFilterSetGuid keep their current values, and AutoGenReports is set to true
        /// whatever the row holds.
        /// </summary>
        protected internal void FillUser(int siteIDIn, DataRow row)
        {
            SiteID = siteIDIn;
            UserName = DataHelper.SafeString(row["UserName"]);
            PasswordHash = DataHelper.SafeString(row["Password"]);
            Skin = DataHelper.SafeString(row["Skin"]);
            ChartBodyType = DataHelper.SafeInt(row["ChartBodyType"]);
            EnableAnimation = DataHelper.SafeBool(row["EnableAnimation"], true);
            WizardStep = DataHelper.SafeInt(row["WizardStep"]);

            FirstName = DataHelper.SafeString(row["FirstName"]);
            LastName = DataHelper.SafeString(row["LastName"]);

            DefaultRowCount = DataHelper.SafeInt(row["DefaultRowCount"],0);

            Email1 = DataHelper.SafeString(row["Email1"]);
            Email2 = DataHelper.SafeString(row["Email2"]);
            Email3 = DataHelper.SafeString(row["Email3"]);

            SecurityLevel = DataHelper.SafeString(row["SecurityLevel"], "User");
            IsSiteOwner = DataHelper.SafeBool(row["isSiteOwner"], false);
            ShowCharts = DataHelper.SafeBool(row["ShowCharts"], true);
            ResolveIPs = DataHelper.SafeBool(row["ResolveIPs"], false);
            AutoGenReports = true;

            // A zero row count is replaced by the first comma-separated entry of RowOptionsList,
            // so "25,50,100" gives 25. int.Parse throws if that entry is not a whole number.
            if (this.DefaultRowCount == 0)
            {
                string[] vals = AppConfigFile.Settings.RowOptionsList.Split(',');
                DefaultRowCount = int.Parse(vals[0]);
            }
        }
        /// <summary>
        /// Writes the scalar fields back into a row that must already have every column named here.
        /// AutoGenReports is written although FillUser never reads it back, and
        /// DefaultReportRangeDays is always 7 rather than taken from DefaultDateRange.
        /// </summary>
        protected internal void FillRow(ref DataRow row)
        {
            row["UserName"] = UserName;
            row["FirstName"] = FirstName;
            row["LastName"] = LastName;
            row["Password"] = PasswordHash;
            row["Skin"] = Skin;

			row["DefaultRowCount"] = DefaultRowCount;
			row["DefaultReportRangeDays"] = 7;

            row["SecurityLevel"] = SecurityLevel;
            row["Email1"] = Email1;
            row["Email2"] = Email2;
            row["Email3"] = Email3;
            row["SecurityLevel"] = SecurityLevel;
            row["isSiteOwner"] = IsSiteOwner;
            row["ShowCharts"] = ShowCharts;
            row["ResolveIPs"] = ResolveIPs;
			row["AutoGenReports"] = AutoGenReports;
            row["ChartBodyType"] = ChartBodyType;
            row["EnableAnimation"] = EnableAnimation;
            row["WizardStep"] = WizardStep;

        }

        #endregion

        #region Public Static Getters

        /// <summary>
        /// Like each getter below, builds a new SiteConfigFile, asks it for the site's users and
        /// keeps no reference to it.
        /// </summary>
        public static ConfigUser[] GetAllForSite(int SiteID)
        {
            SiteConfigFile _factory = new SiteConfigFile();
            return _factory.GetUsers(SiteID);
        }
        /// <summary>
        /// For an unknown name, returns the site owner when IsImpersonating is true and null
        /// otherwise. The owner may be the made-up, unsaved Administrator.
        /// </summary>
        public static ConfigUser GetOne(int SiteID, string UserName, bool IsImpersonating)
        {
            ConfigUser u = GetOne(SiteID, UserName);
            if (u == null)
            {
                if (IsImpersonating)
                {
                    u = GetSiteOwner(SiteID);
                }
            }
            return u;
            
        }
        /// <summary>
        /// Returns the first user whose name matches with case ignored, or null.
        /// </summary>
        public static ConfigUser GetOne(int SiteID, string UserName)
        {
            SiteConfigFile _factory = new SiteConfigFile();
            ConfigUser[] users = _factory.GetUsers(SiteID);

            foreach (ConfigUser u in users)
            {
                if (string.Compare(u.UserName, UserName, true) == 0)
                    return u;
            }
            return null;
        }

        /// <summary>
        /// Returns the first user flagged IsSiteOwner. If none is flagged, it asserts that the site
        /// is loaded and returns a new Administrator user with the admin level, 25 rows and the
        /// store attached. That user is not saved here; it persists only after Save is called.
        /// </summary>
        public static ConfigUser GetSiteOwner(int SiteID)
        {
            SiteConfigFile _factory = new SiteConfigFile();
            ConfigUser[] users = _factory.GetUsers(SiteID);

            foreach (ConfigUser u in users)
            {
                if (u.IsSiteOwner)
                    return u;
            }

            ConfigUser newUser = new ConfigUser();
            newUser.FirstName = "Administrator";
            newUser.UserName = "Administrator";
            newUser.SiteID = SiteID;
            newUser.DefaultRowCount = 25;
            newUser.IsSiteOwner = true;
            newUser.SecurityLevel = ConfigAdminSecurityLevels.Admin.ToString();
            _factory.AssertLoaded(SiteID);

            newUser.confFile = _factory;

            // no user found, return a new one
            return newUser;
        }
        #endregion

        #region Small Utils Functions
        /// <summary>
        /// Performs the same owner lookup and Administrator fallback as GetSiteOwner; it takes no
        /// user name.
        /// </summary>
        protected static ConfigUser GetOne(int SiteID)
        {
            SiteConfigFile _factory = new SiteConfigFile();
            ConfigUser[] users = _factory.GetUsers(SiteID);

            foreach (ConfigUser u in users)
            {
                if (u.IsSiteOwner)
                    return u;
            }

            ConfigUser newUser = new ConfigUser();
            newUser.FirstName = "Administrator";
            newUser.UserName = "Administrator";
            newUser.SiteID = SiteID;
            newUser.DefaultRowCount = 25;
            newUser.IsSiteOwner = true;
            newUser.SecurityLevel = ConfigAdminSecurityLevels.Admin.ToString();
            _factory.AssertLoaded(SiteID);

            newUser.confFile = _factory;

            // no user found, return a new one
            return newUser;
        }
        /// <summary>
        /// Removal is left entirely to SiteConfigFile.DeleteUser; nothing here checks that the user
        /// exists.
        /// </summary>
        public static void Delete(int siteID, string UserName)
        {
            SiteConfigFile _factory = new SiteConfigFile();
            _factory.DeleteUser(siteID, UserName);
        }
        #endregion

        #region Save User
        /// <summary>
        /// Loads the site for SiteID into a fresh store before saving, so SiteID must be set first;
        /// the store decides how this user is matched and written.
        /// </summary>
        public void Save()
        {
            SiteConfigFile _factory = new SiteConfigFile();
            _factory.AssertLoaded(this.SiteID);
            _factory.SaveUser(this);
        }

        /// <summary>
        /// Writes child elements only, so the caller opens the enclosing element before the call
        /// and closes it afterwards. Optional elements are skipped when they hold their defaults
        /// (empty strings, false flags, zero row count, JPEG, rotated perspective), so a reader
        /// must assume those defaults when an element is missing.
        /// </summary>
        public void SaveToXmlWriter(XmlTextWriter writer)
        {
            writer.WriteElementString("UserName", this.UserName);
            if (this.Skin.Length != 0)
                writer.WriteElementString("Skin", this.Skin.ToString());
            if (this.IsSiteOwner)
                writer.WriteElementString("IsSiteOwner", this.IsSiteOwner.ToString());

            if (this.FirstName.Length > 0)
                writer.WriteElementString("FirstName", this.FirstName);
            if (this.LastName.Length > 0)
                writer.WriteElementString("LastName", this.LastName);
            // Always written, even when empty, and holds the hash rather than the plain password.
            writer.WriteElementString("Password", this.PasswordHash);
            if (this.DefaultRowCount != 0)
                writer.WriteElementString("DefaultRowCount", this.DefaultRowCount.ToString());
            if (this.DefaultFilterSetGuid.Length > 0)
                writer.WriteElementString("DefaultFilterSetGuid", this.DefaultFilterSetGuid);
            writer.WriteElementString("DefaultDateRange", this.DefaultDateRange.ToString());
            
            writer.WriteElementString("SecurityLevel", this.SecurityLevel);
            
            if (this.Email1.Length > 0)
                writer.WriteElementString("Email1", this.Email1);
            if (this.Email2.Length > 0)
                writer.WriteElementString("Email2", this.Email2);
            if (this.Email3.Length > 0)
                writer.WriteElementString("Email3", this.Email3);

            writer.WriteElementString("ShowCharts", this.ShowCharts.ToString());

            if (this.ResolveIPs)
                writer.WriteElementString("ResolveIPs", this.ResolveIPs.ToString());

            writer.WriteElementString("AutoGenReports", this.AutoGenReports.ToString());

			if (this.ChartRenderMethod != CHARTRENDERMETHOD_JPEG)
				writer.WriteElementString("ChartRenderMethod", this.ChartRenderMethod);

			if (this.ChartPerspective3D != CHARTPERSPECTIVE3D_PERSPECTIVEROTATED)
				writer.WriteElementString("ChartPerspective3D", this.ChartPerspective3D);

			if (this.ChartRandomColors)
				writer.WriteElementString("ChartRandomColors", this.ChartRandomColors.ToString());

            writer.WriteElementString("ChartBodyType", this.ChartBodyType.ToString());
            writer.WriteElementString("WizardStep", this.WizardStep.ToString());
            writer.WriteElementString("EnableAnimation", this.EnableAnimation.ToString());
            
            
            // Each entry is split at its first '=' only, so "G=a=b" gives Group "G" and Value
            // "a=b". An entry with no '=' makes the Value line throw IndexOutOfRangeException.
            foreach (string _group in this.UserExtensionAdditions)
            {
                writer.WriteStartElement("UserExtension");
                writer.WriteElementString("Group", _group.Split(new char[] { '=' }, 2)[0]);
                writer.WriteElementString("Operation", "Add");
                writer.WriteElementString("Value", _group.Split(new char[] { '=' }, 2)[1]);
                writer.WriteEndElement();
            }
            
            foreach (string _group in this.UserExtensionDeletions)
            {
                writer.WriteStartElement("UserExtension");
                writer.WriteElementString("Group", _group.Split(new char[] { '=' }, 2)[0]);
                writer.WriteElementString("Operation", "Del");
                writer.WriteElementString("Value", _group.Split(new char[] { '=' }, 2)[1]);
                writer.WriteEndElement();
            }
            
            // Frequency 1 and a DateLastSentUTC of DateTime.MinValue count as defaults and are
            // left out; LastSent uses the sortable "s" format. Addresses, subject and message are
            // trimmed and dropped when blank. EmailFormat is written as its integer value unless
            // it is HtmlPlusPlainText.
            foreach (ConfigScheduledReport _scheduledReport in this.ScheduledReports)
            {
                writer.WriteStartElement("ScheduledReport");
                writer.WriteElementString("Guid", _scheduledReport.GUID);
                writer.WriteElementString("ReportType", _scheduledReport.ReportType);
                writer.WriteElementString("ReportID", _scheduledReport.ReportID);
                if (_scheduledReport.Frequency != 1)
                    writer.WriteElementString("Frequency", _scheduledReport.Frequency.ToString());
                if (_scheduledReport.DateLastSentUTC != DateTime.MinValue)
                    writer.WriteElementString("LastSent", _scheduledReport.DateLastSentUTC.ToString("s"));
                writer.WriteElementString("ShowCharts", _scheduledReport.ShowCharts.ToString());
                if (_scheduledReport.ToAddress.Trim().Length > 0)
                    writer.WriteElementString("ToAddress", _scheduledReport.ToAddress.Trim());
                if (_scheduledReport.CCAddress.Trim().Length > 0)
                    writer.WriteElementString("CCAddress", _scheduledReport.CCAddress.Trim());
                if (_scheduledReport.SubjectOverride.Trim().Length > 0)
                    writer.WriteElementString("SubjectOverride", _scheduledReport.SubjectOverride.Trim());
                if (_scheduledReport.Message.Trim().Length > 0)
                    writer.WriteElementString("Message", _scheduledReport.Message.Trim());
                if (_scheduledReport.EmailFormat != ConfigScheduledReport.EmailFormats.HtmlPlusPlainText)
                    writer.WriteElementString("EmailFormat", ((int)_scheduledReport.EmailFormat).ToString());
                writer.WriteEndElement();
            }
            // Each custom report nests one ReportItem element per request, and every field is
            // written whether empty or not.
            foreach (CustomReport _customReport in this.CustomReports)
            {
                writer.WriteStartElement("CustomReport");
                writer.WriteElementString("Name", _customReport.name);
                writer.WriteElementString("Guid", _customReport.guid);
                writer.WriteElementString("DefaultDateRange", _customReport.defaultDateRange.ToString());
                writer.WriteElementString("LockDateRange", _customReport.lockDateRange.ToString());

                writer.WriteElementString("DefaultFilterSetGuid", _customReport.defaultFilterSetGuid);
                writer.WriteElementString("LockFilterSet", _customReport.lockFilterSet.ToString());
                
                foreach (CustomReportRequest _customReportRequest in _customReport.reportItems)
                {
                    writer.WriteStartElement("ReportItem");
                    writer.WriteElementString("FriendlyName", _customReportRequest.friendlyName);
                    writer.WriteElementString("Guid", _customReportRequest.guid);
                    writer.WriteElementString("FavoriteReportGuid", _customReportRequest.favoriteReportGuid);
                    writer.WriteElementString("Order", _customReportRequest.order.ToString());
                    writer.WriteElementString("ReportId", _customReportRequest.reportId);
                    writer.WriteElementString("ReportType", _customReportRequest.reportType);
                    writer.WriteElementString("DateRangeType", _customReportRequest.dateRangeType.ToString());
                    writer.WriteElementString("RowCount", _customReportRequest.rowCount.ToString());
                    writer.WriteElementString("SortBy", _customReportRequest.sortBy);
                    writer.WriteElementString("ChartType", _customReportRequest.chartType);
                    writer.WriteElementString("ChartValue1", _customReportRequest.chartValue1);
                    writer.WriteElementString("ChartValue2", _customReportRequest.chartValue2);
                    writer.WriteElementString("FilterSetGuid", _customReportRequest.filterSetGuid);
                    writer.WriteElementString("SpiderFilter", _customReportRequest.spiderFilter);

                    writer.WriteEndElement();
                }                
                writer.WriteEndElement();
            }
            // Favorite reports and filter sets write every field unconditionally; each filter
            // string of a set becomes its own FilterItem element, in array order.
            foreach (FavoriteReportRequest _favoriteReport in this.FavoriteReports)
            {
                writer.WriteStartElement("FavoriteReport");
                writer.WriteElementString("FriendlyName", _favoriteReport.friendlyName);
                writer.WriteElementString("Guid", _favoriteReport.guid);
                writer.WriteElementString("ReportID", _favoriteReport.reportId);
                writer.WriteElementString("ReportType", _favoriteReport.reportType);
                writer.WriteElementString("RowCount", _favoriteReport.rowCount.ToString());
                writer.WriteElementString("DateRangeType", _favoriteReport.dateRangeType.ToString());
                writer.WriteElementString("Order", _favoriteReport.order.ToString());
                writer.WriteElementString("SortBy", _favoriteReport.sortBy);
                writer.WriteElementString("ChartType", _favoriteReport.chartType);
                writer.WriteElementString("ChartValue1", _favoriteReport.chartValue1);
                writer.WriteElementString("ChartValue2", _favoriteReport.chartValue2);
                writer.WriteElementString("InteractiveFilePath", _favoriteReport.interactiveFilePath);
                writer.WriteElementString("FilterSetGuid", _favoriteReport.filterSetGuid);
                writer.WriteElementString("SpiderFilter", _favoriteReport.spiderFilter);
                writer.WriteEndElement();
            }
            foreach (FilterSet filterSet in this.filterSets)
            {
                writer.WriteStartElement("FilterSet");
                writer.WriteElementString("Name", filterSet.name);
                writer.WriteElementString("Guid", filterSet.guid);
                foreach (string filter in filterSet.filters)
                {
                    writer.WriteStartElement("FilterItem");
                    writer.WriteElementString("Filter", filter);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Looks the site up through ConfigSite.GetOne on each call; the user caches nothing.
        /// </summary>
        public ConfigSite GetSite()
        {
            return ConfigSite.GetOne(this.SiteID);
        }
    }
}
