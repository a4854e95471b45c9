/*
 * Serves the MSMQ and Azure Service Bus queue actions of the monitoring service API: building the
 * MSMQ queue details or edit view, deleting MSMQ or Service Bus messages, resubmitting Service Bus
 * dead-letter messages, and saving which resource groups are monitored. The MSMQ paths look up the
 * application's entry in the settings file, and the Service Bus paths resolve a namespace and
 * options through TryLocateServiceBusOptions. The action methods report their outcome in an
 * ExecutedActionMessage, which is wrapped as the single item of a Collection. Only
 * SaveMonitoredResourceGroups writes settings back, through SaveSettingsAndClearCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Azure;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using log4net;
using LazyCache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Polly;
using Polly.Timeout;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using System.Collections;
using Gallerel.MonitoringAgent.MessageQueue.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue;

public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract
{
        #region AzureServiceBusMethods

    /// <summary>
    /// Builds the details or edit view for one MSMQ queue, with thresholds taken from a matching
    /// specific-queue entry if one exists and from the application's MSMQ entry otherwise; editMode
    /// chooses the tab flags and the template set, and the result is returned with an ETag.
    /// </summary>
    private ApiCollection EditMSMQQueue(string resourceName, string applicationName, string categoryName, bool editMode)

        {
            // Stays None unless a journal resource name is parsed below, so ShowJournalThreshold
            // sees None for every other queue.
            var msmqType = MsmqType.None;

            // Fix MSMQ Journal
            if (resourceName.EndsWith("Journal$") && categoryName.Compare("MSMQ Journal Queue"))
            {
                // The type must be read before the name is shortened, because the Replace on the
                // next line removes the very text it is parsed from.
                GetMSMQJournalDetailsFromResourceName(resourceName, applicationName, ref msmqType);
                // Removes the whole match, including the one character before the type, e.g.
                // "queue\Server_Journal$" becomes "queue", so the lookup of specific queues below
                // uses the base queue name.
                resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", string.Empty);
            }
         
            // An unknown application name throws instead of returning an error response.
            var config = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>().MSMQs.FirstOrDefault(q => q.Name == applicationName) ??
                         throw new Exception("Could not find MSMQ configuration for '" + applicationName + "'.");
            // string.Compare returns 0 only on an exact, case-sensitive match, so a specific queue
            // entry must have the same casing as the resource name.
            var thresholdSchema = config.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName) == 0);

            // The application-wide limits are the default, and a specific queue entry replaces
            // them on the lines below.
            var quotaTimeLimit = (MsmqQuotaTimeLimit)config;
            // IsDefault tells the view whether the limits shown are the application defaults or
            // values set for this queue.
            var isDefault = true;
            var description = string.Empty;
            if (thresholdSchema is not null)
            {
                isDefault = false;
                quotaTimeLimit = thresholdSchema;
                description = thresholdSchema.Description;
            }

            // Supplies the format name and message count shown in the view, worked out from the
            // config, category and possibly shortened resource name.
            var queuePropertiesViewModel = MSMQHelper.GetQueuePropertiesViewModel(config, categoryName, resourceName);
            var responseData = new
            {
                ApplicationName = applicationName,
                CategoryName = categoryName,
                IsDefault = isDefault,
                ResourceName = resourceName,
                Description = config.Description,
                ConfigName = config.Name,
                ServerName = config.ConnectionString,
                queuePropertiesViewModel.FormatName,
                InformationMessage = description,
                ShowJournal = ShowJournalThreshold(config.ConnectionString, categoryName, msmqType),
                Tab = editMode ? "Edit" : "Details",
                EditTab = editMode,
                queuePropertiesViewModel,
                Thresholds = new
                {
                    Times = new
                    {
                        quotaTimeLimit.WarningTimeSpan,
                        quotaTimeLimit.ErrorTimeSpan
                    },
                    Limits = new
                    {
                        quotaTimeLimit.WarningLimit,
                        quotaTimeLimit.ErrorLimit,
                        quotaTimeLimit.WarningQuota,
                        quotaTimeLimit.ErrorQuota,
                        EvaluationTypes = GetEvaluationTypes(new List<EvaluationType> 
                        { 
                            EvaluationType.Always, 
                            EvaluationType.Count, 
                            EvaluationType.Timespan, 
                            EvaluationType.CountOrTimespan 
                        }, 
                        quotaTimeLimit.EvaluationType),

                        Quota = (int)quotaTimeLimit.EvaluationType,
                        queuePropertiesViewModel.Count
                    },

                    JournalLimits = new
                    {
                        WarningQuota = thresholdSchema?.Journal.WarningQuota ?? 0,
                        ErrorQuota = thresholdSchema?.Journal.ErrorQuota ?? 0,
                        EvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                        {
                            EvaluationType.Always,
                            EvaluationType.Timespan
                        }, 
                        thresholdSchema?.Journal.EvaluationType ?? EvaluationType.Always),
                        EvaluationType = (int)(thresholdSchema?.Journal.EvaluationType ?? EvaluationType.Always)
                    }
                }
            };

            // Wraps the anonymous object as the single item of a collection.
            var result = CreateCollection_SingleOk(responseData);
            if (editMode)
            {
                // The edit view uses the edit template and leaves out the two read-only detail
                // templates used below.
                result.Template = GetTemplates(
                [
                    "_CommonScripts",
                    "MSMQEditScripts",
                    "MSMQHeader",                       
                    "MSMQEdit",                    
                ]);
            }
            else
            {
                result.Template = GetTemplates(
                [
                    "_CommonScripts",
                    "MSMQEditScripts",
                    "MSMQHeader",
                    "MSMQQueueDetails",
                    "MSMQThresholdDetails",

                ]);
            }

            // Sent with an ETag, unlike the action responses in this file, which use Response_Ok.
            return Response_Ok_WithEtag(result);
        }
   

        /// <summary>
        /// Method to check if the journal (poison) threshold should be displayed in MSMQ Details.
        /// </summary>
        /// <param name="server">The name of the server.</param>
        /// <param name="categoryName">The category name of the Object.</param>
        /// <param name="type">MSMQ Type, only applicable for Journal (poison) queues.</param>
        /// <returns>True when the threshold section should be shown.</returns>
        private static bool ShowJournalThreshold(string server, string categoryName, MsmqType type)
        {
            // IsRemoteServer is called once for the log and again in the check below.
            LogDebug($"ShowJournalThreshold: Is remote namespace: {MSMQHelper.IsRemoteServer(server)}, category name: {categoryName}, journal type: {type}");

            // True for a local server or any public queue; on a remote server a journal queue
            // counts only when its parsed type is Server, e.g. remote, "MSMQ Journal Queue", type
            // None gives false.
            var value = !MSMQHelper.IsRemoteServer(server) || categoryName.Compare("MSMQ Public Queue", true) ||
                        (categoryName.Compare("MSMQ Journal Queue", true) && type == MsmqType.Server);

            LogDebug($"Show threshold section: {value}");

            return value;
        }

        /// <summary>
        /// Get the journal details for the given resourceName
        /// </summary>
        /// <param name="resourceName">resource name</param>
        /// <param name="applicationName">application name</param>
        /// <param name="type">MSMQ type parsed from the resource name</param>
        private void GetMSMQJournalDetailsFromResourceName(string resourceName, string applicationName, ref MsmqType type)
        {

            // Group 2 is the word characters between the first character of the match and the
            // underscore, e.g. "Server" in "queue\Server_Journal$".
            var regex = new Regex(@"([^\/](\w+)_(\w+\$))");
            var resourceNameMatch = regex.Match(resourceName);
            if (resourceNameMatch.Success)
            {               
                 // On a failed parse only an error is logged; the ref value is left as TryParse
                 // set it.
                 if (!Enum.TryParse(resourceNameMatch.Groups[2].Value, true, out type))
                    LogError($@"Failed to parse MSMQ type for journal topic '{resourceName}'. Application name: {applicationName}");
            }
        }

        /// <summary>
        /// Deletes MSMQ messages by ID and sets the status; exceptions from the config lookup, JSON
        /// parsing or the helper are not caught here and reach the caller.
        /// </summary>
        private static void MSMQQueueDeleteMessages(string resourceName, string categoryName, string applicationName, string data, ExecutedActionMessage status, RemoteConfigurationSettingsModel settingsModel, string tab, MsmqType type = MsmqType.None)
        {
            // The application name is matched here with the ignore-case flag, unlike the exact
            // lookup in EditMSMQQueue.
            var config = settingsModel.MSMQs.FirstOrDefault(l => l.Name.Compare(applicationName, true)) ??
                         throw new Exception("Could not find MSMQ configuration for '" + applicationName + "'.");

            // The data is expected to be a JSON array of URL-encoded message IDs; a JSON null
            // gives a null list.
            var list = JsonConvert.DeserializeObject<List<string>>(data);

            // Deletes one message per ID, each decoded first; a null list deletes nothing.
            foreach (var messageId in list ?? Enumerable.Empty<string>())
                MSMQHelper.DeleteMessageFromQueue(config.ConnectionString, categoryName, resourceName, false,
                    UrlEncodedToString(messageId), 
                    tab,
                    type);

            // Set only after the loop completes; the count reported is the number of IDs received,
            // e.g. "Deleted '3' messages." for three IDs.
            status.StatusOk = true;
            status.Message = $"Deleted '{list?.Count ?? 0}' messages.";
        }

    /// <summary>
    /// Starts resubmitting every dead-letter message of a Service Bus queue; other categories pass
    /// through without any action and reach the template choice with the status left unset.
    /// </summary>
    public ApiCollection ResubmitAllDeadLetterMessages(string resourceName, string categoryName, string applicationName)
    {
        // Switched to "Exception" below when the status is not OK, which picks the error template.
        var operationName = "ExecuteAction";
        var status = new ExecutedActionMessage();
        var result = new Collection
        {
            Items = new List<Item>()
        };

        try
        {
            // The three names arrive URL-encoded and are decoded in place before any comparison or
            // lookup.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (categoryName.Compare("Service Bus Queue", true))
            {
                // A non-null result is an error response that is returned as is.
                var missingArgs = TryLocateServiceBusOptions(applicationName, out _, out _, out var namespaceName, out var sbOption);

                if (missingArgs != null)
                    return missingArgs;

                // Check if the queue is disabled
                var queueProperties = NewServiceBusHelper.GetQueueAsync(sbOption, namespaceName, resourceName).GetAwaiter().GetResult();
                // A null result skips both branches, leaving the status unset.
                if (queueProperties != null)
                {
                    // Disabled queues are refused up front, so no background work is started for
                    // them.
                    if (queueProperties.Value.Status == EntityStatus.Disabled)
                    {
                        status.StatusOk = false;
                        status.Message = "Failed to resubmit dead-letter messages for '" + resourceName + "' because the queue is disabled.";
                    }
                    else
                    {
                        ServiceBusHelper.GetNamesFromApplication(applicationName, out var connectionKey, out var eventKey, out var keyVaultUri);

                        // Resubmit all dead-letter messages for the given resource
                       _ = Task.Run(async () =>
                       {
                           // Runs without being awaited, so this method returns before
                           // resubmission ends and failures inside the task never reach the catch
                           // block below.
                           await NewServiceBusHelper.ResubmitAllDeadLetterAndDeleteAsync(sbOption, namespaceName, resourceName);
                       });

                        // Reports only that the work has started, not that any message was
                        // resubmitted.
                        status.StatusOk = true;
                        status.Message = "Resubmitting dead-letter messages for '" + resourceName + "' has started in the background. This process may take some time, depending on the number of messages. If any errors occur, the remaining messages will stay in the dead-letter subqueue. You can retry the operation if necessary.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Covers exceptions thrown before the background task starts, such as decoding, option
            // lookup or the queue fetch.
            status.Message =
                $"Failed to resubmit all dead-letter messages for entity '{resourceName}' in application '{applicationName}'.\r\n" +
                ex.Message;
            status.StatusOk = false;
        }

        // Relies on StatusOk being false for the failing and unset cases.
        if (!status.StatusOk)
            operationName = "Exception";

        result.Template = GetTemplate(operationName);
        result.Items.Add(new Item { Data = status });

        return Response_Ok(result);
    }

    /// <summary>
    /// Replaces the set of enabled resource groups for the Service Bus entry whose subscription ID
    /// matches the posted one.
    /// </summary>
    public ApiCollection SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName,string data)
    {
        try
        {
            if (!categoryName.Compare("Azure Subscription", true))
            {
                // Wrong categories get code "400" although sent through the internal-server-error
                // response helper.
                return Response_InternalServerError("400", "Bad Category",
                    "The category '" + categoryName + "' does not support this method.");
            }

            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            var container = JsonConvert.DeserializeObject<MonitoredResourceGroups>(data);

            // A null or empty list of group names is rejected with the "Bad Settings" response at
            // the end.
            if (container is { ResourceGroupNames.Count: > 0 })
            {

                // The subscription ID in the posted data selects the entry; resourceName is used
                // only in messages.
                var config = settingsModel.ServiceBuses.FirstOrDefault(s => s.SubscriptionId.Compare(container.SubscriptionId, true));

                if (config == null) return Response_InternalServerError("500", "Exception", $"An error occurred while saving the '{categoryName}' configuration for '{resourceName}'.");

                // Every group is disabled first, so groups missing from the posted list stay
                // stored but disabled.
                config.ResourceGroups.ForEach(s => s.Enabled = false);

                // E.g. stored A and B with posted [B, C] gives A disabled, B enabled and C added
                // as enabled.
                foreach (var group in container.ResourceGroupNames)
                {
                    var found = config.ResourceGroups.FirstOrDefault(r => r.Name.Compare(group));
                    if (found == null)
                        config.ResourceGroups.Add(new ResourceGroupSettings { Enabled = true, Name = group });
                    else
                        found.Enabled = true;
                }

                    // Writes the changed settings back and clears the cache.
                    SaveSettingsAndClearCache(settingsModel);

                var status = new ExecutedActionMessage
                {
                    StatusOk = true
                };

                var result = new Collection
                {
                    Items = new List<Item>()
                };

                // Respond
                result.Items.Add(new Item { Data = status });
                // Returned without a template, unlike ResubmitAllDeadLetterMessages.
                return Response_Ok(result);
                
                }
            else
                return Response_InternalServerError("400", "Bad Settings", "At least one active resource group must be included in the monitoring configuration.");
        }
        catch (Exception e)
        {
            // Also catches JSON errors in the posted data and failures while saving.
            return Response_InternalServerError("500", "Exception",
                $"An error occurred while saving the '{categoryName}' configuration for '{resourceName}'.\r\n{e.Message}");
        }
    }

    /// <summary>
    /// Deleted messages in a service bus sub queue.
    /// </summary>
    /// <param name="resourceName">Service Bus Queue Name/Service Bus Topic Name/Service Bus Subscription Name </param>
    /// <param name="applicationName">Name of the application</param>
    /// <param name="data"><see cref="ResubmitOptions"/></param>
    /// <param name="status"><see cref="ExecutedActionMessage"/></param>
    /// <returns>An <see cref="ApiCollection"/>action response.</returns>
    private ApiCollection ServiceBusQueueDeleteMessages(string resourceName, string applicationName, string data, ExecutedActionMessage status)
    {
        // A non-null result is an error response that is returned as is.
        var missingArgs = TryLocateServiceBusOptions(applicationName, out _, out _, out var namespaceName, out var sbOption);

        if (missingArgs != null)
            return missingArgs;

        // Deserialize the data to ResubmitOptions
        var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);

        // The helper's boolean result selects between the success message and the error response
        // below.
        if (ServiceBusHelper.DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName))
        {
            status.StatusOk = true;

            // Check if resubmitOptions.PurgeBySessionID is true
            if (resubmitOptions.PurgeBySessionID)
            {
                // Purging by session lists only session IDs, not message identifiers.
                status.Message = $"Purged one or more messages from session(s): {string.Join(", ", resubmitOptions.WithSessionIdentifiers.Select(x => x.SessionId.ToString()))}.";
            }
            else if (resubmitOptions.WithSessionIdentifiers != null)
            {
                // Calculate the number of messages to be deleted from all session identifiers
                var messageCount = resubmitOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
                // Flattens the identifiers of all sessions, e.g. sessions holding 2 and 3
                // identifiers report 5 messages.
                var sequenceNumbers = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
                status.Message = $"Deleted {messageCount} message(s) with ID(s): {sequenceNumbers}.";
            }
            else
            {
                // Used when no session identifiers were sent; the plain identifier list gives the
                // count.
                var messageCount = resubmitOptions.Identifiers.Count();
                // Normal identifiers are used
                var sequenceNumbers = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));
                status.Message = $"Deleted {messageCount} message(s) with ID(s): {sequenceNumbers}.";
            }

            // The status is the only item of the collection.
            var result = new Collection
            {
                Items = new List<Item>
                {
                    new Item { Data = status }
                }
            };

            return Response_Ok(result);
        }

        // On failure the branch is chosen by UseSession rather than by whether session identifiers
        // are present.
        status.StatusOk = false;

        // Same logic as above for error message
        if (resubmitOptions.UseSession)
        {
            // Calculate the number of messages to be deleted from all session identifiers
            var messageCount = resubmitOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
            // Lists the identifiers of all sessions, as in the success message.
            var sequenceNumbers = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
            status.Message = $"An error occurred while deleting {messageCount} message(s) with ID(s): {sequenceNumbers}.";
        }
        else
        {
            // Normal identifiers are used
            var messageCount = resubmitOptions.Identifiers.Count;
            // Lists the plain identifiers that were meant to be deleted.
            var sequenceNumbers = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));
            status.Message = $"An error occurred while deleting {messageCount} message(s) with ID(s): {sequenceNumbers}.";
        }


        // The error title is empty; the detail carries the status message built above.
        return Response_InternalServerError("500", string.Empty, status.Message);
    }

    #endregion
}
