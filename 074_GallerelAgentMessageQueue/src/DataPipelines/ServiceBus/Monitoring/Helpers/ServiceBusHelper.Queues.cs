/*
 * Handles the queue side of the Service Bus helper. It stores per-queue threshold settings in the
 * agent settings, deletes chosen messages and reports the result as text, moves dead-lettered
 * messages back to their entity, and chooses between default and entity-specific time limits.
 * SaveQueue and ServiceBusQueueDeleteMessages first resolve the ServiceBusOption and namespace
 * name for an application through LocateServiceBusOptionAndManagers, then act on that option.
 * SaveQueue changes the settings model it is given in place and returns that same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Models.Generic;
using Polly;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
    /// <summary>
    /// Updates the matching SpecificQueue, or adds a new one, from the thresholds JSON in
    /// data.Data. When the service bus can't be located it returns null and sets errorMessage;
    /// otherwise it returns the same agentSettingsModel, already changed. Bad JSON or an unparsable
    /// time span throws instead of setting errorMessage.
    /// </summary>
    public AgentSettingsModel SaveQueue(ActionPostRequestDto data, AgentSettingsModel agentSettingsModel, out string errorMessage)
    {
        errorMessage = null;
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(data.Data);

        // Resolves the option and namespace name for data.ApplicationName among the configured
        // service buses.
        var locateServiceBusResult = this.LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);

        if (locateServiceBusResult.Error != null)
        {
            errorMessage = "Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(locateServiceBusResult.Error);
            return null;
        }

        // A result with no Error and no option is thrown as an exception, not reported through
        // errorMessage.
        var sBusOption = locateServiceBusResult.ServiceBusOption ?? throw new InvalidOperationException("ServiceBusOption is null with no apparent error");
        var namespaceName = locateServiceBusResult.NamespaceName;

        var uim = JsonConvert.DeserializeObject<QueueThresholds>(data.Data)
                  ?? throw new InvalidOperationException("Deserializing failed; null result");

        // A queue matches only when both the queue name and the namespace name pass the helper's
        // Compare. Only the first match is updated, so any later duplicates stay unchanged.
        var sq = sBusOption.SpecificQueues.FirstOrDefault(q => this._messageQueueHelper.Compare(q.QueueName, data.ResourceName) &&
                                                               this._messageQueueHelper.Compare(q.ServiceBusName, namespaceName)
        );

        if (sq != null)
        {
            // The name is rewritten with the request's ResourceName even though it already
            // matched, so the request's form of the name is kept.
            sq.QueueName = data.ResourceName;
            sq.Description = uim.Description;
            sq.DeleteMessageOnResubmit = uim.DeleteMessageOnResubmit;
            // TimeSpan.Parse turns "00:05:00" into five minutes. A malformed string throws here,
            // after QueueName, Description and DeleteMessageOnResubmit have already been assigned.
            sq.WarningTimeSpan = TimeSpan.Parse(uim.WarningTimeSpan);
            sq.ErrorTimeSpan = TimeSpan.Parse(uim.ErrorTimeSpan);
            sq.WarningLimit = uim.WarningLimit;
            sq.ErrorLimit = uim.ErrorLimit;
            sq.WarningQuota = uim.WarningQuota;
            sq.ErrorQuota = uim.ErrorQuota;
            sq.EvaluationType = uim.EvaluationType;
            sq.AutoForwardLevel = uim.AutoForwardLevel;
            sq.DeliveryCountEvaluationType = uim.DeliveryCountEvaluationType;
            sq.WarningDeliveryCount = uim.WarningDeliveryCount;
            sq.ErrorDeliveryCount = uim.ErrorDeliveryCount;
            sq.IgnoreDateTimeUtc = uim.IgnoreDateTimeUtc;
            sq.OnlyIgnoreDateTimeUtcSet = uim.OnlyIgnoreDateTimeUtcSet;
        }
        else
        {
            // The new entry carries the located namespace name, so the match above finds it on the
            // next save for the same application.
            sBusOption.SpecificQueues.Add(new SpecificQueue
            {
                QueueName = data.ResourceName,
                ServiceBusName = namespaceName,
                Description = uim.Description,
                DeleteMessageOnResubmit = uim.DeleteMessageOnResubmit,
                WarningTimeSpan = TimeSpan.Parse(uim.WarningTimeSpan),
                ErrorTimeSpan = TimeSpan.Parse(uim.ErrorTimeSpan),
                WarningLimit = uim.WarningLimit,
                ErrorLimit = uim.ErrorLimit,
                WarningQuota = uim.WarningQuota,
                ErrorQuota = uim.ErrorQuota,
                EvaluationType = uim.EvaluationType,
                AutoForwardLevel = uim.AutoForwardLevel,
                DeliveryCountEvaluationType = uim.DeliveryCountEvaluationType,
                WarningDeliveryCount = uim.WarningDeliveryCount,
                ErrorDeliveryCount = uim.ErrorDeliveryCount,
                IgnoreDateTimeUtc = uim.IgnoreDateTimeUtc,
                OnlyIgnoreDateTimeUtcSet = uim.OnlyIgnoreDateTimeUtcSet
            });
        }

        return agentSettingsModel;
    }

    /// <summary>
    /// Deletes the messages named in the ResubmitOptions JSON from resourceName. It reports the
    /// outcome in an ExecutedActionMessage, and a failed lookup also comes back as a message rather
    /// than an exception.
    /// </summary>
    public ExecutedActionMessage ServiceBusQueueDeleteMessages(string resourceName, string applicationName, string data,
        List<ServiceBusOption> serviceBusOptions)
    {
        var eam = new ExecutedActionMessage();

        var locateServiceBusResult = this.LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

        // The null check, together with the null-conditional on Error, lets a missing result
        // produce a failure message too.
        if (locateServiceBusResult is null || locateServiceBusResult.Error is not null)
        {
            eam.StatusOk = false;
            eam.Message = "Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(locateServiceBusResult?.Error);
            return eam;
        }

        var serviceBusOption = locateServiceBusResult.ServiceBusOption;
        var namespaceName = locateServiceBusResult.NamespaceName;

        var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);

        // The returned flag decides only StatusOk and which text is built below.
        var deleteSucceeded = this.DeleteMessages(serviceBusOption, resubmitOptions, namespaceName, resourceName, null);

        if (deleteSucceeded)
        {
            eam.StatusOk = true;
            // On success the text depends on the mode. A session purge lists session IDs;
            // otherwise IDs come from the per-session identifiers when present, else from the flat
            // Identifiers list.
            if (resubmitOptions.PurgeBySessionID)
            {
                eam.Message = $"Purged one or more messages from session(s): {string.Join(", ", resubmitOptions.WithSessionIdentifiers.Select(x => x.SessionId.ToString()))}.";
            }
            else
            {
                if(resubmitOptions.WithSessionIdentifiers is not null)
                {
                    // The count is the sum over sessions, so sessions with 3 and 2 identifiers
                    // give "Deleted 5 message(s)".
                    int itemCount = resubmitOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
                    string resubmitTargetQueueItemIdentifierString = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));

                    eam.Message = $"Deleted {itemCount} message(s) with ID(s): {resubmitTargetQueueItemIdentifierString}.";
                }
                else
                {
                    var itemCount = resubmitOptions.Identifiers.Count();
                    string resubmitTargetQueueItemIdentifierString = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));

                    eam.Message = $"Deleted {itemCount} message(s) with ID(s): {resubmitTargetQueueItemIdentifierString}.";
                }
            }
        }
        else
        {
            eam.StatusOk = false;
            // On failure the ID source is chosen by UseSession: the per-session identifiers when
            // it is set, otherwise the flat Identifiers list.
            if (resubmitOptions.UseSession)
            {
                var itemCount = resubmitOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
                string resubmitTargetQueueItemIdentifierString = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));

                eam.Message = $"An error occurred while deleting {itemCount} message(s) with ID(s): {resubmitTargetQueueItemIdentifierString}.";
            }
            else
            {
                var itemCount = resubmitOptions.Identifiers.Count;
                string resubmitTargetQueueItemIdentifierString = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));

                eam.Message = $"An error occurred while deleting {itemCount} message(s) with ID(s): {resubmitTargetQueueItemIdentifierString}.";
            }
        }

        return eam;
    }

    /// <summary>
    /// Moves dead-lettered messages back to targetEntityName in rounds of up to 1000. It stops when
    /// a receive returns nothing or when any message in a round was not sent or not completed.
    /// </summary>
    public async Task ResubmitAllDeadLetterAndDeleteAsync(ServiceBusOption sbOption, string namespaceName, string targetEntityName, string? subscriptionName = null)
    {
        // Declared outside the loop because the do-while condition reads the count from the last
        // round.
        int messageCount = 0;

        ServiceBusReceiver receiver = null;

        try
        {
            // The receiver reads the dead-letter queue of the target entity, or of the named
            // subscription when subscriptionName is given.
            receiver = this.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName,
                ServiceBusResourceMessageType.DeadLetter, targetEntityName, subscriptionName, 500);

            do
            {
                List<long> sentItems = new List<long>();

                // Fetch out messages
                var messages = await receiver.ReceiveMessagesAsync(1000, TimeSpan.FromSeconds(2));
                // Each round takes up to 1000 messages and waits at most two seconds. An empty
                // round ends the loop.
                messageCount = messages.Count;

                // Sent items are matched by sequence number, which splits each round into
                // completed and abandoned messages.
                if (messageCount > 0)
                {
                    // Send messages to entity and get the list of message IDs that were sent
                    sentItems = await this.SendBatchAsyncToEntityAsync(sbOption, namespaceName, targetEntityName, messages.ToList(), targetEntityName);

                    // Complete only messages that have been sent
                    var sent = messages.Where(m => sentItems.Contains(m.SequenceNumber));

                    // Foreach message that was sent, complete it
                    var completeFailed = false;
                    // sent and notSent are deferred LINQ queries over the received list. They are
                    // evaluated again on each enumeration, including the later Any() and Count()
                    // calls.
                    foreach (var item in sent)
                    {
                        try
                        {
                            // A completion failure is logged and ends the run after this round,
                            // so that message is not received and sent again in this run.
                            await receiver.CompleteMessageAsync(item);
                        }
                        catch (Exception ex)
                        {
                            completeFailed = true;
                            _logger.LogError(ex, $"Failed to complete message {item.SequenceNumber} after it was sent.");
                        }
                    }
                    
                    // Not complete or leave messages that have NOT been sent
                    var notSent = messages.Where(m => !sentItems.Contains(m.SequenceNumber));

                    // Foreach message that was not sent, leave it
                    foreach (var item in notSent)
                    {
                        // Abandoning releases the lock, so these messages stay in the dead-letter
                        // queue for a later run.
                        await receiver.AbandonMessageAsync(item);
                    }

                    // Stopping here keeps the next receive from picking up the just-abandoned
                    // messages and sending them again within this run.
                    if (notSent.Any())
                    {
                        _logger.LogWarning($"Not all messages were sent. {notSent.Count()} messages were not sent.");
                        break;
                    }

                    if (completeFailed)
                    {
                        break;
                    }
                }
            } while (messageCount > 0);
        }
        finally
        {
            // Disposal runs even when receive, send, complete or abandon throws. The receiver is
            // null here only if its creation failed.
            if (receiver != null)
            {
                await this.DisposeReceiverAsync(receiver);
            }
        }
    }

    /// <summary>
    /// Method for evaluating time limits for a specific Entity.
    /// </summary>
    /// <param name="specificEntity">Service Bus Queue or Topic</param>
    /// <param name="defaultThresholds">All thresholds (sizes)</param>
    /// <param name="apply">Delegate for applying threshold to specific entity</param>
    public QuotaTimeLimit EvaluateTimeLimits(SpecificEntityWithIgnoreDateTimeUtc specificEntity, QuotaTimeLimit defaultThresholds, Func<QuotaTimeLimit, string, QuotaTimeLimit> apply)
    {
        QuotaTimeLimit timeLimit;

        // Without a specific entity the defaults apply. The label string passed to apply records
        // which source was used.
        if (specificEntity == null)
        {
            timeLimit = apply(defaultThresholds, "default thresholds");
        }
        else if (specificEntity.OnlyIgnoreDateTimeUtcSet == true)
        {
            timeLimit = apply(defaultThresholds,
                "default thresholds due to OnlyIgnoreDateTimeUtcSet");
        }
        else
        {
            timeLimit = apply(specificEntity, "specific queue thresholds");
        }

        return timeLimit;
    }
}
