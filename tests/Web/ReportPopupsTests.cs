/*
 * Logs in as the fixture's site administrator and drives the report viewer's popups and filter
 * sets over HTTP. Popup URLs are read from the viewer's own button scripts rather than built by
 * hand, and button postback targets are read from the page's __doPostBack calls, so both follow
 * whatever the pages render. Results are checked against the fixture's log lines, and the e-mail
 * against a local SMTP server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The report viewer's popups (e-mail, print preview, site file browser) and its filter set, through the running
	/// program as the site administrator uses them, on the Top Pages report of the site's logs.
	/// </summary>
	[Collection("WebApp")]
	public class ReportPopupsTests
	{
		private const string Viewer = "Client/frmViewReports.aspx?ReportType=ReportItem&SubReportName=Top_Pages";
		private readonly WebAppFixture app;

		public ReportPopupsTests(WebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// Opens the dashboard after login, as the shell shows it first.
		/// </summary>
		private WebClientSession SiteAdmin()
		{
			var browser = app.NewClient();
			browser.Login(WebAppFixture.SiteId.ToString(), WebAppFixture.SiteAdmin, WebAppFixture.SiteAdminPassword);
			browser.Get("Client/frmCustomerWelcome.aspx");
			return browser;
		}

		/// <summary>The popup's URL, as the viewer's button script opens it.</summary>
		private static string Popup(string viewer, string script, string page)
		{
			// Takes the fourth quoted argument of the named script call and unescapes it, so
			// EmailReportPopup('a','b','c','x=1') gives Client/Popups/frmEmailReport.aspx?x=1.
			// With no match the URL ends in a bare question mark.
			return "Client/Popups/" + page + "?" + Regex.Unescape(Regex.Match(viewer, script + "\\('[^']*','[^']*','[^']*','([^']*)'\\)").Groups[1].Value);
		}

		private static string Target(string page, string id)
		{
			// Returns the full postback name ending in $id, or an empty string when the page has
			// no such call.
			return Regex.Match(page, "__doPostBack\\('([^']*\\$" + id + ")'").Groups[1].Value;
		}

		[Fact]
		public void EmailSendsTheReportWithItsChartAndRefusesABadAddress()
		{
			var browser = SiteAdmin();
			using (var smtp = new Tests.Charts.LocalSmtpServer())
			{
				string settings = browser.Get("Client/frmEmailReportSettings.aspx");
				// Points the mail settings at the local SMTP server; the finally block blanks them
				// again for the other tests.
				browser.PostBack("Client/frmEmailReportSettings.aspx", settings, new Dictionary<string, string> { { "txtSMTPServer", "127.0.0.1:" + smtp.Port }, { "txtFromAddress", "stats@example.com" } }, Target(settings, "btnSave"));
				try
				{
					string popup = Popup(browser.Get(Viewer), "EmailReportPopup", "frmEmailReport.aspx");
					string form = browser.Get(popup);
					// A to-address with no @ and no domain is refused with its message.
					Assert.Contains("The e-mail address is not valid.", browser.PostBack(popup, form, new Dictionary<string, string> { { "txtTo", "boss" } }, Target(form, "btnSend")));
					Assert.Contains("ClosePopup();", browser.PostBack(popup, form, new Dictionary<string, string> { { "txtTo", "boss@example.com" }, { "txtSubject", "Pages" }, { "chkCharts", "on" } }, Target(form, "btnSend")));

					// If no mail arrives, the null result fails the next check.
					string mail = smtp.WaitForMessage(10);
					Assert.NotNull(mail);
					Assert.Contains("Subject: Pages", mail);
					Assert.Contains("/products.html", mail);
					// Ticking chkCharts attaches the chart, which is checked as an image/jpeg part
					// in any letter case.
					Assert.Matches("(?i)content-type: image/jpeg", mail);
				}
				finally
				{
					browser.PostBack("Client/frmEmailReportSettings.aspx", settings, new Dictionary<string, string> { { "txtSMTPServer", "" }, { "txtFromAddress", "" } }, Target(settings, "btnSave"));
				}
			}
		}

		[Fact]
		public void SiteFileBrowserListsTheSitesFiles()
		{
			var browser = SiteAdmin();
			string viewer = browser.Get("Client/frmViewReports.aspx?ReportType=Interactive");
			// The script argument is HTML-encoded in the page, so the page is decoded before the
			// BrowseSitePopup query string is read.
			string page = browser.Get("Client/Popups/frmSiteFileBrowser.aspx?" + Regex.Match(System.Net.WebUtility.HtmlDecode(viewer), "BrowseSitePopup\\('([^']*)'\\)").Groups[1].Value);
			// Every logged path except /index.html must be listed as a data-value.
			foreach (string file in WebAppFixture.LogLines.Select(l => l[1]).Where(f => f != "/index.html"))
				Assert.Contains("data-value=\"" + file + "\"", page);
		}

		[Fact]
		public void PrintPreviewShowsTheReportTable()
		{
			var browser = SiteAdmin();
			string page = browser.Get(Popup(browser.Get(Viewer), "PrintReportPopup", "frmPrintPreview.aspx"));
			Assert.Contains("window.print();", page);
			// The count beside /about.html in the preview table must equal the number of its lines
			// in the fixture's logs.
			Assert.Matches("/about.html</td>\\s*<td[^>]*>" + WebAppFixture.LogLines.Count(l => l[1] == "/about.html"), page);
		}

		[Fact]
		public void ChosenFilterSetTakesItsPagesFromTheReport()
		{
			var browser = SiteAdmin();
			string form = browser.Get("Client/frmFilterSet.aspx");
			// Saving returns the filter set list, which is kept for the delete at the end.
			string list = browser.PostBack("Client/frmFilterSet.aspx", form, new Dictionary<string, string> { { "txtName", "Without about" }, { "txtFilters", "/about.html" } }, Target(form, "btnSave"));
			string viewer = browser.Get(Viewer);
			// The new set appears in the viewer's list with a 32-digit hex id.
			string guid = Regex.Match(viewer, "<option value=\"([0-9a-f]{32})\">Without about").Groups[1].Value;
			Assert.NotEmpty(guid);
			// Without a filter set, the report still shows the page that the set filters out.
			Assert.Contains("/about.html", viewer);
			string page = browser.PostBack(Viewer, viewer, new Dictionary<string, string> { { "lstFilterSet", guid } }, "btnGenerateReport");
			Assert.Contains("/products.html", page);
			Assert.DoesNotContain("/about.html", page);
			// Deletes the set from its list by id, after which the viewer no longer offers it.
			browser.PostBack("Client/frmFilterSets.aspx", list, new Dictionary<string, string> { { "HyperGrid1SelectedIDs", guid } }, Target(list, "btnDelete"));
			Assert.DoesNotContain(guid, browser.Get(Viewer));
		}
	}
}
