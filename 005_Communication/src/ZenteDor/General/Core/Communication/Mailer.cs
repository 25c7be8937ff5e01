using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;

namespace ZenteDor.General.Core.Communication
{
    /// <summary>
    /// Sends plain-text mail with file attachments through an SMTP server, using the credentials of
    /// the current security context.
    /// </summary>
    public class Mailer
    {
        string IPServer;

        /// <summary>
        /// Constructor of the Mailer.
        /// </summary>
        /// <param name="IPServer"> The ip of the mail server</param>
        public Mailer(string IPServer)
        {
            this.IPServer = IPServer;
        }

        /// <summary>
        /// Send a message with attachments
        /// </summary>
        /// <param name="from">the account that will send the message</param>
        /// <param name="to">..and to whom will the account send to</param>
        /// <param name="attachments">The file attacthments to send</param>
        /// <param name="strMessage">The message to be send</param>
        /// <returns>Was the mail sent successfully, <c>true</c> otherwise , <c>false</c>.</returns>
        public bool SendMessage(string from,string[] to, string[] attachments, string strMessage)
        {
            var message = new MailMessage(); 
            try
            {
                message.From = new MailAddress(from);

                // Each recipient uses its address as the display name. A null to or attachments
                // array throws inside the try and is reported through the catch.
                foreach(string s in to)
                    message.To.Add(new MailAddress(s, s));

                message.Body = strMessage;


                foreach (string str in attachments)
                {
                    // Null or empty paths are skipped.
                    if (str is null || str.Equals(""))
                        continue;
                    // LOAD FILE  
                    var data = new Attachment(str, "application/octet-stream");

                    // ADD  DATES TO ATTACHMENTS  
                    var disposition = data.ContentDisposition;
                    // Copies the file's timestamps into the attachment headers.
                    disposition.CreationDate = File.GetCreationTime(str);
                    disposition.ModificationDate = File.GetLastWriteTime(str);
                    disposition.ReadDate = File.GetLastAccessTime(str);

                    // ADD ATTACHMENT  
                    message.Attachments.Add(data);

                }

                using (var smtp = new SmtpClient(this.IPServer))
                {
                    smtp.Credentials = CredentialCache.DefaultNetworkCredentials;
                    // 300000 ms is five minutes.
                    smtp.Timeout = 300000;
                    smtp.Send(message);
                }
                // Disposing the attachments releases the file handles they hold open; the catch
                // does the same on failure.
                message.Attachments.Dispose();
                return true;
            }
            catch (Exception e)
            {
                message.Attachments.Dispose();
                new Logger(typeof(Mailer).FullName).Write("Error sending mail:" + e.ToString());
                // Failures are logged and then rethrown as a plain Exception. It carries the
                // message plus, when present, the inner exception's inner message after "->". The
                // original type and stack trace are not kept.
                throw new Exception(e.Message+(e.InnerException != null && e.InnerException.InnerException != null ? "->" + e.InnerException.InnerException.Message : ""));
            }
        }
    }
}
