/*
 * Wraps one group of flow search events with the display settings a view needs, and turns it into
 * text and HTML fragments ready to render. GenerateTimeline sorts the events by log time and folds
 * them into one timeline item per message type, with a gap item between consecutive items. It
 * stores the result as single-quoted JSON, which the TimelineGroups and TimelineItems getters
 * build on first read. TimelineItemId looks up ids in the same per-type dictionary. The remaining
 * instance methods read Group directly on each call to produce status summaries, the group
 * duration, the first or last event's time and column values, and labelled group-by values. Group
 * must be set before any of them runs, and those that take a minimum or maximum of event times
 * expect at least one event.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using System.Text;

namespace Gallerel.WebClientCore.Models
{
    /// <summary>
    /// FlowSearchResultGroupViewModel
    /// </summary>
    public class FlowSearchResultGroupViewModel
    {
        /// <summary>
        /// IndexStart
        /// </summary>
        public int IndexStart { get; set; }
        /// <summary>
        /// LogView
        /// </summary>
        public LogView LogView { get; set; }

        /// <summary>
        /// Columns
        /// </summary>
        public List<DisplayField> Columns { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        public FlowSearchResultGroupBy Group { get; set; }

        /// <summary>
        /// Group By Fields.
        /// </summary>
        public List<DisplayField> GroupByField { get; set; }
        /// <summary>
        /// Denna variabel className för att enklare kunna hantera toppnivå-element för att enklare kunna identifiera kollapsade/expanderade rader, när sökningen körts på nytt.
        /// </summary>
        public bool? DisplayGroupSummary { get; set; }

        /// <summary>
        /// Cached JSON for the timeline groups. It stays null until GenerateTimeline runs, and the
        /// TimelineGroups getter treats null as the signal to build it.
        /// </summary>
        private HtmlString _TimelineGroups = null;
        /// <summary>
        /// Cached JSON for the timeline items, built by the same GenerateTimeline call that fills
        /// _TimelineGroups.
        /// </summary>
        private HtmlString _TimelineItems = null;
        
        /// <summary>
        /// One aggregated timeline item per message type id, with -1 standing for events that have
        /// no message type. Each GenerateTimeline call replaces it, and TimelineItemId reads it and
        /// treats null as the signal to build the timeline.
        /// </summary>
        private Dictionary<int, TimelineItem> items = null;
        /// <summary>
        /// Timeline Groups
        /// </summary>
        public HtmlString TimelineGroups
        {
            get
            {
                // Built lazily: the first read runs GenerateTimeline, which fills both cached
                // strings, so a later read of TimelineItems reuses that build instead of
                // generating again.
                if (this._TimelineGroups == null)
                {
                    GenerateTimeline();
                }

                return this._TimelineGroups;
            }
        }

        /// <summary>
        /// Timeline Items
        /// </summary>
        public HtmlString TimelineItems
        {
            get
            {
                // Same lazy check as TimelineGroups; whichever getter is read first builds both
                // values.
                if (this._TimelineItems == null)
                {
                    GenerateTimeline();
                }

                return this._TimelineItems;
            }
        }

        /// <summary>
        /// GroupHeaderLastEvent
        /// </summary>
        public bool? GroupHeaderLastEvent { get; set; }


        /// <summary>
        /// Generate Timeline
        /// </summary>
        public void GenerateTimeline()
        {
            // Timeline groups keyed by message type id. Each gets a sequential Id (1, 2, 3, ...)
            // in the order its type first appears in time, and the whole set is serialized at the
            // end as the group list.
            var timelineGroups = new Dictionary<int, FlowSearchResultViewModel.TimelineGroup>();
            this.items = new Dictionary<int, FlowSearchResultGroupViewModel.TimelineItem>();

            // Item ids grow by 2 per message type (1, 3, 5, ...), so the even id just below each
            // item, Id - 1, stays free for the gap item the second loop places before it.
            int id = 1;
            int groupId = 1;

            // Because the sort is ascending, the first event of each type sets Start to that
            // type's earliest time, and later events can only move End forward.
            foreach (var i in Group.Events.OrderBy(sr => sr.LogDateTime))
            {
                int messageTypeId;
                string messageTypeName;

                // Events without a message type are pooled under id -1 with the name "Unknown".
                // TimelineItemId uses the same mapping, so both agree on the dictionary keys.
                if (i.MessageType != null)
                {
                    messageTypeId = i.MessageType.MessageTypeId.Value;
                    messageTypeName = i.MessageType.Name;
                }
                else
                {
                    messageTypeId = -1;
                    messageTypeName = "Unknown";
                }

                if (!timelineGroups.ContainsKey(messageTypeId))
                {
                    timelineGroups.Add(messageTypeId, new FlowSearchResultViewModel.TimelineGroup()
                    {
                        Id = groupId++,
                        Content = messageTypeName
                    });
                }

                // The first event of this type creates a one-event item with only a Start. End
                // stays null until a second event of the same type arrives.
                if (!this.items.ContainsKey(messageTypeId))
                {
                    this.items.Add(messageTypeId, new TimelineItem()
                    {
                        Id = id,
                        Group = timelineGroups[messageTypeId].Id,
                        Count = 1,
                        Content = $"1 Event",
                        Start = i.LogDateTime.LocalDateTime,
                        Title = $"1 Event<br /><span class=\"text-nowrap\"><i class=\"far fa-clock text-success\"></i> {i.LogDateTime.LocalDateTime:yyyy-MM-dd HH:mm:ss.fff}</span>"
                    });

                    // Skipping one id reserves Id - 1 for a gap item. For example, types A, B and
                    // C get items 1, 3 and 5, leaving ids 2 and 4 for the gaps.
                    id = id + 2;
                }
                else
                {
                    // End is still null after the first event, and a lifted comparison with null
                    // yields false. The second event therefore must set End directly; without this
                    // branch End would stay null and End.Value below would throw.
                    if (this.items[messageTypeId].Count == 1)
                    {
                        this.items[messageTypeId].End = i.LogDateTime.LocalDateTime;
                    }
                    else if (this.items[messageTypeId].End < i.LogDateTime.LocalDateTime)
                    {
                        this.items[messageTypeId].End = i.LogDateTime.LocalDateTime;
                    }

                    // Example: events of one type at 10:00:00, 10:00:02 and 10:00:05 end with
                    // Count 3, Start 10:00:00, End 10:00:05 and Content "3 Events". The title
                    // shows both times and the 5-second elapsed span as formatted by
                    // ToReadableString.
                    this.items[messageTypeId].Count++;
                    this.items[messageTypeId].Content = $"{this.items[messageTypeId].Count} Events";
                    // The tooltip HTML is rebuilt on every additional event, so it always matches
                    // the current Start, End and Count.
                    var dateTimesText = $"<span class=\"text-nowrap\"><i class=\"far fa-clock-eight text-success\"></i> {this.items[messageTypeId].Start:yyyy-MM-dd HH:mm:ss.fff}</span><br /><span class=\"text-nowrap\"><i class=\"far fa-clock-five text-danger\"></i> {items[messageTypeId].End.Value:yyyy-MM-dd HH:mm:ss.fff}</span><br />";

                    this.items[messageTypeId].Title = $"{this.items[messageTypeId].Count} Events<br />{dateTimesText}Elapsed time: {this.items[messageTypeId].End.Value.Subtract(this.items[messageTypeId].Start).ToReadableString()}<br />";
                }
            }

            // Second pass: copies every aggregated item into the output list. Before each item
            // except the first, it inserts a gap item spanning from the previously enumerated
            // item's Start to this item's Start.
            var tmpItems = new List<TimelineItem>();
            var itemCounter = 0;
            // last and lastMessageTypeId are read only once itemCounter is above zero, and by then
            // they hold the previously enumerated item, so these initial values are never used.
            int lastMessageTypeId = 0;
            TimelineItem last = null;
            foreach (var item in this.items)
            {
                if (itemCounter > 0)
                {
                    // The wait is measured from start to start, not from the previous item's End.
                    // For example, item 1 starting at 10:00:00 followed in enumeration by item 3
                    // starting at 10:00:07 gives a 7-second gap item with id 2 in item 3's group.
                    var waitingTime = item.Value.Start.Subtract(last.Start).ToReadableString();

                    // The visible Content passes the span through Floor(precision: 1) before
                    // formatting, while the tooltip uses the unfloored waitingTime. The gap item
                    // belongs to the later item's group and runs from the earlier Start to the
                    // later Start.
                    tmpItems.Add(new TimelineItem()
                    {
                        Id = item.Value.Id - 1,
                        Group = item.Value.Group,
                        Content = item.Value.Start.Subtract(last.Start).Floor(precision: 1).ToReadableString(),
                        Start = last.Start,
                        End = item.Value.Start,
                        ClassName = "inactive-time small",
                        Title = $"<table class=\"table-sm border-0 mb-0 table-borderless small\"><tr><td colspan=\"2\"><span class=\"text-nowrap\"><i class=\"far fa-stopwatch text-black-50\"></i> {waitingTime}</span> waiting</td></tr><tr><td>From start of:</td><td>{timelineGroups[lastMessageTypeId].Content}</td></tr><tr><td class=\"text-right\">To start of:</td><td>{timelineGroups[item.Key].Content}</td></table>"
                    });
                }

                itemCounter++;

                last = item.Value;
                lastMessageTypeId = item.Key;

                // The real item is added after its gap, so the list runs item, gap, item, gap, ...
                // in the dictionary's enumeration order.
                tmpItems.Add(item.Value);
            }

            // Both results are wrapped in HtmlString, so Razor writes the JSON as it is, without
            // HTML-encoding it again.
            this._TimelineGroups = new HtmlString(CreateSigleQuoteJson(timelineGroups.Select(g => g.Value)));
            this._TimelineItems = new HtmlString(CreateSigleQuoteJson(tmpItems));
        }

        /// <summary>
        /// Creates a single quote JSON.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns></returns>
        internal static string CreateSigleQuoteJson(object objectToSerialize)
        {
            string json;
            var stringBuilder = new StringBuilder();
            // The JsonTextWriter is configured directly so the quote character and date settings
            // apply to everything this serializer writes.
            using (var stringWriter = new StringWriter(stringBuilder))
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    // Property names and strings are quoted with single quotes. Double quotes
                    // inside strings, such as the HTML attributes in Title, are therefore left
                    // unescaped in the raw output.
                    jsonTextWriter.QuoteChar = '\'';

                    JsonSerializer ser = new JsonSerializer();

                    // Dates are written in local time in the format below. The quoted literals
                    // keep '-', ' ' and ':' fixed whatever the culture, and the F specifiers drop
                    // trailing zeros from the fraction, so 10:00:05.500 is written as 10:00:05.5.
                    jsonTextWriter.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                    jsonTextWriter.DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss.FFFFFFF";

                    ser.Serialize(jsonTextWriter, objectToSerialize);
                }
            }
            json = stringBuilder.ToString();
            // Every double quote left in the single-quoted JSON becomes the entity &#x22;. The
            // returned text then has no literal double quote and can sit inside a double-quoted
            // HTML attribute.
            json = json.Replace("\"", "&#x22;");
            return json;
        }

        /// <summary>
        /// Timelines the item identifier.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns></returns>
        public int TimelineItemId(FlowSearchResultEvent searchResult)
        {
            // Builds the timeline on first use, so the lookup sees the same per-type items that
            // GenerateTimeline serialized.
            if (this.items == null)
            {
                GenerateTimeline();
            }

            int messageTypeId;
            string messageTypeName;

            // Uses the same null-to-minus-one mapping as GenerateTimeline, so an event without a
            // message type finds the shared "Unknown" item.
            if (searchResult.MessageType != null)
            {
                messageTypeId = searchResult.MessageType.MessageTypeId.Value;
                messageTypeName = searchResult.MessageType.Name;
            }
            else
            {
                messageTypeId = -1;
                messageTypeName = "Unknown";
            }

            // Returns the odd id of the aggregated item for the event's message type, never a gap
            // item's id. It returns -1 when the type has no item, as happens for an event whose
            // type does not occur in Group.Events.
            if (this.items.ContainsKey(messageTypeId))
            {
                return this.items[messageTypeId].Id;
            }

            return -1;
        }


        /// <summary>
        /// Timeline object.
        /// </summary>
        public class TimelineItem
        {
            /// <summary>
            /// Identity of timeline object.
            /// </summary>
            [JsonProperty("id")]
            public int Id { get; set; }

            /// <summary>
            /// Grouping of timeline object
            /// </summary>
            [JsonProperty("group")]
            public int Group { get; set; }

            /// <summary>
            /// Text on timeline object
            /// </summary>
            [JsonProperty("content")]
            public string Content { get; set; }

            /// <summary>
            /// Start date on timeline
            /// </summary>
            [JsonProperty("start")]
            public DateTime Start { get; set; }

            /// <summary>
            /// End date on timeline
            /// </summary>
            [JsonProperty("end")]
            public DateTime? End { get; set; }

            /// <summary>
            /// Classname on timeline
            /// </summary>
            [JsonProperty("className")]
            public string ClassName { get; set; }

            /// <summary>
            /// Counter of items on timeline
            /// </summary>
            [JsonIgnore]
            public int Count { get; set; }

            /// <summary>
            /// Title of item on timeline
            /// </summary>
            [JsonProperty("title")]
            public string Title { get; set; }
        }

        /// <summary>
        /// Count group.
        /// </summary>
        /// <returns></returns>
        public HtmlString GetGroupCount()
        {
            // Counts every event in the group whatever its status, and returns the number as
            // markup-ready text.
            return new HtmlString(this.Group.Events.Count.ToString());
        }

        /// <summary>
        /// Check if group has error or warning.
        /// </summary>
        /// <returns></returns>
        public HtmlString HasErrorOrWarning()
        {
            // Keeps the warning result while scanning, because an Error anywhere must still win
            // over a Warning seen earlier.
            HtmlString warning = null;
            foreach (var item in this.Group.Events)
            {
                // The first Error returns at once; string interpolation turns the enum value into
                // its name.
                if (item.LogStatusCode?.LogStatusCodeType == LogStatusCodeType.Error)
                {
                    var value = item.LogStatusCode.LogStatusCodeType;

                    return new HtmlString($"{value}");
                }
                else if (item.LogStatusCode?.LogStatusCodeType == LogStatusCodeType.Warning)
                {
                    var value = item.LogStatusCode.LogStatusCodeType;

                    warning = new HtmlString($"{value}");
                }
            }

            // With no Error or Warning status code, as in an empty group or one whose events lack
            // a LogStatusCode, the result is the fixed text "information".
            return warning ?? new HtmlString("information");
        }

        /// <summary>
        /// Calculates the group's combined LogStatusCodeType, giving weight to events that are logically part of the status.
        /// </summary>
        /// <returns>If at least one event is an Error, returns Error</returns>
        /// <returns>If at least one event is an Warning, returns Warning</returns>
        /// <returns>If no events are an Error, Warning or Information, returns Unknown</returns>
        public LogStatusCodeType GetLogStatusCodeType()
        {
            // Starts at Unknown and keeps the highest status code type among the events, by the
            // enum's numeric order. An empty group yields Unknown.
            LogStatusCodeType returnValue = LogStatusCodeType.Unknown;

            foreach (var item in this.Group.Events)
            {
                if (item.LogStatusCode != null)
                {
                    if (returnValue < item.LogStatusCode.LogStatusCodeType)
                    {
                        returnValue = item.LogStatusCode.LogStatusCodeType;
                    }
                }
                else
                {
                    // Events without a LogStatusCode fall back on the sign of LogStatusId: a
                    // negative value sets Error, a positive one raises the result to at least
                    // Warning, and zero leaves it unchanged.
                    if (item.LogStatusId < 0)
                    {
                        returnValue = LogStatusCodeType.Error;
                    }
                    else if (item.LogStatusId > 0 && returnValue < LogStatusCodeType.Warning)
                    {
                        returnValue = LogStatusCodeType.Warning;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Check if group has warnings.
        /// </summary>
        /// <returns></returns>
        public HtmlString GroupHasWarnings()
        {
            // Looks only at LogStatusCode, so an event with a positive LogStatusId but no status
            // code does not count here, unlike in GetLogStatusCodeType. The answer is the literal
            // text "true" or "false".
            foreach (var item in this.Group.Events)
            {
                if (item.LogStatusCode?.LogStatusCodeType == LogStatusCodeType.Warning)
                {
                    return new HtmlString("true");
                }
            }

            return new HtmlString("false");
        }

        /// <summary>
        /// Calculates the time difference between the first and last event within the group and returns the value as a human readable string.
        /// </summary>
        /// <param name="isTitle">Used with tooltip function.</param>
        public string GetGroupDurationTimeString(bool isTitle)
        {
            // Groups with zero or one event take the else branch, so GetTimeDifference, which
            // needs at least one event, is called only for two or more.
            if (this.Group.Events.Count > 1)
            {
                var duration = GetTimeDifference();

                // Remove some parts of the displaytext, when using as Header.
                if (!isTitle)
                {
                    // For header use, the span passes through Floor(precision: 1) before
                    // formatting; the title variant formats the full span.
                    duration = duration.Floor(precision: 1);
                }

                return duration.ToReadableString(0, TimeSpans.DisplayFormat.Display);
            }
            else
            {
                // The title variant returns a full sentence, and the header variant returns a bare
                // "N/A".
                if (isTitle)
                {
                    return "Not applicable since only one event exists in the group";
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Calculates the time difference between the first and last event within the group and returns the value as a human readable HTML string.
        /// </summary>
        /// <param name="isTitle">Used with tooltip function.</param>
        public HtmlString GetGroupDurationTime(bool isTitle)
        {
            // Same rules as GetGroupDurationTimeString, returned as HTML. Only the single-event
            // header text differs: it is wrapped in a span with the text-black-20 class.
            if (this.Group.Events.Count > 1)
            {
                var duration = GetTimeDifference();

                // Remove some parts of the displaytext, when using as Header.
                if (!isTitle)
                {
                    duration = duration.Floor(precision: 1);
                }

                return new HtmlString(duration.ToReadableString(0, TimeSpans.DisplayFormat.Display));
            }
            else
            {
                if (isTitle)
                {
                    return new HtmlString("Not applicable since only one event exists in the group");
                    
                }
                return new HtmlString("<span class=\"text-black-20\">N/A</span>");                
            }
        }

        /// <summary>
        /// Returns the Log date time for first event in group
        /// </summary>
        /// <param name="asUTC"></param>
        /// <returns></returns>
        public string LogDateTimeOfFirstEvent(bool asUTC = false)
        {
            DateTimeOffset firstEventLogDateTime;

            // When GroupHeaderLastEvent is true, the latest event's time is used; when it is false
            // or null, the earliest is used. At least one event is required, because Min and Max
            // throw on an empty sequence.
            if (this.GroupHeaderLastEvent.HasValue)
            {
                if (this.GroupHeaderLastEvent.Value)
                {
                    firstEventLogDateTime = this.Group.Events.Max(i => i.LogDateTime);
                }
                else
                {
                    firstEventLogDateTime = this.Group.Events.Min(i => i.LogDateTime);
                }
            }
            else
            {
                firstEventLogDateTime = this.Group.Events.Min(i => i.LogDateTime);
            }

            // The UTC form converts with ToUniversalTime and appends Z, so an event at
            // 12:00:00.250 +02:00 shows 10:00:00.250Z after its date. Otherwise the round-trip "o"
            // format keeps the original offset and seven fraction digits.
            if (asUTC)
            {
                return $"{firstEventLogDateTime.ToUniversalTime():yyyy-MM-dd HH:mm:ss.fffZ}";
            }
            else
            {
                return $"{firstEventLogDateTime:o}";
            }
        }

        /// <summary>
        /// Returns details related to first event in group.
        /// </summary>
        public string GetFirstEvent()
        {
            // The output is a CRLF-separated text block: this header line, then one "name: value"
            // line per entry in Columns, in Columns order. With no columns, only the header
            // remains.
            string resultString = "First Event in group\r\n";

            FlowSearchResultGroupByEvent firstEvent = null;

            // Same choice as LogDateTimeOfFirstEvent: the latest event when GroupHeaderLastEvent
            // is true, otherwise the earliest. MinBy and MaxBy return null on an empty group, so
            // at least one event is expected before the columns are read.
            if (this.GroupHeaderLastEvent.HasValue)
            {
                if (this.GroupHeaderLastEvent.Value)
                {
                    firstEvent = this.Group.Events.MaxBy(e => e.LogDateTime);
                }
                else
                {
                    firstEvent = this.Group.Events.MinBy(e => e.LogDateTime);
                }
            }
            else
            {
                firstEvent = this.Group.Events.MinBy(e => e.LogDateTime);
            }

            int originalColumnCounter = 0;
            foreach (var column in this.Columns)
            {
                var columnName = "";
                var columnValue = "";

                // The counter only decides whether a line break goes before this column, so lines
                // are separated rather than terminated and the result has no trailing break.
                if (originalColumnCounter++ > 0)
                {
                    resultString = $"{resultString}\r\n";
                }

                // For every column type, a non-blank ArtifactRenaming replaces the default label
                // taken from the repository, search field, event detail or comment.
                if (column.DisplayFieldType == DisplayFieldType.System)
                {
                    // Systems / EndPoint / Integration / Contract / Interchange etc.
                    if (string.IsNullOrWhiteSpace(column.ArtifactRenaming))
                    {
                        columnName = column.Repository.DisplayName;
                    }
                    else
                    {
                        columnName = column.ArtifactRenaming;
                    }

                    // A repository name not listed here leaves the value empty, giving a line such
                    // as "Label: ".
                    switch (column.Repository.Name)
                    {
                        case "Integrations":
                            columnValue = firstEvent.IntegrationsText();
                            break;
                        case "Services":
                            columnValue = firstEvent.ServicesText();
                            break;
                        case "Contracts":
                            columnValue = firstEvent.ContractsText();
                            break;
                        case "Systems":
                            columnValue = firstEvent.SystemsText();
                            break;
                        case "EndPoint":
                            columnValue = firstEvent.EndPointText();
                            break;
                        case "MessageType":
                            columnValue = firstEvent.MessageTypeText();
                            break;
                    }
                }
                else if (column.DisplayFieldType == DisplayFieldType.SearchField)
                {
                    // Search Fields.
                    if (string.IsNullOrWhiteSpace(column.ArtifactRenaming))
                    {
                        columnName = column.SearchField.Name;
                    }
                    else
                    {
                        columnName = column.ArtifactRenaming;
                    }

                    // The printed search-field values are HTML-decoded, so entities produced for
                    // markup come out as plain characters in this text. The call passes
                    // maxStringLength 10 and joins values with " | ".
                    columnValue = System.Web.HttpUtility.HtmlDecode(
                        firstEvent.PrintSearchFieldValues(searchField: column.SearchField, maxStringLength: 10, valueDivider: " | ").ToString()
                        );
                }
                else if (column.DisplayFieldType == DisplayFieldType.StandardField)
                {
                    // Event Details.
                    if (string.IsNullOrWhiteSpace(column.ArtifactRenaming))
                    {
                        columnName = column.EventDetail.DisplayName;
                    }
                    else
                    {
                        columnName = column.ArtifactRenaming;
                    }

                    // Known property names are matched with nameof. EndPointURI, EndPointDirection
                    // and EndPointName are matched by literal strings and read from the
                    // Endpoint-named properties instead.
                    switch (column.EventDetail.Name)
                    {
                        // The default columns from log db.
                        case nameof(FlowSearchResultEvent.LogDateTime):
                            columnValue = firstEvent.LogDateTime.ToString();
                            break;
                        // LogStatusId is followed by the status code's description in parentheses
                        // when the event has a status code, and appears alone otherwise.
                        case nameof(FlowSearchResultEvent.LogStatusId):
                            columnValue = firstEvent.LogStatusId.ToString();

                            if (firstEvent.LogStatusCode != null)
                            {
                                columnValue = $"{columnValue} ({firstEvent.LogStatusCode.Description})";
                            }
                            break;
                        case "EndPointURI":
                            columnValue = string.IsNullOrEmpty(firstEvent.EndpointUri) ? "N/A" : firstEvent.EndpointUri;
                            break;
                        // EventDirection yields an empty value, so its line shows only the label.
                        case nameof(FlowSearchResultEvent.EventDirection):
                            break;
                        // Every case label from here falls through to default, so these names are
                        // resolved by the checks below, like any unlisted name.
                        case nameof(FlowSearchResultEvent.EventNumber):
                        case nameof(FlowSearchResultEvent.ProcessName):
                        case nameof(FlowSearchResultEvent.MessageGuid):
                        case nameof(FlowSearchResultEvent.ProcessingTime):
                        case nameof(FlowSearchResultEvent.ProcessingUser):
                        case nameof(FlowSearchResultEvent.LogText):
                        case nameof(FlowSearchResultEvent.EventId):
                        case nameof(FlowSearchResultEvent.ProcessingModuleName):
                        case nameof(FlowSearchResultEvent.ProcessingModuleType):
                        case nameof(FlowSearchResultEvent.ServiceInstanceActivityId):
                        case nameof(FlowSearchResultEvent.ServiceInstanceSequenceNo):
                        case nameof(FlowSearchResultEvent.SequenceNo):
                        case nameof(FlowSearchResultEvent.LocalInterchangeId):
                        case nameof(FlowSearchResultEvent.OriginalMessageTypeName):
                        case nameof(FlowSearchResultEvent.ProcessingMachineName):
                        case nameof(FlowSearchResultEvent.ApplicationInterchangeId):
                        default:
                            if (column.EventDetail.Name == nameof(FlowSearchResultEvent.ProcessingState))
                            {
                                columnValue = NameHelper.GetProcessingStateText(firstEvent.ProcessingState);
                            }
                            else if (column.EventDetail.Name == "EndPointDirection")
                            {
                                // The direction is turned into text and parsed into Direction with
                                // Enum.TryParse, which accepts a name or a number. If parsing
                                // fails, the raw value is printed, and a null text from
                                // GetDirectionText becomes an empty string.
                                if (Enum.TryParse(firstEvent.EndpointDirection.ToString(), out Direction directionEnum))
                                {
                                    columnValue = NameHelper.GetDirectionText(directionEnum) ?? "";
                                }
                                else
                                {
                                    columnValue = $"{firstEvent.EndpointDirection}";
                                }
                            }
                            else if (column.EventDetail.Name == nameof(FlowSearchResultEvent.AgentSourceId))
                            {
                                // AgentSourceId shows the name of the endpoint's log agent, or N/A
                                // when the event has no EndPoint.
                                columnValue = firstEvent.EndPoint != null ? firstEvent.EndPoint.LogAgent.Name : "N/A";
                            }
                            else if (column.EventDetail.Name == nameof(FlowSearchResultEvent.ProcessingTime))
                            {
                                // ProcessingTime and Size are formatted by the MsToSec and
                                // SizeToTGMK extensions, and a null value shows N/A.
                                columnValue = firstEvent.ProcessingTime.HasValue ? firstEvent.ProcessingTime.Value.MsToSec(false) : "N/A";
                            }
                            else if (column.EventDetail.Name == nameof(FlowSearchResultEvent.Size))
                            {
                                columnValue = firstEvent.Size.HasValue ? firstEvent.Size.Value.SizeToTGMK(false) : "N/A";
                            }
                            else if (column.EventDetail.Name == "EndPointName")
                            {
                                columnValue = string.IsNullOrEmpty(firstEvent.EndpointName) ? "N/A" : firstEvent.EndpointName;
                            }
                            else
                            {
                                // Any other name is looked up with TryGetEventDetailValue, and a
                                // found null value prints N/A. A name with no match logs a warning
                                // naming the column, its display name and the event type, then
                                // prints N/A.
                                if (firstEvent.TryGetEventDetailValue(column.EventDetail.Name, out var value))
                                {
                                    columnValue = value?.ToString() ?? "N/A";
                                }
                                else
                                {
                                    Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(FlowSearchResultGroupViewModel)).LogWarning("Missing Column/Display Field '{eventDetailName}' ('{eventDetailDisplayName}'): no matching property on {eventType}. Please report this issue to Gallerel support.", column.EventDetail.Name, column.EventDetail.DisplayName, firstEvent.GetType().Name);
                                    
                                    columnValue = "N/A";
                                }
                            }
                            break;
                    }
                }
                else if (column.DisplayFieldType == DisplayFieldType.Comment)
                {
                    // Event Comments.
                    if (string.IsNullOrWhiteSpace(column.ArtifactRenaming))
                    {
                        columnName = column.EventComment.DisplayName;
                    }
                    else
                    {
                        columnName = column.ArtifactRenaming;
                    }

                    columnValue = System.Web.HttpUtility.HtmlDecode(
                        firstEvent.PrintEventComments(eventComment: column.EventComment, maxStringLength: 10, valueDivider: " | ").ToString()
                        );
                }

                resultString = resultString + columnName + ": " + columnValue;
            }

            return resultString;
        }

        /// <summary>
        /// Calculates time difference first matching event time in group.
        /// </summary>
        public TimeSpan GetTimeDifference()
        {
            // Spans from the earliest to the latest event, whatever their order in the list; for
            // example, events at 10:00:03 and 10:00:00 give 3 seconds. A single event gives zero,
            // and an empty group makes Min throw.
            var firstEventLogDateTime = this.Group.Events.Min(i => i.LogDateTime);
            var lastEventLogDateTime = this.Group.Events.Max(i => i.LogDateTime);

            var duration = lastEventLogDateTime.Subtract(firstEventLogDateTime);
            return duration;
        }

        /// <summary>
        /// Returns Group By Event values found in search.
        /// </summary>
        /// <returns>A string with the Group by values from an event row in search result.</returns>
        public HtmlString GetGroupByValues()
        {
            // Without a group or any group values, the result is "N/A".
            if (this.Group != null && this.Group.Values != null && this.Group.Values.Count > 0)
            {
                // Icons are used only when GroupByField and Values have the same count, so index i
                // refers to the same field in both. Otherwise the values are listed as plain text.
                if (this.GroupByField != null && this.GroupByField.Count == this.Group.Values.Count)
                {
                    var groupByValues = "";

                    for (var i = 0; i < GroupByField.Count; i++)
                    {
                        if (i > 0)
                        {
                            groupByValues += " | ";
                        }

                        var icon = false;
                        if (GroupByField[i].DisplayFieldType == DisplayFieldType.StandardField)
                        {
                            // A value that parses as ProcessingState becomes the icon from
                            // NameHelper, which also takes the group's combined status from
                            // GetLogStatusCodeType. A value that does not parse stays as text.
                            if (GroupByField[i].EventDetail.Name == "ProcessingState")
                            {
                                if (Enum.TryParse(Group.Values[i], out ProcessingState processingState))
                                {
                                    icon = true;
                                    groupByValues += NameHelper.GetProcessingStateIcon(processingState, GetLogStatusCodeType());
                                }
                            }
                            else if (GroupByField[i].EventDetail.Name == "EndPointDirection")
                            {
                                if (Enum.TryParse(Group.Values[i], out Direction directionEnum))
                                {
                                    icon = true;
                                    groupByValues += HtmlExtensions.GetDirectionIcon(directionEnum);
                                }
                            }
                        }

                        // Every value not turned into an icon is HTML-encoded, because the result
                        // is wrapped in HtmlString and written unencoded. For example, a parseable
                        // state followed by "A&B" gives the icon, then " | A&amp;B".
                        if (!icon)
                        {
                            groupByValues += System.Web.HttpUtility.HtmlEncode(Group.Values[i]);
                        }
                    }

                    return new HtmlString(groupByValues);
                }
                else
                {
                    // Fallback when the field list is missing or its count differs: the encoded
                    // values joined by " | ", with no icons or labels.
                    var groupByValues = "";

                    int i = 0;
                    foreach (var item in Group.Values)
                    {
                        if (i++ > 0)
                        {
                            groupByValues += " | ";
                        }

                        groupByValues += System.Web.HttpUtility.HtmlEncode(item);
                    }

                    return new HtmlString(groupByValues);
                }
            }

            return new HtmlString("N/A");
        }

        /// <summary>
        /// Returns Group By Event By keys found in a search.
        /// </summary>
        /// <returns>A string with the Group by keys from an event row in search result.</returns>
        public HtmlString GetGroupNameValues(bool asText = false)
        {
            // Pairs each field with the value at the same index and stops at the first field
            // without a value, so extra fields are dropped and extra values are ignored.
            if (this.GroupByField != null && this.GroupByField.Count > 0)
            {
                var groupByValues = "";

                int i = 0;

                foreach (var item in this.GroupByField)
                {
                    // When Values is null, the loop breaks at once and the result is an empty
                    // string, not "N/A".
                    if (Group.Values == null || i >= Group.Values.Count)
                    {
                        break;
                    }

                    if (i > 0)
                    {
                        groupByValues += " | ";
                    }

                    var nameValue = false;
                    if (item.DisplayFieldType == DisplayFieldType.StandardField)
                    {
                        // A parseable ProcessingState or EndPointDirection value is shown by name:
                        // as text after ": " when asText is true, otherwise as an icon after an
                        // "=" badge. Here the default DisplayName label is appended without
                        // encoding, while a renaming is encoded.
                        if (item.EventDetail.Name == "ProcessingState")
                        {
                            if (Enum.TryParse(Group.Values[i], out ProcessingState processingState))
                            {
                                nameValue = true;
                                if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                                {
                                    groupByValues += item.EventDetail.DisplayName;
                                }
                                else
                                {
                                    groupByValues += System.Web.HttpUtility.HtmlEncode(item.ArtifactRenaming);
                                }

                                if (asText)
                                {
                                    groupByValues += ": ";
                                    groupByValues += NameHelper.GetProcessingStateText(processingState);
                                }
                                else
                                {
                                    groupByValues += " <span class=\"badge badge-secondary\">=</span> ";
                                    groupByValues += NameHelper.GetProcessingStateIcon(processingState, GetLogStatusCodeType());
                                }
                            }
                        }
                        else if (item.EventDetail.Name == "EndPointDirection")
                        {
                            if (Enum.TryParse(Group.Values[i], out Direction directionEnum))
                            {
                                nameValue = true;
                                if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                                {
                                    groupByValues += item.EventDetail.DisplayName;
                                }
                                else
                                {
                                    groupByValues += System.Web.HttpUtility.HtmlEncode(item.ArtifactRenaming);
                                }

                                if (asText)
                                {
                                    groupByValues += ": ";
                                    groupByValues += NameHelper.GetDirectionText(directionEnum);
                                }
                                else
                                {
                                    groupByValues += " <span class=\"badge badge-secondary\">=</span> ";
                                    groupByValues += HtmlExtensions.GetDirectionIcon(directionEnum);
                                }
                            }
                        }
                    }

                    // All other fields, and state or direction values that fail to parse, show an
                    // encoded label, the separator and the encoded value. A System field without a
                    // renaming gets no label. With asText true, a search field named OrderNo with
                    // the value 42 gives "OrderNo: 42".
                    if (!nameValue)
                    {
                        if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                        {
                            if (item.DisplayFieldType == DisplayFieldType.StandardField)
                            {
                                groupByValues += System.Web.HttpUtility.HtmlEncode(item.EventDetail.DisplayName);
                            }
                            else if (item.DisplayFieldType == DisplayFieldType.SearchField)
                            {
                                groupByValues += System.Web.HttpUtility.HtmlEncode(item.SearchField.Name);
                            }
                            else if (item.DisplayFieldType == DisplayFieldType.Comment)
                            {
                                groupByValues += System.Web.HttpUtility.HtmlEncode(item.EventComment.DisplayName);
                            }
                        }
                        else
                        {
                            groupByValues += System.Web.HttpUtility.HtmlEncode(item.ArtifactRenaming);
                        }

                        if (asText)
                        {
                            groupByValues += ": ";
                        }
                        else
                        {
                            groupByValues += " <span class=\"badge badge-secondary\">=</span> ";
                        }

                        groupByValues += System.Web.HttpUtility.HtmlEncode(Group.Values[i]);
                    }

                    i++;
                }

                return new HtmlString(groupByValues);
            }

            // No group-by fields gives "N/A", even when Group.Values has entries.
            return new HtmlString("N/A");
        }

        /// <summary>
        /// Returns Group By Event By keys found in a search.
        /// </summary>
        /// <returns>A string with the Group by keys from an event row in search result.</returns>
        public string GetGroupNameValuesString()
        {
            // Plain-text counterpart of GetGroupNameValues with asText true: it uses the same
            // pairing, stopping rule, labels and ": " separator. Nothing is HTML-encoded, so
            // callers get the raw labels and values.
            if (this.GroupByField != null && this.GroupByField.Count > 0)
            {
                var groupByValues = "";

                int i = 0;

                foreach (var item in this.GroupByField)
                {
                    if (Group.Values == null || i >= Group.Values.Count)
                    {
                        break;
                    }

                    if (i > 0)
                    {
                        groupByValues += " | ";
                    }

                    var nameValue = false;
                    if (item.DisplayFieldType == DisplayFieldType.StandardField)
                    {
                        if (item.EventDetail.Name == "ProcessingState")
                        {
                            if (Enum.TryParse(Group.Values[i], out ProcessingState processingState))
                            {
                                nameValue = true;
                                if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                                {
                                    groupByValues += item.EventDetail.DisplayName;
                                }
                                else
                                {
                                    groupByValues += item.ArtifactRenaming;
                                }

                                groupByValues += ": ";
                                groupByValues += NameHelper.GetProcessingStateText(processingState);
                            }
                        }
                        else if (item.EventDetail.Name == "EndPointDirection")
                        {
                            if (Enum.TryParse(Group.Values[i], out Direction directionEnum))
                            {
                                nameValue = true;
                                if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                                {
                                    groupByValues += item.EventDetail.DisplayName;
                                }
                                else
                                {
                                    groupByValues += item.ArtifactRenaming;
                                }

                                groupByValues += ": ";
                                groupByValues += NameHelper.GetDirectionText(directionEnum);
                            }
                        }
                    }

                    if (!nameValue)
                    {
                        if (string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                        {
                            if (item.DisplayFieldType == DisplayFieldType.StandardField)
                            {
                                groupByValues += item.EventDetail.DisplayName;
                            }
                            else if (item.DisplayFieldType == DisplayFieldType.SearchField)
                            {
                                groupByValues += item.SearchField.Name;
                            }
                            else if (item.DisplayFieldType == DisplayFieldType.Comment)
                            {
                                groupByValues += item.EventComment.DisplayName;
                            }
                        }
                        else
                        {
                            groupByValues += item.ArtifactRenaming;
                        }

                        groupByValues += ": ";

                        groupByValues += Group.Values[i];
                    }

                    i++;
                }

                return groupByValues;
            }

            return "N/A";
        }

        /// <summary>
        /// Set the flag checking if we should do output of a print view. If not, the print view css will not be rendered and instead the regular css for viewing.
        /// </summary>
        public bool IsPrintMode { get; set; }

        /// <summary>
        /// Denna variabel className för att enklare kunna hantera toppnivå-element för att enklare kunna identifiera kollapsade/expanderade rader, när sökningen körts på nytt.
        /// </summary>
        public bool? DisplayCollapsed { get; set; } = true;
    }
}
