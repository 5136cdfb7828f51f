/*
 * Drives the site admin pages over HTTP with a logged-in client session. Each step GETs a page and
 * then posts it back, using the postback target found in the HTML, a field value or an explicit
 * control ID. The test then checks the tip text, where the browser was redirected, and the config
 * files the web app writes. The first class runs against an app with no site and deletes every
 * site it adds, even when an assertion fails. The second class runs against an app that already
 * holds site 1 and covers the license limit, the folder browser, the IIS site import and the
 * change-server popup. Target, Backslashed and Tip are static so that both classes can share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// Admin/frmSite in a program with no site yet: the admin adds a site with a log folder of two
	/// days of W3C logs (after a mistake the page refuses), the service reads them, the admin edits it
	/// and pauses or disables it; a site whose logs come by FTP, with the FTP test and the FTP
	/// folder browser on a local FTP server. Each test deletes its site again.
	/// </summary>
	[Collection("WebAppEmpty")]
	public class AdminSiteTests
	{
		private readonly EmptyWebAppFixture app;

		public AdminSiteTests(EmptyWebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>The event target of a control that posts back (ButtonBarIcon, tree, ...).</summary>
		public static string Target(string page, string id)
		{
			// This captures the full postback name ending in $id, whether the quote is literal or
			// encoded as &#39;; for example __doPostBack('ctl00$MPH$btnSave','') gives
			// ctl00$MPH$btnSave. If nothing matches, it returns an empty string.
			return Regex.Match(page, "__doPostBack\\((?:'|&#39;)([^'&]*\\$" + id + ")(?:'|&#39;)").Groups[1].Value;
		}

		/// <summary>A path as frmSite takes it: with backslashes (Mono maps them, MONO_IOMAP).</summary>
		public static string Backslashed(string path)
		{
			// This always adds a trailing backslash, so "/tmp/logs" becomes "\tmp\logs\".
			return path.Replace('/', '\\') + "\\";
		}

		/// <summary>The tip text (success or failure) the page shows.</summary>
		public static string Tip(string page)
		{
			// This skips the icon image and one space, then takes the text up to the next tag and
			// decodes HTML entities. It returns an empty string when the page shows no tip.
			return WebUtility.HtmlDecode(Regex.Match(page, "class=\"TipText(?:Success|Failure)\"><img[^>]*> ([^<]*)</div>").Groups[1].Value);
		}

		/// <summary>
		/// Posts frmSite's add form with a site administrator and the fields given; returns the new
		/// site's ID.
		/// </summary>
		private int AddSite(WebClientSession browser, Dictionary<string, string> fields)
		{
			string page = browser.Get("Admin/frmSite.aspx");
			// This reads the site ID the form proposes, from the txtSiteId input, whose value
			// attribute comes before its name.
			int id = int.Parse(Regex.Match(page, "value=\"(\\d+)\" name=\"[^\"]*txtSiteId\"").Groups[1].Value);
			// These entries overwrite any the caller set, so every added site gets the owner
			// "owner" with password "secret".
			fields["txtAdminNewUserName"] = "owner";
			fields["txtAdminNewPassword"] = "secret";
			fields["txtSmarterLogDirectory"] = Backslashed(app.StatsFolder);
			Directory.CreateDirectory(app.StatsFolder);
			string added = browser.PostBack("Admin/frmSite.aspx", page, fields, Target(page, "btnSave"));
			// A save that works redirects to the site list; if it does not, the page's tip becomes
			// the failure message.
			Assert.True(browser.LastUrl.EndsWith("/Admin/frmSites.aspx"), Tip(added));
			return id;
		}

		private string LogFolderWithTwoDays()
		{
			// Each day gets a file named ex followed by its yyMMdd date and .log. The file holds a
			// W3C header and one GET request dated that day.
			string folder = Path.Combine(Path.GetTempPath(), "sslogs" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			foreach (var day in new[] { WebAppFixture.Day1, WebAppFixture.Day2 })
				File.WriteAllText(Path.Combine(folder, "ex" + day.ToString("yyMMdd") + ".log"),
					"#Software: Microsoft Internet Information Services 6.0\n#Version: 1.0\n#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) cs(Referer) sc-status sc-substatus sc-win32-status sc-bytes\n"
					+ day.ToString("yyyy-MM-dd") + " 10:00:00 127.0.0.1 GET /index.html - 80 - 10.0.0.1 Mozilla/5.0 - 200 0 0 1000\n");
			return folder;
		}

		private void DeleteSite(WebClientSession browser, int id)
		{
			// The site's files are kept, and the service's reply is not checked.
			browser.Get("Services/SiteAdmin.asmx/DeleteSite?authUserName=admin&authPassword=admin&DeleteFiles=false&SiteID=" + id);
		}

		[Fact]
		public void AddsSiteWithLocalLogs()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string logs = LogFolderWithTwoDays();
			// The ID starts at 0 so that the finally block can still run if the add fails before
			// an ID is known.
			int id = 0;
			try
			{
				string page = browser.Get("Admin/frmSite.aspx");
				// A blank site name is refused, and no Site1.xml is written.
				page = browser.PostBack("Admin/frmSite.aspx", page, new Dictionary<string, string> { { "txtDomainName", "" } }, Target(page, "btnSave"));
				Assert.Equal("The site name may not be blank.", Tip(page));
				Assert.False(File.Exists(app.ConfigPath("Sites/Site1.xml")));

				page = browser.Get("Admin/frmSite.aspx");
				// Every other field is valid here, so the only reason to refuse is the site ID of
				// 0.
				page = browser.PostBack("Admin/frmSite.aspx", page, new Dictionary<string, string>
				{
					{ "txtSiteId", "0" }, { "txtDomainName", "www.zero.example" }, { "txtAdminNewUserName", "owner" }, { "txtAdminNewPassword", "secret" },
					{ "txtLogFileDirectory", Backslashed(logs) }, { "txtSmarterLogDirectory", Backslashed(app.StatsFolder) }
				}, Target(page, "btnSave"));
				Assert.Equal("The site ID is not valid.", Tip(page));
				Assert.False(File.Exists(app.ConfigPath("Sites/Site0.xml")));

				id = AddSite(browser, new Dictionary<string, string> { { "txtDomainName", "www.added.example" }, { "txtLogFileDirectory", Backslashed(logs) } });
				Assert.EndsWith("/Admin/frmSites.aspx", browser.LastUrl);
				// The site's name goes into AppConfig.xml, and its log folder goes into its own
				// site file.
				Assert.Contains("<SiteName>www.added.example</SiteName>", File.ReadAllText(app.ConfigPath("AppConfig.xml")));
				Assert.Contains(Path.GetFileName(logs), File.ReadAllText(app.ConfigPath("Sites/Site" + id + ".xml")));

				// The site list shows it; the service has read its two days of logs (logs imported).
				Assert.Contains("www.added.example", browser.Get("Admin/frmSites.aspx"));
				string imported = "";
				// The sleep is in the loop's step, so the first fetch happens at once. After that
				// it polls up to 20 times, 500 ms apart, until the second day's file is listed.
				for (int i = 0; i < 20 && !imported.Contains("ex" + WebAppFixture.Day2.ToString("yyMMdd") + ".log"); i++, System.Threading.Thread.Sleep(500))
					imported = browser.Get("Admin/frmLogsImported.aspx?SiteID=" + id);
				Assert.Contains("ex" + WebAppFixture.Day1.ToString("yyMMdd") + ".log", imported);
				Assert.Contains("ex" + WebAppFixture.Day2.ToString("yyMMdd") + ".log", imported);
			}
			finally
			{
				DeleteSite(browser, id);
				Directory.Delete(logs, true);
			}
		}

		[Fact]
		public void SiteWithoutLogsTellsItsOwnerNothingIsImported()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string logs = Path.Combine(Path.GetTempPath(), "sslogs" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(logs);
			int id = AddSite(browser, new Dictionary<string, string> { { "txtDomainName", "www.empty.example" }, { "txtLogFileDirectory", Backslashed(logs) } });
			try
			{
				var owner = app.NewClient();
				// The site owner logs in with the site ID where the admin uses ADMIN.
				owner.Login(id.ToString(), "owner", "secret");
				// An empty log folder means nothing is imported, and the owner's welcome page says
				// so.
				Assert.Contains("No log data has been imported for this site yet.", owner.Get("Client/frmCustomerWelcome.aspx"));
			}
			finally
			{
				DeleteSite(browser, id);
				Directory.Delete(logs, true);
			}
		}

		/// <summary>
		/// Each row pairs a status option with the CurrentAction that the site file must then hold.
		/// </summary>
		[Theory]
		[InlineData("Pause", "paused")]
		[InlineData("Stop", "disabled")]
		public void EditsSiteAndItsStatus(string status, string action)
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string logs = LogFolderWithTwoDays();
			int id = AddSite(browser, new Dictionary<string, string> { { "txtDomainName", "www.edited.example" }, { "txtLogFileDirectory", Backslashed(logs) } });
			try
			{
				string url = "Admin/frmSite.aspx?SiteId=" + id;
				string page = browser.Get(url);
				Assert.Contains("value=\"www.edited.example\"", page);
				// The page shows the log folder HTML-encoded and without the trailing backslash
				// that Backslashed adds.
				Assert.Contains(WebUtility.HtmlEncode(Backslashed(logs).TrimEnd('\\')), page);

				string saved = browser.PostBack(url, page, new Dictionary<string, string>
				{
					{ "txtDomainName", "www.renamed.example" }, { "lstStatus", status }, { "SiteAdmin", "rbUseExistingUser" }
				}, Target(page, "btnSave"));
				Assert.True(browser.LastUrl.EndsWith("/Admin/frmSites.aspx"), Tip(saved));
				string site = File.ReadAllText(app.ConfigPath("Sites/Site" + id + ".xml"));
				Assert.Contains("<DomainName>www.renamed.example</DomainName>", site);
				Assert.Contains("<CurrentAction>" + action + "</CurrentAction>", site);
				Assert.Contains("<SiteName>www.renamed.example</SiteName>", File.ReadAllText(app.ConfigPath("AppConfig.xml")));

				page = browser.Get(url);
				Assert.Contains("value=\"www.renamed.example\"", page);
				// Reloading the page must show the saved status as the selected option.
				Assert.Contains("<option selected=\"selected\" value=\"" + status + "\">", page);
			}
			finally
			{
				DeleteSite(browser, id);
				Directory.Delete(logs, true);
			}
		}

		[Fact]
		public void AddsSiteWithFtpLogs()
		{
			// The FTP server lives only for this test; disposing it stops the server.
			using (var ftp = new Tests.Ftp.FtpServerFixture())
			{
				Directory.CreateDirectory(Path.Combine(ftp.Folder, "W3SVC1"));
				// This file holds only a header line; the checks below only need it to be in the
				// folder.
				File.WriteAllText(Path.Combine(ftp.Folder, "W3SVC1", "ex" + WebAppFixture.Day1.ToString("yyMMdd") + ".log"), "#Version: 1.0\n");
				var browser = app.NewClient();
				browser.Login("ADMIN", "admin", "admin");
				var fields = new Dictionary<string, string>
				{
					{ "txtDomainName", "www.ftp.example" }, { "lstLogLocation", "FTP" }, { "lstLogFormat", "W3Cex" }, { "txtFtpServer", "127.0.0.1" },
					{ "txtFtpPort", ftp.Port.ToString() }, { "txtFtpUsername", Tests.Ftp.FtpServerFixture.User }, { "txtFtpPassword", "wrong" }, { "txtFtpDirectory", "/W3SVC1" }
				};
				string page = browser.Get("Admin/frmSite.aspx");
				// The test button is posted as a submit field rather than through __doPostBack.
				// With the wrong password the connection test fails.
				page = browser.PostBack("Admin/frmSite.aspx", page, new Dictionary<string, string>(fields) { { "btnFtpTestButton", "Test" } });
				Assert.Equal("Could not connect to the FTP server.", Tip(page));

				// The folder browser (as frmSite opens it, the password posted) lists the folders of the FTP server.
				string browse = string.Format("Admin/Popups/frmFtpFileBrowser.aspx?server=127.0.0.1&port={0}&username={1}&WildCard=*.log",
					ftp.Port, Tests.Ftp.FtpServerFixture.User);
				// The first post has no earlier page, so it carries only the password, as frmSite
				// sends it.
				string tree = browser.PostBack(browse, "", new Dictionary<string, string> { { "Password", Tests.Ftp.FtpServerFixture.Password } });
				// The event argument "0" expands the tree's root node.
				tree = browser.PostBack(browse, tree, new Dictionary<string, string> { { "__EVENTARGUMENT", "0" } }, Target(tree, "tvFtpFileBrowser"));
				Assert.Contains("data-value=\"/W3SVC1\"", tree);

				// The add itself uses the right password; the wrong one was only for the failed
				// test above.
				fields["txtFtpPassword"] = Tests.Ftp.FtpServerFixture.Password;
				int id = AddSite(browser, fields);
				try
				{
					string site = File.ReadAllText(app.ConfigPath("Sites/Site" + id + ".xml"));
					// Singleline lets .* span line breaks, so the whole LogSource_FTP element is
					// taken.
					string source = Regex.Match(site, "<LogSource_FTP>.*</LogSource_FTP>", RegexOptions.Singleline).Value;
					foreach (string value in new[] { "<Enabled>True</Enabled>", "<Server>127.0.0.1</Server>", "<Port>" + ftp.Port + "</Port>", "<Path>/W3SVC1</Path>" })
						Assert.Contains(value, source);
				}
				finally
				{
					DeleteSite(browser, id);
				}
			}
		}
	}

	/// <summary>
	/// Admin/frmSite and its popups in the program that holds its one site: a second site is
	/// refused (the free edition's one site); the stats server's folders, its IIS sites and its
	/// server list open from the site.
	/// </summary>
	[Collection("WebApp")]
	public class AdminSitePopupTests
	{
		private readonly WebAppFixture app;

		public AdminSitePopupTests(WebAppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public void SecondSiteIsRefused()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string page = browser.Get("Admin/frmSite.aspx");
			page = browser.PostBack("Admin/frmSite.aspx", page, new Dictionary<string, string>
			{
				{ "txtDomainName", "www.second.example" }, { "txtAdminNewUserName", "owner" }, { "txtAdminNewPassword", "secret" },
				{ "txtLogFileDirectory", AdminSiteTests.Backslashed(app.LogFolder) }, { "txtSmarterLogDirectory", AdminSiteTests.Backslashed(app.StatsFolder) }
			}, AdminSiteTests.Target(page, "btnSave"));
			// The license refusal shows as a tip, and AppConfig.xml does not gain the new site
			// name.
			Assert.Equal("Your license allows no more sites.", AdminSiteTests.Tip(page));
			Assert.DoesNotContain("www.second.example", File.ReadAllText(app.ConfigPath("AppConfig.xml")));
		}

		[Fact]
		public void BrowsesServerFolders()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			const string url = "Admin/Popups/frmRemoteFileBrowser.aspx?serverId=1";
			string tree = browser.Get(url);
			// The path starts at the root "\" and gets one folder longer each pass. Each pass
			// finds the node whose data-value is the current path, and posts the number after _n
			// (such as 0_1) to expand it. For a log folder of /tmp/logs, the loop expands "\" and
			// then "\tmp", which brings up "\tmp\logs".
			string path = "\\";
			// From the root down to the site's log folder, expanding one folder at a time; the
			// folders come in the site screen's form, with backslashes.
			foreach (string folder in app.LogFolder.Trim('/').Split('/'))
			{
				string node = Regex.Match(tree, "_n([0-9_]+)\" data-value=\"" + Regex.Escape(path) + "\"").Groups[1].Value;
				Assert.NotEqual("", node);
				tree = browser.PostBack(url, tree, new Dictionary<string, string> { { "__EVENTARGUMENT", node } }, AdminSiteTests.Target(tree, "tvRemoteFolderBrowser"));
				path = path.TrimEnd('\\') + "\\" + folder;
			}
			Assert.Contains("data-value=\"" + app.LogFolder.Replace('/', '\\') + "\"", tree);
		}

		[Fact]
		public void ImportsSettingsOfIISSite()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			// frmSite opens the popup for the site's server.
			string page = browser.Get("Admin/frmSite.aspx?SiteId=1");
			// The button's postback replies with script that calls IISSettingsImportPopup with the
			// server ID, which the next line takes for the popup URL.
			string opened = browser.PostBack("Admin/frmSite.aspx?SiteId=1", page, new Dictionary<string, string>(), AdminSiteTests.Target(page, "btnImportSettingsFromIIS"));
			string url = "Admin/Popups/frmPopupIISSiteList.aspx?serverId=" + Regex.Match(opened, "IISSettingsImportPopup\\('([^']*)'\\)").Groups[1].Value;
			// Before IISSites.xml exists, the server has no IIS site list to offer.
			Assert.Equal("The server has no IIS site list.", AdminSiteTests.Tip(browser.Get(url)));

			// The stub stats service reads this file from its build output folder; the finally
			// block deletes it so that later tests again see no list.
			string file = Path.Combine(WebAppFixture.RepoRoot, "stubs/StatsService/bin/Debug/net48/IISSites.xml");
			File.WriteAllText(file, "<sites><site id=\"1\" siteName=\"Default Web Site\" defaultDocs=\"default.htm index.htm\" logPath=\"D:\\Logs\\W3SVC1\" hostHeaders=\"www.example.com\" />"
				+ "<site id=\"2\" siteName=\"Shop\" defaultDocs=\"index.html\" logPath=\"D:\\Logs\\W3SVC2\" hostHeaders=\"\" /></sites>");
			try
			{
				string list = browser.Get(url);
				Match shop = Regex.Match(list, "<option value=\"([^\"]*)\">Shop</option>");
				Assert.True(shop.Success);
				// The option value is HTML-decoded so that it is posted as the browser would send
				// it.
				string picked = browser.PostBack(url, list, new Dictionary<string, string> { { "lstSites", WebUtility.HtmlDecode(shop.Groups[1].Value) } }, AdminSiteTests.Target(list, "btnOK"));
				// The settings come back as a script string with doubled backslashes, which are
				// turned back into single ones.
				string settings = Regex.Match(picked, "frmPopupIISSIteList_OK\\('([^']*)'\\)").Groups[1].Value.Replace("\\\\", "\\");
				Assert.Contains("logPath=D:\\Logs\\W3SVC2", settings);

				// frmSite takes the log folder and default documents of the site picked.
				page = browser.PostBack("Admin/frmSite.aspx?SiteId=1", page, new Dictionary<string, string> { { "txtImportedSettingsFromIIS", settings } }, "ctl00$MPH$btnApplyIISImportSettings");
				Assert.Matches("value=\"D:\\\\Logs\\\\W3SVC2\" name=\"[^\"]*txtLogFileDirectory\"", page);
				// The default document is taken from the picked Shop site.
				Assert.Matches("txtDefaultDocument\"[^>]*>\\s*index.html<", page);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ChangesServerOfSite()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			const string url = "Admin/frmSite.aspx?SiteId=1";
			string page = browser.Get(url);
			string opened = browser.PostBack(url, page, new Dictionary<string, string>(), AdminSiteTests.Target(page, "btnChangeServer"));
			// The popup's relative URL is taken from the script call that opens the window.
			string popup = Regex.Match(opened, "ShowGenericRadWindow\\(\"[^\"]*/(admin/popups/frmServerChange.aspx\\?[^\"]*)\"").Groups[1].Value;
			Assert.Equal("admin/popups/frmServerChange.aspx?siteId=1&server=localhost", popup);

			string list = browser.Get(popup);
			// The store holds only one server, so the list has exactly one option and it is
			// selected.
			Assert.Single(Regex.Matches(list, "<option"));
			Assert.Contains("<option selected=\"selected\" value=\"1\">localhost</option>", list);
			// OK replies with script that calls btnOK_Click, which closes the popup on the page.
			Assert.Contains("btnOK_Click();", browser.PostBack(popup, list, new Dictionary<string, string>(), AdminSiteTests.Target(list, "btnOk")));

			// The refresh is posted from the page state returned when the popup was opened.
			page = browser.PostBack(url, opened, new Dictionary<string, string>(), AdminSiteTests.Target(opened, "btnRefresh"));
			Assert.Contains("id=\"ctl00_MPH_lblServerName\">localhost<", page);
		}
	}
}
