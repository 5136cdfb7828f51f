/*
 * Starts a pyftpdlib server on loopback with one user and a fresh folder, and waits until its port
 * accepts a TCP connection. On disposal it kills the process and removes the folder. FreePort is
 * also used by the SMTP server helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Ftp
{
	/// <summary>
	/// A real FTP server (Debian python3-pyftpdlib) on 127.0.0.1 on a free port, serving a folder
	/// the test fills; stopped when disposed.
	/// </summary>
	public sealed class FtpServerFixture : IDisposable
	{
		public const string User = "ftpuser";
		public const string Password = "ftppass";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "ftp" + Guid.NewGuid().ToString("N"));
		public readonly int Port = FreePort();
		private readonly Process server;

		public FtpServerFixture()
		{
			Directory.CreateDirectory(Folder);
			server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d \"{1}\" -u {2} -P {3}", Port, Folder, User, Password))
			{ UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			// Standard error is drained by an empty handler, so the server's log output cannot
			// fill the redirected pipe and stall the process.
			server.ErrorDataReceived += (s, e) => { };
			server.BeginErrorReadLine();
			// Tries to connect up to 100 times, 100 ms apart, about ten seconds in all; the first
			// success closes the probe connection and returns.
			for (int i = 0; i < 100; i++)
			{
				try { using (var c = new System.Net.Sockets.TcpClient("127.0.0.1", Port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			throw new InvalidOperationException("FTP server did not start");
		}

		public static int FreePort()
		{
			// Listening on port 0 lets the system choose a free port, which is read back and
			// released; the caller then starts its server on that number.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			try { if (!server.HasExited) server.Kill(); } catch { }
			try { Directory.Delete(Folder, true); } catch { }
		}
	}
}
