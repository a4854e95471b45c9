namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Agent.Core.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.MIME;

using Serilog;

using System.IO;
using System.IO.Compression;
using System.Text;

public partial class ServiceBusHelpers
{
	#region Public Methods

	public (ServiceBusMessage, PostMessage) CreateServiceBusMessage(string data)
	{
		PostMessage message = ValidateAndGetPostData(data);

		ServiceBusMessage brokeredMessage;

		// The posted body bytes are always read as UTF-8 first; the chosen encoding is applied to
		// that text afterwards.
		string messageBody = Encoding.UTF8.GetString(message.Message, 0, message.Message.Length);

		// https://docs.microsoft.com/en-gb/dotnet/standard/base-types/character-encoding
		brokeredMessage = InstantiateBrokeredMessageFromStream(message.Encoding, messageBody);

		brokeredMessage.Subject = message.Subject;

		brokeredMessage.CorrelationId = message.CorrelationId;
		brokeredMessage.ContentType = message.ContentType;

		// An empty or whitespace MessageId is replaced with a new GUID so the sent message always
		// carries an identifier.
		if (string.IsNullOrWhiteSpace(message.MessageId))
		{
			brokeredMessage.MessageId = Guid.NewGuid().ToString();
		}
		else
		{
			brokeredMessage.MessageId = message.MessageId;
		}

		brokeredMessage.SessionId = message.SessionId;
		brokeredMessage.ReplyToSessionId = message.ReplyToSessionId;
		// DateTime.MinValue and TimeSpan.Zero are the "not set" values left by JSON defaults, so
		// the broker's defaults are kept for them.
		if (message.ScheduledEnqueueTimeUtc != DateTime.MinValue)
		{
			brokeredMessage.ScheduledEnqueueTime = message.ScheduledEnqueueTimeUtc;
		}
		if (message.TimeToLive != TimeSpan.Zero)
		{
			brokeredMessage.TimeToLive = message.TimeToLive;
		}

		brokeredMessage.To = message.To;
		brokeredMessage.ReplyTo = message.ReplyTo;

		foreach (var item in message.Properties)
		{
			// Dictionary Add throws on a duplicate key if the properties carry the same key twice.
			brokeredMessage.ApplicationProperties.Add(item.Key, item.Value);
		}

		return (brokeredMessage, message);
	}

	public PostMessage ValidateAndGetPostData(string data)
	{
		JsonSerializerSettings settings = new JsonSerializerSettings
		{
			NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
			MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
		};

		// A JSON literal null deserializes to null and is turned into an ArgumentException here.
		PostMessage posted = Newtonsoft.Json.JsonConvert.DeserializeObject<PostMessage>(data, settings)
			?? throw new ArgumentException("Failed to parse the 'data' argument.");

		if (string.IsNullOrWhiteSpace(posted.TargetEntityName))
		{
			throw new ArgumentException("Target entity name cannot be empty. Please provide a valid entity name.");
		}

		// Trimmed after the whitespace check, so the name used for sending has no surrounding
		// whitespace.
		posted.TargetEntityName = posted.TargetEntityName.Trim();

		return posted;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Creates new brokered message from the posted message data with specified encoding.
	/// Return brokered message.
	/// </summary>
	/// <param name="encoding"></param>
	/// <param name="messageBody"></param>
	/// <returns></returns>
	private ServiceBusMessage InstantiateBrokeredMessageFromStream(string encoding, string messageBody)
	{
		ServiceBusMessage brokeredMessage;

		// The match is exact and case-sensitive; any unlisted name, including null, falls to the
		// UTF-8 default. Each branch encodes the text in the target encoding and decodes it back,
		// so characters the encoding cannot represent are replaced.
		switch (encoding)
		{
			case "ISO-8859-1":
				brokeredMessage = new ServiceBusMessage(
					Encoding.GetEncoding("ISO-8859-1").GetString(
						Encoding.GetEncoding("ISO-8859-1").GetBytes(messageBody)
					)
				);
				break;
			case "Windows-1252":
				brokeredMessage = new ServiceBusMessage(
					Encoding.GetEncoding(1252).GetString(
						Encoding.GetEncoding(1252).GetBytes(messageBody)
					)
				);
				break;
			case "EBCDIC (IBM037)":
				brokeredMessage = new ServiceBusMessage(
					Encoding.GetEncoding("IBM037").GetString(
						Encoding.GetEncoding("IBM037").GetBytes(messageBody)
					)
				);
				break;
			case "ASCII":
				brokeredMessage = new ServiceBusMessage(
						Encoding.ASCII.GetString(
							Encoding.ASCII.GetBytes(
								messageBody
							)
						)
					);
				break;
			case "UTF-8":
				brokeredMessage = new ServiceBusMessage(
						Encoding.UTF8.GetString(
							Encoding.UTF8.GetBytes(
								messageBody
							)
						)
					);
				break;
			case "UTF-16":
				brokeredMessage = new ServiceBusMessage(
						Encoding.Unicode.GetString(
							Encoding.Unicode.GetBytes(
								messageBody
							)
						)
					);
				break;
			default:
				brokeredMessage = new ServiceBusMessage(
						Encoding.UTF8.GetString(
							Encoding.UTF8.GetBytes(
								messageBody
							)
						)
					);
				break;
		}
		return brokeredMessage;
	}

	/// <summary>
	/// Posts the brokered message to the service bus queue.
	/// </summary>
	/// <param name="namespaceName"></param>
	/// <param name="entityName"></param>
	/// <param name="message"></param>
	/// <returns></returns>
	private async Task PostMessageToServiceBus(ServiceBusOption sbOption, string namespaceName, string entityName, ServiceBusMessage message)
	{
		var client = CreateServiceBusClient(sbOption, namespaceName);

		ServiceBusSender sender = client.CreateSender(entityName);

		try
		{
			await sender.SendMessageAsync(message);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, $"Encountered an error while trying to POST a message to entity: {entityName}");
			throw;
		}
		finally
		{
			// Both are disposed even when the send fails, since the client is created per call.
			sender.DisposeAsync().GetAwaiter().GetResult();
			client.DisposeAsync().GetAwaiter().GetResult();
		}
	}

	/// <summary>
	/// Non-blocking peek + delete in batches. 
	/// Removes messages matching sequenceNumbers while skipping non-target messages
	/// without locking them.
	/// </summary>
	public async Task<long> RemoveMessage(ServiceBusReceiver receiver, List<long>? sequenceNumbers)
	{
		// HashSet of the sequences we want to remove
		if (sequenceNumbers is null || sequenceNumbers.Count == 0)
		{
			return 0;
		}
		var targetSequences = new HashSet<long>(sequenceNumbers);
		long messagedDeletedCount = 0L;

		try
		{
			int maxLoops = 50;
			var seenSequences = new HashSet<long>();

			// Stops after 50 batches even if targets remain, so one call touches at most 50 × 200
			// = 10,000 messages; unmatched sequence numbers are left in the set and simply not
			// counted.
			while (targetSequences.Count > 0 && maxLoops-- > 0)
			{
				// Receive up to 200 messages non-blockingly
				var receivedMessages = await receiver.ReceiveMessagesAsync(maxMessages: 200, maxWaitTime: TimeSpan.FromSeconds(5));

				if (receivedMessages.Count == 0)
					break; // No messages => exit

				// Prepare concurrent tasks for each message we care about
				var tasks = new List<Task>(receivedMessages.Count);

				bool wrapped = false;
				foreach (var msg in receivedMessages)
				{
					// A message seen before means the entity has been read through once.
					if (!seenSequences.Add(msg.SequenceNumber))
					{
						wrapped = true;
					}
					// Remove doubles as the match test, so a sequence number listed twice is
					// completed at most once and counted once.
					if (targetSequences.Remove(msg.SequenceNumber))
					{
						tasks.Add(receiver.CompleteMessageAsync(msg));
						++messagedDeletedCount;

					}
					else
					{
						// Non-target messages are abandoned so they return to the entity at once
						// instead of staying locked until the lock expires.
						tasks.Add(receiver.AbandonMessageAsync(msg));
					}
				}

				// Complete them concurrently
				await Task.WhenAll(tasks);

				if (wrapped)
					break;
			}
		}
		catch (ServiceBusException ex)
		{
			// If not transient, rethrow
			if (!ex.IsTransient)
				throw;
		}

		return messagedDeletedCount;
	}

	/// <summary>
	/// Deletes messages based on resubmit options.
	/// </summary>
	/// <param name="sbOption">The service bus option.</param>
	/// <param name="resubmitOptions">The resubmit options.</param>
	/// <param name="namespaceName">The name of service bus namespace.</param>
	/// <param name="entityName">The name of service bus entity.</param>
	/// <param name="topicSubscriptionName">The name of service bus subscription.</param>
	public bool DeleteMessages(ServiceBusOption sbOption, ResubmitOptions resubmitOptions, string namespaceName,
		string entityName, string topicSubscriptionName = null)
	{
		// Session mode needs at least one session entry and plain mode at least one identifier;
		// otherwise nothing is touched and false is returned.
		if (
			(resubmitOptions.UseSession && (resubmitOptions.WithSessionIdentifiers == null || resubmitOptions.WithSessionIdentifiers.Count == 0)) ||
			(!resubmitOptions.UseSession && (resubmitOptions.Identifiers == null || !resubmitOptions.Identifiers.Any()))
		)
		{
			return false;
		}

		var managementClient = CreateServiceBusAdminClient(sbOption, namespaceName);
		long activeMessageCount, deadLetterMessageCount, scheduledCount;
		bool deleted = false;

		#region Get Statistic

		// An empty or whitespace subscription name means the entity is a queue; otherwise counts
		// come from the subscription, but the scheduled count comes from the topic because
		// scheduled messages sit on the topic.
		if (string.IsNullOrWhiteSpace(topicSubscriptionName))
		{
			var properties = GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

			activeMessageCount = properties.Value.ActiveMessageCount;
			deadLetterMessageCount = properties.Value.DeadLetterMessageCount;
			scheduledCount = properties.Value.ScheduledMessageCount;
		}
		else
		{
			var topic = GetTopicAsync(managementClient, entityName).GetAwaiter().GetResult();
			var properties = GetTopicPropertiesAsync(managementClient, entityName).GetAwaiter().GetResult();
			var topicDescription = GetTopicDescription(topic, properties);
			var subscriptionDescription = GetTopicSubscriptionAsync(sbOption, namespaceName, topic, topicSubscriptionName).GetAwaiter().GetResult();

			activeMessageCount = subscriptionDescription.ActiveMessageCount;
			deadLetterMessageCount = subscriptionDescription.DeadLetterMessageCount;
			scheduledCount = topicDescription.ScheduledMessageCount;
		}

		#endregion
		#region Delete messages

		// Each tab block runs only when its count, read once above, is positive, so an entity that
		// looks empty is skipped even if messages arrive later.
		if (deadLetterMessageCount > 0 && resubmitOptions.Tab.Compare("DeadLetter"))
		{
			ServiceBusReceiver receiver = null;
			try
			{
				receiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, entityName,
					topicSubscriptionName);

				#region Actions

				List<long>? ids = resubmitOptions.Identifiers;
				// Session identifiers, when present, replace the plain list, since dead-lettered
				// messages are read here without a session receiver.
				if (resubmitOptions.WithSessionIdentifiers != null)
				{
					ids = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers)
						.ToList();
				}

				deleted = DeleteMessageBySequenceNumbersAsync(receiver, ids, deadLetterMessageCount).Result;
			}
			finally
			{
				if (receiver != null)
				{
					receiver.DisposeAsync().GetAwaiter().GetResult();
				}
			}

			#endregion
		}

		#region Active

		if (activeMessageCount > 0 && resubmitOptions.Tab.Compare("Active"))
		{
			if (resubmitOptions.UseSession)
			{
				ServiceBusSessionReceiver? receiver = null;

				// deleted stays true only if every session processed reports success.
				deleted = true;
				foreach (var item in resubmitOptions.WithSessionIdentifiers)
				{
					try
					{
						receiver = CreateSessionMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active,
							entityName, topicSubscriptionName, sessionId: item.SessionId).GetAwaiter().GetResult();

						// Each session needs its own receiver because AcceptSessionAsync locks one
						// session; it is disposed before the next is accepted.
						deleted &= DeleteSessionMessageBySequenceNumbersAsync(receiver, item.Identifiers, resubmitOptions.SendToDeadLetter,
							resubmitOptions.PurgeBySessionID).Result;
					}
					finally
					{
						if (receiver != null)
						{
							receiver.DisposeAsync().GetAwaiter().GetResult();
						}
					}
				}
			}
			else
			{
				ServiceBusReceiver? receiver = null;

				try
				{
					receiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, entityName,
						topicSubscriptionName);

					deleted = DeleteMessageBySequenceNumbersAsync(receiver, resubmitOptions.Identifiers, activeMessageCount,
						resubmitOptions.SendToDeadLetter).Result;
				}
				finally
				{
					if (receiver != null)
					{
						receiver.DisposeAsync().GetAwaiter().GetResult();
					}
				}
			}
		}

		#endregion

		#region Scheduled

		if (scheduledCount > 0 && resubmitOptions.Tab.Compare("Scheduled"))
		{
			IEnumerable<long> ids;
			if (resubmitOptions.UseSession == false)
			{
				IEnumerable<long> source = resubmitOptions.Identifiers;
				ids = source;
			}
			else
			{
				ids = resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers);
			}

			ServiceBusSender? client = null;
			ServiceBusClient? sbClient = null;
			try
			{
				// Both the client created here and its sender are disposed afterwards.
				sbClient = CreateServiceBusClient(sbOption, namespaceName);
				client = sbClient.CreateSender(entityName);
				foreach (long id in ids)
				{
					// Cancellation is by sequence number on the sender; deleted becomes true
					// afterwards without any check that the numbers existed.
					client.CancelScheduledMessageAsync(id).GetAwaiter().GetResult();
				}

			}
			finally
			{
				if (client != null)
				{
					client.DisposeAsync().GetAwaiter().GetResult();
				}
				if (sbClient != null)
				{
					sbClient.DisposeAsync().GetAwaiter().GetResult();
				}
			}

			deleted = true;
		}
		#endregion

		#endregion
		return deleted;
	}

	/// <summary>
	/// Deletes messages based on the specified message identifier(s).
	/// </summary>
	/// <param name="messageReceiver">The message receiver.</param>
	/// <param name="sequenceNumbers">The sequence number(s).</param>
	/// <param name="messageCount">The total number of messages in the queue.</param>
	/// <param name="sendToDeadLetter">Determines whether to send the message to dead letter queue.</param>
	public async Task<bool> DeleteMessageBySequenceNumbersAsync(ServiceBusReceiver messageReceiver, List<long> sequenceNumbers, long messageCount,
		bool sendToDeadLetter = false)
	{
		// Initialize variables to track the number of messages read and deleted.
		long readMessagesCount = 0;
		int deletedCount = 0;

		try
		{
			const int timeout = 500; // Timeout in milliseconds for message retrieval.
			var infLoop = 60; // Safety loop to prevent infinite message-retrieval loops.

			// Loop to retrieve and process messages until all specified messages are deleted or safety limits are reached.
			while (readMessagesCount < messageCount && deletedCount < sequenceNumbers.Count && infLoop > 0)
			{
				infLoop--; // Decrement safety counter for infinite loop prevention.
				try
				{
					// Receive a batch of up to 1000 messages with a specified timeout.
					var messages = await messageReceiver.ReceiveMessagesAsync(1000, TimeSpan.FromMilliseconds(timeout));

					// Increment the total count of messages read.
					readMessagesCount += messages.Count();

					// Process each received message.
					foreach (var message in messages)
					{
						try
						{
							// Check if the current message's sequence number is in the list of sequence numbers to be deleted.
							if (sequenceNumbers.Contains(message.SequenceNumber))
							{
								// Delete (complete) the message if it should not be sent to the dead-letter queue.
								if (sendToDeadLetter)
								{
									await messageReceiver.DeadLetterMessageAsync(message);
								}
								else
								{
									await messageReceiver.CompleteMessageAsync(message);
								}


								// Increment the count of successfully deleted messages.
								deletedCount++;
							}
							else
							{
								// Abandon the message if it does not match the criteria for deletion.
								await messageReceiver.AbandonMessageAsync(message);
							}
						}
						catch (Exception removeOrCompleteEx)
						{
							// Log any error encountered while processing the message.
							_logger.LogError(removeOrCompleteEx, $"Encountered error while trying to remove/complete the received message. Message seqNumber: {message.SequenceNumber}");
							throw; // Re-throw the exception to preserve the original exception context.
						}
					}
				}
				catch (Exception receiveMessageEx)
				{
					// Log any error encountered while receiving messages from the Service Bus.
					_logger.LogError(receiveMessageEx, "Encountered error while receiving batch from queue.");
					throw; // Re-throw the exception to preserve the original exception context.
				}
			}
		}
		catch (ServiceBusException sbEx)
		{
			// Only rethrow if the Service Bus exception is not transient.
			if (!sbEx.IsTransient)
			{
				// Log any non-transient ServiceBusException encountered during processing.
				_logger.LogError(sbEx, $"Encountered error while trying to delete message from queue. IsTransient: {sbEx.IsTransient}");
				throw; // Re-throw non-transient exceptions for higher-level handling.
			}
		}
		catch (Exception ex)
		{
			// Log any other unhandled exceptions encountered during message processing.
			_logger.LogError(ex, "Error while trying to Delete Message By Sequence Numbers");
			throw; // Re-throw the exception to preserve the original exception context.
		}

		// Return whether all specified messages were successfully deleted.
		return deletedCount == sequenceNumbers.Count;
	}

	/// <summary>
	/// Deletes messages based on the specified message identifier(s) and session identifier(s).
	/// </summary>
	/// <param name="messageReceiver">The Session Message receiver.</param>
	/// <param name="sequenceNumbers">The sequence number(s).</param>
	/// <param name="sendToDeadLetter">Determines whether to send the message to dead letter queue.</param>
	/// <param name="purgeAll">Determines whether to render all messages in sequence-numbers will be used.</param>
	public async Task<bool> DeleteSessionMessageBySequenceNumbersAsync(ServiceBusSessionReceiver messageReceiver, List<long> sequenceNumbers,
		bool sendToDeadLetter, bool purgeAll)
	{
		long readMessagesCount = 0;

		try
		{
			var timeout = 500;
			var infLoop = 60; // Avoid infinite loop
			// With purgeAll the loop ends only on an empty batch or after 60 batches, and every
			// received message in the session is completed or dead-lettered regardless of
			// sequenceNumbers.
			while ((purgeAll || sequenceNumbers.Count > 0) && infLoop > 0)
			{

				infLoop--;
				try
				{
					var messages =
						await messageReceiver.ReceiveMessagesAsync(1000, TimeSpan.FromMilliseconds(timeout));
					if (messages == null)
						break; // Empty

					if (messages.Count() == 0) break; // Empty

					readMessagesCount += messages.Count();
					foreach (var message in messages)
					{
						try
						{
							if (purgeAll || sequenceNumbers.Contains(message.SequenceNumber))
							{
								// Delete (or complete) it from the queue, if we don’t want another party to receive it.
								if (sendToDeadLetter)
								{
									await messageReceiver.DeadLetterMessageAsync(message);
								}
								else
								{
									await messageReceiver.CompleteMessageAsync(message);
								}

								// This mutates the caller's list; after the call the identifiers
								// still held are the ones that were never found.
								sequenceNumbers.Remove(message.SequenceNumber);
								continue;
							}
							await messageReceiver.AbandonMessageAsync(message);
						}
						catch (Exception removeOrCompleteEx)
						{
							_logger.LogError(
								removeOrCompleteEx,
								$"Encountered error while trying to remove/complete the received message. Message seqNumber: {message.SequenceNumber}, Session ID: {messageReceiver.SessionId}");
							throw;
						}
					}
				}
				catch (Exception receiveMessageEx)
				{
					_logger.LogError(receiveMessageEx, "Encountered error while receiving batch from queue.");
					throw;
				}
			}
		}
		catch (ServiceBusException sbEx)
		{
			// Only rethrow if the exception is not transient
			if (sbEx.IsTransient == false)
			{
				_logger.LogError(sbEx, $"Encountered error while trying to delete message from queue. IsTransient: {sbEx.IsTransient}");
				throw;
			}

			// An interrupted run cannot be reported as complete.
			return false;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error while trying to Delete Message By Sequence Numbers");
			throw;

		}

		// purgeAll reports success once the loop finishes, even when nothing was received.
		return purgeAll || sequenceNumbers.Count == 0;
	}

	/// <summary>
	/// Creates a session message receiver for the specified subscription type.
	/// </summary>
	/// <param name="sbOption">The service bus option.</param>
	/// <param name="namespaceName">The name of the namespace.</param>
	/// <param name="serviceBusResourceMessageType">The type of service bus resource message such as DeadLetter.</param>
	/// <param name="name">The name of the service bus message queue.</param>
	/// <param name="topicSubscriptionName">The name of the service bus message topic subscription.</param>
	/// <param name="prefetchCount">The maximum number of message to prodetch from the service bus resource. Default value is 500.</param>
	/// <param name="sessionId">The name of the enabled session queue/subscription.</param>
	/// <returns>Message receiver.</returns>
	public async Task<ServiceBusSessionReceiver> CreateSessionMessageReceiverForSubscriptionType(ServiceBusOption sbOption, string namespaceName,
		ServiceBusResourceMessageType serviceBusResourceMessageType, string name, string topicSubscriptionName = null, int prefetchCount = 500,
		string sessionId = null)
	{
		var client = CreateServiceBusClient(sbOption, namespaceName);

		var options = new ServiceBusSessionReceiverOptions
		{
			PrefetchCount = prefetchCount,
			ReceiveMode = ServiceBusReceiveMode.PeekLock,
			Identifier = $"GallerelAgent_{Guid.NewGuid()}"
		};

		ServiceBusSessionReceiver receiver;


		if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
		{
			CheckForForwardPropertiesTopicSubscription(sbOption, name, topicSubscriptionName, namespaceName, serviceBusResourceMessageType);

			// The session receiver keeps using the client created here; disposing the receiver
			// does not dispose that client.
			receiver = await client.AcceptSessionAsync(name, topicSubscriptionName, sessionId, options).ConfigureAwait(false);

			return receiver;
		}
		CheckForForwardPropertiesQueue(sbOption, name, namespaceName, serviceBusResourceMessageType);
		receiver = await client.AcceptSessionAsync(name, sessionId, options).ConfigureAwait(false);
		return receiver;
	}

	/// <summary>
	/// Downloads the specified message identifiers from specified resource and returns the binary as zip file.
	/// </summary>
	/// <param name="resourceName">The name of the service bus queue or topic subscription (if provide).</param>
	/// <param name="categoryName">The category name of the service bus. Queue or Topic.</param>
	/// <param name="applicationName">The name of application.</param>
	/// <param name="serviceBusOptions">The list of service bus options.</param>
	/// <param name="downloadProperties">The download properties.</param>
	public Transfer ServiceBusDownloadMessages(string resourceName, string categoryName, string applicationName,
		List<ServiceBusOption> serviceBusOptions, DownloadProperties downloadProperties)
	{
		LocateServiceBusResult locateServiceBusResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

		ServiceBusOption sbOption = locateServiceBusResult.ServiceBusOption;
		string namespaceName = locateServiceBusResult.NamespaceName;


		// For subscription type
		string subscriptionName = string.Empty;

		string queueOrTopicName = resourceName;

		if (_messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
		{
			GetTopicSubscriptionPathName(resourceName, out string topicNamePath, out string subscriptionNamePath);
			queueOrTopicName = topicNamePath;
			subscriptionName = subscriptionNamePath;
		}


		List<ServiceBusReceivedMessage> messages = [];

		#region Resubmit

		if (downloadProperties.UseSession == true)
		{
			foreach (var item in downloadProperties.WithSessionIdentifiers)
			{
				ServiceBusSessionReceiver? receiver = null;
				try
				{
					receiver = CreateSessionMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, queueOrTopicName,
						subscriptionName, sessionId: item.SessionId).GetAwaiter().GetResult();

					// The first identifier is passed as a starting point, so each session entry
					// must hold at least one identifier or First throws.
					messages.AddRange(ReadServiceBusReceivedMessages(receiver, item.Identifiers, downloadProperties.Tab == "Scheduled", 100, item.Identifiers.First()));
				}
				finally
				{
					if (receiver != null)
					{
						receiver.DisposeAsync().GetAwaiter().GetResult();
					}
				}
			}
		}
		else
		{
			ServiceBusReceiver receiver = null;
			// Identifiers arrive as strings; a non-numeric entry throws FormatException and an
			// empty list makes First throw.
			var ids = downloadProperties.Identifiers.Select(long.Parse).ToList();
			try
			{
				receiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, GetQueueTypeFromTabName(downloadProperties.Tab), queueOrTopicName, subscriptionName);
				messages = ReadServiceBusReceivedMessages(receiver, ids, downloadProperties.Tab == "Scheduled", 100, ids.First());
			}
			finally
			{
				if (receiver != null)
				{
					receiver.DisposeAsync().GetAwaiter().GetResult();
				}
			}
		}

		#endregion

		// null is returned rather than an empty archive when nothing was read.
		if (messages is null || messages.Count <= 0)
		{
			return null;
		}

		return ActionGetMessageForDownloadAsZip(messages);
	}

	/// <summary>
	/// Gets the download action result
	/// </summary>
	/// <param name="messages">The list of service bus messages.</param>
	/// <returns>returns the action result of file stream binary.</returns>
	public Transfer ActionGetMessageForDownloadAsZip(List<ServiceBusReceivedMessage> messages)
	{
		if (messages == null || messages.Count == 0)
		{
			// Callers get a NullReferenceException, not ArgumentException, for an empty or null
			// list.
			throw new NullReferenceException("No messages found. The messages may have already been consumed, deleted, or are inaccessible.");
		}

		Transfer transfer = new Transfer()
		{
			ContentType = "application/octet-stream"
		};

		// Several messages are packaged and then gzipped under a random .zip name, while a single
		// message is gzipped raw and named after its MessageId.
		if (messages.Count > 1)
		{
			transfer.Format = Gallerel.Agent.Core.Models.FileFormat.MultipleBinaryInsideZip;
			transfer.Name = Guid.NewGuid() + ".zip";
		}
		else
		{
			transfer.Format = Gallerel.Agent.Core.Models.FileFormat.SingleBinary;
			transfer.Name = FileNameFixChars(messages.First());
		}

		using (var ms = new MemoryStream())
		{
			// The GZip stream must be disposed before ms.ToArray so the final compressed block and
			// footer are written.
			using (var zip = new GZipStream(ms, CompressionMode.Compress))
			{
				if (messages.Count > 1)
				{
					using var copyStream = MessagePackageStream(messages);
					try
					{
						CopyTo(copyStream, zip);
					}
					finally
					{
						copyStream.Close();
					}
				}
				else
				{
					using var copyStream = new MemoryStream(messages.First().Body.ToArray());
					try
					{
						CopyTo(copyStream, zip);
					}
					finally
					{
						copyStream.Close();
					}
				}
			}

			var bytes = ms.ToArray();
			transfer.Size = bytes.Length;
			transfer.Content = bytes;
		}
		return transfer;
	}

	/// <summary>
	/// Change filename to escape invalid file name characters
	/// </summary>
	/// <param name="message"></param>
	/// <returns></returns>
	private string FileNameFixChars(ServiceBusReceivedMessage message)
	{
		string fileName = message.MessageId;

		// Remove The invalid characters from the file name
		foreach (char invalidChar in Path.GetInvalidFileNameChars())
		{
			// Each invalid file-name character becomes '_'; for example, "a/b" turns into "a_b" on
			// most platforms.
			fileName = fileName.Replace(invalidChar, '_'); // You can replace it with another valid character
		}

		fileName += Suffix(message.ContentType);

		return fileName;
	}

	private string Suffix(string contentType)
	{
		string? extension = null;
		if (!string.IsNullOrWhiteSpace(contentType))
		{
			extension = ContentType.GetFileSuffix(contentType);
		}

		if (string.IsNullOrWhiteSpace(extension))
		{
			// Used when there is no content type or no known suffix for it, so the name always
			// ends with an extension.
			extension = "out";
			// not found
		}
		return "." + extension;
	}

	#endregion

}
