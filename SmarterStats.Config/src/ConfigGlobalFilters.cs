using System;
using System.Collections;

namespace SmarterStats.Config
{
	///-------------------------------------------------------------
	/// <summary>
	/// This class defines the global filtering options for the report items
	/// such as user allocated filters, filter options, and filter results
	/// </summary>
	///-------------------------------------------------------------
	[Serializable]
	public class ConfigGlobalFilters : System.IComparable
	{
		#region Instance Properties

		///-------------------------------------------------------------
		/// <summary>
		/// This is a sorted list of all the filter items in the reports
		/// </summary>
		///-------------------------------------------------------------
		public System.Collections.SortedList GlobalFilterItems
		{
			get
			{
				if(this._globalFilterItems == null)
				{
					// Loaded lazily on first access and then kept for the life of this instance,
					// so later changes to the report item config are not seen through this object.
					this._globalFilterItems = SSReportItemConfigFile.GetUniqueFilterFields();
				}

				return this._globalFilterItems;
			}
		}

		///-------------------------------------------------------------
		/// <summary>
		/// This is the field value in the actual log data that maps to a filter in the UI
		/// </summary>
		///-------------------------------------------------------------
		public string FilterField = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// This is the friendly name of the field that is displayed on the UI
		/// </summary>
		///-------------------------------------------------------------
		public string FriendlyName = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// This is the filter value for this filter
		/// </summary>
		///-------------------------------------------------------------
		public string Filter = string.Empty;


		#endregion

		#region Instance Constructor

		///-------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		///-------------------------------------------------------------
		public ConfigGlobalFilters()
		{
		}

		#endregion

		#region Instance Methods

		///-------------------------------------------------------------
		/// <summary>
		/// This defines how two global filters should be compared based on
		/// the friendly name property
		/// </summary>
		/// <returns>0, -1, or 1 if equal, less than, or greater than</returns>
		///-------------------------------------------------------------
		public int CompareTo(System.Object obj)
		{
			// Sorts by FriendlyName using culture-sensitive comparison; a non-ConfigGlobalFilters
			// argument makes the cast throw.
			return this.FriendlyName.CompareTo(((ConfigGlobalFilters)obj).FriendlyName);
		}
		#endregion

		#region Instance Global Variables

		///-------------------------------------------------------------
		/// <summary>
		/// A local variable for the sorted, unique filter field list
		/// </summary>
		///-------------------------------------------------------------
		private SortedList _globalFilterItems;

		#endregion

	}
}
