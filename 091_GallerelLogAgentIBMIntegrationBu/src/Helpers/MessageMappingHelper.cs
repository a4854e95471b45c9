/*
 * Turns one monitoring-event XML message into a LogEvent. CreateLogEvent picks one of two XPath
 * tables by checking the raw text for the v2 event namespace, then streams the message once
 * through an XPathReader. During that pass it collects the first non-blank value for each
 * XpathNames id, writes recognised simpleContent properties straight onto the LogEvent, and keeps
 * other simpleContent and complexContent for Context. After the read, the path values fill only
 * the fields the properties left blank, so properties win. The private helpers parse the collected
 * strings with fallbacks: Guid.Empty, a fixed sequence number, the caller's timestamp, or Unknown.
 */
using GotDotNet.XPath;
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Gallerel.LogAgent.IBMIntegrationBus.Helpers
{
  /// <summary>
  /// Ids that tie each compiled XPath to the LogEvent field it feeds. They are the values in
  /// pathsId and the keys in valuesList.
  /// </summary>
  public enum XpathNames
  {
    EndPointName = 1,
    EndPointUri = 2,
    /// <summary>
    /// The node terminal value sets the endpoint direction. For "catch" it can also set the log
    /// status.
    /// </summary>
    EndPointDirection_AND_LogStatus = 3,
    LogDateTime = 4,
    SequenceNo = 5,
    ApplicationInterchangeId = 6,  // <="event/eventPointData/messageFlowData/messageFlow/@UUID"
    IIB_LocalTransactionID = 7, // <= "event/eventPointData/eventData/eventCorrelation/@localTransactionId"
    ProcessName = 8,
    ProcessingMachineName = 9,
    ProcessingModuleName = 10,
    ProcessingModuleType = 11,
    ServiceInstanceActivityId = 12,
    Body = 13,
    IIB_ParentTransactionID = 14, // <=  "event/eventPointData/eventData/eventCorrelation/@parentTransactionId"
    IIB_GlobalTransactionID = 15, // <= "event/eventPointData/eventData/eventCorrelation/@globalTransactionId"
    IIB_SimpleContent = 16,
    IIB_ComplexContent = 17,
    /// <summary>
    /// Only the v2 table maps this id, and it is read back only when the v2 table was chosen.
    /// </summary>
    ProcessingUser = 18 // <= "event/eventPointData/messageFlowData/integrationNode/@name"
  }

  /// <summary>
  /// Stateless static mapper. Every call builds its own namespace manager, XPath collection and
  /// result dictionaries, so calls share only the logger.
  /// </summary>
  public class MessageMappingHelper
  {
    /// <summary>
    /// Used only when an EventDirection property cannot be converted.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger("MessageMappingHelper");

    /// <summary>
    /// Never returns null. Fields with no matching data keep the initial values set below.
    /// defaultLogStatusCode is compared later with the literal -1, and defaultMessageTypeName with
    /// OriginalMessageTypeName, so a caller passing other defaults changes how the catch terminal
    /// and the ExceptionList body are handled.
    /// </summary>
    public static LogEvent CreateLogEvent(string message, DateTime message_logDateTime, int defaultLogStatusCode = -1, string defaultMessageTypeName = "Monitoring Event")
    {
      var logEvent = new LogEvent()
      {
        EndPointTypeId = LogEventEndPointType.IBMIntegrationBus,
        OriginalMessageTypeName = defaultMessageTypeName,
        Context = new Dictionary<string, string>(),
        EndPointDirection = LogEventEndPointDirection.Unknown,
        LogStatus = defaultLogStatusCode
      };

      int maxXpaths;

      XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());

      // This is a plain substring test on the whole message text. The namespace string anywhere in
      // the message, even inside a payload, selects the v2 table.
      if (message.Contains("http://www.ibm.com/xmlns/monitoring/event/v2"))
      {
        nsmgr.AddNamespace("mon", "http://www.ibm.com/xmlns/monitoring/event/v2");
        // maxXpaths only selects a table below and gates the ProcessingUser step near the end. It
        // is not a count of the paths.
        maxXpaths = 12;
      }
      else
      {
        nsmgr.AddNamespace("wmb", "http://www.ibm.com/xmlns/prod/websphere/messagebroker/6.1.0/monitoring/event");
        maxXpaths = 10;
      }

      // Paths are compiled into this collection in the order of the Add calls below.
      XPathCollection xpaths = new XPathCollection(nsmgr);

      // Keyed by the int returned from xpaths.Add and valued by an XpathNames id. The read loop
      // looks entries up by position i with ElementAt, so entry order must follow the Add order.
      IDictionary<int, int> pathsId;

      #region Build compiled xpaths and map toward compiled xpaths

      switch (maxXpaths)
      {
        // The v2 table takes the machine name from integrationServer/@hostName. It also adds
        // integrationNode/@name as ProcessingUser.
        case 12:
          pathsId = new Dictionary<int, int>
          {
              {xpaths.Add("event/eventPointData/eventData/eventIdentity/@eventName"), (int)XpathNames.EndPointName},
              {xpaths.Add("event/eventPointData/eventData/@eventSourceAddress"), (int)XpathNames.EndPointUri},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@terminal"), (int)XpathNames.EndPointDirection_AND_LogStatus},
              {xpaths.Add("event/eventPointData/eventData/eventSequence/@creationTime"), (int)XpathNames.LogDateTime},
              {xpaths.Add("event/eventPointData/eventData/eventSequence/@counter"), (int)XpathNames.SequenceNo},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@UUID"), (int)XpathNames.ApplicationInterchangeId},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@localTransactionId"), (int)XpathNames.IIB_LocalTransactionID},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@parentTransactionId"), (int)XpathNames.IIB_ParentTransactionID},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@globalTransactionId"), (int)XpathNames.IIB_GlobalTransactionID},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@uniqueFlowName"), (int)XpathNames.ProcessName},
              {xpaths.Add("event/eventPointData/messageFlowData/integrationServer/@hostName"), (int)XpathNames.ProcessingMachineName},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@nodeLabel"), (int)XpathNames.ProcessingModuleName},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@nodeType"), (int)XpathNames.ProcessingModuleType},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@threadId"), (int)XpathNames.ServiceInstanceActivityId},
              {xpaths.Add("event/bitstreamData/bitstream"), (int)XpathNames.Body},
              {xpaths.Add("event/applicationData/simpleContent"), (int)XpathNames.IIB_SimpleContent },
              {xpaths.Add("event/applicationData/complexContent"), (int)XpathNames.IIB_ComplexContent },
              {xpaths.Add("event/eventPointData/messageFlowData/integrationNode/@name"), (int)XpathNames.ProcessingUser }
          };
          break;
        case 10:
        // Any other marker falls back to this table, which reads the machine name from
        // broker/@name and has no ProcessingUser path.
        default:
          pathsId = new Dictionary<int, int>
          {
              {xpaths.Add("event/eventPointData/eventData/eventIdentity/@eventName"), (int)XpathNames.EndPointName},
              {xpaths.Add("event/eventPointData/eventData/@eventSourceAddress"), (int)XpathNames.EndPointUri},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@terminal"), (int)XpathNames.EndPointDirection_AND_LogStatus},
              {xpaths.Add("event/eventPointData/eventData/eventSequence/@creationTime"), (int)XpathNames.LogDateTime},
              {xpaths.Add("event/eventPointData/eventData/eventSequence/@counter"), (int)XpathNames.SequenceNo},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@UUID"), (int)XpathNames.ApplicationInterchangeId},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@localTransactionId"), (int)XpathNames.IIB_LocalTransactionID},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@parentTransactionId"), (int)XpathNames.IIB_ParentTransactionID},
              {xpaths.Add("event/eventPointData/eventData/eventCorrelation/@globalTransactionId"), (int)XpathNames.IIB_GlobalTransactionID},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@uniqueFlowName"), (int)XpathNames.ProcessName},
              {xpaths.Add("event/eventPointData/messageFlowData/broker/@name"), (int)XpathNames.ProcessingMachineName},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@nodeLabel"), (int)XpathNames.ProcessingModuleName},
              {xpaths.Add("event/eventPointData/messageFlowData/node/@nodeType"), (int)XpathNames.ProcessingModuleType},
              {xpaths.Add("event/eventPointData/messageFlowData/messageFlow/@threadId"), (int)XpathNames.ServiceInstanceActivityId},
              {xpaths.Add("event/bitstreamData/bitstream"), (int)XpathNames.Body},
              {xpaths.Add("event/applicationData/simpleContent"), (int)XpathNames.IIB_SimpleContent },
              {xpaths.Add("event/applicationData/complexContent"), (int)XpathNames.IIB_ComplexContent }
          };
          break;
      }

      #endregion

      // Holds the first non-blank string per XpathNames id. Later matches for the same id are
      // dropped.
      var valuesList = new Dictionary<int, string>();

      // Holds simpleContent entries whose name matched no known property. The first value per name
      // is kept, and all of them are copied into Context last.
      var simpleContentList = new Dictionary<string, string>();
      // Keys get the "Environment.Monitoring.ComplexContent." prefix. Only the first fragment per
      // elementName is kept.
      var complexContentList = new Dictionary<string, string>();

      // Get values from messages
      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
      {
        DtdProcessing = DtdProcessing.Ignore
      };

      // With DtdProcessing.Ignore, a DOCTYPE in the message is skipped rather than making the
      // reader throw.
      using (XmlReader rdr = XmlReader.Create(message.GenerateStreamFromString(), xmlReaderSettings))
      {
        using (XPathReader xpr = new XPathReader(rdr, xpaths))
        {
          // One forward pass: every matched node is handled as the reader meets it, and earlier
          // nodes are not revisited.
          while (xpr.ReadState != ReadState.EndOfFile)
          {
            if (xpr.ReadUntilMatch())
            {
              // A node can match more than one compiled path, so every index is tested.
              for (int i = 0; i < xpaths.Count; i++)
              {
                if (xpr.Match(i))
                {
                  var dataValue = string.Empty;

                  if (xpr.NodeType == XmlNodeType.Attribute)
                  {
                    // Attribute matches take the attribute value directly, with null turned into
                    // an empty string, which is later dropped as blank.
                    dataValue = xpr.Value ?? "";
                  }
                  else if (xpr.NodeType == XmlNodeType.Element)
                  {
                    // Maps the position i back to its XpathNames id. This works only because
                    // pathsId entries follow the Add order.
                    var path = pathsId.ElementAt(i);

                    if (path.Value == (int)XpathNames.IIB_SimpleContent)
                    {
                      // Nodes matched on this path that are not simpleContent elements are
                      // skipped.
                      if (xpr.LocalName != "simpleContent")
                        continue;

                      var name = xpr.GetAttribute("name");
                      var val = xpr.GetAttribute("value");
                      var dataType = xpr.GetAttribute("dataType");

                      // Entries with a blank name or value are ignored. Only names already stored
                      // as unknown are treated as duplicates. Known names are applied again each
                      // time they appear, so for those the last valid value wins.
                      if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(val) || simpleContentList.ContainsKey(name))
                        continue;

                      switch (name)
                      {
                        // Mapping of EndpointDirection:
                        // Unknown -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection.Unknown
                        // Request -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection.Request
                        // Reply -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection.Reply
                        // Receive -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection.Receive
                        // Send -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection.Send
                        // Source: https://www.ibm.com/support/knowledgecenter/en/SSMKHH_9.0.0/com.ibm.etools.mft.doc/ad01155_.htm
                        case "ExtendedProperties/1.0#EndpointDirection":
                        case "DefaultProperties/1.0#EndpointDirection":

                          LogEventEndPointDirection parsedEndPointDirection;

                          // A value that is not an enum name, such as "Sideways", leaves the
                          // direction as it was. The terminal value can then still set it after
                          // the read.
                          if (!Enum.TryParse<LogEventEndPointDirection>(val, out parsedEndPointDirection))
                            continue;

                          logEvent.EndPointDirection = parsedEndPointDirection;

                          break;
                        case "ExtendedProperties/1.0#LogText":
                        case "DefaultProperties/1.0#LogText":
                          {
                            logEvent.LogText = val;
                          }
                          break;
                        // Mapping of EventDirection:
                        // Unknown -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEventDirection.Unknown
                        // Input -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEventDirection.Input
                        // Output -> Gallerel.Libraries.Contracts.LogRestApi.LogEventEventDirection.Output
                        // Source: https://www.ibm.com/support/knowledgecenter/en/SSMKHH_10.0.0/com.ibm.etools.mft.doc/ap14340_.htm
                        case "ExtendedProperties/1.0#EventDirection":
                        case "DefaultProperties/1.0#EventDirection":
                          {
                            // Conversion depends on the entry's dataType attribute and falls back
                            // to Unknown.
                            logEvent.EventDirection = GetEventDirectionFromMonitoringEvent(val, dataType);
                          }
                          break;
                        case "ExtendedProperties/1.0#LogStatusCode":
                        // Both the extended name and the bare "LogStatusCode" name set the status.
                        // A later catch terminal overrides it only if the value is still -1.
                        case "LogStatusCode":
                          int logStatusCode;
                          // Single quotes are stripped before parsing, so "'42'" gives 42. Text
                          // that still does not parse leaves the earlier status untouched.
                          if (!int.TryParse(val.Replace("'", string.Empty), out logStatusCode))
                            continue;

                          logEvent.LogStatus = logStatusCode;
                          break;
                        case "ExtendedProperties/1.0#MessageTypeName":
                          logEvent.OriginalMessageTypeName = val;
                          break;
                        case "ExtendedProperties/1.0#ProcessingMachineName":
                          logEvent.ProcessingMachineName = val;
                          break;
                        case "ExtendedProperties/1.0#ProcessingModuleName":
                          logEvent.ProcessingModuleName = val;
                          break;
                        case "ExtendedProperties/1.0#ProcessingModuleType":
                          logEvent.ProcessingModuleType = val;
                          break;
                        case "ExtendedProperties/1.0#ProcessName":
                          logEvent.ProcessName = val;
                          break;
                        case "ExtendedProperties/1.0#ProcessingTime":
                          int processingTime;
                          // Same quote stripping as the status code. An unparsable value keeps the
                          // previous ProcessingTime.
                          if (!int.TryParse(val.Replace("'", string.Empty), out processingTime))
                            continue;

                          logEvent.ProcessingTime = processingTime;

                          break;
                        case "ExtendedProperties/1.0#ServiceInstanceActivityId":
                          Guid serviceInstanceActivityId;
                          // A Guid here stops the threadId path from replacing
                          // ServiceInstanceActivityId, and it also keeps ThreadId out of Context.
                          if (!Guid.TryParse(val.Replace("'", string.Empty), out serviceInstanceActivityId))
                            continue;

                          logEvent.ServiceInstanceActivityId = serviceInstanceActivityId;
                          break;

                        case "ExtendedProperties/1.0#LocalInterchangeId":
                          Guid localInterchangeId;
                          // A valid Guid here takes precedence over the localTransactionId path. A
                          // failed parse leaves the field for that path to fill.
                          if (!Guid.TryParse(val.Replace("'", string.Empty), out localInterchangeId))
                            continue;

                          logEvent.LocalInterchangeId = localInterchangeId;
                          break;
                        case "ExtendedProperties/1.0#ApplicationInterchangeId":
                          logEvent.ApplicationInterchangeId = val;
                          break;
                        case "ExtendedProperties/1.0#EventNumber":
                          int eventNumber;
                          if (!int.TryParse(val.Replace("'", string.Empty), out eventNumber))
                            continue;

                          logEvent.EventNumber = eventNumber;
                          break;
                        case "ExtendedProperties/1.0#SequenceNo":
                          int sequenceNo;
                          // A parsed value of 0 counts as unset, and GetSequenceNo then replaces
                          // it after the read.
                          if (!int.TryParse(val.Replace("'", string.Empty), out sequenceNo))
                            continue;

                          logEvent.SequenceNo = sequenceNo;
                          break;
                        case "ExtendedProperties/1.0#ProcessingUser":
                          logEvent.ProcessingUser = val;
                          break;
                        case "ExtendedProperties/1.0#EndPointUri":
                          logEvent.EndPointUri = val;
                          break;
                        case "ExtendedProperties/1.0#EndPointName":
                          logEvent.EndPointName = val;
                          break;
                        default:
                          // Unrecognised names go to Context under their own name, after all other
                          // Context entries, so they overwrite any entry with the same key.
                          simpleContentList.Add(name, val);
                          break;
                      }

                      // Simple content never reaches the generic value store below.
                      continue;
                    }
                    else if (path.Value == (int)XpathNames.IIB_ComplexContent)
                    {
                      // Nodes matched on this path that are not complexContent elements are
                      // skipped.
                      if (xpr.LocalName != "complexContent")
                        continue;

                      var elementName = xpr.GetAttribute("elementName");
                      // ReadInnerXml returns the element's inner markup and moves the reader past
                      // the element.
                      var val = xpr.ReadInnerXml();

                      if (val == null)
                        continue;

                      // Check for Exception Block
                      bool exceptionListFound = false;

                      try
                      {
                        // The fragment is parsed only to test whether its root is ExceptionList.
                        // Content that is not well formed, or has several roots, throws and is
                        // kept as ordinary complex content.
                        XmlDocument xDoc = new XmlDocument();
                        // With no resolver, loading the fragment fetches no external DTD or
                        // entity.
                        xDoc.XmlResolver = null;
                        xDoc.LoadXml(val);

                        if (xDoc.DocumentElement.Name == "ExceptionList")
                        {
                          // The exception XML becomes the body. Because the bitstream is decoded
                          // only while Body is still null, an ExceptionList wins over a bitstream.
                          logEvent.Body = System.Text.Encoding.UTF8.GetBytes(val);

                          // The type name is replaced only while it still equals the default. A
                          // MessageTypeName property read earlier keeps its value, and one read
                          // later overwrites this name.
                          if (logEvent.OriginalMessageTypeName == defaultMessageTypeName)
                          {
                            logEvent.OriginalMessageTypeName = "IBM.IIB.ExceptionList/6.1.0";
                          }

                          exceptionListFound = true;
                        }
                      }
                      catch
                      {
                        // Ignore
                      }

                      if (!exceptionListFound)
                      {
                        var complexContentKey = "Environment.Monitoring.ComplexContent." + elementName;

                        if (!complexContentList.ContainsKey(complexContentKey))
                        {
                          complexContentList.Add(complexContentKey, val);
                        }
                      }

                      // ReadInnerXml has already moved the reader to the next node. Together with
                      // the loop's i++, this makes the same index be tested again against that
                      // node, which may be another complexContent element.
                      i--;

                      continue;
                    }

                    // Other element matches take their text content, for example the base64
                    // bitstream.
                    dataValue = xpr.ReadString();
                  }

                  if (!string.IsNullOrWhiteSpace(dataValue))
                  {
                    // First occurrence wins. Once an id has a non-blank value, later matches for
                    // it are ignored.
                    if (!valuesList.ContainsKey(pathsId.ElementAt(i).Value))
                    {
                      valuesList.Add(pathsId.ElementAt(i).Value, dataValue);
                    }
                  }
                }
              }
            }
          }
        }
      }

      // From here on, path values fill only fields the properties left blank. A missing key gives
      // a default pair whose Value is null, which the checks skip.
      var endPointName = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.EndPointName);
      if (string.IsNullOrWhiteSpace(logEvent.EndPointName) && endPointName.Value != null)
      {
        logEvent.EndPointName = endPointName.Value;
      }

      var endPointUri = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.EndPointUri);
      if (string.IsNullOrWhiteSpace(logEvent.EndPointUri) && endPointUri.Value != null)
      {
        logEvent.EndPointUri = endPointUri.Value;
      }

      var endPointDirection = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.EndPointDirection_AND_LogStatus);

      // Applied only if no EndpointDirection property set a direction. Terminal values other than
      // out, in and catch leave it Unknown.
      if (endPointDirection.Value != null && logEvent.EndPointDirection == LogEventEndPointDirection.Unknown)
      {
        if (endPointDirection.Value.Compare("out"))
        {
          logEvent.EndPointDirection = LogEventEndPointDirection.Reply;
        }
        else if (endPointDirection.Value.Compare("in"))
        {
          logEvent.EndPointDirection = LogEventEndPointDirection.Request;
        }
        else if (endPointDirection.Value.Compare("catch"))
        {
          logEvent.EndPointDirection = LogEventEndPointDirection.Exception;

          // Set LogEventStatus to ExceptionCaught (-2), if not previously set by other properties
          if (logEvent.LogStatus == -1)
          {
            logEvent.LogStatus = (int)LogEventStatus.ExceptionCaught;
          }
        }
      }

      if (maxXpaths == 12)
      {
        var processingUser = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ProcessingUser);
        if (string.IsNullOrWhiteSpace(logEvent.ProcessingUser) && processingUser.Value != null)
        {
          logEvent.ProcessingUser = processingUser.Value;
        }
      }

      // Always assigned: the parsed creationTime if it parses, otherwise the caller's timestamp.
      logEvent.LogDateTime = GetLogDateTime(valuesList, message_logDateTime);

      // Fills SequenceNo from the path value or the fixed fallback only when no property set it.
      if (logEvent.SequenceNo == 0)
      {
        logEvent.SequenceNo = GetSequenceNo(valuesList);
      }

      var applicationInterchangeId = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ApplicationInterchangeId);
      if (string.IsNullOrWhiteSpace(logEvent.ApplicationInterchangeId) && applicationInterchangeId.Value != null)
      {
        logEvent.ApplicationInterchangeId = applicationInterchangeId.Value;
      }

      // Fills LocalInterchangeId from the path only when no property set it, with Guid.Empty when
      // the id is not a Guid. The raw id is still kept in Context below.
      if (logEvent.LocalInterchangeId == null || logEvent.LocalInterchangeId == Guid.Empty)
      {
        // Uses the localTransactionId path. If that id is missing or not a Guid, the field becomes
        // Guid.Empty.
        logEvent.LocalInterchangeId = TryGetGuid(valuesList, (int)XpathNames.IIB_LocalTransactionID);
      }

      // The raw id is kept in Context whether or not it parsed as a Guid.
      var localTransactionId = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.IIB_LocalTransactionID);
      if (localTransactionId.Value != null)
      {
        // Context.Add throws on a duplicate key. These fixed keys are added once each before any
        // simpleContent entries, which are written afterwards with the indexer.
        logEvent.Context.Add("Environment.Monitoring.EventCorrelation.LocalTransactionId", localTransactionId.Value);
      }

      var parentTransactionId = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.IIB_ParentTransactionID);
      if (parentTransactionId.Value != null)
      {
        logEvent.Context.Add("Environment.Monitoring.EventCorrelation.ParentTransactionId", parentTransactionId.Value);
      }

      var globalTransactionId = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.IIB_GlobalTransactionID);
      if (globalTransactionId.Value != null)
      {
        logEvent.Context.Add("Environment.Monitoring.EventCorrelation.GlobalTransactionId", globalTransactionId.Value);
      }

      // ExceptionList fragments never reach this list because they went to Body instead.
      foreach (var contentItem in complexContentList)
      {
        logEvent.Context.Add(contentItem.Key, contentItem.Value);
      }

      var processName = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ProcessName);
      if (string.IsNullOrWhiteSpace(logEvent.ProcessName) && processName.Value != null)
      {
        logEvent.ProcessName = processName.Value;
      }

      var processingMachineName = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ProcessingMachineName);
      if (string.IsNullOrWhiteSpace(logEvent.ProcessingMachineName) && processingMachineName.Value != null)
      {
        logEvent.ProcessingMachineName = processingMachineName.Value;
      }

      var processingModuleName = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ProcessingModuleName);
      if (string.IsNullOrWhiteSpace(logEvent.ProcessingModuleName) && processingModuleName.Value != null)
      {
        logEvent.ProcessingModuleName = processingModuleName.Value;
      }

      var processingModuleType = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ProcessingModuleType);
      if (string.IsNullOrWhiteSpace(logEvent.ProcessingModuleType) && processingModuleType.Value != null)
      {
        logEvent.ProcessingModuleType = processingModuleType.Value;
      }

      if (logEvent.ServiceInstanceActivityId == null || logEvent.ServiceInstanceActivityId == Guid.Empty)
      {
        // The threadId attribute is tried as a Guid only when no ServiceInstanceActivityId
        // property gave a non-empty Guid.
        logEvent.ServiceInstanceActivityId = TryGetGuid(valuesList, (int)XpathNames.ServiceInstanceActivityId);
      }

      if (logEvent.ServiceInstanceActivityId == null || logEvent.ServiceInstanceActivityId == Guid.Empty)
      {
        // A threadId that is not a Guid is kept raw under "ThreadId". If the path had no value,
        // the entry is added with a null value.
        logEvent.Context.Add("ThreadId", GetThreadId(valuesList));
      }

      var bitstream = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.Body);
      if (bitstream.Value != null && logEvent.Body == null)
      {
        try
        {
          // Invalid base64 is swallowed, and Body stays null.
          logEvent.Body = Convert.FromBase64String(bitstream.Value);
        }
        catch { }
      }

      foreach (var contentItem in simpleContentList)
      {
        // Runs last and uses the indexer, so an unknown simpleContent name equal to an existing
        // key, for example "ThreadId", replaces that value.
        logEvent.Context[contentItem.Key] = contentItem.Value;
      }

      return logEvent;
    }

    /// <summary>
    /// Returns Guid.Empty both when the id has no stored value and when the value does not parse as
    /// a Guid.
    /// </summary>
    private static Guid TryGetGuid(Dictionary<int, string> valuesList, int key)
    {
      var dataRow = valuesList.FirstOrDefault(k => k.Key == key);

      if (dataRow.Value != null)
      {
        Guid value;
        if (Guid.TryParse(dataRow.Value, out value))
        {
          return value;
        }
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Returns the counter attribute if it parses as an int. If it is missing or not an int, the
    /// fixed value 1337 is returned.
    /// </summary>
    private static int GetSequenceNo(Dictionary<int, string> valuesList)
    {
      var sequenceNoDataRow = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.SequenceNo);

      if (sequenceNoDataRow.Value != null)
      {
        int sequenceNo;
        if (int.TryParse(sequenceNoDataRow.Value, out sequenceNo))
        {
          return sequenceNo;
        }
      }

      return 1337;
    }

    /// <summary>
    /// Reads the same stored value that ServiceInstanceActivityId tries to parse. The result is
    /// null when the threadId attribute was absent or blank.
    /// </summary>
    private static string GetThreadId(Dictionary<int, string> valuesList)
    {
      var threadId = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.ServiceInstanceActivityId);

      return threadId.Value;
    }

    /// <summary>
    /// Never throws: every failure path logs and returns Unknown.
    /// </summary>
    private static LogEventEventDirection GetEventDirectionFromMonitoringEvent(string contextValue, string dataType)
    {
      try
      {
        // The "string" check ignores case, but the integer checks below are exact. "Integer"
        // therefore falls to the warning branch, and a null dataType throws here and is logged as
        // an error.
        if (dataType.ToLower() == "string")
        {
          // Enum names match without regard to case, so "output" parses. An unknown name throws
          // and ends in Unknown.
          return ParseEnum<LogEventEventDirection>(contextValue);
        }
        else if (dataType == "integer" || dataType == "int")
        {
          // The number is cast without checking that it names a defined member, so "1" maps to
          // whichever member has value 1.
          return (LogEventEventDirection)int.Parse(contextValue);
        }
        else
        {
          _log.Warn("Failed to convert to EventDirection using value='" + contextValue + "' for dataType='" + dataType + "'");
        }
      }
      catch (Exception ex)
      {
        _log.Error("Failed to convert to EventDirection using value='" + contextValue + "' for dataType='" + dataType + "'. Exception: " + ex.Message);
      }

      // Default to Unknown (0) if conversion fails...
      return LogEventEventDirection.Unknown;
    }

    /// <summary>
    /// The creationTime string is parsed with DateTime.TryParse using the current culture. If it is
    /// absent or unparsable, the caller-supplied time is used.
    /// </summary>
    private static DateTime GetLogDateTime(Dictionary<int, string> valuesList, DateTime message_logDateTime)
    {
      var logDateTime = valuesList.FirstOrDefault(k => k.Key == (int)XpathNames.LogDateTime);
      if (logDateTime.Value != null)
      {
        DateTime value;
        if (DateTime.TryParse(logDateTime.Value, out value))
        {
          // ATTENTION: No need to convert to local time, as the timestamp already is in that format
          return value;
        }
      }

      return (message_logDateTime);
    }

    /// <summary>
    /// Parses without regard to case. It throws when the value is null or names no member of T.
    /// </summary>
    public static T ParseEnum<T>(string value)
    {
      return (T)Enum.Parse(typeof(T), value, true);
    }
  }
}
