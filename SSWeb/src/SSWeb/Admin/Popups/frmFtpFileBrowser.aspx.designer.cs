namespace SSWeb.Admin.Popups
{
	public partial class frmFtpFileBrowser
	{
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnOK;
		protected global::Telerik.WebControls.RadTreeView tvFtpFileBrowser;
	}
}
