using System;
using System.Text;
using System.Web;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Web.Caching;

namespace EvbeDex.Web.HttpHandlers
{
    /// <summary>
    /// HttpHandler to combine multiple style sheets into one increasing performance
    /// by means of combining and caching the style sheets on the server.
    /// </summary>
    public class CommonCssHandler : HttpHandlerBase
    {
        /// <summary>
        /// Product version text appended to the change indicator of the style sheet link.
        /// </summary>
        public static string ProductVersionIndicator = "";

        /// <summary>
        /// Registers the common CSS file for a master page.
        /// </summary>
        /// <param name="master">The master.</param>
        public static void RegisterCommonCssFile(MasterPage master)
        {
            if (master == null)
                return;

            RegisterCommonCssFile(master.Page, "");
        }

        /// <summary>
        /// Registers the common CSS file for a master page using a file mask.
        /// </summary>
        /// <param name="master">The master.</param>
        /// <param name="fileMask">The file mask.</param>
        public static void RegisterCommonCssFile(MasterPage master, string fileMask)
        {
            if (master == null)
                return;

            RegisterCommonCssFile(master.Page, fileMask);
        }

        /// <summary>
        /// Registers the common CSS file for an HTML page.
        /// </summary>
        /// <param name="page">The HTML page.</param>
        public static void RegisterCommonCssFile(Page page)
        {
            RegisterCommonCssFile(page, "");
        }

        /// <summary>
        /// Registers the common CSS file for an HTML page using a file mask.
        /// </summary>
        /// <param name="page">The HTML page.</param>
        /// <param name="fileMask">The file mask.</param>
        public static void RegisterCommonCssFile(Page page, string fileMask)
        {
            if (page == null || page.Header == null)
                return;

            string changeGuid = page.Cache["B994791E-1C70-41f4-B92E-A86B8BB1CF3C-changeguid" + fileMask + "-" + page.Theme] as string;

            if (string.IsNullOrEmpty(changeGuid))
            {
                changeGuid = SetChangeGuid(page, fileMask);
            }

            bool legacyMode = (page.Request.FilePath.IndexOfInvariant("/MAIN/") != -1 || page.Request.FilePath.IndexOfInvariant("/CHAT/FRMCLIENT") != -1 || page.Request.FilePath.IndexOfInvariant("/CHAT/FRMPUSHED") != -1);

            string rtlInfo = (legacyMode && RightToLeftSupport && CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) ? "&rtl=true" : "&rtl=false";

            HtmlLink linkCss = new HtmlLink();
            linkCss.Href = WebPath.VirtualAppPath + "App_Themes/" + page.Theme + "/CSS/StyleSheet.ashx?guid=" + changeGuid + "&fileMask=" + fileMask + rtlInfo;
            linkCss.Attributes.Add("rel", "stylesheet");
            linkCss.Attributes.Add("type", "text/css");
            page.Header.Controls.Add(linkCss);
        }

        /// <summary>
        /// Returns the common CSS file for an HTML page using a file mask.
        /// </summary>
        /// <param name="page">The HTML page.</param>
        /// <param name="fileMask">The file mask.</param>
        /// <returns>The link of the CSS file.</returns>
        public static string GetCommonCssFile(Page page, string fileMask)
        {
            if (page == null || page.Header == null)
                return null;

            string changeGuid = page.Cache["B994791E-1C70-41f4-B92E-A86B8BB1CF3C-changeguid" + fileMask + "-" + page.Theme] as string;

            if (string.IsNullOrEmpty(changeGuid))
            {
                changeGuid = SetChangeGuid(page, fileMask);
            }

            bool legacyMode = (page.Request.FilePath.IndexOfInvariant("/MAIN/") != -1 || page.Request.FilePath.IndexOfInvariant("/CHAT/FRMCLIENT") != -1 || page.Request.FilePath.IndexOfInvariant("/CHAT/FRMPUSHED") != -1);
            string rtlInfo = (legacyMode && RightToLeftSupport && CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) ? "&rtl=true" : "&rtl=false";

            return WebPath.VirtualAppPath + "App_Themes/" + page.Theme + "/CSS/StyleSheet.ashx?guid=" + changeGuid + "&fileMask=" + fileMask + rtlInfo;
        }

        /// <summary>
        /// Sets the change GUID.
        /// </summary>
        /// <param name="page">The HTML page.</param>
        /// <param name="fileMask">The file mask.</param>
        /// <returns>The change GUID.</returns>
        private static string SetChangeGuid(Page page, string fileMask)
        {
            long lastLastWriteTime = 0;

            try
            {
                DirectoryInfo di = new DirectoryInfo(page.Server.MapPath("~/App_Themes/" + page.Theme + "/CSS"));

                foreach (string fm in fileMask.Split(';'))
                {
                    FileInfo[] fis = di.GetFiles(fm + "*.css", SearchOption.TopDirectoryOnly);
                    foreach (FileInfo fi in fis)
                    {
                        long lastWriteTime = fi.LastWriteTimeUtc.ToFileTimeUtc();
                        if (lastWriteTime > lastLastWriteTime)
                            lastLastWriteTime = lastWriteTime;
                    }
                }
            }
            catch
            { }

            string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            string changeGuid = lastLastWriteTime.ToString("X") + "_" + appVersion + "_" + ProductVersionIndicator;

            if (lastLastWriteTime== 0)
                changeGuid = Guid.NewGuid().ToString("n") + "_" + appVersion + "_" + ProductVersionIndicator;

            CacheDependency fileDependency = new CacheDependency(page.Server.MapPath("~/App_Themes/" + page.Theme + "/CSS"));
            CacheDependency portalFileDependency = new CacheDependency(page.Server.MapPath("~/App_Themes/" + page.Theme + "/CSS/Portal"));
            AggregateCacheDependency dependencies = new AggregateCacheDependency();
            dependencies.Add(fileDependency, portalFileDependency);

            page.Cache.Insert("B994791E-1C70-41f4-B92E-A86B8BB1CF3C-changeguid" + fileMask + "-" + page.Theme, changeGuid, dependencies);

            return changeGuid;
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        public override void HandleRequest(HttpContext context)
        {
            context.Response.ContentType = ContentMimeType;
            Stream s = context.Response.OutputStream;
            StreamWriter sw = new StreamWriter(s, Encoding.ASCII);

            // Write each CSS file to the output stream
            string cacheItemLabel = "csscache_" + context.Request.Url.PathAndQuery;
            string cacheContent = context.Cache[cacheItemLabel] as string;
            if (!String.IsNullOrEmpty(cacheContent))
            {
                WriteCssFileContent(cacheContent, sw);
                sw.Flush();
                return;
            }

            StringBuilder sb = new StringBuilder();
            try
            {
                string basePath = Path.GetDirectoryName(context.Server.MapPath(context.Request.Url.LocalPath));
                DirectoryInfo basedi = new DirectoryInfo(basePath);

                bool IsRTL = (!String.IsNullOrEmpty(context.Request.QueryString["rtl"]) && context.Request.QueryString["rtl"] == "true");

                string fileMask = context.Request.QueryString["fileMask"];
                foreach (string fm in fileMask.Split(';'))
                {
                    if (fm.EqualsInvariant("telerik"))
                    {
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Calendar\Calendar.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Combobox\Styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Input\styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Menu\styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Panelbar\styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Splitter\styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\TabStrip\styles.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\TreeView\style.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Upload\RadUpload.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Upload\RadUploadProgressArea.css"), context, sb, false);
                        OutputCssFile(Path.Combine(basePath, @"..\Controls\Window\Window.css"), context, sb, false);
                    }
                    else
                    {
                        if (fm.EqualsInvariant("PrometheusEditor"))
                        {
                            OutputCssFile(Path.Combine(basePath, @"..\Controls\PrometheusEditor\Editor.css"), context, sb, false);
                        }

                        FileInfo[] files = basedi.GetFiles(fm + "*.css", SearchOption.TopDirectoryOnly);

                        foreach (FileInfo fi in files)
                        {
                            if (fi.Extension.EqualsInvariant(".css"))
                                OutputCssFile(fi.FullName, context, sb, IsRTL);
                        }
                    }
                }
                context.Cache.Insert(cacheItemLabel, sb.ToString(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0));
                WriteCssFileContent(sb.ToString(), sw);
            }
            catch
            {
                RespondFileNotFound(context);
                return;
            }
            finally
            {
                sw.Flush();
                sw.Close();
                s.Flush();
                s.Close();
            }
        }

        /// <summary>
        /// Outputs the given cache content to the stream writer
        /// </summary>
        /// <param name="cacheContent">The cache content to write</param>
        /// <param name="sw">The stream writer</param>
        private void WriteCssFileContent(string cacheContent, StreamWriter sw)
        {
            sw.Write(ReplaceVars(cacheContent));
        }

        /// <summary>
        /// Appends the formatted content of a CSS file, preceded by its file name, taking it from the cache when available.
        /// </summary>
        /// <param name="filename">The path and filename of the CSS file</param>
        /// <param name="context">The HTTP Context</param>
        /// <param name="sb">The builder that collects the output</param>
        /// <param name="IsRTL">Whether to convert to RTL or not</param>
        private void OutputCssFile(string filename, HttpContext context, StringBuilder sb, bool IsRTL)
        {
            string cachedContent = context.Cache["B994791E-1C70-41f4-B92E-A86B8BB1CF3C" + filename + (IsRTL ? "-rtl" : "-ltr")] as string;
            sb.AppendFormat("\r\n/* {0} */\r\n", Path.GetFileName(filename));
            if (!String.IsNullOrEmpty(cachedContent))
            {
                sb.Append(cachedContent);
                return;
            }
            sb.Append(FormatCssToCache(filename, context, IsRTL));
        }

        /// <summary>
        /// Replaces variables in the style sheet content.
        /// </summary>
        /// <param name="s">The style sheet content</param>
        /// <returns>The content with variables replaced.</returns>
        private string ReplaceVars(string s)
        {
            return s;
        }

        private readonly Regex rxNoComments = new Regex(@"/\* [\s\S]*? \*/", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        private static Regex _rxRTLTagName = null;
        private static Regex _rxRTLFloatAlign = null;
        private static Regex _rxRTLMultiSet = null;
        private static Regex _rxRTLAbsolutePositioning = null;
        /// <summary>
        /// Whether to convert to right to left or not
        /// </summary>
        public static bool RightToLeftSupport = false;
        private static Object regexLocker = new Object();

        /// <summary>
        /// Finds right and left padding, margin and border properties and swaps their side (used only for RTL)
        /// </summary>
        static Regex rxRTLTagName
        {
            get
            {
                if (_rxRTLTagName == null)
                {
                    lock (regexLocker)
                    {
                        if (_rxRTLTagName == null)
                            _rxRTLTagName = new Regex(@"(?<pre>[\s;]*)(?<type>padding-|margin-|border-)(?<align>right|left)(?<post>\s*:)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
                    }
                }
                return _rxRTLTagName;
            }
        }

        /// <summary>
        /// Finds float and text-align and converts them to left or right (used only for RTL)
        /// </summary>
        static Regex rxRTLFloatAlign
        {
            get
            {
                if (_rxRTLFloatAlign == null)
                {
                    lock (regexLocker)
                    {
                        if (_rxRTLFloatAlign == null)
                            _rxRTLFloatAlign = new Regex(@"(?<pre>[\s;]*(?:float|text-align)\s*:\s*)(?<align>right|left)(?<post>[\s;])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
                    }
                }
                return _rxRTLFloatAlign;
            }
        }

        /// <summary>
        /// Finds padding or margin shorthand definitions with four values and swaps the right and left values (used only for RTL)
        /// </summary>
        static Regex rxRTLMultiSet
        {
            get
            {
                if (_rxRTLMultiSet == null)
                {
                    lock (regexLocker)
                    {
                        if (_rxRTLMultiSet == null)
                            _rxRTLMultiSet= new Regex(@"([\s;]*(?:padding|margin)\s*:\s*[^\s;]+\s+)([^\s;]+)(\s+[^\s;]+\s+)([^\s;]+)([\s;])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
                    }
                }
                return _rxRTLMultiSet;
            }
        }
        
        /// <summary>
        /// Finds right and left positioning properties and swaps them (used only for RTL)
        /// </summary>
        static Regex rxRTLAbsolutePositioning
        {
            get
            {
                if (_rxRTLAbsolutePositioning == null)
                {
                    lock (regexLocker)
                    {
                        if (_rxRTLAbsolutePositioning == null)
                            _rxRTLAbsolutePositioning = new Regex(@"(?<pre>[\s;]+)(?<align>right|left)(?<post>[\s]*:)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
                    }
                }
                return _rxRTLAbsolutePositioning;
            }
        }

        /// <summary>
        /// Formats the given CSS file for writing to the stream.  It basically removes all comments and
        /// other whitespace to reduce the file size being sent to the client.
        /// </summary>
        /// <param name="filename">The path and filename of the CSS file</param>
        /// <param name="context">The HTTP Context</param>
        /// <param name="IsRTL">Whether to convert to RTL or not</param>
        private string FormatCssToCache(string filename, HttpContext context, bool IsRTL)
        {
            StringBuilder result = new StringBuilder();
            
            try
            {
                string contents = File.ReadAllText(filename);
                contents = rxNoComments.Replace(contents, "");
                if (IsRTL)
                {
                    contents = rxRTLTagName.Replace(contents, delegate(Match m)
                    {
                        return (m.Groups["pre"].Value.ToString() + 
                            m.Groups["type"].Value.ToString() + 
                            (m.Groups["align"].Value.ToString().EqualsInvariant("RIGHT") ? "left" : "right"  ) + 
                            m.Groups["post"].Value.ToString());
                    });
                    contents = rxRTLFloatAlign.Replace(contents, delegate(Match m)
                    {
                        return (m.Groups["pre"].Value.ToString() + 
                            (m.Groups["align"].Value.ToString().EqualsInvariant("RIGHT") ? "left" : "right") + 
                            m.Groups["post"].Value.ToString());
                    });
                    contents = rxRTLAbsolutePositioning.Replace(contents, delegate(Match m)
                    {
                        return (m.Groups["pre"].Value.ToString() + 
                            (m.Groups["align"].Value.ToString().EqualsInvariant("RIGHT") ? "left" : "right") + 
                            m.Groups["post"].Value.ToString());
                    });
                    contents = rxRTLMultiSet.Replace(contents, @"${1}${4}${3}${2}${5}");
                }

                // Now to collapse whitespace and drop control characters
                int nestLevel = 0;
                bool wasSpace = true;
                foreach (char c in contents)
                {
                    if (Char.IsControl(c) && !Char.IsWhiteSpace(c))
                        continue;

                    if(c == '{')
                    {
                        nestLevel++;
                        wasSpace = false;
                    }
                    
                    if (Char.IsWhiteSpace(c))
                    {
                        if (!wasSpace)
                        {
                            result.Append(' ');
                            wasSpace = true;
                        }
                    }
                    else
                    {
                        wasSpace = false;
                        result.Append(c);
                    }

                    if (c == '}')
                    {
                        nestLevel--;
                        wasSpace = true;
                        result.Append("\r\n");
                    }
                }
            }
            catch (Exception ex) 
            {
                result.AppendFormat("/* \r\n{0}\r\n */\r\n", ex.ToString());
            }

            string res = result.ToString();

            context.Cache.Insert("B994791E-1C70-41f4-B92E-A86B8BB1CF3C" + filename + (IsRTL ? "-rtl" : "-ltr"), res, new CacheDependency(filename));

            return res;
        }

        /// <summary>
        /// Validates the entity's parameters.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <returns><c>true</c> if the parameters are valid; otherwise, <c>false</c>.</returns>
        public override bool ValidateParameters(HttpContext context)
        {
            // There are no parameters to validate for this handler
            return true;
        }

        /// <summary>
        /// Gets whether the HTTP handler requires authentication.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the MIME type that is returned by this handler.
        /// </summary>
        public override string ContentMimeType
        {
            get { return "text/css"; }
        }

        /// <summary>
        /// Sets the response cache policy for this handler.
        /// </summary>
        /// <param name="cache">The cache policy.</param> 
        public override void SetResponseCachePolicy(HttpCachePolicy cache)
        {
            cache.SetCacheability(HttpCacheability.Public);
            cache.SetExpires(DateTime.UtcNow.AddDays(365));
        }
    }
}
