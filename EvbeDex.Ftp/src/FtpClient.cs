/*
 * Resolves a server name, opens a TCP connection and turns the incoming byte stream into text
 * lines. TcpClient.Connect starts a chain of asynchronous callbacks: a name lookup, then one
 * connect attempt per resolved address in order, then a receive loop that re-arms itself after
 * each chunk. Chunks collect in a TcpDataReceiver until the buffered data ends in CRLF. At that
 * point all complete lines are raised together and the buffer is emptied. Failures are reported
 * through events that carry the server, port and address, and every event is raised on whichever
 * thread completes the asynchronous operation.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace EvbeDex.Ftp
{
    /// <summary>
    /// Holds no data; it is passed with the connection, close, error and line events of TcpClient.
    /// </summary>
    public class TcpClientEventArgs
    {
    }

    /// <summary>
    /// Filled by TcpClient.GetConnectionFailureArguments from the configured address and port and
    /// the first resolved IP.
    /// </summary>
    public class TcpClientConnectionFailureEventArgs
    {
        public int port;
        public string serverAddress = "";
        public IPAddress ipAddress;
        public string additionalInformation = "";
    }

    public class FtpClientCommandCompletionEventArgs
    {
        /// <summary>
        /// Defaults to success with an empty description until a caller sets otherwise.
        /// </summary>
        public bool commandCompletedSuccessfully = true;
        public string errorDescription = "";
    }

    public class FtpClientListEventArgs : FtpClientCommandCompletionEventArgs
    {
        public string[] listLines = new string[0];
        public FtpClientListEventArgs(string[] listLines)
        {
            this.listLines = listLines;
        }
    }

    public class FtpClientRetrEventArgs : FtpClientCommandCompletionEventArgs
    {
        public string destinationFilePath = "";
        public FtpClientRetrEventArgs()
        {
        }
        public FtpClientRetrEventArgs(string destinationFilePath)
        {
            this.destinationFilePath = destinationFilePath;
        }
    }

    public class FtpClientCommandFailureEventArgs
    {
        public FtpReply reply;
        public FtpControlState failedCommand;
    }

    public class FtpClientConnectionFailureEventArgs
    {
        public int port;
        public string serverAddress = "";
        public IPAddress ipAddress;
        public string additionalInformation = "";
    }

    public class TcpClientSettings
    {
        public string serverAddress = "";
        public int port = 21;
    }

    public class TcpClient
    {
        public event dlgTcpClientConnectionFailed evtConnectionFailed;
        public event dlgTcpClientConnection evtConnected;
        public event dlgTcpClientConnectionClosed evtConnectionClosed;
        public event dlgTcpClientLogError evtLogError;
        public event dlgTcpClientLinesReceived evtLinesReceived;

        /// <summary>
        /// False until Connect has created a socket; after that it reflects the socket's state as
        /// of its last operation.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (socket == null) return false;
                return socket.Connected;
            }
        }

        /// <summary>
        /// Because the resolved list is ordered IPv4 first, this is the first IPv4 address when any
        /// was found, not necessarily the one that connected. It is null before resolution or when
        /// the lookup returned nothing.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                if (ipAddresses.Length > 0)
                    return ipAddresses[0];
                return null;
            }
        }

        /// <summary>
        /// Read from the socket's local endpoint on the first access after a socket exists, then
        /// cached, so later reads return that first value.
        /// </summary>
        public IPAddress LocalIpAddress
        {
            get
            {
                if ((localIpAddress == null) && (socket != null))
                {
                    IPEndPoint localEp = (IPEndPoint)socket.LocalEndPoint;
                    localIpAddress = localEp.Address;
                }
                return localIpAddress;
            }
        }

        private string serverAddress="";
        private int port = 25;
        /// <summary>
        /// Filled by the name lookup; addressIndex points at the entry currently being tried.
        /// </summary>
        private IPAddress[] ipAddresses = new System.Net.IPAddress[0];
        private byte[] receiveBuffer = new byte[1024];
        private Socket socket;
        private TcpDataReceiver dataReceiver = new TcpDataReceiver();
        private IPAddress localIpAddress;
        private int addressIndex = 0;

        /// <summary>
        /// The settings port defaults to 21 and replaces this field's initial value.
        /// </summary>
        public TcpClient(TcpClientSettings settings)
        {
            this.serverAddress = settings.serverAddress;
            this.port = settings.port;
        }

        /// <summary>
        /// Returns at once; the outcome arrives later through evtConnected or evtConnectionFailed.
        /// </summary>
        public void Connect() { BeginIpRetrieval(); }

        /// <summary>
        /// If the lookup cannot even start, evtConnectionFailed is raised (when subscribed) and
        /// false is returned; otherwise EndIpRetrieval continues the chain.
        /// </summary>
        private bool BeginIpRetrieval()
        {
            try
            {
                AsyncCallback cb = new AsyncCallback(EndIpRetrieval);
                Dns.BeginGetHostAddresses(serverAddress, cb, null);
            }
            catch (Exception ex)
            {
                if (evtConnectionFailed != null)
                {
                    TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(ex.Message);
                    evtConnectionFailed(evtArgs);
                }
                return false;
            }
            return true;
        }

        private void EndIpRetrieval(IAsyncResult asyncResult)
        {
            try
            {
                // IPv4 addresses are tried first: PORT and the data session speak IPv4 only.
                ipAddresses = Dns.EndGetHostAddresses(asyncResult).OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork).ToArray();
                // Example: a lookup returning an IPv6 and then an IPv4 address is reordered so
                // index 0 is the IPv4 one. The index restarts for every lookup.
                addressIndex = 0;
                BeginConnect();
            }
            catch (Exception ex)
            {
                if (evtConnectionFailed != null)
                {
                    TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(ex.Message);
                    evtConnectionFailed(evtArgs);
                }
            }
        }

        private bool BeginConnect()
        {
            // An empty lookup result ends the chain here with a fixed description.
            if (ipAddresses.Length == 0)
            {
                if (evtConnectionFailed != null)
                {
                    string failureDescription ="Failed to resolve the server address to an IP address";
                    TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(failureDescription);
                    evtConnectionFailed(evtArgs);

                }
                return false;
            }

            try
            {
                socket = new Socket(ipAddresses[addressIndex].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                AsyncCallback cb = new AsyncCallback(EndConnect);
                // Resolved addresses are tried in order, each with a socket of its own family.
                socket.BeginConnect(ipAddresses[addressIndex], port, cb, null);
            }
            catch (Exception ex)
            {
                // A synchronous failure moves on to the next address recursively. With three
                // addresses where the first two throw, attempts go to index 0, 1 and 2, and only
                // the third one's failure is reported.
                if (addressIndex + 1 < ipAddresses.Length)
                {
                    if (socket != null)
                        socket.Close();
                    addressIndex++;
                    return BeginConnect();
                }
                if (evtConnectionFailed != null)
                {
                    TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(ex.Message);
                    evtConnectionFailed(evtArgs);

                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs when an attempt finishes. An exception here, such as a refused connection, closes
        /// that socket and tries the next address, and only the last address's failure is raised.
        /// </summary>
        private void EndConnect(IAsyncResult asyncResult)
        {
            try
            {
                socket.EndConnect(asyncResult);
                if (socket.Connected == false)
                {
                    if (evtConnectionFailed != null)
                    {
                        string failureDescription = "";
                        TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(failureDescription);
                        evtConnectionFailed(evtArgs);
                    }
                    return;
                }

                // Raised before the first receive is posted, so handlers run before any line can
                // arrive.
                if (evtConnected != null)
                    evtConnected(new TcpClientEventArgs());

                AsyncCallback cb = new AsyncCallback(EndReceive);
                socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, cb, null);
            }
            catch (Exception ex)
            {
                if (addressIndex + 1 < ipAddresses.Length)
                {
                    socket.Close();
                    addressIndex++;
                    BeginConnect();
                    return;
                }
                if (evtConnectionFailed != null)
                {
                    TcpClientConnectionFailureEventArgs evtArgs = GetConnectionFailureArguments(ex.Message);
                    evtConnectionFailed(evtArgs);
                    return;
                }
            }
        }

        /// <summary>
        /// Does not raise evtConnectionClosed itself; the pending receive then fails and the loop
        /// stops.
        /// </summary>
        public void Close()
        {
            if (socket != null)
                socket.Close();
        }

        /// <summary>
        /// Encodes with the platform default encoding, the same one GetLines uses for decoding, and
        /// needs the socket created by Connect.
        /// </summary>
        public void Send(string text)
        {
            SendData(System.Text.Encoding.Default.GetBytes(text));
        }

        /// <summary>
        /// Blocking send of the whole array on the calling thread.
        /// </summary>
        public void SendData(byte[] bytes)
        {
            socket.Send(bytes);
        }

        /// <summary>
        /// Callback of the receive loop. It copies out the bytes just read, buffers them, and
        /// raises evtLinesReceived only once the buffer ends in CRLF.
        /// </summary>
        private void EndReceive(IAsyncResult asyncResult)
        {
            try
            {
                int receivedLength = socket.EndReceive(asyncResult);

                //Kill the connection if receieved length is 0
                if (receivedLength == 0)
                {
                    if (evtConnectionClosed != null)
                    {
                        evtConnectionClosed(new TcpClientEventArgs());
                    }
                    // Returning without posting another receive ends the loop once the peer has
                    // closed.
                    return;
                }

                // The copy is needed because the next receive reuses receiveBuffer.
                byte[] receivedBytes = new byte[receivedLength];
                Array.Copy(receiveBuffer, receivedBytes, receivedBytes.Length);

                dataReceiver.DataReceived(receivedBytes);

                // Example: the chunk "220 ready\r\n230" raises nothing. A following chunk "b\r\n"
                // then raises ["220 ready", "230b"].
                if (dataReceiver.EndsWithLineTerminator)
                {
                    string[] lines = dataReceiver.GetLines();
                    if (evtLinesReceived != null)
                        evtLinesReceived(new TcpClientEventArgs(), lines);
                    // Clearing after delivery means each line is raised only once.
                    dataReceiver.Clear();
                }
                
                
            }
            catch (Exception ex)
            {
                if (evtLogError != null)
                    evtLogError(new TcpClientEventArgs(), string.Format("Error processing received data: {0}", ex.Message));
            }

            // Receiving restarts even after a processing error; it stops silently if the socket
            // has been closed locally, and raises the closed event otherwise.
            try
            {
                AsyncCallback cb = new AsyncCallback(EndReceive);
                socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, cb, null);
            }
            catch (Exception ex)
            {
                if (!(ex is ObjectDisposedException) && evtConnectionClosed != null)
                    evtConnectionClosed(new TcpClientEventArgs());
                return;
            }
        }

        /// <summary>
        /// IpAddress here is the first resolved address, which may differ from the one whose
        /// attempt failed.
        /// </summary>
        private TcpClientConnectionFailureEventArgs GetConnectionFailureArguments(string failureDescription)
        {
            TcpClientConnectionFailureEventArgs args = new TcpClientConnectionFailureEventArgs();
            args.serverAddress = serverAddress;
            args.port = port;
            args.ipAddress = IpAddress;
            args.additionalInformation = failureDescription;
            return args;
        }
    }
}
