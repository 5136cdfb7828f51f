/*
 * Lets the user pick a configured server from a dropdown. The dropdown is filled once on first
 * load and preselects the entry whose name matches the "server" query value. OK stores the chosen
 * server name in session and then runs the client-side btnOK_Click() script.
 */
using System;
using SmarterStats.Config;

namespace SSWeb.Admin.Popups
{
    public class frmServerChange : SSWeb.HelperClasses.CustomPage {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnOk;
		protected System.Web.UI.HtmlControls.HtmlTableRow trServer;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblServer;
		protected System.Web.UI.WebControls.DropDownList lstServer;

        protected override void OnInit(EventArgs e)
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            base.OnInit(e);
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // Stores the item's Text, which is the server name, rather than its Value, which holds
            // the server ID.
            Session["ServerName"] = lstServer.SelectedItem.Text;
            // Registered as a startup script so the client function btnOK_Click runs once the
            // response reaches the browser.
            System.Web.UI.ScriptManager.RegisterStartupScript(Page, GetType(), "OkWindow", "btnOK_Click();", true);
        }

        #region--[ Local Methods ]----------------------------------------------
        protected void Page_Load(Object sender, EventArgs e)
		{
            if (!IsPostBack)
            {
                // Filled only on the first request, so view state keeps the user's selection
                // across postbacks.
                FillList();
            }
        }
        #endregion

        #region --[ Helper Methods ]--------------------------------------------
        private void FillList()
		{
			ConfigServer[] configServers = ConfigServer.GetAll();

			lstServer.Items.Clear();
            foreach (ConfigServer server in configServers)
			{
				lstServer.Items.Add(new System.Web.UI.WebControls.ListItem(server.Name, server.ID.ToString()));
            }
            // The "server" query value must be present, because ToString() on a missing value
            // throws. It is matched against item text, which is the server name, not the ID.
            SelectValue(lstServer, Request.QueryString["server"].ToString());
		}

		/// <summary>
		/// Selects every item whose text equals value and clears the rest. If none match, a new
		/// item is appended with value as both text and value, and that item is selected. For
		/// example, "srv9" with no such server adds a selected "srv9" entry.
		/// </summary>
		private void SelectValue(System.Web.UI.WebControls.DropDownList lst, string value)
		{
            bool bFound = false;

            foreach (System.Web.UI.WebControls.ListItem item in lst.Items)
            {
				if(item.Text == value)
				{
					item.Selected = true;
                    bFound = true;
                }
				else
					item.Selected = false;
			}

            if (!bFound)
            {
                System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem(value, value);
                item.Selected = true;
                lst.Items.Add(item);
            }
		}
        #endregion
    }
}
