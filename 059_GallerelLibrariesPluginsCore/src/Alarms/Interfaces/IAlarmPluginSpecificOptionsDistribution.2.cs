using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Combined Distribution Alarm Plugin interface supporting both context-specific options and detailed execution tracking.
    /// Most advanced plugin type supporting monitor view awareness, filtering, routing, and execution history logging.
    /// </summary>
    public interface IAlarmPluginSpecificOptionsDistribution : IAlarmPluginBase
    {
        /// <summary>
        /// Gets a value indicating whether this plugin supports context-specific options.
        /// When true, allows configuration that varies by monitor view or integration context.
        /// </summary>
        bool UsingSpecificOptions { get; }

        /// <summary>
        /// Gets the current context-specific options as a JSON string.
        /// Contains options like custom routing, priorities, filters, or conditional logic per monitor view.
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
        /// Executes the alarm distribution logic with context-specific options and returns detailed execution information.
        /// Most advanced plugin method supporting distribution approach with context-aware processing.
        /// Example: Different email recipients per monitor view or ServiceNow assignment groups per business unit.
        /// </summary>
        /// <param name="alarm">Complete alarm information for distribution</param>
        /// <param name="stylesheet">Custom formatting configuration (null if not used)</param>
        /// <param name="settings">Plugin configuration settings as JSON string</param>
        /// <param name="specificOptions">Context-specific options as JSON string (monitor view settings)</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        /// <returns>Distribution results including success status, execution details, and context-specific processing information</returns>
        AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);

        /// <summary>
        /// Executes a test alarm distribution including context-specific options with detailed validation and execution tracking.
        /// </summary>
        /// <param name="alarm">Test alarm data for distribution validation</param>
        /// <param name="stylesheet">Formatting configuration for test message</param>
        /// <param name="settings">Plugin settings to test</param>
        /// <param name="specificOptions">Context-specific options to test (e.g., monitor view configuration)</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        /// <returns>Test distribution results with detailed execution information and context-specific validation results</returns>
        AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
    }
}
