/*
 * Buffers received chunks and tells when the buffered bytes end in CR LF. GetLines then splits
 * them into lines decoded with the platform default encoding.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvbeDex.Ftp
{
    public class TcpDataReceiver
    {
        private List<byte[]> receivedBytesList = new List<byte[]>();
        public bool EndsWithLineTerminator
        {
            get
            {
                byte[] totalBytes = new byte[0];
                // Walks back from the newest chunk, prepending earlier ones until at least two
                // bytes are seen. A CR that ends one chunk and an LF that starts the next
                // therefore still count as a terminator.
                for (int i = receivedBytesList.Count - 1; i >= 0; i--)
                {
                    byte[] b = receivedBytesList[i];
                    if (totalBytes.Length > 0)
                        totalBytes = FtpHelper.PrefixBytes(b, totalBytes);
                    else
                        totalBytes = b;

                    if (totalBytes.Length >= 2)
                        return ((totalBytes[totalBytes.Length - 2] == (byte)13) && (totalBytes[totalBytes.Length - 1] == (byte)10));
                }
                return false;
            }
        }

        public void DataReceived(byte[] receivedBytes)
        {
            if (receivedBytes.Length == 0) return;
            receivedBytesList.Add(receivedBytes);
        }

        public void Clear()
        {
            receivedBytesList.Clear();
        }

        public string[] GetLines()
        {
            byte[] totalBytes = FtpHelper.GetTotalBytes(receivedBytesList);
            string buffer = Encoding.Default.GetString(totalBytes);
            // Only one trailing CRLF is removed, so the last line gets no empty entry after it;
            // CRLF and bare LF both split lines.
            if (buffer.EndsWith("\r\n"))
                buffer = buffer.Substring(0, buffer.Length - 2);
            return buffer.Replace("\r\n", "\n").Split('\n');
        }
    }
}
