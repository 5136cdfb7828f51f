using System;
using System.Collections;
using System.Collections.Specialized;

namespace SmarterStats.Config
{
	/// <summary>
    /// Simple XML caching system.  Loads various XML files (XML data and XSD schema)
    /// and stores them in a collection.  Future attempts to load the same XML data and schema
    /// will return the cached objects instead of going to disk.
	/// </summary>
	public class XmlFileCache : IDisposable 
	{
		/// <summary>
		/// Maximum size, in bytes, for cache
		/// </summary>
		public const int MAX_CACHE_SIZE			= 5 * (1024 * 1024);  // 5 MB

		/// <summary>
		/// Maximum number of XML files to load into the cache
		/// </summary>
		public const int MAX_CACHE_FILES		= 50;

		/// <summary>
		/// Number of times Load() method is called before 
		/// code attempts to clean the cache (If it's too large)
		/// </summary>
		public const int ITERATIONS_BEFORE_CLEANUP	= 20;

		/// <summary>
		/// Tracks number of iterations Load() method has been called
		/// </summary>
		protected static int CurrentIterations	= 0;

		/// <summary>
		/// Tracks number of bytes 
		/// </summary>
		protected static int CurrentCacheSize	= 0;

		/// <summary>
		/// Object used to lock
		/// </summary>
		public static object Locker				= "XmlFileCache.Locker";

		/// <summary>
		/// Default (static) instance of XML file cache
		/// </summary>
		public static Hashtable CacheTable		= Hashtable.Synchronized(CollectionsUtil.CreateCaseInsensitiveHashtable(XmlFileCache.MAX_CACHE_FILES));

		/// <summary>
		/// Default constructor.  Hidden to prevent instansiation
		/// </summary>
		protected XmlFileCache() 
		{
		}

		/// <summary>
		/// Removes an item from the cache if it exists
		/// </summary>
		/// <param name="XmlFilename"></param>
		public static void Remove (string XmlFilename)
		{
			// Both the table lookup and the size adjustment happen under the lock so the running
			// byte total matches the entries in the table.
			XmlFileCacheEntry entry		= null;
			lock (XmlFileCache.Locker)
			{
				entry					= (XmlFileCacheEntry)XmlFileCache.CacheTable[XmlFilename];
				if (entry != null)
				{
					// The size recorded when the entry was added is subtracted, keeping the
					// running total in step with the table.
					XmlFileCache.CurrentCacheSize	-= entry.CacheSize;
					entry.Close();
					XmlFileCache.CacheTable.Remove(XmlFilename);
				}
			}
		}

		/// <summary>
		/// Loads XML and schema files in a thread safe manner and stores the loaded instance in the cache.
		/// </summary>
		/// <param name="XmlFilename"></param>
		/// <param name="XsdFilename"></param>
		/// <returns></returns>
		public static XmlFileCacheEntry Load (string XmlFilename, string XsdFilename, bool UseFSW, bool LoadXMLFromResource)
		{
			XmlFileCacheEntry entry		= null;

			lock (XmlFileCache.Locker)
			{
				// A cached entry is reloaded through its own Load call rather than recreated, so
				// the entry object stays the same and its size is not added to the total again.
				if (XmlFileCache.CacheTable.ContainsKey(XmlFilename))
				{
					entry				= (XmlFileCacheEntry)XmlFileCache.CacheTable[XmlFilename];
					entry.Load();
				}
				else
				{
					entry				= new XmlFileCacheEntry(XmlFilename, XsdFilename, UseFSW, LoadXMLFromResource);
					XmlFileCache.CacheTable[XmlFilename]	= entry;

					// Only newly created entries add to the running byte total.
					XmlFileCache.CurrentCacheSize			+= entry.CacheSize;
				}
				// Cleanup runs on the 21st call after a reset, because the counter must exceed 20,
				// not reach it.
				XmlFileCache.CurrentIterations++;
				if (XmlFileCache.CurrentIterations > XmlFileCache.ITERATIONS_BEFORE_CLEANUP)
				{
					XmlFileCache.CurrentIterations			= 0;

					XmlFileCache.CleanCache();
				}
			}	
			return entry;
		}

		/// <summary>
		/// Closes off any open FileSystemWatchers and clears the cache
		/// </summary>
		public void Dispose ()
		{
			// Each entry is closed before the table is cleared so its open resources are released.
			lock (XmlFileCache.Locker)
			{
				foreach (XmlFileCacheEntry entry in XmlFileCache.CacheTable.Values)
				{
					entry.Close();
				}

				XmlFileCache.CacheTable.Clear();
				XmlFileCache.CurrentCacheSize = 0;
			}
		}

		/// <summary>
		/// Cleans up the cache so it doesn't get too large
		/// </summary>
		public static void CleanCache ()
		{
			// CleanCache does not take the lock itself; it is called from Load while the lock is
			// held.
			int itemsToRemove	= 0;
			long bytesToRemove	= 0;

			// A negative count here means the table is under the limit; for example 55 files gives
			// 5 to evict.
			itemsToRemove		= XmlFileCache.CacheTable.Count - XmlFileCache.MAX_CACHE_FILES;
			bytesToRemove		= XmlFileCache.CurrentCacheSize - XmlFileCache.MAX_CACHE_SIZE;

			// Each pass evicts the least recently hit entry until both the file count and the byte
			// total are within limits, or the table is empty.
			while (XmlFileCache.CacheTable.Count > 0 && (itemsToRemove > 0 || bytesToRemove > 0))
			{
				string filename			= null;
				DateTime oldestHit		= DateTime.MaxValue;
				XmlFileCacheEntry entry	= null;
				int bytesRemoved		= 0;
				XmlFileCacheEntry removeEntry	= null;
				
				bytesRemoved			= 0;
				filename				= String.Empty;
				oldestHit				= DateTime.MaxValue;
				foreach (string curFilename in XmlFileCache.CacheTable.Keys)
				{
					entry				= (XmlFileCacheEntry)XmlFileCache.CacheTable[curFilename];
					// The strict less-than keeps the first entry seen when hit times tie.
					if (entry.LastHit < oldestHit)
					{
						removeEntry		= entry;
						filename		= curFilename;
						oldestHit		= entry.LastHit;
						bytesRemoved	= entry.CacheSize;
					}
				}

				// An empty name means no entry had a hit time earlier than DateTime.MaxValue, so
				// nothing can be evicted and the loop stops.
				if (filename.Length == 0)
					break;

				if (removeEntry == null)
					return;

				removeEntry.Close();
				XmlFileCache.CacheTable.Remove(filename);
				XmlFileCache.CurrentCacheSize	-= bytesRemoved;

				itemsToRemove--;
				// One eviction can satisfy both limits, because the file count and the byte total
				// are reduced together.
				bytesToRemove		-= bytesRemoved;
			}
		}
	}
}
