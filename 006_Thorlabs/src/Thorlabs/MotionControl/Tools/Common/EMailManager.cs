/*
 * Builds a MailMessage from a sender, recipients, subject, body and optional attachment file
 * paths, then sends it over SMTP without credentials.
 */
using System.Collections.Generic;
using System.Net.Mail;

namespace Thorlabs.MotionControl.Tools.Common
{
    public class EMailManager
    {
        /// <summary>
        /// Sends an email, no authentication
        /// </summary>
        /// <param name="subject">subject</param>
        /// <param name="body">body</param>
        /// <param name="from">From email</param>
        /// <param name="recipients">list of recipients</param>
        /// <param name="attachments">list of attachments</param>
        public static void SendEMailUsingSMTP(
            string server, string subject, string body,
            string from, string[] recipients,
            List<string> attachments = null)
        {
            var mail = new MailMessage();
            mail.From = new MailAddress(from);

            foreach (var s in recipients)
            {
                mail.To.Add(new MailAddress(s));
            }

            mail.Subject = subject;
            mail.Body = body;

            if (attachments != null)
            {
                foreach (var att in attachments)
                {
                    // Each entry is a file path, and Attachment opens the file here, so a missing
                    // path throws before anything is sent.
                    mail.Attachments.Add(new Attachment(att));
                }
            }

            // An empty or null server uses the parameterless SmtpClient, which takes its host from
            // the application's mail settings in configuration.
            var smtpClient = string.IsNullOrEmpty(server) ? new SmtpClient() : new SmtpClient(server);

            smtpClient.Send(mail);

        }

    }
}
