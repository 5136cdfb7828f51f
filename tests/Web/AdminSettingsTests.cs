/*
 * Changes the admin settings pages of the running web program and reads AppConfig.xml from disk to
 * see what was stored. Form rebuilds the post a browser would send from the page's HTML, and Click
 * uses it to fire a button's postback, so each post carries every other field unchanged. Each test
 * first checks that a wrong input stores nothing, then saves a good value, checks the file and the
 * page, and saves the original back. The password test changes the admin login itself and restores
 * it to admin at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The system administrator's settings screens through the running program: a harmless mistake
	/// is refused with its message and nothing is stored; a good value is stored in AppConfig.xml
	/// and shown again. Each test puts back what it changed.
	/// </summary>
	[Collection("WebApp")]
	public class AdminSettingsTests
	{
		private readonly WebAppFixture app;

		public AdminSettingsTests(WebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>The fields a browser posts that WebClientSession does not carry: ticked boxes, selected options, text areas.</summary>
		public static Dictionary<string, string> Form(string page, IDictionary<string, string> fields)
		{
			// Each text input is keyed by the part of its name after the last $, with its value
			// HTML-decoded; name and value are read separately, so their order in the tag does not
			// matter.
			var data = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(page, "<input[^>]*type=\"text\"[^>]*>"))
				data[Regex.Match(m.Value, "name=\"[^\"]*\\$(\\w+)\"").Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
			// Only ticked boxes are posted, each with the value on; this pattern needs type, name
			// and checked in that order.
			foreach (Match m in Regex.Matches(page, "<input[^>]*type=\"checkbox\"[^>]*name=\"[^\"]*\\$(\\w+)\"[^>]*checked[^>]*>"))
				data[m.Groups[1].Value] = "on";
			foreach (Match m in Regex.Matches(page, "<select name=\"[^\"]*\\$(\\w+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				// A select without an option marked selected is left out of the post.
				Match selected = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (selected.Success)
					data[m.Groups[1].Value] = WebUtility.HtmlDecode(selected.Groups[1].Value);
			}
			// The optional newline after the opening tag is dropped, as a browser drops it.
			foreach (Match m in Regex.Matches(page, "<textarea[^>]*name=\"[^\"]*\\$(\\w+)\"[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline))
				data[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			// The caller's fields win over the page's; a null value removes the field, which is
			// how a box is unticked.
			foreach (var f in fields)
				if (f.Value == null)
					data.Remove(f.Key);
				else
					data[f.Key] = f.Value;
			return data;
		}

		/// <summary>Posts the page back as a click on the button bar icon.</summary>
		public static string Click(WebClientSession browser, string path, string page, string button, IDictionary<string, string> fields)
		{
			// Finds the __doPostBack target whose ID ends in $ plus the button name, or an empty
			// string if there is none.
			string target = Regex.Match(page, "__doPostBack\\('([^']*\\$" + button + ")'").Groups[1].Value;
			return browser.PostBack(path, page, Form(page, fields), target);
		}

		private static WebClientSession Admin(WebAppFixture app, string password = "admin")
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", password);
			// A wrong password would not land on Default.aspx, so this also checks the password
			// used.
			Assert.EndsWith("/Default.aspx", browser.LastUrl);
			return browser;
		}

		private string Setting(string name)
		{
			// Reads the saved file, not the page; a missing element and an empty one both give an
			// empty string.
			Match m = Regex.Match(File.ReadAllText(app.ConfigPath("AppConfig.xml")), "<" + name + ">([^<]*)</" + name + ">");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
		}

		[Theory]
		[InlineData("Admin/frmReportSettings.aspx", "txtDefaultStandardReportDayRange", "ten", "The days shown by standard reports must be a whole number.", "14", "DefaultStandardReportDayRange", "14")]
		[InlineData("Admin/frmEmailReportSettings.aspx", "txtFromAddress", "reports.example.com", "The from address is not a valid e-mail address.", "reports@example.com", "SmarterStatsFromEmailAddress", "reports@example.com")]
		[InlineData("Admin/frmDefaultSiteSettings.aspx", "txtDefaultSmarterLogDirText", "", "Please enter the statistics folder.", "/var/stats/", "DefaultSmarterLogDir", "/var/stats/")]
		[InlineData("Admin/frmExtensionSettings.aspx", "txtImages", "* .", "Enter at least one extension for images.", "*.png", "ImageExtension", ".png")]
		public void SettingsPageStoresAndShowsTheValueAndRefusesAMistake(string path, string field, string mistake, string error, string value, string setting, string stored)
		{
			// The stored form can differ from what was typed: in the extensions case *.png is
			// stored as .png, and the page value is compared trimmed and ignoring case.
			var browser = Admin(app);
			string page = browser.Get(path);
			string before = Setting(setting);
			// The value shown before any change is kept to be saved back at the end.
			string original = Form(page, new Dictionary<string, string>())[field];

			page = Click(browser, path, page, "btnSave", new Dictionary<string, string> { { field, mistake } });
			Assert.Contains(error, page);
			// The refused save must leave the stored setting as it was.
			Assert.Equal(before, Setting(setting));

			// A fresh Get gives a page without the refused input before the good value is posted.
			page = Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string> { { field, value } });
			Assert.Contains("Settings saved.", page);
			Assert.Equal(stored, Setting(setting));
			Assert.Equal(stored, Form(browser.Get(path), new Dictionary<string, string>())[field].Trim(), true);

			Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string> { { field, original } });
		}

		[Fact]
		public void AdminPasswordAndRowsPerPageAreStoredAndTheNewPasswordIsTheOneLoginNeeds()
		{
			const string path = "Admin/frmGeneralSettings.aspx";
			var browser = Admin(app);
			string page = browser.Get(path);

			page = Click(browser, path, page, "btnSave", new Dictionary<string, string>
			{
				{ "txtAdminOldPassword", "" }, { "txtAdminNewPassword", "n3w" }, { "txtAdminConfirmPassword", "n3w" }
			});
			// An empty current password makes the page refuse the new one.
			Assert.Contains("The current password is not correct.", page);

			// The current password alone, with no new one, changes no password.
			Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string> { { "txtAdminOldPassword", "admin" } });
			// admin still logs in, so no password changed.
			Assert.EndsWith("/Default.aspx", LastUrl(app, "admin"));

			page = Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string>
			{
				{ "txtAdminOldPassword", "admin" }, { "txtAdminNewPassword", "n3w" }, { "txtAdminConfirmPassword", "n3w" }, { "lstRows", "100" }
			});
			Assert.Contains("Settings saved.", page);
			Assert.Equal("100", Setting("RowsPerPage"));
			Assert.Contains("<option selected=\"selected\" value=\"100\">", browser.Get(path));

			// The old password now ends on the login page.
			Assert.EndsWith("/Login.aspx", LastUrl(app, "admin"));
			browser = Admin(app, "n3w");
			// Puts back the password admin and 25 rows per page.
			Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string>
			{
				{ "txtAdminOldPassword", "n3w" }, { "txtAdminNewPassword", "admin" }, { "txtAdminConfirmPassword", "admin" }, { "lstRows", "25" }
			});
			// Admin asserts that the restored password logs in again.
			Admin(app);
			Assert.Equal("25", Setting("RowsPerPage"));
		}

		private static string LastUrl(WebAppFixture app, string password)
		{
			var browser = app.NewClient();
			browser.Login("ADMIN", "admin", password);
			return browser.LastUrl;
		}

		[Fact]
		public void DefaultSkinAndSiteOverrideAreStoredAndShownAgain()
		{
			const string path = "Admin/frmSkins.aspx";
			var browser = Admin(app);
			// Ticking chkEnable stores AllowSkinOverrideBySite as true, with Skin left at Horizon,
			// and the box is shown ticked again.
			string page = Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string> { { "chkEnable", "on" } });
			Assert.Contains("Settings saved.", page);
			Assert.Equal("true", Setting("AllowSkinOverrideBySite"));
			Assert.Equal("Horizon", Setting("Skin"));
			Assert.Matches("id=\"ctl00_MPH_chkEnable\"[^>]*checked", browser.Get(path));

			// null drops the checkbox from the post, which unticks it.
			Click(browser, path, browser.Get(path), "btnSave", new Dictionary<string, string> { { "chkEnable", null } });
			Assert.Equal("false", Setting("AllowSkinOverrideBySite"));
		}

		[Fact]
		public void LicensingShowsTheFreeEditionAndActivationIsRefused()
		{
			const string path = "Admin/frmLicensing.aspx";
			var browser = Admin(app);
			string page = browser.Get(path);
			// The page must show the Free edition and one site.
			Assert.Matches("Edition</td><td><span[^>]*>Free</span>", page);
			Assert.Contains("Sites: 1", page);

			// The first button brings up the activation form and the second sends the key; the key
			// is refused, and LicenseKey and ActivationKey stay empty.
			page = Click(browser, path, page, "ActivateImageButton", new Dictionary<string, string>());
			page = Click(browser, path, page, "ActivateNowGoButton", new Dictionary<string, string> { { "txtLKey", "ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF" } });
			Assert.Contains("The license key is not valid: activation refused.", page);
			Assert.Equal("", Setting("LicenseKey"));
			Assert.Equal("", Setting("ActivationKey"));
		}
	}
}
