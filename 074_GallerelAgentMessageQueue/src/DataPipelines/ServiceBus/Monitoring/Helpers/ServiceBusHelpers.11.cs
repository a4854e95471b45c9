/*
 * Provides Service Bus helpers for deleting messages, resubmitting dead letters and reading topic
 * metadata. ServiceBusQueueDeleteMessages finds the configuration by application name and reads
 * the delete options from JSON. It then runs the delete and turns the outcome into an
 * ExecutedActionMessage that lists the affected IDs or sessions.
 * ResubmitAllDeadLetterAndDeleteAsync drains the dead-letter subqueue in batches, sending each
 * batch to the target entity. Messages that were sent are completed; any that were not are
 * abandoned, and the run stops there. The topic methods unwrap results from the administration
 * client.
 */
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using ExecutedActionMessage = Gallerel.Libraries.Service.Models.ExecutedActionMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

public partial class ServiceBusHelpers
{
	/// <summary>
	/// Deletes the messages described by the given options from a Service Bus entity.
	/// </summary>
	/// <param name="resourceName">The name of the entity holding the messages.</param>
	/// <param name="applicationName">The name used to locate the Service Bus configuration.</param>
	/// <param name="data">The serialized delete options.</param>
	/// <param name="serviceBusOptions">The configured Service Bus options.</param>
	/// <returns> Execution Message. </returns>
	public ExecutedActionMessage ServiceBusQueueDeleteMessages(string resourceName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
	{
		// Starts with default values; every branch below sets StatusOk and Message.
		var formatTypeMessage = new ExecutedActionMessage();

		//Find Instance
		var serviceBus = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

		// A null lookup and a lookup that carries an Error both go to the failure branch; for a
		// null lookup, the serialized error reads "null".
		if (serviceBus != null && serviceBus.Error == null)
		{
			var serviceBusOption = serviceBus.ServiceBusOption;
			var namespaceName = serviceBus.NamespaceName;

			// The delete options use the ResubmitOptions shape; which of its fields are filled
			// decides the wording of the message.
			var deleteOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);

			var success = DeleteMessages(serviceBusOption, deleteOptions, namespaceName, resourceName);

			if (success)
			{
				formatTypeMessage.StatusOk = true;
				// A session purge lists only the session IDs, not a message count.
				if (deleteOptions.PurgeBySessionID)
				{
					formatTypeMessage.Message = $"Purged one or more messages from session(s): {string.Join(", ", deleteOptions.WithSessionIdentifiers.Select(x => x.SessionId.ToString()))}.";
				}
				else if (deleteOptions.WithSessionIdentifiers != null)
				{
					// Counts across sessions: two sessions with 2 and 3 identifiers give "Deleted
					// 5 message(s)".
					var totalCountMessages = deleteOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
					var identifiersString = string.Join(", ", deleteOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
					formatTypeMessage.Message = $"Deleted {totalCountMessages} message(s) with ID(s): {identifiersString}.";
				}
				else
				{
					var totalCountMessages = deleteOptions.Identifiers.Count();
					var identifiersString = string.Join(", ", deleteOptions.Identifiers.Select(x => x.ToString()));
					formatTypeMessage.Message = $"Deleted {totalCountMessages} message(s) with ID(s): {identifiersString}.";
				}
			}
			else
			{
				formatTypeMessage.StatusOk = false;
				// On failure the branch depends on UseSession, not on whether
				// WithSessionIdentifiers is set.
				if (deleteOptions.UseSession)
				{
					var totalCountMessages = deleteOptions.WithSessionIdentifiers.Sum(s => s.Identifiers.Count);
					var identifiersString = string.Join(", ", deleteOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
					formatTypeMessage.Message = $"An error occurred while deleting {totalCountMessages} message(s) with ID(s): {identifiersString}.";
				}
				else
				{
					var totalCountMessages = deleteOptions.Identifiers.Count;
					var identifiersString = string.Join(", ", deleteOptions.Identifiers.Select(x => x.ToString()));
					formatTypeMessage.Message = $"An error occurred while deleting {totalCountMessages} message(s) with ID(s): {identifiersString}.";
				}
			}
		}
		else
		{
			formatTypeMessage.StatusOk = false;
			// Includes the serialized lookup error in the message so the caller can see why the
			// configuration was not found.
			formatTypeMessage.Message = "Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(serviceBus?.Error);
		}

		return formatTypeMessage;
	}

	/// <summary>
	/// Resubmits all dead-lettered messages to the target entity and completes the ones that were sent.
	/// </summary>
	/// <param name="sbOption">
	/// The service bus option.
	/// </param>
	/// <param name="namespaceName">
	/// The namespace name.
	/// </param>
	/// <param name="targetEntityName">
	/// The target entity name.
	/// </param>
	/// <param name="subscriptionName">
	/// The subscription name.
	/// </param>
	/// <returns>
	/// The <see cref="Task"/>.
	/// </returns>
	public async Task ResubmitAllDeadLetterAndDeleteAsync(
	   ServiceBusOption sbOption,
	   string namespaceName,
	   string targetEntityName,
	   string subscriptionName = null)
	{
		// Holds the size of the last batch for the loop condition; an empty receive ends the loop.
		var messageCount = 0;

		ServiceBusReceiver receiver = null;

		try
		{
			// Opens a receiver on the dead-letter subqueue of the target entity, or of the
			// subscription when one is given.
			receiver = CreateMessageReceiverForSubscriptionType(
				sbOption,
				namespaceName,
				ServiceBusResourceMessageType.DeadLetter,
				targetEntityName,
				subscriptionName,
				500);

			do
			{
				var sentItems = new List<long>();
				// Takes up to 1000 messages and waits at most 2 seconds, so an empty subqueue ends
				// the loop quickly.
				var messages = await receiver.ReceiveMessagesAsync(1000, TimeSpan.FromSeconds(2));
				messageCount = messages.Count;
				if (messageCount > 0)
				{
					// Returns the sequence numbers that were sent; only those are treated as sent
					// below.
					sentItems = await this.SendBatchAsyncToEntityAsync(
						sbOption,
						namespaceName,
						targetEntityName,
						messages.ToList(),
						targetEntityName);

					// Completing removes each resubmitted message from the dead-letter subqueue,
					// so it is not sent twice.
					foreach (var sent in messages.Where(m => sentItems.Contains(m.SequenceNumber)))
					{
						try
						{
							// Complete message
							await receiver.CompleteMessageAsync(sent);
						}
						catch
						{
						}
					}

					// This lazy query is evaluated again at each use, always against the same
					// sentItems.
					var notSent = messages.Where(m => !sentItems.Contains(m.SequenceNumber));

					// Sends message to back to queue
					foreach (var nsent in notSent)
					{
						// Abandoning releases the lock, so the message stays in the dead-letter
						// subqueue.
						await receiver.AbandonMessageAsync(nsent);
					}

					// Stopping here keeps the loop from receiving the same abandoned messages
					// again and again; they are left for a later call.
					if (notSent.Any())
					{
						_logger.LogWarning($"Not all messages were sent. {notSent.Count()} messages were not sent.");
						return;
					}
				}
			}
			while (messageCount > 0);
		}
		finally
		{
			// Close receiver
			if (receiver != null)
				await receiver.DisposeAsync();
		}
	}

	/// <summary>
	/// The awaited Response is converted to its value on return.
	/// </summary>
	public async Task<TopicProperties> GetTopicPropertiesAsync(ServiceBusAdministrationClient adminClient, string topicName)
	{
		var topicProperties = await adminClient.GetTopicAsync(topicName);
		return topicProperties;
	}

	public async Task<TopicRuntimeProperties> GetTopicRuntimePropertiesAsync(ServiceBusAdministrationClient adminClient, string topicName)
	{
		var topicRuntimeProperties = await adminClient.GetTopicRuntimePropertiesAsync(topicName);
		return topicRuntimeProperties;
	}

	/// <summary>
	/// Reads the topic-level runtime properties for topicName, using the same call as
	/// GetTopicRuntimePropertiesAsync.
	/// </summary>
	public async Task<TopicRuntimeProperties> GetTopicSubscriptionRuntimePropertiesAsync(ServiceBusAdministrationClient adminClient, string topicName)
	{
		var topicRuntimeProperties2 = await adminClient.GetTopicRuntimePropertiesAsync(topicName);
		return topicRuntimeProperties2;
	}
}
