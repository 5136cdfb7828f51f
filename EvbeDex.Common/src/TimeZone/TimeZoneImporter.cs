/*
 * Maps Windows time zone index numbers to zones backed by the framework's zone data, and picks one
 * either by index or by matching the server's local zone. The only shared state is the static
 * table, filled once when the class is first used and never changed here. ImportDefaults hands out
 * a copy of it, and GetValidTimeZone searches it by Index. GetCurrentTimeZone matches the local
 * zone first by id and then by its January and July UTC offsets. When nothing matches, it falls
 * back to index 85 through GetValidTimeZone, so no call order is needed.
 */
using System;

namespace EvbeDex.Common.TimeZone
{
	/// <summary>
	/// Each member reads the same table, so repeated lookups of one index return the same
	/// TimeZoneInfo instance.
	/// </summary>
	public static class TimeZoneImporter
	{
		/// <summary>
		/// The standard Windows time zone index list: index, IANA id, display name.
		/// </summary>
		static readonly TimeZoneInfo[] zones =
		{
			new TimeZoneInfo(0, "Etc/GMT+12", "(GMT-12:00) International Date Line West"),
			new TimeZoneInfo(1, "Pacific/Pago_Pago", "(GMT-11:00) Midway Island, Samoa"),
			new TimeZoneInfo(2, "Pacific/Honolulu", "(GMT-10:00) Hawaii"),
			new TimeZoneInfo(3, "America/Anchorage", "(GMT-09:00) Alaska"),
			new TimeZoneInfo(4, "America/Los_Angeles", "(GMT-08:00) Pacific Time (US and Canada); Tijuana"),
			new TimeZoneInfo(10, "America/Denver", "(GMT-07:00) Mountain Time (US and Canada)"),
			new TimeZoneInfo(13, "America/Chihuahua", "(GMT-07:00) Chihuahua, La Paz, Mazatlan"),
			new TimeZoneInfo(15, "America/Phoenix", "(GMT-07:00) Arizona"),
			new TimeZoneInfo(20, "America/Chicago", "(GMT-06:00) Central Time (US and Canada)"),
			new TimeZoneInfo(25, "America/Regina", "(GMT-06:00) Saskatchewan"),
			new TimeZoneInfo(30, "America/Mexico_City", "(GMT-06:00) Guadalajara, Mexico City, Monterrey"),
			new TimeZoneInfo(33, "America/Guatemala", "(GMT-06:00) Central America"),
			new TimeZoneInfo(35, "America/New_York", "(GMT-05:00) Eastern Time (US and Canada)"),
			new TimeZoneInfo(40, "America/Indiana/Indianapolis", "(GMT-05:00) Indiana (East)"),
			new TimeZoneInfo(45, "America/Bogota", "(GMT-05:00) Bogota, Lima, Quito"),
			new TimeZoneInfo(50, "America/Halifax", "(GMT-04:00) Atlantic Time (Canada)"),
			new TimeZoneInfo(55, "America/La_Paz", "(GMT-04:00) Caracas, La Paz"),
			new TimeZoneInfo(56, "America/Santiago", "(GMT-04:00) Santiago"),
			new TimeZoneInfo(60, "America/St_Johns", "(GMT-03:30) Newfoundland and Labrador"),
			new TimeZoneInfo(65, "America/Sao_Paulo", "(GMT-03:00) Brasilia"),
			new TimeZoneInfo(70, "America/Argentina/Buenos_Aires", "(GMT-03:00) Buenos Aires, Georgetown"),
			new TimeZoneInfo(73, "America/Godthab", "(GMT-03:00) Greenland"),
			new TimeZoneInfo(75, "Atlantic/South_Georgia", "(GMT-02:00) Mid-Atlantic"),
			new TimeZoneInfo(80, "Atlantic/Azores", "(GMT-01:00) Azores"),
			new TimeZoneInfo(83, "Atlantic/Cape_Verde", "(GMT-01:00) Cape Verde Islands"),
			new TimeZoneInfo(85, "Europe/London", "(GMT) Greenwich Mean Time: Dublin, Edinburgh, Lisbon, London"),
			new TimeZoneInfo(90, "Africa/Monrovia", "(GMT) Casablanca, Monrovia"),
			new TimeZoneInfo(95, "Europe/Budapest", "(GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague"),
			new TimeZoneInfo(100, "Europe/Warsaw", "(GMT+01:00) Sarajevo, Skopje, Warsaw, Zagreb"),
			new TimeZoneInfo(105, "Europe/Paris", "(GMT+01:00) Brussels, Copenhagen, Madrid, Paris"),
			new TimeZoneInfo(110, "Europe/Berlin", "(GMT+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna"),
			new TimeZoneInfo(113, "Africa/Lagos", "(GMT+01:00) West Central Africa"),
			new TimeZoneInfo(115, "Europe/Bucharest", "(GMT+02:00) Bucharest"),
			new TimeZoneInfo(120, "Africa/Cairo", "(GMT+02:00) Cairo"),
			new TimeZoneInfo(125, "Europe/Helsinki", "(GMT+02:00) Helsinki, Kiev, Riga, Sofia, Tallinn, Vilnius"),
			new TimeZoneInfo(130, "Europe/Athens", "(GMT+02:00) Athens, Istanbul, Minsk"),
			new TimeZoneInfo(135, "Asia/Jerusalem", "(GMT+02:00) Jerusalem"),
			new TimeZoneInfo(140, "Africa/Johannesburg", "(GMT+02:00) Harare, Pretoria"),
			new TimeZoneInfo(145, "Europe/Moscow", "(GMT+03:00) Moscow, St. Petersburg, Volgograd"),
			new TimeZoneInfo(150, "Asia/Riyadh", "(GMT+03:00) Kuwait, Riyadh"),
			new TimeZoneInfo(155, "Africa/Nairobi", "(GMT+03:00) Nairobi"),
			new TimeZoneInfo(158, "Asia/Baghdad", "(GMT+03:00) Baghdad"),
			new TimeZoneInfo(160, "Asia/Tehran", "(GMT+03:30) Tehran"),
			new TimeZoneInfo(165, "Asia/Dubai", "(GMT+04:00) Abu Dhabi, Muscat"),
			new TimeZoneInfo(170, "Asia/Yerevan", "(GMT+04:00) Baku, Tbilisi, Yerevan"),
			new TimeZoneInfo(175, "Asia/Kabul", "(GMT+04:30) Kabul"),
			new TimeZoneInfo(180, "Asia/Yekaterinburg", "(GMT+05:00) Ekaterinburg"),
			new TimeZoneInfo(185, "Asia/Karachi", "(GMT+05:00) Islamabad, Karachi, Tashkent"),
			new TimeZoneInfo(190, "Asia/Kolkata", "(GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi"),
			new TimeZoneInfo(193, "Asia/Kathmandu", "(GMT+05:45) Kathmandu"),
			new TimeZoneInfo(195, "Asia/Dhaka", "(GMT+06:00) Astana, Dhaka"),
			new TimeZoneInfo(200, "Asia/Colombo", "(GMT+06:00) Sri Jayawardenepura"),
			new TimeZoneInfo(201, "Asia/Novosibirsk", "(GMT+06:00) Almaty, Novosibirsk"),
			new TimeZoneInfo(203, "Asia/Yangon", "(GMT+06:30) Yangon Rangoon"),
			new TimeZoneInfo(205, "Asia/Bangkok", "(GMT+07:00) Bangkok, Hanoi, Jakarta"),
			new TimeZoneInfo(207, "Asia/Krasnoyarsk", "(GMT+07:00) Krasnoyarsk"),
			new TimeZoneInfo(210, "Asia/Shanghai", "(GMT+08:00) Beijing, Chongqing, Hong Kong SAR, Urumqi"),
			new TimeZoneInfo(215, "Asia/Singapore", "(GMT+08:00) Kuala Lumpur, Singapore"),
			new TimeZoneInfo(220, "Asia/Taipei", "(GMT+08:00) Taipei"),
			new TimeZoneInfo(225, "Australia/Perth", "(GMT+08:00) Perth"),
			new TimeZoneInfo(227, "Asia/Irkutsk", "(GMT+08:00) Irkutsk, Ulaanbaatar"),
			new TimeZoneInfo(230, "Asia/Seoul", "(GMT+09:00) Seoul"),
			new TimeZoneInfo(235, "Asia/Tokyo", "(GMT+09:00) Osaka, Sapporo, Tokyo"),
			new TimeZoneInfo(240, "Asia/Yakutsk", "(GMT+09:00) Yakutsk"),
			new TimeZoneInfo(245, "Australia/Darwin", "(GMT+09:30) Darwin"),
			new TimeZoneInfo(250, "Australia/Adelaide", "(GMT+09:30) Adelaide"),
			new TimeZoneInfo(255, "Australia/Sydney", "(GMT+10:00) Canberra, Melbourne, Sydney"),
			new TimeZoneInfo(260, "Australia/Brisbane", "(GMT+10:00) Brisbane"),
			new TimeZoneInfo(265, "Australia/Hobart", "(GMT+10:00) Hobart"),
			new TimeZoneInfo(270, "Asia/Vladivostok", "(GMT+10:00) Vladivostok"),
			new TimeZoneInfo(275, "Pacific/Port_Moresby", "(GMT+10:00) Guam, Port Moresby"),
			new TimeZoneInfo(280, "Pacific/Guadalcanal", "(GMT+11:00) Magadan, Solomon Islands, New Caledonia"),
			new TimeZoneInfo(285, "Pacific/Fiji", "(GMT+12:00) Fiji Islands, Kamchatka, Marshall Islands"),
			new TimeZoneInfo(290, "Pacific/Auckland", "(GMT+12:00) Auckland, Wellington"),
			new TimeZoneInfo(300, "Pacific/Tongatapu", "(GMT+13:00) Nuku'alofa"),
		};

		/// <summary>
		/// Callers get their own array, so sorting it or replacing its slots leaves the table used
		/// by the lookups as it is.
		/// </summary>
		public static TimeZoneInfo[] ImportDefaults()
		{
			// Array.Clone copies only the array: the TimeZoneInfo objects inside are the same ones
			// held in the table.
			return (TimeZoneInfo[])zones.Clone();
		}

		/// <summary>
		/// The listed zone whose offsets in January and July match the server's local zone, or GMT (85).
		/// </summary>
		public static TimeZoneInfo GetCurrentTimeZone()
		{
			// The zone of the server process, which is not necessarily the zone of the user
			// viewing the page.
			System.TimeZoneInfo local = System.TimeZoneInfo.Local;
			// Two sample instants six months apart, at midnight UTC on 15 January and 15 July of
			// the current year. Comparing both offsets tells apart zones that share a winter
			// offset but not a summer one, e.g. Europe/London (0 in January, +1 in July) and
			// Africa/Monrovia (0 in both).
			DateTime jan = new DateTime(DateTime.UtcNow.Year, 1, 15, 0, 0, 0, DateTimeKind.Utc), jul = jan.AddMonths(6);
			// An exact id match wins first. Each SystemZone access calls FindSystemTimeZoneById,
			// so an id unknown to the host's zone data throws out of this search instead of being
			// skipped.
			TimeZoneInfo match = Array.Find(zones, z => z.SystemZone.Id == local.Id);
			// The first entry in table order whose two offsets equal the local ones is taken. For
			// example, a local zone at +1 in January and +2 in July matches Europe/Budapest (95),
			// because Warsaw, Paris and Berlin have the same offsets but come later.
			if (match == null)
				match = Array.Find(zones, z => z.SystemZone.GetUtcOffset(jan) == local.GetUtcOffset(jan) && z.SystemZone.GetUtcOffset(jul) == local.GetUtcOffset(jul));
			// A local zone with no listed equivalent, e.g. one at +14:00 all year, gets index 85,
			// whose entry is in the table, so this call does not throw.
			return match ?? GetValidTimeZone(85, true);
		}

		/// <summary>
		/// The zone with this index; an unknown index gives GMT (85) when fallback is set and throws otherwise.
		/// </summary>
		public static TimeZoneInfo GetValidTimeZone(int index, bool fallback)
		{
			// Linear search by Index. The indexes in the table are distinct, so at most one entry
			// matches.
			TimeZoneInfo zone = Array.Find(zones, z => z.Index == index);
			// Index 85 is substituted only when the requested index was not found and the caller
			// allowed the fallback.
			if (zone == null && fallback)
				zone = Array.Find(zones, z => z.Index == 85);
			// With fallback false, an index that falls in a gap of the numbering ends up here,
			// e.g. 5, which lies between 4 and 10.
			if (zone == null)
				throw new ArgumentOutOfRangeException("index", index, "Unknown time zone index");
			return zone;
		}
	}
}
