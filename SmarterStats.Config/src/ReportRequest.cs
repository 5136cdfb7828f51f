/*
 * Describes a saved report request, with its report, row count, sort, chart and filter settings
 * and a named date range. It also turns a range option into concrete start and end dates relative
 * to today. FavoriteReportRequest adds a position so favorites can be sorted.
 */
using System;

namespace SmarterStats.Config
{
	[Serializable]
	public class ReportRequest
	{
		/// <summary>
		/// Both outputs start at today's date with no time part, and each case moves one or both.
		/// Ranges are inclusive, so Last7Days covers today and the six days before it. Options
		/// without a case get the same range as Last7Days.
		/// </summary>
		public static void GetDateRange(ReportRequestDateRangeOption dateRangeType, out DateTime startDate, out DateTime endDate) {
			startDate=System.DateTime.Today;
			endDate=System.DateTime.Today;
			switch (dateRangeType) {
				case ReportRequestDateRangeOption.Yesterday:
					startDate=startDate.AddDays(-1);
					endDate=endDate.AddDays(-1);
					break;
				case ReportRequestDateRangeOption.Last7Days:
					startDate=startDate.AddDays(-6);
					break;
				case ReportRequestDateRangeOption.Last30Days:
					startDate=startDate.AddDays(-29);
					break;
				case ReportRequestDateRangeOption.LastWeek:
					// Goes back 7 days and then to the Sunday. On a Wednesday the 10th, this gives
					// Sunday the 31st to Saturday the 6th.
					startDate=startDate.AddDays(-7);
					while (startDate.DayOfWeek!=DayOfWeek.Sunday) { startDate=startDate.AddDays(-1); }
					endDate=startDate.AddDays(6);
					break;
				case ReportRequestDateRangeOption.LastMonth:
					// With today the 15th, start goes back one month and then 14 days to the 1st
					// of last month, and end goes back 15 days to the last day of last month.
					startDate=startDate.AddMonths(-1);
					startDate=startDate.AddDays(-(startDate.Day-1));
					endDate=endDate.AddDays(-endDate.Day);
					break;
				case ReportRequestDateRangeOption.LastQuarter:
					// Going back three months lands in the previous quarter (in August it gives
					// May), whose first and last days then become the range.
					startDate=startDate.AddMonths(-3);
					GetQuarterStartAndEndDate(startDate,ref startDate,ref endDate);
					break;
				case ReportRequestDateRangeOption.LastYear:
					startDate=startDate.AddYears(-1);
					// Start becomes the first day of last year; end goes to the first day of this
					// year and then back one day to the last day of last year.
					startDate=startDate.AddMonths(-(startDate.Month-1));
					startDate=startDate.AddDays(-(startDate.Day-1));
					endDate=endDate.AddMonths(-(endDate.Month-1));
					endDate=endDate.AddDays(-endDate.Day);
					break;
				case ReportRequestDateRangeOption.WeekToDate:
					// On a Sunday, start stays today.
					while (startDate.DayOfWeek!=DayOfWeek.Sunday) { startDate=startDate.AddDays(-1); }
					break;
				case ReportRequestDateRangeOption.MonthToDate:
					startDate=startDate.AddDays(-(startDate.Day-1));
					break;
				case ReportRequestDateRangeOption.QuarterToDate:
					GetQuarterStartAndEndDate(startDate,ref startDate,ref endDate);
					endDate=System.DateTime.Today;
					break;
				case ReportRequestDateRangeOption.YearToDate:
					startDate=startDate.AddMonths(-(startDate.Month-1));
					startDate=startDate.AddDays(-(startDate.Day-1));
					break;
				case ReportRequestDateRangeOption.Today:
					// Do nothing.  Start and End dates are today.
					break;
				default:
					startDate=startDate.AddDays(-6);
					break;
			}
		}

		/// <summary>
		/// The quarter index runs 0 to 3. For May, (5-1)/3 = 1, so start is the 1st of April and
		/// end is the 1st of June plus a month minus a day, the 30th of June.
		/// </summary>
		private static void GetQuarterStartAndEndDate(DateTime dateInQuarter, ref DateTime startDate, ref DateTime endDate) {
			int quarter=((dateInQuarter.Month-1)/3);
			int year=dateInQuarter.Year;
			startDate=new DateTime(year,(quarter*3)+1,1);
			endDate=new DateTime(year,(quarter*3)+3,1);
			endDate=endDate.AddMonths(1).AddDays(-1);
		}

		public string guid="";
		public string friendlyName="";
		public string reportId="";
		public int rowCount=100;
		public string sortBy="";
		public ReportRequestDateRangeOption dateRangeType=ReportRequestDateRangeOption.Last7Days;

		public string reportType="ReportItem";
		public string chartType="";
		public string chartValue1="";
		public string chartValue2="";
		public string filterSetGuid="";
		public string spiderFilter="";
	}

	public class FavoriteReportRequest : ReportRequest, IComparable
	{
		/// <summary>
		/// Int32.MaxValue makes entries with no set position sort after all positioned ones.
		/// </summary>
		public int order=Int32.MaxValue;
        public string interactiveFilePath = "";

		/// <summary>
		/// Orders by position only; obj must be a FavoriteReportRequest or the cast throws.
		/// </summary>
		public int CompareTo(Object obj) {
			return order.CompareTo(((FavoriteReportRequest)obj).order);
		}
	}
}
