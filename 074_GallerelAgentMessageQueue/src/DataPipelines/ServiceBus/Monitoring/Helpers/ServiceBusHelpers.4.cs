/*
 * Gathers what the monitoring views show about an Azure Service Bus namespace and about one of its
 * topics, and returns each as an anonymous object. ServiceBusDetails resolves names from the
 * application name and runs its setup calls before reading the shared serviceBusManager field. It
 * then lists queues, topics and topic subscriptions through the admin client, filling concurrent
 * bags from parallel loops and sorting them at the end. EditServiceBusTopic instead takes its
 * option, names and subscription from LocateServiceBusOptionAndManagers, and returns that helper's
 * error object if one is set. It then merges topic runtime data with alert thresholds taken from a
 * topic-specific setting or from the defaults. Both block on asynchronous calls with
 * GetAwaiter().GetResult().
 */
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Agent.MessageQueue.ConfigurationProviders;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.ViewModels.ServicsBus;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public partial class ServiceBusHelpers
    {
        /// <summary>
        /// Returns namespace details plus sorted queue, topic and topic-subscription lists for the
        /// application; an empty or null applicationName throws ArgumentException before any Azure
        /// call is made.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public object ServiceBusDetails(ServiceBusOption sbOption, string applicationName)
        {
            string managedByAddress;

            if (string.IsNullOrEmpty(applicationName))
            {
                throw new System.ArgumentException("Invalid configuration: Application TargetEntityName cannot be null or empty.");
            }

            // managedByAddress from here on serves as the namespace name for the admin client, the
            // namespace lookup and the portal link.
            GetNamesFromApplication(applicationName, out var resourceGroup, out var subscriptionName, out managedByAddress);

            // These setup calls run before serviceBusManager is first read below, so they must
            // stay ahead of the namespace lookups.
            LoadAzureConnectionManagerAndSubscriptionManager(sbOption);

            CreateServiceBusManager(sbOption, subscriptionName);

            var sbAdmin = CreateServiceBusAdminClient(sbOption, managedByAddress);

            var sbNamespaces = serviceBusManager.GetAllNamespaces();

            // A null namespace list gives false instead of an exception; the flag is only reported
            // as IsDataValid and does not stop the later calls.
            var isNamespaceFound = sbNamespaces != null && sbNamespaces.Any(n => Libraries.Common.Generic.Strings.Compare(n.Name, managedByAddress));

            // Lists
            var queueResources = new ConcurrentBag<ListQueueViewModel>();
            // Concurrent bags are used because the parallel ForAll loops below add from several
            // threads at once.
            var topicResources = new ConcurrentBag<ListQueueViewModel>();
            var topicSubscriptionResources = new ConcurrentBag<ListQueueViewModel>();

            // Ends up as the count on success, as an empty string if the call returns null (a null
            // interpolates to nothing), or as "-" if anything throws.
            var queuesPropertiesCount = "0";
            try
            {
                var queues = GetQueuesPropertiesAsync(sbOption, sbAdmin).GetAwaiter().GetResult();
                queuesPropertiesCount = $"{queues?.Count}";
                // Parallel adds lose the source order, which is why the lists are sorted before
                // returning.
                queues?.AsParallel().ForAll(queue =>
                {
                    queueResources.Add(new ListQueueViewModel
                    {
                        Name = queue.Name,
                        LastAccessedAtDateTime = queue.AccessedAt,
                        LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, queue.Name, null, null)
                    });
                });
            }
            catch
            {
                // Any exception is swallowed; entries already added by the parallel loop stay in
                // queueResources.
                queuesPropertiesCount = "-";
            }

            // topicProperties stays "-" if listing topics throws, and topicsPropertiesCount stays
            // 0 if anything in the block throws.
            var topicProperties = "-";
            var topicsPropertiesCount = 0;

            try
            {
                var topics = GetTopicsAsync(sbOption, sbAdmin).GetAwaiter().GetResult();
                topicProperties = $"{topics.Count}";

                var topicResults = GetTopicsPropertiesAsync(sbOption, sbAdmin).GetAwaiter().GetResult();

                topicResults?.AsParallel().ForAll(topicProperty =>
                {
                    // Pairs the runtime properties with the topic of the same name; if no topic
                    // matches, GetTopicDescription receives null for it.
                    var topicModel = GetTopicDescription(topics.FirstOrDefault(s => _messageQueueHelper.Compare(s.Name, topicProperty.Name)), topicProperty);

                    topicResources.Add(new ListQueueViewModel
                    {
                        Name = topicProperty.Name,
                        LastAccessedAtDateTime = topicProperty.AccessedAt,
                        LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicModel, null)
                    });

                    // Both calls block inside the parallel loop, so each topic costs two more
                    // round trips; subsProps holds runtime properties for all subscriptions of
                    // this topic.
                    var subProperties = GetTopicSubscriptionsAsync(sbOption, managedByAddress, topicProperty.Name, false).GetAwaiter().GetResult();
                    var subsProps = sbAdmin.GetSubscriptionsRuntimePropertiesAsync(topicProperty.Name).ToListAsync().GetAwaiter().GetResult();

                    if (subProperties != null)
                    {
                        subProperties.AsParallel().ForAll(subscriptionProperty =>
                        {
                            // Matches on both topic and subscription name; a subscription with no
                            // matching runtime entry is left out of the list.
                            var subProp = subsProps.FirstOrDefault(s => Libraries.Common.Generic.Strings.Compare(s.TopicName, topicProperty.Name) && Libraries.Common.Generic.Strings.Compare(s.SubscriptionName, subscriptionProperty.SubscriptionName));

                            if (subProp != null)
                            {
                                topicSubscriptionResources.Add(new ListQueueViewModel
                                {
                                    Name = subProp.TopicName + "/" + subProp.SubscriptionName,
                                    LastAccessedAtDateTime = subProp.AccessedAt,
                                    LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicModel, new SubscriptionDescription
                                    {
                                        Name = subProp.SubscriptionName
                                    })
                                });
                            }
                        });
                    }
                });

                // Counted once all parallel passes have finished.
                topicsPropertiesCount = topicResources.Count;
            }
            catch
            {
                // Nothing
            }

            // Read outside the try, so it counts whatever subscriptions were added even when the
            // topic block failed part way.
            var topicSubscriptionCount = topicSubscriptionResources.Count;

            // Fetched again here for the location, creation and update times, SKU and tags
            // reported below.
            var resource = serviceBusManager.GetNamespace(managedByAddress);

            // Orders oldest access time first and breaks ties by name, e.g. two entries with the
            // same time come out "a" before "b".
            List<ListQueueViewModel> SortDateTimeOffSetThenByName(IEnumerable<ListQueueViewModel> col)
            {
                return col.OrderBy(t => t.LastAccessedAtDateTime).ThenBy(t => t.Name).ToList();
            }

            return new
            {
                IsDataValid = isNamespaceFound,
                sbSubscriptionName = managedByAddress,
                resourceGroup,
                subscriptionName,
                subscriptionId = sbOption.SubscriptionId,
                clientId = sbOption.ClientId,
                enviroment = sbOption.Description,
                azureTenant = sbOption.TenantId,
                queuesProperties = queuesPropertiesCount,
                topicsProperties = topicProperties,
                serviceBusLocation = GetLocationDisplayName(sbOption, resource.Location),
                serviceBusCreate = resource.Properties.CreatedAt.ToString("u"),
                serviceBusCreateAbsolute = resource.Properties.CreatedAt.ToString(),
                serviceBusUpdate = resource.Properties.UpdatedAt.ToString("u"),
                serviceBusUpdateAbsolute = resource.Properties.UpdatedAt.ToString(),
                href = $"https://portal.azure.com/#resource/subscriptions/{sbOption.SubscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{managedByAddress}",
                serviceBusSku = resource.SKU.Name,
                agentName = sbOption.Name,
                serviceBusTags = GetTags2(resource.Tags),
                queueResources = SortDateTimeOffSetThenByName(queueResources),
                topicResources = SortDateTimeOffSetThenByName(topicResources),
                topicSubscriptionResources = SortDateTimeOffSetThenByName(topicSubscriptionResources),
                topicsPropertiesCount,
                topicSubscriptionCount
            };
        }

        /// <summary>
        /// Returns the topic's runtime details, its alert thresholds and its subscriptions for the
        /// edit or details view; editMode only changes the label returned.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public object EditServiceBusTopic(string resourceName, string applicationName, bool editMode, List<ServiceBusOption> serviceBusOptions)
        {
            var locateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
            // On a lookup failure the helper's error object is returned as is, so callers receive
            // a differently shaped object.
            if (locateResult.Error != null)
            {
                return locateResult.Error;
            }

            var sbOption = locateResult.ServiceBusOption;
            var sbSubscriptionName = locateResult.SubscriptionName;
            var resourceGroup = locateResult.ResourceGroup;
            var managedByAddress = locateResult.NamespaceName;
            var subscription = locateResult.AzureSubscription;

            // A specific setting must match both topic name and namespace; the first match wins,
            // and a null SpecificTopics list falls back to the defaults.
            var specificTopic = sbOption.SpecificTopics?.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, resourceName) && _messageQueueHelper.Compare(q.ServiceBusName, managedByAddress));

            var metricsTopic = sbOption.TopicDefault;
            var metricsSubscriptionTopic = sbOption.TopicSubscriptionDefault;
            var isDefaultMetrics = true;

            // The specific entry supplies the subscription thresholds itself, and its
            // TopicSettings supply the topic thresholds.
            if (specificTopic != null)
            {
                isDefaultMetrics = false;
                metricsSubscriptionTopic = specificTopic;
                metricsTopic = specificTopic.TopicSettings;
            }

            var resource = serviceBusManager.GetNamespace(managedByAddress);

            var c = CreateServiceBusAdminClient(sbOption, managedByAddress);

            var resourceGroups = subscriptionsManager.GetResourceGroup(subscription.SubscriptionId, resourceGroup);

            // The topic description and its runtime properties are fetched separately by name and
            // merged by GetTopicDescription.
            var topic = GetTopicAsync(c, resourceName).GetAwaiter().GetResult();
            var topicProperties = GetTopicPropertiesByName(c, resourceName).GetAwaiter().GetResult();

            var metricTopic = GetTopicDescription(topic, topicProperties);

            // Uses the name from the fetched topic, not resourceName, so the subscriptions follow
            // the name the server returned.
            var subscriptions = GetTopicSubscriptionsModelAsync(sbOption, managedByAddress, topic.Name, true).GetAwaiter().GetResult();

            return new
            {
                isDefaultMetrics,
                IsDataValid = true,
                agentName = sbOption.Name,
                resourceName,
                resourceType = "Service Bus Topic",
                href = LinkToAzurePortal(applicationName, sbOption, null, metricTopic, null),
                azureTenant = sbOption.TenantId,
                subscriptionId = sbOption.SubscriptionId,
                sbOptionSubName = sbSubscriptionName,
                enviroment = sbOption.Description,
                resourceGroup,
                serviceBusLocation = GetLocationDisplayName(sbOption, resource.Location),
                serviceBusInstance = managedByAddress,
                enableOrdering = metricTopic.SupportOrdering,
                accessedAt = metricTopic.AccessedAt.ToString("u"),
                accessedAtDate = metricTopic.AccessedAt.DateTime.ToString(),
                createdAt = metricTopic.CreatedAt.ToString("u"),
                createdAtDate = metricTopic.CreatedAt.DateTime.ToString(),
                updatedAt = metricTopic.UpdatedAt.ToString("u"),
                updatedAtDate = metricTopic.UpdatedAt.DateTime.ToString(),
                sizeInBytes = Libraries.Common.Generic.Doubles.ConvertByteSizeToString(metricTopic.SizeInBytes, 1),
                topicEnablePartitioning = metricTopic.EnablePartitioning,
                topicEnableBatchedOperations = metricTopic.EnableBatchedOperations,
                topicMaxSizeInMegabytes = metricTopic.MaxSizeInMegabytes,
                topicSubscriptionCount = metricTopic.SubscriptionCount,
                topicRequiresDuplicateDetection = metricTopic.RequiresDuplicateDetection,
                status = metricTopic.Status,
                statusIcon = metricTopic.StatusIcon,
                editMode = editMode ? "Edit" : "Details",
                selectedEvaluationType = _messageQueueHelper.GetEvaluationTypeText(metricsTopic.EvaluationType),
                metrics = new
                {
                    IsDataValid = true,
                    description = metricTopic.Description,
                    evaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                    {
                        EvaluationType.None,
                        EvaluationType.Percent
                    }, metricsTopic.EvaluationType),
                    topicWarning = metricsTopic.WarningQuota,
                    topicError = metricsTopic.ErrorQuota,
                    subscriptionWarningTime = metricsSubscriptionTopic.WarningTimeSpan,
                    subscriptionErrorTime = metricsSubscriptionTopic.ErrorTimeSpan,
                    subscriptionWarningCount = metricsSubscriptionTopic.WarningLimit,
                    subscriptionErrorCount = metricsSubscriptionTopic.ErrorLimit,
                    subscriptionWarningQuota = metricsSubscriptionTopic.WarningQuota,
                    subscriptionErrorQuota = metricsSubscriptionTopic.ErrorQuota,
                    subscriptionEvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                    {
                        EvaluationType.None,
                        EvaluationType.Fixed,
                        EvaluationType.Percent,
                        EvaluationType.ComesFirst
                    }, metricsSubscriptionTopic.EvaluationType)
                },
                subscriptions = subscriptions.Select(s => new
                {
                    Name = s.Name,
                    Icon = s.StatusIcon,
                    Status = s.Status
                }).OrderBy(s => s.Name).ToList()
            };
        }
    }
}
