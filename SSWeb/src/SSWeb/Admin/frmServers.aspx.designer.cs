namespace SSWeb.Admin
{
	public partial class frmServers
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnAdd;
		protected global::EvbeDex.Web.Controls.ButtonBarEditIcon btnEdit;
		protected global::EvbeDex.Web.Controls.ButtonBarDeleteIcon btnDelete;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblSearch;
		protected global::System.Web.UI.WebControls.TextBox txtSearchString;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnGo;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnClear;
		protected global::EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::EvbeDex.HyperControls.HyperGrid HyperGrid1;
		protected global::System.Web.UI.UpdatePanel UpdatePanel2;
		protected global::EvbeDex.HyperControls.HyperPager HyperPager1;
		protected global::System.Web.UI.UpdatePanel UpdatePanel3;
		protected global::System.Web.UI.WebControls.Label CounterLabel;
	}
}
