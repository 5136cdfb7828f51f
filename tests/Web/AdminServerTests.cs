using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The stats server screens: the server list, the server's importing and processing settings
	/// saved on the service (after a mistake the page refuses), the status and the version of the
	/// service.
	/// </summary>
	[Collection("WebApp")]
	public class AdminServerTests
	{
		private readonly WebAppFixture app;

		public AdminServerTests(WebAppFixture app)
		{
			this.app = app;
		}

		private static string Value(string page, string id)
		{
			// Reads the value of the text input whose name ends in $ plus the id. The pattern
			// needs value before name in the tag and gives an empty string when nothing matches.
			return Regex.Match(page, "<input[^>]*value=\"([^\"]*)\"[^>]*name=\"[^\"]*\\$" + id + "\"").Groups[1].Value;
		}

		[Fact]
		public void ListsServers()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string page = browser.Get("Admin/frmServers.aspx");
			Assert.Matches("localhost.*127\\.0\\.0\\.1", page);
			Assert.Contains("frmServer.aspx?ServerId=1", page);

			// A search that matches no server hides the ServerId=1 link; Clear brings it back.
			page = browser.PostBack("Admin/frmServers.aspx", page, new Dictionary<string, string> { { "txtSearchString", "nosuchserver" } }, AdminSiteTests.Target(page, "btnGo"));
			Assert.DoesNotContain("frmServer.aspx?ServerId=1", page);
			page = browser.PostBack("Admin/frmServers.aspx", page, new Dictionary<string, string>(), AdminSiteTests.Target(page, "btnClear"));
			Assert.Contains("frmServer.aspx?ServerId=1", page);
		}

		[Fact]
		public void SavesServerSettingsOnService()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			const string url = "Admin/frmServer.aspx?ServerId=1";
			string page = browser.Get(url);
			Assert.Equal("127.0.0.1", Value(page, "txtServerIp"));
			// Both values are kept so that finally can post them back.
			string timeout = Value(page, "txtSessionTimeout"), idle = Value(page, "txtIdleTimeBetweenLoops");
			Assert.NotEqual("", timeout);

			string refused = browser.PostBack(url, page, new Dictionary<string, string> { { "txtSessionTimeout", "ten" } }, AdminSiteTests.Target(page, "btnSave"));
			// The post carries only the bad timeout, and its refusal message is read with
			// AdminSiteTests.Tip.
			Assert.Equal("Session timeout must be a whole number.", AdminSiteTests.Tip(refused));

			try
			{
				browser.PostBack(url, page, new Dictionary<string, string> { { "txtSessionTimeout", "25" }, { "txtIdleTimeBetweenLoops", "7" } }, AdminSiteTests.Target(page, "btnSave"));
				// A successful save leaves the page for the server list.
				Assert.EndsWith("/Admin/frmServers.aspx", browser.LastUrl);
				page = browser.Get(url);
				Assert.Equal("25", Value(page, "txtSessionTimeout"));
				Assert.Equal("7", Value(page, "txtIdleTimeBetweenLoops"));
			}
			finally
			{
				// Runs even when an assertion above fails, so the service keeps its original
				// timeouts.
				browser.PostBack(url, page, new Dictionary<string, string> { { "txtSessionTimeout", timeout }, { "txtIdleTimeBetweenLoops", idle } }, AdminSiteTests.Target(page, "btnSave"));
			}
		}

		[Fact]
		public void ShowsServiceStatusAndVersion()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			string status = browser.Get("Admin/frmAllServiceStatus.aspx");
			// Tags become spaces so the pattern can match across table cells.
			Assert.Matches("localhost.*Running.*www\\.example\\.com", Regex.Replace(status, "<[^>]*>", " "));

			// The version is read from the built stub file and must appear after localhost on the
			// versions page.
			string version = System.Reflection.AssemblyName.GetAssemblyName(System.IO.Path.Combine(WebAppFixture.RepoRoot, "stubs/StatsService/bin/Debug/net48/StatsService.exe")).Version.ToString();
			string versions = browser.Get("Admin/frmVersionInfo.aspx");
			Assert.Matches("localhost.*" + Regex.Escape(version), Regex.Replace(versions, "<[^>]*>", " "));
			Assert.Contains("Web Interface", versions);
		}
	}
}
