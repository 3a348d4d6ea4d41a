/*
 * Tests Mail.Send inside the hosted site. One test runs a throwaway SMTP server with Python's
 * aiosmtpd on Site.SmtpPort and reads that server's console output to find the delivered headers.
 * The other test has nothing listening on the port, and it expects false and a dated entry in the
 * site's error log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GALDAVO.Tests
{
    public class MailTests
    {
        [Fact]
        public void Send_DeliversHtmlMailToSmtpServer()
        {
            ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + Site.SmtpPort)
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process smtp = Process.Start(psi))
            {
                try
                {
                    // Polls for up to ten seconds until the SMTP process accepts connections, so
                    // that sending does not race the server's start-up.
                    for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
                    Assert.Equal("True", Site.Run(() =>
                        new Mail("127.0.0.1", "site@example.com", "pwd", "tom@example.com", "Hello", "<b>Hi</b>").Send().ToString()));
                }
                finally { smtp.Kill(); }
                // The output is read only after Kill, because ReadToEnd returns only once the
                // process has ended and its output stream has closed.
                string received = smtp.StandardOutput.ReadToEnd();
                Assert.Contains("Subject: Hello", received);
                Assert.Contains("To: tom@example.com", received);
                Assert.Contains("text/html", received);
            }
        }

        [Fact]
        public void Send_RefusedServer_ReturnsFalseAndRecordsError()
        {
            // Test parallelization is turned off for the assembly (see WebTests), so no SMTP
            // server from the other test is listening here and the connection is refused.
            Assert.Equal("False", Site.Run(() =>
                new Mail("127.0.0.1", "site@example.com", "pwd", "tom@example.com", "Hello", "<b>Hi</b>").Send().ToString()));
            string log = Site.Run(() => FileControl.ReaderFileData(Error.LogPath));
            Assert.Contains("邮件发送出错", log);
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), log);
        }

        private static bool Listening()
        {
            try { using (new TcpClient("127.0.0.1", Site.SmtpPort)) return true; }
            catch (SocketException) { return false; }
        }
    }
}
