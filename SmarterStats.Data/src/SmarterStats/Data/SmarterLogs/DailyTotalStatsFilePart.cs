using System.Collections;

namespace SmarterStats.Data.SmarterLogs
{
	/// <summary>
	/// Describes a single day's section that is stored within the stats file.
	/// This part contains the Header.
	/// </summary>
	public class DailyTotalStatsFilePart
	{
		/// <summary>
		/// Whether the section of the file has been changed
		/// </summary>
		public bool Changed;

		/// <summary>
		/// Gets or sets the Header for the file section.  Contains the Start/End time for the entries in the list
		/// </summary>
		public SmarterStats.Data.SmarterLogs.StandardHeader Header = new SmarterStats.Data.SmarterLogs.StandardHeader();

		/// <summary>
		/// Lookup list for the DailyTotalStatsFilePartItems
		/// </summary>
		public Hashtable WrapperLookup = new Hashtable();

		/// <summary>
		/// Initializes the new instance
		/// </summary>
		public DailyTotalStatsFilePart(): base()
		{
		}
	}
}
