// Stand-in for the Abderaware SMTP sender (Abderaware.Net.Smtp), as SSWeb
// HelperClasses/EmailReportSender.cs and HelperClasses/Utility/GEN_Functions.cs call it: sends a
// message by System.Net.Mail to the server given to Connect, logging in when a logon is set.
using System.Net;
using System.Net.Mail;
using Abderaware.Net.Mime;

namespace Abderaware.Net
{
    public class Smtp
    {
        public enum AuthenticationTypes { None, UserNamePasswordLogin }

        private static string licenseKey;
        private SmtpClient client;

        public AuthenticationTypes AuthenticationType;
        public string LogonName;
        public string LogonPassword;

        public static string LicenseKey
        {
            set { licenseKey = value; }
        }

        /// <summary>
        /// Sets the server and port to send to; timeout in seconds.
        /// </summary>
        public void Connect(string host, int port, int timeout)
        {
            client = new SmtpClient(host, port);
            client.Timeout = timeout * 1000;
            if (AuthenticationType == AuthenticationTypes.UserNamePasswordLogin)
                client.Credentials = new NetworkCredential(LogonName, LogonPassword);
        }

        /// <summary>
        /// Sends the message; timeout in seconds.
        /// </summary>
        public void SendMessage(MessageBase message, int timeout)
        {
            client.Timeout = timeout * 1000;
            using (MailMessage mail = message.ToMailMessage())
                client.Send(mail);
        }

        /// <summary>
        /// Ends the session; does nothing when there is none.
        /// </summary>
        public void Disconnect()
        {
            if (client != null)
                client.Dispose();
            client = null;
        }
    }
}
