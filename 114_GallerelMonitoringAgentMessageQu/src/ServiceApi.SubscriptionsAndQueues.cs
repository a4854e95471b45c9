/*
 * Two request handlers of the service API write monitoring thresholds for a Service Bus topic
 * subscription or queue into the remote configuration model, then persist it. Each splits the
 * application name into subscription id, resource group and namespace with ServiceBusHelper. Each
 * then asks TryLocateServiceBusOptionsFromSettingModel for the matching ServiceBusOption and
 * returns that method's error response unchanged when it gives one. The JSON body is deserialized
 * into QueueThresholds and copied onto an existing entry, or onto a new entry appended to the
 * configuration lists. SaveSettingsAndClearCache runs only after the model has been changed, and
 * the caller's collection then gets a status item and is returned through Response_Ok.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.Libraries.Azure.Connections;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    ///     The service API class.
    /// </summary>
    public partial class ServiceApi
        : MonitoringAgentServiceApiBase,
            Base.Contracts.IMessageQueueContract,
            IMonitorAgentService,
            IBaseContract
    {
        /// <summary>
        /// Adds or updates the thresholds of one topic subscription. resourceName carries both the
        /// topic and the subscription name, which GetTopicSubscriptionPathName splits apart. When
        /// the topic is not yet listed for that namespace, the topic and its subscription are
        /// created together.
        /// </summary>
        private ApiCollection SaveTopicSubscription(string resourceName, string applicationName, RemoteConfigurationSettingsModel settingsModel, Collection collection, string data)
        {
            // Deserialized before any lookup, so a malformed body fails here even when the
            // configuration lookup would have rejected the call; the string time spans are parsed
            // only where they are copied below.
            var specificTopicSubscriptionThresholds = JsonConvert.DeserializeObject<ServiceBus.Models.Data.QueueThresholds>(data);

            // The three out values are the keys used below: subscription id and resource group
            // pick the ServiceBusOption, and the namespace name selects the topic within it.
            ServiceBusHelper.GetNamesFromApplication(applicationName, out string subscriptionId, out string resourceGroupName, out string namespaceName);

            // First, try to locate the correct ServiceBusOptions
            ApiCollection apiCollectionError =
                this.TryLocateServiceBusOptionsFromSettingModel(
                    settingsModel,
                    subscriptionId,
                    resourceGroupName,
                    out ServiceBusOption serviceBusOptions);

            // A non-null result is already a complete error response, so it is passed back as is
            // and nothing is saved.
            if (apiCollectionError != null)
            {
                return apiCollectionError;
            }

            ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

            // A null option with no error response from the locator is reported as a 400 asking
            // the client to refresh, and the configuration is left unchanged.
            if (serviceBusOptions == null)
            {
                return this.Response_BadRequest(
                    "400",
                    "Bad Request",
                    $"There is an issue matching the existing configuration. Please refresh and try the operation again shortly, as someone may have recently made changes to the configuration.",
                    null);
            }

            // Topics are matched on both topic name and namespace name, so the same topic name
            // under two namespaces gives two separate entries.
            var specificTopic = serviceBusOptions.SpecificTopics.FirstOrDefault(
                    q => q.TopicName.Compare(topicName, true) && q.ServiceBusName.Compare(namespaceName, true));

            if (specificTopic != null)
            {
                // Within the topic, the subscription is found by topic and subscription name; a
                // match keeps its stored names and only its threshold fields are overwritten.
                SpecificTopicSubscription specificTopicSubscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(
                    spSub => spSub.TopicName.Compare(topicName, true) && spSub.SubscriptionName.Compare(topicSubscriptionName, true));

                if (null != specificTopicSubscription)
                {
                    specificTopicSubscription.Description = specificTopicSubscriptionThresholds.Description;
                    specificTopicSubscription.DeleteMessageOnResubmit = specificTopicSubscriptionThresholds.DeleteMessageOnResubmit;
                    // TimeSpan.Parse takes strings such as "00:05:00" (five minutes) and throws on
                    // a null or malformed value. The exception leaves this method before the save,
                    // though the fields assigned above are already changed on the model.
                    specificTopicSubscription.WarningTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.WarningTimeSpan);
                    specificTopicSubscription.ErrorTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.ErrorTimeSpan);
                    specificTopicSubscription.WarningLimit = specificTopicSubscriptionThresholds.WarningLimit;
                    specificTopicSubscription.ErrorLimit = specificTopicSubscriptionThresholds.ErrorLimit;
                    specificTopicSubscription.EvaluationType = specificTopicSubscriptionThresholds.EvaluationType;
                    specificTopicSubscription.ErrorQuota = specificTopicSubscriptionThresholds.ErrorQuota;
                    specificTopicSubscription.WarningQuota = specificTopicSubscriptionThresholds.WarningQuota;
                }
                else
                {
                    // When no subscription matches, a new one is appended to the existing topic,
                    // taking its names from the request and its thresholds from the body.
                    specificTopic.SpecificTopicSubscriptions.Add(
                        new SpecificTopicSubscription
                        {
                            ServiceBusName = namespaceName,
                            TopicName = topicName,
                            SubscriptionName = topicSubscriptionName,

                            // Simple transformation works here...
                            Description = specificTopicSubscriptionThresholds.Description,
                            DeleteMessageOnResubmit = specificTopicSubscriptionThresholds.DeleteMessageOnResubmit,
                            WarningTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.WarningTimeSpan),
                            ErrorTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.ErrorTimeSpan),
                            EvaluationType = specificTopicSubscriptionThresholds.EvaluationType,
                            WarningLimit = specificTopicSubscriptionThresholds.WarningLimit,
                            ErrorLimit = specificTopicSubscriptionThresholds.ErrorLimit,
                            WarningQuota = specificTopicSubscriptionThresholds.WarningQuota,
                            ErrorQuota = specificTopicSubscriptionThresholds.ErrorQuota
                        });
                }
            }
            else
            {
                // Create a new topic holding the subscription
                serviceBusOptions.SpecificTopics.Add(
                    new SpecificTopic
                    {
                        TopicName = topicName,
                        ServiceBusName = namespaceName,
                        Description = string.Empty,
                        ErrorQuota = serviceBusOptions.TopicDefault.ErrorQuota,
                        WarningQuota = serviceBusOptions.TopicDefault.WarningQuota,
                        EvaluationType = serviceBusOptions.TopicDefault.EvaluationType,
                        SpecificTopicSubscriptions = new List<SpecificTopicSubscription>
                        {
                            new SpecificTopicSubscription
                            {
                                // The subscription inside the new topic takes every threshold from
                                // the request body. The topic itself gets an empty description and
                                // its quotas and evaluation type from TopicDefault.
                                ServiceBusName = namespaceName,
                                TopicName = topicName,
                                SubscriptionName = topicSubscriptionName,
                                Description = specificTopicSubscriptionThresholds.Description,
                                DeleteMessageOnResubmit = specificTopicSubscriptionThresholds.DeleteMessageOnResubmit,
                                WarningTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(specificTopicSubscriptionThresholds.ErrorTimeSpan),
                                EvaluationType = specificTopicSubscriptionThresholds.EvaluationType,
                                WarningLimit = specificTopicSubscriptionThresholds.WarningLimit,
                                ErrorLimit = specificTopicSubscriptionThresholds.ErrorLimit,
                                WarningQuota = specificTopicSubscriptionThresholds.WarningQuota,
                                ErrorQuota = specificTopicSubscriptionThresholds.ErrorQuota
                            }
                        }
                    });
            }

            // Do some sorting...
            serviceBusOptions.SpecificTopics = serviceBusOptions.SpecificTopics.OrderBy(sq => sq.ServiceBusName).ThenBy(sq => sq.TopicName).ToList();

            // Saved only after the topic list has been replaced by its sorted copy, so the stored
            // order is namespace name, then topic name; for example, nsA/zeta comes before
            // nsB/alpha. This happens on update and add alike.
            this.SaveSettingsAndClearCache(settingsModel, false);

            // The response carries no data about the saved entry, only StatusOk set to true,
            // appended to the items of the collection the client sent.
            var executedActionMessage = new ExecutedActionMessage
            {
                StatusOk = true
            };

            collection.Items.Add(new Item
            {
                Data = executedActionMessage
            });

            // The same collection object received from the caller is returned, now holding the
            // status item in addition to any items it already had.
            return this.Response_Ok(collection);
        }

        /// <summary>
        ///     Saves the queue to JSON Configuration.
        /// </summary>
        /// <param name="resourceName">Name of the Queue to save.</param>
        /// <param name="applicationName">        Name of the application to save, together with Queue name.</param>
        /// <param name="settingsModel">          MonitoringAgent RemoteConfiguration JSON Document.</param>
        /// <param name="collection">           Request model from client.</param>
        /// <param name="data">                 Serialized Data model</param>
        /// <returns>Success or Failure.</returns>
        private ApiCollection SaveQueue(string resourceName, string applicationName, RemoteConfigurationSettingsModel settingsModel, Collection collection, string data)
        {
            // Unlike SaveTopicSubscription, the names are resolved and the options located before
            // the body is deserialized, and resourceName is the queue name itself with no
            // splitting.
            ServiceBusHelper.GetNamesFromApplication(applicationName, out string subscriptionId, out string resourceGroup, out string namespaceName);

            ApiCollection servicebusApiCollectionError =
                this.TryLocateServiceBusOptionsFromSettingModel(
                    settingsModel,
                    subscriptionId,
                    resourceGroup,
                    out ServiceBusOption serviceBusOption);

            // Any error from the locator ends the call here, before the body is read.
            if (servicebusApiCollectionError != null)
            {
                return servicebusApiCollectionError;
            }

            // The queue body uses the same QueueThresholds type as topic subscriptions; its
            // SubscriptionId is used only when a new queue has to be added.
            var queueInfo = JsonConvert.DeserializeObject<ServiceBus.Models.Data.QueueThresholds>(data);

            // We have found the correct ResourceGroupName here now
            // Locate the queue from the Resource Group and NameSpace
            // Try locate Queue that exists...
            var specificQueue = serviceBusOption.SpecificQueues.FirstOrDefault(
                q => string.Compare(q.QueueName, resourceName, true) == 0
                && string.Compare(q.ServiceBusName, namespaceName, true) == 0);

            // An existing queue is updated in place and the list is not re-sorted; only the add
            // path below sorts.
            if (specificQueue != null)
            {
                // Rewrites the name with the requested value. Because the match ignores case, only
                // the letter case can change.
                specificQueue.QueueName = resourceName;
                specificQueue.Description = queueInfo.Description;
                specificQueue.DeleteMessageOnResubmit = queueInfo.DeleteMessageOnResubmit;
                // Both time spans are parsed here. A bad value throws before anything is saved,
                // but after QueueName, Description and DeleteMessageOnResubmit have already been
                // overwritten.
                specificQueue.WarningTimeSpan = TimeSpan.Parse(queueInfo.WarningTimeSpan);
                specificQueue.ErrorTimeSpan = TimeSpan.Parse(queueInfo.ErrorTimeSpan);
                specificQueue.WarningLimit = queueInfo.WarningLimit;
                specificQueue.ErrorLimit = queueInfo.ErrorLimit;
                specificQueue.WarningQuota = queueInfo.WarningQuota;
                specificQueue.ErrorQuota = queueInfo.ErrorQuota;
                specificQueue.EvaluationType = queueInfo.EvaluationType;
            }
            else
            {
                // A new queue is not added to the serviceBusOption located above. It goes to the
                // first ServiceBus entry whose subscription id matches the SubscriptionId from the
                // body and which has a resource group named exactly as the one from the
                // application name.
                foreach (ServiceBusOption serviceBusOptionFromModel in settingsModel.ServiceBuses)
                {
                    // The subscription id for this match comes from the deserialized body, not
                    // from the application name used for the lookup above.
                    if (serviceBusOptionFromModel.SubscriptionId.Compare(queueInfo.SubscriptionId, true))
                    {
                        // This resource group test uses ==, an ordinal, case-sensitive comparison,
                        // unlike the other name matches here.
                        if (serviceBusOptionFromModel.ResourceGroups.Any(rg => rg.Name == resourceGroup))
                        {
                            serviceBusOptionFromModel.SpecificQueues.Add(
                                new SpecificQueue
                                {
                                    QueueName = resourceName,
                                    ServiceBusName = namespaceName,
                                    Description = queueInfo.Description,
                                    DeleteMessageOnResubmit = queueInfo.DeleteMessageOnResubmit,
                                    WarningTimeSpan = TimeSpan.Parse(queueInfo.WarningTimeSpan),
                                    ErrorTimeSpan = TimeSpan.Parse(queueInfo.ErrorTimeSpan),
                                    WarningLimit = queueInfo.WarningLimit,
                                    ErrorLimit = queueInfo.ErrorLimit,
                                    WarningQuota = queueInfo.WarningQuota,
                                    ErrorQuota = queueInfo.ErrorQuota,
                                    EvaluationType = queueInfo.EvaluationType,
                                });

                            // Do some sorting...
                            serviceBusOptionFromModel.SpecificQueues = serviceBusOptionFromModel.SpecificQueues.OrderBy(sq => sq.ServiceBusName).ThenBy(sq => sq.QueueName).ToList();

                            // Stops at the first matching entry so the queue is added only once,
                            // even if several entries qualify.
                            break;
                        }
                    }
                }
            }

            // Runs on both the update and add paths; when the loop above found no matching entry,
            // nothing was added, yet the model is still saved and success is still returned.
            this.SaveSettingsAndClearCache(settingsModel, false);

            var executedActionMessage = new ExecutedActionMessage
            {
                StatusOk = true
            };

            collection.Items.Add(new Item
            {
                Data = executedActionMessage
            });

            // Returns the caller's collection with the added status item, the same way
            // SaveTopicSubscription does.
            return this.Response_Ok(collection);
        }
    }
}
