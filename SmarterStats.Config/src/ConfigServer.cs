namespace SmarterStats.Config
{
	using System;

	///-------------------------------------------------------------
	/// <summary>
	/// The server class configuration settings
	/// </summary>
	///-------------------------------------------------------------
	public class ConfigServer : System.IComparable
	{
		#region Instance constructor
		///-------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		///-------------------------------------------------------------
		public ConfigServer()
		{
		}
		#endregion

		#region CompareTo
		///-------------------------------------------------------------
		/// <summary>
		/// check if two objects are the same
		/// </summary>
		/// <returns>the name comparison value</returns>
		///-------------------------------------------------------------
		public int CompareTo(object obj)
		{
			// Orders servers by Name with the culture-sensitive string comparison; obj must be a
			// ConfigServer, otherwise the cast throws, and a null Name throws too.
			return this.Name.CompareTo(((ConfigServer)obj).Name);
		}
		#endregion

		#region ToString()
		///-------------------------------------------------------------
		/// <summary>
		/// convert to a string!
		/// </summary>
		/// <returns>a comma delimited string of the server settings</returns>
		///-------------------------------------------------------------
		public override string ToString()
		{
			// Field order is ID, IP, Name, ServiceKey and must match Parse. Only Name is
			// pipe-encoded, so an IP or ServiceKey that contains a comma would shift the fields
			// when read back.
			return string.Format("{0},{1},{2},{3}", 
				this.ID, this.IP, 
				DataHelper.EnPipe(this.Name), 
				this.ServiceKey);
		}
		#endregion

		#region Parse(string val)
		///-------------------------------------------------------------
		/// <summary>
		/// This parses the string and sets local internal properties.
		/// </summary>
		/// <param name="val">the comma delimited server string</param>
		///-------------------------------------------------------------
		public void Parse(string val)
		{
			string[] sa = val.Split(new char[] { ',' }, 4);
			
			// int.Parse throws FormatException on a non-numeric ID, so a malformed server line
			// fails the whole parse.
			this.ID = int.Parse(sa[ 0 ]);
			this.IP = sa[ 1 ];
			// Reverses the EnPipe applied in ToString, so a name that holds commas survives the
			// round trip.
			this.Name = DataHelper.DePipe(sa[ 2 ]);
			this.ServiceKey = sa[ 3 ];
		}
		#endregion

		#region CreateKey
		///-------------------------------------------------------------
		/// <summary>
		/// creat a server service key
		/// </summary>
		/// <returns>the string of XXXXXXXX-XXXXXXXX</returns>
		///-------------------------------------------------------------
		public static string CreateKey()
		{
			// Eight random bytes give two 32-bit halves, one for each hex group of the key.
			byte[] bytes = new byte[8];
			using(System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			// Masking with int.MaxValue clears the sign bit, so each half lies in 0..0x7FFFFFFF
			// and X8 always prints exactly eight digits. Bytes reading as 0xFFFFFFFF become
			// 7FFFFFFF, so the first digit of each group is never above 7.
			int a = BitConverter.ToInt32(bytes, 0) & int.MaxValue;
			int b = BitConverter.ToInt32(bytes, 4) & int.MaxValue;

			return string.Format("{0:X8}-{1:X8}", a, b);
		}
		#endregion

		#region GetAll
		///-------------------------------------------------------------
		/// <summary>
		/// returns all servers
		/// </summary>
		/// <returns>all servers</returns>
		///-------------------------------------------------------------
		public static ConfigServer[] GetAll()
		{
			return AppConfigFile.GetAllServers();
		}
		#endregion

		#region ServerIDExists
		///-------------------------------------------------------------
		/// <summary>
		/// this functions is to determine if the ServerID field already exists
		/// </summary>
		/// <param name="ServerID">ID of server</param>
		///-------------------------------------------------------------
		public static bool ServerIDExists(int ServerID)
		{
			// Reads the full server list on every call, so the cost grows with the number of
			// servers.
			ConfigServer[] configServers = AppConfigFile.GetAllServers();

			foreach(ConfigServer config in configServers)
			{
				if(config.ID == ServerID)
					return true;
			}
			
			return false;
		}
		#endregion

		#region ServerIPExists
		///-------------------------------------------------------------
		/// <summary>
		/// This function determines whether the specified ip address exists
		/// in the app.config yet.
		/// </summary>
		/// <param name="ServerIP">the ip address to check</param>
		/// <returns>a bool if it exists</returns>
		///-------------------------------------------------------------
		public static bool ServerIPExists(string ServerIP)
		{
			ConfigServer[] configServers = AppConfigFile.GetAllServers();
			
			foreach(ConfigServer config in configServers)
			{
				// Ordinal, case-sensitive comparison with no trimming, so differently written
				// forms of the same address count as different IPs. A server with a null IP would
				// throw here.
				if(config.IP.Equals(ServerIP))
					return true;
			}

			return false;
		}
		#endregion

		#region GetOne
		///-------------------------------------------------------------
		/// <summary>
		/// This function gets a specific server by its id
		/// </summary>
		/// <param name="ServerID">the numeric id</param>
		/// <returns>a filled config server object</returns>
		///-------------------------------------------------------------
		public static ConfigServer GetOne(int ServerID)
		{
			// The first server with a matching ID wins; null is returned when none matches, so
			// callers must check.
			ConfigServer[] configServers = AppConfigFile.GetAllServers();
			
			foreach(ConfigServer config in configServers)
			{
				if(config.ID == ServerID)
					return config;
			}
		
			return null;
		}
		#endregion

		#region Delete
		///-------------------------------------------------------------
		/// <summary>
		/// Basically deletes a server from the config file.
		/// </summary>
		/// <param name="ServerID">the numeric id to delete</param>
		///-------------------------------------------------------------
		public static void Delete(int ServerID)
		{
			AppConfigFile.DeleteServer(ServerID);
		}
		#endregion

		#region Save
		///-------------------------------------------------------------
		/// <summary>
		/// Saves the settings to both the ext. file and its local variables.
		/// </summary>
		///-------------------------------------------------------------
		public int Save()
		{
			// Returns this.ID after saving and does not allocate an ID here; callers needing a new
			// one use GetFreeServerID first.
			AppConfigFile.SaveServer(this);
			return this.ID;
		}
		#endregion 



		#region GetSites
		///-------------------------------------------------------------
		/// <summary>
		/// returns all the sites existing for this server.
		/// </summary>
		///-------------------------------------------------------------
		public ConfigSite[] GetSites()
		{
			return ConfigSite.GetAllForServer(this.ID);
		}
		#endregion


		#region AddLocalHost()
		/// <summary>
		/// Adds localhost as a server to the default sites - 
		/// used in first time operation
		/// </summary>
		public static void AddLocalHost()
		{
			AppConfigFile.AddLocalHost();
		}
		#endregion

		#region GetFreeServerID
		/// <summary>
		/// Gets an available free server id
		/// </summary>
		public static int GetFreeServerID()
		{
			return AppConfigFile.GetFreeServerID();
		}
		#endregion


		#region Globals
		///-------------------------------------------------------------
		/// <summary>The unique id for this server</summary>
		///-------------------------------------------------------------
		public int ID;

		///-------------------------------------------------------------
		/// <summary>The name for this server</summary>
		///-------------------------------------------------------------
		public string Name = string.Empty;

		///-------------------------------------------------------------
		/// <summary>The ip for this server</summary>
		///-------------------------------------------------------------
		public string IP = string.Empty;
		
		///-------------------------------------------------------------
		/// <summary>the servies key for this server</summary>
		///-------------------------------------------------------------
		public string ServiceKey = string.Empty;
		#endregion
	}
}
