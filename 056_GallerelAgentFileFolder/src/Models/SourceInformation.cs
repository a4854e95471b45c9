using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.FileFolder.Models
{
    /// <summary>
    /// Provides source information about the current agent's environment and type
    /// </summary>
    /// <param name="environmentOptions">Options containing environment configuration</param>
    [ExcludeFromCodeCoverage]
    public class SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
    {
        /// <inheritdoc/>
        public string Environment
        {
            get
            {
                // The value is read from CurrentValue on every access, so a reloaded environment
                // setting shows up without creating a new instance.
                return environmentOptions.CurrentValue.Environment;
            }
        }

        /// <inheritdoc/>
        public string AgentType => "File Folder";

        /// <inheritdoc/>
        public SourceDtoExtensions Extensions => SourceDtoExtensions.None;
    }
}
