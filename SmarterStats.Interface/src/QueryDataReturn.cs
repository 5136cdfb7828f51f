namespace SmarterStats.Interface
{
	using System;
	using System.Collections;
	using System.Data;

	///-------------------------------------------------------------
	/// <summary>
	/// The answer to a query, sent back by value.
	/// </summary>
	///-------------------------------------------------------------
	[Serializable]
	public class QueryDataReturn
	{
		/// <summary>the rows of the query; every statement returns one, empty or not</summary>
		public DataTable TableData;

		/// <summary>footer rows (total, average, other, filter, min, max), or null</summary>
		public DataTable FooterData;

		/// <summary>named result tables of a query that returns several, or null</summary>
		public Hashtable MultiResultTables;
	}
}
