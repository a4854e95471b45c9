namespace Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Models;

/// <summary>
/// Carries either one cycle's completion signal or a batch of components. The collector always
/// sends one component per message, or one deletion.
/// </summary>
public class ApplicationInsightsMonitoringUnionType
{
    /// <summary>
    /// Indicates whether the initial collection cycle is complete.
    /// When true, the processor will mark <see cref="Processors.ApplicationInsightsMonitorDataProcessor.InitialProsessingComplete"/> as true.
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// Processed only when InitialCollectionComplete is false.
    /// </summary>
    public List<ApplicationInsightsData> ApplicationInsights { get; set; } = [];
}

public class ApplicationInsightsData
{
    /// <summary>
    /// Gets or sets the name of the Application Insights component.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the Azure Resource ID of the Application Insights component.
    /// </summary>
    public required string ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the resource group name where the Application Insights component is located.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID where the Application Insights component is located.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the display name of the subscription.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the Azure region location of the Application Insights component.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the Instrumentation Key (InstrumentationKey) of the Application Insights component.
    /// </summary>
    public string? InstrumentationKey { get; set; }

    /// <summary>
    /// Gets or sets the Connection String of the Application Insights component.
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the Application ID of the Application Insights component.
    /// </summary>
    public string? AppId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this resource should be deleted.
    /// </summary>
    public bool Delete { get; set; }
}
