/*
 * Holds the state of a paged, sortable message list: queue details, counts, thresholds, a row
 * collection and pagination. A few derived properties turn that state into display values, such as
 * whether rows exist and which sort icon to show.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.ViewModels
{
    public class ListMessagesViewModel
    {
        /// <summary>
        /// Starts QueueMessages as an empty list so that adding rows works before any assignment.
        /// </summary>
        public ListMessagesViewModel()
        {
            this.QueueMessages = [];
        }

        /// <summary>
        /// ASC is 0, so a new instance sorts ascending until Sort is set.
        /// </summary>
        public enum Order
        {
            ASC = 0, DESC = 1
        }

        public string ActionName { get; set; }

        public long ActiveCount { get; set; }

        public bool ShowMessageCounts { get; set; }

        public bool HideNonTextMessages { get; set; }

        public int NonTextCount { get; set; }

        public string ConfigurationDescription { get; set; }

        public string IgnoreDateTimeLocal { get; set; } = string.Empty;

        /// <summary>
        /// The ignore cut-off is kept twice: as free text for local display and as an optional UTC
        /// value. Nothing here converts one into the other.
        /// </summary>
        public DateTimeOffset? IgnoreDateTimeUtc { get; set; }

        public bool HasQueueMessages
        {
            get
            {
                // Null-safe: if QueueMessages is set to null, null > 0 evaluates to false.
                return this.QueueMessages?.Count > 0;
            }
        }

        public bool IsEditMode { get; set; }

        public string Title { get; set; }

        public string CategoryName { get; set; }

        public string Address { get; set; }

        public string ApplicationName { get; set; }

        public string Description { get; set; }

        public int ErrorLimit { get; set; }
        /// <summary>
        /// Here the time-span thresholds are preformatted strings, not TimeSpan values.
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        public List<ListQueueMessagesRowViewModel> QueueMessages { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Starts with an empty PaginationViewModel so it is never null unless reassigned.
        /// </summary>
        public PaginationViewModel Pagination { get; set; } = new();

        public string OrderIcon
        {
            get
            {
                // ASC gives fa-sort-up. DESC, or any other numeric value cast to Order, gives
                // fa-sort-down.
                if (Sort == Order.ASC)
                {
                    return "fa-sort-up";
                }

                return "fa-sort-down";
            }
        }

        public string Tab { get; set; }

        public Order Sort { get; set; }

        public int WarningLimit { get; set; }
        public string WarningTimeSpan { get; set; }
    }
}
