namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.ViewModels;

using System.Collections.Generic;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

/// <summary>
/// View model for MSMQ queue message and journal viewer pages.
/// </summary>
public class MsmqListMessagesViewModel
{
    /// <summary>
    /// Gets or sets the queue message or journal rows to render in the current page.
    /// </summary>
    public List<ListQueueMessagesRowViewModel> QueueMessages { get; set; } = [];

    /// <summary>
    /// Gets or sets pagination state for the current queue or journal page.
    /// </summary>
    public PaginationViewModel Pagination { get; set; } = new();

    /// <summary>
    /// Gets or sets the category name used for status navigation links.
    /// </summary>
    public string CategoryName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the MSMQ queue name encoded in the viewer URL.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the server that owns the queue.
    /// </summary>
    public string ServerName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the active MSMQ view, such as messagequeue, journal, or send.
    /// </summary>
    public string Tab { get; set; } = "messagequeue";

    /// <summary>
    /// Gets or sets the Font Awesome class used by the active sort control.
    /// </summary>
    public string OrderIcon { get; set; } = "fa-sort-up";

    /// <summary>
    /// Gets or sets the rendered active status class for the message queue tab.
    /// </summary>
    public string MessageQueueTabStatus { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the rendered active status class for the journal tab.
    /// </summary>
    public string JournalTabStatus { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the rendered disabled state for the transactional toggle.
    /// </summary>
    public string IsTransactionalDisabled { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the active queue message count.
    /// </summary>
    public long ActiveCount { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the target queue is a system queue.
    /// </summary>
    public bool IsSystemQueue { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the target queue accepts transactional operations.
    /// </summary>
    public bool IsTransactional { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the Send tab is disabled.
    /// </summary>
    public bool DisablePost { get; set; }

    /// <summary>
    /// Gets a value indicating whether the Send tab is selected.
    /// </summary>
    public bool IsPostTab => this.Tab == "send";
}
