using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

/// <summary>
/// Per-process override, matched by name, Atom and folder path.
/// </summary>
public class BoomiProcessSpecific : TimeSpanThreshold
{
    /// <summary>
    /// Gets or sets the name of the process.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the Atom where the process is located.
    /// </summary>
    public string AtomName { get; set; }

    /// <summary>
    /// Gets or sets the folder full path.
    /// </summary>
    public string FolderFullPath { get; set; }

    /// <summary>
    /// Null means no clear time has been recorded.
    /// </summary>
    public Nullable<DateTimeOffset> ClearDateTime { get; set; }

    public bool EnableClearDateTime { get; set; }

    public bool EnableThresholdEvaluation { get; set; }

    public bool EnabledTrendErrorEvaluation { get; set; }

    public int NumberOfRetries { get; set; }

    public int TotalTimeForRetrying { get; set; }
}
