namespace SSWeb.Client.Popups
{
	public partial class frmExportReport
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnExport;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected global::System.Web.UI.WebControls.DropDownList lstExport;
	}
}
