using System;
using System.Data;
using System.Text;
using SmarterStats.Config;
using EvbeDex.Common;
using EvbeDex.Web;

namespace SSWeb.HelperClasses.TableRendering
{
	/// <summary>
	/// Column to render totals
	/// </summary>
	public class ColumnCounter : ColumnBase
	{
		public bool ShowPercent;
		public string FormatString;

		/// <summary>
		/// Constructor.  Can indicate whether to show the percentage of total.
		/// </summary>
		/// <param name="showPercent"></param>
		public ColumnCounter(bool showPercent)
		{
			Alignment = "right";
			ShowPercent = showPercent;
			FormatString = "{0:N0}";
			minWidth = 10;
		}

		/// <summary>
		/// Adds a calculated column to the data table if percentage is enabled
		/// </summary>
		/// <param name="dt"></param>
		public override void ModifyDataTable(DataTable dt)
		{
			if (ShowPercent)
			{
				DataColumn dataColumn = new DataColumn();
				dataColumn.ColumnName = "%" + ColumnName;
				dataColumn.DataType = typeof (double);
				dataColumn.Expression = string.Format("[{0}]*100/MAX([{0}])", ColumnName);
				if (dt.Columns.IndexOf(dataColumn.ColumnName) == -1)
				{
					dt.Columns.Add(dataColumn);
				}
			}
		}

		/// <summary>
		/// Renders the header, spanning the percent column if percent enabled
		/// </summary>
		/// <param name="sb"></param>
		public override void RenderHeader(StringBuilder sb)
		{
			if (ShowPercent && (Renderer.DeliveryFormat == ReportDeliveryFormat.WebPage || Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml))
			{
				sb.AppendFormat("<th colspan=2 align=center nowrap>{0}</th>", EvbeDex.Common.ResourceManager.GetGlobalResourceString(HeaderResourceID));
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				sb.AppendFormat("\"{0}\"", EvbeDex.Common.ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("\"", "\"\"").Replace("<br>", ""));
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				headerValue = EvbeDex.Common.ResourceManager.GetGlobalResourceString(HeaderResourceID).Replace("<br>", " ");

				for (int i = headerValue.Length; i < ColWidth(); i++)
				{
					sb.Append(' ');
				}

				sb.AppendFormat("{0} ", headerValue);
			}
			else
			{
				sb.AppendFormat("<th {0} {1}>{2}</th>", AlignmentString, CellClassString, EvbeDex.Common.ResourceManager.GetGlobalResourceString(HeaderResourceID));
			}
		}

		private string CurrentUser()
		{
			if (Authentication.ActiveAccount.Authenticated && Authentication.ActiveAccount.SiteID != 0)
			{
				return ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name;
			}
			return "Administration";
		}

		/// <summary>
		/// Renders an individual cell value to the stringbuffer
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="rowCounter"></param>
		/// <param name="row"></param>
		public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
		{
			_rowCounter = rowCounter;
			string value = GetCellValue(row, false);
			
			if (ShowPercent && (Renderer.DeliveryFormat == ReportDeliveryFormat.WebPage || Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml))
			{
				double percent = (double) row["%" + ColumnName];
				int percentIndex = (int) ((percent*26)/100);
				sb.AppendFormat("<td nowrap align='right'>{0}</td>\r\n", value);
				string imgName = "P0.gif";
				if (!Double.IsNaN(percent))
				{
					imgName = "P" + percentIndex + ".gif";
				}
                if (Renderer.DeliveryFormat == ReportDeliveryFormat.WebPage)
				{
					ConfigSettings settings = AppConfigFile.Settings;
					string theme = SkinHelper.GetTheme();
					string imgVirtualPath = String.Format("{0}App_Themes/{1}/Images/Stats/Percents/{2}", WebPath.VirtualAppPath, theme, imgName);
					sb.AppendFormat("<td valign=middle {0} align='left'><img src=\"{1}\"></td>\r\n", CellClassString, imgVirtualPath);
				}
				else
				{
					string imgPhysicalPath = String.Format("{0}\\App_Themes\\" + SkinHelper.GetTheme() + "\\Images\\Stats\\Percents\\{1}", WebPath.PhysicalAppPath, imgName);
					sb.AppendFormat("<td valign=middle {0} align='left'><img src=\"{1}\"></td>\r\n", CellClassString, Renderer.AddMapping(imgPhysicalPath));
				}
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				sb.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				for (int i = value.Length; i < ColWidth(); i++)
				{
					sb.Append(' ');
				}
				sb.AppendFormat("{0} ", value);
			}
			else
			{
				sb.AppendFormat("<td {0} {1}>{2}</td>\r\n", AlignmentString, CellClassString, value);
			}
		}

		/// <summary>
		/// Gets a formatted value for the selected cell
		/// </summary>
		/// <param name="row"></param>
		/// <param name="encode">True if the value should be encoded for web display</param>
		/// <returns></returns>
		protected override string GetCellValue(DataRow row, bool encode)
		{
		    string retVal = String.Format(FormatString, val(row));
			
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				retVal = retVal.Replace("</i>", "").Replace("<i>", "");
			}
			return retVal;
		}

		/// <summary>
		/// Returns the number of columns visible by this cell.  This can be more or less than one, such as showing a percentage cell simultaneously
		/// </summary>
		public override int VisibleColumns
		{
			get
			{
				if (ShowPercent)
				{
					return 2;
				}
				return 1;
			}
		}
	}
}
