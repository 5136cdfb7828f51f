namespace SSWeb.UserControls {
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.Design;
	using EvbeDex.Web.HttpHandlers;
	using HelperClasses;

	#region CommonScriptsDesigner
	/// <summary>
	/// Designer
	/// </summary>
	public class CommonScriptsDesigner : ControlDesigner {
		/// <summary>
		/// GetDesignTimeHtml
		/// </summary>
		public override string GetDesignTimeHtml() {
			
			return "";

		}
	}
	#endregion

	[Designer(typeof(CommonScriptsDesigner))]
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:CommonScripts runat=server />")]	
	public class CommonScripts : Label {

		#region Properties
        /// <summary>
        /// Gets or sets the Width of the control.  Used for calculating original size for launching popup windows.
        /// </summary>
		[Bindable(true), 
		DefaultValue(1), 
		Category("Appearance")]
		public int Width 
		{
			get {return ViewState["Width"] == null ? 1 : (int)ViewState["Width"];}
			set {ViewState["Width"] = value;}
		}

        /// <summary>
        /// Gets or sets the Height of the control.  Used for calculating original size for launching popup windows.
        /// </summary>
		[Bindable(true), 
		DefaultValue(1), 
		Category("Appearance")]
		public int Height 
		{
			get {return ViewState["Height"] == null ? 1 : (int)ViewState["Height"];}
			set {ViewState["Height"] = value;}
		}

		public CustomPage ParentPage {
			get {
				CustomPage parentPage = null;
				Control parentControl = this;
				while(!(parentControl is CustomPage) && parentControl != null) {
					parentControl = parentControl.Parent;
					if(parentControl is CustomPage)
						parentPage = (CustomPage)parentControl;
				}
				return parentPage;
			}
		}
		#endregion

		#region Event Handlers
		protected override void OnInit(EventArgs e) {
			EnableViewState = false;
		base.OnInit(e);
		}
		#endregion

		#region Rendering Events
		protected override void Render(HtmlTextWriter output) {
            output.Write("<script type=\"text/javascript\" src=\"" + CommonJSHandler.GetCommonJSLink(Page, "") + "\"></script>");
		}
		#endregion
	}
}
