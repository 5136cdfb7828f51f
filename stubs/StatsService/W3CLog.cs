// Stand-in for the back-end statistics service: reads W3C extended (IIS) log files,
// the "#Fields:" header naming the space-separated columns of the lines that follow.
namespace StatsService
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;

	///-------------------------------------------------------------
	/// <summary>
	/// One request read from a log line.
	/// </summary>
	///-------------------------------------------------------------
	public class Hit
	{
		public DateTime Date;		// UTC, as the log writes it
		public string Page = "";	// cs-uri-stem
		public string Query = "";	// cs-uri-query
		public string Referrer = "";	// cs(Referer)
		public string ClientIP = "";	// c-ip
		public string Host = "";	// cs-host
		public string UserAgent = "";	// cs(User-Agent)
		public int Status;			// sc-status
		public long Bytes;			// sc-bytes
		public long BytesIn;		// cs-bytes
		public string Line = "";	// the raw line, for exports
		public string Fields = "";	// the "#Fields:" line above it
	}

	///-------------------------------------------------------------
	/// <summary>
	/// Reads one W3C extended log file.
	/// </summary>
	///-------------------------------------------------------------
	public static class W3CLog
	{
		/// <summary>
		/// Reads the hits of a file. parsed counts the data lines, skipped those that could
		/// not be read (no #Fields header before them, wrong field count, bad date).
		/// </summary>
		public static List<Hit> Read(string path, out long parsed, out long skipped)
		{
			List<Hit> hits = new List<Hit>();
			string[] fields = null;
			string fieldsLine = "";
			parsed = 0;
			skipped = 0;
			using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (line.Length == 0) continue;
					if (line[0] == '#')
					{
						if (line.StartsWith("#Fields:"))
						{
							fieldsLine = line;
							fields = line.Substring(8).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						}
						continue;
					}
					parsed++;
					string[] values = line.Split(' ');
					Hit h = fields == null || values.Length != fields.Length ? null : ToHit(fields, values);
					if (h == null)
					{
						skipped++;
						continue;
					}
					h.Line = line;
					h.Fields = fieldsLine;
					hits.Add(h);
				}
			}
			return hits;
		}

		private static Hit ToHit(string[] fields, string[] values)
		{
			Hit h = new Hit();
			string date = null, time = "00:00:00";
			for (int i = 0; i < fields.Length; i++)
			{
				string v = values[i] == "-" ? "" : values[i];
				switch (fields[i].ToLowerInvariant())
				{
					case "date": date = v; break;
					case "time": time = v; break;
					case "cs-uri-stem": h.Page = v; break;
					case "cs-uri-query": h.Query = v; break;
					case "cs(referer)": h.Referrer = v; break;
					case "c-ip": h.ClientIP = v; break;
					case "cs-host": h.Host = v; break;
					case "cs(user-agent)": h.UserAgent = v.Replace('+', ' '); break;
					case "sc-status": int.TryParse(v, out h.Status); break;
					case "sc-bytes": long.TryParse(v, out h.Bytes); break;
					case "cs-bytes": long.TryParse(v, out h.BytesIn); break;
				}
			}
			if (date == null || !DateTime.TryParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out h.Date))
				return null;
			return h;
		}
	}
}
