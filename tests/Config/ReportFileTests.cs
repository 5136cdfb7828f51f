/*
 * Loads report definitions and a report menu from small XML files. It checks that the text-file
 * cache notices a changed file with and without a watcher, and reads report configuration with no
 * file written. It also pins down the last-week and quarter-to-date ranges used by report
 * requests. Each test gets a temp folder created in the constructor and deleted in Dispose; paths
 * are built by concatenation, hence the trailing slash.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SmarterStats.Config;
using SmarterStats.Config.ConfigFiles;
using SmarterStats.Config.V3;
using Xunit;

namespace Tests.Config
{
	public class ReportFileTests : IDisposable
	{
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";

		public ReportFileTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ReportConfigAndMenuFilesLoadTheirItems()
		{
			// One report item with a chart, query, sort and two table columns, and one standard
			// report that includes it with showChart False.
			File.WriteAllText(folder + "ReportConfig.xml",
				"<ReportConfig><ReportItem reportID=\"Top_Pages\" title=\"@ReportItem_Top_Pages\"><Chart xColumn=\"page\" yColumns=\"hits\"/>" +
				"<QueryTable>fTopPages</QueryTable><DefaultSort>hits desc</DefaultSort><DataTable><Column columnID=\"page\" renderEngine=\"URL\"/><Column columnID=\"hits\" renderEngine=\"COUNTER\"/></DataTable></ReportItem>" +
				"<StandardReport reportID=\"Overview\" title=\"@StandardReport_Overview\"><StandardReportItem reportItemID=\"Top_Pages\" showChart=\"False\"/></StandardReport></ReportConfig>");
			File.WriteAllText(folder + "ReportItemMenu.xml",
				"<Tree><TreeViewNode Text=\"@Menu_Content\"><TreeViewNode ReportID=\"Top_Pages\"/><TreeViewNode ReportID=\"Top_Images\" Text=\"Images\"/></TreeViewNode><TreeViewNode Text=\"Empty\"/></Tree>");

			ReportConfigFile config = new ReportConfigFile();
			config.Load(folder + "ReportConfig.xml");
			ReportItem item = config.GetReportItem("Top_Pages");
			// ChartYColumns is compared as the raw attribute string, so a single column reads as
			// hits.
			Assert.Equal(new[] { "fTopPages", "hits desc", "page", "hits" }, new[] { item.QueryTable, item.DefaultSort, item.ChartXColumn, item.ChartYColumns });
			Assert.Equal(2, item.TableColumns.Length);
			Assert.Equal(new[] { "Overview" }, config.StandardReportIDs);
			Assert.False(config.GetStandardReport("Overview").ReportItems.Single().ShowChart);

			// The menu loader takes a translate function, and wrapping text in brackets shows
			// which names went through it. The node with only a ReportID comes out as
			// [@ReportItem_Top_Pages], while Text="Images" stays as written. The childless "Empty"
			// node yields no section, leaving one.
			ReportMenuSection section = Assert.Single(new ReportMenuFile(folder + "ReportItemMenu.xml", s => "[" + s + "]").ReportSections);
			Assert.Equal("[@Menu_Content]", section.name);
			Assert.Equal(new[] { "[@ReportItem_Top_Pages]|Top_Pages", "Images|Top_Images" }, section.reportItems.Select(i => i.name + "|" + i.reportId));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TextFileCacheReadsTheFileAgainAfterItChanges(bool useWatcher)
		{
			string file = folder + "text.txt";
			File.WriteAllText(file, "first");
			Assert.Equal("first", TextFileCache.Load(file, useWatcher).FileContents);

			File.WriteAllText(file, "second");
			// Moving the write time a minute ahead makes the second write's timestamp differ from
			// the first's even if both writes fall in the same clock tick.
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
			// Polls up to 50 times at 100 ms, about five seconds, because a watcher reports the
			// change asynchronously.
			for (int i = 0; i < 50 && TextFileCache.Load(file, useWatcher).FileContents != "second"; i++)
				Thread.Sleep(100);
			Assert.Equal("second", TextFileCache.Load(file, useWatcher).FileContents);
		}

		[Fact]
		public void EmbeddedReportConfigsGiveTheStandardReportWithItsItem()
		{
			// No file is written for this test, so the named report comes from configuration the
			// code already holds; the ConfigUser is a default one.
			ConfigReport report = ConfigReport.GetReport("Site Activity Report", false, new ConfigUser());

			ConfigReportItem item = Assert.Single(report.reportItems);
			Assert.Equal("fTopPages", item.query);
			Assert.Equal("hits", Assert.Single(item.graphItem.graphItems).yCordField);
			Assert.Equal(new[] { "page", "hits" }, item.tableItem.tableItems.Select(c => c.datafield));
			// Filter fields map a column id to its display name, here page to Page.
			Assert.Equal("Page", SSReportItemConfigFile.GetUniqueFilterFields()["page"]);
		}

		/// <summary>A favorite's "last week" is the Sunday-to-Saturday week before this one, on every day.</summary>
		[Fact]
		public void LastWeekIsTheWholeWeekBeforeThisOne()
		{
			DateTime start, end;
			ReportRequest.GetDateRange(ReportRequestDateRangeOption.LastWeek, out start, out end);
			// DayOfWeek counts Sunday as 0, so on Wednesday the 13th this gives Sunday the 10th,
			// and last week then runs from Sunday the 3rd to Saturday the 9th.
			DateTime sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
			Assert.Equal(sunday.AddDays(-7), start);
			Assert.Equal(sunday.AddDays(-1), end);
		}

		/// <summary>"Quarter to date" runs from the quarter's first day to today, as the other ranges to date do.</summary>
		[Fact]
		public void QuarterToDateEndsToday()
		{
			DateTime start, end;
			ReportRequest.GetDateRange(ReportRequestDateRangeOption.QuarterToDate, out start, out end);
			// (Month - 1) / 3 * 3 + 1 gives the quarter's first month: for May, (5 - 1) / 3 = 1,
			// times 3 plus 1 is 4, April.
			Assert.Equal(new DateTime(DateTime.Today.Year, (DateTime.Today.Month - 1) / 3 * 3 + 1, 1), start);
			Assert.Equal(DateTime.Today, end);
		}
	}
}
