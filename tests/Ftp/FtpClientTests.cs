/*
 * Drives the event-based FTP client against the local server fixture. A chain of handlers logs in
 * once connected, lists once logged in, and retrieves one file once the list arrives, in both
 * passive and active mode. A wrong password must fail at the password step with reply 530. Each
 * test waits on a ManualResetEvent set either by the last step or by a command failure.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvbeDex.Ftp;
using Xunit;

namespace Tests.Ftp
{
	/// <summary>
	/// The FTP client's job (EvbeDex.Ftp): log in, list a folder and read a file back, as the FTP folder
	/// browser and log download use it; a wrong password is reported as a failed login.
	/// </summary>
	public class FtpClientTests : IClassFixture<FtpServerFixture>
	{
		private readonly FtpServerFixture server;

		/// <summary>
		/// xUnit builds the class for each test, so both log files are rewritten before every
		/// session.
		/// </summary>
		public FtpClientTests(FtpServerFixture server)
		{
			this.server = server;
			File.WriteAllText(Path.Combine(server.Folder, "ex100101.log"), "#Fields: date time cs-uri-stem\n");
			// ex100102.log holds 10 bytes and ex100101.log 31, its #Fields line plus the newline;
			// the listing checks expect exactly those sizes.
			File.WriteAllText(Path.Combine(server.Folder, "ex100102.log"), "0123456789");
		}

		private FtpControlSession NewSession(string password, bool passive)
		{
			return new FtpControlSession(new FtpSessionSettings
			{
				serverAddress = "127.0.0.1",
				port = server.Port,
				username = FtpServerFixture.User,
				password = password,
				usePassiveMode = passive
			});
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void LogsInListsAndRetrieves(bool passive)
		{
			var done = new ManualResetEvent(false);
			string[] lines = null;
			string local = Path.GetTempFileName();
			FtpClientCommandFailureEventArgs failure = null;
			FtpControlSession ftp = NewSession(FtpServerFixture.Password, passive);
			ftp.evtConnected += () => ftp.Login();
			ftp.evtLoggedIn += () => ftp.List();
			ftp.evtListReceived += args => { lines = args.listLines; ftp.Retrieve(local, "ex100102.log", 0); };
			ftp.evtRetrCompleted += args => done.Set();
			ftp.evtCommandFailed += args => { failure = args; done.Set(); };
			ftp.Connect();

			// A command failure sets the same event as a completed retrieve, so the null check on
			// failure tells the two endings apart.
			Assert.True(done.WaitOne(20000), "FTP session did not finish");
			Assert.Null(failure);
			ftp.Quit();
			string listing = string.Join("\n", lines);
			Assert.Contains("ex100101.log", listing);
			Assert.Matches(@"\s10\s.*ex100102\.log", listing);
			Assert.Matches(@"\s31\s.*ex100101\.log", listing);
			Thread.Sleep(200);
			Assert.Equal("0123456789", File.ReadAllText(local));
		}

		[Fact]
		public void WrongPasswordIsAFailedLogin()
		{
			var done = new ManualResetEvent(false);
			FtpClientCommandFailureEventArgs failure = null;
			bool loggedIn = false;
			FtpControlSession ftp = NewSession("wrong", true);
			ftp.evtConnected += () => ftp.Login();
			ftp.evtLoggedIn += () => { loggedIn = true; done.Set(); };
			ftp.evtCommandFailed += args => { failure = args; done.Set(); };
			ftp.Connect();

			Assert.True(done.WaitOne(20000), "FTP session did not answer");
			Assert.False(loggedIn);
			// The failure names the control state it happened in, and 530 is the FTP reply for a
			// refused login.
			Assert.Equal(FtpControlState.Password, failure.failedCommand);
			Assert.Equal(530, failure.reply.replyCode);
		}
	}
}
