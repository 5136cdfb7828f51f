namespace EvbeDex.Web.Controls
{
    #region Imports

    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.Design;

    #endregion

	/// <summary>
	/// Used to designate favicon.ico
	/// This will take care of all the variations on IE and browsers
	/// </summary>
	public class FavIconControlDesigner : ControlDesigner
	{
		/// <summary>
		/// This renders the actual markup for the design time, but not the WYSWYG control
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			// Nothing is shown in the designer, because the control only emits head links.
			return "";
		}
	}

	[
		ToolboxData("<{0}:FavIconControl runat=\"server\" />"),
		DefaultProperty("Text"),
		Designer(typeof(FavIconControlDesigner))
	]
	public class FavIconControl : Label
	{
		protected override void OnInit(EventArgs e)
		{
			// View state is off because the output depends only on the application path, not on
			// any stored state.
			EnableViewState = false; // we never change the value after it's created
			base.OnInit (e);
		}

		protected override void Render(HtmlTextWriter output)
		{
			// Two link forms are written so both older and newer browsers pick up the same icon at
			// the application root.
			string favIconPath = WebPath.VirtualAppPath + "favicon.ico";
			
			output.Write(@"
<link rel=""shortcut icon"" href=""{0}"" type=""image/x-icon"" />
<link rel=""icon"" href=""{0}"" type=""image/ico"" />
",favIconPath);
		}
	}
}
