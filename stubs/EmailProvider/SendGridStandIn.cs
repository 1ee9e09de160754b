// Stand-in for the SendGrid email API: takes mail sends (POST v3/mail/send) and keeps the emails instead of delivering them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Stubs.Http;

namespace Stubs.EmailProvider
{
    /// <summary>
    /// SendGrid's mail send: POST v3/mail/send with "Authorization: Bearer {key}" and the mail as
    /// JSON (from, subject, personalizations[].to[], content[]). A known key and a mail with a
    /// sender, a recipient and content answer 202 and the email is kept; a wrong key answers 401,
    /// an incomplete mail 400.
    /// </summary>
    public sealed class SendGridStandIn : HttpStandIn
    {
        private SendGridStandIn(string baseUrl, string apiKey)
            : base(baseUrl)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }

        /// <summary>The emails taken, in order.</summary>
        public List<Mail> Mails { get; } = new List<Mail>();

        /// <summary>The process's SendGrid at baseUrl, accepting apiKey (started on first use).</summary>
        public static SendGridStandIn At(string baseUrl, string apiKey)
        {
            return Shared(baseUrl, url => new SendGridStandIn(url, apiKey));
        }

        /// <summary>The emails sent to an address.</summary>
        public List<Mail> MailsTo(string address)
        {
            lock (this)
            {
                return Mails.Where(m => m.To.Contains(address, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        protected override Reply Handle(HttpListenerRequest request, string[] path, string body)
        {
            if (request.HttpMethod != "POST" || string.Join("/", path) != "v3/mail/send")
            {
                return Reply.Text(404, "Unknown address.");
            }
            if (request.Headers["Authorization"] != "Bearer " + ApiKey)
            {
                return Reply.Text(401, "{\"errors\":[{\"message\":\"The provided authorization grant is invalid, expired, or revoked\"}]}");
            }

            XElement json = ParseJson(body);
            var mail = new Mail
            {
                From = (string)json.Element("from")?.Element("email"),
                Subject = (string)json.Element("personalizations")?.Elements().FirstOrDefault()?.Element("subject") ?? (string)json.Element("subject"),
                To = json.Element("personalizations")?.Elements().SelectMany(p => p.Element("to")?.Elements() ?? Enumerable.Empty<XElement>())
                    .Select(t => (string)t.Element("email")).Where(a => !string.IsNullOrEmpty(a)).ToList() ?? new List<string>(),
                Html = json.Element("content")?.Elements().Where(c => (string)c.Element("type") == "text/html").Select(c => (string)c.Element("value")).FirstOrDefault(),
                Text = json.Element("content")?.Elements().Where(c => (string)c.Element("type") == "text/plain").Select(c => (string)c.Element("value")).FirstOrDefault()
            };
            if (string.IsNullOrEmpty(mail.From) || mail.To.Count == 0 || (mail.Html == null && mail.Text == null))
            {
                return Reply.Text(400, "{\"errors\":[{\"message\":\"The mail needs a sender, a recipient and content.\"}]}");
            }
            Mails.Add(mail);
            return Reply.Text(202, string.Empty);
        }

        /// <summary>An email taken by the stand-in.</summary>
        public sealed class Mail
        {
            public string From { get; set; }

            public List<string> To { get; set; }

            public string Subject { get; set; }

            public string Html { get; set; }

            public string Text { get; set; }
        }
    }
}
