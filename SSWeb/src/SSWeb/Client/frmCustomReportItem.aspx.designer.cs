namespace SSWeb.Client
{
    public partial class frmCustomReportItem
    {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected System.Web.UI.UpdatePanel UP1;
        protected EvbeDex.Web.Controls.GlobalizedLabel ReportItemLabel;
        protected System.Web.UI.WebControls.DropDownList lstReports;
        protected EvbeDex.Web.Controls.GlobalizedLabel NameLabel;
        protected System.Web.UI.WebControls.TextBox txtName;
        protected System.Web.UI.HtmlControls.HtmlTableRow trDateRange;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel6;
        protected System.Web.UI.WebControls.Label lblDateRange;
        protected System.Web.UI.WebControls.DropDownList lstDateRange;
        protected System.Web.UI.HtmlControls.HtmlTableRow trRows;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel7;
        protected System.Web.UI.WebControls.Label lblRows;
        protected System.Web.UI.WebControls.DropDownList lstRows;
        protected System.Web.UI.HtmlControls.HtmlTableRow trSortBy;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel8;
        protected System.Web.UI.WebControls.Label lblSortBy;
        protected System.Web.UI.WebControls.DropDownList lstSortBy;
        protected System.Web.UI.HtmlControls.HtmlTableRow trChart;
        protected EvbeDex.Web.Controls.AutoLabel ChartLabel;
        protected System.Web.UI.WebControls.Label lblChart;
        protected System.Web.UI.WebControls.DropDownList lstChart;
        protected System.Web.UI.HtmlControls.HtmlTableRow trValue1;
        protected EvbeDex.Web.Controls.AutoLabel Value1Label;
        protected System.Web.UI.WebControls.Label lblValue1;
        protected System.Web.UI.WebControls.DropDownList lstValue1;
        protected System.Web.UI.HtmlControls.HtmlTableRow trValue2;
        protected EvbeDex.Web.Controls.AutoLabel Value2Label;
        protected System.Web.UI.WebControls.Label lblValue2;
        protected System.Web.UI.WebControls.DropDownList lstValue2;
        protected System.Web.UI.HtmlControls.HtmlTableRow trSpiderFilter;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel5;
        protected System.Web.UI.WebControls.Label lblSpiderFilter;
        protected System.Web.UI.WebControls.DropDownList lstSpiderFilter;
        protected System.Web.UI.HtmlControls.HtmlTableRow trFilterSet;
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected System.Web.UI.WebControls.Label lblFilterSet;
        protected System.Web.UI.WebControls.DropDownList lstFilterSet;
    }
}
