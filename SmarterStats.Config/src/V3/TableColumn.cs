using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SmarterStats.Config.V3
{
	/// <summary>
	/// Contains settings that relate directly to a column for a table in SmarterStats
	/// </summary>
	public class TableColumn
	{
		/// <summary>
		/// Column should be just text instead of a link or formatted date, etc.
		/// </summary>
		public const string SPECIALCOLUMNTYPE_STRING				= "TEXT";
		/// <summary>
		/// Column should be rendered as a counter/linegraph
		/// </summary>
		public const string SPECIALCOLUMNTYPE_COUNTER				= "COUNTER";
		/// <summary>
		/// Column should be rendered as a counter/linegraph with no percentages.   Percents will be leftover percentages of other counter types
		/// </summary>
		public const string SPECIALCOLUMNTYPE_COUNTER_NO_PERCENTS	= "COUNTER_NO_PERCENTS";
		/// <summary>
		/// Column should be rendered as a counter/linegraph with no percentages.  The percentage is the number of page views broken up
		/// </summary>
		public const string SPECIALCOLUMNTYPE_COUNTER_NUMPAGEVIEWS	= "COUNTER_NUMPAGEVIEWS";
		/// <summary>
		/// Column should be rendered as a link
		/// </summary>
		public const string SPECIALCOLUMNTYPE_URL					= "URL";
		/// <summary>
		/// Column should be rendered as a link that pops up in a new window
		/// </summary>
		public const string SPECIALCOLUMNTYPE_URL_POPUP 			= "URL_POPUP";
		/// <summary>
		/// Column should be rendered as a link to manage or delete the url (for spiders, referrers, etc.)
		/// </summary>
		public const string SPECIALCOLUMNTYPE_URL_MINABLE 			= "URL_MINABLE";
		/// <summary>
		/// Column is a server response code
		/// </summary>
		public const string SPECIALCOLUMNTYPE_SERVERRESPONSECODE 	= "RESPONSE_CODES";
		/// <summary>
		/// Column is an IP address
		/// </summary>
		public const string SPECIALCOLUMNTYPE_IPADDRESS 			= "IPADDRESS";
		/// <summary>
		/// Column is a date that should be rendered with month and year
		/// </summary>
		public const string SPECIALCOLUMNTYPE_DATE_MONTH 			= "DATE_MONTH";
		/// <summary>
		/// Column is a date that should be rendered as date only
		/// </summary>
		public const string SPECIALCOLUMNTYPE_DATE_DATE 			= "DATE_DATE";
		/// <summary>
		/// Column is an hour of day (0-23)
		/// </summary>
		public const string SPECIALCOLUMNTYPE_DATE_HOUROFDAY		= "DATE_HOUROFDAY";
		/// <summary>
		/// Column is a day of week (Mon, Tues, Wed, etc.)
		/// </summary>
		public const string SPECIALCOLUMNTYPE_DATE_DAYOFWEEK		= "DATE_DAYOFWEEK";
		/// <summary>
		/// Column is date and time to render
		/// </summary>
		public const string SPECIALCOLUMNTYPE_DATE_FULL 			= "DATE_FULL";

		/// <summary>
		/// ID of this column in the list of master columns for this table
		/// </summary>
		public string ColumnID		= "";
		/// <summary>
		/// Resource ID of the header for this column
		/// </summary>
		public string HeaderResourceID = "";
		/// <summary>
		/// Determines whether or not the column total is displayed in the column header for sorting
		/// </summary>
		public bool ShowTotal		= false;
		/// <summary>
		/// Determines whether or not column items can be charted
		/// </summary>
		public bool CanChart		= false;
		/// <summary>
		/// Sort string to determine how this column is sorted
		/// </summary>
		public string SortString	= "";
		/// <summary>
		/// Render engine string (some combination of the SPECIALCOLUMNTYPE_xxx constants)
		/// </summary>
		public string RenderEngine	= SPECIALCOLUMNTYPE_STRING;

		/// <summary>
		/// Returns a date format string suitable for a long date
		/// </summary>
		public string DateFormatStringLong
		{
			// An empty result means the column is not one of the date types handled here;
			// DATE_FULL also falls through to the empty string.
			get
			{
				switch (RenderEngine)
				{
					// be careful here.  Seems a month and year seems to be too long for columns consistently, but
					// tooltips should contain this.
					case SPECIALCOLUMNTYPE_DATE_MONTH: return "MMMM, yyyy";
					// "d" and "t" are standard short date and short time patterns, so their output
					// depends on the current culture.
					case SPECIALCOLUMNTYPE_DATE_DATE: return "d";
					case SPECIALCOLUMNTYPE_DATE_HOUROFDAY: return "t";
					case SPECIALCOLUMNTYPE_DATE_DAYOFWEEK: return "dddd";
					default: return "";
				}
			}
		}

		/// <summary>
		/// Returns a date format string suitable for a short date
		/// </summary>
		public string DateFormatStringShort
		{
			// Same switch as the long form, but month and day names are abbreviated so they fit in
			// narrow columns; for example a March 2024 value renders as "Mar 24".
			get
			{
				switch (RenderEngine)
				{
					case SPECIALCOLUMNTYPE_DATE_MONTH: return "MMM yy";
					case SPECIALCOLUMNTYPE_DATE_DATE: return "d";
					case SPECIALCOLUMNTYPE_DATE_HOUROFDAY: return "t";
					case SPECIALCOLUMNTYPE_DATE_DAYOFWEEK: return "ddd";
					default: return "";
				}
			}
		}

		/// <summary>
		/// Parses the XML into the object
		/// </summary>
		/// <param name="reader">XML Reader</param>
		public void LoadFromXml (XmlTextReader reader)
		{
			// Each attribute overrides the field's default only when present, so an element
			// without attributes keeps the defaults.
			if (reader["columnID"] != null)
				ColumnID = reader["columnID"];
			if (reader["headerResourceID"] != null)
				HeaderResourceID = reader["headerResourceID"];
			if (reader["showTotal"] != null)
				ShowTotal = Convert.ToBoolean(reader["showTotal"]);
			if (reader["canChart"] != null)
				CanChart = Convert.ToBoolean(reader["canChart"]);
			// Empty sortString and renderEngine values are ignored, so RenderEngine never becomes
			// an empty string through this method.
			if (reader["sortString"] != null && reader["sortString"] != "")
				SortString = reader["sortString"];
			if (reader["renderEngine"] != null && reader["renderEngine"] != "")
				RenderEngine = reader["renderEngine"];
		}

		/// <summary>
		/// Saves the object out to XML
		/// </summary>
		/// <param name="writer">XML Writer</param>
		public void SaveToXml (XmlTextWriter writer)
		{
			// Only attributes that differ from the defaults are written, so a saved element read
			// back by LoadFromXml yields the same values.
			writer.WriteStartElement("Column");
			// columnID is always written, even when empty.
			writer.WriteAttributeString("columnID", ColumnID);
			if (HeaderResourceID.Length > 0)
				writer.WriteAttributeString("headerResourceID", HeaderResourceID);
			if (ShowTotal)
				writer.WriteAttributeString("showTotal", ShowTotal.ToString());
			if (CanChart)
				writer.WriteAttributeString("canChart", CanChart.ToString());
			if (SortString.Length > 0)
				writer.WriteAttributeString("sortString", SortString);
			// The TEXT render type is the default and is left out, matching how LoadFromXml falls
			// back to it.
			if (RenderEngine != "" && RenderEngine != SPECIALCOLUMNTYPE_STRING)
				writer.WriteAttributeString("renderEngine", RenderEngine);
			writer.WriteEndElement();
		}
	}
}
