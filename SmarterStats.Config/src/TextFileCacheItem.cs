using System;
using System.Web;
using System.IO;
using System.Web.SessionState;

namespace SmarterStats.Config
{
	///-------------------------------------------------------------
	/// <summary>
	/// A cached text file that is reloaded when it changes on disk
	/// </summary>
	///-------------------------------------------------------------
	public class TextFileCacheItem
	{
		/// <summary>
		/// Equals the length of the last loaded contents in characters, not bytes.
		/// </summary>
		public int CacheSize;

		///-------------------------------------------------------------
		/// <summary>
		/// Loads the file and optionally watches it for changes
		/// </summary>
		///-------------------------------------------------------------
		public TextFileCacheItem(string TextFilenameIn, bool WatchFile)
		{
			// The first load runs before the watcher exists, so it takes the ChangedOnDisk path
			// that starts out true.
			this.TextFilename = TextFilenameIn;
			this.Load();


			// If the watcher cannot be created (for example, a missing directory), the error is
			// swallowed and Load falls back to comparing timestamps.
			try
			{
				if(WatchFile)
				{
					fsw = new System.IO.FileSystemWatcher(
						System.IO.Path.GetDirectoryName(TextFilename),
						System.IO.Path.GetFileName(TextFilename));

					// Only changes to the last-write time raise events; a rename or delete does
					// not trigger a reload.
					fsw.NotifyFilter = System.IO.NotifyFilters.LastWrite;

					fsw.IncludeSubdirectories = false;
					fsw.Changed += new System.IO.FileSystemEventHandler(this.fsw_Changed);
					fsw.EnableRaisingEvents = true;
				}
			}
			catch
			{
				if(fsw != null)
					fsw.Dispose();

				fsw = null;
			}
		}
		///-------------------------------------------------------------
		/// <summary>
		/// Stops watching the file
		/// </summary>
		///-------------------------------------------------------------
		public void Close()
		{
			// After Close, fsw is null, so Load compares file timestamps itself on every call.
			if(fsw != null)
			{
				fsw.EnableRaisingEvents = false;
				fsw.Dispose();
				fsw = null;
			}
		}
		///-------------------------------------------------------------
		/// <summary>
		/// Reloads the file contents if the file changed on disk
		/// </summary>
		///-------------------------------------------------------------
		public void Load()
		{
			// Records the time of the request even when nothing needs reloading.
			this.LastHit = System.DateTime.Now;

			lock(this.Locker)
			{
				System.IO.StreamReader sr;

				// Polling is only used when there is no watcher; with a watcher, ChangedOnDisk is
				// set by the event instead.
				if(ChangedOnDisk == false && fsw == null &&
					System.IO.File.Exists(this.TextFilename))
				{

					DateTime currentWriteTime = System.IO.File.GetLastWriteTimeUtc(this.TextFilename);

					// The comparison uses the UTC write time, so the "newer" test does not shift
					// when local time does.
					if(currentWriteTime > this.LastFileChange)
					{
						ChangedOnDisk = true;
					}
				}


				if(ChangedOnDisk == true)
				{
					// A file that has vanished clears the cached contents rather than keeping the
					// stale text.
					FileContents = "";

					if(System.IO.File.Exists(this.TextFilename))
					{
						sr = null;
						try
						{
							sr = new System.IO.StreamReader(this.TextFilename);
							FileContents = sr.ReadToEnd();
							this.LastFileChange = System.IO.File.GetLastWriteTimeUtc(this.TextFilename);
							CacheSize = FileContents.Length;
						}
						finally
						{
							if(sr != null)
								sr.Close();
						}
					}
				}

				// Cleared after the reload. A change event that arrives during the read is lost,
				// and the file is only picked up again on the next write.
				ChangedOnDisk = false;
			}

		}
		#region Globals
		///-------------------------------------------------------------
		/// <summary>
		/// The watcher for changes to the file
		/// </summary>
		///-------------------------------------------------------------
		protected System.IO.FileSystemWatcher fsw;
		///-------------------------------------------------------------
		/// <summary>
		/// The last time the file was requested
		/// </summary>
		///-------------------------------------------------------------
		public System.DateTime LastHit = System.DateTime.Now;
		///-------------------------------------------------------------
		/// <summary>
		/// The last write time (utc) of the loaded file
		/// </summary>
		///-------------------------------------------------------------
		public System.DateTime LastFileChange = System.DateTime.MinValue;
		///-------------------------------------------------------------
		/// <summary>
		/// The path of the cached file
		/// </summary>
		///-------------------------------------------------------------
		public string TextFilename = string.Empty;

		///-------------------------------------------------------------
		/// <summary>
		/// Whether the file must be reloaded
		/// </summary>
		///-------------------------------------------------------------
		public bool ChangedOnDisk = true;

		///-------------------------------------------------------------
		/// <summary>
		/// The lock object for loading
		/// </summary>
		///-------------------------------------------------------------
		protected object Locker = new object();
		///-------------------------------------------------------------
		/// <summary>
		/// The contents of the file we're caching
		/// </summary>
		///-------------------------------------------------------------
		public string FileContents = "";
		#endregion

		private void fsw_Changed(object sender, System.IO.FileSystemEventArgs e)
		{
			// Runs on a watcher thread without taking the lock; it only sets the flag, and the
			// next Load does the reload.
			ChangedOnDisk = true;
		}
	}

}
