/*
 * Carries the fields for editing one ActiveMQ entry: identity, text, warning and error time spans
 * and count limits, connection details and flags. The required members must each be set by every
 * object initializer.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.MessageQueue.ViewModels;

public class ActiveMqEditVm
{
    public required string Name { get; set; }
    public required string CategoryName { get; set; }
    public required string ApplicationName { get; set; }
    public required string ActionName { get; set; }
    public required string Title { get; set; }
    public required string Address { get; set; }
    public required string ConfigurationDescription { get; set; }

    public bool IsNew { get; set; }
    public required string Description { get; set; }
    /// <summary>
    /// Time-span thresholds and count limits for warnings and errors are held as independent
    /// values. Nothing here checks how they relate.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }

    /// <summary>
    /// List&lt;object&gt; places no constraint on the element type. EvaluationType holds the
    /// selected value as an int.
    /// </summary>
    public required List<object> EvaluationTypes { get; set; }
    public bool IsEditMode { get; set; }
    public string? ConnectionString { get; set; }

    public bool IsAuthenticated { get; set; }

    public int EvaluationType { get; set; }
}
