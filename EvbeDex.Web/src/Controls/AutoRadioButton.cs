/*
 * A radio button that uses the automatic caption lookup keyed by its own ID whenever no resource
 * ID is set, since construction and rendering both turn the inherited auto flag on.
 */
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:AutoRadioButton runat=server />")]
	public class AutoRadioButton : GlobalizedRadioButton
	{
		public AutoRadioButton(){ auto = true; }
		protected override void Render(HtmlTextWriter output)
		{
			// Set again just before rendering so that Auto="false" in markup cannot turn the
			// lookup off.
			auto = true;
			base.Render(output);
		}
	}
} // EvbeDex.Web.Controls
