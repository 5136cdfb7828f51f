/*
 * Maps standard report display names to short report IDs through a lazily filled, case-insensitive
 * table; an unknown name gives an empty string.
 */
using System;
using System.Collections;

namespace SmarterStats.Config.ConfigFiles
{
	/// <summary>
	/// Static class to convert Standard Report names to reportIds
	/// </summary>
	public class StandardReportV2ConversionTable
	{
		private static bool isLoaded = false;
		private static object lockObj = new object();
		private static Hashtable conversionHT = new Hashtable();

        public static string GetReportId(string reportName)
        {
            // Lookup keys are trimmed and lower-cased, so " Marketing Report " finds "marketing
            // report" and returns "Marketing"; a null name throws here.
            string trimmedName = reportName.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (!isLoaded) Load();
            if (!conversionHT.Contains(trimmedName)) return "";
            return (string)conversionHT[trimmedName];
        }

        private static void Load()
        {
            lock (lockObj)
            {
                // Checked again inside the lock so that concurrent first callers fill the table
                // only once; a second Add of the same key would throw.
                if (isLoaded) return;

                conversionHT.Add("search engine optimization report", "SEO");


                conversionHT.Add("marketing report", "Marketing");

                conversionHT.Add("webmaster report", "Webmaster");
                conversionHT.Add("chief executive officer report", "CEO");
                conversionHT.Add("site activity report", "SiteActivity");
                conversionHT.Add("site usage report", "SiteUsage");
                conversionHT.Add("site user report", "SiteUser");

                isLoaded = true;
            }
        }
	}
}
