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
	/// </summary>
	public sealed class WebAppFixture : IDisposable
	{
		public static readonly string RepoRoot = FindRepoRoot();
		public readonly string WebRoot = Path.Combine(Path.GetTempPath(), "ssweb" + Guid.NewGuid().ToString("N"));
		public readonly int Port = Tests.Ftp.FtpServerFixture.FreePort();
		private readonly Process start;

		public WebAppFixture()
		{
			CopyFolder(Path.Combine(RepoRoot, "006_SSWeb/src/SSWeb"), WebRoot);
			foreach (string f in Directory.GetFiles(Path.Combine(WebRoot, "App_Data/Config"), "*.xml"))
				if (Path.GetFileName(f).StartsWith("AppConfig") || Path.GetFileName(f).StartsWith("Site"))
					File.Delete(f);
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
						return;
				}
				catch (Exception) { }
				Thread.Sleep(1000);
			}
			throw new InvalidOperationException("The program did not start");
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
			try { Directory.Delete(WebRoot, true); } catch { }
		}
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
