/*
 * Scrapes search result pages for configured engines, each defined by URL templates and regular
 * expressions loaded from an XML file into a table keyed by engine name. A caller sets Keywords
 * and Depth on an engine, runs one of three scrape methods (ranked results, keyword suggestions or
 * per-entry link counts) and then reads the matching result getter. Each scrape method sets
 * Scraping while it runs and reports exceptions through ScrapeError and ScrapeErrorText instead of
 * throwing. Every request first goes through WaitMyTurn, which keeps a static per-engine timestamp
 * so that requests to one engine are spaced by 1.5 to 3 seconds across all threads.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Threading;
using System.Text;
using System.Web;

namespace SmarterStats.Config
{
	public class SearchEngineScraper : IComparable
	{
		/// <summary>
		/// An entry is picked at random for each scrape and sent as the User-Agent header.
		/// </summary>
		private static string[] useragentStrings = new string[] {
        "Mozilla/4.0 (compatible; MSIE 5.0; Windows 98; DigExt)",
        "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)",
        "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0)",
        "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322)",
        "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.0.3705)",
        "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.0.3705; .NET CLR 1.1.4322)",
        "Mozilla/4.0 (compatible; MSIE 5.5; Windows NT 5.0)",
        "Mozilla/4.0 (compatible; MSIE 6.0; AOL 8.0; Windows NT 5.1; .NET CLR 1.1.4322)"
        };
        /// <summary>
        /// Shared by all instances and threads: maps an engine name, compared case-insensitively,
        /// to the DateTimeHolder recording its last request; WaitMyTurn adds entries and nothing
        /// removes them.
        /// </summary>
        public static Hashtable htEngineLocks = CollectionsUtil.CreateCaseInsensitiveHashtable(); // stores engine, datetime

		public class Results {
			public int Rank;
			public string Name;
			public string URL;
		}
        public class KeywordSuggestionResults
        {
            public int Rank;
            public string Keyword;
            public Int64 Count;
        }
        public class LinkPopularityResults
        {
            public string URL;
            public Int64 Count;
        }
        // holds datetime in a reference type
        public class DateTimeHolder
        {
            /// <summary>
            /// MinValue makes the first request for an engine wait nothing, since the elapsed time
            /// is far above any required wait.
            /// </summary>
            public DateTime dt = DateTime.MinValue;
        }

        public string Name;
		public string URL;
		public string Keywords="";
		public int Depth=50;
		public bool Scraping=false;
		private string regexResult="";
		/// <summary>
		/// Setting the pattern also rebuilds rx, compiled and case-insensitive; DoScrape reads its
		/// named groups name and href.
		/// </summary>
		public string RegexResult {
			get {return regexResult;}
			set {
				regexResult=value;
                rx = new Regex(regexResult, RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
		}
		private string regexNextLink="";
		/// <summary>
		/// rxNext is expected to yield group href for a relative next-page link or abshref for an
		/// absolute one; when both are empty, DoScrape stops paging.
		/// </summary>
		public string RegexNextLink {
			get {return regexNextLink;}
			set {
				regexNextLink=value;
                rxNext = new Regex(regexNextLink, RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
		}
		//added for keyword suggestion
		public bool KeywordSuggestionEnabled = false;
		public string KeywordSuggestionURL = "";
		private string regexKeywordSuggestion ="";
		/// <summary>
		/// Rebuilds rxKeywordSuggestion, whose groups keyword and count are read by
		/// DoKeywordSuggestionScrape.
		/// </summary>
		public string RegexKeywordSuggestion {
			get{ return regexKeywordSuggestion;}
			set {
				regexKeywordSuggestion = value;
				rxKeywordSuggestion = new Regex(regexKeywordSuggestion, RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
		}

		//added for link checking
		public bool LinkCheckingEnabled = false;
		public string LinkCheckingURL = "";
		private string linkCheckingRegex ="";
		/// <summary>
		/// Rebuilds rxLinkChecking, whose group val is read by DoLinkPopularityScrape.
		/// </summary>
		public string LinkCheckingRegex {
			get{ return linkCheckingRegex;}
			set {
				linkCheckingRegex = value;
				rxLinkChecking = new Regex(linkCheckingRegex, RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
		}

		public bool ScrapeError=false;
		public string ScrapeErrorText="";
		public int MatchesFound=0;
		public Regex rx;
		public Regex rxNext;
		public Regex rxKeywordSuggestion; //Add for keyword suggestion
		public Regex rxLinkChecking; //Add for link checking
		private Results[] lastresults;
		private KeywordSuggestionResults[] lastKeywordSuggestionResults; //Add for keyword suggestion
		private LinkPopularityResults[] lastLinkPopularityResults; //Add for link checking
		/// <summary>
		/// Reused by every StripTags call on this instance rather than allocated per call.
		/// </summary>
		StringBuilder striptemp=new StringBuilder();
        public static Random randWaiting = new Random();

		public SearchEngineScraper()
		{
			
		}

		/// <summary>
		/// Sorts engines by Name through ToString.
		/// </summary>
		public int CompareTo(Object obj) {
			return this.ToString().CompareTo(obj.ToString());
		}
		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// Reads each SearchEngineScraper element in the file and takes its settings from
		/// attributes; a later element with the same Name replaces an earlier one. The reader and
		/// stream are closed even when reading or a regex pattern fails, and the exception then
		/// propagates.
		/// </summary>
		public static Hashtable GetSearchEngines(string filename) {
			Hashtable engines=new Hashtable();
			StreamReader sr=null;
			XmlTextReader reader=null;
			try {
				sr=new StreamReader(filename);
				reader=new XmlTextReader(sr);
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element &&
						reader.Name=="SearchEngineScraper") {
						SearchEngineScraper se=new SearchEngineScraper();
						se.Name=reader.GetAttribute("Name");
						se.URL=reader.GetAttribute("URL");
						se.RegexResult=reader.GetAttribute("RegExResult");
						se.RegexNextLink=reader.GetAttribute("RegExNextLink");
						//Add for keyword suggestion
						se.KeywordSuggestionEnabled = DataHelper.SafeBool(reader.GetAttribute("KeywordSuggestionEnabled"));
						se.KeywordSuggestionURL = DataHelper.SafeString(reader.GetAttribute("KeywordSuggestionURL"));
						se.RegexKeywordSuggestion = DataHelper.SafeString(reader.GetAttribute("RegexKeywordSuggestion"));
						//Add for link checking
						se.LinkCheckingEnabled = DataHelper.SafeBool(reader.GetAttribute("LinkCheckingEnabled"));
						se.LinkCheckingURL = DataHelper.SafeString(reader.GetAttribute("LinkCheckingURL"));
						se.LinkCheckingRegex = DataHelper.SafeString(reader.GetAttribute("LinkCheckingRegex"));
						engines[se.Name]=se;
					}
				}
			} finally {
				if (reader!=null) { reader.Close(); }
				if (sr!=null) { sr.Close(); }
			}
			return engines;
		}

		/// <summary>
		/// Drops everything from each '&lt;' through the next '&gt;' and then trims, so
		/// '&lt;b&gt;Foo&lt;/b&gt; bar' gives 'Foo bar'. An unclosed '&lt;' drops the rest of the
		/// input.
		/// </summary>
		private string StripTags(string input) {
			striptemp.Length=0;
			bool incode=false;
			for (int idx=0;idx<input.Length;idx++) {
				char c=input[idx];
				if (c.Equals('<')) {
					incode=true;
					continue;
				} else if (c.Equals('>')) {
					incode=false;
					continue;
				}
				if (!incode) { striptemp.Append(c); }
			}
			return striptemp.ToString().Trim();
		}

        /// <summary>
        /// The next method forces you to wait so you don't upset search engines.
		/// The thread will sleep here for up to 3 seconds
		/// </summary>
        public static void WaitMyTurn(string engine)
        {
            // load the last visit date for this spider, for this domain
            DateTimeHolder dt = null;
            // The table lock is held only to find or create this engine's holder, so callers for
            // different engines can then proceed in parallel.
            lock (htEngineLocks.SyncRoot) {  
                dt = (DateTimeHolder)htEngineLocks[engine];
                if (dt == null)
                {
                    dt = new DateTimeHolder();
                    htEngineLocks[engine] = dt;
                }
            }
            // Locking the holder serializes callers for one engine: each sleeps in turn while
            // holding it, so their requests end up spaced apart.
            lock (dt) // the holder is a reference type
            {
                TimeSpan ts = DateTime.Now.Subtract(dt.dt);
                double milliseconds = ts.TotalMilliseconds;
                // The required wait is 1500 to 2999 ms. With 1000 ms elapsed and 2200 required,
                // for example, the thread sleeps 1200 ms.
                double requiredWait = randWaiting.Next(1500) + 1500;
                // if it hasn't been long enough (e.g we looked less than x second(s) ago)
                if (milliseconds < requiredWait)
                    Thread.Sleep((int)(requiredWait - milliseconds));

                // Stamped after the sleep, so the next caller measures from the start of this
                // request.
                dt.dt = DateTime.Now;
            }
        }

		/// <summary>
		/// Fetches result pages until Depth matches are collected or no next link is found. Ranks
		/// run across pages, so the first match on page two follows the last match on page one. On
		/// any exception the error fields are set, and the matches gathered so far are still stored
		/// for GetResultList.
		/// </summary>
		public void DoScrape() {
			MatchesFound=0;
			Scraping=true;
			ArrayList al=new ArrayList();
			StreamReader sr=null;
			HttpWebRequest httprequest=null;
			HttpWebResponse httpresponse=null;
			// [KEYWORDS] gets the URL-encoded keywords and [DEPTH] gets the result limit.
			string geturl=URL.Replace("[KEYWORDS]",HttpUtility.UrlEncode(this.Keywords)).Replace("[DEPTH]",this.Depth.ToString());
			int cnt=0;
            Random r = new Random();
            string useragent = useragentStrings[r.Next(useragentStrings.Length - 1)];
            string referer= "http://www.google.com";

			try {
				while (geturl.Trim().Length>0) {
                    // Called before every page, so a multi-page scrape is paced like separate
                    // requests.
                    WaitMyTurn(this.Name);

					httprequest=(HttpWebRequest)HttpWebRequest.Create(geturl);
					httprequest.AllowAutoRedirect=true;
					httprequest.Method="GET";
                    httprequest.Referer = referer;
					httprequest.Timeout=90000;
                    httprequest.UserAgent = useragent;
					httpresponse=(HttpWebResponse)httprequest.GetResponse();
                    // Each following page is requested with the previous page's URL as its
                    // Referer.
                    referer = geturl;
					sr=new StreamReader(httpresponse.GetResponseStream());
					string s=sr.ReadToEnd();
					sr.Close();
					sr=null;
					foreach (Match m in rx.Matches(s)) {
						cnt++; //computes the numbers of items in the search engine response
						this.MatchesFound++; //used by KeywordSuggestion keoption
						Results row=new Results();
						row.Rank=cnt;
						row.Name=StripTags(m.Groups["name"].Value);
						row.URL=m.Groups["href"].Value;
						al.Add(row);
						if (cnt>=this.Depth) { break; }
					}
					if (cnt>=this.Depth) { break; }
					Match next=rxNext.Match(s);
					// A relative href is split at '?' and rebuilt on the current request's scheme,
					// host and port. The query goes in as UriBuilder's extra value, which must
					// begin with '?'.
					if (next.Groups["href"].ToString().Length>0) {
						geturl=next.Groups["href"].Value;
						int qpos=geturl.IndexOf('?');
						string extra=(qpos>=0) ? geturl.Substring(qpos) : "";
						if (qpos>=0) { geturl=geturl.Substring(0,qpos); }
						UriBuilder ub=new UriBuilder(httprequest.RequestUri.Scheme, httprequest.RequestUri.Host, 
                        // next line forces a URI reload with full absolute path regardless of the RegEx
                            httprequest.RequestUri.Port, geturl, extra); 
						geturl=ub.ToString();
					} else {
						// Falls back to the absolute-link group; an empty value ends the while
						// loop.
						geturl=next.Groups["abshref"].Value;
					}
				}
				geturl="";
			} catch (Exception ex) {
				this.ScrapeError=true;
				this.ScrapeErrorText=ex.ToString();
			} finally {
				if (sr!=null) { sr.Close(); sr=null;}
				if (httpresponse!=null) { httpresponse.Close(); httpresponse=null; }
				if (httprequest!=null) { httprequest=null; }
			}
			this.Scraping=false;
			lastresults=(Results[])al.ToArray(typeof(Results));
		}

		/// <summary>
		/// Null until a DoScrape call on this instance finishes; afterwards, the array from the
		/// latest run.
		/// </summary>
		public Results[] GetResultList() {
			return lastresults;
		}

        /// <summary>
        /// Makes one request to KeywordSuggestionURL and records each match's keyword and count
        /// groups with a running rank. Here a Depth of 0 means no limit.
        /// </summary>
        public void DoKeywordSuggestionScrape() {
			Scraping=true;
			ArrayList al=new ArrayList();
			StreamReader sr=null;
			HttpWebRequest httprequest=null;
			HttpWebResponse httpresponse=null;
			string geturl=KeywordSuggestionURL.Replace("[KEYWORDS]",HttpUtility.UrlEncode(this.Keywords)).Replace("[DEPTH]",this.Depth.ToString());
			int cnt=0;
			this.MatchesFound=0;
			string useragent = useragentStrings[randWaiting.Next(useragentStrings.Length - 1)];
			string referer= "http://www.google.com";
			try { 
				WaitMyTurn(this.Name);
				httprequest=(HttpWebRequest)HttpWebRequest.Create(geturl);
				httprequest.AllowAutoRedirect=true;
				httprequest.Method="GET";
				httprequest.Referer = referer;
                httprequest.Timeout = 90000;
				httprequest.UserAgent = useragent;
				httpresponse=(HttpWebResponse)httprequest.GetResponse();
				referer = geturl;
				sr=new StreamReader(httpresponse.GetResponseStream());
				string s=sr.ReadToEnd();
				sr.Close();
				sr=null;
				foreach (Match m in rxKeywordSuggestion.Matches(s)) {
					cnt++; //computes the numbers of keywords in the search engine response
					this.MatchesFound++; //used by KeywordSuggestion keoption
					KeywordSuggestionResults row=new KeywordSuggestionResults();
					row.Rank=cnt;
					row.Keyword=StripTags(m.Groups["keyword"].Value);
					row.Count=DataHelper.SafeInt(m.Groups["count"].Value);
					al.Add(row);
					if (cnt>=this.Depth && this.Depth!=0) { break; }
				}
			} catch (Exception ex) {
				this.ScrapeError=true;
				this.ScrapeErrorText=ex.ToString();
			} finally {
				if (sr!=null) { sr.Close(); sr=null;}
				if (httpresponse!=null) { httpresponse.Close(); httpresponse=null; }
				if (httprequest!=null) { httprequest=null; }
			}
			this.Scraping=false;
			lastKeywordSuggestionResults=(KeywordSuggestionResults[])al.ToArray(typeof(KeywordSuggestionResults));
		}

		public KeywordSuggestionResults[] GetKeywordSuggestionResultList() {
			return lastKeywordSuggestionResults;
		}

        /// <summary>
        /// Treats Keywords as a semicolon-separated list, skips blank entries and makes one paced
        /// request per entry. Each fetched entry yields exactly one row: the val group of the first
        /// match, or a count of 0 when nothing matches. A failing entry adds no row and is not
        /// counted in MatchesFound; the error fields are set and the loop goes on to the next
        /// entry.
        /// </summary>
        public void DoLinkPopularityScrape() {
			Scraping=true;
			ArrayList al=new ArrayList();
			this.MatchesFound=0;
            foreach (string keyword in this.Keywords.Split(';'))
            {
            if (keyword.Trim().Length==0) { continue; }
            StreamReader sr=null;
			HttpWebRequest httprequest=null;
			HttpWebResponse httpresponse=null;
			string geturl=LinkCheckingURL.Replace("[KEYWORDS]",HttpUtility.UrlEncode(keyword)).Replace("[DEPTH]",this.Depth.ToString());
			int cnt=0;
			string useragent = useragentStrings[randWaiting.Next(useragentStrings.Length - 1)];
			string referer= "http://www.google.com";
			try { 
				WaitMyTurn(this.Name);
				httprequest=(HttpWebRequest)HttpWebRequest.Create(geturl);
				httprequest.AllowAutoRedirect=true;
				httprequest.Method="GET";
				httprequest.Referer = referer;
                httprequest.Timeout = 90000;
				httprequest.UserAgent = useragent;
				httpresponse=(HttpWebResponse)httprequest.GetResponse();
				referer = geturl;
				sr=new StreamReader(httpresponse.GetResponseStream());
				string s=sr.ReadToEnd();
				sr.Close();
				sr=null;
				foreach (Match m in rxLinkChecking.Matches(s)) {
					cnt++; //computes the numbers of keywords in the search engine response
					LinkPopularityResults row=new LinkPopularityResults();
					row.URL=keyword;
					row.Count=DataHelper.SafeInt(m.Groups["val"].Value);
					al.Add(row);
					break;
				}
				if (cnt==0) {
					LinkPopularityResults row1=new LinkPopularityResults();
					row1.URL=keyword;
					row1.Count = 0;
					al.Add(row1);
				}
					this.MatchesFound++; //used by KeywordSuggestion keoption
   			} catch (Exception ex) {
				this.ScrapeError=true;
				this.ScrapeErrorText=ex.ToString();
			} finally {
				if (sr!=null) { sr.Close(); sr=null;}
				if (httpresponse!=null) { httpresponse.Close(); httpresponse=null; }
				if (httprequest!=null) { httprequest=null; }
			}
            }
			this.Scraping=false;
			lastLinkPopularityResults=(LinkPopularityResults[])al.ToArray(typeof(LinkPopularityResults));
		}

		public LinkPopularityResults[] GetLinkPopularityResultList() {
			return lastLinkPopularityResults;
		}
	}
}
