/*
 * Wraps the Anypoint MQ REST endpoints for queue administration, queue statistics, and sending,
 * receiving and deleting messages. Each call picks the Admin, Stats or Api endpoint type on the
 * connection manager inherited from BaseManager. Each public method builds a relative URL and
 * issues one request (GetQueueDepth may issue several), then follows one contract. When the
 * ApiResponse carries an Exception, that response goes back through the out parameter and the
 * return value is null or false. Otherwise the out parameter is null and the body goes through
 * DeserializeApiResponse, which turns unreadable bodies into typed exceptions. Single-item helpers
 * delegate to their batch counterparts and take the first result.
 */
using Newtonsoft.Json;
using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;
using Gallerel.Agent.MessageQueue.Exceptions;

namespace Gallerel.Agent.MessageQueue.CloudHub.Managers;

public class AnypointMqManager : BaseManager
{
    /// <summary>
    /// Upper bound on the queue names sent in one stats request; GetQueueDepth splits longer lists
    /// into chunks of this size.
    /// </summary>
    private const int SPLITAMOUNT = 20;

    /// <summary>
    /// The connection manager is passed by ref to the base constructor; the requests below go
    /// through the anypointMqConnectionManager member inherited from BaseManager.
    /// </summary>
    public AnypointMqManager(ref AnypointMqConnectionManager anypointMqConnectionManager) : base(ref anypointMqConnectionManager)
    {
    }

    /// <summary>
    /// Creates the queue with a PUT of the serialized core details to the Admin API; the returned
    /// details get Name set from the argument, replacing whatever the body held.
    /// </summary>
    public AnypointMQQueueDetails CreateQueue(string name, AnypointMQQueueCoreDetails queue, out ApiResponse response)
    {
        var url = "destinations/queues/" + name;
        var createResponse = anypointMqConnectionManager.PutRequest(url, JsonConvert.SerializeObject(queue), AnypointMqAPIType.Admin);

        if (createResponse.Exception != null)
        {
            response = createResponse;
            return null;
        }
        else
        {
            response = null;
            var deserialized = DeserializeApiResponse<AnypointMQQueueDetails>(createResponse);
            deserialized.Name = name;

            return deserialized;
        }
    }

    /// <summary>
    /// Same flow as CreateQueue, but sent as a PATCH to the existing queue's URL.
    /// </summary>
    public AnypointMQQueueDetails UpdateQueue(string name, AnypointMQQueueCoreDetails queue, out ApiResponse response)
    {
        var url = "destinations/queues/" + name;
        var createResponse = anypointMqConnectionManager.PatchRequest(url, JsonConvert.SerializeObject(queue), AnypointMqAPIType.Admin);

        if (createResponse.Exception != null)
        {
            response = createResponse;
            return null;
        }
        else
        {
            response = null;
            var deserialized = DeserializeApiResponse<AnypointMQQueueDetails>(createResponse);
            deserialized.Name = name;

            return deserialized;
        }
    }
    public bool DeleteQueue(string name, out ApiResponse response)
    {
        string url = "destinations/queues/" + name;
        // Sends an empty body; success is judged from the response alone.
        var getResponse = anypointMqConnectionManager.DeleteRequest(url, "", AnypointMqAPIType.Admin);

        if (getResponse.Exception != null)
        {
            response = getResponse;
            return false;
        }
        else
        {
            response = null;
            // The parsed value is discarded, so this line matters only through the exceptions
            // DeserializeApiResponse can raise, such as AnypointMqDestinationNotFoundException for
            // a body naming a missing destination.
            _ = DeserializeApiResponse<AnypointMQQueueDetails>(getResponse);
            return true;
        }

    }
    public List<AnypointMQQueueDetails> GetAllQueues(out ApiResponse errorResponse)
    {
        string url = "destinations";
        var getQueuesResponse = anypointMqConnectionManager.GetRequest(url, AnypointMqAPIType.Admin);

        if (getQueuesResponse.Exception != null)
        {
            errorResponse = getQueuesResponse;
            return null;
        }
        else
        {
            errorResponse = null;
            var queues = DeserializeApiResponse<List<AnypointMQQueueDetails>>(getQueuesResponse)
                ?? throw new AnypointMqDeserializationException("Failed to deserialize API response for all queues");
            // The destinations listing can hold entries of other types; only those whose Type is
            // exactly "queue" (case-sensitive) are returned.
            return queues.Where(a => a.Type == "queue").ToList();
        }
    }

    public AnypointMQQueueDetails GetQueueByName(string queueName, out ApiResponse errorResponse)
    {
        var url = string.Format(@"destinations/queues/{0}", queueName);
        var getResponse = anypointMqConnectionManager.GetRequest(url, AnypointMqAPIType.Admin);

        if (getResponse.Exception != null)
        {
            errorResponse = getResponse;
            return null;
        }
        else
        {
            errorResponse = null;
            var deserialized = DeserializeApiResponse<AnypointMQQueueDetails>(getResponse);
            // Keeps the server's name when present and falls back to the requested name only when
            // it is null, empty or whitespace.
            deserialized.Name = string.IsNullOrWhiteSpace(deserialized.Name) ? queueName : deserialized.Name;
            return deserialized;
        }
    }

    /// <summary>
    /// Queries depth stats in chunks of at most SPLITAMOUNT names, appending each chunk's results
    /// in request order.
    /// </summary>
    public List<AnypointMQStatsSimple> GetQueueDepth(List<string> queueNames, out ApiResponse errorResponse)
    {
        var startindex = 0;
        int amount;
        var statResponse = new List<AnypointMQStatsSimple>();

        // Because this is a do-while, an empty list still sends one request with an empty
        // destinationIds value.
        do
        {
            // The last chunk takes whatever remains: with 45 names the loop asks for 20, 20, then
            // 5 (startindex 40, 40 + 20 > 45, so amount is 45 - 40 = 5).
            if (startindex + SPLITAMOUNT > queueNames.Count)
            {
                amount = queueNames.Count - startindex;
            }
            else
            {
                amount = SPLITAMOUNT;
            }

            var filteredQueueNames = queueNames.GetRange(startindex, amount);

            string url = @"queues?destinationIds=" + string.Join(@",", filteredQueueNames);
            var getResponse = anypointMqConnectionManager.GetRequest(url, AnypointMqAPIType.Stats);

            if (getResponse.Exception != null)
            {
                errorResponse = getResponse;
                // A failure in any chunk returns null, dropping the stats already gathered from
                // earlier chunks.
                return null;
            }
            else
            {
                errorResponse = null;
                statResponse.AddRange(DeserializeApiResponse<List<AnypointMQStatsSimple>>(getResponse));
            }

            startindex += amount;
        } while (startindex < queueNames.Count);

        return statResponse;
    }

    /// <summary>
    /// Wraps the single message in a one-item list for PostMessages and returns its first result,
    /// or null when the call failed.
    /// </summary>
    public SendBatchResponse PostMessage(string queueName, AnypointMQMessage message, out ApiResponse errorResponse)
    {
        var postMessageResponse = PostMessages(queueName, [message], out errorResponse);
        return postMessageResponse?.FirstOrDefault();
    }

    public List<SendBatchResponse> PostMessages(string queueName, List<AnypointMQMessage> messages, out ApiResponse errorResponse)
    {
        var url = "destinations/" + queueName + "/messages";
        // Sending is a PUT of the serialized message array to the message API rather than the
        // admin API.
        var response = anypointMqConnectionManager.PutRequest(url, JsonConvert.SerializeObject(messages), AnypointMqAPIType.Api);

        if (response.Exception != null)
        {
            errorResponse = response;
            return null;
        }
        else
        {
            errorResponse = null;
            var deserialized = DeserializeApiResponse<List<SendBatchResponse>>(response)
                ?? throw new AnypointMqDeserializationException("Failed to deserialize API response for send batch responses");
            return deserialized;
        }
    }

    /// <summary>
    /// Returns the AnypointMqStats the Stats API gives for one queue, with the period query value
    /// fixed in the URL.
    /// </summary>
    public AnypointMqStats GetQueueStats(string queueName, out ApiResponse errorResponse)
    {
        var url = "queues/" + queueName + "/?period=600";
        var response = anypointMqConnectionManager.GetRequest(url, AnypointMqAPIType.Stats);

        if (response.Exception != null)
        {
            errorResponse = response;
            return null;
        }
        else
        {
            errorResponse = null;
            var deserialized = DeserializeApiResponse<AnypointMqStats>(response);
            return deserialized;
        }
    }

    /// <summary>
    /// Polls for up to batchSize messages; lockTTL is forwarded unchanged as the lockTtl query
    /// value.
    /// </summary>
    public List<AnypointMQMessage> GetMessagesWithLock(string queueName, int batchSize, int lockTTL, out ApiResponse errorResponse)
    {
        var url = $"destinations/{queueName}/messages?pollingTime=10000&batchSize={batchSize}&lockTtl={lockTTL}";
        var response = anypointMqConnectionManager.GetRequest(url, AnypointMqAPIType.Api);

        if (response.Exception != null)
        {
            errorResponse = response;
            return null;
        }
        else
        {
            errorResponse = null;
            var deserialized = DeserializeApiResponse<List<AnypointMQMessage>>(response);
            return deserialized;
        }
    }

    public List<AnypointMQMessage> GetMessages(string queueName, int batchSize, int lockTTL, out ApiResponse errorResponse)
    {
        return GetMessagesWithLock(queueName, batchSize, 0, out errorResponse);
    }

    /// <summary>
    /// Requests a batch of one and returns that message, or null when the call failed or no message
    /// came back.
    /// </summary>
    public AnypointMQMessage GetFirstMessage(string queueName, out ApiResponse errorResponse)
    {
        var messages = GetMessages(queueName, 1, 0, out errorResponse);
        return messages?.FirstOrDefault();
    }

    /// <summary>
    /// Wraps one message in a one-item list for DeleteMessages and returns the first ack/nack
    /// result, or null on failure.
    /// </summary>
    public AckNackBatchResponse DeleteMessage(string queueName, MessageToBeDeleted messageToBeDeleted, out ApiResponse errorResponse)
    {
        var messageIdsToBeDeleted = DeleteMessages(queueName, [messageToBeDeleted], out errorResponse);
        return messageIdsToBeDeleted?.FirstOrDefault();
    }

    public List<AckNackBatchResponse> DeleteMessages(string queueName, List<MessageToBeDeleted> messagesToBeDeleted, out ApiResponse errorResponse)
    {
        var url = "destinations/" + queueName + "/messages";
        // Deletion is a DELETE on the message API carrying the serialized list of messages in its
        // body.
        var response = anypointMqConnectionManager.DeleteRequest(url, JsonConvert.SerializeObject(messagesToBeDeleted), AnypointMqAPIType.Api);

        if (response.Exception != null)
        {
            errorResponse = response;
            return null;
        }
        else
        {
            errorResponse = null;
            var deserialized = DeserializeApiResponse<List<AckNackBatchResponse>>(response);

            return deserialized;
        }
    }

    /// <summary>
    /// Shared parser for success bodies. A null result throws InvalidOperationException, which the
    /// JsonException handler does not catch, so it reaches the caller as is. On a JsonException the
    /// body is checked in order. Text containing "destination not found" in any letter case raises
    /// AnypointMqDestinationNotFoundException. A parseable failure object with a Status raises
    /// AnypointMqApiResponseException. Anything else raises AnypointMqDeserializationException
    /// wrapping the original JSON error.
    /// </summary>
    private static T DeserializeApiResponse<T>(ApiResponse apiResponse)
    {
        try
        {
            var deserialized = JsonConvert.DeserializeObject<T>(apiResponse.Body) ?? throw new InvalidOperationException("Failed to deserialize API response for queue depth stats");
            return deserialized;
        }
        catch (JsonException jsonEx)
        {
            // An error body mentioning "destination not found" means the queue
            // doesn't exist, so callers can treat it as "queue not defined".
            if (apiResponse.Body.Contains("destination not found", StringComparison.OrdinalIgnoreCase))
            {
                throw new AnypointMqDestinationNotFoundException(apiResponse.Body);
            }

            var apiError = TryDeserializeFailure(apiResponse.Body);
            if (apiError != null)
            {
                throw new AnypointMqApiResponseException(apiError);
            }

            throw new AnypointMqDeserializationException($"Failed to deserialize API response for queue depth stats. API Response Body: {apiResponse.Body}", jsonEx);
        }
    }

    /// <summary>
    /// Returns a failure object only when the body parses and has a non-null Status. Blank input or
    /// JSON without a Status yields null, so the caller moves on to its generic fallback.
    /// </summary>
    private static AnypointMqApiFailure TryDeserializeFailure(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            var parsed = JsonConvert.DeserializeObject<AnypointMqApiFailure>(body);
            return parsed?.Status != null ? parsed : null;
        }
        catch
        {
            // Body wasn't valid JSON at all (e.g. plain text error). Caller falls
            // back to the generic AnypointMqDeserializationException.
            return null;
        }
    }
}
