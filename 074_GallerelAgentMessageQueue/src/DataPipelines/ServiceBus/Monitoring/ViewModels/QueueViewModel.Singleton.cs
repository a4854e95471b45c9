using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;

/// <summary>
/// Includes everything needed to show all Queues underneath on Agent
/// </summary>
public class ListQueueMessagesRowViewModel : ListMessagesRowViewModel
{
    /// <summary>
    /// Hidden queue type to know which type of queue is shown
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public ServiceBusResourceMessageType? ServiceBusQueueType { get; set; }

    /// <summary>
    /// Indicator UI should show action to cancell message selection
    /// </summary>
    public bool ActionCancel { get; set; }

    /// <summary>
    /// Indication related deadletter source
    /// </summary>
    public string DeadLetterSource { get; set; }

    /// <summary>
    /// Boolean indicating if we are allowed to add deadletterSource message or not.
    /// </summary>
    public bool DeadLetterSourceIsAvailable { get; set; }

    /// <summary>
    /// List of service bus properties for a message
    /// </summary>
    public List<QueueMessageProperty> Properties { get; set; }

    /// <summary>
    /// Only rows of the Active type offer sending to dead letter. A null queue type yields false.
    /// </summary>
    public bool ActionSendToDeadLetter
    {
        get => ServiceBusQueueType == ServiceBusResourceMessageType.Active; // We can only send active messages to deadletter
    }

    /// <summary>
    /// Deadletter reason
    /// </summary>
    public object DeadLetterReason
    {
        // Returns an empty string when Properties is null or no key matches "DeadLetterReason" by
        // Compare. Otherwise it returns the first match's value as text, so the object always
        // holds a string here.
        get
        {
            var deadLetterReason = string.Empty;

            if (Properties is not null)
            {
                var item = Properties.FirstOrDefault(p => p.Key.Compare("DeadLetterReason", true));
                if (item is not null)
                {
                    deadLetterReason = item.Value.ToString();
                }
            }

            return deadLetterReason;
        }
    }

    /// <summary>
    /// Boolean indicating if the message requires a session ID before submiting the message
    /// </summary>
    public bool RequiresSession { get; set; }

    /// <summary>
    /// Deadletter error description
    /// </summary>
    public string DeadLetterErrorDescription
    {
        // Same lookup as DeadLetterReason, for the "DeadLetterErrorDescription" key. Returns an
        // empty string when nothing matches.
        get
        {
            var deadLetterErrorDescription = string.Empty;

            if (Properties is not null)
            {
                var item = Properties.FirstOrDefault(p => p.Key.Compare("DeadLetterErrorDescription", true));
                if (item is not null)
                {
                    deadLetterErrorDescription = item.Value.ToString();
                }
            }

            return deadLetterErrorDescription;
        }
    }

    /// <summary>
    /// Used to store a message to simulate a deadletter message is no longer shown.
    /// </summary>
    public DateTimeOffset? IgnoreDateTimeUtc { get; set; }

    /// <summary>
    /// Which icon to show for the message.
    /// NOTE! This must use Font Awesome icons. This value will be returned to Client portal and ASP.NET core MVC. 
    /// </summary>
    public string Icon
    {
        get
        {
            // The queue type is checked before StatusCode, so dead-letter and scheduled rows never
            // get the generic status icons. A null type falls through to the status checks.
            if (this.ServiceBusQueueType.HasValue)
            {
                if (this.ServiceBusQueueType == ServiceBusResourceMessageType.DeadLetter)
                {
                    if (StatusCode == ResourceStatusCodeDto.Warning)
                    {
                        return "far fa-eye-slash text-warning";
                    }

                    // Rows dated before IgnoreDateTimeUtc get the hidden icon. Any exception from
                    // the comparison is swallowed, and the row keeps the dead-letter icon.
                    if (IgnoreDateTimeUtc.HasValue)
                    {
                        // Simulated message to be removed.
                        try
                        {
                            if (DateTime < IgnoreDateTimeUtc.Value)
                            {
                                return "far fa-eye-slash text-warning"; // This message will be removed from the UI.
                            }
                        }
                        catch { }

                    }

                    return "fad fa-book-dead text-danger"; ;
                }

                // Scheduled rows show the clock whatever their StatusCode.
                if (this.ServiceBusQueueType == ServiceBusResourceMessageType.Scheduled)
                {
                    return "fas fa-clock"; ;
                }
            }

            if (StatusCode == ResourceStatusCodeDto.Warning)
            {
                return "far fa-exclamation-triangle text-warning";
            }
            else if (StatusCode == ResourceStatusCodeDto.Error)
            {
                return "far fa-times-circle text-danger";
            }
            else if (StatusCode == ResourceStatusCodeDto.Unknown)
            {
                return "far fa-times-circle";
            }

            return "far fa-check-circle text-success";
        }
    }

    public TimeSpan TimeToLiveTimeSpan { get; internal set; }

    /// <summary>
    /// ASB TTL 
    /// </summary>
    public string TimeToLive
    {
        // FormatTimeSpan writes days.hh:mm:ss; for example, 1 day 2 h 3 min 4 s becomes
        // "1.02:03:04". Only a span reaching TimeSpan.MaxValue's day count reads "Never expire".
        get => FormatTimeSpan(this.TimeToLiveTimeSpan);
    }

    /// <summary>
    /// ASB TTL as a readable string
    /// </summary>
    public string TimeToLiveTitle
    {
        get => this.TimeToLiveTimeSpan.ToReadableString();
    }

    /// <summary>
    /// DeliveryCount
    /// </summary>
    public int DeliveryCount { get; internal set; }

    /// <summary>
    /// OvertimeTitle
    /// </summary>
    public string OvertimeTitle { get; internal set; } = string.Empty;

    /// <summary>
    /// Session Ids
    /// </summary>
    public string SessionId { get; internal set; } = string.Empty;

    /// <summary>
    /// Backslashes are doubled first, so those added for quotes later are not doubled again. "\r\n"
    /// is replaced before "\r" and "\n", so "a\r\nb" becomes "a b" with one space, not two.
    /// </summary>
    private static string JsonSafe(string text) => text.Replace("\\", @"\\")
                                        .Replace("\r\n", " ")
                                        .Replace("\r", " ")
                                        .Replace("\n", " ")
                                        .Replace("'", @"\'")
                                        .Replace("\"", "&quot;")
                                        .Replace("<", "&lt;")
                                        .Replace(">", "&gt;");

    /// <summary>
    /// Converts a TimeSpan to a string
    /// </summary>
    public string FormatTimeSpan(TimeSpan timeSpan) => timeSpan.Days < System.TimeSpan.MaxValue.Days ? $"{timeSpan.Days}.{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}" : "Never expire";
}
