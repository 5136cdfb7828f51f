/*
 * Acts as the ASP.NET application class for the statistics web app. Startup moves an older config
 * folder into App_Data, loads navigation and content settings, registers licensing and path
 * helpers, and starts background workers that Application_End later stops. Each request first
 * passes a path check and then gets its thread culture from the browser, a cookie or an explicit
 * language. That culture then keys the cached report menu. Report configuration is loaded lazily
 * and dropped whenever a file watcher sees its file written, so the next read reloads it. Static
 * fields hold shared state such as the session counter, the editable content strings and the
 * application-ending flag.
 */
using System;
using System.Web;
using System.IO;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Xml;
using System.Web.UI;
using System.Globalization;
using System.Threading;
using EvbeDex.Licensing;
using System.Web.Hosting;
using SmarterStats.Config;
using SmarterStats.Config.V3;
using SmarterStats.Config.Events;
using EvbeDex.Common.Geographics;
using EvbeDex.Web;
using EvbeDex.Web.HelperClasses;
using EvbeDex.Web.Controls;
using EvbeDex.Common;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Threads;
using SSWeb.HelperClasses.Utility;

namespace SSWeb
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Holds one report menu per culture name. Entries are added on first use and never
        /// removed.
        /// </summary>
        private static Dictionary<string, ReportMenuFile> reportMenuFileDict = new Dictionary<string, ReportMenuFile>();

        /// <summary>
        /// Returns the menu for the thread's current culture, which SetLanguage sets at the start
        /// of each request. For example, a request running under "de-DE" loads and caches its own
        /// instance under the key "de-DE".
        /// </summary>
        public static ReportMenuFile ReportMenuFile
        {
            get
            {
                ReportMenuFile menuFile = null;
                string langName = CultureInfo.CurrentCulture.Name;

                // The lock covers both the lookup and the insert, so two requests with the same
                // culture cannot both build and store a menu.
                lock (reportMenuFileDict)
                if (! reportMenuFileDict.TryGetValue(langName, out menuFile))
                {
                    // Load that file
                    menuFile = new ReportMenuFile(EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\ReportItemMenu.xml", EvbeDex.Common.ResourceManager.GetGlobalResourceString);

                    // The menu is built while the requesting culture is current, with the global
                    // resource lookup passed in.
                    reportMenuFileDict[langName] = menuFile;
                }

                return menuFile;
            }
        }

        #region Report Config
        /// <summary>
        /// Guards the load of _ReportConfig and the creation of the file watcher.
        /// </summary>
        private static object _ReportConfigLocker = new object();
        private static ReportConfigFile _ReportConfig = null;
        /// <summary>
        /// Uses a check outside the lock and another inside it, so only the first caller after a
        /// reset loads the file. Later callers skip the lock entirely.
        /// </summary>
        public static ReportConfigFile ReportConfig
        {
            get
            {
                if (_ReportConfig == null)
                {
                    lock (_ReportConfigLocker)
                    {
                        if (_ReportConfig == null)
                        {
                            // The file is fully loaded into a local first and only then published,
                            // so a reader that skips the lock never sees a half-loaded object.
                            ReportConfigFile loadedConfig = new ReportConfigFile();
                            loadedConfig.Load(EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\ReportConfig.xml");
                            _ReportConfig = loadedConfig;
                        }

                        // The watcher is created at most once. It is only attempted while the
                        // config is being loaded, so a failed attempt is retried on the next
                        // reload.
                        if (_fswReportConfig == null)
                        {
                            try
                            {
                                _fswReportConfig = new FileSystemWatcher(Path.GetDirectoryName(EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\ReportConfig.xml"), Path.GetFileName(EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\ReportConfig.xml"));
                                // Only writes to the file's contents raise the event; renames and
                                // attribute changes are ignored.
                                _fswReportConfig.NotifyFilter = NotifyFilters.LastWrite;
                                _fswReportConfig.IncludeSubdirectories = false;
                                _fswReportConfig.Changed += new FileSystemEventHandler(_fswReportConfig_Changed);
                                _fswReportConfig.EnableRaisingEvents = true;
                            }
                            catch
                            {
                                // Any failure while setting up the watcher discards it. The config
                                // still works, but edits to the file are not noticed until the
                                // watcher is created on a later load.
                                if (_fswReportConfig != null)
                                    _fswReportConfig.Dispose();
                                _fswReportConfig = null;
                            }
                        }
                    }
                }
                return _ReportConfig;
            }
        }
        private static FileSystemWatcher _fswReportConfig = null;
        /// <summary>
        /// Clearing the cache makes the next ReportConfig read reload the file and pick up the
        /// edit.
        /// </summary>
        private static void _fswReportConfig_Changed(object sender, FileSystemEventArgs e)
        {
            _ReportConfig = null;
        }
        #endregion
        
        #region Content Strings and Urls Declared Here
        public const string VersionUpdateURL = "http://updates.vendor.example/smarterstats/SSVersions.xml";
        #endregion

        #region Methods

        /// <summary>
        /// Runs once when the application starts. The order matters: old config is migrated before
        /// anything reads App_Data\Config, and navigation and content are loaded before the
        /// background workers start.
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {
            ButtonBarIcon.BaseNamespace = "SSWeb.";
            GlobalizedLabel.BaseNamespace = "SSWeb.";
            GlobalizedRadioButton.BaseNamespace = "SSWeb.";
            GlobalizedCheckbox.BaseNamespace = "SSWeb.";
            GlobalizedCheckbox.BaseNamespace = "SSWeb.";
            GlobalizedRadioButton.BaseNamespace = "SSWeb.";
            GlobalizedLabel.BaseNamespace = "SSWeb.";

            //Set up paths for Silverlight
            try
            {
                // A failure here is ignored, so the chart paths simply stay unset.
                EvbeDex.Web.HelperClasses.ChartHelperSL.JsPath = WebPath.VirtualAppPath + "HelperClasses/ChartRendering/Visifire3.js";
                EvbeDex.Web.HttpHandlers.VisifireMimeHandler.XapPath = Path.Combine(WebPath.PhysicalAppPath, "HelperClasses\\ChartRendering\\Visifire.xap");
            }
            catch { }

            // Must run before the loaders below, which all read from App_Data\Config.
            this.HandleVersion4ConfigPathChange();

            // Setup virtual path provider  
            HostingEnvironment.RegisterVirtualPathProvider(new EvbeDex.Web.Providers.SmarterVirtualPathProvider());              
            // Publishes the product name and assembly version before navigation and the license
            // logger use them.
            SetApplicationNameAndVersion();
            LoadNavigation();

            //Set up for license and stuff
            License.logDelegate += ActivationLogger;
            SetNevronLicense();

            #region updating web path
            try
            {
                // Reads each WebPath property once so that any value computed on first access is
                // computed at startup. The assigned value is otherwise unused, and any failure is
                // ignored.
                string cachePath = WebPath.HttpAbsoluteRootPath;
                cachePath = WebPath.HttpAbsoluteRootPathNS;
                cachePath = WebPath.MachineName;
                cachePath = WebPath.PhysicalAppPath;
                cachePath = WebPath.PhysicalAppPathNS;
                cachePath = WebPath.PhysicalArchivesPath;
                cachePath = WebPath.PhysicalArchivesPathNS;
                cachePath = WebPath.PhysicalAttachmentsPath;
                cachePath = WebPath.PhysicalAttachmentsPathNS;
                cachePath = WebPath.PhysicalRootPath;
                cachePath = WebPath.PhysicalRootPathNS;
                cachePath = WebPath.PhysicalSkinPath;
                cachePath = WebPath.VirtualAppPath;
                cachePath = WebPath.VirtualAppPathNS;
                cachePath = WebPath.VirtualAttachmentsPath;
                cachePath = WebPath.VirtualAttachmentsPathNS;

                cachePath = WebPath.VirtualSkinPath + cachePath; //cachePath updated always in case setting it was ever going to effect the cached paths
            }
            catch { }
            #endregion

            Application["ASPnetMenuLicenseKey"] = "This edition of ASP.NET Menu is licensed for the Example Software application only.";
            Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for Example Software applications only.";

            // Tells the geographic lookup to look for its data files in the config folder.
            Geo.FilePath = WebPath.PhysicalAppPath + @"App_Data\Config\";

            // Set it to false here
            IsApplicationEnding = false;
            // Cleared before any background worker starts. Application_End sets it back to true.
            ConfigServer.AddLocalHost();

            // Reads the editable content strings, replacing the defaults declared below when the
            // file has values.
            ContentLoad();

            // Start the ImageCleaner
            CleanImages.Start();
            EmailReports.start();

            ServiceCommunication.StartThread();

            // Start the current running version check
            CheckRemoteServiceVersions.GetInstance().Start();

            // Set the way we determine which user type we're using
            NavigationSection.GetUserType = new NavigationSection.GetUserTypeDelegate(()=>
            {
                if(Authentication.SystemAdminLoggedIn)
                {
                    bool isImpersonatingSite = false;
                    try
                    {
                        // Impersonation needs both a site ID above zero and a non-empty
                        // "Impersonating" query value. If this check throws, for example when
                        // there is no current request, it counts as not impersonating.
                        isImpersonatingSite = (Authentication.ActiveAccount.SiteID > 0 && !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["Impersonating"]));
                    }
                    catch
                    {
                    }

                    if(!isImpersonatingSite)
                        return "Admin";
                    else
                        return "User";
                }
                else
                    return "User";
            });
        }
        /// <summary>
        /// Moves settings from the old Config folder under the app root into App_Data\Config, along
        /// with its Sites and Logs subfolders. It returns at once if the old folder is absent. The
        /// new config folder is not created here, so it must already exist; otherwise the copy
        /// throws and nothing is deleted.
        /// </summary>
        private void HandleVersion4ConfigPathChange()
        {
            bool appConfigMoved = false;
            var physAppPath = WebPath.PhysicalAppPath;
            try
            {
                var oldConfigDir = Path.Combine(physAppPath, "Config");
                if (!Directory.Exists(oldConfigDir))
                    return;

                var newConfigDir = Path.Combine(physAppPath, "App_Data\\Config");
                // Copies only files that are missing at the destination, so settings already in
                // the new location win.
                CopyFiles(oldConfigDir, newConfigDir);
                
                var oldSitesConfigDir = Path.Combine(oldConfigDir, "Sites");
                if (Directory.Exists(oldSitesConfigDir))
                {
                    var newSitesConfigDir = Path.Combine(newConfigDir, "Sites");
                    if (!Directory.Exists(newSitesConfigDir))
                        Directory.CreateDirectory(newSitesConfigDir);
                    CopyFiles(oldSitesConfigDir, newSitesConfigDir); 
                }

                var oldLogsDir = Path.Combine(oldConfigDir, "Logs");
                if (Directory.Exists(oldLogsDir))
                {
                    var newLogsDir = Path.Combine(physAppPath, "App_Data\\Logs");
                    if (!Directory.Exists(newLogsDir))
                        Directory.CreateDirectory(newLogsDir);
                    CopyFiles(oldLogsDir, newLogsDir);
                }

                // Reached only when every copy succeeded. Any exception skips the delete and skin
                // update, leaving the old folder in place for the next start.
                appConfigMoved = true;
            }
            catch { }

            if (appConfigMoved)
            {
                // Try deleting the old Config folders
                var oldConfigDir = Path.Combine(physAppPath, "Config");
                try
                {
                    // Tries a recursive delete first.
                    Directory.Delete(oldConfigDir, true);
                }
                catch
                {
                    try
                    {
                        // If the recursive delete fails, it empties each known folder file by file
                        // and then removes the top folder non-recursively. That removal fails, and
                        // is ignored, if any subfolder or file still remains.
                        ClearFiles(oldConfigDir);
                        ClearFiles(Path.Combine(physAppPath, "Config\\Sites"));
                        ClearFiles(Path.Combine(physAppPath, "Config\\Logs"));
                        ClearFiles(Path.Combine(physAppPath, "Config\\Maps"));
                        Directory.Delete(oldConfigDir);
                    }
                    catch { }
                }

                // Fix the global config to have "Horizon" as the skin because that's now the default
                try
                {
                    // Settings are read, changed and assigned back, so the new skin is applied
                    // through the setter.
                    var settings = AppConfigFile.Settings;
                    settings.Skin = "Horizon";
                    AppConfigFile.Settings = settings;
                }
                catch { }
            }
        }

        #region Content Load/Save

        #region Content Strings and Urls Declared Here
        public static string Content_KeywordText = "Windows Web Analytics";
        public static string Content_KeywordUrl = "http://www.vendor.example/SmarterStats/Features/Web-Log-Analytics-Website-Statistics.aspx";

        public static string Content_CompanyText = "Example Software Inc";
        public static string Content_CompanyUrl = "http://www.vendor.example/";

        public static string Content_ProductUrl = "http://www.vendor.example/Products/SmarterStats/Overview.aspx";

        public static string Content_BaseHelpUrl = "http://help.vendor.example/SmarterStats/v4/";
        #endregion

        // should be updated when new settings are added
        public static DateTime Content_LastUpdate = DateTime.MinValue;

        /// <summary>
        /// Streams ContentSettings.xml and assigns the text of each recognised element to its
        /// static field. Element names match case-insensitively, and unknown names are ignored. A
        /// missing or malformed file leaves the current values as they are.
        /// </summary>
        public static void ContentLoad()
        {
            lock (FileSettingsLocker)
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(Path.Combine(WebPath.PhysicalAppPath, "App_Data\\Config\\") + "ContentSettings.xml"))
                    {
                        string currentElementName = "";

                        while (reader.Read())
                        {
                            // Remembers the lower-cased name of the latest element that has
                            // content; the text node after it is matched against that name. Empty
                            // elements such as <Content_KeywordUrl/> have no text and are skipped.
                            if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
                            {
                                currentElementName = reader.Name.ToLowerInvariant();
                            }
                            else if ((reader.NodeType == XmlNodeType.Text) && (currentElementName != ""))
                            {
                                switch (currentElementName)
                                {
                                    case ("content_lastupdatedutc"):
                                        // If parsing fails, TryParse sets Content_LastUpdate to
                                        // DateTime.MinValue rather than keeping the old value.
                                        DateTime.TryParse(reader.Value, out Content_LastUpdate);
                                        break;

                                    case ("content_keywordurl"):
                                        Content_KeywordUrl = reader.Value;
                                        break;
                                    case ("content_keywordtext"):
                                        Content_KeywordText = reader.Value;
                                        break;

                                    case ("content_producturl"):
                                        Content_ProductUrl = reader.Value;
                                        break;

                                    case ("content_companyurl"):
                                        Content_CompanyUrl = reader.Value;
                                        break;
                                    case ("content_companytext"):
                                        Content_CompanyText = reader.Value;
                                        break;

                                    case ("content_basehelpurl"):
                                        Content_BaseHelpUrl = reader.Value;
                                        break;
                                }
                            }
                        }

                        reader.Close();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Rewrites the whole file from the current static values. It uses the same element names
        /// that ContentLoad matches after lower-casing, so a save followed by a load round-trips.
        /// Failures are ignored and leave no error.
        /// </summary>
        public static void ContentSave()
        {
            // Shares FileSettingsLocker with ContentLoad, so a load never reads the file while a
            // save is writing it.
            lock (FileSettingsLocker)
            {
                try
                {
                    using (XmlTextWriter writer = new XmlTextWriter(Path.Combine(WebPath.PhysicalAppPath, "App_Data\\Config\\") + "ContentSettings.xml", System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;

                        writer.WriteStartDocument();
                        writer.WriteStartElement("SystemSettings");
                        writer.WriteStartElement("GeneralSettings");

                        // The "u" universal sortable format is one that DateTime.TryParse in
                        // ContentLoad can read back.
                        writer.WriteElementString("Content_LastUpdatedUTC", Content_LastUpdate.ToString("u"));

                        writer.WriteElementString("Content_KeywordUrl", Content_KeywordUrl);
                        writer.WriteElementString("Content_KeywordText", Content_KeywordText);

                        writer.WriteElementString("Content_ProductUrl", Content_ProductUrl);

                        writer.WriteElementString("Content_CompanyUrl", Content_CompanyUrl);
                        writer.WriteElementString("Content_CompanyText", Content_CompanyText);

                        writer.WriteElementString("Content_BaseHelpUrl", Content_BaseHelpUrl);

                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();

                        writer.Flush();
                        writer.Close();
                    }
                }
                catch { }
            }
        }

        #endregion

        /// <summary>
        /// Deletes the files directly inside folderPath and leaves subfolders alone. A missing
        /// folder is a no-op, and a file that cannot be deleted is skipped.
        /// </summary>
        private void ClearFiles(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                return;
            var filesToClear = Directory.GetFiles(folderPath);
            foreach (var file in filesToClear)
            {
                try
                {
                    File.Delete(file);
                }
                catch {}
            }
        }

        /// <summary>
        /// Copies only the top-level files of srcFolderPath, not subfolders. The destination folder
        /// must exist, or File.Copy throws to the caller.
        /// </summary>
        private void CopyFiles(string srcFolderPath, string destFolderPath)
        {
            var srcFiles = Directory.GetFiles(srcFolderPath);
            foreach (var srcFilePath in srcFiles)
            {
                var fileName = Path.GetFileName(srcFilePath);
                var destFilePath = Path.Combine(destFolderPath, fileName);
                // Don't overwrite just in case
                if(!File.Exists(destFilePath))
                    File.Copy(srcFilePath, destFilePath);
            }
        }

        /// <summary>
        /// Sets the global nevron license
        /// </summary>
        private void SetNevronLicense()
        {
            // Any failure while applying the chart license is ignored.
            try
            {
                Nevron.NLicense license = new Nevron.NLicense("00000000-0000-0000-0000-000000000000");
                Nevron.NLicenseManager.Instance.SetLicense(license);
                Nevron.NLicenseManager.Instance.LockLicense = true;
            }
            catch {}
        }
        
        /// <summary>
        /// SetApplicationNameAndVersion
        /// </summary>
        public static void SetApplicationNameAndVersion()
        {
            // Removes the HTML trademark entity from the short application name before it is
            // stored as the product name.
            ProductNameAndVersion.ProductNameResourceID = CustomStatsPage.ShortApplicationFriendlyName.Replace("&#8482;","");
            // The version comes from the assembly that contains this class.
            ProductNameAndVersion.ProductVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName(false).Version;
        }

        /// <summary>
        /// Lines are "section|languageKey|pageUrl|panelBarTemplates". A line with fewer than four fields throws inside
        /// the try and is skipped. All spaces and tabs are removed, so names cannot contain them.
        /// Lines starting with "//" are comments.
        /// </summary>
        public static void LoadNavigation()
        {
            // Clears the dictionary first so a reload does not keep stale sections. Both files
            // then load into the same dictionary, user sections first and admin sections second,
            // so an admin line with the same lower-cased name replaces a user one. A missing file
            // throws out of this method.
            NavigationSection.Navigation.Clear();

            using (System.IO.StreamReader reader = new System.IO.StreamReader(WebPath.PhysicalAppPath + "App_Data\\Navigation\\Navigation.txt"))
            {
                while (reader.Peek() != -1)
                {
                    // Whitespace is stripped before the comment and empty checks, so an indented
                    // "//" line is still treated as a comment.
                    string line = reader.ReadLine().Trim().Replace(" ", "").Replace("\t", "");

                    if (line.Length > 0 && !line.StartsWith("//"))
                    {
                        try
                        {
                            string[] parserItems = line.Split('|');

                            // Example: "Reports|ReportsKey|Reports.aspx|Main" gives section
                            // "Reports", language key "ReportsKey", page "Reports.aspx" and
                            // templates "Main", stored under the key "reports".
                            string sectionName = parserItems[0];
                            string pageUrl = parserItems[2];
                            string userType = "User";

                            string languageKey = parserItems[1];
                            string panelBarTemplates = parserItems[3];

                            try
                            {
                                if (sectionName.ToLowerInvariant() == "splitter")
                                {
                                    NavigationSection splitterOne = new NavigationSection(true, userType);

                                    // Each splitter gets a fresh GUID in its key, so several
                                    // splitters can coexist without replacing each other.
                                    NavigationSection.Navigation["Splitter" + Guid.NewGuid().ToString("n")] = splitterOne;
                                }
                                else
                                {
                                    NavigationSection navigationOne = new NavigationSection(languageKey, sectionName, userType, pageUrl, panelBarTemplates);

                                    // Keys are lower-cased section names, so a later line with the
                                    // same name replaces an earlier one.
                                    NavigationSection.Navigation[sectionName.ToLowerInvariant()] = navigationOne;
                                }
                            }
                            catch { }
                        }
                        catch 
                        {
                        }
                    }
                }
            }

            // Same format as the user file, but every section is marked "Admin", so GetUserType
            // decides who sees it.
            using (System.IO.StreamReader reader2 = new System.IO.StreamReader(WebPath.PhysicalAppPath + "App_Data\\Navigation\\AdminNavigation.txt"))
            {
                while (reader2.Peek() != -1)
                {
                    string line = reader2.ReadLine().Trim().Replace(" ", "").Replace("\t", "");

                    if (line.Length > 0 && !line.StartsWith("//"))
                    {
                        try
                        {
                            string[] parserItems = line.Split('|');

                            string sectionName = parserItems[0];
                            string pageUrl = parserItems[2];
                            string userType = "Admin";

                            string languageKey = parserItems[1];
                            string panelBarTemplates = parserItems[3];

                            try
                            {
                                if (sectionName.ToLowerInvariant() == "splitter")
                                {
                                    NavigationSection splitterOne = new NavigationSection(true, userType);

                                    NavigationSection.Navigation["Splitter" + Guid.NewGuid().ToString("n")] = splitterOne;
                                }
                                else
                                {
                                    NavigationSection navigationOne = new NavigationSection(languageKey, sectionName, userType, pageUrl, panelBarTemplates);

                                    NavigationSection.Navigation[sectionName.ToLowerInvariant()] = navigationOne;
                                }
                            }
                            catch { }
                        }
                        catch {}
                    }
                }
            }
        }

        /// <summary>
        /// Clears the session's date range and counts the new session. Session_End undoes the
        /// count.
        /// </summary>
        protected void Session_Start(Object sender, EventArgs e)
        {
            Session["StartDate"] = "";
            Session["EndDate"] = "";

            // Increase number of users
            Interlocked.Increment(ref UsersInInterface);

            // Records the host and virtual path of whichever session started most recently; each
            // new session overwrites it.
            lastFullAppPath = string.Format("{0}{1}", Request.Url.Host, WebPath.VirtualAppPathNS);
        }
        /// <summary>
        /// Registered as the license log callback at startup. It appends each message to
        /// ActivationLog.txt and ignores write failures.
        /// </summary>
        public static void ActivationLogger(string operationLog)
        {
            try
            {
                using (StreamWriter activationLog = new System.IO.StreamWriter(WebPath.PhysicalAppPath + "App_Data\\Config\\ActivationLog.txt", true))
                {
                    activationLog.WriteLine(operationLog);
                    activationLog.Flush();
                    activationLog.Close();
                }
            }
            catch {}
        }
        public static void SetLanguage()
        {
            SetLanguage(null);
        }
        /// <summary>
        /// Picks the request's culture. The first browser language comes first, with any ";q=" part
        /// cut off. The "SelectedLanguage" cookie overrides it when language is null, and a
        /// non-empty language argument overrides it otherwise. An empty string keeps the browser
        /// value and skips the cookie.
        /// </summary>
        public static void SetLanguage(string language)
        {
            string lang = "";

            // Resets the per-thread resource mode, since pool threads are reused between requests.
            Thread.SetData(Thread.GetNamedDataSlot("resourcetest"), "false");
            try
            {
                if (System.Web.HttpContext.Current.Request.UserLanguages != null)
                    lang = System.Web.HttpContext.Current.Request.UserLanguages[0].Split(';')[0];

                // Both five-character suffixes are stripped in turn. For example, "fr-tags-test"
                // first becomes "fr-tags" with mode "test", and then "fr" with mode "showtags".
                if (lang.ToLower().EndsWith("-test"))
                {
                    lang = lang.Substring(0, lang.Length - 5);
                    Thread.SetData(Thread.GetNamedDataSlot("resourcetest"), "test");
                }
                if (lang.ToLower().EndsWith("-tags"))
                {
                    lang = lang.Substring(0, lang.Length - 5);
                    Thread.SetData(Thread.GetNamedDataSlot("resourcetest"), "showtags");
                }

                try
                {
                    if (language == null)
                    {
                        HttpCookie languageCookie = System.Web.HttpContext.Current.Request.Cookies["SelectedLanguage"];
                        if (languageCookie != null && languageCookie.Value.Length > 0)
                            lang = languageCookie.Value;
                    }
                    else if (language.Length > 0)
                        lang = language;
                }
                catch { }

                // If anything above throws, for example an empty language list, the thread's
                // culture is left as it was. The UI culture is still attempted below with whatever
                // lang holds.
                Thread.CurrentThread.CurrentCulture = GetSpecificCulture(lang);
            }
            catch { }
            try { Thread.CurrentThread.CurrentUICulture = GetSpecificCulture(lang); }
            catch
            {
                // Falls back to the neutral part before the first hyphen. For example, a failing
                // "xx-YY" becomes "xx".
                try { Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang.Split('-')[0]); }
                catch { }
            }
        }
        /// <summary>
        /// CreateSpecificCulture turns a neutral name such as "fr" into a specific culture such as
        /// "fr-FR". On ArgumentException it falls back to the plain name, which may itself throw to
        /// the caller.
        /// </summary>
        protected static CultureInfo GetSpecificCulture(string lang)
        {
            try
            {
                return CultureInfo.CreateSpecificCulture(lang);
            }
            catch (ArgumentException)
            {
                return new CultureInfo(lang);
            }
        }

        /// <summary>
        /// Rejects, with 404, any path containing a backslash or whose physical path changes when
        /// normalised by Path.GetFullPath. Only then does it set the thread culture and load event
        /// reminders.
        /// </summary>
        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            //Checks to makes sure the path is valid
            if (Request.Path.IndexOf('\\') >= 0 || System.IO.Path.GetFullPath(Request.PhysicalPath) != Request.PhysicalPath)
                throw new HttpException(404, "not found");
            //Sets the language for the thread to use
            SetLanguage();

            //Load events and manage reminders
            EventReminderHandler.Load();
        }

        /// <summary>
        /// The first request to finish starts the lease checker and the daily data sender. The
        /// application-state flag keeps later requests from starting them again.
        /// </summary>
        protected void Application_EndRequest(Object sender, EventArgs e)
        {
            if (Application["LeaseCheckerStarted"] == null)
            {
                Application["LeaseCheckerStarted"] = "true";
                LeaseChecker.Start();
                dailyData.Start();
            }
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the inner exception of the last server error in application state. Any failure
        /// while recording it is ignored.
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {
            try
            {
                Application["LastError" + Request.Url.AbsolutePath.ToCharArray()] = Server.GetLastError().InnerException;
            }
            catch { }
        }

        protected void Session_End(Object sender, EventArgs e)
        {
            Interlocked.Decrement(ref UsersInInterface);
        }

        /// <summary>
        /// Sets the ending flag before stopping each worker that startup or the first request
        /// started.
        /// </summary>
        protected void Application_End(Object sender, EventArgs e)
        {
            IsApplicationEnding = true;

            CleanImages.Stop();
            LeaseChecker.Stop();
            dailyData.Stop();
            EmailReports.StopThread();

            ServiceCommunication.StopThread();
        }

        /// <summary>
        /// Loads the user record for the active account, honouring impersonation. Returns null if
        /// there is no active account or the lookup fails.
        /// </summary>
        public static ConfigUser CurrentUser
        {
            get
            {
                try
                {
                    var auth = Authentication.ActiveAccount;
                    return ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Stored per session. A missing key converts to false, and an unconvertible value or a
        /// missing session also yields false.
        /// </summary>
        public static bool DebugMode
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(HttpContext.Current.Session["__DebugMode"]);
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                // Throws if there is no current request or session.
                HttpContext.Current.Session["__DebugMode"] = value;
            }
        }

        public static string AppConfigFileName
        {
            get { return WebPath.PhysicalAppPath + "App_Data\\Config\\AppConfig.xml"; }
        }
        #endregion

        #region Statics

        private static EvbeDex.Web.NavigationSection.GetUserTypeDelegate dm;
        public static string rootPath = "";
        public static SSWeb.HelperClasses.Utility.dnsCache dnsCacher = new SSWeb.HelperClasses.Utility.dnsCache();
        public static string lastFullAppPath = "";
        public static bool IsApplicationEnding = false;

        /// <summary>
        /// Changed in the shown code only through Interlocked in Session_Start and Session_End.
        /// </summary>
        public static int UsersInInterface = 0;

        public static SSWeb.HelperClasses.LeaseCheckerThread LeaseChecker = new SSWeb.HelperClasses.LeaseCheckerThread();
        public static SSWeb.HelperClasses.SendDailyData dailyData = new SSWeb.HelperClasses.SendDailyData();

        public static int refreshPageHeaderCounter = 0;

        /// <summary>
        /// Serialises reads and writes of ContentSettings.xml between ContentLoad and ContentSave.
        /// </summary>
        private static object FileSettingsLocker = new object();

        #endregion
    }
}
