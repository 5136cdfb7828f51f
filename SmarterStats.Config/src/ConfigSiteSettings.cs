using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

namespace SmarterStats.Config
{
	///-------------------------------------------------------------
	/// <summary>
	/// This class defines the settings of a single site
	/// </summary>
	///-------------------------------------------------------------
	public class ConfigSiteSettings
	{
		#region Instance Properties

		///-------------------------------------------------------------
		/// <summary>
		/// This is the site log format type that these settings are for.
		/// stored with a specific prefix of the I/O type
		/// </summary>
		///-------------------------------------------------------------
		public string LogFormatBaseType
		{
			get
			{
				// Maps both the current I/O-prefixed format names and the older bare names onto
				// base types, e.g. "IISW3Cex" and "w3cex" both give "W3Cex". An unknown format
				// gives an empty string, and a null LogFileFormat throws.
				switch (LogFileFormat.ToLower(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "iisw3cex":
						return "W3Cex";

					case "iismicrosoftiis":
						return "IIS";

					case "iisncsa":
						return "NCSA";

					case "apacheclf":
						return "CLF";

					// The extended combined format is stored as plain NCSA, so the two share one
					// base type.
					case "apachencsaex":
						//Apache NCSA Extended - Combined
						return "NCSA";

					case "iplanetclf":
						return "CLF";
					
					// the following code pieces are for backwards compatibility
					case "clf":
						return "CLF";

					case "w3cex":
						return "W3Cex";

					case "ncsa":
						return "NCSA";

					case "iis":
						return "IIS";

					default:
						return "";
				}
			}
		}

		#endregion

		#region ToString()
		///-------------------------------------------------------------
		/// <summary>
		/// This should ONLY be changed IF the schema changes
		/// </summary>
		/// <returns>a comma delimited string of the site settings</returns>
		///-------------------------------------------------------------
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Positional record: readers rely on each field's index, so fields may only be
			// appended and reserved slots must keep their empty placeholder.
			sb.AppendFormat("{0},", this.ServerID);
			sb.AppendFormat("{0},", this.SiteID);
			sb.AppendFormat("{0},", this.SmarterLogMaxMegs);
			sb.AppendFormat("{0},", this.SmarterLogMaxMonths);
			sb.AppendFormat("{0},", this.LogFormatBaseType);
			sb.AppendFormat("{0},", "");
			// future reserved for currently unused character delimited 
			// unicode fixes for domain path settings

			sb.AppendFormat("{0},", DataHelper.EnPipe(this.DomainName));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.SmarterLogPath));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.LogFilePath));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.LogFileWildcard));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.LogFileExportPath));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.LogFileExportPathURL));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.CurrentAction));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.MoveStatus));
			sb.AppendFormat("{0},", this.MoveServerID);
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.MoveSmarterLogPath));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.MoveLogFilePath));
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.MoveDestIP));
			sb.AppendFormat("{0},", this.AccuracyThreshold);
			
			
			sb.AppendFormat("{0},", this.LogMaxDays);
			// The "T" prefix marks the current time zone index format, just as in the dataset
			// column.
			sb.AppendFormat("T{0},", this.TimeZoneIndex);
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.IPExcludeList));
			//distribution						
			sb.AppendFormat("{0},", "");
			//distributionstatus
			sb.AppendFormat("{0},", "");
			//distributionserverid
			sb.AppendFormat("{0},", "");
			//distributionurl
			sb.AppendFormat("{0},", "");
			//distributionpwd
			sb.AppendFormat("{0},", "");
			//distributionsecuritypath
			sb.AppendFormat("{0},", "");
			
			//ftpenabled
			sb.AppendFormat("{0},", FtpSettings.Enabled);
			//ftpinterval
			sb.AppendFormat("{0},", FtpSettings.Interval);
			//ftphost
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.Server));
			//ftpport
			sb.AppendFormat("{0},", FtpSettings.Port);
			//ftpdir
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.Directory));
			//ftpusername
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.Username));
			//ftppassword
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.Password));
			//ftpprotocol
			sb.AppendFormat("{0},", FtpSettings.ProxyType);
			//ftpproxy
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.ProxyAddress));
			//ftpproxyport
			sb.AppendFormat("{0},", FtpSettings.ProxyPort);
			//ftpproxyusername
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.ProxyUsername));
			//ftpproxypassword
			sb.AppendFormat("{0},", DataHelper.EnPipe(FtpSettings.ProxyPassword));

			//new exclude sections
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.DirectoryExcludeList));
			// From here on values are written in sequence, with each field followed by its comma
			// delimiter.
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.RandomQuerystrings));
			
			// strip after semi-colon for random query strings switch
			sb.AppendFormat("{0},", this.StripAfterSemicolon.ToString());

			// default document
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.DefaultDocument));

			//new exclude section for host headers
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.HostHeaderExcludeList));

			// ftp settings
			sb.AppendFormat("{0},", FtpSettings.SupportsResume);
			
			// file extension
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.FileExcludeList));

			// custom skin
			sb.AppendFormat("{0},", DataHelper.EnPipe(this.Skin));
			sb.AppendFormat("{0},", this.AllowSkinOverrideByUser);

			return sb.ToString();
		}
		#endregion

		#region GetOne

		///-------------------------------------------------------------
		/// <summary>
		/// This function gets the settings for the specific site id indicated.
		/// </summary>
		/// <param name="SiteID">the primary id of the site</param>
		/// <returns>a filled ConfigSiteSettings class</returns>
		///-------------------------------------------------------------
		public static ConfigSiteSettings GetOne(int SiteID)
		{
			SiteConfigFile sf = new SiteConfigFile();
			// Loads the site's config file by ID; the returned settings object belongs to that
			// file instance.
			sf.AssertLoaded(SiteID);
			return sf.SiteSettings;
		}

		#endregion

		#region Save

		///-------------------------------------------------------------
		/// <summary>
		/// Saves these settings to the current site id
		/// </summary>
		/// <returns>the site id</returns>
		///-------------------------------------------------------------
		public int Save()
		{
			SiteConfigFile sf = new SiteConfigFile();
			sf.AssertLoaded(SiteID);

			// -1 means "not set", so the application-wide defaults are filled in at the moment of
			// saving.
			if(this.LogMaxDays == -1)
				this.LogMaxDays = AppConfigFile.Settings.DefaultLogFileDays;

			if(this.SmarterLogMaxMonths == -1)
				this.SmarterLogMaxMonths = AppConfigFile.Settings.DefaultSmarterLogFileMonths;

			// The file now holds this same instance, so later edits to this object affect that
			// file object too.
			sf.SiteSettings = this;
			sf.Save(SiteID);

			return SiteID;
		}

		#endregion

		#region GetServer

		///-------------------------------------------------------------
		/// <summary>
		/// gets the server class for these setttings
		/// </summary>
		/// <returns>a ConfigServer class</returns>
		///-------------------------------------------------------------
		public ConfigServer GetServer()
		{
			return ConfigServer.GetOne(this.ServerID);
		}

		#endregion

		#region GetSite
		///-------------------------------------------------------------
		/// <summary>
		/// gets the ConfigSite object for these settings
		/// </summary>
		/// <returns>a ConfigSite class</returns>
		///-------------------------------------------------------------
		public ConfigSite GetSite()
		{
			return ConfigSite.GetOne(this.SiteID);
		}
		#endregion

		#region LoadFromDataSet

		///-------------------------------------------------------------
		/// <summary>
		/// Loads these settings from the site config dataset
		/// </summary>
		/// <param name="ConfigDataSet">the site config dataset</param>
		///-------------------------------------------------------------
		protected internal void LoadFromDataSet(System.Data.DataSet ConfigDataSet)
		{
			System.Data.DataTable t;
			t = ConfigDataSet.Tables["Site"];
			System.Data.DataRow r;

			System.Collections.ArrayList alCompetitor = new ArrayList();
			System.Collections.ArrayList alPhrases = new ArrayList();

			if(t.Rows.Count > 0)
			{
				r = t.Rows[0];
			
				// SafeInt and SafeString turn missing or null cells into defaults, so older files
				// lacking newer columns still load.
				this.SiteID = DataHelper.SafeInt(r["SiteID"]);
				this.ServerID = DataHelper.SafeInt(r["ServerID"]);
				this.SmarterLogMaxMegs = DataHelper.SafeInt(r["SmarterLogMaxMegs"], -1);
				// log file max age in months
				this.SmarterLogMaxMonths = DataHelper.SafeInt(r["SmarterLogMaxMonths"], 6);
				
				this.LogFileFormat = DataHelper.SafeString(r["LogFileFormat"]);
				this.DomainName = DataHelper.SafeString(r["DomainName"]).Trim();

				this.SmarterLogPath = DataHelper.SafeString(r["SmarterLogPath"]);
				this.LogFilePath = DataHelper.SafeString(r["LogFilePath"]);
				this.Skin = DataHelper.SafeString(r["Skin"]);
				this.AllowSkinOverrideByUser = DataHelper.SafeBool(r["AllowSkinOverrideByUser"]);
				this.LogFileWildcard = DataHelper.SafeString(r["LogFileWildcard"], "*");
				this.LogFileExportPath = DataHelper.SafeString(r["LogFileExportPath"]);
				this.LogFileExportPathURL = DataHelper.SafeString(r["LogFileExportPathURL"]);
				
				this.CurrentAction = DataHelper.SafeString(r["CurrentAction"]);
				this.MoveStatus = DataHelper.SafeString(r["MoveStatus"]);
				this.MoveServerID = DataHelper.SafeInt(r["MoveServerID"]);
				this.MoveSmarterLogPath = DataHelper.SafeString(r["MoveSmarterLogPath"]);
				this.MoveLogFilePath = DataHelper.SafeString(r["MoveLogFilePath"]);
				this.MoveDestIP = DataHelper.SafeString(r["MoveDestIP"]);
				this.AccuracyThreshold = DataHelper.SafeInt(r["AccuracyThreshold"]);
				this.SMTPServer = DataHelper.SafeString(r["SMTPServer"]);
				this.EmailReportFromAddress = DataHelper.SafeString(r["EmailReportFromAddress"]);
				this.EnableSmtpAuth = DataHelper.SafeBool(r["EnableSmtpAuth"]);
				this.SmtpAuthUsername = DataHelper.SafeString(r["SmtpAuthUsername"]);
				string encPassword = DataHelper.SafeString(r["SmtpAuthPasswordEnc"], "").Trim();
				// An empty stored value gives an empty password without attempting to decode it.
				this.SmtpAuthPassword = (encPassword.Length==0?"":EvbeDex.Common.CryptographyHelper.DecodeFromBase64(0, this.passwordKey, encPassword));
				this.LogMaxDays = DataHelper.SafeInt(r["LogMaxDays"], -1);

				string timeZoneText = DataHelper.SafeString(r["TimeZoneIndex"], "").Trim();
				// A value like "T42" gives index 42. "T" alone, or no prefix, falls back to the
				// older TimeZoneID column and converts it; a missing old ID gives the default
				// zone. Non-numeric text after the T makes Int32.Parse throw.
				if(timeZoneText.StartsWith("T") && timeZoneText.Length>1)
				{
					this.TimeZoneIndex = Int32.Parse(timeZoneText.Substring(1));
				}
				else
				{
					int oldID = DataHelper.SafeInt(r["TimeZoneID"], -1);
					if(oldID == -1)
					{
						this.TimeZoneIndex = TimeZoneList.GetDefaultID();
					}
					else
					{
						this.TimeZoneIndex = TimeZoneList.ConvertOldTimeZoneIDToNewID(oldID);
					}
				}
				
				this.IPExcludeList = DataHelper.SafeString(r["IPExcludeList"]);
				this.LastEmailReportsStatus = DataHelper.SafeString(r["LastEmailReportsStatus"]);

				// set exclusion variables
				this.DirectoryExcludeList = DataHelper.SafeString(r["DirectoryExcludeList"]);
				this.FileExcludeList = DataHelper.SafeString(r["FileExcludeList"]);
				this.RandomQuerystrings = DataHelper.SafeString(r["RandomQuerystrings"]);
				this.SEOCompanyName = DataHelper.SafeString(r["SEOCompanyName"]);
				this.SEODomainName = DataHelper.SafeString(r["SEODomainName"]);
				this.StripAfterSemicolon = DataHelper.SafeBool(r["StripAfterSemicolon"]);
				
				// A missing default-document value becomes the four standard names, separated by
				// semicolons.
				this.DefaultDocument = DataHelper.SafeString(r["DefaultDocument"], "index.htm;index.html;default.asp;default.aspx");
				
				t = ConfigDataSet.Tables["FtpSettings"];
				
				if(t.Rows.Count > 0)
				{
					r = t.Rows[0];
					// Only the first FtpSettings row is used. With no row the defaults from a new
					// FtpSettingsClass apply.
					this.FtpSettings = new FtpSettingsClass();
					this.FtpSettings.LoadFromRow(r);
				}
				else
				{
					this.FtpSettings = new FtpSettingsClass();
				}

				t = ConfigDataSet.Tables["Competitor"];

				if(t.Rows.Count > 0)
				{
					foreach(System.Data.DataRow rr in t.Rows)
					{
						// Each competitor is joined as "name|domain", the form SaveToDataSet
						// splits back apart.
						alCompetitor.Add(rr["CompetitorName"] + "|" + rr["CompetitorDomainName"]);
					}
				}

				this.SEOCompList = (string[])alCompetitor.ToArray(typeof(string));

				t = ConfigDataSet.Tables["KeywordPhrases"];

				if(t.Rows.Count > 0)
				{
					foreach(System.Data.DataRow rr in t.Rows)
					{
						alPhrases.Add(rr["Phrase"]);
					}
				}

				this.SEOPhraseList = (string[])alPhrases.ToArray(typeof(string));

			}
		}

		#endregion

		#region SaveToDataSet

		///-------------------------------------------------------------
		/// <summary>
		/// Saves these settings into the site config dataset
		/// </summary>
		/// <param name="ConfigDataSet">the site config dataset</param>
		///-------------------------------------------------------------
		protected internal void SaveToDataSet(System.Data.DataSet ConfigDataSet)
		{
			System.Data.DataTable t;
			System.Data.DataRow childRow;
			System.Data.DataRow r;
			t = ConfigDataSet.Tables["Site"];

			// The Site table holds a single row, which is created the first time and reused after
			// that.
			if(t.Rows.Count == 0)
			{
				r = t.NewRow();
				t.Rows.Add(r);
			}
			else
				r = t.Rows[0];

			r["SiteID"] = this.SiteID;
			r["ServerID"] = this.ServerID;
			r["SmarterLogMaxMegs"] = this.SmarterLogMaxMegs;
			r["SmarterLogMaxMonths"] = this.SmarterLogMaxMonths;
			r["LogFileFormat"] = this.LogFileFormat;
			r["DomainName"] = this.DomainName;
			r["SmarterLogPath"] = this.SmarterLogPath;
			r["LogFilePath"] = this.LogFilePath;
			r["Skin"] = this.Skin;
			r["AllowSkinOverrideByUser"] = this.AllowSkinOverrideByUser;
			r["LogFileWildcard"] = this.LogFileWildcard;
			r["LogFileExportPath"] = this.LogFileExportPath;
			r["LogFileExportPathURL"] = this.LogFileExportPathURL;
			r["CurrentAction"] = this.CurrentAction;
			r["MoveStatus"] = this.MoveStatus;
			r["MoveServerID"] = this.MoveServerID;
			r["MoveSmarterLogPath"] = this.MoveSmarterLogPath;
			r["MoveLogFilePath"] = this.MoveLogFilePath;
			r["MoveDestIP"] = this.MoveDestIP;
			r["AccuracyThreshold"] = this.AccuracyThreshold;
			
			r["SMTPServer"] = this.SMTPServer;
			r["EmailReportFromAddress"] = this.EmailReportFromAddress;
			r["EnableSmtpAuth"] = this.EnableSmtpAuth;
			r["SmtpAuthUsername"] = this.SmtpAuthUsername;
			r["SmtpAuthPasswordEnc"] = EvbeDex.Common.CryptographyHelper.EncodeToBase64(0, this.passwordKey, this.SmtpAuthPassword);
			r["LogMaxDays"] = this.LogMaxDays;
			// Always written with the "T" prefix so that LoadFromDataSet reads the new-style index
			// rather than converting an old ID.
			r["TimeZoneIndex"] = "T" + this.TimeZoneIndex;
			r["IPExcludeList"] = this.IPExcludeList;
			r["LastEmailReportsStatus"] = this.LastEmailReportsStatus;
			r["DirectoryExcludeList"] = this.DirectoryExcludeList;
			r["FileExcludeList"] = this.FileExcludeList;
			r["RandomQuerystrings"] = this.RandomQuerystrings;
			r["SEOCompanyName"] = this.SEOCompanyName;
			r["SEODomainName"] = this.SEODomainName;
			r["StripAfterSemicolon"] = this.StripAfterSemicolon;
			r["DefaultDocument"] = this.DefaultDocument;

			t = ConfigDataSet.Tables["FtpSettings"];

			if(t.Rows.Count > 0)
			{
				childRow = t.Rows[0];
			}
			else
			{
				childRow = t.NewRow();
				// The child row is linked to the Site row so that the dataset relation nests it
				// under this site.
				childRow.SetParentRow(r);
				t.Rows.Add(childRow);
			}

			this.FtpSettings.SaveToRow(childRow);			

			t = ConfigDataSet.Tables["Competitor"];

			if(t.Rows.Count > 0)
			{
				// Competitor and phrase rows are fully replaced on each save rather than merged.
				t.Rows.Clear();
			}

			for(int i = 0; i < this.SEOCompList.Length; i++)
			{
				string[] arr = new string[2];
				// A competitor entry with no "|" yields only one part, so arr[1] throws. Extra
				// pipes are dropped past the second part.
				arr = this.SEOCompList[i].Split(System.Convert.ToChar("|"));
			
				childRow = t.NewRow();
				childRow["CompetitorName"] = arr[0];
				childRow["CompetitorDomainName"] = arr[1];
				childRow.SetParentRow(r);
				t.Rows.Add(childRow);
			}
			
			t = ConfigDataSet.Tables["KeywordPhrases"];

			if(t.Rows.Count > 0)
			{
				t.Rows.Clear();
			}

			for(int i = 0; i < this.SEOPhraseList.Length; i++)
			{
				childRow = t.NewRow();
				childRow["Phrase"] = this.SEOPhraseList[i];
				childRow.SetParentRow(r);
				t.Rows.Add(childRow);
			}
		}

		#endregion


		#region Globals

		///-------------------------------------------------------------
		/// <summary>the Site ID within the config file</summary>
		///-------------------------------------------------------------
		public int SiteID;
		///-------------------------------------------------------------
		/// <summary>the Server id in the config file for this site</summary>
		///-------------------------------------------------------------
		public int ServerID;
		/// <summary>the path to the smarterlog directory</summary>
		public string SmarterLogPath
		{
			get
			{
				return _SmarterLogPath;
			}
			set
			{
				// Strips a single trailing slash or backslash, e.g. "C:\\logs\\" becomes
				// "C:\\logs". A lone "\\" or "/" is kept so that a root path is not emptied. A
				// null value throws.
				if(value.Length > 1)
				{
					if(value.EndsWith("\\") || value.EndsWith("/"))
					{
						_SmarterLogPath = value.Substring(0,
							value.Length-1);
						return;
					}
				}
				_SmarterLogPath = value;
			}
		}

		///-------------------------------------------------------------
		/// <summary>the max size of the smarterlogs per max age</summary>
		/// <remarks>the unit is Megabytes per month of smarterlogs</remarks>
		///-------------------------------------------------------------
		public int SmarterLogMaxMegs;

		/// <summary>The max age of the smarterlogs in months.</summary>
		public int SmarterLogMaxMonths = -1;

		///-------------------------------------------------------------
		/// <summary>The skin assigned to this site</summary>
		///-------------------------------------------------------------
		public string Skin = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// serious?? do not use!! omg, have to keep for compatibility 
		/// </summary>
		///-------------------------------------------------------------
		public bool AllowSkinOverrideByUser;


		///-------------------------------------------------------------
		/// <summary>The log file location</summary>
		///-------------------------------------------------------------
		public string LogFilePath
		{
			get
			{
				return _LogFilePath;
			}
			set
			{
				// Same trimming rule as SmarterLogPath: one trailing separator is removed, unless
				// the value is one character long.
				if(value.Length > 1)
				{
					if(value.EndsWith("\\") || value.EndsWith("/"))
					{
						_LogFilePath = value.Substring(0,
							value.Length-1);
						return;
					}
				}
				_LogFilePath = value;
			}
		}

		///-------------------------------------------------------------
		/// <summary>The log file name wildcard</summary>
		///-------------------------------------------------------------
		public string LogFileWildcard = string.Empty;
		
		///-------------------------------------------------------------
		/// <summary>
		/// The maximum number of days that log files are kept before they are deleted
		/// </summary>
		///-------------------------------------------------------------
		public int LogMaxDays = -1;
		///-------------------------------------------------------------
		/// <summary>The log file format</summary>
		///-------------------------------------------------------------
		public string LogFileFormat = string.Empty;
		///-------------------------------------------------------------
		/// <summary>The domain name for this site</summary>
		///-------------------------------------------------------------
		public string DomainName = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// Placeholder for the export path.
		/// </summary>
		///-------------------------------------------------------------
		public string LogFileExportPath = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// Placeholder for the export path url.
		/// </summary>
		///-------------------------------------------------------------
		public string LogFileExportPathURL = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// Variable for the current status
		/// </summary>
		///-------------------------------------------------------------
		public string CurrentAction = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// variable for the move status
		/// </summary>
		///-------------------------------------------------------------
		public string MoveStatus = string.Empty;

		///-------------------------------------------------------------
		/// <summary>the destination server id to be used on a move site request</summary>
		///-------------------------------------------------------------
		public int MoveServerID;

		///-------------------------------------------------------------
		/// <summary>the destination path to be used on a move site request</summary>
		///-------------------------------------------------------------
		public string MoveSmarterLogPath = string.Empty;

		///-------------------------------------------------------------
		/// <summary>the destination path to be used on a move site request</summary>
		///-------------------------------------------------------------
		public string MoveLogFilePath = string.Empty;

		///-------------------------------------------------------------
		/// <summary>a destination server to be used on a move site request</summary>
		///-------------------------------------------------------------
		public string MoveDestIP = string.Empty;

		///-------------------------------------------------------------
		/// <summary>The minimum accuracy below which a standard report table row is dropped</summary>
		///-------------------------------------------------------------
		public int AccuracyThreshold = 7;

		/// <summary>
		/// Notes the SMTP server for sending SmarterStats emails
		/// </summary>
		public string SMTPServer = string.Empty;

		/// <summary>
		/// Notes the FROM address for the report emails
		/// </summary>
		public string EmailReportFromAddress = string.Empty;

		/// <summary>
		/// Notes whether or not to enable smtp authentication
		/// </summary>
		public bool EnableSmtpAuth = false;

		/// <summary>
		/// Notes the smtp username
		/// </summary>
		public string SmtpAuthUsername = string.Empty;

		/// <summary>
		/// Notes the smtp password
		/// </summary>
		public string SmtpAuthPassword = string.Empty;

		/// <summary>
		/// Timezone
		/// </summary>
		public int TimeZoneIndex = TimeZoneList.GetDefaultID();

		///-------------------------------------------------------------
		/// <summary>A comma delimited string of exclusions for IPs</summary>
		///-------------------------------------------------------------
		public string IPExcludeList = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// This variable is the last status on that email report process
		/// </summary>
		///-------------------------------------------------------------
		public string LastEmailReportsStatus = string.Empty;

		/// <summary>
		/// This is a switch for strip after semicolon, for caching seperation of query/non
		/// </summary>
		public bool StripAfterSemicolon;


		///-------------------------------------------------------------
		/// <summary>
		/// this is the delimited string (; or |) that notes which
		/// default documents are used on the webserver
		/// </summary>
		///-------------------------------------------------------------
		public string DefaultDocument = "index.htm;index.html;default.asp;default.aspx";

		///-------------------------------------------------------------
		/// <summary>
		/// a container for properly filling the ftp settings
		/// </summary>
		///-------------------------------------------------------------
		public FtpSettingsClass FtpSettings = new FtpSettingsClass();
		///-------------------------------------------------------------
		/// <summary>
		/// a string containing directory exclusions
		/// </summary>
		///-------------------------------------------------------------
		public string DirectoryExcludeList = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// a string containing the file exclusions
		/// </summary>
		///-------------------------------------------------------------
		public string FileExcludeList = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// a string containing the host header exclusions
		/// </summary>
		///-------------------------------------------------------------
		public string HostHeaderExcludeList = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// a string containing the wildcard/no wildcard query strings
		/// </summary>
		///-------------------------------------------------------------
		public string RandomQuerystrings = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// this is a string for the seo company
		/// </summary>
		///-------------------------------------------------------------
		public string SEOCompanyName = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// this is a string for the seo domain name
		/// </summary>
		///-------------------------------------------------------------
		public string SEODomainName = string.Empty;
		///-------------------------------------------------------------
		/// <summary>
		/// the competitors, each as name|domain
		/// </summary>
		///-------------------------------------------------------------
		public string[] SEOCompList = new string[0];
		///-------------------------------------------------------------
		/// <summary>
		/// the keyword phrases
		/// </summary>
		///-------------------------------------------------------------
		public string[] SEOPhraseList = new string[0];

		private string passwordKey = "<password-key>";

		///-------------------------------------------------------------
		/// <summary>An extension placeholder</summary>
		///-------------------------------------------------------------
		private string _SmarterLogPath = string.Empty;
		///-------------------------------------------------------------
		/// <summary>An extension place holer</summary>
		///-------------------------------------------------------------
		private string _LogFilePath = string.Empty;	
		#endregion
	}
}
