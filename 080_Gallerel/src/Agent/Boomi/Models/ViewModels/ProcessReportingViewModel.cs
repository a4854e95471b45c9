/*
 * View models that the Reporting and process log actions fill for their views. They hold values
 * only and compute nothing, and their strings default to empty so a view can print them without a
 * null check.
 */
using Gallerel.Agent.Boomi.Models.Boomi;

namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// One page of an account's or atom's failed and running executions (the Reporting actions).
/// </summary>
public class ProcessReportingViewModel
{
    public string ViewModalTitle { get; set; } = string.Empty;

    public string ActionName { get; set; } = string.Empty;

    public List<ExecutionRecord> ExecutionRecords { get; set; } = [];

    public string AccountId { get; set; } = string.Empty;

    /// <summary>
    /// Page defaults to 1 and PageSize to 20; nothing here checks them against TotalItems or
    /// against the number of entries in ExecutionRecords.
    /// </summary>
    public int Page { get; set; } = 1;

    public int PageSize { get; set; } = 20;

    public int TotalItems { get; set; }

    /// <summary>
    /// The thresholds are held as display text, not as TimeSpan values.
    /// </summary>
    public string WarningTimeSpan { get; set; } = string.Empty;

    public string ErrorTimeSpan { get; set; } = string.Empty;

    public bool EnableThresholdEvaluation { get; set; }
}

/// <summary>
/// The process log modal of one document of an execution (GetProcessLogView).
/// </summary>
public class ProcessLogViewModel
{
    public string ResourceId { get; set; } = string.Empty;

    public string CategoryName { get; set; } = string.Empty;

    public string ApplicationName { get; set; } = string.Empty;

    public string ExecutionId { get; set; } = string.Empty;

    public int Index { get; set; }

    public string ViewModalTitle { get; set; } = string.Empty;

    public string DocumentLog { get; set; } = string.Empty;

    /// <summary>
    /// HasDocumentLog and HasErrorLog are set apart from the log text, so nothing here keeps them
    /// in step with DocumentLog and ErrorLog.
    /// </summary>
    public bool HasDocumentLog { get; set; }

    public string ErrorLog { get; set; } = string.Empty;

    public bool HasErrorLog { get; set; }

    public string FileNameDocumentLog { get; set; } = string.Empty;

    public string? FileNameErrorLog { get; set; }

    public string ExecutionUrl { get; set; } = string.Empty;

    /// <summary>
    /// Null until the action attaches a record; FileNameErrorLog and ErrorRowId are also nullable,
    /// unlike the other strings here.
    /// </summary>
    public ExecutionRecord? ExecutionRecord { get; set; }

    public string StatusMessage { get; set; } = string.Empty;

    public string? ErrorRowId { get; set; }
}
