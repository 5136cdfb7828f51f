namespace SSWeb.Admin.Popups
{
    public partial class frmImpersonateUser
    {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnOK;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblUsername;
        protected EvbeDex.Web.Controls.HyperTextBox txtUsername;
    }
}
