/*
 * Converts between HTML and plain text with fixed regular expressions. HtmlToPlainText turns
 * breaks, paragraphs, rules and table structure into line breaks and tabs, removes the remaining
 * tags, then decodes entities. The WithAConvert variants first rewrite each link as its text
 * followed by its target, and the embeddable variant also strips document-level tags before that
 * pass. JoinParts and TrimSpaces join two fragments after trimming whitespace and break tags from
 * their edges.
 */
namespace EvbeDex.Web
{
    using System.Web;
    using System.Text.RegularExpressions;
    using System;
	
	/// <summary>
	/// Converts between html and plain text.
	/// </summary>
	public sealed class HtmlConverter
	{
		/// <summary>
		/// Private, so the class cannot be instantiated from outside; every member is static.
		/// </summary>
		private HtmlConverter()
		{
		}

		public static string HtmlToPlainTextWithAConvert(string html)
		{
			// Each anchor becomes its text and its href on separate lines: <a
			// href="x.htm">Help</a> becomes \r\nHelp\r\n - x.htm\r\n. The href may be
			// single-quoted, double-quoted or unquoted. Link text spanning a line break is not
			// matched, because . excludes newlines.
			html = rxAConvert.Replace(html, "\r\n${g2}\r\n - ${g1}\r\n");
			html = HtmlToPlainText(html);

			return html;
		}

		public static string EmbeddableHtmlToPlainTextWithAConvert(string html)
		{
			html = rxAConvert.Replace(html, "\r\n${g2}\r\n - ${g1}\r\n");
			// Here the head tags are removed but their contents stay, so HtmlToPlainText's
			// head-block pass finds nothing. Title blocks are dropped by HtmlToEmbeddableHtml and
			// style blocks by HtmlToPlainText.
			html = HtmlToEmbeddableHtml(html);
			html = HtmlToPlainText(html);

			return html;
		}

        /// <summary>
        /// For HTML without P tags, parts a and b with betweenHtml &lt;hr&gt; give
        /// a&lt;br&gt;\r\n&lt;hr&gt;&lt;br&gt;\r\nb. With P tags they give
        /// &lt;p&gt;a&lt;/p&gt;\r\n&lt;hr&gt;&lt;p&gt;b&lt;/p&gt;. As plain text the result is
        /// a\r\n\r\nb, and betweenHtml is not used.
        /// </summary>
        public static string JoinParts(string part1, string part2, bool isHtml, bool usePTags, string betweenHtml)
        {
            if (isHtml)
            {
                string tagstart = "";
                string tagend = "<br>\r\n";
                string tagstart2 = "<br>\r\n";
                string tagend2 = "";

                if (usePTags)
                {
                    tagstart = "<p>";
                    tagend = "</p>\r\n";
                    tagstart2 = "<p>";
                    tagend2 = "</p>";
                }

                return tagstart + TrimSpaces(part1, true) + tagend + betweenHtml + tagstart2 + TrimSpaces(part2, true) + tagend2;
            }
            else
            {
                return TrimSpaces(part1, false) + "\r\n\r\n" + TrimSpaces(part2, false);
            }
        }

        /// <summary>
        /// Null becomes empty. For HTML, whitespace and the listed tokens are peeled off both ends,
        /// case-insensitively, until a full pass removes nothing: &lt;p&gt;Hi&amp;nbsp;&lt;br&gt;
        /// becomes Hi.
        /// </summary>
        public static string TrimSpaces(string text, bool isHtml)
        {
            if (text == null)
                text = "";

            if (!isHtml)
                return text.Trim();

            string[] removeStrings = new string[] { "<br>", "<br/>", "<br />", "<p>", "<p/>", "<p />", "</p>", "&nbsp;" };

            bool trimmed = true;
            while (trimmed)
            {
                trimmed = false;
                text = text.Trim();

                foreach (string remove in removeStrings)
                {
                    // A token is removed only while more text remains beyond it, so a string that
                    // is just <br>, or <br><br> after one removal, keeps a single <br>.
                    while (text.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(remove) && text.Length > remove.Length)
                    {
                        text = text.Substring(0, text.Length - remove.Length).Trim();
                        trimmed = true;
                    }

                    while (text.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(remove) && text.Length > remove.Length)
                    {
                        text = text.Substring(remove.Length).Trim();
                        trimmed = true;
                    }
                }
            }
            return text;
        }

        private static Regex rxBR = new Regex("\\<br\\s*/?\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxP = new Regex("\\<p\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxHR = new Regex("\\<hr[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxTable = new Regex("\\<\\/?\\s*table[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxTableRow = new Regex("\\<\\/tr[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxTableCellCollapse = new Regex("\\<\\/td[^>]*\\>[\\s]*\\<td[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxTableRowCollapse = new Regex("\\<\\/tr[^>]*\\>[\\s]*\\<tr[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxTableCell = new Regex("\\<\\/td[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxEndFont = new Regex("\\<\\/font[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxHeadBlock = new Regex("\\<HEAD[^>]*\\>[\\s\\S]*?\\</HEAD[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxStyleBlock = new Regex("\\<STYLE[^>]*\\>[\\s\\S]*?\\</STYLE[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>Regular expression to strip all tags from an html document.</summary>
        private static Regex rxTags = new Regex("\\<[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>Regular expression to find blank lines between line breaks.</summary>
        private static Regex rxMultipleLines = new Regex("\\r\\n\\s+\\r\\n", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxHTMLTags = new Regex("\\<\\/?html[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxBODYTags = new Regex("\\<\\/?body[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxHEADTags = new Regex("\\<\\/?head[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxMetaTags = new Regex("\\<meta[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxMetaTitle = new Regex("\\<title[^>]*\\>[\\s\\S]*?\\</title[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxCommentMSO = new Regex("\\<\\!\\-\\-\\[if [^\\]]*\\]\\>[\\s\\S]*?\\<\\!\\[endif\\]\\-\\-\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxMSOTags = new Regex("\\<\\/?[vow]\\:[^>]*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex rxAConvert = new Regex("<a[^>]*href=('(?<g1>[^']*)'|\"(?<g1>[^\"]*)\"|(?<g1>[\\S]*))[^>]*>(?<g2>.*?)</a>", RegexOptions.Compiled | RegexOptions.IgnoreCase);


		#region HtmlToPlainText
		/// <summary>
		/// Converts simple HTML to plain text by replacing line breaking tags, removing all
		/// other tags and decoding the html entities.
		/// </summary>
		/// <param name="html">The text to be converted</param>
		/// <returns>A string with the text generated from the given html param</returns>
		public static string HtmlToPlainText(string html)
		{
			html = rxBR.Replace(html,"\r\n");
			html = rxP.Replace(html,"\r\n\r\n");
			html = rxHR.Replace(html,"\r\n----------------------------------------\r\n");

			html = rxTable.Replace(html,"\r\n");
			// A </tr> followed by <tr> becomes one line break with spaces around it. This runs
			// before rxTableRow, which handles the remaining lone </tr>.
			html = rxTableRowCollapse.Replace(html," \r\n ");
			html = rxTableRow.Replace(html,"\r\n");
			// Closing font tags become a space, so words in adjacent font runs stay apart.
			html = rxEndFont.Replace(html," ");
			// Cells become tab-separated: </td> followed by <td>, and a lone </td>, each become a
			// tab and a space.
			html = rxTableCellCollapse.Replace(html,"\t ");
			html = rxTableCell.Replace(html,"\t ");

			// Head and style blocks are removed with their contents before the generic tag strip;
			// otherwise that strip would leave their inner text behind.
			html = rxHeadBlock.Replace(html,"");
			html = rxStyleBlock.Replace(html,"");
			html = rxTags.Replace(html,"");
			// Breaks separated only by whitespace shrink to one blank line. Because \s also
			// matches line breaks, both \r\n \t\r\n and \r\n\r\n\r\n become \r\n\r\n.
			html = rxMultipleLines.Replace(html,"\r\n\r\n");

			// Entities are decoded last so that a decoded "&lt;" is not treated as a tag.
			// Non-breaking spaces become ordinary spaces.
			return HttpUtility.HtmlDecode(html).Replace('\u00A0',' ');
		}

		#endregion

		/// <summary>
		/// Converts a plain text (into html)
		/// </summary>
		/// <param name="text">Input String to convert</param>
		/// <returns>String containing the resulting text.</returns>
		public static string PlainTextToHtml(string text)
		{
			if( text == null)
				text ="";

			// Line endings are normalised to \n first, so \r\n yields one <br /> rather than two.
			text = text.Trim().Replace("\r\n","\n").Replace("\r","\n").Replace("\n","<br />");
			// Entities are then decoded: a\r\nb &amp; c becomes a<br />b & c.
			return HttpUtility.HtmlDecode(text);
		}

		/// <summary>
		/// Converts a plain text (into html)
		/// </summary>
		/// <param name="text">Input String to convert</param>
		/// <returns>String containing the resulting text.</returns>
		public static string PlainTextToHtmlNoDecode(string text)
		{
			if( text == null)
				text ="";

			text = text.Trim().Replace("\r\n","\n").Replace("\r","\n").Replace("\n","<br />");
			// Same as PlainTextToHtml except that entities stay as written, so &amp; remains
			// &amp;.
			return text;
		}

        /// <summary>
        /// Strips off html, body, head and meta tags that would normally appear 
        /// </summary>
        /// <param name="html">The string containing the html to be translated</param>
        /// <returns>A string with the embeddable html</returns>
        public static string HtmlToEmbeddableHtml(string html)
        {
            if (html == null)
                html = "";
            // Office markup is stripped only when the VML namespace string appears: conditional
            // comments together with their contents, and tags with v:, o: or w: prefixes.
            if (html.IndexOf("urn:schemas-microsoft-com:vml") != -1)
            {
                html = rxCommentMSO.Replace(html, "");
                html = rxMSOTags.Replace(html, "");
            }
            // Only the tags are removed here; text between them stays, apart from the title block.
            html = rxHTMLTags.Replace(html, "");
            html = rxHEADTags.Replace(html, "");
            html = rxMetaTags.Replace(html, "");
            html = rxMetaTitle.Replace(html,"");
            html = rxBODYTags.Replace(html, "");
            return html;
        }
    }
}
