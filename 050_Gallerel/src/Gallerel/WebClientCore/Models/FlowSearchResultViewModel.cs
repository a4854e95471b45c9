/*
 * Holds a whole flow search result page, in plain, grouped or lazily grouped form, and turns the
 * plain event list into chart data. GenerateTimeline walks the events in time order and builds one
 * timeline group and one aggregated item per message type. It then inserts a waiting-time item
 * between consecutive items and caches both lists as single-quoted JSON. TimelineGroups,
 * TimelineItems and TimelineItemId share that cache and trigger generation on first use, so
 * SearchResult must be set before any of them is read. MermaidTimelineEvents separately projects
 * each event to a time, a text and details for a Mermaid timeline.
 */
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;

using System.Collections.Generic;
using System.Text;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultViewModel
    {
        /// <summary>
        /// Lazily filled caches of the serialized groups and items. Null means GenerateTimeline has
        /// not run.
        /// </summary>
        private HtmlString _TimelineGroups { get; set; }
        private HtmlString _TimelineItems { get; set; }
        /// <summary>
        /// Holds one aggregated timeline item per message type id, with -1 for events without a
        /// message type. TimelineItemId reads it to map an event to its item.
        /// </summary>
        private Dictionary<int, TimelineItem> items;

        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        /// <summary>
        /// Initialized to an empty summary, so it is non-null unless replaced.
        /// </summary>
        public LogSearchRouteSummary SearchRoute { get; set; } = new();
        public bool IsSearchResultGroupBy { get; set; }
        public bool IsSearchResultLazyGroupBy { get; set; }
        public List<FlowSearchResult.FlowSearchResultEvent> SearchResult { get; set; }
        public List<FlowSearchResult.FlowSearchResultGroupBy> SearchResultGroupBy { get; set; }
        public List<FlowSearchResult.FlowSearchResultLazyGroupBy> SearchResultLazyGroupBy { get; set; }
        public List<FlowSearchResult.FlowSearchResultService> SearchResultService { get; set; }
        public long GroupNumber { get; set; }
        public long Count { get; set; }
        public Pagination NumberOfSearchResults { get; set; }
        public List<SearchFieldConfiguration> ActiveSearchFields { get; set; }
        public List<DisplayField> GroupByField { get; set; }
        public List<FlowSearch.FlowSearchGroupByWithValue> GroupByValues { get; set; }
        public string CopyApiUrl { get; set; }
        public string CopyUrl { get; set; }
        public long TotalEventsCount { get; set; }
        public long EventsCount { get; set; }
        /// <summary>
        /// Defaults to a 0 to 0 range.
        /// </summary>
        public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter { From = 0, To = 0 };
        public List<FlowSearchStatisticViewModel> Statistics { get; set; }
        public bool? DisplayGroupSummary { get; set; }
        public List<string> SearchResultLazyGroupBySearchJson { get; internal set; }
        public bool? GroupHeaderLastEvent { get; set; }

        #region Visualization

        /// <summary>
        /// Reading either property generates both caches, so a later read of the other one reuses
        /// the same run.
        /// </summary>
        public HtmlString TimelineGroups
        {
            get
            {

                if (this._TimelineGroups == null)
                {
                    this.GenerateTimeline();
                }

                return this._TimelineGroups;
            }
        }
        public HtmlString TimelineItems
        {
            get
            {
                if (this._TimelineItems == null)
                {
                    this.GenerateTimeline();
                }

                return this._TimelineItems;
            }
        }

        /// <summary>
        /// Recomputed on every read, because this expression-bodied property caches nothing.
        /// </summary>
        public HtmlString MermaidTimelineEvents => new(FlowSearchResultGroupViewModel.CreateSigleQuoteJson(this.MermaidTimelineEventList()).ToString());

        private sealed class MermaidTimelineEvent
        {
            public string At { get; init; }
            public string Text { get; init; }
            public List<string> Details { get; init; }
        }

        /// <summary>
        /// Text is the event's LogText when present. Otherwise it is the message type (renamed name
        /// or name, else MessageTypeName) and the status description joined by " · ", with blank
        /// parts skipped. The fallback goes into Details only when LogText took the Text slot, so
        /// it is never dropped. Example: no LogText, type Order and status OK give Text "Order ·
        /// OK", and Details holds only the non-blank comments, each prefixed with "Comment: ".
        /// </summary>
        private IEnumerable<MermaidTimelineEvent> MermaidTimelineEventList()
        {
            return this.SearchResult
                .OrderBy(sr => sr.LogDateTime)
                .Select(
                    sr =>
                    {
                        const string separator = " · ";

                        var parts = new[]
                        {
                            sr.MessageType?.ArtifactRenamingOrNameAsString() ?? sr.MessageTypeName,
                            sr.LogStatusCode?.Description
                        };

                        var fallbackText = string.Join(
                            separator,
                            parts.Where(part => !string.IsNullOrWhiteSpace(part)));

                        var hasLogText = !string.IsNullOrWhiteSpace(sr.LogText);

                        var details = new List<string>();

                        if (hasLogText && !string.IsNullOrWhiteSpace(fallbackText))
                        {
                            details.Add(fallbackText);
                        }

                        details.AddRange(
                            (sr.Comments ?? [])
                                .Where(comment => !string.IsNullOrWhiteSpace(comment.Text))
                                .Select(comment => $"Comment: {comment.Text}"));

                        // At uses the round-trip "o" format with invariant culture.
                        return new MermaidTimelineEvent
                        {
                            At = sr.LogDateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                            Text = hasLogText ? sr.LogText : fallbackText,
                            Details = details
                        };
                    });
        }

        public void GenerateTimeline()
        {
            var timelineGroups = new Dictionary<int, TimelineGroup>();
            // Rebuilt from scratch on each call, replacing any earlier items.
            this.items = new Dictionary<int, TimelineItem>();
            var groupId = 1;
            var itemId = 1;

            // Time order makes each type's first event its Start, and group ids are assigned in
            // order of first appearance.
            foreach (var searchResult in this.SearchResult.OrderBy(sr => sr.LogDateTime))
            {
                var messageTypeId = searchResult.MessageType != null ? searchResult.MessageType.MessageTypeId.Value : -1;

                if (!timelineGroups.ContainsKey(messageTypeId))
                {
                    timelineGroups.Add(messageTypeId, new TimelineGroup { Id = groupId++, Content = searchResult.MessageType?.ArtifactRenamingOrNameAsString() ?? searchResult.MessageTypeName });
                }

                // The first event of a type creates its item. Item ids step by 2 (1, 3, 5…), which
                // leaves the even id just below each real item free for the waiting-time item
                // created later.
                if (!this.items.ContainsKey(messageTypeId))
                {
                    this.items.Add(messageTypeId, new TimelineItem
                    {
                        Id = itemId,
                        Group = timelineGroups[messageTypeId].Id,
                        Count = 1,
                        Content = "1 Event",
                        Start = searchResult.LogDateTime.LocalDateTime,
                        Title = $"1 Event<br /><span class=\"text-nowrap\"><i class=\"far fa-clock text-success\"></i> {searchResult.LogDateTime.LocalDateTime:yyyy-MM-dd HH:mm:ss.fff}</span>"
                    });

                    itemId = itemId + 2;
                }
                else
                {
                    // The second event sets End, and later events move it only forward. Count and
                    // Content are then updated, and the tooltip is rebuilt with start, end and
                    // elapsed time (End minus Start).
                    if (this.items[messageTypeId].Count == 1)
                    {
                        this.items[messageTypeId].End = searchResult.LogDateTime.LocalDateTime;
                    }
                    else
                    {
                        if (this.items[messageTypeId].End < searchResult.LogDateTime.LocalDateTime)
                        {
                            this.items[messageTypeId].End = searchResult.LogDateTime.LocalDateTime;
                        }
                    }

                    this.items[messageTypeId].Count++;
                    this.items[messageTypeId].Content = $"{this.items[messageTypeId].Count} Events";

                    var timelineTitleDates = $"<span class=\"text-nowrap\"><i class=\"far fa-clock-eight text-success\"></i> {this.items[messageTypeId].Start:yyyy-MM-dd HH:mm:ss.fff}</span><br /><span class=\"text-nowrap\"><i class=\"far fa-clock-five text-danger\"></i> {this.items[messageTypeId].End.Value:yyyy-MM-dd HH:mm:ss.fff}</span><br />";

                    this.items[messageTypeId].Title = $"{this.items[messageTypeId].Count} Events<br />{timelineTitleDates}Elapsed time: {TimeSpans.ToReadableString(this.items[messageTypeId].End.Value.Subtract(this.items[messageTypeId].Start), 0, TimeSpans.DisplayFormat.Classic)}<br />";
                }
            }

            // Add waiting time items between the starts of consecutive event types.
            var extendedTimelineItems = new List<TimelineItem>();
            var index = 0;
            var lastIndex = 0; // Id of the previous item
            TimelineItem previousTimelineItem = null;

            // Items are visited in the dictionary's enumeration order. Each item after the first
            // gets a waiting item that spans from the previous item's Start to its own Start and
            // is drawn in its own group. Example: type A starting at 10:00:00 and type B at
            // 10:00:05 give a 5-second waiting item with id 2, placed ahead of B's item 3.
            foreach (var eventOrderedByDateTime in this.items)
            {
                if (index > 0)
                {
                    var duration = eventOrderedByDateTime.Value.Start.Subtract(previousTimelineItem.Start);

                    var waitTimeDescription = TimeSpans.ToReadableString(duration, displayFormat: TimeSpans.DisplayFormat.Classic);

                    // The visible label uses the floored duration, while the tooltip uses the full
                    // one.
                    var stage = new TimelineItem()
                    {
                        Id = eventOrderedByDateTime.Value.Id - 1,
                        Group = eventOrderedByDateTime.Value.Group,
                        Content = TimeSpans.ToReadableString(TimeSpans.Floor(eventOrderedByDateTime.Value.Start.Subtract(previousTimelineItem.Start), 1), displayFormat: TimeSpans.DisplayFormat.Classic),
                        Start = previousTimelineItem.Start,
                        End = eventOrderedByDateTime.Value.Start,
                        ClassName = "inactive-time small",
                        Title =
                @$"<table class=""table-sm border-0 mb-0 table-borderless small""><tr><td colspan=""2""><span class=""text-nowrap""><i class=""far fa-stopwatch text-black-50""></i> {waitTimeDescription}</span> waiting</td></tr><tr><td>From start of:</td><td>{timelineGroups[lastIndex].Content}</td></tr><tr><td class=""text-right"">To start of:</td><td>{timelineGroups[eventOrderedByDateTime.Key].Content}</td></table>"
                    };

                    extendedTimelineItems.Add(stage);
                }

                index++;

                previousTimelineItem = eventOrderedByDateTime.Value;
                // Stores the previous item's message type key, which indexes timelineGroups for
                // the "From start of" label.
                lastIndex = eventOrderedByDateTime.Key;

                extendedTimelineItems.Add(eventOrderedByDateTime.Value);
            }

            // Both caches are set together, which the lazy getters rely on.
            this._TimelineGroups = new HtmlString(CreateSigleQuoteJson(timelineGroups.Select(g => g.Value)));
            this._TimelineItems = new HtmlString(CreateSigleQuoteJson(extendedTimelineItems));
        }

        /// <summary>
        /// Create JSON string with single quote
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns></returns>
        internal static string CreateSigleQuoteJson(object objectToSerialize)
        {
            var sb = new StringBuilder();

            using (var writer = new StringWriter(sb))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                // Strings are written with single quotes. Dates are written in local time as
                // "yyyy-MM-dd HH:mm:ss" plus a fraction whose trailing zeros are dropped, so 12.5
                // seconds renders as 12.5. The result then passes through AttributeJson.
                jsonWriter.QuoteChar = '\'';
                jsonWriter.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Local;
                jsonWriter.DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss.FFFFFFF";
                var serializer = new JsonSerializer();
                serializer.Serialize(jsonWriter, objectToSerialize);
            }

            return AngularSafeHtml.AttributeJson(sb.ToString());
        }

        /// <summary>
        /// Generates the timeline if needed, then returns the aggregated item id for the event's
        /// message type, or -1 when that type has no item.
        /// </summary>
        public int TimelineItemId(FlowSearchResult.FlowSearchResultEvent searchResult)
        {
            if (this.items == null)
            {
                this.GenerateTimeline();
            }

            var messageTypeId = searchResult.MessageType != null ? searchResult.MessageType.MessageTypeId.Value : -1;

            if (this.items.ContainsKey(messageTypeId))
            {
                return this.items[messageTypeId].Id;
            }

            return -1;
        }

        /// <summary>
        /// Serialized with lower-case property names for the client chart.
        /// </summary>
        public class TimelineGroup
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("content")]
            public string Content { get; set; }
        }

        /// <summary>
        /// Count is excluded from JSON and only drives Content and Title during aggregation. End
        /// stays null for a type with a single event.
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
            public System.DateTime Start { get; set; }

            [JsonProperty("end")]
            public System.DateTime? End { get; set; }

            [JsonProperty("className")]
            public string ClassName { get; set; }

            [JsonIgnore]
            public int Count { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }
        }

        #endregion
    }
}
