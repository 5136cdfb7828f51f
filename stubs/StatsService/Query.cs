// Stand-in for the back-end statistics service: the SSQuery remoting object (IQuery, ITask).
// It parses the query text the web interface sends,
//   select <* | columns> from <function>[(args)] [where <filter>] [order by <sort>]
//   update config_server set name=value, ... where 1=1
//   delete from config_sites[_no_delete] where siteID='<n>'
// and computes each function's table from the sites kept by SiteList and the hits of their
// logs. A function is one entry of the Functions table (report functions take
// (siteID,'start','end',maxrows[,...]) and read Call.Hits); an unknown one throws.
// A report table (Call.Report) loses the rows whose text key (column 0) matches a line of
// the Filters variable and gets FooterData: total, average, other (rows past maxrows) and
// filter (rows filtered) over its number columns.
namespace StatsService
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Xml;
	using SmarterStats.Interface;

	///-------------------------------------------------------------
	/// <summary>
	/// One function call of a query: its arguments, the other variables, and the reply
	/// (a function may fill FooterData or MultiResultTables).
	/// </summary>
	///-------------------------------------------------------------
	public class Call
	{
		public string Name;
		public List<string> Args = new List<string>();
		public string[] Variables;
		public QueryDataReturn Result;
		public bool Report;

		/// <summary>the value of the variable "name=value" the web app sent, or ""</summary>
		public string Variable(string name)
		{
			string v = Variables.FirstOrDefault(s => s.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
			return v == null ? "" : v.Substring(name.Length + 1);
		}

		public int Int(int i) { return int.Parse(Args[i]); }
		public DateTime Start { get { return SSQuery.ParseDate(Args[1]); } }
		public DateTime End { get { return SSQuery.ParseDate(Args[2]); } }

		/// <summary>the site of argument i</summary>
		public Site SiteOf(int i)
		{
			Site s = SiteList.Find(Int(i));
			if (s == null) throw new Exception("Site " + Args[i] + " is not known to this service");
			return s;
		}

		/// <summary>the site of argument 0, or every site when it is 0</summary>
		public List<Site> Sites
		{
			get { return Int(0) == 0 ? SiteList.AllSites() : new List<Site> { SiteOf(0) }; }
		}

		/// <summary>the site of argument i, its new logs read first unless it is busy or paused</summary>
		public Site Imported(int i)
		{
			Site s = SiteOf(i);
			if (s.Status == "") s.Import();
			return s;
		}

		/// <summary>the hits of a site between Start and End (whole days), new logs read first</summary>
		public List<Hit> HitsOf(Site s)
		{
			if (s.Status == "") s.Import();
			DateTime start = Start, end = End;
			return s.Hits.Where(h => h.Date.Date >= start && h.Date.Date <= end).ToList();
		}

		/// <summary>the day totals of a site between Start and End, new logs read first</summary>
		public List<DayTotal> Days(Site s)
		{
			if (s.Status == "") s.Import();
			return s.DayTotals(Start, End);
		}

		/// <summary>the hits of the site of argument 0 between Start and End</summary>
		public List<Hit> Hits
		{
			get { return HitsOf(SiteOf(0)); }
		}
	}

	///-------------------------------------------------------------
	/// <summary>
	/// The remote object SSQuery (IQuery, ITask).
	/// </summary>
	///-------------------------------------------------------------
	public partial class SSQuery : MarshalByRefObject, IQuery, ITask
	{
		/// <summary>the service's processing and importing settings (config_server)</summary>
		private static readonly Dictionary<string, string> Config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "DefaultSessionTimeout", "15" }, { "DefaultMaxSessionsTrackedPerSite", "100000" }, { "LogReaderTimeSlice", "15" },
			{ "LogReaderThreads", "1" }, { "Priority", "normal" }, { "WorkerRowsBeforeSleep", "500" }, { "WorkerSleepTime", "1" },
			{ "DebugLevel", "10" }, { "CompressionLevel", "5" }, { "SleepMinutesBetweenImportLoops", "15" },
			{ "ProcessingTimeMin", "12:00 AM" }, { "ProcessingTimeMax", "11:59 PM" }
		};

		/// <summary>the file that keeps Config across restarts, one name=value a line (none: kept in memory only)</summary>
		private static string configFile;

		/// <summary>reads the settings kept in the file, which each update of config_server then rewrites</summary>
		public static void LoadConfig(string file)
		{
			configFile = file;
			if (!File.Exists(file)) return;
			lock (Config)
			{
				foreach (string line in File.ReadAllLines(file))
				{
					int eq = line.IndexOf('=');
					if (eq > 0) Config[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			}
		}

		/// <summary>raw-log exports by ticket: Status, Done, File</summary>
		private static readonly Dictionary<string, object[]> Exports = new Dictionary<string, object[]>();

		/// <summary>tasks (ITask) by ticket</summary>
		private static readonly Dictionary<string, Thread> Tasks = new Dictionary<string, Thread>();
		private static readonly Dictionary<string, object> TaskResults = new Dictionary<string, object>();

		private static int running;
		private static long lowMemory = long.MaxValue;

		/// <summary>the query functions, by name</summary>
		public static readonly Dictionary<string, Func<Call, DataTable>> Functions = new Dictionary<string, Func<Call, DataTable>>(StringComparer.OrdinalIgnoreCase)
		{
			#region service and site status
			{ "version_info", c => Rows(Table(c, "Version", typeof(string), "BuildDate", typeof(long)),
				new object[] { Assembly.GetExecutingAssembly().GetName().Version.ToString(), File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location).ToFileTimeUtc() }) },
			{ "server_memory_usage", ServerMemoryUsage },
			{ "config_server", c =>
				{
					lock (Config) return Rows(Table(c, Config.Keys.SelectMany(k => new object[] { k, typeof(string) }).ToArray()), Config.Values.ToArray());
				} },
			{ "SiteCurrentStatus", c => Rows(Table(c, "currentAction", typeof(string), "currentActionData", typeof(string), "errors", typeof(string)),
				new[] { c.Imported(0) }.Where(s => s.HitsByFile.Count > 0 || s.Errors != "").Select(s => new object[] { s.Status, s.StatusData, s.Errors }).ToArray()) },
			{ "site_current_action", c => Rows(Table(c, "siteID", typeof(int), "currentAction", typeof(string), "currentActionData", typeof(string), "errors", typeof(string)),
				SiteList.AllSites().Select(s => new object[] { s.SiteID, s.Status, s.StatusData, s.Errors }).ToArray()) },
			{ "site_status", c => Rows(Table(c, "siteID", typeof(int), "Status", typeof(string)),
				SiteList.AllSites().Select(s => new object[] { s.SiteID, s.Status }).ToArray()) },
			{ "site_import_history", c =>
				{
					Site s = c.Imported(0);
					lock (s) return Rows(Table(c, "Filename", typeof(string), "LastTimeStamp", typeof(long), "LastTimeStampHolder", typeof(long),
						"RowsProcessed", typeof(long), "RowsSkipped", typeof(long), "RowsParsed", typeof(long)),
						s.History.Values.Select(f => new object[] { f.Filename, f.LastTimeStamp, f.LastTimeStampHolder, f.RowsProcessed, f.RowsSkipped, f.RowsParsed }).ToArray());
				} },
			{ "valid_dates", c =>
				{
					List<Hit> hits = c.Imported(0).Hits;
					return Rows(Table(c, "DateStart", typeof(long), "DateStop", typeof(long)),
						hits.Count == 0 ? new object[] { 0L, 0L } : new object[] { Day(hits.Min(h => h.Date)), Day(hits.Max(h => h.Date)) });
				} },
			#endregion

			#region diagnostics
			{ "check_site_history_one", c => Rows(Table(c, "status", typeof(string), "siteid", typeof(int)),
				new object[] { SiteList.Find(c.Int(4)) != null ? "OK" : "Missing", c.Int(4) }) },
			{ "check_site_history_all", c => Rows(Table(c, "status", typeof(string), "siteid", typeof(int)),
				SiteList.AllSites().Select(s => new object[] { "OK", s.SiteID }).ToArray()) },
			{ "check_zip_files_one", c => CheckZipFiles(c, new List<Site> { c.SiteOf(4) }) },
			{ "check_zip_files_all", c => CheckZipFiles(c, SiteList.AllSites()) },
			{ "remote_log", RemoteLog },
			#endregion

			#region log folders
			{ "verify_path", c =>
				{
					bool exists = Directory.Exists(Program.Local(c.Args[0]));
					return Rows(Table(c, "DirExists", typeof(bool), "FileMatches", typeof(int)),
						new object[] { exists, exists ? Directory.GetFiles(Program.Local(c.Args[0]), c.Args[1].Length == 0 ? "*" : c.Args[1]).Length : 0 });
				} },
			{ "auto_detect", AutoDetect },
			{ "testftpserver", TestFtpServer },
			{ "get_directory_list_with_files", c =>
				{
					Program.CheckKey(c.Args[0]);
					string dir = Program.Local(c.Args[1].Replace('?', ' '));
					DataTable dt = Table(c, "path", typeof(string), "folder", typeof(string), "isFolder", typeof(bool));
					if (dir.Length == 0) return Rows(dt, Directory.GetLogicalDrives().Where(d => Path.GetPathRoot(d) == d).Select(d => new object[] { Program.Web(d), Program.Web(d), true }).ToArray());
					Rows(dt, Directory.GetDirectories(dir).OrderBy(d => d).Select(d => new object[] { Program.Web(d), Path.GetFileName(d), true }).ToArray());
					return Rows(dt, Directory.GetFiles(dir).OrderBy(f => f).Select(f => new object[] { Program.Web(f), Path.GetFileName(f), false }).ToArray());
				} },
			{ "get_iis_site_info", IISSiteInfo },
			#endregion

			#region moves and exports
			{ "move_source_check", c =>
				{
					Site s = SiteList.Find(c.Int(0));
					return Rows(Table(c, "Status", typeof(string), "SizeRequired", typeof(long)), s == null
						? new object[] { "Site " + c.Args[0] + " is not known to the source server", 0L }
						: new object[] { "OK", Directory.Exists(s.SmarterLogPath) ? Directory.GetFiles(s.SmarterLogPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0L });
				} },
			{ "move_destination_check", MoveDestinationCheck },
			{ "move_begin_moving", c =>
				{
					Program.Log("Site " + c.Args[0] + " will be moved here from " + c.Args[1]);
					return Rows(Table(c, "Status", typeof(string)), new object[] { "OK" });
				} },
			{ "export_log", ExportLog },
			{ "export_log_check", c =>
				{
					object[] e;
					lock (Exports) if (!Exports.TryGetValue(c.Args[0], out e)) e = new object[] { "Error: ticket not found", true, DBNull.Value };
					return Rows(Table(c, "Status", typeof(string), "Done", typeof(bool), "File", typeof(string)), e);
				} },
			{ "export_log_abort", c =>
				{
					lock (Exports) Exports.Remove(c.Args[0]);
					return Table(c, "Status", typeof(string));
				} },
			#endregion

			#region totals and reports over the hits
			{ "fActivityGrandTotalForAllSites", ActivityGrandTotal },
			{ "fActivityGrandTotalForSite", ActivityGrandTotal },
			{ "fBandwidthGrandTotalForAllSites", c => Rows(Table(c, "SiteID", typeof(int), "SiteName", typeof(string), "RawBandwidth", typeof(long)),
				c.Sites.Select(s => new object[] { s.SiteID, s.DomainName, c.Days(s).Sum(d => d.Raw.Bandwidth) }).ToArray()) },
			{ "fBandwidthGrandTotalForSite", c => Functions["fBandwidthGrandTotalForAllSites"](c) },
			{ "fTopFilesNoDefault", c => PerKey(c, "URIStemText", h => h.Page) },
			{ "fWelcomePageVar1", WelcomePage },
			{ "fActivityByDay", ActivityByDay },
			{ "fTopPages", c => PerKey(c, "Page", h => h.Page, IsView) },
			{ "fTopEntryPages", c => PerVisit(c, "Page", v => v.Where(IsView).Select(h => h.Page).FirstOrDefault()) },
			{ "fTopReferrers", c => PerVisit(c, "ReferrerHost", v => v[0].Referrer == "" ? "21C077A7A4A14016825A775187E5D0D0" : Entry(c, v)) },
			{ "fTopSearchEngines", c => PerVisit(c, "SearchEngineName", v => Entry(c, v) == null || Phrase(v[0]) == "" ? null : Engine(v[0])) },
			{ "fTopSearchPhrases", c => PerVisit(c, "Phrase", v => Entry(c, v) == null || Phrase(v[0]) == "" ? null : Phrase(v[0])) },
			{ "fTopBrowsers", Browsers },
			{ "fTopStatusCodes", c => PerKey(c, "StatusCode", h => h.Status.ToString()) },
			{ "fTopIPs", c => PerKey(c, "IPAddress", h => h.ClientIP) },
			{ "fTopFileTypes", c => PerKey(c, "FileType", h => FileType(c.SiteOf(0), h), h => FileType(c.SiteOf(0), h) != "") },
			{ "fTopPagesSpider", TopPagesSpider },
			#endregion

			#region interactive reports: argument 4 is the file or the IP address
			{ "fIntDailyActivity", c => Daily(c, OnFile(c)) },
			{ "fIntIPBandwidth", c => Daily(c, FromIP(c)) },
			{ "fIntDirectReferrers", c => PerKey(c, "Referrer", h => h.Referrer == "" ? "21C077A7A4A14016825A775187E5D0D0" : h.Referrer, OnFile(c)) },
			{ "fIntInitialReferrers", c => PerVisit(c, "Referrer", v => !v.Any(OnFile(c)) ? null : v[0].Referrer == "" ? "21C077A7A4A14016825A775187E5D0D0" : v[0].Referrer) },
			{ "fIntEntryPages", c => PerVisit(c, "Page", v => v.Any(OnFile(c)) ? v.Where(IsView).Select(h => h.Page).FirstOrDefault() : null) },
			{ "fIntExitPages", c => PerVisit(c, "Page", v => v.Any(OnFile(c)) ? v.Where(IsView).Select(h => h.Page).LastOrDefault() : null) },
			{ "fIntVisitsBeforeHit", VisitsBeforeHit },
			{ "fIntQueryStrings", c => PerKey(c, "QueryString", h => h.Query, h => OnFile(c)(h) && h.Query != "") },
			{ "fIntQueryItems", QueryItems },
			{ "fIntTopPathsByIP", c => PerVisit(c, "Path", v => v[0].ClientIP == c.Args[4] && v.Any(IsView) ? PathOf(v) : null) },
			{ "fIntTopFilesByIP", c => PerKey(c, "Page", h => h.Page, FromIP(c)) },
			{ "fIntTopIPsByFile", c => PerKey(c, "IPAddress", h => h.ClientIP, OnFile(c)) },
			{ "fIntTopPathsByVisitorsToPage", c => PerVisit(c, "Path", v => v.Any(OnFile(c)) && v.Any(IsView) ? PathOf(v) : null) },
			{ "fIntGeographicsByFile", c => PerVisit(c, "Country", v => v.Any(OnFile(c)) ? Country(v[0].ClientIP) : null) },
			#endregion
		};

		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region IQuery, ITask
		public QueryDataReturn ExecuteReturnDataReturn(string queryText, string[] otherVariables)
		{
			Interlocked.Increment(ref running);
			try
			{
				return Execute(queryText, otherVariables);
			}
			catch (Exception ex)
			{
				Program.Log("Query failed: " + queryText + " - " + ex.Message);
				throw;
			}
			finally
			{
				Interlocked.Decrement(ref running);
			}
		}

		public string StartTask(string queryText)
		{
			string ticket = Guid.NewGuid().ToString("N");
			Thread t = new Thread(() =>
			{
				object result;
				try
				{
					DataSet ds = new DataSet();
					ds.Tables.Add(Execute(queryText, new string[0]).TableData);
					result = ds;
				}
				catch (Exception ex)
				{
					result = ex;
				}
				lock (Tasks) TaskResults[ticket] = result;
			});
			t.IsBackground = true;
			lock (Tasks) Tasks[ticket] = t;
			t.Start();
			return ticket;
		}

		public string GetTaskStatus(string Ticket)
		{
			lock (Tasks)
			{
				object result;
				if (TaskResults.TryGetValue(Ticket, out result)) return result is Exception ? "Error: " + ((Exception)result).Message : "Done";
				return Tasks.ContainsKey(Ticket) ? "Running" : "Error: ticket not found";
			}
		}

		public DataSet GetTaskResults(string Ticket)
		{
			object result;
			lock (Tasks) TaskResults.TryGetValue(Ticket, out result);
			if (result is Exception) throw (Exception)result;
			return (DataSet)result;
		}

		public void AbortTask(string Ticket)
		{
			Thread t;
			lock (Tasks)
			{
				if (Tasks.TryGetValue(Ticket, out t)) Tasks.Remove(Ticket);
				TaskResults.Remove(Ticket);
			}
			if (t != null && t.IsAlive) t.Abort();
		}
		#endregion

		#region parser
		/// <summary>
		/// Runs one statement. Every statement answers a non-null TableData.
		/// </summary>
		public static QueryDataReturn Execute(string queryText, string[] otherVariables)
		{
			const RegexOptions opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			string q = queryText.Trim().TrimEnd(';').Trim();
			QueryDataReturn r = new QueryDataReturn();
			Match m = Regex.Match(q, @"^update\s+config_server\s+set\s+(.*?)\s*where\s+1\s*=\s*1$", opt);
			if (m.Success)
			{
				foreach (string pair in m.Groups[1].Value.Split(','))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0) lock (Config) Config[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
				}
				lock (Config) if (configFile != null) File.WriteAllLines(configFile, Config.Select(p => p.Key + "=" + p.Value));
				r.TableData = new DataTable("config_server");
				return r;
			}
			m = Regex.Match(q, @"^delete\s+from\s+(config_sites|config_sites_no_delete)\s+where\s+siteid\s*=\s*'?(\d+)'?$", opt);
			if (m.Success)
			{
				DeleteSite(int.Parse(m.Groups[2].Value), m.Groups[1].Value.ToLowerInvariant() == "config_sites");
				r.TableData = new DataTable(m.Groups[1].Value);
				return r;
			}
			m = Regex.Match(q, @"^select\s+(?<cols>.+?)\s+from\s+(?<fn>\w+)\s*(?<rest>.*)$", opt);
			if (!m.Success) throw new Exception("Statement not understood: " + queryText);
			Call c = new Call { Name = m.Groups["fn"].Value, Variables = otherVariables ?? new string[0], Result = r };
			string rest = m.Groups["rest"].Value;
			if (rest.StartsWith("(")) rest = rest.Substring(ReadArgs(rest, c.Args));
			Match clauses = Regex.Match(rest.Trim(), @"^(where\s+(?<where>.*?))?\s*(order\s+by\s+(?<order>.*))?$", opt);
			if (!clauses.Success) throw new Exception("Statement not understood: " + queryText);

			Func<Call, DataTable> fn;
			if (!Functions.TryGetValue(c.Name, out fn)) throw new Exception("Unknown function: " + c.Name);
			DataTable dt = fn(c);
			DataView dv = new DataView(dt);
			dv.RowFilter = clauses.Groups["where"].Value;
			dv.Sort = clauses.Groups["order"].Value.Trim();
			string cols = m.Groups["cols"].Value.Trim();
			dt = cols == "*" ? dv.ToTable() : dv.ToTable(false, cols.Split(',').Select(s => s.Trim()).ToArray());
			int maxRows;
			if (c.Args.Count < 4 || !int.TryParse(c.Args[3], out maxRows)) maxRows = 0;
			if (c.Report) r.FooterData = Footer(dt, Filter(dt, c.Variable("Filters")), maxRows);
			while (maxRows > 0 && dt.Rows.Count > maxRows) dt.Rows.RemoveAt(maxRows);
			r.TableData = dt;
			return r;
		}

		/// <summary>
		/// Reads the arguments in "(...)": quoted strings ('' is a quote) and bare words,
		/// separated by commas or blanks. Returns the index after the ")".
		/// </summary>
		private static int ReadArgs(string s, List<string> args)
		{
			int i = 1;
			while (i < s.Length && s[i] != ')')
			{
				if (s[i] == ',' || char.IsWhiteSpace(s[i]))
				{
					i++;
					continue;
				}
				StringBuilder sb = new StringBuilder();
				if (s[i] == '\'')
				{
					for (i++; i < s.Length; i++)
					{
						if (s[i] != '\'') sb.Append(s[i]);
						else if (i + 1 < s.Length && s[i + 1] == '\'') sb.Append(s[++i]);
						else
						{
							i++;
							break;
						}
					}
				}
				else
				{
					for (; i < s.Length && s[i] != ',' && s[i] != ')' && !char.IsWhiteSpace(s[i]); i++) sb.Append(s[i]);
				}
				args.Add(sb.ToString());
			}
			if (i >= s.Length) throw new Exception("Missing ) in " + s);
			return i + 1;
		}

		public static DateTime ParseDate(string s)
		{
			DateTime d;
			if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(s, out d)) return d.Date;
			throw new Exception("Not a date: " + s);
		}
		#endregion

		#region helpers
		/// <summary>a table named after the call, with (name, type) column pairs</summary>
		private static DataTable Table(Call c, params object[] columns)
		{
			DataTable dt = new DataTable(c.Name);
			for (int i = 0; i < columns.Length; i += 2) dt.Columns.Add((string)columns[i], (Type)columns[i + 1]);
			return dt;
		}

		private static DataTable Rows(DataTable dt, params object[][] rows)
		{
			foreach (object[] row in rows) dt.Rows.Add(row);
			return dt;
		}

		/// <summary>the UTC day of a date as a FILETIME</summary>
		public static long Day(DateTime d)
		{
			return new DateTime(d.Year, d.Month, d.Day, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
		}

		/// <summary>the extension of the file of a path (".htm"), or ""</summary>
		private static string Extension(string page)
		{
			int dot = page.LastIndexOf('.');
			return dot > page.LastIndexOf('/') ? page.Substring(dot) : "";
		}

		/// <summary>the type of the hit's file ("htm"), a folder's that of the site's (first) default document, or ""</summary>
		private static string FileType(Site s, Hit h)
		{
			return Extension(h.Page.EndsWith("/") ? s.DefaultDocuments.FirstOrDefault() ?? "" : h.Page).TrimStart('.').ToLowerInvariant();
		}

		/// <summary>a page view: a page extension of the defaults, or a folder</summary>
		public static bool IsView(Hit h)
		{
			return h.Page.EndsWith("/") || SiteList.PageExtensions.Contains(Extension(h.Page), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The visits among the hits: the hits of one client (IP and user agent) with no gap
		/// longer than the session timeout.
		/// </summary>
		public static List<List<Hit>> Visits(IEnumerable<Hit> hits)
		{
			int timeout;
			lock (Config) timeout = int.Parse(Config["DefaultSessionTimeout"]);
			List<List<Hit>> visits = new List<List<Hit>>();
			foreach (IGrouping<string, Hit> client in hits.GroupBy(h => h.ClientIP + "|" + h.UserAgent))
			{
				List<Hit> v = null;
				foreach (Hit h in client.OrderBy(h => h.Date))
				{
					if (v == null || (h.Date - v[v.Count - 1].Date).TotalMinutes > timeout) visits.Add(v = new List<Hit>());
					v.Add(h);
				}
			}
			return visits;
		}

		/// <summary>
		/// A report table of the hits of the call grouped by a key (page, client IP, ...):
		/// the key column, Hits, Views, Visits (visits that made such a hit) and Bandwidth,
		/// most hits first.
		/// </summary>
		private static DataTable PerKey(Call c, string keyColumn, Func<Hit, string> key, Func<Hit, bool> where = null)
		{
			c.Report = true;
			List<Hit> hits = c.Hits.Where(where ?? (h => true)).ToList();
			Dictionary<string, int> visits = Visits(hits).SelectMany(v => v.Select(key).Distinct()).GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count());
			return Rows(Table(c, keyColumn, typeof(string), "Hits", typeof(long), "Views", typeof(long), "Visits", typeof(long), "Bandwidth", typeof(double)),
				hits.GroupBy(key).OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count(), (long)g.Count(IsView), (long)visits[g.Key], (double)g.Sum(h => h.Bytes) }).ToArray());
		}

		private static string Host(string url)
		{
			Uri u;
			return Uri.TryCreate(url, UriKind.Absolute, out u) ? u.Host.ToLowerInvariant() : "";
		}
		#endregion

		#region functions
		private static DataTable ServerMemoryUsage(Call c)
		{
			Process p = Process.GetCurrentProcess();
			lowMemory = Math.Min(lowMemory, p.WorkingSet64);
			Site heavy = SiteList.AllSites().OrderByDescending(s => s.Hits.Count).FirstOrDefault();
			return Rows(Table(c, "High", typeof(long), "Low", typeof(long), "Current", typeof(long), "HighSiteID", typeof(int), "HighSiteName", typeof(string),
				"RunningQueries", typeof(int), "ValidMRS", typeof(bool), "GatherPaused", typeof(bool)),
				new object[] { p.PeakWorkingSet64, lowMemory, p.WorkingSet64, heavy == null ? 0 : heavy.SiteID, heavy == null ? "" : heavy.DomainName,
					running, c.Args[0] == Program.ServiceKey(), false });
		}

		private static DataTable CheckZipFiles(Call c, List<Site> sites)
		{
			DataTable dt = Table(c, "status", typeof(string), "fullpath", typeof(string), "text", typeof(string));
			foreach (Site s in sites.Where(s => Directory.Exists(s.SmarterLogPath)))
			{
				foreach (string path in Directory.GetFiles(s.SmarterLogPath, "*.zip", SearchOption.AllDirectories))
				{
					try
					{
						using (ZipArchive zip = ZipFile.OpenRead(path))
						{
							foreach (ZipArchiveEntry e in zip.Entries)
							{
								using (Stream st = e.Open()) st.CopyTo(Stream.Null);
							}
						}
						dt.Rows.Add("OK", path, "");
					}
					catch (InvalidDataException ex)
					{
						dt.Rows.Add("ZIPError", path, ex.Message);
					}
					catch (Exception ex)
					{
						dt.Rows.Add("Exception", path, ex.Message);
					}
				}
			}
			return dt;
		}

		/// <summary>
		/// remote_log('[M/D/YYYY]', '[search]', '[sssvc|ftplog]'): the lines of the service's
		/// log of that day (the newest without a date) that hold the search text, or
		/// "filenotfound".
		/// </summary>
		private static DataTable RemoteLog(Call c)
		{
			string prefix = (c.Args.Count > 2 && c.Args[2].Length > 0 ? c.Args[2] : "sssvc").ToLowerInvariant();
			string date = c.Args.Count > 0 ? c.Args[0] : "";
			string search = c.Args.Count > 1 ? c.Args[1] : "";
			string file = date.Length > 0 ? Path.Combine(Program.LogFolder, prefix + "_" + ParseDate(date).ToString("yyyyMMdd") + ".log")
				: Directory.Exists(Program.LogFolder) ? Directory.GetFiles(Program.LogFolder, prefix + "_*.log").OrderBy(f => f).LastOrDefault() : null;
			DataTable dt = Table(c, "Text", typeof(string));
			if (file == null || !File.Exists(file)) return Rows(dt, new object[] { "filenotfound" });
			return Rows(dt, File.ReadAllLines(file).Where(l => l.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).Select(l => new object[] { l + "\r\n" }).ToArray());
		}

		/// <summary>auto_detect('dir', 'wildcard'): the format of the first matching log file</summary>
		private static DataTable AutoDetect(Call c)
		{
			string file = Directory.GetFiles(Program.Local(c.Args[0]), c.Args[1].Length == 0 ? "*" : c.Args[1]).OrderBy(f => f).FirstOrDefault();
			string type = "";
			foreach (string line in file == null ? new string[0] : File.ReadLines(file).Take(50))
			{
				if (line.StartsWith("#Fields:")) type = "W3Cex";
				else if (line.StartsWith("#") || line.Length == 0) continue;
				else if (type == "" && line.Split(',').Length >= 14) type = "IIS";
				else if (type == "" && Regex.IsMatch(line, "^\\S+ \\S+ \\S+ \\[[^\\]]+\\] \"[^\"]*\" \\d{3} \\S+$")) type = "NCSA";
				else if (type == "" && Regex.IsMatch(line, "^\\S+ \\S+ \\S+ \\[[^\\]]+\\] \"[^\"]*\" \\d{3} \\S+ \"[^\"]*\" \"[^\"]*\"")) type = "ApacheNCSAEx";
				if (type != "") break;
			}
			return Rows(Table(c, "CouldDetect", typeof(bool), "LogType", typeof(string)), new object[] { type != "", type });
		}

		/// <summary>
		/// testftpserver('host', 'port', 'dir', 'user', 'password', 'wildcard'): lists the FTP
		/// folder and counts the files matching the wildcard.
		/// </summary>
		private static DataTable TestFtpServer(Call c)
		{
			DataTable dt = Table(c, "Success", typeof(bool), "Message", typeof(string));
			FtpWebRequest req = (FtpWebRequest)WebRequest.Create("ftp://" + c.Args[0] + ":" + c.Args[1] + "/" + c.Args[2].Trim('/') + "/");
			req.Method = WebRequestMethods.Ftp.ListDirectory;
			req.Credentials = new NetworkCredential(c.Args[3], c.Args[4]);
			List<string> names = new List<string>();
			try
			{
				using (WebResponse resp = req.GetResponse())
				using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
				{
					string line;
					while ((line = sr.ReadLine()) != null) names.Add(Path.GetFileName(line.TrimEnd('/')));
				}
			}
			catch (WebException ex)
			{
				FtpWebResponse fr = ex.Response as FtpWebResponse;
				if (fr == null || fr.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable) throw;
				return Rows(dt, new object[] { false, "Could not find directory" });
			}
			Regex like = new Regex("^" + Regex.Escape(c.Args[5].Length == 0 ? "*" : c.Args[5]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
			return names.Any(n => like.IsMatch(n)) ? Rows(dt, new object[] { true, "" }) : Rows(dt, new object[] { false, "No files" });
		}

		/// <summary>
		/// get_iis_site_info('key'): the IIS sites of this host, read from IISSites.xml in the
		/// service's folder (IIS can't run here), one element per site:
		///   &lt;site id="1" siteName="Default Web Site" defaultDocs="default.htm,index.htm"
		///         logPath="C:\inetpub\logs\W3SVC1" hostHeaders="www.example.com" /&gt;
		/// The default documents (split at commas or blanks) are answered one a line, as the site
		/// screen's box takes them. Without the file the host has no IIS (NotIIS6Compatible).
		/// </summary>
		private static DataTable IISSiteInfo(Call c)
		{
			Program.CheckKey(c.Args[0]);
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IISSites.xml");
			if (!File.Exists(file)) throw new Exception("CustomError: NotIIS6Compatible - there is no IIS on this host");
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return Rows(Table(c, "SiteID", typeof(string), "SiteName", typeof(string), "DefaultDocs", typeof(string), "LogPath", typeof(string), "HostHeaders", typeof(string)),
				doc.SelectNodes("//site").Cast<XmlElement>().Select(e => new object[] { e.GetAttribute("id"), e.GetAttribute("siteName"), string.Join("\r\n", e.GetAttribute("defaultDocs").Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)),
					e.GetAttribute("logPath"), e.GetAttribute("hostHeaders") }).ToArray());
		}

		/// <summary>move_destination_check('path', size): the path's drive can hold size bytes</summary>
		private static DataTable MoveDestinationCheck(Call c)
		{
			DataTable dt = Table(c, "Status", typeof(string));
			string dir = Program.Local(c.Args[0]);
			while (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) dir = Path.GetDirectoryName(dir);
			if (string.IsNullOrEmpty(dir)) return Rows(dt, new object[] { "The destination path " + c.Args[0] + " can not be reached" });
			string full = Path.GetFullPath(dir);
			DriveInfo drive = DriveInfo.GetDrives().Where(d => full.StartsWith(d.RootDirectory.FullName)).OrderByDescending(d => d.RootDirectory.FullName.Length).First();
			return Rows(dt, new object[] { drive.AvailableFreeSpace >= long.Parse(c.Args[1]) ? "OK" : "There is not enough free space at " + c.Args[0] });
		}

		/// <summary>
		/// export_log(siteID 'start' 'end', 'type'): writes the site's hits of those days as lines
		/// of the type (W3Cex, IIS, NCSA, ApacheCLF, ApacheNCSAEx, IPlanetCLF or CLF) into its
		/// export folder and answers the ticket export_log_check reads.
		/// </summary>
		private static DataTable ExportLog(Call c)
		{
			Site s = c.SiteOf(0);
			string ticket = Guid.NewGuid().ToString("N");
			object[] state;
			if (W3CLog.Write(new Hit(), c.Args[3]) == null)
				state = new object[] { "Error: this service can't export " + c.Args[3] + " logs", true, DBNull.Value };
			else
			{
				string name = string.Format("{0}_{1:yyyyMMdd}_{2:yyyyMMdd}.log", s.SiteID, c.Start, c.End);
				StringBuilder sb = new StringBuilder();
				string fields = null;
				foreach (Hit h in c.Hits.OrderBy(h => h.Date))
				{
					if (c.Args[3] == "W3Cex" && W3CLog.FieldsOf(h) != fields) sb.Append((fields = W3CLog.FieldsOf(h)) + "\r\n");
					sb.Append(W3CLog.Write(h, c.Args[3]) + "\r\n");
				}
				Directory.CreateDirectory(s.LogFileExportPath);
				File.WriteAllText(Path.Combine(s.LogFileExportPath, name), sb.ToString());
				state = new object[] { "Export finished", true, name };
			}
			lock (Exports) Exports[ticket] = state;
			return Rows(Table(c, "Ticket", typeof(string)), new object[] { ticket });
		}

		/// <summary>per site: the sums of the day totals files over the days asked</summary>
		private static DataTable ActivityGrandTotal(Call c)
		{
			DataTable dt = Table(c, "SiteID", typeof(int), "SiteName", typeof(string), "Hits", typeof(long), "Views", typeof(long), "Visits", typeof(long),
				"BandwidthBytes", typeof(long), "RawBandwidthBytes", typeof(long));
			foreach (Site s in c.Sites)
			{
				List<DayTotal> days = c.Days(s);
				dt.Rows.Add(s.SiteID, s.DomainName, days.Sum(d => (long)d.Total.Hits), days.Sum(d => (long)d.Total.PageViews), days.Sum(d => (long)d.Total.Sessions),
					days.Sum(d => d.Total.Bandwidth), days.Sum(d => d.Raw.Bandwidth));
			}
			return dt;
		}

		/// <summary>
		/// fWelcomePageVar1: the dashboard's tables in MultiResultTables (activitybyday from the
		/// day totals files, topreferrers, searchengines, searchphrases, toppages, each without
		/// the rows the Filters variable filters); TableData is activitybyday.
		/// </summary>
		private static DataTable WelcomePage(Call c)
		{
			Site s = c.SiteOf(0);
			List<Hit> hits = c.HitsOf(s);
			List<Hit> entries = Visits(hits).Select(v => Entry(c, v) == null ? null : v[0]).Where(h => h != null).ToList();
			List<Hit> searches = entries.Where(h => Phrase(h) != "").ToList();

			Hashtable tables = new Hashtable();
			tables["activitybyday"] = Rows(Table(c, "Date", typeof(long), "bandwidth", typeof(double), "Visits", typeof(long), "Views", typeof(long)),
				c.Days(s).Select(d => new object[] { Day(d.Day), (double)d.Total.Bandwidth, (long)d.Total.Sessions, (long)d.Total.PageViews }).ToArray());
			tables["topreferrers"] = Rows(Table(c, "ReferrerHost", typeof(string), "Visits", typeof(long)),
				entries.GroupBy(h => Host(h.Referrer)).OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count() }).ToArray());
			tables["searchengines"] = Rows(Table(c, "SearchEngineName", typeof(string), "Visits", typeof(long)),
				searches.GroupBy(Engine).OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count() }).ToArray());
			tables["searchphrases"] = Rows(Table(c, "Phrase", typeof(string), "Visits", typeof(long)),
				searches.GroupBy(Phrase).OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count() }).ToArray());
			tables["toppages"] = Rows(Table(c, "URIStemText", typeof(string), "Hits", typeof(long)),
				hits.Where(IsView).GroupBy(h => h.Page).OrderByDescending(g => g.Count()).Select(g => new object[] { g.Key, (long)g.Count() }).ToArray());
			foreach (DictionaryEntry e in tables)
			{
				((DataTable)e.Value).TableName = (string)e.Key;
				Filter((DataTable)e.Value, c.Variable("Filters"));
			}
			c.Result.MultiResultTables = tables;
			return (DataTable)tables["activitybyday"];
		}

		/// <summary>forgets a site; with deleteData its SmarterLogs folder goes too</summary>
		private static void DeleteSite(int siteID, bool deleteData)
		{
			Site s = SiteList.Find(siteID);
			lock (SiteList.Sites) SiteList.Sites.Remove(siteID);
			Program.Log("Site " + siteID + " removed" + (deleteData ? " with its data" : ""));
			if (deleteData && s != null && s.SmarterLogPath.Length > 0 && Directory.Exists(s.SmarterLogPath)) Directory.Delete(s.SmarterLogPath, true);
		}
		#endregion
	}
}
