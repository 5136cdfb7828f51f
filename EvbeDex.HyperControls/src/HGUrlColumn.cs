using System.Web.UI;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// Gives each row a URL (DataFormatString over the field) instead of a cell. The grid numbers
	/// its URL columns in column order; UrlColumnNum is this column's number, which the client uses
	/// for single click, double click and preview.
	/// </summary>
	public class HGUrlColumn : HGDataColumn
	{
		public int UrlColumnNum = -1;

		public HGUrlColumn(string DataField) : this(DataField, "{0}")
		{
		}

		public HGUrlColumn(string DataField, string FormatString)
		{
			this.DataField = DataField;
			DataFormatString = FormatString;
			Visible = false;
		}

		public string GetUrl(object dataItem, int urlNum)
		{
			UrlColumnNum = urlNum;
			return string.Format(DataFormatString, DataBinder.GetPropertyValue(dataItem, DataField));
		}
	}
}
