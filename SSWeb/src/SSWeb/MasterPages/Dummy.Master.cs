/*
 * Master page with no behavior: it only declares content placeholder IDs, namely those InnerSplit
 * declares plus BrPH2, TPH and FPH, and its Load handler is empty.
 */
namespace SSWeb.MasterPages {
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    
	
    public class Dummy : System.Web.UI.MasterPage {
        protected HtmlForm form1;
        protected ContentPlaceHolder Scripts;
        protected ContentPlaceHolder BPH;
        protected ContentPlaceHolder BrPH;
        protected ContentPlaceHolder BrPH2;
        protected ContentPlaceHolder SPH;
        protected ContentPlaceHolder ShPH;
        protected ContentPlaceHolder TPH;
        protected ContentPlaceHolder NavPH;
        protected ContentPlaceHolder CntPH;
        protected ContentPlaceHolder FPH;
        protected ContentPlaceHolder MPH;
        protected ContentPlaceHolder M2PH;

        protected void Page_Load(object sender, EventArgs e) {
        }
    }
}
