/*
 * Builds Collection+JSON responses and performs actions for a monitoring web API over Azure
 * Service Bus. For one queue, it gathers settings-file configuration, queue properties, runtime
 * counts, forwarding status and threshold limits into a single item, and adds the view templates
 * for edit or details mode. It deletes messages from a topic subscription and reports the outcome
 * through a caller-supplied ExecutedActionMessage instead of the return value. It updates a
 * resource group description in the settings model and persists it through SaveAndReturnStatusOK,
 * which wraps an OK status in a one-item collection.
 */
namespace Gallerel.MonitoringAgent.MessageQueue
{
    using LazyCache;

    using Models;
    using Models.Data;
    using Models.Settings;

    using Newtonsoft.Json;

    using Gallerel.Libraries.Azure.Models.Subscriptions;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Contracts.ServiceContracts;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Service;
    using Gallerel.Libraries.Service.Models;
    using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
    using SpecificQueue = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings.SpecificQueue;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using EntityDescription = MessageQueue.ServiceBus.Models.EntityDescription;

    /// <summary>
    ///     Main Web Api service implementation.
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract, IMonitorAgentService, IBaseContract
    {
        /// <summary>
        /// resourceName is the queue name and applicationName encodes the subscription, resource
        /// group and service bus. Failure to locate settings returns an error response early.
        /// Otherwise the queue's static properties and runtime counters are read from Service Bus.
        /// Threshold values start from the service-bus-level settings and are replaced by a
        /// matching SpecificQueue entry when one exists. editMode only changes the link text and
        /// the templates attached, not the data gathered.
        /// </summary>
        private ApiCollection EditServiceBusQueue(string resourceName, string applicationName, bool editMode)
        {
            var remoteConfigurationSettingsModel = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            // Splits applicationName into the three names used for every later lookup;
            // serviceBusName is also used to shorten forward-to addresses further down.
            ServiceBusHelper.GetNamesFromApplication(applicationName, out var subscriptionName, out var resourceGroupName, out var serviceBusName);

            // A non-null result is a ready-made error response; when it is null, foundSettings
            // holds the configuration used by all following helper calls.
            var locateErrorResult = TryLocateServiceBusOptionsFromSettingModel(remoteConfigurationSettingsModel, subscriptionName, resourceGroupName, out var foundSettings);

            if (locateErrorResult != null)
            {
                return locateErrorResult;
            }

            var subscription = ServiceBusHelper.GetAzureSubscription(foundSettings, subscriptionName);

            // Check if there list of queues we need to get details on...
            SpecificQueue specificQueue = null;
            // When no subscription is found, subscriptionId stays empty and subscriptionName keeps
            // the value parsed from applicationName.
            var subscriptionId = string.Empty;
            if (subscription != null)
            {
                // This path throws instead of returning an error response, so the caller must
                // handle the exception.
                if (foundSettings == null)
                {
                    throw new ArgumentException("Failed to match Resource: '" + resourceName + "' with current configuration.");
                }

                // An entry must match both the queue name and the service bus name, so a queue
                // with the same name in another namespace is not picked up.
                specificQueue = foundSettings.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.QueueName, resourceName, true) && Strings.Compare(q.ServiceBusName, serviceBusName, true));
                subscriptionId = foundSettings.SubscriptionId;
                // The subscription's display name replaces the name parsed from applicationName
                // for display in the response.
                subscriptionName = subscription.DisplayName;
            }

            // GetAwaiter().GetResult() blocks the calling thread. The properties call and the
            // runtime-properties call run one after the other, not in parallel.
            var clientResponse_QueueProperties = NewServiceBusHelper.GetQueueAsync(foundSettings, serviceBusName, resourceName, true).GetAwaiter().GetResult();

            var clientResponse_QueueRuntimeProperties = NewServiceBusHelper.GetQueuePropertiesAsync(foundSettings, serviceBusName, resourceName, true).GetAwaiter().GetResult();

            // Service-bus-level thresholds act as the default for queues that have no entry of
            // their own.
            QuotaTimeLimit quotaTimeLimit = foundSettings;
            // Sent to the client as add; it stays true only when no queue-specific entry exists.
            var add = true;
            var description = string.Empty;
            var deleteMessageOnResubmit = false;
            // A configured queue supplies its own thresholds, description and resubmit-delete
            // flag.
            if (specificQueue != null)
            {
                add = false;
                quotaTimeLimit = specificQueue;
                description = specificQueue.Description;
                deleteMessageOnResubmit = specificQueue.DeleteMessageOnResubmit;
            }

            var sm = ServiceBusHelper.GetSubscriptionsManager(foundSettings);

            // The resource group lookup runs through policy_136. LazyCache keeps the result for 15
            // minutes under a key built from the subscription id and the resource group name, so
            // repeated views within that window reuse it. Only its Location is used below.
            ResourceGroup resourceGroup = _cache.GetOrAdd("GetResourceGroup-" + subscription.SubscriptionId + "_" + resourceGroupName, () => { return policy_136.Execute(() => sm.GetResourceGroup(subscription.SubscriptionId, resourceGroupName)); }, DateTimeOffset.UtcNow.AddMinutes(15));
            // The same check runs twice. The second call passes true and uses the dead-letter
            // forwarding target.
            var forwardToStatus = ServiceBusHelper.CheckForwardToStatus(foundSettings, resourceGroupName, serviceBusName, clientResponse_QueueProperties.Value.ForwardTo, ServiceBusResourceType.Queue);
            var forwardDeadLetterToStatus = ServiceBusHelper.CheckForwardToStatus(foundSettings, resourceGroupName, serviceBusName, clientResponse_QueueProperties.Value.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Queue, true);
            // EntityDescription turns the queue status into the status text and icon shown as g
            // and sq.
            var entityDescription = new EntityDescription(clientResponse_QueueProperties.Value.Status) { Name = clientResponse_QueueProperties.Value.Name };

            var item = new
            {
                rn = clientResponse_QueueProperties.Value.Name,
                sb = clientResponse_QueueProperties.Value.Name,
                g = entityDescription.Status,
                sq = entityDescription.StatusIcon,
                wi = "Service Bus Queue",

                // Edit mode
                add,
                rg = resourceGroupName,
                tenant = foundSettings.TenantId,
                subname = subscriptionName,
                subdescrp = foundSettings.Description,
                sbname = serviceBusName,
                subid = subscriptionId,
                qsize = ((double)clientResponse_QueueRuntimeProperties.Value.SizeInBytes).ConvertByteSizeToString(1),
                qsizemax = clientResponse_QueueProperties.Value.MaxSizeInMegabytes,
                link_azureportal = ServiceBusHelper.LinkToAzurePortal(applicationName, foundSettings, clientResponse_QueueProperties.Value.Name),
                location = ServiceBusHelper.GetLocationDisplayName(foundSettings, resourceGroup.Location),
                created = clientResponse_QueueRuntimeProperties.Value.CreatedAt.ToString("u"),
                created_full = clientResponse_QueueRuntimeProperties.Value.CreatedAt.DateTime.ToString(),
                updated = clientResponse_QueueRuntimeProperties.Value.UpdatedAt.ToString("u"),
                updated_full = clientResponse_QueueRuntimeProperties.Value.UpdatedAt.DateTime.ToString(),
                accessed = clientResponse_QueueRuntimeProperties.Value.AccessedAt.ToString("u"),
                accessed_full = clientResponse_QueueRuntimeProperties.Value.AccessedAt.DateTime.ToString(),
                fw_name = clientResponse_QueueProperties.Value.ForwardTo?.Replace("https://" + serviceBusName + ".servicebus.windows.net/", "")?.Replace("sb://" + serviceBusName + ".servicebus.windows.net/", ""),
                fw_name_full = clientResponse_QueueProperties.Value.ForwardTo ?? "Disabled",
                fw_desc = forwardToStatus.statusDescription,
                fw_status = forwardToStatus.statusIcon,

                link_dlfw_name = clientResponse_QueueProperties.Value.ForwardDeadLetteredMessagesTo?.Replace("https://" + serviceBusName + ".servicebus.windows.net/", "")?.Replace("sb://" + serviceBusName + ".servicebus.windows.net/", ""),
                link_dlfw_name_full = clientResponse_QueueProperties.Value.ForwardDeadLetteredMessagesTo,
                dlfw_desc = forwardDeadLetterToStatus.statusDescription,
                dlfw_status = forwardDeadLetterToStatus.statusIcon,
                link_onmsgexpiration = clientResponse_QueueProperties.Value.DeadLetteringOnMessageExpiration,
                link_onmsgexpiration_icon = clientResponse_QueueProperties.Value.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationIcon(),
                link_onmsgexpiration_title = clientResponse_QueueProperties.Value.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationStatusTitle(),
                link_onmsgexpiration_text = clientResponse_QueueProperties.Value.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationTitle(),
                req_sesss = clientResponse_QueueProperties.Value.RequiresSession,
                defttl = clientResponse_QueueProperties.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : clientResponse_QueueProperties.Value.DefaultMessageTimeToLive.ToReadableString(),

                link_edit = editMode ? "Edit" : "Details",

                // Details Mode...
                act = clientResponse_QueueRuntimeProperties.Value.ActiveMessageCount,
                dls = clientResponse_QueueRuntimeProperties.Value.DeadLetterMessageCount,
                sch = clientResponse_QueueRuntimeProperties.Value.ScheduledMessageCount,
                trnf = clientResponse_QueueRuntimeProperties.Value.TransferMessageCount,
                trnf_dls = clientResponse_QueueRuntimeProperties.Value.TransferDeadLetterMessageCount,
                all = clientResponse_QueueRuntimeProperties.Value.TotalMessageCount,

                dpdur = clientResponse_QueueProperties.Value.DuplicateDetectionHistoryTimeWindow.ToReadableString(),

                dupd = clientResponse_QueueProperties.Value.RequiresDuplicateDetection,
                pt = clientResponse_QueueProperties.Value.EnablePartitioning,
                batch = clientResponse_QueueProperties.Value.EnableBatchedOperations,
                lkdur = clientResponse_QueueProperties.Value.LockDuration.ToReadableString(),

                // Configure
                type = quotaTimeLimit.EvaluationType.GetEvaluationTypeText(),
                editMode,

                // State
                state = new
                {
                    resourceName,
                    description,
                    editMode = false,
                    deleteMessageOnResubmit = deleteMessageOnResubmit ? "checked" : string.Empty,

                    wTimeSpan = quotaTimeLimit.WarningTimeSpan,
                    eTimeSpan = quotaTimeLimit.ErrorTimeSpan,
                    wLimit = quotaTimeLimit.WarningLimit,
                    errorLimit = quotaTimeLimit.ErrorLimit,
                    wQuota = quotaTimeLimit.WarningQuota,
                    eQuota = quotaTimeLimit.ErrorQuota,
                    types = GetEvaluationTypes(new List<EvaluationType>() { EvaluationType.NoEvaluation, EvaluationType.EvaluateQuota, EvaluationType.EvaluateTimeout, EvaluationType.EvaluateTimeoutAndQuota }, quotaTimeLimit.EvaluationType),
                    typeId = (int)quotaTimeLimit.EvaluationType
                }
            };

            // Create Collection+JSON response
            var returnItem = CreateCollection_SingleOk(item);

            // These three templates are sent in both modes; the mode-specific ones are appended
            // after them.
            var template = new List<string>()
            {
                "_CommonScripts",
                "ServiceBusQueueScripts",
                "ServiceBusQueueHeader"
            };

            // Edit mode adds only the edit form. Details mode adds both the queue details and the
            // threshold details views.
            if (editMode)
            {
                template.Add("ServiceBusQueueEdit");
            }
            else
            {
                template.Add("ServiceBusQueueDetails");
                template.Add("ServiceBusEntityThresholdDetails");
            }

            // GetTemplates resolves the collected names into the template content attached to the
            // response.
            returnItem.Template = GetTemplates(template);

            // Return response and ETag...
            return Response_Ok_WithEtag(returnItem);
        }

        /// <summary>
        /// resourceName carries the topic and subscription path, and data is the JSON form of
        /// ResubmitOptions. The return value is non-null only when settings cannot be located.
        /// Otherwise the result of the delete goes into status, and the caller must read
        /// status.StatusOk and status.Message.
        /// </summary>
        private ApiCollection ServiceBusTopicSubscriptionDeleteMessages(string resourceName, string applicationName, string data, ExecutedActionMessage status)
        {
            ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);

            var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);

            // Only the service bus name and its settings are needed here, so the subscription and
            // resource group names are discarded.
            var locateErrorResult = TryLocateServiceBusOptions(applicationName, out _, out _, out var serviceBusName, out var foundSettings);

            if (locateErrorResult != null)
            {
                return locateErrorResult;
            }

            // DeleteMessages reports success or failure as a single boolean for the whole request.
            if (ServiceBusHelper.DeleteMessages(foundSettings, resubmitOptions, serviceBusName, topicName, subscriptionName))
            {
                status.StatusOk = true;

                // In session mode, identifiers are flattened across all sessions. Two sessions
                // with identifiers [a, b] and [c] give a count of 3 and the list "a, b, c".
                if (resubmitOptions.UseSession)
                {
                    var count = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var joinedResult = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
                    status.Message = string.Format("Deleted {0} message(s) with ID(s): {1}.", count, joinedResult);
                }
                else
                {
                    // Without sessions the flat Identifiers list is used, with each entry
                    // converted through ToString.
                    var count = resubmitOptions.Identifiers.Count;
                    var joinedResult = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));
                    status.Message = string.Format("Deleted {0} message(s) with ID(s): {1}.", count, joinedResult);
                }
            }
            else
            {
                // The failure message lists every requested identifier, not which ones failed,
                // because the helper returns only a single boolean.
                status.StatusOk = false;

                if (resubmitOptions.UseSession)
                {
                    var count = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var joinedResult = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
                    status.Message = string.Format("An error occurred while deleting {0} message(s) with ID(s): {1}.", count, joinedResult);
                }
                else
                {
                    var count = resubmitOptions.Identifiers.Count;
                    var joinedResult = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));
                    status.Message = string.Format("An error occurred while deleting {0} message(s) with ID(s): {1}.", count, joinedResult);
                }
            }

            // Both outcomes return null, leaving the caller to build the response from status.
            return null;
        }

        /// <summary>
        /// Persists the already changed settings model, then answers with a collection holding one
        /// item whose Data is a successful ExecutedActionMessage.
        /// </summary>
        private ApiCollection SaveAndReturnStatusOK(SettingsModel settingsModel)
        {
            // Update custom settings...
            SaveSettingsAndClearCache(settingsModel, true);

            var status = new ExecutedActionMessage
            {
                StatusOk = true,
            };

            // The Collection and Item types are named in full, so these particular types are used
            // here.
            var returnObject = new global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Items = new List<global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            returnObject.Items.Add(new global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item { Data = status });
            return Response_Ok(returnObject);
        }

        /// <summary>
        /// resourceName is the resource group name. Only the Description field is taken from the
        /// posted ResourceGroupData, and the whole settings model is written back when the group is
        /// found.
        /// </summary>
        private ApiCollection SaveResourceGroupConfiguration(string resourceName, string applicationName, string data)
        {
            // Retrieve agent settings on Resource Group
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            // The subscription is resolved by name through a cached lookup, not through the
            // settings file.
            var subscriptionName = ServiceBusHelper.GetSubscriptionNameFromApplicationName(applicationName);
            var subscription = ServiceBusHelper.GetCachedSubscriptionByName(subscriptionName);

            if (subscription != null)
            {
                // The settings entry must match both the tenant id and the subscription id of the
                // resolved subscription.
                var serviceBusOption = settingsModel.ServiceBuses.FirstOrDefault(sbo => Strings.Compare(sbo.TenantId, subscription.TenantId) && Strings.Compare(sbo.SubscriptionId, subscription.SubscriptionId));

                if (serviceBusOption != null)
                {
                    // Compares with == and so is case-sensitive, unlike the Strings.Compare
                    // lookups used elsewhere in this file.
                    var resourceGroupSetting = serviceBusOption.ResourceGroups.FirstOrDefault(rg => rg.Name == resourceName);

                    if (resourceGroupSetting != null)
                    {
                        var resourceSettings = JsonConvert.DeserializeObject<ResourceGroupData>(data);

                        // Changes the object held in settingsModel, so the save call below writes
                        // this new description.
                        resourceGroupSetting.Description = resourceSettings.Description;

                        return SaveAndReturnStatusOK(settingsModel);
                    }
                    else
                    {
                        // Each not-found branch goes through Response_InternalServerError with the
                        // code "400" and a message naming the value that failed to match; this one
                        // covers a missing resource group entry.
                        return this.Response_InternalServerError("400", "Not found", "Failed to match the Resource Group from the Resource Name: '" + resourceName + "'.");
                    }
                }
                else
                {
                    // Reached when the subscription exists but no service bus entry in the
                    // settings has its tenant and subscription ids.
                    return this.Response_InternalServerError("400", "Not found", "Failed to match the Subscription configuration from the Application Name: '" + applicationName + "'.");
                }
            }
            else
            {
                // Reached when no cached subscription has the name derived from applicationName.
                return this.Response_InternalServerError("400", "Not found", "Failed to match the Subscription: '" + subscriptionName + "', from the Application Name: '" + applicationName + "'.");
            }
        }
    }
}
