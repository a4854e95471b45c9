/*
 * Row view model for a subscription message list that maps the row's message type and status to
 * icon class names. Dead-letter and scheduled types take precedence over the status, and unset or
 * Active types fall back to StatusCode. Unlike the queue row, the returned strings carry no style
 * prefix class.
 */
using Gallerel.Libraries.Contracts.DataContracts;

using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public class ListSubscriptionMessagesRowViewModel : ListMessagesRowViewModel
{
    /// <summary>
    /// Not serialized by Newtonsoft; JSON carries the derived Icon instead.
    /// </summary>
    [JsonIgnore]
    public ServiceBusResourceMessageType? ServiceBusTopicSubscriptionType { get; set; }
    /// <summary>
    /// For example, an unset type with StatusCode UNKNOWN returns the plain times-circle class with
    /// no colour class.
    /// </summary>
    public string Icon
    {
        get
        {
            if (ServiceBusTopicSubscriptionType.HasValue)
            {
                if (ServiceBusTopicSubscriptionType == ServiceBusResourceMessageType.DeadLetter)
                {
                    return "fa-book-dead text-danger";
                }

                if (ServiceBusTopicSubscriptionType == ServiceBusResourceMessageType.Scheduled)
                {
                    return "fa-clock";
                }
            }

            if (StatusCode == ResourceStatusCode.WARNING)
            {
                return "fa-exclamation-triangle text-warning";
            }

            if (StatusCode == ResourceStatusCode.ERROR)
            {
                return "fa-times-circle text-danger";
            }

            if (StatusCode == ResourceStatusCode.UNKNOWN)
            {
                return "fa-times-circle";
            }

            // Any StatusCode other than WARNING, ERROR and UNKNOWN ends here.
            return "fa-check text-success";
        }
    }
    private static string JsonSafe(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").
            Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").
            Replace("<", "&lt;").Replace(">", "&gt;");
    }
}
