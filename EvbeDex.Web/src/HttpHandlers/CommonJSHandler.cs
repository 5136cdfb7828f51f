using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Reflection;

namespace EvbeDex.Web.HttpHandlers
{
    /// <summary>
    /// Serves merged, comment-stripped script files as one response, and builds the versioned links
    /// pages use to request it.
    /// </summary>
    public class CommonJSHandler : HttpHandlerBase
    {
        /// <summary>
        /// Appended after the assembly version in every change GUID, so changing it changes every
        /// script link URL.
        /// </summary>
        public static string ProductVersionIndicator = "";

        #region JS Registration/Linking for Master Page or Normal Pages
        /// <summary>
        /// Registers the global javascript file for a particular page, but doesn't have a filemask
        /// </summary>
        public static void RegisterCommonJSFile( MasterPage master )
        {
            if( master == null )
                return;

            RegisterCommonJSFile( master.Page, "" );
        }

        /// <summary>
        /// Registers the global javascript file for a particular page using a filemask
        /// </summary>
        public static void RegisterCommonJSFile( MasterPage master, string fileMask )
        {
            if( master == null )
                return;

            RegisterCommonJSFile( master.Page, fileMask );
        }

        /// <summary>
        /// Registers the global javascript file for a normal page, but doesn't have a filemask
        /// </summary>
        public static void RegisterCommonJSFile( Page page )
        {
            RegisterCommonJSFile( page, "" );
        }

        /// <summary>
        /// Gets the link to the common JS file given a filemask
        /// </summary>
        public static string GetCommonJSLink( Page page, string fileMask )
        {
            if( page == null || page.Header == null )
                return null;

            // The cache key mixes file mask and theme, so each mask and theme pair gets its own
            // GUID and its own invalidation.
            string guid = ( page.Cache[ "CommonJSHandler-changeguid" + fileMask + "-" + page.Theme ] as string );

            // If the GUID was not created, then reset the GUID so that it is created and then set back
            if( String.IsNullOrEmpty( guid ) )
                guid = SetChangeGuid( page, fileMask );

            // The GUID is part of the query string, so a new GUID gives a new URL and gets around
            // the year-long public client cache the handler sets.
            string url = WebPath.VirtualAppPath + "App_Themes/" + page.Theme +
                         "/Javascript/JavaScript.ashx?guid=" + guid + "&fileMask=" + fileMask;

            return url;
        }

        /// <summary>
        /// Gets the link to the common JS file given a filemask, without the change guid in it
        /// </summary>
        public static string GetCommonJSLinkNoGuid( Page page, string fileMask )
        {
            if( page == null || page.Header == null )
                return null;

            string guid = ( page.Cache[ "CommonJSHandler-changeguid" + fileMask + "-" + page.Theme ] as string );

            // If the GUID was not created, then reset the GUID so that it is created and then set back
            if( String.IsNullOrEmpty( guid ) )
                guid = SetChangeGuid( page, fileMask );

            // The GUID is still looked up or created so the folder cache dependency is in place,
            // but this URL never changes, so clients may keep stale copies.
            return WebPath.VirtualAppPath + "JavaScript.ashx?fileMask=" + fileMask;
        }

        /// <summary>
        /// Registers the global javascript file for a normal page using a filemask
        /// </summary>
        /// <param name="page">The page that you are registering the file for</param>
        /// <param name="fileMask">Filemask to use when registering the file</param>
        public static void RegisterCommonJSFile( Page page, string fileMask )
        {
            string url = GetCommonJSLink( page, fileMask );
            if( url == null )
                return;

            // The link is added to the head as a script tag.
            HtmlGenericControl includeLink = new HtmlGenericControl( "script" );
            includeLink.Attributes.Add( "src", url );
            includeLink.Attributes.Add( "type", "text/javascript" );

            page.Header.Controls.Add( (Control)includeLink );
        }
        #endregion

        #region Internal helper methods
        /// <summary>
        /// Sets the change GUID of any files for a particular file mask.  This is called to make sure no cached files are returned whenever someone modifies a file
        /// </summary>
        /// <param name="page">The page to get the common paths for (i.e. "~/App_Data/Javascript/" and "~/App_Themes/{0}Javascript/")</param>
        /// <param name="fileMask">The filemask to use when finding files.</param>
        private static string SetChangeGuid( Page page, string fileMask )
        {
            // Stays 0 when no file matches or the folders can't be read, and that is what triggers
            // the random GUID fallback below.
            long changeDate = 0;

            // Change guids are in NTFS GMT format
            try
            {
                DirectoryInfo di = new DirectoryInfo( page.Server.MapPath( "~/App_Data/Javascript/" ) );
                FileInfo[] files = di.GetFiles( fileMask + "*.js", SearchOption.TopDirectoryOnly );

                foreach( FileInfo fi in files )
                {
                    // File times are compared as UTC file-time ticks, so the newest write across
                    // both folders wins whatever the server time zone.
                    long changeTicks = fi.LastWriteTimeUtc.ToFileTimeUtc();
                    if( changeTicks > changeDate )
                        changeDate = changeTicks;
                }
                
                {
                    // The mask is combined into the path and then split back out, so a mask
                    // holding a folder part moves the theme search into that folder.
                    string themeDir = Path.Combine( page.Server.MapPath( "~/App_Themes/" + page.Theme + "/Javascript/" ), fileMask + "*.js" );
                    di = new DirectoryInfo( Path.GetDirectoryName( themeDir ) );
                    if( di.Exists )
                    {
                        files = di.GetFiles( Path.GetFileName( themeDir ), SearchOption.TopDirectoryOnly );
                        foreach( FileInfo fi in files )
                        {
                            long changeTicks = fi.LastWriteTimeUtc.ToFileTimeUtc();
                            if( changeTicks > changeDate )
                                changeDate = changeTicks;
                        }
                    }
                }
            }
            catch { }

            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString( 4 );
            string changeGuid = changeDate.ToString( "X" ) + "_" + version + "_" + ProductVersionIndicator;
            // With no dated files a random GUID is used, so every cache reset yields a new URL and
            // clients download again.
            if( changeDate == 0 )
                changeGuid = Guid.NewGuid().ToString( "n" ) + "_" + version + "_" + ProductVersionIndicator;

            string[] folders = new string[] { page.Server.MapPath( "~/App_Data/Javascript/" ),
                                              page.Server.MapPath( "~/App_Themes/" + page.Theme + "/Javascript/" ) };
            // Watches both folders, so adding, removing or editing a script drops the cached GUID
            // and the next link gets a fresh value.
            CacheDependency cd = new CacheDependency( folders );

            page.Cache.Insert( "CommonJSHandler-changeguid" + fileMask + "-" + page.Theme, changeGuid, cd );
            return changeGuid;
        }
        #endregion

        #region About this Handler
        public override bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }

        public override string ContentMimeType
        {
            get
            {
                return "text/javascript";
            }
        }
        #endregion

        #region Handle Requests
        /// <summary>
        /// Pattern-whitespace mode ignores the literal spaces, so this matches any block comment.
        /// The field is not used in this file.
        /// </summary>
        private Regex rxNoComments = new Regex( @"/\* [\s\S]*? \*/",
                                                RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace );
            
        /// <summary>
        /// Handles an HTTP Request that should return all the common javascript functions
        /// </summary>
        public override void HandleRequest( HttpContext context )
        {
            // Set Content Type of the file output as javascript text
            context.Response.ContentType = ContentMimeType;
            
            // Retrieve stream of output
            Stream strmFile = context.Response.OutputStream;


            // ASCII output turns any non-ASCII character in a script into '?'.
            Encoding encFile = Encoding.ASCII;
            // Initialize writer for output
            StreamWriter sw = new StreamWriter( strmFile, encFile );
            // Keyed on the full path and query, so each GUID and mask pair is cached on its own
            // for five sliding minutes.
            string mastercachekey = "jscache_" + context.Request.Url.PathAndQuery;
            string mastercache = context.Cache[ mastercachekey ] as string;
            if( !String.IsNullOrEmpty( mastercache ) )
            {
                WriteJsFileContent( mastercache, sw );
                sw.Flush();
                return;
            }

            StringBuilder strContent = new StringBuilder();

            try
            {
                // Write the file out to the sw for outputting to the page
                string dataDir = Path.GetDirectoryName( context.Server.MapPath( "~/App_Data/Javascript/" ) );
                // A missing fileMask is null, so Contains throws and the request is answered as
                // not found.
                string fileMask = context.Request.QueryString["fileMask"];
                // A mask with a separator is resolved against the data folder. If it lands outside
                // that folder the request is rejected through the catch as not found.
                if( fileMask.Contains( "\\" ) || fileMask.Contains( "/" ) )
                {
                    string baseDir = Path.GetFullPath( dataDir );
                    string maskDir = Path.GetFullPath( Path.GetDirectoryName( Path.Combine( baseDir, fileMask ) ) );
                    if( !IsWithinFolder( maskDir, baseDir ) )
                        throw new ArgumentException( "fileMask" );
                    dataDir = maskDir;
                    fileMask = Path.GetFileName( fileMask );
                }
                DirectoryInfo di = new DirectoryInfo( dataDir );
                // GetFiles with a "*.js" pattern can also match longer extensions such as ".jsx",
                // so the extension is checked again below.
                FileInfo[] fi = di.GetFiles( fileMask + "*.js", SearchOption.TopDirectoryOnly );
                foreach( FileInfo file in fi )
                {
                    if( file.Extension.EqualsInvariant( ".js" ) )
                        OutputJsFile( file.FullName, context, strContent );
                }

                // The second source is the folder the request URL maps to, which for themed links
                // is the theme's Javascript folder. These files come after the data-folder files.
                dataDir = Path.GetDirectoryName( context.Server.MapPath( context.Request.Url.LocalPath ) );
                di = new DirectoryInfo( dataDir );
                if( di.Exists )
                {
                    fi = di.GetFiles( fileMask + "*.js", SearchOption.TopDirectoryOnly );
                    foreach( FileInfo file in fi )
                    {
                        if( file.Extension.EqualsInvariant( ".js" ) )
                            OutputJsFile( file.FullName, context, strContent );
                    }
                }

                // Only this merged output expires after five minutes. The per-file entries stay
                // until their file changes.
                context.Cache.Insert( mastercachekey, strContent.ToString(), null, Cache.NoAbsoluteExpiration, new TimeSpan( 0, 5, 0 ) );
                WriteJsFileContent( strContent.ToString(), sw );
            }
            catch
            {
                // Some script may already be written to the writer by this point. The finally
                // block then closes the stream whichever path is taken.
                RespondFileNotFound( context );

                return;
            }
            finally
            {
                sw.Flush();
                sw.Close();
                strmFile.Flush();
                strmFile.Close();
            }
        }

        /// <summary>
        /// Adding the separator stops a sibling such as "JavascriptX" from passing as being inside
        /// "Javascript". The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsWithinFolder( string path, string baseDir )
        {
            string root = baseDir.TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
            return path.Equals( root, StringComparison.OrdinalIgnoreCase ) ||
                   path.StartsWith( root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase );
        }

        private void WriteJsFileContent( string cacheContent, StreamWriter sw )
        {
            sw.Write( ReplaceVars( cacheContent ) );
        }

        private void OutputJsFile( string filename, HttpContext context, StringBuilder sb )
        {
            string fileContents = ( context.Cache[ "CommonJSHandler-" + filename ] as string );
            // Each file is preceded by a block comment naming it, and these headers are rebuilt on
            // every merge.
            sb.AppendFormat( "\r\n/* {0} */\r\n", Path.GetFileName( filename ) );
            if( !String.IsNullOrEmpty( fileContents ) )
            {
                sb.Append( fileContents );
                return;
            }
            sb.Append( FormatJsToCache( filename, context ) );
        }

		private string ReplaceVars( string s )
		{
			return s;
		}

        /// <summary>
        /// Minifies line by line: trims, drops whole-line // comments and cuts each line at its first
        /// "//" outside a quoted string, so a URL in a string stays whole. Lines are joined with
        /// line breaks, which code without semicolons needs.
        /// </summary>
        private string FormatJsToCache( string filename, HttpContext context )
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                string[] lines = File.ReadAllLines( filename );
                foreach( string li in lines )
                {
                    string s = li.Trim();
                    if( s.Length > 0 && !s.StartsWith( "//" ) )
                    {
                        if( s.Contains( "//" ) )
                        {
                            char quote = '\0';
                            for( int i = 0; i < s.Length - 1; i++ )
                            {
                                if( quote != '\0' )
                                {
                                    if( s[ i ] == '\\' ) i++;
                                    else if( s[ i ] == quote ) quote = '\0';
                                }
                                else if( s[ i ] == '"' || s[ i ] == '\'' ) quote = s[ i ];
                                else if( s[ i ] == '/' && s[ i + 1 ] == '/' )
                                {
                                    s = s.Substring( 0, i );
                                    break;
                                }
                            }
                        }
                        sb.Append( s + "\n" );
                    }
                }
            }
            catch( Exception exc )
            {
                // A read error is sent as a comment in the script output instead of failing the
                // whole merge.
                sb.AppendFormat( "/* \r\n{0}\r\n */\r\n", exc.ToString() );
            }

            string fileContent = sb.ToString();
            // Cached until the source file changes, and error text is cached the same way.
            context.Cache.Insert( "CommonJSHandler-" + filename, fileContent, new CacheDependency( filename ) );

            return fileContent;
        }
        #endregion

        public override bool ValidateParameters( HttpContext context )
        {//no parameters need validation
            return true;
        }

        public override void SetResponseCachePolicy( HttpCachePolicy cache )
        {
            cache.SetCacheability( HttpCacheability.Public );
            // One-year public caching is safe only because the GUID in the URL changes whenever
            // the content does.
            cache.SetExpires( DateTime.UtcNow.AddDays( 365 ) );
        }
    }


} // EvbeDex.Web.HttpHandlers
