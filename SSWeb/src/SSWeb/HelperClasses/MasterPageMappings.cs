using System;
using System.Collections.Generic;
using System.Web;
using EvbeDex.Web;
using System.IO;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// File full of mappings of pages to master pages.
    /// 
    /// If the passed page is in the mappings it returns that master page.  Otherwise it uses the
    /// deepest directory with a mapping to figure out which master page the page should use.
    /// </summary>
    public class MasterPageMappings
    {
        private static string cacheKey = "{B8242DD9-9340-4a8c-8513-FA212FD67325}";
        private static object cacheLocker = new object();

        private static string Filename 
        {
            get
            {
                return WebPath.PhysicalAppPath + @"App_Data/MasterPageList.txt";
            }
        }

        private static Dictionary<string, string> MasterPageHash
        {
            get 
            {
                Dictionary<string, string> dictionary;

                // Double-checked read: the unlocked lookup serves the common case, and the second
                // lookup inside the lock stops two threads from both loading the file.
                dictionary = HttpContext.Current.Cache[cacheKey] as Dictionary<string, string>;
                if (dictionary != null)
                    return dictionary;
                
                lock (cacheLocker)
                {

                    dictionary = HttpContext.Current.Cache[cacheKey] as Dictionary<string, string>;
                    if (dictionary != null)
                        return dictionary;

                    dictionary = LoadMasterPageHash(Filename);

                    // The cache dependency on the file drops the entry when the file changes, so
                    // edits take effect on the next request.
                    HttpContext.Current.Cache.Insert(cacheKey, dictionary, new System.Web.Caching.CacheDependency(Filename));

                    return dictionary;
                }
            }
        }

        private static Dictionary<string, string> LoadMasterPageHash(string filename)
        {
            Dictionary<string, string> hash = new Dictionary<string,string>();

            foreach (string str in File.ReadAllLines(filename))
            {
                // All spaces and tabs are removed, so neither paths nor names may contain them;
                // lines starting with -- are comments.
                string s = str.Replace(" ", "").Replace("\t", "").Trim();
                
                if (s.Length > 0 && !s.StartsWith("--"))
                {
                    string[] split = s.Split(new char[]{'|'});
                    // Lines without exactly one pipe are ignored; a repeated path keeps its last
                    // mapping, and keys are lower-cased to match the lookup.
                    if (split.Length == 2)
                    {
                        hash[split[0].ToLowerInvariant()] = split[1] + ".master";
                    }
                }
            }

            return hash;
        }

        public static string GetMasterPage(HttpContext context)
        {
            Dictionary<string, string> masterPageHash = MasterPageHash;

            string absPathLower = context.Request.Url.AbsolutePath;
            string pathPrefix = WebPath.VirtualAppPath;

            // The application prefix is removed only when the path is longer than it, so the bare
            // root keeps its prefix.
            if (absPathLower.Length > pathPrefix.Length)
            {
                absPathLower = absPathLower.Substring(pathPrefix.Length);
            }
            
            absPathLower = absPathLower.ToLowerInvariant();


            string mp = "";
            // The lookup is locked too, so it never reads the dictionary while another request
            // adds a path to it.
            lock ((cacheLocker))
            {
                if (masterPageHash.TryGetValue(absPathLower, out mp))
                {
                    return mp;
                }

                // find deepest mapping
                string longestMatch = "";
                foreach (string key in masterPageHash.Keys)
                {
                    // The longest key that prefixes the path wins, e.g. client/ beats an empty or
                    // shorter key for client/frmviewreports.aspx.
                    if (key.Length > longestMatch.Length && absPathLower.StartsWith(key))
                        longestMatch = key;
                }

                // add full path mapping for caching
                masterPageHash.TryGetValue(longestMatch, out mp);
                // The result is stored under the full path so later requests hit the quick lookup;
                // with no match this stores null.
                masterPageHash[absPathLower] = mp;

                return mp;
            }
        }
    }
}
