using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// HoverImage.cs
	/// </summary>
	public class HoverImage : Image
	{
		#region Declarations

		/// <summary>
		/// The wrapping hyperlink is never added to Controls; it is rendered by hand around the
		/// image.
		/// </summary>
		private HyperLink hl = new HyperLink();
		/// <summary>
		/// Ensures the preload scripts are registered at most once per control instance.
		/// </summary>
		private bool JavascriptIsSet;
		private string _ImageUrlOver = "";
		private string _TrackInGoogleAs = "";
		private string _NavigateUrl = "";

		#endregion

		#region Properties

		/// <summary>
		/// The image URL that is displayed when  mouse is hovered over the image
		/// </summary>
		[Category("Appearance"), 
		 Bindable(true),
		 DefaultValue("")]
		public string ImageUrlOver
		{
			get 
			{
				return _ImageUrlOver; 
			}
			set 
			{
				if (value == null)
					_ImageUrlOver = "";
				else
					_ImageUrlOver = value; 
			}
		}

		/// <summary>
		/// Name under which clicks on the image are tracked
		/// </summary>
		[Category("Functionality"), 
		 Bindable(true),
		 DefaultValue("")]
		public string TrackInGoogleAs
		{
			get 
			{
				return _TrackInGoogleAs; 
			}
			set 
			{
				if (value == null)
					_TrackInGoogleAs = "";
				else
					_TrackInGoogleAs = value; 
			}
		}

		/// <summary>
		/// The URL to navigate to
		/// </summary>
		[Category("Functionality"), 
		 Bindable(true),
		 DefaultValue("")]
		public string NavigateUrl
		{
			get
			{
				return _NavigateUrl;
			}
			set
			{
				if (value == null)
					_NavigateUrl = "";
				else
					_NavigateUrl = value;

				if (hl != null)
					hl.NavigateUrl = _NavigateUrl;
			}
		}

		#endregion

		#region Events

		#region OnInit
		/// <summary>
		/// Initializes the control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
		}
        #endregion

		#region OnLoad
		/// <summary>
		/// load it up
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(System.EventArgs e)
		{
			// Synced again at load in case NavigateUrl was set before the field initializer ran.
			hl.NavigateUrl = _NavigateUrl;
			base.OnLoad(e);
		}
        #endregion

		#region OnPreRender
		/// <summary>
		/// Standard OnPreRender override
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(System.EventArgs e)		
		{
			base.OnPreRender(e);
		}
		#endregion

		#region Render
		/// <summary>
		/// Actually renders the control
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			string currOver = _ImageUrlOver;
			string currNorm = ImageUrl;

			// the idea is to set the base url properly so ~/ resolves when layered controls
			// are used (ex. _31_Common, _30_Inner, _02_Skin).
			string baseContext = "~/";
			// At design time there is no request, so "~/" is left as is.
			if (DesignMode == false)
				baseContext = Page.Request.ApplicationPath;
			// Makes sure the base ends in a slash: an application path of "/app" becomes "/app/",
			// and "/" stays "/".
			if (baseContext.Length == 0 || baseContext.EndsWith("/") == false)
				baseContext += "/";
			currOver = currOver.Replace("~/", baseContext);
			currNorm = currNorm.Replace("~/", baseContext);

			if (currOver.Length > 0)
			{
				SetJavascript(currOver);
				// Mouse-down and mouse-up keep the hover image; only mouse-out restores the normal
				// one.
				hl.Attributes["onmouseover"] = "changeImages('" + ClientID + "', '" + currOver + "'); return true;"; 
				hl.Attributes["onmouseout"] = "changeImages('" + ClientID + "', '" + currNorm + "'); return true;"; 
				hl.Attributes["onmousedown"] = "changeImages('" + ClientID + "', '" + currOver + "'); return true;"; 
				hl.Attributes["onmouseup"] = "changeImages('" + ClientID + "', '" + currOver + "'); return true;"; 
			}
			if (TrackInGoogleAs.Length > 0)
			{
				// Calls urchinTracker on the client, which only works if the page also loads that
				// tracking script.
				hl.Attributes["onclick"] = "javascript:urchinTracker('" + TrackInGoogleAs + "');";
			}

			hl.RenderBeginTag(writer);
			// Set right before base.Render so the img tag carries a name that matches the ClientID
			// passed to changeImages.
			Attributes["name"] = ClientID;
			base.Render(writer);
			hl.RenderEndTag(writer);
		}
		#endregion

		#region SetJavascript
		/// <summary>
		/// Sets up the Javascript to be displayed for the image
		/// </summary>
		private void SetJavascript(string over)
		{
			if (JavascriptIsSet)
				return;

			if (over.Length > 0)
			{
				// The fixed key means the helper function is emitted once per page, shared by all
				// HoverImage instances.
				Page.ClientScript.RegisterStartupScript(GetType(), "newImagesdf",
					"function HoverImage_newImage(arg) {\r\n\t                if (document.images) {\r\n\t\t                rslt = new Image();\r\n\t\t                rslt.src = arg;\r\n\t\t                return rslt;\r\n\t                } }", true);
				// Keyed per ClientID so each image preloads its own hover image.
				Page.ClientScript.RegisterStartupScript(GetType(), "preload_" + ClientID, "  if (document.images) { HoverImage_newImage(\"" + over + "\"); }\r\n", true);
			}

			JavascriptIsSet = true;
		}
		#endregion

		#endregion
	}
}
