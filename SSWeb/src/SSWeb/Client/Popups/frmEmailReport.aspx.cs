/*
 * Popup page that emails a report described by the request's values. Page_Load sends the user to
 * the welcome page unless the product is Enterprise or has exactly one site licence, and fills the
 * format list on first load. Changing the format shows or hides the charts option. Send first
 * validates the To field, then copies the form fields and request values into an EmailReportSender
 * and calls its DoSend. Either failure sets ResultFailure and keeps the popup open; success
 * registers a script that closes it.
 */
namespace SSWeb.Client.Popups
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SSWeb.HelperClasses;
	using EvbeDex.Web.Controls;
	using SmarterStats.Config;

	/// <summary>
	///		Summary description for frmEmailReport.
	/// </summary>
	public class frmEmailReport : CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSend;
		protected System.Web.UI.UpdatePanel Update1;
	  protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
	  protected System.Web.UI.WebControls.TextBox txtTo;
	  protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
	  protected System.Web.UI.WebControls.TextBox txtCC;
	  protected EvbeDex.Web.Controls.GlobalizedLabel lblSubjectEmail;
	  protected System.Web.UI.WebControls.TextBox txtSubject;
	  protected EvbeDex.Web.Controls.GlobalizedLabel lblMessage;
	  protected System.Web.UI.WebControls.TextBox txtMessage;
	  protected EvbeDex.Web.Controls.GlobalizedLabel lblEmailFormat;
	  protected System.Web.UI.WebControls.DropDownList lstEmailFormat;
	  protected EvbeDex.Web.Controls.GlobalizedCheckbox chkCharts;

		override protected void OnInit(EventArgs e)
		{
      // Handlers are attached here, before base.OnInit, so Page_Load is in place before the Load
      // event fires.
      this.lstEmailFormat.SelectedIndexChanged += new System.EventHandler(this.lstEmailFormat_SelectedIndexChanged);
      this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
      this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		/// <summary>
		/// Page Load event.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Arguments of the event.</param>
		protected void Page_Load(object sender, EventArgs e)
		{
			// For example, a non-Enterprise licence with three site licences is redirected, and
			// the rest of the page is skipped.
			if (HelperClasses.Licensing.Licensing.Functionality != HelperClasses.Licensing.FunctionalityKeyType.Enterprise && HelperClasses.Licensing.Licensing.ProductLicense.SiteLicenses != 1)
			{
				Response.Redirect("frmCustomerWelcome.aspx");
			}

			// First time page load
			if (!IsPostBack)
			{
				// Items are added only on first load, and postbacks rely on view state to keep
				// them. Their values are parsed as integers in DoSend, and "0" is also the value
				// that shows the charts checkbox.
				lstEmailFormat.Items.Add(new ListItem(GlobalString("@EmailFormatHtmlPlusText"), "0"));
				lstEmailFormat.Items.Add(new ListItem(GlobalString("@EmailFormatTextOnly"), "1"));
			}
		}
		/// <summary>
		/// Click event of Send button.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Arguments of the event.</param>
		private void btnSend_Click(object sender, System.EventArgs e)
		{
			string tmp;
			// Verify all the input
			if (ValidateInput(out tmp) == false)
			{
				ResultFailure = tmp;
				return;
			}
			// Do the sending
			else if (DoSend(out tmp) == false)
			{
				ResultFailure = tmp;
				return;
			}
			else
			{
				// Close the popup
				string script = "ClosePopup();";
				System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "OkWindow", script, true);
			}
		}
		/// <summary>
		/// Changes the visability of the email charting option.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstEmailFormat_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Unchecking the box when it is hidden stops a hidden checkbox from still asking for
			// charts.
			if (lstEmailFormat.SelectedValue == "0")
			{
				chkCharts.Visible = true;
			}
			else
			{
				chkCharts.Visible = false;
				chkCharts.Checked = false;
			}
		}

		/// <summary>
		/// Sends the email.
		/// </summary>
		private bool DoSend(out string errorText)
		{
			try
			{
				// Create the object
				HelperClasses.EmailReportSender sender = new EmailReportSender(this.Page);
				// Show the charts?
				sender.ShowCharts = chkCharts.Checked;
				// Setup the properties
				sender.ToAddress = txtTo.Text;
				sender.CCAddress = txtCC.Text;
				sender.Subject = txtSubject.Text;
				sender.Message = txtMessage.Text;
				// A parse failure here, or any exception from the sender, lands in the catch
				// below.
				sender.EmailFormat = (ConfigScheduledReport.EmailFormats)int.Parse(lstEmailFormat.SelectedValue);
				sender.ReportVals = new PopupValues(Request);
				sender.ActiveAccount = Authentication.ActiveAccount;
				if (Request["ReportType"] == "interactive")
				{
					// Builds a resource key from the report id; for example, "INT5" becomes
					// "@InteractiveQuestions5", and its global string becomes the question.
					sender.ReportVals.Question = GlobalString(sender.ReportVals.ReportID.Replace("INT", "@InteractiveQuestions"));
				}
				sender.DoSend();
			}
			catch (Exception ex)
			{
				// The address and full exception go to the log, while the user sees only the
				// page's Error_SendFailed text.
				HelperClasses.Utility.Log.Trace("Exception: Email failed to send to " + txtTo.Text + ".  Actual exception was " + ex.ToString());
				errorText = PageString("Error_SendFailed");
				return false;
			}
			errorText = "";
			return true;
		}


		/// <summary>
		/// Validates the input for the email.
		/// </summary>
		/// <returns></returns>
		private bool ValidateInput(out string errorText)
		{
			errorText = "";
			bool toFilled = false;
			string[] toAddresses = txtTo.Text.Split(new char[] { ',', ';' });
			foreach (String toAddress in toAddresses)
			{
				string s = toAddress.Trim();
				if (s.Length > 0)
				{
					if (EvbeDex.Common.Parser.VerifyEmail(s) == false)
					{
						errorText = GlobalString("@Error_InvalidEmail");
						return false;
					}
					toFilled = true;
				}
			}
			// A field that is empty or holds only separators and spaces fails with the same
			// invalid-email message.
			if (!toFilled)
			{
				errorText = GlobalString("@Error_InvalidEmail");
				return false;
			}
			return true;
		}
	}
}
