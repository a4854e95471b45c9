/*
 * Data classes for the version 80 settings layout, in which each subscription stores its own
 * ClientSecret. Unlike the current model, most Enabled flags default to false, and most lists and
 * nested blocks are nullable and start as null, so code reading these objects must check for null
 * before using them. ClientSecret is held as a raw System.Text.Json JsonElement rather than a
 * string. The classes are sealed and carry no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	#region Root Settings Model

	/// <summary>
	/// This version 80 contains ClientSecret inside subscription.
	/// </summary>
	public sealed class SettingsModel80
    {
        #region Root Settings Model Properties

        public bool Debug { get; set; }

        #endregion

        /// <summary>
        /// CultureInfo, Environment and Version default to empty strings, never null, so they can
        /// be compared without a null check.
        /// </summary>
        public string CultureInfo { get; set; } = string.Empty;

        // Required for Version Control against Agent API
        public string Environment { get; set; } = string.Empty;

        // Required for Version Control against Agent API and plugin
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// The list starts empty rather than null, so an object with no subscriptions can still be
        /// iterated.
        /// </summary>
        public List<SubscriptionSettings80> Subscriptions { get; set; } = new List<SubscriptionSettings80>();
    }

    #endregion

    #region Subscription Settings Model v80 (Contains ClientSecret)

    /// <summary>
    /// Compared with SubscriptionSettings, this class has no TenantName, CosmosDBs or
    /// SqlManagedInstances, and its Enabled flag starts false.
    /// </summary>
    public sealed class SubscriptionSettings80
    {
        #region Subscription Settings Model Properties

        /// <summary>
        /// Defaults to false, so an entry that omits Enabled is off in this layout, whereas
        /// SubscriptionSettings defaults to true.
        /// </summary>
        public bool Enabled { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string TenantId { get; set; } = string.Empty;
        public string SubscriptionId { get; set; } = string.Empty;
        public List<ResourceGroupSettings80> ResourceGroups { get; set; } = new List<ResourceGroupSettings80>();
        public string ClientId { get; set; } = string.Empty;

        #endregion

        public string? Description { get; set; }
        /// <summary>
        /// The raw JsonElement keeps the value exactly as stored, with no conversion. If the
        /// property is absent, the element stays default with ValueKind Undefined, and reads such
        /// as GetString throw on it, so check ValueKind first.
        /// </summary>
        public JsonElement ClientSecret { get; set; }

        // Service-specific Settings Classes
        public APIManagementServiceConfiguration80 APIManagements { get; set; }
        /// <summary>
        /// Unlike the current ApplicationInsightsConfiguration, this block has no Enabled flag, and
        /// its lists are nullable and start as null.
        /// </summary>
        public ApplicationInsightsConfiguration80 ApplicationInsightsConfiguration { get; set; }
        public AppRegistrationConfiguration80 AppRegistration { get; set; }
        public CertificateConfiguration80 Certificates { get; set; }
        public ContainerAppConfiguration80 ContainerApps { get; set; }
        public DataFactoryConfiguration80 DataFactories { get; set; }
        public EventGridTopicConfiguration80 EventGridTopics { get; set; }
        public EventHubConfiguration80 EventHub { get; set; }
        public FunctionConfiguration80 Functions { get; set; }
        public KeyVaultConfiguration80 KeyVault { get; set; }
        public WebJobsContinuousSettings80 WebJobsContinuous { get; set; }
        public WebJobsTriggeredSettings80 WebJobsTriggered { get; set; }

        /// <summary>
        /// Like ResourceGroups, Storages starts as an empty list, while the service blocks above
        /// stay null unless set.
        /// </summary>
        public List<StorageAccountConfiguration80> Storages { get; set; } = new List<StorageAccountConfiguration80>();
    }

    /// <summary>
    /// Enabled defaults to false here, the opposite of ResourceGroupSettings, and Description may
    /// be null rather than empty.
    /// </summary>
    public sealed class ResourceGroupSettings80
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool Enabled { get; set; }
    }

    #endregion

    #region Service-specific Configuration Settings Classes v80

    /// <summary>
    /// Every list and nested object in this class is nullable and unset by default, so a block that
    /// sets only Enabled leaves ExcludeFilters, Certificates and Services null.
    /// </summary>
    public sealed class APIManagementServiceConfiguration80
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
        public ApiManagementCertificateConfig80? Certificates { get; set; }
        public List<ApiManagementService80>? Services { get; set; }
    }

    /// <summary>
    /// Certificate checks nested inside the API Management block, with their own exclude filters
    /// and integer warning and error limits.
    /// </summary>
    public sealed class ApiManagementCertificateConfig80
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
        public int ErrorLimit { get; set; }
        public int WarningLimit { get; set; }
    }

    /// <summary>
    /// Pairs a service name with an optional list of specific API names.
    /// </summary>
    public sealed class ApiManagementService80
    {
        public string Name { get; set; } = string.Empty;
        public List<ApiManagementSpecificApi80>? SpecificConfigurations { get; set; }
    }

    public sealed class ApiManagementSpecificApi80
    {
        public string Name { get; set; } = string.Empty;
    }

    public sealed class ApplicationInsightsConfiguration80
    {
        public string? Description { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
        public List<KustoQuery80>? Queries { get; set; }
        public List<SpecificApplicationInsightsConfiguration80>? SpecificApplicationInsights { get; set; }
    }

    public sealed class SpecificApplicationInsightsConfiguration80
    {
        public string InstrumentationKey { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public List<KustoQuery80>? Queries { get; set; }
    }

    public sealed class KustoQuery80
    {
        public bool Visible { get; set; }
        public string? Description { get; set; }
        public string ExecuteCommand { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
    }

    /// <summary>
    /// ErrorLimit and WarningLimit appear both at this level and in CertificateThresholds, which
    /// also has its own Enabled flag.
    /// </summary>
    public sealed class AppRegistrationConfiguration80
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
        public CertificateThresholdsConfiguration80? CertificateThresholds { get; set; }
        public int ErrorLimit { get; set; }
        public int WarningLimit { get; set; }
    }

    public sealed class CertificateThresholdsConfiguration80
    {
        public bool Enabled { get; set; }
        public int ErrorLimit { get; set; }
        public int WarningLimit { get; set; }
    }

    public sealed class CertificateConfiguration80
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
        public int ErrorLimit { get; set; }
        public int WarningLimit { get; set; }
    }

    public sealed class ContainerAppConfiguration80
    {
        public bool Enabled { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
    }

    /// <summary>
    /// Subscription-wide data factory thresholds. SpecificDataFactoryConfiguration80 repeats each
    /// of these fields for one pipeline and adds UseGlobalThresholds.
    /// </summary>
    public sealed class DataFactoryConfiguration80
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
        public bool PipelineRunsMonitoringIsEnabled { get; set; }

        public List<SpecificDataFactoryConfiguration80>? SpecificPipelines { get; set; }

        /// <summary>
        /// Two lookback values sit side by side: LookbackTimeInMinutes as a double and
        /// LookbackTimeSpan as an int, each mapped as its own property.
        /// </summary>
        public double LookbackTimeInMinutes { get; set; }
        public int AllowedThresholdExceedCount { get; set; }
        public bool EnableRunDurationTolerance { get; set; }
        public int InterimStatusCode { get; set; }
        public int DurationError { get; set; }
        public int DurationWarning { get; set; }
        public int LookbackTimeSpan { get; set; }
        public int MaxExecutionCountError { get; set; }
        public int MaxExecutionCountWarning { get; set; }
        public int MinExecutionCountError { get; set; }
        public int MinExecutionCountWarning { get; set; }
    }

    /// <summary>
    /// Names one pipeline by its data factory, pipeline name and resource group.
    /// </summary>
    public sealed class SpecificDataFactoryConfiguration80
    {
        public string DataFactoryName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string ResourceGroupName { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so null means no value was stored, as opposed to a default date.
        /// </summary>
        public DateTime? ClearDateTimeUTC { get; set; }
        public bool UseGlobalThresholds { get; set; }

        public double LookbackTimeInMinutes { get; set; }
        public int AllowedThresholdExceedCount { get; set; }
        public bool EnableRunDurationTolerance { get; set; }
        public int InterimStatusCode { get; set; }
        public string? Description { get; set; }
        public int DurationError { get; set; }
        public int DurationWarning { get; set; }
        public int LookbackTimeSpan { get; set; }
        public int MaxExecutionCountError { get; set; }
        public int MaxExecutionCountWarning { get; set; }
        public int MinExecutionCountError { get; set; }
        public int MinExecutionCountWarning { get; set; }
    }

    public sealed class EventGridTopicConfiguration80
    {
        public bool Enabled { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
    }

    public sealed class EventHubConfiguration80
    {
        public bool Enabled { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
    }

    /// <summary>
    /// Carries the same duration, LookbackTimeSpan and execution-count limits as
    /// DataFactoryConfiguration80, plus AzureMonitoringIsEnabled and a list of SpecificFunctions.
    /// </summary>
    public sealed class FunctionConfiguration80
    {
        public bool AzureMonitoringIsEnabled { get; set; }
        public bool Enabled { get; set; }
        public List<ExcludeFilter80>? ExcludeFilters { get; set; }
        public List<SpecificFunctionConfiguration80>? SpecificFunctions { get; set; }
        public string? Description { get; set; }
        public int DurationError { get; set; }
        public int DurationWarning { get; set; }
        public int LookbackTimeSpan { get; set; }
        public int MaxExecutionCountError { get; set; }
        public int MaxExecutionCountWarning { get; set; }
        public int MinExecutionCountError { get; set; }
        public int MinExecutionCountWarning { get; set; }
    }

    /// <summary>
    /// Names one function by Name, ResourceGroupName and WebSite, with its own copy of every
    /// threshold and a UseGlobalThresholds flag.
    /// </summary>
    public sealed class SpecificFunctionConfiguration80
    {
        public string Name { get; set; } = string.Empty;
        public string ResourceGroupName { get; set; } = string.Empty;
        public string WebSite { get; set; } = string.Empty;
        public DateTime? ClearDateTimeUTC { get; set; }
        public string? Description { get; set; }
        public bool UseGlobalThresholds { get; set; }
        public int DurationError { get; set; }
        public int DurationWarning { get; set; }
        public int LookbackTimeSpan { get; set; }
        public int MaxExecutionCountError { get; set; }
        public int MaxExecutionCountWarning { get; set; }
        public int MinExecutionCountError { get; set; }
        public int MinExecutionCountWarning { get; set; }
    }

    public sealed class KeyVaultConfiguration80
    {
        public string? Description { get; set; }
        public bool Enabled { get; set; }
        public int ErrorLimit { get; set; }
        public int WarningLimit { get; set; }
    }

    /// <summary>
    /// ConnectionString is nullable here, whereas StorageAccountConfiguration defaults it to empty.
    /// FileShares, BlobContainers and Queue start as null.
    /// </summary>
    public sealed class StorageAccountConfiguration80
    {
        public bool Enabled { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? ConnectionString { get; set; }
        public List<FileShareSettings80>? FileShares { get; set; }
        public List<BlobContainerSettings80>? BlobContainers { get; set; }
        public QueueSettings80? Queue { get; set; }
    }

    /// <summary>
    /// ErrorTimeSpan and WarningTimeSpan are strings, and TimeEvaluationType is a plain int, where
    /// BlobContainerSettings uses TimeSpan and an enum. This class also has no CountWarningLimit or
    /// CountErrorLimit.
    /// </summary>
    public sealed class BlobContainerSettings80
    {
        public string VirtualPath { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string ErrorTimeSpan { get; set; } = string.Empty;
        public string WarningTimeSpan { get; set; } = string.Empty;
        public List<ExcludeChildFolder80>? ExcludeChildFolders { get; set; }
        public bool IncludeChildFolders { get; set; }
        public string? Description { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Filter may be null and FilterEnabled defaults to false, unlike BlobContainerSettings,
        /// where Filter is empty and FilterEnabled is true.
        /// </summary>
        public string? Filter { get; set; }
        public bool FilterSizeEnabled { get; set; }
        public long FilterSizeMax { get; set; }
        public long FilterSizeMin { get; set; }
        public bool FilterEnabled { get; set; }
        public int TimeEvaluationType { get; set; }
    }

	#endregion
	}
