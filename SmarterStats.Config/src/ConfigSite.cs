/*
 * Represents one configured site (ID, owning server ID and trimmed name) and provides static
 * lookups that filter the array returned by AppConfigFile.GetAllSites. Instances sort by name and
 * serialize to a comma-separated line. Pause, Disable and Run move a site's CurrentAction between
 * running (empty), paused and disabled.
 */
using System;
using System.Collections;

namespace SmarterStats.Config
{
	public class ConfigSite : IComparable
	{
		public int ID;
		public int ServerID;
		protected string _name = string.Empty;
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				// Because the value is trimmed, a null name throws, and stored names never carry
				// surrounding spaces.
				this._name = value.Trim();
			}
		}


		public ConfigSite() : base()
		{
		}

		public int CompareTo(object obj)
		{
			return this.Name.CompareTo(((ConfigSite)obj).Name);
		}
		public override string ToString()
		{
			return string.Format("{0},{1},{2}",ServerID, ID, DataHelper.EnPipe(Name));
		}

		public void Parse(string val)
		{
			// Splitting into at most three parts keeps any remaining commas in the name part; for
			// example, "3,12,Main site" gives ServerID 3 and ID 12, and the third part goes to
			// DePipe.
			string[] parts = val.Split(new char[] {','},3);

			this.ServerID = int.Parse(parts[0]);
			this.ID = int.Parse(parts[1]);
			this.Name = DataHelper.DePipe(parts[2]);
		}

		public void Save()
		{
			AppConfigFile.SaveSite(this);
		}

		public static void Delete(int SiteID)
		{
			AppConfigFile.DeleteSite(SiteID);
		}

		public static ConfigSite[] GetAllForServer(int ServerID)
		{
			ArrayList list = new ArrayList();
			ConfigSite[] items = AppConfigFile.GetAllSites();
			for(int i=0;i<items.Length;i++)
			{
				if(items[i].ServerID == ServerID)
					list.Add(items[i]);
			}
			list.Sort();
			return (ConfigSite[]) list.ToArray(typeof(ConfigSite));
		}
		public static ConfigSite[] GetAll()
		{
			return AppConfigFile.GetAllSites();
		}


		public static ConfigSite GetOne(int SiteID)
		{
			ConfigSite[] items = AppConfigFile.GetAllSites();
			for(int i=0;i<items.Length;i++)
			{
				if(items[i].ID == SiteID)
					return items[i];
			}
			return null;
		}

		public static ConfigSite GetOneByName(string Name)
		{
			Name = Name.Trim();
			ConfigSite[] sites = AppConfigFile.GetAllSites();
			for(int i=0;i<sites.Length;i++)
			{
				// Case-insensitive match on the trimmed name; the first match wins.
				if(String.Compare(sites[i].Name,Name,true) == 0)
					return sites[i];
			}
			return null;
		}

		public ConfigServer GetServer()
		{
			return ConfigServer.GetOne(this.ServerID);
		}
		public ConfigUser[] GetUsers()
		{
			return ConfigUser.GetAllForSite(this.ID);
		}

		public ConfigSiteSettings GetSiteSettings()
		{
			return ConfigSiteSettings.GetOne(this.ID);
		}


		/// <summary>
		/// Pausing is allowed only from the running state (empty CurrentAction); pausing again
		/// returns without saving.
		/// </summary>
		public static void Pause(int SiteID)
		{
			ConfigSiteSettings set = ConfigSiteSettings.GetOne(SiteID);
			if(set == null) throw new Exception("Site not found");
			if(set.CurrentAction == "paused")return;
			if(set.CurrentAction != "") throw new Exception("Site cannot be paused because it is currently " + set.CurrentAction);
			set.CurrentAction = "paused";
			set.Save();
		}
		public static void Disable(int SiteID)
		{
			ConfigSiteSettings set = ConfigSiteSettings.GetOne(SiteID);
			if(set == null) throw new Exception("Site not found");
			if(set.CurrentAction == "disabled")return;
			// Disabling is allowed from running or paused.
			if(set.CurrentAction != "" && set.CurrentAction != "paused") throw new Exception("Site cannot be disabled because it is currently " + set.CurrentAction);
			set.CurrentAction = "disabled";
			set.Save();
		}
		public static void Run(int SiteID)
		{
			ConfigSiteSettings set = ConfigSiteSettings.GetOne(SiteID);
			if(set == null) throw new Exception("Site not found");
			if(set.CurrentAction == "")return;
			// Any CurrentAction other than empty, paused or disabled means work is in progress, so
			// Run refuses.
			if(set.CurrentAction != "paused" && set.CurrentAction != "disabled") throw new Exception("Site is already processing");
			set.CurrentAction = "";
			set.Save();
		}

		public static int GetFreeSiteID()
		{
			return AppConfigFile.GetFreeSiteID();
		}
	}
}
