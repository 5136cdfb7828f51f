using System.Web.UI;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// The selection checkbox of each row. Its field is the row's id: the value that comes back in
	/// HyperGrid.CheckedRows.
	/// </summary>
	public class HGCheckBoxColumn : HGDataColumn
	{
		public HGCheckBoxColumn(string DataField)
		{
			this.DataField = DataField;
			HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
		}

		public string GetID(object dataItem, string gridname, int rowNum)
		{
			return DataBinder.GetPropertyValue(dataItem, DataField) + "";
		}

		public override string RenderedString(object dataItem, string gridname, int rowNum)
		{
			return "<input type=\"checkbox\" />";
		}
	}
}
