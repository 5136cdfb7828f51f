using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using EvbeDex.Common;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Custom page title control
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:CustomPageTitle runat=server></{0}:CustomPageTitle>")]
    public class CustomPageTitle : Literal
    {
        /// <summary>
        /// Whether to print javascript in the head element of the document so the iframe will set the title when displayed in a non-iframe
        /// </summary>
        public bool JavascriptTitle = false;

        /// <summary>
        /// Walks up the Parent chain and returns the nearest CustomPageBase ancestor, or null when
        /// no ancestor is one.
        /// </summary>
        private CustomPageBase ParentPage
        {
            get
            {
                CustomPageBase parentPage = null;
                Control c = this;
                while (!(c is CustomPageBase) && c != null)
                {
                    c = c.Parent;

                    if (c is CustomPageBase)
                        parentPage = (CustomPageBase)c;
                }
                return parentPage;
            }
        }

        protected override void Render(HtmlTextWriter output)
        {
            CustomPageBase parentPage = Page as CustomPageBase;
            // In the designer, a yellow [TITLE] box is drawn in place of the page title.
            if (Site != null && Site.DesignMode)
            {
                output.Write(" <div style=\"border: 1px solid black; background-color:yellow; color: black\">[<i>TITLE</i>]</div> ");
            }
            else
                output.Write(parentPage.Title);

            // Sets the title of the topmost window, so a page shown inside a frame still titles
            // the browser window. HTMLTitle is escaped because it sits inside a single-quoted
            // JavaScript string.
            if (JavascriptTitle)
            {
                output.Write("<script type=\"text/javascript\">top.document.title='" + TextHelper.EscapeString(parentPage.HTMLTitle) + "'</script>");
            }
            
        }
    }
}
