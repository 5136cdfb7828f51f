/*
 * Orders ConfigServer objects by ID; if either argument is null or not a ConfigServer, Compare
 * reports them equal.
 */
using System;
using System.Collections;

namespace SmarterStats.Config
{
	public class ServerIDComparer : IComparer
	{
		public ServerIDComparer()
		{
		}

		public int Compare(Object x, Object y)
		{
			ConfigServer c1 = x as ConfigServer;
			ConfigServer c2 = y as ConfigServer;
			if(c1 == null || c2 == null)
				return 0;
			else
				return c1.ID.CompareTo(c2.ID);
		}
	}
}
