using System.Collections.Generic;

namespace EvbeDex.Ftp
{
    /// <summary>
    /// A message is complete when the last line has no hyphen in the fourth char
    /// </summary>
    public class FtpReplyReciever
    {
        private List<string> replyLineList = new List<string>();

        #region Properties
        public bool IsCompleteReply
        {
            get
            {
                // An empty buffer is never complete, so no reply is parsed before lines arrive.
                if (replyLineList.Count == 0) { return false; }

                // Last line must not be continuation line in order to consider it completely received
                return IsReplyEndLine(replyLineList[replyLineList.Count - 1]);
            }
        }
        #endregion

        public FtpReply GetFtpReply()
        {
            int replyCode = 0;

            // Reply has nothing in it
            if (replyLineList.Count == 0)
            {
                return FtpReply.Empty;
            }

            // Parsing reply code from first reply line
            string codeText = replyLineList[0].Substring(0, 3);
            if (!int.TryParse(codeText, out replyCode))
            {
                return FtpReply.Empty;
            }

            return new FtpReply(replyCode, replyLineList.ToArray());
        }

        public void Clear()
        {
            replyLineList.Clear();
        }

        private bool IsReplyEndLine(string line)
        {
            // Length must be at least 4
            if (line.Length < 4)
            {
                return false;
            }

            // Cannot start with a space or a tab
            if (line[0] == ' ' || line[0] == '\t')
            {
                return false;
            }

            // This character must not be a hyphen
            if (line[3] == '-')
            {
                return false;
            }

            // Code must be an integer
            int code = 0;
            if (!int.TryParse(line.Substring(0,3), out code))
            {
                return false;
            }

            return true;
        }

        public void LinesReceived(string[] replyLines)
        {
            // Lines are appended to what was already received, so a reply split across several
            // reads is collected until its end line.
            replyLineList.AddRange(replyLines);
        }
    }
}
