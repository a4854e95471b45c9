/*
 * Plain mutable holder for SMTP server, login, sender and message settings, with no validation or
 * defaults of its own.
 */
namespace Gallerel.Plugin.Alarm.Email.Models
{
    public class EmailSettings
    {
        /// <summary>
        /// Nothing checks the port range here, and an unset port stays zero.
        /// </summary>
        public int Port { get; set; }
        public bool SMTPEnableSSL { get; set; }
        public bool SMTPUseDefaultCredentials { get; set; }
        public string Server { get; set; }
        public string SMTPUserName { get; set; }

        public string SMTPPassword { get; set; }

        public string Subject { get; set; }

        public string From { get; set; }

        public string WebClientURL { get; set; }

        public string TestMailTo { get; set; }
    }
}
