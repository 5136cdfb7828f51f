/*
 * Renders bar, line and pie charts from a small hits table into a throwaway web root's Temp folder
 * and checks that each image changes with its values. It then mails an HTML report with one of
 * those charts inline to a local SMTP server and checks the parts of the message. Each test builds
 * its own root with NewWebRoot, runs product code inside WebRootDomain.Run with the test's value
 * passed as trailing data, and deletes the root afterwards. Inside that run, a mismatch is
 * recorded as the domain's "error" data.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using EvbeDex.Web;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.ChartRendering;
using Tests.Web;
using Xunit;

namespace Tests.Charts
{
	/// <summary>
	/// The chart classes of SSWeb (HelperClasses/ChartRendering) draw a three-row table into the
	/// web root's Temp folder, and EmailReportSender mails an HTML report with a chart inline.
	/// </summary>
	public class ChartsTests
	{
		/// <summary>
		/// Names the folder with a dashless GUID so no two tests share a root, and creates Temp,
		/// App_Data/Config/Sites and App_Data/Logs up front.
		/// </summary>
		private static string NewWebRoot()
		{
			string root = Path.Combine(Path.GetTempPath(), "sscharts" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "Temp"));
			Directory.CreateDirectory(Path.Combine(root, "App_Data/Config/Sites"));
			Directory.CreateDirectory(Path.Combine(root, "App_Data/Logs"));
			return root;
		}

		/// <summary>In the web root's domain: the chart of kind for the values, its file path.</summary>
		private static string Render(string kind, params int[] values)
		{
			// Any kind other than "bar" or "line" gives a pie chart, and only the pie gets a label
			// mode, set to show values.
			ChartBase chart = kind == "bar" ? new ChartVerticalBar(false) : kind == "line" ? (ChartBase)new ChartLine(false) : new ChartPie(false);
			if (kind == "pie")
				chart.SetLabelMode(ChartBase.LabelModes.Value, "");
			chart.SetupChartObject();
			DataTable table = new DataTable();
			table.Columns.Add("page", typeof(string));
			table.Columns.Add("hits", typeof(long));
			// Row i is named /page{i}.html, so a call with 10, 20, 30 gives /page0.html to
			// /page2.html with 10, 20 and 30 hits.
			for (int i = 0; i < values.Length; i++)
				table.Rows.Add("/page" + i + ".html", (long)values[i]);
			chart.FillChart(table, "page", new[] { "hits" }, new[] { "Hits" });
			// The returned file name is joined to the Temp folder under WebPath.PhysicalAppPath,
			// the folder the test later counts .png files in; CleanUp runs only after the name is
			// taken.
			string file = Path.Combine(WebPath.PhysicalAppPath, "Temp", chart.RenderToTempFolder(RenderType.Png));
			chart.CleanUp();
			return file;
		}

		[Theory]
		[InlineData("bar")]
		[InlineData("line")]
		[InlineData("pie")]
		public void ChartImageFollowsValues(string kind)
		{
			string root = NewWebRoot();
			WebRootDomain.Run(root, () =>
			{
				// Reads the kind from data slot 0, the value passed to Run after the lambda.
				string kindIn = WebRootDomain.Data<string>(0);
				// Two renders of 10, 20, 30 must match pixel for pixel, and the render of 30, 5,
				// 60 must differ from the first in at least 100 pixels.
				using (Bitmap a = new Bitmap(Render(kindIn, 10, 20, 30)), same = new Bitmap(Render(kindIn, 10, 20, 30)), b = new Bitmap(Render(kindIn, 30, 5, 60)))
				{
					// Walks pixel index p in row-major order, with p % Width as x and p / Width as
					// y, so in a 400-pixel-wide image p = 805 is pixel (5, 2); both bitmaps are
					// read at the first one's size.
					Func<Bitmap, Bitmap, int> differing = (x, y) => Enumerable.Range(0, x.Width * x.Height).Count(p => x.GetPixel(p % x.Width, p / x.Width) != y.GetPixel(p % x.Width, p / x.Width));
					if (differing(a, same) != 0 || differing(a, b) < 100)
						AppDomain.CurrentDomain.SetData("error", kindIn + ": the image does not follow the values");
				}
			}, kind);
			// Three renders leave three PNG files, so the repeated render with the same values
			// still writes its own file.
			Assert.Equal(3, Directory.GetFiles(Path.Combine(root, "Temp"), "*.png").Length);
			Directory.Delete(root, true);
		}

		[Fact]
		public void EmailReportArrivesWithTextHtmlAndInlineChart()
		{
			string root = NewWebRoot();
			// The SMTP server starts before the domain runs and is disposed only after the message
			// is read, so its port is live for the send.
			using (var smtp = new LocalSmtpServer())
			{
				WebRootDomain.Run(root, () =>
				{
					WebRootDomain.UseConfigStore();
					ConfigServer.AddLocalHost();
					ConfigSettings settings = AppConfigFile.Settings;
					// The server's port arrives as data slot 0 and goes into the host:port form of
					// the SMTP setting.
					settings.DefaultSMTPServer = "127.0.0.1:" + WebRootDomain.Data<int>(0);
					settings.FromEmailAddress = "stats@example.com";
					AppConfigFile.Settings = settings;

					EmailReportSender sender = new EmailReportSender(null);
					sender.ToAddress = "owner@example.com";
					sender.Subject = "Top pages";
					sender.ActiveAccount = new Authentication { SiteID = 1 };
					// AddMapping takes the chart's file path and returns the reference the img tag
					// uses; the check below expects it in the HTML as cid:ATT followed by the id.
					string cid = sender.Renderer.AddMapping(Render("bar", 10, 20, 30));
					sender.Send("<html><body><h1>Top pages</h1><img src=\"" + cid + "\"></body></html>", "Top pages as text", null, sender.Renderer);
				}, smtp.Port);

				string mail = smtp.WaitForMessage(10);
				Assert.NotNull(mail);
				Assert.Contains("Subject: Top pages", mail);
				// Pulls the attachment id, from ATT up to the next quote, out of the img source;
				// the image part must then carry that same id as its Content-ID.
				string id = System.Text.RegularExpressions.Regex.Match(mail, "cid:(ATT[^\"]+)").Groups[1].Value;
				// Header names and body text are matched against the lowercased mail, so their
				// capitalisation in the message does not matter.
				foreach (string part in new[] { "content-type: text/plain", "top pages as text", "content-type: text/html", "content-type: image/png", "content-id: <" + id.ToLowerInvariant() + ">" })
					Assert.Contains(part, mail.ToLowerInvariant());
			}
			Directory.Delete(root, true);
		}
	}
}
