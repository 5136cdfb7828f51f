/*
 * Ends the session, expires the loginsettings cookie by giving it a past date so the browser
 * discards it, and sends the user to login.aspx.
 */
namespace SSWeb
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public partial class Logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Session.Abandon();

            Response.Cookies["loginsettings"].Expires = new DateTime(1985, 1, 1);

            Response.Redirect("login.aspx");
        }

       
    }
}
