/*
 * Shapes data for a modal listing a process's failed executions: a header with the process name,
 * an optional clear time and a fallback message, plus one item per execution with preformatted
 * time and duration strings and its ids. HasExecutions and ExecutionCount are computed from the
 * list on each read, so they follow any change to it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying failed execution details in modal.
/// </summary>
public class FailedExecutionDetailsViewModel
{
    public string ProcessName { get; set; } = string.Empty;
    public List<FailedExecutionItemViewModel> Executions { get; set; } = new();
    public string? ClearDateTime { get; set; }

    public bool HasExecutions => Executions.Any();
    public int ExecutionCount => Executions.Count;
    public string Message { get; set; } = string.Empty; // For "no executions" message
}

/// <summary>
/// View model for a single failed execution item.
/// </summary>
public class FailedExecutionItemViewModel
{
    public int Index { get; set; }
    public string Status { get; set; } = string.Empty;
    public string ExecutionId { get; set; } = string.Empty;
    public string Account { get; set; } = string.Empty;
    public string ProcessName { get; set; } = string.Empty;
    public string ExecutionTimeLocal { get; set; } = string.Empty;
    public string ExecutionTimeUtc { get; set; } = string.Empty;
    public string ExecutionFullFolderPath { get; set; } = string.Empty;
    public string AtomName { get; set; } = string.Empty;
    public string FormattedExecutionDuration { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string ExecutionMessage { get; set; } = string.Empty;
    /// <summary>
    /// The raw timestamp sits beside the ExecutionTimeLocal and ExecutionTimeUtc strings, but
    /// nothing here derives them from it, so whoever fills the item must keep all three in step.
    /// </summary>
    public DateTimeOffset ExecutionTime { get; set; }
    public string AccountId { get; set; } = string.Empty;
    public string AtomId { get; set; } = string.Empty;
    public bool IsNewest { get; set; }
}
