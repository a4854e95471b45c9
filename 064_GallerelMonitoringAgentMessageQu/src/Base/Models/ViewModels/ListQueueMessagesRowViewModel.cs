/*
 * Row view model for a queue message list that turns the row's message type and status into an
 * icon CSS class string. The message type is checked first: dead-letter and scheduled rows get
 * their own icons whatever their status. Rows whose type is unset or Active fall through to the
 * StatusCode checks.
 */
using Gallerel.Libraries.Contracts.DataContracts;

using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public class ListQueueMessagesRowViewModel : ListMessagesRowViewModel
{
    /// <summary>
    /// Kept out of Newtonsoft JSON output; the get-only Icon derived from it is serialized in its
    /// place.
    /// </summary>
    [JsonIgnore]
    public ServiceBusResourceMessageType? ServiceBusQueueType { get; set; }

    /// <summary>
    /// For example, type Active with StatusCode WARNING skips the first block and returns the
    /// warning triangle, while type DeadLetter with StatusCode ERROR still returns the dead-letter
    /// icon.
    /// </summary>
    public string Icon
    {
        get
        {
            if (ServiceBusQueueType.HasValue)
            {
                // --- Dead Letter Queue Messages
                if (ServiceBusQueueType == ServiceBusResourceMessageType.DeadLetter)
                {
                    return "fad fa-book-dead text-danger";
                }

                if (ServiceBusQueueType == ServiceBusResourceMessageType.Scheduled)
                {
                    return "fas fa-clock";
                }
            }

            if (StatusCode == ResourceStatusCode.WARNING)
            {
                return "far fa-exclamation-triangle text-warning";
            }

            if (StatusCode == ResourceStatusCode.ERROR)
            {
                return "far fa-times-circle text-danger";
            }

            if (StatusCode == ResourceStatusCode.UNKNOWN)
            {
                return "far fa-times-circle";
            }

            // Reached for any StatusCode other than WARNING, ERROR or UNKNOWN.
            return "far fa-check-circle text-success";
        }
    }

    private static string JsonSafe(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").
            Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").
            Replace("<", "&lt;").Replace(">", "&gt;");
    }
}
