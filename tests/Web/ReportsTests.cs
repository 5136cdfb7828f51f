/*
 * Logs in as the fixture's site administrator and checks each report page over HTTP against
 * figures computed from WebAppFixture.LogLines, whose fields are read by index: the date at 0, the
 * path at 1, the client address at 2 and the bytes at 6. Hits and Bytes derive the expected
 * numbers, Target finds a button's postback name, and Path gives the page the session last landed
 * on. Tests that create favorites or custom reports delete them again through the confirm popup
 * before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The site's reports through the running program, as the site administrator uses them: the
	/// dashboard, the report viewer with its date range, the export, favorites and custom reports.
	/// The figures are those of the site's logs (WebAppFixture.LogLines).
	/// </summary>
	[Collection("WebApp")]
	public class ReportsTests
	{
		private readonly WebAppFixture app;

		public ReportsTests(WebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>Logs in as the site administrator; the shell shows the dashboard first.</summary>
		private WebClientSession SiteAdmin()
		{
			var browser = app.NewClient();
			browser.Login(WebAppFixture.SiteId.ToString(), WebAppFixture.SiteAdmin, WebAppFixture.SiteAdminPassword);
			browser.Get("Client/frmCustomerWelcome.aspx");
			return browser;
		}

		/// <summary>
		/// Counts the log lines for a path, so a path that appears on three lines gives 3.
		/// </summary>
		private static int Hits(string page)
		{
			return WebAppFixture.LogLines.Count(l => l[1] == page);
		}

		private static string Bytes(DateTime day)
		{
			// Sums the bytes of the day's lines and formats them with invariant thousands
			// separators, so lines of 1200 and 300 bytes give "1,500" whatever the machine's
			// culture.
			return WebAppFixture.LogLines.Where(l => l[0] == day.ToString("yyyy-MM-dd")).Sum(l => long.Parse(l[6])).ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void DashboardShowsTheLogsPagesAndReferrals()
		{
			string page = SiteAdmin().Get("Client/frmCustomerWelcome.aspx");
			// Each page's hit count must follow its name in the next table cell.
			Assert.Matches("/about.html</td>\\s*<td[^>]*>" + Hits("/about.html"), page);
			Assert.Matches("/products.html</td>\\s*<td[^>]*>" + Hits("/products.html"), page);
			Assert.Contains("www.example.org", page);
			Assert.Contains("web stats", page);
			// The page also carries the chart's render call.
			Assert.Contains("vChart42.render", page);
		}

		[Fact]
		public void ViewerShowsEachDayAndAChangedRangeChangesIt()
		{
			var browser = SiteAdmin();
			string path = "Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=ACT_Daily_Totals";
			string page = browser.Get(path);
			// With the default range, the daily totals show both days.
			Assert.Contains(Bytes(WebAppFixture.Day1), page);
			Assert.Contains(Bytes(WebAppFixture.Day2), page);

			// Choosing only the second day in the calendar and regenerating drops the first day's
			// total; this check holds only while the two days' totals differ as text.
			page = browser.PostBack(path, page, new Dictionary<string, string> { { "RadCalendar1", WebAppFixture.Day2.ToString("yyyy-MM-dd") } }, "btnGenerateReport");
			Assert.Contains(Bytes(WebAppFixture.Day2), page);
			Assert.DoesNotContain(Bytes(WebAppFixture.Day1), page);
		}

		[Fact]
		public void EnteredDatesAreTakenEitherWayRoundWithinTheStatistics()
		{
			var browser = SiteAdmin();
			string path = "Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=ACT_Daily_Totals";
			string page = browser.Get(path);
			// The first postback shows the start and end date fields, which the report lambda then
			// fills.
			page = browser.PostBack(path, page, new Dictionary<string, string>(), AdminSiteTests.Target(page, "btnShowDateRange"));
			// Each call posts from the same page, so the two requests do not depend on each other.
			Func<DateTime, DateTime, string> report = (start, end) => browser.PostBack(path, page, new Dictionary<string, string>
				{ { "RadStartDate", start.ToString("yyyy-MM-dd") }, { "RadEndDate", end.ToString("yyyy-MM-dd") } }, "btnGenerateReport");

			// A start after the end is taken as the same range the other way round, so both days
			// appear.
			string swapped = report(WebAppFixture.Day2, WebAppFixture.Day1);
			Assert.Contains(Bytes(WebAppFixture.Day1), swapped);
			Assert.Contains(Bytes(WebAppFixture.Day2), swapped);
			// A range that ends 20 days before Day1 lies outside the statistics and is answered
			// with a message instead of rows.
			Assert.Contains("The statistics run from", report(WebAppFixture.Day1.AddDays(-30), WebAppFixture.Day1.AddDays(-20)));
		}

		[Fact]
		public void ExportHoldsTheReportRows()
		{
			var browser = SiteAdmin();
			string viewer = browser.Get("Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=Top_Pages");
			// As with the popup helpers, the export query string is the fourth argument of the
			// viewer's ExportReportPopup call, unescaped.
			string qs = Regex.Unescape(Regex.Match(viewer, "ExportReportPopup\\('[^']*','[^']*','[^']*','([^']*)'\\)").Groups[1].Value);
			string popup = "Client/Popups/frmExportReport.aspx?" + qs;
			string form = browser.Get(popup);
			// The export button posts back, and the response is the CSV itself, with each field in
			// double quotes.
			string csv = browser.PostBack(popup, form, new Dictionary<string, string> { { "lstExport", "CSV" } }, Target(form, "btnExport"));
			Assert.Contains("\"/about.html\",\"" + Hits("/about.html") + "\"", csv);
			Assert.Contains("\"/products.html\",\"" + Hits("/products.html") + "\"", csv);
			// No HTML in the body shows that the file came back, not the popup page again.
			Assert.DoesNotContain("<html", csv);
		}

		[Fact]
		public void FavoriteIsSavedListedViewedAndDeleted()
		{
			var browser = SiteAdmin();
			string viewer = browser.Get("Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=Top_Pages");
			string qs = Regex.Unescape(Regex.Match(viewer, "AddFavoritePopup\\('[^']*','[^']*','[^']*','([^']*)'\\)").Groups[1].Value);
			string popup = "Client/Popups/frmFavoriteReport.aspx?" + qs;
			string form = browser.Get(popup);
			// A name of one space counts as blank and is refused.
			Assert.Contains("Enter a name for the favorite.", browser.PostBack(popup, form, new Dictionary<string, string> { { "txtName", " " } }, Target(form, "btnSave")));
			// A saved favorite asks the shell to reload its left bar, where the new entry then
			// appears.
			Assert.Contains("ReloadLeftBar()", browser.PostBack(popup, form, new Dictionary<string, string> { { "txtName", "Pages I watch" } }, Target(form, "btnSave")));

			// Finds the entry's 32-digit hex id in the left bar: after the data-value, the pattern
			// runs on to the name without passing a closing </li>, so it cannot take the id of an
			// earlier entry.
			string guid = Regex.Match(browser.Get("Default.aspx"), "data-value=\"([0-9a-f]{32})\"[^>]*>(?:(?!</li>).)*Pages I watch").Groups[1].Value;
			Assert.NotEmpty(guid);
			// Opening the favorite by its id shows the same Top Pages rows.
			Assert.Contains("/products.html", browser.Get("Client/frmViewReports.aspx?ReportType=Favorite&favoriteReport=" + guid));

			string delete = "Client/Popups/frmDeleteConfirm.aspx?Type=favorite&ReportId=" + guid;
			string confirm = browser.Get(delete);
			Assert.Contains("HandleDeletionSuccess()", browser.PostBack(delete, confirm, new Dictionary<string, string>(), Target(confirm, "btnDelete")));
			Assert.DoesNotContain(guid, browser.Get("Default.aspx"));
		}

		[Fact]
		public void CustomReportOfTwoItemsIsSavedListedViewedAndDeleted()
		{
			var browser = SiteAdmin();
			string page = browser.Get("Client/frmCustomReport.aspx");
			// An empty name is refused; the next post, with a name, goes on to add the first item.
			Assert.Contains("Enter a name for the custom report.", browser.PostBack("Client/frmCustomReport.aspx", page, new Dictionary<string, string> { { "txtName", "" } }, Target(page, "btnSave")));
			page = browser.PostBack("Client/frmCustomReport.aspx", page, new Dictionary<string, string> { { "txtName", "My two" } }, Target(page, "btnAdd"));
			foreach (string report in new[] { "Top_Pages", "Top_Referrers" })
			{
				// The first pass is already on the item page; later passes add another item from
				// the custom report page they were sent back to.
				if (report != "Top_Pages")
					page = browser.PostBack(Path(browser), page, new Dictionary<string, string>(), Target(page, "btnAdd"));
				// Postbacks end on the page they were redirected to, so the item page's own URL is
				// read from the session rather than built.
				string item = Path(browser);
				// Choosing the report posts the list back first, and then the item is saved under
				// its name.
				page = browser.PostBack(item, page, new Dictionary<string, string> { { "lstReports", report } }, "lstReports");
				page = browser.PostBack(item, page, new Dictionary<string, string> { { "lstReports", report }, { "txtName", report + " item" } }, Target(page, "btnSave"));
			}
			// Saving the report sends the session to its viewer, which shows both items with their
			// rows, among them the referrer from the logs.
			page = browser.PostBack(Path(browser), page, new Dictionary<string, string>(), Target(page, "btnSave"));
			Assert.Contains("ReportType=Custom", browser.LastUrl);
			Assert.Contains("Top_Pages item", page);
			Assert.Contains("Top_Referrers item", page);
			Assert.Contains("www.example.org", page);

			// The new report's id is taken from the viewer's URL.
			string guid = Regex.Match(browser.LastUrl, "ReportId=([0-9a-f]{32})").Groups[1].Value;
			// The left bar links the report through a URL-encoded query string, hence %3d and %26.
			Assert.Contains("ReportType%3dCustom%26ReportId%3d" + guid, browser.Get("Default.aspx"));
			string delete = "Client/Popups/frmDeleteConfirm.aspx?Type=custom&ReportId=" + guid;
			string confirm = browser.Get(delete);
			Assert.Contains("HandleDeletionSuccess()", browser.PostBack(delete, confirm, new Dictionary<string, string>(), Target(confirm, "btnDelete")));
			Assert.DoesNotContain(guid, browser.Get("Default.aspx"));
			// With RefreshMenu=true, the page asks its parent to reload the menu section.
			Assert.Contains("parent.UpdateSection('reload')", browser.Get("Client/frmCustomReport.aspx?RefreshMenu=true"));
		}

		[Fact]
		public void InteractiveReportAnswersItsQuestionForTheFile()
		{
			var browser = SiteAdmin();
			const string viewer = "Client/frmViewReports.aspx?ReportType=Interactive&mine=INT_TopIPsByFile&File=";
			// The service counts a default document as its folder: /index.html is "/".
			string page = browser.Get(viewer + "%2F");
			// Each address that fetched /index.html shows one hit, so no two such lines share an
			// address.
			foreach (string[] l in WebAppFixture.LogLines.Where(l => l[1] == "/index.html"))
				Assert.Matches(Regex.Escape(l[2]) + "</td>\\s*<td[^>]*>1</td>", page);
			Assert.DoesNotContain("10.0.0.9", page);
			// A file with no hits gives the empty message, not an empty table.
			Assert.Contains("No data for this date range.", browser.Get(viewer + "%2Fnosuch.html"));
		}

		[Fact]
		public void InteractiveFavoriteShowsItsQuestionForItsFileAndIsEdited()
		{
			var browser = SiteAdmin();
			// The popup's query string carries the interactive report, its row count and the file,
			// URL-encoded.
			string popup = "Client/Popups/frmFavoriteReport.aspx?reportType=Interactive&reportId=INT_TopIPsByFile&Rows=10&INTFile=%2Fproducts.html";
			string form = browser.Get(popup);
			Assert.Contains("ReloadLeftBar()", browser.PostBack(popup, form, new Dictionary<string, string> { { "txtName_Int", "Product visitors" } }, Target(form, "btnSave")));
			string guid = Regex.Match(browser.Get("Default.aspx"), "data-value=\"([0-9a-f]{32})\"[^>]*>(?:(?!</li>).)*Product visitors").Groups[1].Value;
			string page = browser.Get("Client/frmViewReports.aspx?ReportType=Favorite&favoriteReport=" + guid);
			Assert.Matches("10.0.0.3</td>\\s*<td[^>]*>1</td>", page);
			Assert.DoesNotContain("10.0.0.1</td>", page);

			// Edited to another file (a blank name is refused first).
			string edit = "Client/frmFavoriteReport.aspx?favoriteReportId=" + guid;
			form = browser.Get(edit);
			Assert.Contains("Enter a name for the favorite.", browser.PostBack(edit, form, new Dictionary<string, string> { { "txtName_Int", "" } }, Target(form, "btnSave")));
			// Saving with the new file returns to the favorite's viewer, which now lists the
			// /about.html visitor 10.0.0.9.
			page = browser.PostBack(edit, form, new Dictionary<string, string> { { "txtResourceURL", "/about.html" } }, Target(form, "btnSave"));
			Assert.Contains("ReportType=Favorite", browser.LastUrl);
			Assert.Contains("10.0.0.9</td>", page);

			string delete = "Client/Popups/frmDeleteConfirm.aspx?Type=favorite&ReportId=" + guid;
			string confirm = browser.Get(delete);
			// The result is not checked; the delete only tidies up.
			browser.PostBack(delete, confirm, new Dictionary<string, string>(), Target(confirm, "btnDelete"));
		}

		[Fact]
		public void DataMiningIconAsksAQuestionOfItsPage()
		{
			var browser = SiteAdmin();
			// Top Pages gives each page a data mining call with its path.
			Assert.Contains("RadDataMine('/products.html');", browser.Get("Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=Top_Pages"));
			string popup = "Client/Popups/frmDataMine.aspx?file=%2Fproducts.html";
			string form = browser.Get(popup);
			// Choosing a question returns script that hands the file and the report to the opener.
			string answer = browser.PostBack(popup, form, new Dictionary<string, string> { { "lstInteractiveReports", "INT_DailyActivity" } }, Target(form, "btnGetReport"));
			Assert.Contains("GetReportDataMine(\"/products.html\",\"INT_DailyActivity\");", answer);

			// The viewer the opener goes to: the file's one hit, on the second day.
			string page = browser.Get("Client/frmViewReports.aspx?ReportType=Interactive&File=%2Fproducts.html&mine=INT_DailyActivity");
			// Dates are written as month/day/year, and the first day must not appear as a row at
			// all.
			Assert.Matches(WebAppFixture.Day2.ToString("MM/dd/yyyy") + "</td>\\s*<td[^>]*>1</td>", page);
			Assert.DoesNotContain(WebAppFixture.Day1.ToString("MM/dd/yyyy") + "</td>", page);
		}

		/// <summary>The postback target of a page's button bar icon (it has no form field).</summary>
		private static string Target(string page, string id)
		{
			// Returns the full control name ending in $id, or an empty string when the page has
			// none.
			return Regex.Match(page, "__doPostBack\\('([^']*\\$" + id + ")'").Groups[1].Value;
		}

		private static string Path(WebClientSession browser)
		{
			// Returns the part of the last URL from Client/ on, path and query; LastUrl must
			// contain Client/, because a missing one makes IndexOf return -1 and Substring throw.
			return browser.LastUrl.Substring(browser.LastUrl.IndexOf("Client/"));
		}
	}
}
