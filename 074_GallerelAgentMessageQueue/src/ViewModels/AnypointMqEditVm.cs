/*
 * Holds the edit-form data for one Anypoint MQ entry, together with a separate connection object
 * that repeats its identity and location fields. There is no logic here. Every value is set by
 * whoever builds the model.
 */
using System;
using System.Collections.Generic;

using Gallerel.Agent.MessageQueue.ViewModels.Base;

namespace Gallerel.Agent.MessageQueue.ViewModels;

public class AnypointMqEditVm : BaseViewModel
{
    public bool IsNew { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }

    public bool IsEditMode { get; set; }

    public int EvaluationType { get; set; }

    /// <summary>
    /// Because these members are required, each object initializer must assign them, and the
    /// empty-string defaults are replaced by what it assigns.
    /// </summary>
    public required string Name { get; set; } = string.Empty;
    public required string CategoryName { get; set; } = string.Empty;
    public required string ApplicationName { get; set; } = string.Empty;
    public required string ActionName { get; set; } = string.Empty;
    public required string Title { get; set; } = string.Empty;
    public required string ConfigurationDescription { get; set; } = string.Empty;
    public required string Description { get; set; } = string.Empty;
    public required List<object> EvaluationTypes { get; set; } = [];

    /// <summary>
    /// The same four fields also exist on Connection. Nothing here keeps the two copies in step, so
    /// each must be set on its own.
    /// </summary>
    public string OrganizationId { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;
    public string EnvironmentId { get; set; } = string.Empty;
    public string RegionId { get; set; } = string.Empty;

    /// <summary>
    /// AnypointMqConnectionVm has no required members, which lets new() serve as its default. The
    /// initializer must still assign it because Connection is required.
    /// </summary>
    public required AnypointMqConnectionVm Connection { get; set; } = new();

    public bool IsEuPanel { get; set; }
}

/// <summary>
/// Every field defaults to empty or false, so a freshly created instance holds no nulls.
/// </summary>
public class AnypointMqConnectionVm
{
    public string Name { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string ApplicationName { get; set; } = string.Empty;

    public string OrganizationId { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;
    public string EnvironmentId { get; set; } = string.Empty;
    public string RegionId { get; set; } = string.Empty;

    public bool IsEuPanel { get; set; }
}
