using System.ComponentModel;
using System.Web.UI;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A GlobalizedLabel that always takes its text from the page resource named after its ID.
	/// </summary>
	[DefaultProperty("ID"), ToolboxData("<{0}:AutoLabel runat=server />")]
	public class AutoLabel : GlobalizedLabel
	{
		public AutoLabel() { auto = true; }
		protected override void Render(HtmlTextWriter output)
		{
			auto = true;
			base.Render(output);
		}
	}
} // EvbeDex.Web.Controls
