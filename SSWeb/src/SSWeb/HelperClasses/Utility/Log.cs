/*
 * This static file logger appends timestamped lines to named files under App_Data\Logs in the
 * application's physical path. Each shorter overload forwards to the five-argument Trace with
 * defaults: level 1 and SSLog.log for plain text, and level 99 and SSExceptions.Log for
 * exceptions. Messages below the configured LoggingLevel are dropped. All writes share one lock,
 * and a per-file line counter triggers a size check that backs up and deletes oversized logs. All
 * errors are swallowed.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
using EvbeDex.Web;

namespace SSWeb.HelperClasses.Utility
{
	public class Log
	{
		/// <summary>
		/// Negative levels are for debugging only, since the default overloads log at 1 and
		/// exceptions at 99.
		/// </summary>
		public const int LogLevelDebugging  = -10;
		public const int LogLevelDebuggingFull = -100;
		public const string Log_EmailReports_Detailed = "EmailReports_detailed.log";
		public const string Log_EmailReports_BigPicture = "EmailReports_bigpicture.log";
		public const string Log_EmailReports = "EmailReports.log";

        private static object TraceSyncer = new object();
		const int MaxLogSize = 1024 * 1024 * 20; // 20mb max file size
        private static Hashtable lines = new Hashtable();
		
        public static void Trace(string text, string logFileName, int DebugLevel, string category, int IndentLevel)
		{
			#region WriteToFileSimple
			// ------ DebugLevel less than zero means debugging only ------ //
			if (DebugLevel < XmlAppSettings.LoggingLevel)
				return;
			
			string Filename = Path.Combine(EvbeDex.Web.WebPath.PhysicalAppPath + @"App_Data\Logs\", logFileName);

			try
			{
				lock (TraceSyncer)
				{
					// Lets only check every 1000 lines written
					object linesWritten = lines[logFileName];
					// The counter starts at -1, so the first write after start yields 0. Because 0
					// % 1000 is 0, the size check runs on the first write to each file and then on
					// every thousandth, e.g. call 1 and call 1001.
					if (linesWritten == null) linesWritten = (int)-1;
					linesWritten = (int)linesWritten + 1;
					lines[logFileName] = linesWritten;
					
					if ((int)linesWritten % 1000 == 0)
					{
						// ---- Delete if over MaxLogSize and exists ---- //
						try {
							if (File.Exists(Filename))
							{
								FileInfo f = new FileInfo(Filename);
								if (f.Length > MaxLogSize)
								{
									// -- Attempt to copy it first. -- //
									try { f.CopyTo(Filename + ".bak", true); } catch {}

									f.Delete();
								}
							}
						} catch {}
					}

					StreamWriter w = new StreamWriter(Filename, true);
					// The "G" timestamp follows the server's current culture.
					w.WriteLine(DateTime.Now.ToString("G") + "] " + text);
					w.Close();
					w = null;
				}
			}
			catch {}
			#endregion WriteToFileSimple

		}
		public static void Trace(string text, string logFileName, int DebugLevel, string category)
		{
			Trace(text, logFileName, DebugLevel, category, -1);
		}
		public static void Trace(string text, string logFileName, int DebugLevel)
		{
			Trace(text, logFileName, DebugLevel, "", -1);
		}
		public static void Trace(string text, string logFileName)
		{
			Trace(text, logFileName, 1, "", -1);
		}
		public static void Trace(string text)
		{
			Trace(text, "SSLog.log", 1, "", -1);
		}
        public static void Trace(Exception ex)
        {
            Trace("*** " + ex.ToString(), "SSExceptions.Log", 99, "Exception", 0);
        }

		public Log()
		{
		}
	}
}
