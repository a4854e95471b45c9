/*
 * Describes one telemetry component's identity, configuration, ingestion limits and network
 * settings, built through Succeeded or Failed. Succeeded copies every optional argument one-to-one
 * and turns a null tag dictionary into an empty one. Failed sets only the name, message and error
 * text, so every other field stays null. The read-only properties turn nullable values into plain
 * booleans, each with its own default for null: an unknown DailyCapReached, public ingestion or
 * public query reads as false, but an unknown DisableLocalAuth makes IsLocalAuthEnabled read as
 * true.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Application Insights details retrieval.
/// </summary>
public class ApplicationInsightsDetailsResult
{
    /// <summary>
    /// Indicates whether the operation succeeded or failed.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// A human-readable status message describing the result.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the Application Insights component.
    /// </summary>
    public required string ApplicationInsightsName { get; set; }

    /// <summary>
    /// The subscription ID containing the Application Insights component.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// The resource group containing the Application Insights component.
    /// </summary>
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// The full Azure resource ID of the Application Insights component.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    /// The Azure location where the Application Insights component is located.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// The provisioning state of the Application Insights component.
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The kind of Application Insights component (Web, Other, etc.).
    /// </summary>
    public string? Kind { get; set; }

    /// <summary>
    /// The application type for the Application Insights component.
    /// </summary>
    public string? ApplicationType { get; set; }

    /// <summary>
    /// The instrumentation key for sending telemetry data.
    /// </summary>
    public string? InstrumentationKey { get; set; }

    /// <summary>
    /// The connection string for the Application Insights component.
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// The application ID for the Application Insights component.
    /// </summary>
    public string? ApplicationId { get; set; }

    /// <summary>
    /// The flow type for correlating telemetry data.
    /// </summary>
    public string? FlowType { get; set; }

    /// <summary>
    /// The request source for identifying the origin of telemetry data.
    /// </summary>
    public string? RequestSource { get; set; }

    /// <summary>
    /// The ARM resource ID of the associated Log Analytics workspace.
    /// </summary>
    public string? WorkspaceResourceId { get; set; }

    /// <summary>
    /// The daily data volume cap in GB.
    /// </summary>
    public double? DailyCapGb { get; set; }

    /// <summary>
    /// Indicates whether the daily cap has been reached.
    /// </summary>
    public bool? DailyCapReached { get; set; }

    /// <summary>
    /// The percentage of daily cap used.
    /// </summary>
    public double? DailyCapPercentUsed { get; set; }

    /// <summary>
    /// The retention period in days for telemetry data.
    /// </summary>
    public int? RetentionInDays { get; set; }

    /// <summary>
    /// Indicates whether IP masking is disabled.
    /// </summary>
    public bool? DisableIpMasking { get; set; }

    /// <summary>
    /// Indicates whether local authentication is disabled.
    /// </summary>
    public bool? DisableLocalAuth { get; set; }

    /// <summary>
    /// Indicates if public network access for ingestion is enabled.
    /// </summary>
    public bool? PublicNetworkAccessForIngestion { get; set; }

    /// <summary>
    /// Indicates if public network access for query is enabled.
    /// </summary>
    public bool? PublicNetworkAccessForQuery { get; set; }

    /// <summary>
    /// The sampling percentage for telemetry data.
    /// </summary>
    public double? SamplingPercentage { get; set; }

    /// <summary>
    /// Tags associated with the Application Insights component.
    /// </summary>
    public Dictionary<string, string> Tags { get; set; } = new();

    /// <summary>
    /// The date and time when the component was created.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// The date and time when the component was last modified.
    /// </summary>
    public DateTimeOffset? LastModifiedOn { get; set; }

    /// <summary>
    /// Detailed error information (populated on failure).
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates a result instance for successful details retrieval.
    /// </summary>
    public static ApplicationInsightsDetailsResult Succeeded(
        string applicationInsightsName,
        string message,
        string? subscriptionId = null,
        string? resourceGroupName = null,
        string? resourceId = null,
        string? location = null,
        string? provisioningState = null,
        string? kind = null,
        string? applicationType = null,
        string? instrumentationKey = null,
        string? connectionString = null,
        string? applicationId = null,
        string? flowType = null,
        string? requestSource = null,
        string? workspaceResourceId = null,
        double? dailyCapGb = null,
        bool? dailyCapReached = null,
        double? dailyCapPercentUsed = null,
        int? retentionInDays = null,
        bool? disableIpMasking = null,
        bool? disableLocalAuth = null,
        bool? publicNetworkAccessForIngestion = null,
        bool? publicNetworkAccessForQuery = null,
        double? samplingPercentage = null,
        Dictionary<string, string>? tags = null,
        DateTimeOffset? createdOn = null,
        DateTimeOffset? lastModifiedOn = null)
    {
        // Nothing is validated or derived here: DailyCapGb, DailyCapPercentUsed and
        // DailyCapReached are stored as given with no cross-check, so a result can hold 120
        // percent used with DailyCapReached false. A passed tag dictionary is kept as the same
        // instance. Example: provisioningState "succeeded" and no tags give IsProvisioned true,
        // because the comparison ignores case, and HasTags false, because Tags is an empty
        // dictionary. A null ProvisioningState makes IsProvisioned false, and an empty
        // instrumentation key, connection string or workspace ID counts as missing, just like
        // null.
        return new ApplicationInsightsDetailsResult
        {
            Success = true,
            ApplicationInsightsName = applicationInsightsName,
            Message = message,
            SubscriptionId = subscriptionId,
            ResourceGroupName = resourceGroupName,
            ResourceId = resourceId,
            Location = location,
            ProvisioningState = provisioningState,
            Kind = kind,
            ApplicationType = applicationType,
            InstrumentationKey = instrumentationKey,
            ConnectionString = connectionString,
            ApplicationId = applicationId,
            FlowType = flowType,
            RequestSource = requestSource,
            WorkspaceResourceId = workspaceResourceId,
            DailyCapGb = dailyCapGb,
            DailyCapReached = dailyCapReached,
            DailyCapPercentUsed = dailyCapPercentUsed,
            RetentionInDays = retentionInDays,
            DisableIpMasking = disableIpMasking,
            DisableLocalAuth = disableLocalAuth,
            PublicNetworkAccessForIngestion = publicNetworkAccessForIngestion,
            PublicNetworkAccessForQuery = publicNetworkAccessForQuery,
            SamplingPercentage = samplingPercentage,
            Tags = tags ?? new Dictionary<string, string>(),
            CreatedOn = createdOn,
            LastModifiedOn = lastModifiedOn
        };
    }

    /// <summary>
    /// Creates a result instance for a failed details retrieval operation.
    /// </summary>
    public static ApplicationInsightsDetailsResult Failed(
        string applicationInsightsName,
        string message,
        string? errorMessage = null)
    {
        // On a failure the derived properties come from defaults, not from the component.
        // IsProvisioned, HasInstrumentationKey, HasConnectionString, IsWorkspaceBased,
        // IsDailyCapReached, IsPublicIngestionEnabled, IsPublicQueryEnabled and HasTags all read
        // false. IsLocalAuthEnabled reads true, because the null DisableLocalAuth becomes false
        // before it is negated. HasTags reads Tags.Count directly, so assigning null to Tags after
        // construction makes it throw.
        return new ApplicationInsightsDetailsResult
        {
            Success = false,
            ApplicationInsightsName = applicationInsightsName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Gets the timestamp when the details were retrieved.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Indicates if the Application Insights component is provisioned successfully.
    /// </summary>
    public bool IsProvisioned => 
        string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Indicates if the Application Insights has an instrumentation key.
    /// </summary>
    public bool HasInstrumentationKey => !string.IsNullOrEmpty(InstrumentationKey);

    /// <summary>
    /// Indicates if the Application Insights has a connection string.
    /// </summary>
    public bool HasConnectionString => !string.IsNullOrEmpty(ConnectionString);

    /// <summary>
    /// Indicates if the Application Insights is workspace-based.
    /// </summary>
    public bool IsWorkspaceBased => !string.IsNullOrEmpty(WorkspaceResourceId);

    /// <summary>
    /// Indicates if the daily cap has been reached.
    /// </summary>
    public bool IsDailyCapReached => DailyCapReached.GetValueOrDefault();

    /// <summary>
    /// Indicates if local authentication is enabled.
    /// </summary>
    public bool IsLocalAuthEnabled => !DisableLocalAuth.GetValueOrDefault();

    /// <summary>
    /// Indicates if public network access for ingestion is available.
    /// </summary>
    public bool IsPublicIngestionEnabled => PublicNetworkAccessForIngestion.GetValueOrDefault();

    /// <summary>
    /// Indicates if public network access for query is available.
    /// </summary>
    public bool IsPublicQueryEnabled => PublicNetworkAccessForQuery.GetValueOrDefault();

    /// <summary>
    /// Indicates if the Application Insights component has tags.
    /// </summary>
    public bool HasTags => Tags.Count > 0;
}
