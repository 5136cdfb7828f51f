/*
 * Master page for error screens; on each load it registers the shared style sheets named SS4, SV5
 * and Telerik for the page.
 */
namespace EvbeDex.MasterPages.V5
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public partial class Error : SSWeb.HelperClasses.CustomMasterPage
	{
		protected new void Page_Load(object sender, System.EventArgs e)
		{
            EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");
		}
	}
}
