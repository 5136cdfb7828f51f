/*
 * Holds a confirmation request: who sent it, the message to show, a callback string, and the UTC
 * time at which the object was created.
 */
using System;

namespace EvbeDex.Web
{
    public class DeleteConfirmation
    {
        public string Sender = String.Empty;
        public DateTime ConfirmationTime = DateTime.UtcNow;
        public string Message = String.Empty;
        public string Callback = string.Empty;

        public DeleteConfirmation(string Sender, string Message, string Callback)
        {
            this.Sender = Sender;
            this.Message = Message;
            this.Callback = Callback;
        }
    }
}
