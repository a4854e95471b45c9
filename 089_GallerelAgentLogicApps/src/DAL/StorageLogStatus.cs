/*
 * Keeps the start time of the last logged run for each tenant, subscription, resource group and
 * Logic App, stored in status.json in the storage folder. The constructor loads the whole list
 * once. SetLastLoggedEvent updates an entry or adds one, then rewrites the entire file.
 * GetLastLoggedEvent reads only the list in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using Gallerel.Agent.LogicApps.Models.Storage.LogStatus;

namespace Gallerel.Agent.LogicApps.DAL
{
    public class StorageLogStatus : StorageBase
    {
        private const string StatusFileName = "status.json";

        private List<LogicAppLastLoggedStorage> _logicAppLastLoggedStorage;

        public StorageLogStatus()
        {
            try
            {
                using (var reader = new StreamReader(GetFilePath(StatusFileName)))
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    var serializer = new JsonSerializer();
                    _logicAppLastLoggedStorage = serializer.Deserialize<List<LogicAppLastLoggedStorage>>(jsonReader);
                }
            }
            catch
            {
                // A missing or unreadable status file starts with an empty list
            }

            // An empty file or JSON null also deserializes to null, and this check covers that
            // case too.
            if (_logicAppLastLoggedStorage == null)
            {
                _logicAppLastLoggedStorage = new List<LogicAppLastLoggedStorage>();
            }
        }

        private void Save()
        {
            using (var writer = File.CreateText(GetFilePath(StatusFileName)))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, _logicAppLastLoggedStorage);
            }
        }

        internal DateTime GetLastLoggedEvent(string tenantId, string subscriptionId, string resourceGroup, string logicApp)
        {
            var stored = GetLogicApp(tenantId, subscriptionId, resourceGroup, logicApp);
            if (stored == null)
            {
                // With no stored entry, reading starts one month before the current UTC time, so
                // an unknown Logic App gets its last month of runs.
                return DateTime.UtcNow.AddMonths(-1);
            }

            return stored.LastLoggedEvent;
        }

        private LogicAppLastLoggedStorage GetLogicApp(string tenantId, string subscriptionId, string resourceGroup, string logicApp)
        {
            // All four keys go through Strings.Compare with true, and the first match wins, so any
            // later duplicate entry is never seen.
            return _logicAppLastLoggedStorage.FirstOrDefault(llla =>
                Strings.Compare(llla.SubscriptionId, subscriptionId, true) &&
                Strings.Compare(llla.TenantId, tenantId, true) &&
                Strings.Compare(llla.ResourceGroup, resourceGroup, true) &&
                Strings.Compare(llla.LogicApp, logicApp, true));
        }

        /// <summary>
        /// The argument order differs from GetLastLoggedEvent: here logicApp comes before
        /// resourceGroup.
        /// </summary>
        internal void SetLastLoggedEvent(string tenantId, string subscriptionId, string logicApp, string resourceGroup, DateTime runStartTime)
        {
            var stored = GetLogicApp(tenantId, subscriptionId, resourceGroup, logicApp);
            if (stored == null)
            {
                stored = new LogicAppLastLoggedStorage
                {
                    SubscriptionId = subscriptionId,
                    TenantId = tenantId,
                    ResourceGroup = resourceGroup,
                    LogicApp = logicApp
                };
                _logicAppLastLoggedStorage.Add(stored);
            }

            // Stored in UTC to match the UtcNow fallback. ToUniversalTime treats a value of
            // Unspecified kind as local time.
            stored.LastLoggedEvent = runStartTime.ToUniversalTime();
            // Every update writes the full list back to disk.
            Save();
        }
    }
}
