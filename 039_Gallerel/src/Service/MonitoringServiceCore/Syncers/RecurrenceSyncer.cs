/*
 * Re-sends alarms for monitor views whose status has stayed the same since the last send. Sync
 * loads candidate views, the current status of every active view and the set of views that have
 * links, in one batch each. Linked views, views without alarms and views without
 * recurrence-enabled alarms are skipped. For the rest, each alarm gets its recurrence data, and
 * ShouldSendRecurrence with ResendAt decides whether it is due. Each due alarm is reloaded in full
 * and passed to ExecuteAlarm, which builds the alarm object, sends it through the plugin with the
 * matching PluginGUID, and logs and audits any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.WebAPICore.Services;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Service.MonitoringServiceCore.Syncers
{
    /// <summary>
    /// Class RecurrenceSyncer.
    /// </summary>
    public class RecurrenceSyncer
    {
        /// <summary>
        /// Supplies the per-view recurrence data, the full alarm reload and the list of all alarms
        /// used as defaults.
        /// </summary>
        private readonly AlarmManager _alarmManager;
        private readonly DistributedNotificationManager _distributedNotificationManager;
        protected readonly AuditManager _auditManager;
        /// <summary>
        /// Matched against each alarm's PluginGUID in ExecuteAlarm; exactly one match is expected.
        /// </summary>
        private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
        private readonly ConnectionStringsSettingsModel _settings;
        private readonly SystemParameterManager _systemParameterManager;
        /// <summary>
        /// Source of the candidate views and of the batch of active statuses read at the start of
        /// each sweep.
        /// </summary>
        private readonly MonitorViewManager _monitorViewManager;
        private readonly ResourceManager _resourceManager;
        /// <summary>
        /// Used only to find which candidate views have links, so they can be left out.
        /// </summary>
        private readonly UserNotificationManager _userNotificationManager;
        private readonly DistributeAlarmHelper _distributeAlarmHelper;
        private readonly StylesheetManager _stylesheetManager;
        private readonly ProductKeyService _productKeyService;
        private readonly ArticleManager _articleManager;
        private readonly TagManager _tagManager;
        private readonly CustomMetaDataManager _customMetaDataManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecurrenceSyncer" /> class.
        /// </summary>
        /// <param name="settings">The application settings.</param>
        /// <param name="alarmPlugins">The alarm plugins.</param>
        /// <param name="systemParameterManager">The system parameter manager.</param>
        /// <param name="alarmManager">The alarm manager.</param>
        /// <param name="distributedNotificationManager">The distributed notification manager.</param>
        /// <param name="auditManager">The audit manager.</param>
        /// <param name="monitorViewManager">The monitor view manager.</param>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="stylesheetManager">The stylesheet manager.</param>
        /// <param name="userNotificationManager">The user notification manager.</param>
        /// <param name="distributeAlarmHelper">The distribute alarm helper.</param>
        /// <param name="productKeyService">The product key service and management.</param>
        public RecurrenceSyncer(IOptionsSnapshot<ConnectionStringsSettingsModel> settings, 
            IEnumerable<IAlarmPluginBase> alarmPlugins, 
            SystemParameterManager systemParameterManager, 
            AlarmManager alarmManager, 
            DistributedNotificationManager distributedNotificationManager, 
            AuditManager auditManager, 
            MonitorViewManager monitorViewManager, 
            ResourceManager resourceManager, 
            StylesheetManager stylesheetManager, 
            UserNotificationManager userNotificationManager, 
            DistributeAlarmHelper distributeAlarmHelper,
            ProductKeyService productKeyService,
            ArticleManager articleManager,
            TagManager tagManager,
            CustomMetaDataManager customMetaDataManager)
        {
            // Only stores the dependencies. The connection settings are read from the snapshot
            // once here, so this instance keeps that value for its whole life.
            this._tagManager = tagManager;
            this._settings = settings.Value;
            this._alarmPlugins = alarmPlugins;
            this._systemParameterManager = systemParameterManager;
            this._alarmManager = alarmManager;
            this._distributedNotificationManager = distributedNotificationManager;
            this._auditManager = auditManager;
            this._monitorViewManager = monitorViewManager;
            this._resourceManager = resourceManager;
            this._stylesheetManager = stylesheetManager;
            this._userNotificationManager = userNotificationManager;
            this._distributeAlarmHelper = distributeAlarmHelper;
            this._productKeyService = productKeyService;
            this._articleManager = articleManager;
            _customMetaDataManager = customMetaDataManager;
        }

        /// <summary>
        /// Re-sends the alarms of the monitor views whose recurrence interval has elapsed.
        /// </summary>
        public bool Sync(CancellationToken cancellationToken = default)
        {
           try
           {
               // Candidate views come back with their Alarms already attached; an empty result
               // ends the sweep without any further queries.
               var monitorViews = this._monitorViewManager.GetMonitorViewsByRecurrence();
               if (monitorViews.Count > 0)
               {
                    // ===== Pre-fetch all active monitor statuses in one batch =====
                    var activeStatuses = this._monitorViewManager.GetAllActiveStatus();
                    // Keyed by MessageViewId, with a null StatusCode mapped to ConfigurationError.
                    // A duplicate MessageViewId would make ToDictionary throw; the general catch
                    // below would then log it and end this sweep.
                    var statusCodeLookup = activeStatuses.ToDictionary(
                        mv => mv.MessageViewId,
                        mv => mv.StatusCode ?? MonitorStatusCode.NOTHING_TO_MONITOR);

                    // Filled on the first due alarm only, so a sweep with nothing due never loads
                    // all alarms. A duplicate PluginGUID among all alarms would throw there and
                    // end the sweep.
                    Dictionary<Guid, Alarm> defaultAlarms = null;

                    // ===== Pre-fetch which monitor views have active links =====
                    var monitorViewIds = monitorViews.Select(mv => mv.MonitorViewId.Value).ToList();
                    // Distinct runs before ToDictionary, so a view linked from several
                    // notifications cannot cause a duplicate-key error. Only presence in this
                    // dictionary matters; the true value is never read.
                    var linkedMonitorViewIds = this._userNotificationManager.GetByMonitorViewIds(monitorViewIds)
                        .SelectMany(a => a.MonitorViews)
                        .Where(mv => mv.MonitorViewId.HasValue)
                        .Select(mv => mv.MonitorViewId.Value)
                        .Distinct()
                        .ToDictionary(mvId => mvId, _ => true);

                   // ===== Iterate over all Monitor Views that potentially contain alarms which should be sent during this sync sweep =====
                   foreach (var monitorView in monitorViews)
                   {
                       // Checked once per view, so cancellation takes effect between views. Sends
                       // already made for earlier views are not undone.
                       cancellationToken.ThrowIfCancellationRequested();

                       // ===== Monitor Views with active links are left out of this sweep =====
                       if (linkedMonitorViewIds.ContainsKey(monitorView.MonitorViewId.Value))
                           continue;

                       // ===== Monitor ViewCore has no Alarms, go to next monitor view instead of hitting the database =====
                       if (monitorView.Alarms.Count == 0)
                           continue;

                       // ===== Check that Alarms are set to Recurrence in this Monitor View =====
                        var alarmsRecur = monitorView.Alarms.Any(a => a.AllowRecurrence);
                        // Cheap in-memory checks come first, so the per-alarm recurrence queries
                        // below run only for views that can produce a send.
                        if (!alarmsRecur)
                            continue;

                       // ===== The current status from the batch lookup (MessageViews with Status=1 are always Active) =====
                        if (!statusCodeLookup.TryGetValue(monitorView.MonitorViewId.Value, out var monitorStatusNow))
                            monitorStatusNow = MonitorStatusCode.NOTHING_TO_MONITOR;

                       // ===== Hydrate each alarm once with its recurrence information =====
                       // Must hydrate BEFORE ShouldSendRecurrence because it depends on alarm.Recurrence being populated.
                       monitorView.Alarms.ForEach(a => { a.Recurrence = _alarmManager.GetRecurrenceForAlarmInMonitorView(a.AlarmId.Value, monitorView.MonitorViewId.Value); });

                       // A single instant is used both in the any-due test and in the per-alarm
                       // test below. This way an alarm judged due here cannot drop out, and
                       // another cannot be added, between the two checks.
                       var now = DateTime.UtcNow;
                       // A view with no status in the lookup falls back to ConfigurationError.
                       // RecurrenceInterval has no branch for that code, so such a view never has
                       // a due alarm.
                       var anyAlarmDue = monitorView.Alarms.Any(a => ShouldSendRecurrence(a, monitorStatusNow, now));
                       
                       // The view's StatusCode and Resources are only overwritten when something
                       // will be sent.
                       if (!anyAlarmDue)
                           continue;

                       // ===== At least one alarm is due — mark monitor view as currently failed and load the matching failed resources =====
                       monitorView.StatusCode = monitorStatusNow;
                       // Keeps only the resources whose ExpectedStatusCode equals the current
                       // status. For example, when the view is in Error, only resources expected
                       // in Error are reported.
                       monitorView.Resources = (this._resourceManager.GetAllByMessageViewId(monitorView.MonitorViewId.Value)).Where(r => r.ExpectedStatusCode == monitorStatusNow).ToList();

                       // ===== Go through the alarms found for this MessageView =====
                       foreach (var alarm in monitorView.Alarms)
                       {
                           // ===== ONLY handle failed Monitor Views with recurrence enabled =====
                            if (!ShouldSendRecurrence(alarm, monitorStatusNow, now))
                                continue;

                           // The recursive reload supplies the data the plugin send needs. The
                           // hydrated Recurrence is copied over so the send uses the same
                           // recurrence data that made the alarm due.
                           var alarmInDb = this._alarmManager.GetById(alarm.AlarmId.Value, false);
                           alarmInDb.Recurrence = alarm.Recurrence;

                           // Lazy-load default alarms once per sweep (not per alarm)
                           defaultAlarms ??= this._alarmManager.GetAll().ToDictionary(a => a.Assembly.PluginGUID, a => a);

                           // ===== Start the boring job with distribute the error ;-) Seriously good alarm plugins are needed :-) =====
                             ExecuteAlarm(monitorView, alarmInDb, defaultAlarms, cancellationToken);
                       }
                   }
               }
           }
           catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
           {
               // A cancellation exception with the token not cancelled does not match this filter.
               // It falls to the general catch and is logged as an error.
               throw; // Intentional cancellation (shutdown or timeout) — let the timer handle logging
           }
           catch (Exception ex)
           {
               // Any other failure ends the whole sweep, so the remaining views wait for the next
               // call.
               var loggerSync = GallerelLoggerFactory.CreateLogger(typeof(RecurrenceSyncer));
               loggerSync.LogError(ex, "There is a problem with the Sync() operation.");
           }

           // Returned on every path that does not throw, including after a logged error, so
           // callers cannot tell a failed sweep from a successful one.
           return true;
        }

        /// <summary>
        /// In-memory helper function that returns the applicable <see cref="TimeInterval"/> for the given
        /// <paramref name="alarm"/> and <paramref name="statusCodeNow"/>, or <see langword="null"/> if the
        /// combination is not recurrence-eligible (recurrence disabled, paused, never sent, or status code
        /// mismatch). Extracted as a pure function so the eligibility rules can be covered without DB access.
        /// </summary>
        private static TimeInterval RecurrenceInterval(Alarm alarm, MonitorStatusCode statusCodeNow)
        {
            // Eligible only when the status now equals the status of the last send. For example,
            // last sent in Error and now in Error gives ErrorTimeInterval; last sent in Error and
            // now in Warning gives null.
            if (!alarm.AllowRecurrence || alarm.Recurrence == null || alarm.Recurrence.TemporarilyDisableRecurrence || alarm.Recurrence.LastSentStatusCode != statusCodeNow)
                return null;

            // Codes with no branch, such as ConfigurationError, fall to null and are never due. A
            // branch that maps to a null interval also yields null.
            return alarm.Recurrence.LastSentStatusCode switch
            {
                MonitorStatusCode.OK => alarm.Recurrence.OkTimeInterval,
                MonitorStatusCode.WARNING => alarm.Recurrence.WarningTimeInterval,
                MonitorStatusCode.ERROR => alarm.Recurrence.ErrorTimeInterval,
                MonitorStatusCode.CONNECTION_ERROR => alarm.Recurrence.ConnectionErrorTimeInterval,
                MonitorStatusCode.UNAVAILABLE => alarm.Recurrence.UnavailableTimeInterval,
                _ => null
            };
        }

        /// <summary>
        /// In-memory helper function that determines whether an alarm should be re-sent based on the current
        /// recurrence and time interval settings. Returns <see langword="true"/> only if the alarm is eligible
        /// for recurrence AND the configured interval has already elapsed since the last send.
        /// </summary>
        public static bool ShouldSendRecurrence(Alarm alarm, MonitorStatusCode statusCodeNow, DateTime now)
        {
            var interval = RecurrenceInterval(alarm, statusCodeNow);   
            // Due when the resend time has been reached, inclusive. For example, last sent at
            // 10:00 with an interval of 15 Minutes gives 10:15, so at 10:15 the alarm is due and
            // at 10:14 it is not.
            return interval is not null && ResendAt(interval, alarm.Recurrence.LastSent) <= now;
        }

        /// <summary>
        /// Executes an alarm plugin, e.g. "write info to log", "send email", etc, based on if alarm recurrence profile is set correctly.
        /// </summary>
        private void ExecuteAlarm(MonitorView monitorView, Alarm alarm, Dictionary<Guid, Alarm> defaultAlarms, CancellationToken cancellationToken)
        {
            // These lookups run again for every alarm sent. They sit before the try below, so any
            // exception here goes to Sync's catch and ends the sweep instead of being audited for
            // this alarm.
            var version = ProductVersionHelper.Current;
            var environment = _systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value;
            var customerName = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
            var productStatus = GetProductStatus();

            // First throws when no plugin has the alarm's PluginGUID. Because this is outside the
            // try, the failure stops the whole sweep.
            var alarmPlugin = _alarmPlugins.First(ap => ap.PluginGUID == alarm.Assembly.PluginGUID);

            // This will be used to number the subject for every email send from our monitoring service instance.
            var AlarmGUID = (Guid)SequentialGuid.NewSequentialGuid();

            // A logger is created on every call rather than kept in a field.
            var loggerAlarm = GallerelLoggerFactory.CreateLogger(typeof(RecurrenceSyncer));

            try
            {
                loggerAlarm.LogDebug("Executing alarm for Alarm Plugin with Id={AlarmId}.", alarm.AlarmId);
                loggerAlarm.LogDebug($"Number of resources '{monitorView.Resources.Count}', Environment '{environment}', Customer '{customerName}', Version '{version}'.");

                //Get alarm object from Model Connector class
                var monitorViews = new List<MonitorView> { monitorView };
                // Tags are attached to the view and its resources before the alarm object is built
                // from them.
                _tagManager.IncludeTagsForItems(monitorViews);
                _tagManager.IncludeTagsForItems(monitorView.Resources.ToList());
                var alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, monitorView.Resources.ToList(), environment, customerName, version);

                // A null object is not sent. It is turned into an exception in the else branch so
                // it is logged and audited like any other send failure.
                if (alarmObject != null)
                {
                    // Marks this as a recurrence send, as opposed to a send caused by a status
                    // change.
                    alarmObject.IsRecurring = true;
                    alarmObject.ProductStatus = productStatus;
                    // Errors from resolving the item links come back through the callback and are
                    // logged as warnings, so the send goes ahead.
                    AlarmItemLinkResolver.Resolve(
                        alarmObject,
                        items => _customMetaDataManager.SelectItemsByIds(items),
                        ex => loggerAlarm.LogWarning(ex, "Could not resolve the Item Link values of alarm {AlarmId}; they are sent without names.", alarm.AlarmId));

                    // Applies the default alarms, keyed by plugin GUID, to this alarm before it is
                    // sent.
                    DistributeAlarmHelper.SettingsInheritance(alarm, defaultAlarms);

                    // Duplicate resources are collapsed by ResourceId; a resource with a null
                    // ResourceId would throw here and go to the catch below.
                    var resources = monitorView.Resources.DistinctBy(r => r.ResourceId.Value).ToList();

                    // The related-article lookup is skipped when there are no resources.
                    if (resources.Count > 0)
                    {
                        _articleManager.GetAllRelatedByResources(resources);
                    }

                    // The cancellation token is passed to the send, so a cancellation during
                    // distribution reaches the rethrow below.
                    var alarmDistribution = _distributeAlarmHelper.SendAlarm(
                        alarmPlugin,
                        alarm,
                        alarmObject,
                        _distributeAlarmHelper.CreateLightStylesheet(alarm.Stylesheet),
                        AlarmGUID,
                        false,
                       cancellationToken: cancellationToken);

                    // A failure reported inside the result is rethrown so the catch below logs and
                    // audits it. A null result is treated as success.
                    if (alarmDistribution?.Exception != null)
                        throw alarmDistribution.Exception;
                }
                else
                {
                    throw new InvalidDataException($"AlarmObject is null...");
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only cancellation of this sweep's token is rethrown; every other exception is
                // absorbed here, so one failing alarm does not stop the other alarms.
                throw; // Intentional cancellation — let the timer handle logging
            }
            catch (Exception ex)
            {
                // The message carries the AlarmId so the log entry can be matched to the audit
                // entry written below.
                var alarmFailureMessage = $"Alarm plugin failed to Execute the alarm. AlarmId={alarm.AlarmId}";

                loggerAlarm.LogError(ex, alarmFailureMessage);
                // Failures are written both to the log and to the audit trail at ServerSideFailure
                // level.
                _auditManager.Save(ServiceFailureAuditText.For("Running the Alarm Plugin", ServiceFailureAuditText.Alarm(alarm.AlarmId.GetValueOrDefault()), ex, "Monitoring Service"), LogAuditLevel.Critical);
            }
        }

        /// <summary>
        /// Helper function that calculate the next resend event.
        /// </summary>
        /// <param name="timeInterval"></param>
        /// <param name="lastSentDateTime"></param>
        /// <returns></returns>
        public static DateTime ResendAt(TimeInterval timeInterval, DateTime lastSentDateTime)
        {
            // Weeks are counted as 7 days. Months and years use calendar arithmetic, so adding one
            // month to Jan 31 gives the last day of February. An unknown unit, or a Quantity of
            // zero, returns the last-sent time, so the alarm is due at once. A result past
            // DateTime.MaxValue throws and is caught by Sync.
            return timeInterval.Unit switch
            {
                TimeUnit.Seconds => lastSentDateTime.AddSeconds(timeInterval.Quantity),
                TimeUnit.Minutes => lastSentDateTime.AddMinutes(timeInterval.Quantity),
                TimeUnit.Hours => lastSentDateTime.AddHours(timeInterval.Quantity),
                TimeUnit.Days => lastSentDateTime.AddDays(timeInterval.Quantity),
                TimeUnit.Weeks => lastSentDateTime.AddDays(timeInterval.Quantity * 7),
                TimeUnit.Months => lastSentDateTime.AddMonths(timeInterval.Quantity),
                TimeUnit.Years => lastSentDateTime.AddYears(timeInterval.Quantity),
                _ => lastSentDateTime
            };
        }

        /// <summary>
        /// Gets the product status based on the current product license.
        /// </summary>
        /// <returns>A ProductStatus object containing license status information.</returns>
        private ProductStatus GetProductStatus()
        {
            // The product key is read again for every alarm executed; only Type and ExpiryDate are
            // used.
            var productKey = _productKeyService.GetProductKey();

            // IsTrial is true only for the Evaluation key type.
            return new ProductStatus
            {
                IsTrial = productKey.Type == Gallerel.Libraries.ProductKeysCore.ProductKeyType.Trial,
                ExpirationDate = productKey.ExpiryDate
            };
        }
    }
}
