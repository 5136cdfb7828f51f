/*
 * Loads the names of known spiders from App_Data\Config\Spiders.xml and hands them out as a sorted
 * array. The Spiders getter starts the load on first use. LoadSpiders checks again under a lock,
 * so concurrent first callers read the file only once. Each element named 'spider', in any letter
 * case, that has a non-empty Name attribute adds one entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SSWeb.HelperClasses.Utility
{
    public class SpidersList
    {
        private static List<string> spiderList = new List<string>();

        public static string[] Spiders
        {
            get
            {
                // This check takes no lock, so once loading is done callers read the stored array
                // without locking.
                if (spiders == null)
                {
                    LoadSpiders();
                }
                return spiders;
            }
        }

        private static void LoadSpiders()
        {
            lock (spiderLoadLockObj)
            {
                // The second check inside the lock returns early when another thread finished
                // loading while this one waited.
                if (spiders != null) return;

                List<string> spiderList = new List<string>();
                string spidersFile = Path.Combine(EvbeDex.Web.WebPath.PhysicalAppPath, @"App_Data\Config\Spiders.xml");
                using (XmlTextReader r = new XmlTextReader(spidersFile))
                {
                    // With no resolver set, external resources referenced by the file are not
                    // fetched.
                    r.XmlResolver = null;
                    while (r.Read())
                    {
                        try
                        {
                            // Name matches end tags too, but end tags carry no attributes, so
                            // GetAttribute returns null and they add nothing. Exceptions raised
                            // while checking a single node are ignored.
                            if (r.Name.ToLowerInvariant() == "spider")
                            {
                                string name = r.GetAttribute("Name");
                                if (!string.IsNullOrEmpty(name))
                                {
                                    spiderList.Add(name);
                                }
                            }
                        }
                        catch { }
                    }
                    spiderList.Sort();
                    // spiders is set only after the array is complete and sorted. If opening or
                    // reading the file throws, it stays null and the next call tries again.
                    spiders = spiderList.ToArray();
                }
            }
        }

        private static string[] spiders = null;
        private static object spiderLoadLockObj = new object();
    }
}
