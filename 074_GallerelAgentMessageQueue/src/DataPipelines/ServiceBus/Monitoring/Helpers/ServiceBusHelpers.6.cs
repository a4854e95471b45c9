/*
 * Provides helpers that check, locate, update and toggle Azure Service Bus entities for the
 * monitoring agent. Most entry points first resolve an "subscription/resourceGroup/namespace"
 * application name through LocateServiceBusOptionAndManagers, which picks the one enabled
 * configuration for that resource group and prepares the subscriptionsManager and
 * serviceBusManager fields that later lookups read. The save methods then edit that
 * configuration's SpecificTopics list in place from JSON threshold data and return the same
 * settings model. EnableDisable sends a topic, subscription or queue status change through
 * EnableAndDisableHelper, which turns the returned status or any exception into an
 * ExecutedActionMessage. Async Service Bus calls are run synchronously with
 * GetAwaiter().GetResult(), so each one blocks the calling thread.
 */
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public partial class ServiceBusHelpers
    {
        /// <summary>
        /// Reports a forwarding target's state as a message plus icon CSS classes. An empty target
        /// gives a neutral "Disabled" for normal forwarding but a warning when dlq is true, because
        /// dead-lettered messages then lose their source property. Otherwise it loads every topic
        /// and queue in the namespace and reports an error only when neither list has a name that
        /// CheckIfTargetExists accepts.
        /// </summary>
        public (string CheckMessage, string ColorStatus) CheckForwardToStatus(ServiceBusOption sbOption, string resourceGroupName, string namespaceName, string targetEntityName, ServiceBusResourceType serviceBusResourceType, bool dlq, ServiceBusAdministrationClient admin)
        {
            // Starts from the success result; only the branches below replace it.
            var checkMessage = "OK, target entity exists";
            var colorStatus = "fa-check-circle text-success";

            if (!dlq && string.IsNullOrWhiteSpace(targetEntityName))
            {
                checkMessage = "Disabled, this entity is not configured";
                colorStatus = "fa-link-slash";
            }
            else if (dlq && string.IsNullOrWhiteSpace(targetEntityName))
            {
                checkMessage = "Disabled, this entity is not configured. Messages will not have the 'DeadLetterSource' property set which may limit the repair and resubmit feature";
                colorStatus = "fa-bell-exclamation text-warning";
            }
            else
            {
                // Both lists are fetched before matching so a target can be found as either a
                // topic or a queue.
                var topics = GetTopicsAsync(sbOption, admin).GetAwaiter().GetResult();
                var queues = GetQueuesAsync(sbOption, admin).GetAwaiter().GetResult();

                var targetTopicExists = topics.FirstOrDefault(t => this.CheckIfTargetExists(targetEntityName, t.Name));
                var targetQueueExists = queues.FirstOrDefault(q => this.CheckIfTargetExists(targetEntityName, q.Name));

                if (targetTopicExists is null && targetQueueExists is null)
                {
                    checkMessage = "ERROR, target entity does not exist in this namespace";
                    colorStatus = "fa-times-circle text-danger";
                }
            }

            return (checkMessage, colorStatus);
        }

        /// <summary>
        /// Splits a "topic/subscription" path. For example "orders/audit" gives topic "orders" and
        /// subscription "audit"; "orders/audit/x" ignores "x"; "orders", null or empty leave both
        /// outputs as empty strings.
        /// </summary>
        public void GetTopicSubscriptionPathName(string resourceName, out string topicName, out string topicSubscriptionName)
        {
            topicName = string.Empty;
            topicSubscriptionName = string.Empty;

            if (!string.IsNullOrEmpty(resourceName))
            {
                string[] namePieces = resourceName.Split('/');

                // A single piece has no subscription part, so both outputs stay empty.
                if (namePieces.Length > 1)
                {
                    topicName = namePieces.ElementAtOrDefault(0);
                    topicSubscriptionName = namePieces.ElementAtOrDefault(1);
                }
            }
        }

        /// <summary>
        /// Resolves "subscription/resourceGroup/namespace" to a configuration and Azure context,
        /// returning a result whose Error tuple carries a status code on failure. Extra parts are
        /// ignored, so "s/rg/ns/x" uses "ns". Matching is by resource group only: exactly one
        /// option must list that group as enabled, giving 500 for several matches and 404 for none.
        /// </summary>
        public LocateServiceBusResult LocateServiceBusOptionAndManagers(string applicationName, List<ServiceBusOption> serviceBusOptions)
        {
            // Check if a name is provided
            if (string.IsNullOrEmpty(applicationName))
            {
                return new LocateServiceBusResult
                {
                    Error = (true, "400", "Namespace name is required.")
                };
            }

            // Split the string into subscriptionname, rg, and namespace
            string[] parts = applicationName.Split('/');
            // ElementAtOrDefault returns null for absent parts, so "s/rg" leaves namespaceName
            // null and is rejected by the check below.
            string subscriptionName = parts.ElementAtOrDefault(0);
            string resourceGroup = parts.ElementAtOrDefault(1);
            string namespaceName = parts.ElementAtOrDefault(2);

            if (string.IsNullOrEmpty(subscriptionName) || string.IsNullOrEmpty(resourceGroup) || string.IsNullOrEmpty(namespaceName))
            {
                return new LocateServiceBusResult
                {
                    Error = (true, "400", "Invalid namespace name format. Should be 'subscription/resourceGroup/namespace'.")
                };
            }

            // Options without a ResourceGroups list are skipped instead of throwing, and a
            // disabled resource group entry never counts as a match.
            var matchingOptions = serviceBusOptions.Where(opt =>
                   opt.ResourceGroups != null &&
                   opt.ResourceGroups.Any(rg => _messageQueueHelper.Compare(rg.Name, resourceGroup) && rg.Enabled)).ToList();

            // Check for multiple matches
            if (matchingOptions.Count > 1)
            {
                return new LocateServiceBusResult
                {
                    Error = (true, "500", "Not unique", "Multiple configurations with the same name were found. Please ensure each configuration name is unique.")
                };
            }

            if (!matchingOptions.Any())
            {
                return new LocateServiceBusResult
                {
                    Error = (true, "404", "Not found", "No matching ServiceBusOption found for the specified resource group.")
                };
            }

            // Single is safe here because the count checks above leave exactly one match.
            var sbOption = matchingOptions.Single();

            // These two calls come before the lookups below that read subscriptionsManager and
            // serviceBusManager, for the chosen option and resource group.
            LoadAzureConnectionManagerAndSubscriptionManager(sbOption);
            CreateServiceBusManager(sbOption, resourceGroup);

            // Both the display name from the path and the option's configured SubscriptionId must
            // match the same Azure subscription.
            var azureSubscription = subscriptionsManager.GetSubscriptions().FirstOrDefault(sub => _messageQueueHelper.Compare(sub.DisplayName, subscriptionName) && _messageQueueHelper.Compare(sub.SubscriptionId, sbOption.SubscriptionId));

            // The lookup fails when the namespace is missing. A listed namespace with no matching
            // subscription still succeeds and returns a null AzureSubscription.
            if (!serviceBusManager.GetAllNamespaces().Any(x => _messageQueueHelper.Compare(x.Name, namespaceName)))
            {
                return new LocateServiceBusResult
                {
                    Error = (true, "404", "Azure subscription or namespace not found.", "The specified Azure subscription or namespace could not be found.")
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
        /// Runs the full locate step, which also prepares serviceBusManager, then looks up the
        /// namespace object by its name. Any locate error, or a namespace list of null, returns
        /// null.
        /// </summary>
        public Namespace GetNamespaceByName(string namespaceFullName, List<ServiceBusOption> serviceBusOptions)
        {
            var result = LocateServiceBusOptionAndManagers(namespaceFullName, serviceBusOptions);

            if (result.Error == null)
            {
                return this.serviceBusManager.GetAllNamespaces()?.FirstOrDefault(x => _messageQueueHelper.Compare(x.Name, result.NamespaceName));
            }
            return null;
        }

        /// <summary>
        /// Builds select-list items for a UI, one anonymous object per evaluation type in input
        /// order. ComesFirst is shown as "Comes First", Id is the enum's integer value, and
        /// Selected is "selected" only for items equal to evaluationType.
        /// </summary>
        public List<Object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType evaluationType)
        {
            var result = new List<Object>();

            evaluationTypes.ForEach(e =>
            {
                result.Add(new
                {
                    Name = (e == EvaluationType.ComesFirst ? "Comes First" : e.ToString()),
                    Id = (int)e,
                    Image = string.Empty,
                    Selected = evaluationType == e ? "selected" : string.Empty
                });
            });

            return result;
        }

        /// <summary>
        /// Adds or updates the topic thresholds for data.ResourceName in the located configuration,
        /// changing agentSettingsModel in place and returning it. A locate failure returns null
        /// with nothing changed. Unlike SaveTopicSubscription, it does not re-sort SpecificTopics.
        /// </summary>
        public AgentSettingsModel SaveTopic(ActionPostRequestDto data, AgentSettingsModel agentSettingsModel)
        {
            var locateResult = LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);
            if (locateResult.Error != null)
            {
                return null;
            }
            var sbOption = locateResult.ServiceBusOption;
            var namespaceName = locateResult.NamespaceName;

            // The thresholds arrive as JSON in data.Data. TimeSpan.Parse throws on a null or
            // malformed span, before any field of an existing entry is overwritten.
            var updateData = Newtonsoft.Json.JsonConvert.DeserializeObject<TopicThresholds>(data.Data);
            // An existing entry must match both the topic name and the namespace, so the same
            // topic name in another namespace gets its own entry.
            var specificTopic = sbOption.SpecificTopics.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, data.ResourceName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));
            if (specificTopic != null)
            {
                var warningTimeSpan = TimeSpan.Parse(updateData.WarningTimeSpan);
                var errorTimeSpan = TimeSpan.Parse(updateData.ErrorTimeSpan);
                specificTopic.TopicSettings.EvaluationType = updateData.TopicEvaluationType;
                specificTopic.TopicSettings.WarningQuota = updateData.TopicWarningQuota;
                specificTopic.TopicSettings.ErrorQuota = updateData.TopicErrorQuota;
                specificTopic.Description = updateData.TopicDescription;
                specificTopic.EvaluationType = updateData.EvaluationType;
                specificTopic.WarningQuota = updateData.WarningQuota;
                specificTopic.ErrorQuota = updateData.ErrorQuota;
                specificTopic.WarningTimeSpan = warningTimeSpan;
                specificTopic.ErrorTimeSpan = errorTimeSpan;
                specificTopic.WarningLimit = updateData.WarningLimit;
                specificTopic.ErrorLimit = updateData.ErrorLimit;
            }
            else
            {
                // A new topic starts with an empty subscription list. Its time spans are parsed
                // inside the initializer, so a parse failure throws before Add and the list is
                // unchanged.
                sbOption.SpecificTopics.Add(new SpecificTopic
                {
                    TopicName = data.ResourceName,
                    ServiceBusName = namespaceName,
                    Description = updateData.TopicDescription,
                    TopicSettings = new QuotaTimeLimit
                    {
                        EvaluationType = updateData.TopicEvaluationType,
                        WarningQuota = updateData.TopicWarningQuota,
                        ErrorQuota = updateData.TopicErrorQuota
                    },
                    SpecificTopicSubscriptions = new List<SpecificTopicSubscription>(),
                    EvaluationType = updateData.EvaluationType,
                    WarningQuota = updateData.WarningQuota,
                    ErrorQuota = updateData.ErrorQuota,
                    WarningTimeSpan = TimeSpan.Parse(updateData.WarningTimeSpan),
                    ErrorTimeSpan = TimeSpan.Parse(updateData.ErrorTimeSpan),
                    WarningLimit = updateData.WarningLimit,
                    ErrorLimit = updateData.ErrorLimit
                });
            }

            return agentSettingsModel;
        }

        /// <summary>
        /// Adds or updates a subscription's thresholds from data.ResourceName in the form
        /// "topic/subscription", changing agentSettingsModel in place. If the topic has no entry
        /// yet, it creates one from TopicDefault quotas with this subscription as its only child. A
        /// name without '/' yields empty topic and subscription names, and those empty names are
        /// then used for matching and storage.
        /// </summary>
        public AgentSettingsModel SaveTopicSubscription(ActionPostRequestDto data, AgentSettingsModel agentSettingsModel)
        {
            var locateResult = LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);
            if (locateResult.Error != null)
            {
                return null;
            }
            // A located result without an option throws here instead of failing later on a null
            // dereference.
            var sbOption = locateResult.ServiceBusOption ?? throw new ArgumentNullException(nameof(locateResult.ServiceBusOption));
            var namespaceName = locateResult.NamespaceName;

            // Subscription thresholds use the QueueThresholds shape, including
            // DeleteMessageOnResubmit and IgnoreDateTimeUtc.
            var updateData = Newtonsoft.Json.JsonConvert.DeserializeObject<QueueThresholds>(data.Data);

            this.GetTopicSubscriptionPathName(data.ResourceName, out var topicName, out var topicSubscriptionName);

            var specificTopic = sbOption.SpecificTopics.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, topicName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));
            // Read here but not used by the branches below.
            var topicSubscriptionDefault = sbOption.TopicSubscriptionDefault;
            if (specificTopic != null)
            {
                // The subscription is matched on both topic and subscription name with the Compare
                // extension.
                var specificTopicSubscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => spSub.TopicName.Compare(topicName, true) && spSub.SubscriptionName.Compare(topicSubscriptionName, true));

                if (specificTopicSubscription != null)
                {
                    specificTopicSubscription.Description = updateData.Description;
                    specificTopicSubscription.DeleteMessageOnResubmit = updateData.DeleteMessageOnResubmit;
                    // TimeSpan.Parse runs between assignments, so a malformed ErrorTimeSpan throws
                    // after Description, DeleteMessageOnResubmit and WarningTimeSpan have already
                    // been written.
                    specificTopicSubscription.WarningTimeSpan = TimeSpan.Parse(updateData.WarningTimeSpan);
                    specificTopicSubscription.ErrorTimeSpan = TimeSpan.Parse(updateData.ErrorTimeSpan);
                    specificTopicSubscription.WarningLimit = updateData.WarningLimit;
                    specificTopicSubscription.ErrorLimit = updateData.ErrorLimit;
                    specificTopicSubscription.EvaluationType = updateData.EvaluationType;
                    specificTopicSubscription.ErrorQuota = updateData.ErrorQuota;
                    specificTopicSubscription.WarningQuota = updateData.WarningQuota;
                    specificTopicSubscription.IgnoreDateTimeUtc = updateData.IgnoreDateTimeUtc;
                }
                else
                {
                    specificTopic.SpecificTopicSubscriptions.Add(new SpecificTopicSubscription
                    {
                        ServiceBusName = namespaceName,
                        TopicName = topicName,
                        SubscriptionName = topicSubscriptionName,
                        Description = updateData.Description,
                        DeleteMessageOnResubmit = updateData.DeleteMessageOnResubmit,
                        WarningTimeSpan = TimeSpan.Parse(updateData.WarningTimeSpan),
                        ErrorTimeSpan = TimeSpan.Parse(updateData.ErrorTimeSpan),
                        EvaluationType = updateData.EvaluationType,
                        WarningLimit = updateData.WarningLimit,
                        ErrorLimit = updateData.ErrorLimit,
                        WarningQuota = updateData.WarningQuota,
                        ErrorQuota = updateData.ErrorQuota,
                        IgnoreDateTimeUtc = updateData.IgnoreDateTimeUtc
                    });
                }
            }
            else
            {
                // The new topic takes only ErrorQuota, WarningQuota and EvaluationType from
                // TopicDefault; its own time spans and limits are left unset.
                sbOption.SpecificTopics.Add(new SpecificTopic
                {
                    TopicName = topicName,
                    ServiceBusName = namespaceName,
                    Description = string.Empty,
                    ErrorQuota = sbOption.TopicDefault.ErrorQuota,
                    WarningQuota = sbOption.TopicDefault.WarningQuota,
                    EvaluationType = sbOption.TopicDefault.EvaluationType,
                    SpecificTopicSubscriptions = new List<SpecificTopicSubscription>
                        {
                            new SpecificTopicSubscription
                            {
                                ServiceBusName = namespaceName,
                                TopicName = topicName,
                                SubscriptionName = topicSubscriptionName,
                                Description = updateData.Description,
                                DeleteMessageOnResubmit = updateData.DeleteMessageOnResubmit,
                                WarningTimeSpan = TimeSpan.Parse(updateData.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(updateData.ErrorTimeSpan),
                                EvaluationType = updateData.EvaluationType,
                                WarningLimit = updateData.WarningLimit,
                                ErrorLimit = updateData.ErrorLimit,
                                WarningQuota = updateData.WarningQuota,
                                ErrorQuota = updateData.ErrorQuota,
                                IgnoreDateTimeUtc = updateData.IgnoreDateTimeUtc
                            }
                        }
                });
            }

            // The stored SpecificTopics are ordered by namespace and then topic name.
            sbOption.SpecificTopics = sbOption.SpecificTopics.OrderBy(sq => sq.ServiceBusName).ThenBy(sq => sq.TopicName).ToList();
            return agentSettingsModel;
        }

        /// <summary>
        /// Enables or disables one entity picked by categoryName, which must be "Service Bus
        /// Topic", "Service Bus Topic Subscription" or "Service Bus Queue" according to Compare. A
        /// locate failure returns its Error tuple instead of an ExecutedActionMessage. An unmatched
        /// category throws.
        /// </summary>
        public object EnableDisable(string resourceName, string categoryName, string applicationName, AgentSettingsModel agentSettingsModel, bool enable = true)
        {
            var status = enable ? EntityStatus.Active : EntityStatus.Disabled;

            // The three names are passed by ref, so the calls below see the values as
            // StandardUrlEncoded leaves them.
            _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var response = LocateServiceBusOptionAndManagers(applicationName, agentSettingsModel.Monitoring.ServiceBuses);

            if (response != null)
            {
                if (response.Error != null)
                {
                    return response.Error;
                }

                if (categoryName.Compare("Service Bus Topic", true))
                {
                    // The lambda ignores its parameter and uses the captured status, which is the
                    // same value the helper passes in.
                    var executedActionMessage = EnableAndDisableHelper((EntityStatus s) => TopicAction(response.ServiceBusOption, response.NamespaceName, resourceName, status), "Service Bus Topic", resourceName, status);

                    return executedActionMessage;
                }
                else if (categoryName.Compare("Service Bus Topic Subscription", true))
                {
                    // A subscription path is split first, and only the subscription part is used
                    // as the name in the result message.
                    this.GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

                    var executedActionMessage = EnableAndDisableHelper((EntityStatus s) => this.SubscriptionAction(response.ServiceBusOption, response.NamespaceName, topicName, topicSubscriptionName, status), "Service Bus Topic Subscription", topicSubscriptionName, status);

                    return executedActionMessage;
                }
                else if (categoryName.Compare("Service Bus Queue", true))
                {
                    // The queue branch passes the enable flag, and EnableDisableQueue maps it to a
                    // status on its own.
                    var executedActionMessage = EnableAndDisableHelper((EntityStatus s) => EnableDisableQueue(response.ServiceBusOption, response.NamespaceName, resourceName, enable), "Service Bus Queue", resourceName, status);

                    return executedActionMessage;
                }
            }

            throw new Exception($"There is no match for category {categoryName} to support the ({(enable ? "Enable" : "Disable")}) action");
        }

        /// <summary>
        /// Runs a status change and describes the outcome. A null result means the entity was not
        /// found and gives StatusOk false. A non-null result sets StatusOk true, but a message is
        /// written only when the returned status equals the requested Active or Disabled; for
        /// example, requesting Disabled and getting Active back leaves Message as constructed.
        /// Exceptions are caught and logged, and their message is returned without setting
        /// StatusOk.
        /// </summary>
        public ExecutedActionMessage EnableAndDisableHelper(Func<EntityStatus, EntityStatus?> ServiceBusToggleStatus, string entityType, string name, EntityStatus entityStatus)
        {
            var executedActionMessage = new ExecutedActionMessage();

            try
            {
                var newEntityStatus = ServiceBusToggleStatus(entityStatus);

                if (newEntityStatus != null)
                {
                    executedActionMessage.StatusOk = true;

                    // Checking the returned status confirms the service applied the change and not
                    // just that the call completed.
                    if (entityStatus == EntityStatus.Active && newEntityStatus.Value == EntityStatus.Active)
                    {
                        executedActionMessage.Message = $"The {entityType} '{name}' is now Enabled";
                    }
                    else if (entityStatus == EntityStatus.Disabled && newEntityStatus.Value == EntityStatus.Disabled)
                    {
                        executedActionMessage.Message = $"The {entityType} '{name}' is now Disabled";
                    }
                }
                else
                {
                    executedActionMessage = new ExecutedActionMessage
                    {
                        Message = $"Failed to perform action on {entityType} '{name}'.\r\nThe {entityType} name was not found",
                        StatusOk = false
                    };

                    _logger.LogError(executedActionMessage.Message);
                }
            }
            catch (Exception ex)
            {
                // The whole object is replaced, so a StatusOk already set before the exception is
                // discarded.
                executedActionMessage = new ExecutedActionMessage
                {
                    Message = $"Failed to perform action on {entityType} '{name}'.\r\n{ex.Message}"
                };
                _logger.LogError(executedActionMessage.Message, ex);
            }

            return executedActionMessage;
        }

        /// <summary>
        /// Sets a queue's status by reading its current properties, changing Status and writing
        /// them back. It returns the status from the update response, not the value that was
        /// requested.
        /// </summary>
        public EntityStatus? EnableDisableQueue(ServiceBusOption sbOption, string namespacename, string queueName, bool enable)
        {
            var queue = GetQueueAsync(sbOption, namespacename, queueName).GetAwaiter().GetResult();

            queue.Value.Status = enable ? EntityStatus.Active : EntityStatus.Disabled;

            // A new admin client is created for the update, separate from the one GetQueueAsync
            // used for the read.
            var admin = CreateServiceBusAdminClient(sbOption, namespacename);

            var queueProps = admin.UpdateQueueAsync(queue.Value).GetAwaiter().GetResult();

            return queueProps.Value.Status;
        }

        /// <summary>
        /// Updates a topic's status with a read-modify-write through one admin client and returns
        /// the status the service reports. A missing topic surfaces as an exception from the
        /// Service Bus SDK, which EnableAndDisableHelper catches and reports.
        /// </summary>
        public EntityStatus? TopicAction(ServiceBusOption sbOption, string namespaceName, string topicName, EntityStatus entityStatus)
        {
            var admin = CreateServiceBusAdminClient(sbOption, namespaceName);

            var topic = admin.GetTopicAsync(topicName).GetAwaiter().GetResult();
            topic.Value.Status = entityStatus;
            // UpdateTopicAsync sends back the full fetched properties, so only Status differs from
            // what the service returned.
            var topicProps = admin.UpdateTopicAsync(topic).GetAwaiter().GetResult();

            return topicProps.Value.Status;
        }
    }
}
