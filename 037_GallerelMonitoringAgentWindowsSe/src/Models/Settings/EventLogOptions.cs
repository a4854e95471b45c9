/*
 * Holds one event-log watch: the log name, which levels to read, and lists of source, instance-id
 * and event-data filters, plus clear settings. DefaultSettings builds a complete default with
 * empty lists. Without it, only ClearSettings starts as a list and the other lists stay null.
 * IsUsingRegEx reports whether any event-data filter uses the RegEx operator. IsMatch evaluates
 * only those RegEx filters against an event record's XML, so filters with other operators play no
 * part in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class EventLogOptions
{
    #region Constructors

    #endregion

    #region Public Properties

    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string LogName { get; set; }
    public bool LevelInformation { get; set; }

    public bool IncludeInformationInMonitoring { get; set; }
    public bool LevelWarning { get; set; }

    public bool IncludeWarningInMonitoring { get; set; }
    public bool LevelError { get; set; }
    public bool LevelCritical { get; set; }

    public List<EventLogSource> Sources { get; set; }

    public List<EventLogInstanceId> InstanceIds { get; set; }

    public List<EventLogEventData> EventData { get; set; }

    public List<EventLogClearSetting> ClearSettings { get; set; } = [];
    public bool ShowFirstLogText { get; set; }

    /// <summary>
    /// Gets or sets the maximum look back time, in days, for event log monitoring. Default is 7 days for backward compatibility.
    /// </summary>
    public int MaxLookBackTime { get; set; }

    /// <summary>
    /// The default reads the Application log with all four levels on. Both Include...InMonitoring
    /// flags are off, every list is empty, and the look-back is 7 days.
    /// </summary>
    public static EventLogOptions DefaultSettings()
    {
        EventLogOptions _EventLogOptions = new()
        {
            Enabled = true,
            Name = string.Empty,
            Description = string.Empty,
            LogName = "Application",
            LevelInformation = true,
            IncludeInformationInMonitoring = false,
            LevelWarning = true,
            IncludeWarningInMonitoring = false,
            LevelError = true,
            LevelCritical = true,
            Sources = [],
            InstanceIds = [],
            EventData = [],
            ShowFirstLogText = false,
            ClearSettings = [],
            MaxLookBackTime = 7 // Default to 7 days for backward compatibility and safer monitoring
        };

        return _EventLogOptions;
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// Returns true at the first RegEx filter. EventData must not be null, or reading Count throws.
    /// </summary>
    public bool IsUsingRegEx()
    {
        for (int i = 0; i < EventData.Count; i++)
        {
            if (EventData[i].Operator == EventLogEventDataOperators.RegEx)
            {
                return true;
            }
        }

        return false;
    }

    #endregion


    #region Internal Methods

    /// <summary>
    /// Checks if the eventInstance match any EventData defined for this instance
    /// </summary>
    /// <param name="eventInstance"></param>
    /// <returns>True if these EventLogEventData instances is a match</returns>
    /// <remarks>Takes the EventRecord as object, so that the signature names no event log type: the settings can still be read where System.Diagnostics.Eventing.Reader is missing (Mono).</remarks>
    internal bool IsMatch(object eventInstance)
    {
        // Any exception falls through to the catch and returns false. This covers an eventInstance
        // that is not an EventRecord, a null record and an invalid regex pattern.
        try
        {
            List<EventLogEventData> eventDatasToCheck = [];
            for (int i = 0; i < EventData.Count; i++)
            {
                if (EventData[i].Operator == EventLogEventDataOperators.RegEx)
                {
                    eventDatasToCheck.Add(EventData[i]);
                }
            }

            // With no RegEx filters the block is skipped and the method ends at the final return
            // false.
            if (eventDatasToCheck.Count > 0)
            {
                // Removes the control characters that XML 1.0 forbids, keeping tab, LF and CR, so
                // the XML parses without throwing. The cleaned text is then wrapped in a stream
                // for XPathDocument.
                var xDoc = new XPathDocument(Strings.GenerateStreamFromString(Regex.Replace(((EventRecord)eventInstance).ToXml(), "[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", "")));
                var xNav = xDoc.CreateNavigator();

                var xnm = new System.Xml.XmlNamespaceManager(xNav.NameTable);
                // Event XML elements live in this namespace. Without the "e" prefix bound, the
                // element steps in the XPath would select nothing.
                xnm.AddNamespace("e", @"http://schemas.microsoft.com/win/2004/08/events/event");

                // Group eventDatasToCheck by Name so they can be use "OR between them in the match", then "AND" between original matches.
                Dictionary<string, List<EventLogEventData>> groupedEventData = [];
                for (int i = 0; i < eventDatasToCheck.Count; i++)
                {
                    EventLogEventData eventDatasToCheckItem = eventDatasToCheck[i];
                    // A null name and an empty name fall into the same group, and both mean any
                    // Data element.
                    string key = eventDatasToCheckItem.Name ?? string.Empty;
                    if (!groupedEventData.ContainsKey(key))
                    {
                        groupedEventData[key] = [];
                    }

                    groupedEventData[key].Add(eventDatasToCheckItem);
                }

                // Groups are combined with AND and filters within a group with OR. For example,
                // filters A:"^1$", A:"^2$" and B:"x" form two groups. The event matches when A's
                // data is 1 or 2 and B's data contains x.
                int currentCount = 0;
                int totalCount = groupedEventData.Count;
                foreach (KeyValuePair<string, List<EventLogEventData>> kvp in groupedEventData)
                {
                    string eventDataName = kvp.Key;
                    // Build XPath predicates on Data element content, not attributes.
                    // Example: /e:Event/e:EventData/e:Data[@Name='SourceName']
                    string xPath;
                    if (!string.IsNullOrEmpty(eventDataName))
                    {
                        // Wraps the name in whichever quote it does not contain. For example, a
                        // name like Size's is wrapped in double quotes.
                        string quote = eventDataName.Contains("'") ? "\"" : "'";
                        xPath = "/e:Event/e:EventData/e:Data[@Name=" + quote + eventDataName + quote + "]";
                    }
                    else
                    {
                        // If Name is null, search any Data element content
                        xPath = "/e:Event/e:EventData/e:Data";
                    }

                    XPathExpression xExpression = xNav.Compile(xPath);
                    xExpression.SetContext(xnm);
                    XPathNodeIterator xIterator = xNav.Select(xExpression);

                    // If the event has no Data element for this group, the whole match fails at
                    // once and the remaining groups are not checked.
                    if (xIterator.Count == 0)
                    {
                        return false;
                    }

                    bool foundMatch = false;
                    // The group counts as matched as soon as any of its patterns matches any
                    // selected node. Regex.IsMatch finds the pattern anywhere in the text unless
                    // the pattern is anchored.
                    foreach (EventLogEventData eventDataGroup in kvp.Value)
                    {
                        foreach (XPathNavigator node in xIterator)
                        {
                            string nodeValue = node.Value;
                            if (Regex.IsMatch(nodeValue, eventDataGroup.Value))
                            {
                                foundMatch = true;
                                break;
                            }
                        }

                        if (foundMatch)
                        {
                            break;
                        }
                    }

                    if (foundMatch)
                    {
                        currentCount++;
                    }
                }

                // True only when every group found a match.
                return totalCount == currentCount;
            }
        }
        catch
        {
            return false;
        }

        // Reached only when no RegEx filter exists, so such options never match here.
        return false;
    }

    #endregion
}
