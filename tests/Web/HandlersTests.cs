using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// The HTTP handlers of Web.config and the virtual path provider of Global.asax.cs, reached at
	/// the URLs the code builds for them in the running program.
	/// </summary>
	[Collection("WebApp")]
	public class HandlersTests
	{
		private readonly WebAppFixture app;

		public HandlersTests(WebAppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// Each handler serves its file (written into the web root for the test) with its content
		/// type; TreeviewImage.ashx reads the theme that ?changeskin put in the session.
		/// </summary>
		[Theory]
		[InlineData("App_Themes/Horizon/CSS/StyleSheet.ashx?guid=1&fileMask=Test", "App_Themes/Horizon/CSS/Test.css", "p { margin: 0 }", "text/css")]
		[InlineData("App_Themes/Horizon/Javascript/JavaScript.ashx?guid=1&fileMask=Test", "App_Data/Javascript/Test.js", "var a = 1;", "text/javascript")]
		[InlineData("JavaScript.ashx?fileMask=Root", "App_Data/Javascript/Root.js", "var b = 2;", "text/javascript")]
		[InlineData("Visifire.ashx", "HelperClasses/ChartRendering/Visifire.xap", "PK-xap", "application/x-silverlight-2-b2")]
		[InlineData("TempResource.ashx?file=chart.png", "App_Data/temp/chart.png", "PNG-bytes", "image/png")]
		[InlineData("TreeviewImage.ashx?i=test.gif", "App_Themes/Horizon/Images/16x16/test.gif", "GIF-bytes", "image/gif")]
		public void HandlerServesFile(string url, string file, string content, string contentType)
		{
			string path = Path.Combine(app.WebRoot, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			try
			{
				using (var http = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() }))
				{
					http.BaseAddress = new Uri("http://127.0.0.1:" + app.Port + "/");
					http.GetAsync("Login.aspx?changeskin=Horizon").Result.Dispose();
					var response = http.GetAsync(url).Result;
					Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
					Assert.Contains(content, response.Content.ReadAsStringAsync().Result);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// The provider hides the theme's style sheets from ASP.NET's theme, so a themed page links
		/// them through StyleSheet.ashx only, with the theme's control styles and no exception text.
		/// </summary>
		[Fact]
		public void ThemeStyleSheetsComeThroughStyleSheetHandler()
		{
			var client = app.NewClient();
			client.Login("ADMIN", "admin", "admin");
			string page = client.Get("Default.aspx");
			Assert.Contains("App_Themes/Horizon/CSS/StyleSheet.ashx?", page);
			Assert.DoesNotContain("CSS/SV5.css", page);
			string css = client.Get(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(page, "App_Themes/Horizon/CSS/StyleSheet.ashx[^\"]*").Value));
			Assert.Contains(".RadTreeView", css);
			Assert.DoesNotContain("Exception", css);
		}
	}
}
