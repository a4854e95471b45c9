using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Settings for one SFTP location. Host and Port come from the base class. NullCheck should run
    /// after deserialisation so that TimeZone and Password are never null.
    /// </summary>
    public class SshLocationConfiguration : BaseHostLocationConfiguration
    {
        /// <summary>
        /// Stores SSH username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Stores SSH password
        /// </summary>
        public ProtectedString Password { get; set; }

        /// <summary>
        /// Stores SSH passphrase
        /// </summary>
        public string PassPhrase { get; set; }

        /// <summary>
        /// Stores SSH private key
        /// </summary>
        public string PrivateKey { get; set; }

        /// <summary>
        /// Stores use of SSH private key
        /// </summary>
        public bool UsePrivateKeyEnabled { get; set; }

        /// <summary>
        /// Stores use of SSH username/password
        /// </summary>
        public bool UseUsernamePasswordEnabled { get; set; }

        /// <summary>
        /// Stores chosen SSH timezone setting
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Stores proxy type
        /// </summary>
        public ProxyTypesEnum ProxyType { get; set; }

        /// <summary>
        /// Stores FTP proxy
        /// </summary>
        public string ProxyHost { get; set; }

        /// <summary>
        /// Stores FTP proxy port
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// Stores proxy username
        /// </summary>
        public string ProxyUsername { get; set; }

        /// <summary>
        /// Stores proxy password
        /// </summary>
        public ProtectedString ProxyPassword { get; set; }

        /// <summary>
        /// Validate and correct configuration
        /// </summary>
        public override void NullCheck()
        {
            // The base fills the exclusion and schedule lists first, so a subclass never sees null
            // collections.
            base.NullCheck();

            // "local" is the marker that TryGetTimeZone maps to TimeZoneInfo.Local. An empty value
            // would otherwise be treated as a zone id lookup.
            if (string.IsNullOrWhiteSpace(this.TimeZone))
                this.TimeZone = "local";

            // The password is cast to string in the login comparer, so it is given an empty value
            // here instead of being left null.
            if (this.Password == null)
                this.Password = (ProtectedString)string.Empty;
        }

        /// <summary>
        /// Create instance with default values
        /// </summary>
        /// <returns>Default SSHLocationModelConfiguration</returns>
        internal static SshLocationConfiguration DefaultSettings()
        {
            // These defaults give a new location that is enabled, not scheduled and not
            // count-checked. It points at "/" on localhost port 22, warns after 10 minutes and
            // errors after 20, and keeps a size filter ceiling of 1048576 bytes (1 MiB) that is
            // off by default.
            var location = new SshLocationConfiguration
            {
                ApplicationId = 0,
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                WarningTimeSpan = TimeSpan.FromMinutes(10).ToString(),
                ErrorTimeSpan = TimeSpan.FromMinutes(20).ToString(),
                Filter = string.Empty,

                Folder = "/",
                IncludeChildFolders = false,
                ExcludeChildFolders = new List<ExcludeChildFolder>(),
                ExcludeChildFoldersByRegEx = new List<ExcludeChildFolderRegEx>(),
                CountEvaluationEnabled = false,
                ErrorCount = 1000,
                WarningCount = 500,

                FilterSizeEnabled = false,
                FilterSizeMax = 1048576,
                FilterSizeMin = 0,
                SchedulingEnabled = false,
                SchedulingIntervals = new List<ScheduleInterval>(),
                
                //SSH
                TimeZone = "local",
                Host = "localhost",
                Port = 22,
                Username = string.Empty,
                Password = (ProtectedString)string.Empty,
                ProxyType = ProxyTypesEnum.None,
                ProxyPort = 8080
            };
            // PassPhrase, PrivateKey and the proxy host and user are left null. NullCheck does not
            // fill them either.
            return location;
        }
    }
}
