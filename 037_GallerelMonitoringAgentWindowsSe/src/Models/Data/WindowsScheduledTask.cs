using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// LastTaskResult is the raw Task Scheduler result code, where 0 means success. LastRunTime and
/// NextRunTime are not nullable, so "never ran" or "no next run" can only appear as a particular
/// DateTime value.
/// </summary>
public class WindowsScheduledTask : NamedUsage
{
    /// <summary>
    /// The description of the scheduled task.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Indicates whether the task is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The folder where the task is stored in the Task Scheduler.
    /// </summary>
    public string Folder { get; set; }

    /// <summary>
    /// The last task result returned by task execution.
    /// </summary>
    public int LastTaskResult { get; set; }

    /// <summary>
    /// The last time the task was run.
    /// </summary>
    public DateTime LastRunTime { get; set; }

    /// <summary>
    /// The next scheduled run time for the task.
    /// </summary>
    public DateTime NextRunTime { get; set; }

    /// <summary>
    /// The current state of the task (Ready, Running, Disabled, etc.).
    /// </summary>
    public string State { get; set; }
}
