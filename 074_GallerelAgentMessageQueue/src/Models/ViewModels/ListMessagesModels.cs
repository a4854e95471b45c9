/*
 * View models for a queue's message list page and for the page that repairs or resubmits one
 * message. ListMessagesViewModel carries the page header, counts, thresholds and forwarding
 * details, plus one ListMessagesRowViewModel per listed message. RepairMessageViewModel is a
 * QueueMessage filled by copying a read message field by field, with one extra flag for the
 * resubmit form.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.Models.ViewModels;

/// <summary>
/// One row of a queue's message list.
/// </summary>
public class ListMessagesRowViewModel
{
    public bool ActionDelete { get; set; }
    public bool ActionResubmit { get; set; }
    public string CorrelationId { get; set; }
    public DateTimeOffset DateTime { get; set; }
    public DateTimeOffset ExpiresAtUtc { get; set; }
    /// <summary>
    /// SequenceNumber and Size are text here, while QueueMessage holds them as long and double, so
    /// whoever fills the row converts and formats them.
    /// </summary>
    public string SequenceNumber { get; set; }
    public string Label { get; set; }
    public string LogText { get; set; }
    public string MessageId { get; set; }
    public string Overtime { get; set; }
    public string Size { get; set; }
    public ResourceStatusCodeDto StatusCode { get; set; }
}

/// <summary>
/// A queue's message list page.
/// </summary>
public class ListMessagesViewModel
{
    /// <summary>
    /// Pagination and Messages start as new objects, so a freshly built model never holds null for
    /// them unless a caller assigns null.
    /// </summary>
    public PaginationViewModel Pagination { get; set; } = new();
    public List<ListMessagesRowViewModel> Messages { get; set; } = [];
    /// <summary>
    /// Reports false both when Messages was set to null and when it is empty; the null check comes
    /// first so Count is never read on null.
    /// </summary>
    public bool QueueMessagesExists => Messages is not null && Messages.Count > 0;
    public string Name { get; set; }
    public string CategoryName { get; set; }
    public string Namespace { get; set; }
    public string Location { get; set; }
    public string ServerName { get; set; }
    public string Message { get; set; }
    public string Tab { get; set; }
    public Order Sort { get; set; }
    public string TimeStampHeader { get; set; }
    public bool ActionResubmit { get; set; }
    public bool IsQueue { get; set; }
    public bool RequiresSession { get; set; }
    public bool TimedOut { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
    public string WarningTimeSpan { get; set; }
    public string ErrorTimeSpan { get; set; }
    /// <summary>
    /// Nullable: stays null unless a caller sets delivery-count limits.
    /// </summary>
    public DeliveryCountThresholds? DeliveryCountThresholds { get; set; }
    public long ActiveCount { get; set; }
    public long DLCount { get; set; }
    public long ScheduledCount { get; set; }
    public long AllActiveMessagesCount { get; set; }
    public long AllDLCountMessagesCount { get; set; }
    public long AllScheduledMessagesCount { get; set; }
    public string Active25 { get; set; }
    public string Active50 { get; set; }
    public string Active100 { get; set; }
    public string Active200 { get; set; }
    public string Active500 { get; set; }
    public string CurrentSize { get; set; }
    public long MaxSizeInMegaBytes { get; set; }
    public string CreatedTimeFormatted { get; set; }
    public string CreatedTimeFormattedUTC { get; set; }
    public string ChangedTimeFormatted { get; set; }
    public string ChangedTimeFormattedUTC { get; set; }
    public string AccessedTimeFormatted { get; set; }
    public string AccessedTimeFormattedUTC { get; set; }
    public string ForwardTo { get; set; }
    public string ForwardToTitle { get; set; }
    public string ForwardToStatus { get; set; }
    public string ForwardToStatusIcon { get; set; }
    public string ForwardDeadLetteredMessagesTo { get; set; }
    public string ForwardDeadLetteredMessagesToTitle { get; set; }
    public string FwdDLQStatus { get; set; }
    public string FwdDLQIcon { get; set; }
}

/// <summary>
/// The delivery-count limits shown beside a message list.
/// </summary>
public class DeliveryCountThresholds
{
    public int WarningDeliveryCount { get; set; }
    public int ErrorDeliveryCount { get; set; }
}

/// <summary>
/// A message opened for repair or resubmit.
/// </summary>
public class RepairMessageViewModel : QueueMessage
{
    /// <summary>
    /// Not taken from the message; defaults to false until the caller sets it.
    /// </summary>
    public bool DeleteOnResubmit { get; set; }

    /// <summary>
    /// Only the members assigned below are copied; ForcePersistence, SessionId, MessageType,
    /// BodySize and Properties keep their defaults. For example, a browsed message with Body null
    /// and BodySize 2048 gives Size 0 here, because BodySize stays 0 and Size falls back on it.
    /// </summary>
    public RepairMessageViewModel(QueueMessage message)
    {
        // Copies the array reference, so both objects share the same byte array and a change to
        // its bytes shows in both.
        Body = message.Body;
        ContentType = message.ContentType;
        CorrelationId = message.CorrelationId;
        DeadLetterErrorDescription = message.DeadLetterErrorDescription;
        DeadLetterReason = message.DeadLetterReason;
        IsDeadLetterMessage = message.IsDeadLetterMessage;
        IsScheduled = message.IsScheduled;
        LockToken = message.LockToken;
        MessageId = message.MessageId;
        Persistent = message.Persistent;
        Priority = message.Priority;
        ReplyTo = message.ReplyTo;
        ScheduledTimeUtc = message.ScheduledTimeUtc;
        SequenceNumber = message.SequenceNumber;
        Subject = message.Subject;
        Timestamp = message.Timestamp;
        Type = message.Type;
    }
}
