/*
 * Sends alerts through alarm plugins and keeps a retry queue for the ones that fail. SendAlarm
 * runs the plugin through SendAlarm_Internal, which saves history per Monitor View and marks the
 * alert as sent. A failure is either serialized into the queue or, when a queued entry is being
 * resent, noted in the two concurrent collections on the instance. ProcessAlarmQueue fetches a
 * batch and rebuilds each alert from the current stored settings and the default-plugin
 * inheritance. It resends the batch in parallel with a timeout per item, then
 * FlushQueueBookkeeping writes the removals and failure reasons. Entries that SendAlarm records
 * against a queue id outside a pass stay in those collections until the next flush.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.SecretManagement;
using System.Diagnostics;
using System.Threading;
using Gallerel.Plugin.Alarm.Email;
using Gallerel.Plugin.Alarm.EmailOptions;
using Gallerel.Plugin.Alarm.EventLog;
using Gallerel.Plugin.Alarm.Webhook;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Holds per-pass queue state in instance fields, so one ProcessAlarmQueue pass per instance at a
/// time keeps removals and failures from mixing between passes.
/// </summary>
public class DistributeAlarmHelper
{
    private readonly ILogger<DistributeAlarmHelper> _logger;
    /// <summary>
    /// ProcessAlarmQueue picks from these the plugin whose PluginGUID matches the queued alert's
    /// assembly.
    /// </summary>
    private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly StylesheetManager _stylesheetManager;

    private DistributedNotificationManager _distributedNotificationManager;
    private AlarmManager _alarmManager;
    private readonly SecretManager _secretManager;
    private readonly SystemParameterManager _systemParameterManager;

    // Outcomes of the current queue-processing pass. Items are processed in parallel, so
    // concurrent collections keep this race-free. They are persisted once the pass ends,
    // also when it was cancelled.
    private ConcurrentDictionary<int, Exception> queuedAlarmsToUpdate = new();
    private ConcurrentBag<int> queuedAlarmsToRemove = new();

    public DistributeAlarmHelper(ILogger<DistributeAlarmHelper> logger, IEnumerable<IAlarmPluginBase> alarmPlugins, AlarmManager alarmManager, MonitorViewManager monitorViewManager, StylesheetManager stylesheetManager, DistributedNotificationManager distributedNotificationManager,
        SecretManager secretManager, SystemParameterManager systemParameterManager)
    {
        _logger = logger;
        _alarmPlugins = alarmPlugins;

        _monitorViewManager = monitorViewManager;
        _stylesheetManager = stylesheetManager;
        _distributedNotificationManager = distributedNotificationManager;
        _alarmManager = alarmManager;
        _secretManager = secretManager;
        _systemParameterManager = systemParameterManager;
    }

    /// <summary>
    /// Sends an alarm, either directly or from the alarm queue.
    /// An alarm plugin failure queues the alert for later retry (when <paramref name="addToQueueOnFailure"/> is set).
    /// When resending a queued alert, <paramref name="notificationQueueId"/> is set and plugin history and failures are recorded against that queued alert.
    /// </summary>
    public AlarmDistribution SendAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lStylesheet, Guid correlationId, bool addToQueueOnFailure = true, int? notificationQueueId = null, CancellationToken cancellationToken = default)
    {
        // Returns null on a successful notification plugin, hence the null-conditional check.
        // Exceptions thrown by SendAlarm_Internal (cancellation, an unknown plugin type, or an
        // AggregateException from saving) pass straight through, and nothing is queued for them.
        var result = SendAlarm_Internal(alarmPlugin, alarm, alarmObject, lStylesheet, correlationId, cancellationToken);

        if (result?.Exception != null)
        {
            // A failed alert is never dropped. While processing the queue it is recorded against its queue entry so the failure is observable; otherwise it is (re-)queued.
            if (notificationQueueId.HasValue)
                queuedAlarmsToUpdate.TryAdd(notificationQueueId.Value, result.Exception);
            else if (addToQueueOnFailure)
                QueueAlarm(result.Exception.Message, alarm, alarmObject, lStylesheet, correlationId);
        }
        else
        {
            // Only the id is noted here. The queue row is deleted later, when
            // FlushQueueBookkeeping runs.
            if (notificationQueueId.HasValue)
                queuedAlarmsToRemove.Add(notificationQueueId.Value);
        }

        return result;
    }

    private void QueueAlarm(string lastException, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, Guid correlationId)
    {
        // A snapshot of everything needed to resend, so a retry can rebuild the call without the
        // original caller.
        var qNotification = new QueuedNotificationData { Alarm = alarm, AlarmObject = alarmObject, Stylesheet = lightStylesheet };

        // ProcessAlarmQueue builds the same converter from the same encrypt and decrypt delegates
        // to read this data back, so the two sides must stay in step.
        var jsonConverter = new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync);

        // Requires the alert to have an AlarmId. The JSON payload and the failure message are
        // stored with the queue entry.
        _alarmManager.QueueAlarm(alarm.AlarmId!.Value, lastException, JsonConvert.SerializeObject(qNotification, jsonConverter), correlationId);
    }

    private AlarmQueueSettings GetAlarmQueueSettings()
    {
        try
        {
            // A missing parameter passes a null Value to FromJsonOrDefault. Any exception while
            // reading falls back to the defaults, so a bad setting never stops queue processing.
            return AlarmQueueSettings.FromJsonOrDefault(_systemParameterManager.GetByKey(SystemParameterKeys.AlarmQueueSettings)?.Value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to read the '{Key}' System Parameter. Falling back to the default alarm queue settings.", SystemParameterKeys.AlarmQueueSettings);
            return new AlarmQueueSettings();
        }
    }

    /// <summary>
    /// Processes a batch of queued alerts. Returns <c>true</c> when the batch was full, i.e. more queued alerts
    /// may be waiting and the caller should process another batch right away.
    /// </summary>
    public bool ProcessAlarmQueue(Guid correlationId, CancellationToken cancellationToken = default)
    {
        bool result = false;

        // How many queued alerts are fetched at a time. Processing is batched rather than
        // pulling everything at once, so a backlog is worked through in chunks.
        const int batchSize = 50;

        var settings = GetAlarmQueueSettings();
        // For example, TimeoutSeconds = 30 gives each queued item 30 seconds before its own token
        // is cancelled.
        var itemTimeout = TimeSpan.FromSeconds(settings.TimeoutSeconds);

        // Entries past MaxRetries are left to the manager's selection. The full-batch check below
        // compares the count returned here with batchSize.
        var alarmQueue = _alarmManager.SelectAlarmQueueForRetry(batchSize, settings.MaxRetries);

        if (alarmQueue.Count > 0)
        {
            // At most four items run at once. When the outer token is cancelled, Parallel.ForEach
            // stops starting items and throws OperationCanceledException, which is caught below.
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = cancellationToken
            };

            var jsonConverter = new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync);

            // Resolved once per run rather than inside the parallel loop, to avoid going back to the database for every item.
            var defaultAlarms = _alarmManager.GetDefaultPlugins(false).ToDictionary(a => a.Assembly.PluginGUID, a => a);

            // One lookup per distinct AlarmId. For example, 50 queued entries for 3 alarms cost 3
            // GetById calls. AlarmForRetry handles a null result.
            var storedAlarms = alarmQueue.Select(q => q.AlarmId).Distinct().ToDictionary(alarmId => alarmId, alarmId => _alarmManager.GetById(alarmId, true)!);

            try
            {
                Parallel.ForEach(alarmQueue, parallelOptions, item =>
                {
                    // Each item has its own timeout. Cancelling the internal source aborts that item only, not the batch.
                    using var itemTimeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    // The timer starts here, so the timeout covers deserialization, settings
                    // resolution and the send for this item.
                    itemTimeoutSource.CancelAfter(itemTimeout);
                    // This token is passed down into the plugin, so it fires on either the item's
                    // timeout or the outer cancellation.
                    var itemToken = itemTimeoutSource.Token;

                    try
                    {
                        // Uses the same converter setup as QueueAlarm, which wrote this payload.
                        var qNotification = JsonConvert.DeserializeObject<QueuedNotificationData>(item.Data, jsonConverter)!;

                        // The key always exists, because storedAlarms was built from the AlarmIds
                        // of this same batch.
                        var alarm = AlarmForRetry(qNotification.Alarm, storedAlarms[item.AlarmId], defaultAlarms);

                        if (alarm is null)
                        {
                            // Recorded as a failure rather than removed, so the entry stays
                            // visible with a message explaining what to do.
                            queuedAlarmsToUpdate.TryAdd(item.AlarmQueueId!.Value, new InvalidOperationException($"The Alarm Plugin entry (id {item.AlarmId}) is deleted, so the alert cannot be sent. Restore the entry, or delete this queued alert."));
                            return;
                        }

                        // Matches on the alert's assembly PluginGUID, which may have changed after
                        // CopyStoredAlarmSettings and SettingsInheritance.
                        var alarmPlugin = _alarmPlugins.FirstOrDefault(pl => pl.PluginGUID == alarm.Assembly.PluginGUID);

                        // Passing false and the queue id makes SendAlarm record a failure against
                        // this entry instead of queueing a duplicate. On success, the entry goes
                        // into the removal list.
                        SendAlarm(alarmPlugin!, alarm, qNotification.AlarmObject, CreateLightStylesheet(alarm.Stylesheet), correlationId, false, item.AlarmQueueId!.Value, itemToken);
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        // The outer token tripped - stop here. The parallel loop then stops dispatching
                        // any further items. What has already been distributed is left alone.
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Only this item's own timeout fired.
                        queuedAlarmsToUpdate.TryAdd(item.AlarmQueueId!.Value, new TimeoutException($"The alarm was not sent within {settings.TimeoutSeconds} seconds and was abandoned.", ex));
                    }
                    catch (Exception ex)
                    {
                        // Plugin failures are already recorded and queued by SendAlarm. This catches anything that escaped outside that, so no alert is lost.
                        queuedAlarmsToUpdate.TryAdd(item.AlarmQueueId!.Value, ex);
                    }
                });

                // For example, 50 of 50 fetched returns true so the caller loops again, while 49
                // returns false. A cancelled pass skips this and returns false.
                if (alarmQueue.Count == batchSize)
                {
                    result = true;
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when Parallel.ForEach itself throws on outer cancellation. Items that
                // already finished have their outcomes in the collections.
                _logger.LogInformation("Alarm queue processing was cancelled. Progress made so far is saved. (CorrelationId: {CorrelationId})", correlationId);
            }
            finally
            {
                // Runs on success, cancellation and any other exception from the loop, so
                // completed items are always written and the collections emptied.
                FlushQueueBookkeeping(correlationId);
            }
        }

        return result;
    }

    /// <summary>
    /// Works out what a queued alert should be sent as, for a retry.
    /// Returns <c>null</c> when the Alarm Plugin entry the alert belongs to has been deleted, since such an alert must not be resurrected.
    /// </summary>
    public static Alarm? AlarmForRetry(Alarm queuedAlarm, Alarm? storedAlarm, Dictionary<Guid, Alarm> defaultAlarms)
    {
        // A null lookup result and a soft-deleted entry are treated the same way: no alert is
        // built.
        if (storedAlarm == null || storedAlarm.IsDeleted)
            return null;

        CopyStoredAlarmSettings(queuedAlarm, storedAlarm);

        // Default entries are the source of inheritance, so they are never merged with themselves.
        if (!queuedAlarm.IsDefault)
        {
            SettingsInheritance(queuedAlarm, defaultAlarms);
        }

        return queuedAlarm;
    }

    /// <summary>
    /// Applies the current Alarm Plugin configuration to a queued alert, for a retry.
    /// Only settings are taken from the stored alert, so editing the Alarm Plugin entry before it is sent
    /// actually changes what the recipients receive. The rest of the queued notification, such as the
    /// config, status, message and per Monitor View data, is left exactly as it was queued.
    ///
    /// The stylesheet is only taken from the stored alert when this alert is configured to use one
    /// and the stored alert has one. <see cref="SettingsInheritance"/> later reconciles this with the
    /// default Alarm Plugin entry.
    /// </summary>
    public static void CopyStoredAlarmSettings(Alarm alarm, Alarm storedAlarm)
    {
        // The stored Settings object is assigned by reference, replacing the queued settings
        // entirely.
        alarm.Settings = storedAlarm.Settings;

        if (alarm.UsingStylesheet && storedAlarm.Stylesheet != null)
            alarm.Stylesheet = storedAlarm.Stylesheet;
    }

    /// <summary>
    /// Persists the queue bookkeeping recorded by a processing pass: items that were sent or no longer needed are removed, and failures are recorded against their queue entry with the exact reason.
    /// Runs even when the pass was cancelled, so the progress made is kept rather than lost.
    /// </summary>
    private void FlushQueueBookkeeping(Guid correlationId)
    {
        // ToList takes a snapshot for the call. Clearing afterwards makes the next pass start
        // empty.
        if (queuedAlarmsToRemove.Count > 0)
        {
            _alarmManager.RemoveQueuedAlarms(queuedAlarmsToRemove.ToList(), correlationId, false);
            queuedAlarmsToRemove.Clear();
        }

        if (queuedAlarmsToUpdate.Count > 0)
        {
            // Only each exception's Message is stored. For a timeout, that is the TimeoutException
            // text, and the inner exception is not kept.
            _alarmManager.UpdateQueuedAlarms(queuedAlarmsToUpdate.Select(kv => new KeyValuePair<int, string>(kv.Key, kv.Value.Message)).ToList(), correlationId);
            queuedAlarmsToUpdate.Clear();
        }
    }

    /// <summary>
    /// Sends an alarm to every Monitor View in the Alarm Object.
    /// A failing plugin never throws - it is recorded as a failed history entry and returned to the caller.
    /// </summary>
    private AlarmDistribution? SendAlarm_Internal(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, Guid correlationId, CancellationToken cancellationToken)
    {
        // The checks compare the direct base type only. A plugin that inherits through an
        // intermediate class, or a specific-options plugin, is rejected here, although TestAlarm
        // accepts the latter.
        var pluginType = alarmPlugin.GetType();

        if (pluginType.BaseType != typeof(AlarmPlugin) && pluginType.BaseType != typeof(AlarmPluginDistribution))
        {
            // Thrown before the try, so it is not turned into a plugin failure and SendAlarm does
            // not queue it.
            throw new ArgumentException("Unable to distribute the alarm. Alarm plugin of type: '" + pluginType.BaseType!.FullName + "' is not known");
        }

        AlarmDistribution? alarmDistribution;

        try
        {
            // Null on success means a notification plugin ran and produced no history.
            alarmDistribution = ExecutePlugin(alarmPlugin, alarm, alarmObject, lightStylesheet, cancellationToken);
        }
        catch (OperationCanceledException exception) when (cancellationToken.IsCancellationRequested)
        {
            throw; // Cancellation is not a plugin failure. Let it propagate to the caller.
        }
        catch (Exception exception)
        {
            // The returned entry carries the exception, which is what SendAlarm checks to decide
            // on queueing.
            alarmDistribution = PluginFailure(alarm, alarmObject, exception);
        }

        // Each Monitor View gets its history saved and is then marked sent, even when the plugin
        // failed. A throw for one view stops the views after it.
        foreach (var monitorView in alarmObject.MonitorViews)
        {
            var saveExceptions = new List<Exception>();

            // History and the Monitor View statistics are saved independently, so a failure saving one
            // never stops the other being recorded.
            try
            {
                SaveHistory(alarmDistribution, monitorView, alarm, correlationId);
            }
            catch (Exception exception)
            {
                saveExceptions.Add(exception);
            }

            //When resending a queued alarm the live MonitorView must update.
            MonitorStatusCode lStatusCode = 0;

            try
            {
                // The cast and property read are wrapped so that a value that cannot be read
                // leaves lStatusCode at 0 instead of failing the view.
                lStatusCode = (MonitorStatusCode)monitorView.StatusCode.StatusCode;
            }
            catch
            {
            }

            try
            {
                // Sent time is stored in UTC.
                _alarmManager.SetSentForAlarmInMonitorView(alarm.AlarmId!.Value, monitorView.MonitorViewId, lStatusCode, DateTime.UtcNow);
            }
            catch (Exception exception)
            {
                saveExceptions.Add(exception);
            }

            // Any failure saving for this Monitor View is raised to the caller.
            if (saveExceptions.Count > 0)
            {
                // Thrown only after both saves were attempted. During queue processing, the item's
                // general catch records it against the queue entry.
                throw new AggregateException(saveExceptions);
            }
        }

        return alarmDistribution;
    }

    /// <summary>
    /// Runs the alarm through the plugin. Throws if the plugin fails.
    /// Returns the distribution result from a distribution plugin and <c>null</c> from a notification plugin.
    /// </summary>
    private static AlarmDistribution? ExecutePlugin(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, CancellationToken cancellationToken)
    {
        // Uses the same exact base-type test as SendAlarm_Internal. Anything else that passed that
        // check is treated as a notification plugin.
        if (alarmPlugin.GetType().BaseType == typeof(AlarmPluginDistribution))
        {
            // Distribution plugins build their own history.
            return (alarmPlugin as IAlarmPluginDistribution)!.ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }

        (alarmPlugin as IAlarmPlugin)!.ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        // Notification plugins report nothing back, so success yields no history entry.
        return null;
    }

    /// <summary>
    /// Builds the distribution result stored when the alarm plugin fails.
    /// The failure is kept as a failed history entry, attached to the Monitor View(s) being notified.
    /// When the Alarm Object has no Monitor Views the entry is still returned, so the caller records it and the alarm is queued for retry rather than silently dropped.
    /// </summary>
    public static AlarmDistribution PluginFailure(Alarm alarm, AlarmObject alarmObject, Exception exception)
    {
        // GetBaseException puts the innermost error's message in the history text. A null
        // MonitorViews list becomes an empty id list.
        return new AlarmDistribution
        {
            History = new List<AlarmHistory>
            {
                AlarmHistory.Error(
                    $"Alarm plugin '{alarm.Name}' failed to distribute the alarm. Error: {exception.GetBaseException().Message}",
                    alarmObject.MonitorViews?.Select(mv => mv.MonitorViewId).ToList() ?? new List<int>())
            },
            Exception = exception
        };
    }

    /// <summary>
    /// Dispatches on four direct base types, including the specific-options variants that pass
    /// alarm.SpecificOptions. Nothing is saved or queued, and a notification plugin test returns
    /// null.
    /// </summary>
    public AlarmDistribution? TestAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, CancellationToken cancellationToken = default)
    {
        var pluginType = alarmPlugin.GetType();

        var notificationPluginType = typeof(AlarmPlugin);
        var notificationPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptions);

        var distributionPluginType = typeof(AlarmPluginDistribution);
        var distributionPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptionsDistribution);

        AlarmDistribution? alarmDistribution = null;

        if (pluginType.BaseType == notificationPluginType)
        {
            (alarmPlugin as IAlarmPlugin)!.ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else if (pluginType.BaseType == notificationPluginSpecificOptionsType)
        {
            (alarmPlugin as IAlarmPluginSpecificOptions)!.ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions, cancellationToken);
        }
        else if (pluginType.BaseType == distributionPluginType)
        {
            alarmDistribution = (alarmPlugin as IAlarmPluginDistribution)!.ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else if (pluginType.BaseType == distributionPluginSpecificOptionsType)
        {
            // This branch casts to the class rather than an interface, unlike the other three.
            alarmDistribution = (alarmPlugin as AlarmPluginSpecificOptionsDistribution)!.ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions, cancellationToken);
        }
        else
        {
            throw new ArgumentException("Alarm plugin of type " + pluginType.BaseType!.FullName + ", is not known and no alarm could be distributed for testing");
        }

        return alarmDistribution;
    }

    /// <summary>
    /// A null stylesheet gives null. An XSL template goes into XSLT, and every other template type
    /// goes into Liquid.
    /// </summary>
    public LightStylesheet? CreateLightStylesheet(Stylesheet stylesheet)
    {
        if (stylesheet != null)
        {
            if (stylesheet.TemplateType == StylesheetTemplateType.XSLT)
            {
                return new LightStylesheet
                {
                    Name = stylesheet.Name,
                    Description = stylesheet.Description,
                    XSLT = stylesheet.Template
                };
            }
            else
            {
                return new LightStylesheet
                {
                    Name = stylesheet.Name,
                    Description = stylesheet.Description,
                    Liquid = stylesheet.Template
                };
            }
        }

        return null;
    }

    /// <summary>
    /// A null distribution saves nothing, so a successful notification plugin leaves no
    /// DistributedNotification rows.
    /// </summary>
    public void SaveHistory(AlarmDistribution? alarmDistribution, LightMonitorView monitorView, Alarm alarm, Guid correlationId)
    {
        if (alarmDistribution != null)
        {
            // Only the history entries addressed to this Monitor View are recorded against it.
            var histories = alarmDistribution.History.Where(h => h.MonitorViewIds.Any(monitorViewId => monitorViewId == monitorView.MonitorViewId));

            foreach (var history in histories)
            {
                string logMessage = $"MonitorViewId: {monitorView.MonitorViewId} [AlarmHistory] {history.LogDateTime} - {history.LogText}";

                var distributedNotification = new DistributedNotification
                {
                    NotificationType = NotificationType.ThreadQueue,
                    MonitorViewId = monitorView.MonitorViewId,
                    AlarmId = alarm.AlarmId,
                    LogDateTime = history.LogDateTime,
                    LogText = history.LogText,
                    StatusCode = (NotificationStatusCode)history.StatusCode
                };

                // The insert happens before logging, so a logging failure cannot lose the row,
                // while an insert failure skips the log line.
                _distributedNotificationManager.Insert(distributedNotification, correlationId);

                // Status codes other than these three are stored but not logged.
                if( history.StatusCode == AlarmHistoryStatusCode.OK)
                    _logger.LogInformation( logMessage );
                else if (history.StatusCode == AlarmHistoryStatusCode.Warning)
                    _logger.LogWarning( logMessage );
                else if (history.StatusCode == AlarmHistoryStatusCode.Error)
                    _logger.LogError( logMessage );
            }
        }
    }

    /// <summary>
    /// Nothing happens when no default entry exists for the plugin. Trigger type and recurrence are
    /// copied unless overridden, and for the four known plugin GUIDs the plugin's own
    /// SettingsInheritance merges the settings. For any other plugin, isStylesheetModified stays
    /// false.
    /// </summary>
    public static void SettingsInheritance(Alarm alarm, Dictionary<Guid, Alarm> defaultAlarms)
    {
        if (defaultAlarms.ContainsKey(alarm.Assembly.PluginGUID))
        {
            var defaultAlarm = defaultAlarms[alarm.Assembly.PluginGUID];

            bool isStylesheetModified = false;

            if (!alarm.OverrideMonitoringStateOptions)
            {
                alarm.AlarmTriggerType = defaultAlarm.AlarmTriggerType;
            }

            if (!alarm.OverrideRecurrenceOptions)
            {
                alarm.AllowRecurrence = defaultAlarm.AllowRecurrence;
                alarm.Recurrence = defaultAlarm.Recurrence;
            }

            if (alarm.Assembly.PluginGUID == PluginGuids.Email)
            {
                // Inherit Default Settings if user have not modified settings.
                alarm.Settings = Gallerel.Plugin.Alarm.Email.EmailAlarm.SettingsInheritance(alarm.Settings, defaultAlarm.Settings, out isStylesheetModified);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.EmailOptions)
            {
                // Inherit Default Settings if user have not modified settings.
                alarm.Settings = Gallerel.Plugin.Alarm.EmailOptions.EmailAlarm.SettingsInheritance(alarm.Settings, defaultAlarm.Settings, out isStylesheetModified);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.EventLog)
            {
                // Inherit Default Settings if user have not modified settings.
                alarm.Settings = EventLogAlarm.SettingsInheritance(alarm.Settings, defaultAlarm.Settings, out isStylesheetModified);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.Webhook)
            {
                // Inherit Default Settings if user have not modified settings.
                alarm.Settings = HttpAlarm.SettingsInheritance(alarm.Settings, defaultAlarm.Settings, out isStylesheetModified);
            }

            // For example, when the default does not use a stylesheet, the alert's own is cleared.
            // When the default does use one, the default's is taken unless the plugin reported the
            // stylesheet as modified and the alert has one.
            if (!defaultAlarm.UsingStylesheet)
            {
                alarm.Stylesheet = null;
            }
            else
            {
                // Inherit Stylesheet
                if (!isStylesheetModified || alarm.Stylesheet is null)
                    alarm.Stylesheet = defaultAlarm.Stylesheet;
            }
        }
    }

    /// <summary>
    /// Inherits once per distinct non-default AlarmId. For example, 5 groups referencing 2 such
    /// alarms cost 2 inheritance calls, after which all 5 groups point at those two shared
    /// instances.
    /// </summary>
    internal void SettingsInheritance(List<AlarmGroup> alarmGroups, Dictionary<Guid, Alarm> defaultAlarms)
    {
        var alarmsCache = alarmGroups.Select(ag => ag.Alarm).Where(a => !a.IsDefault).DistinctBy(a => a.AlarmId!.Value).ToDictionary(a => a.AlarmId!.Value, a => a);

        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = 10
        };

        // Cache settings inheritance for all Alarms in the Alarm Object.

        Parallel.ForEach(alarmsCache, parallelOptions, kv => { SettingsInheritance(kv.Value, defaultAlarms); });

        foreach (var alarmGroup in alarmGroups)
        {
            var alarm = alarmGroup.Alarm;

            if (alarmsCache.ContainsKey(alarm.AlarmId!.Value))
            {
                // Groups that held different objects with the same AlarmId now share the first
                // one, which carries the inherited settings.
                alarmGroup.Alarm = alarmsCache[alarm.AlarmId!.Value];
            }
        }
    }

    /// <summary>
    /// The JSON shape stored with each queue entry. Already queued payloads are read back by these
    /// property names, so renaming them would stop old entries from deserializing.
    /// </summary>
    [Serializable]
    private class QueuedNotificationData
    {
        public Alarm? Alarm { get; set; }

        public AlarmObject? AlarmObject { get; set; }

        public LightStylesheet? Stylesheet { get; set; }
    }
}
