namespace SSWeb.Admin.Defaults
{
    public partial class frmServerDefaults
    {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected Telerik.WebControls.RadTabStrip TabStrip;
        protected Telerik.WebControls.Tab Tab1;
        protected Telerik.WebControls.Tab Tab2;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView pvImporting;
        protected SSWeb.UserControls.ImportingServerFields ImportingServerFields1;
        protected Telerik.WebControls.PageView pvProcessing;
        protected SSWeb.UserControls.ProcServerFields ProcServerFields1;
    }
}
