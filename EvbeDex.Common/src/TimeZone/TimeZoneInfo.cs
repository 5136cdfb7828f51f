using System;

namespace EvbeDex.Common.TimeZone
{
	/// <summary>
	/// A time zone by its Windows "time zone index" number, converted through the framework's zone data
	/// (IANA id) so daylight saving is honoured.
	/// </summary>
	public class TimeZoneInfo
	{
		public int Index { get; private set; }
		readonly string zoneId;
		readonly string displayName;

		public TimeZoneInfo(int index, string zoneId, string displayName)
		{
			Index = index;
			this.zoneId = zoneId;
			this.displayName = displayName;
		}

		internal System.TimeZoneInfo SystemZone
		{
			get { return System.TimeZoneInfo.FindSystemTimeZoneById(zoneId); }
		}

		public DateTime ConvertFromUtc(DateTime utc)
		{
			return System.TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), SystemZone);
		}

		public override string ToString()
		{
			return displayName;
		}
	}
}
