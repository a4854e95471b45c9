namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    using System.Collections.Generic;
    using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
    using Newtonsoft.Json;

    /// <summary>
    /// Class PageSpecific.
    /// </summary>
    public class PageSpecific
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageSpecific"/> class.
        /// </summary>
        public PageSpecific()
        {
            // Messages and Pagination are excluded from JSON; only item count and page number
            // round-trip.
            this.Messages = new List<ListQueueMessagesRowViewModel>();
            this.Pagination = new PaginationViewModel();
        }

        /// <summary>
        /// Gets or sets the number of items.
        /// </summary>
        /// <value>The number of items.</value>
        public int NumberOfItems { get; set; }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>The page.</value>
        public int Page { get; set; }

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>The messages.</value>
        [JsonIgnore]
        public List<ListQueueMessagesRowViewModel> Messages { get; set; }

        /// <summary>
        /// Gets or sets the pagination.
        /// </summary>
        /// <value>The pagination.</value>
        // ReSharper disable once RedundantNameQualifier
        [JsonIgnore]
        public PaginationViewModel Pagination { get; set; }
    }
}
