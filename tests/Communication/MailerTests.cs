/*
 * Tests Mailer against an aiosmtpd server started through LocalServer on loopback port 25. Its
 * Mailbox handler stores each received message as a file in a maildir. The delivered text is
 * searched for the sender, both recipients, the attachment names and the body. The second fact
 * needs nothing listening on port 25 and expects the failed send to surface as a plain Exception.
 */
using System;
using System.IO;
using Xunit;
using ZenteDor.General.Core.Communication;

namespace Tests.Communication
{
    public class MailerTests
    {
        [Fact]
        public void SendMessageDeliversAddressesAndAttachments()
        {
            using (var smtp = new LocalServer())
            {
                string box = Path.Combine(smtp.Dir, "box");
                // Port 25 is fixed, so Start first waits for an earlier run to free it before
                // launching the server.
                smtp.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + box, 25);
                string a = Path.Combine(smtp.Dir, "a.txt"), b = Path.Combine(smtp.Dir, "b.bin");
                File.WriteAllText(a, "uno");
                File.WriteAllBytes(b, new byte[] { 0, 1, 2 });
                // An empty string among the attachment paths must not stop the send; only a.txt
                // and b.bin are checked for in the message.
                Assert.True(new Mailer("127.0.0.1").SendMessage("from@example.test",
                    new[] { "one@example.test", "two@example.test" }, new[] { a, "", b }, "cuerpo del mensaje"));
                // Exactly one message file must exist in the maildir's new folder.
                string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(box, "new"))));
                foreach (var s in new[] { "from@example.test", "one@example.test", "two@example.test", "a.txt", "b.bin", "cuerpo del mensaje" })
                    Assert.Contains(s, mail);
            }
        }

        [Fact]
        public void FailedSendThrowsPlainException()
        {
            Assert.False(LocalServer.Listening(25));
            var e = Assert.Throws<Exception>(() => new Mailer("127.0.0.1").SendMessage("from@example.test",
                new[] { "one@example.test" }, new string[0], "x"));
            Assert.NotEmpty(e.Message);
        }
    }
}
