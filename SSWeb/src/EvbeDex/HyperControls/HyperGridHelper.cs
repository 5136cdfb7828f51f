/*
 * Shows one page of a sequence in a grid and sizes the pager from the total item count. Both
 * overloads count the whole source, let the pager set its start index and page size, bind that
 * slice as a list, show the pager only when there are items, and return the full count.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;


namespace EvbeDex.HyperControls
{
    public static class HyperGridHelper
    {
        public static int DataBindToLinq<T>(this HyperGrid g, HyperPager hp, int itemsPerPage, IQueryable<T> source)
        {
            int count = source.Count();
            hp.SetupPageLimits(itemsPerPage, count);
            var pageItems = source.Skip(hp.StartIndex).Take(hp.ItemsPerPage);

            g.QuickBind(pageItems.ToList());
            if (hp != null)
                hp.Visible = count > 0;
            return count;
        }
        /// <summary>
        /// In this overload Count, Skip and Take run in memory over the sequence, so a lazy source
        /// is enumerated more than once.
        /// </summary>
        public static int DataBindToLinq<T>(this HyperGrid g, HyperPager hp, int itemsPerPage, IEnumerable<T> source)
        {
            int count = source.Count();
            hp.SetupPageLimits(itemsPerPage, count);
            var pageItems = source.Skip(hp.StartIndex).Take(hp.ItemsPerPage);

            g.QuickBind(pageItems.ToList());
            if (hp != null)
                hp.Visible = count > 0;
            return count;
        }
    }
}
