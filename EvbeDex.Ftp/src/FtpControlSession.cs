/*
 * Runs one FTP client conversation over a single control connection, turning received reply lines
 * into state changes and public events. Before each command is sent, its state is stored in
 * controlState, and each complete reply is dispatched on that state: the greeting raises
 * evtConnected, the USER reply leads to PASS, and LIST or RETR run as a prepared series of TYPE,
 * PORT or PASV, optional REST and then the transfer command, one step per positive reply. A
 * FtpDataSession carries the listing or file bytes; it either listens locally (active mode) or
 * connects to the address taken from the PASV reply. Callers issue Connect, then Login, then one
 * command at a time after each completion event, and may poll CheckTimeOut.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace EvbeDex.Ftp
{
    // ***********************************************
    // *******  Delegates  ***************************
    // ***********************************************
    public delegate void dlgFtpLog(string logText);
    public delegate void dlgFtpClientCommandSent(string commandText);
    public delegate void dlgFtpClientReplyReceived(FtpReply ftpReply);
    
    public delegate void dlgFtpClientSessionClosed();
    public delegate void dlgFtpClientListCompleted(FtpClientListEventArgs args);
    public delegate void dlgFtpClientRetrCompleted(FtpClientRetrEventArgs args);
    public delegate void dlgFtpClientConnectionCompleted();
    public delegate void dlgFtpClientConnectionFailed(FtpClientConnectionFailureEventArgs args);
    public delegate void dlgFtpClientLoginCompleted();
    public delegate void dlgFtpClientChangeDirectoryCompleted();
    public delegate void dlgFtpClientCommandFailed(FtpClientCommandFailureEventArgs args);

    public delegate void dlgFtpDataSessionClosed();
    public delegate void dlgFtpDataSessionLogError(string errorText);

    public delegate void dlgTcpClientConnection(TcpClientEventArgs args);
    public delegate void dlgTcpClientConnectionClosed(TcpClientEventArgs args);
    public delegate void dlgTcpClientConnectionFailed(TcpClientConnectionFailureEventArgs args);
    public delegate void dlgTcpClientLinesReceived(TcpClientEventArgs args, string[] receivedLines);
    public delegate void dlgTcpClientLogError(TcpClientEventArgs args, string errorText);

    /// <summary>
    /// This class represents the Ftp Control Session.
    /// A new Session object should be created for every Ftp session.
    /// </summary>
    public class FtpControlSession
    {
        // ***********************************************
        // *******  Events  ******************************
        // ***********************************************
        //// Log
        public event dlgFtpLog evtLog = null;
        // Command Sent
        public event dlgFtpClientCommandSent evtCommandSent = null;
        // Reply Received
        public event dlgFtpClientReplyReceived evtReplyReceived = null;
        // Session Closed
        public event dlgFtpClientSessionClosed evtSessionClosed = null;
        // Completed queries
        public event dlgFtpClientListCompleted evtListReceived = null;
        public event dlgFtpClientRetrCompleted evtRetrCompleted = null;
        // Connection
        public event dlgFtpClientConnectionCompleted evtConnected = null;
        public event dlgFtpClientConnectionFailed evtConnectionFailed = null;
        // Authentication
        public event dlgFtpClientLoginCompleted evtLoggedIn = null;
        // Change Directory
        public event dlgFtpClientChangeDirectoryCompleted evtDirectoryChanged = null;
        /// <summary>
        /// Raised for 4yz and 5yz replies, for codes outside 100 to 599, and for data session
        /// errors.
        /// </summary>
        public event dlgFtpClientCommandFailed evtCommandFailed = null;

        private string serverAddress = "";
        private int port = 21;
        private string username = "";
        private string password = "";
        private string ftpDirectory = "";

        /// <summary>
        /// Kept for the whole command series because the data session, whether an active listener
        /// or a passive connection, is built from these values later.
        /// </summary>
        private string retr_LocalFilePath = "";
        private string retr_RemoteFileName = "";

        /// <summary>
        /// The command whose reply is awaited; HandleReplySuccess and HandleCommandFailure both
        /// read it, so it must be set before each command is sent.
        /// </summary>
        private FtpControlState controlState = FtpControlState.Start;
        private int retr_FileStartPosition = 0;

        /// <summary>
        /// Which operation the prepared series belongs to; StartDataSessionConnection reads it to
        /// decide whether the passive data session writes to a file.
        /// </summary>
        private FtpControlState commandSeriesType = FtpControlState.Start;
        private List<FtpControlSessionCommand> commandSeriesList = new List<FtpControlSessionCommand>();
        /// <summary>
        /// Index of the item last sent; ResetCommandSeries sets it to -1 so that the first
        /// ProcessNextCommandSeriesItem call sends item 0.
        /// </summary>
        private int commandSeriesIndex = 0;
        /// <summary>
        /// Chooses PASV with an outgoing data connection, or PORT with a local listener.
        /// </summary>
        private bool usePassiveMode = false;

        /// <summary>
        /// Accumulates lines until a complete reply is seen; it is cleared after each reply is
        /// processed.
        /// </summary>
        private FtpReplyReciever ftpReplyReceiver = new FtpReplyReciever();
        private TcpClient tcpClient = null;
        private FtpDataSession dataSession = null;

        /// <summary>
        /// Updated on every sent command, every received batch of lines and on connect;
        /// CheckTimeOut measures idle time from it.
        /// </summary>
        private DateTime lastCommunicationTime = DateTime.Now;
        /// <summary>
        /// Default idle limit of one minute.
        /// </summary>
        private TimeSpan commandTimeOut = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Serializes handling of received line batches so replies are parsed and dispatched one at
        /// a time.
        /// </summary>
        private object receiveLockObj = new object();

        public bool IsClosed
        {
            get
            {
                return (controlState == FtpControlState.Closed);
            }
        }

        public bool IsActive
        {
            get
            {
                // True from Connect until Close, including while logging in or transferring.
                return (controlState != FtpControlState.Start && controlState != FtpControlState.Closed);
            }
        }

        public TimeSpan CommandTimeOut
        {
            set
            {
                commandTimeOut = value;
            }
            get
            {
                return commandTimeOut;
            }
        }

        /// <summary>
        /// Copies the connection and login details and wires up the TCP client's events; nothing is
        /// sent until Connect.
        /// </summary>
        public FtpControlSession(FtpSessionSettings settings)
        {
            serverAddress = settings.serverAddress;
            port = settings.port;
            username = settings.username;
            password = settings.password;
            usePassiveMode = settings.usePassiveMode;

            TcpClientSettings tcpClientSettings = new TcpClientSettings();
            tcpClientSettings.serverAddress = settings.serverAddress;
            tcpClientSettings.port = settings.port;

            tcpClient = new TcpClient(tcpClientSettings);

            tcpClient.evtConnected += new dlgTcpClientConnection(tcpClient_evtConnected);
            tcpClient.evtConnectionClosed += new dlgTcpClientConnectionClosed(tcpClient_evtConnectionClosed);
            tcpClient.evtConnectionFailed += new dlgTcpClientConnectionFailed(tcpClient_evtConnectionFailed);
            tcpClient.evtLinesReceived += new dlgTcpClientLinesReceived(tcpClient_evtLinesReceived);
            tcpClient.evtLogError += new dlgTcpClientLogError(tcpClient_evtLogError);
        }

        public void Connect()
        {
            // The state is set before connecting so that the server's greeting, the first positive
            // reply, is dispatched to EndConnect.
            controlState = FtpControlState.Connect;
            tcpClient.Connect();
        }

        public void Login()
        {
            // Only starts the exchange; the USER reply moves on to PASS, and the PASS reply raises
            // evtLoggedIn.
            GiveUsername();
        }

        public void ChangeWorkingDirectory(string directory)
        {
            // Backslashes become forward slashes, so "pub\files" is sent as CWD pub/files.
            directory = directory.Replace("\\", "/");
            ftpDirectory = directory;
            GiveWorkingDirectory();
        }

        public void List()
        {
            string portCommand = "", errorText = "";

            // Start listener and generate port command
            if (!usePassiveMode)
            {
                // The listener must exist before the PORT text is built, because
                // GetPortCommandText reads the listener's local address and port.
                StartDataSessionListener(false);

                if (!GetPortCommandText(out portCommand, out errorText))
                {
                    if (evtLog != null)
                    {
                        evtLog(string.Format("Port command failed.  {0}", errorText));
                    }
                    
                    // Without a PORT command the series cannot run, so the session is ended
                    // instead.
                    Quit();
                    return;
                }
            }

            // The series is sent in order, one item per positive reply: TYPE A, then PASV or PORT,
            // then LIST; the LIST reply ends it through EndListRetrieval.
            ResetCommandSeries(FtpControlState.List); // Set the identifier for the command series type
            AddCommandSeriesItem(FtpControlState.Type, "TYPE A\r\n"); // Command for ASCII type files
            if (usePassiveMode)
            {
                AddCommandSeriesItem(FtpControlState.Passive, "PASV\r\n");  // Command for passive data connection
            }
            else
            {
                AddCommandSeriesItem(FtpControlState.Port, portCommand);
            }
                       
            AddCommandSeriesItem(FtpControlState.List, "LIST\r\n"); // Command for listing directory
            ProcessNextCommandSeriesItem(); // Process series of commands
        }

        public void Retrieve(string retr_LocalFilePath, string retr_RemoteFileName, int restartByte)
        {
            // These are stored first because StartDataSessionListener, and later
            // StartDataSessionConnection, copy them into the data session settings.
            this.retr_LocalFilePath = retr_LocalFilePath;
            this.retr_RemoteFileName = retr_RemoteFileName;
            this.retr_FileStartPosition = restartByte;

            string portCommand = "", errorText = "";

            if (!usePassiveMode)
            {
                StartDataSessionListener(true);

                if (!GetPortCommandText(out portCommand, out errorText))
                {
                    if (evtLog != null)
                    {
                        evtLog(string.Format("Port command failed.  {0}", errorText));
                    }

                    Quit();
                    return;
                }
            }

            // Line breaks are removed so the file name cannot split the command into two lines.
            string retrCommand = string.Format("RETR {0}\r\n", StripLineBreaks(retr_RemoteFileName));

            ResetCommandSeries(FtpControlState.Retrieve);
            AddCommandSeriesItem(FtpControlState.Type, "TYPE I\r\n"); // Command for binary type files
            if (usePassiveMode)
            {
                AddCommandSeriesItem(FtpControlState.Passive, "PASV\r\n"); // Command for passive data connection
            }
            else
            {
                AddCommandSeriesItem(FtpControlState.Port, portCommand);
            }

            // REST is sent only for a positive offset, after the data connection command and
            // before RETR; for example, restartByte 1024 gives REST 1024.
            if (restartByte > 0)
            {
                AddCommandSeriesItem(FtpControlState.Restart, string.Format("REST {0}\r\n", restartByte)); // Command to set restart byte position
            }
            
            AddCommandSeriesItem(FtpControlState.Retrieve, retrCommand); // Command for retrieving file
            ProcessNextCommandSeriesItem(); // Process series of commands
        }

        public void Quit()
        {
            GiveQuit();
        }

        /// <summary>
        /// Returns true when neither the control connection nor the data session has shown activity
        /// for longer than commandTimeOut; a closed session never reports a timeout.
        /// </summary>
        public bool CheckTimeOut()
        {
            // No need to check timeout if session has closed normally
            if (controlState == FtpControlState.Closed)
            {
                return false;
            }

            // The later of the two times is used, so a download that keeps receiving data is not
            // treated as idle while the control connection is quiet. With the default one minute,
            // a command sent ten minutes ago and data received ten seconds ago is not a timeout.
            DateTime checkTimeDate = lastCommunicationTime;
            if (dataSession != null)
            {
                if (dataSession.LastDataReceivedDate > lastCommunicationTime)
                {
                    checkTimeDate = dataSession.LastDataReceivedDate;
                }
            }

            if (DateTime.Now - checkTimeDate > this.commandTimeOut)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the control connection and the data session at once, without sending QUIT.
        /// </summary>
        public void KillSession()
        {
            Close(true);
        }

        /// <summary>
        /// Stops only the data session; the control session stays open.
        /// </summary>
        public void KillDataSession()
        {
            if (dataSession != null)
            {
                if (!dataSession.IsClosed)
                {
                    dataSession.Kill();
                }
            }
        }

        /// <summary>
        /// Does nothing once the state is Closed. The state changes to Closed only after
        /// evtSessionClosed has been raised and the optional data session kill has run.
        /// </summary>
        private void Close(bool closeDataSession)
        {
            if (controlState != FtpControlState.Closed)
            {
                tcpClient.Close();

                if (evtSessionClosed != null)
                {
                    evtSessionClosed();
                }

                if (closeDataSession)
                {
                    if (dataSession != null)
                    {
                        dataSession.Kill();
                    }
                }

                controlState = FtpControlState.Closed;
            }
        }

        private void ProcessReply(FtpReply reply)
        {
            // Both 2yz and 3yz count as success, so the 331 reply to USER leads to PASS. 1yz
            // preliminary replies such as 150 match no branch and are ignored, which leaves the
            // state waiting for the final reply.
            if (reply.Type == FtpReplyCodeTypes.Success || reply.Type == FtpReplyCodeTypes.SendMore)
            {
                HandleReplySuccess(reply);
            }
            else if (reply.Type == FtpReplyCodeTypes.PermFail || reply.Type == FtpReplyCodeTypes.Unkown || reply.Type == FtpReplyCodeTypes.None)
            {
                // Codes below 100 and codes of 600 or more, including the 5000 used for data
                // session errors, are handled as failures.
                HandleReplyError(reply);
            }
            else if (reply.Type == FtpReplyCodeTypes.TempFail)
            {
                HandleReplyTempFailure(reply);
            }
        }

        private void HandleReplySuccess(FtpReply reply)
        {
            // The reply is interpreted by the state of the command last sent, not by the reply
            // text.
            switch (controlState)
            {
                case FtpControlState.Start:
                    {
                        GiveUsername();
                        break;
                    }
                case FtpControlState.Connect:
                    {
                        EndConnect();
                        break;
                    }
                case FtpControlState.Username:
                    {
                        GivePassword();
                        break;
                    }
                case FtpControlState.Password:
                    {
                        EndLogin();
                        break;
                    }
                case FtpControlState.Type:
                    {
                        TypeCompleted();
                        break;
                    }
                case FtpControlState.Port:
                    {
                        PortCompleted();
                        break;
                    }
                case FtpControlState.Passive:
                    {
                        PassiveCompleted(reply);
                        break;
                    }
                case FtpControlState.Restart:
                    {
                        RestartCompleted();
                        break;
                    }
                case FtpControlState.ChangeWorkingDirectory:
                    {
                        EndChangeWorkingDirectory();
                        break;
                    }
                case FtpControlState.List:
                    {
                        EndListRetrieval();
                        break;
                    }
                case FtpControlState.Retrieve:
                    {
                        EndFileRetrieval();
                        break;
                    }
                // The server's reply to QUIT closes the control connection but leaves any data
                // session running.
                case FtpControlState.Quit: // Normal Session Closure
                    {
                        Close(false);
                        break;
                    }
                default: { break; }
            }
        }

        private void EndConnect()
        {
            if (evtConnected != null)
            {
                evtConnected();
            }
        }

        private void EndLogin()
        {
            if (evtLoggedIn != null)
            {
                evtLoggedIn();
            }
        }

        private void EndChangeWorkingDirectory()
        {
            if (evtDirectoryChanged != null)
            {
                evtDirectoryChanged();
            }
        }

        private void EndListRetrieval()
        {
            // Blocks until the data session finishes, so the listing text is complete before it is
            // read.
            WaitForDataSessionToClose();

            string listText = dataSession.GetReceivedText().Trim();
            // Line endings are normalized before splitting; an empty listing gives an array with
            // one empty string.
            string[] lines = listText.Replace("\r\n", "\n").Split('\n');

            if (evtListReceived != null)
            {
                evtListReceived(new FtpClientListEventArgs(lines));
            }

            if(evtLog != null)
            {
                evtLog(listText.Trim());
            }
        }

        private void EndFileRetrieval()
        {
            // Only the destination path is reported; the bytes were written by the data session.
            FtpClientRetrEventArgs args = new FtpClientRetrEventArgs();
            args.destinationFilePath = retr_LocalFilePath;

            WaitForDataSessionToClose();

            if (evtRetrCompleted != null)
            {
                evtRetrCompleted(args);
            }
        }

        private void WaitForDataSessionToClose()
        {
            if (dataSession != null)
            {
                if (!dataSession.IsClosed)
                {
                    // Sleep until the data session is closed or timed out
                    while (!dataSession.IsClosed && !dataSession.IsTimedOut)
                    {
                        // Polls every 10 ms on the caller's thread, which here is the thread
                        // handling the reply under receiveLockObj, so no other reply is processed
                        // while it waits.
                        Thread.Sleep(10);
                    }

                    // Forcefully close data session if not already closed
                    if (!dataSession.IsClosed)
                    {
                        // A data session that timed out is killed so that the list or file result
                        // can still be reported.
                        dataSession.Kill();
                    }
                }
            }
        }

        private void PassiveCompleted(FtpReply reply)
        {
            bool success = false;
            string errorText = "";
            try
            {
                IPAddress ipAddress = null;
                int port = 0;
                // Only the first reply line is parsed.
                success = ParsePassiveReply(reply.replyLines[0], out ipAddress, out port, out errorText);
                StartDataSessionConnection(ipAddress, port);
                if (success)
                {
                    // A successful parse moves on to the next series item: REST when restarting,
                    // otherwise LIST or RETR.
                    ProcessNextCommandSeriesItem();
                }
            }
            catch (Exception ex)
            {
                success = false;
                errorText = string.Format("Exception: {0}", ex.Message);
            }
            // Any parse failure or exception during setup logs the server's reply and ends the
            // session with QUIT.
            if (!success)
            {
                if (evtLog != null)
                {
                    string logText = string.Format("Failed to parse result from passive command.  Server reply: \"{0}\".  Error: \"{1}\"", (reply.replyLines.Length > 0 ? reply.replyLines[0] : "[No Reply Received]"), errorText);
                    evtLog(logText);
                }

                Quit();
            }
        }

        /// <summary>
        /// TYPE, PORT and REST replies carry nothing that is needed, so each one just advances the
        /// series.
        /// </summary>
        private void TypeCompleted()
        {
            ProcessNextCommandSeriesItem();
        }

        private void PortCompleted()
        {
            ProcessNextCommandSeriesItem();
        }

        private void RestartCompleted()
        {
            ProcessNextCommandSeriesItem();
        }

        private void HandleReplyError(FtpReply reply)
        {
            HandleCommandFailure(reply);
        }
        
        private void HandleReplyTempFailure(FtpReply reply)
        {
            HandleCommandFailure(reply);
        }

        /// <summary>
        /// Reports the failed command by its state but neither retries nor quits; the caller
        /// decides what to do next.
        /// </summary>
        private void HandleCommandFailure(FtpReply reply)
        {
            if (evtCommandFailed != null)
            {
                FtpClientCommandFailureEventArgs args = new FtpClientCommandFailureEventArgs();
                args.failedCommand = controlState;
                args.reply = reply;

                evtCommandFailed(args);
            }
        }

        /// <summary>
        /// Each Give method sets controlState before sending, so the reply is matched to this
        /// command.
        /// </summary>
        private void GiveUsername()
        {
            controlState = FtpControlState.Username;
            string userCommand = string.Format("USER {0}\r\n", StripLineBreaks(username));
            SendCommand(userCommand);
        }

        private void GivePassword()
        {
            controlState = FtpControlState.Password;
            string passwordCommand = string.Format("PASS {0}\r\n", StripLineBreaks(password));
            SendCommand(passwordCommand);
        }

        private void GiveWorkingDirectory()
        {
            controlState = FtpControlState.ChangeWorkingDirectory;
            string directoryCommand = string.Format("CWD {0}\r\n", StripLineBreaks(ftpDirectory));
            SendCommand(directoryCommand);
        }
        
        private void GiveQuit()
        {
            controlState = FtpControlState.Quit;
            SendCommand("QUIT\r\n");
        }

        // Keeps a value from ending the command line early
        private static string StripLineBreaks(string value)
        {
            if (value == null)
            {
                return value;
            }

            return value.Replace("\r", "").Replace("\n", "");
        }

        private void SendCommand(string commandLine)
        {
            // The command is sent as given; every caller supplies the trailing CRLF.
            tcpClient.Send(commandLine);
            
            if (evtCommandSent != null)
            {
                evtCommandSent(commandLine);
            }
            ResetTimeout();
        }

        private void ResetCommandSeries(FtpControlState commandSeriesType)
        {
            this.commandSeriesType = commandSeriesType;
            commandSeriesIndex = -1;
            commandSeriesList.Clear();
        }

        private void AddCommandSeriesItem(FtpControlState commandType, string commandText)
        {
            FtpControlSessionCommand seriesItem = new FtpControlSessionCommand(commandType, commandText);
            commandSeriesList.Add(seriesItem);
        }

        /// <summary>
        /// Advances the index before sending. Running past the end of the list logs a message and
        /// sends QUIT.
        /// </summary>
        private void ProcessNextCommandSeriesItem()
        {
            commandSeriesIndex++;
            if (commandSeriesIndex >= commandSeriesList.Count)
            {
                if (evtLog != null)
                {
                    evtLog("Process next command series item failed. There are no more commands to run");
                }

                Quit();
                return;
            }

            // The state is taken from the item, so its reply is dispatched to the matching
            // completion method.
            controlState = commandSeriesList[commandSeriesIndex].commandType;
            SendCommand(commandSeriesList[commandSeriesIndex].commandText);
        }

        /// <summary>
        /// Creates the passive data session that connects out to the address from the PASV reply.
        /// For RETR it writes to the local file from retr_FileStartPosition; otherwise writeToFile
        /// is false and EndListRetrieval later reads the received text.
        /// </summary>
        private void StartDataSessionConnection(IPAddress ipAddress, int port)
        {
            FtpDataSessionSettings settings = new FtpDataSessionSettings();
            settings.passiveIpAddress = ipAddress;
            settings.passivePort = port;
            settings.usePassiveMode = true;

            switch (commandSeriesType)
            {
                case FtpControlState.Retrieve:
                    {
                        settings.writeToFile = true;
                        settings.filePath = retr_LocalFilePath;
                        settings.fileStartPosition = retr_FileStartPosition;
                        break;
                    }
                default:
                    {
                        settings.writeToFile = false;
                        break;
                    }
            }

            dataSession = new FtpDataSession(settings);
            dataSession.evtErrorLog += new dlgFtpDataSessionLogError(dataSession_evtErrorLog);
            dataSession.evtSessionClosed += new dlgFtpDataSessionClosed(dataSession_evtSessionClosed);
            dataSession.Start();
        }

        /// <summary>
        /// Creates the active-mode data session that listens on the control connection's local
        /// address; its port becomes part of the PORT command.
        /// </summary>
        private void StartDataSessionListener(bool writeToFile)
        {
            FtpDataSessionSettings settings = new FtpDataSessionSettings();
            settings.listenIpAddress = tcpClient.LocalIpAddress;
            settings.usePassiveMode = false;

            settings.writeToFile = writeToFile;
            settings.filePath = retr_LocalFilePath;
            settings.fileStartPosition = retr_FileStartPosition;

            dataSession = new FtpDataSession(settings);
            dataSession.evtErrorLog += new dlgFtpDataSessionLogError(dataSession_evtErrorLog);
            dataSession.evtSessionClosed += new dlgFtpDataSessionClosed(dataSession_evtSessionClosed);
            dataSession.Start();
        }

        private void dataSession_evtSessionClosed()
        {
            if (evtLog != null)
            {
                evtLog("Data Session Closed");
            }
        }

        /// <summary>
        /// A data session error is also reported as a command failure, with the current state as
        /// the failed command and code 5000, whose Type is Unkown.
        /// </summary>
        private void dataSession_evtErrorLog(string errorText)
        {
            if (evtLog != null)
            {
                evtLog(string.Format("Data Session Error: {0}", errorText));
            }

            if (evtCommandFailed != null)
            {
                FtpClientCommandFailureEventArgs args = new FtpClientCommandFailureEventArgs();
                args.failedCommand = this.controlState;
                args.reply = new FtpReply(5000, new string[] { });

                evtCommandFailed(args);
            }
        }

        private void tcpClient_evtLinesReceived(TcpClientEventArgs args, string[] receivedLines)
        {
            lock (receiveLockObj)
            {
                // Any received data counts as activity for CheckTimeOut.
                ResetTimeout();
                // Lines are fed one at a time, so two replies that arrive in one read (such as
                // "125" and "226") are processed as two replies.
                foreach (string receivedLine in receivedLines)
                {
                ftpReplyReceiver.LinesReceived(new string[] { receivedLine });

                // Process FTP Reply
                if (ftpReplyReceiver.IsCompleteReply)
                {
                    FtpReply reply = ftpReplyReceiver.GetFtpReply();
                    
                    if (evtReplyReceived != null)
                    {
                        evtReplyReceived(reply);
                    }

                    ProcessReply(reply);
                    // Cleared after processing so that the next line starts a new reply.
                    ftpReplyReceiver.Clear();
                }
                }
            }
        }

        private void tcpClient_evtLogError(TcpClientEventArgs args, string logText)
        {
            if (evtLog != null)
            {
                evtLog(logText);
            }
        }

        /// <summary>
        /// Reports the failure with the server details and then closes the session.
        /// </summary>
        private void tcpClient_evtConnectionFailed(TcpClientConnectionFailureEventArgs args)
        {
            if (evtConnectionFailed != null)
            {
                FtpClientConnectionFailureEventArgs connArgs = new FtpClientConnectionFailureEventArgs();
                connArgs.serverAddress = args.serverAddress;
                connArgs.port = args.port;
                connArgs.ipAddress = args.ipAddress;
                connArgs.additionalInformation = args.additionalInformation;

                evtConnectionFailed(connArgs);
            }

            if (evtLog != null)
            {
                evtLog("Connection Failed");
            }
            
            Close(false);
        }

        /// <summary>
        /// A close from the server side also marks the session closed, without killing the data
        /// session.
        /// </summary>
        private void tcpClient_evtConnectionClosed(TcpClientEventArgs args)
        {
            if (evtLog != null)
            {
                evtLog("Connection Closed");
            }

            Close(false);
        }

        private void tcpClient_evtConnected(TcpClientEventArgs args)
        {
            ResetTimeout();
            if (evtLog != null)
            {
                evtLog("Connected");
            }
        }

        // Format is: 227 Entering Passive Mode(192,168,33,134,214,139)
        private bool ParsePassiveReply(string replyText, out IPAddress ipAddress, out int port, out string errorText)
        {
            // Init output variables
            ipAddress = null;
            port = 0;
            errorText = "";

            // Get text between parentheses
            // Since there are parentheses here, do it a different way that separates the surrounding info which is needed below
            int firstParen = replyText.IndexOf("(");
            // The substring runs from the first "(" up to but not including the last ")", keeping
            // the inner numbers; "227 Entering Passive Mode (10,0,0,5,4,1)" gives "10,0,0,5,4,1".
            int lastParen = replyText.LastIndexOf(")");

            // If parentheses are not valid, reply is not valid
            if (firstParen == -1 || lastParen == -1 || lastParen <= firstParen)
            {
                errorText = "Passive reply not in expected format";
                return false;
            }
            int length = lastParen - firstParen;
            string infoText = replyText.Substring(firstParen, length).Replace("(", "").Replace(")", "");

            // Exactly six comma-separated values are required: four address octets and two port
            // bytes.
            string[] infoTextParts = infoText.Split(',');
            if (infoTextParts.Length != 6)
            {
                errorText = "Passive reply not in expected format";
                return false;
            }

            // Build IP Address Text
            string ipAddressText = string.Format("{0}.{1}.{2}.{3}", infoTextParts[0], infoTextParts[1], infoTextParts[2], infoTextParts[3]);
            
            // Parse IP Address
            if (!IPAddress.TryParse(ipAddressText, out ipAddress))
            {
                errorText = "Passive reply not in expected format";
                return false;
            }

            // Convert bytes to port
            int portByte1 = 0, portByte2 = 0;
            if (!int.TryParse(infoTextParts[4], out portByte1) ||
                !int.TryParse(infoTextParts[5], out portByte2))
            {
                errorText = "Passive reply not in expected format";
                return false;
            }

            // The first port byte is the high byte: 4,1 gives 4 × 256 + 1 = 1025.
            port = (portByte1 << 8) + portByte2;

            return true;
        }

        private bool GetPortCommandText(out string commandText, out string errorText)
        {
            // Init output variables
            commandText = "";
            errorText = "";

            try
            {
                string ipAddress = this.dataSession.LocalIpAddress.ToString();
                string[] ipTextParts = ipAddress.Split('.');
                // Only a dotted four-part address passes; an address in any other form, such as
                // IPv6, is rejected here.
                if (ipTextParts.Length != 4)
                {
                    errorText = String.Format("Error formatting ip address \"{0}\"", ipAddress);
                    return false;
                }

                // BitConverter uses host byte order. On a little-endian host, index 1 is the high
                // byte and index 0 the low byte, so port 50000 (0xC350) is sent as 195,80.
                byte[] portBytes = BitConverter.GetBytes(this.dataSession.LocalPort);
                commandText = String.Format("PORT {0},{1},{2}\r\n", ipAddress.Replace(".", ","), portBytes[1], portBytes[0]);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result carrying its message.
                errorText = ex.Message;
                return false;
            }

            return true;
        }

        private void ResetTimeout()
        {
            lastCommunicationTime = DateTime.Now;
        }
    }
}
