/*
 * Renders a right-aligned number cell that can show DashString for a zero value, and otherwise
 * leaves formatting to the base column.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// A right-aligned column for numbers; with DashOnZero a numeric zero shows DashString.
	/// </summary>
	public class HGNumberColumn : HGDataColumn
	{
		public bool DashOnZero = false;

		public HGNumberColumn(string DataField, string HeaderText) : base(DataField, HeaderText)
		{
			HorizontalAlign = HorizontalAlign.Right;
		}

		public override string RenderedString(object dataItem, string gridname, int rowNum)
		{
			object value = DataBinder.GetPropertyValue(dataItem, DataField);
			// Strings and DBNull are skipped and go to the base rules, so the text "0" still shows
			// as "0". A numeric 0.00m or an int 0 gives DashString.
			if (DashOnZero && value is IConvertible && !(value is string) && !(value is DBNull) && Convert.ToDecimal(value) == 0)
				return DashString;
			return base.RenderedString(dataItem, gridname, rowNum);
		}
	}
}
