/*
 * Builds the Service Bus view data that the monitoring pages read: subscription descriptions, the
 * subscription's resource groups, tag lists, location names and Azure portal links.
 * ServiceBusDetails is the main path. It splits an application name of the form
 * subscription/resourceGroup/namespace, prepares the managers and the admin client, then reads
 * queues, topics and topic subscriptions in parallel into concurrent bags. The rest of the class
 * is small helpers it calls along the way. Failures while listing queues or topics are caught, so
 * the result can still be built from whatever was collected.
 */
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.ViewModels.ServicsBus;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Models.Generic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Helper class for Service Bus monitoring operations.
    /// </summary>
    public partial class ServiceBusHelper : IServiceBusHelper
    {
        /// <summary>
        /// Updates the description for subscription.
        /// </summary>
        /// <param name="specificTopic">The specific topic.</param>
        /// <param name="sbr">The SBR.</param>
        /// <param name="resource">The resource.</param>
        /// <param name="topic">The topic.</param>
        public void UpdateDescriptionForSubscription(SpecificTopic specificTopic, SubscriptionDescription sbr, Resource resource, TopicProperties topic)
        {
            // Any exception in this method is logged as a warning and not rethrown, so
            // resource.Description is left unchanged on failure.
            try
            {
                // With no SpecificTopic configured, nothing is written and the resource keeps its
                // existing description.
                if (specificTopic != null)
                {
                    // The topic-level description is the default; a matching subscription entry
                    // below replaces it.
                    var description = specificTopic.Description;
                    if (specificTopic.SpecificTopicSubscriptions != null)
                    {
                        // The entry must match both the topic name and the subscription name; when
                        // several entries match, only the first counts.
                        var spSub = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => spSub.TopicName.Compare(topic.Name, true) && spSub.SubscriptionName.Compare(sbr.Name, true));

                        if (spSub != null)
                        {
                            description = spSub.Description;
                        }
                    }
                    // When Azure holds its own subscription description, both texts are combined,
                    // Azure's first; otherwise only the configured text is used.
                    if (!string.IsNullOrEmpty(sbr.Description))
                    {
                        resource.Description = $"Azure Subscription Description: {sbr.Description} \nGallerel Subscription Description :{description}";
                    }
                    else
                    {
                        resource.Description = $"Gallerel Subscription Description: {description}";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Failed to set description for Topic Subscription: '{sbr.Name}' in Topic: '{topic.Name}'");
            }
        }

        /// <summary>
        /// Creates the monitored resource groups details.
        /// </summary>
        /// <param name="configurationSubscription">The configuration subscription.</param>
        /// <param name="azureSubscription">The azure subscription.</param>
        /// <param name="azureResourceGroups">The azure resource groups.</param>
        /// <returns></returns>
        public ResourceGroupViewModel CreateMonitoredResourceGroupsDetails(ServiceBusOption configurationSubscription, Subscription azureSubscription, System.Collections.Generic.List<ResourceGroup> azureResourceGroups)
        {
            // Copies the Azure subscription's identity, state and policies into the view model;
            // the resource group list is filled by the two loops below.
            var resourceGroup = new ResourceGroupViewModel
            {
                TenantId = azureSubscription.TenantId,
                SubscriptionId = azureSubscription.SubscriptionId,
                SubscriptionName = azureSubscription.DisplayName,
                DisplayName = azureSubscription.DisplayName,
                Sort = Order.DESC,
                LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{azureSubscription.SubscriptionId}/",
                Status = azureSubscription.State,
                StatusIcon = _messageQueueHelper.GetEnabledDisabledIcon(azureSubscription.State),
                StateIsDisabled = _messageQueueHelper.Compare(azureSubscription.State, "Disabled"),
                AuthorizationSource = azureSubscription.AuthorizationSource.Replace("RoleBased", "Role based"), //https://learn.microsoft.com/en-us/rest/api/resources/subscriptions/get?view=rest-resources-2021-01-01&tabs=HTTP#authorizationsource
                SubscriptionPolicies = new SubscriptionPoliciesViewModel
                {
                    LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
                    QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
                    SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
                }
            };

            // Add all Azure resource groups.
            foreach (var rgExists in azureResourceGroups)
            {
                // Each Azure group starts as unmonitored and present; the configuration check
                // below may mark it monitored.
                var monitoredResourceGroup = new MonitoredResourceGroup
                {
                    DisplayName = rgExists.Name,
                    IsMonitored = false,
                    IsMissing = false
                };

                resourceGroup.ResourceGroups.Add(monitoredResourceGroup);

                // Takes the first configured entry with the same name, whether or not it is
                // enabled; its description is used only when the check below passes.
                var configuredResourceGroup = configurationSubscription.ResourceGroups.FirstOrDefault(rg => _messageQueueHelper.Compare(rgExists.Name, rg.Name));

                // A group is monitored only if some configured entry with its name is enabled. The
                // Description comes from the first name match, which can be a different entry when
                // the configuration lists the same name twice.
                if (configurationSubscription.ResourceGroups.Any(rg => _messageQueueHelper.Compare(rgExists.Name, rg.Name) && rg.Enabled == true))
                {
                    monitoredResourceGroup.IsMonitored = true;
                    monitoredResourceGroup.Description = configuredResourceGroup.Description;
                }
            }

            // Add all configured resource groups that are missing in Azure
            foreach (var configuredResourceGroup in configurationSubscription.ResourceGroups)
            {
                // Configured groups that Azure no longer reports are added as missing and keep
                // their configured Enabled flag. For example, Azure {a, b} with configuration {b
                // enabled, c disabled} gives a unmonitored, b monitored, and c missing and
                // unmonitored.
                if (!azureResourceGroups.Any(rg => _messageQueueHelper.Compare(configuredResourceGroup.Name, rg.Name)))
                {
                    resourceGroup.ResourceGroups.Add(new MonitoredResourceGroup
                    {
                        DisplayName = configuredResourceGroup.Name,
                        IsMonitored = configuredResourceGroup.Enabled,
                        IsMissing = true,
                        Description = configuredResourceGroup.Description
                    });
                }
            }

            // Ordinal sorting is case-sensitive, so "RG-b" comes before "rg-a" because 'R' sorts
            // before 'r'.
            resourceGroup.ResourceGroups?.Sort((rg1, rg2) => String.Compare(rg1.DisplayName, rg2.DisplayName, StringComparison.Ordinal));

            return resourceGroup;
        }

        /// <summary>
        /// Links to portal.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public string LinkToAzurePortalResourceGroup(string subscriptionId, string resourceName)
        {
            // Builds the portal link for a resource group from its subscription id and group name;
            // neither value is escaped.
            return $"https://portal.azure.com/#resource/subscriptions/{subscriptionId}/resourceGroups/{resourceName}/";
        }

        /// <summary>
        /// Returns the resource tags.
        /// </summary>
        /// <param name="tags">The tags.</param>
        /// <returns></returns>
        public System.Collections.Generic.List<APITag> GetTags2(System.Collections.Generic.Dictionary<string, string> tags)
        {
            try
            {
                // Null or empty tag dictionaries give an empty list instead of throwing.
                if (tags == null || tags.Count == 0) return [];

                // Keys containing "hidden-link" are dropped with a case-sensitive match. The rest
                // are sorted by key in descending order, so keys "app" and "env" come out as env,
                // app.
                return tags
                    .Where(t => !t.Key.Contains("hidden-link"))
                    .OrderByDescending(t => t.Key)
                    .Select(t => new APITag
                    {
                        TagName = t.Key,
                        DisplayName = t.Value
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any failure becomes a single tag named "ERROR" that carries the exception
                // message, so the caller always receives a list.
                List<APITag> result = [new ()
                {
                    TagName = "ERROR",
                    DisplayName = ex.Message
                }];
               
                return result;
            }
        }

        /// <summary>
        /// Gets the display name of a location from the subscription.
        /// </summary>
        /// <param name="sbOption">The service bus configuration.</param>
        /// <param name="locationName">Name of the location.</param>
        /// <returns>The display name of the location, or the original name if not found.</returns>
        public string GetLocationDisplayName(ServiceBusOption sbOption, string locationName)
        {
            try
            {
                // When SubscriptionsManager is null, locations is null and the raw location name
                // is returned unchanged.
                var locations = this.SubscriptionsManager?.ListLocations(sbOption.SubscriptionId);
                if (locations == null) return locationName;

                // Matches on the internal location name and returns the friendly DisplayName; if
                // nothing matches, the input name is returned.
                var location = locations.FirstOrDefault(l => _messageQueueHelper.Compare(l.Name, locationName));
                return location?.DisplayName ?? locationName;
            }
            catch (Exception ex)
            {
                // Lookup errors are logged and not rethrown, so a location problem never stops the
                // caller from building its result.
                _logger?.LogWarning(ex, $"Failed to get display name for location '{locationName}': {ex.Message}");
                return locationName;
            }
        }

        /// <summary>
        /// Gets the name of the subscription from application name.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns></returns>
        public string GetSubscriptionNameFromApplicationName(string applicationName)
        {
            // Split the string based on '/'
            var parts = applicationName.Split('/');

            // Return first
            return parts.ElementAtOrDefault(0);
        }

        /// <summary>
        /// Splits "sub/rg/ns" into sub, rg and ns. Any missing segment comes back null, so "sub/rg"
        /// gives a null namespace name. A null applicationName throws on Split.
        /// </summary>
        public void GetNamesFromApplication(string applicationName, out string subscriptionName, out string resourceGroup, out string namespaceName)
        {
            // Split the string based on '/'
            var parts = applicationName.Split('/');

            // Return the first three parts
            subscriptionName = parts.ElementAtOrDefault(0);
            // Segments past the third are ignored.
            resourceGroup = parts.ElementAtOrDefault(1);
            namespaceName = parts.ElementAtOrDefault(2);
        }

        /// <summary>
        /// Converts back to an Azure compatibel queuename or topic name
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string ToOriginalNameWithTilde(string source)
        {
            // Rejects null or empty names with an ArgumentNullException before any replacement is
            // attempted.
            if (String.IsNullOrEmpty(source))
            {
                throw new ArgumentNullException("source");
            }

            // Replace '/' with '~'
            if (source.Contains("/"))
            {
                // Every '/' is replaced, so "orders/eu" becomes "orders~eu".
                return source.Replace("/", "~");
            }
            return source;
        }

        /// <summary>
        /// Links to azure portal.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="sbOption">The service bus option.</param>
        /// <param name="path">The path.</param>
        /// <param name="topic">The topic.</param>
        /// <returns></returns>
        public string LinkToAzurePortal(string applicationName, ServiceBusOption sbOption, string path = null, TopicDescription topic = null, SubscriptionDescription topicSub = null)
        {
            // Only the resource group and namespace segments are needed; the subscription id comes
            // from sbOption.
            GetNamesFromApplication(applicationName, out _, out var resourceGroup, out var namespaceName);

            var linkAzurePrefix = $"https://portal.azure.com/#resource/subscriptions/{sbOption.SubscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/";

            // A queue path takes priority over topic arguments, so when path is set the topic and
            // subscription are ignored.
            if (!string.IsNullOrEmpty(path)) return linkAzurePrefix + $"queues/" + ToOriginalNameWithTilde(path) + "/overview";

            if (topic != null)
            {
                if (topicSub != null)
                {
                    // The topic name goes through the tilde conversion, but the subscription name
                    // is inserted as it is.
                    return $"{linkAzurePrefix}topics/{ToOriginalNameWithTilde(topic.Name)}/subscriptions/{topicSub.Name}/overview";
                }

                return linkAzurePrefix + $"topics/" + ToOriginalNameWithTilde(topic.Name) + "/overview";
            }

            // With no queue or topic given, the link points at the namespace itself.
            return linkAzurePrefix;
        }

        /// <summary>
        /// Get Azure Service Bus Namespace details
        /// </summary>
        /// <param name="sbOption">The service bus option.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns></returns>
        public object ServiceBusDetails(ServiceBusOption sbOption, string applicationName)
        {
            // The application name supplies the subscription, resource group and namespace, so
            // without it no lookup can be done.
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new ArgumentException("Invalid configuration: Application TargetEntityName cannot be null or empty.");
            }

            GetNamesFromApplication(applicationName, out var subscriptionName, out var resourceGroup, out var namespaceName);

            // These setup calls run before serviceBusManager is read below; GetLocationDisplayName
            // later reads SubscriptionsManager.
            LoadAzureConnectionManagerAndSubscriptionManager(sbOption);

            CreateServiceBusManager(sbOption, resourceGroup);

            // Get the administration client
            var sbAdmin = CreateServiceBusAdminClient(sbOption, namespaceName);

            // A null namespace list counts the namespace as not existing instead of throwing.
            var namespaces = this.serviceBusManager.GetAllNamespaces();

            var namespaceExists = namespaces != null && namespaces.Any(n => Strings.Compare(n.Name, namespaceName));

            // Holds the queue count as text. It stays "0" until queues are read and becomes "-" if
            // reading them fails.
            var timeToLiveQueuesInMinutes = "0";
            // A ConcurrentBag is used because ForAll adds items from several threads at once.
            var queueResources = new ConcurrentBag<ListQueueViewModel>();

            try
            {
                // Get all queues from the Service Bus Namespace
                var queuesProperties = GetQueuesPropertiesAsync(sbOption, sbAdmin).Result;

                // When queuesProperties is null the interpolation produces an empty string.
                timeToLiveQueuesInMinutes = $"{queuesProperties?.Count}";

                if (queuesProperties != null)
                {
                    // Each queue becomes a row with its own portal link; insertion order is
                    // arbitrary, and the rows are sorted only when the result is built.
                    queuesProperties.AsParallel().ForAll(queue =>
                    {
                        queueResources.Add(new ListQueueViewModel
                        {
                            Name = queue.Name,
                            LastAccessedAtDateTime = queue.AccessedAt,

                            LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, queue.Name)
                        });
                    });
                }
            }
            catch
            {
                // Any failure, including one partway through the parallel loop, shows "-" while
                // keeping the rows already added.
                timeToLiveQueuesInMinutes = "-";
            }

            // Holds the topic count as text. It stays "-" if GetTopicsAsync fails before the count
            // is set.
            var timeToLiveTopicsInMinutes = "-";

            // All topics
            var topicResources = new ConcurrentBag<ListQueueViewModel>();

            // All subscriptions across all topics
            var topicSubscriptionResources = new ConcurrentBag<ListQueueViewModel>();

            // Stays 0 if topic processing throws before the count line at the end of the try block
            // is reached.
            var topicsPropertiesCount = 0;
            var topicSubscriptonsPropertiesCount = 0;

            // Topic descriptions and topic properties are read separately, then paired by name
            // inside the parallel loop.
            try
            {
                // .Result blocks the calling thread until the asynchronous listing completes.
                var topics = GetTopicsAsync(sbOption, sbAdmin).Result;
                timeToLiveTopicsInMinutes = $"{topics.Count}";

                var topicsProperties = GetTopicsPropertiesAsync(sbOption, sbAdmin).Result;
                if (topicsProperties != null)
                {
                    topicsProperties.AsParallel().ForAll(topicProperty =>
                    {
                        // Pairs the topic's description with its properties by name, and the
                        // resulting model feeds both topic and subscription links.
                        var topicModel = GetTopicDescription(topics.FirstOrDefault(s => _messageQueueHelper.Compare(s.Name, topicProperty.Name)), topicProperty);

                        // For all topics
                        topicResources.Add(new ListQueueViewModel
                        {
                            Name = topicProperty.Name,
                            LastAccessedAtDateTime = topicProperty.AccessedAt,

                            LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicModel)
                        });

                        // Runs once per topic inside the parallel loop, so topics fetch their
                        // subscriptions at the same time.
                        var subscriptionsProperties = GetTopicSubscriptionsAsync(sbOption, namespaceName, topicProperty.Name, false).Result;

                        // Reads the runtime properties, which carry AccessedAt, for every
                        // subscription of this topic so they can be matched by name below.
                        var subsRtProps = sbAdmin.GetSubscriptionsRuntimePropertiesAsync(topicProperty.Name).ToListAsync().Result;

                        if (subscriptionsProperties != null)
                        {
                            subscriptionsProperties.AsParallel().ForAll(subscriptionProperty =>
                            {
                                // Needs both the topic name and the subscription name to match; a
                                // subscription with no runtime entry gets no row.
                                var subscriptionTask = subsRtProps.FirstOrDefault(s => Strings.Compare(s.TopicName, topicProperty.Name) && Strings.Compare(s.SubscriptionName, subscriptionProperty.SubscriptionName));

                                // Each row is named "topic/subscription", so subscriptions with
                                // the same name under different topics stay distinct.
                                if (subscriptionTask != null)
                                {
                                    // For all subscriptions across all topics
                                    topicSubscriptionResources.Add(new ListQueueViewModel
                                    {
                                        Name = subscriptionTask.TopicName + "/" + subscriptionTask.SubscriptionName,
                                        LastAccessedAtDateTime = subscriptionTask.AccessedAt,

                                        LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicModel, new SubscriptionDescription { Name = subscriptionTask.SubscriptionName })
                                    });
                                }
                            });
                        }
                    });

                    // Counted once all parallel topic work has finished.
                    topicsPropertiesCount = topicResources.Count;
                }
            }
            catch
            {
                // Ignored for now.
            }

            // Read after the try block, so it counts whatever subscription rows were added even if
            // topic processing failed partway.
            topicSubscriptonsPropertiesCount = topicSubscriptionResources.Count;

            // Namespace metadata such as location, dates, SKU and tags comes from this manager
            // lookup.
            var serviceBus = this.serviceBusManager.GetNamespace(namespaceName);

            // Sorts oldest-accessed first and breaks ties by name, which gives a stable order to
            // rows collected in random order from parallel threads.
            Func<IEnumerable<ListQueueViewModel>, List<ListQueueViewModel>> sortByLastAccessedAtThenName = col => col.OrderBy(t => t.LastAccessedAtDateTime).ThenBy(t => t.Name).ToList();

            // Create the result object
            dynamic returnValue = new
            {
                NamespaceExists = namespaceExists,
                Namespace = namespaceName,
                Location_Subscription = subscriptionName,
                ResourceGroup = resourceGroup,
                AzureSubscriptionId = sbOption.SubscriptionId,
                ClientId = sbOption.ClientId,
                Description = sbOption.Description,
                TenantId = sbOption.TenantId,
                TimeToLiveQueues = timeToLiveQueuesInMinutes,
                TimeToLiveTopics = timeToLiveTopicsInMinutes,
                Location = GetLocationDisplayName(sbOption, serviceBus.Location),
                CreationDate = $"{serviceBus.Properties.CreatedAt.ToString("u")}",
                CreationSortableDate = $"{serviceBus.Properties.CreatedAt.ToString()}",
                UpdatedOn = $"{serviceBus.Properties.UpdatedAt.ToString("u")}",
                UpdatedSortableOn = $"{serviceBus.Properties.UpdatedAt.ToString()}",
                LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{sbOption.SubscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}",
                Tier = serviceBus.SKU.Name,
                Instance = sbOption.Name,

                Resources = GetTags2(serviceBus.Tags),

                // List all queues
                Queues = sortByLastAccessedAtThenName(queueResources),
                // List all topics
                Topics = sortByLastAccessedAtThenName(topicResources),
                // List all topic subscriptions
                TopicSubscriptons = sortByLastAccessedAtThenName(topicSubscriptionResources),

                TopicsWithSubscriptionsPropertiesCount = topicsPropertiesCount,
                TopicSubscriptonsPropertiesCount = topicSubscriptonsPropertiesCount,
            };

            // Returns an anonymous object typed as object, so callers reach its members only by
            // reflection, dynamic access or serialization.
            return returnValue;
        }
    }
}
