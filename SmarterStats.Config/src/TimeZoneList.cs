/*
 * Converts time zone values into a single set of integer IDs. An offset in minutes or an older ID
 * is matched against a fixed table. Any value not in the table falls back to GetDefaultID, so
 * changing that method changes the result for every unmatched input of both converters.
 */
namespace SmarterStats.Config
{
	public class TimeZoneList
	{
		/// <summary>
		/// Returns 85, the same ID that a zero-minute offset maps to, so an unknown input and
		/// offset 0 give the same result.
		/// </summary>
		public static int GetDefaultID ()
		{
			return 85;
		}
		/// <summary>
		/// Only the exact listed offsets match. For example, 330 returns 190 and -210 returns 60,
		/// while an unlisted value such as 45 drops through the switch.
		/// </summary>
		public static int ConvertTimeZoneOffsetToNewID (int minutes)
		{
			switch (minutes)
			{
			case -720: return 0;
			case -660: return 1;
			case -600: return 2;
			case -540: return 3;
			case -480: return 4;
			case -420: return 10;
			case -360: return 20;
			case -300: return 35;
			case -240: return 50;
			case -210: return 60;
			case -180: return 70;
			case -120: return 75;
			case -60: return 83;
			case 0: return 85;
			case 60: return 113;
			case 120: return 140;
			case 180: return 155;
			case 240: return 165;
			case 300: return 185;
			case 330: return 190;
			case 345: return 193;
			case 360: return 195;
			case 390: return 203;
			case 420: return 205;
			case 480: return 210;
			case 540: return 230;
			case 570: return 245;
			case 600: return 260;
			case 660: return 280;
			case 720: return 285;
			case 780: return 300;
			}
			return GetDefaultID();
		}
		/// <summary>
		/// Maps old IDs 1 to 75 to new IDs; for example, old 1 gives 0 and old 27 gives 85. Any
		/// other old ID, including 0 or a negative, gets the default.
		/// </summary>
		public static int ConvertOldTimeZoneIDToNewID (int oldID)
		{
			switch (oldID)
			{
			case 1: return 0;
			case 2: return 1;
			case 3: return 2;
			case 4: return 3;
			case 5: return 4;
			case 6: return 15;
			case 7: return -2147483580;
			case 8: return 10;
			case 9: return 33;
			case 10: return 20;
			case 11: return -2147483581;
			case 12: return 25;
			case 13: return 45;
			case 14: return 35;
			case 15: return 40;
			case 16: return 50;
			case 17: return 55;
			case 18: return 56;
			case 19: return 60;
			case 20: return 65;
			case 21: return 70;
			case 22: return 73;
			case 23: return 75;
			case 24: return 80;
			case 25: return 83;
			case 26: return 90;
			case 27: return 85;
			case 28: return 110;
			case 29: return 95;
			case 30: return 105;
			case 31: return 100;
			case 32: return 113;
			case 33: return 130;
			// Old IDs 33, 34 and 38 all return 130, so different old IDs can collapse to one new
			// ID and the mapping cannot be inverted.
			case 34: return 130;
			case 35: return 120;
			case 36: return 140;
			case 37: return 125;
			case 38: return 130;
			case 39: return 158;
			case 40: return 150;
			case 41: return 145;
			case 42: return 155;
			case 43: return 160;
			case 44: return 165;
			case 45: return -2147483584;
			case 46: return 175;
			case 47: return 180;
			case 48: return 185;
			case 49: return 190;
			case 50: return 193;
			case 51: return 201;
			case 52: return 195;
			case 53: return 200;
			case 54: return 203;
			case 55: return 205;
			case 56: return 207;
			case 57: return 210;
			case 58: return 227;
			case 59: return 215;
			case 60: return 225;
			case 61: return 220;
			case 62: return 235;
			case 63: return 230;
			case 64: return 240;
			case 65: return 250;
			case 66: return 245;
			case 67: return 260;
			case 68: return 255;
			case 69: return 275;
			case 70: return 265;
			case 71: return 270;
			case 72: return 280;
			case 73: return 290;
			case 74: return 285;
			case 75: return 300;
			}
			return GetDefaultID();
		}
	}
}
