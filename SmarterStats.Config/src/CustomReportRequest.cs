/*
 * Report request that sorts by order; requests left at the default Int32.MaxValue sort after every
 * request with a lower order.
 */
using System;
using SmarterStats.Config.ConfigFiles;

namespace SmarterStats.Config
{
	[Serializable()]
	public class CustomReportRequest : ReportRequest, IComparable
	{
        public int order = Int32.MaxValue;
        public string favoriteReportGuid = "";

		public CustomReportRequest() : base()
		{
		}
		public int CompareTo(object obj)
		{
			return this.order.CompareTo(((CustomReportRequest)obj).order);
		}
	}
}
