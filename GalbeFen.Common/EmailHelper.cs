/*
 * Builds an HTML error report from an exception and sends it by SMTP without waiting for delivery.
 * EmailException writes the subject, time, source, optional context, message, first inner message
 * and stack trace, then hands the body to SendMessage for the fixed recipient. SendMessage uses
 * the static host and port with the process's default credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net.Mail;

namespace GalbeFen.Common
{
    public static class EmailHelper
    {
        #region member variables

        private static string m_mailTo   = "errors@company.example";
        private static string m_mailHost = "mail.company.example";        
        private static int    m_port     = 25;
        #endregion

        public static void EmailException(string subject, string from, Exception ex)
        {
            // A null context leaves the context line out of the report.
            EmailException(subject, from, null, ex);
        }

        public static void EmailException(string subject, string from, string context, Exception ex)
        {
            StringBuilder message = new StringBuilder();
            // hh with tt gives a 12-hour time followed by an AM/PM marker.
            message.AppendLine("<body style='font-family:tahoma; font-size: 9pt'><h4>" + subject + " - " + DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss tt") + "</h4>");
            message.AppendFormat("Source: {0}<br/>\r\n", ex.Source);
            if (context != null)
            {
                message.AppendFormat("{0}<br/>\r\n", context);
            }
            message.AppendFormat("Error Message: {0}<br/>\r\n", ex.Message);
            // Only one level of inner exception is reported; deeper messages are dropped.
            if (ex.InnerException != null)
            {
                message.AppendFormat("Inner Exception Message: {0}<br/>\r\n", ex.InnerException.Message);
            }
            message.AppendFormat("<p><strong>Stack Trace</strong><br/>{0}</p></body>", ex.StackTrace);

            SendMessage(from, m_mailTo, subject, message.ToString());
        }

        public static void SendMessage(string from, string to, string subject, string message)
        {
            // Built outside the try, so a null or malformed address throws to the caller.
            MailMessage msg = new MailMessage(from, to, subject, message);
            msg.IsBodyHtml = true;

            try
            {
                // Send the e-mail
                string userstate = "Error";
                SmtpClient smtpClient = new SmtpClient(m_mailHost, m_port);
                smtpClient.UseDefaultCredentials = true;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // The message is written only after the client has connected, so it and the client
                // are disposed once the send has completed.
                smtpClient.SendCompleted += (sender, e) => { msg.Dispose(); smtpClient.Dispose(); };
                // Returns at once; only errors raised while starting the send reach the empty
                // catch, and delivery failures reported to SendCompleted are not examined.
                smtpClient.SendAsync(msg, userstate);
            }
            //small catch for unhandled exceptions
            catch { }
        }

    }
}
