namespace SSWeb.Admin
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Threading;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using SSWeb.HelperClasses;
	using EvbeDex.Common;
	using SmarterStats.Interface;
	using SmarterStats.Config;

	/// <summary>
	/// Status thread operations - uses hashtable due to speed requirements
	/// Change to class-based and locking if this ever needs to support
	/// number of items higher than the amount of connections 
	/// default is 10 per connection - which in ASP.Net is set to 12 max
	/// </summary>
	public class ThreadOps
	{
		/// <summary>
		/// Set again before the results are read. Worker threads also read and write it without
		/// locking.
		/// </summary>
		static bool first = true;
		/// <summary>
		/// The table is static, so entries written by one call are still present on later calls and
		/// visible to them.
		/// </summary>
		protected static Hashtable results = new Hashtable();
		public static DataTable GetStatus(ConfigServer[] arr)
		{
			// Get info across all running servers
			DataTable dt = new DataTable("data");
			DataRow dr;
			dt.Columns.Add("ServerID", typeof(int));
			dt.Columns.Add("ServerName");
			dt.Columns.Add("Version", typeof(string));
			dt.Columns.Add("BuildDate", typeof(long));
			dt.Columns.Add("BuildDateString");
			ArrayList l = new ArrayList();

			// Do thread work in parallel
			foreach (ConfigServer cs in arr)
			{
				Thread t = new Thread(new ThreadStart(DoWork));
				// The thread name carries "ID|IP" to DoWork. DoWork splits on the first '|' only,
				// so any further '|' stays part of the IP.
				t.Name = cs.ID + "|" + ConfigServer.GetOne(cs.ID).IP;
				l.Add(t);
				t.Start();
			}

			bool waitSuccess = false;
			// Wait for them to complete - but use 65 seconds max, since that's how long web control exchange uses
			DateTime dtWaitTotal = DateTime.Now.AddSeconds(65.0);
			// Polling stops once every thread has finished. It sleeps 50 ms only while some thread
			// is still alive.
			while (DateTime.Now.Ticks < dtWaitTotal.Ticks)
			{
				bool bAllCompleted = true;
				foreach (Thread t in l)
				{
					if (t.IsAlive)
					{
						bAllCompleted = false;
						System.Threading.Thread.Sleep(50);
						break;
					}
				}
				if (bAllCompleted)
				{
					waitSuccess = true;
					break;
				}
			}

			if (!waitSuccess)
			{
				foreach (Thread t in l)
				{
					try
					{
						// Threads still running after the deadline are aborted. Their results
						// never get added to the table.
						t.Abort();
					}
					catch
					{
						// Ignore exception since we don't want to kill a server with the info now.
					}
				}
			}

			// Build data table out from results
			first = true;
			foreach (ConfigServer cs in arr)
			{
				dr = dt.NewRow();
				dr["ServerID"] = cs.ID;
				dr["ServerName"] = cs.Name;
				// A server with no entry gets null version and build date columns.
				if (results[cs.ID] == null)
				{
					dr["Version"] = DBNull.Value;
					dr["BuildDate"] = DBNull.Value;
					dr["BuildDateString"] = DBNull.Value;
				}
				else
				{
					Hashtable h = (Hashtable)results[cs.ID];
					if (h["Version"] == null)
						dr["Version"] = DBNull.Value;
					else
						dr["Version"] = h["Version"].ToString();

					// BuildDate is used only when it is a long, which is treated as a UTC Windows
					// file time.
					if (h["BuildDate"] is long)
					{
						dr["BuildDate"] = (long)h["BuildDate"];
						DateTime dtC = System.DateTime.FromFileTimeUtc((long)h["BuildDate"]);
						dr["BuildDateString"] = dtC.ToString("d");
					}
					else
					{
						dr["BuildDate"] = DBNull.Value;
						dr["BuildDateString"] = DBNull.Value;
					}
				}
				dt.Rows.Add(dr);
			}

			return dt;
		}

		protected static void DoWork()
		{
			// Parse out name
			string[] splits = Thread.CurrentThread.Name.Split(new char[] { '|' }, 2);
			string serverID = splits[0];
			string IP = splits[1];

			if (first && serverID != "2")
			{
				first = false;
			}

			// Get the information
			Hashtable h = new Hashtable();
			try
			{
				string query = @"select * from version_info";
				// The 60-second query timeout is meant to finish within the caller's 65-second
				// wait.
				DataTable dt = ServiceCommunication.ExecuteQuery(IP, query, 60 * 1000).TableData;

				// An empty result or a failed query throws here. The exception is swallowed and an
				// empty hashtable is stored, which gives null columns.
				h["Version"] = dt.Rows[0]["Version"];
				h["BuildDate"] = dt.Rows[0]["BuildDate"];
			}
			catch (Exception)
			{
				// No real way to handle this well yet.
			}

			// Save the result in the hash
			try
			{
				// Worker threads add entries concurrently, so access goes through SyncRoot.
				lock (results.SyncRoot)
				{
					// Any earlier entry for this ID is replaced with the latest result.
					results[Convert.ToInt32(serverID)] = h;
				}
			}
			catch
			{
				// We don't care if a connection goes unaccounted for
			}
		}
	}
}
