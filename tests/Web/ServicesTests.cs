/*
 * Calls the running program's .asmx services over loopback HTTP and checks their XML answers by
 * substring. ServicesTests uses the fixture that has a site and log data. It runs each listed
 * method once with the admin password and once with a wrong one. It also calls the query service
 * after writing an authorization code into AppConfig.xml. ServicesEmptyTests uses the fixture with
 * no site and takes a site, a user and a second server through add, change and delete in one
 * ordered test, where later steps rely on what earlier steps created. Its SOAP helper serves the
 * global update method, and everything else goes through the shared form-post helper.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The .asmx web services of the running program, called as their callers call them: HTTP POST
	/// (form fields) and SOAP, with the admin credentials of AppConfig.xml and with a wrong password.
	/// </summary>
	[Collection("WebApp")]
	public class ServicesTests
	{
		/// <summary>
		/// xUnit passes one instance of this fixture to every class in the WebApp collection, so
		/// any state a test leaves behind is seen by the other classes.
		/// </summary>
		private readonly WebAppFixture app;

		public ServicesTests(WebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>Calls a web method by HTTP POST with authUserName admin and the password.</summary>
		public static string Call(WebAppFixture app, string method, string password, string args)
		{
			using (var http = new HttpClient())
			{
				// The check is a case-sensitive prefix match, so the method string must start with
				// lower-case svcglobalupdate, as the test data writes it, to get the capitalised
				// AuthUserName/AuthPassword field names.
				string user = method.StartsWith("svcglobalupdate") ? "AuthUserName=admin&AuthPassword=" : "authUserName=admin&authPassword=";
				// Args is joined with '&' only when it is non-empty, so GetServers with password
				// admin posts exactly authUserName=admin&authPassword=admin. Nothing is
				// URL-encoded, so callers must pass args already in form-field shape.
				var content = new StringContent(user + password + (args.Length > 0 ? "&" + args : ""), Encoding.UTF8, "application/x-www-form-urlencoded");
				// Blocks on .Result twice, once for the response and once for its body. The status
				// code is never checked, so an error page comes back as ordinary text and only the
				// caller's assertions catch it.
				return http.PostAsync("http://127.0.0.1:" + app.Port + "/Services/" + method, content).Result.Content.ReadAsStringAsync().Result;
			}
		}

		private static string Day(DateTime d)
		{
			// Produces the yyyy-MM-dd text that the StartDate and EndDate arguments take.
			return d.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Each method answers the admin with the store's and the service's figures for the site
		/// of the fixture (seven hits, 6100 bytes), and a wrong password with the code's own result.
		/// </summary>
		[Theory]
		[InlineData("ServerAdmin.asmx/GetServers", "", "<IP>127.0.0.1</IP>", "<ResultCode>-403</ResultCode>")]
		[InlineData("ServerAdmin.asmx/PingServer", "ServerID=1", "<ResultCode>1</ResultCode>", "<ResultCode>-403</ResultCode>")]
		[InlineData("ServerAdmin.asmx/GetGlobalDefaults", "", "<SmarterStatsAdmin>admin</SmarterStatsAdmin>", "<ResultCode>-403</ResultCode>")]
		[InlineData("SiteAdmin.asmx/GetAllSites", "IncludeDetails=true", "<DomainName>www.example.com</DomainName>", "<ResultCode>-403</ResultCode>")]
		[InlineData("SiteAdmin.asmx/GetSiteStatus", "SiteID=1", "<ResultCode>1</ResultCode>", "<ResultCode>-403</ResultCode>")]
		[InlineData("SiteAdmin.asmx/AddSite", "soUserName=o&soPassword=p&soFirstName=&soLastName=&ServerID=1&SiteID=0&DomainName=www.two.com&LogDirectory=/tmp&LogFormat=W3Cex&LogWildcard=*&LogDaysBeforeDelete=-1&SmarterLogDirectory=/tmp&SmarterLogMonthsBeforeDelete=-1&ExportPath=&ExportPathURL=&TimeZoneID=4", "<ResultCode>-409</ResultCode>", "<ResultCode>-403</ResultCode>")]
		[InlineData("UserAdmin.asmx/GetUsers", "SiteID=1", "<UserName>siteadmin</UserName>", "<ResultCode>-403</ResultCode>")]
		[InlineData("UserAdmin.asmx/ValidateLogin", "SiteID=1&UserName=siteadmin&Password=secret", "<ResultCode>1</ResultCode>", "<ResultCode>-403</ResultCode>")]
		[InlineData("Statistics.asmx/GetActivityForSite", "SiteID=1&StartDate={0}&EndDate={1}", "<Hits>7</Hits>", "<ResultCode>-403</ResultCode>")]
		[InlineData("Statistics.asmx/GetActivityForServer", "ServerID=1&StartDate={0}&EndDate={1}", "<Hits>7</Hits>", "<ResultCode>-403</ResultCode>")]
		[InlineData("Bandwidth.asmx/GetForSite", "SiteID=1&StartDate={0}&EndDate={1}&ServerID=1", "<Bandwidth>6100</Bandwidth>", "<ResultCode>-403</ResultCode>")]
		[InlineData("Bandwidth.asmx/GetForServer", "ServerID=1&StartDate={0}&EndDate={1}", "<Bandwidth>6100</Bandwidth>", "<ResultCode>-403</ResultCode>")]
		[InlineData("Diagnostics.asmx/GetSiteStatusForServer", "ServerID=1", "<SiteID>1</SiteID>", "<ResultCode>-403</ResultCode>")]
		[InlineData("ProductInfo.asmx/GetProductInfo", "", "<ProductName>", "<ResultCode>-403</ResultCode>")]
		[InlineData("ProductInfo.asmx/GetLicenseInfo", "", "<ResultCode>1</ResultCode>", "<ResultCode>-1</ResultCode>")]
		[InlineData("svcglobalupdate.asmx/ListGlobalUpdateFields", "", "<name>SmarterLogMaxMonths</name>", "<Message>Failed to log in.</Message>")]
		public void MethodAnswersAdminAndRefusesWrongPassword(string method, string args, string answer, string refusal)
		{
			// Puts the fixture's two log days into {0} and {1}. Args without placeholders pass
			// through unchanged, but a stray literal brace would make string.Format throw.
			args = string.Format(args, Day(WebAppFixture.Day1), Day(WebAppFixture.Day2));
			// Both calls send the same args and differ only in the password, so the refusal string
			// can only come from the credential check.
			Assert.Contains(answer, Call(app, method, "admin", args));
			Assert.Contains(refusal, Call(app, method, "wrong", args));
		}

		[Fact]
		public void QueryRunsWithAuthorizationCode()
		{
			string file = app.ConfigPath("AppConfig.xml");
			string config = File.ReadAllText(file);
			// The original text is kept in config so the finally block can restore the file even
			// when an assertion fails. If the file lacks the exact empty element, Replace changes
			// nothing and no code is set.
			File.WriteAllText(file, config.Replace("<WebServiceAuthorizationCode />", "<WebServiceAuthorizationCode>code-0123456789</WebServiceAuthorizationCode>"));
			try
			{
				// The query, including its spaces and the asterisk, goes into the body unencoded
				// because Call sends args as given.
				string args = "AuthorizationCode=code-0123456789&SiteID=1&Query=select * from site_status";
				Assert.Contains("<siteID>1</siteID>", Call(app, "Query.asmx/ExecuteQuery", "admin", args));
				// The same valid code with a wrong admin password must still fail, so the code
				// alone does not authorise the query.
				Assert.Contains("Authentication failure", Call(app, "Query.asmx/ExecuteQuery", "wrong", args));
			}
			finally
			{
				File.WriteAllText(file, config);
			}
		}
	}

	/// <summary>
	/// Adding, changing and deleting servers, sites and users through the services, in the
	/// program with no site (the free edition allows one).
	/// </summary>
	[Collection("WebAppEmpty")]
	public class ServicesEmptyTests
	{
		/// <summary>
		/// Shared by the WebAppEmpty collection, and this fixture starts with no site, so the first
		/// site added here is SiteID 1.
		/// </summary>
		private readonly EmptyWebAppFixture app;

		public ServicesEmptyTests(EmptyWebAppFixture app)
		{
			this.app = app;
		}

		private string Call(string method, string args)
		{
			// Every call from this class uses the admin password.
			return ServicesTests.Call(app, method, "admin", args);
		}

		private string Soap(string service, string method, string body)
		{
			using (var http = new HttpClient())
			{
				// One namespace serves both the body element and the SOAPAction header, so this
				// helper fits only methods declared in the global update service's namespace.
				string ns = "http://tempuri.org/SSWeb/svcGlobalUpdate";
				// The body is spliced in as raw XML inside an element named after the method, so
				// the caller must pass well-formed, already-escaped content.
				var content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
					+ method + " xmlns=\"" + ns + "\">" + body + "</" + method + "></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
				// The SOAPAction header is the quoted namespace, a slash and the method name.
				content.Headers.Add("SOAPAction", "\"" + ns + "/" + method + "\"");
				return http.PostAsync("http://127.0.0.1:" + app.Port + "/Services/" + service, content).Result.Content.ReadAsStringAsync().Result;
			}
		}

		[Fact]
		public void SitesUsersAndServersAreAddedChangedAndDeleted()
		{
			// Only a trailing '/' is trimmed, and the same existing temp folder serves as both the
			// log folder and the program's own log folder.
			string logs = Path.GetTempPath().TrimEnd('/');
			// ServerID 1 with SiteID=0 creates the site, and the next assertion confirms it was
			// given SiteID 1, the id that every later call uses.
			Assert.Contains("<ResultCode>1</ResultCode>", Call("SiteAdmin.asmx/AddSite", "soUserName=owner&soPassword=pw&soFirstName=A&soLastName=B&ServerID=1&SiteID=0&DomainName=www.new.com&LogDirectory=" + logs
				+ "&LogFormat=W3Cex&LogWildcard=*&LogDaysBeforeDelete=-1&SmarterLogDirectory=" + logs + "&SmarterLogMonthsBeforeDelete=-1&ExportPath=&ExportPathURL=&TimeZoneID=4"));
			Assert.Contains("<SiteID>1</SiteID>", Call("Diagnostics.asmx/GetSiteStatusForServer", "ServerID=1"));
			// UpdateSite sets LogDaysBeforeDelete to 10. The global update that follows sets
			// LogMaxDays to 30, and GetSite is expected to show 30, the later value.
			Assert.Contains("<ResultCode>1</ResultCode>", Call("SiteAdmin.asmx/UpdateSite", "SiteID=1&DomainName=www.changed.com&LogDirectory=" + logs
				+ "&LogFormat=W3Cex&LogWildcard=*&LogDaysBeforeDelete=10&SmarterLogDirectory=" + logs + "&SmarterLogMonthsBeforeDelete=5&ExportPath=&ExportPathURL=&TimeZoneID=4"));
			// This method reports success as ResultCode 0, unlike the form-post services, which
			// answer 1.
			Assert.Contains("<ResultCode>0</ResultCode>", Soap("svcglobalupdate.asmx", "UpdateAllDomainSettings",
				"<AuthUserName>admin</AuthUserName><AuthPassword>admin</AuthPassword><fields><DomainSettingFieldStruct><name>LogMaxDays</name><val>30</val></DomainSettingFieldStruct>"
				+ "<DomainSettingFieldStruct><name>DefaultReportRangeDays</name><val>30</val></DomainSettingFieldStruct></fields>"));
			// The two-second pause separates the global update from the reads that check its
			// effect.
			System.Threading.Thread.Sleep(2000);
			string site = Call("SiteAdmin.asmx/GetSite", "SiteID=1");
			Assert.Contains("<DomainName>www.changed.com</DomainName>", site);
			Assert.Contains("<LogDaysBeforeDelete>30</LogDaysBeforeDelete>", site);
			// DefaultReportRangeDays 30 is checked in the site's file, where it appears as
			// DefaultDateRange Last30Days.
			Assert.Contains("<DefaultDateRange>Last30Days</DefaultDateRange>", File.ReadAllText(app.ConfigPath("Sites/Site1.xml")));

			// bob is added with pw1 and then updated to pw2 and first name Rob, so the
			// ValidateLogin with pw2 shows the new password took effect.
			Assert.Contains("<ResultCode>1</ResultCode>", Call("UserAdmin.asmx/AddUser", "SiteID=1&UserName=bob&Password=pw1&FirstName=Bob&LastName=B&IsAdmin=false"));
			Assert.Contains("<ResultCode>1</ResultCode>", Call("UserAdmin.asmx/UpdateUser", "SiteID=1&UserName=bob&Password=pw2&FirstName=Rob&LastName=B&IsAdmin=true"));
			Assert.Contains("<FirstName>Rob</FirstName>", Call("UserAdmin.asmx/GetUser", "SiteID=1&UserName=bob"));
			Assert.Contains("<ResultCode>1</ResultCode>", Call("UserAdmin.asmx/ValidateLogin", "SiteID=1&UserName=bob&Password=pw2"));
			Assert.Contains("<ResultCode>1</ResultCode>", Call("UserAdmin.asmx/DeleteUser", "SiteID=1&UserName=bob"));
			Assert.DoesNotContain("<UserName>bob</UserName>", Call("UserAdmin.asmx/GetUsers", "SiteID=1"));

			// Because this fixture began with no site, no SiteInfo element at all may remain after
			// the delete.
			Assert.Contains("<ResultCode>1</ResultCode>", Call("SiteAdmin.asmx/DeleteSite", "SiteID=1&DeleteFiles=false"));
			Assert.DoesNotContain("<SiteInfo>", Call("SiteAdmin.asmx/GetAllSites", "IncludeDetails=false"));

			Assert.Contains("<ResultCode>1</ResultCode>", Call("ServerAdmin.asmx/AddServer", "ServerID=2&ServerIP=127.0.0.2&ServerName=second"));
			Assert.Contains("<ResultCode>1</ResultCode>", Call("ServerAdmin.asmx/UpdateServer", "ServerID=2&ServerIP=127.0.0.3&ServerName=second"));
			Assert.Contains("<IP>127.0.0.3</IP>", Call("ServerAdmin.asmx/GetServers", ""));
			Assert.Contains("<ResultCode>1</ResultCode>", Call("ServerAdmin.asmx/DeleteServer", "ServerID=2"));
			Assert.DoesNotContain("<ServerID>2</ServerID>", Call("ServerAdmin.asmx/GetServers", ""));
		}
	}
}
