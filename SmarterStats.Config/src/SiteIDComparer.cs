/*
 * Orders ConfigSite objects by numeric ID; any other pair falls back to comparing their ToString
 * text.
 */
using System;
using System.Collections;

namespace SmarterStats.Config
{
	public class SiteIDComparer : IComparer
	{
		public SiteIDComparer()
		{
		}
		public int Compare(object x,object y)
		{
			ConfigSite xx = x as ConfigSite;
			ConfigSite yy = y as ConfigSite;
			if(xx == null || yy == null)
				return x.ToString().CompareTo(y.ToString());

			return xx.ID.CompareTo(yy.ID);
		}
	}
}
