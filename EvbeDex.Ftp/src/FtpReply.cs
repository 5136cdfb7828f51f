/*
 * Holds one parsed FTP reply, its numeric code and raw lines, and classifies the code by its
 * hundreds digit.
 */
using System;

namespace EvbeDex.Ftp
{
    public class FtpReply
    {
        public int replyCode = 0;
        public string[] replyLines = new string[] {};

        #region Properties
        /// <summary>
        /// Ranges follow the first digit: 226 is Success, 331 SendMore and 550 PermFail; codes
        /// below 100 are None, and codes of 600 or more, such as 5000, are Unkown.
        /// </summary>
        public FtpReplyCodeTypes Type
        {
            get
            {
                if (replyCode < 100) { return FtpReplyCodeTypes.None; }
                if (replyCode < 200) { return FtpReplyCodeTypes.ReplyPending; }
                if (replyCode < 300) { return FtpReplyCodeTypes.Success; }
                if (replyCode < 400) { return FtpReplyCodeTypes.SendMore; }
                if (replyCode < 500) { return FtpReplyCodeTypes.TempFail; }
                if (replyCode < 600) { return FtpReplyCodeTypes.PermFail; }
                
                return FtpReplyCodeTypes.Unkown;
            }
        }
        #endregion

        public FtpReply(int replyCode, string[] replyLines)
        {
            this.replyCode = replyCode;
            this.replyLines = replyLines;
        }

        /// <summary>
        /// A single shared instance for replies without a parsable code; its code 0 gives None.
        /// </summary>
        public static FtpReply Empty = new FtpReply(0, new string[] { });
    }
}
