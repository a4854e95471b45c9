using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models;

/// <summary>
/// Alarm history for a specific distribution
/// </summary>
public class AlarmHistory
{
    /// <summary>
    /// Timestamp for distribution
    /// </summary>
    public DateTimeOffset LogDateTime { get; set; }

    /// <summary>
    /// Distribution status code
    /// </summary>
    public AlarmHistoryStatusCode StatusCode { get; set; }

    /// <summary>
    /// Log text for the current distribution
    /// </summary>
    public string LogText { get; set; }

    /// <summary>
    /// Which monitor view(s) triggered that the distribution is proceeded
    /// </summary>
    public List<int> MonitorViewIds { get; set; }

    /// <summary>
    /// Creates an alarm history with status OK
    /// </summary>
    /// <param name="logText"></param>
    /// <param name="monitorViewIds"></param>
    /// <returns>New alarm history object</returns>
    public static AlarmHistory OK(string logText, List<int> monitorViewIds) => new() { LogDateTime = DateTimeOffset.UtcNow, StatusCode = AlarmHistoryStatusCode.OK, LogText = logText, MonitorViewIds = monitorViewIds };

    /// <summary>
    /// Creates an alarm history with status Warning
    /// </summary>
    /// <param name="logText"></param>
    /// <param name="monitorViewIds"></param>
    /// <returns>New alarm history object</returns>
    public static AlarmHistory Warning(string logText, List<int> monitorViewIds) => new() { LogDateTime = DateTimeOffset.UtcNow, StatusCode = AlarmHistoryStatusCode.Warning, LogText = logText, MonitorViewIds = monitorViewIds };

    /// <summary>
    /// Creates an alarm history with status Error
    /// </summary>
    /// <param name="logText"></param>
    /// <param name="monitorViewIds"></param>
    /// <returns>New alarm history object</returns>
    public static AlarmHistory Error(string logText, List<int> monitorViewIds) => new() { LogDateTime = DateTimeOffset.UtcNow, StatusCode = AlarmHistoryStatusCode.Error, LogText = logText, MonitorViewIds = monitorViewIds };
}
