/*
 * On every load, fills a delete confirmation control with localized text: a heading, a generic
 * delete prompt, and the confirmations for delete-all and purge-all.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvbeDex.Common;
using EvbeDex.Web.Controls;
using SmarterStats.Config;
using EvbeDex.Web;


namespace SSWeb.UserControls
{
    public class DeleteConfirmation : System.Web.UI.UserControl
    {
        #region Designer Elements
        protected System.Web.UI.WebControls.Literal HeaderText;
        protected System.Web.UI.WebControls.Literal ConfirmDeleteText;
        protected System.Web.UI.WebControls.Literal ConfirmDeleteAll;
        protected System.Web.UI.WebControls.Literal ConfirmPurgeAll;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Button;
        protected EvbeDex.Web.Controls.ButtonBarIcon CancelButton;
        protected EvbeDex.Web.Controls.ButtonBarIcon SaveButton;
        #endregion
        
        protected void Page_Load(object sender, System.EventArgs e)
        {
            HeaderText.Text = ResourceManager.GetGlobalResourceString("@Message");
            // The count in the prompt is passed in as markup: a span with id DeleteConfirmCount
            // that starts at 0. The server never sets that number itself.
            ConfirmDeleteText.Text = String.Format(ResourceManager.GetGlobalResourceString("@GenericDelete"), "<span id=\"DeleteConfirmCount\">0</span>");
            ConfirmDeleteAll.Text = ResourceManager.GetGlobalResourceString("@DeleteConfirm");
            ConfirmPurgeAll.Text = ResourceManager.GetGlobalResourceString("@PurgeConfirm");
        }
    }
}
