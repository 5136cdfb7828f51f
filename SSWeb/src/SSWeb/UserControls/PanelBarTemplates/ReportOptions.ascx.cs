/*
 * User control with no server-side behavior of its own: it attaches an empty Load handler and
 * inherits the current-user and resource-string helpers of WebUserControlBase.
 */
namespace SSWeb.UserControls.PanelBarTemplates{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using EvbeDex.Web;
	
	using SSWeb.HelperClasses;
		
		public class ReportOptions : WebUserControlBase {

			protected override void OnInit(EventArgs e) {
				this.Load += new System.EventHandler(this.Page_Load);
				base.OnInit(e);
			}
			
			/// <summary>
			/// Page Initialization
			/// </summary>
			protected void Page_Load(object sender, EventArgs e) {
			}

		}
}
