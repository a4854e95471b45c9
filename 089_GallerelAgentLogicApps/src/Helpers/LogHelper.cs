/*
 * For each resource group of a subscription, lists the logic apps and reads each app's runs after
 * a per-app watermark. Each run is posted as a LogEvent built by CreateLogEvent, and the watermark
 * moves forward after every accepted post. Stop sets a volatile flag that the run loop checks
 * before each post, so it can be called from another thread. GetCultureDateTimeFormat is a
 * standalone formatting helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Agent.LogicApps.DAL;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;

namespace Gallerel.Agent.LogicApps.Helpers
{
    /// <summary>
    /// Logs each finished run of a subscription's logic apps once to its Log API, as one log event,
    /// keeping the start time of the last run logged per logic app in StorageLogStatus.
    /// </summary>
    public class LogHelper : Log4NetLogger
    {
        /// <summary>
        /// Volatile, so a Stop from another thread is seen by the loop without locking.
        /// </summary>
        private volatile bool _stopped;

        private readonly StorageLogStatus _logStatus = new StorageLogStatus();

        public LogHelper(ref IServiceSettings settings) : base(ref settings, "LogHelper")
        {
        }

        /// <summary>
        /// Ends a sync in progress after the run being posted.
        /// </summary>
        public void Stop()
        {
            // Nothing here clears the flag. After it is set, later SyncEvents calls still list
            // logic apps and runs but post none.
            _stopped = true;
        }

        /// <summary>
        /// Runs are logged oldest first, from the last one logged (or Log.LogStartDate when later),
        /// up to the first one still running. A run the Log API refuses stops that logic app until
        /// the next sync.
        /// </summary>
        public void SyncEvents(SubscriptionSettings subscription)
        {
            foreach (var resourceGroup in subscription.ResourceGroups)
            {
                var manager = new LogicAppsManager(subscription.AzureConnectionManager, subscription.SubscriptionId, resourceGroup.Name, subscription.SubscriptionName);

                foreach (var logicApp in manager.GetLogicApps())
                {
                    // The watermark is the start time of the last run posted. A later LogStartDate
                    // wins: a watermark of 10:00 and a start date of 12:00 give a from of 12:00.
                    var from = _logStatus.GetLastLoggedEvent(subscription.TenantId, subscription.SubscriptionId, resourceGroup.Name, logicApp.name);
                    if (subscription.Log.LogStartDate.HasValue && subscription.Log.LogStartDate.Value.ToUniversalTime() > from)
                        from = subscription.Log.LogStartDate.Value.ToUniversalTime();

                    // Runs come oldest first, and only those starting strictly after the watermark
                    // are kept. With a watermark of 10:00:00, runs at 10:00:00 and 10:05:00 yield
                    // only the 10:05:00 one, so the last posted run is not sent twice.
                    foreach (var run in manager.GetLogicAppRunsByName(logicApp.name, from, null, OrderByEnum.ASC).Where(r => r.startTime.ToUniversalTime() > from))
                    {
                        // A run with no end time is still running. Breaking here, rather than
                        // skipping it, keeps later runs from moving the watermark past it, so it
                        // is posted once it has ended.
                        if (_stopped || !run.endTime.HasValue)
                            break;

                        try
                        {
                            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                            {
                                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                                // Standard Uri resolution: a LogAPI ending in /log/ posts to
                                // /log/api/LogEvent, but one ending in /log without the slash
                                // posts to /api/LogEvent.
                                client.UploadString(new Uri(new Uri(subscription.Log.LogAPI), "api/LogEvent"), "POST", CreateLogEvent(subscription, logicApp, run).ToJson());
                            }
                        }
                        catch (WebException ex)
                        {
                            // Only WebException is caught; any other exception leaves SyncEvents.
                            // The break leaves the watermark on the last accepted run, so the
                            // refused run is tried first on the next sync.
                            LogWarning(string.Format("The Log API did not take run '{0}' of Logic App '{1}': {2}", run.name, logicApp.name, ex.Message));
                            break;
                        }

                        // The watermark is set after each accepted post. If the process stops
                        // between the post and this line, only that one run is posted again.
                        _logStatus.SetLastLoggedEvent(subscription.TenantId, subscription.SubscriptionId, logicApp.name, resourceGroup.Name, run.startTime);
                    }
                }
            }
        }

        /// <summary>
        /// Succeeded runs get status 0, aborted runs -3 and any other status -1.
        /// </summary>
        public static LogEvent CreateLogEvent(SubscriptionSettings subscription, LogicApp logicApp, LogicAppRun run)
        {
            var failed = !string.Equals(run.status, "Succeeded", StringComparison.OrdinalIgnoreCase);

            // Expects a run with an end time and throws when it has none. ProcessingTime is end
            // minus start in milliseconds, so a run lasting 2.5 seconds gives 2500. The endpoint
            // URI falls back to the resource id, and the interchange id falls back to the run
            // name.
            return new LogEvent
            {
                LogAgentValueId = subscription.Log.LogAgentId,
                EndPointName = logicApp.name,
                EndPointUri = logicApp.accessEndpoint ?? logicApp.id,
                EndPointDirection = LogEventEndPointDirection.Receive,
                EndPointTypeId = LogEventEndPointType.MicrosoftAzureLogicApps,
                OriginalMessageTypeName = "Logic App Run",
                EventDirection = LogEventEventDirection.Incoming,
                LogDateTime = new DateTimeOffset(DateTime.SpecifyKind(run.endTime.Value.ToUniversalTime(), DateTimeKind.Utc)),
                ProcessingTime = (int)(run.endTime.Value - run.startTime).TotalMilliseconds,
                ApplicationInterchangeId = string.IsNullOrWhiteSpace(run.correlationId) ? run.name : run.correlationId,
                ProcessName = logicApp.name,
                ProcessingMachineName = "Azure",
                ProcessingModuleName = logicApp.name,
                ProcessingModuleType = "Logic App",
                LogStatus = !failed ? 0 : string.Equals(run.status, "Aborted", StringComparison.OrdinalIgnoreCase) ? -3 : -1,
                LogText = !failed ? string.Empty : string.IsNullOrWhiteSpace(run.errorMessage) ? string.Format("Run {0}", run.status) : string.Format("Run {0}. Code: {1}. Message: {2}", run.status, run.errorCode, run.errorMessage),
                Context = new Dictionary<string, string>
                {
                    { "RunId", run.name },
                    { "Status", run.status },
                    { "StartTime", run.startTime.ToString(Constants.DATEFORMATWITHZONE, CultureInfo.InvariantCulture) },
                    { "EndTime", run.endTime.Value.ToString(Constants.DATEFORMATWITHZONE, CultureInfo.InvariantCulture) },
                    { "Subscription", subscription.SubscriptionName ?? subscription.SubscriptionId },
                    { "ResourceGroup", logicApp.resourceGroup }
                }
            };
        }

        /// <summary>
        /// The date and time in the culture the settings name (the machine's when it names none or
        /// an unknown one), general pattern.
        /// </summary>
        public static string GetCultureDateTimeFormat(string cultureInfo, DateTime dateTime)
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                if (!string.IsNullOrWhiteSpace(cultureInfo))
                    culture = new CultureInfo(cultureInfo);
            }
            catch (CultureNotFoundException)
            {
            }

            // Formatting with a DateTimeFormatInfo uses that culture's general pattern: short date
            // plus long time.
            return dateTime.ToString(culture.DateTimeFormat);
        }
    }
}
