/*
 * Supplies source details for monitoring: the environment name read from the current options and
 * the agent type constant.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.LogFileParser.Models
{
    /// <summary>
    /// Source Information for monitoring resources. SPID, etc.
    /// </summary>
    public class SourceInformation : ISourceInformation
    {
        /// <summary>
        /// An options monitor rather than a snapshot, so Environment reflects settings reloaded
        /// while the agent runs.
        /// </summary>
        private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

        /// <summary>
        /// Constructor for SourceInformation.
        /// </summary>
        public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
        {
            _environmentOptions = environmentOptions;
        }

        /// <inheritdoc/>
        public string Environment
        {
            get => _environmentOptions.CurrentValue.Environment;
        }

        /// <inheritdoc/>
        public string AgentType
        {
            // Read on every access, so a change to that static field shows here.
            get => Constants.AgentType;
        }

        /// <inheritdoc/>
        public SourceDtoExtensions Extensions { get; }
    }
}
