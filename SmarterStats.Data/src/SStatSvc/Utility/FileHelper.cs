/*
 * Provides static file helpers for the stats service: retrying delete, open, move and copy
 * operations, directory creation and sizing, path building for stat and log files, hour, day and
 * month range boundaries, and a WMI free-space query. CopyFileWithBackup ties several of them
 * together. It stages the source as <dest>.new through SaferMove and checks it with IsValidFile,
 * which opens zips through SafeOpenFile, then swaps it over the destination. Retry loops sleep
 * between attempts and let the last failure reach the caller, while SafeCreateDirectory and the
 * backup step ignore their errors.
 */
using System;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;
using System.Management;

namespace SStatSvc.Utility{
	public class FileHelper {

		/// <summary>
		/// Selects what IsValidFile checks: None accepts any file, Zip needs a readable zip
		/// directory, and Xml needs a document that parses.
		/// </summary>
		public enum CopyFileValidation
		{
			None,
			Zip,
			Xml
		}


		private FileHelper(){}

        //Gets the free space in bytes
		public static ulong GetDiskFreeSpace(string drive) 
		{ 
			// Takes a drive letter without a colon, so "C" queries DeviceID "C:"; the FreeSpace
			// property is in bytes.
			ManagementObject disk
				= new ManagementObject(string.Format("Win32_LogicalDisk.DeviceID=\"{0}:\"", drive)); 
			ulong freeSpace = (ulong)disk["FreeSpace"]; 
			disk.Dispose(); 
			return freeSpace;
		}

		public static void GetHourlyHeaderDates(ref DateTime dateStart, ref DateTime dateEnd, DateTime day)
		{
			// Truncates to the hour, so 14:37 gives 14:00:00.000 to 14:59:59.999 on the same day.
			dateStart = new DateTime(day.Year, day.Month, day.Day, day.Hour, 0, 0, 0);
			dateEnd = new DateTime(day.Year, day.Month, day.Day, day.Hour, 59, 59, 999);
		}

		public static void GetDailyHeaderDates(ref DateTime dateStart, ref DateTime dateEnd, DateTime day)
		{
			// Covers the whole day from midnight to 23:59:59.999 and discards the time of day.
			dateStart = new DateTime(day.Year, day.Month, day.Day);
			dateEnd = new DateTime(day.Year, day.Month, day.Day, 23, 59, 59, 999);
		}

		public static void GetMonthlyHeaderDates(ref DateTime dateStart, ref DateTime dateEnd, DateTime day)
		{
			dateStart = new DateTime(day.Year, day.Month, 1);
			// DaysInMonth picks the last day, so a 30-day month ends on the 30th at 23:59:59.999,
			// and February follows leap years.
			dateEnd = new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month), 23, 59, 59, 999);
		}

		public static void SafeDeleteFile(string filename)
		{
			// Makes up to 500 attempts with a 1 ms pause after each failure, and a missing file
			// counts as success. If every attempt fails, the last Delete runs outside the try, so
			// its exception reaches the caller.
			for(int i = 0; i < 500; i++)
				try
				{
					if (File.Exists(filename))
						File.Delete(filename);
					return;
				}
				catch (Exception)
				{
					System.Threading.Thread.Sleep(1);
				}
			File.Delete(filename);
		}

		public static Stream SafeOpenFile(string filename, FileMode mode, FileAccess access)
		{
			// Modes other than Open and OpenOrCreate may create the file, so its folder is made
			// first.
			if (mode != FileMode.Open && mode != FileMode.OpenOrCreate)
				FileHelper.SafeCreateDirectory(Path.GetDirectoryName(filename));
			Stream stream;
			// Modes that open an existing file share read and write with other handles, while
			// creating modes take the file exclusively. Only IOException is retried, 50 times with
			// 10 ms pauses (about half a second); other exceptions propagate at once. The caller
			// owns the returned BufferedStream.
			for (int i = 0; i < 50; i++)
			{
				try
				{
					if (mode == FileMode.Open || mode == FileMode.OpenOrCreate)
						return new BufferedStream(new FileStream(filename, mode, access, FileShare.ReadWrite));
					else
						return new BufferedStream(new FileStream(filename, mode, access, FileShare.None));
				} 
				catch(IOException)
				{
				}
				// Once all 50 tries are spent, one more open runs outside any try, so its
				// IOException reaches the caller.
				Thread.Sleep(10);
			}
			//Let's just go extreme and use an unsafe file now
			if (mode == FileMode.Open || mode == FileMode.OpenOrCreate)
				stream = new BufferedStream(new FileStream(filename, mode, access, FileShare.ReadWrite));
			else
				stream = new BufferedStream(new FileStream(filename, mode, access, FileShare.None));
			return stream;
		}

		/// <summary>
		/// Uses a Try catch statement to keep things from breaking
		/// </summary>
		public static void SafeCreateDirectory(string path)
		{
			// All exceptions are swallowed, so a failure only shows up later, when the directory
			// is used.
			try
			{
				DirectoryInfo di = new DirectoryInfo(path);
				if (!di.Exists)
					di.Create();
			}
			catch{}
		}

		/// <summary>
		/// Recursively sums the file lengths in path and every subfolder, and throws if any folder
		/// cannot be listed.
		/// </summary>
		public static long GetDirectorySize(string path)
		{
			long size = 0;
			DirectoryInfo di = new DirectoryInfo(path);

			// Add file sizes.
			FileInfo[] fi = di.GetFiles("*");
			foreach (FileInfo f in fi)
			{
				size += f.Length;
			}
			// Add subdirectory sizes.
			DirectoryInfo[] diA = di.GetDirectories("*");
			foreach (DirectoryInfo d in diA)
			{
				size += GetDirectorySize(d.FullName);   
			}
			return size;
		}

		/// <summary>
		/// Returns statsPath joined with a yyyy-MM folder name for the month.
		/// </summary>
		private static string GetSavePath(string statsPath, DateTime month)
		{
			return Path.Combine(statsPath, month.ToString("yyyy-MM"));
		}


		/// <summary>
		/// Creates statsPath if needed and returns statsPath\filename.statdat for stat files or
		/// .logdat otherwise; the month and day variants below don't create folders.
		/// </summary>
		public static string GetSaveFile(string filename, string statsPath, bool isStatFile)
		{
			string suffix;
			if (isStatFile)
				suffix = "statdat";
			else
				suffix = "logdat";

			FileHelper.SafeCreateDirectory(statsPath);
			return Path.Combine(statsPath, filename + "." + suffix);
		}

		/// <summary>
		/// Returns the save path to be used by the given type file.
		/// </summary>
		public static string GetSaveFileByMonth(string filename, string statsPath, DateTime month, bool isStatFile)
		{
			// Joins the parts with literal backslashes rather than Path.Combine, giving
			// statsPath\yyyy-MM\filename.stat or .dat.
			string final;
			if (isStatFile)
				final = string.Format("{0}\\{1:yyyy-MM}\\{2}.stat", statsPath, month, filename);
			else
				final = string.Format("{0}\\{1:yyyy-MM}\\{2}.dat", statsPath, month, filename);
			return final;
		}

		public static string GetSaveFileByDay(string filename, string statsPath, DateTime day, bool isStatFile)
		{
			// Uses the same month folder and appends the two-digit day, so filename "site" on the
			// 7th gives statsPath\yyyy-MM\site-07.stat or .dat.
			string final;
			if (isStatFile)
				final = string.Format("{0}\\{1:yyyy-MM}\\{2}-{1:dd}.stat", statsPath, day, filename);
			else
				final = string.Format("{0}\\{1:yyyy-MM}\\{2}-{1:dd}.dat", statsPath, day, filename);
			return final;
		}

		public static void SaferMove(string source, string dest)
		{
			try
			{
				// Deletes dest first because File.Move fails when the target exists.
				if (File.Exists(dest))
					File.Delete(dest);
				File.Move(source, dest);
			}
			catch(Exception)
			{
				// After any failure it waits 50 ms and falls back to an overwriting copy. The
				// source then stays in place, and a failed copy propagates.
				Thread.Sleep(50);
				File.Copy(source, dest, true);
			}
		}

		/// <summary>
		/// Has no retry or fallback: any failure propagates and the source is always kept.
		/// </summary>
		public static void SaferCopy(string source, string dest)
		{
			if (File.Exists(dest))
				File.Delete(dest);
			File.Copy(source, dest, true);
		}

		public static bool IsValidFile(string filename, CopyFileValidation validation)
		{
			try
			{
				// Building the ZipFile reads the archive's directory, so a truncated zip throws;
				// for Xml the whole document is parsed. None runs no check.
				if (validation == CopyFileValidation.Zip)
				{
					ZipFile zipFile = new ZipFile(FileHelper.SafeOpenFile(filename, FileMode.Open, FileAccess.Read));
					zipFile.Close();
				}
				else if (validation == CopyFileValidation.Xml)
				{
					XmlDocument node = new XmlDocument();
					node.Load(filename);
				}
				return true;
			}
			catch(Exception)
			{
				// Any exception, including a missing or locked file, is reported as invalid rather
				// than thrown.
				return false;
			}
		}

		public static void CopyFileWithBackup(string filenameSource, string filenameDest, CopyFileValidation Verification, bool createBackup)
		{
			int iCnt = 0;
			// Does nothing when the source is absent; otherwise the destination folder is created
			// if it is missing.
			if (File.Exists(filenameSource))
			{
				if (!Directory.Exists(Path.GetDirectoryName(filenameDest)))
					Directory.CreateDirectory(Path.GetDirectoryName(filenameDest));
				do
				{
					try
					{
						// Makes up to 10 attempts with 200 ms pauses and rethrows on the 10th
						// failure. Once the move succeeds the source is gone, so later attempts
						// only re-validate the existing .new file.
						iCnt++;
						//Move the file to a proper name temporarily
						if (File.Exists(filenameSource))
							FileHelper.SaferMove(filenameSource, filenameDest + ".new");
						if (!IsValidFile(filenameDest + ".new", Verification))
							throw new Exception(filenameDest + ".new could not be written correctly");
						break;
					}
					catch(Exception ex)
					{
						if (iCnt < 10)
							System.Threading.Thread.Sleep(200);
						else
							throw ex;
					}
				}while (iCnt < 10);
				//Create a backup of the original filename
				if (createBackup && File.Exists(filenameDest))
				{
					// The backup is best effort: a failed move to .old is ignored, and SaferMove's
					// copy fallback leaves the destination in place.
					try
					{
						FileHelper.SaferMove(filenameDest, filenameDest + ".old");
					}
					catch(Exception){}
				}
				iCnt = 0;
				//Move the new file over the old file now
				do
				{
					try
					{
						iCnt++;
						// With a backup the .new file is copied so that it survives; without one
						// it is moved. Either way the result is validated, with the same
						// 10-attempt retry.
						if (createBackup)
							FileHelper.SaferCopy(filenameDest + ".new", filenameDest);
						else if (File.Exists(filenameDest + ".new"))
							FileHelper.SaferMove(filenameDest + ".new", filenameDest);
						if (!IsValidFile(filenameDest, Verification))
							throw new Exception(filenameDest + " could not be written correctly");
						break;
					}
					catch(Exception ex)
					{
						if (iCnt < 10)
							System.Threading.Thread.Sleep(200);
						else
							throw ex;
					}
				}while (iCnt < 10);

				try
				{
					// Without a backup, leftover .old and .new files are removed and errors are
					// ignored; with a backup both stay beside the destination.
					if (!createBackup)
					{
						//If no backup, then remove old so we don't take up space
						if (File.Exists(filenameDest + ".old"))
							File.Delete(filenameDest + ".old");
						//Remove the new file so we don't take up space
						if (File.Exists(filenameDest + ".new"))
							File.Delete(filenameDest + ".new");
					}
				}
				catch(Exception){}
			}
		}
	}
}
