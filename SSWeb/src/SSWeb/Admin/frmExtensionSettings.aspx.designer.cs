namespace SSWeb.Admin
{
	public partial class frmExtensionSettings
	{
		protected global::EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::System.Web.UI.HtmlControls.HtmlTable tblAdministraativeEmails;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblDownloads;
		protected global::System.Web.UI.WebControls.TextBox txtDownloads;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblDocuments;
		protected global::System.Web.UI.WebControls.TextBox txtDocuments;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblDynamicPages;
		protected global::System.Web.UI.WebControls.TextBox txtDynamicPages;
		protected global::EvbeDex.Web.Controls.GlobalizedLabel lblImages;
		protected global::System.Web.UI.WebControls.TextBox txtImages;
	}
}
