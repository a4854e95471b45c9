/*
 * Runs the Azure Logic Apps agent: the constructor runs the database installer executable first,
 * then builds a SourceManager and its WorkflowsPartialManager, starts the cleanup, coordinator and
 * two log work items, and finally hosts ServiceApi. Those work items and the coordinator share the
 * SourceManager and the settings object by reference. RefreshToLatestVersion upgrades a loaded
 * SettingsModel step by step from whatever Version it carries up to "3.3", filling defaults and
 * reading the raw settings file where older layouts need it, then logs configuration problems for
 * enabled subscriptions. Stop closes the web host and stops every registered work item. ExecuteExe
 * runs a child process with the auto-update switch and returns its combined output text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using log4net;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.WorkerItems;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    /// Does all of its startup inside the constructor, so creating a Core both checks the database
    /// and starts every background work item and the API host.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// Created once in the constructor and handed by ref to both the CoordinatorWorkerItem and
        /// ServiceApi, so they work against the same manager.
        /// </summary>
        private readonly SourceManager _sourceManager;

        public Core(ref IServiceSettings settings)
             : base(typeof(Core), ref settings)
        {
            // Init manager
            try
            {
                // The database check must run before anything else; if it throws, no work item or
                // host has been started yet.
                this.Log("Check database", LogLevel.Information);
                // The installer is expected in the same directory as the running assembly, not the
                // current working directory.
                var directoryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Gallerel.DatabaseInstaller.AzureLogicApps.exe");
                var message = ExecuteExe(directoryPath);
                this.Log(message, LogLevel.Information);

            }
            catch (Exception ex)
            {
                // Rethrowing makes the constructor itself fail, so a Core is never built over a
                // database that could not be checked.
                LogError("Could not check or update the Monitor Agent database", ex);
                throw;
            }

            LogInformation("Init");

            VerifyEnvironment();
            VerifyIfSettingsFileExists("SettingsFile");

            // Precondition: the settings object passed in must be an ExtendedServiceSettings,
            // otherwise this cast throws InvalidCastException.
            var settingsModel = (ExtendedServiceSettings)_settings;

            // The list starts empty because WorkflowsPartialManager needs _sourceManager in its
            // constructor, so it can only be built and added after the SourceManager exists.
            var partialManagers = new List<IPartialManager>();
            _sourceManager = new SourceManager(ref settingsModel, partialManagers);

            var partialManager = new WorkflowsPartialManager(ref settingsModel, _sourceManager);
            partialManagers.Add(partialManager);

            // Enable security protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Setup workload
            var updateInterval = 300D.SecondsToMilliseconds();

            // Database cleanup
            var databaseCleanupWorkItem = new DatabaseCleanupWorkItem(3600D.SecondsToMilliseconds(), _currentUser, ref _settings);
            // Each work item is added to workItemController before Start so that Stop's StopAll
            // reaches it; this one runs every 3600 seconds, i.e. hourly.
            workItemController.AddWorkItem(databaseCleanupWorkItem);
            databaseCleanupWorkItem.Start();

            // Coordinator
            var coordinatorWorkerItem = new CoordinatorWorkerItem(ref _sourceManager, updateInterval, _currentUser, ref _settings);
            // Uses the 300-second updateInterval; it must exist before ServiceApi is built,
            // because ServiceApi receives it by ref.
            workItemController.AddWorkItem(coordinatorWorkerItem);
            coordinatorWorkerItem.Start();

            // Log tasks
            var logWorkerItem = new LogWorkerItem(20D.SecondsToMilliseconds(), _currentUser, ref _settings, false);
            // Both LogWorkerItems run every 20 seconds and differ only in the final flag, false
            // here and true for the second one.
            workItemController.AddWorkItem(logWorkerItem);
            logWorkerItem.Start();

            // Same interval and settings as the first log item; only the final flag is true.
            var logFailedWorkerItem = new LogWorkerItem(20D.SecondsToMilliseconds(), _currentUser, ref _settings, true);
            workItemController.AddWorkItem(logFailedWorkerItem);
            logFailedWorkerItem.Start();

            // Start API service
            try
            {
                // ServiceApi gets the shared SourceManager, the coordinator and the API
                // connection, so it works against the same state as the work items started above.
                var serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings, ref coordinatorWorkerItem);
                StartWebServiceHost(typeof(ServiceApi), serviceApi);


            }
            catch (Exception ex)
            {
                // A failure here is not rethrown: the constructor returns normally after Stop,
                // with the host cleared and every work item already started now stopped.
                this.LogError("Core: There is a problem to start the Core API service", ex);
                this.Stop();
            }

        }

        /// <summary>
        /// Upgrades are chained: each block matches one Version value and sets the next, so the
        /// following block then matches too. Example: a model at "2.5" gets DaysToKeepWorkflowRuns
        /// from the defaults (to 2.6), DaysToKeepSuccessfulWorkflowRuns = 7 (to 2.7), logging
        /// defaults (to 2.8), and so on until it leaves at "3.3".
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // A null model is replaced by the defaults and returned at once, skipping every
            // upgrade step and the validation at the end.
            if (settingsModel == null)
            {
                settingsModel = SettingsModel.DefaultSettings();
            }
            else
            {
                if (settingsModel.Subscriptions == null)
                {
                    // Later loops iterate Subscriptions without null checks, so an empty list is
                    // guaranteed here.
                    settingsModel.Subscriptions = new List<SubscriptionSettings>(); ;
                }

                // The 1.1 to 1.2 step reads the singular "ResourceGroup" value of each
                // subscription from the raw JSON file and wraps it in a one-item ResourceGroups
                // list.
                if (Strings.Compare(settingsModel.Version, "1.1"))
                {
                    // Reads the settings file from disk through the "SettingsFile" app setting,
                    // not from the already loaded model.
                    var x = JObject.Parse(ReadFromSettingsFile());

                    //Set Version 1.2
                    var i = 0;
                    // Precondition: the file's Subscriptions array lines up position by position
                    // with settingsModel.Subscriptions, since entry i of the JSON writes to
                    // Subscriptions[i].
                    foreach (var s in x["Subscriptions"])
                    {
                        var resourceGroup = (string)s["ResourceGroup"];
                        settingsModel.Subscriptions[i].ResourceGroups = new List<ResourceGroupSettings>()
                        {
                            new ResourceGroupSettings()
                            {
                                Name = resourceGroup
                            }
                        };
                        i++;
                    }

                    settingsModel.Version = "1.2";
                }

                // The 1.2 to 1.3 and 1.3 to 2.0 steps only advance the version number.
                if (Strings.Compare(settingsModel.Version, "1.2"))
                {
                    //Set Version 1.3
                    settingsModel.Version = "1.3";
                }

                if (Strings.Compare(settingsModel.Version, "1.3"))
                {
                    settingsModel.Version = "2.0";
                }

                // The 2.0 to 2.1 step sets the new version first and then moves each
                // subscription's single "EventHub" JSON object into a one-item EventHubs list.
                if (Strings.Compare(settingsModel.Version, "2.0"))
                {
                    settingsModel.Version = "2.1";

                    var x = JObject.Parse(ReadFromSettingsFile());

                    var i = 0;
                    // If the file has no Subscriptions array, the version is still raised to 2.1
                    // with no event hubs migrated.
                    if (x["Subscriptions"] != null)
                    {
                        foreach (var s in x["Subscriptions"])
                        {
                            var eventHub = s["EventHub"];

                            // Subscriptions whose JSON has no EventHub keep whatever EventHubs
                            // they already had.
                            if (eventHub != null)
                            {
                                var eventHubSetting =
                                    new EventHubSettings()
                                    {
                                        EventHubConnectionString = (string)eventHub["EventHubConnectionString"],
                                        EventHubName = (string)eventHub["EventHubName"],
                                        StorageContainerName = (string)eventHub["StorageContainerName"],
                                        StorageConnectionString =
                                            (string)eventHub["StorageConnectionString"]
                                    };
                                settingsModel.Subscriptions[i].EventHubs = new List<EventHubSettings>()
                                {
                                    eventHubSetting
                                };
                            }

                            // The index advances for every JSON entry, even those without an
                            // EventHub, so positions stay aligned with the model's list.
                            i++;
                        }
                    }
                }

                // The 2.1 to 2.2 step only advances the version number.
                if (Strings.Compare(settingsModel.Version, "2.1"))
                {
                    settingsModel.Version = "2.2";
                }

                // FROM VERSION 2.3 -> 
                foreach (var s in settingsModel.Subscriptions)
                {
                    if (s.ResourceGroups == null)
                    {
                        s.ResourceGroups = new List<ResourceGroupSettings>();
                    }

                    if (s.EventHubs == null)
                    {
                        s.EventHubs = new List<EventHubSettings>();
                    }

                    if (s.Log == null)
                    {
                        s.Log = new LogSettings();
                    }
                }

                // The 2.2 to 2.3 step turns on every existing resource group.
                if (Strings.Compare(settingsModel.Version, "2.2"))
                {
                    settingsModel.Version = "2.3";

                    foreach (var s in settingsModel.Subscriptions)
                    {
                        foreach (var resourceGroup in s.ResourceGroups)
                        {
                            resourceGroup.Enabled = true;
                        }
                    }
                }

                // The 2.3 to 2.4 step only advances the version number.
                if (Strings.Compare(settingsModel.Version, "2.3"))
                {
                    settingsModel.Version = "2.4";
                }

                // The 2.4 to 2.5 step turns on every subscription.
                if (Strings.Compare(settingsModel.Version, "2.4"))
                {
                    settingsModel.Version = "2.5";

                    foreach (var s in settingsModel.Subscriptions)
                    {
                        s.Enabled = true;
                    }
                }

                if (Strings.Compare(settingsModel.Version, "2.5"))
                {
                    settingsModel.Version = "2.6";

                    // Copies the value from a fresh default model rather than hard-coding it here.
                    settingsModel.DaysToKeepWorkflowRuns = SettingsModel.DefaultSettings().DaysToKeepWorkflowRuns;
                }

                if (Strings.Compare(settingsModel.Version, "2.6"))
                {
                    // A model coming from 2.6 gets 7 here; the 2.7 step below assigns 7 again.
                    settingsModel.DaysToKeepSuccessfulWorkflowRuns = 7; // Default is 7 days

                    settingsModel.Version = "2.7";
                }

                // The 2.7 to 2.8 step enables every event hub and fills any missing logging
                // settings at subscription and resource-group level; s.Log is already non-null
                // thanks to the loop above.
                if (Strings.Compare(settingsModel.Version, "2.7"))
                {
                    if (settingsModel.Subscriptions != null && settingsModel.Subscriptions.Count > 0)
                    {
                        foreach (var s in settingsModel.Subscriptions)
                        {
                            if (s.EventHubs != null && s.EventHubs.Count > 0)
                            {
                                foreach (var eventHub in s.EventHubs)
                                {
                                    eventHub.Enabled = true;
                                }
                            }

                            // FailedRun
                            if (s.Log.FailedRun == null)
                            {
                                // A new FailedRun logs input and output properties and bodies of
                                // the trigger, with no action filters and no first-level
                                // repetitions.
                                s.Log.FailedRun = new LogSettingsBase()
                                {
                                    TriggerSetting = new LogSettingsBase.TrackingSettings() { LogInputProperties = true, LogOutputProperties = true, LogInputBody = true, LogOutputBody = true },
                                    ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>(),
                                    Repetitions1stLevel = false
                                };
                            }
                            else
                            {
                                // An existing FailedRun keeps its values; only missing pieces are
                                // filled.
                                if (s.Log.FailedRun.TriggerSetting == null)
                                {
                                    s.Log.FailedRun.TriggerSetting = new LogSettingsBase.TrackingSettings()
                                    {
                                        LogInputProperties = true,
                                        LogOutputProperties = true,
                                        LogInputBody = true,
                                        LogOutputBody = true
                                    };
                                }

                                if (s.Log.FailedRun.ActionsSettings == null)
                                {
                                    s.Log.FailedRun.ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>();
                                }
                            }

                            // Running
                            if (s.Log.TriggerSetting == null)
                            {
                                // Running-run trigger defaults mirror the FailedRun defaults: all
                                // four tracking flags on.
                                s.Log.TriggerSetting = new LogSettingsBase.TrackingSettings() { LogInputProperties = true, LogOutputProperties = true, LogInputBody = true, LogOutputBody = true };
                            }

                            if (s.Log.ActionsSettings == null)
                            {
                                s.Log.ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>();
                            }

                            if (s.ResourceGroups != null && s.ResourceGroups.Count > 0)
                            {
                                foreach (var r in s.ResourceGroups)
                                {
                                    if(r.TriggerSetting == null)
                                    {
                                        r.TriggerSetting = new LogSettingsBase.TrackingSettings()
                                        {
                                            LogInputProperties = true,
                                            LogOutputProperties = true,
                                            LogInputBody = true,
                                            LogOutputBody = true
                                        };
                                    }

                                    if (r.ActionsSettings == null)
                                    {
                                        r.ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>();
                                    }

                                    // Assigned for every resource group, overwriting any value
                                    // already present.
                                    r.Repetitions1stLevel = false; // Old behaviour, this value was set to FALSE. Should not log any 1st Level Repetitions by default unless we configure this setting...

                                    if (r.FailedRun == null)
                                    {
                                        r.FailedRun = new LogSettingsBase()
                                        {
                                            TriggerSetting = new LogSettingsBase.TrackingSettings() { LogInputProperties = true, LogOutputProperties = true, LogInputBody = true, LogOutputBody = true },
                                            ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>(),
                                            Repetitions1stLevel = false
                                        };
                                    }
                                    else
                                    {
                                        if (r.FailedRun.TriggerSetting == null)
                                        {
                                            // Here a missing FailedRun trigger setting gets a
                                            // plain TrackingSettings, not the all-true one used
                                            // when FailedRun itself is created.
                                            r.FailedRun.TriggerSetting = new LogSettingsBase.TrackingSettings();
                                        }

                                        if (r.FailedRun.ActionsSettings == null)
                                        {
                                            r.FailedRun.ActionsSettings = new List<LogSettingsBase.ActionFilterSetting>();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    settingsModel.DaysToKeepSuccessfulWorkflowRuns = 7; // Default is 7 days

                    settingsModel.Version = "2.8";
                }

                // The 2.8 to 2.9 step sets EnableLogging on every enabled resource group; disabled
                // ones are left unchanged.
                if (Strings.Compare(settingsModel.Version, "2.8"))
                {
                    if (settingsModel.Subscriptions != null && settingsModel.Subscriptions.Count > 0)
                    {
                        foreach (var s in settingsModel.Subscriptions)
                        {
                            // Container
                            foreach (var r in s.ResourceGroups)
                            {
                                // If enabled and no Log settings
                                if (r.Enabled)
                                {
                                    r.EnableLogging = true;
                                }
                            }
                        }
                    }

                    settingsModel.Version = "2.9";
                }

                // The 2.9 to 3.0 step guarantees that every logging container at subscription and
                // resource-group level holds at least an empty object or list.
                if (Strings.Compare(settingsModel.Version, "2.9"))
                {
                    if (settingsModel.Subscriptions != null && settingsModel.Subscriptions.Count > 0)
                    {
                        foreach (var s in settingsModel.Subscriptions)
                        {
                            // Subscirption
                            if (s.Log == null)
                            {
                                s.Log = new LogSettings()
                                {
                                    FailedRun = new LogSettingsBase()
                                    {
                                        TriggerSetting = new LogSettingsBase.TrackingSettings()
                                    },
                                    TriggerSetting = new LogSettingsBase.TrackingSettings()
                                };
                            }

                            // At least an empty list
                            s.Log.TriggerSetting = s.Log.TriggerSetting ?? new LogSettingsBase.TrackingSettings();
                                // Unlike the 2.7 step, existing objects are kept and only nulls
                                // are replaced, so the step can run over partly filled settings.
                                s.Log.ActionsSettings = s.Log.ActionsSettings ?? new List<LogSettingsBase.ActionFilterSetting>();

                                s.Log.FailedRun = s.Log.FailedRun ?? new LogSettingsBase()
                                {
                                    TriggerSetting = new LogSettingsBase.TrackingSettings()
                                };
                                s.Log.FailedRun.TriggerSetting = s.Log.FailedRun.TriggerSetting ?? new LogSettingsBase.TrackingSettings();
                                s.Log.FailedRun.ActionsSettings = s.Log.FailedRun.ActionsSettings ?? new List<LogSettingsBase.ActionFilterSetting>();

                            // Container
                            foreach (var r in s.ResourceGroups)
                            {
                                // At least an empty list
                                r.ActionsSettings = r.ActionsSettings ?? new List<LogSettingsBase.ActionFilterSetting>();

                                // A created FailedRun here has a default TrackingSettings and an
                                // empty action list, not the all-true flags.
                                r.FailedRun = r.FailedRun ?? new LogSettingsBase()
                                {
                                    TriggerSetting = new LogSettingsBase.TrackingSettings()
                                };
                                r.FailedRun.TriggerSetting = r.FailedRun.TriggerSetting ?? new LogSettingsBase.TrackingSettings();
                                r.FailedRun.ActionsSettings = r.FailedRun.ActionsSettings ?? new List<LogSettingsBase.ActionFilterSetting>();

                                r.TriggerSetting = r.TriggerSetting ?? new LogSettingsBase.TrackingSettings();

                            }
                        }
                    }
                    
                    settingsModel.Version = "3.0";
                }

                // The 3.0 to 3.1 step gives every subscription a fresh WorkflowConfiguration,
                // replacing any one already set.
                if (Strings.Compare(settingsModel.Version, "3.0"))
                {
                    //add Workflows without enabled
                    foreach (var s in settingsModel.Subscriptions)
                    {
                        s.Workflows = new WorkflowConfiguration();
                    }
                    settingsModel.Version = "3.1";
                }
                if (Strings.Compare(settingsModel.Version, "3.1"))
                {
                    //make sure to enable it
                    foreach (var s in settingsModel.Subscriptions)
                    {
                        // Precondition: Workflows is non-null; models coming through the 3.0 step
                        // always have it, but a model already stored at "3.1" must carry it.
                        s.Workflows.Enabled = true;
                    }
                    settingsModel.Version = "3.2";
                }


                // The 3.2 to 3.3 step sets fixed connection flags: source encrypted without
                // trusting the server certificate, target encrypted and trusting it.
                if (Strings.Compare(settingsModel.Version, "3.2"))
                {
                    settingsModel.SourceEncryptConnection = true;
                    settingsModel.SourceTrustServerCertificate = false;
                    settingsModel.TargetEncryptConnection = true;
                    settingsModel.TargetTrustServerCertificate = true;
                    settingsModel.Version = "3.3";
                }

                // Validation only writes log4net messages under the "Core" logger; it never
                // changes the model or throws, so a misconfigured model is still returned.
                if (settingsModel.Subscriptions != null && settingsModel.Subscriptions.Count > 0)
                {
                    var logger = LogManager.GetLogger("Core");
                    // Validate the settings model.
                    var subscriptions = settingsModel.Subscriptions.Where(s => s.Enabled);
                    // Only subscriptions with Enabled set are checked; disabled ones are never
                    // reported.
                    foreach (var subscriptionSettings in subscriptions)
                    {
                        if (string.IsNullOrWhiteSpace(subscriptionSettings.TenantId))
                        {
                            logger.Warn($"There is a configuration problem. TenantId is missing. Subscription: '{subscriptionSettings.Name}'");
                        }

                        if (string.IsNullOrWhiteSpace(subscriptionSettings.AzureId))
                        {
                            logger.Warn($"There is a configuration problem. SubscriptionId is missing. Subscription: '{subscriptionSettings.Name}'");
                        }

                        if (string.IsNullOrWhiteSpace(subscriptionSettings.ClientId))
                        {
                            logger.Warn($"There is a configuration problem. ClientId is missing. Subscription: '{subscriptionSettings.Name}'");
                        }

                        var message = $"There is a configuration problem. The ClientSecret is either missing, or is invalid due to new credentials set on the service. Subscription: '{subscriptionSettings.Name}'";
                        // A null ClientSecret is logged at Fatal level, while a present but blank
                        // one is only a warning.
                        if ((object)subscriptionSettings.ClientSecret == null)
                        {
                            logger.Fatal(message);
                        }
                        else if (string.IsNullOrWhiteSpace((string)subscriptionSettings.ClientSecret))
                        {
                            // Could not find secret
                            logger.Warn(message);
                        }

                        // The Log API address and all event hub checks run only when logging is
                        // enabled for the subscription.
                        if (subscriptionSettings.Log.Enabled)
                        {
                            if (string.IsNullOrWhiteSpace(subscriptionSettings.Log.LogAPI))
                            {
                                // Could not find Log API URL
                                logger.Warn($"There is a configuration problem. The Address for the Log API is missing. Subscription: '{subscriptionSettings.Name}'");
                            }

                            foreach (var eventHub in subscriptionSettings.EventHubs)
                            {
                                // A null event hub entry logs the current message at Fatal and
                                // skips the remaining checks for that entry.
                                if (eventHub == null)
                                {
                                    logger.Fatal(message);
                                    continue;
                                }
                                else if (string.IsNullOrWhiteSpace((string)eventHub.EventHubConnectionString))
                                {
                                    // Reassigns the shared message variable, so the text logged
                                    // for later problems can change within the loop.
                                    message = $"There is a configuration problem. The EventHubConnectionString for the EventHub '{eventHub.EventHubName}' is either missing, or is invalid due to new credentials set on the Service. Subscription: '{subscriptionSettings.Name}'";

                                    // Could not find secret
                                    logger.Warn(message);
                                }

                                if (string.IsNullOrWhiteSpace(eventHub.EventHubName))
                                {
                                    // Could not find EventHub
                                    logger.Warn($"There is a configuration problem. The name of the EventHub is missing. Subscription: '{subscriptionSettings.Name}'");
                                }

                                // This is built after the null check above, which skips a null
                                // eventHub.
                                message =
                                    $"There is a configuration problem. The StorageConnectionString for Storage: '{eventHub.StorageConnectionString}' is either missing or invalid due to new credentials set on the Service. EventHub '{eventHub.EventHubName}' is missing." + $"Subscription: '{subscriptionSettings.Name}'";

                                // As with ClientSecret: null storage connection string is Fatal,
                                // blank is a warning.
                                if ((object)eventHub.StorageConnectionString == null)
                                {
                                    logger.Fatal(message);
                                }
                                else if (string.IsNullOrWhiteSpace((string)eventHub.StorageConnectionString))
                                {
                                    // Could not find secret
                                    logger.Warn(message);
                                }

                                if (string.IsNullOrWhiteSpace(eventHub.StorageContainerName))
                                {
                                    // Could not find Storage
                                    logger.Warn($"There is a configuration problem. The name of the Storage is missing. EventHub '{eventHub.EventHubName}' is missing. Subscription: '{subscriptionSettings.Name}'");
                                }
                            }

                            // Resource group names are checked only when at least one group is
                            // enabled; no groups or no enabled groups each give a single warning
                            // instead.
                            if (subscriptionSettings.ResourceGroups == null || subscriptionSettings.ResourceGroups.Count == 0)
                            {
                                logger.Warn($"There is a configuration problem. There are no Resource Groups. Subscription: '{subscriptionSettings.Name}'");
                            }
                            else if (subscriptionSettings.ResourceGroups.Count(r => r.Enabled) == 0)
                            {
                                logger.Warn($"There is a configuration problem. There are no enabled Resource Groups. Subscription: '{subscriptionSettings.Name}'");
                            }
                            else
                            {
                                foreach (var resourceGroupSettings in subscriptionSettings.ResourceGroups)
                                {
                                    if (string.IsNullOrWhiteSpace(resourceGroupSettings.Name))
                                    {
                                        logger.Warn($"There is a configuration problem. There is a Resource Group with no name. Subscription: '{subscriptionSettings.Name}'");
                                    }
                                }

                            }
                        }
                        
                    }
                }

               
            }


            // The same instance that came in is returned when it was non-null, now upgraded in
            // place.
            return settingsModel;
        }

        /// <summary>
        /// Called from the constructor when the API host fails, as well as from outside.
        /// </summary>
        public void Stop()
        {
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                // Clearing the field makes a second Stop skip the host and only call StopAll
                // again.
                _webServiceHost = null;
            }
            if (this.workItemController != null)
                this.workItemController.StopAll();
        }


        protected static string ReadFromSettingsFile()
        {
            // The path comes from the "SettingsFile" app setting; if that key is absent, the
            // ToString call throws NullReferenceException.
            using (var reader = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                var json = reader.ReadToEnd();
                reader.Close();
                return json;
            }
        }

        /// <summary>
        /// Result layout: a header line with the quoted path and switch, then each stdout line,
        /// then each stderr line, then "Exit code: N". Example: an installer printing "OK" and
        /// exiting with 0 yields the header, "OK" and "Exit code: 0", one per line.
        /// </summary>
        public static string ExecuteExe(string pathToFile)
        {
            // Start the child process.
            var autoupdateSwitch = "/autoupdate=true";
            // The quoted path is only used for the trace and result header; the process gets the
            // path through FileName.
            var arguments = $"\"{pathToFile}\" {autoupdateSwitch}";
            Trace.WriteLine(arguments);
            var result = arguments + Environment.NewLine;
            using (Process p = new Process())
            {
                // Redirect the output stream of the child process.
                p.StartInfo.FileName = pathToFile;
                // Only the switch is passed as arguments, since FileName already names the
                // executable.
                p.StartInfo.Arguments = autoupdateSwitch;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                // Redirecting standard output and error requires UseShellExecute to be false.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardError = true;
                p.EnableRaisingEvents = true;

                // Start throws if the file is missing, which the constructor turns into a logged,
                // rethrown failure.
                p.Start();
                // Do not wait for the child process to exit before
                // reading to the end of its redirected stream.

               
                Thread.Sleep(500);
                // Stderr is read on a separate task while stdout is read here, so neither pipe can
                // fill and block the child; stdout still comes first in the result.
                System.Threading.Tasks.Task<string> errorTask = System.Threading.Tasks.Task.Run(() =>
                {
                    // Each line is appended with a newline, so an empty stderr adds nothing to the
                    // result.
                    string errors = string.Empty;
                    while (!p.StandardError.EndOfStream)
                    {
                        errors = errors + p.StandardError.ReadLine() + Environment.NewLine;
                    }
                    return errors;
                });

                while (!p.StandardOutput.EndOfStream)
                {
                    result = result + p.StandardOutput.ReadLine() + Environment.NewLine;
                }

                // Reading Result blocks until the stderr task has drained its stream.
                result = result + errorTask.Result;

                // After WaitForExit returns, HasExited is true, so the exit code line is appended
                // whenever the process finished.
                p.WaitForExit();
                if (p.HasExited)
                {
                    result = result + $"Exit code: {p.ExitCode}";
                }
            }

            return result;
        }
    }
}
