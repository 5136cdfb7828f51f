/*
 * Runs the statistics service in process over .NET Remoting and checks what its query functions
 * return for a small W3C log. StatsServiceFixture writes the log, starts the service on a free
 * loopback port and pushes site 7; xUnit builds it once for the class and disposes it after the
 * last test. Tests reach the service only through SiteList() and Query(), which build a new TCP
 * proxy on the current Port on each call, so they keep working after a test calls Restart. Tests
 * that need other settings register their own site ID and leave site 7 as the fixture set it.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using SmarterStats.Config.V3;
using SmarterStats.Interface;
using Xunit;

namespace Tests.Service
{
	/// <summary>
	/// Starts the statistics service stand-in on 127.0.0.1 on a free port, with a site log folder
	/// holding a W3C log of two days, three pages, one image and one referrer. Day totals files
	/// go to a SmarterLogs folder per site beside the log.
	/// </summary>
	public class StatsServiceFixture : IDisposable
	{
		/// <summary>
		/// Passed to Start and to every SiteUpdate and status call; WrongServiceKeyIsRefused shows
		/// that a different key is rejected.
		/// </summary>
		public readonly string Key = "1A2B3C4D-5E6F7A8B";
		/// <summary>
		/// A new folder per fixture under the temp path; Dispose deletes it with everything the
		/// sites wrote inside.
		/// </summary>
		public readonly string LogFolder = Path.Combine(Path.GetTempPath(), "statsservice-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Set by Restart and changed on every restart, so callers read it anew instead of holding
		/// an old proxy.
		/// </summary>
		public int Port;
		private TcpServerChannel channel;

		public StatsServiceFixture()
		{
			Directory.CreateDirectory(LogFolder);
			// Five requests over two days. Day one has 3 hits and 3500 sc-bytes from one client;
			// day two has 2 hits and 4000 sc-bytes from another. logo.gif is the only request not
			// ending in .htm, and the tests count it as a hit but not a view.
			File.WriteAllText(Path.Combine(LogFolder, "u_ex240301.log"),
				"#Software: Microsoft Internet Information Services 7.5\r\n" +
				"#Version: 1.0\r\n" +
				"#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) cs(Referer) sc-status sc-substatus sc-win32-status sc-bytes cs-bytes time-taken\r\n" +
				"2024-03-01 10:00:00 10.0.0.1 GET /index.htm - 80 - 192.168.1.10 Mozilla/5.0+(X11) http://www.search.example/find?q=blue+widgets 200 0 0 1000 200 15\r\n" +
				"2024-03-01 10:01:00 10.0.0.1 GET /logo.gif - 80 - 192.168.1.10 Mozilla/5.0+(X11) http://example.com/index.htm 200 0 0 500 100 15\r\n" +
				"2024-03-01 10:02:00 10.0.0.1 GET /about.htm - 80 - 192.168.1.10 Mozilla/5.0+(X11) http://example.com/index.htm 200 0 0 2000 100 15\r\n" +
				"2024-03-02 09:00:00 10.0.0.1 GET /index.htm - 80 - 192.168.1.20 Mozilla/5.0+(X11) - 200 0 0 1000 100 15\r\n" +
				"2024-03-02 09:05:00 10.0.0.1 GET /contact.htm - 80 - 192.168.1.20 Mozilla/5.0+(X11) http://example.com/index.htm 200 0 0 3000 100 15\r\n");
			Restart();
		}

		/// <summary>starts a new instance of the service on a free port and sends it site 7</summary>
		public void Restart()
		{
			// The earlier channel is unregistered first, because Remoting keeps registered
			// channels in a process-wide table.
			if (channel != null) ChannelServices.UnregisterChannel(channel);
			// Binding to port 0 and stopping again yields a free port number for Program.Start.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			channel = StatsService.Program.Start(Port, Key);
			// A new instance knows no sites, so site 7 is pushed again. Other sites must be
			// re-sent by the test that needs them, as
			// DayTotalsComeBackFromTheStatsFilesAfterRestart does.
			SiteList().SiteUpdate(Key, Defaults, "OK: " + Record(7, LogFolder, ""));
		}

		/// <summary>the query ReportRenderItem.FormatQuery builds for a report item of the web root's ReportConfig.xml</summary>
		public static string ReportQuery(string reportID, int siteID, int maxRows)
		{
			ReportItem ri = ReportConfig().GetReportItem(reportID);
			// For Top_Pages on site 7 with 10 rows this gives select * from
			// QueryTable(7,'2024-03-01','2024-03-02',10) followed by order by DefaultSort. Report
			// IDs starting with INT_ get ,'/index.htm' as an extra argument. The date range always
			// spans both days of the log.
			return string.Format("select * from {0}({1},'{2}','{3}',{4}{5}) {6} {7}", ri.QueryTable, siteID, "2024-03-01", "2024-03-02", maxRows,
				reportID.StartsWith("INT_") ? ",'/index.htm'" : "", "", "order by " + ri.DefaultSort);
		}

		/// <summary>a file of the web root's App_Data/Config</summary>
		public static string ConfigFile(string name)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "SSWeb"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return Path.Combine(dir, "SSWeb/src/SSWeb/App_Data/Config", name);
		}

		public static ReportConfigFile ReportConfig()
		{
			ReportConfigFile config = new ReportConfigFile();
			config.Load(ConfigFile("ReportConfig.xml"));
			return config;
		}

		/// <summary>the defaults payload as ServiceCommunication.GetDefaultSettings builds it</summary>
		public const string Defaults = "OK: 12|0|localhost|.htm,.html,.aspx|.aspx|.zip|.pdf|.exe|.gif,.jpg|0|0|";

		/// <summary>a site record laid out as ConfigSiteSettings.ToString() writes it, with one more field set if given</summary>
		public static string Record(int siteID, string logPath, string action, int field = 0, string value = null)
		{
			// Starts from 47 empty fields and sets only the ones a site needs; any field not set
			// stays empty.
			string[] f = Enumerable.Repeat("", 47).ToArray();
			f[0] = "1"; f[1] = siteID.ToString(); f[2] = "0"; f[3] = "0"; f[4] = "W3Cex"; f[6] = "example.com";
			// f[7], the stats folder, is SmarterLogs plus the site ID inside the log folder, which
			// is where the day totals files go. Commas in the log path become @@COMMA@@ because
			// the record itself is comma-separated.
			f[7] = Path.Combine(logPath, "SmarterLogs" + siteID); f[8] = logPath.Replace(",", "@@COMMA@@"); f[9] = "*.log"; f[12] = action; f[14] = "0"; f[18] = "0"; f[19] = "0";
			f[20] = "T85"; f[28] = "False"; f[29] = "24"; f[31] = "21"; f[35] = "0"; f[37] = "0"; f[42] = "False"; f[45] = "False";
			// The extra field overrides the default at that index, with the same comma escaping.
			// An empty string still replaces the default; only null leaves it alone.
			if (value != null) f[field] = value.Replace(",", "@@COMMA@@");
			// The suffix adds three more fields (empty, False, empty), so the record has 50 fields
			// in all.
			return string.Join(",", f) + ",,False,";
		}

		public ISiteList SiteList()
		{
			// GetObject only builds a proxy and nothing is sent until a method is called, so a
			// wrong Port fails at the first call.
			return (ISiteList)Activator.GetObject(typeof(ISiteList), "tcp://127.0.0.1:" + Port + "/SiteList");
		}

		public IQuery Query()
		{
			return (IQuery)Activator.GetObject(typeof(IQuery), "tcp://127.0.0.1:" + Port + "/SSQuery");
		}

		public void Dispose()
		{
			// Unregistering the channel frees the listening port; the recursive delete removes the
			// log and every stats, export and site folder the tests created under it.
			ChannelServices.UnregisterChannel(channel);
			Directory.Delete(LogFolder, true);
		}
	}

	public class StatsServiceTests : IClassFixture<StatsServiceFixture>
	{
		private readonly StatsServiceFixture svc;

		public StatsServiceTests(StatsServiceFixture svc)
		{
			this.svc = svc;
		}

		[Fact]
		public void PushedSiteComesBackInStatusForAllSites()
		{
			QueryStatusReturn[] all = svc.SiteList().QueryStatusForAllSites(svc.Key);

			Assert.Contains(all, s => s.SiteID == 7);
		}

		[Theory]
		[InlineData("2024-03-01", "2024-03-01", 3, 2, 1, 3500)]
		[InlineData("2024-03-02", "2024-03-02", 2, 2, 1, 4000)]
		[InlineData("2024-03-01", "2024-03-02", 5, 4, 2, 7500)]
		public void ActivityTotalsAreThoseOfTheLog(string start, string end, long hits, long views, long visits, long bytes)
		{
			// Grand totals of site 7 between two dates inclusive. The first day gives 3500 = 1000
			// + 500 + 2000 bytes, the second 4000 = 1000 + 3000, and both days together give 5
			// hits, 4 views, 2 visits and 7500 bytes.
			DataRow r = svc.Query().ExecuteReturnDataReturn("select * from fActivityGrandTotalForSite(7, '" + start + "', '" + end + "')", new string[0]).TableData.Rows[0];

			Assert.Equal(new long[] { hits, views, visits, bytes }, new[] { (long)r["Hits"], (long)r["Views"], (long)r["Visits"], (long)r["BandwidthBytes"] });
		}

		[Fact]
		public void WelcomePageHasTheDayTotalsAndTheReferrer()
		{
			QueryDataReturn q = svc.Query().ExecuteReturnDataReturn("select * from fWelcomePageVar1(7,'2024-03-01','2024-03-02',0)", new string[0]);
			DataTable days = (DataTable)q.MultiResultTables["activitybyday"];
			DataTable referrers = (DataTable)q.MultiResultTables["topreferrers"];

			// Day rows carry their date as a long Windows file time of UTC midnight; bandwidth is
			// a double.
			Assert.Equal(new[] { new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc(), new DateTime(2024, 3, 2, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc() },
				days.Rows.Cast<DataRow>().Select(r => (long)r["Date"]));
			Assert.Equal(new[] { 3500.0, 4000.0 }, days.Rows.Cast<DataRow>().Select(r => (double)r["bandwidth"]));
			Assert.Equal("www.search.example", referrers.Rows[0]["ReferrerHost"]);
		}

		[Fact]
		public void TopFilesCountTheRequestsOfEachPage()
		{
			DataTable t = svc.Query().ExecuteReturnDataReturn("Select URIStemText,Hits From fTopFilesNoDefault(7,'2024-03-01','2024-03-02',0) where URIStemText like '%.htm' Order by URIStemText", new string[0]).TableData;

			// The like filter drops /logo.gif; /index.htm was requested once on each day.
			Assert.Equal(new[] { "/about.htm:1", "/contact.htm:1", "/index.htm:2" }, t.Rows.Cast<DataRow>().Select(r => (string)r["URIStemText"] + ":" + r["Hits"]));
		}

		[Fact]
		public void WrongServiceKeyIsRefused()
		{
			// A key other than Key makes SiteUpdate throw with the message not authorized, and
			// site 8 is never added.
			Exception ex = Assert.ThrowsAny<Exception>(() => svc.SiteList().SiteUpdate("00000000-00000000", StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(8, svc.LogFolder, "")));

			Assert.Equal("not authorized", ex.Message);
			Assert.DoesNotContain(svc.SiteList().QueryStatusForAllSites(svc.Key), s => s.SiteID == 8);
		}

		[Fact]
		public void EveryReportItemIsAnsweredWithItsColumnsTypedAsTheRendererReadsThem()
		{
			ReportConfigFile config = StatsServiceFixture.ReportConfig();
			ReportMenuFile menu = new ReportMenuFile(StatsServiceFixture.ConfigFile("ReportItemMenu.xml"), k => k);

			// First, every report ID that the menu and the standard reports point at must resolve
			// in ReportConfig.xml.
			Assert.All(menu.ReportSections.SelectMany(m => m.reportItems).Select(i => i.reportId)
				.Concat(config.StandardReports.Values.Cast<StandardReport>().SelectMany(r => r.ReportItems).Select(i => i.ReportItemID)), id => Assert.NotNull(config.GetReportItem(id)));
			foreach (ReportItem ri in config.ReportItems.Values)
			{
				// Then each report item is queried on site 7, and every column it declares must
				// exist with the type its render engine reads. DATE_ columns must be long, COUNTER
				// columns long or double, and all others string; a column whose ID starts with
				// bandwidth must be double whatever its engine.
				DataTable t = svc.Query().ExecuteReturnDataReturn(StatsServiceFixture.ReportQuery(ri.ReportID, 7, 10), new string[0]).TableData;
				foreach (TableColumn tc in ri.TableColumns)
				{
					Type type = t.Columns[tc.ColumnID].DataType;
					if (tc.RenderEngine.StartsWith("DATE_")) Assert.Equal(typeof(long), type);
					else if (tc.RenderEngine.StartsWith("COUNTER")) Assert.Contains(type, new[] { typeof(long), typeof(double) });
					else Assert.Equal(typeof(string), type);
					if (tc.ColumnID.StartsWith("bandwidth")) Assert.Equal(typeof(double), type);
				}
			}
		}

		[Theory]
		[InlineData("", "/about.htm:1,/contact.htm:1,/index.htm:2", 4, 0)]
		[InlineData("/about*\r\n*.aspx", "/contact.htm:1,/index.htm:2", 3, 1)]
		public void TopPagesReportCountsThePageViewsWithFooterTotal(string filters, string pages, long total, long filtered)
		{
			// Filters go as one Filters= argument with one pattern per line. The second case drops
			// /about.htm (one view) and matches no .aspx page, so the footer total falls from 4 to
			// 3 and the filter row counts 1.
			QueryDataReturn q = svc.Query().ExecuteReturnDataReturn(StatsServiceFixture.ReportQuery("Top_Pages", 7, 10), filters == "" ? new string[0] : new[] { "Filters=" + filters });
			DataRow[] footer = q.FooterData.Rows.Cast<DataRow>().ToArray();

			Assert.Equal(pages, string.Join(",", q.TableData.Rows.Cast<DataRow>().Select(r => r["page"] + ":" + r["hits"]).OrderBy(p => p)));
			// Convert accepts any numeric type for the total row's hits, while the filter row's
			// count must be a long in column 1.
			Assert.Equal(total, Convert.ToInt64(footer.Single(r => (string)r[0] == "total")["hits"]));
			Assert.Equal(filtered, (long)footer.Single(r => (string)r[0] == "filter")[1]);
		}

		[Theory]
		[InlineData(10, 21, "192.168.1.15-192.168.1.30", "/about.htm:1,/index.htm:1")]
		[InlineData(11, 21, ">>192.168.1.20<<", "/contact.htm:1,/index.htm:1")]
		[InlineData(12, 46, "/about.htm", "/contact.htm:1,/index.htm:2")]
		public void ExcludedRowsLeaveTheReportAfterReprocess(int siteID, int field, string exclusion, string pages)
		{
			// Site IDs 10 to 12 are used only here, so each case first sees all three pages before
			// any exclusion.
			Func<string> topPages = () => string.Join(",", svc.Query().ExecuteReturnDataReturn(StatsServiceFixture.ReportQuery("Top_Pages", siteID, 10), new string[0])
				.TableData.Rows.Cast<DataRow>().Select(r => r["page"] + ":" + r["hits"]).OrderBy(p => p));
			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(siteID, svc.LogFolder, ""));
			Assert.Equal("/about.htm:1,/contact.htm:1,/index.htm:2", topPages());

			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(siteID, svc.LogFolder, "reprocessing", field, exclusion));
			// Polls the site's status until it is empty, at most 100 times 100 ms; the assertion
			// then runs whether or not it emptied.
			for (int i = 0; i < 100 && svc.SiteList().QueryStatusForSite(svc.Key, siteID).Status != ""; i++) System.Threading.Thread.Sleep(100);

			Assert.Equal(pages, topPages());
		}

		[Fact]
		public void DayTotalsComeBackFromTheStatsFilesAfterRestart()
		{
			// Site 9 gets its own copy of the log, so deleting it later leaves the fixture's log
			// in place for other tests.
			string logs = Path.Combine(svc.LogFolder, "site9");
			Directory.CreateDirectory(logs);
			File.Copy(Path.Combine(svc.LogFolder, "u_ex240301.log"), Path.Combine(logs, "u_ex240301.log"));
			string query = "select * from fActivityGrandTotalForSite(9, '2024-03-01', '2024-03-02')";
			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(9, logs, ""));
			Assert.Equal(5L, svc.Query().ExecuteReturnDataReturn(query, new string[0]).TableData.Rows[0]["Hits"]);

			// With the log deleted and the service restarted, the totals are expected back from
			// the day totals files the first import wrote under SmarterLogs9.
			File.Delete(Path.Combine(logs, "u_ex240301.log"));
			svc.Restart();
			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(9, logs, ""));
			DataRow r = svc.Query().ExecuteReturnDataReturn(query, new string[0]).TableData.Rows[0];

			Assert.Equal(new long[] { 5, 4, 2, 7500 }, new[] { (long)r["Hits"], (long)r["Views"], (long)r["Visits"], (long)r["BandwidthBytes"] });
		}

		/// <summary>the requests of the fixture's W3C log: client, UTC time, page, bytes, referrer</summary>
		private static readonly string[][] Requests =
		{
			new[] { "192.168.1.10", "2024-03-01 10:00:00", "/index.htm", "1000", "http://www.search.example/find?q=blue+widgets" },
			new[] { "192.168.1.10", "2024-03-01 10:01:00", "/logo.gif", "500", "http://example.com/index.htm" },
			new[] { "192.168.1.10", "2024-03-01 10:02:00", "/about.htm", "2000", "http://example.com/index.htm" },
			new[] { "192.168.1.20", "2024-03-02 09:00:00", "/index.htm", "1000", "-" },
			new[] { "192.168.1.20", "2024-03-02 09:05:00", "/contact.htm", "3000", "http://example.com/index.htm" },
		};

		[Theory]
		[InlineData(20, "NCSA", "apache")]
		[InlineData(21, "IIS", "iis")]
		[InlineData(22, "", "apache")]
		[InlineData(23, "", "iis")]
		public void ApacheCombinedAndIISLogsGiveTheDayTotalsOfTheirFormatSetOrDetected(int siteID, string format, string log)
		{
			// Each case has its own site ID and folder; the format goes into field 4, which Record
			// sets to W3Cex by default, and is empty in the last two cases.
			string logs = Path.Combine(svc.LogFolder, "site" + siteID);
			Directory.CreateDirectory(logs);
			// The Apache log writes its first request at UTC-11 (the day before there); the IIS log in the site's time (GMT).
			File.WriteAllLines(Path.Combine(logs, "access.log"), Requests.Select(r => DateTime.Parse(r[1], CultureInfo.InvariantCulture)).Select((t, i) => log == "iis"
				? string.Format(CultureInfo.InvariantCulture, "{0}, -, {1:M/d/yy, H:mm:ss}, W3SVC1, WEB1, 10.0.0.1, 15, 100, {2}, 200, 0, GET, {3}, -,", Requests[i][0], t, Requests[i][3], Requests[i][2])
				: string.Format(CultureInfo.InvariantCulture, "{0} - - [{1:dd/MMM/yyyy:HH:mm:ss} {2}] \"GET {3} HTTP/1.1\" 200 {4} \"{5}\" \"Mozilla/5.0 (X11)\"", Requests[i][0], i == 0 ? t.AddHours(-11) : t,
					i == 0 ? "-1100" : "+0000", Requests[i][2], Requests[i][3], Requests[i][4])).ToArray());
			// The queries run straight after SiteUpdate, so the import has to be finished by the
			// time SiteUpdate returns.
			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(siteID, logs, "", 4, format));

			// Each day is queried alone: 3 hits, 2 views, 1 visit and 3500 bytes on the first, and
			// 2, 2, 1 and 4000 on the second. The Apache case passes only if its line stamped
			// 29/Feb/2024:23:00:00 -1100 lands on 1 March.
			foreach (string[] day in new[] { new[] { "2024-03-01", "3", "2", "1", "3500" }, new[] { "2024-03-02", "2", "2", "1", "4000" } })
			{
				DataRow r = svc.Query().ExecuteReturnDataReturn("select * from fActivityGrandTotalForSite(" + siteID + ", '" + day[0] + "', '" + day[0] + "')", new string[0]).TableData.Rows[0];
				Assert.Equal(day.Skip(1).Select(long.Parse), new[] { (long)r["Hits"], (long)r["Views"], (long)r["Visits"], (long)r["BandwidthBytes"] });
			}
		}

		[Fact]
		public void NcsaExportHasALineARequest()
		{
			string exports = Path.Combine(svc.LogFolder, "exports");
			// Field 10 gets the export folder; export_log returns a ticket, and export_log_check
			// gives the name of the file written for it.
			svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + StatsServiceFixture.Record(24, svc.LogFolder, "", 10, exports));
			string ticket = (string)svc.Query().ExecuteReturnDataReturn("select * from export_log(24, '2024-03-01', '2024-03-02', 'NCSA')", new string[0]).TableData.Rows[0]["Ticket"];
			DataRow done = svc.Query().ExecuteReturnDataReturn("select * from export_log_check('" + ticket + "')", new string[0]).TableData.Rows[0];

			// One NCSA common line per request in log order, with offset +0000, a request without
			// protocol, and no referrer or agent.
			Assert.Equal(Requests.Select(r => string.Format(CultureInfo.InvariantCulture, "{0} - - [{1:dd/MMM/yyyy:HH:mm:ss} +0000] \"GET {2}\" 200 {3}", r[0], DateTime.Parse(r[1], CultureInfo.InvariantCulture), r[2], r[3])),
				File.ReadAllLines(Path.Combine(exports, (string)done["File"])));
		}

		[Fact]
		public void FtpSiteLogsAreFetchedAndImported()
		{
			using (var ftp = new Tests.Ftp.FtpServerFixture())
			{
				Directory.CreateDirectory(Path.Combine(ftp.Folder, "logs"));
				File.Copy(Path.Combine(svc.LogFolder, "u_ex240301.log"), Path.Combine(ftp.Folder, "logs", "u_ex240301.log"));
				// Record's string is split back into fields to set several at once. Field 28
				// becomes True, and fields 30 to 34 carry the FTP host, port, folder, user and
				// password; site25 is never filled here, so the totals are expected from the
				// fetched copy.
				string[] f = StatsServiceFixture.Record(25, Path.Combine(svc.LogFolder, "site25"), "").Split(',');
				f[28] = "True"; f[30] = "127.0.0.1"; f[31] = ftp.Port.ToString(); f[32] = "logs"; f[33] = Tests.Ftp.FtpServerFixture.User; f[34] = Tests.Ftp.FtpServerFixture.Password;
				svc.SiteList().SiteUpdate(svc.Key, StatsServiceFixture.Defaults, "OK: " + string.Join(",", f));
				DataRow r = svc.Query().ExecuteReturnDataReturn("select * from fActivityGrandTotalForSite(25, '2024-03-01', '2024-03-02')", new string[0]).TableData.Rows[0];

				Assert.Equal(new long[] { 5, 4, 2, 7500 }, new[] { (long)r["Hits"], (long)r["Views"], (long)r["Visits"], (long)r["BandwidthBytes"] });
			}
		}

		[Fact]
		public void UnknownFunctionIsAnErrorNotRows()
		{
			// A function the service does not know must throw rather than return an empty table.
			Assert.ThrowsAny<Exception>(() => svc.Query().ExecuteReturnDataReturn("select * from fNoSuchReport(7,'2024-03-01','2024-03-02',0)", new string[0]));
		}
	}
}
