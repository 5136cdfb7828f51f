/*
 * Runs one data transfer in one of two modes: it listens for the server to connect in, or, in
 * passive mode, connects to the address and port the server gave. Start picks the mode. The accept
 * or connect callback then starts a receive loop whose chunks go either to a file or to an
 * in-memory FtpSessionDataReceiver, read back through GetReceivedText. The session ends when the
 * peer closes, on any receive error, or through Kill, and Close releases the file, socket and
 * listener once and raises evtSessionClosed. A lock shared by the receive loop and Close keeps the
 * socket from being closed between a closed-check and its use.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace EvbeDex.Ftp
{
    public class FtpDataSession
    {
        /// <summary>
        /// Minimum port number to be used on dynamically generated listen port a cycles between the min and max port across all FtpDataSessions
        /// </summary>
        public static int portRangeLow = 55000;
        /// <summary>
        /// Maximum port number to be used on dynamically generated listen port a cycles between the min and max port across all FtpDataSessions
        /// </summary>
        public static int portRangeHigh = 55500;

        /// <summary>
        /// Generates a new probably available port iteratively using the port range already specified by property PortRangeLow to PortRangeHigh
        /// </summary>
        private static object nextAvailablePortLockObj = new object();
        /// <summary>
        /// Takes portRangeLow's value at type initialization because it is declared after it; a
        /// later change to portRangeLow only affects it at the next wrap.
        /// </summary>
        private static int _nextAvailablePort = portRangeLow;
        /// <summary>
        /// Increments before returning, so the first port handed out is portRangeLow + 1, and with
        /// the defaults 55500 is followed by 55000. The lock stops concurrent sessions from drawing
        /// the same number, though the port may still be busy elsewhere.
        /// </summary>
        private static int NextAvailablePort
        {
            get
            {
                lock (nextAvailablePortLockObj)
                {
                    _nextAvailablePort++;
                    if (_nextAvailablePort > portRangeHigh)
                        _nextAvailablePort = portRangeLow;
                    return _nextAvailablePort;
                }
            }
        }

        public event dlgFtpDataSessionClosed evtSessionClosed;
        public event dlgFtpDataSessionLogError evtErrorLog;

        public IPAddress LocalIpAddress
        {
            get { return listenIpAddress; }
        }

        public int LocalPort
        {
            get { return listenPort; }
        }

        public DateTime LastDataReceivedDate
        {
            get { return lastDataReceivedDate; }
        }

        /// <summary>
        /// Counted from construction until the first chunk arrives, then from the latest chunk.
        /// With the 60-second default, a session that has received no data reads true 60 seconds
        /// after it was created.
        /// </summary>
        public bool IsTimedOut
        {
            get { return (DateTime.Now > lastDataReceivedDate.AddSeconds(dataReceiveTimeOutInSeconds)); }
        }

        public bool IsClosed
        {
            get { return _closed; }
        }

        private IPAddress listenIpAddress;
        private bool usePassiveMode;
        private IPAddress remoteIpAddress;
        private int remotePort;
        private TcpListener tcpListener;
        private Socket socket;
        private int listenPort = 55000; //This will be replaced by the dynamically generated one
        private byte[] receiveBuffer = new byte[1024];
        private FtpSessionDataReceiver dataReceiver = new FtpSessionDataReceiver();
        private DateTime lastDataReceivedDate = DateTime.Now;
        /// <summary>
        /// Fixed at construction: file output goes to filePath from fileStartPosition onward;
        /// otherwise the bytes collect in dataReceiver.
        /// </summary>
        private bool writeToFile;
        private int fileStartPosition;
        private string filePath = "";
        private System.IO.FileStream fileStream;
        private System.IO.BinaryWriter binaryWriter;
        private bool _closed;
        private int dataReceiveTimeOutInSeconds = 60;
        private object socketLockObj = new object();

        /// <summary>
        /// The passive address and port are used only when usePassiveMode is set, and
        /// listenIpAddress only when it is not.
        /// </summary>
        public FtpDataSession(FtpDataSessionSettings settings)
        {
            listenIpAddress = settings.listenIpAddress;
            usePassiveMode = settings.usePassiveMode;
            remoteIpAddress = settings.passiveIpAddress;
            remotePort = settings.passivePort;
            writeToFile = settings.writeToFile;
            fileStartPosition = settings.fileStartPosition;
            filePath = settings.filePath;
        }

        public void Start()
        {
            if (usePassiveMode)
                Start_ConnectToServer();
            else
                Start_ListenForRemoteConnection();
        }

        /// <summary>
        /// Decodes everything received so far with the platform default encoding. It stays empty
        /// when writeToFile is set, because the bytes then bypass the receiver.
        /// </summary>
        public string GetReceivedText()
        {
            return dataReceiver.Text;
        }

        /// <summary>
        /// Calls after the first do nothing, because Close checks _closed.
        /// </summary>
        public void Kill()
        {
            Close();
        }


        /// <summary>
        /// Keeps trying successive ports until one binds. When no error handler is attached, a
        /// failure is retried on the next port, at most once per port in the range, after which
        /// the session is closed.
        /// </summary>
        private void Start_ListenForRemoteConnection()
        {
            bool passed = false;
            int failedAttempts = 0;
            while (!passed)
            {
                try
                {
                    // Each attempt takes a fresh port from the shared counter, so a busy port is
                    // skipped rather than retried.
                    listenPort = NextAvailablePort;
                    tcpListener = new TcpListener(listenIpAddress, listenPort);
                    tcpListener.Start();
                    AsyncCallback callback = new AsyncCallback(EndAcceptSocket);
                    tcpListener.BeginAcceptSocket(callback, null);
                    passed = true;
                }
                catch (Exception ex)
                {
                    if (evtErrorLog != null)
                    {
                        string msg = string.Format("Failed to listen on IP \"{0}\" and port \"{1}\".  Exception: {2}"
                            , listenIpAddress.ToString()
                            , listenPort
                            , ex.Message);
                        evtErrorLog(msg);

                        //Kill the connection
                        Close();
                        return;
                    }

                    // With the default range this allows 55500 - 55000 + 1 = 501 attempts.
                    if (++failedAttempts >= portRangeHigh - portRangeLow + 1)
                    {
                        Close();
                        return;
                    }
                }
            }
        }

        private void Start_ConnectToServer()
        {
            try
            {
                // The socket is IPv4 only, so remoteIpAddress must be an IPv4 address.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                AsyncCallback cb = new AsyncCallback(EndConnect);
                socket.BeginConnect(remoteIpAddress, remotePort, cb, null);
            }
            catch (Exception ex)
            {
                if (evtErrorLog != null)
                {
                    string msg = string.Format("Failed to connect to remote server on IP \"{0}\" and port \"{1}\".  Exception: {2}"
                        , remoteIpAddress.ToString()
                        , remotePort
                        , ex.Message);
                    evtErrorLog(msg);

                    //Kill the connection
                    Close();
                }
            }
        }

        private void EndAcceptSocket(IAsyncResult asyncResult)
        {
            try
            {
                // Only one connection is accepted. The listener is stopped and cleared right
                // after, so Close does not stop it a second time.
                socket = tcpListener.EndAcceptSocket(asyncResult);
                tcpListener.Stop();
                tcpListener = null;

                AsyncCallback cb = new AsyncCallback(EndReceive);
                socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, cb, null);
            }
            catch (Exception ex)
            {
                if (evtErrorLog != null)
                {
                    string msg = string.Format("Failed to accept socket.  Exception: {0}", ex.Message);
                    evtErrorLog(msg);
                }

                //Kill the connection
                Close();
            }
        }

        /// <summary>
        /// Passive-mode callback; on success it starts the same receive loop that active mode uses.
        /// </summary>
        private void EndConnect(IAsyncResult asyncResult)
        {
            try
            {
                socket.EndConnect(asyncResult);
                AsyncCallback cb = new AsyncCallback(EndReceive);
                socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, cb, null);
            }
            catch (Exception ex)
            {
                if (evtErrorLog != null)
                    evtErrorLog(ex.Message);

                //Kill the connection
                Close();
            }
        }

        /// <summary>
        /// Each pass ends the read, stores the bytes and posts the next read. _closed is checked
        /// under socketLockObj each time, so Close, which takes the same lock, cannot dispose the
        /// socket in between.
        /// </summary>
        private void EndReceive(IAsyncResult asyncResult)
        {
            int receivedLength;
            byte[] receivedBytes;

            try
            {
                receivedLength = 0;
                lock (socketLockObj)
                {
                    if (_closed) return;
                    try
                    {
                        // A failed read is swallowed and leaves receivedLength at 0, which closes
                        // the session the same way a normal end of stream does.
                        receivedLength = socket.EndReceive(asyncResult);
                    }
                    catch { }
                }

                //Kill the connection if receieved length is 0
                if (receivedLength == 0)
                {
                    Close();
                    return;
                }

                // Feeds IsTimedOut.
                lastDataReceivedDate = DateTime.Now;

                receivedBytes = new byte[receivedLength];
                // Copied out because the next read refills receiveBuffer.
                Array.Copy(receiveBuffer, 0, receivedBytes, 0, receivedLength);

                //Write receieved bytes
                if (writeToFile)
                    WriteToFile(receivedBytes);
                else
                    WriteToDataReceiver(receivedBytes);

            }
            catch (Exception ex)
            {
                if (evtErrorLog != null)
                    evtErrorLog(ex.Message);

                //Kill the connection if any error occurs
                Close();
                return;
            }

            try
            {
                lock (socketLockObj)
                {
                    // If Close ran while the bytes were being stored, the loop stops here instead
                    // of reading from a closed socket.
                    if (_closed) return;
                    AsyncCallback cb = new AsyncCallback(EndReceive);
                    socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, cb, null);
                }
            }
            catch (Exception ex)
            {
                if (evtErrorLog != null)
                    evtErrorLog(ex.Message);

                //Kill the connection if any error occurs
                Close();
            }
        }

        private void WriteToDataReceiver(byte[] receivedBytes)
        {
            dataReceiver.FeedBytes(receivedBytes);
        }

        /// <summary>
        /// The file is opened on the first chunk and kept open until Close. Every chunk is flushed
        /// at once, so the file holds all bytes received so far.
        /// </summary>
        private void WriteToFile(byte[] receivedBytes)
        {
            if (fileStream == null)
            {
                bool fileExisted = System.IO.File.Exists(filePath);
                // Without a start position the file is created or truncated; with one it is opened
                // without truncation so the existing data is kept.
                fileStream = new System.IO.FileStream(filePath, fileStartPosition > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
                binaryWriter = new System.IO.BinaryWriter(fileStream);
                // The seek happens only for a file that already existed. With fileStartPosition
                // 1000 and an existing file, writing starts at offset 1000 and overwrites anything
                // beyond it; a newly created file is written from offset 0.
                if (fileStartPosition > 0)
                {
                    //Seek past existing file
                    if (fileExisted)
                        binaryWriter.Seek(fileStartPosition, SeekOrigin.Begin);

                }
            }

            binaryWriter.Write(receivedBytes);
            binaryWriter.Flush();
        }

        /// <summary>
        /// Checked once without the lock to return quickly, then again under the lock, so two
        /// threads cannot both release resources and raise evtSessionClosed twice.
        /// </summary>
        private void Close()
        {
            if (_closed) return;
            lock (socketLockObj)
            {
                if (_closed) return;

                try
                {
                    // Closing the writer also closes the stream it wraps, so the stream is closed
                    // directly only when no writer was created.
                    if (binaryWriter != null)
                    {
                        binaryWriter.Flush();
                        binaryWriter.Close();
                    }
                    else if (fileStream != null)
                        fileStream.Close();
                }
                catch { }

                try
                {
                    if (socket != null)
                    {
                        socket.Close();
                        socket = null;
                    }
                }
                catch { }

                try
                {
                    if (tcpListener != null)
                        tcpListener.Stop();
                }
                catch { }

                // Set only after every resource is released, and inside the lock, so the receive
                // loop never sees an open flag with a closed socket.
                _closed = true;

                // Raised while socketLockObj is still held, so the handler finishes before any
                // waiting receive callback can continue.
                if (evtSessionClosed != null)
                    evtSessionClosed();
            }
        }
    }
}
