namespace SSWeb.Client
{
	public partial class frmUser
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnShowPassword;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected global::Telerik.WebControls.RadTabStrip TabStrip;
		protected global::Telerik.WebControls.Tab Tab1;
		protected global::Telerik.WebControls.Tab Tab2;
		protected global::Telerik.WebControls.RadMultiPage MP1;
		protected global::Telerik.WebControls.PageView pvUserInformation;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel3;
		protected global::EvbeDex.Web.ValidatedControls.VTextBox txtUserName;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow trPassword;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel7;
		protected global::System.Web.UI.WebControls.Label lblPassword;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow trCurrentPassword;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel gl1;
		protected global::System.Web.UI.WebControls.TextBox txtCurrentPassword;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow trNewPassword;
		protected global::System.Web.UI.WebControls.Label lblNewPassword;
		protected global::System.Web.UI.WebControls.TextBox txtNewPassword;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow trNewPasswordConfirmed;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
		protected global::System.Web.UI.WebControls.TextBox txtNewPasswordConfirmed;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow trDomainAdmin;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkDomainAdmin;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow SkinRow;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblDefaultSkin;
		protected global::System.Web.UI.WebControls.DropDownList lstSkins;
		protected global::Telerik.WebControls.PageView pvReportOptions;
		protected global::System.Web.UI.UpdatePanel UpdatePanel2;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel4;
		protected global::System.Web.UI.WebControls.DropDownList lstDefaultDateRange;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
		protected global::System.Web.UI.WebControls.DropDownList lstDefaultRows;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblChartType;
		protected global::System.Web.UI.WebControls.DropDownList lstChartType;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkShowCharts;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow ChartPerspective3dRow;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblChartPerspective3d;
		protected global::System.Web.UI.WebControls.DropDownList lstChartPerspective3d;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow EnableAnimationRow;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkEnableAnimation;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkResolveIps;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkAutoGenerate;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow RandomizeChartColorsRow;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkRandomizeChartColors;
	}
}
