using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Control to show a progress bar textually.  Useful if you can't get a gif to redraw dynamically.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:TextGauge runat=server></{0}:TextGauge>")]
	public class TextGauge : WebControl
	{
		/// <summary>
		/// This method renders the content of the control to the specific writer
		/// </summary>
		/// <param name="output">The writer that writes out the content for rendering.</param>
		protected override void RenderContents(HtmlTextWriter output)
		{
			// Placeholder text, shown until client script replaces it through sendData_.
			output.Write("-");
		}

		/// <summary>
		/// Renders out the end tag of the control.
		/// </summary>
		/// <param name="writer">The writer that writes out the content for rendering.</param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			base.RenderEndTag (writer);
			
			// Defines a client function, sendData_ followed by the server ID, which replaces this
			// element's inner HTML. The function name uses ID, while the element lookup uses
			// ClientID.
			writer.Write("<script type=\"text/javascript\">function sendData_" + ID + "(str){ document.getElementById('" + ClientID + "').innerHTML = str; }</script>");
		}


	}
}
