using System;
using System.Threading;
using System.Reflection;

using SSC = SmarterStats.Config;
using SSData = SmarterStats.Data;

namespace SSWeb.HelperClasses.Threads
{
    /// <summary>
    /// Background thread that checks whether the remote services run the same version as the web interface.
    /// </summary>
    public class CheckRemoteServiceVersions : BackgroundProcessThread
    {
        public bool HasMismatches = false;

        private static object mainobjectlocker = new Object();
        private static CheckRemoteServiceVersions mainobject = null;

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected CheckRemoteServiceVersions()
            : base()
        {
            Name = "CheckRemoteServiceVersions";
        }

        /// <summary>
        /// Returns an instance of the CheckRemoteServiceVersions and creates one if needed
        /// </summary>
        /// <returns></returns>
        public static CheckRemoteServiceVersions GetInstance()
        {
            // Creation and lookup share one lock so concurrent callers always get the same single
            // instance.
            lock (mainobjectlocker)
            {
                if (mainobject == null)
                {
                    mainobject = new CheckRemoteServiceVersions();
                }
                return mainobject;
            }
        }

        /// <summary>
        /// Thread function entry point
        /// </summary>
        protected override ThreadStart TS
        {
            get 
            {
                return new ThreadStart(ThreadFunc);
            }
        }

        private void ThreadFunc()
        {
            // The flag is cleared at the start of each run, so a reader polling it mid-run can see
            // false before the servers are checked.
            HasMismatches = false;
            System.Threading.Thread.Sleep(3 * 1000); //sleep a few seconds to ensure non collision with center the initial creation

            SmarterStats.Config.ConfigServer[] cfgs = SmarterStats.Config.ConfigServer.GetAll();
            foreach (SmarterStats.Config.ConfigServer server in cfgs)
            {
                try
                {
                    string SQL = "select * from version_info";
                    System.Data.DataTable dt = ServiceCommunication.ExecuteQuery(server.IP, SQL, 60000).TableData;
                    // Only the first row of version_info is read; an empty table throws and the
                    // server is skipped by the catch below.
                    System.Version verDB = new System.Version(dt.Rows[0]["Version"].ToString());

                    System.Version verApp = Assembly.GetExecutingAssembly().GetName(false).Version;

                    if (verDB.ToString(3) != verApp.ToString(3))
                    {
                        HasMismatches = true;
                        // One mismatch is enough to set the flag, so the remaining servers are not
                        // queried.
                        break;
                    }
                }
                catch { }
            }
        }
    }
}
