/*
 * Models the suspended, retrying and completed service instances that the agent lists, down to
 * their messages, message parts and context properties. A ServiceInstance owns Message objects,
 * and each Message owns Parts and Context. Most members are stored values filled elsewhere; the
 * getters turn them into display text, ISO or readable UTC timestamps, ages and icon class names.
 * ServiceInstanceHistory adds the end time and outcome of an instance that has left the suspended
 * state. BlockingMessage reads a send port instance through reflection to tell whether its failed
 * message is holding up ordered delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.Helpers;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Carries only the name of the server that a record belongs to.
    /// </summary>
    public class ServerScoped
    {
        public string Server { get; set; }

        public ServerScoped()
        {
        }
    }

    public static class PartNameExtensions
    {
        /// <summary>
        /// Parses a bracketed, comma-separated list of part names into plain names. Null, blank or
        /// exactly "[]" gives an empty list, never null.
        /// </summary>
        public static List<string> GetPartNames(this string parts)
        {
            if (string.IsNullOrWhiteSpace(parts) || parts == "[]")
            {
                return new List<string>();
            }
            else
            {
                // For ["body", "extra"], the brackets are trimmed, the text is split on commas,
                // and each piece has spaces and then double quotes trimmed, giving body and extra.
                // A name that itself contains a comma is split in two.
                return parts.TrimStart('[').TrimEnd(']').Split(',').Select(p => p.Trim(' ').Trim('"')).ToList();
            }
        }
    }

    /// <summary>
    /// Object that contains more BizTalk information.
    /// </summary>
    public class Details : PropertyObject
    {
        /// <summary>
        /// Because Details is itself a PropertyObject, its Properties list can hold further
        /// name/value entries grouped under CategoryName and GroupName.
        /// </summary>
        public Details()
        {
            this.Properties = new List<PropertyObject>();
        }

        public List<PropertyObject> Properties { get; set; }

        public string CategoryName { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// Extends a service instance with the time it left the suspended state and whether it was
    /// terminated or resumed.
    /// </summary>
    public class ServiceInstanceHistory : ServiceInstance
    {
        public string EndTime
        {
            get
            {
                // A missing end time gives an empty string rather than null, so the view always
                // gets text.
                if (this.EndDateTime == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.EndDateTime.Value.ToIsoUtc();
                }
            }
        }

        public string EndTimeUTC
        {
            get
            {
                if (this.EndDateTime == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.EndDateTime.Value.ToReadableUtc();
                }
            }
        }

        public DateTime? EndDateTime { get; set; }

        public string TotalSuspendedTime { get; set; }
        public bool IsTerminated { get; set; }

        public string LastManagedBy { get; set; }

        public string CompletedReason
        {
            get
            {
                // Any instance not flagged as terminated is reported as "Resumed"; no third
                // outcome exists.
                return this.IsTerminated ? "Terminated" : "Resumed";
            }
        }

        public string CompletedReasonIcon
        {
            get
            {
                return this.IsTerminated ? "fa-tombstone" : "fa-person-walking-arrow-loop-left text-success";
            }
        }

        public string ApplicationName { get; set; }

    }

    /// <summary>
    /// Object that represents existing service instance.
    /// </summary>
    public class ServiceInstance : PropertyObject
    {
        /// <summary>
        /// Both lists start empty, so MessageType and MessagesCount work on a fresh instance.
        /// Replacing either list with null makes those getters throw.
        /// </summary>
        public ServiceInstance()
        {
            this.Messages = new List<Message>();
            this.MessageTypes = new List<string>();
        }

        public bool VisibleMessages
        {
            get
            {
                // True when either the body or the context of the messages may be shown.
                return this.VisibleBody || this.VisibleContext;
            }
        }

        /// <summary>
        /// Null unless the caller assigns one; the constructor does not create it.
        /// </summary>
        public BlockingMessage BlockingMessage { get; set; }

        public int ResumeTryCount { get; set; }

        public string ServiceName { get; set; }

        public string ServiceURI { get; set; }

        /// <summary>
        /// Gets a short human-readable service name. For orchestrations, strips the namespace (e.g., FQN ",Version=..." and "namespace.OrchestrationName" → "OrchestrationName").
        /// </summary>
        public string ShortServiceName
        {
            get
            {
                // Delegates to ToShortServiceName, which shortens the name only when ServiceClass
                // is an orchestration.
                return ToShortServiceName(this.ServiceName, this.ServiceClass);
            }
        }

        /// <summary>
        /// Gets the short service name escaped for safe use inside single-quoted JavaScript string literals.
        /// </summary>
        public string JsShortServiceName
        {
            get
            {
                return ToJsString(this.ShortServiceName);
            }
        }

        /// <summary>
        /// Makes text fit inside a single-quoted JavaScript string. Null or empty input gives an
        /// empty string.
        /// </summary>
        internal static string ToJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Backslashes are doubled first so that the backslashes added before quotes are not
            // doubled again. O'Neil\x becomes O\'Neil\\x. CR and LF each become a space, so the
            // literal stays on one line.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Non-orchestration classes, or a null or empty name, are returned unchanged, and the
        /// class is compared ignoring case.
        /// </summary>
        internal static string ToShortServiceName(string serviceName, string serviceClass)
        {
            if (string.IsNullOrEmpty(serviceName) || !string.Equals(serviceClass, "Orchestration", StringComparison.OrdinalIgnoreCase))
            {
                return serviceName;
            }

            // Remove fully-qualified name suffix: "Namespace.dll.MyOrchestration, Version=..." → "Namespace.dll.MyOrchestration"
            var commaIndex = serviceName.IndexOf(',');
            // The test uses greater than zero, so a name that starts with a comma is kept whole
            // rather than cut to an empty string.
            var typeName = commaIndex > 0
                ? serviceName.Substring(0, commaIndex).Trim()
                : serviceName;

            // Extract the last part (after the final dot)
            var lastDot = typeName.LastIndexOf('.');
            // "Ns.Flows.MyOrch, Version=1.0" is cut to "Ns.Flows.MyOrch" and then gives "MyOrch".
            // A name with no dot, or one ending in a dot, is returned as cut.
            return (lastDot >= 0 && lastDot < typeName.Length - 1)
                ? typeName.Substring(lastDot + 1)
                : typeName;
        }

        public string PendingJob { get; set; }

        /// <summary>
        /// Gets or sets the next retry number from BTS operator, e.g. BTA2015 "This new instance has already retried [Operators].NextRetryNumber times".
        /// </summary>
        /// <value>
        /// The next retry number.
        /// </value>
        public int? NextRetryNumber { get; set; }

        /// <summary>
        /// Gets or sets the number of retries configured for ReceiveLocation
        /// </summary>
        /// <value>
        /// The number of retries.
        /// </value>
        public int? RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the next retry date and time from BTS operator, e.g. BTA2015 "This new instance of type {0} with InstanceID '{1}' has been scheduled for execution by [Operators].NextRetryDateTime".
        /// </summary>
        /// <value>
        /// The next retry date time.
        /// </value>
        public DateTime? NextRetryDateTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has next retry.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has next retry; otherwise, <c>false</c>.
        /// </value>
        public bool HasNextRetry
        {
            get
            {
                return this.NextRetryDateTime != null;
            }
        }

        public string NextRetryTime
        {
            get
            {
                // Null when no retry is scheduled, unlike EndTime, which returns an empty string.
                return this.NextRetryDateTime?.ToIsoUtc();
            }
        }
        public string NextRetryTimeUTC
        {
            get
            {
                return this.NextRetryDateTime?.ToReadableUtc();
            }
        }

        /// <summary>
        /// Human-readable retry text, e.g. "3" or "3 of 10".
        /// </summary>
        public string RetryText
        {
            get
            {
                // No retry number gives empty text. A retry count that is missing, zero or
                // negative shows the number alone, e.g. "3". Otherwise it shows "3 of 10" for
                // NextRetryNumber 3 and RetryCount 10.
                if (this.NextRetryNumber == null)
                {
                    return string.Empty;
                }

                if (this.RetryCount == null || this.RetryCount.Value <= 0)
                {
                    return this.NextRetryNumber.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                return string.Format("{0} of {1}", this.NextRetryNumber.Value, this.RetryCount.Value);
            }
        }

        /// <summary>
        /// Retry: Gets the date time for when this instance was scheduled for.
        /// </summary>
        public DateTime? ScheduledForDateTime { get; set; }

        /// <summary>
        /// Retry: Gets the service window end for when this instance is scheduled.
        /// </summary>
        public DateTime? ServiceWindowEndDateTime { get; set; }
        public bool HasScheduledFor
        {
            get
            {
                return this.ScheduledForDateTime != null;
            }
        }

        public string ScheduledForTime
        {
            get
            {
                return this.ScheduledForDateTime?.ToIsoUtc();
            }
        }

        public string ScheduledForTimeUTC
        {
            get
            {
                return this.ScheduledForDateTime?.ToReadableUtc();
            }
        }

        public string ServiceWindowEndTime
        {
            get
            {
                return this.ServiceWindowEndDateTime?.ToIsoUtc();
            }
        }

        public string ServiceWindowUTC
        {
            get
            {
                // A window needs both ends; if either is missing, the result is an empty string.
                if (this.ScheduledForDateTime == null || this.ServiceWindowEndDateTime == null)
                    return string.Empty;


                // The escaped colons are printed as literal colons, so a start at 22:00 and an end
                // at 06:00 give "22:00-06:00". Values are formatted as stored, with no time-zone
                // conversion.
                return string.Format("{0:HH\\:mm}-{1:HH\\:mm}", this.ScheduledForDateTime.Value, this.ServiceWindowEndDateTime.Value);
            }
        }

        public string SuspendTime
        {
            get
            {
                // SuspendDateTime is not nullable, so this always produces text, even for a
                // default value that was never set.
                return SuspendDateTime.ToIsoUtc();
            }
        }

        public string SuspendTimeUTC
        {
            get
            {
                return SuspendDateTime.ToReadableUtc();
            }
        }

        public DateTime SuspendDateTime { get; set; }

        public string CreationTime
        {
            get
            {
                return CreationDateTime.ToIsoUtc();
            }
        }

        public string CreationTimeUTC
        {
            get
            {
                return CreationDateTime.ToReadableUtc();
            }
        }

        public DateTime CreationDateTime { get; set; }

        public Guid InstanceId { get; set; }
        public string ServiceClass { get; set; }
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Only the joined MessageType text is serialized, not the raw list.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<string> MessageTypes { get; set; }

        public string MessageType
        {
            get
            {
                // Duplicate types are removed and the rest are joined with CRLF, one type per
                // line, in order of first appearance.
                if (this.MessageTypes.Count > 0)
                {
                    return string.Join("\r\n", MessageTypes.Distinct());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int Index { get; set; }
        public int MessagesCount
        {
            get
            {
                return this.Messages.Count;
            }
        }

        public List<Message> Messages { get; set; }
        public string Duration
        {
            get
            {
                // The age is measured from CreationDateTime to now in UTC, so CreationDateTime is
                // expected to hold UTC.
                return FormatAge(this.CreationDateTime);
            }
        }

        /// <summary>
        /// Renders a creation timestamp (UTC) as a "how long ago" string with minute-level
        /// granularity.
        /// </summary>
        internal static string FormatAge(DateTime creationUtc)
        {
            // The age is floored with a precision argument of 1 and rendered with one part in
            // short form, so only the largest unit is shown.
            var age = DateTime.UtcNow - creationUtc;
            return Libraries.Common.Generic.TimeSpans.ToReadableString(
                Libraries.Common.Generic.TimeSpans.Floor(age, 1),
                DoubleTimeSpanValuesToShow: 1,
                displayFormat: Libraries.Common.Generic.TimeSpans.DisplayFormat.Short);
        }

        public string ServiceClassIcon
        {
            get
            {
                if (this.ServiceClass != null)
                {
                    // Matching is on the lower-cased class name. MSMQT shares the messaging icon,
                    // and a null or unknown class gets the question icon.
                    switch (this.ServiceClass.ToLower())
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
                        default:
                            return "fa-question";
                    }
                }
                return "fa-question";
            }
        }

        public string Status { get; set; }
        public string ProcessingServer { get; set; }

        public string ErrorCode { get; set; }
        public string HostName { get; set; }
        public string Adapter { get; set; }

        /// <summary>
        /// Gets or sets the errorcategory returned from SSO. 
        /// 0 = Unclassified
        /// 1 = Internal
        /// 2 = Connectivity
        /// 3 = Message Content
        /// 4 = Message Context
        /// 5 = Configuration Error
        /// 6 = Security
        /// 7 = Service Dependency
        /// 8 = Pipeline
        /// </summary>
        public int ErrorCategory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceInstance"/> is suppressed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if suppress; otherwise, <c>false</c>.
        /// </value>
        public bool Suppress { get; set; }

        /// <summary>
        /// Gets the Suppress icon.
        /// </summary>
        /// <value>
        /// The suppress icon.
        /// </value>
        public string SuppressIcon
        {
            get
            {
                if (this.Suppress)
                {
                    // Unlike CommentsIcon, this returns only class names, which the view puts on
                    // its own element.
                    return "far fa-fw fa-parking-circle";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the has comments.
        /// </summary>
        /// <value>
        /// The has comments.
        /// </value>
        public bool HasComments { get; set; }

        /// <summary>
        /// Gets the comments icon.
        /// </summary>
        /// <value>
        /// The comments icon.
        /// </value>
        public string CommentsIcon
        {
            get
            {
                if (this.HasComments)
                {
                    // Returns a complete element rather than class names, so the view emits it as
                    // markup.
                    return "<i class=\"far fa-fw fa-comment\"></i>";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Null unless assigned. CommentsCount and HasComments are set separately and are not
        /// derived from this list.
        /// </summary>
        public List<Models.Database.Comment> Comments { get; set; }

        /// <summary>
        /// Gets or sets the comments count.
        /// </summary>
        /// <value>
        /// The comments count.
        /// </value>
        public int CommentsCount { get; set; }

        /// <summary>
        /// Gets or sets the local interchange identifier.
        /// </summary>
        /// <value>
        /// The local interchange identifier.
        /// </value>
        public Guid? LocalInterchangeId { get; set; }

        /// <summary>
        /// Gets or sets the activity identity.
        /// </summary>
        /// <value>
        /// The activity identity.
        /// </value>
        public Guid? ActivityIdentity { get; set; }


        public bool IsPartOfCorrelation { get; set; }
        public string IsPartOfCorrelationIcon
        {
            get
            {
                if (this.IsPartOfCorrelation)
                {
                    return "far fa-fw fa-layer-plus";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceInstance"/> is visible context.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible context; otherwise, <c>false</c>.
        /// </value>
        public bool VisibleContext { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceInstance"/> is visible body.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible body; otherwise, <c>false</c>.
        /// </value>
        public bool VisibleBody { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceInstance"/> is using MonitorAgentDatabase.
        /// </summary>
        /// <value>
        ///   <c>true</c> if using MonitorAgentDatabase; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>Makes it possible to show comments.</remarks>
        public bool UseMonitorAgentDatabase { get; set; }

        public bool OpenComments { get; set; }
    }

    public class BlockingMessage
    {
        /// <summary>Gets or sets a value indicating whether this instance has blocking message.</summary>
        /// <value>
        /// <c>true</c> if this instance has blocking message; otherwise, <c>false</c>.</value>
        public bool HasBlockingMessage { get; set; }

        /// <summary>Gets or sets the ServiceID of this instance.</summary>
        /// <value>The units ServiceID.</value>
        public Guid uidServiceID { get; set; }

        /// <summary>Gets or sets the id of the this instance.</summary>
        /// <value>The units instance ID.</value>
        public Guid uidInstanceID { get; set; }

        /// <summary>Gets or sets the intance message ID of the uidInstanceID.</summary>
        /// <value>The units message ID.</value>
        public Guid uidMessageID { get; set; }

        /// <summary>Gets or sets a value indicating whether [primary failed MSG in ordered delivery send port].</summary>
        /// <value>
        /// <c>true</c> if [primary failed MSG in ordered delivery send port]; otherwise, <c>false</c>.</value>
        public bool primaryFailedMsgInOrderedDeliverySendPort { get; set; }

        /// <summary>Gets or sets the nvc host.</summary>
        /// <value>The name of the NVC host.</value>
        public string nvcHost { get; set; }

        /// <summary>DB_SERVER, Gets or sets the name of the server.</summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; set; }

        /// <summary>DB_NAME, Gets or sets the name of the database.</summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>Initializes a new instance of the <see cref="BlockingMessage" /> class.</summary>
        /// <param name="instance">The instance.</param>
        public BlockingMessage(Microsoft.BizTalk.Operations.SendPortInstance instance)
        {
            // The local flag starts true and is later ANDed with the message's OrderedDelivery
            // value. HasBlockingMessage is therefore true only when a primary failed message
            // exists and belongs to ordered delivery.
            bool primaryFailedMsgInOrderedDeliverySendPort = true;
            Type type = instance.GetType();
            // Reads the non-public PrimaryFailedMessage property through reflection. If the
            // instance type lacks it, GetProperty returns null and the call throws.
            var messageBytes = type.GetProperty("PrimaryFailedMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(instance, null);
            // With no primary failed message, every field keeps its default, including an empty
            // ServerName and a false HasBlockingMessage.
            if (messageBytes != null)
            {
                uidServiceID = instance.ServiceTypeID;
                uidInstanceID = instance.ID;
                nvcHost = instance.HostName;

                this.ServerName = instance.MessageBox.DBServer;
                this.DatabaseName = instance.MessageBox.DBName;

                Type typeMessageBytes = messageBytes.GetType();
                var messageID = typeMessageBytes.GetProperty("MessageID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(messageBytes, null);
                // The message ID is turned back into a Guid through its string form, so any value
                // whose ToString is a valid Guid works.
                uidMessageID = Guid.Parse(messageID.ToString());

                // OrderedDelivery is also non-public, and its value goes through text before
                // bool.Parse.
                bool orderedDelivery = bool.Parse(typeMessageBytes.GetProperty("OrderedDelivery", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(messageBytes).ToString());

                primaryFailedMsgInOrderedDeliverySendPort = primaryFailedMsgInOrderedDeliverySendPort & orderedDelivery;
                this.HasBlockingMessage = primaryFailedMsgInOrderedDeliverySendPort;
            }
        }
    }

    public class Message : PropertyObject
    {
        public string Duration
        {
            get
            {
                // The age is taken from local DateTime.Now, unlike ServiceInstance.Duration, which
                // uses UtcNow. The result therefore depends on which clock CreationTimeDateTime
                // was stored in.
                return TimeSpans.ToReadableString(TimeSpans.Floor(DateTime.Now - CreationTimeDateTime, 1), DoubleTimeSpanValuesToShow: 1, displayFormat: TimeSpans.DisplayFormat.Short);
            }
        }

        /// <summary>
        /// Starts empty, so HasParts is false rather than throwing for a message with no parts.
        /// </summary>
        public List<Part> Parts { get; set; } = new List<Part>();

        public bool IsBlockingMessage { get; set; }

        public int MessageIndex { get; set; }
        public string Show
        {
            get
            {
                // Only the message with index 1 gets "show", so only that one starts expanded.
                // This assumes indices begin at 1.
                if (this.MessageIndex == 1)
                {
                    return "show";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string MessageType { get; set; }
        public Guid MessageId { get; set; }

        public Message()
        {
            // Context starts empty, so ContextCount and FirstBodyPartName work before any
            // properties are added.
            this.Context = new List<ContextProperty>();
        }

        public List<ContextProperty> Context { get; set; }
        public int ContextCount
        {
            get
            {
                return this.Context.Count;
            }
        }

        public string FirstBodyPart { get; set; }

        /// <summary>
        /// Gets the first part name.
        /// </summary>
        /// <value>
        /// The first part name.
        /// </value>
        public string FirstBodyPartName
        {
            get
            {
                // Looks for the PartNames property in the message-agent namespace among the
                // context entries, comparing both names through Strings.Compare.
                var ccs = this.Context.FirstOrDefault(c => Strings.Compare(c.Namespace, "http://schemas.microsoft.com/BizTalk/2003/messageagent-properties", true) &&
                    Strings.Compare(c.Property, "PartNames", true));

                if (ccs != null)
                {
                    try
                    {
                        // A found entry with names gives "Part (name)" using the first one, e.g.
                        // "Part (body)". A found entry whose value is empty or "[]" gives "Missing
                        // Body parts". Any exception is swallowed and falls through to the default
                        // below.
                        var parts = ccs.Value.GetPartNames();
                        if (parts != null && parts.Count > 0)
                        {
                            return "Part (" + parts[0] + ")";
                        }
                        else
                        {
                            return "Missing Body parts";
                        }
                    }
                    catch
                    {
                    }
                }

                // Used when no PartNames entry exists or parsing failed.
                return "Part (body)";
            }
        }

        /// <summary>
        /// Gets the first part name.
        /// </summary>
        /// <value>
        /// The first part name.
        /// </value>
        public string GetBodyPart
        {
            get
            {
                // Trims the stored body text and gives an empty string instead of null.
                if (this.FirstBodyPart != null)
                {

                    return this.FirstBodyPart.Trim();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool HasParts
        {
            get
            {
                return this.Parts.Any();
            }
        }

        public bool HasBodyPart
        {
            get
            {
                return !string.IsNullOrEmpty(this.FirstBodyPart);
            }
        }

        public string EnvelopeIcon
        {
            get
            {
                // A body that is present gets a solid envelope, with a check when it was consumed.
                // No body gets the light outline envelope, whatever IsConsumed says.
                if (this.HasBodyPart)
                {
                    if (this.IsConsumed)
                    {
                        return "fas fa-fw fa-envelope-circle-check text-success";
                    }
                    else
                    {
                        return "fas fa-fw fa-envelope";
                    }
                }
                else
                {
                    return "fal fa-fw fa-envelope";
                }
            }
        }

        public bool Partial { get; set; }
        public DateTime CreationTimeDateTime { get; set; }
        public bool IsConsumed { get; set; }
    }

    /// <summary>
    /// Class Parts
    /// </summary>
    public class Part
    {
        /// <summary>
        /// Gets or sets a value indicating whether [partial].
        /// </summary>
        /// <value><c>true</c> if [partial]; otherwise, <c>false</c>.</value>
        public bool Partial { get; set; }

        /// <summary>
        /// Gets or sets the index of the part.
        /// </summary>
        /// <value>The index of the part.</value>
        public int PartIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the part.
        /// </summary>
        /// <value>The name of the part.</value>
        public string PartName { get; set; }

        /// <summary>
        /// Gets or sets the body part.
        /// </summary>
        /// <value>The body part.</value>
        public string BodyPart { get; set; }
    }

    /// <summary>
    /// Object that contains property name and value.
    /// </summary>
    public class PropertyObject
    {
        /// <summary>
        /// Name in the Properties list.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value in the Properties list.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        public bool Visible { get; set; }
    }


    /// <summary>
    /// One message context entry, identified by a namespace plus a property name.
    /// </summary>
    public class ContextProperty
    {
        public string Namespace { get; set; }
        public string Property { get; set; }
        public string Value { get; set; }
    }
}
