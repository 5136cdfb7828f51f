/*
 * Keeps a month of per-day totals in a zip whose entries are named by day index 0 to 30, each
 * holding a StandardHeader followed by DailyTotalStatsFilePartItem records. Open sets the file and
 * clears the cache, and GetForDay loads a day's entry on first request. CommitToDisk writes every
 * loaded day, plus the other entries of the old file, into a temp zip, which then replaces the
 * original through FileHelper.CopyFileWithBackup. A static table of filenames keeps loads and
 * saves of the same file from overlapping across instances in the process.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using SStatSvc.Utility;
using ICSharpCode.SharpZipLib.Zip;

namespace SmarterStats.Data.SmarterLogs
{
	public class DailyTotalStatsFile
	{
		protected string FullSmarterLogPath;

		public string Filename;
		protected int CompressionLevel = 1;
		/// <summary>
		/// Indexed by the day of the month less one, so the 31 days are 0 to 30.
		/// </summary>
		protected DailyTotalStatsFilePart[]  DayParts = new DailyTotalStatsFilePart[31];

		public DailyTotalStatsFile(){}

		/// <summary>
		/// Holds the filenames currently being read or written; keys compare case-insensitively, so
		/// paths that differ only in case share one lock.
		/// </summary>
		static Hashtable LockedFiles = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Must be called before CommitToDisk; it drops any days cached from an earlier file
		/// without saving them.
		/// </summary>
		public void Open(string smarterLogPath, string filename, int compressionLevel)
		{
			this.FullSmarterLogPath = smarterLogPath;
			this.Filename = filename;
			this.CompressionLevel = compressionLevel;

			for (int cnt = 0; cnt < 31; cnt++)
			{
				this.DayParts[cnt] = null;
			}
		}

		/// <summary>
		/// dayOfMonth is the zero-based index. If the file or its entry is missing, the slot stays
		/// null, null is returned, and the next call scans the file again.
		/// </summary>
		public DailyTotalStatsFilePart GetForDay(int dayOfMonth)
		{
			if (this.DayParts[dayOfMonth] != null)
				return(this.DayParts[dayOfMonth]);

			//Load that day
			this.LoadDay(dayOfMonth);
			return(this.DayParts[dayOfMonth]);
		}

		/// <summary>
		/// Unsaved changes are discarded, and CommitToDisk throws until Open is called again.
		/// </summary>
		public void Close()
		{
			// Also if we close the file, we don't need the data any more.
			this.Filename = null;
			for (int cnt = 0; cnt < 31; cnt++)
			{
				this.DayParts[cnt] = null;
			}
		}
		
		public void CommitToDisk()
		{
			this.SaveDays();
		}

		private void LoadDay(int day)
		{
			int[] dlist = new int[1];
			dlist[0] = day;
			this.LoadDays(dlist);
		}

		/// <summary>
		/// Scans every zip entry and matches its name against the requested indexes. For a match it
		/// reads the header, skips the bytes up to DataOffset, and reads items until the entry
		/// ends.
		/// </summary>
		private void LoadDays(int[] days)
		{
			System.IO.BinaryReader reader = null;
			System.IO.Stream zipStream = null;
			ZipFile zipFile = null;
			bool locked = false;
			try
			{
				if (File.Exists(this.Filename))
				{
					// The lock is held for the whole scan so that a save in this process can't
					// replace the file while it is being read.
					LockFile(this.Filename);
					locked = true;
					zipFile = new ZipFile(FileHelper.SafeOpenFile(this.Filename, FileMode.Open, FileAccess.Read));
					foreach (ZipEntry ze in zipFile)
					{
						foreach (int day in days)
						{
							if (ze.Name == day.ToString())
							{
								zipStream = zipFile.GetInputStream(ze);
								reader = new System.IO.BinaryReader(zipStream, Encoding.ASCII);
								DailyTotalStatsFilePart part = new DailyTotalStatsFilePart();
								part.Header.Read(reader);
								// A header written by StandardHeader.Write has a DataOffset equal
								// to its Length, so this skips nothing; a larger offset skips the
								// extra bytes.
								reader.ReadBytes(part.Header.DataOffset - part.Header.Length);

								//Load in each item
								bool eof = false;
								// Items carry no count, so the end of the entry is found through
								// EndOfStreamException. An item whose key repeats replaces the
								// earlier one.
								while (!eof)
								{
									try
									{
										DailyTotalStatsFilePartItem item = new DailyTotalStatsFilePartItem();
										item.Load(reader);
										part.WrapperLookup[item.Key] = item;
									}
									catch (System.IO.EndOfStreamException)
									{
										eof = true;
									}
									catch (System.ObjectDisposedException)
									{
										eof = true;
									}
								}
								//Add it to the file
								this.DayParts[day] = part;
							}
						}
					}
				}
			}
			catch (System.IO.EndOfStreamException)
			{}
			catch (System.ObjectDisposedException)
			{}
			finally
			{
				// The unlock runs even when reading fails; end-of-stream and disposed-stream
				// errors from the outer scan end loading without an error to the caller.
				if (locked)
					UnlockFile(this.Filename);
				if (reader == null && zipStream != null)
				{
					zipStream.Close();
					zipStream = null;
				}
				if (zipFile != null)
				{
					zipFile.Close();
					zipFile = null;
				}
			}
		}
		
		/// <summary>
		/// Spins with 1 ms sleeps until the name is free, then marks it taken. There is no timeout,
		/// and a second call for the same name waits until UnlockFile runs.
		/// </summary>
		private static void LockFile(string filename)
		{
			bool fileLocked = false;
			while (!fileLocked)
			{
				lock(LockedFiles.SyncRoot)
				{
					if (!LockedFiles.ContainsKey(filename))
					{
						LockedFiles[filename] = 1;
						fileLocked = true;
						break;
					}
				}
				System.Threading.Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Removing a name that isn't held does nothing.
		/// </summary>
		private static void UnlockFile(string filename)
		{
			lock (LockedFiles.SyncRoot)
			{
				if (LockedFiles.ContainsKey(filename))
					LockedFiles.Remove(filename);
			}
		}

		/// <summary>
		/// Returns true if any loaded day is flagged Changed; days never loaded count as unchanged.
		/// </summary>
		private bool HasChanged()
		{
			bool changed = false;
			for (int cnt = 0; cnt < 31; cnt++)
			{
				if (this.DayParts[cnt] != null && this.DayParts[cnt].Changed == true)
					changed = true;
			}
			return(changed);
		}

		/// <summary>
		/// Returns a unique name such as &lt;path&gt;\Temp\&lt;32 hex digits&gt;.tmp. Errors
		/// creating the folder are ignored, so they surface when the file is opened.
		/// </summary>
		public string GetTempFile()
		{
			string path = Path.Combine(this.FullSmarterLogPath, "Temp");
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception)
			{}
			return Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
		}

		private void SaveDays()
		{
			System.IO.BinaryWriter writer = null;
			ZipOutputStream outStream = null;
			ZipInputStream inStream = null;

			if (this.Filename == null || this.Filename.Length == 0)
				throw(new ArgumentException("You must call Open before items can be saved"));
			
			// Nothing is written unless the caller has marked some loaded day as Changed.
			if (!this.HasChanged())
				return;
			
			try
			{
				// The lock is held until the new file is in place, so loads in this process never
				// see a half-replaced file.
				LockFile(this.Filename);

				string destFilename = this.GetTempFile();
				//Open the compression.  Okay to use the base because the zip file handles it
				outStream = new ZipOutputStream(FileHelper.SafeOpenFile(destFilename, FileMode.Create, FileAccess.Write));
                
				outStream.SetLevel(this.CompressionLevel);
				writer = new System.IO.BinaryWriter(outStream, Encoding.ASCII);

				// Each loaded day is written whole; days not loaded are copied from the old file.
				for (int cnt = 0; cnt < 31; cnt++)
				{
					if (this.DayParts[cnt] == null)
						continue;
					// The entry name is the zero-based index, which is what LoadDays matches
					// against.
					outStream.PutNextEntry(new ZipEntry(cnt.ToString()));
					this.DayParts[cnt].Header.Write(writer);
					foreach (DailyTotalStatsFilePartItem item in this.DayParts[cnt].WrapperLookup.Values)
						item.Save(writer);
					writer.Flush();
				}

				if (File.Exists(this.Filename))
				{
					inStream = new ZipInputStream(FileHelper.SafeOpenFile(this.Filename, FileMode.Open, FileAccess.Read));
					ZipEntry entry;
					while((entry = inStream.GetNextEntry()) != null)
					{
						int day;
						// Skips old entries already written above; any other entry, including a
						// name that isn't a day number, is copied unchanged.
						if (int.TryParse(entry.Name, out day) && day >= 0 && day < 31 && this.DayParts[day] != null)
							continue;
						outStream.PutNextEntry(new ZipEntry(entry.Name));
						inStream.CopyTo(outStream);
					}
					inStream.Close();
				}

				outStream.Finish();
				outStream.Close();
				// The temp zip is moved over the original and validated as a zip, with no .old
				// backup kept.
				FileHelper.CopyFileWithBackup(destFilename, this.Filename, FileHelper.CopyFileValidation.Zip, false);
			}
			finally
			{
				UnlockFile(this.Filename);

				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
				// Changed flags are cleared even when the save threw, so a later commit won't
				// retry the same days.
				for (int cnt = 0; cnt < 31; cnt++)
				{
					if (this.DayParts[cnt] != null)
						this.DayParts[cnt].Changed = false;
				}
			}
		}
	}
}
