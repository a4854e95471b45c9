using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Represents SSO (Enterprise Single Sign-On) service information.
    /// </summary>
    internal class SsoServiceInfo
    {
        /// <summary>
        /// Gets or sets the computer name where the probe is executed.
        /// </summary>
        public string ServerName { get; set; }
        
        /// <summary>
        /// Gets or sets the SQL Server instance hosting the SSO database.
        /// </summary>
        public string SqlServer { get; set; }
        
        /// <summary>
        /// Gets or sets the SSO database name.
        /// </summary>
        public string SqlDatabase { get; set; }
        
        /// <summary>
        /// Gets or sets the account used when accessing the SSO database.
        /// </summary>
        public string ServiceAccount { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the probe succeeded.
        /// </summary>
        public bool ProbeSucceeded { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the SSO database is online.
        /// </summary>
        public bool IsOnline { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether SecretServer.exe is running on this computer.
        /// </summary>
        public bool IsSecretServerRunning { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the SSO client (SSOCLIENT.EXE) is missing.
        /// </summary>
        public bool IsClientMissing { get; set; }
        
        /// <summary>
        /// Gets or sets the count of SSO warning events.
        /// </summary>
        public int EventCountWarning { get; set; }
        
        /// <summary>
        /// Gets or sets the count of SSO error events.
        /// </summary>
        public int EventCountError { get; set; }
        
        /// <summary>
        /// Gets or sets the diagnostic message providing detailed information about the probe result.
        /// </summary>
        public string DiagnosticMessage { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the probed server appears healthy.
        /// </summary>
        /// <summary>
        /// The SSO server that the BizTalk group names in its management database.
        /// </summary>
        public string GroupSsoServerName { get; set; }

        /// <summary>
        /// Whether the probed SSO server is the one the group names.
        /// </summary>
        public bool IsMasterSecretServer => !string.IsNullOrWhiteSpace(ServerName) && string.Equals(ServerName, GroupSsoServerName, System.StringComparison.OrdinalIgnoreCase);

        public bool IsHealthy => ProbeSucceeded && IsOnline && IsSecretServerRunning;
    }
}
