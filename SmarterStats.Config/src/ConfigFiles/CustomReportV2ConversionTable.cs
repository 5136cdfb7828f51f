/*
 * Translates custom report display names into report IDs through a fixed table of name-to-ID
 * pairs, filled once on the first lookup. GetReportId trims the name and lower-cases it with the
 * invariant culture, so matching ignores case and surrounding spaces. It returns an empty string
 * for names that are not in the table. Many names map to one ID, because per-measure variants of a
 * report (views, visits, hits, bandwidth) collapse into a single report.
 */
using System;
using System.Collections;
using System.Globalization;

namespace SmarterStats.Config.ConfigFiles
{
	public class CustomReportV2ConversionTable
	{

		/// <summary>
		/// Set only at the end of Load, after every entry has been added.
		/// </summary>
		private static bool isLoaded = false;
		private static object lockObj = new Object();
		/// <summary>
		/// Keys are report names and values are report IDs. Keys must be written in lower case,
		/// since lookups are lower-cased before matching.
		/// </summary>
		private static Hashtable conversionHT = new Hashtable();

		public static string GetReportId(string reportName)
		{
			// reportName must not be null. For example, "  Top Pages " becomes "top pages" and
			// returns "Top_Pages".
			string tmpName = reportName.Trim().ToLower(CultureInfo.InvariantCulture);
			// The unlocked check spares later calls the lock; Load repeats the check under the
			// lock, so only one thread fills the table.
			if(!isLoaded) Load();
			if(conversionHT.Contains(tmpName))
				return (string)conversionHT[tmpName];
			else
				return "";
		}

        private static void Load()
		{
			lock(lockObj)
			{
				// A thread that waited on the lock finds the table already filled and leaves; this
				// matters because Hashtable.Add throws on a key that is already present, so each
				// name may appear only once below.
				if(isLoaded) return;

                // Each region's views, visits, hits and bandwidth totals share one geographic
                // report ID.
                conversionHT.Add("total views from world countries", "GEO_World");
                conversionHT.Add("total visits from world countries", "GEO_World");
                conversionHT.Add("total hits from world countries", "GEO_World");
                conversionHT.Add("total bandwidth from world countries", "GEO_World");

                conversionHT.Add("total views from african countries", "GEO_Africa");
                conversionHT.Add("total visits from african countries", "GEO_Africa");
                conversionHT.Add("total hits from african countries", "GEO_Africa");
                conversionHT.Add("total bandwidth from african countries", "GEO_Africa");

                conversionHT.Add("total views from asian countries", "GEO_Asia");
                conversionHT.Add("total visits from asian countries", "GEO_Asia");
                conversionHT.Add("total hits from asian countries", "GEO_Asia");
                conversionHT.Add("total bandwidth from asian countries", "GEO_Asia");

                // Canadian provinces and US states use region IDs rather than continent IDs.
                conversionHT.Add("total views from canadian provinces", "GEO_RegionCA");
                conversionHT.Add("total visits from canadian provinces", "GEO_RegionCA");
                conversionHT.Add("total hits from canadian provinces", "GEO_RegionCA");
                conversionHT.Add("total bandwidth from canadian provinces", "GEO_RegionCA");

                conversionHT.Add("total views from european countries", "GEO_Europe");
                conversionHT.Add("total visits from european countries", "GEO_Europe");
                conversionHT.Add("total hits from european countries", "GEO_Europe");
                conversionHT.Add("total bandwidth from european countries", "GEO_Europe");

                conversionHT.Add("total views from north american countries", "GEO_NorthAmerica");
                conversionHT.Add("total visits from north american countries", "GEO_NorthAmerica");
                conversionHT.Add("total hits from north american countries", "GEO_NorthAmerica");
                conversionHT.Add("total bandwidth from north american countries", "GEO_NorthAmerica");

                conversionHT.Add("total views from oceanic countries", "GEO_Oceania");
                conversionHT.Add("total visits from oceanic countries", "GEO_Oceania");
                conversionHT.Add("total hits from oceanic countries", "GEO_Oceania");
                conversionHT.Add("total bandwidth from oceanic countries", "GEO_Oceania");

                conversionHT.Add("total views from south american countries", "GEO_SouthAmerica");
                conversionHT.Add("total visits from south american countries", "GEO_SouthAmerica");
                conversionHT.Add("total hits from south american countries", "GEO_SouthAmerica");
                conversionHT.Add("total bandwidth from south american countries", "GEO_SouthAmerica");

                conversionHT.Add("total views from us states", "GEO_RegionUS");
                conversionHT.Add("total visits from us states", "GEO_RegionUS");
                conversionHT.Add("total hits from us states", "GEO_RegionUS");
                conversionHT.Add("total bandwidth from us states", "GEO_RegionUS");

                // Each content report maps to its own Top_ ID, including file types.
                conversionHT.Add("top pages", "Top_Pages");
                conversionHT.Add("top directories", "Top_Directories");
                conversionHT.Add("top documents", "Top_Documents");
                conversionHT.Add("top downloads", "Top_Downloads");
                conversionHT.Add("top dynamic pages", "Top_DynamicPages");
                conversionHT.Add("top images", "Top_Images");
                conversionHT.Add("top files", "Top_Files");
                conversionHT.Add("top accessed file types", "Top_FileTypes");

                // Entry, exit and path reports use the Path_ prefix; entry files and entry pages
                // stay separate.
                conversionHT.Add("top entry files", "Path_EntryFiles");
                conversionHT.Add("top entry pages", "Path_EntryPages");
                conversionHT.Add("top exit pages", "Path_ExitPages");
                conversionHT.Add("top paths", "Path_Paths");

                conversionHT.Add("return visit summary", "ReturnVisits");

                // The three IP rankings differ only by measure, so all of them map to Top_IPs.
                conversionHT.Add("top ip by views / visits", "Top_IPs");
                conversionHT.Add("top ip by hits", "Top_IPs");
                conversionHT.Add("top ip by bandwidth", "Top_IPs");

                conversionHT.Add("top views by number of visits", "ViewsPerVisit");
                conversionHT.Add("top authenticated visitors", "AuthenticatedVisitors");

                conversionHT.Add("recent visitor stats", "RecentVisitorStats");
                conversionHT.Add("recent visitor details", "RecentVisitorDetails");

                // The browser-vendor reports fold into the general Browsers report.
                conversionHT.Add("top browsers", "Browsers");
                conversionHT.Add("top netscape browsers", "Browsers");
                conversionHT.Add("top microsoft browsers", "Browsers");
                conversionHT.Add("top platforms", "Platforms");
                conversionHT.Add("top user agents", "UserAgents");
                conversionHT.Add("top visiting spiders", "Spiders");

                // Every result-code report shares ResultCodes except the 404 list, which has its
                // own ID.
                conversionHT.Add("top redirects", "ResultCodes");
                conversionHT.Add("top client errors", "ResultCodes");
                conversionHT.Add("top page not found (404 errors)", "ResultCodes_404");
                conversionHT.Add("top server errors", "ResultCodes");
                conversionHT.Add("top server 500 details", "ResultCodes");

                // Phrase and keyword reports are each split by whether they are grouped by search
                // engine.
                conversionHT.Add("top search engines", "SEO_Engines");
                conversionHT.Add("top search phrases", "SEO_Phrases");
                conversionHT.Add("top search phrases by search engine", "SEO_PhraseSources");
                conversionHT.Add("top search keywords", "SEO_Keywords");
                conversionHT.Add("top search keywords by search engine", "SEO_KeywordSources");

                // All monthly reports go to ACT_Monthly_Totals, including average visit length and
                // unique and new visitor counts.
                conversionHT.Add("total views / visits by month", "ACT_Monthly_Totals");
                conversionHT.Add("total views by month", "ACT_Monthly_Totals");
                conversionHT.Add("total visits by month", "ACT_Monthly_Totals");
                conversionHT.Add("total bandwidth by month", "ACT_Monthly_Totals");
                conversionHT.Add("total hits by month", "ACT_Monthly_Totals");

                conversionHT.Add("average visit length by month", "ACT_Monthly_Totals");
                conversionHT.Add("total unique visitors by month", "ACT_Monthly_Totals");
                conversionHT.Add("total new visitors by month", "ACT_Monthly_Totals");

                // Day-of-week reports split into totals and averages; visit length appears only
                // among the averages.
                conversionHT.Add("total views / visits by day of week", "ACT_DOW_Totals");
                conversionHT.Add("total bandwidth by day of week", "ACT_DOW_Totals");
                conversionHT.Add("total hits by day of week", "ACT_DOW_Totals");

                conversionHT.Add("average views / visits by day of week", "ACT_DOW_Averages");
                conversionHT.Add("average bandwidth by day of week", "ACT_DOW_Averages");
                conversionHT.Add("average hits by day of week", "ACT_DOW_Averages");
                conversionHT.Add("average visit length by day of week", "ACT_DOW_Averages");

                // Daily reports split three ways: totals, visit length, and unique or new visitor
                // counts.
                conversionHT.Add("total views / visits by day", "ACT_Daily_Totals");
                conversionHT.Add("total views by day", "ACT_Daily_Totals");
                conversionHT.Add("total visits by day", "ACT_Daily_Totals");
                conversionHT.Add("total bandwidth by day", "ACT_Daily_Totals");
                conversionHT.Add("total hits by day", "ACT_Daily_Totals");
                conversionHT.Add("average visit length by day", "ACT_Daily_VisitLength");
                conversionHT.Add("total unique visitors by day", "ACT_Daily_VisitorProfile");
                conversionHT.Add("total new visitors by day", "ACT_Daily_VisitorProfile");

                // Hourly reports split into totals and averages, like the day-of-week ones, with
                // no visit-length entry.
                conversionHT.Add("total views / visits by hour", "ACT_Hourly_Totals");
                conversionHT.Add("total bandwidth by hour", "ACT_Hourly_Totals");
                conversionHT.Add("total hits by hour", "ACT_Hourly_Totals");

                conversionHT.Add("average views / visits by hour", "ACT_Hourly_Averages");
                conversionHT.Add("average bandwidth by hour", "ACT_Hourly_Averages");
                conversionHT.Add("average hits by hour", "ACT_Hourly_Averages");

                // Referring sites and referring URLs map to separate IDs.
                conversionHT.Add("top referring sites", "ReferringSites");
                conversionHT.Add("top referring urls", "ReferringURLs");

				// Marks the table complete; the unlocked check in GetReportId relies on this flag.
				isLoaded = true;
			}
		}
	}
}
