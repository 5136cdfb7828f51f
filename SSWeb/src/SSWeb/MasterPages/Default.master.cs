/*
 * Master page supplying the form and the content placeholder that content pages fill. Its load
 * handler does nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SSWeb.MasterPages
{
    public class Default : System.Web.UI.MasterPage
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.ContentPlaceHolder PH;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
