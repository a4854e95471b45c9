/*
 * Logs each finished logic app run of a subscription to the Log API and remembers how far it got.
 * SyncEvents loads the shared last-logged list from LastLoggedFile and walks every resource group
 * and logic app. For each logic app it asks for runs in ascending start order, turns each finished
 * run into a LogEvent through CreateLogEvent and posts it. After every accepted run it rewrites
 * the whole list to the file, so the stored start time only moves past runs the Log API has taken.
 * GetCultureDateTimeFormat is a separate formatting helper that does not use this state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.LogicApps.Models;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.LogicApps.Helpers
{
    /// <summary>
    /// Logs each finished run of a subscription's logic apps once to its Log API, as one log event.
    /// The start time of the last run logged per logic app is kept in LogicAppLastLogged.json beside
    /// the settings file, so a restart goes on where the agent stopped.
    /// </summary>
    public class LogHelper : Log4NetLogger
    {
        public LogHelper(ref IServiceSettings settings) : base(ref settings, "LogHelper")
        {
        }

        /// <summary>
        /// Worked out again on every access from the SettingsFile app setting. A relative setting
        /// is resolved against the current directory first, so "conf\settings.json" gives
        /// "&lt;current directory&gt;\conf\LogicAppLastLogged.json".
        /// </summary>
        public static string LastLoggedFile => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ConfigurationManager.AppSettings["SettingsFile"])), "LogicAppLastLogged.json");

        /// <summary>
        /// Runs are logged oldest first and only up to the first one still running, so a run that
        /// ends later is not passed over. A run the Log API refuses stops that logic app until the
        /// next sync.
        /// </summary>
        public void SyncEvents(SubscriptionSettings subscription)
        {
            var logApi = new LogApiConnectionManager(subscription.Log.LogAPI);
            // A missing file, or one whose content deserializes to null, starts from an empty
            // list. The list holds entries for all subscriptions and tenants, and the whole list
            // is written back, so entries of other subscriptions are kept.
            var lastLogged = File.Exists(LastLoggedFile) ? JsonConvert.DeserializeObject<List<LogicAppLastLogged>>(File.ReadAllText(LastLoggedFile)) ?? new List<LogicAppLastLogged>() : new List<LogicAppLastLogged>();

            foreach (var resourceGroup in subscription.ResourceGroups)
            {
                var manager = new LogicAppsManager(subscription.AzureConnectionManager, subscription.SubscriptionId, resourceGroup.Name, subscription.SubscriptionName);

                foreach (var logicApp in manager.GetLogicApps())
                {
                    // The entry key is subscription, tenant, resource group and logic app name. A
                    // logic app that is renamed or moved to another group gets a new entry and is
                    // read from the start again.
                    var last = lastLogged.FirstOrDefault(l => l.SubscriptionId == subscription.SubscriptionId && l.TenantId == subscription.TenantId && l.ResourceGroup == resourceGroup.Name && l.LogicApp == logicApp.name);
                    if (last == null)
                    {
                        // DateTime.MinValue marks a logic app that has never been logged.
                        last = new LogicAppLastLogged { SubscriptionId = subscription.SubscriptionId, TenantId = subscription.TenantId, ResourceGroup = resourceGroup.Name, LogicApp = logicApp.name, LastLoggedEvent = DateTime.MinValue };
                        lastLogged.Add(last);
                    }

                    // For a new entry no start filter is passed, so all runs are returned.
                    // Ascending order is needed because the loop below stops at the first
                    // unfinished or refused run.
                    var runs = manager.GetLogicAppRunsByName(logicApp.name, last.LastLoggedEvent == DateTime.MinValue ? (DateTime?)null : last.LastLoggedEvent, null, OrderByEnum.ASC);

                    // The predicate runs lazily against last.LastLoggedEvent, which the loop body
                    // updates. It is therefore always compared with the start time of the run
                    // logged last. A run whose start time equals the stored one is treated as
                    // already logged.
                    foreach (var run in runs.Where(r => r.startTime > last.LastLoggedEvent))
                    {
                        // Stopping here, instead of skipping the run, keeps the stored start time
                        // before it. The run is then picked up once it has ended, together with
                        // every later run.
                        if (!run.endTime.HasValue)
                            break;

                        var response = logApi.PostRequest("api/LogEvent", JsonConvert.SerializeObject(CreateLogEvent(subscription, logicApp, run)));
                        // Nothing is saved for a refused run, so the next sync tries it again.
                        if (response.Exception != null)
                        {
                            // The response body is shown in preference to the exception message
                            // when the API returned one.
                            LogWarning(string.Format("The Log API did not take run '{0}' of Logic App '{1}': {2} {3}", run.name, logicApp.name, (int)response.StatusCode, response.Body ?? response.Exception.Message));
                            break;
                        }

                        // The file is written after each run rather than once at the end. A stop
                        // part way through then repeats at most the run whose post was in flight.
                        last.LastLoggedEvent = run.startTime;
                        File.WriteAllText(LastLoggedFile, JsonConvert.SerializeObject(lastLogged, Formatting.Indented));
                    }
                }
            }
        }

        /// <summary>
        /// Succeeded runs get status 0, aborted runs -3 and any other status -1.
        /// </summary>
        public static LogEvent CreateLogEvent(SubscriptionSettings subscription, LogicApp logicApp, LogicAppRun run)
        {
            // The match is case-insensitive. Any status other than "Succeeded" counts as failed.
            // The method reads run.endTime.Value, so it needs a finished run, which SyncEvents
            // guarantees.
            var failed = !string.Equals(run.status, "Succeeded", StringComparison.OrdinalIgnoreCase);

            // If the end time's kind is Unspecified, ToUniversalTime treats it as local.
            // ProcessingTime is in milliseconds: a start of 10:00:00 and an end of 10:00:02.5 give
            // 2500. A failed run with an error message gets "Run Failed. Code: X. Message: Y";
            // without a message it gets "Run Failed".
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
            // If the culture name is empty, or CultureInfo throws CultureNotFoundException for an
            // unknown name, the machine's current culture stays in use.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                if (!string.IsNullOrWhiteSpace(cultureInfo))
                    culture = new CultureInfo(cultureInfo);
            }
            catch (CultureNotFoundException)
            {
            }

            return dateTime.ToString(culture.DateTimeFormat);
        }
    }
}
