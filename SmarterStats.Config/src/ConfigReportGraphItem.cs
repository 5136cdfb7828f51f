namespace SmarterStats.Config
{
	///-------------------------------------------------------------
	/// <summary>
	/// Class to hold a report graph item for each report item
	/// </summary>
	///-------------------------------------------------------------
	public class ConfigReportGraphItem
	{
		#region Instance Constructor
		///-------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		///-------------------------------------------------------------
		public ConfigReportGraphItem()
		{

		}
		#endregion

		#region Globals

		///-------------------------------------------------------------
		/// <summary>The type of graph item</summary>
		///-------------------------------------------------------------
		public string type = "Bar";

		///-------------------------------------------------------------
		/// <summary>The xfield for numeric field used on the xaxis</summary>
		///-------------------------------------------------------------
		public string xCordField = string.Empty;
		
		///-------------------------------------------------------------
		/// <summary>The friendly string for the x axis name</summary>
		///-------------------------------------------------------------
		public string xCordName = string.Empty;

		///-------------------------------------------------------------
		/// <summary>The yfield for numeric field used on the yaxis</summary>
		///-------------------------------------------------------------
		public string yCordField = string.Empty;

		///-------------------------------------------------------------
		/// <summary>The friendly string for the y axis name</summary>
		///-------------------------------------------------------------
		public string yCordName = string.Empty;

		///-------------------------------------------------------------
		/// <summary>The actual name of the graph item</summary>
		///-------------------------------------------------------------
		public string graphItemName = string.Empty;
		
		///-------------------------------------------------------------
		/// <summary>x field output format</summary>
		///-------------------------------------------------------------
		public string xFormat = string.Empty;
		///-------------------------------------------------------------
		/// <summary>y field output format</summary>
		///-------------------------------------------------------------
		public string yFormat = string.Empty;
		#endregion
	}
}
