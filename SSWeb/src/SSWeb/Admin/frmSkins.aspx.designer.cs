namespace SSWeb.Admin
{
	public partial class frmSkins
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected global::System.Web.UI.UpdatePanel pnlUpdate;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblDefaultSkin;
		protected global::System.Web.UI.WebControls.DropDownList lstSkins;
		protected global::EvbeDex.Web.Controls.GlobalizedCheckbox chkEnable;
	}
}
