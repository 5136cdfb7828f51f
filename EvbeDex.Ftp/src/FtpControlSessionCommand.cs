/*
 * Pairs a control-state value with the command text sent for it; it carries data only and has no
 * behaviour.
 */
using System.Net.Sockets;

namespace EvbeDex.Ftp
{
    public class FtpControlSessionCommand
    {
        public FtpControlState commandType;
        public string commandText = "";

        public FtpControlSessionCommand(FtpControlState commandType, string commandText)
        {
            this.commandType = commandType;
            this.commandText = commandText;
        }
    }
}
