namespace SSWeb.Client.Popups
{
	public partial class frmDeleteConfirm
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnDelete;
		protected global::System.Web.UI.WebControls.Label lblConfirm;
	}
}
