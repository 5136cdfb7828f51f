using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Text;
using System.Drawing;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Displays the progress bar in the designer's mode.
	/// </summary>
	public class ProgressBarDesigner : ControlDesigner
	{
		#region Methods

		#region Overrides

		/// <summary>
		/// Returns html to display the progress bar in design mode.
		/// </summary>
		/// <returns>Html to display the progress bar in design mode.</returns>
		public override string GetDesignTimeHtml()
		{
			// The border is an outer one-cell table whose 1px padding shows its bgColor around the
			// bar. The check at 102 must match this one so the table is closed.
			StringBuilder sbHtml = new StringBuilder();
			ProgressBar pb = (ProgressBar)this.Component;
			
			if (pb.BorderColor != Color.Empty)
			{
				sbHtml.AppendFormat("<table border='0' cellspacing='0' cellpadding='1' bgColor='{0}'><tr><td>", 
					System.Drawing.ColorTranslator.ToHtml(pb.BorderColor));
			}
			
			//----------------------------
			// If no bar image, render the bar as cells
			//----------------------------
			if(pb.BarImageUrl.Length == 0)
			{
				sbHtml.AppendFormat("<table border='0' cellspacing='0' cellpadding='0' height='{0}' bgColor='{1}'><tr>", 
					pb.Height, System.Drawing.ColorTranslator.ToHtml(pb.BackColor));
			
				// Integer truncation: a width of 205 with 10 cells gives cells of 20. A percentage
				// width gives percentage cells, with "%" added on the first cell only.
				int cellWidth = (int)(pb.Width.Value / pb.CellCount);

				int cellValue = 0;

				int percentageStep = pb.PercentageStep;
			
				string cellContent = "";

				for (int i = 0; i < pb.CellCount; i++)
				{
					string styleBackColor;
					
					//if it is the case that the value of the progress bar has reached this cell,
					//color it in
					if(cellValue < pb.Percentage)
						styleBackColor = " bgColor='" + System.Drawing.ColorTranslator.ToHtml(pb.ForeColor) + "'";
					//Otherwise, leave it blank
					else
						styleBackColor = "";

					//sets the height, width, or background color, along with any other style attributes
					//desired on the top most cell
					if(i == 0)
						sbHtml.Append("<td height='" + pb.Height + "' width='" + cellWidth + 
						(pb.Width.Type == UnitType.Percentage?"%":"") + "'" + styleBackColor + ">" 
						+ cellContent + "</td>");
					
					//Use width only for the rest of the cells
					else
						sbHtml.Append("<td width='" + cellWidth + "'" + styleBackColor + ">" +
							cellContent + "</td>");

					//value is incremented
					cellValue += percentageStep;
				}
				
				sbHtml.Append("</tr></table>");
			}
			//----------------------------
			// Else we will render a img				
			//----------------------------
			else 
			{
				// Casting to double keeps the division from truncating to 0. A percentage of 40 on
				// a width of 250 gives a 100px image.
				int imgSize = (int)((double)pb.Percentage / 100 * pb.Width.Value);

				sbHtml.Append("<table border='0' cellpadding='0' cellSpacing='0' bgColor='" + 
					System.Drawing.ColorTranslator.ToHtml(pb.BackColor) + "'><tr><td width='" + pb.Width + "'>");
			
				sbHtml.Append("<img src='" + pb.BarImageUrl + "' width='" + imgSize + 
					"' height='" + pb.Height + "'>");
			
				sbHtml.Append("</td></tr></table>");

			}

			// Closes the border table opened at 33.
			if (pb.BorderColor != Color.Empty)
			{
				sbHtml.Append("</td></tr></table>");
			}

			return sbHtml.ToString();
		}


		#endregion //Overrides
		
		#endregion //Methods
	}
}
