/*
 * Renders a table column of URL values in the form the renderer's delivery format calls for:
 * quoted fields for CSV and tab-delimited export, space-padded text for plain-text email, and HTML
 * cells otherwise. In HTML, values can become links opening in a new window when the column was
 * built with popups allowed. GetCellValue prepares the text for all three forms, leaving special
 * text unencoded.
 */
using System;
using System.Data;
using System.Text;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.TableRendering
{
	public class ColumnURL : ColumnBase
	{
		bool CanPopup;
		public ColumnURL(bool canPopup)
		{
			CanPopup = canPopup;
		}

		public override void RenderHeader(StringBuilder sb)
		{
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				// Both export formats quote the header with inner quotes doubled and drop
				// line-break tags, since export carries no markup.
				sb.AppendFormat("\"{0}\"", ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("\"", "\"\"").Replace("<br>", ""));
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				headerValue = ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("<br>", " ");
				sb.AppendFormat("{0} ", headerValue);
				// Pads after the trailing space up to the column width; e.g. width 10 and header
				// "URL" add 7 more spaces, 11 characters in all.
				for (int i = headerValue.Length; i < ColWidth(); i++)
					sb.Append(' ');
			}
			else
				sb.AppendFormat("<th {0} {1}>{2}</th>", AlignmentString, CellClassString, ResourceManager.GetGlobalResourceString(HeaderResourceID));
		}

		public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
		{
			_rowCounter = rowCounter;
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\""));
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				// Collapses "/ " to "/" before padding, so the width is counted on the collapsed
				// text.
				string tmpVal = GetCellValue(row, false).Replace("/ ", "/");
				sb.Append(tmpVal + " ");
				for (int i = tmpVal.Length; i < ColWidth(); i++)
					sb.Append(' ');
			}
			else
			{
				string encodedVal = GetCellValue(row, true);
				// A link is made only when popups are allowed, the shown text does not start with
				// "/", and the raw value isn't special text.
				if (CanPopup && !encodedVal.StartsWith("/") && !CheckForSpecialText(val(row).ToString()))
				{
					string urlVal = val(row).ToString();
					if (urlVal.IndexOf("://") == -1)
					{
						urlVal = "http://" + urlVal;
					}
					sb.AppendFormat("<td {0} {1}><a href=\"{3}\" target=\"_blank\">{2}</a></td>\r\n", AlignmentString, CellClassString, encodedVal, System.Web.HttpUtility.HtmlAttributeEncode(urlVal));
				}
				else
					sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, encodedVal);
			}
		}

		protected override string GetCellValue(DataRow row, bool encode)
		{
			string retVal;
			// Special text skips both HTML encoding and the 60-character split; other values are
			// encoded only when asked, then split.
			bool specialText = CopyValueAndCheckForSpecialText(val(row).ToString(), out retVal);
			if (!specialText)
			{
				if (encode)
					retVal = System.Web.HttpUtility.HtmlEncode(retVal);
			}
			if (!specialText)
				retVal = HelperClasses.Utility.GEN_Functions.SplitString(retVal, 60, encode);
			// Italic tags are removed for the non-HTML formats so no markup reaches exported or
			// plain-text output.
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
				retVal = retVal.Replace("</i>", "").Replace("<i>", "");
			return retVal;
		}
	}
}
