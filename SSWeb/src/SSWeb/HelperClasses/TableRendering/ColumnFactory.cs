/*
 * Renders report columns from DataRow values in one of three shapes, chosen by the renderer's
 * DeliveryFormat: quoted fields for comma or tab exports, space-padded text for plain-text email,
 * and HTML th/td cells otherwise. ColumnBase reads the row value named by ColumnName and swaps a
 * fixed set of marker strings for localized resource text. It HTML-encodes values only on the HTML
 * path and strips italic tags for the other formats. ColumnIPAddress adds a step before rendering,
 * ModifyDataTable, that can add a "_resolved" column filled from a DNS cache and show those names
 * instead of addresses. Renderer must be set before any render call.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using SSWeb.HelperClasses.Utility;
using EvbeDex.Common;
using System.Collections;

using System.Net.Sockets;
using SmarterStats.Config;


namespace SSWeb.HelperClasses.TableRendering
{
    #region class ColumnBase
    public class ColumnBase
    {
        /// <summary>
        /// Supplies DeliveryFormat. Every render method and GetCellValue read it.
        /// </summary>
        public ReportRenderer Renderer;

        public bool ShowAverage;
        public bool ShowTotal;

        /// <summary>
        /// Stores the row index passed to the latest RenderCell or RenderCSVCell call.
        /// </summary>
        protected int _rowCounter = 0;

        //inputs
        public string ColumnName = "";
        public string HeaderResourceID = "";
        public string Alignment = "left";

        //calculated values
        protected string headerValue = "";
        /// <summary>
        /// Minimum plain-text width. ColumnIPAddress lowers it to 15.
        /// </summary>
        protected int minWidth = 40;

        private string _cellClassString = "";
        public ColumnBase()
        {
        }
        protected string AlignmentString
        {
            get { return " align='" + Alignment + "' "; }
        }
        public string CellClassString
        {
            get
            {
                return _cellClassString;
            }
            set
            {
                _cellClassString = value;
            }
        }
        /// <summary>
        /// Plain-text padding width: the longer of the last plain-text header and minWidth. With a
        /// 12-character header and minWidth 40 it is 40, so a shorter value is written as value,
        /// one space and then padding up to 41 characters. A value longer than this gets only the
        /// single space.
        /// </summary>
        public virtual int ColWidth()
        {
            return Math.Max(headerValue.Length, minWidth);
        }

        /// <summary>
        /// The DataRow indexer throws if the table has no column called ColumnName.
        /// </summary>
        public object val(DataRow row)
        {
            return row[ColumnName];
        }

        /// <summary>
        /// this is for adding new columns to the DataTable and anything else we want to do before rendering the reports
        /// </summary>
        public virtual void ModifyDataTable(DataTable dt)
        {
        }

        /// <summary>
        /// Works like RenderHeader but first puts inputStr into the resource text's {0}. If the
        /// text is not a valid format string, the exception is swallowed and the unformatted text
        /// is used. Unlike RenderHeader it does not update headerValue, so ColWidth keeps the
        /// earlier width.
        /// </summary>
        public void RenderFormatHeader(StringBuilder sb, string inputStr)
        {
            string tempStr = ResourceManager.GetGlobalResourceString(HeaderResourceID);
            try
            {
                tempStr = string.Format(tempStr, inputStr);
            }
            catch
            {
            }
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                // Inner quotes are doubled and lowercase <br> markers are dropped, so Top<br>Pages
                // is written as "TopPages".
                sb.AppendFormat("\"{0}\"", tempStr.Replace("\"", "\"\"").Replace("<br>", ""));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                // In plain text a <br> becomes a space, so the header stays on one line.
                tempStr = tempStr.Replace("<br>", " ");
                sb.AppendFormat("{0} ", tempStr);
                for (int i = tempStr.Length; i < ColWidth(); i++)
                {
                    sb.Append(' ');
                }
            }
            else
            {
                // The HTML path inserts the resource text unencoded, so any markup it contains is
                // rendered as markup.
                sb.AppendFormat("<th {0} {1}>{2}</th>", AlignmentString, CellClassString, tempStr);
            }
        }
        public virtual void RenderHeader(StringBuilder sb)
        {
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                // Unlike RenderFormatHeader, this branch applies no format arguments to the
                // resource text.
                sb.AppendFormat("\"{0}\"", ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("\"", "\"\"").Replace("<br>", ""));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                headerValue = ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("<br>", " ");
                sb.AppendFormat("{0} ", headerValue);
                for (int i = headerValue.Length; i < ColWidth(); i++)
                {
                    sb.Append(' ');
                }
            }
            else
            {
                sb.AppendFormat("<th {0} {1}>{2}</th>", AlignmentString, CellClassString, ResourceManager.GetGlobalResourceString(HeaderResourceID));
            }
        }

        /// <summary>
        /// Quotes a value only when it contains a comma, and only then doubles its inner quotes.
        /// For example a,"b is written as "a,""b". A value without a comma is written as it is,
        /// quotes included.
        /// </summary>
        public virtual void RenderCSVCell(StringBuilder sb, int rowCounter, DataRow row)
        {
            _rowCounter = rowCounter;
            string val = GetCellValue(row, false);
            if (val.IndexOf(',') >= 0)
            {
                val = val.Replace(@"""", @"""""");
                val = @"""" + val + @"""";
            }
            sb.Append(val);
        }

        public virtual void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
        {
            _rowCounter = rowCounter;
            // Both export formats quote every value and double its inner quotes. Uppercase <BR>
            // becomes CRLF inside the quoted field.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated 
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\"").Replace("<BR>", "\r\n"));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                // <BR> becomes a newline and a tab. The padding loop counts those characters
                // toward the width.
                string val = GetCellValue(row, false).Replace("<BR>", "\r\n\t");
                sb.Append(val + " ");
                for (int i = val.Length; i < ColWidth(); i++)
                {
                    sb.Append(' ');
                }
            }
            else
            {
                // Only the HTML path asks GetCellValue to encode.
                sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, GetCellValue(row, true));
            }
        }
        /// <summary>
        /// A marker value is replaced by resource text, which is never encoded. Any other value is
        /// HTML-encoded when encode is true, and the encoded uppercase &lt;BR&gt; is then turned
        /// back into a tag, so that is the only markup a raw value can carry. For the non-HTML
        /// formats, &lt;i&gt; and &lt;/i&gt; are removed in both cases.
        /// </summary>
        protected virtual string GetCellValue( DataRow row, bool encode)
        {
            string output;
            bool replaced = CopyValueAndCheckForSpecialText(val(row).ToString(), out output);
            if (!replaced)
            {
                if (encode)
                    output = HttpUtility.HtmlEncode(output).Replace("&lt;BR&gt;", "<BR>");
            }
            
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText 
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
                output = output.Replace("</i>", "").Replace("<i>", "");

            return output;
        }

        /// <summary>
        /// How many table columns this column takes up. It is 1 here, and derived types can
        /// override it.
        /// </summary>
        public virtual int VisibleColumns
        {
            get { return 1; }
        }

        //does not change the value
        public static bool CheckForSpecialText(string textIn)
        {
            return textIn == "41406E01F8614e7eB2AE456551D96204" || 
                textIn == "BC64A5A6276440f6AF7830FA776D157C" || 
                textIn == "32AAA9623EC348afB5AF8ECE5B7D452D" || 
                textIn == "49DF74070B8A4afc9BDEDFF2A48E5451" || 
                textIn == "21C077A7A4A14016825A775187E5D0D0";
        }
        //returns true if there was something replaced
        public static bool CopyValueAndCheckForSpecialText(string textIn, out string textOut)
        {
            bool retBool = false;
            textOut = textIn;
            if (textIn == "41406E01F8614e7eB2AE456551D96204")
            {
                textOut = ResourceManager.GetGlobalResourceString("@BotSpider");
                retBool = true;
            }
            else if (textIn == "BC64A5A6276440f6AF7830FA776D157C")
            {
                textOut = ResourceManager.GetGlobalResourceString("@UnknownBrowserPlatform");
                retBool = true;
            }
            else if (textIn == "32AAA9623EC348afB5AF8ECE5B7D452D")
            {
                textOut = ResourceManager.GetGlobalResourceString("@UnknownBrowserPlatformLong");
                retBool = true;
            }
            else if (textIn == "49DF74070B8A4afc9BDEDFF2A48E5451")
            {
                textOut = ResourceManager.GetGlobalResourceString("@NoUserAgent");
                retBool = true;
            }
            else if (textIn == "21C077A7A4A14016825A775187E5D0D0")
            {
                textOut = ResourceManager.GetGlobalResourceString("@NoReferrer");
                retBool = true;
            }
            return retBool;
        }
    }
    #endregion ColumnBase...

    #region ColumnIPAddress...
    public class ColumnIPAddress : ColumnBase
    {
        /// <summary>
        /// Asks ModifyDataTable to resolve addresses. ModifyDataTable sets it back to false when
        /// the configured limit is 0, and GetCellValue then skips the resolved column.
        /// </summary>
        public bool ResolveIPs = false;

        public ColumnIPAddress()
        {
            // Addresses are short, so plain-text cells pad to at least 15 characters instead of
            // 40.
            minWidth = 15;
        }
        public override void ModifyDataTable(DataTable dt)
        {
            if (ResolveIPs)
            {
                try
                {
                    ConfigSettings settings = AppConfigFile.Settings;
                    int maxToResolve = settings.DefaultNumberOfIPToResolve;

                    // A limit of -1 means all rows and 0 turns resolution off. For example, a
                    // limit of 50 with 200 rows gathers addresses from the first 50 rows only.
                    if (maxToResolve == -1)
                    {
                        maxToResolve = dt.Rows.Count;
                    }
                    if (maxToResolve == 0)
                    {
                        ResolveIPs = false;
                        return;
                    }

                    string colNameResolution = ColumnName + "_resolved";
                    DataColumn dc = new DataColumn();
                    dc.ColumnName = colNameResolution;
                    dc.DataType = typeof(string);
                    // The column is added only if it is missing, so a repeated call reuses it.
                    if (dt.Columns.IndexOf(dc.ColumnName) == -1)
                        dt.Columns.Add(dc);

                    // Keying the Hashtable by the address itself removes duplicates before the
                    // lookup.
                    Hashtable hash = new Hashtable();
                    int i;
                    for (i = 0; i < maxToResolve && i < dt.Rows.Count; i++)
                    {
                        string s = (string)dt.Rows[i][ColumnName];
                        hash[s] = s;
                    }
                    Hashtable pairs = Global.dnsCacher.ResolveList(hash, this.ColumnName);
                    // Every row is looked up in the returned table by its own address, not only
                    // the rows that were gathered.
                    foreach (DataRow row in dt.Rows)
                    {
                        row[colNameResolution] = pairs[row[ColumnName]];
                    }
                }
                catch { }

            }
        }
        /// <summary>
        /// Same as the base RenderCell, except the export and plain-text paths do no &lt;BR&gt;
        /// replacement.
        /// </summary>
        public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
        {
            _rowCounter = rowCounter;
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                sb.AppendFormat("\"{0}\"", GetCellValue(row, false).Replace("\"", "\"\""));
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                string val = GetCellValue(row, false);
                sb.Append(val + " ");
                for (int i = val.Length; i < ColWidth(); i++)
                {
                    sb.Append(' ');
                }
            }
            else
            {
                sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, GetCellValue(row, true));
            }
        }
        /// <summary>
        /// Marker text takes precedence. Otherwise a non-empty resolved name replaces the address;
        /// a DBNull resolved value reads as "" and keeps the address. Encoding turns both lowercase
        /// and uppercase encoded BR back into a lowercase &lt;br&gt; tag. If the result is still
        /// empty, the raw value is used.
        /// </summary>
        protected override string GetCellValue(DataRow row, bool encode)
        {
            string output;
            bool replaced = ColumnBase.CopyValueAndCheckForSpecialText(val(row).ToString(), out output);

            if (!replaced)
            {
                string colNameResolution = ColumnName + "_resolved";
                if (this.ResolveIPs && row[colNameResolution] != null && row[colNameResolution].ToString() != "")
                {
                    output = row[colNameResolution].ToString();
                }
                if (encode)
                    output = HttpUtility.HtmlEncode(output).Replace("&lt;br&gt;", "<br>").Replace("&lt;BR&gt;", "<br>");
            }

            if (output == null || output == "")
                output = val(row).ToString();

            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated
                || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
                output = output.Replace("</i>", "").Replace("<i>", "");

            return output;
        }
    }
    #endregion ColumnIPAddress...
}
