#region Namespaces

using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A <see cref="Button"/> that calls its <see cref="Reset"/> delegate when clicked.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:ResetOption runat=server />")]
	public class ResetOption : Button
	{
		public delegate void ResetDelegate();
		public ResetDelegate Reset;

		#region Events

		/// <summary>
		/// OnClick event that handles the behavior when this button is clicked.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs">data</see> sent from the server about this event.</param>
		protected override void OnClick(EventArgs e)
		{
			// Reset runs before the base Click event, so Click handlers see the state after the
			// reset. A null delegate is skipped.
			if (Reset != null)
				Reset();
			base.OnClick(e);
		}

		#endregion
	}
}
