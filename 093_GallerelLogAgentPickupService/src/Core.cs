/*
 * Core registers a pickup work item for each enabled source in the extended settings, starts them
 * all, and at shutdown cleans them up and stops them. Ten kinds of source are read from the
 * settings in a fixed order: folders, Service Bus queues, ActiveMQ, MSMQ, PostgreSQL, SQL Server,
 * Event Hubs, AMQP, Anypoint MQ and blob containers. Each work item gets the shared settings by
 * reference and an index counting only items of its own kind. The static RefreshToLatestVersion
 * upgrades a deserialized SettingsModel one version step at a time. Where the model lacks data, it
 * rereads the raw settings file named by the SettingsFile app setting.
 */
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Gallerel;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Core;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using Gallerel.LogAgent.PickupService.WorkItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gallerel.LogAgent.PickupService
{
    /// <summary>
    /// Service core that turns the configured sources into work items run by the inherited
    /// workItemController, and that migrates settings models to the current schema.
    /// </summary>
    public class Core : WorkItemControllerServiceCore
    {
        /// <summary>
        /// All work items are created and started here, so after construction every enabled source
        /// is already running; _settings must be an ExtendedServiceSettings or each cast below
        /// throws.
        /// </summary>
        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            Log("Creating new Core instance");

            // Create a new WorkItem for each Folder in Settings, add to the WorkItemController, i.e. a TaskManager
            int i = 0;
            // The count covers enabled entries only, matching exactly the entries the loop below
            // will register.
            LogDebug($"Folders count: {((ExtendedServiceSettings)_settings).Folders.Where(f => f.Enabled).Count()}");
            foreach (FolderConfiguration folderConfiguration in ((ExtendedServiceSettings)_settings).Folders.Where(f => f.Enabled))
            {
                // The 30-second value goes in as milliseconds, and i++ hands over the current
                // index before incrementing, so the first folder gets 0, the second 1, and so on.
                var folderWorkItem = new FilePickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, folderConfiguration,
                    ref _settings, i++);

                // The Where filter already keeps only Enabled entries, so the else branch is
                // reached only if Enabled reads false at this point.
                if (folderConfiguration.Enabled) // Extra safe assert, disabled folders should not have been added in the first place
                    workItemController.AddWorkItem(folderWorkItem);
                else
                {
                    // The console message is shown only in an interactive session; otherwise the
                    // skipped folder leaves no trace here.
                    if (((ExtendedServiceSettings)_settings).IsUserInteractive)
                    {
                        Console.WriteLine("");
                        ConsoleApp.WriteLine("\r\nThere is fatal problem with the file folder configuration. Please review the diagnostics file for details.", ConsoleColor.Red);
                    }

                    // The item was never added to the controller, so dropping the reference means
                    // it is never started.
                    folderWorkItem = null; // Disable WorkItem.
                }
            }

            // Service Bus Queue PickUp WorkItems.
            i = 0;

            // Each source kind resets i to 0 above, so indexes restart per kind: the first Service
            // Bus queue is 0 even when folders exist.
            LogDebug($"ServiceBusQueues count: {((ExtendedServiceSettings)_settings).ServiceBusQueues.Where(s => s.Enabled).Count()}");
            foreach (ServiceBusQueueConfiguration serviceBusQueueConfiguration in ((ExtendedServiceSettings)_settings).ServiceBusQueues.Where(s => s.Enabled))
            {
                var serviceBusQueueWorkItem = new ServiceBusQueuePickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, serviceBusQueueConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(serviceBusQueueWorkItem);
            }

            // ActiveMQ PickUp WorkItems.
            i = 0;
            // ActiveMQ entries follow the same pattern of filtering on Enabled, using a 30-second
            // value, indexing per kind and registering.
            LogDebug($"ActiveMQs count: {((ExtendedServiceSettings)_settings).ActiveMQs.Where(a => a.Enabled).Count()}");
            foreach (ActiveMqConfiguration activeMqConfiguration in ((ExtendedServiceSettings)_settings).ActiveMQs.Where(a => a.Enabled))
            {
                var activeMqConfigurationWorkItem = new ActiveMqPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, activeMqConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(activeMqConfigurationWorkItem);
            }

            // Microsoft Message Queue PickUp WorkItems.
            i = 0;
            // Unlike the folder loop, this loop and the ones after it add every created item
            // without re-checking Enabled.
            LogDebug($"MSMQs count: {((ExtendedServiceSettings)_settings).MSMQs.Where(m => m.Enabled).Count()}");
            foreach (MsmqConfiguration msmqConfiguration in ((ExtendedServiceSettings)_settings).MSMQs.Where(m => m.Enabled))
            {
                var clientWorkItem = new MsmqPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, msmqConfiguration, ref _settings, i++);
                workItemController.AddWorkItem(clientWorkItem);
            }

            // PostgreSQL Queue PickUp WorkItems.
            i = 0;

            // PostgreSQL sources are registered the same way, each with its own per-kind index.
            LogDebug($"PostgreSQLs count: {((ExtendedServiceSettings)_settings).PostgreSQLs.Where(p => p.Enabled).Count()}");
            foreach (PostgreSQLConfiguration postgreSQLConfiguration in ((ExtendedServiceSettings)_settings).PostgreSQLs.Where(p => p.Enabled))
            {
                var postgreSqlWorkItem = new PostgreSQLPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, postgreSQLConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(postgreSqlWorkItem);
            }

            // SQL Server Queue PickUp WorkItems.
            i = 0;

            LogDebug($"SQLServers count: {((ExtendedServiceSettings)_settings).SQLServers.Where(s => s.Enabled).Count()}");
            foreach (SQLConfiguration sqlConfiguration in ((ExtendedServiceSettings)_settings).SQLServers.Where(s => s.Enabled))
            {
                var sqlWorkItem = new SQLPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, sqlConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(sqlWorkItem);
            }

            // Azure EventHub PickUp WorkItems
            i = 0;

            // Event Hub work items receive the EnableAmqpLinkRedirect and WebProxy values that
            // RefreshToLatestVersion may have set during migration.
            LogDebug($"EventHubs count: {((ExtendedServiceSettings)_settings).EventHubs.Where(s => s.Enabled).Count()}");
            foreach (AzureEventHubConfiguration azureEventHubConfiguration in ((ExtendedServiceSettings)_settings).EventHubs.Where(s => s.Enabled))
            {
                var azureEventHubWorkItem = new AzureEventHubPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, azureEventHubConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(azureEventHubWorkItem);
            }

            // AMQP PickUp WorkItems.
            i = 0;
            LogDebug($"AMQPs count: {((ExtendedServiceSettings)_settings).AMQPs.Where(s => s.Enabled).Count()}");
            foreach (AMQPConfiguration amqpConfiguration in ((ExtendedServiceSettings)_settings).AMQPs.Where(s => s.Enabled))
            {
                var amqpWorkItem = new AMQPPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, amqpConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(amqpWorkItem);
            }

            // Anypoint MQ PickUp WorkItems.
            i = 0;
            LogDebug($"AnypointMQs count: {((ExtendedServiceSettings)_settings).AnypointMQs.Where(a => a.Enabled).Count()}");
            foreach (AnypointMQConfiguration anypointMqConfiguration in ((ExtendedServiceSettings)_settings).AnypointMQs.Where(a => a.Enabled))
            {
                var anypointMqWorkItem = new AnypointMQPickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, anypointMqConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(anypointMqWorkItem);
            }

            // Blob storage PickUp WorkItems.
            i = 0;
            // Blob containers reuse the folder variable names but create
            // AzureBlobStoragePickupWorkItem instances.
            LogDebug($"Blob Storage count: {((ExtendedServiceSettings)_settings).BlobContainers.Where(f => f.Enabled).Count()}");
            foreach (AzureBlobStorageConfiguration folderConfiguration in ((ExtendedServiceSettings)_settings).BlobContainers.Where(f => f.Enabled))
            {
                var folderWorkItem = new AzureBlobStoragePickupWorkItem(TimeHelper.SecondsToMilliseconds(30D), _currentUser, folderConfiguration,
                    ref _settings, i++);

                workItemController.AddWorkItem(folderWorkItem);
            }

            // Runs only after every kind has been registered; without this call the constructor
            // leaves all added work items idle.
            workItemController.StartAll(); // Important!
        }

        /// <summary>
        /// Writes through Log only when EnableDebugOutput is set, so the count and stop messages
        /// vanish in normal runs.
        /// </summary>
        private void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
                Log(msg);
        }

        /// <summary>
        /// Cleanup runs on every work item before StopAll, so resources are released while the
        /// controller still holds the items.
        /// </summary>
        public void Stop()
        {
            LogDebug($"Core: Stop() Called");

            // Internal call to WorkItems cleanup methods
            workItemController.GetWorkItems().ForEach(InternalOnStopRequested);

            // Stop all WorkItems.
            workItemController.StopAll();

            LogDebug($"Core: Stop() Ended");
        }

        /// <summary>
        /// Gets the correct settings model for current read in data.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        /// <returns>Settings refreshed to latest version.</returns>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // A side effect of reading settings: the global debug flag follows the model's Debug
            // value even before any migration runs.
            DebugFlag.DebugMode = settingsModel.Debug;

            // For future refactoring, arrays or collections that can be null here cause deserializations to fail.
            if (settingsModel.Folders == null)
                settingsModel.Folders = new List<FolderConfiguration>();

            // Each null list becomes empty, so the migration loops below and the constructor's
            // Where calls can iterate without null checks.
            if (settingsModel.ActiveMQs == null)
                settingsModel.ActiveMQs = new List<ActiveMqConfiguration>();

            if (settingsModel.AMQPs == null)
                settingsModel.AMQPs = new List<AMQPConfiguration>();

            if (settingsModel.MSMQs == null)
                settingsModel.MSMQs = new List<MsmqConfiguration>();

            if (settingsModel.ServiceBusQueues == null)
                settingsModel.ServiceBusQueues = new List<ServiceBusQueueConfiguration>();

            if (settingsModel.PostgreSQLs == null)
                settingsModel.PostgreSQLs = new List<PostgreSQLConfiguration>();

            if (settingsModel.EventHubs == null)
                settingsModel.EventHubs = new List<AzureEventHubConfiguration>();

            if (settingsModel.AnypointMQs == null)
                settingsModel.AnypointMQs = new List<AnypointMQConfiguration>();

            if (settingsModel.SQLServers == null)
                settingsModel.SQLServers = new List<SQLConfiguration>();

            if (settingsModel.BlobContainers == null)
                settingsModel.BlobContainers = new List<AzureBlobStorageConfiguration>();

            // For backwards compability reasons, we need to update versions that had schema changes.

            #region 2.0 to 2.1
            if (settingsModel.Version == "2.0")
            {
                // Update version
                settingsModel.Version = "2.1";

                // Update properties that are new to the latest version

                if (settingsModel.ActiveMQs != null)
                {
                    // i is the position in the model's ActiveMQ list, and it advances for every
                    // entry, not just the ones that need a connection string.
                    int i = 0;
                    foreach (ActiveMqConfiguration activeMq in settingsModel.ActiveMQs)
                    {
                        // Only entries with a blank connection string are rebuilt; entries that
                        // already have one keep it.
                        if (string.IsNullOrWhiteSpace(activeMq.ConnectionString))
                        {
                            // The file is reread and parsed once for each blank entry, because the
                            // model has no Host or Port to build from.
                            string configurationTextFromFile = ReadFromSettingsFile();
                            JObject jsonObject = JObject.Parse(configurationTextFromFile);
                            int j = 0;

                            // Entries are paired by position: the j-th array element in the file
                            // is taken to be the j-th model entry.
                            foreach (JToken activeMqFromFile in jsonObject["ActiveMQs"])
                            {
                                string activeMqHost = (string)activeMqFromFile["Host"];
                                string activeMqPort = (string)activeMqFromFile["Port"];

                                // we found it, generate connectionstring.
                                if (j == i)
                                {
                                    settingsModel.ActiveMQs[j].ConnectionString = "tcp://" + activeMqHost + ":" + activeMqPort;
                                }

                                j++;
                            }
                        }

                        i++;
                    }
                }
            }
            #endregion

            #region 2.1 to 2.2
            // Version blocks run in sequence and each tests the value the previous one set, so a
            // "2.0" model climbs through every step to "3.7" in one call. Steps such as this one
            // change only the version string.
            if (settingsModel.Version == "2.1")
            {
                settingsModel.Version = "2.2";
            }
            #endregion

            #region 2.2 to 2.3
            if (settingsModel.Version == "2.2")
            {
                settingsModel.Version = "2.3";
            }
            #endregion

            #region 2.3 to 2.4
            if (settingsModel.Version == "2.3")
            {
                settingsModel.Version = "2.4";
            }
            #endregion

            #region 2.4 to 2.5
            if (settingsModel.Version == "2.4")
            {
                settingsModel.Version = "2.5";
            }
            #endregion

            #region 2.5 to 2.6
            if (settingsModel.Version == "2.5")
            {
                settingsModel.Version = "2.6";
            }
            #endregion

            #region 2.6 to 2.7
            // The clamp runs on every call, whatever the version: ActiveConsumers is forced into
            // the range 1 to 16, so 0 becomes 1 and 20 becomes 16.
            foreach (var queue in settingsModel.ActiveMQs)
            {
                if (queue.ActiveConsumers <= 0)
                {
                    queue.ActiveConsumers = 1;
                }

                if (queue.ActiveConsumers > 16)
                {
                    queue.ActiveConsumers = 16;
                }
            }

            if (settingsModel.Version == "2.6")
            {
                // Event Hubs migrated from 2.6 get link redirect switched on; models already at
                // 2.7 or later keep the value they have.
                foreach (var eventHub in settingsModel.EventHubs)
                {
                    eventHub.EnableAmqpLinkRedirect = true;
                }

                settingsModel.Version = "2.7";
            }
            #endregion

            #region 2.7 to 3.0
            if (settingsModel.Version == "2.7")
            {
                // Read the Config again.
                // Get the Token part of the input config from the file.
                JObject jsonObject = JObject.Parse(ReadFromSettingsFile());

                // Update properties that are new to the latest version
                int i = 0;
                // The helper returns i plus one, so each call reads the next element of the file's
                // Folders array, matching the model list by position.
                foreach (FolderConfiguration folder in settingsModel.Folders)
                {
                    // Only folders, ActiveMQ, MSMQ and Service Bus entries carry the old database
                    // property names this step migrates.
                    i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "Folders", folder);
                }

                i = 0;
                foreach (ActiveMqConfiguration activeMq in settingsModel.ActiveMQs)
                {
                    i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "ActiveMQs", activeMq);
                }

                i = 0;
                foreach (MsmqConfiguration msmqConfiguration in settingsModel.MSMQs)
                {
                    i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "MSMQs", msmqConfiguration);
                }

                i = 0;
                foreach (ServiceBusQueueConfiguration serviceBusConfiguration in settingsModel.ServiceBusQueues)
                {
                    i = UpdateConfigurationToNewDatabaseNameStandard(jsonObject, i, "ServiceBusQueues", serviceBusConfiguration);
                }

                settingsModel.Version = "3.0";
            }
            #endregion

            #region 3.0 to 3.1

            if (settingsModel.Version == "3.0")
            {
                settingsModel.Version = "3.1";
            }
            #endregion

            #region 3.1 to 3.2

            if (settingsModel.Version == "3.1")
            {
                settingsModel.Version = "3.2";
            }
            #endregion

            #region 3.2 to 3.3

            if (settingsModel.Version == "3.2")
            {
                // A blank or whitespace WebProxy becomes null, so empty and absent values are
                // stored the same way.
                foreach (AzureEventHubConfiguration azureEventHubConfiguration in settingsModel.EventHubs)
                {
                    if (String.IsNullOrWhiteSpace(azureEventHubConfiguration.WebProxy))
                    {
                        azureEventHubConfiguration.WebProxy = null;
                    }
                }

                settingsModel.Version = "3.3";
            }
            #endregion

            #region 3.3 to 3.4
            if (settingsModel.Version == "3.3")
            {
                // Anypoint entries moving past 3.3 get connected-app login switched off and empty
                // client credentials, which overwrites any values already present.
                foreach (AnypointMQConfiguration anypointMQ in settingsModel.AnypointMQs)
                {
                    if (anypointMQ != null)
                    {
                        anypointMQ.UseConnectedApp = false;
                        anypointMQ.ClientId = "";
                        anypointMQ.ClientSecret = "";
                    }
                }

                settingsModel.Version = "3.4";
            }
            #endregion

            #region 3.4 to 3.5
            if (settingsModel.Version == "3.4")
            {
                foreach (AnypointMQConfiguration anypointMQ in settingsModel.AnypointMQs)
                {
                    if (anypointMQ != null)
                    {
                        // IsEuPanel defaults to false for every non-null Anypoint entry upgraded
                        // from 3.4.
                        anypointMQ.IsEuPanel = false;
                    }
                }

                settingsModel.Version = "3.5";
            }
            #endregion

            #region 3.5 to 3.6
            if (settingsModel.Version == "3.5")
            {
                settingsModel.Version = "3.6";
            }
            #endregion

            #region 3.6 to 3.7

            if (settingsModel.Version == "3.6")
            {
                // The raw file is needed because the 3.6 schema kept LogAPI as a plain URL string
                // that the current model cannot read directly.
                JObject jsonObject = JObject.Parse(ReadFromSettingsFile());
                // Each call passes the file array and the model list of the same kind; a kind
                // absent from the file yields null and is skipped inside ProcessLogApis.
                ProcessLogApis(jsonObject["AnypointMQs"], settingsModel.AnypointMQs);
                ProcessLogApis(jsonObject["ActiveMQs"], settingsModel.ActiveMQs);
                ProcessLogApis(jsonObject["AMQPs"], settingsModel.AMQPs);
                ProcessLogApis(jsonObject["BlobContainers"], settingsModel.BlobContainers);
                ProcessLogApis(jsonObject["EventHubs"], settingsModel.EventHubs);
                ProcessLogApis(jsonObject["Folders"], settingsModel.Folders);
                ProcessLogApis(jsonObject["MSMQs"], settingsModel.MSMQs);
                ProcessLogApis(jsonObject["PostgreSQLs"], settingsModel.PostgreSQLs);
                ProcessLogApis(jsonObject["ServiceBusQueues"], settingsModel.ServiceBusQueues);
                ProcessLogApis(jsonObject["SQLServers"], settingsModel.SQLServers);

                settingsModel.Version = "3.7";
            }
            #endregion

            #region General property fixes per release (This one should always be the last in the list of this method)

            // Runs on every call after all version steps, so a blank culture is always replaced,
            // even in current-version settings.
            if (String.IsNullOrWhiteSpace(settingsModel.CultureInfo))
            {
                settingsModel.CultureInfo = "sv-SE"; // Default culture, if not defined
            }

            #endregion

            // The same instance passed in is returned, mutated in place, so callers holding the
            // original reference see every change.
            return settingsModel;
        }

        /// <summary>
        /// Pairs the n-th file entry with the n-th configuration by walking the whole list for
        /// every file entry. Each matched non-null entry gets a LogAPI object holding only the
        /// file's base URL, unprotected and with empty credential fields.
        /// </summary>
        private static void ProcessLogApis(JToken mqToken, IEnumerable<IBaseConfiguration> mqConfigurations)
        {
            // A source type the file leaves out has no array to read.
            if (mqToken == null)
            {
                return;
            }

            int index = 0;
            foreach (JToken queueFromFile in mqToken)
            {
                // A file entry without a LogAPI property casts to null, and the configuration then
                // gets a null base URL.
                string logApiBaseUrl = (string)queueFromFile["LogAPI"];
                int configIndex = 0;

                foreach (IBaseConfiguration queue in mqConfigurations)
                {
                    // configIndex is incremented on every pass, null entries included, so
                    // positions stay aligned with the file even when a matched entry is skipped.
                    if (configIndex++ == index && queue != null)
                    {
                        queue.LogAPI = new GallerelLogApi() {
                            LogApiBaseUrl = logApiBaseUrl, 
                            Scope = String.Empty, 
                            LogApiIsProtected = false, 
                            IdpTokenEndpoint = String.Empty,
                            ClientId = String.Empty,
                            ClientSecret = String.Empty
                        };
                    }
                }

                // File entries beyond the end of the configuration list find no match and change
                // nothing.
                index++;
            }
        }

        /// <summary>
        /// Copies the old UseImConfig and ImConfigConnectionString values of the i-th file entry
        /// under name into the new configuration properties, then returns i plus one for the
        /// caller's next entry.
        /// </summary>
        private static int UpdateConfigurationToNewDatabaseNameStandard(JObject jsonObject, int i, string name, IBaseConfiguration configuration)
        {
            // The value is copied only when its JSON type is Boolean, so a quoted "true" or a
            // missing property leaves UseConfigurationDatabase unchanged.
            JToken oldProperty = jsonObject[name][i]["UseImConfig"];
            if ((oldProperty != null) && oldProperty.Type == JTokenType.Boolean)
            {
                configuration.UseConfigurationDatabase = (bool)oldProperty;
            }

            // Likewise, the connection string is copied only when it is a JSON string; other token
            // types keep the model's current value.
            JToken oldProperty2 = jsonObject[name][i]["ImConfigConnectionString"];
            if ((oldProperty2 != null) && oldProperty2.Type == JTokenType.String)
            {
                configuration.ConfigurationDatabaseConnectionString = (string)oldProperty2;
            }

            i++;
            return i;
        }

        /// <summary>
        /// Reads from settings file.
        /// </summary>
        /// <returns>String.</returns>
        protected static String ReadFromSettingsFile()
        {
            String fileContent;
            // The path comes from the SettingsFile app setting, and the whole file is read into
            // one string for JObject.Parse by the migration steps.
            using (StreamReader sr = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                fileContent = sr.ReadToEnd();
                sr.Close();
            }
            return fileContent;
        }

        /// <summary>
        /// Called once for each work item from Stop. It looks up a public instance method named
        /// CleanUpResources at runtime, so work item types need no shared interface to take part.
        /// </summary>
        private void InternalOnStopRequested(WorkItem workItem)
        {
            // Clean up resources
            MethodInfo info = workItem.GetType().GetMethod("CleanUpResources", BindingFlags.Instance | BindingFlags.Public);

            if (info != null) // Some WorkItems do not implement CleanUpResources
            {
                // Passing null as the argument array means the method is called with no
                // parameters.
                info.Invoke(workItem, null); // OK - All things cleaned telling the WorkItemController to exit properly.

                // The confirmation is printed to the console only in interactive sessions; the
                // debug log entry below depends on EnableDebugOutput instead.
                if (((ExtendedServiceSettings)_settings).IsUserInteractive)
                    Console.WriteLine("Clean Up Resources Started Successfully...");

                LogDebug($"Clean Up Resources Started Successfully");
            }
        }
    }
}
