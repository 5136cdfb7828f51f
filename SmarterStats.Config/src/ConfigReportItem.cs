namespace SmarterStats.Config
{
	using System;

	///-------------------------------------------------------------
	/// <summary>
	/// This class defines the basic data structure for the report item configuration.
	/// </summary>
	///-------------------------------------------------------------
	public class ConfigReportItem : System.IComparable
	{
		#region Instance Constructor

		///-------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		///-------------------------------------------------------------
		public ConfigReportItem()
		{
		}

		#endregion

		#region CompareTo
		///-------------------------------------------------------------
		/// <summary>
		/// This defines how two report item configurations should be compared based on
		/// the report item name property
		/// </summary>
		/// <returns>0, -1, or 1 if equal, less than, or greater than</returns>
		///-------------------------------------------------------------
		public int CompareTo(object obj)
		{
			// A non-ConfigReportItem argument, including null, compares as equal rather than
			// throwing.
			if(obj is ConfigReportItem)
			{
				// Sorted by reportItemName with culture-sensitive comparison; a null name on this
				// instance throws.
				return this.reportItemName.CompareTo(((ConfigReportItem)obj).reportItemName);
			}
			else
				return 0;
		}
		#endregion

		#region Globals

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable for the bool flag to determine custom layout
		/// </summary>
		///-------------------------------------------------------------
		public bool custom;


		///-------------------------------------------------------------
		/// <summary>
		/// A local variable to contain the unique report item name
		/// </summary>
		///-------------------------------------------------------------
		public string reportItemName = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable to contain the next item to goto on the usercontrol
		/// that implements this report item
		/// </summary>
		///-------------------------------------------------------------
		public string reportType = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable that holds the database query for this report
		/// </summary>
		///-------------------------------------------------------------
		public string query = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable thats holds the filters for the specified query for this report item
		/// </summary>
		///-------------------------------------------------------------
		public ConfigReportItemFilter[] filters = new ConfigReportItemFilter[0];

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable that determines the amount of rows supposed to be
		/// displayed on the report.
		/// </summary>
		///-------------------------------------------------------------
		public int rows = -1;

		///-------------------------------------------------------------
		/// <summary>
		/// The config graph item for this section
		/// </summary>
		///-------------------------------------------------------------
		public ConfigReportGraph graphItem = new ConfigReportGraph();

		///-------------------------------------------------------------
		/// <summary>
		/// The config table item for this section
		/// </summary>
		///-------------------------------------------------------------
		public ConfigReportTable tableItem = new ConfigReportTable();
		
		///-------------------------------------------------------------
		/// <summary>
		/// Determines the overwriting of the external usercontrol width
		/// </summary>
		///-------------------------------------------------------------
		public int tableWidth = -1;

		///-------------------------------------------------------------
		/// <summary>
		/// Determines the overwriting of the external usercontrol height
		/// </summary>
		///-------------------------------------------------------------
		public int tableHeight = -1;
		#endregion 
	}
}
