/*
 * Models one service instance for listing: identity, timing, error and host details, its messages,
 * and comment, suppress and correlation flags. Getter-only properties turn these into formatted
 * times, durations and icon class strings on every read. BlockingMessage is built from a
 * SendPortInstance by reflection over its non-public members and records whether that port's
 * primary failed message uses ordered delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class ServiceInstance : PropertyObject
{
    /// <summary>
    /// Messages and MessageTypes start empty, so MessagesCount and MessageType work at once;
    /// Comments and BlockingMessage stay null until assigned.
    /// </summary>
    public ServiceInstance()
    {
        Messages = new List<Message>();
        MessageTypes = new List<string>();
    }

    public bool VisibleMessages => VisibleBody || VisibleContext;

    public BlockingMessage BlockingMessage { get; set; }
    public int ResumeTryCount { get; set; }
    public string ServiceName { get; set; }

    public string ServiceURI { get; set; }

    public string SuspendTime => SuspendDateTime.ToIsoUtc();
    public string SuspendTimeUTC => SuspendDateTime.ToReadableUtc();
    public DateTime SuspendDateTime { get; set; }

    public string CreationTime => CreationDateTime.ToIsoUtc();
    public string CreationTimeUTC => CreationDateTime.ToReadableUtc();

    public DateTime CreationDateTime { get; set; }

    public Guid InstanceId { get; set; }
    public string ServiceClass { get; set; }

    /// <summary>
    /// Newtonsoft skips this list, so JSON carries only the joined MessageType string.
    /// </summary>
    [JsonIgnore] public List<string> MessageTypes { get; set; }

    /// <summary>
    /// Duplicates collapse: ["a","b","a"] gives "a\r\nb", and an empty list gives an empty string.
    /// </summary>
    public string MessageType => MessageTypes.Count > 0
        ? string.Join("\r\n", MessageTypes.Distinct())
        : string.Empty;

    public string ErrorDescription { get; set; }
    public int Index { get; set; }

    public int MessagesCount => Messages.Count;

    public List<Message> Messages { get; set; }

    /// <summary>
    /// Subtracts CreationDateTime from the UTC clock on every read, so CreationDateTime must be UTC
    /// for the span to be right.
    /// </summary>
    public string Duration => $"{TimeSpans.Floor(DateTime.UtcNow - CreationDateTime, 1).ToReadableString(1)}";

    public string ServiceClassIcon
    {
        get
        {
            if (ServiceClass is not null)
            {
                // Matching is done on the lower-cased name, so "MSMQT" and "msmqt" both give the
                // envelope icon.
                switch (ServiceClass.ToLower())
                {
                    case "messaging":
                    case "msmqt":
                        return "fa-envelope";
                    case "orchestration":
                        return "fa-sitemap";
                    case "routing failure":
                        return "fa-code-fork fa-code-branch";
                    case "isolated adapter":
                        return "fa-globe";
                }
            }

            // Reached for a null ServiceClass or for any name the switch does not list.
            return "fa-question";
        }
    }

    public string Status { get; set; }
    public string ProcessingServer { get; set; }
    public string ErrorCode { get; set; }
    public string HostName { get; set; }
    public string Adapter { get; set; }
    public int ErrorCategory { get; set; }
    public bool Suppress { get; set; }

    public string SuppressIcon => Suppress ? "far fa-fw fa-parking-circle" : string.Empty;

    public bool HasComments { get; set; }

    /// <summary>
    /// Unlike the other icon properties, this returns a whole HTML element, so whatever renders it
    /// has to emit it unescaped for the icon to appear.
    /// </summary>
    public string CommentsIcon => HasComments ? "<i class=\"far fa-fw fa-comment\"></i>" : string.Empty;

    public List<Comment> Comments { get; set; }

    public int CommentsCount { get; set; }

    public Guid? LocalInterchangeId { get; set; }
    /// <summary>
    /// Correlation ID.
    /// </summary>
    public Guid? ActivityIdentity { get; set; }
    
    public bool IsPartOfCorrelation { get; set; }

    public string IsPartOfCorrelationIcon => IsPartOfCorrelation ? "far fa-fw fa-layer-plus" : string.Empty;

    public bool VisibleContext { get; set; }
    public bool VisibleBody { get; set; }

    public bool UseMonitorAgentDatabase { get; set; }

    public bool OpenComments { get; set; }
}

public class BlockingMessage
{
    public bool HasBlockingMessage { get; set; }
    public Guid uidServiceID { get; set; }
    public Guid uidInstanceID { get; set; }
    public Guid uidMessageID { get; set; }
    public bool primaryFailedMsgInOrderedDeliverySendPort { get; set; }
    public string nvcHost { get; set; }
    public string ServerName { get; set; }
    public string DatabaseName { get; set; }
    /// <summary>
    /// When the port has no primary failed message, every field keeps its default and
    /// HasBlockingMessage stays false.
    /// </summary>
    public BlockingMessage(SendPortInstance instance)
    {
        const bool flag = true;
        // The property is non-public, so it is read by reflection; if it is missing, GetProperty
        // returns null and the GetValue call throws.
        var primaryFailedMessage = instance.GetType()
            .GetProperty("PrimaryFailedMessage", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(instance, null);

        if (primaryFailedMessage == null)
        {
            return;
        }

        uidServiceID = instance.ServiceTypeID;
        uidInstanceID = instance.ID;
        nvcHost = instance.HostName;
        ServerName = instance.MessageBox.DBServer;
        DatabaseName = instance.MessageBox.DBName;

        Type messageType = primaryFailedMessage.GetType();
        var lookFor = messageType
            .GetProperty("MessageID", BindingFlags.Instance | BindingFlags.Public)
            .GetValue(primaryFailedMessage, null);

        // The Guid is parsed from the value's string form.
        uidMessageID = Guid.Parse(lookFor.ToString());

        // The value's text must read "True" or "False" in any case, or bool.Parse throws.
        var orderedDelivery = bool.Parse(messageType
            .GetProperty("OrderedDelivery", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(primaryFailedMessage, null).ToString());

        // flag is always true, so the AND leaves orderedDelivery unchanged and HasBlockingMessage
        // equals it.
        primaryFailedMsgInOrderedDeliverySendPort = flag & orderedDelivery;

        HasBlockingMessage = primaryFailedMsgInOrderedDeliverySendPort;
    }
}
