using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests.Charts
{
	/// <summary>
	/// An SMTP server on 127.0.0.1 (Debian's python3-aiosmtpd) that keeps each message it takes
	/// in a mail folder; stopped when disposed.
	/// </summary>
	public class LocalSmtpServer : IDisposable
	{
		public readonly int Port = Tests.Ftp.FtpServerFixture.FreePort();
		private readonly string folder = Path.Combine(Path.GetTempPath(), "smtp" + Guid.NewGuid().ToString("N"));
		private readonly Process server;

		public LocalSmtpServer()
		{
			server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				"-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + folder) { UseShellExecute = false });
			for (int i = 0; i < 50 && !Directory.Exists(Path.Combine(folder, "new")); i++)
				Thread.Sleep(100);
			Thread.Sleep(500);
		}

		/// <summary>The messages taken so far, as their raw text.</summary>
		public string[] Messages
		{
			get { return Directory.GetFiles(Path.Combine(folder, "new")).Select(File.ReadAllText).ToArray(); }
		}

		/// <summary>Waits up to seconds for the first message.</summary>
		public string WaitForMessage(int seconds)
		{
			for (int i = 0; i < seconds * 10 && Messages.Length == 0; i++)
				Thread.Sleep(100);
			return Messages.FirstOrDefault();
		}

		public void Dispose()
		{
			try { server.Kill(); server.WaitForExit(); } catch { }
			try { Directory.Delete(folder, true); } catch { }
		}
	}
}
