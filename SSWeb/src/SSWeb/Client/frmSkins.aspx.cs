/*
 * Lets an administrator set the site's skin and choose whether users may override it, or lets a
 * regular user pick their own skin where the site allows that. When loading, the administrator or
 * user path is chosen from the account's security level. When saving, it is chosen from
 * chkEnable's visibility, which LoadSkins turns off for non-administrators. After either save, the
 * chosen value goes into a cookie, the session's cached theme is cleared and the browser is told
 * to refresh.
 */
namespace SSWeb.Client
{
    #region using

    using System;
    using EvbeDex.Web;
    using EvbeDex.Web.Controls;
    using SmarterStats.Config;
    using SmarterStats.Data;
    using SSWeb.HelperClasses;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using EvbeDex.Common;

    #endregion

    /// <summary>
    /// Page to choose the skin of the site or user.
    /// </summary>
    public class frmSkins : CustomPage
    {
        private ConfigSite _site;
        private ConfigUser _user;

        protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
        protected EvbeDex.Web.Controls.GlobalizedLabel lblDefaultSkin;
        protected System.Web.UI.WebControls.DropDownList lstSkins;
        protected EvbeDex.Web.Controls.GlobalizedCheckbox chkEnable;

        #region events


        protected override void OnInit(EventArgs e)
        {
            btnSave.Click += new System.EventHandler(SaveTextImageButton_Click);
            this.Load += new EventHandler(frmSkins_Load);


            base.OnInit(e);
        }
        private void frmSkins_Load(object sender, System.EventArgs e)
        {

            // Non-administrators choose their own skin (the user branch in LoadSkins and the user
            // save path) only where the site lets users override its skin.
            if (Authentication.ActiveAccount.SecurityLevel != AuthenticationSecurityLevel.administrator && !Site.GetSiteSettings().AllowSkinOverrideByUser)
            {
                Response.Redirect("frmCustomerWelcome.aspx");
            }
            
            if (!IsPostBack)
            {
                // When the page is opened with updateSection set, the parent frame is asked to
                // refresh its UserSettings section.
                if (Request.QueryBool("updateSection") == true)
                    ScriptManager.RegisterClientScriptBlock(Page, GetType(), "UpdateSectionSettings", "parent.UpdateSection('UserSettings');", true);

                LoadSkins();
            }
        }

        private void LoadSkins()
        {
            string[] v5Skins = SkinXml.GetV5Skins();
            // The first entry carries the fixed value Use Server Default and localized display
            // text. Every skin entry after it uses the skin name as both text and value.
            lstSkins.Items.Add(new ListItem(this.PageString("UseServerDefault"), "Use Server Default"));
            foreach (string skin in v5Skins)
            {
                lstSkins.Items.Add(new ListItem(skin, skin));
            }

            string currentSkin = "";
            if (Authentication.ActiveAccount.SecurityLevel == AuthenticationSecurityLevel.administrator)
            {
                ConfigSiteSettings config = Site.GetSiteSettings();
                currentSkin = config.Skin;
                chkEnable.Checked = config.AllowSkinOverrideByUser;
            }
            else
            {
                currentSkin = User.Skin;
                chkEnable.Visible = false;
            }

            // Items are matched by comparing their text with the stored skin. With no match, the
            // first item stays selected.
            foreach (System.Web.UI.WebControls.ListItem item in lstSkins.Items)
            {
                if(item.Text == currentSkin)
                {
                    CustomPage.SetListValue(lstSkins, item.Text);
                    break;
                }
            }
        }

        private ConfigSite Site
        {
            get
            {
                if (_site == null)
                {
                    // The site is looked up by ID, then fetched again by its name. The result is
                    // cached in _site for the rest of the request.
                    _site = ConfigSite.GetOneByName(ConfigSite.GetOne(Authentication.ActiveAccount.SiteID).Name);
                }
                return _site;
            }
        }

        private ConfigUser User
        {
            get
            {
                // Caching matters for saving: SaveSiteUserSkinSetting sets Skin and calls Save on
                // this same cached instance.
                if (_user == null)
                    _user = ConfigUser.GetOne(Authentication.ActiveAccount.SiteID, Authentication.ActiveAccount.Username);
                return _user;
            }
        }

        protected void SaveTextImageButton_Click(object sender, System.EventArgs e)
        {
            // chkEnable was hidden for non-administrators when LoadSkins ran, so its visibility
            // here picks the site-wide save or the per-user save.
            if (chkEnable.Visible)
            {
                SaveSiteAdminSkinSetting();
            }
            else
            {
                SaveSiteUserSkinSetting();
            }

            // The cookie keeps the chosen value, possibly the Use Server Default marker, for ten
            // days.
            HttpCookie cookie = new HttpCookie("SS4Skin", lstSkins.SelectedItem.Value);
            cookie.Expires = DateTime.Now.AddDays(10);
            //Put in cookies
            Response.Cookies.Add(cookie);
            //Clear the session
            Session["Theme"] = null;
            this.ResultSuccess = this.GlobalString(GLOBAL_SettingsSaved);

            // With the session theme cleared, the client refresh reloads the page so the new skin
            // can take effect.
            ScriptManager.RegisterStartupScript(Page, GetType(), "bs2do", "refresh();", true);
        }

        private void SaveSiteAdminSkinSetting()
        {
            ConfigSiteSettings config = Site.GetSiteSettings();
            config.Skin = lstSkins.SelectedItem.Value;
            config.AllowSkinOverrideByUser = chkEnable.Checked;
            config.Save();
        }

        private void SaveSiteUserSkinSetting()
        {
            User.Skin = lstSkins.SelectedItem.Value;
            User.Save();
        }

        #endregion
    }
}
