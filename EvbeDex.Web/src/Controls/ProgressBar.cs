/*
 * Renders a percentage bar as HTML tables, using properties kept in ViewState. With no BarImageUrl
 * it writes CellCount cells and fills each one whose start value is below Percentage. Otherwise it
 * sizes the image's width to Percentage of Width. A set BorderColor wraps either form in an outer
 * table with one-pixel padding.
 */
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A bar showing a percentage: CellCount cells, each worth PercentageStep, coloured in ForeColor up to
	/// Percentage, or the BarImageUrl image stretched to Percentage of the width.
	/// </summary>
	[DefaultProperty("Percentage"), ToolboxData("<{0}:ProgressBar runat=server />"), Designer(typeof(ProgressBarDesigner))]
	public class ProgressBar : WebControl
	{
		#region Properties

		public int Percentage
		{
			get { return (int)(ViewState["Percentage"] ?? 0); }
			set { ViewState["Percentage"] = value; }
		}

		public int CellCount
		{
			get { return (int)(ViewState["CellCount"] ?? 10); }
			set { ViewState["CellCount"] = value; }
		}

		public int PercentageStep
		{
			get { return (int)(ViewState["PercentageStep"] ?? 10); }
			set { ViewState["PercentageStep"] = value; }
		}

		public string BarImageUrl
		{
			get { return (string)ViewState["BarImageUrl"] ?? ""; }
			set { ViewState["BarImageUrl"] = value; }
		}

		#endregion

		/// <summary>
		/// Renders the bar as the designer shows it.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			string back = ColorTranslator.ToHtml(BackColor);
			// The same test at the end writes the matching closing tags.
			if (BorderColor != Color.Empty)
				output.Write("<table border='0' cellspacing='0' cellpadding='1' bgColor='{0}'><tr><td>", ColorTranslator.ToHtml(BorderColor));

			if (BarImageUrl.Length == 0)
			{
				output.Write("<table border='0' cellspacing='0' cellpadding='0' height='{0}' bgColor='{1}'><tr>", Height, back);
				string unit = Width.Type == UnitType.Percentage ? "%" : "";
				// Integer division: a Width of 100% over 10 cells gives 10 per cell, and only the
				// first cell carries the "%" unit.
				int cellWidth = (int)(Width.Value / CellCount);
				// Cell i starts at i × PercentageStep: with the defaults and Percentage 35, the
				// cells starting at 0, 10, 20 and 30 are filled.
				for (int i = 0, cellValue = 0; i < CellCount; i++, cellValue += PercentageStep)
				{
					string fill = cellValue < Percentage ? " bgColor='" + ColorTranslator.ToHtml(ForeColor) + "'" : "";
					output.Write("<td width='{0}{1}'{2}></td>", cellWidth, i == 0 ? unit : "", fill);
				}
				output.Write("</tr></table>");
			}
			else
			{
				// With Percentage 40 and Width 200px, the image is 80 wide.
				int imgSize = (int)((double)Percentage / 100 * Width.Value);
				output.Write("<table border='0' cellpadding='0' cellSpacing='0' bgColor='{0}'><tr><td width='{1}'><img src='{2}' width='{3}' height='{4}'></td></tr></table>",
					back, Width, ResolveClientUrl(BarImageUrl), imgSize, Height);
			}

			if (BorderColor != Color.Empty)
				output.Write("</td></tr></table>");
		}
	}
} // EvbeDex.Web.Controls
