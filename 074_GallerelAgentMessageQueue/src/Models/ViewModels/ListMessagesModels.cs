using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.Models.ViewModels;

/// <summary>
/// One row of a queue's message list.
/// </summary>
public class ListMessagesRowViewModel
{
    public string CorrelationId { get; set; }
    public DateTime DateTime { get; set; }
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
    public PaginationViewModel Pagination { get; set; } = new();
    public List<ListMessagesRowViewModel> Messages { get; set; } = [];
    public bool QueueMessagesExists => Messages is not null && Messages.Count > 0;
}

/// <summary>
/// A message opened for repair or resubmit.
/// </summary>
public class RepairMessageViewModel : QueueMessage
{
    public RepairMessageViewModel(QueueMessage message)
    {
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
