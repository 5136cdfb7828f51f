/*
 * Drives the site administrator's settings screens through a scripted browser session and checks
 * both the returned HTML and the site's XML file in the config folder. A test logs in with
 * SiteAdmin, gets a page, and posts it back with chosen fields and the name of the button pressed.
 * RowIds and Tip pull grid row ids and the message line out of each answer. The import-exclusion
 * test also queries the statistics service over .NET Remoting TCP and reprocesses the site,
 * polling until the top client IPs match. The reminders test writes its data file and touches
 * Web.config, then retries login until the program shows the new data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text.RegularExpressions;
using System.Threading;
using SmarterStats.Interface;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The site's settings screens used by its site administrator through the running program:
	/// users, filter sets, scheduled e-mail reports and their mail server, import settings and
	/// exclusions (pushed to the service and reprocessed), the raw log export, skins, the welcome
	/// wizard, reminders and help. Each test puts back what it changed.
	/// </summary>
	[Collection("WebApp")]
	public class SiteSettingsTests
	{
		/// <summary>
		/// The same collection fixture as the services tests, so the site file read and rewritten
		/// here is shared with them.
		/// </summary>
		private readonly WebAppFixture app;

		public SiteSettingsTests(WebAppFixture app)
		{
			this.app = app;
		}

		private WebClientSession SiteAdmin()
		{
			// Each call opens a fresh session, so no cookies or page state carry over from another
			// test.
			var browser = app.NewClient();
			browser.Login(WebAppFixture.SiteId.ToString(), WebAppFixture.SiteAdmin, WebAppFixture.SiteAdminPassword);
			return browser;
		}

		private string SiteFile()
		{
			// Reads the file afresh on every call, so each assertion sees the file as the program
			// last wrote it.
			return File.ReadAllText(app.ConfigPath("Sites/Site" + WebAppFixture.SiteId + ".xml"));
		}

		private static Dictionary<string, string> Fields(params string[] pairs)
		{
			// Pairs alternate name and value, so Fields("a","1","b","2") gives a=1 and b=2. A
			// repeated name keeps its later value, and an odd count throws on the final name.
			var d = new Dictionary<string, string>();
			for (int i = 0; i < pairs.Length; i += 2)
				d[pairs[i]] = pairs[i + 1];
			return d;
		}

		private static List<string> RowIds(string page)
		{
			// Returns the ids in page order, HTML-decoded, taken only from row tags that begin
			// exactly with <tr data-id=".
			return Regex.Matches(page, "<tr data-id=\"([^\"]*)\"").Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
		}

		private static string Tip(string page)
		{
			// Reads only the first success or failure tip. Without Singleline the non-greedy match
			// stays on one line and stops at its first </div>, and a page with no tip gives an
			// empty string.
			Match m = Regex.Match(page, "<div class=\"TipText(?:Success|Failure)\">(.*?)</div>");
			return m.Success ? m.Groups[1].Value : "";
		}

		/// <summary>the client IPs of fTopIPs over the two log days, asked of the service stand-in</summary>
		private static List<string> ServiceIPs()
		{
			// The lookup comes first because registering a second channel with the same name
			// throws, and the channel lives for the whole test process.
			if (ChannelServices.GetChannel("scr16client") == null)
				ChannelServices.RegisterChannel(new TcpClientChannel("scr16client", null), false);
			// GetObject only builds a proxy, and no connection is made until the query below runs.
			var query = (IQuery)Activator.GetObject(typeof(IQuery), "tcp://127.0.0.1:50003/SSQuery");
			DataTable dt = query.ExecuteReturnDataReturn(string.Format("select * from fTopIPs({0},'{1:yyyy-MM-dd}','{2:yyyy-MM-dd}',10)",
				WebAppFixture.SiteId, WebAppFixture.Day1, WebAppFixture.Day2), new string[0]).TableData;
			// Each row's first column is cast to string, and the list is sorted so the comparison
			// ignores the order the service returns.
			return dt.Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(s => s).ToList();
		}

		/// <summary>reprocesses the site from its popup and waits until the service shows ips</summary>
		private List<string> Reprocess(WebClientSession browser, params string[] ips)
		{
			string popup = browser.Get("Client/Popups/Reprocess.aspx");
			// The OK postback must answer with the btnOK_Click(); script call, which is the only
			// sign on the page that the reprocess was accepted.
			Assert.Contains("btnOK_Click();", browser.PostBack("Client/Popups/Reprocess.aspx", popup, Fields(), "ctl00$BrPH$btnOk"));
			List<string> seen = null;
			// Polls up to 30 times, 500 ms apart, for about 15 seconds, and stops once the sorted
			// IPs equal ips. On timeout the last list read is returned, so the caller's assertion
			// shows what the service actually held.
			for (int i = 0; i < 30 && !(seen = ServiceIPs()).SequenceEqual(ips); i++)
				Thread.Sleep(500);
			// Once the service is done, the program's status pass (ServiceCommunication, every 15
			// minutes) sets the site's action back to running: done here at once.
			string file = app.ConfigPath("Sites/Site" + WebAppFixture.SiteId + ".xml");
			// When the action is not reprocessing, Replace leaves the file unchanged.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<CurrentAction>reprocessing</CurrentAction>", "<CurrentAction>running</CurrentAction>"));
			return seen;
		}

		[Fact]
		public void SiteAdminAddsFindsEditsAndDeletesAUserWhoLogsIn()
		{
			var browser = SiteAdmin();
			string form = browser.Get("Client/frmUser.aspx");
			var user = Fields("txtUserName", "kim", "txtNewPassword", "pw1", "txtNewPasswordConfirmed", "pw1", "lstDefaultDateRange", "Last30Days",
				"lstDefaultRows", "50", "lstChartType", "1", "chkShowCharts", "on");
			// Saving a new user answers with the users list, so kim must appear among its rows as
			// well as in the site file.
			string list = browser.PostBack("Client/frmUser.aspx", form, user, "ctl00$BPH$btnSave");
			Assert.Contains("kim", RowIds(list));
			Assert.Contains("<UserName>kim</UserName>", SiteFile());

			// The same name in capitals is refused, so the duplicate check ignores case. The
			// original blank form is posted again.
			user["txtUserName"] = "KIM";
			string refused = browser.PostBack("Client/frmUser.aspx", form, user, "ctl00$BPH$btnSave");
			Assert.Contains("A user with this name already exists.", Tip(refused));

			var kim = app.NewClient();
			kim.Login(WebAppFixture.SiteId.ToString(), "kim", "pw1");
			// A new user's first login lands on the welcome wizard.
			Assert.EndsWith("/Client/frmWelcome.aspx", kim.LastUrl);

			form = browser.Get("Client/frmUser.aspx?username=kim");
			Assert.Contains("<option selected=\"selected\" value=\"Last30Days\">", form);
			// The edit posts only the date range, row count and chart type, with no name or
			// password fields.
			browser.PostBack("Client/frmUser.aspx?username=kim", form, Fields("lstDefaultDateRange", "Yesterday", "lstDefaultRows", "100", "lstChartType", "1"), "ctl00$BPH$btnSave");
			Assert.Contains("<option selected=\"selected\" value=\"Yesterday\">", browser.Get("Client/frmUser.aspx?username=kim"));

			list = browser.Get("Client/frmUsers.aspx");
			// Searching "ki" leaves only kim. Clear then restores the full list, and the delete is
			// posted from that restored page.
			Assert.Equal(new[] { "kim" }, RowIds(browser.PostBack("Client/frmUsers.aspx", list, Fields("txtSearchString", "ki"), "ctl00$SPH$btnGo")));
			list = browser.PostBack("Client/frmUsers.aspx", list, Fields("txtSearchString", ""), "ctl00$SPH$btnClear");
			list = browser.PostBack("Client/frmUsers.aspx", list, Fields("HyperGrid1SelectedIDs", "kim"), "ctl00$BPH$btnDelete");
			// After the delete only the fixture's own site administrator is left.
			Assert.Equal(new[] { WebAppFixture.SiteAdmin }, RowIds(list));
			Assert.DoesNotContain("<UserName>kim</UserName>", SiteFile());
		}

		[Fact]
		public void FilterSetIsAddedMadeDefaultEditedAndDeleted()
		{
			var browser = SiteAdmin();
			string form = browser.Get("Client/frmFilterSet.aspx");
			// A name that is a single space counts as empty.
			Assert.Contains("Enter a name.", Tip(browser.PostBack("Client/frmFilterSet.aspx", form, Fields("txtName", " ", "txtFilters", "/about.html"), "ctl00$BPH$btnSave")));
			// Filters go one per line. The blank line is dropped and " /missing.html " is trimmed,
			// as the stored Filter element and the two lines of the edit view confirm.
			string list = browser.PostBack("Client/frmFilterSet.aspx", form, Fields("txtName", "No about", "txtFilters", "/about.html\r\n\r\n /missing.html ", "chkSetAsDefault", "on"), "ctl00$BPH$btnSave");
			string guid = RowIds(list).Single();
			Assert.Contains("16x16/openstatus.gif", list);
			Assert.Contains("<DefaultFilterSetGuid>" + guid + "</DefaultFilterSetGuid>", SiteFile());
			Assert.Contains("<Filter>/missing.html</Filter>", SiteFile());

			string edit = browser.Get("Client/frmFilterSet.aspx?edit=" + guid);
			// Line endings are normalised before comparing, because the textarea's breaks may
			// arrive as CRLF.
			Assert.Contains("/about.html\n/missing.html", edit.Replace("\r\n", "\n"));
			// This edit posts without chkSetAsDefault, and the list's status icon changes from
			// openstatus to closedstatus.
			list = browser.PostBack("Client/frmFilterSet.aspx?edit=" + guid, edit, Fields("txtName", "Renamed", "txtFilters", "/about.html"), "ctl00$BPH$btnSave");
			Assert.Contains(">Renamed<", list);
			Assert.Contains("16x16/closedstatus.gif", list);
			Assert.DoesNotContain("<Filter>/missing.html</Filter>", SiteFile());

			// The delete goes to the list page frmFilterSets.aspx, using the page returned by the
			// edit as its form state.
			list = browser.PostBack("Client/frmFilterSets.aspx", list, Fields("HyperGrid1SelectedIDs", guid), "ctl00$BPH$btnDelete");
			Assert.Empty(RowIds(list));
			Assert.DoesNotContain("<FilterSet>", SiteFile());
		}

		[Fact]
		public void ScheduledReportAndItsMailServerAreSavedAndTheReportDeleted()
		{
			var browser = SiteAdmin();
			string form = browser.Get("Client/frmEmailReport.aspx");
			// The lstReports value joins a group and a report name with a comma. A To address
			// without @ is refused and nothing is stored.
			var report = Fields("lstReports", "standard,Overview", "lstFrequency", "7", "lstEmailFormat", "1", "txtTo", "boss.example.com", "txtSubject", "Weekly figures");
			Assert.Contains("TipTextFailure", browser.PostBack("Client/frmEmailReport.aspx", form, report, "ctl00$BPH$btnSave"));
			Assert.DoesNotContain("<ScheduledReport>", SiteFile());
			report["txtTo"] = "boss@example.com";
			string list = browser.PostBack("Client/frmEmailReport.aspx", form, report, "ctl00$BPH$btnSave");
			string guid = RowIds(list).Single();
			Assert.Contains("boss@example.com", list);

			string edit = browser.Get("Client/frmEmailReport.aspx?edit=" + guid);
			Assert.Contains("value=\"Weekly figures\"", edit);
			// The edit posts a 30-day frequency and a new address but no subject field.
			list = browser.PostBack("Client/frmEmailReport.aspx?edit=" + guid, edit, Fields("lstReports", "standard,Overview", "lstFrequency", "30", "lstEmailFormat", "1", "txtTo", "team@example.com"), "ctl00$BPH$btnSave");
			Assert.Contains("<Frequency>30</Frequency>", SiteFile());
			Assert.Contains("<ToAddress>team@example.com</ToAddress>", SiteFile());
			list = browser.PostBack("Client/frmEmailReports.aspx", list, Fields("HyperGrid1SelectedIDs", guid), "ctl00$BPH$btnDelete");
			Assert.Empty(RowIds(list));
			Assert.DoesNotContain("<ScheduledReport>", SiteFile());

			form = browser.Get("Client/frmEmailReportSettings.aspx");
			// A From address without @ is refused, and no From address reaches the file.
			Assert.Contains("TipTextFailure", browser.PostBack("Client/frmEmailReportSettings.aspx", form, Fields("txtSMTPServer", "127.0.0.1", "txtFromAddress", "stats"), "ctl00$BPH$btnSave"));
			Assert.DoesNotContain("<EmailReportsFromAddress>", SiteFile());
			browser.PostBack("Client/frmEmailReportSettings.aspx", form, Fields("txtSMTPServer", "127.0.0.1", "txtFromAddress", "stats@example.com"), "ctl00$BPH$btnSave");
			Assert.Contains("value=\"stats@example.com\"", browser.Get("Client/frmEmailReportSettings.aspx"));
			Assert.Contains("<EmailReportsFromAddress>stats@example.com</EmailReportsFromAddress>", SiteFile());
			// Posting both fields empty puts the mail server settings back, and the answer is not
			// checked.
			browser.PostBack("Client/frmEmailReportSettings.aspx", form, Fields("txtSMTPServer", "", "txtFromAddress", ""), "ctl00$BPH$btnSave");
		}

		[Fact]
		public void ExcludedIPRangeIsSavedPushedAndLeavesTheReportsOnReprocess()
		{
			var browser = SiteAdmin();
			string settings = browser.Get("Client/frmImportSettings.aspx");
			// The time zone and the ignored query-string item are posted along with the Add
			// button, and the site file holds the item once the filter is saved.
			string filter = browser.PostBack("Client/frmImportSettings.aspx", settings, Fields("lstTimeZone", "85", "txtQueryStringItemsToIgnore", "sessionid"), "ctl00$BPH$btnAdd");
			// Choosing EX-IPR posts back through the type list, so the page answers with the form
			// for that type.
			filter = browser.PostBack("Client/frmImportFilter.aspx", filter, Fields("lstType", "EX-IPR"), "ctl00$MPH$lstType");
			var range = Fields("lstType", "EX-IPR", "txtStartIPRange", "10.0.0.9", "txtEndIPRange", "10.0.0.3");
			Assert.Contains("The IP address or range is not valid.", Tip(browser.PostBack("Client/frmImportFilter.aspx", filter, range, "ctl00$BPH$btnSave")));
			range["txtStartIPRange"] = "10.0.0.3";
			range["txtEndIPRange"] = "10.0.0.9";
			settings = browser.PostBack("Client/frmImportFilter.aspx", filter, range, "ctl00$BPH$btnSave");
			// The grid id joins the stored type exremip, the range and a trailing 0 with bars, and
			// the row's link carries the type and value in its query.
			Assert.Equal(new[] { "exremip|10.0.0.3-10.0.0.9|0" }, RowIds(settings));
			Assert.Contains("/Client/frmImportFilter.aspx?type=exremip&value=10.0.0.3-10.0.0.9", System.Net.WebUtility.HtmlDecode(settings));
			Assert.Contains("<IPExcludeList>10.0.0.3-10.0.0.9</IPExcludeList>", SiteFile());
			Assert.Contains("<RandomQuerystrings>sessionid</RandomQuerystrings>", SiteFile());

			Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, Reprocess(browser, "10.0.0.1", "10.0.0.2"));

			settings = browser.Get("Client/frmImportSettings.aspx");
			Assert.Contains("txtQueryStringItemsToIgnore\">\r\nsessionid</textarea>", settings);
			// A single post clears the ignore list and deletes the exclusion row.
			settings = browser.PostBack("Client/frmImportSettings.aspx", settings, Fields("txtQueryStringItemsToIgnore", "", "HyperGrid1SelectedIDs", "exremip|10.0.0.3-10.0.0.9|0"), "ctl00$BPH$btnDelete");
			Assert.Empty(RowIds(settings));
			Assert.DoesNotContain("<IPExcludeList>", SiteFile());
			// Without the exclusion, the same log days give all four addresses again.
			Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3", "10.0.0.9" }, Reprocess(browser, "10.0.0.1", "10.0.0.2", "10.0.0.3", "10.0.0.9"));
		}

		[Fact]
		public void RawLogLinesOfADateRangeAreExportedToTheSiteExportFolder()
		{
			// The export folder and its URL are the system administrator's (Admin/frmSite): written
			// into the site's file here, then pushed to the service by a save of the import settings.
			string folder = Path.Combine(Path.GetTempPath(), "ssexport" + Guid.NewGuid().ToString("N"));
			string file = app.ConfigPath("Sites/Site" + WebAppFixture.SiteId + ".xml");
			string original = File.ReadAllText(file);
			// The Exporting element is placed right after </Importing>, so a file without that
			// closing tag would get no export path.
			File.WriteAllText(file, original.Replace("</Importing>", "</Importing><Exporting><Path>" + folder + "</Path><Url>http://127.0.0.1/exports</Url></Exporting>"));
			try
			{
				var browser = SiteAdmin();
				// Once an export path is set, the settings navigation links the export screen.
				Assert.Contains("/Client/frmExportLogs.aspx", Uri.UnescapeDataString(browser.Get("Default.aspx?section=UserSettings")));
				string settings = browser.Get("Client/frmImportSettings.aspx");
				browser.PostBack("Client/frmImportSettings.aspx", settings, Fields(), "ctl00$BPH$btnSave");

				string page = browser.Get("Client/frmExportLogs.aspx");
				var range = Fields("radStartDate", "2000-01-01", "radEndDate", WebAppFixture.Day2.ToString("yyyy-MM-dd"), "lstLogType", "W3Cex");
				// A range from 2000-01-01 to Day2 is far over 31 days and is refused.
				Assert.Contains("The range can't be more than 31 days.", Tip(browser.PostBack("Client/frmExportLogs.aspx", page, range, "ctl00$BPH$btnExport")));
				range["radStartDate"] = WebAppFixture.Day1.ToString("yyyy-MM-dd");
				page = browser.PostBack("Client/frmExportLogs.aspx", page, range, "ctl00$BPH$btnExport");
				Assert.Contains("Exporting the logs...", Tip(page));
				// Posting the refresh timer's id stands in for the page's own timer tick. The very
				// next answer is expected to report the export finished, with no wait in between.
				page = browser.PostBack("Client/frmExportLogs.aspx", page, Fields(), "ctl00$MPH$tmrRefreshPage");
				Assert.Contains("The export is finished.", Tip(page));
				// The file name is the site id, then the first and last day as yyyyMMdd, joined by
				// underscores and ending in .log.
				string name = string.Format("{0}_{1:yyyyMMdd}_{2:yyyyMMdd}.log", WebAppFixture.SiteId, WebAppFixture.Day1, WebAppFixture.Day2);
				Assert.Contains("http://127.0.0.1/exports/" + name, page);
				string[] lines = File.ReadAllLines(Path.Combine(folder, name));
				// Lines starting with # are skipped. From each remaining line, fields five to nine
				// must read as the log entry's second field, a dash, 80, a dash and its third
				// field.
				Assert.Equal(WebAppFixture.LogLines.Select(l => l[1] + " - 80 - " + l[2]), lines.Where(l => !l.StartsWith("#")).Select(l => string.Join(" ", l.Split(' ').Skip(4).Take(5))));
			}
			finally
			{
				File.WriteAllText(file, original);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SiteSkinAndUserOverrideAreSaved()
		{
			var browser = SiteAdmin();
			string page = browser.Get("Client/frmSkins.aspx");
			// Horizon with chkEnable sets the site skin and allows users to pick their own.
			page = browser.PostBack("Client/frmSkins.aspx", page, Fields("lstSkins", "Horizon", "chkEnable", "on"), "ctl00$BPH$btnSave");
			Assert.Contains("Settings saved.", Tip(page));
			Assert.Contains("<option selected=\"selected\" value=\"Horizon\">", browser.Get("Client/frmSkins.aspx"));
			Assert.Contains("<AllowSkinOverrideByUser>True</AllowSkinOverrideByUser>", SiteFile());

			// While the site allows it, a site user chooses a skin of their own; then no more.
			string form = browser.Get("Client/frmUser.aspx");
			browser.PostBack("Client/frmUser.aspx", form, Fields("txtUserName", "sam", "txtNewPassword", "pw", "txtNewPasswordConfirmed", "pw", "lstChartType", "1"), "ctl00$BPH$btnSave");
			var sam = app.NewClient();
			sam.Login(WebAppFixture.SiteId.ToString(), "sam", "pw");
			string own = sam.Get("Client/frmSkins.aspx");
			Assert.Contains("Settings saved.", Tip(sam.PostBack("Client/frmSkins.aspx", own, Fields("lstSkins", "Horizon"), "ctl00$BPH$btnSave")));
			// The Skin element is searched only inside sam's User element, from his name to the
			// next </User>.
			Assert.Contains("<Skin>Horizon</Skin>", Regex.Match(SiteFile(), "(?s)<UserName>sam</UserName>.*?</User>").Value);

			// Use Server Default, posted without chkEnable, turns the user override off.
			browser.PostBack("Client/frmSkins.aspx", page, Fields("lstSkins", "Use Server Default"), "ctl00$BPH$btnSave");
			Assert.Contains("<AllowSkinOverrideByUser>False</AllowSkinOverrideByUser>", SiteFile());
			sam.Get("Client/frmSkins.aspx");
			// With the override off, sam's skins page redirects to the customer welcome page.
			Assert.EndsWith("/Client/frmCustomerWelcome.aspx", sam.LastUrl);
			// Deletes sam so the users list is back to how the test found it.
			browser.PostBack("Client/frmUsers.aspx", browser.Get("Client/frmUsers.aspx"), Fields("HyperGrid1SelectedIDs", "sam"), "ctl00$BPH$btnDelete");
		}

		[Fact]
		public void NewUserSetsUpReportsInTheWelcomeWizard()
		{
			var admin = SiteAdmin();
			string form = admin.Get("Client/frmUser.aspx");
			// lee is created with 100 rows, the count the wizard is expected to keep.
			admin.PostBack("Client/frmUser.aspx", form, Fields("txtUserName", "lee", "txtNewPassword", "pw", "txtNewPasswordConfirmed", "pw", "lstChartType", "1", "lstDefaultRows", "100"), "ctl00$BPH$btnSave");
			try
			{
				var lee = app.NewClient();
				string step = lee.Login(WebAppFixture.SiteId.ToString(), "lee", "pw");
				Assert.EndsWith("/Client/frmWelcome.aspx", lee.LastUrl);
				// The rows list is left as the wizard shows it: on the user's own row count.
				step = lee.PostBack("Client/frmWelcome.aspx", step, AdminSettingsTests.Form(step, Fields("lstDefaultDateRange", "Yesterday", "ddlChartBodyType", "2", "chkShowCharts", "on")), "ctl00$BPH$btnNext");
				Assert.Contains("Finish saves your choices", step);
				lee.PostBack("Client/frmWelcome.aspx", step, Fields(), "ctl00$BPH$btnSave");
				Assert.EndsWith("/default.aspx", lee.LastUrl);
				string user = Regex.Match(SiteFile(), "(?s)<UserName>lee</UserName>.*?</User>").Value;
				Assert.Contains("<DefaultDateRange>Yesterday</DefaultDateRange>", user);
				Assert.Contains("<ChartBodyType>2</ChartBodyType>", user);
				Assert.Contains("<DefaultRowCount>100</DefaultRowCount>", user);
				// Finish stores WizardStep 2, and with it stored a later visit to the wizard
				// redirects to default.aspx.
				Assert.Contains("<WizardStep>2</WizardStep>", user);
				lee.Get("Client/frmWelcome.aspx");
				Assert.EndsWith("/default.aspx", lee.LastUrl);
			}
			finally
			{
				string list = admin.Get("Client/frmUsers.aspx");
				admin.PostBack("Client/frmUsers.aspx", list, Fields("HyperGrid1SelectedIDs", "lee"), "ctl00$BPH$btnDelete");
			}
		}

		[Fact]
		public void RemindersArePreviewedSnoozedShownAndDismissed()
		{
			// Reminders are read when the program starts: the file is written, then the program restarted.
			string folder = Path.Combine(app.WebRoot, "App_Data/Config/Reminders");
			Directory.CreateDirectory(folder);
			// r2 occurred later than r1 and is listed first. The CR LF entities in r1's body
			// become a <br /> in its preview.
			File.WriteAllText(Path.Combine(folder, WebAppFixture.SiteAdmin + ".xml"), "<Reminders>" +
				"<Reminder><Guid>r1</Guid><Subject>Renew the certificate</Subject><BodyText>It runs out.&#xD;&#xA;Renew it.</BodyText><TimeOccurredUTC>2020-01-01T08:00:00Z</TimeOccurredUTC></Reminder>" +
				"<Reminder><Guid>r2</Guid><Subject>Check the logs</Subject><BodyText>Look.</BodyText><TimeOccurredUTC>2020-01-02T08:00:00Z</TimeOccurredUTC></Reminder></Reminders>");
			// Touching Web.config's write time makes ASP.NET restart the application, which is
			// when the reminders file is read.
			File.SetLastWriteTime(Path.Combine(app.WebRoot, "Web.config"), DateTime.Now);
			WebClientSession browser = null;
			string page = "";
			// Waits up to 60 one-second tries, logging in afresh each time, until r1 appears in
			// the popup.
			for (int i = 0; i < 60 && !page.Contains("data-id=\"r1\""); i++)
			{
				Thread.Sleep(1000);
				browser = SiteAdmin();
				page = browser.Get("Alerts/frmAlertPopup.aspx");
			}
			Assert.Equal(new[] { "r2", "r1" }, RowIds(page));
			Assert.Contains("function ItemSelectedSystem(url, row)", page);

			page = browser.PostBack("Alerts/frmAlertPopup.aspx", page, Fields("HyperGridSystemSelectedIDs", "r1"), "ctl00$MPH$lnkItemSelectedSystem");
			Assert.Contains("<b>Renew the certificate</b><br /><br />It runs out.<br />Renew it.", page);
			// Snoozing r1 for 60 hides it from the list.
			page = browser.PostBack("Alerts/frmAlertPopup.aspx", page, Fields("HyperGridSystemSelectedIDs", "r1", "ddSnooze", "60"), "ctl00$BPH$btnSnooze");
			Assert.Equal(new[] { "r2" }, RowIds(page));
			// Showing snoozed items brings r1 back, marked with the WaitingStatus icon.
			page = browser.PostBack("Alerts/frmAlertPopup.aspx", page, Fields("chkShowSnooze", "on"), "ctl00$BPH$chkShowSnooze");
			Assert.Equal(new[] { "r2", "r1" }, RowIds(page));
			Assert.Contains("16x16/WaitingStatus.gif", page);
			// chkShowSnooze stays on while r2 is dismissed, so snoozed r1 remains visible.
			page = browser.PostBack("Alerts/frmAlertPopup.aspx", page, Fields("HyperGridSystemSelectedIDs", "r2", "chkShowSnooze", "on"), "ctl00$BPH$btnDismiss");
			Assert.Equal(new[] { "r1" }, RowIds(page));
			string stored = File.ReadAllText(Path.Combine(folder, WebAppFixture.SiteAdmin + ".xml"));
			Assert.DoesNotContain("r2", stored);
			// The file keeps r1 with a snooze time and no longer holds r2.
			Assert.Contains("<SnoozeTimeUTC>", stored);
			// Dismiss all leaves no Reminder elements, but the file itself stays in place.
			browser.PostBack("Alerts/frmAlertPopup.aspx", page, Fields(), "ctl00$BPH$btnDismissAll");
			Assert.DoesNotContain("<Reminder>", File.ReadAllText(Path.Combine(folder, WebAppFixture.SiteAdmin + ".xml")));
		}

		[Fact]
		public void SettingsNavigationAndHelpLeadToTheScreens()
		{
			var browser = SiteAdmin();
			// Decodes HTML entities first and then URL escapes, so the page paths can be found as
			// plain text.
			string nav = Uri.UnescapeDataString(System.Net.WebUtility.HtmlDecode(browser.Get("Default.aspx?section=UserSettings")));
			foreach (string page in new[] { "frmFilterSets.aspx", "frmEmailReports.aspx", "frmEmailReportSettings.aspx", "frmUsers.aspx", "frmImportSettings.aspx", "frmWelcome.aspx", "Popups/Reprocess.aspx" })
				Assert.Contains("/Client/" + page, nav);
			// The help popup turns the url /Client/frmUsers/ into a lower-case page parameter.
			string help = browser.Get("UserControls/Popups/frmHelp.aspx?url=/Client/frmUsers/");
			Assert.Contains("page=client/frmusers", help);
		}
	}
}
