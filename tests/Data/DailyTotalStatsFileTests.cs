/*
 * Writes a stats file with parts for two days through a subclass that can fill the protected day
 * slots, then commits and closes it. It opens the file fresh and checks each day's counts,
 * including a bandwidth beyond the 32-bit range, the stored start date, and that a day never set
 * reads as null.
 */
using System;
using System.IO;
using SmarterStats.Data.SmarterLogs;
using Xunit;

namespace Tests.Data
{
	public class DailyTotalStatsFileTests
	{
		// DayParts is protected: a new day's part is put in through a subclass, as the service does.
		class StatsFile : DailyTotalStatsFile
		{
			/// <summary>
			/// The day is a zero-based slot: 4 holds March 5 and 9 holds March 10.
			/// </summary>
			public void SetDay(int day, DailyTotalStatsFilePart part) { DayParts[day] = part; }
		}

		static DailyTotalStatsFilePart Part(DateTime day, string key, int hits, long bandwidth)
		{
			DailyTotalStatsFilePart part = new DailyTotalStatsFilePart { Changed = true, Header = new StandardHeader("DTSF", 1, day) };
			// Sessions and page views come from integer division of hits, so 33 hits give 16
			// sessions and 11 page views, and 120 give 60 and 40.
			part.WrapperLookup[key] = new DailyTotalStatsFilePartItem { Value = key, Hits = hits, Sessions = hits / 2, PageViews = hits / 3, Bandwidth = bandwidth };
			return part;
		}

		[Fact]
		public void TwoDaysCommittedThroughZipReadBack()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string filename = Path.Combine(dir, "2024-03.dts");
			try
			{
				StatsFile file = new StatsFile();
				// Writing and reading back use the same directory, file name and 6.
				file.Open(dir, filename, 6);
				file.SetDay(4, Part(new DateTime(2024, 3, 5), "site", 120, 5000000000L));
				file.SetDay(9, Part(new DateTime(2024, 3, 10), "site", 33, 42));
				file.CommitToDisk();
				file.Close();

				DailyTotalStatsFile read = new DailyTotalStatsFile();
				read.Open(dir, filename, 6);
				DailyTotalStatsFilePartItem day5 = (DailyTotalStatsFilePartItem)read.GetForDay(4).WrapperLookup["site"];
				DailyTotalStatsFilePartItem day10 = (DailyTotalStatsFilePartItem)read.GetForDay(9).WrapperLookup["site"];
				Assert.Equal(new long[] { 120, 60, 40, 5000000000L }, new long[] { day5.Hits, day5.Sessions, day5.PageViews, day5.Bandwidth });
				Assert.Equal(new long[] { 33, 16, 11, 42 }, new long[] { day10.Hits, day10.Sessions, day10.PageViews, day10.Bandwidth });
				Assert.Equal(new DateTime(2024, 3, 10), read.GetForDay(9).Header.DateStart);
				// Slot 5, March 6, was never set.
				Assert.Null(read.GetForDay(5));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
