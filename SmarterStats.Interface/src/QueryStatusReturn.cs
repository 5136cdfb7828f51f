namespace SmarterStats.Interface
{
	using System;

	///-------------------------------------------------------------
	/// <summary>
	/// What the service is doing with a site, sent back by value.
	/// </summary>
	///-------------------------------------------------------------
	[Serializable]
	public class QueryStatusReturn
	{
		/// <summary>the site</summary>
		public int SiteID;

		/// <summary>the action under way ("" when idle or finished)</summary>
		public string Status = "";

		/// <summary>the progress message of a move</summary>
		public string MoveStatus = "";
	}
}
