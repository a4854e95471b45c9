namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Result model for Application Insights details action.
/// Contains comprehensive information about an Azure Application Insights resource.
/// </summary>
public class ApplicationInsightsDetailsResult
{
    /// <summary>
    /// Indicates whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Human-readable success or error message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the Application Insights resource.
    /// </summary>
    public required string ApplicationInsightsName { get; set; }

    /// <summary>
    /// The subscription ID containing the Application Insights resource.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// The resource group containing the Application Insights resource.
    /// </summary>
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// The full resource ID of the Application Insights resource.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    /// The Azure region where the Application Insights resource is located.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// The provisioning state of the Application Insights resource.
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The resource kind (e.g., "web").
    /// </summary>
    public string? Kind { get; set; }

    /// <summary>
    /// The application type of the Application Insights resource (e.g., "web").
    /// </summary>
    public string? ApplicationType { get; set; }

    /// <summary>
    /// The instrumentation key for the Application Insights resource.
    /// </summary>
    public string? InstrumentationKey { get; set; }

    /// <summary>
    /// The OpenTelemetry connection string containing endpoint and instrumentation key.
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// The application ID for the Application Insights resource.
    /// </summary>
    public string? ApplicationId { get; set; }

    /// <summary>
    /// The flow type for the application (e.g., "Redfield").
    /// </summary>
    public string? FlowType { get; set; }

    /// <summary>
    /// The source type for request tracking (e.g., "rest").
    /// </summary>
    public string? RequestSource { get; set; }

    /// <summary>
    /// The resource ID of the linked Log Analytics workspace (if workspace-based).
    /// </summary>
    public string? WorkspaceResourceId { get; set; }

    /// <summary>
    /// Daily cap in GB for data ingestion.
    /// </summary>
    public double? DailyCapGb { get; set; }

    /// <summary>
    /// Indicates whether the daily cap has been reached.
    /// </summary>
    public bool? DailyCapReached { get; set; }

    /// <summary>
    /// Percentage of daily cap currently consumed (0-100).
    /// </summary>
    public double? DailyCapPercentUsed { get; set; }

    /// <summary>
    /// Data retention period in days.
    /// </summary>
    public int? RetentionInDays { get; set; }

    /// <summary>
    /// Indicates whether IP masking is disabled for telemetry.
    /// </summary>
    public bool? DisableIpMasking { get; set; }

    /// <summary>
    /// Indicates whether local authentication is disabled.
    /// </summary>
    public bool? DisableLocalAuth { get; set; }

    /// <summary>
    /// Indicates whether public network access is enabled for ingestion.
    /// </summary>
    public bool? PublicNetworkAccessForIngestion { get; set; }

    /// <summary>
    /// Indicates whether public network access is enabled for query.
    /// </summary>
    public bool? PublicNetworkAccessForQuery { get; set; }

    /// <summary>
    /// Sampling percentage for telemetry (0-100).
    /// </summary>
    public double? SamplingPercentage { get; set; }

    /// <summary>
    /// Tags assigned to the Application Insights resource.
    /// </summary>
    public Dictionary<string, string> Tags { get; set; } = new();

    /// <summary>
    /// The creation timestamp of the Application Insights resource.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// The last modification timestamp of the Application Insights resource.
    /// </summary>
    public DateTimeOffset? LastModifiedOn { get; set; }

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the operation was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result with Application Insights details.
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
        // A null tag dictionary becomes an empty one so HasTags can read Tags.Count without a null
        // check. Every other field is copied as given, and null stays null.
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
            Tags = tags ?? new(),
            CreatedOn = createdOn,
            LastModifiedOn = lastModifiedOn
        };
    }

    /// <summary>
    /// Creates a failed result with error information.
    /// </summary>
    public static ApplicationInsightsDetailsResult Failed(string applicationInsightsName, string message, string? errorMessage = null)
    {
        // Only the name, message and error are set. The boolean helpers below then report
        // defaults, such as IsLocalAuthEnabled true and IsPublicIngestionEnabled false, which are
        // not measured values.
        return new ApplicationInsightsDetailsResult
        {
            Success = false,
            ApplicationInsightsName = applicationInsightsName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Checks if the resource is provisioned.
    /// </summary>
    public bool IsProvisioned => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks if instrumentation key is configured.
    /// </summary>
    public bool HasInstrumentationKey => !string.IsNullOrEmpty(InstrumentationKey);

    /// <summary>
    /// Checks if connection string is configured.
    /// </summary>
    public bool HasConnectionString => !string.IsNullOrEmpty(ConnectionString);

    /// <summary>
    /// Checks if the resource is workspace-based.
    /// </summary>
    public bool IsWorkspaceBased => !string.IsNullOrEmpty(WorkspaceResourceId);

    /// <summary>
    /// Checks if daily cap has been reached.
    /// </summary>
    public bool IsDailyCapReached => DailyCapReached.GetValueOrDefault();

    /// <summary>
    /// Checks if local authentication is enabled.
    /// </summary>
    public bool IsLocalAuthEnabled => !DisableLocalAuth.GetValueOrDefault();

    /// <summary>
    /// Checks if public ingestion is enabled.
    /// </summary>
    public bool IsPublicIngestionEnabled => PublicNetworkAccessForIngestion.GetValueOrDefault();

    /// <summary>
    /// Checks if public query is enabled.
    /// </summary>
    public bool IsPublicQueryEnabled => PublicNetworkAccessForQuery.GetValueOrDefault();

    /// <summary>
    /// Checks if any tags exist.
    /// </summary>
    public bool HasTags => Tags.Count > 0;
}
