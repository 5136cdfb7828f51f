/*
 * Renders a DataTable as tab-separated text: one line of column names, then one line per row. Each
 * value is followed by a tab, and each line ends with CRLF.
 */
using System;
using System.Data;
using System.Text;

namespace SmarterStats.Data.Utility {
	public class DataTableExporter {
		public DataTableExporter() {
		}

		public static string ExportDataTable(DataTable dt, int maxRows) {
			StringBuilder builder = new StringBuilder();
			int rowCnt = 0;

			// A null table yields only "[null]" and a line break.
			if (dt == null) {
				builder.Append("[null]\r\n");
				return (builder.ToString());
			}

			//Columns
			foreach (DataColumn dc in dt.Columns) {
				builder.Append(dc.ColumnName);
				builder.Append("\t");
			}
			builder.Append("\r\n");
			//End Columns

			//Rows
			foreach (DataRow dr in dt.Rows) {
				for (int cnt = 0; cnt < dr.ItemArray.Length; cnt++) {
					// DateTimes use the sortable "s" pattern; other values use ToString, so DBNull
					// prints as empty.
					if (dr[cnt] is System.DateTime) {
						builder.Append(((DateTime)dr[cnt]).ToString("s"));
					} else {
						builder.Append(dr[cnt].ToString());
					}
					builder.Append("\t");
				}
				builder.Append("\r\n");
				rowCnt = rowCnt + 1;
				// maxRows 0 means no limit, while 2 on a five-row table outputs the header and two
				// rows.
				if ((rowCnt >= maxRows) && (maxRows != 0)) {
					break;
				}
			}
			//End Rows

			return (builder.ToString());
		}
	}
}
