// Stand-in for the back-end statistics service: reads the log formats the site screen offers
// and writes those Export Logs offers, from the same hits:
//   W3C extended: the "#Fields:" header names the space-separated columns of the lines after it;
//   IIS: "client IP, user, date, time, service, server, server IP, time taken, bytes received,
//     bytes sent, status, Windows status, method, page, query," in the server's (site's) time;
//   NCSA common (NCSA, CLF, Apache CLF, iPlanet CLF): ip - user [date] "request" status bytes,
//     and Apache NCSA extended (combined), which adds "referrer" "user agent".
// A file whose format the site leaves to auto-detect is read in that of its first line.
namespace StatsService
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;

	///-------------------------------------------------------------
	/// <summary>
	/// One request read from a log line.
	/// </summary>
	///-------------------------------------------------------------
	public class Hit
	{
		public DateTime Date;		// UTC, as the log writes it (the site's time once kept)
		public DateTime Utc;		// UTC, set as the hit is kept
		public bool Local;			// Date is the site's time (IIS format)
		public string Method = "";	// cs-method
		public string User = "";	// cs-username
		public string Protocol = "";	// cs-version
		public string Page = "";	// cs-uri-stem
		public string Query = "";	// cs-uri-query
		public string Referrer = "";	// cs(Referer)
		public string ClientIP = "";	// c-ip
		public string Host = "";	// cs-host
		public string UserAgent = "";	// cs(User-Agent)
		public int Status;			// sc-status
		public long Bytes;			// sc-bytes
		public long BytesIn;		// cs-bytes
		public string Line = "";	// the raw W3C line, for exports
		public string Fields = "";	// the "#Fields:" line above it ("" when read from another format)
	}

	///-------------------------------------------------------------
	/// <summary>
	/// Reads and writes log files: W3C extended, IIS and NCSA.
	/// </summary>
	///-------------------------------------------------------------
	public static class W3CLog
	{
		/// <summary>the fields of the W3C lines written from hits of other formats</summary>
		public const string W3CFields = "#Fields: date time c-ip cs-username cs-method cs-uri-stem cs-uri-query sc-status sc-bytes cs-bytes cs-version cs(User-Agent) cs(Referer)";

		/// <summary>an NCSA line: ip, user, date, request, status, bytes, and referrer and agent when extended</summary>
		private static readonly Regex Ncsa = new Regex("^(\\S+) \\S+ (\\S+) \\[(\\S+ [+-]\\d{4})\\] \"([^\"]*)\" (\\d{3}) (\\S+)(?: \"([^\"]*)\" \"([^\"]*)\")?");

		/// <summary>the format of a file by its first line: W3Cex, NCSA or IIS</summary>
		public static string Detect(string path)
		{
			string line = File.ReadLines(path).FirstOrDefault(l => l.Trim().Length > 0) ?? "";
			return line.StartsWith("#") ? "W3Cex" : Ncsa.IsMatch(line) ? "NCSA" : line.Split(',').Length >= 14 ? "IIS" : "W3Cex";
		}

		/// <summary>
		/// Reads the hits of a file in a format (the site's base type: W3Cex, IIS, NCSA or CLF;
		/// another is detected). parsed counts the data lines, skipped those that could not be
		/// read (no #Fields header before them, wrong field count, bad date).
		/// </summary>
		public static List<Hit> Read(string path, string format, out long parsed, out long skipped)
		{
			List<Hit> hits = new List<Hit>();
			string[] fields = null;
			string fieldsLine = "";
			parsed = 0;
			skipped = 0;
			if (!new[] { "W3Cex", "IIS", "NCSA", "CLF" }.Contains(format)) format = Detect(path);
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
					Hit h = format == "IIS" ? FromIIS(line) : format != "W3Cex" ? FromNcsa(line)
						: fields == null || values.Length != fields.Length ? null : ToHit(fields, values);
					if (h == null)
					{
						skipped++;
						continue;
					}
					if (format == "W3Cex")
					{
						h.Line = line;
						h.Fields = fieldsLine;
					}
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
					case "cs-method": h.Method = v; break;
					case "cs-username": h.User = v; break;
					case "cs-version": h.Protocol = v; break;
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

		private static string Value(string v)
		{
			return v == "-" ? "" : v;
		}

		/// <summary>a hit of an IIS line, or null</summary>
		private static Hit FromIIS(string line)
		{
			string[] v = line.Split(',').Select(x => Value(x.Trim())).ToArray();
			Hit h = new Hit { Local = true };
			if (v.Length < 15 || !DateTime.TryParseExact(v[2] + " " + v[3], new[] { "M/d/yy H:mm:ss", "M/d/yyyy H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out h.Date))
				return null;
			h.ClientIP = v[0];
			h.User = v[1];
			long.TryParse(v[8], out h.BytesIn);
			long.TryParse(v[9], out h.Bytes);
			int.TryParse(v[10], out h.Status);
			h.Method = v[12];
			h.Page = v[13];
			h.Query = v[14];
			return h;
		}

		/// <summary>a hit of an NCSA common or extended line, or null</summary>
		private static Hit FromNcsa(string line)
		{
			Match m = Ncsa.Match(line);
			DateTimeOffset date;
			if (!m.Success || !DateTimeOffset.TryParseExact(m.Groups[3].Value.Insert(m.Groups[3].Value.Length - 2, ":"), "dd/MMM/yyyy:HH:mm:ss zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return null;
			string[] request = m.Groups[4].Value.Split(' ');
			string uri = request.Length > 1 ? request[1] : "";
			Hit h = new Hit { ClientIP = m.Groups[1].Value, User = Value(m.Groups[2].Value), Date = date.UtcDateTime, Method = request[0], Protocol = request.Length > 2 ? request[2] : "",
				Page = uri.Split('?')[0], Query = uri.IndexOf('?') < 0 ? "" : uri.Substring(uri.IndexOf('?') + 1), Status = int.Parse(m.Groups[5].Value),
				Referrer = Value(m.Groups[7].Value), UserAgent = Value(m.Groups[8].Value) };
			long.TryParse(m.Groups[6].Value, out h.Bytes);
			return h;
		}

		/// <summary>the "#Fields:" line above the hit's W3C line</summary>
		public static string FieldsOf(Hit h)
		{
			return h.Fields != "" ? h.Fields : W3CFields;
		}

		/// <summary>
		/// The hit as a line of an export format: W3Cex (its own line when read from W3C), IIS
		/// (the site's time), NCSA, ApacheCLF, IPlanetCLF and CLF (UTC), ApacheNCSAEx (with
		/// referrer and agent); null for another format.
		/// </summary>
		public static string Write(Hit h, string format)
		{
			Func<object, string> d = o => o.ToString() == "" ? "-" : o.ToString();
			switch (format)
			{
				case "W3Cex":
					return h.Fields != "" ? h.Line : string.Join(" ", new object[] { h.Utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), h.ClientIP, h.User, h.Method,
						h.Page, h.Query, h.Status, h.Bytes, h.BytesIn, h.Protocol, h.UserAgent.Replace(' ', '+'), h.Referrer }.Select(d));
				case "IIS":
					return string.Join(", ", new object[] { h.ClientIP, h.User, h.Date.ToString("M/d/yy", CultureInfo.InvariantCulture), h.Date.ToString("H:mm:ss", CultureInfo.InvariantCulture),
						"W3SVC", h.Host, "", 0, h.BytesIn, h.Bytes, h.Status, 0, h.Method, h.Page, h.Query }.Select(d)) + ",";
				case "ApacheNCSAEx":
					return Write(h, "CLF") + " \"" + d(h.Referrer) + "\" \"" + d(h.UserAgent) + "\"";
				case "NCSA":
				case "ApacheCLF":
				case "IPlanetCLF":
				case "CLF":
					return string.Format(CultureInfo.InvariantCulture, "{0} - {1} [{2:dd/MMM/yyyy:HH:mm:ss} +0000] \"{3} {4}{5}{6}\" {7} {8}", d(h.ClientIP), d(h.User), h.Utc,
						h.Method, h.Page, h.Query == "" ? "" : "?" + h.Query, h.Protocol == "" ? "" : " " + h.Protocol, h.Status, h.Bytes);
			}
			return null;
		}
	}
}
