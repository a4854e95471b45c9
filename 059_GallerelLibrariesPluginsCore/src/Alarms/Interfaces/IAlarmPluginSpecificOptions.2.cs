using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Alarm Plugin interface for plugins that support additional context-specific configuration options.
    /// Inherits core plugin functionality and adds support for monitor view-specific settings.
    /// </summary>
    public interface IAlarmPluginSpecificOptions : IAlarmPluginBase
    {
        /// <summary>
        /// Gets a value indicating whether this plugin supports context-specific options.
        /// When true, allows configuration that varies by monitor view or integration context.
        /// </summary>
        bool UsingSpecificOptions { get; }

        /// <summary>
        /// Gets the current context-specific options as a JSON string.
        /// Contains options like custom routing, priorities, or enable/disable settings per monitor view.
        /// </summary>
        string SpecificOptions { get; }

        /// <summary>
        /// Gets the JSON Schema that defines the structure of context-specific options.
        /// Used for form generation and validation of the options interface.
        /// </summary>
        string SpecificOptionsSchema { get; }

        /// <summary>
        /// Updates the context-specific plugin options with new values.
        /// Used when configuring plugin behavior for different monitor views or integration contexts.
        /// </summary>
        /// <param name="specificOptions">New options to update as a JSON string</param>
        /// <returns>The updated options as a JSON string</returns>
        string UpdateSpecificOptions(string specificOptions);

        /// <summary>
        /// Executes the alarm logic including context-specific options for monitor view-aware behavior.
        /// Example: Different Slack channels for different business units or integration types.
        /// </summary>
        /// <param name="alarm">Complete alarm information</param>
        /// <param name="stylesheet">Custom formatting configuration (null if not used)</param>
        /// <param name="settings">Plugin configuration settings as JSON string</param>
        /// <param name="specificOptions">Context-specific options as JSON string (monitor view settings)</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);

        /// <summary>
        /// Executes a test alarm including context-specific options for validation with different monitor view scenarios.
        /// </summary>
        /// <param name="alarm">Test alarm data for validation purposes</param>
        /// <param name="stylesheet">Formatting configuration for test message</param>
        /// <param name="settings">Plugin settings to test</param>
        /// <param name="specificOptions">Context-specific options to test (e.g., monitor view configuration)</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
    }
}
