namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Contains monitoring data for an Azure Function App including state, health, and function execution metrics.
/// </summary>
public class FunctionAppMonitoringData
{
    /// <summary>
    /// Name of the Function App.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Resource group containing this Function App.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Azure subscription ID containing this Function App.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Azure resource ID of the Function App.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    /// Current state of the Function App (Running, Stopped, etc.).
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    /// Expected state from subscription configuration (overrides computed state).
    /// </summary>
    public string? ExpectedState { get; set; }

    /// <summary>
    /// Whether the Function App is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Availability state of the Function App.
    /// </summary>
    public string? AvailabilityState { get; set; }

    /// <summary>
    /// Type of hosting plan (Consumption, Premium, Dedicated, etc.).
    /// </summary>
    public string? HostingPlanType { get; set; }

    /// <summary>
    /// Azure Functions runtime version.
    /// </summary>
    public string? RuntimeVersion { get; set; }

    /// <summary>
    /// Runtime stack (dotnet, node, python, etc.).
    /// </summary>
    public string? RuntimeStack { get; set; }

    /// <summary>
    /// Number of individual functions in this app.
    /// </summary>
    public int FunctionCount { get; set; }

    /// <summary>
    /// Total success count across all functions.
    /// </summary>
    public int TotalSuccessCount { get; set; }

    /// <summary>
    /// Total failure count across all functions.
    /// </summary>
    public int TotalFailureCount { get; set; }

    /// <summary>
    /// Default hostname for accessing the Function App.
    /// </summary>
    public string? DefaultHostName { get; set; }

    /// <summary>
    /// Last healthy response time in the last period.
    /// </summary>
    public DateTimeOffset? LastHealthyTime { get; set; }

    /// <summary>
    /// Whether Azure Function monitoring (Application Insights) is enabled.
    /// </summary>
    public bool AzureMonitoringIsEnabled { get; set; }

    /// <summary>
    /// Indicates whether the app settings configuration is available/accessible.
    /// </summary>
    public bool? AppSettingsAvailable { get; set; }

    /// <summary>
    /// Application Insights instrumentation key of the Function App (if enabled).
    /// </summary>
    public string? AppInsightsInstrumentationKey { get; set; }

    /// <summary>
    /// Flag indicating this resource has been deleted in Azure.
    /// </summary>
    public bool Delete { get; set; } = false;

    /// <summary>
    /// Subscription display name.
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Whether Azure Functions are enabled (may be disabled via subscription configuration).
    /// </summary>
    public bool FunctionsEnabled { get; set; } = true;
}
