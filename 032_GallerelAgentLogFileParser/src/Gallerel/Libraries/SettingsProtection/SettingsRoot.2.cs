namespace Gallerel.Libraries.SettingsProtection
{
    using System.Collections.Generic;

    using Gallerel.Agent.LogFileParser.Settings;
    using Gallerel.Libraries.Agent.Settings;
    using Gallerel.Libraries.SecretManagement.Configuration;

    /// <summary>
    ///     The user's settings as a json model class.
    /// </summary>
    public class SettingsRoot
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsRoot"/> class.
        /// </summary>
        public SettingsRoot()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsRoot"/> class.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings model.</param>
        /// <param name="versionSettingsModel">The version settings model.</param>
        /// <param name="secretManagementModel">The secret management model.</param>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
        /// <param name="serilogSettingsModel">The serilog settings model.</param>
        /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
        /// <param name="agentSettingsModel">The agent settings model.</param>
        /// <param name="relaySettings">The relay settings.</param>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
        public SettingsRoot(
            EnvironmentSettingsModel environmentSettingsModel,
            VersionSettingsModel versionSettingsModel,
            SecretManagementModel secretManagementModel,
            AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
            SerilogSettingsModel serilogSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            AgentSettingsModel agentSettingsModel,
            RelaySettings relaySettings,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // This constructor reads Environment, Version, ConnectionStrings and AllowedHosts from
            // their wrapper models, so passing null for any of those four throws. The other five
            // sections may be null and are stored as given. Because a public parameterless
            // constructor also exists, System.Text.Json uses that one when deserializing, not this
            // one.
            this.Environment = environmentSettingsModel.Environment;
            this.Version = versionSettingsModel.Version;
            this.SecretManagement = secretManagementModel;
            this.AiDiagnostics = aiDiagnosticsSettingsModel;
            this.Serilog = serilogSettingsModel;
            // The dictionary is shared with the wrapper model, not copied, so any change made
            // through either one shows up in both.
            this.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
            this.Settings = agentSettingsModel;
            this.Relay = relaySettings;
            this.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
        }

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        public string Environment { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the secret management.
        /// </summary>
        /// <value>
        /// The secret management.
        /// </value>
        public SecretManagementModel SecretManagement { get; set; }

        /// <summary>
        /// Gets or sets the AI diagnostics.
        /// </summary>
        /// <value>
        /// The AI diagnostics.
        /// </value>
        public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }

        /// <summary>
        /// Gets or sets the serilog.
        /// </summary>
        /// <value>
        /// The serilog.
        /// </value>
        public SerilogSettingsModel Serilog { get; set; }

        /// <summary>
        /// Gets or sets the connection strings.
        /// </summary>
        /// <value>
        /// The connection strings.
        /// </value>
        public Dictionary<string, string> ConnectionStrings { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public AgentSettingsModel Settings { get; set; }

        /// <summary>
        /// Gets or sets the relay.
        /// </summary>
        /// <value>
        /// The relay.
        /// </value>
        public RelaySettings Relay { get; set; }

        /// <summary>
        /// Gets or sets the name of the allowed hosts.
        /// </summary>
        /// <value>
        /// The name of the allowed hosts.
        /// </value>
        public string AllowedHosts { get; set; }
    }
}
