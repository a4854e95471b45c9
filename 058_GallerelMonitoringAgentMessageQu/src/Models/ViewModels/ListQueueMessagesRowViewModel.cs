/*
 * Maps a row's status code to CSS classes for its status icon.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.ViewModels
{
    public class ListQueueMessagesRowViewModel : Base.Models.ViewModels.ListMessagesRowViewModel
    {
        public string Icon
        {
            get
            {
                // Checks run in this order and the first match wins. Any status not matched here,
                // including the default value, falls through to the green check icon.
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "far fa-exclamation-triangle text-warning";
                }

                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "far fa-times-circle text-danger";
                }

                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "far fa-times-circle";
                }

                return "far fa-check-circle text-success";
            }
        }
    }
}
