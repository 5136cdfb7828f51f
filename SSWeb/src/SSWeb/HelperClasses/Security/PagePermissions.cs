namespace SSWeb.HelperClasses.Security
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web;
    using EvbeDex.Web;

    /// <summary>
    /// Represents a collection of methods for loading and retrieving permission information
    /// for single pages
    /// </summary>
    public class PagePermissions
    {
        // key to store the app permission hash in cache
        static string cacheKey = "{6CDFC525-2325-40a3-90D6-99572182D814}";
        /// <summary>
        /// Guards building the cached table so only one request reads the file, and also guards
        /// lookups in and writes of computed matches into that shared dictionary.
        /// </summary>
        static object cacheLocker = new object();

        static string Filename
        {
            get { return WebPath.PhysicalAppPath + "App_Data/PagePermissions.txt"; }
        }

        static Dictionary<string, string[]> PermissionHash
        {
            get
            {
                HttpContext context = HttpContext.Current;
                Dictionary<string, string[]> hash = context.Cache[cacheKey] as Dictionary<string, string[]>;

                if (hash != null) { return hash; }

                // Double-checked lookup: the cache is read again under the lock because another
                // request may have filled it while this one waited.
                lock (cacheLocker)
                {
                    hash = context.Cache[cacheKey] as Dictionary<string, string[]>;

                    if (hash != null) { return hash; }

                    hash = LoadPermissionHash(Filename);
                    // The dependency on the file drops the cache entry when PagePermissions.txt
                    // changes, so edits take effect without a restart.
                    context.Cache.Insert(cacheKey, hash, new System.Web.Caching.CacheDependency(Filename));
                    return hash;
                }
            }
        }

        static Dictionary<string, string[]> LoadPermissionHash(string filename)
        {
            Dictionary<string, string[]> hash = new Dictionary<string, string[]>();
            string[] lines = File.ReadAllLines(filename);

            foreach (string line in lines)
            {
                // All spaces and tabs are removed, so page names and roles can't contain them.
                // Lines starting with "--" are comments. Lines without exactly one '|' are
                // ignored, and a later line for the same page replaces an earlier one.
                string formattedLine = line.Replace(" ", "").Replace("\t", "").Trim();

                if (formattedLine.Length > 0 && formattedLine.StartsWith("--") == false)
                {
                    string[] parts = formattedLine.Split('|');

                    if (parts.Length == 2)
                    {
                        // Keys are lower-cased to match the lower-cased request path. For example,
                        // "Reports/View.aspx | Admin, User" maps reports/view.aspx to
                        // {"Admin","User"}.
                        hash[parts[0].ToLowerInvariant()] = parts[1].Split(',');
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Gets an array of all security roles the user must be a member of in order to load the specified
        /// page
        /// </summary>
        /// <param name="context">Generated from the current page context</param>
        /// <returns>Array of roles</returns>
        public static string[] GetRolesForPage(HttpContext context)
        {
            Dictionary<string, string[]> permissions = PagePermissions.PermissionHash;
            string url = context.Request.Url.AbsolutePath;
            string appPath = WebPath.VirtualAppPath;

            // Remove app path--if any
            if (url.Length > appPath.Length)
            {
                url = url.Substring(appPath.Length);
            }

            url = url.ToLowerInvariant();

            // First, try to find an exact match
            string[] roles;

            // The lookup is locked too, so it never reads the dictionary while another request
            // adds a URL to it.
            lock (cacheLocker)
            {
                if (permissions.TryGetValue(url, out roles))
                {
                    return roles;
                }

                // No match. Find the most specific match possible. Ex: If there is no configurationview.aspx entry
                // but there is a configuration.aspx entry, use that
                string bestMatchingString = "";

                foreach (string entry in permissions.Keys)
                {
                    // Longest-prefix match wins. For example, with entries "config" and
                    // "configuration.aspx", the URL configurationview.aspx picks
                    // configuration.aspx.
                    if (entry.Length > bestMatchingString.Length && url.StartsWith(entry))
                    {
                        bestMatchingString = entry;
                    }
                }

                // Save result so we don't have to look it up again
                permissions.TryGetValue(bestMatchingString, out roles);
                // The result is stored even when nothing matched. In that case roles is null, and
                // later lookups for that URL return null straight from the exact-match path.
                permissions[url] = roles;
            }

            return roles;
        }
    }
}
