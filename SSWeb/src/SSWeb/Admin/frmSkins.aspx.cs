/*
 * Admin page for choosing the default skin and whether sites may override it. The first load fills
 * the drop-down with the available skins, selects the configured one and shows the override flag.
 * Saving writes both values back to the settings, stores the chosen skin in a cookie, clears the
 * session's Theme entry and runs a client-side refresh.
 */
namespace SSWeb.Admin
{
	using System;
	using System.Web;
	using EvbeDex.Web.Controls;
	using SmarterStats.Config;
	using SSWeb.HelperClasses;

	public partial class frmSkins : CustomPage
	{
		protected override void OnInit(EventArgs e)
		{
			btnSave.Click += SaveTextImageButton_Click;
			Load += frmSkins_Load;
			base.OnInit(e);
		}

		private void frmSkins_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
                // When the query flag updateSection is true, the page calls the parent window's
                // UpdateSection('AdminSettings') function.
                bool? update = Request.QueryBool("updateSection");
				if (update != null && update.HasValue && update.Value)
					System.Web.UI.ScriptManager.RegisterClientScriptBlock(Page, GetType(), "UpdateSectionSettings", "parent.UpdateSection('AdminSettings');", true);
				
				// Skins are listed only on the first request, so the save postback reads the
				// user's selection.
				LoadSkins();
			}
		}

		private void LoadSkins()
		{
			var skins = EvbeDex.Web.SkinXml.GetV5Skins();
			foreach (var s in skins)
			{
				lstSkins.Items.Add(new System.Web.UI.WebControls.ListItem(s, s));
			}

			// Selects the item whose text equals the configured skin; if none matches, the list
			// keeps its default selection.
			foreach (System.Web.UI.WebControls.ListItem itm in lstSkins.Items)
			{
				if (itm.Text == AppConfigFile.Settings.Skin)
				{
					SetListValue(lstSkins, itm.Text);
					break;
				}
			}
		   chkEnable.Checked = AppConfigFile.Settings.AllowSkinOverrideBySite;
		}

		protected void SaveTextImageButton_Click(object sender, EventArgs e)
		{
			var settings = AppConfigFile.Settings;
			settings.AllowSkinOverrideBySite = chkEnable.Checked;
			settings.Skin = lstSkins.SelectedItem.Value;
			// The cookie "SS4Skin" holds the selected skin's value and expires ten days from now.
			HttpCookie skinCookie = new HttpCookie("SS4Skin", lstSkins.SelectedItem.Value);
			skinCookie.Expires = DateTime.Now.AddDays(10);
			Response.Cookies.Add(skinCookie);
			Session["Theme"] = null;

			ResultSuccess = GlobalString(GLOBAL_SettingsSaved);
			AppConfigFile.Settings = settings;
			// refresh() runs on the client after the save so the page is drawn again with the new
			// skin.
			System.Web.UI.ScriptManager.RegisterStartupScript(Page, GetType(), "refreshSkin", "refresh();", true);
		}
	}
}
