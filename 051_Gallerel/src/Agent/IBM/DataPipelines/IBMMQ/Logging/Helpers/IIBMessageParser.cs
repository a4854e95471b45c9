/*
 * Turns one monitoring event XML string into a single LogEventDto by streaming through it once
 * with an XmlReader. Parse seeds the DTO with the caller's defaults, then hands each element, by
 * local name, to a static helper that reads its attributes and writes fields on the shared DTO.
 * Elements later in the document overwrite earlier values for the same field. The bitstream,
 * complexContent and ExceptionList handlers also consume the element's content. State that spans
 * elements (the last terminal direction, the raw thread id and any ExceptionList text) is kept in
 * locals and applied after the walk, and malformed XML yields null instead of an exception.
 */
using System.Globalization;
using System.Text;
using System.Xml;

using Gallerel.Libraries.Agent.Dtos.Logging;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Helpers;

/// <summary>
/// Parses IBM Integration Bus / App Connect monitoring event XML messages
/// into <see cref="LogEventDto"/> instances.
/// </summary>
/// <remarks>
/// <para>
/// The event XML holds eventIdentity, eventData, node, eventSequence, messageFlow,
/// eventCorrelation, simpleContent (with extended/default properties prefixes),
/// complexContent and bitstream elements.
/// </para>
/// <para>
/// An <see cref="XmlReader"/> is used to walk the deeply nested, namespace-free XML structure.
/// </para>
/// </remarks>
public class IIBMessageParser : IIIBMessageParser
{
    /// <summary>
    /// Name prefixes matched case-insensitively in simpleContent names. The IM prefix does not
    /// begin with the Default prefix, so it is matched only as a whole name together with LogText.
    /// </summary>
    private const string ExtendedPropertiesPrefix = "ExtendedProperties/1.0#";
    private const string DefaultPropertiesPrefix = "DefaultProperties/1.0#";
    private const string IMDefaultPropertiesPrefix = "IM.DefaultProperties/1.0#";

    /// <summary>
    /// Logical property names compared case-insensitively after a prefix has been stripped. Only
    /// LogStatusCode is also accepted without any prefix.
    /// </summary>
    private const string LogStatusCodeKey = "LogStatusCode";
    private const string LogTextKey = "LogText";
    private const string MessageTypeNameKey = "MessageTypeName";
    private const string EndpointDirectionKey = "EndpointDirection";
    private const string EventDirectionKey = "EventDirection";
    private const string ProcessingMachineNameKey = "ProcessingMachineName";
    private const string ProcessingModuleNameKey = "ProcessingModuleName";
    private const string ProcessingModuleTypeKey = "ProcessingModuleType";
    private const string ProcessNameKey = "ProcessName";
    private const string ProcessingTimeKey = "ProcessingTime";
    private const string ProcessingUserKey = "ProcessingUser";
    private const string ServiceInstanceActivityIdKey = "ServiceInstanceActivityId";
    private const string LocalInterchangeIdKey = "LocalInterchangeId";
    private const string ApplicationInterchangeIdKey = "ApplicationInterchangeId";
    private const string EventNumberKey = "EventNumber";
    private const string SequenceNoKey = "SequenceNo";
    private const string EndPointUriKey = "EndPointUri";
    private const string EndPointNameKey = "EndPointName";

    /// <summary>
    /// Message type given to events that carry an ExceptionList, unless the XML already set a
    /// different type.
    /// </summary>
    private const string ExceptionListMessageType = "IBM.IIB.ExceptionList/6.1.0";

    /// <inheritdoc />
    public LogEventDto? Parse(string xmlMessage, int defaultLogStatus, string defaultMessageType)
    {
        // Passes a null fallback, so LogDateTime stays at DateTimeOffset.MinValue unless an
        // eventSequence creationTime parses.
        return Parse(xmlMessage, defaultLogStatus, defaultMessageType, null);
    }

    /// <inheritdoc />
    public LogEventDto? Parse(string xmlMessage, int defaultLogStatus, string defaultMessageType, DateTimeOffset? fallbackDateTime)
    {
        // Null, empty or whitespace-only input returns null before any reader is created.
        if (string.IsNullOrWhiteSpace(xmlMessage))
            return null;

        try
        {
            // Every field keeps this default unless an element supplies a non-empty, parsable
            // value. SequenceNo starts at 1337 and is replaced only by an eventSequence counter or
            // an extended SequenceNo property.
            var logEvent = new LogEventDto
            {
                LogStatus = defaultLogStatus,
                OriginalMessageTypeName = defaultMessageType,
                LogDateTime = fallbackDateTime ?? DateTimeOffset.MinValue,
                EndPointName = string.Empty,
                EndPointUri = string.Empty,
                SequenceNo = 1337,
                Context = new Dictionary<string, string>(),
                EndPointTypeId = LogEventEndPointTypeDto.IBMMQ,
                EndPointDirection = LogEventEndPointDirectionDto.Unknown
            };

            // Whitespace nodes are kept. The skip loop below must therefore step over them after a
            // consuming handler, and complexContent inner XML can carry line breaks that
            // TrimXmlContent removes.
            var settings = new XmlReaderSettings
            {
                IgnoreWhitespace = false,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };

            using var stringReader = new StringReader(xmlMessage);
            using var reader = XmlReader.Create(stringReader, settings);

            // Holds the terminal of the most recent node element and is consulted only after the
            // walk.
            string? nodeTerminalDirection = null;
            bool inExceptionList = false;
            StringBuilder? exceptionListContent = null;

            // Kept raw because a non-GUID thread id becomes null in ServiceInstanceActivityId but
            // may still be needed for Context.
            string? rawThreadId = null;
            string? rawServiceInstanceActivityId = null;

            var hasMore = reader.Read();

            while (hasMore)
            {
                // Attribute-only handlers leave the reader on the start element, so a plain Read
                // follows. The consuming cases set this to false because the reader already sits
                // on the node after the element, and one more Read could step over a sibling
                // element.
                var advance = true;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Elements not listed only advance, so their children are still visited one by
                    // one. Names are matched case-sensitively.
                    switch (reader.LocalName)
                    {
                        case "eventIdentity":
                            ParseEventIdentity(reader, logEvent);
                            break;

                        case "eventData":
                            ParseEventData(reader, logEvent);
                            break;

                        case "node":
                            // Assigned on every node element, so a later node without a terminal
                            // resets this to null.
                            nodeTerminalDirection = ParseNode(reader, logEvent);
                            break;

                        case "eventSequence":
                            ParseEventSequence(reader, logEvent);
                            break;

                        case "messageFlow":
                            ParseMessageFlow(reader, logEvent, ref rawThreadId);
                            break;

                        case "broker":
                            ParseBroker(reader, logEvent);
                            break;

                        case "integrationServer":
                            ParseIntegrationServer(reader, logEvent);
                            break;

                        case "integrationNode":
                            ParseIntegrationNode(reader, logEvent);
                            break;

                        case "bitstream":
                            ParseBitstream(reader, logEvent);
                            advance = false;
                            break;

                        case "eventCorrelation":
                            ParseEventCorrelation(reader, logEvent);
                            break;

                        case "simpleContent":
                            ParseSimpleContent(reader, logEvent, ref rawServiceInstanceActivityId);
                            break;

                        case "complexContent":
                            // Passed by ref so an ExceptionList found inside complexContent feeds
                            // the same finalization as a bare ExceptionList element.
                            ParseComplexContent(reader, logEvent, defaultMessageType, ref inExceptionList, ref exceptionListContent);
                            advance = false;
                            break;

                        // A bare ExceptionList keeps its own tags via ReadOuterXml, and its
                        // subtree is never dispatched. Each occurrence starts a new builder, so
                        // the last one wins.
                        case "ExceptionList":
                            inExceptionList = true;
                            exceptionListContent = new StringBuilder();
                            exceptionListContent.Append(reader.ReadOuterXml());
                            advance = false;
                            break;
                    }
                }

                if (advance)
                {
                    hasMore = reader.Read();
                    continue;
                }

                // The reader has already moved past the element; skip to the next element
                while (!reader.EOF && reader.NodeType != XmlNodeType.Element)
                {
                    // A false Read means end of input, and the outer loop then stops.
                    if (!reader.Read())
                        break;
                }

                // Taken from EOF rather than from another Read, so the element now under the
                // reader is dispatched on the next pass instead of being skipped.
                hasMore = !reader.EOF;
            }

            // Finalize ExceptionList body
            if (inExceptionList && exceptionListContent != null && exceptionListContent.Length > 0)
            {
                // Set after the walk, so ExceptionList text replaces any bitstream body. When the
                // list came from complexContent, the same bytes are written again.
                logEvent.Body = Encoding.UTF8.GetBytes(exceptionListContent.ToString());

                // Only a type still equal to the caller's default is replaced. This includes an
                // extended MessageTypeName that happens to equal that default.
                if (logEvent.OriginalMessageTypeName == defaultMessageType)
                    logEvent.OriginalMessageTypeName = ExceptionListMessageType;
            }

            // Business logic: map "catch" terminal direction
            if (nodeTerminalDirection != null && nodeTerminalDirection.Equals("catch", StringComparison.OrdinalIgnoreCase))
            {
                // An explicit LogStatusCode survives only if it differs from the default. For
                // example, with default 0 and no LogStatusCode the status becomes -2, while
                // LogStatusCode 5 stays 5.
                if (logEvent.LogStatus == defaultLogStatus)
                    logEvent.LogStatus = -2;

                // Overrides any direction set by the node terminal or an EndpointDirection
                // property.
                logEvent.EndPointDirection = LogEventEndPointDirectionDto.Unknown;
            }

            // ThreadId goes to Context
            if (!string.IsNullOrEmpty(rawThreadId) && (logEvent.ServiceInstanceActivityId == null || logEvent.ServiceInstanceActivityId == Guid.Empty))
            {
                // The thread id reaches Context only when no usable activity GUID exists. For
                // example, threadId "4711" gives a null ServiceInstanceActivityId, so
                // Context["ThreadId"] becomes "4711", while a GUID thread id is kept only in the
                // typed property.
                logEvent.Context["ThreadId"] = rawThreadId!;
            }

            return logEvent;
        }
        catch (XmlException)
        {
            // Only XmlException is turned into null, and the partly filled DTO is discarded. Other
            // exception types propagate to the caller.
            return null;
        }
    }

    private static void ParseEventIdentity(XmlReader reader, LogEventDto logEvent)
    {
        // A missing or empty eventName leaves EndPointName at the empty string set in Parse, or at
        // a value from an earlier element.
        var eventName = GetAttributeByLocalName(reader, "eventName");

        if (!string.IsNullOrEmpty(eventName))
            logEvent.EndPointName = eventName;
    }

    private static void ParseEventData(XmlReader reader, LogEventDto logEvent)
    {
        // The source address replaces EndPointUri only when non-empty. An extended EndPointUri
        // property later in the document can override it.
        var eventSourceAddress = GetAttributeByLocalName(reader, "eventSourceAddress");

        if (!string.IsNullOrEmpty(eventSourceAddress))
            logEvent.EndPointUri = eventSourceAddress;
    }

    private static string? ParseNode(XmlReader reader, LogEventDto logEvent)
    {
        var terminal = GetAttributeByLocalName(reader, "terminal");

        // Returns the raw direction string for business logic (e.g. "catch" mapping)
        // The nodeDirection value is intentionally a plain string because IIB/ACE
        // terminal values are not fully enumerated and need to be compared before mapping.
        if (!string.IsNullOrEmpty(terminal))
        {
            // Matching ignores case. Only "in" and "out" give a definite direction, and any other
            // terminal, "catch" included, gives Unknown.
            logEvent.EndPointDirection = terminal.ToLowerInvariant() switch
            {
                "in" => LogEventEndPointDirectionDto.Receive,
                "out" => LogEventEndPointDirectionDto.Send,
                "catch" => LogEventEndPointDirectionDto.Unknown,
                _ => LogEventEndPointDirectionDto.Unknown
            };
        }

        // The node label and node type can also be overridden by extended ProcessingModuleName and
        // ProcessingModuleType properties, depending on document order.
        var nodeLabel = GetAttributeByLocalName(reader, "nodeLabel");

        if (!string.IsNullOrEmpty(nodeLabel))
            logEvent.ProcessingModuleName = nodeLabel;

        var nodeType = GetAttributeByLocalName(reader, "nodeType");

        if (!string.IsNullOrEmpty(nodeType))
            logEvent.ProcessingModuleType = nodeType;

        // Returns the raw attribute, which may be null or empty, so Parse can compare it after the
        // walk.
        return terminal;
    }

    private static void ParseEventSequence(XmlReader reader, LogEventDto logEvent)
    {
        var creationTime = GetAttributeByLocalName(reader, "creationTime");

        // Parsing uses the invariant culture with RoundtripKind, so an explicit offset or Z suffix
        // is honoured. Text that fails to parse leaves the previous LogDateTime.
        if (!string.IsNullOrEmpty(creationTime) && DateTimeOffset.TryParse(creationTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTime))
            logEvent.LogDateTime = dateTime;

        var counter = GetAttributeByLocalName(reader, "counter");

        // long.TryParse without a format provider uses the current culture. A non-numeric counter
        // keeps the previous SequenceNo.
        if (!string.IsNullOrEmpty(counter) && long.TryParse(counter, out var seqNo))
            logEvent.SequenceNo = seqNo;
    }

    private static void ParseMessageFlow(XmlReader reader, LogEventDto logEvent, ref string? rawThreadId)
    {
        var uniqueFlowName = GetAttributeByLocalName(reader, "uniqueFlowName");

        if (!string.IsNullOrEmpty(uniqueFlowName))
            logEvent.ProcessName = uniqueFlowName;

        // The UUID is stored as text, not parsed into a Guid.
        var uuid = GetAttributeByLocalName(reader, "UUID");

        if (!string.IsNullOrEmpty(uuid))
            logEvent.ApplicationInterchangeId = uuid;

        var threadId = GetAttributeByLocalName(reader, "threadId");

        if (!string.IsNullOrEmpty(threadId))
        {
            rawThreadId = threadId;
            // A non-GUID thread id sets the typed property to null, overwriting any earlier GUID.
            // Parse then falls back to Context using the raw value.
            logEvent.ServiceInstanceActivityId = TryParseGuid(threadId);
        }
    }

    private static void ParseBroker(XmlReader reader, LogEventDto logEvent)
    {
        // ProcessingMachineName is shared with integrationServer hostName and the extended
        // ProcessingMachineName property, and the last one in document order wins.
        var name = GetAttributeByLocalName(reader, "name");

        if (!string.IsNullOrEmpty(name))
            logEvent.ProcessingMachineName = name;
    }

    private static void ParseIntegrationServer(XmlReader reader, LogEventDto logEvent)
    {
        var hostName = GetAttributeByLocalName(reader, "hostName");

        if (!string.IsNullOrEmpty(hostName))
            logEvent.ProcessingMachineName = hostName;
    }

    private static void ParseIntegrationNode(XmlReader reader, LogEventDto logEvent)
    {
        // The integration node's name is written to ProcessingUser, which an extended
        // ProcessingUser property can also set.
        var nodeName = GetAttributeByLocalName(reader, "name");

        if (!string.IsNullOrEmpty(nodeName))
            logEvent.ProcessingUser = nodeName;
    }

    private static void ParseBitstream(XmlReader reader, LogEventDto logEvent)
    {
        // Read before the content is consumed, because afterwards the reader is no longer on the
        // element and its attributes are out of reach.
        var encoding = GetAttributeByLocalName(reader, "encoding");

        if (reader.IsEmptyElement)
        {
            // Skip moves to the next node, and Parse's skip loop then finds the following element.
            reader.Skip();
            return;
        }

        // Consumes through the end tag. Per XmlReader rules, child elements inside bitstream raise
        // an XmlException, which Parse turns into null.
        var content = reader.ReadElementContentAsString();

        if (string.IsNullOrEmpty(content))
            return;

        // A missing encoding is treated as base64. Text that is not valid base64 is stored as
        // UTF-8 bytes rather than dropped, and any other encoding value stores the text bytes
        // directly.
        if (string.Equals(encoding, "base64", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(encoding))
        {
            try
            {
                logEvent.Body = Convert.FromBase64String(content);
            }
            catch (FormatException)
            {
                logEvent.Body = Encoding.UTF8.GetBytes(content);
            }
        }
        else
        {
            logEvent.Body = Encoding.UTF8.GetBytes(content);
        }
    }

    private static void ParseEventCorrelation(XmlReader reader, LogEventDto logEvent)
    {
        // A non-empty id that is not a GUID sets LocalInterchangeId to null. An absent attribute
        // leaves it untouched.
        var localTransactionId = GetAttributeByLocalName(reader, "localTransactionId");
        if (!string.IsNullOrEmpty(localTransactionId))
        {
            // Sets the LocalInterchangeId typed property (null when not parsable into a GUID)
            logEvent.LocalInterchangeId = TryParseGuid(localTransactionId);
        }

        // Always add these Context keys
        logEvent.Context["Environment.Monitoring.EventCorrelation.LocalTransactionId"] = localTransactionId ?? string.Empty;

        // Absent attributes are written as empty strings, so all three correlation keys exist
        // whenever an eventCorrelation element is seen.
        var parentId = GetAttributeByLocalName(reader, "parentTransactionId");
        logEvent.Context["Environment.Monitoring.EventCorrelation.ParentTransactionId"] = parentId ?? string.Empty;

        var globalId = GetAttributeByLocalName(reader, "globalTransactionId");
        logEvent.Context["Environment.Monitoring.EventCorrelation.GlobalTransactionId"] = globalId ?? string.Empty;
    }

    private static void ParseSimpleContent(XmlReader reader, LogEventDto logEvent, ref string? rawServiceInstanceActivityId)
    {
        // Both attributes are read up front. A null value is never stored, and a matched property
        // with an empty value returns without being stored.
        var name = GetAttributeByLocalName(reader, "name");
        var value = GetAttributeByLocalName(reader, "value");

        if (string.IsNullOrEmpty(name))
            return;

        // Strip known prefixes to get the logical property name
        string? logicalName = null;
        var isExtended = false;
        var isDefault = false;

        // The prefix is detected case-insensitively, but Substring keeps the rest of the name
        // exactly as written.
        if (name.StartsWith(ExtendedPropertiesPrefix, StringComparison.OrdinalIgnoreCase))
        {
            logicalName = name.Substring(ExtendedPropertiesPrefix.Length);
            isExtended = true;
        }
        else if (name.StartsWith(DefaultPropertiesPrefix, StringComparison.OrdinalIgnoreCase))
        {
            logicalName = name.Substring(DefaultPropertiesPrefix.Length);
            isDefault = true;
        }

        // LogStatusCode (both with and without prefix)
        if (name.Equals(LogStatusCodeKey, StringComparison.OrdinalIgnoreCase) ||
            (isExtended && logicalName != null && logicalName.Equals(LogStatusCodeKey, StringComparison.OrdinalIgnoreCase)))
        {
            // A Default-prefixed status is not matched here. For example,
            // "DefaultProperties/1.0#LogStatusCode" falls through to Context under its full name.
            // A non-numeric value keeps the previous status and is not stored in Context.
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, out var logStatus))
                logEvent.LogStatus = logStatus;

            return;
        }

        // IM.DefaultProperties/1.0#LogText
        if (name.Equals(IMDefaultPropertiesPrefix + LogTextKey, StringComparison.OrdinalIgnoreCase))
        {
            if (!string.IsNullOrEmpty(value))
                logEvent.LogText = value;

            return;
        }

        // Only LogText, EndpointDirection and EventDirection accept either prefix, and every other
        // known key needs the Extended prefix. Names matching nothing, such as
        // "DefaultProperties/1.0#ProcessName" or any unprefixed name except LogStatusCode, end up
        // in Context under their full name when their value is not null.
        if (logicalName != null)
        {
            if (logicalName.Equals(LogTextKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.LogText = value;

                return;
            }

            if (isExtended && logicalName.Equals(MessageTypeNameKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.OriginalMessageTypeName = value;

                return;
            }

            if (logicalName.Equals(EndpointDirectionKey, StringComparison.OrdinalIgnoreCase))
            {
                // The parsed integer is cast straight to the enum type.
                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out var direction))
                    logEvent.EndPointDirection = (LogEventEndPointDirectionDto)direction;

                return;
            }

            if (logicalName.Equals(EventDirectionKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The dataType attribute of the same simpleContent element decides whether the
                    // value is read as a name or a number first.
                    var dataType = GetAttributeByLocalName(reader, "dataType");
                    logEvent.EventDirection = ParseEventDirection(value, dataType);
                }

                return;
            }

            if (isExtended && logicalName.Equals(ProcessingMachineNameKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ProcessingMachineName = value;

                return;
            }

            if (isExtended && logicalName.Equals(ProcessingModuleNameKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ProcessingModuleName = value;

                return;
            }

            if (isExtended && logicalName.Equals(ProcessingModuleTypeKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ProcessingModuleType = value;

                return;
            }

            if (isExtended && logicalName.Equals(ProcessNameKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ProcessName = value;

                return;
            }

            if (isExtended && logicalName.Equals(ProcessingTimeKey, StringComparison.OrdinalIgnoreCase))
            {
                // Parsed as int, so non-numeric text leaves ProcessingTime unchanged.
                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out var processingTime))
                    logEvent.ProcessingTime = processingTime;

                return;
            }

            if (isExtended && logicalName.Equals(ProcessingUserKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ProcessingUser = value;

                return;
            }

            if (isExtended && logicalName.Equals(ServiceInstanceActivityIdKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    rawServiceInstanceActivityId = value;
                    // A non-GUID value sets the typed property to null, even if messageFlow had
                    // supplied a GUID. This lets the raw thread id into Context.
                    logEvent.ServiceInstanceActivityId = TryParseGuid(value);
                }

                return;
            }

            if (isExtended && logicalName.Equals(LocalInterchangeIdKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.LocalInterchangeId = TryParseGuid(value);

                return;
            }

            if (isExtended && logicalName.Equals(ApplicationInterchangeIdKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.ApplicationInterchangeId = value;

                return;
            }

            if (isExtended && logicalName.Equals(EventNumberKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value) && long.TryParse(value, out var eventNumber))
                    logEvent.EventNumber = eventNumber;

                return;
            }

            if (isExtended && logicalName.Equals(SequenceNoKey, StringComparison.OrdinalIgnoreCase))
            {
                // Competes with the eventSequence counter for SequenceNo, and the one later in
                // document order wins.
                if (!string.IsNullOrEmpty(value) && long.TryParse(value, out var seqNo))
                    logEvent.SequenceNo = seqNo;

                return;
            }

            if (isExtended && logicalName.Equals(EndPointUriKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.EndPointUri = value;

                return;
            }

            if (isExtended && logicalName.Equals(EndPointNameKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(value))
                    logEvent.EndPointName = value;

                return;
            }
        }

        // Fallback: catch-all Context
        if (value != null)
            logEvent.Context[name] = value;
    }

    private static void ParseComplexContent(XmlReader reader, LogEventDto logEvent, string defaultMessageType, ref bool inExceptionList, ref StringBuilder? exceptionListContent)
    {
        // Read before ReadInnerXml moves the reader off the element.
        var elementName = GetAttributeByLocalName(reader, "elementName");

        // Skip empty complexContent elements (e.g. <complexContent elementName="ExceptionList"/>)
        if (reader.IsEmptyElement)
        {
            // An empty complexContent contributes nothing; Skip leaves the reader on the next node
            // for Parse's skip loop.
            reader.Skip();
            return;
        }

        // Consumes the whole subtree and leaves the reader after the end tag, so inner elements
        // never reach Parse's switch. This is why ExceptionList is found by text search below.
        var innerXml = reader.ReadInnerXml();

        if (string.IsNullOrEmpty(innerXml))
            return;

        // Trim leading whitespace/newlines and trailing whitespace
        // This handles cases where the content has unnecessary linebreaks on the start/end
        innerXml = TrimXmlContent(innerXml);

        // Detect ExceptionList as complexContent
        if (innerXml.Contains("<ExceptionList", StringComparison.OrdinalIgnoreCase))
        {
            // The search is a case-insensitive substring match anywhere in the inner XML, so an
            // ExceptionList at any depth counts. The body is the inner XML without the enclosing
            // complexContent tags.
            inExceptionList = true;
            exceptionListContent = new StringBuilder(innerXml);

            if (logEvent.OriginalMessageTypeName == defaultMessageType)
                logEvent.OriginalMessageTypeName = ExceptionListMessageType;

            logEvent.Body = Encoding.UTF8.GetBytes(innerXml);
        }
        else if (!string.IsNullOrEmpty(elementName))
        {
            // Preserve other business context data as Context entries
            var key = $"Environment.Monitoring.ComplexContent.{elementName}";
            // A repeated elementName overwrites the earlier entry. Content with an empty
            // elementName and no ExceptionList is dropped.
            logEvent.Context[key] = innerXml;
        }
    }

    /// <summary>
    /// Removes leading and trailing whitespace (spaces, newlines, tabs) from XML content.
    /// </summary>
    private static string TrimXmlContent(string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return xml;

        // Find first non-whitespace character
        int start = 0;
        // For example, "\n  <a/>\n" has length 8. start stops at 3 and end at 6, giving
        // Substring(3, 4) = "<a/>".
        while (start < xml.Length && char.IsWhiteSpace(xml[start]))
            start++;

        // Find last non-whitespace character
        int end = xml.Length - 1;
        // The loop stops at start, so all-whitespace input ends with end below start and yields an
        // empty string.
        while (end > start && char.IsWhiteSpace(xml[end]))
            end--;

        // If no leading or trailing whitespace found, return original
        if (start == 0 && end == xml.Length - 1)
            return xml;

        // Return trimmed content
        return xml.Substring(start, end - start + 1);
    }

    private static LogEventEventDirectionDto? ParseEventDirection(string value, string? dataType)
    {
        if (string.IsNullOrEmpty(value))
            return LogEventEventDirectionDto.Default;

        // DataType="String" → named values, falling back to a number
        if (!string.IsNullOrEmpty(dataType) && dataType.Equals("string", StringComparison.OrdinalIgnoreCase))
        {
            // With dataType "string", names map case-insensitively: start to Incoming, end to
            // Outgoing, startandend to Internal, none to Default. A numeric string such as "2" is
            // still cast. Without that dataType, integers are tried first and the same names
            // follow, so a "1" or an "incoming" works either way. Any other text gives Default.
            return value.ToLowerInvariant() switch
            {
                "default" => LogEventEventDirectionDto.Default,
                "incoming" => LogEventEventDirectionDto.Incoming,
                "outgoing" => LogEventEventDirectionDto.Outgoing,
                "internal" => LogEventEventDirectionDto.Internal,
                "start" => LogEventEventDirectionDto.Incoming,
                "end" => LogEventEventDirectionDto.Outgoing,
                "startandend" => LogEventEventDirectionDto.Internal,
                "none" => LogEventEventDirectionDto.Default,
                _ => int.TryParse(value, out var parsed) ? (LogEventEventDirectionDto)parsed : LogEventEventDirectionDto.Default
            };
        }

        // Integer (both DataType="Integer" and default)
        if (int.TryParse(value, out var intVal))
            return (LogEventEventDirectionDto)intVal;

        // Text fallbacks
        return value.ToLowerInvariant() switch
        {
            "default" => LogEventEventDirectionDto.Default,
            "incoming" => LogEventEventDirectionDto.Incoming,
            "outgoing" => LogEventEventDirectionDto.Outgoing,
            "internal" => LogEventEventDirectionDto.Internal,
            "start" => LogEventEventDirectionDto.Incoming,
            "end" => LogEventEventDirectionDto.Outgoing,
            "startandend" => LogEventEventDirectionDto.Internal,
            "none" => LogEventEventDirectionDto.Default,
            _ => LogEventEventDirectionDto.Default
        };
    }

    /// <summary>
    /// Returns null for empty input or text that is not a GUID, so callers can assign the result
    /// directly.
    /// </summary>
    private static Guid? TryParseGuid(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return null;

        // Strip single quotes (values may be wrapped like '{guid}')
        var cleaned = value!.Replace("'", string.Empty);

        // All single quotes are removed first. For example, "'{…}'" becomes a braced GUID, which
        // Guid.TryParse accepts.
        if (Guid.TryParse(cleaned, out var result))
            return result;

        return null;
    }

    /// <summary>
    /// Gets an attribute value by local name, ignoring namespace.
    /// The IIB XML format has no namespace declarations, so local name is sufficient.
    /// </summary>
    private static string? GetAttributeByLocalName(XmlReader reader, string localName)
    {
        // Try standard lookup first (no namespace)
        var value = reader.GetAttribute(localName);

        // GetAttribute matches the qualified name, so a prefixed attribute such as "p:name" is
        // missed there. The loop below then compares local names ordinally.
        if (value != null)
            return value;

        // Fallback: iterate attributes matching local name
        if (reader.HasAttributes)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                // Moving onto an attribute changes LocalName and Value, so the reader must be put
                // back before returning.
                reader.MoveToAttribute(i);

                if (reader.LocalName.Equals(localName, StringComparison.Ordinal))
                {
                    value = reader.Value;
                    // Returning to the element is required because callers then check
                    // IsEmptyElement and read the element's content.
                    reader.MoveToElement();
                    return value;
                }
            }

            // Reached when no attribute matched, which also restores the element position after
            // the loop.
            reader.MoveToElement();
        }

        return null;
    }
}
