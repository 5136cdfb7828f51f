/*
 * Builds one level of a site's path tree from the pages in its file statistics between two dates.
 * GetDirectoryElements queries the site's top files and keeps only the paths under parentPath. The
 * first segment after the parent becomes either a SiteDirectory or a SiteFile, and each distinct
 * segment is reported once regardless of case. GetImageFile lets each kind choose its tree icon.
 * Any failure while querying or parsing makes GetDirectoryElements return null rather than an
 * empty array.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using SmarterStats.Data;
using SmarterStats.Config;
using SmarterStats.Interface;
using EvbeDex.Common;

namespace SSWeb.Client.Popups
{
    public class SiteResource
    {
        static public SiteResource[] GetDirectoryElements(string parentPath, int siteID, DateTime dtStart, DateTime dtEnd)
        {
            List<SiteResource> l = new List<SiteResource>();
            // Lower-cased first segments already emitted; only the keys matter, and the stored
            // value is never read.
            Dictionary<string, int> d = new Dictionary<string, int>();
            try
            {
                string sql = string.Format("Select URIStemText,Views,Visits From fTopFilesNoDefault({0}, '{1}', '{2}', 0) Order by URIStemText", siteID, DateTimeHelper.ToString(dtStart), DateTimeHelper.ToString(dtEnd));
                DataTable dt = SSWeb.HelperClasses.ServiceCommunication.ExecuteQueryOnSiteWithCache(siteID.ToString(), sql, new string[0]).TableData;
                foreach (DataRow row in dt.Rows)
                {
                    string path = (string)row["URIStemText"];
                    // The path must be longer than parentPath, so an entry equal to the parent
                    // itself is skipped.
                    if (path.StartsWith(parentPath) && path.Length > parentPath.Length)
                    {
                        string p = path.Substring(parentPath.Length);
                        // One leading separator is removed, so parent '/docs' and path
                        // '/docs/a/b.htm' give 'a/b.htm'.
                        if (p.StartsWith("/") || p.StartsWith("\\"))
                        {
                            if (p.Length == 1) p = "";
                            else p = p.Substring(1);
                        }
                        // Splitting into at most two pieces keeps the rest of the path together in
                        // ps[1]; for example, 'a/b/c.htm' gives 'a' and 'b/c.htm'.
                        string[] ps = p.Split(new char[] { '/', '\\' }, 2);
                        if (!d.ContainsKey(ps[0].ToLowerInvariant()))
                        {
                            SiteResource r = null;
                            d[ps[0].ToLowerInvariant()] = 1;
                            // A segment counts as a directory when more path follows it or when it
                            // has no dot. So 'a/b.htm' gives directory 'a', 'readme' alone is also
                            // a directory, and 'b.htm' alone is a file.
                            if ((ps.Length > 1 && ps[1] != "") || ps[0].IndexOf(".") == -1)
                            {
                                // has more in the path, so it's a directory
                                r = new SiteDirectory();
                            }
                            else
                            {
                                // it's a file
                                r = new SiteFile();
                            }
                            r.name = ps[0];
                            // fullPath is parentPath joined to the segment with no separator
                            // added. The name keeps the case of the first path seen for that
                            // segment.
                            r.fullPath = parentPath + ps[0];
                            l.Add(r);
                        }
                    }
                }
                return l.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fallback icon name for the base type; both subclasses override it.
        /// </summary>
        virtual public string GetImageFile()
        {
            return "file.gif";
        }

        public string fullPath = "";
        public string name = "";
    }


    public class SiteDirectory : SiteResource
    {
        public SiteDirectory() : base() { }

        public override string GetImageFile()
        {
            return ""; // directories already have images.
        }
    }

    public class SiteFile : SiteResource
    {
        public SiteFile() : base() { }

        public override string GetImageFile()
        {
            string iconFile = "file.gif";
            try
            {
                // The extension is lower-cased, so '.ASPX' and '.aspx' get the same icon. Unlisted
                // extensions keep file.gif, and so does any path for which GetExtension throws.
                string ext = Path.GetExtension(fullPath).ToLowerInvariant();

                switch (ext)
                {
                    case ".dll":
                        iconFile = "dll.gif"; break;
                    case ".aspx":
                        iconFile = "aspx.gif"; break;
                    case ".ascx":
                        iconFile = "ascx.gif"; break;
                    case ".cs":
                        iconFile = "cs.gif"; break;
                    case ".vb":
                        iconFile = "vb.gif"; break;
                    case ".config":
                        iconFile = "config.gif"; break;
                    case ".gif":
                        iconFile = "gif.gif"; break;
                    case ".jpg":
                        iconFile = "jpg.gif"; break;
                    case ".xml":
                        iconFile = "xml.gif"; break;
                    case ".js":
                        iconFile = "js.gif"; break;
                    case ".css":
                        iconFile = "css.gif"; break;
                }
            }
            catch { }
            return iconFile;
        }
    }
}
