using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The first-run wizard (Admin/frmWelcome), where the first login goes, through the running program with no site yet: the
	/// admin keeps admin/admin, sets the statistics folder and adds the first site with its log folder
	/// and site administrator, then lands in the shell; the site is listed with the service's status
	/// and the admin deletes it again (Popups/frmSitesDeleteLogs), so the program has no site again.
	/// </summary>
	[Collection("WebAppEmpty")]
	public class AdminWelcomeTests
	{
		private const string Wizard = "Admin/frmWelcome.aspx", Next = "ctl00$BrPH$btnNext";
		private readonly EmptyWebAppFixture app;

		public AdminWelcomeTests(EmptyWebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>A folder as the wizard asks for it, a full path with backslashes.</summary>
		private static string WindowsPath(string folder)
		{
			return folder.Replace('/', '\\') + "\\";
		}

		[Fact]
		public void WizardAddsTheFirstSiteWhichTheAdminCanDelete()
		{
			var browser = app.NewClient();
			string page = browser.Login("ADMIN", "admin", "admin");
			Assert.EndsWith("/" + Wizard, browser.LastUrl);
			var admin = new Dictionary<string, string> { { "txtAdminUsername", "admin" }, { "txtAdminPassword", "admin" }, { "txtVerifyAdminPassword", "admn" } };
			Assert.Contains("The passwords do not match.", page = browser.PostBack(Wizard, page, admin, Next));
			admin["txtVerifyAdminPassword"] = "admin";
			page = browser.PostBack(Wizard, page, admin, Next);
			page = browser.PostBack(Wizard, page, new Dictionary<string, string> { { "txtSmarterLogsPath", WindowsPath(app.StatsFolder) } }, Next);
			page = browser.PostBack(Wizard, page, new Dictionary<string, string> { { "AddSite", "rdoYes" } }, Next);
			string siteId = Regex.Match(Regex.Match(page, "<input[^>]*txtSiteId[^>]*>").Value, "value=\"(\\d+)\"").Groups[1].Value;
			var site = new Dictionary<string, string> { { "txtSiteName", "" }, { "txtAdminNewUserName", "owner" }, { "txtAdminNewPassword", "ownerpw" } };
			Assert.Contains("The site name may not be blank.", page = browser.PostBack(Wizard, page, site, Next));
			site["txtSiteName"] = "www.first.example";
			page = browser.PostBack(Wizard, page, site, Next);
			page = browser.PostBack(Wizard, page, new Dictionary<string, string> { { "txtLogFileDirectory", WindowsPath(app.LogFolder) } }, Next);
			string shell = browser.PostBack(Wizard, page, new Dictionary<string, string>(), "ctl00$BrPH$btnSave");
			Assert.EndsWith("/default.aspx", browser.LastUrl);
			Assert.Contains("ContentFrame", shell);
			Assert.Contains("<WelcomeWizardProgress>6</WelcomeWizardProgress>", File.ReadAllText(app.ConfigPath("AppConfig.xml")));
			browser.Get(Wizard);
			Assert.EndsWith("/default.aspx", browser.LastUrl);

			// The site administrator logs in to the first-login wizard; the list shows the site with what the service says of
			// its log folder (there is none).
			var owner = app.NewClient();
			owner.Login(siteId, "owner", "ownerpw");
			Assert.EndsWith("/Client/frmWelcome.aspx", owner.LastUrl);
			string list = browser.Get("Admin/frmSites.aspx");
			Assert.Contains("www.first.example", list);
			Assert.Contains("could not be found.", AdminSitesTests.SiteInfoLookup(app, int.Parse(siteId)));

			var selected = new Dictionary<string, string> { { "HyperGrid1SelectedIDs", siteId } };
			string popup = Regex.Match(browser.PostBack("Admin/frmSites.aspx", list, selected, "ctl00$BPH$btnDelete"), "ShowGenericRadWindow\\(\"/([^\"]*)\"").Groups[1].Value;
			Assert.Equal("Admin/Popups/frmSitesDeleteLogs.aspx?SiteID=" + siteId, popup);
			page = browser.Get(popup);
			Assert.Contains("Are you sure you want to delete the 1 selected item(s)?", page);
			Assert.Contains("btnOK_Click();", browser.PostBack(popup, page, new Dictionary<string, string>(), "ctl00$BrPH$btnOk"));
			Assert.DoesNotContain("www.first.example", browser.Get("Admin/frmSites.aspx"));
			Assert.False(File.Exists(app.ConfigPath("Sites/Site" + siteId + ".xml")));
		}
	}
}
