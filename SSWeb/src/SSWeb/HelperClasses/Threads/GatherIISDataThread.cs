/*
 * Runs a background query that asks a remote server for its IIS site list and stores one IISData
 * per returned row in results. GetInstance keeps at most one instance per server IP in a static
 * table under a lock, so callers using the same IP share its Status, PercentageDone and results.
 * ClearInstance aborts that instance and removes it from the table. ThreadFunc reports progress
 * through the inherited status fields and ends with Success or Problem.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SmarterStats;

namespace SSWeb.HelperClasses.Threads
{
    public class GatherIISDataThread : BackgroundProcessThread
    {
        #region Members

        protected string ServerIP = "";
        protected string ServerVerificationKey = "";
        public System.Collections.ArrayList results = new System.Collections.ArrayList();

        private static System.Collections.Hashtable mainobject
            = new System.Collections.Hashtable();

        public class IISData
        {
            public string SiteID = "";
            public string SiteName = "";
            public string DefaultDocs = "";
            public string LogPath = "";
            public string HostHeaders = "";
        }

        #endregion

        #region Constructors/Destructor/GetInstance

        protected GatherIISDataThread(string IP, string verifyKey)
        {
            ServerIP = IP;
            ServerVerificationKey = verifyKey;
            Name = "GatherIISDataThread_" + ServerIP;
        }

        /// <summary>
        /// An existing instance is returned as is, so a later call with a different verifyKey keeps
        /// the key given first.
        /// </summary>
        public static GatherIISDataThread GetInstance(string IP, string verifyKey)
        {
            lock (mainobject.SyncRoot)
            {
                if (mainobject[IP] == null)
                {
                    GatherIISDataThread ct = new GatherIISDataThread(IP, verifyKey);
                    mainobject[IP] = ct;
                }
                return (GatherIISDataThread)mainobject[IP];
            }
        }

        public static void ClearInstance(string IP)
        {
            lock (mainobject.SyncRoot)
            {
                if (mainobject[IP] != null)
                    ((GatherIISDataThread)mainobject[IP]).Abort();
                mainobject.Remove(IP);
            }
        }

        #endregion

        #region Member Functions
        protected override System.Threading.ThreadStart TS
        {
            get { return new System.Threading.ThreadStart(ThreadFunc); }
        }

        private void ThreadFunc()
        {
            Status = "Retrieving";
            PercentageDone = 0;
            results.Clear();

            try
            {
                // A null key becomes empty, and single quotes are doubled for the SQL literal, so
                // a'b is sent as a''b. The value 60000 is passed as the timeout argument.
                string safeKey = (ServerVerificationKey ?? "").Replace("'", "''");
                DataTable dt = ServiceCommunication.ExecuteQuery(ServerIP, "select * from get_iis_site_info('" + safeKey + "')", 60000).TableData;
                DataRow dr;
                Status = "Examining";
                PercentageDone = 50;
                IISData id;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];
                    id = new IISData();
                    // ToString turns DBNull into an empty string, so null values give empty
                    // fields. A column missing from the result throws and ends the run as Problem.
                    id.SiteID = dr["SiteID"].ToString();
                    id.SiteName = dr["SiteName"].ToString();
                    id.DefaultDocs = dr["DefaultDocs"].ToString();
                    id.LogPath = dr["LogPath"].ToString();
                    id.HostHeaders = dr["HostHeaders"].ToString();
                    results.Add(id);
                }

                Status = "Success";
                PercentageDone = 100;
            }
            catch (Exception)
            {
                // Rows added before the failure stay in results, because the list is cleared only
                // at the start of a run.
                Status = "Problem";
                PercentageDone = 100;
            }
        }
        #endregion
    }
}
