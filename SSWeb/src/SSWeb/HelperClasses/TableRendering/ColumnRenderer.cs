/*
 * Turns a report item's column definitions into column renderer objects, then writes table rows
 * from them as HTML, plain text, comma-separated or tab-separated text. Build runs first. It maps
 * each TableColumn to a ColumnBase subclass chosen by its render engine, puts a rank column in
 * front when requested, and hands every column the same ReportRenderer. RenderRow and
 * RenderBlankRow take that array and append one row per call to a StringBuilder that the caller
 * owns, branching on Renderer.DeliveryFormat. Cell text comes from each column's RenderCell, and
 * these methods add only row markup and separators.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using SmarterStats.Config;
using SmarterStats.Config.V3;

namespace SSWeb.HelperClasses.TableRendering
{
    #region ColumnRenderer

    public class ColumnRenderer
    {
        /// <summary>
        /// Protected, so the class cannot be created from outside; all of its members are static.
        /// </summary>
        protected ColumnRenderer()
        {
        }
        static public void RenderBlankRow(ReportRenderer Renderer, ColumnBase[] cols, StringBuilder sb, DataRow row, int rowCounter)
        {
            // Adds up VisibleColumns over all columns so the blank cell spans the full table
            // width. Columns reporting 1, 2 and 1 give colspan 4.
            int cnt = 0;
            foreach (ColumnBase cb in cols)
                cnt += cb.VisibleColumns;
            // A zero total is raised to 1, so the HTML never carries colspan='0'.
            if (cnt == 0) cnt = 1; // just in case someone did something wrong
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml ||
                Renderer.DeliveryFormat == ReportDeliveryFormat.PageHtml)
            {
                sb.AppendFormat("<tr><td colspan='{0}'>&nbsp;</td></tr>\r\n", cnt);
            }
            else
            {
                // Non-HTML formats get a line holding a single space instead of a cell.
                sb.Append(" \r\n");
            }

        }
        static public void RenderRow(ReportRenderer Renderer, ColumnBase[] cols, StringBuilder sb, DataRow row, int rowCounter)
        {
            string ClassString = "";
            // Even counters (0, 2, 4, ...) get the alt class; odd counters get an empty class
            // string, which writes "<tr >".
            if (rowCounter%2==0)
                ClassString = "class=\"alt\"";

            // A delivery format not tested below writes nothing for the row.
            if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml ||
                Renderer.DeliveryFormat == ReportDeliveryFormat.PageHtml)
            {
                sb.AppendFormat("<tr {0}>\r\n", ClassString);
                for (int i = 0; i < cols.Length; i++)
                {
                    // The edge classes are written onto the column objects themselves, so they
                    // persist into later rows, and middle columns keep whatever CellClassString
                    // they already had. With a single column only lc is set, because the else-if
                    // is never reached for index 0.
                    if (i == 0)
                    {
                        cols[i].CellClassString = "class=\"lc\"";
                    }
                    else if (i == cols.Length -1)
                    {
                        cols[i].CellClassString = "class=\"rc\""; 
                    }
                    cols[i].RenderCell(sb, rowCounter, row);
                    sb.Append("\r\n");
                }
                sb.Append("</tr>\r\n");
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
            {
                int cnt = 0;

                // Cells are appended back to back with no separator added here, so any spacing has
                // to come from RenderCell.
                foreach (ColumnBase cb in cols)
                {
                    if (cnt == 0)
                        cnt = 1;
                    cb.RenderCell(sb, rowCounter, row);
                }
                sb.Append("\r\n");
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated)
            {
                int cnt = 0;

                foreach (ColumnBase cb in cols)
                {
                    // cnt works as a first-cell flag: a comma goes before every cell except the
                    // first. Three cells give a,b,c followed by CRLF.
                    if (cnt == 0)
                        cnt = 1;
                    else
                        sb.Append(",");
                    cb.RenderCell(sb, rowCounter, row);
                }
                sb.Append("\r\n");
            }
            else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
            {
                int cnt = 0;

                foreach (ColumnBase cb in cols)
                {
                    // Same first-cell pattern as the comma branch, with a tab as separator.
                    if (cnt == 0)
                        cnt = 1;
                    else
                        sb.Append("\t");
                    cb.RenderCell(sb, rowCounter, row);
                }
                sb.Append("\r\n");
            }
        }
        static public ColumnBase[] Build(ReportRenderer Renderer, ReportItem ri, ConfigSite site, ConfigUser user)
        {
            // Result order is the rank column (if ShowRank is set) first, then the entries for
            // each TableColumn in list order.
            ArrayList al = new ArrayList();
            if (ri.ShowRank)
            {
                ColumnRank cr = new ColumnRank();
                cr.Renderer = Renderer;
                al.Add(cr);
            }
            foreach (TableColumn tc in ri.TableColumns)
            {
                ColumnBase cb;
                // The engine name is upper-cased with the invariant culture, so matching ignores
                // case; any unmatched name falls through to ColumnString.
                switch (tc.RenderEngine.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    // The four date engines all use the column's long date format. Only DATE_FULL
                    // uses "G", the general date pattern with long time.
                    case "DATE_MONTH": 
                        cb = new ColumnDate(tc.DateFormatStringLong);
                        break;
                    case "DATE_DATE":
                        cb = new ColumnDate(tc.DateFormatStringLong);
                        break;
                    case "DATE_HOUROFDAY":
                        cb = new ColumnDate(tc.DateFormatStringLong);
                        break;
                    case "DATE_DAYOFWEEK":
                        cb = new ColumnDate(tc.DateFormatStringLong);
                        break;
                    case "DATE_FULL":
                        cb = new ColumnDate("G");
                        break;
                    // The counter flag is true only for COUNTER. COUNTER_NUMPAGEVIEWS and
                    // COUNTER_NO_PERCENTS both pass false, and the page-view case also
                    // left-aligns.
                    case "COUNTER_NUMPAGEVIEWS":
                        cb = new ColumnCounter(false);
                        ((ColumnCounter)cb).Alignment = "left";
                        break;
                    case "COUNTER": 
                        cb = new ColumnCounter(true);
                        break;
                    case "COUNTER_NO_PERCENTS":
                        cb = new ColumnCounter(false);
                        break;
                    case "URL":
                        cb = new ColumnURL(false);
                        break;
                    case "URL_POPUP":
                        cb = new ColumnURL(true);
                        break; 
                    case "URL_MINABLE":
                        // A data-mining column goes into the list just before its URL column, so
                        // one TableColumn yields two entries. This extra column gets a name and a
                        // renderer here but no header resource or total flags.
                        ColumnDataMining cdm = new ColumnDataMining();
                        cdm.ColumnName = tc.ColumnID;
                        cdm.Renderer = Renderer;
                        al.Add(cdm);
                        cb = new ColumnURL(false);
                        break;
                    case "RESPONSE_CODES":
                        cb = new ColumnServerResponseCode();
                        break;
                    case "IPADDRESS":
                        cb = new ColumnIPAddress();
                        // IP resolution follows the viewing user's ResolveIPs setting.
                        if (user.ResolveIPs)
                            ((ColumnIPAddress)cb).ResolveIPs = true;
                        break;
                    default:
                        cb = new ColumnString();
                        break;
                }
                cb.Renderer = Renderer;
                cb.ColumnName = tc.ColumnID;
                // The header key is "@ReportHeader_" plus the header resource ID, or plus the
                // column ID when that ID is empty. A column "Hits" with no header ID gets
                // "@ReportHeader_Hits".
                if (tc.HeaderResourceID != "") 
                    cb.HeaderResourceID = "@ReportHeader_"+tc.HeaderResourceID;
                else
                    cb.HeaderResourceID = "@ReportHeader_"+tc.ColumnID;
                    
                // Both ShowAverage and ShowTotal follow tc.ShowTotal.
                if (tc.ShowTotal)
                    cb.ShowAverage = true;
                if (tc.ShowTotal)
                    cb.ShowTotal = true;
                al.Add(cb);
            }

            // ToArray with the element type yields a typed ColumnBase[]. An item with no columns
            // and no rank gives an empty array.
            return (ColumnBase[])al.ToArray(typeof(ColumnBase));
        }
    }
    #endregion
}
