/*
 * Holds process-wide SMTP settings as static read-write properties, each backed by a field with a
 * default. MailSender's worker reads them all whenever it builds an SmtpClient for a batch, so a
 * change applies from the next batch, and the user name and password become that client's network
 * credential.
 */
namespace ObviFen.Email
{
    using System.Net.Mail;

    public class SmtpSettings
    {
        private static string host = "smtp.office365.com";
        public static string Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// SmtpClient has no implicit TLS, so with EnableSsl true this port is used with a STARTTLS
        /// upgrade.
        /// </summary>
        private static int port = 587;
        public static int Port
        {
            get { return port; }
            set { port = value; }
        }

        private static bool enableSsl = true;
        public static bool EnableSsl
        {
            get { return enableSsl; }
            set { enableSsl = value; }
        }

        private static SmtpDeliveryMethod deliveryMethod = SmtpDeliveryMethod.Network;
        public static SmtpDeliveryMethod DeliveryMethod
        {
            get { return deliveryMethod; }
            set { deliveryMethod = value; }
        }

        private static string targetName = "STARTTLS/smtp.office365.com";
        public static string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        private static string emailUserName = "postbox@mailhost.example";
        public static string EmailUserName
        {
            get { return emailUserName; }
            set { emailUserName = value; }
        }

        private static string password = "<SMTP_PASSWORD>";
        public static string Password
        {
            get { return password; }
            set { password = value; }
        }

    }
}
