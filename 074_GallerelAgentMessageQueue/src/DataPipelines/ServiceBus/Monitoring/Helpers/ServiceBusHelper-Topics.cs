using System.Collections.Concurrent;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

/// <summary>
/// Helper class for Azure Service Bus
/// </summary>
public partial class ServiceBusHelper
{
    /// <summary>
    /// Checks if the specified target entity (topic or queue) exists and returns its status and icon for UI display.
    /// </summary>
    /// <param name="sbOption">A ServiceBusOption instance.</param>
    /// <param name="resourceGroupName">Resource group where Service Bus namespace resides.</param>
    /// <param name="namespaceName">Service Bus namespace name.</param>
    /// <param name="targetEntityName">Name of the target topic or queue to verify.</param>
    /// <param name="serviceBusResourceType">Service Bus resource type (Topic or Queue).</param>
    /// <param name="dlq">Indicates whether this is for dead-letter queue forwarding.</param>
    /// <param name="admin">The Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient.</param>
    /// <returns>
    /// Tuple containing:
    /// - Status: HTML string with status message and color styling (text-warning, text-danger, text-success)
    /// - Icon: FontAwesome icon HTML reflecting verification result (times, level-up, check, warning).
    /// </returns>
    public (string, string) CheckForwardToStatus(
        ServiceBusOption sbOption,
        string resourceGroupName,
        string namespaceName,
        string? targetEntityName, 
        ServiceBusResourceType serviceBusResourceType,
        bool dlq,
        ServiceBusAdministrationClient admin
        )
    {
        // Success is the default; only the blank-target and missing-target paths below replace it.
        string status = "OK, target entity exists";
        string icon = "fa-check-circle text-success";

        // A blank forward target means forwarding is off, which is shown as neutral rather than as
        // a fault.
        if (!dlq && string.IsNullOrWhiteSpace(targetEntityName))
        {
            status = "Disabled, this entity is not configured";
            icon = "fa-link-slash";
            return (status, icon);
        }

        // For dead-letter forwarding a blank target is a warning, because without it messages lack
        // the 'DeadLetterSource' property the repair and resubmit feature relies on.
        if (dlq && string.IsNullOrWhiteSpace(targetEntityName))
        {
            status = "Disabled, this entity is not configured. Messages will not have the 'DeadLetterSource' property set which may limit the repair and resubmit feature";
            icon = "fa-bell-exclamation text-warning";
            return (status, icon);
        }

        // Both blank checks come first so no listing is made when nothing is forwarded; otherwise
        // each call lists every topic and queue in the namespace.
        var topics = this.GetTopicsAsync(sbOption, admin).GetAwaiter().GetResult();
        var queues = this.GetQueuesAsync(sbOption, admin).GetAwaiter().GetResult();

        // A match in either the topic list or the queue list counts as the target existing.
        TopicProperties? foundTopic = topics.FirstOrDefault(t => this.CheckIfTargetExists(targetEntityName, t.Name));
        QueueProperties? foundQueue = queues.FirstOrDefault(q => this.CheckIfTargetExists(targetEntityName, q.Name));

        // Reported as an error only when neither list contains the target.
        if (foundTopic == null && foundQueue == null)
        {
            status = "ERROR, target entity does not exist in this namespace";
            icon = "fa-times-circle text-danger";

            return (status, icon);
        }

        return (status, icon);
    }

    /// <summary>
    /// Parses topic and subscription names from a Service Bus URI path.
    /// </summary>
    /// <param name="resourceName">Service Bus resource identifier in format 'TopicName/SubscriptionName'.</param>
    /// <param name="topicName">Output parameter containing the extracted topic name.</param>
    /// <param name="topicSubscriptionName">Output parameter containing the extracted subscription name.</param>
    /// <remarks>
    /// This method parses the resourceName string to extract topic and subscription components.
    /// If the resourceName is null/empty or has an invalid format, both output parameters will be empty strings.
    /// Expected resourceName format: "TopicName/SubscriptionName".
    /// </remarks>
    public void GetTopicSubscriptionPathName(string resourceName, out string topicName, out string topicSubscriptionName)
    {
        topicName = string.Empty;
        topicSubscriptionName = string.Empty;

        if (!string.IsNullOrEmpty(resourceName))
        {
            string[] elements = resourceName.Split('/');
            // Needs at least one slash: 'orders' leaves both empty, 'orders/audit/x' gives
            // 'orders' and 'audit', and 'orders/' gives 'orders' and an empty subscription name.
            if (elements.Length > 1)
            {
                topicName = elements.ElementAtOrDefault(0);
                topicSubscriptionName = elements.ElementAtOrDefault(1);
            }
        }
    }

    /// <summary>
    /// Locates the ServiceBusOption, AzureConnectionManager, and SubscriptionsManager for a given application name.
    /// Validates that only one matching configuration exists and returns structured result with error information if validation fails.
    /// </summary>
    /// <param name="applicationName">The custom-defined name of the namespace in format 'Subscription/ResourceGroup/Namespace'.</param>
    /// <param name="serviceBusOptions">All available ServiceBusOption instances.</param>
    /// <returns>
    /// A LocateServiceBusResult instance containing the matched ServiceBusOption, parsed name parts, and any validation error.
    /// If validation fails, the Error property will be set with ErrorFlag, Title, and Message.
    /// ServiceBusOption contains configuration for accessing Azure Service Bus and holds the AzureConnectionManager and SubscriptionsManager for Azure operations.
    /// </returns>
    public LocateServiceBusResult LocateServiceBusOptionAndManagers(string? applicationName, List<ServiceBusOption> serviceBusOptions)
    {
        // A null or empty name returns a 400 error object instead of throwing.
        if (string.IsNullOrEmpty(applicationName))
        {
            return new LocateServiceBusResult
            {
                Error = new { ErrorFlag = true, Title = "400", Message = "Namespace name is required." }
            };
        }

        // Segments beyond the third are ignored; a missing or empty segment, as in 'sub/rg' or
        // 'sub//ns', leads to the 400 below.
        string[] elements = applicationName.Split('/');
        string subscriptionName = elements.ElementAtOrDefault(0);
        string resourceGroup = elements.ElementAtOrDefault(1);
        string namespaceName = elements.ElementAtOrDefault(2);

        if (string.IsNullOrEmpty(subscriptionName) || string.IsNullOrEmpty(resourceGroup) || string.IsNullOrEmpty(namespaceName))
        {
            return new LocateServiceBusResult
            {
                Error = new { ErrorFlag = true, Title = "400", Message = "Invalid namespace name format. Should be 'subscription/resourceGroup/namespace'." }
            };
        }

        // The option is chosen by enabled resource group name alone; subscription and namespace
        // are checked only afterwards. Options without resource groups never match.
        List<ServiceBusOption> matchingServiceBusOptions = serviceBusOptions.Where(opt =>
            opt.ResourceGroups != null &&
            opt.ResourceGroups.Any(rg => this._messageQueueHelper.Compare(rg.Name, resourceGroup) && rg.Enabled)
        ).ToList();

        // Two options listing the same enabled resource group make the choice ambiguous, so this
        // returns a 500 rather than picking one.
        if (matchingServiceBusOptions.Count > 1)
        {
            return new LocateServiceBusResult
            {
                Error = new { ErrorFlag = true, Title = "500", Message = "Not unique", Detailed = "Multiple configurations with the same name were found. Please ensure each configuration name is unique." }
            };
        }

        if (!matchingServiceBusOptions.Any())
        {
            return new LocateServiceBusResult
            {
                Error = new { ErrorFlag = true, Title = "404", Message = "Not found", Detailed = "No matching ServiceBusOption found for the specified resource group." }
            };
        }

        ServiceBusOption sbOption = matchingServiceBusOptions.Single();

        // Sets the instance managers that the subscription lookup, the namespace check and later
        // calls on this helper read, so it must precede the lookup below.
        this.LoadAzureConnectionManagerAndSubscriptionManager(sbOption);

        this.CreateServiceBusManager(sbOption, resourceGroup);

        // The subscription must match both the display name from the path and the id configured on
        // the option.
        Libraries.Azure.Models.Subscriptions.Subscription? azureSubscription = this.SubscriptionsManager.GetSubscriptions()
            .FirstOrDefault(sub => this._messageQueueHelper.Compare(sub.DisplayName, subscriptionName)
                                    && this._messageQueueHelper.Compare(sub.SubscriptionId, sbOption.SubscriptionId));

        // Fails only if both lookups miss: a known namespace with an unresolved subscription still
        // succeeds, with AzureSubscription null.
        if (azureSubscription == null &&
            !this.serviceBusManager.GetAllNamespaces().Any(x => this._messageQueueHelper.Compare(x.Name, namespaceName)))
        {
            return new LocateServiceBusResult
            {
                Error = new { ErrorFlag = true, Title = "404", Message = "Azure subscription or namespace not found.", Detailed = "The specified Azure subscription or namespace could not be found." }
            };
        }

        return new LocateServiceBusResult
        {
            ServiceBusOption = sbOption,
            SubscriptionName = subscriptionName,
            ResourceGroup = resourceGroup,
            NamespaceName = namespaceName,
            AzureSubscription = azureSubscription,
            Error = null
        };
    }

    /// <summary>
    /// Gets the namespace by its name from the Azure Service Bus.
    /// </summary>
    /// <param name="namespaceFullName">The full custom name of the Service Bus namespace.</param>
    /// <param name="serviceBusOptions">All available ServiceBusOption instances.</param>
    /// <returns>The namespace if found, otherwise null.</returns>
    public Libraries.Azure.Models.ServiceBus.Namespaces.Namespace? GetNamespaceByName(string? namespaceFullName, List<ServiceBusOption> serviceBusOptions)
    {
        // Also loads the managers, so serviceBusManager below reflects the option just located.
        LocateServiceBusResult result = LocateServiceBusOptionAndManagers(namespaceFullName, serviceBusOptions);

        if (result.Error == null)
        {
            // A null namespace list is treated the same as no match.
            Libraries.Azure.Models.ServiceBus.Namespaces.Namespace? @namespace = this.serviceBusManager.GetAllNamespaces()?.FirstOrDefault(x => this._messageQueueHelper.Compare(x.Name, result.NamespaceName));

            if (@namespace == null)
            {
                return null;
            }

            return @namespace;
        }

        return null;
    }

    /// <summary>
    /// Maps evaluation type enum values to UI-friendly dropdown options with selection state.
    /// </summary>
    /// <param name="evaluationTypes">List of evaluation types to include in the options.</param>
    /// <param name="evaluationType">The currently selected evaluation type for comparison.</param>
    /// <returns>
    /// List of anonymous objects containing formatted evaluation type data:
    /// - Text: Display-friendly evaluation type name
    /// - Value: Numeric evaluation type value
    /// - TextCssClass: CSS class for text styling (currently empty)
    /// - Selected: "selected" if selected, empty if not.
    /// </returns>
    /// <remarks>
    /// This method transforms evaluation type enum values into structured data suitable for UI dropdowns.
    /// The ComesFirst enum is specially formatted as "Comes First" for better readability.
    /// All other enum values use their string representation.
    /// </remarks>
    public List<object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType evaluationType)
    {
        List<object> result = new();

        // Entries keep the input order; every entry equal to evaluationType is marked 'selected',
        // and none is if it is absent. For example, [None, Fixed] with Fixed marks only the second
        // entry.
        evaluationTypes.ForEach((e) =>
        {
            result.Add(new
            {
                Text = e == EvaluationType.ComesFirst ? "Comes First" : e.ToString(),
                Value = (int)e,
                TextCssClass = string.Empty,
                Selected = evaluationType == e ? "selected" : string.Empty
            });
        });

        return result;
    }
}
