/*
 * Runs a single background thread that, about once an hour, deletes image, vector and log files
 * older than three hours from the application's Temp folder and App_Data\temp. Start creates the
 * thread, sets both folder paths and starts it. Stop only raises a flag, which the loop and the
 * sleep check.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

using EvbeDex.Web;


namespace SSWeb.HelperClasses
{
	public class CleanImages
	{
		private static string strImagesPath;
		private static string configTempDir = "";
        private static string[] fileSearchPatterns = new[] { "*.jpg", "*.gif", "*.png", "*.svg", "*.svgz", "*.log"  };
		private static Thread thClean = null;
		private static bool abortThread = false;

		public static void Start()
		{
			// The thread is created only once. After it has started, later calls skip the whole
			// block, so a stopped cleaner is not restarted.
			if (thClean == null)
				thClean = new Thread(new ThreadStart(DoWork));
			if (thClean.ThreadState == System.Threading.ThreadState.Unstarted)
			{
				abortThread = false;
				strImagesPath = System.IO.Path.Combine(WebPath.PhysicalAppPath, "Temp");
				configTempDir = System.IO.Path.Combine(WebPath.PhysicalAppPath, @"App_Data\temp");
				thClean.IsBackground = true;
				thClean.Name = "imageCleaner";
				thClean.Start();
			}
		}

		public static void Stop()
		{
			abortThread = true;
		}

		private static void DoWork()
		{
			// One cleaning pass runs before the flag is first checked.
			do
			{
				CleanTempDirectories();
				Sleep();
			} while (!abortThread);
		}

		private static void CleanTempDirectories() 
		{ 
			string[] tempDirectories = new[] { strImagesPath, configTempDir };
			foreach (string directory in tempDirectories)
			{
				if (Directory.Exists(directory))
				{
					foreach (string searchPattern in fileSearchPatterns)
				        RemoveFiles(directory, searchPattern, 3 /*hours*/); 
				}
			}
		}

		private static void RemoveFiles(string directoryPath, string searchPattern, int hoursOld)
		{
			try
			{
				// Three hours become 180 minutes; a file is deleted when its last write is older
				// than that.
				int minutesOld = hoursOld * 60;
				DirectoryInfo info = new DirectoryInfo(directoryPath);
				FileInfo[] files = info.GetFiles(searchPattern);
				foreach (FileInfo file in files)
				{
					// A file that can't be deleted is skipped, and a folder that can't be listed
					// skips that pattern.
					try 
					{
						if (DateTime.Now.Subtract(file.LastWriteTime).TotalMinutes > minutesOld) 
							file.Delete(); 
					} 
					catch {}
				}
			}
			catch {}
		}

		private static void Sleep() 
		{ 
			int nap = 0; 
			// 360 naps of 10 seconds make one hour. The flag is checked after each nap, so Stop
			// takes effect within about 10 seconds.
			while (nap < (10 * 36))
			{ 
				Thread.Sleep(10000); 
				if (abortThread) 
					return; 
				nap++; 
			} 		
		}

	}

} //end namespace
