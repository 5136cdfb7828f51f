/*
 * Code-behind for a plain master page that, on each load, registers a shared set of stylesheets
 * with the page and tells browsers not to cache the response. The init and pre-render overrides
 * only hand off to the base master page.
 */
namespace EvbeDex.MasterPages.V5
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using EvbeDex.Web.HttpHandlers;
	using SSWeb.HelperClasses;

    public partial class Plain : CustomMasterPage
    {
        /********************************************************************************************
         * PAGE OPERATION METHODS
         ********************************************************************************************/
        #region Page Operation

        /********************************************************************************************
         * Page_Init Method
         ********************************************************************************************/
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
        }

		/********************************************************************************************
		 * Page_Load Method
		 ********************************************************************************************/
		protected override void OnLoad(EventArgs e)
		{
			// The base load runs first, so anything it sets up exists before the stylesheets are
			// registered.
			base.OnLoad(e);

			// Custom css
			CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");

			// This sets the Cache-Control header to no-cache, so the browser revalidates the page
			// on every visit instead of showing a stored copy.
			Response.CacheControl = "no-cache";
		}

		/********************************************************************************************
		 * Page_PreRender Method
		 ********************************************************************************************/
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}
		#endregion
	} 
}
