/*
 * Lists one remote FTP directory by driving an event-based FTP session from a single blocking
 * call. GetDirectoryElements builds the session, wires the handlers, connects, then polls a
 * finished flag. The handlers chain connect, then login, then an optional directory change, then
 * LIST. The list handler turns each listing line into an FtpDirectory or FtpFile, appends it to a
 * list owned by the instance, and sends QUIT. The session-closed, connection-failed and
 * command-failed handlers set finished, which ends the wait. FtpResource and its subclasses choose
 * an icon file name per entry.
 */
namespace SSWeb.Admin.Popups
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using EvbeDex.Ftp;
    using EvbeDex.Common.FTP;

    /// <summary>
    /// Handles retrieving the resources (files and directories) from an FTP server for the theme browser.
    /// </summary>
    public class FtpResourceRetriever
    {
        /// <summary>
        /// Whether or not the list operation was successful
        /// </summary>
        public bool success = false;

        /// <summary>
        /// The FTP client session
        /// </summary>
        FtpControlSession ftpClient = null;

        /// <summary>
        /// Whether or not the session has finished
        /// </summary>
        bool finished = false;

        /// <summary>
        /// Whether or not the quit command was given
        /// </summary>
        bool quitGiven = false;

        /// <summary>
        /// FTP connection settings
        /// </summary>
        FtpSessionSettings ftpSettings = new FtpSessionSettings();

        /// <summary>
        /// Constructor which defines required connection settings
        /// </summary>
        /// <param name="serverAddress">Remote FTP server</param>
        /// <param name="port">Remote port to connect to</param>
        /// <param name="userName">FTP credentials - username</param>
        /// <param name="password">FTP credentials - password</param>
        /// <param name="directory">Remote path to list</param>
        public FtpResourceRetriever(string serverAddress, int port, string userName, string password, string directory)
        {
            ftpSettings = new FtpSessionSettings();
            ftpSettings.serverAddress = serverAddress;
            ftpSettings.port = port;
            ftpSettings.username = userName;
            ftpSettings.password = password;
            // The directory is stored as given. The login handler trims it only to decide whether
            // to change directory, while the list handler builds paths from the untrimmed value.
            ftpSettings.ftpDirectory = directory;
        }

        /// <summary>
        /// Retrieve the remote directory listing
        /// </summary>
        /// <returns>List of FtpResources (files and directories)</returns>
        public FtpResource[] GetDirectoryElements()
        {
            // From here the handlers carry the exchange forward while this method waits in the
            // loop below.
            ftpClient = new FtpControlSession(ftpSettings);

            ftpClient.evtCommandFailed += new dlgFtpClientCommandFailed(ftpClient_evtCommandFailed);
            ftpClient.evtCommandSent += new dlgFtpClientCommandSent(ftpClient_evtCommandSent);
            ftpClient.evtConnected += new dlgFtpClientConnectionCompleted(ftpClient_evtConnected);
            ftpClient.evtConnectionFailed += new dlgFtpClientConnectionFailed(ftpClient_evtConnectionFailed);
            ftpClient.evtDirectoryChanged += new dlgFtpClientChangeDirectoryCompleted(ftpClient_evtDirectoryChanged);
            ftpClient.evtListReceived += new dlgFtpClientListCompleted(ftpClient_evtListReceived);
            ftpClient.evtLoggedIn += new dlgFtpClientLoginCompleted(ftpClient_evtLoggedIn);
            ftpClient.evtReplyReceived += new dlgFtpClientReplyReceived(ftpClient_evtReplyReceived);
            ftpClient.evtSessionClosed += new dlgFtpClientSessionClosed(ftpClient_evtSessionClosed);
            // Two minutes per command is longer than the 30-second wait below, so the wait can
            // give up before a slow command times out.
            ftpClient.CommandTimeOut = new TimeSpan(0, 2, 0);
            ftpClient.Connect();

            // 300 polls of 100 ms cap the wait at about 30 seconds. Only the session-closed,
            // connection-failed or command-failed handlers end it sooner.
            int iterations = 0;
            while (!finished)
            {
                System.Threading.Thread.Sleep(100);
                if (++iterations >= 300) { break; } // 30 sec
            }
            // On timeout the array holds whatever the list handler added so far, often nothing,
            // and success stays false unless a listing arrived.
            if (!finished)
                Quit();

            return ftpResourceList.ToArray();
        }

        private List<FtpResource> ftpResourceList = new List<FtpResource>();

        /// <summary>
        /// Sends QUIT at most once per instance. Errors from the call are swallowed, and quitGiven
        /// is set even when it throws, so no second attempt is made.
        /// </summary>
        private void Quit()
        {
            try
            {
                if (!quitGiven)
                    ftpClient.Quit();
            }
            catch
            {
            } // We don't want connection or quit errors to break the workflow

            quitGiven = true;
        }

        #region Event Handlers

        /// <summary>
        /// FTP client has connected (just connects, doesn't log in)
        /// </summary>
        private void ftpClient_evtConnected()
        {
            ftpClient.Login(); // Login immediately
        }

        /// <summary>
        /// FTP client has logged in - Change current directory (if necessary) or LIST
        /// </summary>
        private void ftpClient_evtLoggedIn()
        {
            // The trim only drives the choice. A blank or all-space directory lists the login
            // directory without a CWD.
            string dir = ftpSettings.ftpDirectory.Trim();
            bool specifiedDirectory = dir.Length > 0;
            if (specifiedDirectory)
                ftpClient.ChangeWorkingDirectory(dir);
            else
                ftpClient.List();
        }

        /// <summary>
        /// Directory change acknowledged by remote FTP server, do the LIST
        /// </summary>
        private void ftpClient_evtDirectoryChanged()
        {
            ftpClient.List();
        }

        /// <summary>
        /// LIST (filelist) completed
        /// </summary>
        /// <param name="args">file info</param>
        private void ftpClient_evtListReceived(FtpClientListEventArgs args)
        {
            // If we've gotten here, then the ls processing must have gone ok
            success = true;
            // Acts as a case-insensitive set of names already added, because keys are lowercased.
            // The stored value 1 is never read.
            Dictionary<string, int> dctDirectories = new Dictionary<string, int>();
            foreach (string listLine in args.listLines)
            {
                // A line that fails to parse or throws is skipped, so one bad line does not lose
                // the rest of the listing.
                try
                {
                    FtpFileInfo ftpFile = new FtpFileInfo();
                    ftpFile.Parse(listLine);
                    // Drops the entries that name the current or parent directory.
                    if (ftpFile.FileName == "." || ftpFile.FileName == ".." || ftpFile.FileName == "...") { continue; }

                    // Example: directory "/themes" gives "/themes/" and then "/themes/blue".
                    // Directory "/themes/" gives "/themes//", which Replace turns into "/themes/",
                    // so the result is the same. An empty directory gives "/blue".
                    string path = (ftpSettings.ftpDirectory + "/").Replace("//", "/") + ftpFile.FileName;
                    // Keeps an entry only when the built path still begins with the configured
                    // directory and adds something after it.
                    if (path.StartsWith(ftpSettings.ftpDirectory) && path.Length > ftpSettings.ftpDirectory.Length)
                    {
                        // Example: "/themes/blue" minus "/themes" leaves "/blue", and the
                        // separator check below reduces it to "blue". A lone "/" becomes empty.
                        string subPath = path.Substring(ftpSettings.ftpDirectory.Length);
                        if (subPath.StartsWith("/") || subPath.StartsWith("\\"))
                            if (subPath.Length == 1)
                                subPath = "";
                            else
                                subPath = subPath.Substring(1);

                        // Splits at the first separator only, so element 0 is the top-level name.
                        string[] subpathElements = subPath.Split(new char[] { '/', '\\' }, 2);
                        // The check uses the first path element, but the key stored below is the
                        // whole file name. The two agree when the name has no separator. Names
                        // differing only in case are kept once, first seen.
                        if (!dctDirectories.ContainsKey(subpathElements[0].ToLowerInvariant()))
                        {
                            FtpResource res = null;
                            dctDirectories[ftpFile.FileName.ToLowerInvariant()] = 1;
                            if (ftpFile.IsDirectory)
                                res = new FtpDirectory();
                            else
                                res = new FtpFile();
                            res.name = ftpFile.FileName;
                            // Same path as built above, so fullPath of "blue" under "/themes" is
                            // "/themes/blue".
                            res.fullPath = (ftpSettings.ftpDirectory + "/").Replace("//", "/") + ftpFile.FileName;
                            ftpResourceList.Add(res);
                        }
                    }
                }
                catch { }
            }
            // Ends the session once the listing is stored. GetDirectoryElements keeps waiting
            // until a handler sets finished or the 30 seconds pass.
            Quit();
        }

        private void ftpClient_evtSessionClosed()
        {
            // Releases the wait loop in GetDirectoryElements.
            finished = true;
        }

        private void ftpClient_evtReplyReceived(FtpReply ftpReply)
        {
        }

        private void ftpClient_evtConnectionFailed(FtpClientConnectionFailureEventArgs args)
        {
            // A failed connection ends the wait with an empty result and success still false.
            finished = true;
        }

        private void ftpClient_evtCommandSent(string commandText)
        {
        }

        private void ftpClient_evtCommandFailed(FtpClientCommandFailureEventArgs args)
        {
            // Any failed command, whether login, directory change or LIST, ends the wait and sends
            // QUIT. Nothing is retried.
            finished = true;
            Quit();
        }
        #endregion
    }

    /// <summary>
    /// Carries one listed entry; the base class supplies its icon name.
    /// </summary>
    public class FtpResource
    {
        public string fullPath = "";
        public string name = "";

        public virtual string GetImageFile()
        {
            return "File.gif";
        }
    }

    public class FtpDirectory : FtpResource
    {
        public override string GetImageFile()
        {
            // Directories report no image name.
            return "";
        }
    }

    public class FtpFile : FtpResource
    {
        public override string GetImageFile()
        {
            // Used when the extension matches none of the cases below.
            string fileImage = "file.gif";
            try
            {
                // GetExtension includes the dot and the result is lowercased, so
                // "/themes/Site.CSS" gives ".css" and then "css.gif". If the call throws, the
                // catch keeps the default.
                string extension = Path.GetExtension(fullPath).ToLowerInvariant();
                switch (extension)
                {
                    case ".dll":
                        {
                            fileImage = "dll.gif";
                            break;
                        }
                    case ".aspx":
                        {
                            fileImage = "aspx.gif";
                            break;
                        }
                    case ".ascx":
                        {
                            fileImage = "ascx.gif";
                            break;
                        }
                    case ".cs":
                        {
                            fileImage = "cs.gif";
                            break;
                        }
                    case ".vb":
                        {
                            fileImage = "vb.gif";
                            break;
                        }
                    case ".config":
                        {
                            fileImage = "config.gif";
                            break;
                        }
                    case ".gif":
                        {
                            fileImage = "gif.gif";
                            break;
                        }
                    case ".jpg":
                        {
                            fileImage = "jpg.gif";
                            break;
                        }
                    case ".xml":
                        {
                            fileImage = "xml.gif";
                            break;
                        }
                    case ".js":
                        {
                            fileImage = "js.gif";
                            break;
                        }
                    case ".css":
                        {
                            fileImage = "css.gif";
                            break;
                        }
                }
            }
            catch { }
            return fileImage;
        }
    }
}
