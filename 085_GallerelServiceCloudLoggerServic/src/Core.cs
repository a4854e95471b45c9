/*
 * Builds the service's polling work items from the extended settings and starts them together, and
 * stops them on request. It also reads, migrates and writes the Settings.json file that holds
 * those settings. ServiceApi.UpdateServiceSettingsFromModel copies a SettingsModel into the shared
 * settings object, and the constructor and every work item read that object. Each ActiveMQ queue
 * kind and each configured IBM MQ connection gets its own work item with a 30 second interval, and
 * StartAll is called only after all of them are added.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Common.Time;
using Gallerel.Service.CloudLoggerService.WorkItems;
using Gallerel.Service.CloudLoggerService.Models.Settings;
using Gallerel.Service.CloudLoggerService.Models;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace Gallerel.Service.CloudLoggerService
{
    public class Core : Gallerel.Libraries.Service.Core.WorkItemControllerServiceCore
    {
        private Models.ExtendedServiceSettings _extendedServiceSettings;

        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            Log("Initialize");

            // Throws InvalidCastException if the settings are of another type; both work item
            // classes make the same cast.
            _extendedServiceSettings = (Models.ExtendedServiceSettings)settings;

            // Both ActiveMQ work items are created only when an ActiveMQ section exists. The last
            // constructor argument only separates their consumer thread names: 0 for single
            // events, 1 for batches.
            if (_extendedServiceSettings.ActiveMQ != null)
            {
                // Check ActiveMQ
                var activeMqPickupWorkItem = new CheckQueueWorkItem(TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings, typeof(CloudEvent), 0);
                workItemController.AddWorkItem(activeMqPickupWorkItem);


                // Check ActiveMQ Batch
                var activeMqBatchPickupWorkItem = new CheckQueueWorkItem(TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings, typeof(BatchCloudEvents), 1);
                workItemController.AddWorkItem(activeMqBatchPickupWorkItem);
            }

            // One IBM MQ work item per configured connection; a null or empty list adds none.
            if (_extendedServiceSettings.IBMMQs != null)
            {
                foreach (var config in _extendedServiceSettings.IBMMQs)
                {
                    // Check IBMMQ
                    var ibmMqPickupWorkItem = new CheckIBMMQueueWorkItem(TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings, config);
                    workItemController.AddWorkItem(ibmMqPickupWorkItem);
                }
            }

            // Called once every work item is registered, so StartAll sees the full set.
            workItemController.StartAll();
        }

        /// <summary>
        /// Migrates step by step, and each block tests the Version the block before it may have
        /// just written. A "1.0" model therefore passes through both blocks and ends as "1.2" with
        /// AdjustUnspecifiedLogDateTimeToUtc true. Other versions are left alone apart from the
        /// IBMMQs default. The same instance is changed and returned.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            if (settingsModel.Version == "1.0")
            {
                settingsModel.Version = "1.1";
                // Property ActiveMQ / ConnectionString is new, copy old data
                if (settingsModel.ActiveMQ != null)
                {
                    if (String.IsNullOrWhiteSpace(settingsModel.ActiveMQ.ConnectionString))
                    {
                        // Get data from old file settings.json
                        var rawModelString = ReadFromSettingsFile();
                        var rawModel = JObject.Parse(rawModelString);
                        var host = (string)rawModel["ActiveMQ"]["Host"];
                        var port = (string)rawModel["ActiveMQ"]["Port"];

                        // Set new data
                        settingsModel.ActiveMQ.ConnectionString = String.Format("tcp://{0}:{1}", host, port );
                    }

                    // Default connections
                    if (settingsModel.ActiveMQ.ActiveConsumers < 1)
                    {
                        // Raises a zero or negative consumer count to one; CheckQueueWorkItem
                        // applies the same lower bound and an upper bound of 10 at run time.
                        settingsModel.ActiveMQ.ActiveConsumers = 1;
                    }

                }
            }

            if (settingsModel.Version == "1.1")
            {
                settingsModel.Version = "1.2";
                settingsModel.AdjustUnspecifiedLogDateTimeToUtc = true;
            }

            // Ensures the returned model never carries a null IBMMQs list, whatever its Version.
            if (settingsModel.IBMMQs == null)
            {
                settingsModel.IBMMQs = new List<IBMMQ>();
            }

            return settingsModel;
        }
        public void Stop()
        {
            workItemController.StopAll();
        }

        /// <summary>
        /// Serializes with Json.NET and replaces the whole Settings.json with indented text.
        /// </summary>
        public static void WriteToSettingsFileJson<T>(T settingsModel)
        {
            WriteToSettingsFile(JObject.FromObject(settingsModel).ToString(Formatting.Indented));
        }

        /// <summary>
        /// Deserializes the current Settings.json contents into T with Json.NET.
        /// </summary>
        public static T ReadFromSettingsFileJson<T>()
        {
            return JsonConvert.DeserializeObject<T>(ReadFromSettingsFile());
        }

        /// <summary>
        /// Reads Settings.json from the directory of the entry assembly rather than the working
        /// directory, so the location does not depend on where the process is started.
        /// </summary>
        protected static string ReadFromSettingsFile()
        {
            string result;
            using (var sr = new StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Settings.json")))
            {
                result = sr.ReadToEnd();
                sr.Close();
            }

            return result;
        }

        protected static void WriteToSettingsFile(string settings)
        {
            // Uses the same path as ReadFromSettingsFile and replaces the file's contents.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Settings.json"), settings);
        }

    }
}
