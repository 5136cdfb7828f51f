/*
 * Serializable holder for a named custom report: its guid, default filter set, default date range
 * (Last30Days unless set), lock flags and report requests.
 */
using System;

namespace SmarterStats.Config
{
    [Serializable]
	public class CustomReport
	{
		public bool lockFilterSet;
		public bool lockDateRange;
		public string guid	= string.Empty;
		public string name	= string.Empty;
		public string defaultFilterSetGuid	= string.Empty;
		public ReportRequestDateRangeOption defaultDateRange = ReportRequestDateRangeOption.Last30Days;
		public CustomReportRequest[] reportItems = new CustomReportRequest[0];
	}
}
