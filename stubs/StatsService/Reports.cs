// Stand-in for the back-end statistics service: the report table functions that
// App_Data/Config/ReportConfig.xml names (the QueryTable of each report item), computed from
// the site's hits or its day totals files, and the filter set and footer of report tables.
// The interactive reports (INT_*) take a fifth argument, the file or the IP address asked
// about; their countries come from Debian's geoiplookup (geoip-bin).
namespace StatsService
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.Text.RegularExpressions;

	public partial class SSQuery
	{
		#region filter sets and footers
		/// <summary>
		/// Deletes the rows whose text key (column 0) matches a line of the filter set (the
		/// Filters variable: one pattern a line, * or % for any text); returns how many went.
		/// </summary>
		private static long Filter(DataTable dt, string filters)
		{
			string[] patterns = filters.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).Where(f => f.Length > 0).ToArray();
			if (patterns.Length == 0 || dt.Columns.Count == 0 || dt.Columns[0].DataType != typeof(string)) return 0;
			DataRow[] gone = dt.Select().Where(row => patterns.Any(p => Site.Like((string)row[0], p))).ToArray();
			foreach (DataRow row in gone) row.Delete();
			dt.AcceptChanges();
			return gone.Length;
		}

		/// <summary>
		/// The footer rows the renderer reads, keyed by column 0, with a row count in column 1
		/// (Count): total and average of each number column after the key, other (the sums of
		/// the rows past maxRows) and filter (how many rows the filter set took).
		/// </summary>
		private static DataTable Footer(DataTable dt, long filtered, int maxRows)
		{
			DataTable f = new DataTable("footer");
			f.Columns.Add("Type", typeof(string));
			f.Columns.Add("Count", typeof(long));
			List<DataColumn> cols = dt.Columns.Cast<DataColumn>().Skip(1).Where(col => col.DataType == typeof(long) || col.DataType == typeof(double)).ToList();
			foreach (DataColumn col in cols) f.Columns.Add(col.ColumnName, typeof(long));
			Func<IEnumerable<DataRow>, object[]> sums = rows => cols.Select(col => (object)rows.Sum(row => Convert.ToInt64(row[col]))).ToArray();
			DataRow[] all = dt.Rows.Cast<DataRow>().ToArray(), other = maxRows > 0 ? all.Skip(maxRows).ToArray() : new DataRow[0];
			f.Rows.Add(new object[] { "total", (long)all.Length }.Concat(sums(all)).ToArray());
			f.Rows.Add(new object[] { "average", (long)all.Length }.Concat(sums(all).Select(t => (object)(all.Length == 0 ? 0 : (long)t / all.Length))).ToArray());
			f.Rows.Add(new object[] { "other", (long)other.Length }.Concat(sums(other)).ToArray());
			f.Rows.Add(new object[] { "filter", filtered }.Concat(cols.Select(col => (object)0L)).ToArray());
			return f;
		}
		#endregion

		#region visits, referrers and searches
		/// <summary>
		/// A report table of the visits of the call grouped by a key of each visit (null leaves
		/// the visit out): the key column, Visits and Views (page views in those visits).
		/// </summary>
		private static DataTable PerVisit(Call c, string keyColumn, Func<List<Hit>, string> key)
		{
			c.Report = true;
			return Rows(Table(c, keyColumn, typeof(string), "Visits", typeof(long), "Views", typeof(long)),
				Visits(c.Hits).Select(v => new { Key = key(v), Views = (long)v.Count(IsView) }).Where(v => v.Key != null).GroupBy(v => v.Key)
					.OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count(), g.Sum(v => v.Views) }).ToArray());
		}

		/// <summary>the referring host of a visit that came from another site, or null</summary>
		private static string Entry(Call c, List<Hit> visit)
		{
			string host = Host(visit[0].Referrer);
			return host == "" || host == c.SiteOf(0).DomainName.ToLowerInvariant() ? null : host;
		}

		/// <summary>the search phrase of a referrer (its q, p or query parameter), or ""</summary>
		private static string Phrase(Hit h)
		{
			Match m = Regex.Match(h.Referrer, "[?&](q|p|query)=([^&]*)", RegexOptions.IgnoreCase);
			return m.Success ? Uri.UnescapeDataString(m.Groups[2].Value.Replace('+', ' ')) : "";
		}

		/// <summary>the search engine of a referrer: its host without "www."</summary>
		private static string Engine(Hit h)
		{
			return Regex.Replace(Host(h.Referrer), "^www\\.", "");
		}
		#endregion

		#region agents
		/// <summary>user agent tokens and the browser each names, the first found wins</summary>
		private static readonly string[,] BrowserTokens =
		{
			{ "Edg/", "Edge" }, { "OPR/", "Opera" }, { "Opera", "Opera" }, { "Chrome/", "Chrome" }, { "Firefox/", "Firefox" },
			{ "MSIE", "Internet Explorer" }, { "Trident/", "Internet Explorer" }, { "Safari/", "Safari" }
		};

		/// <summary>the spider of Spiders.xml whose name the user agent holds, or null</summary>
		private static string Spider(string[] spiders, Hit h)
		{
			return spiders.FirstOrDefault(s => h.UserAgent.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>fTopBrowsers: hits and visits by browser; spiders, no agent and unknown agents by the codes the renderer names</summary>
		private static DataTable Browsers(Call c)
		{
			string[] spiders = Program.Spiders();
			return PerKey(c, "Browser", h =>
			{
				if (h.UserAgent == "") return "49DF74070B8A4afc9BDEDFF2A48E5451";
				if (Spider(spiders, h) != null) return "41406E01F8614e7eB2AE456551D96204";
				for (int i = 0; i < BrowserTokens.GetLength(0); i++)
				{
					if (h.UserAgent.IndexOf(BrowserTokens[i, 0], StringComparison.OrdinalIgnoreCase) >= 0) return BrowserTokens[i, 1];
				}
				return "BC64A5A6276440f6AF7830FA776D157C";
			});
		}

		/// <summary>fTopPagesSpider: the pages spiders asked for; the SpiderFilter variable keeps one spider's</summary>
		private static DataTable TopPagesSpider(Call c)
		{
			string[] spiders = Program.Spiders();
			string only = c.Variable("SpiderFilter");
			return PerKey(c, "Page", h => h.Page, h => only == "" ? Spider(spiders, h) != null : Spider(new[] { only }, h) != null);
		}
		#endregion

		#region interactive reports
		/// <summary>the hits on the file of argument 4 (its path, as the site's pages are listed)</summary>
		private static Func<Hit, bool> OnFile(Call c)
		{
			string file = c.Args[4];
			return h => string.Equals(h.Page, file, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>the hits of the IP address of argument 4</summary>
		private static Func<Hit, bool> FromIP(Call c)
		{
			string ip = c.Args[4];
			return h => h.ClientIP == ip;
		}

		/// <summary>the page views of a visit, one after another</summary>
		private static string PathOf(List<Hit> visit)
		{
			return string.Join(" > ", visit.Where(IsView).Select(h => h.Page));
		}

		/// <summary>fIntDailyActivity, fIntIPBandwidth: hits, visits and bandwidth of each day of the hits taken</summary>
		private static DataTable Daily(Call c, Func<Hit, bool> take)
		{
			c.Report = true;
			return Rows(Table(c, "Date", typeof(long), "Hits", typeof(long), "Visits", typeof(long), "Bandwidth", typeof(double)),
				c.Hits.Where(take).GroupBy(h => h.Date.Date).OrderBy(g => g.Key)
					.Select(g => new object[] { Day(g.Key), (long)g.Count(), (long)Visits(g).Count, (double)g.Sum(h => h.Bytes) }).ToArray());
		}

		/// <summary>fIntQueryItems: the name=value items of the query strings of the hits on the file</summary>
		private static DataTable QueryItems(Call c)
		{
			c.Report = true;
			return Rows(Table(c, "QueryItem", typeof(string), "Hits", typeof(long)),
				c.Hits.Where(OnFile(c)).SelectMany(h => h.Query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)).GroupBy(i => i)
					.OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count() }).ToArray());
		}

		/// <summary>
		/// fIntVisitsBeforeHit: how many visits each visitor (IP address and agent) made before
		/// the first visit that hit the file, and how many visitors made that many
		/// </summary>
		private static DataTable VisitsBeforeHit(Call c)
		{
			c.Report = true;
			Func<Hit, bool> onFile = OnFile(c);
			return Rows(Table(c, "VisitsBefore", typeof(long), "Visitors", typeof(long)),
				Visits(c.Hits).GroupBy(v => v[0].ClientIP + "|" + v[0].UserAgent).Select(g => g.OrderBy(v => v[0].Date).ToList().FindIndex(v => v.Any(onFile)))
					.Where(n => n >= 0).GroupBy(n => n).OrderBy(g => g.Key).Select(g => new object[] { (long)g.Key, (long)g.Count() }).ToArray());
		}

		/// <summary>the countries of IP addresses, as geoiplookup names them</summary>
		private static readonly Dictionary<string, string> Countries = new Dictionary<string, string>();

		/// <summary>the country of an IP address, or "Unknown" where the database has none</summary>
		private static string Country(string ip)
		{
			lock (Countries)
			{
				string country;
				if (Countries.TryGetValue(ip, out country)) return country;
				ProcessStartInfo psi = new ProcessStartInfo("geoiplookup", ip) { UseShellExecute = false, RedirectStandardOutput = true };
				using (Process p = Process.Start(psi))
				{
					Match m = Regex.Match(p.StandardOutput.ReadToEnd(), ": [A-Z0-9]{2}, (.+)");
					p.WaitForExit();
					return Countries[ip] = m.Success ? m.Groups[1].Value.Trim() : "Unknown";
				}
			}
		}
		#endregion

		/// <summary>fActivityByDay: hits, views, visits and bandwidth of each day, from the day totals files</summary>
		private static DataTable ActivityByDay(Call c)
		{
			c.Report = true;
			return Rows(Table(c, "Date", typeof(long), "Hits", typeof(long), "Views", typeof(long), "Visits", typeof(long), "Bandwidth", typeof(double)),
				c.Days(c.SiteOf(0)).Select(d => new object[] { Day(d.Day), (long)d.Total.Hits, (long)d.Total.PageViews, (long)d.Total.Sessions, (double)d.Total.Bandwidth }).ToArray());
		}
	}
}
