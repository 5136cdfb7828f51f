namespace SSWeb.HelperClasses
{ 
	#region Using Directives

	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SSWeb.Client.Popups;
	using System.Text;
	using System.Drawing;
	using Nevron.Chart;
	using Abderaware.Net.Mime;
	using EvbeDex.Web;
	using System.IO;
	using SmarterStats.Config;

	#endregion

	/// <summary>
	/// Delegate from Popup System for sending email.
	/// </summary>
	public class EmailReportSender
	{
		#region Properties
		/// <summary>
		/// Email Address to send to.
		/// </summary>
		[NonSerialized] public string ToAddress = "";
		/// <summary>
		/// Carbon Copy Address.
		/// </summary>
		[NonSerialized] public string CCAddress = "";
		[NonSerialized] public string BCCAddress = "";
		/// <summary>
		/// Subject line of email.
		/// </summary>
		[NonSerialized] public string Subject = "";
		/// <summary>
		/// Email format to use.
		/// 0 = HTML
		/// 1 = TEXT
		/// </summary>
		[NonSerialized] public SmarterStats.Config.ConfigScheduledReport.EmailFormats EmailFormat;
		/// <summary>
		/// Message for the top of the email.
		/// </summary>
		[NonSerialized] public string Message = "";
		/// <summary>
		/// Show charts in the email?
		/// </summary>
		[NonSerialized] public bool ShowCharts = true;
		/// <summary>
		/// Report values.
		/// </summary>
		[NonSerialized] public PopupValues ReportVals;
		/// <summary>
		/// Report renderer
		/// </summary>
		[NonSerialized] public ReportRenderer Renderer;
		/// <summary>
		/// Active auth for the user.
		/// </summary>
		[NonSerialized] public Authentication ActiveAccount;
		#endregion

		#region Variables
		/// <summary>
		/// Name of the active filter set
		/// </summary>
		protected string ActiveFilterSetName = "";
		/// <summary>
		/// Active filter set
		/// </summary>
		private string ActiveFilterSet = "32A21FBCC3ED4d24A2E81ABB427296FC";
		/// <summary>
		/// Flag for indicating if there are multiple date ranges in the report, which affects how the range is displayed
		/// </summary>
		private bool IsMultipleDateRanges = false;
		/// <summary>
		/// Page from the email generator.
		/// </summary>
		private System.Web.UI.Page thisPage;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor taking the page from the popup.
		/// </summary>
		public EmailReportSender(System.Web.UI.Page ThisPage)
		{
			thisPage = ThisPage;
			Renderer = new ReportRenderer(thisPage);
		}
		#endregion

		#region Do Send and Get Functions
		/// <summary>
		/// Load the active filter set from the config file into a string variable.  This is used
		/// for placing the filters in the email message at the bottom.
		/// </summary>
		protected void LoadActiveFilterSet()
		{
			string result = ActiveFilterSetContent;
		}

		/// <summary>
		/// Returns the filters for the active filter set as a string
		/// </summary>
		public string ActiveFilterSetContent
		{
			get
			{
				// Get the filter name and filter content from the user's config
				if (ActiveFilterSet == "32A21FBCC3ED4d24A2E81ABB427296FC")
				{
					return "";
				}
				Authentication au = ActiveAccount;
				ConfigUser user = ConfigUser.GetOne(au.SiteID, au.Username, false);
				FilterSet fset = null;
				foreach (FilterSet fs in user.filterSets)
				{
					if (fs.guid == ActiveFilterSet)
					{
						ActiveFilterSetName = fs.name;
						fset = fs;
					}
				}
				if (fset == null && ActiveFilterSet != "")
				{
					foreach (FilterSet fs in user.filterSets)
					{
						// If we didn't find the filter set, revert to the default guid
						if (fs.guid == user.DefaultFilterSetGuid)
						{
							ActiveFilterSetName = fs.name;
							fset = fs;
						}
					}
				}
				// Return now if there was no filter set at all
				if (fset == null)
				{
					return "";
				}

				StringBuilder sb = new StringBuilder();
				foreach (string f in fset.filters)
				{
					if (f.Length > 0)
					{
						sb.Append(f.Trim());
						sb.Append("\r\n");
					}
				}
				return sb.ToString().Trim();
			}
		}

		/// <summary>
		/// Sends the file to the selected recipient.
		/// </summary>
		public void DoSend()
		{
			IsMultipleDateRanges = false;

			// Switch to selected filter set
			Utility.Log.Trace("    -- Loading filter sets", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
			ActiveFilterSet = ReportVals.FilterSetGuid;
			LoadActiveFilterSet();

			Renderer.forceStandardCharts = true;
			Renderer.ShowCharts = ShowCharts;

			string htmlreport = "";
			string textreport = "";

			Utility.Log.Trace("    -- Rendering Report", "EmailReports_detailed.log", Utility.Log.LogLevelDebugging, "Debugging", 0);
			if (EmailFormat == ConfigScheduledReport.EmailFormats.HtmlPlusPlainText)
			{
				Renderer.DeliveryFormat = ReportDeliveryFormat.EmailHtml;
				try
				{
					htmlreport = RenderReportContents();
				}
				catch
				{
					htmlreport = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
				}
			}
			Renderer.DeliveryFormat = ReportDeliveryFormat.EmailPlainText;
			try
			{
				textreport = RenderReportContents();
			}
			catch
			{
				textreport = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@NoReport");
			}

			Utility.Log.Trace("    -- Generating email HTML and TEXT parts", "EmailReports_detailed.log", Utility.Log.LogLevelDebugging, "Debugging", 0);

			// Setup the subject line
			if (Subject == "")
			{
				Subject = GetReportTitle();
			}

			// Get the HTML part
			StringBuilder emailHTML = new StringBuilder();
			emailHTML.Append(GetEmailHeader(GetReportTitle(), ReportVals, Renderer, Message, true));
			emailHTML.Append(htmlreport);
			emailHTML.Append(GetEmailFooter(true));

			// Get the TEXT part
			StringBuilder emailText = new StringBuilder();
			emailText.Append(GetEmailHeader(GetReportTitle(), ReportVals, Renderer, Message, false));
			emailText.Append(textreport);
			emailText.Append(GetEmailFooter(false));

			// Do the "send"
			Utility.Log.Trace("    -- Spooling email", "EmailReports_detailed.log", Utility.Log.LogLevelDebugging, "Debugging", 0);
			Send(emailHTML.ToString(), emailText.ToString(), ReportVals, Renderer);
		}

		/// <summary>
		/// Render the report contents without the headers and footers
		/// </summary>
		/// <returns></returns>
		private string RenderReportContents()
		{
			// Which report type do we have?
			if (ReportVals.ReportType == "reportitem")
			{
				return GetReportItemBody(ReportVals, Renderer);
			}
			if (ReportVals.ReportType == "standard")
			{
				return GetStandardReportBody(ReportVals, Renderer);
			}
			if (ReportVals.ReportType == "custom")
			{
				return GetCustomReportBody(ReportVals, Renderer);
			}
			if (ReportVals.ReportType == "favorite")
			{
				return GetFavoriteReportBody(ReportVals, Renderer);
			}
			if (ReportVals.ReportType == "interactive")
			{
				return GetInteractiveReportBody(ReportVals, Renderer);
			}
			return "";
		}
		private string GetReportTitle()
		{
			string reportType = ReportVals.ReportType;
			string reportID = ReportVals.ReportID;
			ConfigUser u = ConfigUser.GetOne(ActiveAccount.SiteID, ActiveAccount.Username, false);
			return ReportRenderer.GetReportTitle(reportType, reportID, u);
		}

		/// <summary>
		/// Retrieves the header of the email.
		/// </summary>
		/// <param name="Title"></param>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private string GetEmailHeader(string Title, PopupValues vals, ReportRenderer renderer, string message, bool isHTML)
		{
			StringBuilder header = new StringBuilder();
			if (isHTML)
			{
				header.AppendFormat("<html><head><title>{0}</title>\r\n", HttpUtility.HtmlEncode(Title));
				header.Append("</head>\r\n");

				header.Append("<body>");
				// Add style contents
				header.AppendFormat("\r\n<style>\r\n{0}\r\n</style>\r\n", GetStyleContents());

				// Add message to top of email
				if (message.Trim().Length > 0)
				{
					header.AppendFormat("<p>{0}</p><hr>", HttpUtility.HtmlEncode(message).Replace("\r\n", "<br>"));
				}
			}
			else
			{
				header.AppendFormat("{0} \r\n", Title);

				header.AppendFormat("Site Name: {0} \r\n", ActiveAccount.SiteName);

				if (vals.Question != "")
				{
					header.AppendFormat("File: {0}\r\n", vals.INTFile);
				}
				if (IsMultipleDateRanges)
				{
					header.AppendFormat("Date Range: [multiple] \r\n");
				}
				else
				{
					header.AppendFormat("Date Range: {0} to {1} \r\n", vals.StartDate.ToShortDateString(), vals.EndDate.ToShortDateString());
				}
				if (vals.Question != "")
				{
					header.AppendFormat("Question: {0}\r\n", vals.Question);
				}
				else
				{
					header.Append("\r\n");
				}
			}
			return header.ToString();
		}
		/// <summary>
		/// Gets the current site selected
		/// </summary>
		/// <returns></returns>
		private string CurrentUser()
		{
			if (Authentication.ActiveAccount.Authenticated && Authentication.ActiveAccount.SiteID != 0)
			{
				ConfigSite site = ConfigSite.GetOne(Authentication.ActiveAccount.SiteID);
				return site.Name;
			}
			else
			{
				return "Administration";
			}
		}
		/// <summary>
		/// Reads the contents of the stylesheet used for the report
		/// </summary>
		/// <returns></returns>
		private string GetStyleContents()
		{
			string file = "";
			StreamReader reader = null;
			try
			{
				reader = new StreamReader(WebPath.PhysicalAppPath + "App_Themes\\" + SkinHelper.GetTheme() + "\\CSS\\SV5_Reports.css");
				file = reader.ReadToEnd();
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
				reader = null;
			}
			return file;
		}
		/// <summary>
		/// Returns the bottom of the email.
		/// </summary>
		/// <param name="isHTML"></param>
		/// <returns></returns>
		private string GetEmailFooter(bool isHTML)
		{
			StringBuilder footer = new StringBuilder();
			if (isHTML)
			{
				footer.Append("<table border='0' align='center'><tr><td>");
				footer.AppendFormat("<font size='1' face='Arial' class='tiptext'>This report generated by SmarterStats {3} {0}<br>Copyright&copy; 2002-{2} EvbeDex Inc.  All Rights Reserved<br>{1}</font></td></tr></table>",
					CustomStatsPage.ApplicationVersion,
					DateTime.Now.ToString("ddd, dd MMM yyyy hh':'mm':'ss tt 'GMT'zzz "),
					DateTime.Now.Year,
					(Licensing.Licensing.Functionality == Licensing.FunctionalityKeyType.Enterprise) ? "Enterprise Edition" : "Professional Edition");

				footer.Append("</body></html>");
			}
			else
			{
				footer.Append("\r\n------------------------------------------------------------ \r\n");
				footer.AppendFormat("This report generated by SmarterStats {0} {1} \r\n", (Licensing.Licensing.Functionality == Licensing.FunctionalityKeyType.Enterprise) ? "Enterprise Edition" : "Professional Edition", CustomStatsPage.ApplicationVersion);
				footer.AppendFormat("Copyright (c) 2002-{0} EvbeDex Inc.  All Rights Reserved\r\n ", DateTime.Now.Year);
				footer.Append(DateTime.Now.ToString("ddd, dd MMM yyyy hh':'mm':'ss tt 'GMT'zzz "));
			}
			return footer.ToString();
		}

		/// <summary>
		/// Retrieves the Report Item body.
		/// </summary>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <returns></returns>
		private string GetReportItemBody(PopupValues vals, ReportRenderer renderer)
		{
			StringBuilder emailBody = new StringBuilder();
			renderer.SaveToEmailReportLog = true;
			emailBody.Append(renderer.GenerateReportItem(vals.ReportID, vals.StartDate, vals.EndDate,
				vals.Rows, ActiveAccount, vals.Sort, vals.ChartType, vals.ChartValue1, vals.ChartValue2, ActiveFilterSetContent, ActiveFilterSetName, false, "", vals.SpiderFilter));

			return emailBody.ToString();
		}

		/// <summary>
		/// Retrieves the Standard Report results.
		/// </summary>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <returns></returns>
		private string GetStandardReportBody(PopupValues vals, ReportRenderer renderer)
		{
			StringBuilder emailBody = new StringBuilder();
			renderer.SaveToEmailReportLog = true;
			emailBody.Append(renderer.GenerateStandardReport(vals.ReportID,
				vals.StartDate, vals.EndDate, vals.Rows,
				ActiveAccount, ActiveFilterSetContent, ActiveFilterSetName));
			return emailBody.ToString();
		}

		/// <summary>
		/// Retrieves the Custom Report results.
		/// </summary>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <returns></returns>
		private string GetCustomReportBody(PopupValues vals, ReportRenderer renderer)
		{
			StringBuilder emailBody = new StringBuilder();
			renderer.SaveToEmailReportLog = true;
			emailBody.Append(renderer.GenerateCustomReport(vals.ReportID,
				vals.StartDate, vals.EndDate, ActiveAccount, ActiveFilterSetContent, ActiveFilterSetName));
			ConfigUser cu = ConfigUser.GetOne(ActiveAccount.SiteID, ActiveAccount.Username, false);
			CustomReport cr = renderer.GetCustomReport(vals.ReportID, ActiveAccount);
			IsMultipleDateRanges = !cr.lockDateRange;
			return emailBody.ToString();
		}
		/// <summary>
		/// Retieves the favorite report results.
		/// </summary>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <returns></returns>
		private string GetFavoriteReportBody(PopupValues vals, ReportRenderer renderer)
		{
			string id = vals.ReportID;
			Authentication auth = Authentication.ActiveAccount;
			ConfigUser user = ConfigUser.GetOne(auth.SiteID, auth.Username, Authentication.IsImpersonating);
			FavoriteReportRequest f = null;
			f = ReportRenderer.GetFavoriteReport(id, user);
			StringBuilder emailBody = new StringBuilder();
			switch (f.reportType.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
					// Report item
				case "reportitem":
					emailBody.Append(renderer.GenerateReportItem(f.reportId, vals.StartDate, vals.EndDate,
						vals.Rows, Authentication.ActiveAccount, vals.Sort, vals.ChartType, vals.ChartValue1, vals.ChartValue2, ActiveFilterSetContent, ActiveFilterSetName, false, "", vals.SpiderFilter));
					break;

					// INTERactive Report
				case "interactive":
					SmarterStats.Config.V3.ReportItem ri = Global.ReportConfig.GetReportItem(f.reportId);
					ri.QueryParams = new string[] { "'" + vals.INTFile + "'" };
					if (vals.INTFile.Length == 0)
					{
						ri.QueryParams = new string[] { "'" + f.interactiveFilePath + "'" };
					}
					ReportRenderItem item = new ReportRenderItem(renderer);
					item.ReportItemID = "";
					item.StartDate = vals.StartDate;
					item.StopDate = vals.EndDate;
					item.MaxRows = vals.Rows;
					item.ActiveAccount = Authentication.ActiveAccount;
					item.OrderBy = vals.Sort;
					item.ChartType = vals.ChartType;
					item.ChartYVal1 = vals.ChartValue1;
					item.ChartYVal2 = vals.ChartValue2;
					item.Filters = ActiveFilterSetContent;
					item.FilterSetName = ActiveFilterSetName;
					item.ReportIDForHelp = f.reportId;
					item.ri = ri;
					emailBody.Append(renderer.GenerateReportItem(item, false));
					break;
			}
			return emailBody.ToString();
		}
		/// <summary>
		/// Retrieves the interactive report results.
		/// </summary>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		/// <returns></returns>
		private string GetInteractiveReportBody(PopupValues vals, ReportRenderer renderer)
		{
			SmarterStats.Config.V3.ReportItem ri = Global.ReportConfig.GetReportItem(vals.ReportID);
			ri.QueryParams = new string[] { "'" + vals.INTFile + "'" };
			ReportRenderItem item = new ReportRenderItem(renderer);
			item.ReportItemID = "";
			item.StartDate = vals.StartDate;
			item.StopDate = vals.EndDate;
			item.MaxRows = vals.Rows;
			item.ActiveAccount = ActiveAccount;
			item.OrderBy = vals.Sort;
			item.ChartType = vals.ChartType;
			item.ChartYVal1 = vals.ChartValue1;
			item.ChartYVal2 = vals.ChartValue2;
			item.Filters = ActiveFilterSetContent;
			item.FilterSetName = ActiveFilterSetName;
			item.ReportIDForHelp = vals.ReportID;
			item.ri = ri;
			StringBuilder emailBody = new StringBuilder();
			renderer.SaveToEmailReportLog = true;
			emailBody.Append(renderer.GenerateReportItem(item, false));
			return emailBody.ToString();
		}

		#endregion

		#region Email Enhancements

		/// <summary>
		/// Builds an MIME body part containing the image data attached to by the report.
		/// These are used in the emails where the content-type is HTML and must be included
		/// in the message in order to display the chart images.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="imageName"></param>
		/// <param name="tmpImgStr"></param>
		/// <returns></returns>
		public Abderaware.Net.Mime.Part GetImagePart(string filePath, string imageName, string tmpImgStr)
		{
			string data = "";
			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] b = new byte[fs.Length];
				fs.Read(b, 0, (int)fs.Length);
				data = Convert.ToBase64String(b);
			}
			StringBuilder Base64 = new StringBuilder();
			for (int i = 0; i < data.Length; i += 76)
			{
				int numChars = data.Length - i;
				if (numChars > 76)
					numChars = 76;
				Base64.Append(data.Substring(i, numChars));
				Base64.Append("\r\n");
			}
			string htype = "image";
			string itype = "jpeg";
			if (imageName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gif"))
				itype = "gif";
			else if (imageName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".png"))
				itype = "png";
			else if (imageName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".css"))
			{
				htype = "text";
				itype = "css";
			}

			Abderaware.Net.Mime.Part p = new Part(htype, itype, Base64.ToString());
			p.ContentSubtypeParameters.Add("name", "\"" + imageName + "\"");
			p.Headers.Add(new Header("Content-Transfer-Encoding", "base64"));
			p.Headers.Add(new Header("Content-ID", "<" + tmpImgStr + ">"));
			p.Headers.Add(new Header("Content-Description", tmpImgStr));
			p.Headers.Add(new Header("Content-Disposition", "inline"));
			return p;
		}

		#endregion

		/// <summary>
		/// Sends the outputted email data
		/// </summary>
		/// <param name="htmlbody"></param>
		/// <param name="textbody"></param>
		/// <param name="vals"></param>
		/// <param name="renderer"></param>
		public void Send(string htmlbody, string textbody, PopupValues vals, ReportRenderer renderer)
		{
			if (renderer.SaveToEmailReportLog)
			{
				Utility.Log.Trace("      -- Function entry", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
			}
			Abderaware.Net.Mime.MessageBase.LicenseKey = "YOUR-LICENSE-KEY";
			Abderaware.Net.Smtp.LicenseKey = "YOUR-LICENSE-KEY";

			ConfigSettings csettings = AppConfigFile.Settings;
			ConfigSiteSettings settings = ConfigSiteSettings.GetOne(ActiveAccount.SiteID);

			// Create the smtp object
			Abderaware.Net.Smtp smtp = new Abderaware.Net.Smtp();

			// Define the message
			Abderaware.Net.Mime.Message message;

			// Create the message and setup headers and the body part
			if (renderer.SaveToEmailReportLog)
			{
				Utility.Log.Trace("      -- Setup Message Parts", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
			}
			if (EmailFormat == ConfigScheduledReport.EmailFormats.HtmlPlusPlainText)
			{
				// Create the message as a multipart and add the text/html part
				message = new Abderaware.Net.Mime.Message("multipart", "related", "This email must be viewed in an HTML capable mail client.");
				message.Parts.Add(new Abderaware.Net.Mime.Part("text", "html", htmlbody));
				message.Parts.Add(new Abderaware.Net.Mime.Part("text", "plain", textbody));
			}
			else
			{
				// Create the message as a plain text part
				if (ShowCharts)
				{
					message = new Abderaware.Net.Mime.Message("multipart", "related", "This is a multipart message with image attachments");
					message.Parts.Add(new Abderaware.Net.Mime.Part("text", "plain", textbody));
				}
				else
				{
					message = new Abderaware.Net.Mime.Message("text", "plain", textbody);
				}
			}

			if (renderer.SaveToEmailReportLog)
			{
				Utility.Log.Trace("      -- Setup Message Headers", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
			}
			if (Subject.Trim().Length > 0)
			{
				message.Subject = Subject;
			}
			else
			{
				message.Subject = "[No Subject]";
			}
			message.To = ToAddress;
			if (CCAddress.Trim().Length > 0)
			{
				message.CC = CCAddress;
			}
			if (BCCAddress.Trim().Length > 0)
			{
				message.BCC = BCCAddress;
			}

			if (settings.EmailReportFromAddress == null || settings.EmailReportFromAddress.Length == 0)
			{
				message.From = csettings.FromEmailAddress;
			}
			else
			{
				message.From = settings.EmailReportFromAddress;
			}


			if (renderer.SaveToEmailReportLog)
			{
				Utility.Log.Trace("      -- Getting Image Parts", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
			}
			if (EmailFormat == ConfigScheduledReport.EmailFormats.HtmlPlusPlainText || ShowCharts)
			{
				// Attach all the image parts to the emailS
				Abderaware.Net.Mime.Part imagePart2;
				foreach (string key in renderer.ImageMappingsLocalToCID.Keys)
				{
					imagePart2 = GetImagePart(key, System.IO.Path.GetFileName(key), ((string)renderer.ImageMappingsLocalToCID[key]).Substring(4));
					message.Parts.Add(imagePart2);
				}
			}

			// Send message via smtp
			try
			{
				if (settings.SMTPServer != null && settings.SMTPServer.Length > 0)
				{
					if (renderer.SaveToEmailReportLog)
					{
						Utility.Log.Trace("        -- Logging into " + settings.SMTPServer, "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
					}
					if (settings.EnableSmtpAuth && settings.SmtpAuthUsername.Length > 0 && settings.SmtpAuthPassword.Length > 0)
					{
						smtp.AuthenticationType = Abderaware.Net.Smtp.AuthenticationTypes.UserNamePasswordLogin;
						smtp.LogonName = settings.SmtpAuthUsername;
						smtp.LogonPassword = settings.SmtpAuthPassword;
					}
					string[] parts = settings.SMTPServer.Split(new char[] { ':' });
					if (parts.Length == 2)
					{
						smtp.Connect(parts[0], int.Parse(parts[1]), 5);
					}
					else
					{
						smtp.Connect(settings.SMTPServer, 25, 5);
					}
				}
				else
				{
					if (renderer.SaveToEmailReportLog)
					{
						Utility.Log.Trace("        -- Logging into " + csettings.DefaultSMTPServer, "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
					}
					if (csettings.EnableSmtpAuth && csettings.SmtpAuthUsername.Length > 0 && csettings.SmtpAuthPassword.Length > 0)
					{
						smtp.AuthenticationType = Abderaware.Net.Smtp.AuthenticationTypes.UserNamePasswordLogin;
						smtp.LogonName = csettings.SmtpAuthUsername;
						smtp.LogonPassword = csettings.SmtpAuthPassword;
					}
					string[] parts = csettings.DefaultSMTPServer.Split(new char[] { ':' });
					if (parts.Length == 2)
					{
						smtp.Connect(parts[0], int.Parse(parts[1]), 5);
					}
					else
					{
						smtp.Connect(csettings.DefaultSMTPServer, 25, 5);
					}
				}
				if (renderer.SaveToEmailReportLog)
				{
					Utility.Log.Trace("        -- transmitting", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
				}
				smtp.SendMessage(message, 10);
			}
			catch (Exception ee)
			{
				Utility.Log.Trace(ee.ToString(), "EmailReports_detailed.log", Utility.Log.LogLevelDebugging, "Debugging", 0);
				Utility.Log.Trace("Email report error to " + message.To + ": " + ee.ToString());
			}
			finally
			{
				smtp.Disconnect();
				if (renderer.SaveToEmailReportLog)
				{
					Utility.Log.Trace("        -- exiting doSend function", "EmailReports_detailed.log", Utility.Log.LogLevelDebuggingFull, "Debugging", 0);
				}
			}

		}
	}
}
