using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Distribution Alarm Plugin interface for batch notification plugins with detailed execution tracking.
    /// Returns execution details for monitoring and logging distribution attempts and failures.
    /// </summary>
    public interface IAlarmPluginDistribution : IAlarmPluginBase
    {
        /// <summary>
        /// Executes the alarm distribution logic and returns detailed execution information.
        /// Used for plugins that need execution tracking and logging capabilities.
        /// </summary>
        /// <param name="alarm">Complete alarm information for distribution</param>
        /// <param name="stylesheet">Custom formatting configuration (null if not used)</param>
        /// <param name="settings">Plugin configuration settings as JSON string</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        /// <returns>Distribution results including success status, execution details, and any errors encountered</returns>
        /// <remarks>
        /// Distribution plugins can return different results based on recipient/endpoint processing.
        /// Results are used for monitoring, logging, and execution history tracking in the UI.
        /// </remarks>
        AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);

        /// <summary>
        /// Executes a test alarm distribution with detailed execution tracking for validation purposes.
        /// </summary>
        /// <param name="alarm">Test alarm data for distribution validation</param>
        /// <param name="stylesheet">Formatting configuration for test message</param>
        /// <param name="settings">Plugin settings to test</param>
        /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
        /// <returns>Test distribution results with detailed execution information and any issues encountered</returns>
        AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
    }
}
