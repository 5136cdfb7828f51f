using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The start and the login through the running program: the admin logs in to the shell with its
	/// navigation; a wrong password is refused with its message; logout returns to the login page.
	/// </summary>
	[Collection("WebApp")]
	public class LoginTests
	{
		private readonly WebAppFixture app;

		public LoginTests(WebAppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public void AdminLogsInAndOut()
		{
			var browser = app.NewClient();
			string shell = browser.Login("ADMIN", "admin", "admin");
			Assert.EndsWith("/Default.aspx", browser.LastUrl);
			Assert.Contains("ContentFrame", shell);
			Assert.Contains("Admin/frmSites.aspx", shell);
			Assert.Contains("127.0.0.1", System.IO.File.ReadAllText(app.ConfigPath("AppConfig.xml")));

			string after = browser.Get("Logout.aspx");
			Assert.Contains("txtPassword", after);
			browser.Get("Default.aspx");
			Assert.Contains("Login.aspx", browser.LastUrl, System.StringComparison.OrdinalIgnoreCase);
		}

		[Fact]
		public void SiteAdministratorLogsIn()
		{
			var browser = app.NewClient();
			string shell = browser.Login(WebAppFixture.SiteId.ToString(), WebAppFixture.SiteAdmin, WebAppFixture.SiteAdminPassword);
			Assert.EndsWith("/Default.aspx", browser.LastUrl);
			Assert.Contains("Client/frmCustomerWelcome.aspx", shell);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			var browser = app.NewClient();
			string page = browser.Login("ADMIN", "admin", "wrong");
			Assert.EndsWith("/Login.aspx", browser.LastUrl);
			Assert.Contains("The site ID, username or password is not correct.", page);
		}
	}
}
