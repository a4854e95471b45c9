/*
 * Holds the key strings for system parameter rows. Each value is spelled exactly like its field
 * name.
 */
namespace Gallerel.Libraries.Core;

/// <summary>
/// These are static readonly fields, not const, so they cannot serve as switch case labels or
/// attribute arguments. Other assemblies read the values at run time instead of copying them in at
/// build.
/// </summary>
public static class SystemParameterKeys
{
    /// <summary>
    /// SystemParameterManager.GetByKey sends a key to the lookup unchanged and also builds its
    /// cache key from it. Changing a value here therefore points every reader at a different row.
    /// </summary>
    public static readonly string AllowDeleteOfEvents = "AllowDeleteOfEvents";
    public static readonly string AllowExport = "AllowExport";
    public static readonly string AllowRepair = "AllowRepair";
    public static readonly string AllowRepositoryAutomapping = "AllowRepositoryAutomapping";
    /// <summary>
    /// Its position among the Allow keys has no effect, since each member is read by name.
    /// </summary>
    public static readonly string ReservedArticleTagNames="ReservedArticleTagNames";
    public static readonly string AllowResubmit = "AllowResubmit";
    public static readonly string AvailabilityGroupBackupPath = "AvailabilityGroupBackupPath";
    public static readonly string CleanUpOverdueInterval = "CleanUpOverdueInterval";
    public static readonly string CleanUpTimerInterval = "CleanUpTimerInterval";
    public static readonly string ContextPropertiesFilters = "ContextPropertiesFilters";
    public static readonly string CustomerName = "CustomerName";
    public static readonly string DatabaseMaintenance = "DatabaseMaintenance";
    public static readonly string DaysToKeepLogAudits = "DaysToKeepLogAudits";
    public static readonly string DaysToKeepMessageContextDefault = "DaysToKeepMessageContextDefault";
    public static readonly string DaysToKeepMessageDataDefault = "DaysToKeepMessageDataDefault";
    public static readonly string DaysToKeepMessageEventsDefault = "DaysToKeepMessageEventsDefault";
    public static readonly string DaysToKeepMonitorEvents = "DaysToKeepMonitorEvents";
    public static readonly string DaysToSplitDatabaseOn = "DaysToSplitDatabaseOn";
    public static readonly string DefaultRolesInViews = "DefaultRolesInViews";
    public static readonly string DeleteOldEventsAndDataTimerInterval = "DeleteOldEventsAndDataTimerInterval";
    public static readonly string EDIMessageTypeParseString = "EDIMessageTypeParseString";
    public static readonly string EnvironmentColor = "EnvironmentColor";
    public static readonly string EnvironmentName = "EnvironmentName";
    public static readonly string HideSearchFieldValuesInLogViews = "HideSearchFieldValuesInLogViews";
    public static readonly string LogAccessRoles = "LogAccessRoles";
    public static readonly string LogLocations = "LogLocations";
    public static readonly string LogServiceUsers = "LogServiceUsers";
    public static readonly string LogStatusCodeAutoSyncPolicy = "LogStatusCodeAutoSyncPolicy";
    public static readonly string LogDatabaseName = "LogDatabaseName";
    public static readonly string LogDatabaseRecovery = "LogDatabaseRecovery";
    public static readonly string MaintenanceMode = "MaintenanceMode";
    public static readonly string MaxNumberOfRowsReturnedInClientQuery = "MaxNumberOfRowsReturnedInClientQuery";
    public static readonly string MessageProcessingBatchSize = "MessageProcessingBatchSize";
    public static readonly string MessageProcessingMaxBodySize = "MessageProcessingMaxBodySize";
    public static readonly string MissingEventsDays = "MissingEventsDays";
    public static readonly string ProductArtifactsPath = "ProductArtifactsPath";
    /// <summary>
    /// From here the keys are no longer alphabetical; order in this class has no effect on lookups.
    /// </summary>
    public static readonly string ArticleStaleDays = "ArticleStaleDays";
    public static readonly string BizTalkArticleGenerationMaxPerRun = "BizTalkArticleGenerationMaxPerRun";
    public static readonly string ContentSearchMaxResults = "ContentSearchMaxResults";
    public static readonly string ContentSearchMaxMatchesPerDocument = "ContentSearchMaxMatchesPerDocument";
    public static readonly string ContentSearchMaxScannedDocuments = "ContentSearchMaxScannedDocuments";
    public static readonly string ProductKey = "ProductKey";
    public static readonly string ProtectedContextValues = "ProtectedContextValues";
    public static readonly string DashboardPluginSettings = "DashboardPluginSettings";
    public static readonly string ResendWebhookSettings = "ResendWebhookSettings";
    public static readonly string ResubmitContextValuesForActiveMQ = "ResubmitContextValuesForActiveMQ";
    public static readonly string SizeToSplitDatabaseOn = "SizeToSplitDatabaseOn";
    public static readonly string SqlPackageExecutable = "SqlPackageExecutable";
    public static readonly string SqlPackageParams = "SqlPackageParams";
    public static readonly string SqlServer = "SqlServer";
    public static readonly string StylesheetScriptsEnabled = "StylesheetScriptsEnabled";
    public static readonly string UseActiveDirectoryGroups = "UseActiveDirectoryGroups";
    public static readonly string UseContracts = "UseContracts";
    public static readonly string DisableCustomFields = "DisableCustomFields";
    public static readonly string Version = "Version";
    /// <summary>
    /// Like every key here, AI is just the stored key string; what its row holds is decided by
    /// whoever writes it.
    /// </summary>
    public static readonly string AI = "AI";
    public static readonly string HideAdditionalFieldValuesInLogViews = "HideAdditionalFieldValuesInLogViews";
    public static readonly string AlarmQueueSettings = "AlarmQueueSettings";
    public static readonly string LogSearchSettings = "LogSearchSettings";
    public static readonly string ServiceBusRelayHostSuffixes = "ServiceBusRelayHostSuffixes";
    public static readonly string LogEventsPerDayThresholds = "LogEventsPerDayThresholds";
    public static readonly string SharedFilePolicy = "SharedFilePolicy";
    public static readonly string ArticleSecurityPolicy = "ArticleSecurityPolicy";
}
