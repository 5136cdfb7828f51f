/*
 * Inner master page that, just before rendering, shows or hides its search, tip, tab strip, footer
 * and button areas according to the content page's settings and whether each placeholder received
 * controls. Content pages must derive from CustomPage, since the pre-render step casts Page to it.
 * On first load it also reports the current path and query to the parent window by script, and
 * HideTitleBar lets a content page hide the header panel.
 */
namespace EvbeDex.MasterPages.V5
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.Web.Controls;
	using System.Web.UI.WebControls.WebParts;
	using EvbeDex.Common;
	using SSWeb.UserControls;

	public partial class Inner : SSWeb.HelperClasses.CustomMasterPage
	{
		public bool HideTitleBar
		{
			set { HeaderPanel.Visible = !value; }
		}

        protected override void OnLoad(EventArgs e)
        {
            EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");

            if (!IsPostBack)
            {
                // Both parts are escaped before going inside the single-quoted script string. The
                // call runs only if the parent window defines UpdateHash.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "UpdateHash", "if (parent.UpdateHash) { parent.UpdateCurrentPage('" + TextHelper.EscapeString(Request.Path)
                    + "?" + TextHelper.EscapeString(Request.QueryString.ToString()) + "'); }", true);
            }

            base.OnLoad(e);
        }

        public string TipTextDivClientID { get { return TipTextDiv.ClientID; } }

	    public string TipTextCssClass = "";

		protected override void OnPreRender(EventArgs e)
		{
			if (!((SSWeb.HelperClasses.CustomPage)Page).ShowSearchRow)
			{
				SearchRow.Style["display"] = "none";
			}
			else
			{
				SearchRow.Style["display"] = "";
			}

		    string resizeScript = @"if (document.ResizeEvent) document.ResizeEvent();
                if (document.AdditionalResizeEvent) document.AdditionalResizeEvent();";

			if (!String.IsNullOrEmpty(((SSWeb.HelperClasses.CustomPage)Page).TipText))
			{
				// In an async postback only the updated region is redrawn, so the resize handlers
				// are asked to run again whenever the tip area switches between hidden and shown.
				if (!TipTextDiv.Visible && ScriptManager1.IsInAsyncPostBack)
					ScriptManager.RegisterStartupScript(Page, GetType(), "Resize", resizeScript, true);

				this.litTipText.Text = ((SSWeb.HelperClasses.CustomPage)Page).TipText;
				this.TipTextDiv.Visible = true;
				// The extra CSS class is appended to whatever class the div already carries.
				TipTextDiv.Attributes["class"] = TipTextDiv.Attributes["class"] + " " + TipTextCssClass;
			}
			else
			{
				if (TipTextDiv.Visible && ScriptManager1.IsInAsyncPostBack)
					ScriptManager.RegisterStartupScript(Page, GetType(), "Resize", resizeScript, true);

				this.TipTextDiv.Visible = false;
			}

			// Rows below set the break row's final visibility from TPH alone, so HideTabStripBreak
			// has a lasting effect here only through the padding class chosen for PTAB.
			if (!(TPH.HasControls()) || ((SSWeb.HelperClasses.CustomPage)Page).HideTabStripBreak)
			{
				trTabStripBreak.Visible = false;
				PTAB.Attributes["class"] = "DoNotPadTopAndBottom";
			}
			else
			{
				PTAB.Attributes["class"] = "PadTopAndBottom";
				trTabStripBreak.Visible = true;
			}
			if (TPH.HasControls())
				trTabStrip.Visible = true;
			else
				trTabStrip.Visible = false;

			if (TPH.HasControls())
				trTabStripBreak.Visible = true;
			else
				trTabStripBreak.Visible = false;

			if (((SSWeb.HelperClasses.CustomPage)Page).ShowGridFooter)
			{
				Footer.Visible = true;
			}
			else
			{
				Footer.Visible = false;
			}

			if ((BPH.HasControls()) || (BrPH.HasControls()))
			{
				ButtonRow.Visible = true;
			}
			else
			{
				ButtonRow.Visible = false;

			}

			ShareInfo.Visible = false;

			// The keypress handler DetectSearch is hooked up only when the search placeholder
			// holds controls.
			if (SPH.HasControls())
			{
                ScriptManager.RegisterStartupScript(Page, GetType(), "CtrlShiftS", "document.onkeypress = DetectSearch;", true);
			}

			base.OnPreRender(e);
		}

		public void EnablePageMethods()
		{
			ScriptManager1.EnablePageMethods = true;
		}

    }
}
