/*
 * Holds a rank display flag, on by default, and an initially empty item array.
 */
namespace SmarterStats.Config
{
	public class ConfigReportTable
	{
		public bool showRank=true;
		public ConfigReportTableItem[] tableItems = new ConfigReportTableItem[0];

		public ConfigReportTable()
		{
			
		}
	}
}
