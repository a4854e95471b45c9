/*
 * Builds a monitoring view of an Azure subscription's resource groups and saves per-queue
 * threshold settings for several kinds of message queue. CreateMonitoredResourceGroupsDetails
 * merges the resource groups Azure reports with those configured in a ServiceBusOption into one
 * sorted list, flagging each group as monitored or missing. SaveSpecific loads the current
 * configuration from the settings file and picks a branch from the category name. For AnypointMQ,
 * ActiveMQ or MSMQ it updates or inserts a SpecificQueue under the named instance and writes the
 * configuration back with SaveSettingsAndClearCache. Service Bus categories go to SaveTopic,
 * SaveTopicSubscription or SaveQueue with the same loaded config and result collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Azure.Messaging.ServiceBus.Administration;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Extensions;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.AnypointMQ;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.MSMQ;
using Gallerel.MonitoringAgent.MessageQueue.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using log4net;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;
using Gallerel.Libraries.Contracts.ServiceContracts;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract
    {
        /// <summary>
        /// Example: Azure reports groups A and B, and configuration holds B (enabled) and C
        /// (disabled). The result then lists A (present, not monitored), B (present, monitored,
        /// with its configured description) and C (missing, not monitored).
        /// </summary>
        private static ResourceGroupViewModel CreateMonitoredResourceGroupsDetails(ServiceBusOption configurationSubscription, Subscription azureSubscription, List<ResourceGroup> azureResourceGroups)
        {
            // Create a view specific model.
            ResourceGroupViewModel monitoredSubscription = new ResourceGroupViewModel
            {
                TenantId = azureSubscription.TenantId,
                SubscriptionId = azureSubscription.SubscriptionId,
                SubscriptionName = azureSubscription.DisplayName,
                DisplayName = azureSubscription.DisplayName,
                Sort = Order.DESC,
                LinkToAzurePortal = "https://portal.azure.com/#resource/subscriptions/" + azureSubscription.SubscriptionId + "/",

                Status = azureSubscription.State,

                StatusIcon = azureSubscription.State?.GetEnabledDisabledIcon(),
                StateIsDisabled = Strings.Compare(azureSubscription.State, "Disabled", true),
                AuthorizationSource = azureSubscription.AuthorizationSource?.Replace("RoleBased", "Role based"),
                SubscriptionPolicies = new SubscriptionPoliciesViewModel
                {
                    LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
                    QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
                    SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
                }
            };

            // Set ResourceGroups from Azure and what is in the currently configured
            foreach (var rgExists in azureResourceGroups)
            {
                // Each group reported by Azure starts as present and unmonitored, and it is marked
                // monitored below only if the configuration enables it.
                var monitoredResourceGroup = new MonitoredResourceGroup
                {
                    DisplayName = rgExists.Name,
                    IsMonitored = false,
                    IsMissing = false
                };

                monitoredSubscription.ResourceGroups.Add(monitoredResourceGroup);

                // Takes the first configured entry with a matching name, whether or not it is
                // enabled. Its Description is used only when the check below finds an enabled
                // match.
                var resourceGroupSettings = configurationSubscription.ResourceGroups.FirstOrDefault(rg =>
                    Strings.Compare(rgExists.Name, rg.Name, true));

                // Monitoring needs a configured entry that matches by name and is Enabled. A
                // matching but disabled entry leaves IsMonitored false and copies no description.
                if (configurationSubscription.ResourceGroups.Any(rg => Strings.Compare(rgExists.Name, rg.Name, true) && rg.Enabled))
                {
                    monitoredResourceGroup.IsMonitored = true;
                    monitoredResourceGroup.Description = resourceGroupSettings.Description;
                }
            }

            // Add ResourceGroup that are missing in Azure
            // Missing resource groups are still present in Azure monitor configuration
            foreach (var configuredResourceGroup in configurationSubscription.ResourceGroups)
            {
                // Configured groups that Azure no longer reports are still listed and flagged
                // IsMissing. They keep their own Enabled state and Description, so the view can
                // show monitoring set up for a group that no longer exists.
                if (!azureResourceGroups.Any(rg =>
                        Strings.Compare(configuredResourceGroup.Name, rg.Name, true)))
                {
                    monitoredSubscription.ResourceGroups.Add(new MonitoredResourceGroup
                    {
                        DisplayName = configuredResourceGroup.Name,
                        IsMonitored = configuredResourceGroup.Enabled,
                        IsMissing = true,
                        Description = configuredResourceGroup.Description
                    });
                }
            }

            // Sort the list in alphabetical order
            monitoredSubscription.ResourceGroups?.Sort(delegate (MonitoredResourceGroup rg1, MonitoredResourceGroup rg2) { return String.Compare(rg1.DisplayName, rg2.DisplayName, StringComparison.Ordinal); });

            // The list is sorted with an ordinal comparison, so uppercase letters come before
            // lowercase. For example, "dev", "Prod" and "Test" end up in the order "Prod", "Test",
            // "dev".
            return monitoredSubscription;
        }

        /// <summary>
        /// Save settings and clear cache for specific resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource, for instance a Queue name.</param>
        /// <param name="categoryName">Name of the category, f.e. ActiceMQ Queue, etc.</param>
        /// <param name="applicationName">Application that the resource is part of, for instance ActiveMQ Instance name.</param>
        /// <param name="data">Data containing settings, for instance thresholds.</param>
        /// <returns>API Collection.</returns>
        public ApiCollection SaveSpecific(string resourceName, string categoryName, string applicationName, string data)
        {
            // Any exception below, from JSON deserialization, TimeSpan.Parse, a missing threshold
            // section or the Journal regex, is turned into the "500" response by the catch at the
            // end.
            try
            {
                // URL Decode all parameters
                base.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Get latest configuration from file.
                RemoteConfigurationSettingsModel config = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                // One result collection is shared by all branches. Success paths add a single
                // status item to it, and the Service Bus helpers receive it as a parameter.
                var result = new Collection
                {
                    Items = new List<Item>()
                };

                // Categories are tested one after another with Strings.Compare. Each matching
                // branch returns, so no later category check runs once one has matched.
                if (Strings.Compare(categoryName, "AnypointMQ Queue", true))
                {
                    // Returns null when the loaded configuration has no AnypointMQ instance for
                    // applicationName, which leads to the error response in the else branch.
                    AnypointMQConfiguration anypointmq = AnypointMQHelper.GetAnypointMQConfiguration(config, applicationName);

                    if (anypointmq != null)
                    {
                        // Deserialize the data to handle the updated thresholds.
                        var thresholds = JsonConvert.DeserializeObject<QueueThresholds>(data);

                        // Get the current SpecificQueue with specific name
                        var specificQueue = anypointmq.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);

                        // If the queue already exists
                        if (specificQueue != null)
                        {
                            // Update with the new values.
                            specificQueue.Description = thresholds.Description;
                            // TimeSpan.Parse accepts strings such as "00:05:00" (five minutes) or
                            // "1.02:00:00" (one day two hours). A null or malformed value throws
                            // before the save, so the settings file stays unchanged.
                            specificQueue.WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan);
                            specificQueue.ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan);
                            // If the posted JSON has no MessageQueue object, this line throws and
                            // the catch returns a "500" response.
                            specificQueue.WarningLimit = thresholds.MessageQueue.WarningLimit;
                            specificQueue.ErrorLimit = thresholds.MessageQueue.ErrorLimit;
                            // The whole in-memory config object is persisted here, so the edits
                            // above take effect only through this call.
                            SaveSettingsAndClearCache(config, false);
                        }
                        else // SpecificQueue does not exist, change the model to match the one used for specific queues.
                        {
                            // The new entry is keyed by resourceName exactly as given. The lookup
                            // above compares names case-sensitively, so a name that differs only
                            // in case adds a second entry instead of updating the first.
                            anypointmq.SpecificQueues.Add(new Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings.SpecificQueue
                            {
                                Name = resourceName,
                                Description = thresholds.Description,
                                WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan),
                                WarningLimit = thresholds.MessageQueue.WarningLimit,
                                ErrorLimit = thresholds.MessageQueue.ErrorLimit
                            });

                            // After each insert the list is re-sorted by name with the default
                            // comparer, so the saved file lists queues in name order. Updates keep
                            // the name unchanged, so that path does not re-sort.
                            anypointmq.SpecificQueues =
                                anypointmq.SpecificQueues.OrderBy(sq => sq.Name).ToList();
                            SaveSettingsAndClearCache(config, false);
                        }

                        // Success is reported as one item whose data carries StatusOk true and no
                        // message.
                        var statusMessage = new ExecutedActionMessage
                        {
                            // Add the boolean
                            StatusOk = true
                        };

                        result.Items.Add(new Item
                        {
                            Data = statusMessage
                        });

                        return base.Response_Ok(result);
                    }
                    else
                    {
                        var errorMessage = new ExecutedActionMessage
                        {
                            Message = "Could not find broker named '" + applicationName + "'.",
                            StatusOk = false
                        };

                        // An unknown broker produces an error response with code "400" and title
                        // "Bad Category", with a message that names the broker. Nothing is saved
                        // in this case.
                        return base.Response_InternalServerError("400",
                            "Bad Category",
                            errorMessage.Message, null);
                    }
                }

                // Works like the AnypointMQ branch, but it also stores EvaluationType and saves
                // once after either the update or the insert path.
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // Resolves the ActiveMQ instance by applicationName. A null result leads to
                    // the error response in the else branch.
                    Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings.ActiveMQOption activeMQOption = GetActiveMQOption(config, applicationName);

                    if (activeMQOption != null)
                    {
                        // Deserialize the data to handle the updated thresholds.
                        var thresholds = JsonConvert.DeserializeObject<QueueThresholds>(data);

                        // Get the current SpecificQueue with specific name
                        var specificQueue = activeMQOption.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);

                        // If the queue already exists
                        if (specificQueue != null)
                        {
                            // Update with the new values.
                            specificQueue.Description = thresholds.Description;
                            specificQueue.WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan);
                            specificQueue.ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan);
                            specificQueue.WarningLimit = thresholds.MessageQueue.WarningLimit;
                            specificQueue.ErrorLimit = thresholds.MessageQueue.ErrorLimit;
                            // EvaluationType is copied for ActiveMQ, while the AnypointMQ branch
                            // above leaves it untouched.
                            specificQueue.EvaluationType = thresholds.MessageQueue.EvaluationType;
                        }
                        else // SpecificQueue does not exist, change the model to match the one used for specific queues.
                        {
                            activeMQOption.SpecificQueues.Add(new Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings.SpecificQueue
                            {
                                Name = resourceName,
                                Description = thresholds.Description,
                                WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan),
                                WarningLimit = thresholds.MessageQueue.WarningLimit,
                                ErrorLimit = thresholds.MessageQueue.ErrorLimit,
                                EvaluationType = thresholds.MessageQueue.EvaluationType
                            });

                            activeMQOption.SpecificQueues =
                                activeMQOption.SpecificQueues.OrderBy(sq => sq.Name).ToList();
                        }

                        // A single save here covers both the update and the insert path.
                        SaveSettingsAndClearCache(config, false);

                        var statusMessage = new ExecutedActionMessage
                        {
                            // Add the boolean
                            StatusOk = true
                        };

                        result.Items.Add(new Item
                        {
                            Data = statusMessage
                        });

                        return base.Response_Ok(result);
                    }
                    else
                    {
                        var errorMessage = new ExecutedActionMessage
                        {
                            Message = "Could not find broker named '" + applicationName + "'.",
                            StatusOk = false
                        };

                        return base.Response_InternalServerError("400",
                            "Bad Category",
                            errorMessage.Message, null);
                    }
                }

                // All four MSMQ categories share one branch. The category only selects this branch
                // and does not change what is stored.
                if (Strings.Compare(categoryName, "MSMQ Private Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ Public Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ System Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ Journal Queue", true)
                   )
                {
                    // The MSMQ instance is matched with ==, which is an exact ordinal,
                    // case-sensitive string comparison.
                    var msmqOption = config.MSMQs.FirstOrDefault(q => q.Name == applicationName);
                    if (msmqOption != null)
                    {
                        // Journal Queue has a special name, we don't want the Machinename.
                        if (resourceName.EndsWith("Journal$"))
                        {
                            // For names ending in "Journal$", every substring matching the pattern
                            // is removed. The remaining string is used both for the lookup below
                            // and as the Name of any new entry.
                            resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", String.Empty);
                        }

                        // Case-sensitive lookup on the possibly shortened name. Deserializing
                        // after the lookup has no effect on its result.
                        var specificQueue = msmqOption.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);
                        // Deserialize the data to handle the updated thresholds.
                        var thresholds = JsonConvert.DeserializeObject<QueueThresholds>(data);


                        // If the queue already exists
                        if (specificQueue != null)
                        {
                            // Update with the new values.
                            specificQueue.Description = thresholds.Description;
                            specificQueue.WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan);
                            specificQueue.ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan);
                            specificQueue.WarningLimit = thresholds.MessageQueue.WarningLimit;
                            specificQueue.ErrorLimit = thresholds.MessageQueue.ErrorLimit;
                            // MSMQ entries also keep quota thresholds besides the message-count
                            // limits, for both the queue and its journal.
                            specificQueue.WarningQuota = thresholds.MessageQueue.WarningQuota;
                            specificQueue.ErrorQuota = thresholds.MessageQueue.ErrorQuota;
                            specificQueue.EvaluationType = thresholds.MessageQueue.EvaluationType;

                            // The stored entry's Journal object is changed in place. This requires
                            // a Journal section in the posted JSON and a non-null Journal on the
                            // existing entry, or it throws and the catch answers "500".
                            specificQueue.Journal.WarningLimit = thresholds.Journal.WarningLimit;
                            specificQueue.Journal.ErrorLimit = thresholds.Journal.ErrorLimit;
                            specificQueue.Journal.WarningQuota = thresholds.Journal.WarningQuota;
                            specificQueue.Journal.ErrorQuota = thresholds.Journal.ErrorQuota;
                            specificQueue.Journal.EvaluationType = thresholds.Journal.EvaluationType;

                            SaveSettingsAndClearCache(config, false);
                        }
                        else // SpecificQueue does not exist, change the model to match the one used for specific queues.
                        {
                            // A new MSMQ entry gets a fresh QueueThreshold for its journal, filled
                            // from the posted Journal section.
                            msmqOption.SpecificQueues.Add(new Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings.SpecificQueue
                            {
                                Name = resourceName,
                                Description = thresholds.Description,
                                WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan),
                                WarningLimit = thresholds.MessageQueue.WarningLimit,
                                ErrorLimit = thresholds.MessageQueue.ErrorLimit,
                                WarningQuota = thresholds.MessageQueue.WarningQuota,
                                ErrorQuota = thresholds.MessageQueue.ErrorQuota,
                                EvaluationType = thresholds.MessageQueue.EvaluationType,
                                Journal = new QueueThreshold
                                {
                                    WarningQuota = thresholds.Journal.WarningQuota,
                                    ErrorQuota = thresholds.Journal.ErrorQuota,
                                    WarningLimit = thresholds.Journal.WarningLimit,
                                    ErrorLimit = thresholds.Journal.ErrorLimit,
                                    EvaluationType = thresholds.Journal.EvaluationType
                                }
                            });

                            msmqOption.SpecificQueues =
                                msmqOption.SpecificQueues.OrderBy(sq => sq.Name).ToList();
                            SaveSettingsAndClearCache(config, false);
                        }

                        var statusMessage = new ExecutedActionMessage
                        {
                            StatusOk = true
                        };

                        result.Items.Add(new Item
                        {
                            Data = statusMessage
                        });

                        return base.Response_Ok(result);
                    }
                    else
                    {
                        // Unlike the broker branches, this error response is built straight from
                        // the message, with no ExecutedActionMessage.
                        return base.Response_InternalServerError("400",
                            "Bad Category",
                            "Could not find MSMQ Service named '" + applicationName + "'.", null);
                    }
                }

                // Service Bus categories receive the already-loaded config and the shared result
                // collection, and their return value is passed back as is.
                if (Strings.Compare(categoryName, "Service Bus Topic", true))
                {
                    return SaveTopic(resourceName, applicationName, config, result, data);
                }

                if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    return SaveTopicSubscription(resourceName, applicationName, config, result, data);
                }

                if (Strings.Compare(categoryName, "Service Bus Queue", true))
                {
                    return SaveQueue(resourceName, applicationName, config, result, data);
                }

                // Reached only when no category matched. The error names the category, and no
                // settings are changed.
                return base.Response_InternalServerError("400", "Bad Category", "The Category '" + categoryName + "' did not match any of the Categories that have implemented Edit Queue/Topic Thresholds", null);
            }
            catch (Exception ex)
            {
                // The error text combines the category, the resource name and the exception
                // message, separated by a CRLF line break.
                return base.Response_InternalServerError("500", "Exception", "Failed to save '" + categoryName + "' configuration '" + resourceName + "'.\r\n" + ex.Message, null);
            }
        }
    }
}
