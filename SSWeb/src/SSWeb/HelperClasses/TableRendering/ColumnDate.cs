/*
 * Renders a table column whose cells hold dates, in a format chosen by the report's delivery
 * format: a quoted field for comma- or tab-separated export, padded text for plain-text email, or
 * an HTML cell for everything else. GetCellValue turns the raw value into text with FormatString.
 * Day-of-week formats read it as a day offset; every other format reads it as a UTC file time.
 */
using System;
using System.Text;
using System.Data;
using SmarterStats.Config;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.TableRendering
{
    public class ColumnDate : ColumnBase
    {
        public string FormatString = "D";
        public ColumnDate(string formatString)
        {
            FormatString = formatString;
            // minWidth is set to 10.
            minWidth = 10;
        }

        public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
        {
            _rowCounter = rowCounter;
            // Embedded double quotes are doubled and <br> is removed, which keeps the field valid
            // for CSV or TSV.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
                sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\"").Replace("<br>", ""));
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {                
                string colText = GetCellValue(row, false).Replace("<br>", " ");
                // Leading spaces pad the text up to ColWidth(), so the text ends up right-aligned;
                // with a width of 12, "Mon" gets 9 spaces. Text longer than the width gets no
                // padding.
                for (int j = colText.Length; j < ColWidth(); j++)
                {
                    sb.Append(' ');
                }
                sb.Append(colText + " ");
            }
            else
                sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, GetCellValue(row, true));
        }

        protected override string GetCellValue(DataRow row, bool encode)
        {
            string formattedVal;
            // When the value is special text, that text is used as is and no date conversion is
            // done.
            if (!CopyValueAndCheckForSpecialText(val(row).ToString(), out formattedVal))
            {
                // For "ddd" or "dddd" the value is an int number of days added to a fixed base
                // date, and only the weekday name is shown.
                if (FormatString == "ddd" || FormatString == "dddd")
                {
                    DateTime startDate = new DateTime(2005, 6, 26);
                    DateTime thisDay = startDate.AddDays((int)val(row));
                    formattedVal = thisDay.ToString(FormatString);
                }
                else
                {
                    // Any other format treats the value as a long Windows file time in UTC; a
                    // value of another type throws on the cast.
                    formattedVal = DateTime.FromFileTimeUtc((long)val(row)).ToString(FormatString);
                }
            }

            return formattedVal;
        }
    }
}
