/*
 * Holds the settings for one report graph as public fields: name, title, size, items, border line
 * color, style and width, and a chart template string.
 */
using System.Drawing;

namespace SmarterStats.Config
{
    /// <summary>
    /// Settings for a single report graph
    /// </summary>
    public class ConfigReportGraph
    {
        public string graphName = string.Empty;
        public string graphTitle = string.Empty;

        public int graphWidth;
        public int graphHeight;
        /// <summary>
        /// Starts as an empty array rather than null, so callers can loop over it without a null
        /// check.
        /// </summary>
        public ConfigReportGraphItem[] graphItems = new ConfigReportGraphItem[0];

        public Color borderLineColor;
        public string borderLineStyle = "Solid";
        public int borderLineWidth = 2;
        public string chartTemplate = string.Empty;
    }
}
