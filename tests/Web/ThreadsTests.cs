using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using Xunit;

namespace Tests.Web
{
	/// <summary>
	/// Runs code in an application domain of its own whose web root is a given folder, so that
	/// WebPath, the config store and the threads keep statics of their own there.
	/// </summary>
	public static class WebRootDomain
	{
		public static void Run(string root, CrossAppDomainDelegate work, params object[] data)
		{
			AppDomain domain = AppDomain.CreateDomain("webroot", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.SetData(".appPath", root.TrimEnd('/') + "/");
				domain.SetData(".appVPath", "/");
				domain.SetData("data", data);
				domain.DoCallBack(work);
				object error = domain.GetData("error");
				if (error != null)
					throw new Exception((string)error);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>In the domain: the i-th data value.</summary>
		public static T Data<T>(int i)
		{
			return (T)((object[])AppDomain.CurrentDomain.GetData("data"))[i];
		}

		/// <summary>In the domain: points the config store at the web root's App_Data/Config.</summary>
		public static void UseConfigStore()
		{
			string config = (string)AppDomain.CurrentDomain.GetData(".appPath") + "App_Data/Config/";
			AppConfigFile.AppConfigFilename = config + "AppConfig.xml";
			SiteConfigFile.SiteConfigFileFormatString = config + "Sites/Site{0}.xml";
		}

		/// <summary>In the domain: true when check holds within seconds.</summary>
		public static bool WaitFor(Func<bool> check, int seconds)
		{
			for (int i = 0; i < seconds * 10 && !check(); i++)
				Thread.Sleep(100);
			return check();
		}

		/// <summary>Copies the data and theme folders of a web root (not its bin) to a new folder.</summary>
		public static string CopyData(string webRoot)
		{
			string to = Path.Combine(Path.GetTempPath(), "sswebdata" + Guid.NewGuid().ToString("N"));
			foreach (string dir in new[] { "App_Data", "App_Themes" })
				foreach (string f in Directory.GetFiles(Path.Combine(webRoot, dir), "*", SearchOption.AllDirectories))
				{
					string dest = to + f.Substring(webRoot.Length);
					Directory.CreateDirectory(Path.GetDirectoryName(dest));
					File.Copy(f, dest);
				}
			return to;
		}
	}

	/// <summary>
	/// The threads Global.asax.cs starts, each run for one pass in a domain of its own over the
	/// running program's service stand-in.
	/// </summary>
	[Collection("WebApp")]
	public class ThreadsTests
	{
		private readonly WebAppFixture app;

		public ThreadsTests(WebAppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public void CleanImagesRemovesOldTempFiles()
		{
			string root = Path.Combine(Path.GetTempPath(), "ssclean" + Guid.NewGuid().ToString("N"));
			string[] files = { "Temp/old.png", "Temp/new.png", "App_Data/temp/old.log", "App_Data/temp/old.zip" };
			foreach (string f in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
				File.WriteAllText(Path.Combine(root, f), "x");
				if (f.Contains("old"))
					File.SetLastWriteTime(Path.Combine(root, f), DateTime.Now.AddHours(-4));
			}

			WebRootDomain.Run(root, () =>
			{
				CleanImages.Start();
				WebRootDomain.WaitFor(() => !File.Exists(WebRootDomain.Data<string>(0)), 10);
				CleanImages.Stop();
			}, Path.Combine(root, "Temp/old.png"));

			Assert.Equal(new[] { false, true, false, true }, files.Select(f => File.Exists(Path.Combine(root, f))).ToArray());
			Directory.Delete(root, true);
		}

		[Fact]
		public void EmailReportsSendsDueDailyReport()
		{
			string root = WebRootDomain.CopyData(app.WebRoot);
			using (var smtp = new Tests.Charts.LocalSmtpServer())
			{
				WebRootDomain.Run(root, () =>
				{
					WebRootDomain.UseConfigStore();
					ConfigSettings settings = AppConfigFile.Settings;
					settings.DefaultSMTPServer = "127.0.0.1:" + WebRootDomain.Data<int>(0);
					settings.FromEmailAddress = "stats@example.com";
					AppConfigFile.Settings = settings;
					// A daily report goes out after 02:00 site time: the site gets a zone where it is day now.
					ConfigSiteSettings site = ConfigSiteSettings.GetOne(WebAppFixture.SiteId);
					site.TimeZoneIndex = Array.Find(EvbeDex.Common.TimeZone.TimeZoneImporter.ImportDefaults(), z => z.ConvertFromUtc(DateTime.UtcNow).Hour >= 3 && z.ConvertFromUtc(DateTime.UtcNow).Hour < 22).Index;
					site.Save();
					ConfigUser user = ConfigUser.GetOne(WebAppFixture.SiteId, WebAppFixture.SiteAdmin);
					user.ScheduledReports.Add(new ConfigScheduledReport { ReportID = "Overview", Frequency = 1, ToAddress = "owner@example.com", GUID = Guid.NewGuid().ToString() });
					user.Save();

					EmailReports.start();
					WebRootDomain.WaitFor(() => ConfigUser.GetOne(WebAppFixture.SiteId, WebAppFixture.SiteAdmin).ScheduledReports[0].DateLastSentUTC.Date == DateTime.UtcNow.Date, 120);
					EmailReports.StopThread();
				}, smtp.Port);

				string mail = smtp.WaitForMessage(10);
				Assert.NotNull(mail);
				foreach (string part in new[] { "to: owner@example.com", "subject: www.example.com - [daily]", "content-type: text/html" })
					Assert.Contains(part, mail.ToLowerInvariant());
			}
			Directory.Delete(root, true);
		}

		/// <summary>
		/// The version check reads version_info from the service of each server; a server where
		/// no service answers is skipped with the failure in the log.
		/// </summary>
		[Fact]
		public void CheckRemoteServiceVersionsReadsServiceVersion()
		{
			string root = WebRootDomain.CopyData(app.WebRoot);
			string log = Path.Combine(root, "App_Data/Logs/SSLog.log");
			WebRootDomain.Run(root, () =>
			{
				WebRootDomain.UseConfigStore();
				new ConfigServer { ID = 2, IP = "127.0.0.2", Name = "none" }.Save();
				var check = SSWeb.HelperClasses.Threads.CheckRemoteServiceVersions.GetInstance();
				check.Start();
				WebRootDomain.WaitFor(() => File.Exists(WebRootDomain.Data<string>(0)), 30);
				if (check.HasMismatches)
					AppDomain.CurrentDomain.SetData("error", "versions differ");
			}, log);
			string text = File.ReadAllText(log);
			Assert.Contains("127.0.0.2|Failed|select * from version_info", text);
			Assert.DoesNotContain("127.0.0.1|Failed", text);
			Directory.Delete(root, true);
		}
	}

	/// <summary>
	/// ServiceCommunication's pass takes back the status of a site that the service has moved,
	/// and completes the move in the config store.
	/// </summary>
	[Collection("WebAppEmpty")]
	public class ThreadsMoveTests
	{
		private readonly EmptyWebAppFixture app;

		public ThreadsMoveTests(EmptyWebAppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public void ServiceCommunicationCompletesMove()
		{
			string stats = Path.Combine(Path.GetTempPath(), "ssmove" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(stats + "/from");
			File.WriteAllText(stats + "/from/data.txt", "x");
			Assert.Contains("<ResultCode>1</ResultCode>", ServicesTests.Call(app, "SiteAdmin.asmx/AddSite", "admin",
				"soUserName=owner&soPassword=pw&soFirstName=&soLastName=&ServerID=1&SiteID=0&DomainName=www.move.com&LogDirectory=" + stats
				+ "&LogFormat=W3Cex&LogWildcard=*&LogDaysBeforeDelete=-1&SmarterLogDirectory=" + stats + "/from&SmarterLogMonthsBeforeDelete=-1&ExportPath=&ExportPathURL=&TimeZoneID=4"));
			Assert.Contains("<ResultCode>1</ResultCode>", ServicesTests.Call(app, "SiteAdmin.asmx/MoveSite", "admin",
				"SiteID=1&DestServerID=1&DestSmarterLogPath=" + stats + "/to&DestLogFilePath=" + stats + "&DestExportPath=&DestExportPathURL=&CopyFiles=true"));
			Thread.Sleep(2000);

			WebRootDomain.Run(app.WebRoot, () =>
			{
				WebRootDomain.UseConfigStore();
				typeof(ServiceCommunication).GetMethod("reTransmit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			});

			string site = ServicesTests.Call(app, "SiteAdmin.asmx/GetSite", "admin", "SiteID=1");
			ServicesTests.Call(app, "SiteAdmin.asmx/DeleteSite", "admin", "SiteID=1&DeleteFiles=false");
			Assert.Contains("<SmarterLogDirectory>" + stats + "/to</SmarterLogDirectory>", site);
			Assert.True(File.Exists(stats + "/to/data.txt"));
			Directory.Delete(stats, true);
		}
	}
}
