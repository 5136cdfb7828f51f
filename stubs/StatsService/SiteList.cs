// Stand-in for the back-end statistics service: the SiteList remoting object and the
// sites it keeps, as the web interface pushes them (SiteUpdate, FullSiteUpdate); an FTP
// site's logs are fetched (FtpWebRequest) into its data folder, then read as usual. A site's
// import settings (time zone, query-string options, default documents, exclusions) apply
// to the hits as its logs are read, and each day's totals go to the DailyTotalStatsFile of
// its month in the site's SmarterLogPath.
namespace StatsService
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text.RegularExpressions;
	using System.Threading;
	using EvbeDex.Common;
	using EvbeDex.Common.TimeZone;
	using SmarterStats.Data.SmarterLogs;
	using SmarterStats.Interface;
	using SStatSvc.Utility;

	///-------------------------------------------------------------
	/// <summary>
	/// One day's totals as read back from its day totals file.
	/// </summary>
	///-------------------------------------------------------------
	public class DayTotal
	{
		public DateTime Day;
		public DailyTotalStatsFilePartItem Total, Raw;
	}

	///-------------------------------------------------------------
	/// <summary>
	/// The day totals file of a month; a day's part is put in by its index (day of month - 1).
	/// </summary>
	///-------------------------------------------------------------
	public class DayTotalsFile : DailyTotalStatsFile
	{
		public void SetDay(int index, DailyTotalStatsFilePart part)
		{
			DayParts[index] = part;
		}
	}

	///-------------------------------------------------------------
	/// <summary>
	/// One imported log file, as site_import_history lists it.
	/// </summary>
	///-------------------------------------------------------------
	public class ImportedFile
	{
		public string Filename;
		public long Length, LastTimeStamp, LastTimeStampHolder, RowsProcessed, RowsSkipped, RowsParsed;
	}

	///-------------------------------------------------------------
	/// <summary>
	/// A site the service was sent: the positional record of
	/// ConfigSiteSettings.ToString(), and what the service holds and does for it.
	/// </summary>
	///-------------------------------------------------------------
	public class Site
	{
		public string[] F;				// the record's fields, unescaped
		public string Status = "";		// the action under way ("" when idle)
		public string StatusData = "";	// its progress (the file being read)
		public string MoveStatus = "";
		public string Errors = "";
		public string LastAction;		// the CurrentAction last received
		public Dictionary<string, ImportedFile> History = new Dictionary<string, ImportedFile>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, List<Hit>> HitsByFile = new Dictionary<string, List<Hit>>(StringComparer.OrdinalIgnoreCase);
		private DateTime fetched = DateTime.MinValue;	// when an FTP site's logs were last fetched

		public int ServerID { get { return int.Parse(F[0]); } }
		public int SiteID { get { return int.Parse(F[1]); } }
		public string DomainName { get { return F[6]; } }
		public string SmarterLogPath { get { return Program.Local(F[7]); } }
		public string LogFilePath { get { return Program.Local(F[8]); } }
		public string LogFileWildcard { get { return F[9].Length == 0 ? "*" : F[9]; } }
		public string LogFileExportPath { get { return Program.Local(F[10]); } }
		public string CurrentAction { get { return F[12]; } }
		public string MoveSmarterLogPath { get { return Program.Local(F[15]); } }

		/// <summary>the default documents, split at ";", "," or any white space</summary>
		public string[] DefaultDocuments
		{
			get { return Regex.Split(Field(43), @"[;,\s]+").Where(d => d.Length > 0).ToArray(); }
		}

		/// <summary>field i of the record, "" past its end</summary>
		public string Field(int i)
		{
			return i < F.Length ? F[i] : "";
		}

		/// <summary>a snapshot of the hits read so far</summary>
		public List<Hit> Hits
		{
			get { lock (this) return HitsByFile.Values.SelectMany(l => l).ToList(); }
		}

		/// <summary>the folder whose logs are read: the log folder, or for an FTP site the FtpLogs folder of its data folder</summary>
		public string LogFolder
		{
			get { return Field(28) == "True" ? Path.Combine(SmarterLogPath, "FtpLogs") : LogFilePath; }
		}

		/// <summary>
		/// Fetches into LogFolder the files of the site's FTP folder (ftphost, ftpport, ftpdir,
		/// ftpusername, ftppassword; passive, as the web app sends no mode) that match its
		/// wildcard, once each ftpinterval hours (at once after Reset).
		/// </summary>
		private void Fetch()
		{
			int hours;
			if (DateTime.UtcNow < fetched.AddHours(int.TryParse(Field(29), out hours) ? hours : 24)) return;
			string url = "ftp://" + Field(30) + ":" + Field(31) + "/" + (Field(32).Trim('/', '\\') + "/").TrimStart('/');
			Regex like = new Regex("^" + Regex.Escape(LogFileWildcard).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
			Func<string, string, WebResponse> ftp = (u, method) =>
			{
				FtpWebRequest req = (FtpWebRequest)WebRequest.Create(u);
				req.Method = method;
				req.Credentials = new NetworkCredential(Field(33), Field(34));
				req.Proxy = null;
				return req.GetResponse();
			};
			List<string> names = new List<string>();
			using (WebResponse resp = ftp(url, WebRequestMethods.Ftp.ListDirectory))
			using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
			{
				string line;
				while ((line = sr.ReadLine()) != null) names.Add(Path.GetFileName(line.TrimEnd('/')));
			}
			Directory.CreateDirectory(LogFolder);
			foreach (string name in names.Where(n => like.IsMatch(n)))
			{
				using (WebResponse resp = ftp(url + name, WebRequestMethods.Ftp.DownloadFile))
				using (FileStream fs = File.Create(Path.Combine(LogFolder, name))) resp.GetResponseStream().CopyTo(fs);
			}
			fetched = DateTime.UtcNow;
		}

		/// <summary>
		/// Reads the log files of the site's log folder that are new or have grown since
		/// they were last read (all of them after Reset), an FTP site's fetched first.
		/// </summary>
		public void Import()
		{
			lock (this)
			{
				string action = Status;
				string fetchError = "";
				try
				{
					if (Field(28) == "True") Fetch();
				}
				catch (Exception ex)
				{
					fetchError = "The logs could not be fetched from the FTP server " + Field(30) + ": " + ex.Message + "\r\n";
				}
				if (!Directory.Exists(LogFolder))
				{
					Errors = fetchError + "The log file folder " + LogFolder + " could not be found.";
					return;
				}
				Errors = fetchError;
				HashSet<DateTime> days = new HashSet<DateTime>();
				foreach (string path in Directory.GetFiles(LogFolder, LogFileWildcard).OrderBy(p => p))
				{
					string name = Path.GetFileName(path);
					long length = new FileInfo(path).Length;
					ImportedFile f;
					if (History.TryGetValue(name, out f) && f.Length == length) continue;
					if (action == "") Status = "importing";
					StatusData = name;
					f = new ImportedFile { Filename = name, Length = length };
					History[name] = f;
					try
					{
						List<Hit> read = W3CLog.Read(path, F[4], out f.RowsParsed, out f.RowsSkipped);
						List<Hit> hits = read.Where(Keeps).ToList();
						f.RowsSkipped += read.Count - hits.Count;
						HitsByFile[name] = hits;
						days.UnionWith(hits.Select(h => h.Date.Date));
						f.RowsProcessed = hits.Count;
						f.LastTimeStampHolder = f.LastTimeStamp = hits.Count == 0 ? File.GetLastWriteTimeUtc(path).ToFileTimeUtc() : hits.Max(h => h.Utc).ToFileTimeUtc();
					}
					catch (Exception ex)
					{
						Errors += "Could not read " + path + ": " + ex.Message + "\r\n";
						f.LastTimeStampHolder = f.LastTimeStamp = File.GetLastWriteTimeUtc(path).ToFileTimeUtc();
					}
				}
				SaveDayTotals(days);
				Status = action;
				StatusData = "";
			}
		}

		/// <summary>forgets every hit, every imported file and the day totals files</summary>
		public void Reset()
		{
			lock (this)
			{
				History.Clear();
				HitsByFile.Clear();
				fetched = DateTime.MinValue;
				if (SmarterLogPath.Length > 0 && Directory.Exists(SmarterLogPath))
				{
					foreach (string file in Directory.GetFiles(SmarterLogPath, "DailyTotals.stat", SearchOption.AllDirectories)) File.Delete(file);
				}
			}
		}

		#region import settings
		/// <summary>
		/// Brings a hit read from the log into the site's terms (time zone unless the log has the
		/// site's time, ";..." stripped,
		/// ignored query-string items dropped, default documents as their folder) and tells
		/// whether the exclusions keep it: directories (DirectoryExcludeList), files
		/// (FileExcludeList), host headers and IPs or ranges ("a-b"), each list comma-separated,
		/// where a ">>value<<" item includes (only included values are kept once one is listed).
		/// </summary>
		public bool Keeps(Hit h)
		{
			int zone;
			var tz = TimeZoneImporter.GetValidTimeZone(int.TryParse(Field(20).TrimStart('T'), out zone) ? zone : 85, true);
			h.Utc = h.Local ? h.Date + (h.Date - tz.ConvertFromUtc(h.Date)) : h.Date;
			if (!h.Local) h.Date = tz.ConvertFromUtc(h.Date);
			if (Field(42) == "True" && h.Page.IndexOf(';') >= 0) h.Page = h.Page.Substring(0, h.Page.IndexOf(';'));
			string[] ignored = Regex.Split(Field(41), @"[,;\s]+");
			h.Query = string.Join("&", h.Query.Split('&').Where(p => p.Length > 0 && !ignored.Contains(p.Split('=')[0], StringComparer.OrdinalIgnoreCase)));
			int slash = h.Page.LastIndexOf('/');
			if (DefaultDocuments.Contains(h.Page.Substring(slash + 1), StringComparer.OrdinalIgnoreCase)) h.Page = h.Page.Substring(0, slash + 1);
			return Passes(Field(40), d => (h.Page + "/").StartsWith(("/" + d.Trim('/') + "/").Replace("//", "/"), StringComparison.OrdinalIgnoreCase))
				&& Passes(Field(46), f => Like(h.Page, f))
				&& Passes(Field(44), hh => Like(h.Host, hh))
				&& Passes(Field(21), ip => InRange(h.ClientIP, ip));
		}

		private static bool Passes(string list, Func<string, bool> matches)
		{
			string[] items = list.Split(',').Select(i => i.Trim()).Where(i => i.Length > 0).ToArray();
			string[] includes = items.Where(i => i.Length > 4 && i.StartsWith(">>") && i.EndsWith("<<")).ToArray();
			return !items.Except(includes).Any(matches) && (includes.Length == 0 || includes.Any(i => matches(i.Substring(2, i.Length - 4))));
		}

		/// <summary>the value matches the pattern, whose * or % stand for any text (no case)</summary>
		public static bool Like(string value, string pattern)
		{
			return Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
		}

		private static bool InRange(string ip, string range)
		{
			string[] ends = range.Split('-');
			IPAddress a, lo, hi;
			if (!IPAddress.TryParse(ip, out a) || !IPAddress.TryParse(ends[0].Trim(), out lo) || !IPAddress.TryParse(ends[ends.Length - 1].Trim(), out hi)) return false;
			long n = ConvertHelper.IPToLong(a);
			return n >= ConvertHelper.IPToLong(lo) && n <= ConvertHelper.IPToLong(hi);
		}
		#endregion

		#region day totals
		/// <summary>the day totals file of the month of a day (FileHelper's monthly stat file)</summary>
		private string DayTotalsPath(DateTime day)
		{
			return FileHelper.GetSaveFileByMonth("DailyTotals", SmarterLogPath, day, true).Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Writes the totals of each of these days, from all the site's hits of that day: item
		/// "Total" (hits, visits begun that day, page views, bytes sent) and item "Raw" (the same
		/// with bytes sent and received).
		/// </summary>
		private void SaveDayTotals(IEnumerable<DateTime> days)
		{
			if (SmarterLogPath.Length == 0) return;
			List<Hit> all = Hits;
			List<List<Hit>> visits = SSQuery.Visits(all);
			foreach (IGrouping<string, DateTime> month in days.GroupBy(DayTotalsPath))
			{
				DayTotalsFile file = new DayTotalsFile();
				file.Open(SmarterLogPath, month.Key, 5);
				foreach (DateTime day in month)
				{
					List<Hit> hits = all.Where(h => h.Date.Date == day).ToList();
					DailyTotalStatsFilePart part = new DailyTotalStatsFilePart { Changed = true, Header = new StandardHeader("DTSF", 1, day) };
					foreach (string key in new[] { "Total", "Raw" })
					{
						part.WrapperLookup[key] = new DailyTotalStatsFilePartItem { Value = key, Hits = hits.Count, Sessions = visits.Count(v => v[0].Date.Date == day),
							PageViews = hits.Count(SSQuery.IsView), Bandwidth = hits.Sum(h => key == "Raw" ? h.Bytes + h.BytesIn : h.Bytes) };
					}
					file.SetDay(day.Day - 1, part);
				}
				file.CommitToDisk();
				file.Close();
			}
		}

		/// <summary>the "Total" and "Raw" items of each day from start to end that has totals, read back from the files</summary>
		public List<DayTotal> DayTotals(DateTime start, DateTime end)
		{
			List<DayTotal> list = new List<DayTotal>();
			DailyTotalStatsFile file = null;
			lock (this)
			{
				for (DateTime day = start.Date; SmarterLogPath.Length > 0 && day <= end.Date; day = day.AddDays(1))
				{
					if (file == null || file.Filename != DayTotalsPath(day))
					{
						file = new DailyTotalStatsFile();
						file.Open(SmarterLogPath, DayTotalsPath(day), 5);
					}
					DailyTotalStatsFilePart part = file.GetForDay(day.Day - 1);
					if (part != null)
						list.Add(new DayTotal { Day = day, Total = (DailyTotalStatsFilePartItem)part.WrapperLookup["Total"], Raw = (DailyTotalStatsFilePartItem)part.WrapperLookup["Raw"] });
				}
			}
			return list;
		}
		#endregion

		/// <summary>
		/// Copies the site's SmarterLogs folder to the move destination.
		/// </summary>
		public void Move()
		{
			MoveStatus = "Copying files";
			if (SmarterLogPath.Length > 0 && Directory.Exists(SmarterLogPath) && MoveSmarterLogPath.Length > 0)
			{
				foreach (string file in Directory.GetFiles(SmarterLogPath, "*", SearchOption.AllDirectories))
				{
					string dest = Path.Combine(MoveSmarterLogPath, file.Substring(SmarterLogPath.Length).TrimStart('/', '\\'));
					Directory.CreateDirectory(Path.GetDirectoryName(dest));
					File.Copy(file, dest, true);
				}
			}
			MoveStatus = "Move complete";
		}
	}

	///-------------------------------------------------------------
	/// <summary>
	/// The remote object SiteList (ISiteList): keeps the defaults and the sites.
	/// </summary>
	///-------------------------------------------------------------
	public class SiteList : MarshalByRefObject, ISiteList
	{
		/// <summary>the sites the service processes, by ID</summary>
		public static readonly Dictionary<int, Site> Sites = new Dictionary<int, Site>();

		/// <summary>the fields of the last SiteDefaults payload (see PageExtensions)</summary>
		public static string[] Defaults = new string[0];

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public QueryStatusReturn[] QueryStatusForAllSites(string AuthString)
		{
			Program.CheckKey(AuthString);
			return AllSites().Select(StatusOf).ToArray();
		}

		public QueryStatusReturn QueryStatusForSite(string AuthString, int SiteID)
		{
			Program.CheckKey(AuthString);
			Site s = Find(SiteID);
			return s == null ? new QueryStatusReturn { SiteID = SiteID } : StatusOf(s);
		}

		public void FullSiteUpdate(string AuthString, string SiteDefaults, string SiteDetails)
		{
			Program.CheckKey(AuthString);
			Update(SiteDefaults, SiteDetails, true);
		}

		public void SiteUpdate(string AuthString, string SiteDefaults, string SiteDetails)
		{
			Program.CheckKey(AuthString);
			Update(SiteDefaults, SiteDetails, false);
		}

		/// <summary>the known sites, in ID order</summary>
		public static List<Site> AllSites()
		{
			lock (Sites) return Sites.Values.OrderBy(s => s.SiteID).ToList();
		}

		public static Site Find(int siteID)
		{
			Site s;
			lock (Sites) return Sites.TryGetValue(siteID, out s) ? s : null;
		}

		/// <summary>the page extensions of the defaults (".aspx", ...)</summary>
		public static string[] PageExtensions
		{
			get { return Defaults.Length > 3 ? Defaults[3].Split(',').Select(DeComma).ToArray() : new string[0]; }
		}

		private static QueryStatusReturn StatusOf(Site s)
		{
			return new QueryStatusReturn { SiteID = s.SiteID, Status = s.Status, MoveStatus = s.MoveStatus };
		}

		private static string DeComma(string val)
		{
			return val.Replace("@@COMMA@@", ",").Replace("@@PIPE", "|");
		}

		private static string DePipe(string val)
		{
			return val.Replace("@@COMMA@@", ",").Replace("@@PIPE@@", "|").Replace("@@CR@@", "\r").Replace("@@LF@@", "\n");
		}

		/// <summary>
		/// Reads the payloads: "OK: " then the defaults fields joined by "|"; "OK: " then the
		/// site records joined by "|", each a comma-separated record. A payload that starts
		/// with "ERROR: " changes nothing. A full update drops the sites it does not name.
		/// </summary>
		private static void Update(string SiteDefaults, string SiteDetails, bool full)
		{
			if (SiteDefaults.StartsWith("OK: ")) Defaults = SiteDefaults.Substring(4).Split('|');
			if (!SiteDetails.StartsWith("OK: ")) return;
			Program.Log((full ? "Full site update: " : "Site update: ") + SiteDetails);
			List<int> sent = new List<int>();
			foreach (string record in SiteDetails.Substring(4).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = record.Split(',').Select(DePipe).ToArray();
				int id = int.Parse(f[1]);
				sent.Add(id);
				Site s;
				lock (Sites)
				{
					if (!Sites.TryGetValue(id, out s)) Sites[id] = s = new Site();
					s.F = f;
				}
				Act(s);
			}
			if (full)
			{
				lock (Sites)
				{
					foreach (int id in Sites.Keys.Where(k => !sent.Contains(k)).ToList()) Sites.Remove(id);
				}
			}
		}

		/// <summary>
		/// Starts what the site's CurrentAction asks for, when it changed: reimporting and
		/// reprocessing read the logs again from scratch, moving copies the site's data,
		/// paused and disabled do nothing, and "" imports what is new.
		/// </summary>
		private static void Act(Site s)
		{
			string action = s.CurrentAction.ToLowerInvariant();
			bool changed = s.LastAction != s.CurrentAction;
			s.LastAction = s.CurrentAction;
			if (action == "paused" || action == "disabled")
			{
				s.Status = action;
				return;
			}
			if (action == "")
			{
				if (s.Status == "paused" || s.Status == "disabled") s.Status = "";
				ThreadPool.QueueUserWorkItem(o => s.Import());
				return;
			}
			if (!changed) return;
			s.Status = s.CurrentAction;
			ThreadPool.QueueUserWorkItem(o =>
			{
				try
				{
					if (action == "moving") s.Move();
					else
					{
						s.Reset();
						s.Import();
					}
				}
				catch (Exception ex)
				{
					s.Errors = ex.Message;
					Program.Log(action + " of site " + s.SiteID + " failed: " + ex);
				}
				s.Status = "";
			});
		}
	}
}
