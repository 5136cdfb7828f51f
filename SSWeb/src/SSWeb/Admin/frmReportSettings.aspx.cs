/*
 * Admin page for the global report, DNS resolution and email-report settings held in
 * AppConfigFile.Settings. On first load it sets up the tab strip, builds the fixed dropdown
 * choices and then selects the stored values, so FillLists must run before SetFields. Save runs
 * CustomValidate and, only when that passes, copies every field into the settings object and
 * assigns it back to AppConfigFile.Settings. Failures while loading or saving show a generic
 * message rather than the exception text.
 */
using System;
using SmarterStats.Config;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;
using Telerik.WebControls;

namespace SSWeb.Admin
{
	public partial class frmReportSettings : CustomPage
	{
		protected ButtonBarIcon btnSave;
		protected RadMultiPage MP1;
		protected PageView pvOptions;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.HtmlControls.HtmlTable tblOptions;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblMaxDaysForStandardReports;
    protected System.Web.UI.WebControls.TextBox txtDefaultStandardReportDayRange;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblMaxDaysForCustomReports;
    protected System.Web.UI.WebControls.TextBox txtDefaultCustomReportDayRange;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblMaxItemsPerCustomReport;
    protected System.Web.UI.WebControls.TextBox txtCustomReportItemLimit;
		protected PageView pvDNSResolution;
		protected System.Web.UI.UpdatePanel UpdatePanel2;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblMaxIPsToResolve;
    protected System.Web.UI.WebControls.TextBox txtMaxDNSThreads;
    protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel6;
    protected System.Web.UI.WebControls.DropDownList lstMaxRowsDns;
		protected PageView pvEmail;
		protected System.Web.UI.UpdatePanel UpdatePanel3;
		protected System.Web.UI.HtmlControls.HtmlTable tblAdministraativeEmails;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblProcessingInterval;
    protected System.Web.UI.WebControls.DropDownList lstSendInterval;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblHours;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblSleepBetweenReports;
    protected System.Web.UI.WebControls.DropDownList lstSleepTime;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblMilliseconds;
    protected EvbeDex.Web.Controls.GlobalizedCheckbox chkSendErrorsEnabled;
    protected RadTabStrip TabStrip;
		protected Tab Tab1;
    protected Tab Tab2;
    protected Tab Tab3;

		protected override void OnInit(EventArgs e)
		{
			this.btnSave.Click += new EventHandler(btnSave_Click);
			this.Load += new EventHandler(Page_Load);			
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				RadHelper.Setup(TabStrip, MP1, Page);
				FillLists();
				SetFields();
			}
		}
		
		private void btnSave_Click(object sender, EventArgs e)
		{
			Save();
		}

		private void FillLists()
		{
			// The max-rows choices are "-1" for all rows, then 50, then 100 to 10000 in steps of
			// 100, giving 102 items.
			lstMaxRowsDns.Items.Add(new System.Web.UI.WebControls.ListItem(GlobalString("@AllRows"), "-1"));
			lstMaxRowsDns.Items.Add(new System.Web.UI.WebControls.ListItem("50", "50"));
			for (int i = 100; i <= 10000; i += 100)
			{
				lstMaxRowsDns.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString(), i.ToString()));
			}

			// The send interval is offered as 1 to 12 (labelled in hours) and the sleep time as 1
			// to 50 (labelled in milliseconds).
			for (int i = 1; i <= 12; i++)
			{
				lstSendInterval.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString(), i.ToString()));
			}

			for (int j = 1; j <= 50; j++)
			{
				lstSleepTime.Items.Add(new System.Web.UI.WebControls.ListItem(j.ToString(), j.ToString()));
			}
		}

		private void SetFields()
		{
			try
			{
				ConfigSettings xmlSettings = AppConfigFile.Settings;

				// Any exception while reading settings is caught below and replaced by the
				// load-failure message. Fields set before the failure keep their new values.
				SelectValue(lstSendInterval, xmlSettings.EmailReportsSendInterval.ToString());
				SelectValue(lstSleepTime, xmlSettings.EmailReportsSleepTime.ToString());
        chkSendErrorsEnabled.Checked = xmlSettings.EmailReportsSendErrorEmails;

        txtDefaultCustomReportDayRange.Text = xmlSettings.DefaultCustomReportDayRange.ToString();
        txtCustomReportItemLimit.Text = xmlSettings.DefaultCustomReportItemLimit.ToString();
        txtDefaultStandardReportDayRange.Text = xmlSettings.DefaultStandardReportDayRange.ToString();

        txtMaxDNSThreads.Text = xmlSettings.MaxThreadsToResolveAtOnce.ToString();
        SelectValue(lstMaxRowsDns, xmlSettings.DefaultNumberOfIPToResolve.ToString());
			}
			catch
			{
				ErrorText = GlobalString("@Error_FailedToLoadSettings");
			}
		}

		/// <summary>
		/// Selects the item whose value equals the given string and clears every other selection.
		/// If no item matches, the value is appended as a new selected item. This way a stored
		/// value outside the built ranges, such as 75 for max rows, is still shown and saved back
		/// unchanged.
		/// </summary>
		private void SelectValue(System.Web.UI.WebControls.DropDownList lst, string value)
		{
			bool valueInList = false;
			foreach (System.Web.UI.WebControls.ListItem li in lst.Items)
			{
				if (li.Value == value)
				{
					li.Selected = valueInList = true;
				}
				else
				{
					li.Selected = false;
				}
			}

			if (!valueInList)
			{
        var li = new System.Web.UI.WebControls.ListItem(value, value);
				li.Selected = true;
				lst.Items.Add(li);
			}
		}

		private void Save()
		{
			try
			{
				if (CustomValidate())
				{
          ConfigSettings xmlSettings = AppConfigFile.Settings;
          // CustomValidate checked these texts after Trim. Int32.Parse with its default style also
          // accepts leading and trailing white space, so the untrimmed strings parse here too.
          xmlSettings.DefaultCustomReportItemLimit = Int32.Parse(txtCustomReportItemLimit.Text);
          xmlSettings.DefaultStandardReportDayRange = Int32.Parse(txtDefaultStandardReportDayRange.Text);
          xmlSettings.DefaultCustomReportDayRange = Int32.Parse(txtDefaultCustomReportDayRange.Text);
          xmlSettings.MaxThreadsToResolveAtOnce = Int32.Parse(txtMaxDNSThreads.Text);

          // Dropdown values come from FillLists or from SelectValue appending a stored integer, so
          // they are numeric strings and are not validated.
          xmlSettings.DefaultNumberOfIPToResolve = Convert.ToInt32(lstMaxRowsDns.SelectedItem.Value);
          xmlSettings.EmailReportsSendInterval = Convert.ToInt32(lstSendInterval.SelectedItem.Value);
          xmlSettings.EmailReportsSleepTime = Convert.ToInt32(lstSleepTime.SelectedItem.Value);
					xmlSettings.EmailReportsSendErrorEmails = chkSendErrorsEnabled.Checked;

					// Save the xml settings file
					AppConfigFile.Settings = xmlSettings;

					ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
				}
			}
			catch
			{
				// Any parse or write failure lands here with a generic message, and ResultSuccess
				// is not set.
				ErrorText = PageString("Error_FailedToSaveSettings");
			}
		}

		/// <summary>
		/// Checks the four text boxes in order and stops at the first failure, setting ErrorText.
		/// Each box must parse as Int32, then all must be at least 1, then the DNS thread box (read
		/// as maxIpsToResolve) must be at most 2000. For example, "0" passes the parse check but
		/// fails the minimum, and "2500" in the thread box fails only the last check.
		/// </summary>
		private bool CustomValidate()
		{
			string maxReportItems = txtCustomReportItemLimit.Text.Trim();
			string defaultDaysForStandardReports = txtDefaultStandardReportDayRange.Text.Trim();
			string defaultDaysForCustomReports = txtDefaultCustomReportDayRange.Text.Trim();
			string maxIpsToResolve = txtMaxDNSThreads.Text.Trim();

			if (!IsNumeric(maxReportItems))
			{
				ErrorText = PageString("Error_MaxReportItemsPerCustomNonInt");
				return false;
			}

			if (!IsNumeric(defaultDaysForStandardReports))
			{
				ErrorText = PageString("Error_DaysForStandardReportsNonInt");
				return false;
			}

			if (!IsNumeric(defaultDaysForCustomReports))
			{
				ErrorText = PageString("Error_DaysForCustomReportsNonInt");
				return false;
			}

			if (!IsNumeric(maxIpsToResolve))
			{
				ErrorText = PageString("Error_MaxIPsToResolveNonInt");
				return false;
			}

			if (Convert.ToInt32(maxReportItems) < 1 || Convert.ToInt32(defaultDaysForStandardReports) < 1 || Convert.ToInt32(defaultDaysForCustomReports) < 1 || Convert.ToInt32(maxIpsToResolve) < 1)
			{
				ErrorText = PageString("Error_IntValueLessThan1");
				return false;
			}

			if (Convert.ToInt32(maxIpsToResolve) > 2000)
			{
				ErrorText = PageString("Error_TooManyDNSThreads");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Relies on Int32.Parse throwing. Empty text, decimals such as "1.5" and values beyond
		/// Int32 range such as "3000000000" all return false.
		/// </summary>
		private bool IsNumeric(string s)
		{
			try
			{
				Int32.Parse(s);
				return true;
			}
			catch
			{
				return false;
			}
		}

	}
}
