using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;

/// <summary>
/// One row of an MSMQ queue's message list.
/// </summary>
public class ListQueueMessagesRowViewModel
{
    /// <summary>
    /// Position of the row in the whole queue, counted from 0.
    /// </summary>
    public int Index { get; set; }
    public string MessageId { get; set; }
    public string Label { get; set; }
    public DateTime DateTime { get; set; }
    public string Size { get; set; }
    public string Overtime { get; set; }
    public ResourceStatusCodeDto StatusCode { get; set; }
    public string LogText { get; set; }
}

/// <summary>
/// The properties of an MSMQ queue as the details view shows them.
/// </summary>
public class QueuePropertiesViewModel
{
    public string AccessMode { get; set; }
    public bool Authenticate { get; set; }
    public int BasePriority { get; set; }
    public bool CanRead { get; set; }
    public bool CanWrite { get; set; }
    public Guid Category { get; set; }
    public int Count { get; set; }
    public DateTime Created { get; set; }
    public string CurrentFormatter { get; set; }
    public string EncryptionRequired { get; set; }
    public string FormatName { get; set; }
    public bool HasQueueLimit { get; set; }
    public bool IsTransactional { get; set; }
    public string JournalLimit { get; set; }
    public DateTime LastModified { get; set; }
    public string MulticastAddress { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string QueueLimit { get; set; }
    public string Subject { get; set; }
    public Guid TypeId { get; set; }
    public bool UseJournalQueue { get; set; }
}
