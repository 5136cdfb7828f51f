/*
 * Runs the style sheet, script, temp resource handlers and a handler that requires login against
 * requests in memory. A fixture writes a theme and a script to a temp web root and points the app
 * domain's hosting data at it. Each theory row builds a context whose response goes to a
 * StringWriter, runs one handler and flushes. It then compares the status, the content type and
 * the exact body.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using EvbeDex.Web.HttpHandlers;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// A temporary web root that the test domain's hosting environment points at, holding a theme's
	/// style sheets and the common scripts.
	/// </summary>
	public class WebRootFixture
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "webroot-" + Guid.NewGuid().ToString("n"));

		public WebRootFixture()
		{
			Write(@"App_Themes/Horizon/CSS/Main.css", "/* comment */\nbody  {\n  color: red;\n}\n");
			Write(@"App_Themes/Horizon/CSS/Other.css", "p { margin: 0 }");
			Write(@"App_Data/Javascript/Common.js", "// header\nvar a = 'http://x'; // one\nfunction f() { return a; }\n");
			// These app domain entries give the hosting environment its physical and virtual root,
			// so request paths map into the temp folder.
			AppDomain.CurrentDomain.SetData(".appPath", Root + Path.DirectorySeparatorChar);
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
		}

		private void Write(string path, string text)
		{
			string file = Path.Combine(Root, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
		}

		public static HttpContext Request(string page, string query, StringWriter output)
		{
			// The query is given without "?", and everything the response writes goes to output.
			return new HttpContext(new SimpleWorkerRequest(page, query, output));
		}
	}

	public class HttpHandlerTests : IClassFixture<WebRootFixture>
	{
		/// <summary>
		/// The context has no logged-in user, so this handler is expected to answer 403 and never
		/// write "secret".
		/// </summary>
		private class LoginHandler : HttpHandlerBase
		{
			public override bool RequiresAuthentication { get { return true; } }
			public override string ContentMimeType { get { return "text/plain"; } }
			public override bool ValidateParameters(HttpContext context) { return true; }
			public override void SetResponseCachePolicy(HttpCachePolicy cache) { }
			public override void HandleRequest(HttpContext context) { context.Response.Write("secret"); }
		}

		private static IHttpHandler Handler(string name)
		{
			switch (name)
			{
				case "css": return new CommonCssHandler();
				case "js": return new CommonJSHandler();
				case "temp": return new TempResourceHandler();
				default: return new LoginHandler();
			}
		}

		[Theory]
		[InlineData("css", "App_Themes/Horizon/CSS/StyleSheet.ashx", "fileMask=Main&rtl=false", 200, "text/css", "\r\n/* Main.css */\r\nbody { color: red; }\r\n")]
		[InlineData("js", "App_Themes/Horizon/Javascript/JavaScript.ashx", "fileMask=Common", 200, "text/javascript", "\r\n/* Common.js */\r\nvar a = 'http://x'; \nfunction f() { return a; }\n")]
		[InlineData("css", "App_Themes/Missing/CSS/StyleSheet.ashx", "fileMask=Main", 404, null, "")]
		[InlineData("js", "JavaScript.ashx", "fileMask=../../x", 404, null, "")]
		[InlineData("temp", "TempResource.ashx", "file=run.exe", 403, null, "")]
		[InlineData("login", "Secret.ashx", "", 403, null, "")]
		public void HandlerAnswersRequest(string handler, string page, string query, int status, string contentType, string body)
		{
			StringWriter output = new StringWriter();
			HttpContext context = WebRootFixture.Request(page, query, output);
			Handler(handler).ProcessRequest(context);
			// The flush pushes the buffered body into the writer before it is compared.
			context.Response.Flush();

			Assert.Equal(status, context.Response.StatusCode);
			if (contentType != null)
				Assert.Equal(contentType, context.Response.ContentType);
			Assert.Equal(body, output.ToString());
		}
	}
}
