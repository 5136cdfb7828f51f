/*
 * Scores how closely a URL matches the one given to the constructor, where a higher score means a
 * closer match. Both URLs are lower-cased, so the comparison ignores case. ParseUrl then splits
 * each URL into a page name and a dictionary of query keys, which Compare weighs.
 */
using System;
using System.Collections.Generic;

namespace EvbeDex.Web
{
    public class UrlComparer
    {
        private string original;
        private string originalPage;
        private Dictionary<string, string> originalQueryItems;

        public UrlComparer(string original)
        {
            this.original = original.ToLowerInvariant();
            ParseUrl(this.original, out originalPage, out originalQueryItems);
        }

        public int Compare(string url)
        {
            url = url.ToLowerInvariant();
            string page;
            Dictionary<string, string> query;

            int count = 0;
            // An exact match short-circuits with a fixed, very large score.
            if (url == original)
                return 9999999;

            ParseUrl(url, out page, out query);
            if (page == this.originalPage)
            {
                count += 100;

            }
            // Worked example: original /a/p.aspx?x=1&pagesrc=s against /a/p.aspx?pagesrc=s&x=2
            // scores 100 for the page, 1 because x is present, and 1 + 10 + 500 because pagesrc is
            // present and matches, for 612 in all. Keys found only in the compared URL add
            // nothing.
            foreach (string key in this.originalQueryItems.Keys)
            {
                if (query.ContainsKey(key))
                {
                    count++;
                    if (query[key] == this.originalQueryItems[key])
                    {
                        count += 10;
                        if (key == "pagesrc")
                            count += 500;
                    }
                }
            }

            return count;
        }

        public void ParseUrl(string url, out string page, out Dictionary<string, string> query)
        {
            page = "";
            string queryString = "";
            query = new Dictionary<string, string>();

            int x = url.IndexOf('?');
            if (x == -1)
                x = url.Length;

            // The page is the text between the last slash before the query and the query itself;
            // with no slash there, both the page and the query stay empty.
            int last = url.LastIndexOf('/', x - 1);
            if (last == -1)
                return;

            page = url.Substring(last + 1, x - last - 1);

            if (x < url.Length)
                queryString = url.Substring(x + 1);

            foreach (string q in queryString.Split('&'))
            {
                string[] s = q.Split('=');
                // Only pairs with exactly one equals sign are kept, and a repeated key keeps its
                // last value.
                if (s.Length == 2)
                    query[s[0]] = s[1];
            }
        }
    }
}
