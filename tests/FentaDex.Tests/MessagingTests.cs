/*
 * Sends mail through the Email and Sms helpers to a local SMTP server and reads back what it
 * delivered. SmtpServer starts smtp_server.py with a fresh temp directory, waits for its "ready"
 * line, and returns delivered messages as raw text from the maildir. MessagingTests shares one
 * server across the class through IClassFixture and empties the mailbox before each test. The
 * tests then match header and body text, including an X-RcptTo line that lists the envelope
 * recipients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using FentaDex.Messaging;
using Xunit;

namespace FentaDex.Tests
{
    /// <summary>
    /// Runs smtp_server.py (Debian's python3-aiosmtpd) on 127.0.0.1:25 with STARTTLS for the messaging tests.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Each server gets its own GUID-named directory, so separate or leftover runs never share
        /// a maildir.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "fentadex-smtp-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts the server and accepts its self-made certificate, as a caller would.</summary>
        public SmtpServer()
        {
            Directory.CreateDirectory(work);
            // The callback is process-wide and returns true for every certificate. This lets
            // STARTTLS succeed with the script's own certificate for every SmtpClient in the test
            // run.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_server.py");
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{script}\" \"{work}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the script prints its first line. Any other line, or null if the script
            // exits first, aborts the fixture.
            if (process.StandardOutput.ReadLine() != "ready")
            {
                throw new InvalidOperationException("The SMTP server did not start.");
            }
        }

        /// <summary>Takes the messages delivered so far, each as its raw text.</summary>
        public List<string> TakeMessages()
        {
            // Only maildir/new is read, and the files come in no set order, so the tests take one
            // message at a time with Assert.Single.
            var files = Directory.GetFiles(Path.Combine(work, "maildir", "new"));
            var messages = files.Select(File.ReadAllText).ToList();
            // Deleting the files that were read means the next call returns only later deliveries.
            files.ToList().ForEach(File.Delete);
            return messages;
        }

        /// <summary>Stops the server.</summary>
        public void Dispose()
        {
            // Closing standard input is the only stop signal sent. WaitForExit then blocks until
            // the script ends, so the directory is deleted only after the script stops writing to
            // it.
            process.StandardInput.Close();
            process.WaitForExit();
            Directory.Delete(work, true);
        }
    }

    public class MessagingTests : IClassFixture<SmtpServer>
    {
        private readonly SmtpServer server;

        public MessagingTests(SmtpServer server)
        {
            this.server = server;
            // xUnit creates a new instance for each test, so this drains messages that an earlier
            // test left in the shared server.
            server.TakeMessages();
        }

        [Fact]
        public void SendEmailDeliversToEveryRecipientWithAnAttachment()
        {
            Exception ex = null;
            // The To list mixes a comma and a semicolon and ends with a separator. Cc, Bcc and an
            // attachment follow.
            Assert.True(Email.SendEmail("ann@campus.example, bob@campus.example;", "Staff", "sender@campus.example", "Sender", "reply@campus.example",
                "Hello all", "Greetings", new List<string> { "cy@campus.example" }, new List<string> { "dee@campus.example" }, "127.0.0.1",
                false, "test@campus.example", false, false, "notes.txt", Encoding.UTF8.GetBytes("attached text"), "text/plain", ref ex));
            var message = Assert.Single(server.TakeMessages());
            // The envelope holds all four addresses, including the Bcc one, while the asserts
            // below expect no Bcc header in the message.
            Assert.Contains("X-RcptTo: ann@campus.example, bob@campus.example, cy@campus.example, dee@campus.example", message);
            Assert.Contains("Subject: Greetings", message);
            Assert.Contains("\"Sender\" <sender@campus.example>", message);
            Assert.Contains("Reply-To: reply@campus.example", message);
            Assert.Contains("Cc: cy@campus.example", message);
            Assert.DoesNotContain("Bcc:", message);
            Assert.Contains("name=notes.txt", message);
            // The attachment's bytes are expected to appear as base64 in the message.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached text")), message);

            Assert.True(Email.SendEmail("eve@campus.example", "sender@campus.example", "Named", "Body", "Subject", "127.0.0.1", false, null, false, false, ref ex));
            Assert.Contains("\"Named\" <sender@campus.example>", Assert.Single(server.TakeMessages()));
        }

        [Fact]
        public void TestModeSendsToTheTestAddressWithTheRecipientsOnTop()
        {
            Exception ex = null;
            Assert.True(Email.SendEmail("ann@campus.example", "sender@campus.example", "Sender", "reply@campus.example", "The body", "Test mode",
                new List<string> { "cy@campus.example" }, new List<string> { "dee@campus.example" }, "127.0.0.1", true, "tester@campus.example", false, false, ref ex));
            var message = Assert.Single(server.TakeMessages());
            // The trailing newline means the test address is the only envelope recipient.
            Assert.Contains("X-RcptTo: tester@campus.example\n", message);
            var nl = System.Environment.NewLine;
            // In plain-text test mode, the original recipients are listed above the body, one per
            // line, separated by Environment.NewLine.
            Assert.Contains($"TEST EMAIL{nl}Email message original sent to:{nl}TO: ann@campus.example{nl}Cc: cy@campus.example{nl}Bcc: dee@campus.example{nl}Reply to: reply@campus.example{nl}The body", message);

            Assert.True(Email.SendEmail("ann@campus.example", "sender@campus.example", "<b>Html</b>", "Html test", "127.0.0.1", true, "tester@campus.example", true, false));
            // In HTML mode the same block uses <br /> line breaks, and an absent Cc list is stated
            // as such.
            Assert.Contains("TEST EMAIL<br />Email message original sent to:<br />TO: ann@campus.example<br />Cc: No Cc addresses supplied", Assert.Single(server.TakeMessages()));
        }

        [Fact]
        public void SendEmailReturnsFalseOrThrowsWhenTheServerCannotBeReached()
        {
            Exception ex = null;
            Assert.False(Email.SendEmail("ann@campus.example", "sender@campus.example", "Body", "Subject", "127.0.0.2", false, null, false, true, ref ex));
            Assert.IsType<SmtpException>(ex);
            using var message = new MailMessage("sender@campus.example", "ann@campus.example", "Subject", "Body");
            // The MailMessage overload throws the SmtpException instead of returning false.
            Assert.Throws<SmtpException>(() => Email.SendEmail(message, "127.0.0.2", false, ref ex));
            Assert.Empty(server.TakeMessages());
        }

        [Fact]
        public void SmsGoesToTheCarrierGateway()
        {
            using var client = new SmtpClient("127.0.0.1", 25) { EnableSsl = true };
            // The formatting is stripped, so "(555) 123-4567" becomes 5551234567 at the carrier's
            // gateway domain.
            Sms.Send("(555) 123-4567", Sms.Carrier.Verizon, "Hi there", new MailAddress("sender@campus.example"), client);
            var message = Assert.Single(server.TakeMessages());
            Assert.Contains("X-RcptTo: 5551234567@vtext.com", message);
            Assert.Contains("Hi there", message);

            // A number with no digits and a null sender are both refused with argument exceptions.
            Assert.Throws<ArgumentException>(() => Sms.Send("no digits", Sms.Carrier.ATT, "x", new MailAddress("sender@campus.example"), client));
            Assert.Throws<ArgumentNullException>(() => Sms.Send("5551234567", Sms.Carrier.ATT, "x", null, client));
        }
    }
}
