using netDumbster.smtp;
using ObviFen.Email;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CyvoVel.Tests
{
    public class MailSenderTests
    {
        [Fact]
        public void BuiltEmailArrivesAtTheServer()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the SMTP
            // server can bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (SimpleSmtpServer server = SimpleSmtpServer.Start(port))
            {
                // SmtpSettings is static, so these values stay set for every later test in the
                // same process.
                SmtpSettings.Host = "127.0.0.1";
                SmtpSettings.Port = port;
                SmtpSettings.EnableSsl = false;

                MailSender sender = new MailSender();
                sender.BuildEmail("desk@site.example", "resident@site.example", "Parcel", "<p>A parcel is at the desk.</p>");
                sender.SendEmails();
                // The server may record the mail after SendEmails returns, so wait up to 10 s; on
                // timeout SpinUntil just returns false and Assert.Single reports the failure.
                SpinWait.SpinUntil(() => server.ReceivedEmailCount > 0, TimeSpan.FromSeconds(10));

                SmtpMessage mail = Assert.Single(server.ReceivedEmail);
                Assert.Equal("desk@site.example", mail.FromAddress.Address);
                Assert.Equal("resident@site.example", mail.ToAddresses.Single().Address);
                Assert.Equal("Parcel", mail.Subject);
                // The body is sent as HTML, so the header is checked in the raw data and the text
                // in the first part.
                Assert.Contains("Content-Type: text/html", mail.Data);
                Assert.Contains("A parcel is at the desk.", mail.MessageParts[0].BodyData);
            }
        }
    }
}
