/*
 * Root page that sends unauthenticated users to Login.aspx and otherwise picks a master page that
 * matches the current theme.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SSWeb.HelperClasses;

namespace SSWeb
{
    public class Default : CustomPage
    {
        protected override void OnInit(EventArgs e)
        {
            this.Load += new System.EventHandler(this.Page_Load);
            base.OnInit(e);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
          
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

           if (!HelperClasses.Authentication.AuthenticatedUser.Authenticated)
           {
                Response.Redirect("Login.aspx");
                return;
           }

           // The path becomes <VirtualAppPath>/MasterPages/<Theme>/Root.Master. It must be set in
           // PreInit, before the master page is applied.
           MasterPageFile = EvbeDex.Web.WebPath.VirtualAppPath + "/MasterPages/" + Theme + "/Root.Master";

        }
    }
}
