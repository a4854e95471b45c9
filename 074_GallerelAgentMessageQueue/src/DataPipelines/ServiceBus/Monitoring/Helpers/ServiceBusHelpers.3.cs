using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.ViewModels.ServicsBus;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Helper class for ServiceBus monitoring operations
    /// </summary>
    public partial class ServiceBusHelpers
    {
        /// <summary>
        /// Determines whether there are any dead-letter messages newer than a provided UTC timestamp.
        /// </summary>
        /// <remarks>
        /// This check is resilient: if the message can be peeked, it is treated as a candidate.
        /// It does not deserialize the ConfirmsTo origin; deserialization can fail for some payloads.
        /// </remarks>
        public bool HasNewerDeadLetterMessages(
            ServiceBusOption sbOption,
            string namespaceName,
            string entityName,
            string topicSubscriptionName,
            DateTime ignoreUtc,
            int sampleSize = 50)
        {
            ServiceBusReceiver deadLetterReceiver = null;

            try
            {
                // Unspecified or Local kinds are relabelled as UTC without shifting the clock
                // value, so a local time passed in is compared as if it were already UTC.
                var ignoreUtcNormalized = ignoreUtc.Kind == DateTimeKind.Utc
                    ? ignoreUtc
                    : DateTime.SpecifyKind(ignoreUtc, DateTimeKind.Utc);

                // The receiver reads the dead-letter sub-queue of a queue, or of the named
                // subscription when a topic subscription name is given; it is disposed in the
                // finally block even when reading throws.
                deadLetterReceiver = CreateMessageReceiverForSubscriptionType(
                    sbOption,
                    namespaceName,
                    DataPipelines.ServiceBus.Monitoring.Models.ServiceBusResourceMessageType.DeadLetter,
                    entityName,
                    topicSubscriptionName,
                    sampleSize);

                // Peek a small page and treat any newer message as a dead-letter candidate.
                // This avoids deserializing payloads (ConfirmsTo) during the baseline check.
                var peeked = ReadServiceBusReceivedMessages(deadLetterReceiver, null, false, sampleSize, 0);
                // An empty or null page means no dead-letter messages were visible within the
                // sample, so nothing counts as newer.
                if (peeked == null || peeked.Count == 0)
                    return false;

                // Only the peeked page is inspected, so with sampleSize 50 a newer message beyond
                // the first 50 in the dead-letter queue is not seen and the result can be false.
                return peeked.Any(m => m.EnqueuedTime.UtcDateTime > ignoreUtcNormalized);
            }
            finally
            {
                // DisposeAsync is awaited synchronously because this method is not async; skipping
                // disposal would leave the receiver link open.
                if (deadLetterReceiver != null)
                    deadLetterReceiver.DisposeAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Checks the availability of the target entity for forwarding messages or dead-lettered messages.
        /// </summary>
        /// <param name="sbNs">The ServiceBus namespace details.</param>
        /// <param name="resource">The resource to be monitored.</param>
        /// <param name="forwardTo">The target entity for forwarding messages.</param>
        /// <param name="forwardDeadLetteredMessageTo">The target entity for forwarding dead-lettered messages.</param>
        public void CheckForwardTargetAvailability(
            DataPipelines.ServiceBus.Monitoring.Models.ServiceBusNamespaceDetails sbNs,
            Resource resource,
            string forwardTo,
            string forwardDeadLetteredMessageTo)
        {
            // Both forward properties are checked independently; when both are invalid, the
            // dead-letter check runs second and its LogText overwrites the first message while
            // StatusCode stays Failed.
            if (!string.IsNullOrEmpty(forwardTo))
            {
                // The match is a case-insensitive test of the whole last path segment(s) against
                // each entity name.
                var topic = sbNs.Topics
                    .FirstOrDefault(t => CheckIfTargetExists(forwardTo, t.Name));
                var queue = sbNs.Queues.FirstOrDefault(q => CheckIfTargetExists(forwardTo, q.Name));

                if (topic == null && queue == null)
                {
                    resource.StatusCode = ResourceStatusCodeDto.Failed;
                    // The namespace host prefix is stripped for both https and sb forms so the
                    // message shows only the entity name.
                    resource.LogText =
                        $"Invalid configuration, the Queue or Topic '{forwardTo.Replace($"https://{sbNs.NameSpace.Name}.servicebus.windows.net/", string.Empty).Replace($"sb://{sbNs.NameSpace.Name}.servicebus.windows.net/", string.Empty)}' does not exist. Property: ´Forward to´";
                }
            }

            if (!string.IsNullOrEmpty(forwardDeadLetteredMessageTo))
            {
                var topic = sbNs.Topics.FirstOrDefault(t =>
                    CheckIfTargetExists(forwardDeadLetteredMessageTo, t.Name));
                var queue = sbNs.Queues.FirstOrDefault(q =>
                    CheckIfTargetExists(forwardDeadLetteredMessageTo, q.Name));

                if (topic == null && queue == null)
                {
                    resource.StatusCode = ResourceStatusCodeDto.Failed;
                    resource.LogText =
                        $"Invalid configuration, the Queue or Topic '{forwardDeadLetteredMessageTo.Replace($"https://{sbNs.NameSpace.Name}.servicebus.windows.net/", string.Empty).Replace($"sb://{sbNs.NameSpace.Name}.servicebus.windows.net/", string.Empty)}' does not exist. Property: ´Forward dead-letter result to´";
                }
            }
        }

        /// <summary>
        /// Checks if the target entity exists in the Azure Service Bus namespace.
        /// </summary>
        /// <param name="target">The target entity to check.</param>
        /// <param name="name">The name of the entity to check for.</param>
        /// <returns>True if the target entity exists, otherwise false.</returns>
        public bool CheckIfTargetExists(string target, string name)
        {
            // An empty target or name never matches, so an entity with an empty name cannot
            // satisfy a forward check.
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(name))
                return false;

            // Only the scheme is rewritten; the entity name in the rest of the string is kept.
            if (target.StartsWith("http://"))
                target = "sb://" + target.Substring("http://".Length);

            if (target.StartsWith("https://"))
                target = "sb://" + target.Substring("https://".Length);

            // ToLower uses the current culture; the target matches when it equals the name or
            // ends with the name as a whole path segment.
            var lowerTarget = target.ToLower();
            var lowerName = name.ToLower();
            return lowerTarget == lowerName || lowerTarget.EndsWith("/" + lowerName);
        }

        /// <summary>
        /// Updates the description for a subscription monitoring resource.
        /// </summary>
        /// <param name="specificTopic">The specific topic settings, if applicable.</param>
        /// <param name="sbr">The subscription description.</param>
        /// <param name="resource">The resource to be monitored.</param>
        /// <param name="topic">The topic properties.</param>
        public void UpdateDescriptionForSubscription(
            SpecificTopic specificTopic,
            DataPipelines.ServiceBus.Monitoring.Models.SubscriptionDescription sbr,
            Resource resource,
            TopicProperties topic)
        {
            try
            {
                // Update description with Gallerel description if the topic is defined in the configuration and the subscription is defined in the specific topic settings.
                if (specificTopic is not null)
                {
                    // The topic-level description is the fallback when no subscription-specific
                    // entry matches both topic and subscription names.
                    var monitorDescription = specificTopic.Description;
                    if (specificTopic.SpecificTopicSubscriptions is not null)
                    {
                        // Topic and subscription names are compared with the ignore-case flag set
                        // to true.
                        var sptSub = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => spSub.TopicName.Compare(topic.Name, true) && spSub.SubscriptionName.Compare(sbr.Name, true));
                        if (sptSub is not null)
                        {
                            monitorDescription = sptSub.Description;
                        }
                    }
                    // The Azure description is included only when present; otherwise just the
                    // configured description is shown.
                    if (!string.IsNullOrEmpty(sbr.Description))
                        resource.Description = $"Azure Subscription Description: {sbr.Description} \nGallerel Subscription Description :{monitorDescription}";
                    else
                        resource.Description = $"Gallerel Subscription Description: {monitorDescription}";
                }
            }
            catch (Exception objectIssue)
            {
                // Any failure while building the description is logged and swallowed, leaving
                // resource.Description unchanged.
                _logger.LogWarning(objectIssue, "Failed to set description for Topic Subscription: '{SubscriptionName}' in Topic: '{TopicName}'", sbr.Name, topic.Name);
            }
        }

        /// <summary>
        /// Creates monitored resource groups details from Azure and configuration settings.
        /// </summary>
        /// <param name="configurationSubscription">The configuration subscription settings.</param>
        /// <param name="azureSubscription">The Azure subscription.</param>
        /// <param name="azureResourceGroups">The list of Azure resource groups with matching reader tag.</param>
        /// <returns>A resource group view model with monitored resource groups.</returns>
        public ResourceGroupViewModel CreateMonitoredResourceGroupsDetails(
            ServiceBusOption configurationSubscription,
            Subscription azureSubscription,
            List<ResourceGroup> azureResourceGroups)
        {
            // The view model starts from subscription metadata; AuthorizationSource and
            // SubscriptionPolicies are dereferenced directly and so must not be null.
            var subViewModel = new ResourceGroupViewModel
            {
                TenantId = azureSubscription.TenantId,
                SubscriptionId = azureSubscription.SubscriptionId,
                SubscriptionName = azureSubscription.DisplayName,
                DisplayName = azureSubscription.DisplayName,
                Sort = Order.DESC,
                LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{azureSubscription.SubscriptionId}/",

                Status = azureSubscription.State,
                StatusIcon = _messageQueueHelper.GetEnabledDisabledIcon(azureSubscription.State),
                StateIsDisabled = _messageQueueHelper.Compare(azureSubscription.State, "Disabled") ? true : false,

                AuthorizationSource = azureSubscription.AuthorizationSource.Replace("RoleBased", "Role based"),
                SubscriptionPolicies = new SubscriptionPoliciesViewModel
                {
                    LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
                    QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
                    SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit,
                }
            };

            // Every Azure resource group appears once, initially unmonitored; matching
            // configuration entries then mark it.
            foreach (var rgExists in azureResourceGroups)
            {
                var rgExistsView = new MonitoredResourceGroup
                {
                    DisplayName = rgExists.Name,
                    IsMonitored = false,
                    IsMissing = false
                };

                subViewModel.ResourceGroups.Add(rgExistsView);

                // Check if the resource group is being monitored
                var isMonitored = configurationSubscription.ResourceGroups.FirstOrDefault(rg => _messageQueueHelper.Compare(rgExists.Name, rg.Name) && rg.Enabled);
                // A group is monitored only when a matching configured entry is enabled; the
                // description comes from the first enabled name match.
                if (configurationSubscription.ResourceGroups.Any(rg => _messageQueueHelper.Compare(rgExists.Name, rg.Name) && rg.Enabled))
                {
                    rgExistsView.IsMonitored = true;
                    rgExistsView.Description = isMonitored.Description;
                }
            }
            // Check for resource groups that are defined in configuration but not in Azure
            foreach (var configuredResourceGroup in configurationSubscription.ResourceGroups)
            {
                // Configured groups absent from Azure are added as missing, keeping their Enabled
                // flag as IsMonitored so the view can show a monitored-but-missing group.
                bool exists = azureResourceGroups.Any(rg => _messageQueueHelper.Compare(configuredResourceGroup.Name, rg.Name));
                if (!exists)
                {
                    // Add a placeholder for the missing resource group
                    subViewModel.ResourceGroups.Add(new MonitoredResourceGroup
                    {
                        DisplayName = configuredResourceGroup.Name,
                        IsMonitored = configuredResourceGroup.Enabled,
                        IsMissing = true,
                        Description = configuredResourceGroup.Description
                    });
                }
            }

            // Ordinal sort is case-sensitive, so "Zeta" sorts before "alpha".
            subViewModel.ResourceGroups?.Sort((rg1, rg2) => string.Compare(rg1.DisplayName, rg2.DisplayName, StringComparison.Ordinal));

            return subViewModel;
        }

        /// <summary>
        /// Creates a link to the Azure portal for a specific resource group.
        /// </summary>
        /// <param name="subscriptionId">The Azure subscription ID.</param>
        /// <param name="resourceName">The resource group name.</param>
        /// <returns>A link to the Azure portal for the specified resource group.</returns>
        public string LinkToAzurePortalResourceGroup(string subscriptionId, string resourceName)
        {
            return $"https://portal.azure.com/#resource/subscriptions/{subscriptionId}/resourceGroups/{resourceName}/";
        }

        /// <summary>
        /// Converts a dictionary of tags to a list of APITag objects.
        /// </summary>
        public List<APITag> GetTags2(Dictionary<string, string> tags)
        {
            try
            {
                // Null or empty input yields an empty list rather than null.
                if (tags == null || tags.Count == 0)
                    return new List<APITag>();


                // Remove 'hidden-link', and sort by key in descending order.
                return tags.Where(t => !t.Key.Contains("hidden-link")).OrderByDescending(t => t.Key).Select(t => new APITag
                {
                    TagName = t.Key,
                    DisplayName = t.Value
                }).ToList();
            }
            catch (Exception exception)
            {
                // A failure is returned as a single ERROR tag carrying the exception message
                // instead of throwing.
                return new List<APITag> { new() { TagName = "ERROR", DisplayName = exception.Message } };
            }
        }

        /// <summary>
        /// Gets the location display name for a given location name.
        /// </summary>
        /// <param name="sbOption">Service Bus option containing subscription ID</param>
        /// <param name="locationName">Location name to get display name for</param>
        /// <returns>Display name of the location or the original location name if not found</returns>
        public string GetLocationDisplayName(ServiceBusOption sbOption, string locationName)
        {
            try
            {
                // A null manager or null result falls back to the raw location name.
                var locations = subscriptionsManager?.ListLocations(sbOption.SubscriptionId);
                if (locations == null) return locationName;

                // The first location whose Name matches is used; with no match the input name is
                // returned unchanged.
                var matchingLocation = locations.FirstOrDefault(l => _messageQueueHelper.Compare(l.Name, locationName));
                return matchingLocation?.DisplayName ?? locationName;
            }
            catch (Exception ex)
            {
                // Any lookup failure is logged and the raw name returned, so callers always get a
                // displayable value.
                _logger?.LogWarning(ex, "Failed to get display name for location '{Location}': {Error}", 
                    locationName, ex.Message);
                return locationName;
            }
        }

        /// <summary>
        /// Extracts subscription name from application name (format: subscription/resourceGroup/namespace)
        /// </summary>
        /// <param name="applicationName">The full application name</param>
        /// <returns>The subscription name, or null if not found</returns>
        public string GetSubscriptionNameFromApplicationName(string applicationName)
        {
            // A null applicationName throws; a name without '/' returns the whole string.
            var parts = applicationName.Split('/', StringSplitOptions.None);
            return parts.ElementAtOrDefault(0);
        }

        /// <summary>
        /// Extracts resource group and namespace names from application name (format: subscription/resourceGroup/namespace)
        /// </summary>
        /// <param name="applicationName">The full application name</param>
        /// <param name="subscriptionName">Output parameter for subscription name</param>
        /// <param name="resourceGroup">Output parameter for resource group name</param>
        /// <param name="namespaceName">Output parameter for namespace name</param>
        public void GetNamesFromApplication(string applicationName, out string subscriptionName, out string resourceGroup, out string namespaceName)
        {
            // Missing segments come back null, e.g. "sub/rg" gives namespaceName null; segments
            // beyond the third are ignored.
            var parts = applicationName.Split('/', StringSplitOptions.None);
            subscriptionName = parts.ElementAtOrDefault(0);
            resourceGroup = parts.ElementAtOrDefault(1);
            namespaceName = parts.ElementAtOrDefault(2);
        }

        /// <summary>
        /// Replaces '/' with '~' in the source string, preserving the original names.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>The modified string.</returns>
        public string ToOriginalNameWithTilde(string source)
        {
            // Empty input also throws ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(source))
                throw new ArgumentNullException(nameof(source));

            // If the path does not contain '/', then this method changes nothing.
            if (!source.Contains("/"))
                return source;
            // Replace '/' with '~' while keeping the original names.
            return source.Replace("/", "~");
        }

        /// <summary>
        /// Generates a link to the resource in the Azure portal.
        /// </summary>
        /// <param name="applicationName">The name of the application.</param>
        /// <param name="sbOption">The Service Bus configuration.</param>
        /// <param name="path">The path to a queue.</param>
        /// <param name="topic">The topic.</param>
        /// <param name="topicSub">The topic subscription.</param>
        /// <returns>The link to the Azure portal.</returns>
        public string LinkToAzurePortal(string applicationName, ServiceBusOption sbOption, string path = null,
            DataPipelines.ServiceBus.Monitoring.Models.TopicDescription topic = null,
            DataPipelines.ServiceBus.Monitoring.Models.SubscriptionDescription topicSub = null)
        {
            // Only resourceGroup and namespaceName are used; the subscription comes from
            // sbOption.SubscriptionId, not the first name segment.
            GetNamesFromApplication(applicationName, out var subscriptionName, out var resourceGroup, out var namespaceName);

            var topicNameAsLinkString = $"https://portal.azure.com/#resource/subscriptions/{sbOption.SubscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/";

            // A queue path takes precedence over topic arguments; slashes become '~' so a nested
            // name stays one portal path segment.
            if (!string.IsNullOrEmpty(path))
                return topicNameAsLinkString + "queues/" + ToOriginalNameWithTilde(path) + "/overview";

            // The subscription name is inserted without the tilde conversion applied to topic
            // names.
            if (topic != null)
                if (topicSub != null)
                    return $"{topicNameAsLinkString}topics/{ToOriginalNameWithTilde(topic.Name)}/subscriptions/{topicSub.Name}/overview";
                else
                    return topicNameAsLinkString + "topics/" + ToOriginalNameWithTilde(topic.Name) + "/overview";

            // With no path and no topic the namespace overview link is returned.
            return topicNameAsLinkString;
        }
    }
}
