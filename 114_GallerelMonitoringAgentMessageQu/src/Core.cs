/*
 * Hosts a message-queue monitoring agent and upgrades its stored settings. The constructor checks
 * the environment and settings file, builds one SourceManager, and hands that same instance to a
 * background worker item and to the ServiceApi served by the web host. Stop undoes that startup by
 * closing the host and then stopping every work item registered with the shared controller.
 * RefreshToLatestVersion mutates a SettingsModel in place through a chain of version-gated steps,
 * each of which sets Version to the value the next step checks for, so an older model passes
 * through every later step in order before a final pass fills missing filter lists.
 */
using System;
using System.Linq;
using log4net;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.MessageQueue.Managers;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Newtonsoft.Json.Linq;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.WorkItems;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// This class holds the core functionality of the MessageQueue Monitor Agent.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// Assigned once in the constructor and shared by reference with the worker item and the
        /// ServiceApi, so both act on the same sources.
        /// </summary>
        readonly SourceManager _sourceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="Core"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="open">if set to <c>true</c> [open].</param>
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            // Logging and the two verification calls run before any worker or host is created, so
            // a failed check stops construction before anything starts.
            this.Log("Init");
            this.VerifyEnvironment();
            this.VerifyIfSettingsFileExists("SettingsFile");

            // The manager gets the settings and the work item controller by reference, so it works
            // on the same instances that the base class holds.
            this._sourceManager = new SourceManager(ref this._settings, ref this.workItemController);

            // ServiceBus Worker Item - Push to Gallerel
            var x = new WorkerItems.ServiceBusQueueWorkerItem(ref this._sourceManager, 60000, this._currentUser, ref this._settings);
            // Registering the worker with the controller is what lets Stop halt it through
            // StopAll; a worker started without this call would keep running after Stop.
            workItemController.AddWorkItem(x);
            x.Start();


            // The API receives the same SourceManager as the worker item, so requests served by
            // the web host and the background worker share one manager.
            var api = new ServiceApi(this._version, ref this._apiConnection, this._currentUser, ref this._settings, this._sourceManager);

            // The open flag from the constructor is passed straight through, so callers can build
            // the core without opening the host.
            this.StartWebServiceHost(typeof(ServiceApi), api, open);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // The null check and the reset below make a second call skip the close and go straight
            // to stopping the work items.
            if (this._webServiceHost != null)
            {
                this._webServiceHost.Close();
                this._webServiceHost = null;
            }

            // Work items are stopped after the host is closed, so the API stops serving before the
            // workers it relies on are halted.
            this.workItemController.StopAll();
        }


        /// <summary>
        /// Refreshes to latest version.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        /// <returns>SettingsModel.</returns>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Each null collection is replaced with an empty list first, so the loops and ForEach
            // calls in the later steps have a list to work on.
            if (settingsModel.ServiceBuses == null)
            {
                settingsModel.ServiceBuses = new List<ServiceBus.Models.Settings.ServiceBusOption>();
            }

            if (settingsModel.ActiveMQs == null)
            {
                settingsModel.ActiveMQs = new List<ActiveMQ.Models.Settings.ActiveMQOption>();
            }

            if (settingsModel.MSMQs == null)
            {
                settingsModel.MSMQs = new List<MsmqOption>();
            }

            if (settingsModel.AnypointMQs == null)
            {
                settingsModel.AnypointMQs = new List<AnypointMQConfiguration>();
            }

            //Secured API Calls - v2.0.161202.01
            if (Strings.Compare(settingsModel.Version, "1.0"))
            {
                // The settings are serialized to JSON and parsed back so values can be read by key
                // from each entry's serialized form; the flags passed control how protected
                // strings are written.
                var settingsJObject =
                    JObject.Parse(MonitoringAgentServiceApiBase.SettingsToJson(
                        settingsModel,
                        Newtonsoft.Json.Formatting.None,
                        ProtectedStringConverterSettings.EncodeBase64 | ProtectedStringConverterSettings.Decrypt));

                //ServiceBuses - Resource Group
                var counter = 0;
                // Entries are matched to ServiceBuses by position, so the serialized order must
                // match the list order. Example: if the serialized entries hold ResourceGroup
                // values rg1 and rg2, ServiceBuses[0] gets one group named rg1 and ServiceBuses[1]
                // one named rg2.
                if (settingsJObject["ServiceBuses"] != null)
                {
                    foreach (var serviceBusOption in settingsJObject["ServiceBuses"])
                    {
                        var resourceGroup = (string)serviceBusOption["ResourceGroup"];
                        // Any resource groups already on the entry are replaced by this
                        // single-item list.
                        settingsModel.ServiceBuses[counter].ResourceGroups = new List<ServiceBus.Models.Settings.ResourceGroupSettings>
                    {
                        new ServiceBus.Models.Settings.ResourceGroupSettings()
                        {
                            Name = resourceGroup
                        }
                    };

                        counter++;
                    }
                }

                settingsModel.Version = "1.1";
            }

            //v2.0.20170304.01
            if (Strings.Compare(settingsModel.Version, "1.1"))
            {
                settingsModel.Version = "1.2";
            }

            //1.2 - > 2.0.180718
            if (Strings.Compare(settingsModel.Version, "1.2"))
            {
                settingsModel.Version = "1.3";
            }

            //1.3- >2.1.190816
            if (Strings.Compare(settingsModel.Version, "1.3"))
            {
                // Sets Enabled on every MSMQ, ServiceBus and ActiveMQ entry; AnypointMQ entries
                // are not touched in this step.
                settingsModel.Version = "1.4";

                //Enable new features, just respect current behaviours.
                settingsModel.MSMQs.ForEach(i => { i.Enabled = true; });
                settingsModel.ServiceBuses.ForEach(i => { i.Enabled = true; });
                settingsModel.ActiveMQs.ForEach(i => { i.Enabled = true; });
            }

            // 1.4 -> 2.1.190823
            if (Strings.Compare(settingsModel.Version, "1.4"))
            {
                settingsModel.Version = "1.5";

                // Every service bus and each of its specific queues gets percent evaluation with
                // an error quota of 90 and a warning quota of 75, overwriting earlier values; MSMQ
                // entries below get the same values.
                foreach (var sb in settingsModel.ServiceBuses)
                {
                    sb.EvaluationType = Base.Models.Settings.EvaluationType.Percent;
                    sb.ErrorQuota = 90;
                    sb.WarningQuota = 75;

                    foreach (var queue in sb.SpecificQueues)
                    {
                        queue.EvaluationType = Base.Models.Settings.EvaluationType.Percent;
                        queue.ErrorQuota = 90;
                        queue.WarningQuota = 75;
                    }
                }

                foreach (var mq in settingsModel.MSMQs)
                {
                    mq.EvaluationType = Base.Models.Settings.EvaluationType.Percent;
                    mq.ErrorQuota = 90;
                    mq.WarningQuota = 75;

                    foreach (var queue in mq.SpecificQueues)
                    {
                        queue.EvaluationType = Base.Models.Settings.EvaluationType.Percent;
                        queue.ErrorQuota = 90;
                        queue.WarningQuota = 75;
                    }
                }
            }

            // 1.5 -> 2.1.190825
            if (Strings.Compare(settingsModel.Version, "1.5"))
            {
                settingsModel.Version = "1.6";
            }

            // 1.6 -> 2.2.190920.1 - ServiceBus Topic Search Filters.
            if (Strings.Compare(settingsModel.Version, "1.6"))
            {
                // Replaces each bus's SpecificTopics with an empty list, dropping any topics
                // already present.
                settingsModel.ServiceBuses.ForEach(m => { m.SpecificTopics = new List<ServiceBus.Models.Settings.SpecificTopic>(); });

                settingsModel.Version = "1.7";
            }

            // 1.7 -> 2.2.191008.1 - ServiceBus Queue Exclude Filters.
            if (Strings.Compare(settingsModel.Version, "1.7"))
            {
                var settingsJObject =
                    JObject.Parse(MonitoringAgentServiceApiBase.SettingsToJson(
                        settingsModel,
                        Newtonsoft.Json.Formatting.None, ProtectedStringConverterSettings.EncodeBase64 | ProtectedStringConverterSettings.Decrypt));

                var counter = 0;

                // Both filter lists are reset first; the loop below then fills only
                // QueueExcludeFilter from each entry's serialized ExcludeFilters, so
                // TopicExcludeFilter stays empty after this step.
                settingsModel.ServiceBuses.ForEach(m => { m.TopicExcludeFilter = new List<Base.Models.Settings.ExcludeFilter>(); });
                settingsModel.ServiceBuses.ForEach(m => { m.QueueExcludeFilter = new List<Base.Models.Settings.ExcludeFilter>(); });
                // As in the first step, counter pairs each serialized entry with the ServiceBuses
                // item at the same position.
                foreach (var serviceBusOption in settingsJObject["ServiceBuses"])
                {
                    var values = serviceBusOption["ExcludeFilters"].ToObject<List<Base.Models.Settings.ExcludeFilter>>();
                    settingsModel.ServiceBuses[counter].QueueExcludeFilter = values;

                    counter++;
                }

                settingsModel.Version = "1.8";
            }

            // 1.8 -> 2.3.191119.1 - ServiceBus Settings EnabledQueueMonitoring and EnabledTopicMonitoring.
            if (Strings.Compare(settingsModel.Version, "1.8"))
            {
                // Turns on both queue and topic monitoring for every bus and sets the model-wide
                // PollingInterval to 60.
                settingsModel.ServiceBuses.ForEach(m => { m.EnabledQueueMonitoring = true; m.EnabledTopicMonitoring = true; });
                settingsModel.PollingInterval = 60;

                settingsModel.Version = "1.9";
            }

            if (Strings.Compare(settingsModel.Version, "1.9"))
            {
                settingsModel.ServiceBuses.ForEach(sBusOpt =>
                {
                    // The null-conditional skips null bus entries; for the rest, every specific
                    // topic gets an empty subscription list, replacing existing subscriptions.
                    sBusOpt?.SpecificTopics.ForEach(specificServiceBusTopic =>
                    {
                        specificServiceBusTopic.SpecificTopicSubscriptions = new List<ServiceBus.Models.Settings.SpecificTopicSubscription>();
                    });
                });
                settingsModel.Version = "2.0";
            }

            // 2.0 -> 2.5.200113.1 - ServiceBus Settings
            if (Strings.Compare(settingsModel.Version, "2.0"))
            {
                var counter = 0;
                // counter is incremented for null entries too, so the index into the serialized
                // array stays aligned with the list position.
                settingsModel.ServiceBuses.ForEach(sBusOpt =>
                {
                    if (sBusOpt != null)
                    {
                        // The whole model is serialized again for every non-null bus, so the cost
                        // grows with the number of buses.
                        var settingsJObject =
                            JObject.Parse(MonitoringAgentServiceApiBase.SettingsToJson(
                                settingsModel,
                                Newtonsoft.Json.Formatting.None, ProtectedStringConverterSettings.EncodeBase64 | ProtectedStringConverterSettings.Decrypt));

                        //Fixes bugs in <=2.4 where enabled Topic was invalid default false.
                        var token = settingsJObject["ServiceBuses"][counter]["EnabledTopicMonitoirng"]; // Changed name in code.
                        // The serialized value is applied only when it is present and boolean;
                        // otherwise EnabledTopicMonitoring keeps its current value.
                        if (token != null && token.Type == JTokenType.Boolean)
                        {
                            sBusOpt.EnabledTopicMonitoring = (bool)token;
                        }
                    }
                    counter++;
                });
                settingsModel.Version = "2.1";
            }

            // 2.1 -> 2.5.200213.1
            if (Strings.Compare(settingsModel.Version, "2.1"))
            {
                settingsModel.Version = "2.2";
            }

            // 2.2 -> 2.5.200513.1 - MSMQ Journal SpecificQueues - Initializes JournalOption.
            if (Strings.Compare(settingsModel.Version, "2.2"))
            {
                if (settingsModel.MSMQs != null)
                {
                    foreach (var msmq in settingsModel.MSMQs)
                    {
                        if (msmq.SpecificQueues != null)
                        {
                            foreach (var queue in msmq.SpecificQueues)
                            {
                                // Every specific MSMQ queue gets a new Journal threshold with
                                // absolute evaluation, warning limit 100 and error limit 500,
                                // overwriting any journal already present.
                                queue.Journal = new Base.Models.Settings.QueueThreshold()
                                {
                                    EvaluationType = Base.Models.Settings.EvaluationType.Absolute,
                                    WarningQuota = 0,
                                    ErrorQuota = 0,
                                    WarningLimit = 100,
                                    ErrorLimit = 500
                                };
                            }
                        }
                    }
                }

                settingsModel.Version = "2.3";
            }

            // 2.3 -> 2.5.200513.1 - ServiceBus SpecificTopics - Initializes TopicSpecificSubscriptions.
            if (Strings.Compare(settingsModel.Version, "2.3"))
            {
                if (settingsModel.ServiceBuses != null)
                {
                    foreach (var serviceBusOption in settingsModel.ServiceBuses)
                    {
                        if (serviceBusOption != null)
                        {
                            // Unlike the earlier topic steps, this one creates the topic and
                            // subscription lists only when they are null, keeping existing
                            // entries.
                            if (serviceBusOption.SpecificTopics == null)
                            {
                                serviceBusOption.SpecificTopics = new List<ServiceBus.Models.Settings.SpecificTopic>();
                            }

                            foreach (var specificTopic in serviceBusOption.SpecificTopics)
                            {
                                if (specificTopic != null && specificTopic.SpecificTopicSubscriptions == null)
                                {
                                    specificTopic.SpecificTopicSubscriptions = new List<ServiceBus.Models.Settings.SpecificTopicSubscription>();
                                }
                            }
                        }
                    }
                }

                settingsModel.Version = "2.4";
            }

            // 2.4 -> 2.5.200513.1 - MSMQ - Initializes JournalOption.
            if (Strings.Compare(settingsModel.Version, "2.4"))
            {
                if (settingsModel.MSMQs != null)
                {
                    foreach (var serviceBusOption in settingsModel.MSMQs)
                    {
                        // The queue-level Journal is created only when missing, with absolute
                        // evaluation and every quota and limit at 0; existing journals are kept.
                        if (serviceBusOption.Journal == null)
                        {
                            serviceBusOption.Journal = new Base.Models.Settings.QueueThreshold()
                            {
                                EvaluationType = Base.Models.Settings.EvaluationType.Absolute,
                                ErrorQuota = 0,
                                WarningQuota = 0,
                                WarningLimit = 0,
                                ErrorLimit = 0
                            };
                        }
                    }
                }

                settingsModel.Version = "2.5";
            }

            //ServiceBus resource group
            if (Strings.Compare(settingsModel.Version, "2.5"))
            {
                foreach (var serviceBus in settingsModel.ServiceBuses)
                {
                    // Every existing resource group on a bus is enabled; buses with no groups are
                    // left unchanged.
                    if (serviceBus.ResourceGroups != null && serviceBus.ResourceGroups.Count > 0)
                    {
                        serviceBus.ResourceGroups.ForEach(i => { i.Enabled = true; });
                    }
                }

                settingsModel.Version = "2.6";
            }

            // ServiceBus message options
            if (Strings.Compare(settingsModel.Version, "2.6"))
            {

                // A null SpecificQueues becomes an empty list; otherwise DeleteMessageOnResubmit
                // is set to false on each queue already listed.
                foreach (var serviceBus in settingsModel.ServiceBuses)
                {
                    if (serviceBus.SpecificQueues == null)
                    {
                        serviceBus.SpecificQueues = new List<ServiceBus.Models.Settings.SpecificQueue>();
                    }
                    else
                    {
                        foreach (var specificQueue in serviceBus.SpecificQueues)
                        {
                            specificQueue.DeleteMessageOnResubmit = false;
                        }
                    }

                    if (serviceBus.SpecificTopics == null)
                    {
                        serviceBus.SpecificTopics = new List<ServiceBus.Models.Settings.SpecificTopic>();
                    }

                }

                settingsModel.Version = "2.7";
            }

            // Anypoint MQ connected app
            if (Strings.Compare(settingsModel.Version, "2.7"))
            {

                // Every Anypoint MQ entry is set not to use connected-app authentication.
                foreach (var anypointQueue in settingsModel.AnypointMQs)
                {
                    anypointQueue.UseConnectedAppsAuth = false;
                }

                settingsModel.Version = "2.8";
            }

            // Anypoint MQ EU Panel
            if (Strings.Compare(settingsModel.Version, "2.8"))
            {

                // Every Anypoint MQ entry gets IsEuPanel set to false.
                foreach (var anypointQueue in settingsModel.AnypointMQs)
                {
                    anypointQueue.IsEuPanel = false;
                }

                settingsModel.Version = "2.9";
            }

            // ServiceBus TopicDefault, initializing new Defaults for Topic Filters and QueueFilters
            if (Strings.Compare(settingsModel.Version, "2.9"))
            {
                // TopicDefault is given check-any evaluation with quotas 90 and 75 and no limits
                // or time spans, while TopicSubscriptionDefault copies the bus-level evaluation,
                // quotas, limits and time spans.
                foreach (var sBus in settingsModel.ServiceBuses)
                {
                    // Setting up Topic Default values
                    sBus.TopicDefault = new Base.Models.Settings.QuotaTimeLimit()
                    {
                        EvaluationType = Base.Models.Settings.EvaluationType.CheckAny,
                        ErrorQuota = 90,
                        WarningQuota = 75
                    };

                    // Setting legacy values into new Default values.
                    sBus.TopicSubscriptionDefault = new Base.Models.Settings.QuotaTimeLimit()
                    {
                        EvaluationType = sBus.EvaluationType,
                        ErrorQuota = sBus.ErrorQuota,
                        WarningQuota = sBus.WarningQuota,
                        ErrorLimit = sBus.ErrorLimit,
                        WarningLimit = sBus.WarningLimit,
                        ErrorTimeSpan = sBus.ErrorTimeSpan,
                        WarningTimeSpan = sBus.WarningTimeSpan
                    };

                    // Each specific topic's TopicSettings copies only the evaluation type and both
                    // quotas from TopicDefault. Example: a bus with two specific topics ends with
                    // both topics set to check-any, 90 and 75.
                    foreach (var specificTopic in sBus.SpecificTopics)
                    {
                       specificTopic.TopicSettings = new Base.Models.Settings.QuotaTimeLimit()
                        {
                            EvaluationType = sBus.TopicDefault.EvaluationType,
                            ErrorQuota = sBus.TopicDefault.ErrorQuota,
                            WarningQuota = sBus.TopicDefault.WarningQuota,
                        };
                   }
                }

                // Sets percent evaluation on every ActiveMQ entry and on each of its specific
                // queues.
                settingsModel.ActiveMQs.ForEach(i => { i.EvaluationType = Base.Models.Settings.EvaluationType.Percent; });
                settingsModel.ActiveMQs.ForEach(j => j.SpecificQueues.ForEach(k => k.EvaluationType = Base.Models.Settings.EvaluationType.Percent));

                settingsModel.Version = "3.0";
            }

            // ServiceBus introducing SAS keys
            if (Strings.Compare(settingsModel.Version, "3.0"))
            {
                foreach (var sBus in settingsModel.ServiceBuses)
                {
                    // Each bus gets a new empty SASKeys list, replacing any keys already present.
                    sBus.SASKeys = new List<ServiceBus.Models.Settings.SASKeyInfo>();
                }

                settingsModel.Version = "3.1";
            }

            // These lines run on every call whatever the version, so each exclude filter list on
            // all four source kinds is non-null when the method returns; ToList gives the
            // List.ForEach used to assign it.
            settingsModel.ActiveMQs.Where(x => x.ExcludeFilters == null).ToList().ForEach(x => x.ExcludeFilters = new List<Base.Models.Settings.ExcludeFilter>());
            settingsModel.MSMQs.Where(x => x.ExcludeFilters == null).ToList().ForEach(x => x.ExcludeFilters = new List<Base.Models.Settings.ExcludeFilter>());
            settingsModel.ServiceBuses.Where(x => x.QueueExcludeFilter == null).ToList().ForEach(x => x.QueueExcludeFilter = new List<Base.Models.Settings.ExcludeFilter>());
            settingsModel.ServiceBuses.Where(x => x.TopicExcludeFilter == null).ToList().ForEach(x => x.TopicExcludeFilter = new List<Base.Models.Settings.ExcludeFilter>());
            settingsModel.AnypointMQs.Where(x => x.ExcludeFilters == null).ToList().ForEach(x => x.ExcludeFilters = new List<Base.Models.Settings.ExcludeFilter>());

            // Sets the shared DebugMode flag on every call, so it follows the Debug value of the
            // model most recently refreshed.
            DebugFlag.DebugMode = settingsModel.Debug; // Set Debug flag based on Setting.

            // The caller's instance is returned, now changed in place.
            return settingsModel;
        }
    }
}
