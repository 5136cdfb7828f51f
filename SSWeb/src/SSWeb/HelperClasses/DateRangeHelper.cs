/*
 * Turns a range name such as "LAST7DAYS" into start and end DateTimes measured from an origin day.
 * Both outputs start as the origin day, from 00:00:00 to 23:59:59. Each case moves the start; the
 * "LAST" calendar periods and YESTERDAY also move the end. Ranges ending "TODATE" and the
 * rolling-day ranges keep the end at the origin day's 23:59:59.
 */
using System;

namespace SSWeb.HelperClasses
{
    public class DateRangeHelper
    {
        public static void GetDatesFromDateRange(string dateRangeStr, DateTime dateOrigin, out DateTime dateStart, out DateTime dateEnd)
        {
            dateStart = new DateTime(dateOrigin.Year, dateOrigin.Month, dateOrigin.Day, 0, 0, 0);
            dateEnd = new DateTime(dateOrigin.Year, dateOrigin.Month, dateOrigin.Day, 23, 59, 59);
            // Names are matched without regard to case. An unknown name leaves the origin day's
            // range unchanged. A null name throws when ToUpperInvariant is called.
            switch (dateRangeStr.ToUpperInvariant())
            {
                case "TODAY":
                    return;
                case "YESTERDAY":
                    dateStart = dateStart.AddDays(-1);
                    dateEnd = dateEnd.AddDays(-1);
                    break;
                case "LAST7DAYS":
                    // Going back 6 days keeps the origin day inside the range, giving 7 days in
                    // all. LAST30DAYS works the same way and gives 30 days.
                    dateStart = dateStart.AddDays(-6);
                    break;
                case "LAST30DAYS":
                    dateStart = dateStart.AddDays(-29);
                    break;
                case "WEEKTODATE":
                    // Steps back one day at a time until Sunday. If the origin is a Sunday, the
                    // start stays on that day.
                    while (dateStart.DayOfWeek != DayOfWeek.Sunday)
                    {
                        dateStart = dateStart.AddDays(-1);
                    }
                    break;
                case "MONTHTODATE":
                    dateStart = new DateTime(dateOrigin.Year, dateOrigin.Month, 1, 0, 0, 0);
                    break;
                case "QUARTERTODATE":
                    // Walks back to the first month of the quarter and then sets day 1. For
                    // example, an origin of 15 May gives a start of 1 April.
                    while (dateStart.Month != 1 && dateStart.Month != 4 && dateStart.Month != 7 && dateStart.Month != 10)
                    {
                        dateStart = dateStart.AddMonths(-1);
                    }
                    dateStart = new DateTime(dateStart.Year, dateStart.Month, 1, 0, 0, 0);
                    break;
                case "YEARTODATE":
                    dateStart = new DateTime(dateOrigin.Year, 1, 1, 0, 0, 0);
                    break;
                case "LASTWEEK":
                    // Going back 7 days first lands in the previous week, and the loop then finds
                    // that week's Sunday. The end is that Sunday plus 6 days at 23:59:59, which is
                    // the Saturday. An origin that is itself a Sunday gives the previous Sunday
                    // through Saturday.
                    dateStart = dateStart.AddDays(-7);
                    while (dateStart.DayOfWeek != DayOfWeek.Sunday)
                    {
                        dateStart = dateStart.AddDays(-1);
                    }
                    dateEnd = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, 23, 59, 59);
                    dateEnd = dateEnd.AddDays(6);
                    break;
                case "LASTMONTH":
                    dateStart = dateStart.AddMonths(-1);
                    // AddMonths clamps the day, so an origin of 31 March becomes the last day of
                    // February. Subtracting Day-1 then gives 1 February. The end is one month
                    // later minus one second, which is the last day of February at 23:59:59.
                    dateStart = dateStart.AddDays(-(dateStart.Day - 1));
                    dateEnd = dateStart.AddMonths(1);
                    dateEnd = dateEnd.AddSeconds(-1);
                    break;
                case "LASTQUARTER":
                    // For example, 15 May minus 3 months is 15 February. The loop steps back to
                    // January, so the range runs from 1 January to 31 March at 23:59:59.
                    dateStart = dateStart.AddMonths(-3);
                    while (dateStart.Month != 1 && dateStart.Month != 4 && dateStart.Month != 7 && dateStart.Month != 10)
                    {
                        dateStart = dateStart.AddMonths(-1);
                    }
                    dateStart = new DateTime(dateStart.Year, dateStart.Month, 1, 0, 0, 0);
                    dateEnd = dateStart.AddMonths(3);
                    dateEnd = dateEnd.AddSeconds(-1);
                    break;
                case "LASTYEAR":
                    dateStart = new DateTime(dateStart.Year - 1, 1, 1, 0, 0, 0);
                    dateEnd = dateStart.AddYears(1);
                    dateEnd = dateEnd.AddSeconds(-1);
                    break;
            }
        }
    }
}
