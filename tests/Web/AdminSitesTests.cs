using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvbeDex.Common;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The site list (Admin/frmSites) and its actions, used by the system admin through the running
	/// program on its one seeded site: the list with the status the service gives, search and
	/// paging, the action menu's pages and popups, and what each of them does.
	/// </summary>
	[Collection("WebApp")]
	public class AdminSitesTests
	{
		private const string Sites = "Admin/frmSites.aspx";
		private readonly WebAppFixture app;

		public AdminSitesTests(WebAppFixture app)
		{
			this.app = app;
		}

		private WebClientSession Admin()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			return browser;
		}

		/// <summary>The status cells the page's script asks for (its page method SiteInfoLookup).</summary>
		public static string SiteInfoLookup(WebAppFixture app, int siteId)
		{
			using (var http = new HttpClient())
			{
				var body = new StringContent("{\"siteIds\":[" + siteId + "]}", Encoding.UTF8, "application/json");
				return http.PostAsync("http://127.0.0.1:" + app.Port + "/" + Sites + "/SiteInfoLookup", body).Result.Content.ReadAsStringAsync().Result;
			}
		}

		private string CurrentAction()
		{
			return Regex.Match(File.ReadAllText(app.ConfigPath("Sites/Site1.xml")), "<CurrentAction>([^<]*)</CurrentAction>").Groups[1].Value;
		}

		/// <summary>The service reads the logs again; the logs imported page takes its status back (idle).</summary>
		private string ImportedWhenDone(WebClientSession browser, string action)
		{
			string imported;
			int tries = 0;
			do
			{
				Thread.Sleep(500);
				imported = browser.Get("Admin/frmLogsImported.aspx?SiteID=1");
			}
			while (CurrentAction() == action && ++tries < 20);
			return imported;
		}

		/// <summary>The site administrator saves the site's time zone; the system admin has the logs imported again.</summary>
		private void ReimportInZone(WebClientSession browser, string zone)
		{
			var owner = app.NewClient();
			owner.Login(WebAppFixture.SiteId.ToString(), WebAppFixture.SiteAdmin, WebAppFixture.SiteAdminPassword);
			owner.PostBack("Client/frmImportSettings.aspx", owner.Get("Client/frmImportSettings.aspx"), new Dictionary<string, string> { { "lstTimeZone", zone } }, "ctl00$BPH$btnSave");
			const string popup = "Admin/frmReImport.aspx?SiteID=1";
			browser.PostBack(popup, browser.Get(popup), new Dictionary<string, string>(), "ctl00$BrPH$btnOk");
			ImportedWhenDone(browser, "reimporting");
		}

		[Fact]
		public void ListShowsTheSiteWithItsStatusFromTheService()
		{
			string page = Admin().Get(Sites);
			Assert.Contains("www.example.com", page);
			Assert.Contains("<span id=\"spnCurrently1\">", page);
			Assert.Contains("SiteInfoCallback([1]);", page);
			Assert.Contains("PageMethods", page);
			Assert.Contains("{\"status\":\"OK\",\"currently\":\"Idle\",\"siteId\":1}", SiteInfoLookup(app, WebAppFixture.SiteId));
		}

		[Fact]
		public void SearchAndPaging()
		{
			var browser = Admin();
			string page = browser.Get(Sites);
			string none = browser.PostBack(Sites, page, new Dictionary<string, string> { { "txtSearchString", "nosuchsite" } }, "ctl00$SPH$btnGo");
			Assert.DoesNotContain("www.example.com", none);
			Assert.Contains("1 site(s)", none);
			string found = browser.PostBack(Sites, none, new Dictionary<string, string> { { "txtSearchString", "Example" } }, "ctl00$SPH$btnGo");
			Assert.Contains("www.example.com", found);

			// The search is kept for the session; the pager shows the one page and binds it again.
			Assert.Contains("value=\"EXAMPLE\"", browser.Get(Sites));
			string paged = browser.PostBack(Sites, found, new Dictionary<string, string> { { "__EVENTARGUMENT", "0" } }, "ctl00$FPH$HyperPager1");
			Assert.Contains("<span class=\"PagerCurrent\">1</span>", paged);
			Assert.Contains("www.example.com", paged);
		}

		[Theory]
		[InlineData("Diagnostics", "/Admin/frmDiagnostics.aspx?SiteID=1", "Check the configuration files")]
		[InlineData("Reprocess Site", "/Admin/frmSites.aspx", "ShowGenericRadWindow(\"/Admin/frmReprocessSite.aspx?SiteID=1\"")]
		[InlineData("Re-import Site", "/Admin/frmSites.aspx", "ShowGenericRadWindow(\"/Admin/frmReImport.aspx?SiteID=1\"")]
		[InlineData("Move Site", "/Admin/frmSites.aspx", "www.example.com")]
		[InlineData("Logs Imported", "/Admin/frmLogsImported.aspx?SiteID=1", "Rows Processed")]
		public void ActionMenuOpensItsPage(string item, string url, string shown)
		{
			var browser = Admin();
			string page = browser.Get(Sites);
			string arg = Regex.Match(page, "__doPostBack\\(&#39;ctl00\\$BPH\\$mnuAction&#39;,&#39;([^&]*)&#39;\\)\">" + item + "<").Groups[1].Value;
			var fields = new Dictionary<string, string> { { "__EVENTARGUMENT", arg } };

			// With no site selected the list stays as it is.
			string unselected = browser.PostBack(Sites, page, fields, "ctl00$BPH$mnuAction");
			Assert.EndsWith("/Admin/frmSites.aspx", browser.LastUrl);
			Assert.DoesNotContain("ShowGenericRadWindow(\"", unselected);

			// The move page sends the free edition back to the list.
			fields["HyperGrid1SelectedIDs"] = "1";
			Assert.Contains(shown, browser.PostBack(Sites, page, fields, "ctl00$BPH$mnuAction"));
			Assert.EndsWith(url, browser.LastUrl);
		}

		[Theory]
		[InlineData("Admin/frmReprocessSite.aspx?SiteID=1", "Reprocess the statistics of www.example.com", "reprocessing")]
		[InlineData("Admin/frmReImport.aspx?SiteID=1", "Import all the logs of www.example.com again?", "reimporting")]
		public void ReprocessAndReimportSetTheActionTheServiceActsOn(string popup, string note, string action)
		{
			var browser = Admin();
			string page = browser.Get(popup);
			Assert.Contains(note, page);
			string done = browser.PostBack(popup, page, new Dictionary<string, string>(), "ctl00$BrPH$btnOk");
			Assert.Contains("btnOK_Click();", done);
			Assert.Equal(action, CurrentAction());

			string imported = ImportedWhenDone(browser, action);
			Assert.Equal("running", CurrentAction());
			Assert.Contains("ex" + WebAppFixture.Day1.ToString("yyMMdd") + ".log", imported);
		}

		[Fact]
		public void DiagnosticsShowsTheServiceAnswers()
		{
			const string diagnostics = "Admin/frmDiagnostics.aspx?SiteID=1";
			var browser = Admin();
			string page = browser.Get(diagnostics);
			Assert.Contains("www.example.com", page);
			var checks = new Dictionary<string, string> { { "chkXML", "on" }, { "chkSiteHistory", "on" }, { "chkZipFiles", "on" } };
			page = browser.PostBack(diagnostics, page, checks, "ctl00$BPH$btnStartCheck");

			// The page's timer asks for the results until the check is done.
			string results;
			int ticks = 0;
			do
			{
				Thread.Sleep(1000);
				results = browser.PostBack(diagnostics, page, new Dictionary<string, string>(), "ctl00$MPH$Timer1");
			}
			while (!results.Contains("No errors found.") && ++ticks < 10);
			Assert.Contains("No errors found.", results);
		}

		[Fact]
		public void LogsImportedListsTheImportedFiles()
		{
			const string imported = "Admin/frmLogsImported.aspx?SiteID=1";
			var browser = Admin();
			// In GMT the site's time is UTC: the site is read in GMT-12:00 here, and in GMT again after.
			ReimportInZone(browser, "0");
			try
			{
				string page = browser.Get(imported);
				string day1 = "ex" + WebAppFixture.Day1.ToString("yyMMdd") + ".log", day2 = "ex" + WebAppFixture.Day2.ToString("yyMMdd") + ".log";
				Assert.Matches(day1 + "</td><td class=\"ac\">[^<]+</td><td class=\"ac\">3</td>", page);
				// A file's last entry is its last hit (10:00:03 UTC), shown in the machine's time.
				string lastHit = DateTime.SpecifyKind(WebAppFixture.Day2.AddHours(10).AddSeconds(3), DateTimeKind.Utc).ToLocalTime().ToShortDateAndTimeString();
				Assert.Contains(day2 + "</td><td class=\"ac\">" + lastHit + "</td><td class=\"ac\">4</td>", page);

				string sorted = browser.PostBack(imported, page, new Dictionary<string, string> { { "__EVENTARGUMENT", "FileName desc" } }, "ctl00$MPH$HyperGrid1");
				Assert.True(sorted.IndexOf(day2) < sorted.IndexOf(day1));
				browser.PostBack(imported, sorted, new Dictionary<string, string>(), "ctl00$BPH$btnBack");
				Assert.EndsWith("/Admin/frmSites.aspx", browser.LastUrl);
			}
			finally
			{
				ReimportInZone(browser, "85");
			}
		}

		[Fact]
		public void ImpersonateLogsInAsTheSite()
		{
			var browser = Admin();
			string shell = browser.Get("Admin/Popups/frmImpersonateUser.aspx?siteId=1");
			Assert.EndsWith("/Default.aspx?Impersonating=true", browser.LastUrl);
			Assert.Contains("Client/frmCustomerWelcome.aspx", shell);

			const string selectUser = "Admin/Popups/frmImpersonateUser.aspx?siteId=1&SelectUser=true";
			browser = Admin();
			string page = browser.Get(selectUser);
			string wrong = browser.PostBack(selectUser, page, new Dictionary<string, string> { { "txtUsername", "nobody" } }, "ctl00$BrPH$btnOK");
			Assert.Contains("No user of this site has that username.", wrong);
			string right = browser.PostBack(selectUser, page, new Dictionary<string, string> { { "txtUsername", WebAppFixture.SiteAdmin } }, "ctl00$BrPH$btnOK");
			Assert.Contains("OpenNewWindow();", right);
			Assert.Contains("Client/frmCustomerWelcome.aspx", browser.Get("Default.aspx?Impersonating=true"));
		}
	}
}
