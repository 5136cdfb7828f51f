namespace SSWeb.Admin
{
	public partial class frmVersionInfo
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnRefresh;
		protected global::EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::EvbeDex.HyperControls.HyperGrid HyperGrid1;
	}
}
