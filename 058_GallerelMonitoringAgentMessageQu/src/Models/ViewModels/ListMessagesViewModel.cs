/*
 * Adds a typed list of message rows to the shared view model.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.ViewModels
{
    public class ListMessagesViewModel : Base.Models.ViewModels.ListMessagesViewModel
    {
        public ListMessagesViewModel()
        {
            // Starting with an empty list lets callers add rows without a null check.
            QueueMessages = new List<ListQueueMessagesRowViewModel>();
        }

        public List<ListQueueMessagesRowViewModel> QueueMessages { get; set; }
    }
}
