/*
 * Renders a row of icon buttons inside a nested table, in place of the label's own markup. Each
 * icon draws itself into its own cell through RenderIcon. The toolbar's Text, when set, follows
 * every icon.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:TextToolbar runat=\"server\" />")]
    public class TextToolbar : Label
    {
        public List<TextToolbarIcon> Icons = new List<TextToolbarIcon>();

        /// <summary>
        /// Does not call the base Render, so the label's own span and attributes are never written.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("<table cellpadding=\"0\" cellspacing=\"0\" class=\"TextToolbar\"><tr><td>");

            writer.WriteLine("<table cellpadding=\"0\" cellspacing=\"0\"><tr>");
            foreach(TextToolbarIcon icon in this.Icons)
            {
                writer.WriteLine("<td class=\"TextToolbarIcon\">");
                icon.RenderIcon(writer);
                if(this.Text != null && this.Text != "")
                    writer.Write(" " + Text);
                
                writer.WriteLine("</td>");
            }
            writer.WriteLine("</tr></table></td></tr></table>");
            
        }
    }
}
