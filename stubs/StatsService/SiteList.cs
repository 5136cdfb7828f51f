// Stand-in for the back-end statistics service: the SiteList remoting object and the
// sites it keeps, as the web interface pushes them (SiteUpdate, FullSiteUpdate).
namespace StatsService
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using SmarterStats.Interface;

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

		public int ServerID { get { return int.Parse(F[0]); } }
		public int SiteID { get { return int.Parse(F[1]); } }
		public string DomainName { get { return F[6]; } }
		public string SmarterLogPath { get { return F[7]; } }
		public string LogFilePath { get { return F[8]; } }
		public string LogFileWildcard { get { return F[9].Length == 0 ? "*" : F[9]; } }
		public string LogFileExportPath { get { return F[10]; } }
		public string CurrentAction { get { return F[12]; } }
		public string MoveSmarterLogPath { get { return F[15]; } }

		/// <summary>a snapshot of the hits read so far</summary>
		public List<Hit> Hits
		{
			get { lock (this) return HitsByFile.Values.SelectMany(l => l).ToList(); }
		}

		/// <summary>
		/// Reads the log files of the site's log folder that are new or have grown since
		/// they were last read (all of them after Reset).
		/// </summary>
		public void Import()
		{
			lock (this)
			{
				string action = Status;
				if (!Directory.Exists(LogFilePath))
				{
					Errors = "The log file folder " + LogFilePath + " could not be found.";
					return;
				}
				Errors = "";
				foreach (string path in Directory.GetFiles(LogFilePath, LogFileWildcard).OrderBy(p => p))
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
						List<Hit> hits = W3CLog.Read(path, out f.RowsParsed, out f.RowsSkipped);
						HitsByFile[name] = hits;
						f.RowsProcessed = hits.Count;
						f.LastTimeStampHolder = f.LastTimeStamp = hits.Count == 0 ? 0 : hits.Max(h => h.Date).ToFileTimeUtc();
					}
					catch (Exception ex)
					{
						Errors += "Could not read " + path + ": " + ex.Message + "\r\n";
					}
				}
				Status = action;
				StatusData = "";
			}
		}

		/// <summary>forgets every hit and every imported file</summary>
		public void Reset()
		{
			lock (this)
			{
				History.Clear();
				HitsByFile.Clear();
			}
		}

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
