/*
 * Builds the data a page needs to show one Service Bus queue and its monitoring settings, returned
 * as an anonymous object. LocateServiceBusOptionAndManagers first resolves the single matching
 * ServiceBusOption and loads the managers the later calls use, so it must run before anything else
 * here. The queue's settings and its runtime counters are then read synchronously, and a matching
 * SpecificQueue override, if there is one, replaces the option's default limits. Both forwarding
 * targets are checked against the topics and queues of the namespace through one shared admin
 * client. The result merges Azure values, evaluation limits, dropdown lists and ignore-until
 * timestamps.
 */
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

/// <summary>
/// Helper class for Azure Service Bus
/// </summary>
public partial class ServiceBusHelper
{
    /// <summary>
    /// Retrieves the view model for a Service Bus queue or topic subscription with all required metadata.
    /// </summary>
    /// <param name="resourceName">Name of the queue or topic/subscription resource identifier.</param>
    /// <param name="applicationName">Custom-defined name of the namespace in format 'SubscriptionName/ResourceGroupName/NamespaceName'.</param>
    /// <param name="editMode">Flag indicating whether page is in edit mode (allows modification of sp configurations).</param>
    /// <param name="serviceBusOptions">All available ServiceBusOption instances.</param>
    /// <returns>
    /// Returns an object containing comprehensive queue/subscription information for UI rendering.
    /// - If successful: Anonymous type with both Azure properties and Gallerel configurations
    /// - If error: Anonymous type with Error flag set to true and error message
    /// </returns>
    /// <exception cref="ArgumentException">
    /// Thrown when ServiceBusOption configuration cannot be matched to the specified resource.
    /// </exception>
    /// <remarks>
    /// This method aggregates data from multiple sources:
    /// - Azure Service Bus queue properties (status, size, forwarding, retention, etc.)
    /// - Service Bus runtime metrics (message counts, size utilization)
    /// - Gallerel evaluation configurations (SpecificQueue settings for queues or SpecificTopicSubscription for topic subscriptions)
    /// - Resource group and subscription information for context
    /// - Azure Portal direct links for quick access
    /// - Forwarding status validation for target entities.
    /// </remarks>
    public object GetServiceBusQueueViewModel(string resourceName, string applicationName, bool editMode, List<ServiceBusOption> serviceBusOptions)
    {
        // Any failure here, such as a malformed name, no match, more than one match, or an unknown
        // subscription or namespace, comes back as an anonymous error object and not as an
        // exception.
        LocateServiceBusResult locateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

        if (locateResult.Error != null)
        {
            // The error object (ErrorFlag, Title, Message and sometimes Detailed) is handed to the
            // caller unchanged, so callers must handle both result shapes.
            return locateResult.Error;
        }

        ServiceBusOption? sbOption = locateResult.ServiceBusOption;

        Libraries.Azure.Models.Subscriptions.Subscription? azureSubscription = locateResult.AzureSubscription;

        // Fills the three out values from applicationName. subscriptionName may be replaced below
        // by the name Azure reports.
        GetNamesFromApplication(applicationName, out string subscriptionName, out string resourceGroup, out string namespaceName);
        
        // These defaults stay in place when the Azure subscription was not found. Locate still
        // succeeds in that case if the namespace exists, and the view then shows namespace-wide
        // limits and an empty subscription id.
        SpecificQueue? specificQueue = null;
        string? subscriptionId = string.Empty;
        if (azureSubscription != null)
        {
            // Inside this branch a missing option is treated as a mismatch and thrown, not
            // returned as an error object.
            if (sbOption == null)
            {
                throw new ArgumentException("Failed to match Resource: '" + resourceName + "' with current configuration.");
            }

            // A queue override must match both the queue name and the namespace. With duplicates
            // the first one wins, and a null SpecificQueues list yields no override.
            specificQueue = sbOption.SpecificQueues?.FirstOrDefault(q =>
                this._messageQueueHelper.Compare(q.QueueName, resourceName) && this._messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

            subscriptionId = sbOption.SubscriptionId;
            // The display name from Azure replaces the one typed in applicationName. Both matched
            // through Compare, so only the spelling Azure uses is shown.
            subscriptionName = azureSubscription.DisplayName;
        }

        // Blocks on the async calls. Any failure reading the queue or its runtime properties is
        // thrown from here, not turned into an error object.
        Azure.Response<QueueProperties> queue = this.GetQueueAsync(sbOption!, namespaceName, resourceName).GetAwaiter().GetResult();
        Azure.Response<QueueRuntimeProperties> queueRuntime = this.GetQueuePropertiesAsync(sbOption!, namespaceName, resourceName).GetAwaiter().GetResult();

        // Starts from the namespace-wide limits on the option. A queue override replaces them
        // below, and UseDefault tells the page which source was used.
        QuotaTimeLimit? quotaLimit = sbOption;
        bool useDefault = true;
        string description = string.Empty;
        // Shown to the page as "checked" or an empty string so it can bind directly to a checkbox.
        bool deleteMessageOnResubmit = false;

        if (specificQueue != null)
        {
            useDefault = false;
            quotaLimit = specificQueue;
            description = specificQueue.Description;
            deleteMessageOnResubmit = specificQueue.DeleteMessageOnResubmit;
        }

        ISubscriptionsManager subscriptionsManager = this.SubscriptionsManager;
        // One admin client is built here and shared by both forwarding checks. Each check lists
        // every topic and queue in the namespace to find its target.
        Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient admin = this.CreateServiceBusAdminClient(sbOption!, namespaceName);
        // Only when the subscription was resolved, the resource group is looked up by subscription
        // id and the name parsed from applicationName, and its location feeds the Location field.
        Libraries.Azure.Models.Subscriptions.ResourceGroup? resourceGroupFromAzure = azureSubscription != null ? subscriptionsManager.GetResourceGroup(azureSubscription.SubscriptionId, resourceGroup) : null;

        (string forwardStatus, string forwardIcon) = this.CheckForwardToStatus(sbOption!, resourceGroup, namespaceName, queue.Value.ForwardTo, ServiceBusResourceType.Topic, false, admin);
        (string forwardStatusDLQ, string forwardIconDLQ) = this.CheckForwardToStatus(sbOption!, resourceGroup, namespaceName, queue.Value.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Topic, true, admin);

        // Check Status for internal Monitor..
        var status = new EntityDescription(queue.Value.Status) { Name = queue.Value.Name };
        
        var result = new
        {
            ResourceName = queue.Value.Name,
            ResourceNameGui = queue.Value.Name,
            Status = status.Status,
            StatusIcon = status.StatusIcon,
            ResourceType = "Service Bus Queue",
            UseDefault = useDefault,
            ResourceGroup = resourceGroup,
            TenantId = sbOption!.TenantId,
            Subscription = subscriptionName,
            Description = sbOption!.Description,
            NamespaceName = namespaceName,
            SubscriptionId = subscriptionId,
            Size = Doubles.ConvertByteSizeToString(queueRuntime.Value.SizeInBytes),
            MaxSize = queue.Value.MaxSizeInMegabytes,
            AzureLinkToResource = this.LinkToAzurePortal(applicationName, sbOption!, queue.Value.Name!),
            Location = resourceGroupFromAzure != null ? this.GetLocationDisplayName(sbOption!, resourceGroupFromAzure.Location) : string.Empty,
            CreatedAt = queueRuntime.Value.CreatedAt.ToString("u"),
            CreatedAtUtc = queueRuntime.Value.CreatedAt.DateTime.ToString(),
            UpdatedAt = queueRuntime.Value.UpdatedAt.ToString("u"),
            UpdatedAtUtc = queueRuntime.Value.UpdatedAt.DateTime.ToString(),
            AccessedAt = queueRuntime.Value.AccessedAt.ToString("u"),
            AccessedAtUtc = queueRuntime.Value.AccessedAt.DateTime.ToString(),

            ForwardTo = queue.Value.ForwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
            ForwardToAzureTopicOrQueue = queue.Value.ForwardTo ?? "Disabled",
            ForwardToIcon = forwardIcon,
            ForwardToStatus = forwardStatus,

            ForwardDLQTo = queue.Value.ForwardDeadLetteredMessagesTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
            ForwardDLQToAzureTopicOrQueue = queue.Value.ForwardDeadLetteredMessagesTo,
            ForwardDLQToIcon = forwardIconDLQ,
            ForwardDLQToStatus = forwardStatusDLQ,

            DeadLetteringOnMessageExpiration = queue.Value.DeadLetteringOnMessageExpiration,
            DeadLetteringOnMessageExpirationIcon = this._messageQueueHelper.DeadLetteringOnMessageExpirationIcon(queue.Value.DeadLetteringOnMessageExpiration),
            DeadLetteringOnMessageExpirationStatusTitle = this._messageQueueHelper.DeadLetteringOnMessageExpirationStatusTitle(queue.Value.DeadLetteringOnMessageExpiration),
            DeadLetteringOnMessageExpirationTitle = this._messageQueueHelper.DeadLetteringOnMessageExpirationTitle(queue.Value.DeadLetteringOnMessageExpiration),
            RequiresSession = queue.Value.RequiresSession,
            DefaultMessageTimeToLive = queue.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : queue.Value.DefaultMessageTimeToLive.ToReadableString(),
            DisplayFormat = editMode ? "Edit" : "Details",
            ActiveMessageCount = queueRuntime.Value.ActiveMessageCount,
            DeadLetterMessageCount = queueRuntime.Value.DeadLetterMessageCount,
            ScheduledMessageCount = queueRuntime.Value.ScheduledMessageCount,
            TransferMessageCount = queueRuntime.Value.TransferMessageCount,
            TransferDeadLetterMessageCount = queueRuntime.Value.TransferDeadLetterMessageCount,
            TotalMessageCount = queueRuntime.Value.TotalMessageCount,
            DuplicateDetectionHistoryTimeWindow = queue.Value.DuplicateDetectionHistoryTimeWindow.ToReadableString(),
            RequiresDuplicateDetection = queue.Value.RequiresDuplicateDetection,
            EnablePartitioning = queue.Value.EnablePartitioning,
            EnableBatchedOperations = queue.Value.EnableBatchedOperations,
            LockDuration = queue.Value.LockDuration.ToReadableString(),
            EvaluationType = this._messageQueueHelper.GetEvaluationTypeText(quotaLimit.EvaluationType),
            EditMode = editMode,
            ResourceNameApiModel = resourceName,
            RepairInstructions = description,
            ErrorFlag = false,
            DeleteMessageOnResubmit = deleteMessageOnResubmit ? "checked" : string.Empty,
            WarningTimeSpan = quotaLimit.WarningTimeSpan,
            ErrorTimeSpan = quotaLimit.ErrorTimeSpan,
            WarningLimit = quotaLimit.WarningLimit,
            ErrorLimit = quotaLimit.ErrorLimit,
            WarningQuota = quotaLimit.WarningQuota,
            ErrorQuota = quotaLimit.ErrorQuota,
            EvaluationTypes = this.GetEvaluationTypes(
            [
                EvaluationType.None,
                EvaluationType.Fixed,
                EvaluationType.Percent,
                EvaluationType.ComesFirst
            ], quotaLimit.EvaluationType),
            EvaluationTypeLevel = (int)quotaLimit.EvaluationType,
            AutoForwardLevels = this.GetAutoForwardLevels(quotaLimit.AutoForwardLevel),
            AutoForwardLevel = (int)quotaLimit.AutoForwardLevel,
            DeliveryCountEvaluationTypes = this.GetEvaluationTypes(
            [
                EvaluationType.None,
                EvaluationType.Fixed
            ], ((QuotaTimeDeliveryLimit?)quotaLimit)?.DeliveryCountEvaluationType ?? 0),
            DeliveryCountEvaluationTypeLevel = (int)(((QuotaTimeDeliveryLimit?)quotaLimit)?.DeliveryCountEvaluationType ?? 0),
            DeliveryCountWarningLevel = ((QuotaTimeDeliveryLimit?)quotaLimit)?.WarningDeliveryCount ?? 0,
            DeliveryCountErrorLevel = ((QuotaTimeDeliveryLimit?)quotaLimit)?.ErrorDeliveryCount ?? 0,
            ServiceBusManagementMaxDeliveryCount = queue.Value != null ? queue.Value.MaxDeliveryCount : 0,

            IgnoreDateTimeUtc = this._ignoreDateTimeService.FormatUtcForStorage(specificQueue?.IgnoreDateTimeUtc),
            IgnoreDateTimeLocal = this._ignoreDateTimeService.ConvertUtcToLocalForDisplay(specificQueue?.IgnoreDateTimeUtc),
            IgnoreDateTimeRelative = specificQueue?.IgnoreDateTimeUtc is not null ? specificQueue.IgnoreDateTimeUtc.Value.UtcDateTime.ToString("u") : string.Empty,
            IgnoreDateTimeAbsolute = specificQueue?.IgnoreDateTimeUtc?.UtcDateTime.ToString() ?? string.Empty
        };

        // The object is returned as plain object, so consumers read it by property name, for
        // example when serializing it for the view.
        return result;
    }
}
