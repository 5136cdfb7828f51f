/*
 * Builds the HTML for a grid pager with these parts in order: a First link, a back-ten link, a
 * window of up to ten numbered pages, a forward-ten link and a Last link. thisURL is a format
 * string whose {0} receives a zero-based page index, while the numbers shown to the user are
 * one-based. Any link that would lead nowhere from the current page is written as plain text.
 */
using System;
using System.Text;
using System.Web.UI;
using EvbeDex.Web.Controls;

namespace SSWeb.HelperClasses
{
    public class GridFunctions
    {
        /// <summary>
        /// The private constructor stops instances from being created, so the class is used only
        /// through its static methods.
        /// </summary>
        private GridFunctions()
        {
        }

        public static string GetPagerText(CustomPage page, string thisURL, int PageNumber, int Pages)
        {
            StringBuilder outputStr = new StringBuilder(2000);

            if (PageNumber > 0)
            {
                outputStr.AppendFormat("<a class=\"datagridheader\" href=\"{0}\">{1}</a>&nbsp; ", string.Format(thisURL, 0), page.GlobalString("@FirstPage"));
            }
            else
            {
                outputStr.AppendFormat("{0}&nbsp; ", page.GlobalString("@FirstPage"));
            }

            if (PageNumber >= 10)
            {
                outputStr.AppendFormat("<a class=\"datagridheader\" href=\"{0}\">&lt;&lt;</a> ", string.Format(thisURL, PageNumber - 10));
            }
            else
            {
                outputStr.Append("&lt;&lt; ");
            }

            int startpage = PageNumber;
            int EndPage = PageNumber;
            // The window starts at the multiple of ten at or below PageNumber. For example,
            // PageNumber 23 with Pages 40 gives start 20 and end 29, shown as 21 to 30. If Pages
            // is 0, EndPage is -1 and no numbers are written.
            startpage = startpage / 10 * 10;
            EndPage = Math.Min(startpage + 9, Pages - 1);
            for (int page2 = startpage; page2 <= EndPage; page2++)
            {
                if (PageNumber == page2)
                {
                    // The current page keeps the link style but goes nowhere, because onclick
                    // returns false.
                    outputStr.AppendFormat("<a class=\"datagridheadercurrent\" href=\"#\" onclick=\"return false\">{0}</a> ", (page2 + 1));
                }
                else
                {
                    outputStr.AppendFormat("<a class=\"datagridheader\" href=\"{0}\">{1}</a> ", string.Format(thisURL, page2), (page2 + 1));
                }
            }
            if (EndPage < Pages - 1)
            {
                // This link jumps ten pages ahead but is clamped to the last page. In the 23-of-40
                // example it targets index 33.
                outputStr.AppendFormat(" <a class=\"datagridheader\" href=\"{0}\">&gt;&gt;</a>", string.Format(thisURL, Math.Min(PageNumber + 10, Pages - 1)));
            }
            else
            {
                outputStr.Append(" &gt;&gt;");
            }

            if (PageNumber < Pages - 1)
            {
                outputStr.AppendFormat(" &nbsp;<a class=\"datagridheader\" href=\"{0}\">{1}</a>", string.Format(thisURL, Pages - 1), page.GlobalString("@LastPage"));
            }
            else
            {
                outputStr.AppendFormat(" &nbsp;{0}", page.GlobalString("@LastPage"));
            }

            return outputStr.ToString();
        }

        /// <summary>
        /// Reads the current index and the page count from the grid and builds the same pager.
        /// </summary>
        public static string GetPagerText(CustomPage page, HoverGrid dgMain, string thisURL)
        {
            return GetPagerText(page, thisURL, dgMain.CurrentPageIndex, dgMain.PageCount);
        }
    }
}
