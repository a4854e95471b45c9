using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Model;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.CloudHub.Managers
{
	/// <summary>
	/// Anypoint MQ Manager
	/// </summary>
	public class AnypointMqManager : BaseManager
	{
		/// <summary>
		/// Queue names per stats request in GetQueueDepth; 45 names go out as calls of 20, 20 and
		/// 5.
		/// </summary>
		private const int SPLITAMOUNT = 20;
		/// <summary>
		/// Initializes a new instance of the <see cref="AnypointMqManager"/> class.
		/// </summary>
		/// <param name="anypointMqConnectionManager">The anypoint mq connection manager.</param>
		public AnypointMqManager(ref AnypointMqConnectionManager anypointMqConnectionManager) : base(ref anypointMqConnectionManager)
		{
		}

		/// <summary>
		/// Creates the queue.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="queue">The queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AnypointMQQueueDetails CreateQueue(string name, AnypointMQQueueCoreDetails queue, out ApiResponse response)
		{
			var endpoint = $"destinations/queues/{name}";
			// The queue is created with PUT at its own name, so the name comes from the path and
			// not from the serialized body.
			var requestResponse = anypointMqConnectionManager.PutRequest(endpoint, JsonConvert.SerializeObject(queue), AnypointMqAPIType.Admin);
			if (requestResponse.Exception == null)
			{
				response = null;
				var deployment = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(requestResponse.Body);
				// The response body does not carry the name, so it is copied from the argument; a
				// null body would make this line throw.
				deployment.Name = name;
				return deployment;
			}

			// On failure the caller gets null and the raw response with its exception, status code
			// and any error body.
			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Updates the queue.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="queue">The queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AnypointMQQueueDetails UpdateQueue(string name, AnypointMQQueueCoreDetails queue, out ApiResponse response)
		{
			var endpoint = $"destinations/queues/{name}";
			// PATCH sends only what the serialized core details hold; the name is again taken from
			// the path.
			var requestResponse = anypointMqConnectionManager.PatchRequest(endpoint, JsonConvert.SerializeObject(queue), AnypointMqAPIType.Admin);
			if (requestResponse.Exception == null)
			{
				response = null;
				var deployment = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(requestResponse.Body);
				deployment.Name = name;
				return deployment;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Deletes the queue.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public bool DeleteQueue(string name, out ApiResponse response)
		{
			var endpoint = $"destinations/queues/{name}";
			var requestResponse = anypointMqConnectionManager.DeleteRequest(endpoint, null, AnypointMqAPIType.Admin);
			if (requestResponse.Exception == null)
			{
				response = null;
				// The parsed body is discarded, so a success with any body parseable as queue
				// details returns true.
				var deployment = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(requestResponse.Body);
				return true;
			}

			response = requestResponse;
			return false;
		}

		/// <summary>
		/// Gets all queues.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<AnypointMQQueueDetails> GetAllQueues(out ApiResponse response)
		{
			string endpoint = "destinations";
			var requestResponse = anypointMqConnectionManager.GetRequest(endpoint, AnypointMqAPIType.Admin);
			if (requestResponse.Exception == null)
			{
				response = null;
				// The destinations listing mixes kinds; only entries whose Type is exactly "queue"
				// are kept, and an empty result gives an empty list.
				var resultObjects = JsonConvert.DeserializeObject<List<AnypointMQQueueDetails>>(requestResponse.Body).Where(a => a.Type == "queue");
				var allQueues = resultObjects.ToList();
				return allQueues;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the queue by name.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AnypointMQQueueDetails GetQueueByName(string queueName, out ApiResponse response)
		{
			string endpoint = $"destinations/queues/{queueName}";
			var requestResponse = anypointMqConnectionManager.GetRequest(endpoint, AnypointMqAPIType.Admin);
			if (requestResponse.Exception == null)
			{
				response = null;
				var queue = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(requestResponse.Body);
				// A missing or blank name in the body falls back to the name that was asked for.
				queue.Name = string.IsNullOrWhiteSpace (queue.Name) ? queueName : queue.Name;
				return queue;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the queue depth.
		/// </summary>
		/// <param name="queueNames">Name of the queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<AnypointMQStatsSimple> GetQueueDepth(List<string> queueNames, out ApiResponse response)
		{
			// Names are sent to the stats API in slices of at most SPLITAMOUNT, joined by commas
			// into one query value.
			int done = 0;
			int takeAmount;
			List<AnypointMQStatsSimple> listOfStats = new List<AnypointMQStatsSimple>();
			// The loop runs at least once, so an empty list still sends one request with an empty
			// id list; a null list throws.
			do
			{
				// The last slice takes only what is left, for example 45 names with 40 done gives
				// 5.
				takeAmount = done + SPLITAMOUNT > queueNames.Count ? queueNames.Count - done : SPLITAMOUNT;
				List<string> splitCollection = queueNames.GetRange(done, takeAmount);
				string endpoint = $"queues?destinationIds={string.Join(",", splitCollection)}";
				var requestResponse = anypointMqConnectionManager.GetRequest(endpoint, AnypointMqAPIType.Stats);
				if (requestResponse.Exception == null)
				{
					response = null;
					listOfStats.AddRange(JsonConvert.DeserializeObject<List<AnypointMQStatsSimple>>(requestResponse.Body));
				}
				else
				{
					// One failed slice discards every stats entry gathered so far and returns
					// null.
					response = requestResponse;
					return null;
				}

				// The loop ends once every name has been sent in some slice.
				done += takeAmount;
			}
			while (done < queueNames.Count);

			return listOfStats;
		}

		/// <summary>
		/// Posts the message.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="message">The message.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public SendBatchResponse PostMessage(string queueName, AnypointMQMessage message, out ApiResponse response)
		{
			var messages = new List<AnypointMQMessage> { message };
			// A single message is sent as a one-item batch, and the first batch result is
			// returned.
			var sendBatchResponses = PostMessages(queueName, messages, out response);
			if (sendBatchResponses == null)
				return null;

			return sendBatchResponses.FirstOrDefault();
		}

		/// <summary>
		/// Posts the messages.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="messages">The messages.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<SendBatchResponse> PostMessages(string queueName, List<AnypointMQMessage> messages, out ApiResponse response)
		{
			List<SendBatchResponse> result = new List<SendBatchResponse>();

			string endpoint = $"destinations/{queueName}/messages";
			// Messages are sent with PUT to the message API as one JSON array, one call for the
			// whole list.
			var requestResponse = anypointMqConnectionManager.PutRequest(endpoint, JsonConvert.SerializeObject(messages), AnypointMqAPIType.Api);
			if (requestResponse.Exception == null)
			{
				response = null;
				result = JsonConvert.DeserializeObject<List<SendBatchResponse>>(requestResponse.Body);
			}
			else
			{
				response = requestResponse;
				return null;
			}

			return result;
		}

		/// <summary>
		/// Gets the queue stats.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AnypointMqStats GetQueueStats(string queueName, out ApiResponse response)
		{
			// Stats are requested for a period of 600 in the query string.
			var endpoint = $"queues/{queueName}/?period=600";
			var requestResponse = anypointMqConnectionManager.GetRequest(endpoint, AnypointMqAPIType.Stats);
			if (requestResponse.Exception == null)
			{
				response = null;
				var listOfStats = JsonConvert.DeserializeObject<AnypointMqStats>(requestResponse.Body);
				return listOfStats;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the messages by locking.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="batchSize">The batch size.</param>
		/// <param name="lockTTL">The lock TTL.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<AnypointMQMessage> GetMessagesWithLock(string queueName, int batchSize, int lockTTL, out ApiResponse response)
		{
			// The server may hold the request open for the polling time of 10000 before returning
			// an empty batch.
			var endpoint = $"destinations/{queueName}/messages?pollingTime=10000&batchSize={batchSize}&lockTtl={lockTTL}";
			var requestResponse = anypointMqConnectionManager.GetRequest(endpoint, AnypointMqAPIType.Api);
			if (requestResponse.Exception == null)
			{
				// Unlike the other methods, a successful call also returns the response, so
				// callers must check the exception rather than test for null.
				response = requestResponse;
				var listOfStats = JsonConvert.DeserializeObject<List<AnypointMQMessage>>(requestResponse.Body);
				return listOfStats;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the messages.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="batchSize">The batch size.</param>
		/// <param name="lockTTL">The lock TTL.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<AnypointMQMessage> GetMessages(string queueName, int batchSize, int lockTTL, out ApiResponse response)
		{
			// The lockTTL argument is ignored; messages are always fetched with a lock TTL of 0.
			return GetMessagesWithLock(queueName, batchSize, 0, out response); 
		}

		/// <summary>
		/// Gets the first message.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AnypointMQMessage GetFirstMessage(string queueName, out ApiResponse response)
		{
			// A batch of one is asked for; an empty queue gives null from FirstOrDefault, not an
			// error.
			var list = GetMessages(queueName, 1, 0, out response);
			if (list == null)
				return null;

			return list.FirstOrDefault();
		}

		/// <summary>
		/// Deletes the message.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="messageToBeDeleted">The message to be deleted.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public AckNackBatchResponse DeleteMessage(string queueName, MessageToBeDeleted messageToBeDeleted, out ApiResponse response)
		{
			var messagesToBeDeleted = new List<MessageToBeDeleted>() { messageToBeDeleted };
			var ackNackBatchResponses = DeleteMessages(queueName, messagesToBeDeleted, out response);
			if (ackNackBatchResponses == null)
				return null;

			return ackNackBatchResponses.FirstOrDefault();
		}

		/// <summary>
		/// Deletes the messages.
		/// </summary>
		/// <param name="queueName">Name of the queue.</param>
		/// <param name="messagesToBeDeleted">The messages to be deleted.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<AckNackBatchResponse> DeleteMessages(string queueName, List<MessageToBeDeleted> messagesToBeDeleted, out ApiResponse response)
		{
			List<AckNackBatchResponse> result = new List<AckNackBatchResponse>();

			string endpoint = $"destinations/{queueName}/messages";
			// Acknowledging sends DELETE with the serialized list as the request body.
			var requestResponse = anypointMqConnectionManager.DeleteRequest(endpoint, JsonConvert.SerializeObject(messagesToBeDeleted), AnypointMqAPIType.Api);
			if (requestResponse.Exception == null)
			{
				response = null;
				result = JsonConvert.DeserializeObject<List<AckNackBatchResponse>>(requestResponse.Body);
			}
			else
			{
				response = requestResponse;
				return null;
			}

			return result;
		}
	}
}
