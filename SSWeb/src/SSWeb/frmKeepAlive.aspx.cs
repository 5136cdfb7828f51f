/*
 * When a user is signed in, asks the event helper for that user's reminder script and, if it
 * returns one, registers it to run when the page starts. Otherwise the page adds no script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using SmarterStats.Data.Events;

namespace SSWeb 
{
    public partial class frmKeepAlive : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Global.CurrentUser == null)
                return;

            CheckForAlerts();
        }

        private void CheckForAlerts()
        { 
            string script = EventInterfaceHelper.GetAutoRemindersScript(Global.CurrentUser.UserName);
            if (!string.IsNullOrEmpty(script))
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "DoAlertsPopup", script, true); 
        }
    }
}
