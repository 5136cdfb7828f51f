/*
 * Exercises shared helpers. Time-zone conversion is checked across daylight-saving changes, along
 * with the fallback for an unknown zone index. FTP listing lines are parsed in both Unix and DOS
 * styles, FTP passwords are stored in a data row in encoded form, and translated strings are
 * looked up from an XML file. Each class stands alone; only the resource tests touch the file
 * system, pointing ResourceManager.TranslationsPath at a temporary folder.
 */
using System;
using System.Data;
using System.IO;
using EvbeDex.Common;
using EvbeDex.Common.FTP;
using EvbeDex.Common.TimeZone;
using SmarterStats.Config;
using Xunit;

namespace Tests.Common
{
	public class TimeZoneTests
	{
		// Each pair straddles a daylight-saving change: the offset differs on each side.
		[Theory]
		[InlineData(35, "2024-03-10 06:59", "2024-03-10 01:59")]
		[InlineData(35, "2024-03-10 07:00", "2024-03-10 03:00")]
		[InlineData(85, "2024-10-27 00:59", "2024-10-27 01:59")]
		[InlineData(85, "2024-10-27 01:00", "2024-10-27 01:00")]
		[InlineData(255, "2024-04-06 15:59", "2024-04-07 02:59")]
		[InlineData(255, "2024-04-06 16:00", "2024-04-07 02:00")]
		public void ConvertFromUtcHonoursDaylightSaving(int index, string utc, string expected)
		{
			// In the first index-35 pair, one UTC minute moves local time from 01:59 to 03:00, so
			// the offset changes by an hour at 07:00 UTC; the other pairs likewise sit one minute
			// apart across a change.
			DateTime local = TimeZoneImporter.GetValidTimeZone(index, true).ConvertFromUtc(DateTime.Parse(utc));
			Assert.Equal(DateTime.Parse(expected), local);
		}

		[Fact]
		public void UnknownIndexFallsBackToGmt()
		{
			// With fallback on, index 9999 gives zone 85; with it off, the same index throws
			// ArgumentOutOfRangeException.
			Assert.Equal(85, TimeZoneImporter.GetValidTimeZone(9999, true).Index);
			Assert.Throws<ArgumentOutOfRangeException>(() => TimeZoneImporter.GetValidTimeZone(9999, false));
		}
	}

	public class FtpFileInfoTests
	{
		/// <summary>
		/// Covers Unix ls lines: a directory, a file dated with a year instead of a time, and a
		/// symlink named without its target and not counted as a directory. It also covers DOS
		/// lines: a &lt;DIR&gt; entry and a file name containing a space.
		/// </summary>
		[Theory]
		[InlineData("drwxr-xr-x   2 ftp      ftp          4096 Mar 15 10:20 logs", "logs", true)]
		[InlineData("-rw-r--r--   1 ftp      ftp        123456 Jan  3  2023 ex230103.log", "ex230103.log", false)]
		[InlineData("lrwxrwxrwx   1 ftp      ftp             7 Mar 15 10:20 current -> logs", "current", false)]
		[InlineData("03-15-24  10:20AM       <DIR>          W3SVC1", "W3SVC1", true)]
		[InlineData("03-15-24  02:05PM               1234 my log.txt", "my log.txt", false)]
		public void ParsesListLines(string line, string name, bool isDirectory)
		{
			FtpFileInfo info = new FtpFileInfo();
			info.Parse(line);
			Assert.Equal(name, info.FileName);
			Assert.Equal(isDirectory, info.IsDirectory);
		}

		[Fact]
		public void MalformedLineThrows()
		{
			// A "total" summary line has no file fields and must throw FormatException rather than
			// give an empty entry.
			Assert.Throws<FormatException>(() => new FtpFileInfo().Parse("total 12"));
		}
	}

	public class PasswordTests
	{
		[Fact]
		public void FtpPasswordsRoundTripEncoded()
		{
			DataTable table = new DataTable();
			// The row gets these thirteen columns, all typed as object.
			foreach (string c in new[] { "Enabled", "Server", "Port", "Username", "Interval", "Password", "Directory", "ProxyType", "ProxyAddress", "ProxyPort", "ProxyUsername", "ProxyPassword", "SupportsResume" })
				table.Columns.Add(c, typeof(object));
			DataRow row = table.NewRow();
			FtpSettingsClass saved = new FtpSettingsClass { Username = "webuser", Password = "s3cr\u00e9t pass", ProxyPassword = "proxy!" };
			saved.SaveToRow(row);

			// The stored password differs from its plain text, and two different passwords stored
			// side by side differ, yet LoadFromRow gives both back, including the accented
			// character.
			Assert.NotEqual("s3cr\u00e9t pass", row["Password"]);
			Assert.NotEqual(row["Password"], row["ProxyPassword"]);
			FtpSettingsClass read = new FtpSettingsClass();
			read.LoadFromRow(row);
			Assert.Equal("s3cr\u00e9t pass", read.Password);
			Assert.Equal("proxy!", read.ProxyPassword);
		}
	}

	public class ResourceLookupTests : IDisposable
	{
		/// <summary>
		/// Ends with a slash because the translation file path is built by plain concatenation, and
		/// TranslationsPath is set to this same string.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";

		public ResourceLookupTests()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(folder + "en.xml", "<strings><string key=\"@Seconds\">Seconds</string><string key=\"Admin.Settings_TITLE\">Settings</string></strings>");
			// TranslationsPath is static, so every test in the class reads translations from this
			// folder.
			ResourceManager.TranslationsPath = folder;
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void PresentKeysGiveTheirText()
		{
			Assert.Equal("Seconds", ResourceManager.GetGlobalResourceString("@Seconds"));
			Assert.Equal("Settings", ResourceManager.GetGlobalResourceString("Admin.Settings_TITLE", "Admin.Settings_"));
			Assert.Equal("Seconds", ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent("@Seconds"));
		}

		[Fact]
		public void MissingKeysGiveWhatCallersExpect()
		{
			// A missing key comes back unchanged from the NoReplace lookup and in brackets from
			// GetGlobalResourceString; with a prefix the bracketed text drops it, so
			// Admin.Settings_OK with prefix Admin.Settings_ gives [OK].
			Assert.Equal("@ResultCode_599", ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent("@ResultCode_599"));
			Assert.Equal("[OK]", ResourceManager.GetGlobalResourceString("Admin.Settings_OK", "Admin.Settings_"));
			Assert.Equal("[@Minutes]", ResourceManager.GetGlobalResourceString("@Minutes"));
		}
	}
}
