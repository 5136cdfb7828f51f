/*
 * Holds the display settings for one table column of a report item, filled from TableItem rows by
 * ConfigReport.GetReportItem.
 */
using SmarterStats.Config;

namespace SmarterStats.Config
{
    public class ConfigReportTableItem
    {
        public bool isFilter = false;
        public bool canSplit = false;
        public bool canResolve = false;
        public bool doTotal = false;
        public string expression = string.Empty;
        public string datafield = string.Empty;
        public string tableColumnName = string.Empty;
        public string size = string.Empty;
        public string align = string.Empty;
        public string Clickable = string.Empty;
    }
}
