using System.Text.RegularExpressions;
using System.Web.UI;

namespace EvbeDex.Web
{
    /// <summary>
    /// Base class of the pages of the web interface: the result messages a page shows after an action,
    /// its plain-text title and extra head markup.
    /// </summary>
    public class CustomPageBase : Page
    {
        #region Properties

        /// <summary>
        /// The message telling the user that the last action succeeded (empty for none).
        /// </summary>
        public string ResultSuccess { get; set; } = "";

        /// <summary>
        /// The message telling the user that the last action failed (empty for none).
        /// </summary>
        public string ResultFailure { get; set; } = "";

        /// <summary>
        /// The part of the skin the page belongs to (e.g. "SystemAdmin").
        /// </summary>
        public string SkinPart { get; set; } = "";

        /// <summary>
        /// The page title without markup, as the browser's title bar shows it.
        /// </summary>
        public string HTMLTitle
        {
            get { return Regex.Replace(Title ?? "", "<[^>]*>", ""); }
        }

        #endregion

        /// <summary>
        /// Adds markup (a script or link tag) to the page's head element.
        /// </summary>
        /// <param name="html">The markup to add.</param>
        public void AddHeadItem(string html)
        {
            Header.Controls.Add(new LiteralControl(html));
        }
    }
}
