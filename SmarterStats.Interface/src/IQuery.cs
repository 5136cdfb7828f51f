namespace SmarterStats.Interface
{
	///-------------------------------------------------------------
	/// <summary>
	/// The query object of a statistics service, reached by remoting at
	/// tcp://server:50003/SSQuery. It answers the text queries of the web interface.
	/// </summary>
	///-------------------------------------------------------------
	public interface IQuery
	{
		/// <summary>
		/// Runs a query such as "select * from fn(args) where ... order by ...".
		/// otherVariables holds "Name=value" pairs (Filters=, SpiderFilter=).
		/// </summary>
		QueryDataReturn ExecuteReturnDataReturn(string queryText, string[] otherVariables);
	}
}
