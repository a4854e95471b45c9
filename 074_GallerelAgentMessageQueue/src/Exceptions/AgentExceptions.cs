using Gallerel.Agent.MessageQueue.CloudHub.Model;

namespace Gallerel.Agent.MessageQueue.Exceptions;

/// <summary>
/// The Anypoint MQ broker could not be reached or refused the sign-in.
/// </summary>
public class AnypointMqConnectionException(string message, Exception? innerException = null) : Exception(message, innerException);

/// <summary>
/// The Anypoint MQ API answered that the destination (queue or region) does not exist.
/// </summary>
public class AnypointMqDestinationNotFoundException(string responseBody) : Exception(responseBody);

/// <summary>
/// An Anypoint MQ API answer that could not be read as the expected type.
/// </summary>
public class AnypointMqDeserializationException(string message, Exception? innerException = null) : Exception(message, innerException);

/// <summary>
/// The Anypoint MQ API answered with a failure status.
/// </summary>
public class AnypointMqApiResponseException : Exception
{
    internal AnypointMqApiResponseException(AnypointMqApiFailure failure)
        : base($"Anypoint MQ API failure: {failure.Status} - {failure.StatusMessage}")
    {
        Status = failure.Status;
        StatusMessage = failure.StatusMessage;
    }

    public string Status { get; }

    public string StatusMessage { get; }
}

/// <summary>
/// A message was posted to a queue that the broker does not list.
/// </summary>
public class QueueDoesNotExistException(string queueName) : Exception($"The queue '{queueName}' does not exist.")
{
    public string QueueName { get; } = queueName;
}
