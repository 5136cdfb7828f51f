/*
 * Renders a rank column whose cell text is the row counter passed in by the caller, not data from
 * the row. Header and cells follow the renderer's delivery format: quoted fields for comma or tab
 * exports, space-padded fixed-width text for plain-text email, and HTML th and td cells otherwise.
 */
using System;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.TableRendering
{
	public class ColumnRank : ColumnBase
	{
		public ColumnRank()
		{
            ColumnName = "Rank";
            Alignment = "center";
            HeaderResourceID = "@ReportHeader_Rank";
            minWidth = 2;
		}

        public override void RenderHeader(System.Text.StringBuilder sb)
        {
	 	    if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
	 	    {
	 	 	    sb.AppendFormat("\"{0}\"", ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("\"", "\"\"").Replace("<br>",""));
	 	    }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
	 	 	 	headerValue = ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("<br>"," ");
	 	 	    // Pads on the left up to ColWidth, so values are right-aligned. For example,
	 	 	    // "Rank" with a width of 6 gets two spaces, then the text and one separating
	 	 	    // space; longer values get no padding.
	 	 	    for(int i = headerValue.Length; i < ColWidth(); i++)
	 	 	 	{
	 	 	 	    sb.Append(' ');
	 	 	    }
                sb.AppendFormat("{0} ", headerValue);
            }
            else
            {
	 	 	 	sb.AppendFormat("<th {0} {1}>{2}</th>", AlignmentString, CellClassString, ResourceManager.GetGlobalResourceString(HeaderResourceID));
            }
        }

        public override void RenderCell(System.Text.StringBuilder sb, int rowCounter, System.Data.DataRow row)
        {
            // The counter is stored because GetCellValue receives only the row and reads it from
            // this field.
            _rowCounter = rowCounter;

	 	 	if(Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
	 	 	 	sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\""));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                string tmpStr = GetCellValue(row, false);
	 	 	 	for(int i = tmpStr.Length; i < ColWidth(); i++)
	 	 	 	{
	 	 	 	    sb.Append(' ');
	 	 	    }
	 	 	 	sb.Append(tmpStr + " ");
            }
            else
            {
                sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, GetCellValue(row, true));
            }
        }

        protected override string GetCellValue(System.Data.DataRow row, bool encode)
        {
            // Formats with group separators and no decimals in the current culture, for example
            // 1234 as "1,234" under en-US.
            return _rowCounter.ToString("N0");
        }
	}
}
