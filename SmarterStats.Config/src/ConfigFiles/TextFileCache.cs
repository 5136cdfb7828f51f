using System;
using System.Collections;
using System.Collections.Specialized;

namespace SmarterStats.Config.ConfigFiles
{
	/// <summary>
	/// Caching mechansim for TextFileCacheItems.  TextFileCache respects a maximum file count (MAX_CACHE_FILES) and
	/// maximum prospective CacheSize (MAX_CACHE_SIZE)-  Whenever the txt file cache gets too big, the least recently
	/// hit TextFileCacheItem object is freed up.
	/// </summary>
	public class TextFileCache : IDisposable
	{
		/// <summary>
		/// The maximum prospective TextFileCacheItem size  for this cache (that is, the total size of all files that the 
		/// cacheitem thinks it occupies).  Since the smarterstats engine is generally used where there is only one file 
		/// loaded at a time, this limit is set to 5mb, which also happens to be the size of an average log file.
		/// </summary>
		public const int MAX_CACHE_SIZE = 5242880;

		/// <summary>
		/// The maximum number of files in TextFileCache. the actual size may exceed the number at times, but 
		/// no more than MAX_CACHE_FILES files will ever be loaded for longer than one iteration.
		/// </summary>
		public const int MAX_CACHE_FILES = 500;

		/// <summary>
		/// How many calls to Load() must be made before the cache is cleaned.  the higher this is,
		/// the "greedier" the cache will be about keeping cached files active.
		/// </summary>
		public const int ITERATIONS_BEFORE_CLEANUP = 20;

		protected static int CurrentIterations=0;
		protected static int CurrentCacheSize=0;
		protected static object Locker = new object();
		/// <summary>
		/// Keys are compared case-insensitively, so paths that differ only in case share one entry.
		/// </summary>
		protected static Hashtable CacheTable = Hashtable.Synchronized(CollectionsUtil.CreateCaseInsensitiveHashtable(MAX_CACHE_FILES));


		protected TextFileCache(){}

		/// <summary>
		/// Removes a TextFileCacheItem from cache and frees all resources associated with the object.
		/// </summary>
		/// <param name="TextFilename">The name of the file that is currently in cache.</param>
		public static void Remove(string TextFilename)
		{
			lock(Locker)
			{
				TextFileCacheItem tci = (TextFileCacheItem)CacheTable[TextFilename];
				if(tci!=null){CurrentCacheSize-=tci.CacheSize;tci.Close();}
				CacheTable.Remove(TextFilename);
			}
		}

		/// <summary>
		/// Primary caching method- call this to grab a TextFileCacheItem for a specified file.  If the file is not already
		/// loaded, it will be loaded and added to cache.
		/// </summary>
		/// <param name="TextFilename">The name of a file.  The file does not have to exist.</param>
		/// <param name="UseWatcher">whether or not the system should use LastSaveTime, which 
		/// is the .net filewatcher, or LazyDisk, which makes the filesystem determine if the file is
		/// in sync on each disk access.</param>
		/// <returns>A cached (if necessary, loaded) TextFileCacheItem </returns>
		public static TextFileCacheItem Load(string TextFilename,bool UseWatcher)
		{
			TextFileCacheItem tci = null;
			lock(Locker)
			{
				if(CacheTable.ContainsKey(TextFilename))
				{
					//file might have expired
					tci = (TextFileCacheItem)CacheTable[TextFilename];
					tci.Load();
				}
				else
				{
					//load for first time
					tci = new TextFileCacheItem(TextFilename, UseWatcher);
					CacheTable[TextFilename] = tci;
					CurrentCacheSize+=tci.CacheSize;
				}

				CurrentIterations++;
				// Cleanup runs on every 21st call, because the counter must go above 20.
				if(CurrentIterations > ITERATIONS_BEFORE_CLEANUP)
				{
					CurrentIterations=0;
					CleanCache();
				}
			}
			return tci;
		}

		/// <summary>
		/// Clears and frees cache
		/// </summary>
		public void Dispose()
		{
			lock(Locker)
			{
				foreach(TextFileCacheItem txci in CacheTable.Values)
				{
					txci.Close();
				}
				CacheTable.Clear();
				CurrentCacheSize=0;
			}
		}

		/// <summary>
		/// Checks cache size and file count to ensure that all limits are respected.  
		/// </summary>
		public static void CleanCache()
		{
			int count_delta=0;
			long size_delta=0; 

			// Either limit being exceeded triggers eviction, oldest LastHit first, until both are
			// met or the table is empty.
			count_delta=CacheTable.Count - MAX_CACHE_FILES;
			size_delta = CurrentCacheSize - MAX_CACHE_SIZE;

			while(CacheTable.Count > 0 && (count_delta>0 || size_delta >0))
			{
				string purge_filename;
				DateTime purge_date;
				TextFileCacheItem purge_tci=null;
				TextFileCacheItem current_tci;
				int purge_size;

				purge_size=0;
				purge_filename = string.Empty;;
				purge_date = DateTime.MaxValue;

				//find least recently accessed file
				foreach(string currentname in CacheTable.Keys)
				{
					current_tci= (TextFileCacheItem)CacheTable[currentname];
					if(current_tci.LastHit < purge_date)
					{
						purge_tci = current_tci;
						purge_filename = currentname;
						purge_date = current_tci.LastHit;
						purge_size = current_tci.CacheSize;
					}
				}

				// An empty name means no entry was older than MaxValue, so nothing is left to
				// evict.
				if(purge_filename.Length==0){break;}
				if(purge_tci==null){return;}
				purge_tci.Close();
				CacheTable.Remove(purge_filename);
				CurrentCacheSize-=purge_size;
				count_delta--;
				size_delta-=purge_size;
			}
		}
	}
}
