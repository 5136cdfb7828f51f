namespace EvbeDex.Web
{
	#region Imports

	using System;
    using System.IO;
    using System.Web;
    using System.Web.Caching;

	#endregion

	/// <summary>
	/// Reads text files and keeps their contents in the runtime cache.
	/// </summary>
	public sealed class CacheHelper
	{
        /// <summary>
        /// Initializes a new instance of the CacheHelper class
        /// </summary>
        private CacheHelper()
        {
            // do nothing since we just have static methods
        }

        /// <summary>
        /// Reads the specified file as text.
        /// If it does not exist, then it is cached after getting added onto the system
        /// If it does exist, then we read from the cache
        /// </summary>
        /// <param name="virtualFileNamePath">The path of the file</param>
        /// <param name="minutesToCache">How long to cache the file if we haven't found</param>
        /// <returns>The contents of the file</returns>
        public static string GetTextFileVirtual(string virtualFileNamePath, int minutesToCache)
        {
            return GetTextFileAbsolute(HttpContext.Current.Server.MapPath(virtualFileNamePath), minutesToCache);
        }

        /// <summary>
        /// Reads the specified file as text.
        /// If it does not exist, then it is cached after getting added onto the system
        /// If it does exist, then we read from the cache
        /// </summary>
        /// <param name="absoluteFileNamePath">The path of the file</param>
        /// <param name="minutesToCache">How long to cache the file if we haven't found</param>
        /// <returns>The contents of the file</returns>
        public static string GetTextFileAbsolute(string absoluteFileNamePath, int minutesToCache)
        {
            // The suffix keeps these cache keys apart from other entries keyed by the bare path.
            string newHashKey = absoluteFileNamePath + "_1B0DD5DD88564bc095BAE1A2D79BA793";

            object fileData = null;

            // HttpRuntime.Cache is also reached outside a request, so this works in background
            // code too.
            if (HttpRuntime.Cache != null)
                fileData = HttpRuntime.Cache[newHashKey];

            if (fileData == null) // not in the cache, let's place it there
            {
                StreamReader sr = null;

                try
                {
                    // A missing file throws here and nothing gets cached; the reader is still
                    // closed in the finally block.
                    sr = new StreamReader(absoluteFileNamePath);
                    fileData = sr.ReadToEnd();

                    if (HttpRuntime.Cache != null)
                    {

                    // The file dependency drops the entry when the file changes; the sliding
                    // window drops it once it has gone unused for minutesToCache minutes, e.g. 10
                    // means ten idle minutes.
                    HttpRuntime.Cache.Insert(
                        newHashKey,
                        fileData,
                        new CacheDependency(absoluteFileNamePath),
                        DateTime.MaxValue,
                        new TimeSpan(0, 0, minutesToCache, 0, 0)
                        );
                    }
                }
                finally
                {
                    if (sr != null) sr.Close();
                }
            }

            return (string)fileData;
        }
	}
}
