using System.Web;
using System.Collections;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;



using SscConfig = SmarterStats.Config.Files.AppConfig;


namespace SmarterStats.Config.Files
{
	/// <summary>
	/// Application configuration settings singleton class.  No properties are available,
	///	use AppConfig.Settings properties instead.
	/// </summary>
	public class AppConfig
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public AppConfig()
		{
		}



		/// <summary>
		/// Instance of the configuration settings
		/// </summary>
		public static ConfigSettings Settings			= null;

		/// <summary>
		/// Used to do cross thread locking
		/// </summary>
		protected static object Locker					= new object();

		/// <summary>
		/// List of active servers
		/// </summary>
		protected static ArrayList ServerList			= new ArrayList();

		/// <summary>
		/// List of active web sites and their configuration settings
		/// </summary>
		protected static ArrayList SiteList				= new ArrayList();
	}
}
