using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;
using Newtonsoft.Json;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

/// <summary>
/// Scheduled task check settings with a polling interval and time thresholds.
/// </summary>
public class WindowsScheduledTaskOptions : TimedOptions
{
    public int PollingInterval { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether disabled scheduled tasks are included in the monitoring
    /// </summary>
    /// <value>
    ///   <c>true</c> if disabled tasks should be included; otherwise, <c>false</c>.
    /// </value>
    public bool IncludeDisabled { get; set; }
    /// <summary>
    /// Controls whether tasks under the Microsoft Windows folder are included.
    /// </summary>
    public bool IncludeMicrosoftWindows { get; set; }

    /// <summary>
    /// Gets or sets the maximum time span to look back for last scheduled task results.
    /// </summary>
    public TimeSpan MaxLookBackTime { get; set; }
}
