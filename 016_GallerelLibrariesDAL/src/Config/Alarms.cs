/*
 * Wraps the Alarm stored procedures behind typed methods. Each public method fills a Dapper
 * DynamicParameters with the values one procedure expects and runs it through a base-class helper
 * or its own connection; most writes also send the signed-in user and a correlation id. Alarm rows
 * arrive as flat result sets that Query, AlarmReader and GetAllSpecificOptions split into Alarm,
 * TimeIdsContainer, AlarmAssembly and Stylesheet and join back together, turning the time interval
 * ids into an AlarmRecurrence. Single-alarm reads and writes use QueryMultiSelect with a fetch
 * list from GetDataToFetch, which decides whether monitor views are loaded as well. The queue
 * methods handle retries of queued alarms, and several of them open a TransactionScope around a
 * new connection.
 */
using Dapper;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Methods used for querying Alarms in the database
/// </summary>
public class Alarms : DataAccess
{
    /// <summary>
    /// Fetch list for the light model. GetDataToFetch builds it as an empty list, so
    /// QueryMultiSelect gets no extra readers beyond AlarmReader.
    /// </summary>
    private List<QueryMultiSelectData<Alarm>> _dataToFetch;
    /// <summary>
    /// Fetch list for the full model, built by MakeReadMethods for MonitorView. It is created in
    /// the same step as _dataToFetch and is only set once that field is non-null.
    /// </summary>
    private List<QueryMultiSelectData<Alarm>> _dataToFetch_WithMonitorViews;

    /// <summary>
    /// Constructor for class Alarms
    /// </summary>
    /// <param name="connectionString">Used by Dapper for communicating with the database</param>
    /// <param name="currentUser">The signed in user</param>
    public Alarms(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Counts number of items that is not deleted and matching filter in the Database.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="filter"></param>
    /// <param name="onlyDefaults"></param>
    /// <param name="monitorViewId"></param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted, string filter = "", bool onlyDefaults = false, int? monitorViewId = null)
    {
        // The filter is added only when it is non-empty, so an empty filter and an omitted filter
        // look the same to the procedure. onlyDefaults and monitorViewId are always sent, and a
        // null monitorViewId goes as a null value.
        var parameters = new DynamicParameters();

        parameters.Add("@includeDeleted", includeDeleted);
        // IsNullOrEmpty is used here, so a filter of a single space is still sent as @s.
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        parameters.Add("@onlyDefaults", onlyDefaults);
        parameters.Add("@monitorViewId", monitorViewId);

        // Count comes from the DataAccess base class and runs the named procedure with these
        // parameters.
        return Count(parameters, "cnfg_Alarms_CountAll");
    }

    /// <summary>
    /// Selects a list of Alarms
    /// </summary>
    /// <returns>List of Alarms ordered by name</returns>
    public IList<Alarm> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "", bool onlyDefaults = false, int? monitorViewId = null)
    {
        // This is the paged overload. numberOfItems and page are always sent, while filter and
        // orderBy are added only when they carry text.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        // The two tests differ on purpose in effect: the filter " " is sent because it is not
        // empty, but the orderBy " " is skipped because it is whitespace.
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        parameters.Add("@onlyDefaults", onlyDefaults);
        parameters.Add("@monitorViewId", monitorViewId);

        // Query is buffered, so ToList copies an already loaded list. The rows were read before
        // the connection inside Query was disposed.
        return Query(parameters, "cnfg_Alarms_SelectAll").ToList();
    }

    /// <summary>
    /// Selects a list of Alarms
    /// </summary>
    /// <returns>List of Alarms ordered by name</returns>
    public IList<Alarm> SelectAll(bool includeDeleted, string filter = "")
    {
        // Same procedure as the paged overload, but without paging, ordering, onlyDefaults or
        // monitorViewId. Those parameters are absent from the call rather than sent as null.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        return Query(parameters, "cnfg_Alarms_SelectAll").ToList();
    }

    /// <summary>
    /// Selects a list of Alarms
    /// </summary>
    /// <returns>List of Alarms ordered by name</returns>
    public IList<Alarm> SelectAll(bool includeDeleted)
    {
        // The smallest overload. It sends only the deleted flag and no filter or paging.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        return Query(parameters, "cnfg_Alarms_SelectAll").ToList();
    }

    /// <summary>
    /// Selects a single Alarm by key
    /// </summary>
    /// <param name="alarmId"></param>
    /// <returns>A single Alarm</returns>
    [Obsolete("Use SelectById", true)]
    public Alarm GetByKey(int alarmId)
    {
        // The Obsolete attribute has error set to true, so any call to GetByKey fails to compile.
        // The body just forwards to SelectById with its default lightModel of true.
        return SelectById(alarmId);
    }

    /// <summary>
    /// Selects a single Alarm by key
    /// </summary>
    /// <param name="alarmId"></param>
    /// <returns>A single Alarm</returns>
    public Alarm SelectById(int alarmId, bool lightModel = true)
    {
        // lightModel is sent to the procedure and also picks the fetch list. With true, only the
        // alarm grid is read. With false, the MonitorView readers from GetDataToFetch run as well.
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarmId);
        parameters.Add("@lightModel", lightModel);

        // QueryMultiSelect gets the key selector AlarmId.Value and AlarmReader for the first grid.
        // FirstOrDefault returns null when no alarm matches the id.
        var alarm = QueryMultiSelect(parameters, "cnfg_Alarms_SelectByKey", GetDataToFetch(lightModel), a => a.AlarmId.Value, AlarmReader).FirstOrDefault();

        return alarm;
    }

    /// <summary>
    /// Selects a single Alarm by name
    /// </summary>
    /// <param name="name"></param>
    /// <returns>A single Alarm</returns>
    public Alarm SelectByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);

        // This uses the flat Query path, so monitor views are never loaded here. The result is
        // null when no row matches the name.
        var alarm = Query(parameters, "cnfg_Alarms_SelectByName").FirstOrDefault();
        return alarm;
    }

    /// <summary>
    /// Marks a single Alarm as Deleted by key
    /// </summary>
    /// <param name="alarmId"></param>
    public void Delete(int alarmId, Guid correlationId)
    {
        // This is the soft delete. It differs from HardDelete only in the procedure name; both
        // pass the current user and the correlation id.
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarmId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_Alarms_Delete");
    }

    /// <summary>
    /// Deletes a single Alarm by key
    /// </summary>
    /// <param name="id"></param>
    public void HardDelete(int id, Guid correlationId)
    {
        // The id parameter is sent under the name @alarmId, which is the name the delete
        // procedures use.
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", id);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_Alarms_HardDelete");
    }

    /// <summary>
    /// Builds the parameters that Insert and Update share. Each caller then adds its own fields,
    /// such as plugin data for Insert or the id and deleted flag for Update.
    /// </summary>
    private DynamicParameters AlarmInsertUpdateParameters(Model.Config.Alarm alarm)
    {
        var p = new DynamicParameters();
        p.Add("@name", alarm.Name);
        p.Add("@description", alarm.Description);

        p.Add("@website", alarm.WebSite);
        // A null Stylesheet sends a null @stylesheetId instead of throwing.
        p.Add("@stylesheetId", alarm.Stylesheet?.StylesheetId);

        p.Add("@overrideMonitoringStateOptions", alarm.OverrideMonitoringStateOptions);
        p.Add("@alarmTriggerType", alarm.AlarmTriggerType);

        p.Add("@overrideRecurrenceOptions", alarm.OverrideRecurrenceOptions);
        p.Add("@allowRecurrence", alarm.AllowRecurrence);

        // All five interval ids are always present. A null Recurrence sends five nulls, and a
        // Recurrence with only OkTimeInterval set sends that one id and four nulls.
        if (alarm.Recurrence != null)
        {
            p.Add("@okTimeIntervalId", alarm.Recurrence.OkTimeInterval?.TimeIntervalId);
            p.Add("@warningTimeIntervalId", alarm.Recurrence.WarningTimeInterval?.TimeIntervalId);
            p.Add("@errorTimeIntervalId", alarm.Recurrence.ErrorTimeInterval?.TimeIntervalId);
            p.Add("@unavailableTimeIntervalId", alarm.Recurrence.UnavailableTimeInterval?.TimeIntervalId);
            p.Add("@connectionErrorTimeIntervalId", alarm.Recurrence.ConnectionErrorTimeInterval?.TimeIntervalId);
        }
        else
        {
            p.Add("@okTimeIntervalId", null);
            p.Add("@warningTimeIntervalId", null);
            p.Add("@errorTimeIntervalId", null);
            p.Add("@unavailableTimeIntervalId", null);
            p.Add("@connectionErrorTimeIntervalId", null);
        }

        p.Add("@settings", alarm.Settings);
        p.Add("@domainUser", currentUser);

        // When MonitorViews is null, neither @monitorViewIds nor the flag is sent. An empty list
        // still sends an empty id table with the flag set to true, so null and empty reach the
        // procedure differently.
        if (alarm.MonitorViews != null)
        {
            // MonitorViewId.Value throws InvalidOperationException if any monitor view in the list
            // has no id. Every monitor view passed in must therefore already be saved.
            p.AddIdTable(alarm.MonitorViews.Select(mv => mv.MonitorViewId.Value).ToList(), "@monitorViewIds");
            p.Add("@monitorViewIdsProvided", true);
        }

        return p;
    }

    /// <summary>
    /// Inserts a Alarm in the database
    /// </summary>
    /// <param name="alarm">To be saved</param>
    /// <returns>The new Alarm</returns>
    public Alarm Insert(Model.Config.Alarm alarm, Guid correlationId)
    {
        // Assembly is dereferenced here without a null check, so an alarm inserted through this
        // method must carry its AlarmAssembly.
        var parameters = AlarmInsertUpdateParameters(alarm);
        parameters.Add("@pluginGUID", alarm.Assembly.PluginGUID);
        parameters.Add("@isDefault", alarm.IsDefault);
        parameters.Add("@settingsSchema", alarm.SettingsSchema);
        parameters.Add("@usingStylesheet", alarm.UsingStylesheet);
        parameters.Add("@version", alarm.Assembly.Version);

        parameters.Add("@correlationId", correlationId);

        // Passing false to GetDataToFetch loads the full model, so the returned alarm includes
        // whatever the MonitorView readers return.
        var result = QueryMultiSelect(parameters, "cnfg_Alarms_Insert", GetDataToFetch(false), a => a.AlarmId.Value, AlarmReader).FirstOrDefault();

        return result;
    }

    /// <summary>
    /// Updates a Alarm in the database
    /// </summary>
    /// <param name="alarm">Containing the new values</param>
    /// <returns>The updated Alarm</returns>
    public Alarm Update(Model.Config.Alarm alarm, Guid correlationId)
    {
        // Update does not resend the plugin GUID, version, schema or default flag. Those are set
        // by Insert and UpdatePlugin.
        var parameters = AlarmInsertUpdateParameters(alarm);
        parameters.Add("@alarmId", alarm.AlarmId);
        parameters.Add("@isDeleted", alarm.IsDeleted);

        parameters.Add("@correlationId", correlationId);

        // As in Insert, the saved alarm is read back with the full fetch list. The result is null
        // if the procedure returns no alarm row.
        var result = QueryMultiSelect(parameters, "cnfg_Alarms_Update", GetDataToFetch(false), a => a.AlarmId.Value, AlarmReader).FirstOrDefault();

        return result;
    }

    /// <summary>
    /// Updates a Alarm Plugin in the database
    /// </summary>
    /// <param name="alarm">Containing the plugin values</param>
    /// <returns>The updated Alarm Plugin</returns>
    public Alarm UpdatePlugin(Model.Config.Alarm alarm, Guid correlationId)
    {
        // Builds its own parameter set instead of using AlarmInsertUpdateParameters. It sends only
        // identity, plugin and schema fields and leaves recurrence, stylesheet and monitor views
        // out.
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarm.AlarmId);
        parameters.Add("@name", alarm.Name);
        parameters.Add("@pluginGUID", alarm.Assembly.PluginGUID);
        parameters.Add("@settingsSchema", alarm.SettingsSchema);
        parameters.Add("@usingStylesheet", alarm.UsingStylesheet);
        parameters.Add("@specificOptionsSchema", alarm.SpecificOptionsSchema);
        parameters.Add("@specificOptions", alarm.SpecificOptions);
        parameters.Add("@isDeleted", alarm.IsDeleted);
        parameters.Add("@version", alarm.Assembly.Version);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // First, not FirstOrDefault, so an empty result throws InvalidOperationException instead
        // of returning null.
        var result = Query(parameters, "cnfg_Alarms_UpdatePlugin").First();

        return result;
    }

    /// <summary>
    /// Selects all Alarm Plugins in a MonitorView
    /// </summary>
    /// <param name="monitorViewId"></param>
    /// <returns></returns>
    public List<Alarm> SelectForMonitorView(int monitorViewId)
    {
        var parameters = new DynamicParameters();
        // The monitor view id is sent under the procedure's parameter name @messageViewId.
        parameters.Add("@messageViewId", monitorViewId);

        return Query(parameters, "cnfg_Alarms_SelectByMessageViewId").ToList();
    }

    /// <summary>
    /// Selects the recurrence of an Alarm in a MonitorView
    /// </summary>
    /// <param name="alarmId"></param>
    /// <param name="monitorViewId"></param>
    /// <returns></returns>
    public AlarmRecurrence SelectRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarmId);
        parameters.Add("@messageViewId", monitorViewId);

        // QueryRecurrence maps the five interval segments. FirstOrDefault returns null when the
        // alarm has no recurrence row in that view.
        return QueryRecurrence(parameters, "cnfg_AlarmRecurrence_SelectByAlarmIdAndMessageViewId").FirstOrDefault();
    }

    /// <summary>
    /// Update last sent status for an alarm in a monitor view
    /// </summary>
    /// <param name="alarmId"></param>
    /// <param name="monitorViewId"></param>
    /// <param name="lastSentStatusCode"></param>
    /// <param name="lastSentDateTime"></param>
    public void UpdateSentForAlarmInMonitorView(int alarmId, int monitorViewId, MonitorStatusCode lastSentStatusCode, DateTime lastSentDateTime)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarmId);
        parameters.Add("@messageViewId", monitorViewId);
        // The enum is cast to its int value, so the stored code follows the numeric values of
        // MonitorStatusCode.
        parameters.Add("@lastSentStatusCode", (int)lastSentStatusCode);
        parameters.Add("@lastSent", lastSentDateTime);

        // The connection is created inside the scope so that it enlists in the transaction.
        // TransactionScopeOption.Required joins an ambient transaction if one exists.
        using (var txScope = new TransactionScope(TransactionScopeOption.Required))
        using (var cn = CreateConnection())
        {
            cn.Execute("cnfg_AlarmRecurrence_UpdateStatusByAlarmIdAndMessageViewId", param: parameters, commandType: System.Data.CommandType.StoredProcedure);
            // Complete must run before the scope is disposed. If Execute throws, Complete is
            // skipped and the transaction rolls back.
            txScope.Complete();
        }
    }

    /// <summary>
    /// Insert new queued Alarm
    /// </summary>
    /// <param name="alarmId">ElementId of the Alarm that triggers on dispatching response messages</param>
    /// <param name="lastException">Exception</param>
    /// <param name="data">JSON string</param>
    public QueuedAlarm QueueAlarm(int alarmId, string lastException, string data, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@alarmId", alarmId);
        parameters.Add("@lastException", lastException);
        parameters.Add("@data", data);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        QueuedAlarm result;

        using (var txScope = new TransactionScope(TransactionScopeOption.Required))
        using (var cn = CreateConnection())
        {
            // Single throws unless the procedure returns exactly one row. That happens before
            // Complete, so a failed insert is not committed.
            result = cn.Query<QueuedAlarm>("cnfg_AlarmQueue_Insert", commandType: System.Data.CommandType.StoredProcedure, param: parameters, buffered: true).Single();
            txScope.Complete();
        }

        return result;
    }

    /// <summary>
    /// Selects all queued Alarms
    /// </summary>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public List<QueuedAlarm> SelectAlarmQueue(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        // Paging defaults to -1 for both values. Unlike SelectAll, the filter is always sent, even
        // when it is empty, and only orderBy is optional.
        var parameters = new DynamicParameters();
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        parameters.Add("@filter", filter);
        if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

        List<QueuedAlarm> result;
        using (var txScope = new TransactionScope(TransactionScopeOption.Required))
        using (var cn = CreateConnection())
        {
            // The query is buffered and copied into a list inside the using blocks, so every row
            // is read before the connection and the scope are disposed.
            result = cn.Query<QueuedAlarm>("cnfg_AlarmQueue_SelectAll", commandType: System.Data.CommandType.StoredProcedure, param: parameters, buffered: true).ToList();
            txScope.Complete();
        }

        return result;
    }

    /// <summary>
    /// Selects all queued Alarms that need to be retried
    /// </summary>
    /// <param name="numberOfItems"></param>
    /// <param name="maxRetries"></param>
    /// <returns></returns>
    public List<QueuedAlarm> SelectAlarmQueueForRetry(int numberOfItems, int maxRetries)
    {
        // Both limits are always sent; numberOfItems caps the batch and maxRetries is passed
        // through unchanged.
        var parameters = new DynamicParameters();
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@maxRetries", maxRetries);

        List<QueuedAlarm> result;
        using (var txScope = new TransactionScope(TransactionScopeOption.Required))
        using (var cn = CreateConnection())
        {
            // Same pattern as SelectAlarmQueue: the rows are read in full and the scope is
            // completed before the connection closes.
            result = cn.Query<QueuedAlarm>("cnfg_AlarmQueue_SelectForRetry", commandType: System.Data.CommandType.StoredProcedure, param: parameters, buffered: true).ToList();
            txScope.Complete();
        }

        return result;
    }

    /// <summary>
    /// Count all queued Alarms
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    public int CountAlarmQueue(string filter = "")
    {
        // The filter is always sent, empty or not, matching SelectAlarmQueue so counts and pages
        // use the same filter value.
        var parameters = new DynamicParameters();
        parameters.Add("@filter", filter);

        return Count(parameters, "cnfg_AlarmQueue_CountAll");
    }

    /// <summary>
    /// Updates the list of queued Alarms with new Exceptions
    /// </summary>
    /// <param name="idsAndExceptions">List of IDs and exceptions</param>
    public void UpdateQueuedAlarms(List<KeyValuePair<int, string>> idsAndExceptions, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // Each pair carries a queue id as the key and the new exception text as the value. They
        // are sent as a single table-valued parameter built by AddIntStringKeyValuePairTable.
        parameters.AddIntStringKeyValuePairTable(idsAndExceptions, "idsAndExceptions");
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_AlarmQueue_Update");
    }

    /// <summary>
    /// Remove queued Alarms.
    /// </summary>
    /// <param name="alarmQueueId"></param>
    public void RemoveQueuedAlarms(List<int> alarmQueueId, Guid correlationId, bool isAdminAction = false)
    {
        var parameters = new DynamicParameters();
        // The ids go as one id table, so any number of queued alarms is removed in a single call.
        // isAdminAction defaults to false.
        parameters.AddIdTable(alarmQueueId, "alarmQueueIds");
        parameters.Add("@isAdminAction", isAdminAction);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_AlarmQueue_Delete");
    }

    /// <summary>
    /// Reset retries for selected queued Alarms
    /// </summary>
    /// <param name="alarmQueueId"></param>
    public void ResetQueuedAlarmRetries(List<int> alarmQueueId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // Same id table shape as RemoveQueuedAlarms, but it runs the procedure for resetting retry
        // counters.
        parameters.AddIdTable(alarmQueueId, "alarmQueueIds");
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_AlarmQueue_ResetRetries");
    }

    /// <summary>
    /// Reset retries for all queued alarms
    /// </summary>
    public void ResetAllQueuedAlarmRetries(Guid correlationId)
    {
        // No ids are sent, so the procedure receives only the user and the correlation id.
        var parameters = new DynamicParameters();
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_AlarmQueue_ResetAllRetries");
    }

    /// <summary>
    /// Remove all queued Alarms.
    /// </summary>
    public void PurgeQueuedAlarms(Guid correlationId)
    {
        // Like ResetAllQueuedAlarmRetries, this sends only the user and the correlation id to the
        // purge procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_AlarmQueue_Purge");
    }

    /// <summary>
    /// Checks if the Alarm name is already taken
    /// </summary>
    /// <param name="name"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsNameAvailable(string name, int? id)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);
        // The id is sent only for an existing alarm. A null id, as for a new alarm, omits @alarmId
        // entirely.
        if (id.HasValue)
        {
            parameters.Add("@alarmId", id);
        }

        // QueryLight comes from the base class. Single throws unless exactly one value comes back,
        // and only the value 1 counts as available.
        return QueryLight<int>(parameters, "cnfg_Alarms_IsNameAvailable").Single() == 1;
    }

    /// <summary>
    /// Selects all Alarm SpecificOptions
    /// </summary>
    /// <returns></returns>
    public List<(int AlarmId, Alarm Alarm)> GetAllSpecificOptions(int numberOfItems = -1, int page = -1, int? monitorViewId = null, bool onlyNotMigrated = false)
    {
        // Unlike CountAll, monitorViewId is added only when it has a value, so a null id leaves
        // the parameter out instead of sending null.
        var parameters = new DynamicParameters();
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        parameters.Add("@onlyNotMigrated", onlyNotMigrated);
        if (monitorViewId.HasValue)
        {
            parameters.Add("@monitorViewId", monitorViewId.Value);
        }

        using (var cn = CreateConnection())
        {
            // The first column before AlarmId becomes the int in each tuple. The columns from
            // AlarmId up to TimeIntervalSplitOn become the Alarm, and the remaining segments
            // follow the split names in order.
            return cn.Query<int, Alarm, TimeIdsContainer, AlarmAssembly, Stylesheet, (int, Alarm)>(
                "cnfg_AlarmsInMessageViews_SelectAll",
                (c, a, timeIds, aa, s) =>
                {
                    a.Recurrence = timeIds?.ToAlarmRecurrence();
                    a.Assembly = aa;
                    // The stylesheet goes into SpecificStylesheet, not Stylesheet, which differs
                    // from Query and AlarmReader.
                    a.SpecificStylesheet = s;
                    return (c, a);
                },
                param: parameters,
                buffered: true,
                splitOn: "AlarmId,TimeIntervalSplitOn,PluginGUID,StylesheetId",
                commandType: CommandType.StoredProcedure).ToList();
        }
    }

    /// <summary>
    /// Move Alarm in Monitor View to other Alarm in the configuration.
    /// </summary>
    public void MoveAlarmInMonitorView(int alarmId, int monitorViewId, int newAlarmId, Guid correlationId)
    {
        // All ids and the caller's identity go into one procedure call; alarmId is the current
        // alarm and newAlarmId is the target.
        var p = new DynamicParameters();
        p.Add("@alarmId", alarmId);
        p.Add("@messageViewId", monitorViewId);
        p.Add("@newAlarmId", newAlarmId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);


        Execute(p, "cnfg_AlarmsInMessageViews_Move");
    }

    /// <summary>
    /// Mark Alarm in Monitor View as migrated.
    /// </summary>
    public void MarkAsMigrated(int alarmId, int monitorViewId, Guid correlationId)
    {
        // Same shape as MoveAlarmInMonitorView without a target alarm.
        var p = new DynamicParameters();
        p.Add("@alarmId", alarmId);
        p.Add("@messageViewId", monitorViewId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);


        Execute(p, "cnfg_AlarmsInMessageViews_MarkAsMigrated");
    }

    /// <summary>
    /// Selects all MonitorViews by AlarmId for the Plugin to be updated.
    /// </summary>
    /// <param name="alarmPluginIds"></param>
    /// <returns></returns>
    public Dictionary<int, List<MonitorView>> GetMonitorViewsByAlarmPluginIds(List<int> alarmPluginIds)
    {
        var parameters = new DynamicParameters();
        // The ids go as an id table named alarmIds, so all alarms are looked up in one round trip.
        parameters.AddIdTable(alarmPluginIds, "alarmIds");

        using (var cn = CreateConnection())
        {
            var results = new Dictionary<int, List<MonitorView>>();

            // The map callback does the real work by filling results. Because buffered is true,
            // Dapper runs it for every row before Query returns; an unbuffered query that is never
            // enumerated would leave the dictionary empty.
            cn.Query<int, MonitorView, int>(
                "cnfg_Alarms_GetMonitorViewsByAlarmPluginIds",
                (alarmId, mv) =>
                {
                    // Groups rows by alarm id. For example, rows (3, A), (3, B), (7, C) give {3:
                    // [A, B], 7: [C]}, and ids with no rows are absent from the dictionary.
                    if (!results.ContainsKey(alarmId))
                    {
                        results[alarmId] = [];
                    }

                    results[alarmId].Add(mv);
                    return 1; // We don't really care about the result here, but Dapper requires a return type
                },
                param: parameters,
                buffered: true,
                splitOn: "MonitorViewId",
                commandType: CommandType.StoredProcedure);

            return results;
        }
    }

    /// <summary>
    /// Both lists are built lazily on the first call and then reused for the lifetime of this
    /// instance. The null test is on _dataToFetch, which is assigned after
    /// _dataToFetch_WithMonitorViews.
    /// </summary>
    private List<QueryMultiSelectData<Alarm>> GetDataToFetch(bool lightModel)
    {
        if (_dataToFetch == null)
        {
            _dataToFetch_WithMonitorViews = MakeReadMethods<Alarm, MonitorView>(null);
            _dataToFetch = new List<QueryMultiSelectData<Alarm>>();
        }

        // true returns the empty light list; false returns the list that also reads MonitorViews.
        return lightModel == true ? _dataToFetch : _dataToFetch_WithMonitorViews;
    }

    /// <summary>
    /// Reads the first grid of a multi-result query with the same four-way split as Query. It is
    /// handed to QueryMultiSelect for the alarm rows.
    /// </summary>
    private List<Alarm> AlarmReader(SqlMapper.GridReader grid)
    {
        // Columns up to TimeIntervalSplitOn map to Alarm, then up to PluginGUID to
        // TimeIdsContainer, then up to StylesheetId to AlarmAssembly, and the rest to Stylesheet.
        // The procedure must return the columns in that order.
        var tmp = grid.Read<Alarm, TimeIdsContainer, AlarmAssembly, Stylesheet, Alarm>(
                (alarm, timeIds, assembly, stylesheet) =>
                {
                    // When no TimeIdsContainer was mapped, the null-conditional leaves Recurrence
                    // null instead of throwing.
                    alarm.Recurrence = timeIds?.ToAlarmRecurrence();
                    alarm.Assembly = assembly;
                    alarm.Stylesheet = stylesheet;

                    return alarm;
                },
                splitOn: "TimeIntervalSplitOn,PluginGUID,StylesheetId",
                buffered: true);

        return tmp.ToList();
    }

    private IEnumerable<AlarmRecurrence> QueryRecurrence(DynamicParameters p, string procedureName)
    {
        // The using declaration disposes the connection when the method returns. The query is
        // buffered so the results are already in memory by then.
        using var cn = CreateConnection();

        // Each of the five TimeInterval segments starts at its own id column. The splitOn names
        // must match the procedure's column names and order exactly.
        return cn.Query<AlarmRecurrence, TimeInterval, TimeInterval, TimeInterval, TimeInterval, TimeInterval, AlarmRecurrence>(
            procedureName,
            (ar, oti, wti, eti, uti, sti) =>
            {
                // An interval is assigned only when it was mapped and carries an id. Otherwise
                // that property keeps the value AlarmRecurrence had when Dapper created it.
                if (oti != null && oti.TimeIntervalId.HasValue)
                {
                    ar.OkTimeInterval = oti;
                }

                if (wti != null && wti.TimeIntervalId.HasValue)
                {
                    ar.WarningTimeInterval = wti;
                }

                if (eti != null && eti.TimeIntervalId.HasValue)
                {
                    ar.ErrorTimeInterval = eti;
                }

                if (uti != null && uti.TimeIntervalId.HasValue)
                {
                    ar.UnavailableTimeInterval = uti;
                }

                if (sti != null && sti.TimeIntervalId.HasValue)
                {
                    ar.ConnectionErrorTimeInterval = sti;
                }

                return ar;
            },
            param: p,
            buffered: true,
            splitOn: "OkTimeIntervalId,WarningTimeIntervalId,ErrorTimeIntervalId,UnavailableTimeIntervalId,ConnectionErrorTimeIntervalId",
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// This is the shared flat read for alarms. Unlike QueryMultiSelect, it never loads monitor
    /// views, and as in QueryRecurrence, buffering keeps the rows readable after the connection is
    /// disposed.
    /// </summary>
    private IEnumerable<Alarm> Query(DynamicParameters p, string procedureName)
    {
        using var cn = CreateConnection();

        return cn.Query<Alarm, TimeIdsContainer, AlarmAssembly, Stylesheet, Alarm>(
            procedureName,
            (a, timeIds, aa, s) =>
            {
                // Recurrence becomes an AlarmRecurrence of id-only TimeInterval objects, while the
                // assembly and stylesheet are attached as mapped.
                a.Recurrence = timeIds?.ToAlarmRecurrence();
                a.Assembly = aa;
                a.Stylesheet = s;
                return a;
            },
            param: p,
            buffered: true,
            splitOn: "TimeIntervalSplitOn,PluginGUID,StylesheetId",
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Holds the interval id columns that sit between the alarm columns and the plugin columns.
    /// TimeIntervalSplitOn exists as the column where Dapper starts this segment.
    /// </summary>
    private class TimeIdsContainer
    {
        public int TimeIntervalSplitOn { get; set; }
        public int? OkTimeIntervalId { get; set; }
        public int? WarningTimeIntervalId { get; set; }
        public int? ErrorTimeIntervalId { get; set; }
        public int? UnavailableTimeIntervalId { get; set; }
        /// <summary>
        /// Maps to ConnectionErrorTimeInterval in ToAlarmRecurrence, so this column name and the
        /// model property name differ.
        /// </summary>
        public int? SourceErrorTimeIntervalId { get; set; }

        /// <summary>
        /// Builds each interval holding only its id, with the other TimeInterval fields at their
        /// defaults. For example, OkTimeIntervalId 4 and all others null gives a recurrence with
        /// one interval whose TimeIntervalId is 4.
        /// </summary>
        public AlarmRecurrence ToAlarmRecurrence()
        {
            return new AlarmRecurrence
            {
                OkTimeInterval = OkTimeIntervalId.HasValue ? new TimeInterval() { TimeIntervalId = OkTimeIntervalId } : null,
                WarningTimeInterval = WarningTimeIntervalId.HasValue ? new TimeInterval() { TimeIntervalId = WarningTimeIntervalId } : null,
                ErrorTimeInterval = ErrorTimeIntervalId.HasValue ? new TimeInterval() { TimeIntervalId = ErrorTimeIntervalId } : null,
                UnavailableTimeInterval = UnavailableTimeIntervalId.HasValue ? new TimeInterval() { TimeIntervalId = UnavailableTimeIntervalId } : null,
                ConnectionErrorTimeInterval = SourceErrorTimeIntervalId.HasValue ? new TimeInterval() { TimeIntervalId = SourceErrorTimeIntervalId } : null
            };
        }
    }
}
