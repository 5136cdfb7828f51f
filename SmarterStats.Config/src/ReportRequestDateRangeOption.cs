/*
 * Lists the preset report date ranges, relative to today, with explicit integer values 0 through
 * 11.
 */
namespace SmarterStats.Config
{
    public enum ReportRequestDateRangeOption
    {
        Today = 0,
        Last7Days = 1,
        Last30Days = 2,
        WeekToDate = 3,
        MonthToDate = 4,
        QuarterToDate = 5,
        YearToDate = 6,
        Yesterday = 7,
        LastWeek = 8,
        LastMonth = 9,
        LastQuarter = 10,
        LastYear = 11
    }
}
