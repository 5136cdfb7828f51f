/*
 * Keeps the application-wide configuration in one cached XML DataSet and mirrors its RemoteServer
 * and Site tables into two sorted in-memory lists. Most public members take Locker and call
 * AssertLoaded. That reads the file when no cache entry exists yet, or again when the entry
 * reports ChangedOnDisk. The members then either read the lists or edit both the DataSet row and
 * the matching list object before calling Save. Load rebuilds the settings object and both lists
 * from the DataSet. It writes the file back only when it had to add default settings or missing
 * service keys.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Web;
using SmarterStats.Config.ConfigFiles;

namespace SmarterStats.Config
{
	public class AppConfigFile
	{

		/// <summary>
		/// The application base directory has its forward slashes turned into backslashes before
		/// the relative path is appended, giving &lt;base&gt;\App_Data\Config\AppConfig.xml.
		/// </summary>
		public static string AppConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace('/','\\'),"App_Data\\Config\\AppConfig.xml");
		
        /// <summary>
        /// Shared by every member that reads or changes the cache, the lists or the settings; a C#
        /// lock is reentrant, so DeleteServer can use the Settings property while already holding
        /// it.
        /// </summary>
        protected static object Locker = "AppConfigFile.Locker";
		
        /// <summary>
        /// Null until the first AssertLoaded; each Load replaces it with the entry returned by
        /// XmlFileCache.
        /// </summary>
        protected static XmlFileCacheEntry cacheEntry = null;
		protected static ConfigSettings _settings = null;

		/// <summary>
		/// ServerList and SiteList are derived from the RemoteServer and Site tables, so every edit
		/// below changes both the row and the list object, or the two disagree until the next Load.
		/// </summary>
		protected static ArrayList ServerList = new ArrayList();
		protected static ArrayList SiteList = new ArrayList();

		public static DataSet ConfigDataSet
		{
			get
			{
				// This can trigger a reload, so two reads may return different DataSet instances.
				AssertLoaded();
				return cacheEntry.ds;
			}
		}

		public static ConfigSettings Settings
		{
			get
			{
				ConfigSettings ret;
				lock(Locker)
				{
					AssertLoaded();
					// _settings is null after Clear, so it is rebuilt lazily from the DataSet on
					// the next read; otherwise every caller gets the same instance.
					if(_settings == null)
					{
						_settings = new ConfigSettings();
						_settings.LoadFromDataSet(ConfigDataSet);
					}
					ret = _settings;
				}
				return ret;
			}
			set
			{
				lock(Locker)
				{
					AssertLoaded();
					// A null value is ignored; otherwise the object is written into the DataSet
					// and the file is saved at once.
					if(value != null)
					{
						_settings = value;
						_settings.SaveToDataSet(ConfigDataSet);
						Save();
					}
				}
			}
		}


		protected AppConfigFile() {}
		/// <summary>
		/// Clear out the cache and allow a fresh copy to be reloaded from the disk
		/// </summary>
		protected static void Clear()
		{
			_settings = null;
			ServerList.Clear();
			SiteList.Clear();
		}

		/// <summary>
		/// Reload from disk if we think it's changed
		/// </summary>
		protected static void AssertLoaded()
		{
			if(cacheEntry == null || cacheEntry.ChangedOnDisk)
				Load();
		}
		/// <summary>
		/// Load the file into the cache and parse the hard cache portions
		/// </summary>
		protected static void Load()
		{
			bool changed = false;

			cacheEntry = XmlFileCache.Load(AppConfigFilename,"AppConfig.xsd",true,false);

			// A CacheSize of zero is treated as an empty file: default settings are written into
			// the DataSet and changed is set, so the file is saved at the end of Load.
			if(cacheEntry.CacheSize == 0)
			{
				changed = true;
				_settings = new ConfigSettings();
				_settings.SaveToDataSet(cacheEntry.ds);
			}
			else
			{
				_settings = new ConfigSettings();
				_settings.LoadFromDataSet(cacheEntry.ds);
			}


			DataTable dt;
			ConfigServer cs;

			dt = cacheEntry.ds.Tables["RemoteServer"];
			ServerList.Clear();
			foreach(DataRow dr in dt.Rows)
			{
				cs = new ConfigServer();
				cs.ID = DataHelper.SafeInt(dr["ServerID"]);
				cs.Name = DataHelper.SafeString(dr["ServerName"]);
				cs.IP = DataHelper.SafeString(dr["IP"]);
				cs.ServiceKey = DataHelper.SafeString(dr["ServiceKey"]);
				// A server row without a service key gets a newly created one, which is stored
				// back into the row so that the final save persists it.
				if(cs.ServiceKey.Length == 0)
				{
					cs.ServiceKey = ConfigServer.CreateKey();
					dr["ServiceKey"] = cs.ServiceKey;
					changed = true;
				}
				ServerList.Add(cs);
			}
			// Sorted by ConfigServer's own IComparable ordering.
			ServerList.Sort();


			ConfigSite si;
			dt = cacheEntry.ds.Tables["Site"];
			{
				// Sites are keyed by SiteID, so rows sharing an ID collapse to the last one read;
				// for example, two rows with SiteID 5 yield one list entry.
				Hashtable hash = new Hashtable(dt.Rows.Count);
				foreach(DataRow dr in dt.Rows)
				{
					si = new ConfigSite();
					si.ServerID = DataHelper.SafeInt(dr["ServerID"]);
					si.ID = DataHelper.SafeInt(dr["SiteID"]);
					si.Name = DataHelper.SafeString(dr["SiteName"]);
					hash[si.ID] = si;
				}

				// Hashtable order is arbitrary, so the list is refilled and then sorted by site
				// name through ConfigSite.CompareTo.
				lock(SiteList.SyncRoot)
				{
					SiteList.Clear();
					foreach(ConfigSite item in hash.Values)
						SiteList.Add(item);
					SiteList.Sort();
				}
				hash.Clear();


				// Writes back only when defaults or service keys were added above.
				if(changed)
					Save();
			}
		}

		/// <summary>
		/// Save the current DataSet to disk and the hard cache
		/// </summary>
		protected static void Save()
		{
			cacheEntry.Save();
		}

		public static ConfigServer[] GetAllServers()
		{
			ConfigServer[] ret;
			lock(Locker)
			{
				AssertLoaded();
				ret = (ConfigServer[]) ServerList.ToArray(typeof(ConfigServer));
			}
			return ret;
		}

		/// <summary>
		/// Remove the server and all sites
		/// </summary>
		public static void DeleteServer(int ServerID)
		{
			ConfigServer cfgServer = null;
			lock(Locker)
			{
				AssertLoaded();
				ConfigSite[] sites = ConfigSite.GetAllForServer(ServerID);
				// A server that still has sites is never removed; callers must delete those sites
				// first.
				if(sites.Length>0) throw new Exception("There are currently sites assigned to this server.  They must be deleted before this server can be deleted.");

				foreach(ConfigServer cs in ServerList)
				{
					if(cs.ID == ServerID)
					{
						cfgServer = cs;
						break;
					}
				}
				if(cfgServer != null)
				{
					DataTable dt = ConfigDataSet.Tables["RemoteServer"];
					DataRow[] drs = dt.Select(string.Format("ServerID={0}",ServerID));
					DataRow dr = drs[0];
					dr.Delete();
					ServerList.Remove(cfgServer);
					Save();
				
					// Deleting the loopback server sets LocalHostDeleted through the Settings
					// setter, which saves again, so that AddLocalHost will not recreate it.
					if(cfgServer.IP == "127.0.0.1")
					{
						ConfigSettings set = Settings;
						set.LocalHostDeleted = true;
						Settings = set;
					}

				}
			}
		}

		/// <summary>
		/// Add or update a ConfigServer
		/// </summary>
		public static void SaveServer(ConfigServer serverIn)
		{
			ConfigServer current = null;
			lock(Locker)
			{
				AssertLoaded();
				// Matching is by ID only. An unknown ID adds a new row and stores the caller's own
				// object in ServerList. A known ID copies the fields onto the cached object and
				// its row.
				foreach(ConfigServer cs in ServerList)
				{
					if(cs.ID == serverIn.ID)
					{
						current = cs;
						break;
					}
				}

				DataTable dt = ConfigDataSet.Tables["RemoteServer"];
				if(current==null)
				{
					DataRow dr = dt.NewRow();
					dr["ServerID"] = serverIn.ID;
					dr["IP"] = serverIn.IP;
					dr["ServerName"] = serverIn.Name;
					dr["ServiceKey"] = serverIn.ServiceKey;

					dt.Rows.Add(dr);
					ServerList.Add(serverIn);
				}
				else
				{
					DataRow[] drs = dt.Select(string.Format("ServerID={0}",serverIn.ID));
					DataRow dr = drs[0];
					dr["IP"] = serverIn.IP;
					dr["ServerName"] = serverIn.Name;
					dr["ServiceKey"] = serverIn.ServiceKey;

					current.ID = serverIn.ID;
					current.IP = serverIn.IP;
					current.Name = serverIn.Name;
					current.ServiceKey = serverIn.ServiceKey;
				}
				Save();
			}
		}



		public static ConfigSite[] GetAllSites()
		{
			ConfigSite[] ret;
			lock(Locker)
			{
				AssertLoaded();
				ret = (ConfigSite[]) SiteList.ToArray(typeof(ConfigSite));
			}
			return ret;
		}

		/// <summary>
		/// Remove a ConfigSite
		/// also removes the cached file
		/// </summary>
		public static void DeleteSite(int SiteID)
		{
			ConfigSite item = null;
			lock(Locker)
			{
				AssertLoaded();
				foreach(ConfigSite cs in SiteList)
				{
					if(cs.ID == SiteID)
					{
						item = cs;
						break;
					}
				}
				if(item != null)
				{
					DataTable dt = ConfigDataSet.Tables["Site"];
					DataRow[] drs = dt.Select(string.Format("SiteID={0}",SiteID));
					DataRow dr = drs[0];
					dr.Delete();
					SiteList.Remove(item);
					Save();

					// The per-site config file is named from SiteConfigFileFormatString and the
					// site ID. It is dropped from XmlFileCache and deleted from disk, and any
					// error there is swallowed, so the site removal that was already saved stands.
					string ConfigFilename = string.Format(SiteConfigFile.SiteConfigFileFormatString, SiteID);
					try
					{
						XmlFileCache.Remove(ConfigFilename);
						System.IO.File.Delete(ConfigFilename);
					}
					catch{}
				}
			}
		}

		/// <summary>
		/// Add or update a site item
		/// </summary>
		public static void SaveSite(ConfigSite siteIn)
		{
			ConfigSite current = null;
			lock(Locker)
			{
				AssertLoaded();
				foreach(ConfigSite cs in SiteList)
				{
					if(cs.ID == siteIn.ID)
					{
						current = cs;
						break;
					}
				}

				DataTable dt = ConfigDataSet.Tables["Site"];
				if(current==null)
				{
					DataRow dr = dt.NewRow();
					dr["ServerID"] = siteIn.ServerID;
					dr["SiteName"] = siteIn.Name;
					dr["SiteID"] = siteIn.ID;

					dt.Rows.Add(dr);
					SiteList.Add(siteIn);

					// A new site also gets its own config file: AssertLoaded loads or creates it
					// for the ID and Save writes it, before the app config itself is saved.
					SiteConfigFile item = new SiteConfigFile();
					item.AssertLoaded(siteIn.ID);
					item.Save(siteIn.ID);
				}
				else
				{
					DataRow[] drs = dt.Select(string.Format("SiteID={0}",siteIn.ID));
					DataRow dr = drs[0];
					dr["ServerID"] = siteIn.ServerID;
					dr["SiteName"] = siteIn.Name;
					dr["SiteID"] = siteIn.ID;

					current.ID = siteIn.ID;
					current.ServerID = siteIn.ServerID;
					current.Name = siteIn.Name;
				}
				Save();
			}
		}

		public static int GetFreeSiteID()
		{
			ConfigSite[] existing;
			ArrayList ids;
			lock(Locker)
			{
				existing = ConfigSite.GetAll();
				ids = new ArrayList(existing.Length);
				foreach(ConfigSite site in existing)
					ids.Add(site.ID);
				ids.Sort();
			}
			// Returns one more than the highest existing ID, or 1 when there are none; gaps are
			// not reused, so IDs 1, 2 and 7 give 8.
			if(ids.Count == 0) return 1;
			return ((int) ids[ids.Count-1])+1;
		}

		public static int GetFreeServerID()
		{
			ConfigServer[] existing;
			ArrayList ids;
			lock(Locker)
			{
				existing = ConfigServer.GetAll();
				ids = new ArrayList(existing.Length);
				foreach(ConfigServer item in existing)
					ids.Add(item.ID);
				ids.Sort();
			}
			// Same rule as GetFreeSiteID, applied to server IDs.
			if(ids.Count == 0) return 1;
			return ((int) ids[ids.Count-1])+1;
		}
		public static void AddLocalHost()
		{
			int i = 1;
			bool found = false;
			// Does nothing if the loopback server was deleted earlier or is already configured.
			if(Settings.LocalHostDeleted) return;

			ConfigServer[] servers;
			lock(Locker)
			{
				servers = ConfigServer.GetAll();
				foreach(ConfigServer cs in servers)
				{
					if(cs.IP == "127.0.0.1") return;
				}

				// Unlike GetFreeServerID, this picks the smallest unused ID from 1 upward: with
				// IDs 1, 2 and 4, the loop tries 1, 2 and 3 and uses 3.
				while(!found)
				{
					found = true;
					foreach(ConfigServer cs in servers)
					{
						if(cs.ID == i)
						{
							found = false;
							break;
						}
					}
					if(found)
					{
						ConfigServer current = new ConfigServer();
						current.ID = i;
						current.IP = "127.0.0.1";
						current.Name = "localhost";
						current.ServiceKey = ConfigServer.CreateKey();

						DataTable dt = ConfigDataSet.Tables["RemoteServer"];
						DataRow dr = dt.NewRow();
						dr["ServerID"] = current.ID;
						dr["IP"] = current.IP;
						dr["ServerName"] = current.Name;
						dr["ServiceKey"] = current.ServiceKey;

						dt.Rows.Add(dr);
						ServerList.Add(current);
						Save();
					}
					else i++;
				}
			}
		}
	}

}
