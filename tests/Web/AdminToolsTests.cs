/*
 * Drives the system administrator's log viewer, self diagnostic and server and site default pages
 * as an HTTP client, then checks the effect outside the page: files under the web root, the site's
 * config XML, and the service's own settings read over .NET Remoting. Each test logs in fresh
 * through Admin and posts its forms through Click. Tests that change shared settings put them back
 * at their end, because the collection's other tests run against the same program and service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using SmarterStats.Interface;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The system administrator's tools through the running program: the log viewer, the self
	/// diagnostic, and the server and site defaults pushed to the service and to every site.
	/// </summary>
	[Collection("WebApp")]
	public class AdminToolsTests
	{
		private readonly WebAppFixture app;

		public AdminToolsTests(WebAppFixture app)
		{
			this.app = app;
		}

		private WebClientSession Admin()
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", "admin");
			return browser;
		}

		/// <summary>
		/// Delegates to AdminSettingsTests.Click, so the pages here post their buttons the same way
		/// that class's tests do.
		/// </summary>
		private static string Click(WebClientSession browser, string path, string page, string button, IDictionary<string, string> fields)
		{
			return AdminSettingsTests.Click(browser, path, page, button, fields);
		}

		[Fact]
		public void ViewLogsFindsTheLinesOfADayInTheWebAndServiceLogsAndDownloadsThemZipped()
		{
			const string path = "Admin/ViewLogs.aspx";
			var browser = Admin();
			string today = DateTime.Today.ToString("yyyy-MM-dd");
			// The search term is upper case while the logged line is lower case, so a match shows
			// that the search ignores case.
			string page = Click(browser, path, browser.Get(path), "btnSearch", new Dictionary<string, string>
			{
				{ "ddType", "servicecommunication" }, { "dtDate", today }, { "txtSearchString", "SITE LIST" }
			});
			// The line must sit inside the results textarea, after a closing bracket.
			Assert.Matches("<textarea[^>]*>[^<]*\\] Sending site list to localhost", page);

			// A date three days back with an empty search term must give the empty message, so the
			// date alone narrows the lines.
			page = Click(browser, path, page, "btnSearch", new Dictionary<string, string>
			{
				{ "ddType", "servicecommunication" }, { "dtDate", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") }, { "txtSearchString", "" }
			});
			Assert.Contains("No lines found.", page);

			// The download button has no form field, so its postback target is read from the
			// page's __doPostBack call ending in $btnDownload; the response body is the file
			// itself.
			string zip = browser.PostBack(path, page, AdminSettingsTests.Form(page, new Dictionary<string, string> { { "ddType", "servicecommunication" } }),
				Regex.Match(page, "__doPostBack\\('([^']*\\$btnDownload)'").Groups[1].Value);
			// A zip archive begins with its local header signature, and the entry name appears in
			// that header as plain text.
			Assert.StartsWith("PK\u0003\u0004", zip);
			Assert.Contains("servicecommunication.log", zip);
			// The download also leaves its copy of the log in App_Data/temp, and that copy holds
			// the searched line.
			Assert.Contains("Sending site list to localhost", File.ReadAllText(Path.Combine(app.WebRoot, "App_Data", "temp", "servicecommunication.log")));

			// Choosing localhost in the server list posts back and adds that server's SSSvc log to
			// the type list, which the next search then uses.
			page = browser.PostBack(path, page, AdminSettingsTests.Form(page, new Dictionary<string, string> { { "ddlServer", "localhost" } }), "ctl00$MPH$ddlServer");
			Assert.Contains("value=\"SSSvc\"", page);
			page = Click(browser, path, page, "btnSearch", new Dictionary<string, string> { { "ddType", "SSSvc" }, { "dtDate", today }, { "txtSearchString", "site update" } });
			Assert.Matches("<textarea[^>]*>[^<]*Full site update", page);
		}

		[Fact]
		public void SelfDiagnosticPassesTheFolderChecksAndNamesAFolderThatCannotBeWritten()
		{
			const string path = "Admin/frmSelfDiagnostic.aspx";
			string page = Admin().Get(path);
			// Each listed folder gets its own permission row, and all five must pass.
			foreach (string folder in new[] { "/Temp/", "/app_data/temp/", "/app_data/config/", "/app_data/config/sites/", "/app_data/logs/" })
				Assert.Contains("Passed&nbsp;</font></td><td>" + folder + " Folder Permissions Test", page);
			// The activation check is expected to report Failed in this test setup.
			Assert.Contains("Failed&nbsp;</font></td><td>Connect to activation page", page);

			string temp = Path.Combine(app.WebRoot, "App_Data", "temp");
			// The temp folder is moved aside and a plain file is put at its path, so the check
			// finds something there that it can neither read nor write as a folder.
			Directory.Move(temp, temp + ".aside");
			try
			{
				File.WriteAllText(temp, "not a folder");
				page = Admin().Get(path);
				Assert.Contains("Failed&nbsp;</font></td><td>/app_data/temp/ Folder Permissions Test</td></tr><tr><td></td><td>Notes: Cannot READ from the directory.  Cannot WRITE to the directory.", page);
				// Only the temp row fails; other folders such as app_data/logs still pass.
				Assert.Contains("Passed&nbsp;</font></td><td>/app_data/logs/ Folder Permissions Test", page);
			}
			finally
			{
				// The file must go before the folder moves back, because Directory.Move throws
				// when the destination exists.
				File.Delete(temp);
				Directory.Move(temp + ".aside", temp);
			}
		}

		/// <summary>
		/// Reads the service's own server settings: a .NET Remoting proxy to its query endpoint
		/// runs the select, and the first row of config_server is taken.
		/// </summary>
		private static System.Data.DataRow ServiceSettings()
		{
			var query = (IQuery)Activator.GetObject(typeof(IQuery), "tcp://127.0.0.1:50003/SSQuery");
			return query.ExecuteReturnDataReturn("select * from config_server", new string[0]).TableData.Rows[0];
		}

		[Fact]
		public void ServerDefaultsAreStoredAndTheTickedOnesPushedToTheService()
		{
			const string defaults = "Admin/Defaults/frmServerDefaults.aspx", push = "Admin/Defaults/frmServerPropagation.aspx";
			var browser = Admin();
			string page = Click(browser, defaults, browser.Get(defaults), "btnSave", new Dictionary<string, string> { { "txtSessionTimeout", "half an hour" } });
			Assert.Contains("Session timeout must be a whole number.", page);

			// The time pickers take 24-hour values and the XML stores them in 12-hour form, so
			// 01:00 becomes 1:00 AM and 23:00 becomes 11:00 PM.
			page = Click(browser, defaults, browser.Get(defaults), "btnSave", new Dictionary<string, string>
			{
				{ "txtDebugLevel", "3" }, { "lstCompressionLevel", "7" }, { "StartDatePicker", "01:00" }, { "EndDatePicker", "23:00" }
			});
			Assert.Contains("Settings saved.", page);
			string xml = File.ReadAllText(app.ConfigPath("AppConfig.xml"));
			Assert.Contains("<DefaultImportTimeDayFrom>1:00 AM</DefaultImportTimeDayFrom>", xml);
			Assert.Contains("<DefaultImportTimeDayTo>11:00 PM</DefaultImportTimeDayTo>", xml);
			Assert.Contains("<DefaultDebugLevel>3</DefaultDebugLevel>", xml);
			// Reloading the page shows the saved values again, with the time back in 24-hour form.
			page = browser.Get(defaults);
			Assert.Contains("value=\"01:00\"", page);
			Assert.Contains("<option selected=\"selected\" value=\"7\">", page);

			page = browser.Get(push);
			Assert.Contains("Import time of day: 1:00 AM to 11:00 PM", page);
			// Only the import time and debug level boxes are ticked, so only those two settings go
			// to the service.
			page = Click(browser, push, page, "btnSave", new Dictionary<string, string> { { "chkImportTimeDay", "on" }, { "chkDebugLevel", "on" } });
			Assert.Contains("The settings were sent to every server.", page);
			var service = ServiceSettings();
			Assert.Equal("1:00 AM", service["ProcessingTimeMin"].ToString());
			Assert.Equal("11:00 PM", service["ProcessingTimeMax"].ToString());
			Assert.Equal("3", service["DebugLevel"].ToString());
			// Compression was saved as 7 but its box was not ticked, so the service keeps 5.
			Assert.Equal("5", service["CompressionLevel"].ToString());

			// Puts back debug level 10, compression 5 and the full-day import window from 00:00 to
			// 23:59, then pushes them; the service shows the start as 12:00 AM.
			Click(browser, defaults, browser.Get(defaults), "btnSave", new Dictionary<string, string>
			{
				{ "txtDebugLevel", "10" }, { "lstCompressionLevel", "5" }, { "StartDatePicker", "00:00" }, { "EndDatePicker", "23:59" }
			});
			Click(browser, push, browser.Get(push), "btnSave", new Dictionary<string, string> { { "chkImportTimeDay", "on" }, { "chkDebugLevel", "on" } });
			Assert.Equal("12:00 AM", ServiceSettings()["ProcessingTimeMin"].ToString());
		}

		[Fact]
		public void SiteDefaultsAreAppliedToEveryExistingSite()
		{
			const string defaults = "Admin/frmDefaultSiteSettings.aspx", push = "Admin/Defaults/frmSitePropagation.aspx";
			string site = app.ConfigPath("Sites/Site" + WebAppFixture.SiteId + ".xml");
			// The site's XML is kept as it was so that it can be written back at the end.
			string before = File.ReadAllText(site);
			var browser = Admin();
			Click(browser, defaults, browser.Get(defaults), "btnSave", new Dictionary<string, string> { { "lstMonthsToKeepSmStats", "12" } });

			string page = browser.Get(push);
			Assert.Contains("Months of statistics kept: 12", page);
			// Only one box is ticked; the months kept must reach the site file, and the test
			// checks that the default document stays as it was.
			page = Click(browser, push, page, "btnSave", new Dictionary<string, string> { { "chkSmarterLog", "on" } });
			Assert.Contains("The defaults were applied to every site.", page);
			string after = File.ReadAllText(site);
			Assert.Matches("<MaxMonths>12</MaxMonths>", after);
			Assert.Equal(Regex.Match(before, "<DefaultDocument>[^<]*").Value, Regex.Match(after, "<DefaultDocument>[^<]*").Value);

			// Writes the saved text back to the site file and saves 0 as the default months.
			File.WriteAllText(site, before);
			Click(browser, defaults, browser.Get(defaults), "btnSave", new Dictionary<string, string> { { "lstMonthsToKeepSmStats", "0" } });
		}
	}
}
