/*
 * Runs a first-run setup wizard that collects a user's display preferences and stores them on
 * CurrentUser. These preferences are chart body type, animation, default date range, default row
 * count and whether charts are shown. On the first load it fills the lists and preselects the
 * saved values. It then opens the step saved in CurrentUser.WizardStep, or redirects to
 * default.aspx if that step is already at or past lastStep. The current step is kept in ViewState
 * so Next and Back postbacks move between the two MultiView views, while IsLastStep sets which
 * buttons show. Save writes every choice, marks the wizard finished by storing lastStep, persists
 * the user and redirects.
 */
#region Using Directives
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Drawing;
using SmarterStats.Config;
using EvbeDex.Web.Controls;
using EvbeDex.Web.HelperClasses;
using EvbeDex.Web;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.ChartRendering;
#endregion

namespace SSWeb.Client
{
    #region Base Class Declarations
    using PageBaseClass = CustomPage;
    #endregion

	public class frmWelcome : PageBaseClass
	{
		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are attached before base.OnInit so they are registered before the page reaches
		/// its load and postback event phases.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
            this.Load += new System.EventHandler(this.Page_Load);
            btnBack.Click += new EventHandler(btnBack_Click);
            btnNext.Click += new EventHandler(btnNext_Click);
            btnSave.Click += new EventHandler(btnSave_Click);
            ddlChartBodyType.SelectedIndexChanged += new EventHandler(ddlChartBodyType_SelectedIndexChanged);
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			base.OnInit(e);
		}
		#endregion
        #region ASP Control Declarations

        protected System.Web.UI.HtmlControls.HtmlGenericControl divNormalPage;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnNext;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnBack;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected System.Web.UI.WebControls.Literal LeftTextAreaPreface;
        protected System.Web.UI.WebControls.Literal lblLeftTextArea;
        protected System.Web.UI.WebControls.MultiView mvWizard;
        protected System.Web.UI.WebControls.View ViewChartBodyType;
        protected System.Web.UI.UpdatePanel AjaxUpdatePnl;
        protected EvbeDex.Web.Controls.GlobalizedLabel G9;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
        protected System.Web.UI.WebControls.DropDownList lstDefaultDateRange;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
        protected System.Web.UI.WebControls.DropDownList lstDefaultRows;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblChartBodyType;
        protected System.Web.UI.WebControls.DropDownList ddlChartBodyType;
        protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowCharts;
        protected EvbeDex.Web.Controls.GlobalizedCheckbox chkEnableAnimation;
        protected System.Web.UI.WebControls.View ViewDone;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel10;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel6;
        protected System.Web.UI.WebControls.Literal lblChart;

        #endregion


        #region Local Variables
        /// <summary>
        /// The wizard step, kept in ViewState so it survives postbacks; when no value is stored
        /// yet, the getter seeds it with 0, so a fresh page starts at step 0.
        /// </summary>
        private int page
        {
            get
            {
                if (ViewState["page"] == null)
                    ViewState["page"] = 0;

                return (int)ViewState["page"];
            }
            set
            {
                ViewState["page"] = value;
            }
        }

        /// <summary>
        /// Count of wizard steps, numbered 0 to lastStep - 1, so with 2 the final step is 1. Save
        /// stores this value as WizardStep, so any later visit fails the WizardStep &lt; lastStep
        /// check in Page_Load and is redirected.
        /// </summary>
        public int lastStep = 2;

        #endregion

        #region Page Events

        /// <summary>
        /// Runs on every request, postbacks included, so the script include is registered each
        /// time, not only on the first load.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Include visifire chart on the full load, so the example chart of a later step finds it
            ScriptManager.RegisterClientScriptInclude(Page, GetType(), "Visifire", WebPath.VirtualAppPath + "HelperClasses/ChartRendering/Visifire3.js");

            // On postbacks the list items and selections come back from view state, so filling
            // again here would duplicate items and discard the user's choices.
            if (!IsPostBack)
            {
                // FillLists must come before SetValues, because a value can only be selected once
                // its item exists in the list.
                FillLists();
                SetValues();

                //If the user is at the beginning of the wizard, then allow them to continue on.  
                //Only reason they wouldn't be would be if we were in the middle of log import and timed out
                if (CurrentUser.WizardStep < lastStep)
                {
                    // Seeds the ViewState step from the stored one so Next and Back count from it:
                    // a stored step of 1 opens the done view, and Back then goes to 0.
                    page = CurrentUser.WizardStep;
                    WizardStep(CurrentUser.WizardStep, false);
                }
                else
                    Response.Redirect(WebPath.VirtualAppPath + "default.aspx");
            }
        }

        /// <summary>
        /// Each saved value is matched by its ToString text, which is the same text FillLists used
        /// as item values, such as an enum name or a row count like "25".
        /// </summary>
        private void SetValues()
        {
            chkShowCharts.Checked = CurrentUser.ShowCharts;
            chkEnableAnimation.Checked = CurrentUser.EnableAnimation;
            SetListValue(lstDefaultDateRange, CurrentUser.DefaultDateRange.ToString());
            SetListValue(lstDefaultRows, CurrentUser.DefaultRowCount.ToString());
            SetListValue(ddlChartBodyType, CurrentUser.ChartBodyType.ToString());
        }

        /// <summary>
        /// Chart types use the values "1" and "2", and date ranges use enum names, so Save can turn
        /// the selections back with Convert.ToInt32 and Enum.Parse.
        /// </summary>
        private void FillLists()
        {
            ddlChartBodyType.Items.Add(new ListItem(PageString("ChartType_SilverLight"), "1"));
            ddlChartBodyType.Items.Add(new ListItem(PageString("ChartType_Standard"), "2"));

            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Today"), ReportRequestDateRangeOption.Today.ToString()));
            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Yesterday"), ReportRequestDateRangeOption.Yesterday.ToString()));
            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Last7Days"), ReportRequestDateRangeOption.Last7Days.ToString()));
            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_WeekToDate"), ReportRequestDateRangeOption.WeekToDate.ToString()));
            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_Last30Days"), ReportRequestDateRangeOption.Last30Days.ToString()));
            lstDefaultDateRange.Items.Add(new ListItem(GlobalString("@DateRange_MonthToDate"), ReportRequestDateRangeOption.MonthToDate.ToString()));

            // The setting is a comma-separated list whose entries become both item text and value,
            // with "0" shown as the localized All label: "10,25,0" yields 10, 25 and All, with
            // values 10, 25 and 0.
            string rowCounts = AppConfigFile.Settings.RowOptionsList;
            foreach (string i in rowCounts.Split(','))
            {
                ListItem li = new ListItem();
                if (i == "0")
                    li.Text = GlobalString("@All");
                else
                    li.Text = i;

                li.Value = i;

                lstDefaultRows.Items.Add(li);
            }
        }
        #endregion

        #region Events
        private void btnSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // The step is incremented before rendering, so Next from step 0 shows step 1.
            page++;
            WizardStep(page, true);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Back from step 1 decrements to 0 and shows the chart type view again.
            page--;
            WizardStep(page, false);
        }

        private void ddlChartBodyType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChartTypeChanged();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Value "1" is the Silverlight item from FillLists; the animation option is offered only
        /// for that chart type.
        /// </summary>
        private void ChartTypeChanged()
        {
            //If enable Silverlight was selected
            if (ddlChartBodyType.SelectedValue == "1")
            {
                chkEnableAnimation.Visible = true;
            }
            else
            {
                chkEnableAnimation.Visible = false;
            }
        }

        /// <summary>
        /// Setting WizardStep to lastStep marks the wizard complete, so later loads of this page
        /// redirect straight to default.aspx.
        /// </summary>
        private void Save()
        {
            CurrentUser.WizardStep = lastStep;
            CurrentUser.ChartBodyType = Convert.ToInt32(ddlChartBodyType.SelectedValue);
            CurrentUser.EnableAnimation = chkEnableAnimation.Checked;
            // The selected value is an enum name written by FillLists, so Enum.Parse maps it back
            // to the same option.
            CurrentUser.DefaultDateRange = (ReportRequestDateRangeOption)Enum.Parse(typeof(ReportRequestDateRangeOption), lstDefaultDateRange.SelectedValue);
            // A row count of 0 is stored as-is; it is the value behind the All item.
            CurrentUser.DefaultRowCount = Convert.ToInt32(lstDefaultRows.SelectedValue);
            CurrentUser.ShowCharts = chkShowCharts.Checked;
            CurrentUser.Save();

            Response.Redirect(WebPath.VirtualAppPath + "default.aspx");
        }

        /// <summary>
        /// A step other than 0 or 1 matches no case and leaves the active view unchanged, but the
        /// button visibility is still updated.
        /// </summary>
        private void WizardStep(int step, bool next)
        {
            switch (step)
            {
                case 0:
                    lblLeftTextArea.Text = PageString("ChartBodyType");
                    mvWizard.SetActiveView(ViewChartBodyType);
                    break;
                case 1:
                    lblLeftTextArea.Text = string.Empty;
                    //If the user selected Silverlight then show them the report
                    if (ddlChartBodyType.SelectedValue == "1")
                        ShowReport();
                    mvWizard.SetActiveView(ViewDone);
                    break;
            }
            IsLastStep(step);
        }

        /// <summary>
        /// On the final step (lastStep - 1, here 1) Back and Save show and Next hides; on step 0
        /// only Next shows; any other step shows Next and Back.
        /// </summary>
        private void IsLastStep(int step)
        {
            if (step == lastStep - 1)
            {
                btnNext.Visible = false;
                btnSave.Visible = btnBack.Visible = true;

            }
            else
            {
                btnNext.Visible = true;
                btnSave.Visible = false;
                if (step != 0)
                    btnBack.Visible = true;
                else
                    btnBack.Visible = false;
            }
        }

        private void ShowReport()
        {
            // Cleared first so that showing the step again replaces the chart markup instead of
            // appending a second copy.
            lblChart.Text = "";

            // Two fixed sample points, A and B, feed the example chart; they are not the user's
            // data.
            CChartData[] cd = new CChartData[2];
            cd[0] = new CChartData();
            cd[0].value1 = 75;
            cd[0].value1Str = "Visits";
            cd[0].name = "A";
            cd[0].value2 = 150;
            cd[0].value2Str = "Hits";

            cd[1] = new CChartData();
            cd[1].value1 = 60;
            cd[1].value1Str = "Visits";
            cd[1].name = "B";
            cd[1].value2 = 120;
            cd[1].value2Str = "Hits";

            //BarChart
            using (EvbeDex.Web.HelperClasses.ChartHelperSL ch = new EvbeDex.Web.HelperClasses.ChartHelperSL(this.Page, new Size(340, 270), EvbeDex.ChartSettings.ThemeManager.TwoDay, true))
            {
                // Only value1 is plotted by this call, so the bars are 75 for A and 60 for B.
                ch.AddBarSeries<CChartData>(cd, "Example Chart", p => p.value1);

                // The helper's string form goes into the literal, followed by a closing div tag,
                // while its Render output is registered as a startup script that runs once the
                // page loads.
                lblChart.Text += ch;
                ScriptManager.RegisterStartupScript(Page, GetType(), "aScript1", ch.Render(), true);
                lblChart.Text += "</div>";
            }
        }
        #endregion
	}
}
