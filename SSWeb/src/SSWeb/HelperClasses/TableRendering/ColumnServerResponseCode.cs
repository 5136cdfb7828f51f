using System;
using System.Data;
using System.Text;
using System.Web;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.TableRendering
{
    /// <summary>
    /// Normally Italicized.
    /// </summary>
    public class ColumnServerResponseCode : ColumnBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ColumnServerResponseCode()
        {
            minWidth = 25;
        }

        /// <summary>
        /// Renders the cell of the given row in the current delivery format
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="rowCounter"></param>
        /// <param name="row"></param>
        public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
        {
            _rowCounter = rowCounter;

            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                // CSV and tab exports quote every cell and double embedded quotes, e.g. 4"04
                // becomes "4""04".
                sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\"").Replace("<br>", ""));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                string value = GetCellValue(row, false).Replace("<br>", " ");
                sb.Append(value + " ");
                // Pads with spaces to the column width so plain-text email columns line up; values
                // longer than the width get no padding beyond the single trailing space.
                for (int i = value.Length; i < ColWidth(); i++)
                    sb.Append(' ');
            }
            else
            {

                sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, 
                    GetCellValue(row, true));

            }
        }

        /// <summary>
        /// Gets the value of the cell in the given row based on the bound value
        /// 
        /// If encoding is set to true then the return value is html-encoded
        /// </summary>
        /// <param name="row">Data row to pull the value from</param>
        /// <returns>Value of the cell in the row</returns>
        protected override string GetCellValue(DataRow row, bool encode)
        {
            string value;

            if (!CopyValueAndCheckForSpecialText(val(row).ToString(), out value))
            {
                // Looks up a localized name such as @ResultCode_404; when no resource exists the
                // raw code is used further down.
                value = ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent("@ResultCode_" + val(row));

                if (encode)
                    value = HttpUtility.HtmlEncode(value);
            }

            // Also covers values from the special-text path that came back empty, falling back to
            // the bound value.
            if (value == null || value == "")
                value = val(row).ToString();

            // Non-HTML formats strip italic tags that resource strings may contain.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
                value = value.Replace("</i>", "").Replace("<i>", "");

            return value;
        }
    }
}
