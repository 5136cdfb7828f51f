namespace SmarterStats.Interface
{
	///-------------------------------------------------------------
	/// <summary>
	/// The site list of a statistics service, reached by remoting at
	/// tcp://server:50003/SiteList. The web interface sends it the defaults
	/// and the sites it processes, and reads back what each site is doing.
	/// Every call carries the server's service key as AuthString.
	/// </summary>
	///-------------------------------------------------------------
	public interface ISiteList
	{
		/// <summary>the status of every site the service knows</summary>
		QueryStatusReturn[] QueryStatusForAllSites(string AuthString);

		/// <summary>the status of one site</summary>
		QueryStatusReturn QueryStatusForSite(string AuthString, int SiteID);

		/// <summary>replaces the defaults and the whole list of sites</summary>
		void FullSiteUpdate(string AuthString, string SiteDefaults, string SiteDetails);

		/// <summary>adds the sites sent or updates them in place</summary>
		void SiteUpdate(string AuthString, string SiteDefaults, string SiteDetails);
	}
}
