/*
 * Builds the login master page's footer links during page load. It registers the common CSS
 * bundles and sets the login box's style class. It then writes a product link showing the friendly
 * name and version, followed by optional keyword and company links taken from the Global content
 * settings.
 */
using System;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.Common;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.Web.HttpHandlers;
using SSWeb;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Skinning;
using SSWeb.UserControls;
using SmarterStats.Config;

namespace EvbeDex.MasterPages.V5
{
	public class Login : CustomMasterPage
	{
		protected HtmlHead Head1;
		protected FavIconControl FavIcon1;
		protected HtmlForm form1;
		protected HtmlTable tblLoginBox;
		protected GlobalizedLabel Glbl6;
		protected ContentPlaceHolder MPH;
		protected Literal lblCopyright, DynamicLinks;
		protected CommonScripts Scripts1;
		protected ContentPlaceHolder Scripts;


		override protected void OnInit(EventArgs e)
		{
			// The handler is attached before base.OnInit so that it fires on this page's Load
			// event.
			this.Load += new System.EventHandler(this.LoginPageNewLook_Load);
			base.OnInit(e);
		}
		private void LoginPageNewLook_Load(object sender, EventArgs e)
		{
			CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");

			tblLoginBox.Attributes["Class"] = "StatsLogInBox";

			DynamicLinks.Text = string.Format("<a href='{0}' target='_blank'>{1}</a>", Global.Content_ProductUrl, CustomStatsPage.ShortApplicationFriendlyName + " " + (Assembly.GetExecutingAssembly().GetName(false).Version.ToString(2)));

			// This is appended after the product link, and adds nothing when neither optional link
			// is configured.
			DynamicLinks.Text += FillDynamicText();
		}

		private string FillDynamicText()
		{
			StringBuilder finalDynText = new StringBuilder();


			// A link is added only when both its URL and text are set. In the URL, #lang# becomes
			// the current culture name (for example "en-US") and #version# becomes the three-part
			// product version.
			if (!string.IsNullOrEmpty(Global.Content_KeywordUrl) && !string.IsNullOrEmpty(Global.Content_KeywordText))
			{
				finalDynText.AppendFormat("&nbsp;|&nbsp;<a href='{0}' target='_blank'>{1}</a>", Global.Content_KeywordUrl.Replace("#lang#", System.Threading.Thread.CurrentThread.CurrentCulture.ToString()).Replace("#version#", ProductNameAndVersion.ProductVersion.ToString(3)), Global.Content_KeywordText);
			}
			if (!string.IsNullOrEmpty(Global.Content_CompanyText) && !string.IsNullOrEmpty(Global.Content_CompanyUrl))
			{
				finalDynText.AppendFormat("&nbsp;|&nbsp;&copy; {2} <a href='{0}' target='_blank'>{1}</a>", Global.Content_CompanyUrl.Replace("#lang#", System.Threading.Thread.CurrentThread.CurrentCulture.ToString()).Replace("#version#", ProductNameAndVersion.ProductVersion.ToString(3)), Global.Content_CompanyText, Math.Max(2008, System.DateTime.Now.Year));
			}

			return finalDynText.ToString();
		}
	}
}
