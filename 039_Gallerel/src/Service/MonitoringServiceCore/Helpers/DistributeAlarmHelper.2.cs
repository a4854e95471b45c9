/*
 * Sends alarms through plugins, records their history, queues failed sends in a persistent retry
 * queue and retries that queue in batches. SendAlarm dispatches to the plugin through
 * SendAlarm_Internal and routes each outcome. A fresh failure is serialized and queued through the
 * alarm manager. A failure or success of an item that is already queued goes into two shared
 * in-memory collections, which FlushQueueBookkeeping later writes back as updates or removals.
 * ProcessAlarmQueue reads a batch, resends each item in parallel with a per-item timeout and
 * always flushes at the end. The class also builds light stylesheets, runs test sends without any
 * bookkeeping, and copies default-alarm settings into alarms.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Plugin.Alarm.Email;
using Gallerel.Plugin.Alarm.EmailOptions;
using Gallerel.Plugin.Alarm.EventLog;
using Gallerel.Plugin.Alarm.Webhook;
using Polly.Timeout;
using EmailAlarm = Gallerel.Plugin.Alarm.Email.EmailAlarm;
using EmailOptionsAlarm = Gallerel.Plugin.Alarm.EmailOptions.EmailAlarm;
using HttpAlarm = Gallerel.Plugin.Alarm.Webhook.HttpAlarm;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

public class DistributeAlarmHelper
{
    private readonly ILogger<DistributeAlarmHelper> _logger;
    private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly StylesheetManager _stylesheetManager;
    private DistributedNotificationManager _distributedNotificationManager;
    private AlarmManager _alarmManager;
    private readonly SecretManager _secretManager;
    private readonly SystemParameterManager _systemParameterManager;
    /// <summary>
    /// Queue ids of items whose resend failed, mapped to the failure; filled concurrently from the
    /// parallel loop and emptied only by FlushQueueBookkeeping, so entries from SendAlarm calls
    /// made outside ProcessAlarmQueue wait for the next flush. TryAdd keeps the first exception
    /// recorded for an id.
    /// </summary>
    private ConcurrentDictionary<int, Exception> queuedAlarmsToUpdate = new();
    /// <summary>
    /// Queue ids of items whose resend succeeded; they stay here until FlushQueueBookkeeping
    /// deletes them from the queue.
    /// </summary>
    private ConcurrentBag<int> queuedAlarmsToRemove = [];

    public DistributeAlarmHelper(
        ILogger<DistributeAlarmHelper> logger,
        IEnumerable<IAlarmPluginBase> alarmPlugins,
        AlarmManager alarmManager,
        MonitorViewManager monitorViewManager,
        StylesheetManager stylesheetManager,
        DistributedNotificationManager distributedNotificationManager,
        SecretManager secretManager,
        SystemParameterManager systemParameterManager)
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

    public AlarmDistribution SendAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lStylesheet, Guid correlationId, bool addToQueueOnFailure = true, int? notificationQueueId = null, CancellationToken cancellationToken = default)
    {
        // Exceptions thrown inside SendAlarm_Internal are not caught here; they propagate to the
        // caller. ProcessAlarmQueue records them for the queue item.
        var alarmDistribution = SendAlarm_Internal(alarmPlugin, alarm, alarmObject, lStylesheet, correlationId, cancellationToken);

        // A null distribution counts as success. Only the distribution plugin type returns one, so
        // Email, EventLog and Email Options sends never reach the failure branch here.
        if (alarmDistribution?.Exception is not null)
        {
            // An item that is already queued is only marked for an update of its error text. It is
            // never queued a second time, even when addToQueueOnFailure is true.
            if (notificationQueueId is not null)
            {
                queuedAlarmsToUpdate.TryAdd((int)notificationQueueId, alarmDistribution.Exception);
            }
            else if (addToQueueOnFailure)
            {
                QueueAlarm(alarmDistribution.Exception.Message, alarm, alarmObject, lStylesheet, correlationId);
            }
        }
        else
        {
            if (notificationQueueId is not null)
            {
                queuedAlarmsToRemove.Add((int)notificationQueueId);
            }
        }

        return alarmDistribution;
    }

    private void QueueAlarm(string lastException, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, Guid correlationId)
    {
        var dataToReSend = new QueuedNotificationData
        {
            Alarm = alarm,
            AlarmObject = alarmObject,
            Stylesheet = lightStylesheet
        };

        // The converter takes the secret manager's encrypt and decrypt delegates.
        // ProcessAlarmQueue builds the same converter to read the data back, so the two must stay
        // paired for the stored JSON to round-trip.
        var authConverter = new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync);

        // AlarmId.Value throws if the alarm has no id, so only saved alarms can be queued.
        _alarmManager.QueueAlarm(alarm.AlarmId.Value, lastException, JsonConvert.SerializeObject(dataToReSend, authConverter), correlationId);
    }

    private AlarmQueueSettings GetAlarmQueueSettings()
    {
        try
        {
            // Any failure while reading or parsing the parameter drops to the catch and returns
            // default settings. A missing parameter passes a null value to FromJsonOrDefault.
            var settingInDb = _systemParameterManager.GetByKey(SystemParameterKeys.AlarmQueueSettings);
            return AlarmQueueSettings.FromJsonOrDefault(settingInDb?.Value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to read the '{Key}' System Parameter. Falling back to the default alarm queue settings.", SystemParameterKeys.AlarmQueueSettings);
            return new AlarmQueueSettings();
        }
    }

    /// <summary>
    /// Returns true only when the selected batch was full (50 items), which tells the caller that
    /// more items may still be waiting. A run that selects nothing skips the flush entirely.
    /// </summary>
    public bool ProcessAlarmQueue(Guid correlationId, CancellationToken cancellationToken = default)
    {
        bool failedToSendAll = false;
        int failedCount = 50; // Batch size for this run

        var settings = GetAlarmQueueSettings();
        var itemTimeout = TimeSpan.FromSeconds(settings.TimeoutSeconds);

        // Selects at most failedCount items, limited by the configured maximum number of retries.
        var alarmsInQueue = _alarmManager.SelectAlarmQueueForRetry(
                failedCount,
                settings.MaxRetries);

        if (alarmsInQueue.Count > 0)
        {
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = cancellationToken
            };

            // One converter is shared by all parallel workers for deserializing the queued
            // payloads.
            var authConverter = new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync);

            try
            {
                // Runs at most 4 sends at a time. When the outer token is cancelled,
                // Parallel.ForEach stops starting items and throws OperationCanceledException,
                // which the outer catch handles.
                Parallel.ForEach(alarmsInQueue, options, (item) =>
                {
                    // The linked source fires on either the outer cancellation or the per-item
                    // timeout. For example, with TimeoutSeconds = 30, a send still running after
                    // 30 seconds sees its token cancelled. Disposing it per item releases the
                    // timer.
                    using var itemCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    itemCts.CancelAfter(itemTimeout);
                    try
                    {
                        // A payload that cannot be deserialized throws here, and the final catch
                        // records it as the item's failure.
                        var data = JsonConvert.DeserializeObject<QueuedNotificationData>(item.Data, authConverter);

                        // If no registered plugin has the stored GUID, alarmPlugin is null. The
                        // call to GetType in SendAlarm_Internal then throws, and the general catch
                        // records that exception for the item.
                        var alarmPlugin = _alarmPlugins.FirstOrDefault(pl => pl.PluginGUID == data.Alarm.Assembly.PluginGUID);

                        // addToQueueOnFailure is false because the item is already in the queue.
                        // Passing its queue id routes the outcome into the update or remove
                        // bookkeeping.
                        _ = SendAlarm(alarmPlugin, data.Alarm, data.AlarmObject, data.Stylesheet, correlationId,
                            addToQueueOnFailure: false, notificationQueueId: item.AlarmQueueId.Value, itemCts.Token);
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        // Outer run cancelled (app shutting down). Leave the item in the queue so it is retried next run.
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Per-item timeout (or an inner timeout from the Polly resilience pipeline) elapsed while sending.
                        queuedAlarmsToUpdate.TryAdd(item.AlarmQueueId.Value, new TimeoutException($"The alarm was not sent within {settings.TimeoutSeconds} seconds and was abandoned.", ex));
                    }
                    catch (Exception ex)
                    {
                        // Exceptions that propagate from SendAlarm, such as the AggregateException
                        // raised per monitor view, are recorded here as the item's failure.
                        queuedAlarmsToUpdate.TryAdd(item.AlarmQueueId.Value, ex);
                    }
                });

                // Compares the number selected, not the number sent. A full batch returns true
                // even if every item in it failed.
                if (alarmsInQueue.Count == failedCount)
                    failedToSendAll = true;
            }
            catch (OperationCanceledException)
            {
                // Results recorded before the cancellation stay in the shared collections and are
                // written by the flush in finally.
                _logger.LogInformation("Alarm queue processing was cancelled. Progress made so far is saved. (CorrelationId: {CorrelationId})", correlationId);
            }
            finally
            {
                // Runs on success, cancellation and any other exception, so recorded outcomes are
                // written even if the loop throws.
                FlushQueueBookkeeping(correlationId);
            }
        }

        return failedToSendAll;
    }

    private void FlushQueueBookkeeping(Guid correlationId)
    {
        // Collect exceptions and update queue items
        var toRemove = queuedAlarmsToRemove.ToList();

        if (toRemove.Count > 0)
        {
            // A collection is cleared only after its manager call returns. If the call throws, the
            // entries stay for the next flush and the update step below is skipped.
            _alarmManager.RemoveQueuedAlarms(toRemove, correlationId);
            queuedAlarmsToRemove.Clear();
        }

        // Only the exception message is persisted for each queue id. Inner exceptions, such as the
        // cancellation wrapped in the timeout exception, are not stored.
        var toUpdate = queuedAlarmsToUpdate.Select(kv =>
            new KeyValuePair<int, string>(kv.Key, kv.Value.Message)).ToList();

        if (toUpdate.Count != 0)
        {
            _alarmManager.UpdateQueuedAlarms(toUpdate, correlationId);
            queuedAlarmsToUpdate.Clear();
        }
    }

    [Serializable]
    private class QueuedNotificationData
    {
        public Alarm Alarm { get; set; }
        public AlarmObject AlarmObject { get; set; }
        public LightStylesheet Stylesheet { get; set; }
    }

    private AlarmDistribution SendAlarm_Internal(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, Guid correlationId, CancellationToken cancellationToken)
    {
        // Dispatch compares the plugin's direct base class only. A plugin that derives from one of
        // these classes through an extra level falls through to the ArgumentException.
        var alarmPluginType = alarmPlugin.GetType();
        var alarmPluginBaseType = typeof(AlarmPlugin);
        var alarmPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptions);
        var alarmPluginDistributionType = typeof(AlarmPluginDistribution);

        AlarmDistribution alarmDistribution = null;

        // Uses the selected plugin to distribute alarms for all monitor views
        if (alarmPluginType.BaseType == alarmPluginBaseType) // Alarm Plugin (Email)
        {
            (alarmPlugin as IAlarmPlugin).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else if (alarmPluginType.BaseType == alarmPluginSpecificOptionsType) // Alarm Plugin (EventLog and Email Options)
        {
            (alarmPlugin as IAlarmPluginSpecificOptions).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions, cancellationToken);
        }
        else if (alarmPluginType.BaseType == alarmPluginDistributionType) // Alarm Plugin Distribution (Webhook)
        {
            // Only this branch yields a distribution with history. The other branches leave
            // alarmDistribution null, so SaveHistory writes nothing for them.
            alarmDistribution = (alarmPlugin as IAlarmPluginDistribution).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else
            throw new ArgumentException("Unable to distribute the alarm. Alarm plugin of type: '" + alarmPluginType.BaseType.FullName + "' is not known");

        // Mark the alarm as sent for the monitor views (Filter the views not to send for during the alarm plugin execution above)
        foreach (var monitorView in alarmObject.MonitorViews)
        {
            // Failures are collected per view so that the sent mark is still attempted after a
            // history failure. The AggregateException then stops the loop, so later views are not
            // marked.
            List<Exception> exceptions = [];

            try
            {
                SaveHistory(alarmDistribution, monitorView, alarm, correlationId);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            var statusCode = MonitorStatusCode.Ok;
            try
            {
                // If the status code cannot be read or cast, the view is marked with Ok.
                statusCode = (MonitorStatusCode)monitorView.StatusCode.StatusCode;
            }
            catch { }

            try
            {
                // Every view in the alarm object is marked with the current UTC time, whatever the
                // plugin did for it.
                _alarmManager.SetSentForAlarmInMonitorView(alarm.AlarmId.Value, monitorView.MonitorViewId, statusCode, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        return alarmDistribution;
    }

    /// <summary>
    /// Uses the same dispatch as SendAlarm_Internal plus a fourth base type, but saves no history,
    /// marks no views and never queues. Errors propagate to the caller.
    /// </summary>
    public AlarmDistribution TestAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet, CancellationToken cancellationToken = default)
    {
        var alarmPluginType = alarmPlugin.GetType();
        var alarmPluginBaseType = typeof(AlarmPlugin);
        var alarmPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptions);
        var alarmPluginDistributionType = typeof(AlarmPluginDistribution);
        var alarmPluginSpecificOptionsDistributionType = typeof(AlarmPluginSpecificOptionsDistribution);

        AlarmDistribution alarmDistribution = null;

        // Uses the selected plugin to distribute alarms for all monitor views
        if (alarmPluginType.BaseType == alarmPluginBaseType) // Alarm Plugin (Email)
        {
            (alarmPlugin as IAlarmPlugin).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else if (alarmPluginType.BaseType == alarmPluginSpecificOptionsType) // Alarm Plugin (EventLog and Email Options)
        {
            (alarmPlugin as IAlarmPluginSpecificOptions).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions, cancellationToken);
        }
        else if (alarmPluginType.BaseType == alarmPluginDistributionType) // Alarm Plugin Distribution (Webhook)
        {
            alarmDistribution = (alarmPlugin as IAlarmPluginDistribution).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, cancellationToken);
        }
        else if (alarmPluginType.BaseType == alarmPluginSpecificOptionsDistributionType) // Alarm Plugin (NOT YET EXISTING)
        {
            // Casts to the class rather than an interface; a null result from as would throw here.
            alarmDistribution = (alarmPlugin as AlarmPluginSpecificOptionsDistribution).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions, cancellationToken);
        }
        else
        {
            throw new ArgumentException("Alarm plugin of type " + alarmPluginType.BaseType.FullName + ", is not known and no alarm could be distributed for testing");
        }

        return alarmDistribution;
    }

    /// <summary>
    /// Returns null for a null stylesheet. XSLT templates fill XSLT, and every other template type
    /// is treated as Liquid.
    /// </summary>
    public LightStylesheet CreateLightStylesheet(Stylesheet stylesheet)
    {
        if (stylesheet is not null)
        {
            if (stylesheet.TemplateType == StylesheetTemplateType.XSLT)
                return new LightStylesheet
                {
                    Name = stylesheet.Name,
                    Description = stylesheet.Description,
                    XSLT = stylesheet.Template
                };
            else
                return new LightStylesheet
                {
                    Name = stylesheet.Name,
                    Description = stylesheet.Description,
                    Liquid = stylesheet.Template
                };

        }

        return null;
    }

    /// <summary>
    /// Does nothing for a null distribution. Otherwise only history entries whose MonitorViewIds
    /// include this view are stored and logged, so one entry that lists several views is written
    /// once per view.
    /// </summary>
    public void SaveHistory(AlarmDistribution alarmDistribution, LightMonitorView monitorView, Alarm alarm, Guid correlationId)
    {
        if (alarmDistribution is not null)
        {
            var notificationHistoryList = alarmDistribution.History
                .Where(h => h.MonitorViewIds.Any(monitorViewId => monitorViewId == monitorView.MonitorViewId));


            foreach (var historyItem in notificationHistoryList)
            {
                var logTextWithId = $"MonitorViewId: {monitorView.MonitorViewId} [AlarmHistory] {historyItem.LogDateTime} - {historyItem.LogText}";

                var newNotification = new Libraries.Model.Log.DistributedNotification()
                {
                    NotificationType = Libraries.Model.Log.NotificationType.AlarmHistory,
                    MonitorViewId = monitorView.MonitorViewId,
                    AlarmId = alarm.AlarmId,
                    LogDateTime = historyItem.LogDateTime,
                    LogText = historyItem.LogText,
                    StatusCode = historyItem.StatusCode
                };

                // The insert happens before logging, so a failed insert leaves the entry unlogged
                // and propagates to SendAlarm_Internal.
                _distributedNotificationManager.Insert(newNotification, correlationId);

                // Status codes other than Ok, Warning and Error are stored but not logged.
                if (historyItem.StatusCode == AlarmHistoryStatusCode.Ok)
                    _logger.LogInformation(logTextWithId);
                else if (historyItem.StatusCode == AlarmHistoryStatusCode.Warning)
                    _logger.LogWarning(logTextWithId);
                else if (historyItem.StatusCode == AlarmHistoryStatusCode.Error)
                    _logger.LogError(logTextWithId);
            }
        }
    }

    /// <summary>
    /// Mutates the alarm in place, and only when a default alarm exists for its plugin GUID. Each
    /// group of options is copied from the default unless the alarm's matching override flag is
    /// set.
    /// </summary>
    internal void SettingsInheritance(Alarm alarm, Dictionary<Guid, Alarm> defaultAlarms)
    {
        if (defaultAlarms.ContainsKey(alarm.Assembly.PluginGUID))
        {
            var sourceAlarm = defaultAlarms[alarm.Assembly.PluginGUID];

            var createNewStylesheet = false;

            // Alarm Monitoring State options
            if (!alarm.OverrideMonitoringStateOptions)
                alarm.AlarmTriggerType = sourceAlarm.AlarmTriggerType;

            // Recurrence options
            if (!alarm.OverrideRecurrenceOptions)
            {
                alarm.AllowRecurrence = sourceAlarm.AllowRecurrence;
                alarm.Recurrence = sourceAlarm.Recurrence;
            }

            // Overrides the alarm settings if one of the keys has a source value
            if (alarm.Assembly.PluginGUID == PluginGuids.Email) // Email Alarm Plugin
            {
                // Each plugin merges its own settings and reports through createNewStylesheet
                // whether the alarm keeps its own stylesheet. For an unknown GUID the settings
                // stay untouched and the flag stays false.
                alarm.Settings = EmailAlarm.SettingsInheritance(alarm.Settings, sourceAlarm.Settings, out createNewStylesheet);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.EmailOptions) // Email Options Alarm Plugin
            {
                alarm.Settings = EmailOptionsAlarm.SettingsInheritance(alarm.Settings, sourceAlarm.Settings, out createNewStylesheet);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.EventLog) // Event Log Alarm Plugin
            {
                alarm.Settings = EventLogAlarm.SettingsInheritance(alarm.Settings, sourceAlarm.Settings, out createNewStylesheet);
            }
            else if (alarm.Assembly.PluginGUID == PluginGuids.Webhook) // HTTP Alarm Plugin
            {
                alarm.Settings = HttpAlarm.SettingsInheritance(alarm.Settings, sourceAlarm.Settings, out createNewStylesheet);
            }

            // Stylesheet
            if (!sourceAlarm.UsingStylesheet)
            {
                alarm.Stylesheet = null;
            }
            else
            {
                // The default's stylesheet is used unless the plugin set createNewStylesheet and
                // the alarm already has a stylesheet. For example, flag true with a stylesheet
                // present keeps the alarm's own, while flag false always replaces it.
                var createNewStylesheetConditions = !createNewStylesheet || alarm.Stylesheet is null;
                if (createNewStylesheetConditions)
                {
                    alarm.Stylesheet = sourceAlarm.Stylesheet;
                }
            }
        }
    }

    internal void SettingsInheritance(List<AlarmGroup> alarmGroups, Dictionary<Guid, Alarm> defaultAlarms)
    {
        // Default alarms are left out and duplicate ids are collapsed, so each alarm is processed
        // once. DistinctBy keeps the first instance, which lets ToDictionary succeed.
        var allAlarms = alarmGroups
            .Select(ag => ag.Alarm)
            .Where(a => !a.IsDefault)
            .DistinctBy(a => a.AlarmId.Value)
            .ToDictionary(a => a.AlarmId.Value);

        var options = new ParallelOptions
        {
            MaxDegreeOfParallelism = 10
        };

        // Each worker mutates a different alarm, and defaultAlarms is only read, so the parallel
        // calls touch no shared state.
        Parallel.ForEach(allAlarms, options, (kv) =>
        {
            SettingsInheritance(kv.Value, defaultAlarms);
        });

        foreach (var alarmGroup in alarmGroups)
        {
            var alarm = alarmGroup.Alarm;

            var alarmId = alarm.AlarmId.Value;
            // Groups that hold a default alarm are skipped. Every other group is pointed at the
            // single processed instance, so groups that shared an id end up sharing one object.
            if (allAlarms.ContainsKey(alarmId))
            {
                alarmGroup.Alarm = allAlarms[alarmId];
            }
        }
    }
}
