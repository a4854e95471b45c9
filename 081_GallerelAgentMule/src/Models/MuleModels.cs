using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Mule.Models;

/// <summary>
/// An application as the agent application on a Mule 3.x runtime lists it (GET applications).
/// </summary>
public class MuleApplication
{
    public string? Name { get; set; }

    public bool Stopped { get; set; }
}

/// <summary>
/// A flow of an application with its statistics (GET application/{name}/flows).
/// </summary>
public class MuleFlow
{
    public string? Name { get; set; }

    public string? Type { get; set; }

    public int FatalErrors { get; set; }

    public decimal AverageProcessingTime { get; set; }

    public int ProcessedEvents { get; set; }

    public int SyncEventsReceived { get; set; }

    public int ExecutionErrors { get; set; }

    public long MinProcessingTime { get; set; }

    public long MaxProcessingTime { get; set; }

    public int AsyncEventsReceived { get; set; }

    public long TotalProcessingTime { get; set; }

    public int TotalEventsReceived { get; set; }
}

/// <summary>
/// An endpoint of an application (GET application/{name}/endpoints).
/// </summary>
public class MuleEndPoint
{
    public string? Name { get; set; }

    public string? Address { get; set; }

    public string? ComponentName { get; set; }

    public bool Inbound { get; set; }

    public bool Outbound { get; set; }

    public bool Connected { get; set; }
}

/// <summary>
/// A connector of an application (GET application/{name}/connectors).
/// </summary>
public class MuleConnector
{
    public string? Name { get; set; }

    public string? Protocol { get; set; }

    public bool Started { get; set; }

    public bool Disposed { get; set; }
}

/// <summary>
/// The third part of a CloudHub application's resource name ("mule/environment/Cloud Hub/app").
/// </summary>
public static class Constants
{
    public const string CloudHubName = "Cloud Hub";

    public const string CloudHub20Name = "Cloud Hub 2.0";
}

/// <summary>
/// Identifies a monitored resource for deletion tracking; equal when name, category and
/// application are equal.
/// </summary>
public record ResourceKeyForDeletion
{
    public ResourceKeyForDeletion(string name, string categoryType, string applicationName)
    {
        Name = name;
        CategoryType = categoryType;
        ApplicationName = applicationName;
    }

    public string Name { get; }

    public string CategoryType { get; }

    public string ApplicationName { get; }
}

/// <summary>
/// Describes this agent to the monitoring side; the environment is read live from options.
/// </summary>
public class SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
{
    public string Environment => environmentOptions.CurrentValue.Environment;

    public string AgentType => "Mule";

    public SourceDtoExtensions Extensions => default;
}
