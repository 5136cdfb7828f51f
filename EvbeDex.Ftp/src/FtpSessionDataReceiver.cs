using System.Collections.Generic;
using System.Text;

namespace EvbeDex.Ftp
{
    /// <summary>
    /// Gathers a data transfer's chunks in order and decodes them on demand.
    /// </summary>
    public class FtpSessionDataReceiver
    {
        private string _text;
        private List<byte[]> receivedBytesList = new List<byte[]>();
        private bool regenerateText = true;

        /// <summary>
        /// Receieved data in text format.  Parsed when this property is accessed after new data was received.
        /// </summary>
        public string Text
        {
            get
            {
                // Decoding is cached and only redone after new bytes arrive or after Clear.
                // Encoding.Default is the system ANSI code page, so multibyte or non-ANSI listings
                // may not decode as the server sent them.
                if (regenerateText)
                {
                    _text = Encoding.Default.GetString(this.Bytes);
                    regenerateText = false;
                }
                return _text;
            }
        }

        /// <summary>
        /// Receieved data in raw byte[] format.  Generated when this property is accessed.
        /// </summary>
        public byte[] Bytes
        {
            // Rebuilt on every access, so repeated reads copy all received data each time.
            get { return FtpHelper.GetTotalBytes(receivedBytesList); }
        }

        /// <summary>
        /// Feeds bytes into the data receiver
        /// </summary>
        /// <param name="receivedBytes"></param>
        public void FeedBytes(byte[] receivedBytes)
        {
            receivedBytesList.Add(receivedBytes);
            regenerateText = true;
        }

        public void Clear()
        {
            receivedBytesList.Clear();
            regenerateText = true;
        }
    }
}
