// Stand-in for the Abderaware MIME mail builder (namespace Abderaware.Net.Mime), as SSWeb
// HelperClasses/EmailReportSender.cs and HelperClasses/Utility/GEN_Functions.cs call it: messages
// made of typed parts with headers, turned into a System.Net.Mail message for sending.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace Abderaware.Net.Mime
{
    /// <summary>
    /// A MIME header.
    /// </summary>
    public class Header
    {
        internal string Name;
        internal string Value;

        public Header(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// A body part: a type/subtype and its body text (base64 text where a
    /// Content-Transfer-Encoding: base64 header says so).
    /// </summary>
    public class Part
    {
        public Dictionary<string, string> ContentSubtypeParameters = new Dictionary<string, string>();
        public List<Header> Headers = new List<Header>();
        internal string Type;
        internal string Subtype;
        internal string Body;

        public Part(string type, string subtype, string body)
        {
            Type = type;
            Subtype = subtype;
            Body = body;
        }

        internal string GetHeader(string name)
        {
            Header header = Headers.Find(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            return header == null ? null : header.Value;
        }

        internal ContentType ContentType
        {
            get
            {
                ContentType contentType = new ContentType(Type + "/" + Subtype);
                foreach (KeyValuePair<string, string> parameter in ContentSubtypeParameters)
                    contentType.Parameters[parameter.Key] = parameter.Value.Trim('"');
                return contentType;
            }
        }

        /// <summary>
        /// The body as an inline resource, referred to by its Content-ID.
        /// </summary>
        internal LinkedResource ToLinkedResource()
        {
            string encoding = GetHeader("Content-Transfer-Encoding");
            byte[] data = encoding != null && encoding.Equals("base64", StringComparison.OrdinalIgnoreCase) ? Convert.FromBase64String(Body) : Encoding.UTF8.GetBytes(Body);
            LinkedResource resource = new LinkedResource(new MemoryStream(data), ContentType);
            string id = GetHeader("Content-ID");
            if (id != null)
                resource.ContentId = id.Trim('<', '>');
            return resource;
        }
    }

    /// <summary>
    /// A mail message with its address headers.
    /// </summary>
    public abstract class MessageBase
    {
        private static string licenseKey;

        public string To { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }

        public static string LicenseKey
        {
            set { licenseKey = value; }
        }

        internal MailMessage ToMailMessage()
        {
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(From);
            AddAddresses(mail.To, To);
            AddAddresses(mail.CC, CC);
            AddAddresses(mail.Bcc, BCC);
            mail.Subject = Subject;
            mail.SubjectEncoding = Encoding.UTF8;
            mail.BodyEncoding = Encoding.UTF8;
            AddBody(mail);
            return mail;
        }

        /// <summary>
        /// Adds the addresses of a list separated by commas or semicolons (as the report pages
        /// accept them).
        /// </summary>
        private static void AddAddresses(MailAddressCollection addresses, string list)
        {
            foreach (string address in (list ?? "").Split(',', ';'))
            {
                if (address.Trim().Length > 0)
                    addresses.Add(address.Trim());
            }
        }

        protected abstract void AddBody(MailMessage mail);
    }

    /// <summary>
    /// A message of one type: a single text part, or a multipart made of Parts. In a multipart
    /// the text parts become the alternative bodies and the other parts inline resources of the
    /// HTML body (of the plain one where there is no HTML).
    /// </summary>
    public class Message : MessageBase
    {
        public List<Part> Parts = new List<Part>();
        private Part body;

        public Message(string type, string subtype, string text)
        {
            body = new Part(type, subtype, text);
        }

        protected override void AddBody(MailMessage mail)
        {
            if (!body.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
            {
                mail.Body = body.Body;
                mail.IsBodyHtml = body.Subtype.Equals("html", StringComparison.OrdinalIgnoreCase);
                return;
            }
            AlternateView resourceView = null;
            foreach (Part part in Parts)
            {
                if (!part.Type.Equals("text", StringComparison.OrdinalIgnoreCase) || !(part.Subtype.Equals("html", StringComparison.OrdinalIgnoreCase) || part.Subtype.Equals("plain", StringComparison.OrdinalIgnoreCase)))
                    continue;
                AlternateView view = AlternateView.CreateAlternateViewFromString(part.Body, Encoding.UTF8, part.Type + "/" + part.Subtype);
                // The plain text goes first, so clients that can show HTML pick the HTML.
                if (part.Subtype.Equals("html", StringComparison.OrdinalIgnoreCase))
                {
                    mail.AlternateViews.Add(view);
                    resourceView = view;
                }
                else
                {
                    mail.AlternateViews.Insert(0, view);
                    if (resourceView == null)
                        resourceView = view;
                }
            }
            foreach (Part part in Parts)
            {
                if (part.Type.Equals("text", StringComparison.OrdinalIgnoreCase) && (part.Subtype.Equals("html", StringComparison.OrdinalIgnoreCase) || part.Subtype.Equals("plain", StringComparison.OrdinalIgnoreCase)))
                    continue;
                resourceView.LinkedResources.Add(part.ToLinkedResource());
            }
        }
    }

    /// <summary>
    /// An HTML message with a plain-text alternative.
    /// </summary>
    public class HtmlMessage : MessageBase
    {
        private string text;
        private string html;

        public HtmlMessage(string text, string html)
        {
            this.text = text;
            this.html = html;
        }

        protected override void AddBody(MailMessage mail)
        {
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(text, Encoding.UTF8, "text/plain"));
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(html, Encoding.UTF8, "text/html"));
        }
    }
}
