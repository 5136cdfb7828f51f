/*
 * Lists the subdirectories under a path on a remote server by running a directory-listing query
 * through the server's service connection. Each returned row becomes a RemoteServerDirectory, with
 * duplicates removed by folder name without regard to case. The base class and its two subclasses
 * differ only in the icon file name that GetImageFile returns.
 */
using System;
using System.Collections.Generic;

namespace SSWeb.HelperClasses
{
    public class RemoteServerResource
    {
        /// <summary>
        /// Returns null when any step throws, including a failed server lookup. An empty array
        /// means the query worked but found no subdirectories.
        /// </summary>
        public static RemoteServerResource[] GetDirectoryElements(int serverID, string parentPath)
        {
            SmarterStats.Config.ConfigServer theServer = SmarterStats.Config.ConfigServer.GetOne(serverID);
            List<RemoteServerResource> res = new List<RemoteServerResource>();
            Dictionary<string, int> addedDirectories = new Dictionary<string, int>();
            try
            {
                // Spaces become '?' and single quotes are doubled for the SQL literal, e.g. "C:\My
                // Logs" becomes "C:\My?Logs".
                string filterDir = parentPath.Replace(" ", "?").Replace("'", "''");
                string sql = String.Format("select * from get_directory_list_with_files('{0}', '{1}')", theServer.ServiceKey, filterDir);
                System.Data.DataTable results = ServiceCommunication.ExecuteQuery(theServer.IP, sql, 10000).TableData;

                foreach (System.Data.DataRow row in results.Rows)
                {
                    string path = (string)row["path"];
                    string folder = (string)row["folder"];
                    // The folder name is marked as seen before the folder check. So if a file and
                    // a later folder share a name in any case, only the first row is considered.
                    if (!addedDirectories.ContainsKey(folder.ToLowerInvariant()))
                    {
                        RemoteServerResource newResource = null;
                        addedDirectories[folder.ToLowerInvariant()] = 1;
                        // The ".", ".." and "..." entries and rows that are not folders are
                        // skipped, so only directories are returned.
                        if (folder != "." && folder != ".." && folder != "..." && (bool)row["isFolder"])
                        {
                            newResource = new RemoteServerDirectory();
                            newResource.Name = folder;
                            newResource.FullPath = path;
                            res.Add(newResource);
                        }
                    }
                }
                return res.ToArray();
            }
            catch { return null; }
        }

        public string FullPath = "";
        public string Name = "";

        /// <summary>
        /// Subclasses override this; directories return an empty name and files "file.gif".
        /// </summary>
        public virtual string GetImageFile()
        {
            return "file.gif";
        }
    }

    public class RemoteServerDirectory : RemoteServerResource
    {
        public override string GetImageFile()
        {
            return "";
        }
    }

    public class RemoteServerFile : RemoteServerResource
    {
        public override string GetImageFile()
        {
            return "file.gif";
        }
    }
}
