using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Helper class to get consistent values for predefined keys.
/// </summary>
public static class SystemParameterKeys
{
    /// <summary> Bool value. Allow deleted of events to be displayed in logg views.</summary>
    public static readonly string AllowDeleteOfEvents = "AllowDeleteOfEvents";

    /// <summary>  Bool value. Allow export of batches.</summary>
    public static readonly string AllowExport = "AllowExport";

    /// <summary> Bool value. Allow repair actions that need a valid Stylesheet.</summary>
    public static readonly string AllowRepair = "AllowRepair";

    /// <summary>  Bool value. Allow automapping to repository. Needed if useContracts=TRUE</summary>
    public static readonly string AllowRepositoryAutomapping = "AllowRepositoryAutomapping";

    /// <summary> Article tag names reserved by the platform. User tags matching these names (case-insensitive) are rejected.</summary>
    public static readonly string ReservedArticleTagNames = "ReservedArticleTagNames";

    /// <summary> Set to True if users should be allowed to resubmit Events. Use with caution.</summary>
    public static readonly string AllowResubmit = "AllowResubmit";

    /// <summary>  The Always On Availability Group Backup Path</summary>
    public static readonly string AvailabilityGroupBackupPath = "AvailabilityGroupBackupPath";

    /// <summary> Time interval between CleanUp cycles in seconds.</summary>
    public static readonly string CleanUpOverdueInterval = "CleanUpOverdueInterval";

    /// <summary>  Gets the CleanUp Task Timer Interval in milliseconds. </summary>
    public static readonly string CleanUpTimerInterval = "CleanUpTimerInterval";

    /// <summary> Setting that determines what contextual properties to show for different message types in the GUI. </summary>
    public static readonly string ContextPropertiesFilters = "ContextPropertiesFilters";

    /// <summary> The name of the customer.</summary>
    public static readonly string CustomerName = "CustomerName";

    /// <summary> Setting that determines the status of various database maintenance tasks</summary>
    public static readonly string DatabaseMaintenance = "DatabaseMaintenance";

    /// <summary> The number of days to keep Events and Data. </summary>
    public static readonly string DaysToKeepLogAudits = "DaysToKeepLogAudits";

    /// <summary> The default number of days to keep context</summary>
    public static readonly string DaysToKeepMessageContextDefault = "DaysToKeepMessageContextDefault";

    /// <summary>The default number of days to keep message data</summary>
    public static readonly string DaysToKeepMessageDataDefault = "DaysToKeepMessageDataDefault";

    /// <summary> The default number of days to keep Events.</summary>
    public static readonly string DaysToKeepMessageEventsDefault = "DaysToKeepMessageEventsDefault";

    /// <summary>  The number of days to keep logs and batches. </summary>
    public static readonly string DaysToKeepMonitorEvents = "DaysToKeepMonitorEvents";

    /// <summary> Number of days to wait for a deletion split. Works together with SizeToSplitDatabaseOn</summary>
    public static readonly string DaysToSplitDatabaseOn = "DaysToSplitDatabaseOn";

    /// <summary> Setting that determines the default roles in views. </summary>
    public static readonly string DefaultRolesInViews = "DefaultRolesInViews";

    /// <summary> Time interval between deletions in hours. Default=24 hours.</summary>
    public static readonly string DeleteOldEventsAndDataTimerInterval = "DeleteOldEventsAndDataTimerInterval";

    /// <summary> Setting used for Type resolving in EDI messages</summary>
    public static readonly string EDIMessageTypeParseString = "EDIMessageTypeParseString";

    /// <summary> Environment color that can be viewed in the GUI.</summary>
    public static readonly string EnvironmentColor = "EnvironmentColor";

    /// <summary> Environment name that can be viewed in the GUI.</summary>
    public static readonly string EnvironmentName = "EnvironmentName";

    /// <summary> Setting revealing if Search Field values must be hidden in Log Views</summary>
    public static readonly string HideSearchFieldValuesInLogViews = "HideSearchFieldValuesInLogViews";

    /// <summary> Roles that are allowed to read Logs.</summary>
    public static readonly string LogAccessRoles = "LogAccessRoles";

    /// <summary> SQL server name that hosts the Log database.</summary>
    public static readonly string LogLocations = "LogLocations";

    /// <summary> Service/user Windows accounts that should have SQL access to the Log database.</summary>
    public static readonly string LogServiceUsers = "LogServiceUsers";

    /// <summary> Policy that auto sync events against the transport. </summary>
    public static readonly string LogStatusCodeAutoSyncPolicy = "LogStatusCodeAutoSyncPolicy";

    /// <summary> Database name that hosts the Log database.</summary>
    public static readonly string LogDatabaseName = "LogDatabaseName";

    /// <summary> Database recovery mode that hosts the Log database.</summary>
    public static readonly string LogDatabaseRecovery = "LogDatabaseRecovery";

    /// <summary> Bool value. Enable maintenance mode for logging so that services know not to log intensively during maintenance, like when exporting batches.</summary>
    public static readonly string MaintenanceMode = "MaintenanceMode";

    /// <summary> The maximum rows to include in a Client Query result.</summary>
    public static readonly string MaxNumberOfRowsReturnedInClientQuery = "MaxNumberOfRowsReturnedInClientQuery";

    /// <summary> The batch-size to use for Message Event Processing. </summary>
    public static readonly string MessageProcessingBatchSize = "MessageProcessingBatchSize";

    /// <summary> Bytes to read from the message body when generating the preview shown in Log views. </summary>
    public static readonly string MessageProcessingMaxBodySize = "MessageProcessingMaxBodySize";

    /// <summary> Gets the Message Event Processing Timer Interval in milliseconds. </summary>
    public static readonly string MessageProcessingTimerInterval = "MessageProcessingTimerInterval";

    /// <summary> The number of days for which Gallerel will perform a check of Events that have not been processed by the MessagingOnboard.</summary>
    public static readonly string MissingEventsDays = "MissingEventsDays";

    /// <summary> The path to the Product artifacts folder. </summary>
    public static readonly string ProductArtifactsPath = "ProductArtifactsPath";

    /// <summary> The days for which an article that has not been updated is considered stale. </summary>
    public static readonly string ArticleStaleDays = "ArticleStaleDays";

    /// <summary> The Product Key.</summary>
    public static readonly string ProductKey = "ProductKey";

    /// <summary> Setting that determines what ESB properties to protect / hide in the GUI. </summary>
    public static readonly string ProtectedContextValues = "ProtectedContextValues";

    /// <summary> The default Dashboard settings.</summary>
    public static readonly string DashboardPluginSettings = "DashboardPluginSettings";
    /// <summary>
    /// Key strings must match the stored SystemParameter keys exactly. Renaming a value breaks
    /// lookups through GetByKey.
    /// </summary>
    public static readonly string ResendWebhookSettings = "ResendWebhookSettings";

    /// <summary> Let Administrator add ActiveMQ Context Values</summary>
    public static readonly string ResubmitContextValuesForActiveMQ = "ResubmitContextValuesForActiveMQ";

    /// <summary> Size in GB to split database on, that is when Logging Database will perform a split action.</summary>
    public static readonly string SizeToSplitDatabaseOn = "SizeToSplitDatabaseOn";

    /// <summary> The SqlPackage executable.</summary>
    public static readonly string SqlPackageExecutable = "SqlPackageExecutable";

    /// <summary> The SqlPackage parameters.</summary>
    public static readonly string SqlPackageParams = "SqlPackageParams";

    /// <summary> The SQL server name.</summary>
    public static readonly string SqlServer = "SqlServer";

    /// <summary> Bool value. Enable Stylesheet scripts.</summary>
    public static readonly string StylesheetScriptsEnabled = "StylesheetScriptsEnabled";

    /// <summary> Roles defines AD security to be used (Instead of Gallerel AD Security)</summary>
    public static readonly string UseActiveDirectoryGroups = "UseActiveDirectoryGroups";

    /// <summary> Should the contract service be used.</summary>
    public static readonly string UseContracts = "UseContracts";

    /// <summary> Remove Custom Values from the GUI and use default behavior.</summary>
    public static readonly string DisableCustomFields = "DisableCustomFields";

    /// <summary> Setting for Version.</summary>
    public static readonly string Version = "Version";

    /// <summary> AI  settings,</summary>
    public static readonly string AI = "AI";

    /// <summary> Boolean Parameter to manage if Additional Field Values in Log Views are visible or not</summary>
    public static readonly string HideAdditionalFieldValuesInLogViews = "HideAdditionalFieldValuesInLogViews";

    /// <summary>
    /// The key for the Alarm Queue Settings.
    /// </summary>
    public static readonly string AlarmQueueSettings = "AlarmQueueSettings";

    /// <summary>
    /// These values also form the cache keys in SystemParameterManager.GetByKey.
    /// </summary>
    public static readonly string SharedFilePolicy = "SharedFilePolicy";
}

/// <summary>
///     Protected Context Values object.
/// </summary>
public class SystemParameterProtectedContextValuesObject
{
    /// <summary> Key value. </summary>
    public string Key { get; set; }

    /// <summary> Human friendly display value. </summary>
    public string DisplayValue { get; set; }
}

/// <summary> Manage SystemParameters.</summary>
public class SystemParameterManager : BaseManager
{
    /// <summary>
    /// Data-access object for system parameters, built with the manager's connection string and
    /// user.
    /// </summary>
    private readonly SystemParameters systemParametersContext;

    /// <summary> Initializes a new instance of the <see cref="SystemParameterManager" /> class.</summary>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public SystemParameterManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        systemParametersContext =
            new SystemParameters(connectionString, domainUser);
    }

    /// <summary>Returns a list of all SystemParameters.</summary>
    /// <returns type="SystemParameter">SystemParameter </returns>
    public IList<SystemParameter> GetAll()
    {
        return systemParametersContext.SelectAll();
    }

    /// <summary>Get SystemParameter by Id.</summary>
    /// <returns cref="SystemParameter">SystemParameter</returns>
    public SystemParameter GetById(int id)
    {
        return systemParametersContext.SelectById(id);
    }

    /// <summary>Get SystemParameter by Key.</summary>
    /// <returns cref="SystemParameter">SystemParameter</returns>
    public SystemParameter GetByKey(string key)
    {
        // The prefix must match the one in Save, or a save will not evict the cached entry.
        var cacheKey = "SystemParameterKeys_GetByKey_" + key;

        // Results stay cached for 15 seconds from when they are added. Within that window,
        // repeated reads of a key do not reach the database.
        return _cache.GetOrAdd(cacheKey, () => systemParametersContext.SelectByKey(key), DateTimeOffset.Now.AddSeconds(15));
    }

    /// <summary>Saves the specified systemParameter.</summary>
    /// <param name="systemParameter">The systemParameter.</param>
    /// <param name="correlationId">User Correlation Id</param>
    /// <returns cref="SystemParameter">Saved SystemParameter</returns>
    public SystemParameter Save(SystemParameter systemParameter, Guid correlationId)
    {
        // A null SystemParameterId means insert, any other value means update.
        var parameter = systemParameter.SystemParameterId.HasValue
            ? systemParametersContext.Update(systemParameter, GetGuid(correlationId))
            : systemParametersContext.Insert(systemParameter, GetGuid(correlationId));


        // Eviction uses the Key of the object being saved. If the Key was changed, the entry under
        // the old key stays cached until its 15 seconds run out.
        _cache.Remove("SystemParameterKeys_GetByKey_" + systemParameter.Key);

        return parameter;
    }
}
