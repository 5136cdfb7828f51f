/*
 * Reads and writes one site's settings and user accounts as an XML file whose path is built from
 * the site ID. Load first tries the element-based format through LoadFromXmlFile, which streams
 * the file with an XmlTextReader and hands each known section to a LoadSection_* method that reads
 * up to that section's end tag. A DataSet-style file is instead converted by V2_Load through an
 * XmlFileCache DataSet and saved back in the element format. SiteSettings and UserList are the
 * state every loader fills and SaveToXmlFile writes out. AssertLoaded loads on demand before
 * GetUsers, SaveUser and DeleteUser touch UserList, and all of these run under the Locker monitor.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using EvbeDex.Common;
using SmarterStats.Config.ConfigFiles;

namespace SmarterStats.Config
{
    /// <summary>
    /// Holds one site's configuration in memory: the site-wide values in SiteSettings and the
    /// accounts in UserList. Nothing is read from disk until AssertLoaded or Load is called, and
    /// nothing is written until Save, SaveUser or DeleteUser is called. The SiteID passed to those
    /// calls picks which file is used.
    /// </summary>
    public class SiteConfigFile
    {
        /// <summary>
        /// Outcome of LoadFromXmlFile. OK means the file was read to the end, or was missing and
        /// left defaults. ERR_VERSION2 means a NewDataSet element showed the older DataSet layout,
        /// and Load then switches to V2_Load.
        /// </summary>
        public enum LoadResults
        {
            OK = 0,
            /// <summary>
            /// No value is given, so this member is 1, one past OK.
            /// </summary>
            ERR_VERSION2,
        }


        /// <summary>
        /// Static, so one value is shared by every instance and every site. The empty string means
        /// no override is set, and the getter then builds the default path under the application
        /// base directory.
        /// </summary>
        private static string _siteConfigFileFormatString = string.Empty;

        /// <summary>
        /// Format string of path to site config file (intakes SiteID as parameter "{0}")
        /// </summary>
        /// <remarks>"...\App_Data\Config\Sites\Site{0}.xml"</remarks>
        public static string SiteConfigFileFormatString
        {
            // With no override, forward slashes in the base directory are turned into backslashes
            // before Path.Combine appends the fixed relative path. For a base of C:/app/ the
            // result is C:\app\App_Data\Config\Sites\Site{0}.xml. An override has to keep the {0}
            // placeholder, because SiteConfigFilename fills it with string.Format.
            get
            {
                if (SiteConfigFile._siteConfigFileFormatString.Length == 0)
                {
                    // The default is rebuilt on each read instead of being cached in the field, so
                    // the field stays empty and keeps meaning that no override is set.
                    return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace('/', '\\'), "App_Data\\Config\\Sites\\Site{0}.xml");
                }
                return SiteConfigFile._siteConfigFileFormatString;
            }
            // Assigning the empty string brings back the default path. Any other value changes the
            // file used by all instances from their next load or save on.
            set { SiteConfigFile._siteConfigFileFormatString = value; }
        }


        /// <summary>
        /// ID of the site whose file this instance holds. Zero makes AssertLoaded load again.
        /// LoadFromXmlFile sets it from the file's SiteID element, and AssertLoaded then overwrites
        /// it with the ID it was asked for.
        /// </summary>
        public int SiteID;
        /// <summary>
        /// True only while Load is running. AssertLoaded checks it, so a call that reaches
        /// AssertLoaded during a load returns false and does not start a second, nested load.
        /// </summary>
        private bool IsLoading;

        /// <summary>
        /// Returns the path to the configuration file for the given siteID
        /// </summary>
        /// <param name="SiteIDIn">SiteID to retrieve the file path for</param>
        public string SiteConfigFilename(int SiteIDIn)
        {
            // Example: with the default format string, SiteIDIn 7 gives
            // ...\App_Data\Config\Sites\Site7.xml. The format is read on every call, so a changed
            // SiteConfigFileFormatString applies at once.
            return string.Format(SiteConfigFile.SiteConfigFileFormatString, SiteIDIn);
        }

        /// <summary>
        /// Monitor held while the file is read or written and while the user list methods run. A C#
        /// lock can be taken again by the thread that already holds it. So GetUsers can hold it
        /// while AssertLoaded leads into LoadFromXmlFile, which locks it again without blocking.
        /// </summary>
        protected object Locker = new object();
        /// <summary>
        /// Assigned only in V2_Load, for an older-format file. While it is null, the first test in
        /// AssertLoaded is true and LoadFromXmlFile skips its cacheEntry.Save call. ConfigDataSet
        /// reads the DataSet from it.
        /// </summary>
        protected XmlFileCacheEntry cacheEntry = null;

        /// <summary>
        /// Key given to CryptographyHelper when SaveToXmlFile encodes the SMTP auth password and
        /// again when LoadSection_Settings decodes it. Both sides must use this same key, or a
        /// saved value cannot be read back.
        /// </summary>
        private string passwordKey = "PASSWORD_KEY_PLACEHOLDER";

        /// <summary>
        /// ConfigUser objects for the site. After LoadFromXmlFile they are in file order; after
        /// V2_Load they are sorted. Both loaders clear the list first, and SaveToXmlFile writes one
        /// User element per entry.
        /// </summary>
        protected ArrayList UserList = new ArrayList();

        /// <summary>
        /// Initial SiteSettings instance with default values
        /// </summary>
        public ConfigSiteSettings SiteSettings = new ConfigSiteSettings();

        /// <summary>
        /// Initialize a new instance of SiteConfigFile class
        /// </summary>
        public SiteConfigFile()
        {
        }
        
        /// <summary>
        /// Will check the site to make sure it is loaded, if not, load it from file.
        /// </summary>
        /// <param name="SiteIDIn">SiteID to check for</param>
        /// <returns>True if the file was not loaded, returns false if the file was already loaded.</returns>
        public bool AssertLoaded(int SiteIDIn)
        {
            //If my cacheEntry is null, then load.
            if ( ( cacheEntry == null ) || ( cacheEntry.ChangedOnDisk) || ( SiteID == 0) )
            {
                // The reload test above never compares SiteIDIn with the site already held, so a
                // loaded instance keeps its site when another ID is passed. Each instance is
                // therefore to be used for a single SiteID. Until V2_Load sets cacheEntry the test
                // is always true, so every call outside a load rereads the file.
                if(IsLoading == false)
                {
                    // Load may go through the conversion path. After it returns, the IDs below are
                    // forced to SiteIDIn, even when the file's SiteID element held another value
                    // or was missing.
                    Load(SiteIDIn);

                    // We need to set the site id on site and
                    // all users.
                    SiteSettings.SiteID = SiteIDIn;
                    // Setting SiteID here means a file whose SiteID element is zero or absent does
                    // not trigger another reload on every later call for that reason alone.
                    SiteID = SiteIDIn;
                    // Each user gets the requested ID, replacing the value LoadSection_User copied
                    // from whatever SiteID element it had read by then.
                    if(this.UserList!=null)
                    {
                        foreach(ConfigUser user in this.UserList)
                        {
                            user.SiteID = SiteIDIn;
                        }
                    }

                    // True tells the caller that a load ran during this call, so UserList and
                    // SiteSettings are new objects or newly filled.
                    return true;
                
                }
            }
			// False when nothing needed loading, and also when a load on this instance was already
			// in progress.
			return false;
		}

        /// <summary>
        /// Save the site config
        /// </summary>
        /// <param name="SiteIDIn">SiteID to save</param>
        public void Save(int SiteIDIn)
        {
            // The path comes from SiteIDIn, but the SiteID element written inside the file comes
            // from SiteSettings.SiteID. AssertLoaded keeps the two equal after a load.
            SaveToXmlFile(SiteConfigFilename(SiteIDIn));
        }

        /// <summary>
        /// Load the site from the given site ID
        /// </summary>
        /// <param name="SiteIDIn">SiteID to load from config information</param>
        public void Load(int SiteIDIn)
        {
            // Set before any reading, so that a call into AssertLoaded during the load or the
            // conversion does not start another load.
            IsLoading=true;
            try
            {
                // LoadFromXmlFile resets SiteSettings and UserList before reading, so even the
                // ERR_VERSION2 result starts V2_Load from empty state.
                LoadResults result = LoadFromXmlFile(SiteConfigFilename(SiteIDIn));
                if(result==LoadResults.ERR_VERSION2)
                {
                    // An older-format file is read again through the DataSet path and then saved
                    // at once to the same path. It is then stored in the element format, so later
                    // loads take the LoadFromXmlFile path. A file already in that format is not
                    // saved here.
                    V2_Load(SiteIDIn);
                    Save(SiteIDIn);
                }
            }
            finally
            {
                // This flag is reset inside a finally block, so it is cleared even when the load
                // or the conversion throws.
                this.IsLoading=false;
            }
        }

        /// <summary>
        /// Save the site config as an xml file
        /// </summary>
        /// <param name="filename">File path</param>
        public void SaveToXmlFile(string filename)
        {
            // Held for the whole write, so a LoadFromXmlFile on this instance, which needs the
            // same monitor, cannot run partway through writing.
            lock (Locker)
            {
                // This XmlTextWriter constructor creates the file, or replaces an existing one,
                // and writes UTF-8. The element names and nesting below must match the names the
                // LoadSection_* methods compare against, after lowercasing.
                XmlTextWriter writer = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                // Writes the XML declaration. The Site element is the root that LoadFromXmlFile
                // walks.
                writer.WriteStartDocument();

                writer.WriteStartElement("Site");

                // SiteID is written first. LoadSection_User copies the site ID it has read so far
                // into each user, and the User elements come after this.
                writer.WriteElementString("SiteID", SiteSettings.SiteID.ToString());
                writer.WriteElementString("ServerID", SiteSettings.ServerID.ToString());
                writer.WriteElementString("DomainName", SiteSettings.DomainName);
                // An empty CurrentAction is stored as running, and LoadFromXmlFile turns running
                // back into the empty string. So empty is the in-memory form of the idle state and
                // survives a save and reload.
                if (SiteSettings.CurrentAction == "")
                {
                    writer.WriteElementString("CurrentAction", "running");
                }
                else
                {
                    writer.WriteElementString("CurrentAction", SiteSettings.CurrentAction);
                }
                // Left out when empty. On reload Skin then keeps the value a new
                // ConfigSiteSettings starts with.
                if (SiteSettings.Skin != "")
                {
                    writer.WriteElementString("Skin", SiteSettings.Skin);
                }
                // Always written. bool.ToString gives True or False, which Convert.ToBoolean reads
                // back.
                writer.WriteElementString("AllowSkinOverrideByUser", SiteSettings.AllowSkinOverrideByUser.ToString());

                // SiteMove is written only when at least one move field is set. Status is then
                // always written, even when empty, while the other children appear only when set.
                // Example: with only MoveServerID 4, the section holds an empty Status and
                // ServerID 4.
                if (SiteSettings.MoveStatus != "" || SiteSettings.MoveServerID != 0 || SiteSettings.MoveSmarterLogPath != "" || SiteSettings.MoveLogFilePath != "" || SiteSettings.MoveDestIP != "")
                {
                    // This section has its own ServerID child. LoadSection_SiteMove consumes it,
                    // so it does not reach the Site-level serverid case in LoadFromXmlFile.
                    writer.WriteStartElement("SiteMove");
                    writer.WriteElementString("Status", SiteSettings.MoveStatus);
                    if (SiteSettings.MoveServerID != 0)
                    {
                        writer.WriteElementString("ServerID", SiteSettings.MoveServerID.ToString());
                    }
                    if (SiteSettings.MoveSmarterLogPath.Length > 0)
                    {
                        writer.WriteElementString("SmarterLogPath", SiteSettings.MoveSmarterLogPath);
                    }
                    if (SiteSettings.MoveLogFilePath.Length > 0)
                    {
                        writer.WriteElementString("LogFilePath", SiteSettings.MoveLogFilePath);
                    }
                    if (SiteSettings.MoveDestIP.Length > 0)
                    {
                        writer.WriteElementString("DestIP", SiteSettings.MoveDestIP);
                    }
                    writer.WriteEndElement();
                }

                // Path is always written. MaxMegs is written only when positive and MaxMonths only
                // when not -1. So 0 megs or -1 months leave the element out, and a reload keeps
                // the ConfigSiteSettings starting value.
                writer.WriteStartElement("SmarterLogs");
                writer.WriteElementString("Path", SiteSettings.SmarterLogPath);	
                if (SiteSettings.SmarterLogMaxMegs > 0)
                {
                    writer.WriteElementString("MaxMegs", SiteSettings.SmarterLogMaxMegs.ToString());
                }	
                if (SiteSettings.SmarterLogMaxMonths != -1)	
                {
                    writer.WriteElementString("MaxMonths", SiteSettings.SmarterLogMaxMonths.ToString());	
                }
                writer.WriteEndElement();

                // Importing holds the time zone, the exclude lists, the log name and format
                // options, and exactly one log source element, closed by the WriteEndElement after
                // the if/else below.
                writer.WriteStartElement("Importing");
                // The value is fixed and LoadSection_Importing ignores it when reading, so nothing
                // in SiteSettings feeds it.
                writer.WriteElementString("DefaultFilename", "default.aspx");
                //Must save time zone index here, as the time zone id is obsolete.
                writer.WriteElementString("TimeZoneIndex", SiteSettings.TimeZoneIndex.ToString());
                // The exclude lists and RandomQuerystrings are stored as single strings, unsplit,
                // and each is left out when empty.
                if (SiteSettings.IPExcludeList.Length > 0)
                {
                    writer.WriteElementString("IPExcludeList", SiteSettings.IPExcludeList);
                }
                if (SiteSettings.HostHeaderExcludeList.Length > 0)
                {
                    writer.WriteElementString("HostHeaderExcludeList", SiteSettings.HostHeaderExcludeList);
                }
                if (SiteSettings.DirectoryExcludeList.Length > 0)
                {
                    writer.WriteElementString("DirectoryExcludeList", SiteSettings.DirectoryExcludeList);
                }
                if (SiteSettings.FileExcludeList.Length > 0)
                {
                    writer.WriteElementString("FileExcludeList", SiteSettings.FileExcludeList);
                }
                if (SiteSettings.RandomQuerystrings.Length > 0)
                {
                    writer.WriteElementString("RandomQuerystrings", SiteSettings.RandomQuerystrings);
                }
                // Only true is written. A missing element stands for false, as long as
                // ConfigSiteSettings starts with false.
                if (SiteSettings.StripAfterSemicolon == true)
                {
                    writer.WriteElementString("StripAfterSemicolon", SiteSettings.StripAfterSemicolon.ToString());
                }
                // The wildcard is stored as LogMask and the format as LogFormat; these are the
                // names LoadSection_Importing matches, not the property names.
                if (SiteSettings.LogFileWildcard != "")
                {
                    writer.WriteElementString("LogMask", SiteSettings.LogFileWildcard);
                }
                if (SiteSettings.LogFileFormat != "")
                {
                    writer.WriteElementString("LogFormat", SiteSettings.LogFileFormat);
                }
                if (SiteSettings.DefaultDocument != "")
                {
                    writer.WriteElementString("DefaultDocument", SiteSettings.DefaultDocument);
                }
                // Only one source is stored. With FTP enabled, the local Path and MaxDays are not
                // written; with it disabled, none of FtpSettings is written. So the other source's
                // values are not kept through a save and reload.
                if (SiteSettings.FtpSettings.Enabled == true)
                {
                    writer.WriteStartElement("LogSource_FTP");
                    // FtpSettings gets the writer while LogSource_FTP is open, and the
                    // WriteEndElement after it closes that element.
                    // LoadSection_Importing_LogSource_FTP reads the children back by name.
                    SiteSettings.FtpSettings.SaveToXmlWriter(writer);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement("LogSource_Local");
                    if (SiteSettings.LogFilePath.Length > 0)
                    {
                        writer.WriteElementString("Path", SiteSettings.LogFilePath);
                    }
                    // -1 is left out, the same way as MaxMonths above.
                    if (SiteSettings.LogMaxDays != -1)
                    {
                        writer.WriteElementString("MaxDays", SiteSettings.LogMaxDays.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Exporting is written only when an export path or URL is set, and each child only
                // when it is non-empty.
                if (SiteSettings.LogFileExportPath != "" || SiteSettings.LogFileExportPathURL != "")
                {
                    writer.WriteStartElement("Exporting");
                    if (SiteSettings.LogFileExportPath != "")
                    {
                        writer.WriteElementString("Path", SiteSettings.LogFileExportPath);
                    }
                    if (SiteSettings.LogFileExportPathURL != "")
                    {
                        writer.WriteElementString("Url", SiteSettings.LogFileExportPathURL);
                    }
                    writer.WriteEndElement();
                }

                // AccuracyThreshold and EnableSmtpAuth are always written. The other settings are
                // written only when non-empty, so a cleared value takes the starting value again
                // on reload.
                writer.WriteStartElement("Settings");
                writer.WriteElementString("AccuracyThreshold", SiteSettings.AccuracyThreshold.ToString());
                if (SiteSettings.SMTPServer != "")
                {
                    writer.WriteElementString("EmailReportsSMTPServer", SiteSettings.SMTPServer);
                }
                if (SiteSettings.EmailReportFromAddress != "")
                {
                    writer.WriteElementString("EmailReportsFromAddress", SiteSettings.EmailReportFromAddress);
                }
                writer.WriteElementString("EnableSmtpAuth", SiteSettings.EnableSmtpAuth.ToString());
                if (SiteSettings.SmtpAuthUsername.Length > 0)
                {
                    writer.WriteElementString("SmtpAuthUsername", SiteSettings.SmtpAuthUsername);
                }
                // The SMTP password is stored only in encoded form, as SmtpAuthPasswordEnc.
                // LoadSection_Settings decodes it with the same helper and passwordKey. An empty
                // password writes no element.
                if (SiteSettings.SmtpAuthPassword.Length > 0)
                {
                    writer.WriteElementString("SmtpAuthPasswordEnc", CryptographyHelper.EncodeToBase64(0, passwordKey, SiteSettings.SmtpAuthPassword));
                }

                if (SiteSettings.LastEmailReportsStatus != "")
                {
                    writer.WriteElementString("EmailReportsLastStatus", SiteSettings.LastEmailReportsStatus);
                }
                if (SiteSettings.SEOCompanyName != "")
                {
                    writer.WriteElementString("SEOCompanyName", SiteSettings.SEOCompanyName);
                }
                if (SiteSettings.SEODomainName != "")
                {
                    writer.WriteElementString("SEODomainName", SiteSettings.SEODomainName);
                }
                writer.WriteEndElement();

                // Each ConfigUser writes its own children inside its User element.
                // LoadSection_User reads back the element names it knows and skips any others.
                foreach (ConfigUser user in UserList)
                {
                    writer.WriteStartElement("User");
                    user.SaveToXmlWriter(writer);
                    writer.WriteEndElement();
                }

                // Each competitor entry is the friendly name and the domain joined by a vertical
                // bar, as LoadSection_SEOCompetitor builds it. Alpha|beta is written as
                // FriendlyName Alpha and DomainName beta. Empty entries are skipped.
                foreach (string seoComp in SiteSettings.SEOCompList)
                {
                    if (seoComp.Length > 0)
                    {
                        writer.WriteStartElement("SEOCompetitor");
                        writer.WriteElementString("FriendlyName", seoComp.Split('|')[0]);
                        writer.WriteElementString("DomainName", seoComp.Split('|')[1]);
                        writer.WriteEndElement();
                    }
                }

                // Phrases are written as repeated SEOPhrase elements straight under Site. The
                // Site-level text handling in LoadFromXmlFile appends them one by one in file
                // order.
                foreach (string seoPhrase in SiteSettings.SEOPhraseList)
                {
                    if (seoPhrase.Length > 0)
                    {
                        writer.WriteElementString("SEOPhrase", seoPhrase);
                    }
                } 

                // Closes the Site root. WriteEndDocument then closes anything still open.
                writer.WriteEndElement();
                writer.WriteEndDocument();

                // Close flushes the buffered output and releases the file, so the next reader sees
                // the complete document.
                writer.Close();
            }           
        }

        /// <summary>
        /// Load the config from the given config file path
        /// </summary>
        /// <param name="filename">Path to config file in xml format</param>
        public LoadResults LoadFromXmlFile(string filename)
        {
            // State is reset before the file is opened. A missing file therefore leaves defaults
            // and no users, and an older-format file leaves an empty state for V2_Load to fill.
            SiteSettings = new ConfigSiteSettings();
            UserList.Clear();
            // Name of the last element opened at Site level; each text node is applied by this
            // name. Elements inside a section are consumed by that section's loader, so a
            // DomainName or ServerID inside SEOCompetitor or SiteMove never reaches the Site-level
            // cases below.
            string currElement = "";

            lock (Locker)
            {
                XmlTextReader reader = null;

                //Old style file stores everything as a datatable.
                //So we know the old style file started with 
                //an element with the name "newdataset".  This is
                //because I'm using the old dataset object to write
                //and read XML from files.

                try
                {
                    // The reader is created inside the try, so a missing file, whether it shows up
                    // on opening or on the first Read, ends in the catch below.
                    reader = new XmlTextReader(filename);
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            currElement = reader.Name;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Empty elements such as <Settings/> are not dispatched. A section
                            // loader reads until the section's end tag, and an empty element has
                            // none, so the loader would consume the rest of the document.
                            if (!reader.IsEmptyElement)
                            {
                                // Names are compared lowercased with the invariant culture, so
                                // <SETTINGS> and <Settings> are treated the same.
                                switch (reader.Name.ToLower(CultureInfo.InvariantCulture))
                                {
                                    // NewDataSet marks the older DataSet layout. Returning here
                                    // stops reading at once; the finally below still closes the
                                    // reader, while SiteID and cacheEntry are left untouched.
                                    case "newdataset":
                                        return LoadResults.ERR_VERSION2;
                                    case "sitemove":
                                        LoadSection_SiteMove(reader);
                                        break;
                                    case "smarterlogs":
                                        LoadSection_SmarterLogs(reader);
                                        break;
                                    case "importing":
                                        LoadSection_Importing(reader);
                                        break;
                                    case "exporting":
                                        LoadSection_Exporting(reader);
                                        break;
                                    case "settings":
                                        LoadSection_Settings(reader);
                                        break;
                                    // Each User element gives at most one ConfigUser, in file
                                    // order. LoadSection_User drops a user with no name.
                                    case "user":
                                        LoadSection_User(reader);
                                        break;
                                    case "seocompetitor":
                                        LoadSection_SEOCompetitor(reader);
                                        break;
                                }
                            }
                        }
                        // Site-level text is trimmed and blank text is ignored. The section
                        // loaders instead keep values exactly as read, spaces included.
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            if (reader.Value.Trim().Length > 0)
                            {
                                switch (currElement.ToLower(CultureInfo.InvariantCulture))
                                {
                                    case "siteid":
                                        // Convert.ToInt32 throws FormatException on non-numeric
                                        // text such as 7a. The catch rethrows it when the file
                                        // exists, so the load fails instead of using a partial
                                        // state.
                                        SiteSettings.SiteID = Convert.ToInt32(reader.Value.Trim());
                                        break;
                                    case "serverid":
                                        SiteSettings.ServerID = Convert.ToInt32(reader.Value.Trim());
                                        break;
                                    case "skin":
                                        SiteSettings.Skin = reader.Value.Trim();
                                        break;
                                    case "allowskinoverridebyuser":
                                        // Convert.ToBoolean accepts True or False in any letter
                                        // case. Other text, such as 1, throws and ends the load.
                                        SiteSettings.AllowSkinOverrideByUser = Convert.ToBoolean(reader.Value.Trim());
                                        break;
                                    case "domainname":
                                        // Reached only for the Site-level DomainName, since a
                                        // competitor's DomainName is read inside
                                        // LoadSection_SEOCompetitor.
                                        SiteSettings.DomainName = reader.Value.Trim();
                                        break;
                                    case "currentaction":
                                        SiteSettings.CurrentAction = reader.Value.Trim();
                                        if (SiteSettings.CurrentAction == "running")
                                            SiteSettings.CurrentAction = "";
                                        break;
                                    case "seophrase":
                                        // The phrase array grows by one per element: a new array
                                        // one slot longer is filled by Array.Copy, and the phrase
                                        // goes in the last slot. Example: after two phrases the
                                        // array has length 2, in file order.
                                        string[] temparray = new string[SiteSettings.SEOPhraseList.Length + 1];
                                        Array.Copy(SiteSettings.SEOPhraseList, temparray, SiteSettings.SEOPhraseList.Length);
                                        temparray[temparray.Length - 1] = reader.Value.Trim();
                                        SiteSettings.SEOPhraseList = temparray;
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing file, as for a new site, loads the defaults. Any parse or
                    // conversion error in an existing file is thrown on, so that no later save
                    // rewrites the file without the part that was not read.
                    ex.ToString();
                    if (System.IO.File.Exists(filename))
                        throw;
                }
                finally
                {
                    // Closing here releases the file on success, on the version-2 return and on a
                    // rethrown error.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            //Set this to make sure it is set
            SiteID = SiteSettings.SiteID;

            // Non-null only after V2_Load has run on this instance, so for a file that was already
            // in the element format this call is skipped.
            if (cacheEntry != null)
            {
                cacheEntry.Save();
            }
            // OK is also returned when the file did not exist, with SiteSettings at its defaults
            // and no users.
            return LoadResults.OK;
        }

        /// <summary>
        /// Reads the SiteMove section into the Move fields. Like every section loader, it reads
        /// until an end tag with its own name in any letter case and remembers the last element
        /// name seen. It applies each text node by that name, keeps values untrimmed and skips
        /// unknown elements.
        /// </summary>
        private void LoadSection_SiteMove(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                // Only the section's own end tag stops the loop. The end tags of the children have
                // other names and fall through.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "sitemove")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "status":
                            // An empty Status element produces no text node, so MoveStatus then
                            // keeps its starting value.
                            SiteSettings.MoveStatus = reader.Value;
                            break;
                        case "serverid":
                            // Convert.ToInt32 throws on non-numeric text. That exception ends the
                            // whole load, and LoadFromXmlFile throws it on.
                            SiteSettings.MoveServerID = Convert.ToInt32(reader.Value);
                            break;
                        case "smarterlogpath":
                            SiteSettings.MoveSmarterLogPath = reader.Value;
                            break;
                        case "logfilepath":
                            SiteSettings.MoveLogFilePath = reader.Value;
                            break;
                        case "destip":
                            SiteSettings.MoveDestIP = reader.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the SmarterLogs section: the path and the two limits. Convert.ToInt32 turns 500
        /// into 500 but throws on text such as 500MB, which ends the whole load.
        /// </summary>
        private void LoadSection_SmarterLogs(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "smarterlogs")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "path":
                            SiteSettings.SmarterLogPath = reader.Value;
                            break;
                        case "maxmegs":
                            SiteSettings.SmarterLogMaxMegs = Convert.ToInt32(reader.Value);
                            break;
                        case "maxmonths":
                            SiteSettings.SmarterLogMaxMonths = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Importing section and passes a non-empty LogSource_FTP or LogSource_Local
        /// element to its own loader. That loader returns after the element's end tag, and this
        /// loop then goes on with the next sibling.
        /// </summary>
        private void LoadSection_Importing(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "importing")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                    // The same empty-element rule as in LoadFromXmlFile applies: an empty log
                    // source element is skipped, because it has no end tag for the nested loader
                    // to stop at.
                    if (!reader.IsEmptyElement)
                    {
                        switch (currElement.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "logsource_ftp":
                                LoadSection_Importing_LogSource_FTP(reader);
                                break;
                            case "logsource_local":
                                LoadSection_Importing_LogSource_Local(reader);
                                break;
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        // Nothing is stored, so the fixed value SaveToXmlFile writes is never read
                        // back.
                        case "defaultfilename":
                            //Do nothing with this one, useless.
                            break;
                        // A legacy TimeZoneID is mapped by TimeZoneList to the index form. If both
                        // elements are present, the later one in the file wins. SaveToXmlFile
                        // writes only TimeZoneIndex, so the legacy element is gone after the next
                        // save.
                        case "timezoneid":
                            SiteSettings.TimeZoneIndex = TimeZoneList.ConvertOldTimeZoneIDToNewID(Convert.ToInt32(reader.Value));
                            break;
                        case "timezoneindex":
                            SiteSettings.TimeZoneIndex = Convert.ToInt32(reader.Value);
                            break;
                        case "ipexcludelist":
                            SiteSettings.IPExcludeList = reader.Value;
                            break;
                        case "hostheaderexcludelist":
                            SiteSettings.HostHeaderExcludeList = reader.Value;
                            break;
                        case "directoryexcludelist":
                            SiteSettings.DirectoryExcludeList = reader.Value;
                            break;
                        case "fileexcludelist":
                            SiteSettings.FileExcludeList = reader.Value;
                            break;
                        case "randomquerystrings":
                            SiteSettings.RandomQuerystrings = reader.Value;
                            break;
                        case "stripaftersemicolon":
                            // Read untrimmed, so text with surrounding spaces reaches
                            // Convert.ToBoolean as it is.
                            SiteSettings.StripAfterSemicolon = Convert.ToBoolean(reader.Value);
                            break;
                        case "defaultdocument":
                            SiteSettings.DefaultDocument = reader.Value;
                            break;
                        case "logmask":
                            SiteSettings.LogFileWildcard = reader.Value;
                            break;
                        case "logformat":
                            SiteSettings.LogFileFormat = reader.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads Path and MaxDays of the local log source into LogFilePath and LogMaxDays, stopping
        /// at the logsource_local end tag.
        /// </summary>
        private void LoadSection_Importing_LogSource_Local(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "logsource_local")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "path":
                            SiteSettings.LogFilePath = reader.Value;
                            break;
                        case "maxdays":
                            SiteSettings.LogMaxDays = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the FTP log source into FtpSettings. Each stored password is decoded with a key
        /// built from FtpSettings.Username as read so far, plus the suffix Password or
        /// ProxyPassword. So the key depends on whether the Username element came before the
        /// password element.
        /// </summary>
        private void LoadSection_Importing_LogSource_FTP(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "logsource_ftp")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "enabled":
                            // Enabled is what SaveToXmlFile tests to choose between the FTP and
                            // the local source element.
                            SiteSettings.FtpSettings.Enabled = Convert.ToBoolean(reader.Value);
                            break;
                        case "server":
                            SiteSettings.FtpSettings.Server = reader.Value;
                            break;
                        case "port":
                            SiteSettings.FtpSettings.Port = Convert.ToInt32(reader.Value);
                            break;
                        case "username":
                            SiteSettings.FtpSettings.Username = reader.Value;
                            break;
                        case "password":
                            // Text of length zero gives an empty password without calling the
                            // decoder.
                            if (reader.Value.Length == 0)
                            {
                                SiteSettings.FtpSettings.Password = "";
                            }
                            else
                            {
                                SiteSettings.FtpSettings.Password = CryptographyHelper.DecodeFromBase64(0, SiteSettings.FtpSettings.Username + "Password", reader.Value);
                            }
                            break;
                        case "path":
                            SiteSettings.FtpSettings.Directory = reader.Value;
                            break;
                        case "interval":
                            SiteSettings.FtpSettings.Interval = Convert.ToInt32(reader.Value);
                            break;
                        case "proxytype":
                            SiteSettings.FtpSettings.ProxyType = reader.Value;
                            break;
                        case "proxyaddress":
                            SiteSettings.FtpSettings.ProxyAddress = reader.Value;
                            break;
                        case "proxyport":
                            SiteSettings.FtpSettings.ProxyPort = Convert.ToInt32(reader.Value);
                            break;
                        case "proxyusername":
                            SiteSettings.FtpSettings.ProxyUsername = reader.Value;
                            break;
                        case "proxypassword":
                            if (reader.Value.Length == 0)
                            {
                                SiteSettings.FtpSettings.ProxyPassword = "";
                            }
                            else
                            {
                                // Uses the FTP Username, not ProxyUsername, as the base of the
                                // key, with the suffix ProxyPassword.
                                SiteSettings.FtpSettings.ProxyPassword = CryptographyHelper.DecodeFromBase64(0, SiteSettings.FtpSettings.Username + "ProxyPassword", reader.Value);
                            }
                            break;
                        case "supportsresume":
                            SiteSettings.FtpSettings.SupportsResume = Convert.ToBoolean(reader.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the export Path and Url into LogFileExportPath and LogFileExportPathURL. These are
        /// the two fields that decide whether SaveToXmlFile writes the section at all.
        /// </summary>
        private void LoadSection_Exporting(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "exporting")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "path":
                            SiteSettings.LogFileExportPath = reader.Value;
                            break;
                        case "url":
                            SiteSettings.LogFileExportPathURL = reader.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Settings section. SmtpAuthPasswordEnc is decoded with passwordKey, the key
        /// SaveToXmlFile encodes with, so the password round-trips through the file.
        /// </summary>
        private void LoadSection_Settings(XmlTextReader reader)
        {
            string currElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "settings")
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "accuracythreshold":
                            SiteSettings.AccuracyThreshold = Convert.ToInt32(reader.Value);
                            break;
                        case "emailreportssmtpserver":
                            SiteSettings.SMTPServer = reader.Value;
                            break;
                        case "emailreportsfromaddress":
                            SiteSettings.EmailReportFromAddress = reader.Value;
                            break;
                        case "enablesmtpauth":
                            SiteSettings.EnableSmtpAuth = Convert.ToBoolean(reader.Value);
                            break;
                        case "smtpauthusername":
                            SiteSettings.SmtpAuthUsername = reader.Value;
                            break;
                        case "smtpauthpasswordenc":
                            // Text of length zero gives an empty password instead of a decode
                            // call.
                            SiteSettings.SmtpAuthPassword = (reader.Value.Length == 0) ? "" : CryptographyHelper.DecodeFromBase64(0, passwordKey, reader.Value);
                            break;
                        case "emailreportslaststatus":
                            SiteSettings.LastEmailReportsStatus = reader.Value;
                            break;
                        case "seocompanyname":
                            SiteSettings.SEOCompanyName = reader.Value;
                            break;
                        case "seodomainname":
                            SiteSettings.SEODomainName = reader.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ConfigUser from a User element and passes each non-empty nested list element,
        /// with the user, to its own loader, which appends to that user's collections. After the
        /// user end tag two rules apply: DefaultRowCount at zero or below becomes 10, and a user
        /// without a UserName is dropped.
        /// </summary>
        private void LoadSection_User(XmlTextReader reader)
        {
            string currElement = "";
            ConfigUser user = new ConfigUser();
            // Copies the site ID read so far; SaveToXmlFile writes it before any User.
            // AssertLoaded later overwrites it with the requested ID.
            user.SiteID = SiteSettings.SiteID;

            while (reader.Read())
            {
                // break instead of return, so the checks after the loop still run once the user
                // end tag is reached.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "user")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                    if (!reader.IsEmptyElement)
                    {
                        switch (currElement.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "userreportitemfilter":
                                LoadSection_User_UserReportItemFilter(reader, user);
                                break;
                            case "globalfilter":
                                LoadSection_User_GlobalFilter(reader, user);
                                break;
                            case "userextension":
                                LoadSection_User_UserExtension(reader, user);
                                break;
                            case "scheduledreport":
                                LoadSection_User_ScheduledReport(reader, user);
                                break;
                            case "customreport":
                                LoadSection_User_CustomReport(reader, user);
                                break;
                            case "favoritereport":
                                LoadSection_User_FavoriteReport(reader, user);
                                break;
                            case "filterset":
                                LoadSection_User_FilterSet(reader, user);
                                break;
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "username":
                            user.UserName = reader.Value;
                            break;
                        case "skin":
                            user.Skin = reader.Value;
                            break;
                        case "issiteowner":
                            user.IsSiteOwner = Convert.ToBoolean(reader.Value);
                            break;
                        case "firstname":
                            user.FirstName = reader.Value;
                            break;
                        case "lastname":
                            user.LastName = reader.Value;
                            break;
                        case "password":
                            // The stored value goes into PasswordHash as written; no decoding
                            // happens here.
                            user.PasswordHash = reader.Value;
                            break;
                        case "defaultrowcount":
                            user.DefaultRowCount = Convert.ToInt32(reader.Value);
                            break;
                        case "defaultreportrangedays":
                            // Legacy day count: 1 maps to Today and 30 to Last30Days, and any
                            // other count leaves DefaultDateRange unchanged. A later
                            // DefaultDateRange element overrides either one.
                            int oldReportRangeDays = Convert.ToInt32(reader.Value);
                            if (oldReportRangeDays == 1)
                                user.DefaultDateRange = ReportRequestDateRangeOption.Today;
                            else if (oldReportRangeDays == 30)
                                user.DefaultDateRange = ReportRequestDateRangeOption.Last30Days;
                            break;
                        case "defaultdaterange":
                            // Parsed by member name, ignoring case, so last30days gives
                            // Last30Days. An unknown name throws and ends the load.
                            user.DefaultDateRange = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), reader.Value, true);
                            break;
                        case "defaultfiltersetguid":
                            user.DefaultFilterSetGuid = reader.Value;
                            break;
                        case "securitylevel":
                            user.SecurityLevel = reader.Value;
                            break;
                        case "email1":
                            user.Email1 = reader.Value;
                            break;
                        case "email2":
                            user.Email2 = reader.Value;
                            break;
                        case "email3":
                            user.Email3 = reader.Value;
                            break;
                        case "showcharts":
                            user.ShowCharts = Convert.ToBoolean(reader.Value);
                            break;
                        case "resolveips":
                            user.ResolveIPs = Convert.ToBoolean(reader.Value);
                            break;
                        case "autogenreports":
                            user.AutoGenReports = Convert.ToBoolean(reader.Value);
                            break;
                        case "chartrendermethod":
                            // Uppercased with the invariant culture, so the value is the same
                            // whatever letter case the file used.
                            user.ChartRenderMethod = reader.Value.ToUpper(CultureInfo.InvariantCulture);
                            break;
                        case "chartperspective3d":
                            user.ChartPerspective3D = reader.Value.ToUpper(CultureInfo.InvariantCulture);
                            break;
                        case "chartrandomcolors":
                            user.ChartRandomColors = Convert.ToBoolean(reader.Value);
                            break;
                        case "chartbodytype":
                            user.ChartBodyType = Convert.ToInt32(reader.Value);
                            break;
                        case "wizardstep":
                            user.WizardStep = Convert.ToInt32(reader.Value);
                            break;
                        case "enableanimation":
                            user.EnableAnimation = Convert.ToBoolean(reader.Value);
                            break;
                    }
                }
            }
            // Example: a User with DefaultRowCount -1, or with none at all when the starting value
            // is zero or less, ends up with 10.
            if (user.DefaultRowCount <= 0)
                user.DefaultRowCount = 10;

            // A User element without a UserName is discarded together with any filters and reports
            // its nested loaders had already attached to it.
            if (user.UserName != "")
                UserList.Add(user);

        }

        /// <summary>
        /// Reads one UserReportItemFilter and appends it to user.ReportItemFilters by copying into
        /// an array one slot longer. DataField fills FilterField and Value fills FilterQuery. Each
        /// element adds one entry, even when none of its children had text.
        /// </summary>
        private void LoadSection_User_UserReportItemFilter(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            ConfigReportItemFilter userReportItemFilter = new ConfigReportItemFilter();
            ConfigReportItemFilter[] temparray;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "userreportitemfilter")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "friendlyname":
                            userReportItemFilter.FriendlyName = reader.Value;
                            break;
                        case "reportname":
                            userReportItemFilter.ReportName = reader.Value;
                            break;
                        case "datafield":
                            userReportItemFilter.FilterField = reader.Value;
                            break;
                        case "value":
                            userReportItemFilter.FilterQuery = reader.Value;
                            break;
                    }
                }
            }
            temparray = new ConfigReportItemFilter[user.ReportItemFilters.Length + 1];
            Array.Copy(user.ReportItemFilters, temparray, user.ReportItemFilters.Length);
            temparray[temparray.Length - 1] = userReportItemFilter;
            user.ReportItemFilters = temparray;
        }

        /// <summary>
        /// Reads one GlobalFilter and appends it to user.GlobalFilters the same way; here Value
        /// fills Filter.
        /// </summary>
        private void LoadSection_User_GlobalFilter(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            ConfigGlobalFilters globalFilter = new ConfigGlobalFilters();
            ConfigGlobalFilters[] temparray;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "globalfilter")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "friendlyname":
                            globalFilter.FriendlyName = reader.Value;
                            break;
                        case "datafield":
                            globalFilter.FilterField = reader.Value;
                            break;
                        case "value":
                            globalFilter.Filter = reader.Value;
                            break;
                    }
                }
            }
            temparray = new ConfigGlobalFilters[user.GlobalFilters.Length + 1];
            Array.Copy(user.GlobalFilters, temparray, user.GlobalFilters.Length);
            temparray[temparray.Length - 1] = globalFilter;
            user.GlobalFilters = temparray;
        }

        /// <summary>
        /// Reads one FavoriteReport into a FavoriteReportRequest and adds it to
        /// user.FavoriteReports. DateRangeType is matched case-sensitively, so Today is accepted
        /// and today throws, which ends the load.
        /// </summary>
        private void LoadSection_User_FavoriteReport(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            FavoriteReportRequest favoriteReport = new FavoriteReportRequest();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "favoritereport")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "daterangetype":
                            favoriteReport.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), reader.Value);
                            break;
                        case "friendlyname":
                            favoriteReport.friendlyName = reader.Value;
                            break;
                        case "guid":
                            favoriteReport.guid = reader.Value;
                            break;
                        case "order":
                            favoriteReport.order = Convert.ToInt32(reader.Value);
                            break;
                        case "reportid":
                            favoriteReport.reportId = reader.Value;
                            break;
                        case "reporttype":
                            favoriteReport.reportType = reader.Value;
                            break;
                        case "rowcount":
                            favoriteReport.rowCount = Convert.ToInt32(reader.Value);
                            break;
                        case "sortby":
                            favoriteReport.sortBy = reader.Value;
                            break;
                        case "charttype":
                            favoriteReport.chartType = reader.Value;
                            break;
                        case "chartvalue1":
                            favoriteReport.chartValue1 = reader.Value;
                            break;
                        case "chartvalue2":
                            favoriteReport.chartValue2 = reader.Value;
                            break;
                        case "interactivefilepath":
                            favoriteReport.interactiveFilePath = reader.Value;
                            break;
                        case "filtersetguid":
                            favoriteReport.filterSetGuid = reader.Value;
                            break;
                        case "spiderfilter":
                            favoriteReport.spiderFilter = reader.Value;
                            break;
                    }
                }
            }
            
            user.FavoriteReports.Add(favoriteReport);
        }

        /// <summary>
        /// Reads one FilterSet with its name, guid and FilterItem children. It then replaces
        /// user.filterSets with a new array holding the earlier sets followed by this one.
        /// </summary>
        private void LoadSection_User_FilterSet(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            FilterSet filterSet = new FilterSet();
            ArrayList filterItems = new ArrayList();

            // Copies the references from the current array before reading, so the new set is added
            // after the existing ones.
            ArrayList filterList = new ArrayList(user.filterSets);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "filterset")
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                    if (!reader.IsEmptyElement)
                    {
                        switch (curElement.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "filteritem":
                                LoadSection_User_FilterSet_FilterItem(reader, filterItems);
                                break;
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "name":
                            filterSet.name = reader.Value;
                            break;
                        case "guid":
                            filterSet.guid = reader.Value;
                            break;
                    }
                }
            }

            // Each FilterItem has added one string, so the filters array matches the FilterItem
            // elements one to one, in file order.
            filterSet.filters = (String[])filterItems.ToArray(typeof(String));

            filterList.Add(filterSet);
            user.filterSets = (FilterSet[])filterList.ToArray(typeof(FilterSet));
        }

        /// <summary>
        /// Reads one FilterItem and adds its Filter text, or the empty string when it has none, so
        /// the count of filters equals the count of FilterItem elements.
        /// </summary>
        private void LoadSection_User_FilterSet_FilterItem(XmlTextReader reader, ArrayList filterItemList)
        {
            string curElement = "";
            string filter = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "filteritem")
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "filter":
                            filter = reader.Value;
                            break;
                    }
                }
            }
            filterItemList.Add(filter);
        }

        /// <summary>
        /// Reads one UserExtension as group, operation and value and records it as group=value.
        /// Example: Group g, Operation Add, Value v adds g=v to UserExtensionAdditions.
        /// </summary>
        private void LoadSection_User_UserExtension(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            string operation = "";
            string group = "";
            string val = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "userextension")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "group":
                            group = reader.Value;
                            break;
                        case "operation":
                            operation = reader.Value;
                            break;
                        case "value":
                            val = reader.Value;
                            break;
                    }
                }
            }

            // Only add, in any letter case, counts as an addition. Any other operation, including
            // a missing one, is recorded as a deletion.
            if (operation.ToLower(CultureInfo.InvariantCulture) == "add")
            {
                user.UserExtensionAdditions.Add(group + "=" + val);
            }
            else
            {
                user.UserExtensionDeletions.Add(group + "=" + val);
            }
        }

        /// <summary>
        /// Reads one ScheduledReport and adds it to user.ScheduledReports. ReportType is lowercased
        /// with the invariant culture, so custom and standard compare the same whatever case the
        /// file used.
        /// </summary>
        private void LoadSection_User_ScheduledReport(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            ConfigScheduledReport scheduledReport = new ConfigScheduledReport();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "scheduledreport")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "reportid":
                            scheduledReport.ReportID = reader.Value;
                            break;

                        case "reporttype":
                            scheduledReport.ReportType = reader.Value.ToLower(CultureInfo.InvariantCulture);
                            break;

                        case "frequency":
                            scheduledReport.Frequency = Convert.ToInt32(reader.Value);
                            break;

                        case "lastsent":
                            // Convert.ToDateTime parses with the current culture, so the same text
                            // can give another date under another culture, or throw.
                            scheduledReport.DateLastSentUTC = Convert.ToDateTime(reader.Value);
                            break;

                        case "showcharts":
                            scheduledReport.ShowCharts = Convert.ToBoolean(reader.Value);
                            break;

                        case "toaddress":
                            scheduledReport.ToAddress = reader.Value;
                            break;

                        case "ccaddress":
                            scheduledReport.CCAddress = reader.Value;
                            break;

                        case "subjectoverride":
                            scheduledReport.SubjectOverride = reader.Value;
                            break;

                        case "message":
                            scheduledReport.Message = reader.Value;
                            break;

                        case "guid":
                            scheduledReport.GUID = reader.Value;
                            break;

                        case "emailformat":
                            // The integer is cast straight to the enum. A C# enum cast does not
                            // check the range, so a number with no named member is kept as is.
                            scheduledReport.EmailFormat = (ConfigScheduledReport.EmailFormats)Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            }
            user.ScheduledReports.Add(scheduledReport);
        }

        /// <summary>
        /// Reads one CustomReport with its settings and ReportItem children. DefaultDateRange is
        /// matched case-sensitively.
        /// </summary>
        private void LoadSection_User_CustomReport(XmlTextReader reader, ConfigUser user)
        {
            string curElement = "";
            CustomReport customReport = new CustomReport();
            ArrayList reportItems = new ArrayList();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "customreport")
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                    if (!reader.IsEmptyElement)
                    {
                        switch (curElement.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "reportitem":
                                LoadSection_User_CustomReport_ReportItem(reader, reportItems);
                                break;
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "name":
                            customReport.name = reader.Value;
                            break;

                        case "guid":
                            customReport.guid = reader.Value;
                            break;

                        case "lockfilterset":
                            customReport.lockFilterSet = Convert.ToBoolean(reader.Value);
                            break;

                        case "defaultfiltersetguid":
                            customReport.defaultFilterSetGuid = reader.Value;
                            break;

                        case "lockdaterange":
                            customReport.lockDateRange = Convert.ToBoolean(reader.Value);
                            break;

                        case "defaultdaterange":
                            customReport.defaultDateRange = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), reader.Value);
                            break;
                    }
                }
            }

            // Items are collected in file order and set as the report's array only after the end
            // tag, so the array always holds every item read.
            customReport.reportItems = (CustomReportRequest[])reportItems.ToArray(typeof(CustomReportRequest));
            user.CustomReports.Add(customReport);
        }

        /// <summary>
        /// Reads one ReportItem into a CustomReportRequest and adds it to the caller's list.
        /// </summary>
        private void LoadSection_User_CustomReport_ReportItem(XmlTextReader reader, ArrayList reportItemList)
        {
            string curElement = "";
            CustomReportRequest reportItem = new CustomReportRequest();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "reportitem")
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    curElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (curElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "daterangetype":
                            // An empty value is skipped, and other values are matched ignoring
                            // case, unlike the custom report's own DefaultDateRange.
                            if (reader.Value.Length > 0)
                                reportItem.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), reader.Value, true);
                            break;

                        case "friendlyname":
                            reportItem.friendlyName = reader.Value;
                            break;

                        case "guid":
                            reportItem.guid = reader.Value;
                            break;

                        case "favoritereportguid":
                            reportItem.favoriteReportGuid = reader.Value;
                            break;

                        case "order":
                            reportItem.order = Convert.ToInt32(reader.Value);
                            break;

                        case "reportid":
                            reportItem.reportId = reader.Value;
                            break;

                        case "reporttype":
                            reportItem.reportType = reader.Value;
                            break;

                        case "rowcount":
                            reportItem.rowCount = Convert.ToInt32(reader.Value);
                            break;

                        case "sortby":
                            reportItem.sortBy = reader.Value;
                            break;

                        case "charttype":
                            reportItem.chartType = reader.Value;
                            break;

                        case "chartvalue1":
                            reportItem.chartValue1 = reader.Value;
                            break;

                        case "chartvalue2":
                            reportItem.chartValue2 = reader.Value;
                            break;

                        case "filtersetguid":
                            reportItem.filterSetGuid = reader.Value;
                            break;

                        case "spiderfilter":
                            reportItem.spiderFilter = reader.Value;
                            break;
                    }
                }
            }
            reportItemList.Add(reportItem);
        }

        /// <summary>
        /// Reads one SEOCompetitor and appends friendlyName|domainName to SEOCompList, growing the
        /// array by one slot.
        /// </summary>
        private void LoadSection_SEOCompetitor(XmlTextReader reader)
        {
            string currElement = "";
            string friendlyName = "";
            string domainName = "";

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "seocompetitor")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currElement = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (currElement.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "friendlyname":
                            friendlyName = reader.Value;
                            break;
                        case "domainname":
                            domainName = reader.Value;
                            break;
                    }
                }
            }

            // Skipped only when both parts are empty. A competitor with just the name Alpha is
            // stored as Alpha| with an empty domain.
            if (friendlyName != "" || domainName != "")
            {
                string[] temparray = new string[SiteSettings.SEOCompList.Length + 1];
                Array.Copy(SiteSettings.SEOCompList, temparray, SiteSettings.SEOCompList.Length);
                temparray[temparray.Length - 1] = friendlyName + "|" + domainName;
                SiteSettings.SEOCompList = temparray;
            }
        }

        /// <summary>
        /// DataSet of the older-format file held by cacheEntry. It is null until V2_Load has run on
        /// this instance.
        /// </summary>
        public DataSet ConfigDataSet
        {
            get { return cacheEntry == null ? null : cacheEntry.ds; }
        }

        /// <summary>
        /// Doubles single quotes so a user name can sit inside a quoted DataTable.Select filter:
        /// a'b becomes a''b, giving parent.UserName='a''b'. Null becomes the empty string.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Will load and populate an instance of SiteConfigFile object based on config files in this property's SiteID
        /// </summary>
        public void V2_Load(int SiteIDIn)
        {
            // The file is loaded through XmlFileCache against the SiteInfo.xsd schema and kept as
            // cacheEntry, which AssertLoaded later tests with ChangedOnDisk. SiteSettings is then
            // rebuilt from that DataSet.
            cacheEntry = XmlFileCache.Load(SiteConfigFilename(SiteIDIn), "SiteInfo.xsd", false, false);
            this.SiteSettings = new ConfigSiteSettings();
            this.SiteSettings.LoadFromDataSet(this.ConfigDataSet);

            DataTable currTable;

            // fill in the user list
            DataTable dtu = ConfigDataSet.Tables["User"];

            // Clearing here means a direct call to V2_Load does not keep users from an earlier
            // load.
            UserList.Clear();

            // Each User row becomes a ConfigUser. Rows in the child tables are matched to it
            // through the parent relation by UserName.
            foreach (DataRow drUser in dtu.Rows)
            {
                ConfigUser user = new ConfigUser();
                // confFile is set to this instance before FillUser and the later calls that
                // receive the user.
                user.confFile = this;
                user.FillUser(SiteIDIn, drUser);

                try
                {
                    // Any exception while reading the old password leaves the user with an empty
                    // password, and the conversion goes on with the other fields.
                    user.Password = user.GetPasswordOldMethod(SiteIDIn);
                }
                catch
                {
                    user.Password = "";
                }

                //fill Report Item filters for user
                DataRow[] reportItemFilters = this.ConfigDataSet.Tables["UserReportItemFilter"].Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName)));
                ArrayList userReportItemFilters = new ArrayList(reportItemFilters.Length);
                foreach (DataRow drReportItemFilter in reportItemFilters)
                {
                    ConfigReportItemFilter userReportItemFilter = new ConfigReportItemFilter();
                    userReportItemFilter.ReportName = DataHelper.SafeString(drReportItemFilter["ReportItem"]);
                    userReportItemFilter.FilterField = DataHelper.SafeString(drReportItemFilter["DataField"]);
                    userReportItemFilter.FilterQuery = DataHelper.SafeString(drReportItemFilter["Value"]);
                    userReportItemFilter.FriendlyName = DataHelper.SafeString(drReportItemFilter["FriendlyName"]);
                    userReportItemFilters.Add(userReportItemFilter);
                }
                user.ReportItemFilters = (ConfigReportItemFilter[])userReportItemFilters.ToArray(typeof(ConfigReportItemFilter));

                //User Extensions
                currTable = ConfigDataSet.Tables["UserExtension"];
                user.UserExtensionAdditions.Clear();
                user.UserExtensionDeletions.Clear();
                // The operation is compared with Add ignoring case, and each entry becomes
                // group=value, the same form LoadSection_User_UserExtension builds.
                foreach(DataRow userExt in currTable.Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName))))
                {
                    if(String.Compare(DataHelper.SafeString(userExt["Operation"]), "Add", true) == 0)
                    {
                        user.UserExtensionAdditions.Add(string.Format("{0}={1}", userExt["Group"], userExt["Value"]));
                    }
                    else
                    {
                        user.UserExtensionDeletions.Add(string.Format("{0}={1}", userExt["Group"], userExt["Value"]));
                    }
                }

                //Custom Reports
                user.CustomReports.Clear();
                // Each SubReport row is converted by ConfigReport.GetReport into a CustomReport
                // with a new 32-character guid (the dashes of the usual form removed) and a
                // Last30Days default range. A row that throws is skipped, and the others are still
                // converted.
                currTable = ConfigDataSet.Tables["SubReport"];
                ArrayList customReportItems = new ArrayList();
                foreach (DataRow subReportRows in currTable.Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName))))
                {
                    try
                    {
                        ConfigReport convertReport = new ConfigReport();
                        convertReport = ConfigReport.GetReport(DataHelper.SafeString(subReportRows["SubReportName"]), true, user);

                        CustomReport customReport = new CustomReport();
                        customReport.name = convertReport.subReportName;
                        customReport.guid = Guid.NewGuid().ToString().Replace("-", "");
                        customReport.defaultDateRange = ReportRequestDateRangeOption.Last30Days;

                        // Items get order numbers before the empty-ID check, so dropped items
                        // leave gaps. Three items of which only the second has no report ID keep
                        // orders 0 and 2.
                        int reportOrder = 0;
                        // The list is reused for each report. ToArray copies it into a new array
                        // before the next Clear, so each report keeps its own items.
                        customReportItems.Clear();
                        foreach (ConfigReportItem reportItem in convertReport.reportItems)
                        {
                            CustomReportRequest customReportItem = new CustomReportRequest();
                            customReportItem.guid = Guid.NewGuid().ToString().Replace("-", "");
                            customReportItem.friendlyName = reportItem.reportItemName;
                            customReportItem.order = reportOrder++;
                            // A report item whose name the conversion table maps to the empty
                            // string is dropped below.
                            customReportItem.reportId = ConfigFiles.CustomReportV2ConversionTable.GetReportId(reportItem.reportItemName);
                            customReportItem.reportType = reportItem.reportType.Trim().ToLower(CultureInfo.InvariantCulture);
                            customReportItem.rowCount = user.DefaultRowCount;
                            if (customReportItem.reportId.Length != 0)
                            {
                                customReportItems.Add(customReportItem);
                            }
                        }
                        customReport.reportItems = (CustomReportRequest[])customReportItems.ToArray(typeof(CustomReportRequest));
                        user.CustomReports.Add(customReport);
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }

                //Scheduled reports
                user.ScheduledReports.Clear();
                // Custom reports are converted first, because a custom scheduled report looks up
                // its guid in user.CustomReports by name.
                currTable = ConfigDataSet.Tables["ScheduledReport"];
                foreach (DataRow scheduledReportRow in currTable.Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName))))
                {
                    ConfigScheduledReport scheduledReport = new ConfigScheduledReport();
                    scheduledReport.CCAddress = "";
                    // A missing or empty DateLastSentUTC falls back to the Day column.
                    if(scheduledReportRow["DateLastSentUTC"]==DBNull.Value || scheduledReportRow["DateLastSentUTC"]==null || scheduledReportRow["DateLastSentUTC"].ToString()=="")
                    {
                        scheduledReport.DateLastSentUTC = DataHelper.SafeDateTime(scheduledReportRow["Day"]);
                    }
                    else
                    {
                        scheduledReport.DateLastSentUTC = DataHelper.SafeDateTime(scheduledReportRow["DateLastSentUTC"]);
                    }
                    
                    bool scheduledReportCustomReport = DataHelper.SafeBool(scheduledReportRow["Custom"], false);
                    scheduledReport.Frequency = DataHelper.SafeInt(scheduledReportRow["Frequency"]);
                    scheduledReport.Message = "";
                    if (scheduledReportCustomReport)
                    {
                        scheduledReport.ReportType = "custom";
                        // Names match ignoring case. The loop does not stop at a match, so when
                        // two custom reports share a name, the last one's guid is used.
                        foreach (CustomReport customReport in user.CustomReports)
                        {
                            if (customReport.name.ToLower(CultureInfo.InvariantCulture) == DataHelper.SafeString(scheduledReportRow["SubReportName"]).ToLower(CultureInfo.InvariantCulture))
                            {
                                scheduledReport.ReportID = customReport.guid;
                            }
                        }
                    }
                    else
                    {
                        // Standard reports are looked up by sub-report name in the standard
                        // conversion table.
                        scheduledReport.ReportType = "standard";
                        scheduledReport.ReportID = ConfigFiles.StandardReportV2ConversionTable.GetReportId(DataHelper.SafeString(scheduledReportRow["SubReportName"]));
                    }
                    scheduledReport.ShowCharts = DataHelper.SafeBool(scheduledReportRow["ShowCharts"], true);
                    scheduledReport.SubjectOverride = "";
                    // The recipient is the user's own e-mail string; the other new fields get
                    // fixed values.
                    scheduledReport.ToAddress = user.EmailString;
                    scheduledReport.EmailFormat = ConfigScheduledReport.EmailFormats.HtmlPlusPlainText;

                    // Only reports with a ReportID other than the empty string are kept, so a
                    // standard name the table maps to the empty string is dropped.
                    if (scheduledReport.ReportID != "")
                    {
                        user.ScheduledReports.Add(scheduledReport);
                    }
                }

                // Global Filters
                ArrayList globalFilters = new ArrayList();
                currTable = ConfigDataSet.Tables["GlobalFilters"];
                foreach (DataRow globalFilterRow in currTable.Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName))))
                {
                    ConfigGlobalFilters globalFilter = new ConfigGlobalFilters();
                    globalFilter.FilterField = DataHelper.SafeString(globalFilterRow["Datafield"]);
                    globalFilter.Filter = DataHelper.SafeString(globalFilterRow["Filter"]);
                    globalFilter.FriendlyName = DataHelper.SafeString(globalFilterRow["FriendlyName"]);
                    globalFilters.Add(globalFilter);
                }
                // Sort uses the ConfigGlobalFilters elements' own ordering, so the filters no
                // longer follow table order.
                globalFilters.Sort();
                user.GlobalFilters = (ConfigGlobalFilters[])globalFilters.ToArray(typeof(ConfigGlobalFilters));

                // Favorite Reports
                List<FavoriteReportRequest> favReports = new List<FavoriteReportRequest>();
                currTable = ConfigDataSet.Tables["FavoriteReport"];
                // When the DataSet has no FavoriteReport table, the user gets an empty list.
                if(currTable != null)
                {
                    foreach (DataRow favReportRow in currTable.Select(String.Format("parent.UserName='{0}'", EscapeFilterValue(user.UserName))))
                    {
                        FavoriteReportRequest favReport = new FavoriteReportRequest();
                        favReport.guid = DataHelper.SafeString(favReportRow["Guid"]);
                        favReport.friendlyName = DataHelper.SafeString(favReportRow["FriendlyName"]);
                        favReport.order = DataHelper.SafeInt(favReportRow["Order"]);
                        favReport.reportType = DataHelper.SafeString(favReportRow["ReportType"]);
                        favReport.reportId = DataHelper.SafeString(favReportRow["ReportID"]);
                        // Matched ignoring case, so today and Today both parse. An unknown name
                        // throws and ends the conversion.
                        favReport.dateRangeType = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), DataHelper.SafeString(favReportRow["DateRangeType"]), true);
                        favReport.sortBy = DataHelper.SafeString(favReportRow["SortBy"]);
                        favReport.rowCount = DataHelper.SafeInt(favReportRow["RowCount"]);
                        favReports.Add(favReport);
                    }
                }
                // List.Sort uses the FavoriteReportRequest elements' own ordering.
                favReports.Sort();
                user.FavoriteReports = favReports;

                UserList.Add(user);
            }

            // Sorted once after all users are added, so UserList order can differ from the row
            // order.
            UserList.Sort();
        }

        /// <summary>
        /// Returns an array of ConfigUser objects for the site settings
        /// </summary>
        /// <param name="SiteIDIn">Site ID to retrieve users for</param>
        /// <returns>Array of ConfigUsers</returns>
        public ConfigUser[] GetUsers(int SiteIDIn)
        {
            // Loads on demand under the lock and returns a new array. The ConfigUser objects in it
            // are the same ones held in UserList, so changing one changes the held user until the
            // next reload.
            ConfigUser[] tempArray;

            lock (Locker)
            {
                AssertLoaded(SiteIDIn);
                tempArray = (ConfigUser[])UserList.ToArray(typeof(ConfigUser));
            }

            return tempArray;
        }

        /// <summary>
        /// Saves the given user
        /// </summary>
        /// <param name="userIn">User to save</param>
        public void SaveUser(ConfigUser userIn)
        {
            lock (Locker)
            {
                // AssertLoaded runs inside the lock, so any reload happens before the search and
                // the user is merged into the list as read from disk.
                AssertLoaded(userIn.SiteID);
                ConfigUser existUser = null;
                foreach (ConfigUser user in UserList)
                {
                    // Names match ignoring case. The match is removed and userIn is added at the
                    // end, so an updated user moves to the end of the list and of the file.
                    if (String.Compare(user.UserName, userIn.UserName, true) == 0)
                    {
                        existUser = user;
                        break;
                    }
                }
                if (existUser != null)
                {
                    //remove old user version
                    UserList.Remove(existUser);
                    //add new one
                    UserList.Add(userIn);
                }
                else
                {
                    UserList.Add(userIn);
                }
                
                // The whole file is rewritten from memory, including the site settings and every
                // other user.
                Save(userIn.SiteID);
            }
        }

        /// <summary>
        /// Deletes the given user
        /// </summary>
        /// <param name="SiteID">Site ID</param>
        /// <param name="UserName">Username of user to delete</param>
        public void DeleteUser(int SiteID, string UserName)
        {
            lock (Locker)
            {
                // Loads under the lock so the search below sees the current list.
                AssertLoaded(SiteID);

                ConfigUser existUser = null;

                foreach (ConfigUser user in UserList)
                {
                    // Matched ignoring case, as in SaveUser; only the first match is removed.
                    if(String.Compare(user.UserName, UserName, true)==0)
                    {
                        existUser = user;
                        break;
                    }
                }

                if (existUser != null)
                {
                    UserList.Remove(existUser);
                }                
                // The file is rewritten even when no user matched the name.
                Save(SiteID);
            }
        }
    }
}
