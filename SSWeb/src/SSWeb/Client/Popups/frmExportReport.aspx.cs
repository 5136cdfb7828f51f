/*
 * Streams a report as a downloadable CSV or tab-delimited file. On the first request the page
 * fills the format list. When the export button posts back, the click handler clears the page's
 * controls and sends download headers at once. It then picks a delivery format for a
 * ReportRenderer, resolves the requested filter set, and hands off to one body builder chosen by
 * the report type in the popup values. Each builder reads ActiveFilterSetContent, which looks up
 * the set named by the ActiveFilterSet field and also sets ActiveFilterSetName, so that field must
 * be assigned before any builder runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SSWeb.HelperClasses;
using System.Text;
using SmarterStats.Config;
using SmarterStats.Config.V3;

namespace SSWeb.Client.Popups
{
	public partial class frmExportReport : CustomPage
	{
		/// <summary>
		/// Filled only as a side effect of reading ActiveFilterSetContent; it stays empty when the
		/// sentinel id or no matching filter set applies.
		/// </summary>
		protected string ActiveFilterSetName = "";
		/// <summary>
		/// Holds the filter set id compared in ActiveFilterSetContent; the initial value equals the
		/// sentinel tested there, so nothing is looked up until the click handler replaces it from
		/// the request.
		/// </summary>
		private string ActiveFilterSet = "32A21FBCC3ED4d24A2E81ABB427296FC";

		protected override void OnInit(EventArgs e)
		{
			btnExport.Click += new EventHandler(btnExport_Click);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Items are added only on the first request so postbacks don't append a second copy of
			// each format.
			if (!IsPostBack)
			{
				lstExport.Items.Add(new ListItem(PageString("ExportType_CSV"), "CSV"));
				lstExport.Items.Add(new ListItem(PageString("ExportType_TAB"), "TAB"));
			}
		}

		//Override header controls
		private void btnExport_Click(object sender, System.EventArgs e)
		{
			// Emptying the control tree keeps the page's own markup from being rendered into the
			// downloaded file after the report body.
			Controls.Clear();
			// With buffering off, output goes to the client as it is written, and the Flush below
			// sends the attachment headers before the report is built.
			Response.BufferOutput = false;
			Response.Clear();
			Response.ContentType = "application/octet-stream";
			// Any value other than CSV, including no selection, is treated as tab-delimited and
			// saved with a .txt name.
			if (lstExport.SelectedValue == "CSV")
				Response.AddHeader("content-disposition", "attachment; filename=\"ExportedData.csv\"");
			else
				Response.AddHeader("content-disposition", "attachment; filename=\"ExportedData.txt\"");
			Response.Flush();

			PopupValues pv = new PopupValues(Request);
			ReportRenderer renderer = new ReportRenderer(this.Page);
			if (lstExport.SelectedValue == "CSV")
				renderer.DeliveryFormat = ReportDeliveryFormat.ExportCommaSeparated;
			else
				renderer.DeliveryFormat = ReportDeliveryFormat.ExportTabDelimited;

			// The id must be set before any builder runs, since every builder reads
			// ActiveFilterSetContent and ActiveFilterSetName.
			ActiveFilterSet = pv.FilterSetGuid;
			LoadActiveFilterSet();
			string body = "";
			// An unrecognized report type leaves the body empty, so the client receives a file
			// with no content.
			if (pv.ReportType == "reportitem")
				body = GetReportItemBody(pv, renderer);
			else if (pv.ReportType == "standard")
				body = GetStandardReportBody(pv, renderer);
			else if (pv.ReportType == "custom")
				body = GetCustomReportBody(pv, renderer);
			else if (pv.ReportType == "favorite")
				body = GetFavoriteReportBody(pv, renderer);
			else if (pv.ReportType == "interactive")
				body = GetInteractiveReportBody(pv, renderer);

			Response.Write(body);
		}
		/// <summary>
		/// Reading ActiveFilterSetContent fills ActiveFilterSetName before the builders pass both
		/// to the renderer.
		/// </summary>
		protected void LoadActiveFilterSet()
		{
			string filterSetContent = this.ActiveFilterSetContent;
		}
		/// <summary>
		/// Recomputed on each read. It returns the resolved set's non-empty filter lines, trimmed
		/// and joined with CRLF, or an empty string when no set resolves; e.g. filters "  a=1 ", ""
		/// and "b=2" give "a=1\r\nb=2".
		/// </summary>
		public string ActiveFilterSetContent
		{
			get
			{
				if (ActiveFilterSet == "32A21FBCC3ED4d24A2E81ABB427296FC")
					//this is the default filter set
					return "";
				else
				{
					//see if they're using one of their saved filter sets first
					HelperClasses.Authentication ctxAccount = HelperClasses.Authentication.ActiveAccount;
					ConfigUser ctxUser = ConfigUser.GetOne(ctxAccount.SiteID, ctxAccount.Username, false);
					FilterSet fs = null;
					// The loop does not stop at a match, so if two saved sets share the id the
					// last one wins.
					foreach (FilterSet set in ctxUser.filterSets)
					{
						if (set.guid == ActiveFilterSet)
						{
							ActiveFilterSetName = set.name;
							fs = set;
						}
					}
					//if not, fall back to the user's default filter set
					if (fs == null && ActiveFilterSet != "")
					{
						foreach (FilterSet set in ctxUser.filterSets)
						{
							if (set.guid == ctxUser.DefaultFilterSetGuid)
							{
								ActiveFilterSetName = set.name;
								fs = set;
							}
						}
					}
					if (fs == null)
						return "";
					else
					{
						StringBuilder sb = new StringBuilder();
						foreach (string s in fs.filters)
						{
							if (s.Length > 0)
							{
								sb.Append(s.Trim());
								sb.Append("\r\n");
							}
						}
						// The final Trim drops the CRLF appended after the last filter.
						return sb.ToString().Trim();
					}
				}
			}
		}

		private string GetReportItemBody(PopupValues vals, ReportRenderer renderer)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(
					renderer.GenerateReportItem(
						vals.ReportID,
						vals.StartDate,
						vals.EndDate,
						vals.Rows,
						HelperClasses.Authentication.ActiveAccount,
						vals.Sort,
						vals.ChartType,
						vals.ChartValue1,
						vals.ChartValue2,
						ActiveFilterSetContent,
						ActiveFilterSetName,
						false,
						"",
						vals.SpiderFilter));
				return sb.ToString();
			}
			catch { }
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
		}
		/// <summary>
		/// Same pattern for a standard report, which takes no sort or chart settings.
		/// </summary>
		private string GetStandardReportBody(PopupValues vals, ReportRenderer renderer)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(
					renderer.GenerateStandardReport(
						vals.ReportID,
						vals.StartDate,
						vals.EndDate,
						vals.Rows,
						HelperClasses.Authentication.ActiveAccount,
						ActiveFilterSetContent,
						ActiveFilterSetName));
				return sb.ToString();
			}
			catch { }
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
		}
		/// <summary>
		/// Custom reports take neither a row limit nor sort or chart settings.
		/// </summary>
		private string GetCustomReportBody(PopupValues vals, ReportRenderer renderer)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(
					renderer.GenerateCustomReport(
						vals.ReportID,
						vals.StartDate,
						vals.EndDate,
						HelperClasses.Authentication.ActiveAccount,
						ActiveFilterSetContent,
						ActiveFilterSetName));
				return sb.ToString();
			}
			catch { }
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
		}
		/// <summary>
		/// The favorite is looked up for the current user, loaded with the impersonation flag. Date
		/// range, rows, sort and chart settings come from the request; the report id, type and
		/// interactive file path come from the favorite.
		/// </summary>
		private string GetFavoriteReportBody(PopupValues vals, ReportRenderer renderer)
		{
			try
			{
				string id = vals.ReportID;
				HelperClasses.Authentication ctxAccount = HelperClasses.Authentication.ActiveAccount;
				ConfigUser ctxUser = ConfigUser.GetOne(ctxAccount.SiteID, ctxAccount.Username, HelperClasses.Authentication.IsImpersonating);
				FavoriteReportRequest frr = null;
				frr = ReportRenderer.GetFavoriteReport(id, ctxUser);
				StringBuilder sb = new StringBuilder();
				// Only reportitem and interactive favorites produce output; any other type returns
				// an empty string, not "@NoReport". If the lookup returns null, this dereference
				// throws and the catch returns "@NoReport".
				switch (frr.reportType.ToLower(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "reportitem":
						sb.Append(
							renderer.GenerateReportItem(
								frr.reportId,
								vals.StartDate,
								vals.EndDate,
								vals.Rows,
								HelperClasses.Authentication.ActiveAccount,
								vals.Sort,
								vals.ChartType,
								vals.ChartValue1,
								vals.ChartValue2,
								ActiveFilterSetContent,
								ActiveFilterSetName,
								false,
								"",
								vals.SpiderFilter));
						break;
					case "interactive":
						ReportItem ri = Global.ReportConfig.GetReportItem(frr.reportId);
						// The request's interactive file is tried first; when it is empty, the
						// file path saved with the favorite replaces it.
						ri.QueryParams = new string[] { QuoteQueryParam(vals.INTFile) };
						if (vals.INTFile.Length == 0)
							ri.QueryParams = new string[] { QuoteQueryParam(frr.interactiveFilePath) };
						ReportRenderItem rri = new ReportRenderItem(renderer);
						// The item id is left empty while the favorite's report id goes to
						// ReportIDForHelp; the ReportItem itself is attached through ri.
						rri.ReportItemID = "";
						rri.StartDate = vals.StartDate;
						rri.StopDate = vals.EndDate;
						rri.MaxRows = vals.Rows;
						rri.ActiveAccount = HelperClasses.Authentication.ActiveAccount;
						rri.OrderBy = vals.Sort;
						rri.ChartType = vals.ChartType;
						rri.ChartYVal1 = vals.ChartValue1;
						rri.ChartYVal2 = vals.ChartValue2;
						rri.Filters = ActiveFilterSetContent;
						rri.FilterSetName = ActiveFilterSetName;
						rri.ReportIDForHelp = frr.reportId;
						rri.ri = ri;
						sb.Append(renderer.GenerateReportItem(rri, false));
						break;
				}
				return sb.ToString();
			}
			catch
			{ }
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
		}
		private string GetInteractiveReportBody(PopupValues vals, ReportRenderer renderer)
		{
			// Without an interactive file there is nothing to query, so "@NoReport" is returned
			// directly.
			if (vals.INTFile != "")
			{
				try
				{
					ReportItem ri = Global.ReportConfig.GetReportItem(vals.ReportID);
					ri.QueryParams = new string[] { QuoteQueryParam(vals.INTFile) };

					ReportRenderItem rri = new ReportRenderItem(renderer);
					rri.ReportItemID = "";
					rri.StartDate = vals.StartDate;
					rri.StopDate = vals.EndDate;
					rri.MaxRows = vals.Rows;
					rri.ActiveAccount = HelperClasses.Authentication.ActiveAccount;
					rri.OrderBy = vals.Sort;
					rri.ChartType = vals.ChartType;
					rri.ChartYVal1 = vals.ChartValue1;
					rri.ChartYVal2 = vals.ChartValue2;
					rri.Filters = ActiveFilterSetContent;
					rri.FilterSetName = ActiveFilterSetName;
					rri.ReportIDForHelp = vals.ReportID;
					rri.ri = ri;

					StringBuilder sb = new StringBuilder();
					sb.Append(renderer.GenerateReportItem(rri, false));
					return sb.ToString();
				}
				catch { }
			}
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
		}

		/// <summary>
		/// Wraps a value in single quotes and doubles any quote inside it, so O'Brien becomes
		/// 'O''Brien'; null becomes ''.
		/// </summary>
		private static string QuoteQueryParam(string value)
		{
			return "'" + (value ?? "").Replace("'", "''") + "'";
		}
	}
}
