/*
 * Collects an ordered list of text and link pairs and renders them as one table row, with an
 * optional separator image between entries. Callers add entries with AddBreadcrumb before
 * pre-render, and the bar hides itself when the list is empty. RedirectUp sends the browser to the
 * link of the last entry that has one, appending any extra query-string parts. The list lives only
 * in a field, so it is filled afresh on each request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Breadcrumb for displaying location based on preset locations
	/// </summary>
	#region Change Log
	/// <remarks>
	/// 5/7/2008 - [3.3.0]- Code cleanup and refactoring.
	/// </remarks>
	#endregion // Change Log
	public class BreadcrumbBar : WebPart
	{
        #region Private Classes

        /// <summary>
        /// One entry of the bar. An empty or null URL renders the text without a link, and
        /// RedirectUp passes over that entry.
        /// </summary>
        protected class BreadcrumbItem
        {
            public string Text;
            public string URL;
            public BreadcrumbItem(string text, string url)
            {
                Text = text;
                URL = url;
            }

        }
        #endregion

		#region Fields (2) 

        /// <summary>
        /// Image drawn between entries. When it is empty, no separator cell is written at all.
        /// </summary>
        public string SeparatorImageUrl = "";
        /// <summary>
        /// Entries in display order, with the first one added shown leftmost. RedirectUp walks this
        /// list from the end.
        /// </summary>
        protected List<BreadcrumbItem> BreadcrumbList = new List<BreadcrumbItem>();

		#endregion // Fields 


		#region Methods (5) 


        /// <summary>
        /// Appends to the end, so the order of calls decides the display order. Duplicate entries
        /// are kept.
        /// </summary>
        public void AddBreadcrumb(string text, string url)
        {
            this.BreadcrumbList.Add(new BreadcrumbItem(text, url));
        }

		/// <summary>
		/// Grabs the bottom most URL and redirects
		/// </summary>
		#region Change Log
		/// <remarks>
		///- [2.0.0]-  No modifications
		/// </remarks>
		#endregion // Change Log
        public void RedirectUp(params string[] additionalQueryStrings)
        {
            string url = "";

            // Walks backward so the deepest entry with a link wins. For example, with Home(/),
            // Orders(/orders.aspx) and Detail(no URL), the target is /orders.aspx.
            for (int i = this.BreadcrumbList.Count - 1; i >= 0; i--)
            {
                url = this.BreadcrumbList[i].URL;
                if (!string.IsNullOrEmpty(url))
                    break;
            }

            if (additionalQueryStrings != null && additionalQueryStrings.Length > 0)
            {
                foreach (string str in additionalQueryStrings)
                {
                    // Only the first part gets '?'; later parts get '&', as do all parts when the
                    // URL already has a query. For example, "/orders.aspx" with "id=5" and
                    // "mode=edit" becomes "/orders.aspx?id=5&mode=edit".
                    if (url.IndexOf('?') == -1)
                        url += "?" + str;
                    else
                        url += "&" + str;
                }
            }

            // Response.Redirect with one argument ends the response, so code after a RedirectUp
            // call does not run.
            this.Page.Response.Redirect(url);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Turns view state off for this part and, by default, for its children.
            this.EnableViewState = false;
        }

		/// <summary>
		/// Determines visibility based on the number of items in the bar
		/// </summary>
		#region Change Log
		/// <remarks>
		///- [2.0.0]-  Removed web permission check
        /// - [3.2.4]- Entirly removed permissions.
		/// </remarks>
		#endregion // Change Log
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs at pre-render, so entries added during load or event handling still count. With
            // no entries, nothing of the bar is rendered.
            this.Visible = this.BreadcrumbList != null && this.BreadcrumbList.Count > 0;
        }

		/// <summary>
		/// Renders the breadcrumb given the web parts
		/// </summary>
		#region Change Log
		/// <remarks>
		/// 5/7/2008 - [3.3.0]- Code cleanup and refactoring.
		/// </remarks>
		#endregion // Change Log
		/// <param name="writer"></param>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // Suppresses the separator before the leading entry, so separators appear only between
            // entries.
            bool first = true;
            writer.Write("<div class='cBreadcrumb'>");
            writer.Write("<table class='table'><tr>");

            foreach (BreadcrumbItem item in this.BreadcrumbList)
            {
                if (first)
                    first = false;
                else if(!string.IsNullOrEmpty(SeparatorImageUrl))
                    writer.Write("<td class='cBreadcrumbSeparator'><img src='{0}' align='absmiddle' /></td>", SeparatorImageUrl);
                
                writer.Write("<td class='cBreadcrumbItem'>");
                // An entry without a URL renders as plain text rather than as a link.
                if (string.IsNullOrEmpty(item.URL))
                    writer.Write(item.Text);
                else
                    writer.Write("<a href='{0}'>{1}</a>", item.URL, item.Text);
                writer.Write("</td>");
            }

            writer.Write("</tr></table>");
            writer.Write("</div>");
        }


        #endregion // Methods 

	}
}
