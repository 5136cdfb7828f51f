using System.Web.UI;

namespace EvbeDex.Web
{
    /// <summary>
    /// Base class for panel item user controls that keep the URL of the page they belong to.
    /// </summary>
    public class SmarterPanelItem : UserControl
    {
        /// <summary>
        /// Sets the page URL.
        /// </summary>
        /// <param name="page">The page.</param>
        public virtual void SetPageURL(string page)
        {
            // PageURL starts as an empty string until this is called. An override that neither
            // calls base nor sets PageURL leaves it empty.
            PageURL = page;
        }

        /// <summary>
        /// The page URL of this panel
        /// </summary>
        public string PageURL = "";
    }
}
