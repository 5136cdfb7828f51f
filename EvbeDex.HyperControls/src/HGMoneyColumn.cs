/*
 * Number column preset for currency display: right-aligned, not wrapped, and showing a dash for
 * empty and zero values.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{
	public class HGMoneyColumn : HGNumberColumn
	{
		public HGMoneyColumn(string DataField, string HeaderText) : base(DataField, HeaderText) 
		{
			// The three format sections give 1234.5 as "$1,234.50", -3 as "($3.00)" and zero as
			// "-".
			this.DataFormatString = "{0:$###,###,###,##0.00;($###,###,###,##0.00);-}";
			this.CssClass = "ar";
			this.HorizontalAlign = HorizontalAlign.Right;
			this.DashOnEmpty = true;
			this.DashOnZero = true;
			this.NoWrap = true;
		}
	}
}
