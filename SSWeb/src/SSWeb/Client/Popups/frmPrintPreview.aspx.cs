/*
 * Shows a report in a popup formatted for printing. PreInit picks the page theme, and each load
 * sets the window title from the report named in the query string. On the first request the report
 * HTML built by PrintReportHelper goes into a literal, and a startup script opens the browser's
 * print dialog. Any postback instead registers a script that closes the window. ReportTypeStr,
 * ReportType and ReportId read the query string once and cache the result in their backing fields.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SSWeb.Client.Popups
{
	public partial class frmPrintPreview : System.Web.UI.Page
	{
		private string _reportTypeStr;
		/// <summary>
		/// Unknown doubles as the not-yet-computed marker, so an unrecognized type string is parsed
		/// again on each read.
		/// </summary>
		private SSWeb.Client.ReportTypes _reportType = SSWeb.Client.ReportTypes.Unknown;
		private string _reportId;

		private string ReportTypeStr
		{
			get
			{
				if (_reportTypeStr == null)
					_reportTypeStr = Request.QueryString["ReportType"] ?? "";
				return _reportTypeStr;
			}
		}
		private SSWeb.Client.ReportTypes ReportType
		{
			get
			{
				if (_reportType == SSWeb.Client.ReportTypes.Unknown)
				{
					// Matching ignores case; a missing ReportType parameter reads as an empty
					// string and stays Unknown.
					switch (ReportTypeStr.ToLowerInvariant())
					{
						case "reportitem":
							_reportType = SSWeb.Client.ReportTypes.ReportItem;
							break;
						case "interactive":
							_reportType = SSWeb.Client.ReportTypes.Interactive;
							break;
						case "favorite":
							_reportType = SSWeb.Client.ReportTypes.Favorite;
							break;
						case "custom":
							_reportType = SSWeb.Client.ReportTypes.Custom;
							break;
						case "standard":
							_reportType = SSWeb.Client.ReportTypes.Standard;
							break;
						default:
							_reportType = SSWeb.Client.ReportTypes.Unknown;
							break;
					}
				}
				return _reportType;
			}
		}
		private string ReportId
		{
			get
			{
				if (_reportId == null)
					_reportId = Request.QueryString["ReportId"] ?? "";
				return _reportId;
			}
		}

		/// <summary>
		/// ASP.NET lets Theme be set only in PreInit or earlier, so the whole choice happens here:
		/// query string, then session, then configuration, then the default skin.
		/// </summary>
		protected override void OnPreInit(EventArgs e)
		{
			if (Request.QueryString["changeskin"] != null)
			{
				// Storing the requested skin in session keeps it for later requests in the same
				// session.
				Session["Theme"] = Request.QueryString["changeskin"];
			}

			if (Session["Theme"] != null)
			{
				//if the theme is in session, use it.  Used for theme select drop down
				Theme = (string)Session["Theme"];
			}
			else
			{
				//otherwise get the theme from config file
				try { Theme = SSWeb.HelperClasses.SkinHelper.GetTheme(); }
				catch { Theme = SSWeb.HelperClasses.SkinHelper.DefaultSkin; }
			}
			//verify that we didn't get a bad skin name.  This protects us against the theme in the query string being a bad skinname for example
			if (!SSWeb.HelperClasses.SkinHelper.ThemeExists(Theme))
			{
				// Whatever source supplied the name, an unknown theme is replaced by the default
				// before the base PreInit runs.
				Theme = SSWeb.HelperClasses.SkinHelper.DefaultSkin;
			}

			base.OnPreInit(e);
		}

		protected override void OnInit(EventArgs e)
		{
			EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SV5_Reports");
			this.Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// The title is set on every load, postbacks included.
			SetTitle();
			if (!IsPostBack)
			{
				// The print script runs after the page loads, by which time the preview has been
				// written into litReport.
				ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "PrintWindow", "window.print();", true);
				WriteReportPreview();
			}
			else
				ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "CloseWindow", "window.close();", true);
		}

		private void SetTitle()
		{
			try
			{
				string title = "";
				// An Unknown type, or a lookup that finds nothing, leaves the title empty so the
				// page keeps its existing title; any exception is swallowed the same way.
				switch (ReportType)
				{
					case SSWeb.Client.ReportTypes.ReportItem:
						SmarterStats.Config.V3.ReportItem ri = Global.ReportConfig.GetReportItem(ReportId);
						if (ri != null)
							title = GlobalString(ri.TitleResourceName);
						break;
					case SSWeb.Client.ReportTypes.Favorite:
						SmarterStats.Config.FavoriteReportRequest fr = GetFavoriteReport(ReportId);
						if (fr != null)
							title = fr.friendlyName;
						break;
					case SSWeb.Client.ReportTypes.Custom:
						SmarterStats.Config.CustomReport cr = GetCustomReport(ReportId);
						if (cr != null)
							title = cr.name;
						break;
					case SSWeb.Client.ReportTypes.Interactive:
						title = GlobalString("@DataMining");
						break;
					case SSWeb.Client.ReportTypes.Standard:
						SmarterStats.Config.V3.StandardReport sr = Global.ReportConfig.GetStandardReport(ReportId);
						if (sr != null)
							title = GlobalString(sr.TitleResourceName);
						break;
				}
				if (!string.IsNullOrEmpty(title))
					this.Title = title;
			}
			catch { }
		}

		private void WriteReportPreview()
		{
			SSWeb.Client.Popups.PopupValues pv = new SSWeb.Client.Popups.PopupValues(Request);
			SSWeb.HelperClasses.PrintReportHelper pr = new SSWeb.HelperClasses.PrintReportHelper(HelperClasses.Authentication.ActiveAccount, pv, this.Page);
			litReport.Text = pr.GetReportHtml();
		}

		protected SmarterStats.Config.CustomReport GetCustomReport(string guid)
		{
			// Copies the current user's custom reports and returns the first with a matching guid,
			// or null if none matches.
			List<SmarterStats.Config.CustomReport> list = new List<SmarterStats.Config.CustomReport>(Global.CurrentUser.CustomReports);
			foreach (SmarterStats.Config.CustomReport report in list)
				if (report.guid == guid)
					return report;
			return null;
		}
		protected SmarterStats.Config.FavoriteReportRequest GetFavoriteReport(string guid)
		{
			// Same first-match search over the user's favorite reports, returning null when none
			// matches.
			List<SmarterStats.Config.FavoriteReportRequest> list = new List<SmarterStats.Config.FavoriteReportRequest>(Global.CurrentUser.FavoriteReports);
			foreach (SmarterStats.Config.FavoriteReportRequest report in list)
				if (report.guid == guid)
					return report;
			return null;
		}

		public string GlobalString(string ID)
		{
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString(ID);
		}
	}
}
