using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// A HyperGrid column showing one field of the data item through DataFormatString.
	/// </summary>
	public class HGDataColumn
	{
		public string DataField = "";
		public string HeaderText = "";
		public string DataFormatString = "{0}";
		/// <summary>
		/// An empty value (null, DBNull or an empty formatted string) shows DashString.
		/// </summary>
		public bool DashOnEmpty = true;
		public string DashString = "-";
		public bool HtmlEncode = true;
		/// <summary>
		/// Inserts &lt;wbr&gt; break points into long words, after encoding.
		/// </summary>
		public bool InsertWBRs = false;
		public HorizontalAlign HorizontalAlign = HorizontalAlign.NotSet;
		public string CssClass = "";
		public bool NoWrap = false;
		public bool Visible = true;
		public Unit MinWidth = Unit.Empty;
		public Unit MaxWidth = Unit.Empty;
		public bool LockedWidth = false;

		/// <summary>
		/// A sortable column's header posts back the sort string that comes next: SortDesc when the
		/// grid is sorted by SortAsc, SortAsc when sorted by SortDesc, otherwise SortDefault.
		/// </summary>
		public bool SortingEnabled = false;
		public string SortAsc;
		public string SortDesc;
		public string SortDefault;

		public HGDataColumn()
		{
		}

		public HGDataColumn(string DataField, string HeaderText)
		{
			this.DataField = DataField;
			this.HeaderText = HeaderText;
		}

		public void EnableSorting(string sortAsc, string sortDesc)
		{
			EnableSorting(sortAsc, sortDesc, sortAsc);
		}

		public void EnableSorting(string sortAsc, string sortDesc, string sortDefault)
		{
			SortingEnabled = true;
			SortAsc = sortAsc;
			SortDesc = sortDesc;
			SortDefault = sortDefault;
		}

		/// <summary>
		/// The HTML of the cell for this data item.
		/// </summary>
		public virtual string RenderedString(object dataItem, string gridname, int rowNum)
		{
			object value = DataBinder.GetPropertyValue(dataItem, DataField);
			string s = string.Format(DataFormatString, value);
			if (DashOnEmpty && (value == null || value is DBNull || s.Length == 0))
				s = DashString;
			if (HtmlEncode)
				s = HttpUtility.HtmlEncode(s);
			if (InsertWBRs)
				s = TextHelper.InsertWBRsIntoHtml(s, 4);
			return s;
		}
	}
}
