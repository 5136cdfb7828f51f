/*
 * Checks that the config store writes AppConfig.xml and one Site{n}.xml file per site, and reads
 * them back after a reload. Each test points the store's static file paths at a new temp folder
 * and removes that folder afterwards. A test writes through the store, flags the cached file as
 * changed, and then checks what the store returns. Other tests hand-write site files in an old
 * table layout or with a bad value, and check what loading does with them. The last test edits the
 * file on disk and polls until the store returns the new value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmarterStats.Config;
using Xunit;

namespace Tests.Config
{
	/// <summary>
	/// AppConfig.xml and the site files, each test in a fresh temp folder (the store's paths are
	/// statics, so these tests share one class and run one after another).
	/// </summary>
	public class ConfigStoreTests : IDisposable
	{
		/// <summary>
		/// The trailing slash lets the constructor build paths by plain concatenation, such as
		/// folder + "Sites".
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";

		public ConfigStoreTests()
		{
			Directory.CreateDirectory(folder + "Sites");
			// The store may still hold settings cached under the previous test's file name, so
			// that name is kept here for the Reload call below.
			string previous = AppConfigFile.AppConfigFilename;
			AppConfigFile.AppConfigFilename = folder + "AppConfig.xml";
			SiteConfigFile.SiteConfigFileFormatString = folder + "Sites/Site{0}.xml";
			Reload(previous);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Flags the cached file as changed, as its watcher does, so the store reads its file again.
		/// </summary>
		static void Reload(string file)
		{
			// A file that was never loaded has no entry, so nothing is flagged.
			XmlFileCacheEntry entry = (XmlFileCacheEntry)XmlFileCache.CacheTable[file];
			if (entry != null) entry.ChangedOnDisk = true;
		}

		[Fact]
		public void FirstLoadCreatesAdminAndLocalServerThatStaysDeleted()
		{
			// With no AppConfig.xml in the folder, this creates the file with the default admin
			// and a server for 127.0.0.1.
			ConfigServer.AddLocalHost();

			Assert.True(File.Exists(AppConfigFile.AppConfigFilename));
			Assert.Equal("admin", AppConfigFile.Settings.SmarterStatsAdmin);
			Assert.Equal("admin", AppConfigFile.Settings.SmarterStatsPassword);
			ConfigServer local = Assert.Single(ConfigServer.GetAll());
			Assert.Equal("127.0.0.1", local.IP);
			// The service key is two groups of eight uppercase hex digits joined by a hyphen.
			Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{8}$", local.ServiceKey);
			// The admin password must not appear in the file as plain text after its tag.
			Assert.DoesNotContain("<SmarterStatsPassword>admin", File.ReadAllText(AppConfigFile.AppConfigFilename));

			// After a delete and a fresh read from disk, AddLocalHost must not add the local
			// server again, so it is only created on first load.
			ConfigServer.Delete(local.ID);
			Reload(AppConfigFile.AppConfigFilename);
			ConfigServer.AddLocalHost();
			Assert.Empty(ConfigServer.GetAll());
		}

		[Fact]
		public void ServerSiteSettingsAndUserAreSavedAndReadBack()
		{
			// In an empty store the first free server ID is 1, which the GetOne(1) check below
			// depends on.
			new ConfigServer { ID = ConfigServer.GetFreeServerID(), Name = "stats", IP = "127.0.0.1" }.Save();
			new ConfigSite { ID = 4, ServerID = 1, Name = "example.com" }.Save();
			ConfigSiteSettings site = ConfigSiteSettings.GetOne(4);
			site.DomainName = "example.com";
			site.LogFileWildcard = "ex*.log";
			site.SEOPhraseList = new[] { "web stats" };
			site.Save();
			new ConfigUser { SiteID = 4, UserName = "jo", Password = "s3cret", SecurityLevel = "Admin" }.Save();
			// Settings is read, changed and assigned back; the assignment is what saves it.
			ConfigSettings settings = AppConfigFile.Settings;
			settings.ShowAutoReminderPopups = false;
			settings.UsedReminderIdList.AddRange(new[] { 3, 5 });
			AppConfigFile.Settings = settings;

			// This forces a read from disk, so the checks below test what was written and not what
			// is in memory.
			Reload(AppConfigFile.AppConfigFilename);

			Assert.Equal("stats", ConfigServer.GetOne(1).Name);
			Assert.Equal("example.com", ConfigSite.GetOne(4).Name);
			Assert.Equal(1, ConfigSite.GetOne(4).ServerID);
			site = ConfigSiteSettings.GetOne(4);
			Assert.Equal(new object[] { 4, "example.com", "ex*.log", "web stats" }, new object[] { site.SiteID, site.DomainName, site.LogFileWildcard, site.SEOPhraseList.Single() });
			// The user name matches regardless of case, but the password must match exactly.
			Assert.True(ConfigUser.ValidatePassword(4, "JO", "s3cret"));
			Assert.False(ConfigUser.ValidatePassword(4, "jo", "wrong"));
			Assert.False(AppConfigFile.Settings.ShowAutoReminderPopups);
			Assert.Equal(new List<int> { 3, 5 }, AppConfigFile.Settings.UsedReminderIdList);
		}

		[Fact]
		public void ServerWithSitesIsNotDeletedAndASecondUserOfTheSameNameReplacesTheFirst()
		{
			new ConfigServer { ID = 1, Name = "stats", IP = "127.0.0.1" }.Save();
			new ConfigSite { ID = 1, ServerID = 1, Name = "example.com" }.Save();

			// A server that a site still refers to cannot be deleted.
			Assert.ThrowsAny<Exception>(() => ConfigServer.Delete(1));
			Assert.NotNull(ConfigServer.GetOne(1));

			new ConfigUser { SiteID = 1, UserName = "jo", Password = "one" }.Save();
			// User names compare without regard to case, so "JO" replaces "jo" and does not add a
			// second user.
			new ConfigUser { SiteID = 1, UserName = "JO", Password = "two" }.Save();
			Assert.Equal("two", Assert.Single(ConfigUser.GetAllForSite(1)).Password);
		}

		[Fact]
		public void SiteFileOfTheOldTableFormatIsConvertedOnLoad()
		{
			// The old layout has a NewDataSet root with separate Site and User elements, and nests
			// custom reports and favorites under the user.
			File.WriteAllText(string.Format(SiteConfigFile.SiteConfigFileFormatString, 9),
				"<NewDataSet><Site><SiteID>9</SiteID><DomainName>old.example.com</DomainName><Skin>Blue</Skin><KeywordPhrases><Phrase>web stats</Phrase></KeywordPhrases></Site>" +
				"<User><UserName>old</UserName><SecurityLevel>Admin</SecurityLevel><DefaultRowCount>25</DefaultRowCount>" +
				"<SubReport><SubReportName>Mine</SubReportName><ReportItem><ReportItemName>Top Pages</ReportItemName></ReportItem></SubReport>" +
				"<FavoriteReport><Guid>f1</Guid><ReportID>Top_Pages</ReportID><DateRangeType>Last7Days</DateRangeType></FavoriteReport></User></NewDataSet>");

			ConfigUser user = Assert.Single(ConfigUser.GetAllForSite(9));
			Assert.Equal("Admin", user.SecurityLevel);
			// The old report item name "Top Pages" must come out as the report ID "Top_Pages".
			Assert.Equal("Top_Pages", Assert.Single(Assert.Single(user.CustomReports).reportItems).reportId);
			Assert.Equal("f1", Assert.Single(user.FavoriteReports).guid);
			Assert.Equal("web stats", ConfigSiteSettings.GetOne(9).SEOPhraseList.Single());
			Assert.Equal("Blue", ConfigSiteSettings.GetOne(9).Skin);
			// Loading also rewrites the file in the new layout, whose second line starts with the
			// Site element.
			Assert.StartsWith("<Site>", File.ReadAllText(string.Format(SiteConfigFile.SiteConfigFileFormatString, 9)).Split('\n')[1]);
		}

		[Fact]
		public void SiteFileWithABadValueIsNeitherLoadedNorRewritten()
		{
			string file = string.Format(SiteConfigFile.SiteConfigFileFormatString, 9);
			// The ServerID "x" is not a number, so the file cannot be read.
			string text = "<Site><SiteMove><ServerID>x</ServerID></SiteMove><User><UserName>kept</UserName></User></Site>";
			File.WriteAllText(file, text);

			Assert.ThrowsAny<Exception>(() => ConfigUser.GetAllForSite(9));
			// A file that fails to load must be left byte for byte as it was written.
			Assert.Equal(text, File.ReadAllText(file));
		}

		[Fact]
		public void FtpPasswordWithACommaKeepsItsPlaceInTheServiceRecord()
		{
			ConfigSiteSettings site = new ConfigSiteSettings();
			site.FtpSettings.Password = "pa,ss";
			// ToString joins the fields with commas, so a raw comma in "pa,ss" would split it in
			// two and add one extra field.
			string[] fields = site.ToString().Split(',');

			Assert.Equal(new ConfigSiteSettings().ToString().Split(',').Length, fields.Length);
			// Field 34 holds the FTP password; DePipe turns the escaped form back into "pa,ss".
			Assert.Equal("pa,ss", DataHelper.DePipe(fields[34]));
		}

		[Fact]
		public void AppConfigIsReadAgainAfterItChangesOnDisk()
		{
			new ConfigServer { ID = 1, Name = "stats", IP = "127.0.0.1" }.Save();
			// The file is changed behind the store's back, so only the file watcher can make the
			// store see the new name.
			File.WriteAllText(AppConfigFile.AppConfigFilename, File.ReadAllText(AppConfigFile.AppConfigFilename).Replace(">stats<", ">renamed<"));

			// This polls up to 50 times, 100 ms apart, so the watcher gets about five seconds.
			for (int i = 0; i < 50 && ConfigServer.GetOne(1).Name != "renamed"; i++)
				Thread.Sleep(100);
			Assert.Equal("renamed", ConfigServer.GetOne(1).Name);
		}
	}
}
