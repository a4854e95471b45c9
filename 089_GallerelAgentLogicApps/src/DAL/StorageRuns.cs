/*
 * Caches the latest snapshot of Logic Apps and their runs, grouped by subscription and resource
 * group, in runs.json in the storage folder. The constructor loads the snapshot once. SaveRuns
 * replaces the snapshot in memory and the file together, and the getters read only from memory.
 * GetRunsLogicApp walks from subscription to resource group to Logic App by name and rebuilds a
 * LogicApp model from the stored pieces.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Newtonsoft.Json;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Storage.Runs;

namespace Gallerel.Agent.LogicApps.DAL
{
    public class StorageRuns : StorageBase
    {
        private const string RunsFileName = "runs.json";

        private RunsStorage _runsStorage;

        public StorageRuns()
        {
            try
            {
                using (var reader = new StreamReader(GetFilePath(RunsFileName)))
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    var serializer = new JsonSerializer();
                    _runsStorage = serializer.Deserialize<RunsStorage>(jsonReader);
                }
            }
            catch
            {
                // A missing or unreadable runs file starts with empty storage
            }

            // A failed read, or a file holding JSON null, leaves _runsStorage null, and a new
            // empty RunsStorage is used instead.
            if (_runsStorage == null)
            {
                _runsStorage = new RunsStorage();
            }
        }

        internal void SaveRuns(List<LogicApp> logicApps, List<SubscriptionFetchError> fetchErrors)
        {
            // The previous snapshot is thrown away, not merged, and the RunsStorage constructor
            // turns the given lists into the stored form before the file is overwritten.
            _runsStorage = new RunsStorage(logicApps, fetchErrors);
            using (var writer = File.CreateText(GetFilePath(RunsFileName)))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, _runsStorage);
            }
        }

        internal IEnumerable<SubscriptionStorage> GetRunsSubscriptions()
        {
            return _runsStorage.Subscriptions;
        }

        internal LogicApp GetRunsLogicApp(string subscriptionName, string resourceGroupName, string logicAppName)
        {
            // Names are compared with ==, which is exact and case-sensitive, and the first match
            // at each level is taken. If any level has no match, the method returns null.
            var subscription = _runsStorage.Subscriptions.FirstOrDefault(s => s.Name == subscriptionName);
            if (subscription != null)
            {
                var resourceGroup = subscription.ResourceGroups.FirstOrDefault(rg => rg.Name == resourceGroupName);
                if (resourceGroup != null)
                {
                    var logicApp = resourceGroup.LogicApps.FirstOrDefault(la => la.Name == logicAppName);
                    if (logicApp != null)
                    {
                        return ConvertToLogicApp(subscription, resourceGroup, logicApp);
                    }
                }
            }

            return null;
        }

        private static LogicApp ConvertToLogicApp(SubscriptionStorage subscription, ResourceGroupStorage resourceGroup, LogicAppStorage logicApp)
        {
            var runs = new List<LogicAppRun>();
            // A null Runs list becomes an empty list, so the rebuilt model's runs is never null.
            if (logicApp.Runs != null)
            {
                runs = logicApp.Runs.Select(r => new LogicAppRun
                {
                    endTime = r.EndTime,
                    id = r.Id,
                    correlationId = r.CorrelationId,
                    startTime = r.StartTime,
                    status = r.Status,
                    name = r.Name
                }).ToList();
            }

            return new LogicApp
            {
                tenantId = subscription.TenantId,
                subscriptionName = subscription.Name,
                subscriptionId = subscription.SubscriptionId,
                resourceGroup = resourceGroup.Name,
                id = logicApp.Id,
                name = logicApp.Name,
                state = logicApp.State,
                type = logicApp.Type,
                accessEndpoint = "",
                runs = runs
            };
        }
    }
}
