/*
 * Builds the view model for a flow search result page and turns its event list into vis.js
 * timeline data. GenerateTimeline sorts SearchResult by log time and makes one group and one item
 * per message type. Events without a message type share the key -1 and the label Unknown. It then
 * puts a gap item before each item after the first, spanning from the previous item's start to
 * that item's start. TimelineGroups and TimelineItems are both filled on the first read of either
 * one and then kept. TimelineItemId reuses the same items dictionary to map an event back to its
 * item id, and CreateSigleQuoteJson writes the results as single-quoted JSON for embedding in
 * markup.
 */
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using static Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResult;
using static Gallerel.WebClientCore.Models.FlowSearchResultViewModel;
using Gallerel.WebClientCore.Models.FlowSearch;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultViewModel
    {
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }

        public bool IsSearchResultGroupBy { get; set; }
        public bool IsSearchResultLazyGroupBy { get; set; }

        /// <summary>
        /// Must be non-null before any timeline property or TimelineItemId is read, since
        /// GenerateTimeline calls OrderBy on it.
        /// </summary>
        public List<FlowSearchResultEvent> SearchResult { get; set; }

        public List<FlowSearchResultGroupBy> SearchResultGroupBy { get; set; }
        public List<FlowSearchResultLazyGroupBy> SearchResultLazyGroupBy { get; set; }
        public List<FlowSearchResultService> SearchResultService { get; set; }

        public long GroupNumber { get; set; }
        public long Count { get; set; }  // Count for GroupBy (Number of groups) and EventList (Number of events found)
        public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter() { From = 0, To = 0 };
        public Pagination NumberOfSearchResults { get; set; }
        public List<SearchFieldConfiguration> ActiveSearchFields { get; set; }
        public List<DisplayField> GroupByField { get; set; }
        public List<FlowSearchGroupByWithValue> GroupByValues { get; set; }

        public string CopyApiUrl { get; set; }
        public string CopyUrl { get; set; }
        public long TotalEventsCount { get; set; }
        public long EventsCount { get; set; }
        public List<FlowSearchStatisticViewModel> Statistics { get; set; }
        public bool? DisplayGroupSummary { get; set; }



        public List<string> SearchResultLazyGroupBySearchJson { get; internal set; }
        public bool? GroupHeaderLastEvent { get; set; }

        /// <summary>
        /// Backing fields filled by GenerateTimeline; null means the timeline has not been
        /// generated yet.
        /// </summary>
        private HtmlString _TimelineGroups;
        /// <summary>
        /// Reading this also fills TimelineItems, because GenerateTimeline sets both backing fields
        /// in one pass.
        /// </summary>
        public HtmlString TimelineGroups
        {
            get
            {
                // Create the timeline on first access.
                if (_TimelineGroups == null)
                    GenerateTimeline();

                return _TimelineGroups;
            }
        }

        private HtmlString _TimelineItems;
        public HtmlString TimelineItems
        {
            get
            {
                // Create the timeline on first access.
                if (_TimelineItems == null)
                    GenerateTimeline();

                return _TimelineItems;
            }
        }

        /// <summary>
        /// Items keyed by message type id, or -1 when there is no type. The dictionary is kept
        /// after GenerateTimeline so TimelineItemId can look up ids, and each GenerateTimeline call
        /// replaces it.
        /// </summary>
        Dictionary<int, TimelineItem> items;
        /// <summary>
        /// Example: type A events at 10:00:00 and 10:00:07 and a type B event at 10:00:05 give
        /// groups A=1 and B=2. They also give item A (id 1, 2 Events, 10:00:00 to 10:00:07) and
        /// item B (id 3, start 10:00:05). A gap item with id 2 in group 2 then runs from 10:00:00
        /// to 10:00:05.
        /// </summary>
        public void GenerateTimeline()
        {
            // MessageTypes as Timeline groups/queues
            Dictionary<int, TimelineGroup> groups = new Dictionary<int, TimelineGroup>();

            // MessageTypes and grouped by a message type and a count for the number olf items for these message type.
            items = new Dictionary<int, TimelineItem>();
            // Item ids step by 2 (1, 3, 5, ...) so each gap item can take the even id just below
            // the item it leads into.
            int itemId = 1;
            // Group ids are handed out 1, 2, 3, ... in the order message types first appear in
            // time order.
            int groupCounter = 1;

            // Create a timeline item per message type id
            foreach (var searchResult in SearchResult.OrderBy(sr => sr.LogDateTime))
            {
                int messageTypeId;
                string messageTypeNameString;

                if (searchResult.MessageType != null)
                {
                    // When MessageType is set, its MessageTypeId must have a value, as .Value
                    // throws InvalidOperationException otherwise.
                    messageTypeId = searchResult.MessageType.MessageTypeId.Value;
                    messageTypeNameString = searchResult.MessageType.ArtifactRenamingOrNameAsString();
                }
                else
                {
                    // All events without a message type are pooled into one group and one item
                    // under key -1.
                    messageTypeId = -1;
                    messageTypeNameString = "Unknown";
                }

                // Group consists of queues/messagetypes

                if (!groups.ContainsKey(messageTypeId))
                {
                    // The group label uses the name computed above, including "Unknown" for the -1 key.
                    groups.Add(messageTypeId, new TimelineGroup() { Id = groupCounter++, Content = WebUtility.HtmlEncode(messageTypeNameString) });
                }

                // Add 1 message for a specific group/queue

                if (!items.ContainsKey(messageTypeId))
                {
                    // The first event of a type fixes Start, since events arrive in ascending
                    // LogDateTime. End stays null while the item holds a single event.
                    items.Add(messageTypeId, new TimelineItem()
                    {
                        Id = itemId,
                        Group = (groups[messageTypeId].Id),
                        Count = 1,
                        Content = "1 Event",
                        Start = searchResult.LogDateTime.LocalDateTime,
                        Title = $"1 Event" + "<br />" + $"<span class=\"text-nowrap\"><i class=\"far fa-clock text-success\"></i> {searchResult.LogDateTime.LocalDateTime:yyyy-MM-dd HH:mm:ss.fff}</span>"
                    });

                    // First id = 1, Second Paired item id == 3 and so on, since each message type have a gap between status and point.
                    itemId = itemId + 2;
                }
                else
                {
                    // The second event sets End outright; later ones replace it only when they are
                    // later, so with sorted input End ends at the latest event of the type.
                    if (items[messageTypeId].Count == 1)
                        items[messageTypeId].End = searchResult.LogDateTime.LocalDateTime;
                    else
                        if (items[messageTypeId].End < searchResult.LogDateTime.LocalDateTime)
                        items[messageTypeId].End = searchResult.LogDateTime.LocalDateTime;

                    items[messageTypeId].Count++;

                    items[messageTypeId].Content = $"{items[messageTypeId].Count} Events";

                    string dateFormat = "yyyy-MM-dd HH:mm:ss.fff";

                    // The tooltip is rebuilt on every added event, showing start and end to the
                    // millisecond and the elapsed End minus Start.
                    var title = $"<span class=\"text-nowrap\"><i class=\"far fa-clock-eight text-success\"></i> {items[messageTypeId].Start.ToString(dateFormat)}</span>" + "<br />" +
                        $"<span class=\"text-nowrap\"><i class=\"far fa-clock-five text-danger\"></i> {items[messageTypeId].End.Value.ToString(dateFormat)}</span>" + "<br />";


                    items[messageTypeId].Title = $"{items[messageTypeId].Count} Events" + "<br />"
                        + title
                        + "Elapsed time: " + TimeSpans.ToReadableString(items[messageTypeId].End.Value.Subtract(items[messageTypeId].Start)) + "<br />";
                }

            }

            // Create a timeline bar for the inactive time
            List<TimelineItem> timelineItems = new List<TimelineItem>();


            // nr keeps the first item from getting a gap before it. previousMessageTypeId and
            // previousTimelineItem are only read once the first pass has set them.
            int nr = 0;
            int previousMessageTypeId = 0;
            TimelineItem previousTimelineItem = null;

            // Items are visited in the dictionary's enumeration order, and each gap measures from
            // whichever item came just before in that order.
            foreach (var item in items)
            {
                if (nr > 0)
                {

                    // This is the unfloored difference for the tooltip; the bar label below uses
                    // the floored value.
                    string timeDifference = TimeSpans.ToReadableString((item.Value.Start).Subtract(previousTimelineItem.Start));

                    // The gap sits in the current item's group, spans from the previous item's
                    // start to this item's start, and takes the even id left free below the
                    // current item.
                    timelineItems.Add(new TimelineItem()
                    {
                        Id = item.Value.Id - 1,
                        Group = item.Value.Group,
                        Content = TimeSpans.ToReadableString(TimeSpans.Floor(item.Value.Start.Subtract(previousTimelineItem.Start), 1)), // Floor to integer.
                        Start = previousTimelineItem.Start,
                        End = item.Value.Start,
                        ClassName = "inactive-time small",
                        Title =
                                $"<table class=\"table-sm border-0 mb-0 table-borderless small\"><tr><td colspan=\"2\"><span class=\"text-nowrap\"><i class=\"far fa-stopwatch text-black-50\"></i> {timeDifference}</span> waiting</td></tr><tr><td>From start of:</td><td>{groups[previousMessageTypeId].Content}</td></tr><tr><td class=\"text-right\">To start of:</td><td>{groups[item.Key].Content}</td></table>"
                    });
                }
                nr++;
                previousTimelineItem = item.Value;
                previousMessageTypeId = item.Key;
                // Each real item is appended right after its gap, so after the first item the list
                // alternates gap, item.
                timelineItems.Add(item.Value);
            }

            // Groups are written with only id and content; items are written under their
            // JsonProperty names, with Count left out.
            _TimelineGroups = new HtmlString(CreateSigleQuoteJson(groups.Select(g => g.Value)));
            _TimelineItems = new HtmlString(CreateSigleQuoteJson(timelineItems));
        }

        /// <summary>
        /// One timeline row per message type. Content holds the HTML-encoded type name, which gap
        /// tooltips also reuse.
        /// </summary>
        public class TimelineGroup
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("content")]
            public string Content { get; set; }
        }

        /// <summary>
        /// One bar or gap on the timeline. Count is JsonIgnore'd because it only drives Content and
        /// Title while the timeline is being built.
        /// </summary>
        public class TimelineItem
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("group")]
            public int Group { get; set; }

            [JsonProperty("content")]
            public string Content { get; set; }

            [JsonProperty("start")]
            public DateTime Start { get; set; }

            [JsonProperty("end")]
            public DateTime? End { get; set; }

            [JsonProperty("className")]
            public string ClassName { get; set; }

            [JsonIgnore]
            public int Count { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }
        }
        /// <summary>
        /// Writes JSON with single quotes as the string delimiter, then replaces every double quote
        /// with the &amp;#x22; entity. HTML in Title therefore carries no raw double quote; for
        /// example class="x" becomes class=&amp;#x22;x&amp;#x22;. Callers wrap the returned string
        /// in HtmlString.
        /// </summary>
        internal static string CreateSigleQuoteJson(object objectToSerialize)
        {
            string returnString;

            //vis.js needs single qote json, ' is used everywhere, and returnstring needs to be formatted accordingly.
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                // Escape json content by using single quotes.
                writer.QuoteChar = '\'';

                // DateTime values are written as local time. The format string quotes its
                // separators so they come out literally, and FFFFFFF drops trailing zero fraction
                // digits, so 12.500 seconds is written as 12.5.
                writer.DateTimeZoneHandling = DateTimeZoneHandling.Local;

                // Use correct formatstring
                writer.DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss.FFFFFFF";

                // A default serializer is used, so only the attributes on the serialized types
                // shape the output.
                JsonSerializer ser = new JsonSerializer();
                ser.Serialize(writer, objectToSerialize);
            }
            // The replacement runs after serialization, so it also changes double quotes inside
            // string values.
            returnString = sb.ToString().Replace("\"", "&#x22;");

            return returnString;
        }

        /// <summary>
        /// Returns the odd timeline item id for the event's message type, or -1 when that type has
        /// no item. It builds the timeline first if it has not run yet, so SearchResult must be
        /// set.
        /// </summary>
        public int TimelineItemId(FlowSearchResultEvent searchResult)
        {
            // Create Timeline using the same data model as Visual graph.
            if (items == null)
                GenerateTimeline();

            // MessageTypeId  see: FlowSearchEvent.cshtml
            int messageTypeId;
            string messageTypeNameString;

            if (searchResult.MessageType != null)
            {
                messageTypeId = searchResult.MessageType.MessageTypeId.Value;
                messageTypeNameString = searchResult.MessageType.Name;
            }
            else
            {
                messageTypeId = -1;
                messageTypeNameString = "Unknown";
            }

            if (items.ContainsKey(messageTypeId))
                return items[messageTypeId].Id;
            else
                return -1;
        }
    }

    /// <summary>
    /// Carries only an id; FlowSearchResultRowViewModel holds one as its Visualization.
    /// </summary>
    public class FlowSearchResultVisualizationViewModel
    {
        public int Id { get; set; }
    }
}
