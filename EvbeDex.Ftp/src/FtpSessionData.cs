/*
 * Settings holders: one for the control session's server and login, one for a data session's mode,
 * addresses and file output.
 */
using System.Net;

namespace EvbeDex.Ftp
{
    public class FtpSessionSettings
    {
        public string serverAddress = "";
        public int port = 21;
        public string username = "";
        public string password = "";
        public string ftpDirectory = "";
        public bool usePassiveMode = false;
    }

    public class FtpDataSessionSettings
    {
        /// <summary>
        /// Used in active mode, where the data session listens; the passive fields apply when it
        /// connects out.
        /// </summary>
        public IPAddress listenIpAddress = null;

        public bool usePassiveMode = false;
        public IPAddress passiveIpAddress = null;
        public int passivePort = 0;

        public bool writeToFile = false;
        /// <summary>
        /// Byte offset for a restarted file download.
        /// </summary>
        public int fileStartPosition = 0;
        public string filePath = "";
    }
}
