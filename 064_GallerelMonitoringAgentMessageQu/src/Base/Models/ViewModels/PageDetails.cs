/*
 * View model for a queue page with one PageSpecific section each for active, dead-letter and
 * scheduled messages. Each section serializes its item count and page number, but not its message
 * rows or pagination.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public class PageDetails
{
    /// <summary>
    /// Creates all three sections up front so callers can fill them without null checks.
    /// </summary>
    public PageDetails()
    {
        Active = new PageSpecific();
        DeadLetter = new PageSpecific();
        Schedule = new PageSpecific();
    }
    public string QueueType { get; set; }

    public PageSpecific Active { get; set; }
    public PageSpecific DeadLetter { get; set; }
    public PageSpecific Schedule { get; set; }
}

public class PageSpecific
{
    public PageSpecific()
    {
        // Starts empty so rows can be added directly.
        Messages = new List<ListQueueMessagesRowViewModel>();
        Pagination = new PaginationViewModel();
    }
    public int NumberOfItems { get; set; }

    public int Page { get; set; }

    [JsonIgnore]
    public List<ListQueueMessagesRowViewModel> Messages { get; set; }

    [JsonIgnore]
    public PaginationViewModel Pagination { get; set; }
}
