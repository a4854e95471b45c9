using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;

/// <summary>
/// Basic Alarm Plugin interface for standard logging-only alarm plugins.
/// Inherits core plugin functionality and adds alarm execution methods.
/// </summary>
public interface IAlarmPlugin : IAlarmPluginBase
{
    /// <summary>
    /// Executes the alarm logic with the provided alarm data and configuration settings.
    /// Core method that all standard alarm plugins must implement for processing alarm notifications.
    /// </summary>
    /// <param name="alarm">Complete alarm information</param>
    /// <param name="stylesheet">Custom formatting and branding configuration (null if not used)</param>
    /// <param name="settings">Plugin configuration settings as JSON string from database</param>
    /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
    void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);

    /// <summary>
    /// Executes a test alarm with the provided configuration to validate plugin setup and connectivity.
    /// Used for configuration testing and troubleshooting without sending real alerts.
    /// </summary>
    /// <param name="alarm">Test alarm data for validation purposes</param>
    /// <param name="stylesheet">Formatting stylesheet for test message</param>
    /// <param name="settings">Plugin settings to test (same as production)</param>
    /// <param name="cancellationToken">Cancellation token for stopping operation if needed</param>
    void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
}
