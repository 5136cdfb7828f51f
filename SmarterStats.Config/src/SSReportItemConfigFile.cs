using System;
using System.Collections;
using System.Data;

namespace SmarterStats.Config
{
	/// <summary>
	/// Singleton class to load and access SmarterStats Report Item Configuration settings
	/// </summary>
	public class SSReportItemConfigFile
	{
		protected static XmlFileCacheEntry cacheEntry;
		/// <summary>
		/// Gets the SS Report Item dataset from the file 
		/// </summary>
		public static DataSet ConfigDataSet
		{
			get
			{
				string filePath = "SSReportItemConfig.xml";
				string schemaPath = "SSReportItemConfig.xsd";

				// Every read of this property goes through the cache, which counts toward its
				// cleanup cycle and replaces the stored cache entry.
				cacheEntry		= XmlFileCache.Load(filePath, schemaPath, true, true);

				return cacheEntry.ds;
			}
		}

		/// <summary>
		/// Private constructor to prevent instantiation
		/// </summary>
		private SSReportItemConfigFile()
		{
		}

		/// <summary>
		/// Gets the unique filter fields from the RICF
		/// </summary>
		/// <returns></returns>
		public static SortedList GetUniqueFilterFields()
		{
			DataTable tblConfig;

			SortedList filterlist = new SortedList();
			try
			{
				tblConfig = ConfigDataSet.Tables["TableItem"];

				foreach (DataRow row in tblConfig.Rows)
				{
					// A null isFilter cell is skipped; the first row for a Datafield wins and
					// later duplicates are ignored.
					if (row["isFilter"] != System.DBNull.Value  && bool.Parse(row["isFilter"].ToString()) && !filterlist.Contains(row["Datafield"]))
					{
						filterlist[row["Datafield"]] = row["TableColumnName"];
					}
				}
			}
			catch{}

			return filterlist;
		}
	}
}
