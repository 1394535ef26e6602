/*
 * Builds and sends mail over SMTP. The shorter overloads forward to the full builder and pass null
 * for the parts they leave out. The builder fills in a default sender, then either sends
 * everything to a single test address or splits out the real recipients. It adds an optional
 * attachment and hands the message to the final overload, which sends over SSL and either rethrows
 * a failure or reports it through ex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace FentaDex.Messaging
{
    public class Email
    {
    
        public static bool SendEmail(string toEmailAddress, string fromEmailAddress, string emailBody,
            string emailSubject, string smtpServer, bool isTestEmail, string testEmailAddress, bool isBodyHtml,
            bool catchErrors)
        {
            // A fresh exception is created only to satisfy the ref parameter; the caller of this
            // overload sees just the boolean result.
            var ex = new Exception();
            // The sender address is also passed as the display name.
            return SendEmail(toEmailAddress, null, fromEmailAddress, fromEmailAddress, null, emailBody, emailSubject,
                null, null, smtpServer, isTestEmail, testEmailAddress, isBodyHtml, catchErrors, null, null, null, ref ex);
        }

        /// <summary>
        /// Same as the overload above, but on a caught failure the exception is returned through
        /// ex.
        /// </summary>
        public static bool SendEmail(string toEmailAddress, string fromEmailAddress, string emailBody,
            string emailSubject, string smtpServer, bool isTestEmail, string testEmailAddress, bool isBodyHtml,
            bool catchErrors, ref Exception ex)
        {
            return SendEmail(toEmailAddress, null, fromEmailAddress, fromEmailAddress, null, emailBody, emailSubject,
                null, null, smtpServer, isTestEmail, testEmailAddress, isBodyHtml, catchErrors, null, null, null, ref ex);
        }

        /// <summary>
        /// The only difference from the overload above is that the caller supplies the sender's
        /// display name.
        /// </summary>
        public static bool SendEmail(string toEmailAddress, string fromEmailAddress, string fromName, string emailBody,
            string emailSubject, string smtpServer, bool isTestEmail, string testEmailAddress, bool isBodyHtml,
            bool catchErrors, ref Exception ex)
        {
            return SendEmail(toEmailAddress, null, fromEmailAddress, fromName, null, emailBody, emailSubject, null, null,
                smtpServer, isTestEmail, testEmailAddress, isBodyHtml, catchErrors, null, null, null, ref ex);
        }

        /// <summary>
        /// Adds reply-to, Cc and Bcc; the recipient name and the attachment stay null.
        /// </summary>
        public static bool SendEmail(string toEmailAddress, string fromEmailAddress,
            string fromName, string replyToEmailAddress, string emailBody, string emailSubject,
            List<string> ccEmailAddresses, List<string> bccEmailAddresses, string smtpServer,
            bool isTestEmail, string testEmailAddress, bool isBodyHtml, bool catchErrors, ref Exception ex)
        {
            return SendEmail(toEmailAddress, null, fromEmailAddress, fromName, replyToEmailAddress, emailBody,
                emailSubject, ccEmailAddresses, bccEmailAddresses, smtpServer, isTestEmail, testEmailAddress, isBodyHtml,
                catchErrors, null, null, null, ref ex);
        }

        /// <summary>
        /// The attachment is added only when its name, bytes and type are all non-null.
        /// </summary>
        public static bool SendEmail(string toEmailAddress, string toName, string fromEmailAddress,
            string fromName, string replyToEmailAddress, string emailBody, string emailSubject,
            List<string> ccEmailAddresses, List<string> bccEmailAddresses, string smtpServer,
            bool isTestEmail, string testEmailAddress, bool isBodyHtml, bool catchErrors, string attachmentName,
            byte[] attachmentFile, string attachmentFileType, ref Exception ex)
        {
            // Blank sender fields fall back to fixed defaults.
            if (string.IsNullOrWhiteSpace(fromEmailAddress)) fromEmailAddress = "noreply@mailer.example";
            if (string.IsNullOrWhiteSpace(fromName)) fromName = "Automated Emailer";

            var mailMessage = new MailMessage
            {
                IsBodyHtml = isBodyHtml,
                Subject = emailSubject,
                From = !string.IsNullOrWhiteSpace(fromName)
                    ? new MailAddress(fromEmailAddress, fromName)
                    : new MailAddress(fromEmailAddress)
            };

            var mailBody = new System.Text.StringBuilder();
            // Testing email configuration (redirect to and append original sent to)
            if (isTestEmail)
            {
                // The line break follows the body format, so the header reads correctly in both
                // HTML and plain text.
                var nl = isBodyHtml ? "<br />" : Environment.NewLine;
                // In test mode Cc and Bcc are only listed in the body and never added as
                // recipients; testEmailAddress becomes the sole To.
                mailBody.Append(
                    $"TEST EMAIL{nl}Email message original sent to:{nl}TO: {toEmailAddress}{nl}Cc: {(ccEmailAddresses?.Count > 0 ? string.Join(", ", ccEmailAddresses.ToArray()) : "No Cc addresses supplied")}{nl}Bcc: {(bccEmailAddresses?.Count > 0 ? string.Join(", ", bccEmailAddresses.ToArray()) : "No Bcc addresses supplied")}{nl}Reply to: {(!string.IsNullOrWhiteSpace(replyToEmailAddress) ? replyToEmailAddress : "No reply to used")}{nl}");
                mailMessage.To.Add(new MailAddress(testEmailAddress));
            }
            else
            {
                // Format the email addresses - replace , with ;
                toEmailAddress = toEmailAddress.Replace(",", ";");
                var toAddresses = toEmailAddress.Split(';').Where(x => !string.IsNullOrWhiteSpace(x));
                foreach (var email in toAddresses)
                    mailMessage.To.Add(!string.IsNullOrWhiteSpace(toName)
                        ? new MailAddress(email.Trim(), toName)
                        : new MailAddress(email.Trim()));
                // Null or empty lists are skipped.
                if (ccEmailAddresses?.Count > 0)
                    foreach (var email in ccEmailAddresses)
                        mailMessage.CC.Add(email);
                if (bccEmailAddresses?.Count > 0)
                    foreach (var email in bccEmailAddresses)
                        mailMessage.Bcc.Add(email);
            }

            // In test mode the caller's body follows the test header.
            mailBody.Append(emailBody);
            mailMessage.Body = mailBody.ToString();

            // Add reply to if utilized
            if (!string.IsNullOrWhiteSpace(replyToEmailAddress))
                mailMessage.ReplyToList.Add(new MailAddress(replyToEmailAddress));

            // Add attachment if required
            if (attachmentFile != null && attachmentFileType != null && attachmentName != null)
            {
                // The byte array is read through a MemoryStream, and attachmentFileType is passed
                // as the media type.
                var attachment = new Attachment(new MemoryStream(attachmentFile), attachmentName, attachmentFileType);
                mailMessage.Attachments.Add(attachment);
            }

            // Send the email message
            var retVal = SendEmail(mailMessage, smtpServer, catchErrors, ref ex);

            // Disposing the message also releases its attachments and their streams.
            mailMessage.Dispose();

            return retVal;
        }

        /// <summary>
        /// Sends a finished message and reports success, or on a caught failure returns false and
        /// stores the exception.
        /// </summary>
        public static bool SendEmail(MailMessage mailMessage, string smtpServer, bool catchErrors, ref Exception ex)
        {
            var retVal = true;
            var smtpClient = new SmtpClient();
            try
            {
                // Setting Host inside the try means a bad host is handled by catchErrors too; port
                // and credentials keep the SmtpClient defaults.
                smtpClient.Host = smtpServer;
                smtpClient.EnableSsl = true;
                smtpClient.Send(mailMessage);
            }
            catch (Exception e)
            {
                // A rethrow keeps the original stack trace and leaves ex untouched.
                if (!catchErrors)
                    throw;
                retVal = false;
                // ex is only replaced on failure, so after a success it still holds whatever the
                // caller passed in.
                ex = e;
            }
            finally
            {
                // The client is disposed whether the send succeeds, fails or rethrows.
                smtpClient.Dispose();
            }
            return retVal;
        }
    }
}
