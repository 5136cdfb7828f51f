using System;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Control that displays a spacer image.
    /// </summary>
    public class SpacerImage : Image
    {
        /// <summary>
        /// These values are set on every request, so view state is turned off rather than storing
        /// them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            EnableViewState = false;
            ImageUrl = "~/s.gif";
            AlternateText = "";

            base.OnInit(e);
        }
    }
}
