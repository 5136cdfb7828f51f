using System.Data;
using System.Web;
using System.Configuration;

namespace SmarterStats.Config
{
	///-------------------------------------------------------------
	/// <summary>
	///	The new SmarterStats Report Configuration class.
	/// </summary>
	/// <remarks>
	/// This parses and holds the ssrepor_tconfigspecific tags
	/// </remarks>
	///-------------------------------------------------------------
	public class SSReportConfigFile
	{
		#region ConfigDataSet
		///-------------------------------------------------------------
		/// <summary>
		/// Return the dataset
		/// </summary>
		///-------------------------------------------------------------
		static protected XmlFileCacheEntry cacheEntry;
		
		///-------------------------------------------------------------
		/// <summary>
		/// This property is used to reference the xml data file internally.
		/// Note: The data is cached internally using methods, to load this
		/// just use the object.
		/// </summary>
		///-------------------------------------------------------------
		static public System.Data.DataSet ConfigDataSet
		{
			get
			{
				// Asks the shared cache on every access, so callers see the reloaded data after
				// the file changes. The static cacheEntry is overwritten each time without
				// locking.
				cacheEntry = XmlFileCache.Load("SSReportConfig.xml", "SSReportConfig.xsd", true, true);

				// Returns the cache's own DataSet, so changes made through it are seen by all
				// callers.
				return cacheEntry.ds;
			}
		}
		#endregion

		#region Instance Constructor
		///-------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// <remarks> There is not need to ever create an instance of this class.
		/// 
		/// This is a static class that loads and appropriately handles all
		/// the SmarterStats Report functionality logic and information.
		/// We abstract the data structure so that we have the controls necessary
		/// to implement, for example, caching, remoting, and security through
		/// access points.
		///  
		/// This classes manipultaion of variables is stored in XML format
		/// </remarks>
		///-------------------------------------------------------------
		protected SSReportConfigFile()
		{
		}
		#endregion
	}
}
