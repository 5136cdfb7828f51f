using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The running program, started the way start.sh starts it (service stand-in, FastCGI, nginx),
	/// on free ports, over a copy of the web root so that each run begins with a new config store.
	/// Before the start the store gets its one site (the free edition allows one): SiteId, with a log
	/// folder of two days of W3C logs (LogLines) and its site administrator; the program sends it
	/// to the service on its first pass. The first-run and site administrator's wizards are done.
	/// </summary>
	public class WebAppFixture : IDisposable
	{
		public const int SiteId = 1;
		public const string SiteAdmin = "siteadmin";
		public const string SiteAdminPassword = "secret";
		public static readonly DateTime Day1 = DateTime.Today.AddDays(-2), Day2 = DateTime.Today.AddDays(-1);
		public readonly string LogFolder = Path.Combine(Path.GetTempPath(), "sslogs" + Guid.NewGuid().ToString("N"));
		public readonly string StatsFolder = Path.Combine(Path.GetTempPath(), "ssstats" + Guid.NewGuid().ToString("N"));

		/// <summary>The W3C lines of the site's logs: date, page, client IP, user agent, referrer, status, bytes.</summary>
		public static readonly string[][] LogLines =
		{
			new[] { Day1.ToString("yyyy-MM-dd"), "/index.html", "10.0.0.1", "Mozilla/5.0", "http://www.google.com/search?q=web+stats", "200", "1000" },
			new[] { Day1.ToString("yyyy-MM-dd"), "/about.html", "10.0.0.1", "Mozilla/5.0", "-", "200", "500" },
			new[] { Day1.ToString("yyyy-MM-dd"), "/index.html", "10.0.0.2", "Mozilla/5.0", "http://www.example.org/links.html", "200", "1000" },
			new[] { Day2.ToString("yyyy-MM-dd"), "/index.html", "10.0.0.3", "Mozilla/5.0", "-", "200", "1000" },
			new[] { Day2.ToString("yyyy-MM-dd"), "/products.html", "10.0.0.3", "Mozilla/5.0", "http://www.example.org/links.html", "200", "2000" },
			new[] { Day2.ToString("yyyy-MM-dd"), "/about.html", "10.0.0.9", "Googlebot/2.1", "-", "200", "500" },
			new[] { Day2.ToString("yyyy-MM-dd"), "/missing.html", "10.0.0.3", "Mozilla/5.0", "-", "404", "100" }
		};

		protected virtual bool WithSite { get { return true; } }

		public static readonly string RepoRoot = FindRepoRoot();
		public readonly string WebRoot = Path.Combine(Path.GetTempPath(), "ssweb" + Guid.NewGuid().ToString("N"));
		public readonly int Port = Tests.Ftp.FtpServerFixture.FreePort();
		private readonly Process start;

		public WebAppFixture()
		{
			CopyFolder(Path.Combine(RepoRoot, "SSWeb/src/SSWeb"), WebRoot);
			foreach (string f in Directory.GetFiles(Path.Combine(WebRoot, "App_Data/Config"), "*.xml", SearchOption.AllDirectories))
				if (Path.GetFileName(f).StartsWith("AppConfig") || Path.GetFileName(f).StartsWith("Site"))
					File.Delete(f);
			if (WithSite)
				AddSite();
			var psi = new ProcessStartInfo("/bin/bash", "-c \"exec setsid bash start.sh\"")
			{
				WorkingDirectory = RepoRoot,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			psi.EnvironmentVariables["WEBROOT"] = WebRoot;
			psi.EnvironmentVariables["PORT"] = Port.ToString();
			psi.EnvironmentVariables["FCGI_PORT"] = Tests.Ftp.FtpServerFixture.FreePort().ToString();
			psi.EnvironmentVariables["NOBUILD"] = "1";
			psi.EnvironmentVariables["SERVICE_SETTINGS"] = Path.Combine(WebRoot, "App_Data/ServiceSettings.txt");
			start = Process.Start(psi);
			start.OutputDataReceived += (s, e) => { };
			start.ErrorDataReceived += (s, e) => { };
			start.BeginOutputReadLine();
			start.BeginErrorReadLine();
			var client = NewClient();
			for (int i = 0; i < 120; i++)
			{
				try
				{
					if (client.Get("Login.aspx").Contains("txtPassword"))
					{
						if (WithSite)
							WaitForSitePush();
						return;
					}
				}
				catch (Exception) { }
				Thread.Sleep(1000);
			}
			throw new InvalidOperationException("The program did not start");
		}

		/// <summary>
		/// Writes the site, its settings and its site administrator through the config store, and
		/// its logs, before the program starts.
		/// </summary>
		private void AddSite()
		{
			Directory.CreateDirectory(LogFolder);
			Directory.CreateDirectory(StatsFolder);
			foreach (var day in new[] { Day1, Day2 })
			{
				var text = new System.Text.StringBuilder("#Software: Microsoft Internet Information Services 6.0\n#Version: 1.0\n");
				text.Append("#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) cs(Referer) sc-status sc-substatus sc-win32-status sc-bytes\n");
				int second = 0;
				foreach (string[] l in LogLines)
					if (l[0] == day.ToString("yyyy-MM-dd"))
						text.AppendFormat("{0} 10:00:{1:00} 127.0.0.1 GET {2} - 80 - {3} {4} {5} {6} 0 0 {7}\n", l[0], second++, l[1], l[2], l[3], l[4], l[5], l[6]);
				File.WriteAllText(Path.Combine(LogFolder, "ex" + day.ToString("yyMMdd") + ".log"), text.ToString());
			}

			// The store keeps its files in statics and caches: it is written from a domain of its own.
			AppDomain domain = AppDomain.CreateDomain("seed", null, AppDomain.CurrentDomain.SetupInformation);
			domain.SetData("config", Path.Combine(WebRoot, "App_Data/Config/"));
			domain.SetData("logs", LogFolder);
			domain.SetData("stats", StatsFolder);
			domain.DoCallBack(WriteSite);
			AppDomain.Unload(domain);
		}

		private static void WriteSite()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			string config = (string)domain.GetData("config");
			SmarterStats.Config.AppConfigFile.AppConfigFilename = config + "AppConfig.xml";
			SmarterStats.Config.SiteConfigFile.SiteConfigFileFormatString = config + "Sites/Site{0}.xml";
			SmarterStats.Config.ConfigServer.AddLocalHost();
			var app = SmarterStats.Config.AppConfigFile.Settings;
			app.WelcomeWizardProgress = 6;
			SmarterStats.Config.AppConfigFile.Settings = app;
			new SmarterStats.Config.ConfigSite { ID = SiteId, ServerID = SmarterStats.Config.ConfigServer.GetAll()[0].ID, Name = "www.example.com" }.Save();
			var settings = SmarterStats.Config.ConfigSiteSettings.GetOne(SiteId);
			settings.ServerID = SmarterStats.Config.ConfigServer.GetAll()[0].ID;
			settings.DomainName = "www.example.com";
			settings.LogFilePath = (string)domain.GetData("logs");
			settings.SmarterLogPath = (string)domain.GetData("stats");
			settings.Save();
			new SmarterStats.Config.ConfigUser { SiteID = SiteId, UserName = SiteAdmin, Password = SiteAdminPassword, SecurityLevel = "Admin", IsSiteOwner = true, WizardStep = 2 }.Save();
		}

		/// <summary>The program sends its sites to the service 15 s after it starts.</summary>
		private void WaitForSitePush()
		{
			string log = Path.Combine(WebRoot, "App_Data/Logs/ServiceCommunication.log");
			for (int i = 0; i < 60 && !(File.Exists(log) && File.ReadAllText(log).Contains("Sending site list")); i++)
				Thread.Sleep(1000);
			Thread.Sleep(3000);
		}

		public WebClientSession NewClient()
		{
			return new WebClientSession("http://127.0.0.1:" + Port + "/");
		}

		public string ConfigPath(string name)
		{
			return Path.Combine(WebRoot, "App_Data/Config", name);
		}

		private static string FindRepoRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "start.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		private static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
				CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
		}

		public void Dispose()
		{
			try
			{
				// start.sh runs in its own process group (setsid): ending the group stops the
				// service, FastCGI and nginx with it.
				Process.Start("/bin/kill", "-TERM -- -" + start.Id).WaitForExit();
				start.WaitForExit(10000);
			}
			catch { }
			foreach (string d in new[] { WebRoot, LogFolder, StatsFolder })
				try { Directory.Delete(d, true); } catch { }
		}
	}

	/// <summary>The running program with no site yet (the first-run wizard, adding the first site).</summary>
	public class EmptyWebAppFixture : WebAppFixture
	{
		protected override bool WithSite { get { return false; } }
	}

	[CollectionDefinition("WebAppEmpty")]
	public class EmptyWebAppCollection : ICollectionFixture<EmptyWebAppFixture>
	{
	}

	[CollectionDefinition("WebApp")]
	public class WebAppCollection : ICollectionFixture<WebAppFixture>
	{
	}

	/// <summary>
	/// A browser session over HTTP: keeps cookies, gets pages and posts a page's form back with its
	/// hidden fields, the way the browser does.
	/// </summary>
	public class WebClientSession
	{
		private readonly HttpClient http;
		public string LastUrl;

		public WebClientSession(string baseUrl)
		{
			http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
			http.BaseAddress = new Uri(baseUrl);
			http.Timeout = TimeSpan.FromSeconds(120);
		}

		public string Get(string path)
		{
			var response = http.GetAsync(path).Result;
			LastUrl = response.RequestMessage.RequestUri.ToString();
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		/// Posts the form of page (the HTML got from path) back, with its hidden and named text
		/// fields, changed by fields (keys match the end of a field's name), and the event target.
		/// </summary>
		public string PostBack(string path, string page, IDictionary<string, string> fields, string eventTarget = "")
		{
			var data = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(page, "<input[^>]*type=\"(?:hidden|text|password)\"[^>]*>"))
			{
				string name = Attr(m.Value, "name");
				if (name != null)
					data[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? "");
			}
			foreach (var f in fields)
			{
				string key = FieldName(page, f.Key) ?? f.Key;
				data[key] = f.Value;
			}
			if (eventTarget.Length > 0)
				data["__EVENTTARGET"] = FieldName(page, eventTarget) ?? eventTarget;
			var response = http.PostAsync(path, new FormUrlEncodedContent(data)).Result;
			LastUrl = response.RequestMessage.RequestUri.ToString();
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>The full name of the page's field whose name ends with the control ID.</summary>
		public static string FieldName(string page, string id)
		{
			Match m = Regex.Match(page, "name=\"([^\"]*[$:]" + Regex.Escape(id) + ")\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		private static string Attr(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		public string Login(string site, string user, string password)
		{
			string page = Get("Login.aspx");
			return PostBack("Login.aspx", page, new Dictionary<string, string>
			{
				{ "txtSite", site }, { "txtUsername", user }, { "txtPassword", password }, { "btnLogin", "Log In" }
			});
		}
	}
}
