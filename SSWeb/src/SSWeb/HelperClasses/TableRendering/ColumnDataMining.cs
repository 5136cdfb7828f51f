using System.Text;
using System.Data;
using System.Web.UI;
using SmarterStats.Data;
using SmarterStats.Interface;
using SmarterStats.Config;

namespace SSWeb.HelperClasses.TableRendering
{
	// this class draws the data mining icon on the far right hand side of grids.  It should only be used on the browser pages table
	public class ColumnDataMining : ColumnBase
	{
		public ColumnDataMining()
		{
			ColumnName = "";
			Alignment = "center";
			HeaderResourceID = "";
			minWidth = 0;		
		}

		public override void RenderHeader(StringBuilder sb)
		{
			// Delimited exports still need an empty quoted field so the header keeps the same
			// column count as the data rows.
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				sb.AppendFormat("\"\"");
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				return;
			}
			else			
				sb.AppendFormat("<th width='15'{0} {1}>&nbsp;</th>", AlignmentString, CellClassString);
		}

		/// <summary>
		/// Cached after the first lookup so each row doesn't call SkinHelper.GetTheme again.
		/// </summary>
		string theme = null;
		private string Theme
		{
			get
			{
				if (theme == null)
				{
					theme = SkinHelper.GetTheme();
				}
				return theme;
			}
		}

		public override void RenderCell(StringBuilder sb, int rowCounter, DataRow row)
		{
			// The row counter is stored before val(row) is called, because GetCellValue returns
			// this value rather than anything from the row.
			_rowCounter = rowCounter;
			// Not really header...but close enough.
			if (Renderer.DeliveryFormat == ReportDeliveryFormat.ExportCommaSeparated || Renderer.DeliveryFormat == ReportDeliveryFormat.ExportTabDelimited)
			{
				sb.AppendFormat("\"\"");
			}
			else if (Renderer.DeliveryFormat == ReportDeliveryFormat.EmailPlainText)
			{
				return;
			}
			else if (ColumnBase.CheckForSpecialText(val(row).ToString()) || Renderer.DeliveryFormat == ReportDeliveryFormat.EmailHtml)
			{
				sb.AppendFormat("<td align=center {0}>&nbsp;</td>\r\n", CellClassString);
			}
			else
			{
				ConfigSettings settings = AppConfigFile.Settings;
				// Format argument {1} is the row's value in this column, the page, which
				// RadDataMine opens in the data mining popup; it is escaped for the script string
				// and the attribute, so a page such as /what's-new.html still opens. Argument {3}
				// is never used by the format string.
				sb.AppendFormat("<td align=center {0}><img alt=\"Data Mining\" src=\"{2}\" onclick=\"RadDataMine('{1}');\" onmouseover=\"HoverDataMine();\" onmouseout=\"UnhoverDataMine();\" border=0 align=absmiddle></td>\r\n", CellClassString, System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(val(row).ToString())), EvbeDex.Web.WebPath.VirtualAppPath + "App_Themes/" + Theme + "/Images/16x16/DataMining.gif", EvbeDex.Web.WebPath.VirtualAppPath, EvbeDex.Web.WebPath.VirtualAppPath + "App_Themes/" + Theme + "/Images/16x16/DataMining.gif");
			}
		}

		private string CurrentUser()
		{
			if (Authentication.ActiveAccount.Authenticated && Authentication.ActiveAccount.SiteID != 0)
			{
				// If not the system administrator
				return ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name;
			}
			else
			{
				// System administrator
				return "Administration";
			}
		}

		// Returns the row counter.
		protected override string GetCellValue(DataRow row, bool encode)
		{
			// Formatting with "N0" uses the current culture, so the number can contain commas or
			// other separators.
			return _rowCounter.ToString("N0");
		}
	}
}
