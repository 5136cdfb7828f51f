/*
 * Holds the program-wide settings as public fields and moves them to and from a DataSet. The
 * DataSet has a Settings table read and written at row 0. It also has five extension categories,
 * each stored as one intermediate row under that settings row, with one child row per extension.
 * Construction ends with LoadDefaults, so a new object starts with built-in values.
 * LoadFromDataSet overwrites the fields from the stored row, or falls back to LoadDefaults when
 * the Settings table is empty, and SaveToDataSet writes the settings back and rebuilds the
 * extension tables. The two passwords pass through CryptographyHelper and the reminder ids through
 * a comma-joined string, so load and save must stay symmetric.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using EvbeDex.Common;

namespace SmarterStats.Config
{
#region ConfigSettings
	/// <summary>
	/// Instances can only be created inside this assembly or by subclasses, because the constructor
	/// is protected internal. Callers read and write the public fields directly, and changes
	/// persist only when SaveToDataSet is called with the backing DataSet.
	/// </summary>
	public class ConfigSettings
	{
		#region SmarterStats Settings
		//Main Settings
		public string SmarterStatsAdmin;
		/// <summary>
		/// Kept as plain text in memory. Only the encoded form reaches the SmarterStatsPasswordEnc
		/// column, and the plain SmarterStatsPassword column is read only as a fallback when the
		/// encoded one is blank.
		/// </summary>
		public string SmarterStatsPassword; //Initial Password Entered
		public int WelcomeWizardProgress;
		public bool SendProblemEmails;
		public string ProblemEmailAddress;
		public string ProblemSMTPServer;
		public bool AllowMarketing;
		public string DefaultSmarterLogDir;

		//Global Settings
		public bool SidebarEnabled;
		public bool SidebarUpdateAlertsEnabled;
		public bool SidebarHelpEnabled;
		public bool LicensingScreenShown;
		public bool LocalHostDeleted;
		public string WebServiceAuthorizationCode;
		public bool ShowAutoReminderPopups;
		/// <summary>
		/// Ids of the reminders already fetched from the daily data service, kept as a comma list
		/// in the UsedReminderIdList column.
		/// </summary>
		public List<int> UsedReminderIdList;

		//Server Defaults
		public int DefaultSessionTimeout;
		public int DefaultMaxSessionsPerSite;
		public int DefaultReaderTimeSlice;
		public int DefaultReaderThreads;
		public string DefaultBasePriority;
		public int DefaultRowsBeforeSleep;
		public int DefaultRowSleepTime;
		public int DefaultDebugLevel;
		public int DefaultCompressLevel;
		public int DefaultIdleLoopsTime;
		/// <summary>
		/// Both import times are kept as display text such as "11:59 PM" and are never parsed in
		/// this class, so any format check must happen where they are used.
		/// </summary>
		public string DefaultImportTimeDayTo;
		public string DefaultImportTimeDayFrom;
		public int DefaultTimeZone;

		//Looknfeel
		public string Skin;
		public bool AllowSkinOverrideBySite;
		public bool AllowSkinOverrideByUser;
		public int RowsPerPage;

		//Site Defaults:
		public int DefaultMaxMonthsHistory;
		public int DefaultMaxSpaceMegs;
		public int DefaultLogFileDays;
		public int DefaultSmarterLogFileMonths;
		public string DefaultDocument;
		public int DefaultTimeZoneIndex;
		public int DefaultCustomReportItemLimit;
		public int DefaultStandardReportDayRange;
		public int DefaultCustomReportDayRange;
		public int StandardFontSize;

		/// <summary>
		/// One comma-separated string of numbers; nothing here splits or validates it, so whatever
		/// is saved is handed back unchanged on load.
		/// </summary>
		public string RowOptionsList;

		//Reverse DNS:
		public int DefaultNumberOfIPToResolve;
		public int DefaultNumberOfMiliSecondsToTryResolveIP;
		public int MaxThreadsToResolveAtOnce;
		public int DefaultLengthToKeepDNSCache;

		//Email Settings:
		public string DefaultSMTPServer;
		public string FromEmailAddress;
		public bool EnableSmtpAuth;
		public string SmtpAuthUsername;
		public string SmtpAuthPassword;

		public int EmailReportsSleepTime;
		public int EmailReportsSendInterval;
		public bool EmailReportsSendErrorEmails;
		public string EmailReportsTotalTimeToProcess;
		public int EmailReportsThreadsToRunAtOnce;

		//Licensing
		public string LicenseKey;
		public string ActivationKey;

		/// <summary>
		/// Stored as text rather than a DateTime; the initial value is DateTime.MinValue formatted
		/// with the current culture, so code parsing it back must use a compatible culture.
		/// </summary>
		public string NextLeaseAutomaticActivation; //Date that we will check to see if we can automatically activate the key
		public string LastLeaseExpirationNotificationDate; //Has this key sent a notification about expiring yet?
		public string LastActivationResult;
		public string ExpirationNotification;
		#endregion
		
		//Extensions:
		public ArrayList PageExtensions;
		/// <summary>
		/// The default lists hold dot-prefixed strings such as ".aspx". SaveToDataSet casts every
		/// entry to string, so adding any other object type makes the save throw
		/// InvalidCastException.
		/// </summary>
		public ArrayList DynamicPageExtensions;
		public ArrayList DownloadExtensions;
		public ArrayList DocumentExtensions;
		public ArrayList HackAttemptExtensions;
		public ArrayList ImageExtensions;

		//**************************************************
		protected internal ConfigSettings()
		{
			// Every value set in this block is set again by the LoadDefaults call at the end.
			// After construction the object therefore holds exactly the LoadDefaults values, and
			// HackAttemptExtensions is the one list that keeps the empty instance created here.
			SmarterStatsAdmin = "admin";
			SmarterStatsPassword = "admin";
			StandardFontSize = 7;
			ProblemEmailAddress = "administrator@example.com";
			ProblemSMTPServer = "127.0.0.1";
			AllowMarketing = true;
			DefaultSmarterLogDir = "C:\\SmarterLogs\\";
			SidebarEnabled = true;
			SidebarUpdateAlertsEnabled = true;
			SidebarHelpEnabled = true;
			WebServiceAuthorizationCode = "";

			DefaultSessionTimeout = 15;
			DefaultMaxSessionsPerSite = 100000;
			DefaultReaderTimeSlice = 15;
			DefaultReaderThreads = 1;
			DefaultBasePriority = "normal";
			DefaultRowsBeforeSleep = 500;
			DefaultRowSleepTime = 1;
			DefaultDebugLevel = 10;
			DefaultCompressLevel = 5;
			DefaultIdleLoopsTime = 15;
			DefaultImportTimeDayTo = "11:59 PM";
			DefaultImportTimeDayFrom = "12:00 AM";
			Skin = "Horizon";
			RowsPerPage = 25;
			DefaultMaxMonthsHistory = 6;
			DefaultMaxSpaceMegs = 100;
			DefaultDocument = "index.htm;index.html;default.asp;default.aspx";
			DefaultTimeZoneIndex = -1;
			DefaultCustomReportItemLimit = 10;
			DefaultStandardReportDayRange = 62;
			DefaultCustomReportDayRange = 62;

			RowOptionsList = "10,25,50,100,500,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000";

			/* Reverse DNS */
			DefaultNumberOfIPToResolve = -1;
			DefaultNumberOfMiliSecondsToTryResolveIP = 4000;
			MaxThreadsToResolveAtOnce = 100;
			DefaultLengthToKeepDNSCache = 300;

			/* Email Settings */
			DefaultSMTPServer = "127.0.0.1";
			FromEmailAddress = string.Empty;
			SmtpAuthUsername = string.Empty;
			SmtpAuthPassword = string.Empty;

			EmailReportsSleepTime = 25;
			EmailReportsSendInterval = 4;
			EmailReportsTotalTimeToProcess = string.Empty;
			EmailReportsThreadsToRunAtOnce = 4;

			//Licensing
			LicenseKey = string.Empty;
			ActivationKey = string.Empty;
			NextLeaseAutomaticActivation = DateTime.MinValue.ToString();
			LastLeaseExpirationNotificationDate = DateTime.MinValue.ToString();
			LastActivationResult = string.Empty;
			ExpirationNotification = string.Empty;

			/* Config Data */
			PageExtensions = new ArrayList();
			DynamicPageExtensions = new ArrayList();
			DownloadExtensions = new ArrayList();
			DocumentExtensions = new ArrayList();
			HackAttemptExtensions = new ArrayList();
			ImageExtensions = new ArrayList();

			// Must remain last. It replaces the empty extension lists above with fresh default
			// ArrayLists, and it resets the fields assigned earlier.
			LoadDefaults();
		}

		//**************************************************
		protected internal void LoadFromDataSet(DataSet ConfigDataSet)
		{

			// Copies row 0 of the Settings table into the fields, then refills the extension
			// lists. The DataSet must contain the Settings table and all five extension tables;
			// the Tables indexer returns null for a missing name, and the access that follows
			// throws NullReferenceException.
			DataTable oTable;
			DataRow oSettingsRow;

			oTable = ConfigDataSet.Tables["Settings"];

			// An empty Settings table means nothing has been stored yet. Every field is reset to
			// its built-in value, and the extension tables are not read at all.
			if (oTable.Rows.Count == 0) 
			{
				LoadDefaults();
				return;
			}

			// Only the first row is used; any additional rows are ignored, matching SaveToDataSet,
			// which writes only to row 0.
			oSettingsRow = oTable.Rows[0];

			SmarterStatsAdmin = DataHelper.SafeString(oSettingsRow["SmarterStatsAdmin"], "admin");

			string password;
			password = DataHelper.SafeString(oSettingsRow["SmarterStatsPasswordEnc"], "");
			// A non-blank encoded value wins, and Trim makes a whitespace-only value count as
			// blank. SaveToDataSet always writes the plain column as an empty string, so after a
			// save the plain column only matters when the encoded column is blank.
			if (password.Trim().Length > 0)
			{
				// Uses the same arguments that SaveToDataSet passes to EncodeToBase64. Changing
				// the arguments on either side alone makes stored passwords decode wrongly.
				SmarterStatsPassword = CryptographyHelper.DecodeFromBase64(0, "ENCRYPTION-KEY-PLACEHOLDER", password);
				
			}
			else
			{
				SmarterStatsPassword = DataHelper.SafeString(oSettingsRow["SmarterStatsPassword"], "admin");
			}
			WelcomeWizardProgress = DataHelper.SafeInt(oSettingsRow["WelcomeWizardProgress"], 0);
			// Kept as raw text with no date parsing, so a malformed value is copied into the field
			// unchanged.
			NextLeaseAutomaticActivation = DataHelper.SafeString(oSettingsRow["NextLeaseAutomaticActivation"], DateTime.MinValue.ToString());
			LastLeaseExpirationNotificationDate = DataHelper.SafeString(oSettingsRow["LastLeaseExpirationNotificationDate"], DateTime.MinValue.ToString());
			LastActivationResult = DataHelper.SafeString(oSettingsRow["LastActivationResult"], "");
			ExpirationNotification = DataHelper.SafeString(oSettingsRow["ExpirationNotification"], "");

			// The column is named SendProblemEmail in the singular while the field is plural.
			// SaveToDataSet writes to the same singular column, so both sides must be renamed
			// together.
			SendProblemEmails = DataHelper.SafeBool(oSettingsRow["SendProblemEmail"], false);

			DefaultMaxMonthsHistory = DataHelper.SafeInt(oSettingsRow["DefaultMaxMonthsHistory"], 6);
			DefaultMaxSpaceMegs = DataHelper.SafeInt(oSettingsRow["DefaultMaxSpaceMegs"], 100);
			DefaultSMTPServer = DataHelper.SafeString(oSettingsRow["DefaultSMTPServer"], "127.0.0.1");
			// The column carries a SmarterStats prefix that the field lacks; SaveToDataSet writes
			// the same column name.
			FromEmailAddress = DataHelper.SafeString(oSettingsRow["SmarterStatsFromEmailAddress"], "someone@yourdomain.com");
			EnableSmtpAuth = DataHelper.SafeBool(oSettingsRow["EnableSmtpAuth"], false);
			SmtpAuthUsername = DataHelper.SafeString(oSettingsRow["SmtpAuthUsername"], "");
			
			// The password local is reused for the SMTP credential, with the same blank test on
			// the encoded column as the admin password above.
			password = DataHelper.SafeString(oSettingsRow["SmtpAuthPasswordEnc"], "");
			if (password.Trim().Length > 0)
			{
				// Decoded with the same arguments as the admin password and as the matching
				// EncodeToBase64 call in SaveToDataSet.
				SmtpAuthPassword = CryptographyHelper.DecodeFromBase64(0, "ENCRYPTION-KEY-PLACEHOLDER", password);
				
			}
			else
			{
				SmtpAuthPassword = DataHelper.SafeString(oSettingsRow["SmtpAuthPasswordEnc"], "");
			}
			DefaultCustomReportItemLimit = DataHelper.SafeInt(oSettingsRow["DefaultCustomReportItemLimit"], 10);
			DefaultCustomReportDayRange = DataHelper.SafeInt(oSettingsRow["DefaultCustomReportDayRange"], 62);
			DefaultStandardReportDayRange = DataHelper.SafeInt(oSettingsRow["DefaultStandardReportDayRange"], 62);
			StandardFontSize= DataHelper.SafeInt(oSettingsRow["StandardFontSize"], 7);

			DefaultNumberOfIPToResolve = DataHelper.SafeInt(oSettingsRow["DefaultNumberOfIPToResolve"], -1);
			DefaultNumberOfMiliSecondsToTryResolveIP = DataHelper.SafeInt(oSettingsRow["DefaultNumberOfMiliSecondsToTryResolveIP"], 4000);
			MaxThreadsToResolveAtOnce = DataHelper.SafeInt(oSettingsRow["MaxThreadsToResolveAtOnce"], 100);
			DefaultLengthToKeepDNSCache = DataHelper.SafeInt(oSettingsRow["DefaultLengthToKeepDNSCache"], 300);


			DefaultLogFileDays = DataHelper.SafeInt(oSettingsRow["DefaultLogFileDays"], 0);
			DefaultSmarterLogFileMonths = DataHelper.SafeInt(oSettingsRow["DefaultSmarterLogFileMonths"], 0);
			EmailReportsSleepTime = DataHelper.SafeInt(oSettingsRow["EmailReportsSleepTime"], 25);
			EmailReportsSendInterval = DataHelper.SafeInt(oSettingsRow["EmailReportsSendInterval"], 4);
			ProblemEmailAddress = DataHelper.SafeString(oSettingsRow["ProblemEmailAddress"], "something@yourdomain.com");
			EmailReportsSendErrorEmails = DataHelper.SafeBool(oSettingsRow["EmailReportsSendErrorEmails"], true);
			EmailReportsTotalTimeToProcess = DataHelper.SafeString(oSettingsRow["EmailReportsTotalTimeToProcess"], "");
			EmailReportsThreadsToRunAtOnce = DataHelper.SafeInt(oSettingsRow["EmailReportsThreadsToRunAtOnce"], 4);
			ProblemSMTPServer = DataHelper.SafeString(oSettingsRow["ProblemSMTPServer"], "127.0.0.1");

			RowOptionsList = DataHelper.SafeString(oSettingsRow["RowOptionsList"], "10,25,50,100,500,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000");

			LicenseKey = DataHelper.SafeString(oSettingsRow["LicenseKey"]);
			ActivationKey = DataHelper.SafeString(oSettingsRow["ActivationKey"]);

			Skin = DataHelper.SafeString(oSettingsRow["Skin"], "Horizon");
			// These reads and the AllowMarketing read below pass no fallback. For a missing or
			// null cell, the field gets whatever DataHelper's one-argument overload returns.
			AllowSkinOverrideBySite = DataHelper.SafeBool(oSettingsRow["AllowSkinOverrideBySite"]);
			AllowSkinOverrideByUser = DataHelper.SafeBool(oSettingsRow["AllowSkinOverrideByUser"]);

			AllowMarketing = DataHelper.SafeBool(oSettingsRow["AllowMarketing"]);
			DefaultSmarterLogDir = DataHelper.SafeString(oSettingsRow["DefaultSmarterLogDir"], "C:\\SmarterLogs\\");
			SidebarEnabled = DataHelper.SafeBool(oSettingsRow["SidebarEnabled"], true);
			SidebarUpdateAlertsEnabled = DataHelper.SafeBool(oSettingsRow["SidebarUpdateAlertsEnabled"], true);
			SidebarHelpEnabled = DataHelper.SafeBool(oSettingsRow["SidebarHelpEnabled"], true);
			DefaultDocument = DataHelper.SafeString(oSettingsRow["DefaultDocument"], "index.htm;index.html;default.asp;default.aspx");
			RowsPerPage = DataHelper.SafeInt(oSettingsRow["RowsPerPage"], 25);
			LicensingScreenShown = DataHelper.SafeBool(oSettingsRow["LicensingScreenShown"], false);

			LocalHostDeleted = DataHelper.SafeBool(oSettingsRow["LocalHostDeleted"], false);

			WebServiceAuthorizationCode = DataHelper.SafeString(oSettingsRow["WebServiceAuthorizationCode"], "");
			ShowAutoReminderPopups = DataHelper.SafeBool(oSettingsRow["ShowAutoReminderPopups"], true);
			// A new list is built on each load, so ids from an earlier load never remain, and a
			// list reference taken before the load keeps its old contents.
			UsedReminderIdList = new List<int>();
			// The column holds ids joined by commas, as SaveToDataSet writes them.
			// RemoveEmptyEntries drops blanks, so an empty string yields an empty list and "3,,17"
			// yields 3 and 17; duplicates are kept.
			foreach (string id in DataHelper.SafeString(oSettingsRow["UsedReminderIdList"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// int.Parse throws FormatException for a non-numeric entry such as "x", and
				// OverflowException for one beyond the int range. The load then stops partway,
				// leaving the later fields and all extension lists at their previous values.
				UsedReminderIdList.Add(int.Parse(id));
			}

			DefaultTimeZoneIndex = DataHelper.SafeInt(oSettingsRow["DefaultTimeZoneIndex"], -1);
			DefaultSessionTimeout = DataHelper.SafeInt(oSettingsRow["DefaultSessionTimeout"], 15);
			DefaultMaxSessionsPerSite = DataHelper.SafeInt(oSettingsRow["DefaultMaxSessionsPerSite"], 100000);
			DefaultReaderTimeSlice = DataHelper.SafeInt(oSettingsRow["DefaultReaderTimeSlice"], 15);
			DefaultReaderThreads = DataHelper.SafeInt(oSettingsRow["DefaultReaderThreads"], 1);
			DefaultBasePriority = DataHelper.SafeString(oSettingsRow["DefaultBasePriority"], "normal");
			DefaultRowsBeforeSleep = DataHelper.SafeInt(oSettingsRow["DefaultRowsBeforeSleep"], 500);
			DefaultRowSleepTime = DataHelper.SafeInt(oSettingsRow["DefaultRowSleepTime"], 1);
			DefaultDebugLevel = DataHelper.SafeInt(oSettingsRow["DefaultDebugLevel"], 10);
			DefaultCompressLevel = DataHelper.SafeInt(oSettingsRow["DefaultCompressLevel"], 5);
			DefaultIdleLoopsTime = DataHelper.SafeInt(oSettingsRow["DefaultIdleLoopsTime"], 15);
			DefaultImportTimeDayTo = DataHelper.SafeString(oSettingsRow["DefaultImportTimeDayTo"], "11:59 PM");
			DefaultImportTimeDayFrom = DataHelper.SafeString(oSettingsRow["DefaultImportTimeDayFrom"], "12:00 AM");
			DefaultTimeZone = DataHelper.SafeInt(oSettingsRow["DefaultTimeZone"], 0);

			//***************************
			//Extensions:
			//***************************
			PageExtensions.Clear();
			// Column 0 of each row is added as the raw cell object without conversion. The list
			// was cleared first, so stored rows replace the old contents rather than appending to
			// them.
			foreach (DataRow oDataRow in ConfigDataSet.Tables["PageExtension"].Rows)
			{
				PageExtensions.Add(oDataRow[0]);
			}
			if (PageExtensions.Count == 0)
			{
				// An empty stored table falls back to the defaults. A new list object is assigned
				// instead of filling the cleared one, so a reference taken to the old list sees it
				// empty.
				PageExtensions = this.LoadDefaultPageExtensions();
			}

			// The four categories below repeat the same steps: clear the list, copy column 0 of
			// each row, and fall back to a fresh default list when nothing was stored.
			DynamicPageExtensions.Clear();
			foreach (DataRow oDataRow in ConfigDataSet.Tables["DynamicPageExtension"].Rows)
			{
				DynamicPageExtensions.Add(oDataRow[0]);
			}
			if (DynamicPageExtensions.Count == 0)
			{
				DynamicPageExtensions = this.LoadDefaultDynamicExtensions();
			}

			DownloadExtensions.Clear();
			foreach (DataRow oDataRow in ConfigDataSet.Tables["DownloadExtension"].Rows)
			{
				DownloadExtensions.Add(oDataRow[0]);
			}
			if (DownloadExtensions.Count == 0)
			{
				DownloadExtensions = this.LoadDefaultDownloadExtension();
			}

			DocumentExtensions.Clear();
			foreach (DataRow oDataRow in ConfigDataSet.Tables["DocumentExtension"].Rows)
			{
				DocumentExtensions.Add(oDataRow[0]);
			}
			if (DocumentExtensions.Count == 0)
			{
				DocumentExtensions = this.LoadDefaultDocumentExtensions();
			}

			ImageExtensions.Clear();
			foreach (DataRow oDataRow in ConfigDataSet.Tables["ImageExtension"].Rows)
			{
				ImageExtensions.Add(oDataRow[0]);
			}
			if (ImageExtensions.Count == 0)
			{
				ImageExtensions = this.LoadDefaultImageExtensions();
			}
		}

		//**************************************************
		protected internal void SaveToDataSet(DataSet ConfigDataSet)
		{
			// Writes the fields into the settings row and rebuilds the five extension tables. It
			// needs all named tables present, plus a relation from each intermediate table to
			// Settings and from each extension table to its intermediate table, for SetParentRow
			// to link rows.
			DataTable oTable;
			DataRow oSettingsRow;
			DataRow oVariablesRow;
			DataRow oExtensionRow;

			oTable = ConfigDataSet.Tables["Settings"];

			//Configuration Settings
			if (oTable.Rows.Count == 0) 
			{
				// A DataSet with no settings row gets one added first, so the column writes below
				// and the parent links for the extension rows have a row to target. Otherwise row
				// 0 is updated in place, the same row LoadFromDataSet reads.
				oSettingsRow = oTable.NewRow();
				oTable.Rows.Add(oSettingsRow);
			}
			else
			{
				oSettingsRow = oTable.Rows[0];
			}

			oSettingsRow["NextLeaseAutomaticActivation"] = NextLeaseAutomaticActivation;
			oSettingsRow["LastLeaseExpirationNotificationDate"] = LastLeaseExpirationNotificationDate;
			oSettingsRow["LastActivationResult"] = LastActivationResult;
			oSettingsRow["ExpirationNotification"] = ExpirationNotification;
			oSettingsRow["SmarterStatsAdmin"] = SmarterStatsAdmin;
			// The plain column is blanked so the password is stored only in encoded form, which
			// sends LoadFromDataSet down its decoding branch on the next load.
			oSettingsRow["SmarterStatsPassword"] = "";
			oSettingsRow["WelcomeWizardProgress"] = WelcomeWizardProgress;
			// Must use the same arguments as the DecodeFromBase64 calls in LoadFromDataSet, or the
			// stored value will not decode back to this password.
			oSettingsRow["SmarterStatsPasswordEnc"] = CryptographyHelper.EncodeToBase64(0, "ENCRYPTION-KEY-PLACEHOLDER", SmarterStatsPassword);
			oSettingsRow["SmarterStatsFromEmailAddress"] = FromEmailAddress;
			oSettingsRow["EnableSmtpAuth"] = EnableSmtpAuth;
			oSettingsRow["SmtpAuthUsername"] = SmtpAuthUsername;
			oSettingsRow["SmtpAuthPasswordEnc"] = CryptographyHelper.EncodeToBase64(0, "ENCRYPTION-KEY-PLACEHOLDER", SmtpAuthPassword);
			oSettingsRow["DefaultMaxMonthsHistory"] = DefaultMaxMonthsHistory;
			oSettingsRow["DefaultMaxSpaceMegs"] = DefaultMaxSpaceMegs;
			oSettingsRow["DefaultSMTPServer"] = DefaultSMTPServer;
			oSettingsRow["DefaultCustomReportItemLimit"] = DefaultCustomReportItemLimit;
			oSettingsRow["DefaultCustomReportDayRange"] = DefaultCustomReportDayRange;
			oSettingsRow["DefaultStandardReportDayRange"] = DefaultStandardReportDayRange;
			oSettingsRow["StandardFontSize"] = StandardFontSize;

			oSettingsRow["DefaultLogFileDays"] = DefaultLogFileDays;
			oSettingsRow["DefaultSmarterLogFileMonths"] = DefaultSmarterLogFileMonths;

			oSettingsRow["DefaultNumberOfIPToResolve"] = DefaultNumberOfIPToResolve;
			oSettingsRow["DefaultNumberOfMiliSecondsToTryResolveIP"] = DefaultNumberOfMiliSecondsToTryResolveIP;
			oSettingsRow["MaxThreadsToResolveAtOnce"] = MaxThreadsToResolveAtOnce;
			oSettingsRow["DefaultLengthToKeepDNSCache"] = DefaultLengthToKeepDNSCache;

			oSettingsRow["EmailReportsSleepTime"] = EmailReportsSleepTime;
			oSettingsRow["EmailReportsSendInterval"] = EmailReportsSendInterval;
			oSettingsRow["ProblemEmailAddress"] = ProblemEmailAddress;
			oSettingsRow["EmailReportsTotalTimeToProcess"] = EmailReportsTotalTimeToProcess;
			oSettingsRow["EmailReportsSendErrorEmails"] = EmailReportsSendErrorEmails;
			oSettingsRow["EmailReportsThreadsToRunAtOnce"] = EmailReportsThreadsToRunAtOnce;
			oSettingsRow["ProblemSMTPServer"] = ProblemSMTPServer;

			oSettingsRow["RowOptionsList"] = RowOptionsList;

			oSettingsRow["LicenseKey"] = LicenseKey;
			oSettingsRow["ActivationKey"] = ActivationKey;
			oSettingsRow["SendProblemEmail"] = SendProblemEmails;

			oSettingsRow["Skin"] = Skin;
			oSettingsRow["AllowSkinOverrideBySite"] = AllowSkinOverrideBySite;
			oSettingsRow["AllowSkinOverrideByUser"] = AllowSkinOverrideByUser;

			oSettingsRow["AllowMarketing"] = AllowMarketing;
			oSettingsRow["DefaultSmarterLogDir"] = DefaultSmarterLogDir;
			oSettingsRow["SidebarEnabled"] = SidebarEnabled;
			oSettingsRow["SidebarUpdateAlertsEnabled"] = SidebarUpdateAlertsEnabled;
			oSettingsRow["SidebarHelpEnabled"] = SidebarHelpEnabled;
			oSettingsRow["DefaultDocument"] = DefaultDocument;
			oSettingsRow["RowsPerPage"] = RowsPerPage;
			oSettingsRow["LicensingScreenShown"] = LicensingScreenShown;
			oSettingsRow["LocalHostDeleted"] = LocalHostDeleted;
			oSettingsRow["WebServiceAuthorizationCode"] = WebServiceAuthorizationCode;
			oSettingsRow["ShowAutoReminderPopups"] = ShowAutoReminderPopups;
			// Joined with commas to match the split in LoadFromDataSet. Ids [3, 17] become "3,17",
			// and an empty list becomes an empty string, which loads back as an empty list.
			oSettingsRow["UsedReminderIdList"] = string.Join(",", UsedReminderIdList);

			oSettingsRow["DefaultTimeZoneIndex"] = DefaultTimeZoneIndex;
			oSettingsRow["DefaultSessionTimeout"] = DefaultSessionTimeout;
			oSettingsRow["DefaultMaxSessionsPerSite"] = DefaultMaxSessionsPerSite;
			oSettingsRow["DefaultReaderTimeSlice"] = DefaultReaderTimeSlice;
			oSettingsRow["DefaultReaderThreads"] = DefaultReaderThreads;
			oSettingsRow["DefaultBasePriority"] = DefaultBasePriority;
			oSettingsRow["DefaultRowsBeforeSleep"] = DefaultRowsBeforeSleep;
			oSettingsRow["DefaultRowSleepTime"] = DefaultRowSleepTime;
			oSettingsRow["DefaultDebugLevel"] = DefaultDebugLevel;
			oSettingsRow["DefaultCompressLevel"] = DefaultCompressLevel;
			oSettingsRow["DefaultIdleLoopsTime"] = DefaultIdleLoopsTime;
			oSettingsRow["DefaultImportTimeDayTo"] = DefaultImportTimeDayTo;
			oSettingsRow["DefaultImportTimeDayFrom"] = DefaultImportTimeDayFrom;
			oSettingsRow["DefaultTimeZone"] = DefaultTimeZone;

			/*PageExtension*/
			//Delete populated row
			oTable = ConfigDataSet.Tables["PageExtension"];
			// The extension table is cleared before its intermediate table on the next lines. When
			// the relation enforces a foreign-key constraint, clearing a parent table that still
			// has child rows throws.
			oTable.Rows.Clear();
			
			oTable = ConfigDataSet.Tables["PageExtensions"];
			oTable.Rows.Clear();
			
			// Each category gets exactly one new intermediate row linked to the settings row, and
			// every extension row of that category hangs under it.
			oVariablesRow = oTable.NewRow();
			oVariablesRow.SetParentRow(oSettingsRow);
			oTable.Rows.Add(oVariablesRow);

			oTable = ConfigDataSet.Tables["PageExtension"];
				
			// The foreach casts each list entry to string, so a non-string entry throws here after
			// the tables have already been cleared.
			foreach(string s in PageExtensions)
			{
				oExtensionRow = oTable.NewRow();
				oExtensionRow[0] = s;
				// Column 1 is always written as 0 for every extension row in all five categories.
				oExtensionRow[1] = 0;
				oExtensionRow.SetParentRow(oVariablesRow);
				oTable.Rows.Add(oExtensionRow);
			}

			/*DynamicPagetExtension*/
			//Delete populated row
			oTable = ConfigDataSet.Tables["DynamicPageExtension"];
			// Dynamic page extensions go through the same clear, intermediate-row and child-row
			// sequence as page extensions.
			oTable.Rows.Clear();
			
			oTable = ConfigDataSet.Tables["DynamicPageExtensions"];
			oTable.Rows.Clear();
			
			oVariablesRow = oTable.NewRow();
			oVariablesRow.SetParentRow(oSettingsRow);
			oTable.Rows.Add(oVariablesRow);

			oTable = ConfigDataSet.Tables["DynamicPageExtension"];
				
			foreach(string s in DynamicPageExtensions)
			{
				oExtensionRow = oTable.NewRow();
				oExtensionRow[0] = s;
				oExtensionRow[1] = 0;
				oExtensionRow.SetParentRow(oVariablesRow);
				oTable.Rows.Add(oExtensionRow);
			}

			/*DownloadExtension*/
			//Delete populated row
			oTable = ConfigDataSet.Tables["DownloadExtension"];
			// Download extensions follow the same sequence: the child table is cleared before its
			// intermediate table, then one intermediate row and the extension rows are added.
			oTable.Rows.Clear();
			
			oTable = ConfigDataSet.Tables["DownloadExtensions"];
			oTable.Rows.Clear();
			
			oVariablesRow = oTable.NewRow();
			oVariablesRow.SetParentRow(oSettingsRow);
			oTable.Rows.Add(oVariablesRow);

			oTable = ConfigDataSet.Tables["DownloadExtension"];
				
			foreach(string s in DownloadExtensions)
			{
				oExtensionRow = oTable.NewRow();
				oExtensionRow[0] = s;
				oExtensionRow[1] = 0;
				oExtensionRow.SetParentRow(oVariablesRow);
				oTable.Rows.Add(oExtensionRow);
			}

			/*DocumentExtension*/
			//Delete populated row
			oTable = ConfigDataSet.Tables["DocumentExtension"];
			// Document extensions repeat the sequence with their own pair of tables.
			oTable.Rows.Clear();
			
			oTable = ConfigDataSet.Tables["DocumentExtensions"];
			oTable.Rows.Clear();
			
			oVariablesRow = oTable.NewRow();
			oVariablesRow.SetParentRow(oSettingsRow);
			oTable.Rows.Add(oVariablesRow);

			oTable = ConfigDataSet.Tables["DocumentExtension"];
				
			foreach(string s in DocumentExtensions)
			{
				oExtensionRow = oTable.NewRow();
				oExtensionRow[0] = s;
				oExtensionRow[1] = 0;
				oExtensionRow.SetParentRow(oVariablesRow);
				oTable.Rows.Add(oExtensionRow);
			}

			/*ImageExtension*/
			//Delete populated row
			oTable = ConfigDataSet.Tables["ImageExtension"];
			// Image extensions are the last category rebuilt; like the others, the previous rows
			// are discarded rather than merged.
			oTable.Rows.Clear();
			
			oTable = ConfigDataSet.Tables["ImageExtensions"];
			oTable.Rows.Clear();
			
			oVariablesRow = oTable.NewRow();
			oVariablesRow.SetParentRow(oSettingsRow);
			oTable.Rows.Add(oVariablesRow);

			oTable = ConfigDataSet.Tables["ImageExtension"];
				
			foreach(string s in ImageExtensions)
			{
				oExtensionRow = oTable.NewRow();
				oExtensionRow[0] = s;
				oExtensionRow[1] = 0;
				oExtensionRow.SetParentRow(oVariablesRow);
				oTable.Rows.Add(oExtensionRow);
			}
		}

		/// <summary>
		/// Each default method builds a new ArrayList on every call. Callers may change the
		/// returned list freely without affecting the defaults handed out later.
		/// </summary>
		protected ArrayList LoadDefaultPageExtensions()
		{
			// Entries may overlap across categories: .xml is also in the dynamic and document
			// defaults, and .doc appears in both the download and document defaults.
			string[] temp = {
							".asp",
							".aspx",
							".cfc",
							".cfm",
							".cfmx",
							".cfml", 
							".cgi",
							".htm",
							".html",
							".ihtml",
							".jhtm",
							".jhtml",
							".jsp",
							".jws",
							".mht",
							".mhtml",
							".mv",
							".php",
							".php3",
							".phtm",
							".phtml",
							".pl",
							".shtml",
							".stm",
							".wml",
							".xdl",
							".xhtml",
							".xml", 
							".idc",
							".ida",
							".shtm",
						};
			return new ArrayList(temp);
		}

		protected ArrayList LoadDefaultDynamicExtensions()
		{
			string[] temp = {
							".asp",
							".aspx",
							".cfc",
							".cfm",
							".cfml",
							".cfmx",
							".cgi", 
							".dll",
							".ihtml",
							".jhtm",
							".jhtml",
							".jsp",
							".jws",
							".mv",
							".mht",
							".mhtml",
							".php",
							".php3",
							".phtml",
							".pl",
							".shtm",
							".shtml",
							".stm",
							".wml",
							".xdl",
							".xhtml",
							".xml"
						};
			return new ArrayList(temp);
		}

		protected ArrayList LoadDefaultDownloadExtension()
		{
			// Multi-part names such as ".tar.gz" are stored as single entries alongside one-part
			// extensions.
			string[] temp = {
							".asf",
							".avi",
							".doc",
							".exe",
							".gzip",
							".mp2",
							".mp3", 
							".mpeg",
							".mpg",
							".msi",
							".msp",
							".qt",
							".qtm",
							".ra",
							".rar",
							".swf",
							".tar.bz",
							".tar.bz2",
							".tar.gz",
							".wma",
							".wmf",
							".wpd",
							".zip" 
							};
			return new ArrayList(temp);
		}

		protected ArrayList LoadDefaultDocumentExtensions()
		{
			string[] temp = {
							".chm",
							".doc",
							".rtf",
							".pdf",
							".txt",
							".xml",
							".xls",
							".ps"
							};
			return new ArrayList(temp);
		}

		protected ArrayList LoadDefaultImageExtensions()
		{
			string[] temp = {
							".bmp",
							".cdr",
							".cgm",
							".dib",
							".eps", 
							".gif",
							".img",
							".jas",
							".jpeg",
							".jpg",
							".pcx",
							".tif",
							".tiff",
							".png",
							".pic",
							".psd",
							".ico" 
							};
			return new ArrayList(temp);
		}

		/// <summary>
		/// Resets every field except HackAttemptExtensions to its built-in value and returns this,
		/// so calls can be chained. It is used by the constructor and by LoadFromDataSet when the
		/// Settings table has no row.
		/// </summary>
		protected ConfigSettings LoadDefaults()
		{
			SmarterStatsAdmin = "admin";
			SmarterStatsPassword = "admin";
			WelcomeWizardProgress = 0;
			SendProblemEmails = false;
			ProblemEmailAddress = "administrator@example.com";
			ProblemSMTPServer = "127.0.0.1";
			AllowMarketing = true;
			DefaultSmarterLogDir= "C:\\SmarterLogs\\";
			SidebarEnabled = true;
			SidebarUpdateAlertsEnabled = true;
			SidebarHelpEnabled = true;

			LicensingScreenShown = false;
			LocalHostDeleted = false;
			WebServiceAuthorizationCode = "";
			ShowAutoReminderPopups = true;
			// A fresh list is assigned, so a reference to the previous list keeps its old ids.
			UsedReminderIdList = new List<int>();

			Skin = "Horizon";
			AllowSkinOverrideBySite = false;
			AllowSkinOverrideByUser = false;
			
			RowsPerPage = 25;
			DefaultMaxMonthsHistory = 6;
			DefaultMaxSpaceMegs = 100;
			DefaultLogFileDays = 0;
			DefaultSmarterLogFileMonths = 0;
			DefaultDocument = "index.htm;index.html;default.asp;default.aspx";
			DefaultTimeZoneIndex = -1;
			DefaultCustomReportItemLimit = 10;
			DefaultStandardReportDayRange = 62;
			DefaultCustomReportDayRange = 62;
			StandardFontSize = 7;

			RowOptionsList = "10,25,50,100,500,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000";

			/* Reverse DNS */
			DefaultNumberOfIPToResolve = -1;
			DefaultNumberOfMiliSecondsToTryResolveIP = 4000;
			MaxThreadsToResolveAtOnce = 100;
			DefaultLengthToKeepDNSCache = 300;

			/* Email Settings */
			DefaultSMTPServer = "127.0.0.1";
			FromEmailAddress = string.Empty;
			EnableSmtpAuth = false;
			SmtpAuthUsername = string.Empty;
			SmtpAuthPassword = string.Empty;

			EmailReportsSleepTime = 25;
			EmailReportsSendInterval = 4;
			EmailReportsSendErrorEmails = false;
			EmailReportsTotalTimeToProcess = string.Empty;
			EmailReportsThreadsToRunAtOnce = 4;

			//Licensing
			LicenseKey = string.Empty;
			ActivationKey = string.Empty;
			NextLeaseAutomaticActivation = DateTime.MinValue.ToString();
			LastLeaseExpirationNotificationDate = DateTime.MinValue.ToString();
			LastActivationResult		= string.Empty;
			ExpirationNotification		= string.Empty;

			/* Config Data */
			PageExtensions = LoadDefaultPageExtensions();
			DynamicPageExtensions = LoadDefaultDynamicExtensions();
			DownloadExtensions = LoadDefaultDownloadExtension();
			DocumentExtensions = LoadDefaultDocumentExtensions();
			ImageExtensions = LoadDefaultImageExtensions();

			DefaultSessionTimeout = 15;
			DefaultMaxSessionsPerSite = 100000;
			DefaultReaderTimeSlice = 15;
			DefaultReaderThreads = 1;
			DefaultBasePriority = "normal";
			DefaultRowsBeforeSleep = 500;
			DefaultRowSleepTime = 1;
			DefaultDebugLevel = 10;
			DefaultCompressLevel = 5;
			DefaultIdleLoopsTime = 15;
			DefaultImportTimeDayTo = "11:59 PM";
			DefaultImportTimeDayFrom = "12:00 AM";
			DefaultTimeZone = 0;

			return this;
		}

	}
#endregion
}
