/*
 * Settings for one monitored queue manager connection: where to connect, which queue to read, how
 * often to poll, and where events go. LogApi holds the credentials and base address for the
 * central Log API. BadMessageConfig names the queue for bad messages. The nested objects are
 * created with defaults, so they are non-null unless configuration binding explicitly sets them to
 * null.
 */
using Gallerel.Libraries.SettingsProtection;

using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.IBM.Models.Settings
{
    public class LogSource
    {
        /// <summary>
        /// A fresh Guid is generated for each new instance; configuration binding overwrites it
        /// whenever a value is supplied.
        /// </summary>
        public Guid ConfigurationId { get; set; } = Guid.NewGuid();
        
        public string Name { get; set; } = string.Empty;

        public bool Enabled { get; set; } = true;
        public string Server { get; set; } = string.Empty;
        public int Port { get; set; } = 0;
        public string Manager { get; set; } = string.Empty;
        public string Channel { get; set; } = string.Empty;
        public bool AuthenticationEnabled { get; set; } = false;
        public string Username { get; set; } = string.Empty;
        
        [Protect]
        public string Password { get; set; } = string.Empty;

        public bool UseSSL { get; set; } = false;
        public string SSLCipherSpec { get; set; } = string.Empty;
        public string SSLKeyRepository { get; set; } = string.Empty;
        public string Queue { get; set; } = string.Empty;

        /// <summary>
        /// The range of 30 to 300 seconds applies only when DataAnnotations validation is run on
        /// this object; the attribute does not restrict assignment by itself.
        /// </summary>
        [Range(30, 300, ErrorMessage = "PollingInterval must be between 30 and 300 seconds.")]
        public int PollingInterval { get; set; } = 60; // In seconds
        public int DefaultLogStatusCode {  get; set; } = -1;
        public string DefaultMessageTypeName { get; set; } = "Monitoring Event";
        /// <summary>
        /// Initialised here so that code reading BadMessages.QueueName needs no null check when the
        /// section is absent.
        /// </summary>
        public BadMessageConfig BadMessages { get; set; } = new BadMessageConfig();
        public LogApi LogAPI { get; set; } = new LogApi();
        public int LogAgentId { get; set; } = 0;
        public bool UseConfigurationDatabase { get; set; } = false;
        
        [Protect]
        public string ConfigurationDatabaseConnectionString { get; set; } = string.Empty;
    }

    public class LogApi
    {
        public string ClientId { get; set; } = string.Empty;

        [Protect]
        public string ClientSecret { get; set; } = string.Empty;
        public string Scope { get; set; } = string.Empty;
        public string IdpTokenEndpoint { get; set; } = string.Empty;
        public bool UseLogApiUrl { get; set; } = true;

        /// <summary>
        /// Holds the value exactly as it was set; the trailing slash is added only when the value
        /// is read.
        /// </summary>
        private string _logApiUri = string.Empty;

        /// <summary>
        /// Returns the stored URL with a trailing slash ensured. For example, a value ending in
        /// "/api" is read back as ending in "/api/". Under standard URI resolution, a relative path
        /// combined with this base then stays under "api" instead of replacing it.
        /// </summary>
        public string LogApiBaseUrl
        {
            get
            {
                // Empty or whitespace values come back unchanged, so an unset URL stays empty
                // instead of becoming "/".
                if (string.IsNullOrWhiteSpace(_logApiUri))
                    return _logApiUri;

                return _logApiUri.EndsWith('/') ? _logApiUri : _logApiUri + "/";
            }
            set
            {
                _logApiUri = value;
            }
        }

        public bool LogApiIsProtected { get; set; }
    }

    public class BadMessageConfig
    {
        public string QueueName { get; set; } = string.Empty;
    }
}
