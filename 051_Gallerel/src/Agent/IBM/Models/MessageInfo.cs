namespace Gallerel.Agent.IBM.Models;

using System;

/// <summary>
/// Represents browsed message information from an IBM MQ queue.
/// </summary>
public class MessageInfo
{
    /// <summary>
    /// Gets the sequence number of the message in the browse cursor.
    /// </summary>
    public int SequenceNumber { get; init; }

    /// <summary>
    /// Gets the message identifier (MQMD.MsgId) as a hexadecimal string.
    /// </summary>
    public required string MessageId { get; init; }

    /// <summary>
    /// Gets the correlation identifier (MQMD.CorrelId) as a hexadecimal string.
    /// </summary>
    public required string CorrelationId { get; init; }

    /// <summary>
    /// Gets the date and time the message was put to the queue (MQMD.PutDateTime).
    /// </summary>
    public DateTime PutDateTime { get; init; }

    /// <summary>
    /// Gets the message format (MQMD.Format).
    /// </summary>
    public string? Format { get; init; }

    /// <summary>
    /// Gets the message priority (MQMD.Priority).
    /// </summary>
    public int Priority { get; init; }

    /// <summary>
    /// Gets the message persistence setting (MQMD.Persistence).
    /// </summary>
    public int Persistence { get; init; }

    /// <summary>
    /// Gets the message length in bytes.
    /// </summary>
    public int MessageLength { get; init; }

    /// <summary>
    /// Gets the message expiry value in 1/10th seconds (MQMD.Expiry).
    /// </summary>
    public int Expiry { get; init; }

    /// <summary>
    /// Gets or initializes the reply-to queue name (MQMD.ReplyToQ).
    /// </summary>
    public string? ReplyToQueueName { get; init; }

    /// <summary>
    /// Gets or initializes the reply-to queue manager name (MQMD.ReplyToQMgr).
    /// </summary>
    public string? ReplyToQueueManagerName { get; init; }

    /// <summary>
    /// Gets or initializes the application identity data (original username from MQMD.ApplIdentityData).
    /// </summary>
    public string? ApplicationIdData { get; init; }

    /// <summary>
    /// Gets or initializes the application type from which the message was put (MQMD.PutApplType).
    /// </summary>
    public int PutApplicationType { get; init; }
    
    /// <summary>
    /// Gets or initializes the actual authenticated user who put the message (MQMD.PutApplName).
    /// </summary>
    public string? PutApplicationName { get; init; }
}
