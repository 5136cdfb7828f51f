using System;
using EvbeDex.Common;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using System.Linq;
using System.Web.UI.WebControls;
using Telerik.WebControls;

namespace SSWeb.Client
{
	public class frmEmailReport : CustomPage
	{

		
		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected System.Web.UI.UpdatePanel pnlUpdate;

		protected Telerik.WebControls.RadMultiPage MP1;
		protected Telerik.WebControls.PageView pvRequired;
		protected System.Web.UI.HtmlControls.HtmlTable tblOptions;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblReports;
		protected System.Web.UI.WebControls.DropDownList lstReports;

		protected EvbeDex.Web.Controls.GlobalizedLabel lblFrequency;
		protected System.Web.UI.WebControls.DropDownList lstFrequency;
		
		protected EvbeDex.Web.Controls.GlobalizedLabel lblto;
		protected System.Web.UI.WebControls.TextBox txtTo;

		protected Telerik.WebControls.PageView pvOptional;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblCC;
		protected System.Web.UI.WebControls.TextBox txtCC;
		
		protected EvbeDex.Web.Controls.GlobalizedLabel lblSubject;
		protected System.Web.UI.WebControls.TextBox txtSubject;
		
		protected EvbeDex.Web.Controls.GlobalizedLabel lblMessage;
		protected System.Web.UI.WebControls.TextBox txtMessage;

		protected EvbeDex.Web.Controls.GlobalizedLabel lblEmailFormat;
		protected System.Web.UI.WebControls.DropDownList lstEmailFormat;



		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkCharts;
		protected Telerik.WebControls.RadTabStrip TabStrip;
		protected Telerik.WebControls.Tab tabRequired;
		protected Telerik.WebControls.Tab tabOptional;


		/// <summary>
		/// _mode stays -1 until the first read of IsAddMode or IsEditMode; after that it is 1 when
		/// an Edit query value is present and 0 otherwise.
		/// </summary>
		private string _editGuid = null;
		private int _mode = -1;
		private ConfigScheduledReport _editReport = null;

		#region Properties
		/// <summary>
		/// The guid of the report to edit
		/// </summary>
		private string EditGuid { get {if(_editGuid == null) {_editGuid = this.Request.QueryString["Edit"] == null ? "" : this.Request.QueryString["Edit"];}return _editGuid;} }
		/// <summary>
		/// The report guid to edit
		/// </summary>
		private ConfigScheduledReport EditReport { get { if(_editReport == null) {try{_editReport = CurrentUser.ScheduledReports.Single(s => s.GUID == this.EditGuid);}catch{}}return _editReport;} }

		/// <summary>
		/// Indicates if we are adding a report
		/// </summary>
		private bool IsAddMode { get { if(_mode == -1){_mode = EditGuid.HasValue() ? 1 : 0;} return _mode == 0;} }
	
		/// <summary>
		/// Indicates if we are editing a report
		/// </summary>
		private bool IsEditMode { get { if(_mode == -1){ _mode = EditGuid.HasValue() ? 1 : 0;} return _mode == 1;} }
		#endregion


		#region Web Controls
		protected override void OnInit(EventArgs e)
		{
			this.btnSave.Click += new System.EventHandler(this.SaveButton_Click);
			this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
			this.Load += new EventHandler(Page_Load);

			base.OnInit(e);
		}
		#endregion


		#region Page events
		private void Page_Load(object sender, EventArgs e)
		{
			// Non-Enterprise licenses may use this page only when they have exactly one site
			// license; otherwise the user is sent to the welcome page.
			if(Licensing.Functionality != FunctionalityKeyType.Enterprise && Licensing.ProductLicense.SiteLicenses != 1)
				Response.Redirect("frmCustomerWelcome.aspx");

			if(!this.IsPostBack)
			{
				RadHelper.Setup(TabStrip, MP1, this);
				
				//Fill in lists
				SetLists();

				//Set edit fields
				if(IsEditMode)
				{
					if(EditReport == null)
						Response.Redirect("frmEmailReports.aspx");
					SetFields();
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Fills the selection lists
		/// </summary>
		private void SetLists()
		{
			// Frequency values are day counts stored as ints: monthly is 30, weekly 7, daily 1.
			lstFrequency.Items.Add(new ListItem(GlobalString("@Monthly"), "30"));
			lstFrequency.Items.Add(new ListItem(GlobalString("@Weekly"), "7"));
			lstFrequency.Items.Add(new ListItem(GlobalString("@Daily"), "1"));

			// Each value is the integer of ConfigScheduledReport.EmailFormats, cast back in
			// SetScheduledReportFields.
			lstEmailFormat.Items.Add(new ListItem(GlobalString("@EmailFormatHtmlPlusText"), "0"));
			lstEmailFormat.Items.Add(new ListItem(GlobalString("@EmailFormatTextOnly"), "1"));

			//Standard reports
			Array.Sort(Global.ReportConfig.StandardReportIDs);
			foreach(var id in Global.ReportConfig.StandardReportIDs)
			{
				var rep = Global.ReportConfig.GetStandardReport(id);
				// List values take the form "type,id"; SetFields rebuilds the same form and
				// SetScheduledReportFields splits it.
				lstReports.Items.Add(new ListItem(GlobalString(rep.TitleResourceName), "standard," + rep.ReportID));
			}

			//custom reports
			ConfigUser one = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, Authentication.ActiveAccount.Username, Authentication.IsImpersonating);
			foreach(CustomReport cr in one.CustomReports)
				lstReports.Items.Add(new ListItem(cr.name, "custom," + cr.guid));

		}

		/// <summary>
		/// Sets the values of the fields
		/// </summary>
		private void SetFields()
		{
			// EditReport is null when the guid matched no report; Page_Load redirects before
			// calling this in that case.
			SetListValue(lstReports, EditReport.ReportType + "," + EditReport.ReportID);
			SetListValue(lstFrequency, EditReport.Frequency.ToString());
			txtTo.Text = EditReport.ToAddress;
			txtCC.Text = EditReport.CCAddress;
			txtSubject.Text = EditReport.SubjectOverride;
			txtMessage.Text = EditReport.Message;
			chkCharts.Checked = EditReport.ShowCharts;
			SetListValue(lstEmailFormat, ((int)EditReport.EmailFormat).ToString());
			
		}



		/// <summary>
		/// Performs the save when the Save button is clicked.
		/// </summary>
		private void SaveButton_Click(object sender, EventArgs e)
		{
			string error = "";

			//Check for valid input
			if(!ValidateInput(out error))
			{
				ResultFailure = error;
				return;
			}

			if(!Save(out error))
			{
				ResultFailure = error;
			}
			else
			{
				Response.Redirect("frmEmailReports.aspx");
			}

		}


		/// <summary>
		///  Redirects to email reports page when the Cancel button is clicked.
		/// </summary>
		private void CancelButton_Click(object sender, EventArgs e)
		{
			Response.Redirect("frmEmailReports.aspx");
		}



		/// <summary>
		/// Saves the current data into configuration data.
		/// </summary>
		private bool Save(out string errorText)
		{
			try
			{
				ConfigScheduledReport sr = null;
				if(IsAddMode)
				{
					sr = new ConfigScheduledReport();
					// Setting the last-sent time to now delays the first e-mail by one full
					// period; a weekly report created now is first sent about 7 days later.
					sr.DateLastSentUTC = DateTime.Now.ToUniversalTime(); //Default the last sent to now, so the first one will go out in {frequency} days instead of ASAP
					sr.GUID = Guid.NewGuid().ToString("N");
					// The report is added to the user before its fields are set; if a setter
					// throws, the partly filled report stays in the in-memory list even though
					// Save is skipped.
					CurrentUser.ScheduledReports.Add(sr);
				}
				else
				{
					sr = EditReport;
				}
				
				SetScheduledReportFields(sr);
				CurrentUser.Save();
			}
			catch(Exception ex)
			{
				errorText = ex.Message;
				return false;
			}

			errorText = "";
			return true;
		}

		private void SetScheduledReportFields(ConfigScheduledReport report)
		{
			// Splitting into at most 2 parts keeps any further commas inside the report id.
			report.ReportType = lstReports.SelectedValue.Split(new char[]{','}, 2)[0].ToLower(System.Globalization.CultureInfo.InvariantCulture);
			report.ReportID = lstReports.SelectedValue.Split(new char[]{','}, 2)[1];
			report.Frequency = int.Parse(lstFrequency.SelectedValue);
			report.EmailFormat = (ConfigScheduledReport.EmailFormats)int.Parse(lstEmailFormat.SelectedValue);
			report.ToAddress = txtTo.Text;
			report.CCAddress = txtCC.Text;
			report.SubjectOverride = txtSubject.Text;
			report.Message = txtMessage.Text;
			report.ShowCharts = chkCharts.Checked;
		}



		/// <summary>
		/// Performs all data validation and returns the cooresponding error message.
		/// </summary>
		/// <returns>Returns true of the data is valid,
		/// otherwise returns false and sets the error text.</returns>
		private bool ValidateInput(out string errorText)
		{
			if(lstReports.SelectedValue == null || lstReports.SelectedValue == "")
			{
				errorText = PageString("Error_InvalidReportSelected");
				return false;
			}
			// This checks only for a non-empty value that contains "@"; addresses are not
			// otherwise validated.
			if(txtTo.Text == "" || txtTo.Text.IndexOf("@") == -1)
			{
				errorText = GlobalString("@Error_InvalidEmail");
				return false;
			}

			errorText = "";
			return true;
		}
		#endregion
	
	}
}
