/*
 * Connects to Azure Service Bus namespaces, lists queues and topics with their runtime properties,
 * and grades each entity's health as Ok, Warning, Error or UNAVAILABLE. The setup methods must run
 * in order: first the API connection, then the subscription and namespace managers, which read the
 * `azureConnManager` field. Per-namespace clients use either a SAS connection string or a
 * client-secret credential. `ValidateTimeLimitsAsync` combines forwarding, count, size-quota and
 * message-age checks, peeking the oldest active message through a short-lived receiver. Each
 * receiver owns its own client; `_receiverClients` links the two so both are disposed together.
 */
using System.Runtime.CompilerServices;
using Azure;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Services.ServiceBus;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
	/// <summary>
	/// Logs a warning when `EvaluateMessages` receives no limit.
	/// </summary>
	private ILogger<ServiceBusHelper> _logger;
	/// <summary>
	/// Decides, per entity name, whether an exclude filter drops a queue or topic from the
	/// listings.
	/// </summary>
	private readonly MessageQueueHelper _messageQueueHelper;
	private readonly IIgnoreDateTimeService _ignoreDateTimeService;

	/// <summary>
	/// Set by `CreateAzureApiConnection` and read by `CreateSubscriptionManager` (via
	/// `LoadAzureConnectionManagerAndSubscriptionManager`) and by `CreateServiceBusManager`, so it
	/// must be assigned before either of those runs.
	/// </summary>
	public AzureApiConnection azureConnManager;
	public ISubscriptionsManager SubscriptionsManager { get; set; }

	/// <summary>
	/// Set by `CreateServiceBusManager`; `GetResourceGroupNameSpace` needs it set first.
	/// </summary>
	public ServiceBusManager serviceBusManager;

	/// <summary>
	/// Serializes credential construction and the first token request in `GetCredentials` across
	/// threads.
	/// </summary>
	public readonly object _lockObject = new();

	/// <summary>
	/// Maps each receiver created here to the client that built it; keys are held weakly, so an
	/// entry keeps the client only while its receiver is still reachable.
	/// </summary>
	private readonly ConditionalWeakTable<ServiceBusReceiver, ServiceBusClient> _receiverClients = new();

	/// <summary>
	/// Disposes the receiver first, then its client. `Remove` returns true for only one caller, so
	/// the client is disposed once even if this runs twice for the same receiver; a receiver not
	/// found in the table only has itself disposed.
	/// </summary>
	private async Task DisposeReceiverAsync(ServiceBusReceiver receiver)
	{
		await receiver.DisposeAsync();

		if (_receiverClients.TryGetValue(receiver, out var client) && _receiverClients.Remove(receiver))
			await client.DisposeAsync();
	}

	public ServiceBusHelper(
		ILogger<ServiceBusHelper> logger,
		MessageQueueHelper messageQueueHelper,
		IIgnoreDateTimeService ignoreDateTimeService
	)
	{
		_logger = logger;
		_messageQueueHelper = messageQueueHelper;
		_ignoreDateTimeService = ignoreDateTimeService;
	}

	/// <summary>
	/// Builds the API connection and then the subscription manager on top of it; call this before
	/// `GetSubscriptions`.
	/// </summary>
	public void LoadAzureConnectionManagerAndSubscriptionManager(
		ServiceBusOption sbOption
	)
	{
		CreateAzureApiConnection(sbOption);
		CreateSubscriptionManager(azureConnManager, sbOption);
	}

	public void CreateSubscriptionManager(
		AzureApiConnection acm,
		ServiceBusOption sbOption
	)
	{
		this.SubscriptionsManager = new SubscriptionsManagerWrapper(
			new SubscriptionsManager(acm)
		);
	}

	/// <summary>
	/// Uses the current `azureConnManager`, so `CreateAzureApiConnection` must have run first or
	/// the manager receives whatever the field holds.
	/// </summary>
	public void CreateServiceBusManager(
		ServiceBusOption sbOption,
		string resourceGroupName
	)
	{
		serviceBusManager = new ServiceBusManager(
			azureConnManager,
			sbOption.SubscriptionId,
			resourceGroupName
		);
	}

	public void CreateAzureApiConnection(
		ServiceBusOption sbOption
	)
	{
		azureConnManager = new AzureApiConnection(
			sbOption.TenantId,
			sbOption.ClientId,
			sbOption.ClientSecret
		);
	}

	public List<Subscription> GetSubscriptions()
	{
		var tenantSubResults = SubscriptionsManager.GetSubscriptions();

		return tenantSubResults;
	}

	public List<Namespace> GetResourceGroupNameSpace()
	{
		return serviceBusManager.GetAllNamespaces();
	}

	/// <summary>
	/// Creates a new client on every call; the caller owns it, and receivers made from it are tied
	/// back to it through `_receiverClients`.
	/// </summary>
	private ServiceBusClient CreateServiceBusClient(ServiceBusOption sbOption, string namespaceName)
	{
		if (sbOption.UseSASKeys)
		{
			// Here we can not use the fully qualified namespace, so lets fetch the connection string based on namespace name
			var connectionString = GetSASKeyConnectionStringByNamespaceName(sbOption, namespaceName);

			var client = new ServiceBusClient(
				connectionString
			);

			return client;
		}
		else
		{
			var client = new ServiceBusClient(
				"https://" + namespaceName + ".servicebus.windows.net/",
				GetCredentials(sbOption)
			);

			return client;
		}
	}

	/// <summary>
	/// Uses the same SAS-or-credential choice as `CreateServiceBusClient`, but returns a management
	/// client for entity metadata rather than messaging.
	/// </summary>
	public ServiceBusAdministrationClient CreateServiceBusAdminClient(ServiceBusOption sbOption, string namespaceName)
	{
		if (sbOption.UseSASKeys)
		{
			// Here we can not use the fully qualified namespace, so lets fetch the connection string based on namespace name
			var connectionString = GetSASKeyConnectionStringByNamespaceName(sbOption, namespaceName);

			var client = new ServiceBusAdministrationClient(
				connectionString
			);

			return client;
		}
		else
		{
			var client = new ServiceBusAdministrationClient(
				"https://" + namespaceName + ".servicebus.windows.net/",
				GetCredentials(sbOption)
			);

			return client;
		}
	}

	/// <summary>
	/// Returns null when the options, the key list or the name is missing or empty, or when no
	/// entry matches; the name match ignores case, so "Orders" finds an entry stored as "orders".
	/// </summary>
	public string GetSASKeyConnectionStringByNamespaceName(ServiceBusOption sbOption, string namespaceName)
	{
		if (sbOption == null ||
			sbOption.SASKeys == null ||
			sbOption.SASKeys.Count == 0 ||
			string.IsNullOrEmpty(namespaceName))
		{
			return null;
		}

		var sasKeyInfo = sbOption.SASKeys.Find(x => x.NamespaceName.Equals(namespaceName, StringComparison.OrdinalIgnoreCase));
		return sasKeyInfo?.ConnectionString;
	}

	/// <summary>
	/// Each call builds a fresh `ClientSecretCredential` and requests a Service Bus token before
	/// returning it, so an authentication failure is raised here rather than when the client first
	/// connects.
	/// </summary>
	public ClientSecretCredential GetCredentials(ServiceBusOption sbOption)
	{
		ClientSecretCredential? credentials = null;

		lock (_lockObject)
		{
			var requestContext = new Azure.Core.TokenRequestContext(new[] { "https://servicebus.azure.net/.default" });
			credentials = new ClientSecretCredential(sbOption.TenantId, sbOption.ClientId, sbOption.ClientSecret);

			var accessToken = credentials.GetToken(requestContext);

			var refreshSafety = accessToken.ExpiresOn.AddMinutes(-1);
		}

		return credentials;
	}

	/// <summary>
	/// Enumerates every page of queues and keeps a queue only when the queue exclude filter returns
	/// false for its name.
	/// </summary>
	public async Task<List<QueueProperties>> GetQueuesAsync(
		ServiceBusOption sbOption,
		ServiceBusAdministrationClient adminClient
	)
	{
		var result = new List<QueueProperties>();

		await foreach (var queue in adminClient.GetQueuesAsync())
		{
			var evaluateExcludeFilters = _messageQueueHelper.EvaluateExcludeFilters(queue.Name, sbOption.QueueExcludeFilter);

			if (evaluateExcludeFilters is false)
			{
				result.Add(queue);
			}
		}

		return result;
	}

	/// <summary>
	/// Same filtering as `GetQueuesAsync`, but yields runtime counters (message counts, sizes)
	/// instead of configuration.
	/// </summary>
	public async Task<List<QueueRuntimeProperties>> GetQueuesPropertiesAsync(
		ServiceBusOption sbOption,
		ServiceBusAdministrationClient adminClient
	)
	{
		var result = new List<QueueRuntimeProperties>();

		await foreach (var topicsProperty in adminClient.GetQueuesRuntimePropertiesAsync())
		{
			var evaluateExcludeFilters = _messageQueueHelper.EvaluateExcludeFilters(topicsProperty.Name, sbOption.QueueExcludeFilter);

			if (evaluateExcludeFilters is false)
			{
				result.Add(topicsProperty);
			}
		}

		return result;
	}

	/// <summary>
	/// Builds a new admin client for this single lookup and returns the raw `Response`, leaving the
	/// caller to read its `Value`.
	/// </summary>
	public async Task<Response<QueueRuntimeProperties>> GetQueuePropertiesAsync(
		ServiceBusOption sbOption,
		string namespaceName,
		string queueName
	)
	{
		var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName);
		var response = await adminClient.GetQueueRuntimePropertiesAsync(queueName);
		
		return response;
	}

	public async Task<TopicProperties> GetTopicAsync(
		ServiceBusAdministrationClient adminClient,
		string topicName
	)
	{
		// `Response<TopicProperties>` converts implicitly to `TopicProperties` on return, so the
		// HTTP details are dropped.
		var ic = await adminClient.GetTopicAsync(topicName);

		return ic;
	}

	public async Task<TopicRuntimeProperties> GetTopicPropertiesAsync(
		ServiceBusAdministrationClient adminClient,
		string topicName
	)
	{
		var ic = await adminClient.GetTopicRuntimePropertiesAsync(topicName);

		return ic;
	}

	/// <summary>
	/// Topic listings are filtered with `TopicExcludeFilter`, separately from the queue filter.
	/// </summary>
	public async Task<List<TopicProperties>> GetTopicsAsync(
		ServiceBusOption sbOption,
		ServiceBusAdministrationClient adminClient
	)
	{
		var result = new List<TopicProperties>();

		await foreach (var topic in adminClient.GetTopicsAsync())
		{
			var evaluateExcludeFilters = _messageQueueHelper.EvaluateExcludeFilters(topic.Name, sbOption.TopicExcludeFilter);

			if (evaluateExcludeFilters is false)
			{
				result.Add(topic);
			}
		}

		return result;
	}

	public async Task<TopicRuntimeProperties> GetTopicPropertiesByName(
		ServiceBusAdministrationClient adminClient,
		string topicName
	)
	{
		var ic = await adminClient.GetTopicRuntimePropertiesAsync(topicName);

		return ic;
	}

	public async Task<List<TopicRuntimeProperties>> GetTopicsPropertiesAsync(
		ServiceBusOption sbOption,
		ServiceBusAdministrationClient adminClient
	)
	{
		var result = new List<TopicRuntimeProperties>();

		await foreach (var topicsProperty in adminClient.GetTopicsRuntimePropertiesAsync())
		{
			var evaluateExcludeFilters = _messageQueueHelper.EvaluateExcludeFilters(topicsProperty.Name, sbOption.TopicExcludeFilter);

			if (evaluateExcludeFilters is false)
			{
				result.Add(topicsProperty);
			}
		}

		return result;
	}

	/// <summary>
	/// Updates `resource` in place through a fixed sequence of checks. A set `ForwardTo` with
	/// waiting messages ends the method at once. Otherwise either the count check or the
	/// percent-of-size quota check runs, and the oldest message is peeked only when messages exist
	/// and the status is still Ok. Exceptions from peeking other than `UnauthorizedAccessException`
	/// propagate to the caller.
	/// </summary>
	public async Task ValidateTimeLimitsAsync(
		ServiceBusOption sbOption,
		string namespaceName,
		string entityName,
		string topicSubscriptionName,
		long activeMessageCount,
		long sizeInBytes,
		long maxSizeInMegabytes,
		Resource resource,
		QuotaTimeLimit timeLimit,
		string forwardTo)
	{
		#region 2) Active messages exist even though the entity has a 'Forward To' property set

		if (activeMessageCount > 0 &&
			!string.IsNullOrWhiteSpace(forwardTo)
			)
		{
			resource.StatusCode = ResourceStatusCodeDto.Warning;
			resource.LogText = "Active messages exist even though the entity has a 'Forward To' property set; " +
			                   "There may be a temporary issue with the 'Forward To' entity. Please ensure the target entity " +
			                   "exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
			return;
		}
		#endregion

		#region 3) Active messages > 0

		// A default `EvaluationType` does not take this count branch. Passing
		// `DateTimeOffset.MaxValue` as the timestamp means the age comparison inside
		// `EvaluateMessages` can never be true, so only the message count decides the status here.
		if (timeLimit.EvaluationType != default &&
			timeLimit.EvaluationType != EvaluationType.Percent)
		{
			resource.StatusCode = EvaluateMessages(
				timeLimit,
				DateTimeOffset.MaxValue,
				activeMessageCount,
				out var logText,
				"Threshold {0}; the 1st message on the active sub topicProperty is older than the threshold of {1}",
				"{0}: the active sub topicProperty depth is above the threshold value of {1} messages.",
				EvaluationType.Fixed
			);
			resource.LogText = logText;
		}
		else if (timeLimit.EvaluationType == EvaluationType.Percent)
		{
			// The quota check only downgrades a resource whose incoming status is not already
			// Error or UNAVAILABLE. For example, 52,428,800 bytes converts to 50 MB before being
			// compared with the percentage of `maxSizeInMegabytes`.
			if (resource.StatusCode is not (ResourceStatusCodeDto.Error or ResourceStatusCodeDto.UNAVAILABLE))
			{
				if (timeLimit.ErrorQuota > 0 && (sizeInBytes / 1024f / 1024f) > ((timeLimit.ErrorQuota / 100) * maxSizeInMegabytes))
				{
					resource.StatusCode = ResourceStatusCodeDto.Error;
					resource.LogText = "Quota exceeded, the allocated size is above the configured error threshold";
				}
				// The warning quota is checked after the error quota and only if the error check
				// did not fire, so an Error result is never lowered to Warning.
				if (timeLimit.WarningQuota > 0)
				{
					if (resource.StatusCode is not (ResourceStatusCodeDto.Error or ResourceStatusCodeDto.UNAVAILABLE))
					{
						if ((sizeInBytes / 1024f / 1024f) > (timeLimit.WarningQuota / 100) * maxSizeInMegabytes)
						{
							resource.StatusCode = ResourceStatusCodeDto.Warning;
							resource.LogText = "Quota exceeded, the allocated size is above the configured warning threshold";
						}
					}
				}
			}
		}

		// Peeking contacts the namespace, so it is skipped when there are no messages or when an
		// earlier check already flagged the resource.
		if (activeMessageCount > 0 &&
			resource.StatusCode == ResourceStatusCodeDto.Ok)
		{
			ServiceBusReceivedMessageDao message = null;

			try
			{
				message = await PeekAsync(
					sbOption,
					namespaceName,
					entityName,
					topicSubscriptionName
				);
			}
			catch (UnauthorizedAccessException uae)
			{
				// On an access failure the status becomes Error and the age checks below are
				// skipped, because `message` stays null.
				var logText = $"Unauthorized: Ensure the App Registration in use ({sbOption.ClientId}) " +
							 $"has the 'Azure Service Bus Data Owner' permission on this Namespace";

				resource.StatusCode = ResourceStatusCodeDto.Error;
				resource.LogText = logText + ". Please review the diagnostics files for additional information or contact the System Administrator";
			}

			if (message != null)
			{
				var timeLimitTimespan = timeLimit.ErrorTimeSpan;

				// A message is too old when its enqueue time is earlier than now minus the span.
				// With a 30-minute error span, a message enqueued 45 minutes ago gives Error.
				if (message.EnqueuedTime < (DateTimeOffset.UtcNow.Subtract(timeLimitTimespan)))
				{
					resource.StatusCode = ResourceStatusCodeDto.Error;
					resource.LogText = $"Error, 1st message on the entity arrived earlier than Error timespan '" +
									  $"{timeLimitTimespan.ToReadableString(1)}'";
				}

				timeLimitTimespan = timeLimit.WarningTimeSpan;

				// The warning age check runs only when nothing above set Error or Warning, so an
				// existing message text is not overwritten.
				if (resource.StatusCode != ResourceStatusCodeDto.Error &&
					resource.StatusCode != ResourceStatusCodeDto.Warning)
				{
					if (message.EnqueuedTime < (DateTimeOffset.UtcNow.Subtract(timeLimitTimespan)))
					{
						resource.StatusCode = ResourceStatusCodeDto.Warning;
						resource.LogText = $"Warning, 1st message on the entity arrived earlier than Warning timespan '" +
										  $"{timeLimitTimespan.ToReadableString(1)}'";
					}
				}
			}
		}
		#endregion
	}
		
	/// <summary>
	/// Combines up to three checks: count, age and delivery count. Each runs only when its input is
	/// supplied, and the result is the most severe status found. A null `limit` yields UNAVAILABLE
	/// with a fixed text and no checks at all.
	/// </summary>
	public ResourceStatusCodeDto EvaluateMessages(
		QuotaTimeLimit limit,
		DateTimeOffset? timestamp,
		long? messageCount,
		out string logText,
		string timeText,
		string deepText,
		EvaluationType evaluationType = EvaluationType.Fixed,
		long? deliveryCount = null)

	{
		// Default values
		logText = string.Empty;

		var resourceStatusCode = ResourceStatusCodeDto.Ok;

		if (limit != null)
		{
			if (messageCount is not null)
			{
				resourceStatusCode = EvaluateMessageCount(limit, messageCount.Value, out logText, deepText, evaluationType);
			}

			// `DateTimeOffset.MinValue` is treated like null, so an unset timestamp skips the age
			// checks.
			if (timestamp is not null &&
				timestamp != DateTimeOffset.MinValue)
			{
				var utcNow = DateTimeOffset.Now;

				// An age Error overrides any count result and replaces its text. An age Warning
				// applies only while the status is still below Error, which relies on the enum's
				// numeric order.
				if (timestamp < utcNow.Subtract(limit.ErrorTimeSpan))
				{
					logText = string.Format(timeText, "Error", limit.ErrorTimeSpan.ToReadableString(0));

					resourceStatusCode = ResourceStatusCodeDto.Error;
				}
				else if (resourceStatusCode < ResourceStatusCodeDto.Error && timestamp < utcNow.Subtract(limit.WarningTimeSpan))
				{
					logText = string.Format(timeText, "Warning", limit.WarningTimeSpan.ToReadableString(0));

					resourceStatusCode = ResourceStatusCodeDto.Warning;
				}
			}

			if (deliveryCount is not null)
			{
				var deliveryStatusCode = EvaluateDeliveryCount(limit, deliveryCount.Value, out var deliveryLogText);

				// The delivery result replaces the status only when it is strictly more severe;
				// its text is appended on a new line after any existing text.
				if (deliveryStatusCode > resourceStatusCode)
				{
					resourceStatusCode = deliveryStatusCode;

					if (!string.IsNullOrEmpty(logText))
					{
						logText += "\r\n" + deliveryLogText;
					}
					else
					{
						logText = deliveryLogText;
					}
				}
			}
		}
		else
		{
			_logger.LogWarning("QuotaTimeLimit is null when evaluating messages");

			logText = "Invalid Monitoring configuration";

			resourceStatusCode = ResourceStatusCodeDto.UNAVAILABLE;
		}

		return resourceStatusCode;
	}

	/// <summary>
	/// Evaluate messages, based on counts.
	/// </summary>
	public ResourceStatusCodeDto EvaluateMessageCount(
		QuotaTimeLimit limit,
		long messageCount,
		out string logText, 
		string deepText,
		EvaluationType evaluationType)
	{
		// Only Fixed and ComesFirst compare counts; any other type falls through to Ok with empty
		// text. Both comparisons are strict: with ErrorLimit 100 and WarningLimit 50, a count of
		// 101 gives Error, 100 gives Warning and 50 gives Ok.
		switch (evaluationType)
		{
			case EvaluationType.Fixed:
			case EvaluationType.ComesFirst:

				if (messageCount > limit.ErrorLimit)
				{
					logText = string.Format(deepText, "Error", limit.ErrorLimit);

					return ResourceStatusCodeDto.Error;
				}
				else if (messageCount > limit.WarningLimit)
				{
					logText = string.Format(deepText, "Warning", limit.WarningLimit);

					return ResourceStatusCodeDto.Warning;
				}
				else
				{
					logText = string.Empty;

					return ResourceStatusCodeDto.Ok;
				}
		}
		logText = string.Empty;

		return ResourceStatusCodeDto.Ok;
	}

	/// <summary>
	/// Evaluate delivery count.
	/// </summary>
	public ResourceStatusCodeDto EvaluateDeliveryCount(
		QuotaTimeLimit limit,
		long deliveryCount,
		out string logText)
	{
		logText = string.Empty;

		// Only a `QuotaTimeDeliveryLimit` whose delivery evaluation type is Fixed is graded. Any
		// other limit, or a count of zero or less, returns Ok.
		var deliveryLimit = limit as QuotaTimeDeliveryLimit;

		if (deliveryLimit is not { DeliveryCountEvaluationType: EvaluationType.Fixed } ||
			deliveryCount <= 0)
		{
			return ResourceStatusCodeDto.Ok;
		}

		// A threshold of zero or less turns that level off. With `ErrorDeliveryCount` 10, a count
		// of 11 gives Error and a count of 10 falls through to the warning check.
		if (deliveryLimit.ErrorDeliveryCount > 0 && deliveryCount > deliveryLimit.ErrorDeliveryCount)
		{
			logText = $"Delivery count exceeds the error threshold of {deliveryLimit.ErrorDeliveryCount}.";
			return ResourceStatusCodeDto.Error;
		}

		if (deliveryLimit.WarningDeliveryCount > 0 && deliveryCount > deliveryLimit.WarningDeliveryCount)
		{
			logText = $"Delivery count exceeds the warning threshold of {deliveryLimit.WarningDeliveryCount}.";
			return ResourceStatusCodeDto.Warning;
		}

		return ResourceStatusCodeDto.Ok;
	}

	/// <summary>
	/// Returns the oldest active message without locking or removing it, or null when the entity is
	/// empty. The receiver and its client are disposed even if the peek throws.
	/// </summary>
	public async Task<ServiceBusReceivedMessageDao> PeekAsync(
		ServiceBusOption sbOption,
		string namespacename,
		string entityName,
		string topicSubscriptionName = null)
	{
		ServiceBusReceiver mr = null;
		ServiceBusReceivedMessage sdkMessage = null;

		try
		{
			// May throw `PeekAutoForwardQueueException` before any client exists when the entity
			// forwards its active messages elsewhere.
			mr = CreateMessageReceiverForSubscriptionType(
					sbOption,
					namespacename,
					ServiceBusResourceMessageType.Active,
					entityName,
					topicSubscriptionName
				);

			sdkMessage = await mr.PeekMessageAsync();
		}
		finally
		{
			if (mr is not null)
				await DisposeReceiverAsync(mr);
		}

		if (sdkMessage == null)
			return null;

		var result = new ServiceBusReceivedMessageDao(sdkMessage);

		return result;
	}

	/// <summary>
	/// Opens a receiver on the dead-letter subqueue and reports whether the read returned anything.
	/// </summary>
	public async Task<bool> NewDeadLetteredMessagesExist(
		ServiceBusOption sbOption,
		DateTimeOffset until,
		string namespacename,
		string entityName,
		string topicSubscriptionName = null)
	{
		ServiceBusReceiver mr = null;
		
		try
		{
			mr = CreateMessageReceiverForSubscriptionType(
					sbOption,
					namespacename,
					ServiceBusResourceMessageType.DeadLetter,
					entityName,
					topicSubscriptionName
				);

			var result = ReadServiceBusReceivedMessages(mr, null, false, 1000, 0, until);
			// `Any()` runs inside the `try`, so the read finishes before `finally` disposes the
			// receiver.
			return result.Any();
		}
		finally
		{
			if (mr is not null)
				await DisposeReceiverAsync(mr);
		}
	}

	/// <summary>
	/// Forwarding rules are checked before any client is created. Each receiver gets its own new
	/// client, recorded in `_receiverClients`, so callers must release it through
	/// `DisposeReceiverAsync` to close both.
	/// </summary>
	public ServiceBusReceiver CreateMessageReceiverForSubscriptionType(
		ServiceBusOption sbOption,
		string namespaceName,
		ServiceBusResourceMessageType serviceBusResourceMessageType,
		string entityName,
		string topicSubscriptionName = null,
		int prefetchCount = 500
	)
	{
		// PeekLock is used here, and the random identifier makes each receiver distinguishable on
		// the service side.
		var receiverOptions = new ServiceBusReceiverOptions
		{
			PrefetchCount = prefetchCount,
			ReceiveMode = ServiceBusReceiveMode.PeekLock,
			SubQueue = serviceBusResourceMessageType == ServiceBusResourceMessageType.DeadLetter ? SubQueue.DeadLetter : SubQueue.None,
			Identifier = $"GallerelAgent_{Guid.NewGuid()}"
		};

		// Default is a subscription message type
		if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
		{
			// Blocks until the subscription's forwarding settings are fetched and throws if the
			// requested subqueue is being forwarded.
			CheckForForwardPropertiesTopicSubscription(
					sbOption,
					entityName,
					topicSubscriptionName,
					namespaceName,
					serviceBusResourceMessageType
				);

			var client = CreateServiceBusClient(sbOption, namespaceName);

			var result = client
						.CreateReceiver
						(
							entityName,
							topicSubscriptionName,
							receiverOptions
						);

			_receiverClients.AddOrUpdate(result, client);

			return result;
		}
		else
		{
			// Queue
			CheckForForwardPropertiesQueue(
					sbOption,
					entityName,
					namespaceName,
					serviceBusResourceMessageType
				);

			var client = CreateServiceBusClient(sbOption, namespaceName);

			var result = client
						.CreateReceiver(
							entityName,
							receiverOptions
						);

			_receiverClients.AddOrUpdate(result, client);

			return result;
		}
	}

	/// <summary>
	///     Check if Topic Subscription has any forward properties
	/// </summary>
	/// <exception cref="PeekAutoForwardQueueException"></exception>
	private void CheckForForwardPropertiesTopicSubscription(
		ServiceBusOption sbOption,
		string topicName,
		string topicSubscriptionName,
		string namespaceName,
		ServiceBusResourceMessageType queueType
		)
	{
		// Waits synchronously on the async lookup, so the calling thread is held until both
		// forwarding properties arrive.
		var (forwardTo, forwardDeadLetteredMessagesTo) = GetTopicSubscriptionForwardingProperties
															(
																sbOption,
																namespaceName,
																topicName,
																topicSubscriptionName
															)
														.GetAwaiter().GetResult();

		// Each subqueue is checked only against its own forwarding property. A subscription that
		// forwards only dead-lettered messages can still have its active messages peeked, and the
		// reverse also holds.
		if (ServiceBusResourceMessageType.DeadLetter == queueType &&
		    !string.IsNullOrEmpty(forwardDeadLetteredMessagesTo))
		{
			throw new PeekAutoForwardQueueException($"Invalid operation. The application can not peek dead-letter messages from a Service Bus entity that has auto-forwarding for dead-letter messages enabled. The Subscription: '{topicSubscriptionName}' in Topic: '{topicName}' has the 'ForwardDeadLetteredMessagesTo' property set to '{forwardDeadLetteredMessagesTo}'");
		}

		if (ServiceBusResourceMessageType.Active == queueType &&
		    !string.IsNullOrEmpty(forwardTo))
		{
			throw new PeekAutoForwardQueueException($"Invalid operation. The application can not peek messages from a Service Bus entity that has auto-forwarding enabled. The Subscription: '{topicSubscriptionName}' in Topic: '{topicName}' has the 'ForwardTo' property set to '{forwardTo}'");
		}
	}
}
