/*
 * Projects a logged acknowledgement group into correlation events, keeps each projected event's
 * source entry, and splits the group around the view's clear time. Project asks SplitOf where the
 * group sits. Only a straddling group is cut into pre-clear events and a post-clear group. Every
 * projection on either side writes into one identity-keyed map, which AckNakProjectedGroup later
 * uses to answer SourceOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

namespace Gallerel.Agent.NonEvents.Services
{
    internal sealed class AckNakProjectedGroup
    {
        /// <summary>
        /// Keyed by instance identity, so lookups need the exact projected objects; a missing one
        /// makes SourceOf throw KeyNotFoundException.
        /// </summary>
        private readonly IReadOnlyDictionary<AckNakCorrelationEvent, FlowSearchResultEvent> _sources;

        public AckNakProjectedGroup(
            AckNakReportGroup source,
            AckNakCorrelationGroup group,
            IReadOnlyList<AckNakCorrelationEvent> preClearEvents,
            ClearTimeSplit split,
            IReadOnlyDictionary<AckNakCorrelationEvent, FlowSearchResultEvent> sources,
            bool beyondMonitoredGroups = false)
        {
            this.Source = source;
            this.Group = group;
            this.PreClearEvents = preClearEvents;
            this.Split = split;
            this._sources = sources;
            this.BeyondMonitoredGroups = beyondMonitoredGroups;
        }

        public bool BeyondMonitoredGroups { get; }

        public AckNakReportGroup Source { get; }

        public AckNakCorrelationGroup Group { get; }

        /// <summary>
        /// Empty unless Split is Straddling; then holds events strictly before the clear time,
        /// oldest first, while Group holds the rest.
        /// </summary>
        public IReadOnlyList<AckNakCorrelationEvent> PreClearEvents { get; }

        public ClearTimeSplit Split { get; }

        public FlowSearchResultEvent SourceOf(AckNakCorrelationEvent logEvent) => this._sources[logEvent];
    }

    internal static class AckNakReportGroupProjection
    {
        public static AckNakProjectedGroup Project(
            AckNackView view,
            AckNakReportGroup group,
            IReadOnlyDictionary<int, string> searchFieldNames,
            AckNakReportGroup postClear = null,
            bool beyondMonitoredGroups = false)
        {
            // One map shared by every ProjectTracked call below, so SourceOf covers both sides of
            // the split; identity keys keep two equal-looking events apart.
            var sources = new Dictionary<AckNakCorrelationEvent, FlowSearchResultEvent>(ReferenceEqualityComparer.Instance);
            var split = SplitOf(view, group);

            if (split != ClearTimeSplit.Straddling)
            {
                var events = ProjectTracked(group.Events, searchFieldNames, sources);
                // Not straddling: the whole group is projected as it is, and nothing counts as
                // pre-clear.
                return new AckNakProjectedGroup(group, CreateGroup(group, events), [], split, sources, beyondMonitoredGroups);
            }

            // Straddling is returned only when a clear time exists, so the value is present here.
            var clear = view.ClearDateTimeUTC!.Value;
            var preClear = ProjectTracked(
                group.Events.Where(logEvent => logEvent.LogDateTime < clear).OrderBy(logEvent => logEvent.LogDateTime).ToList(),
                searchFieldNames,
                sources);

            AckNakCorrelationGroup postClearGroup;
            if (postClear != null)
            {
                // A supplied postClear group takes precedence over filtering this group's own
                // events, and its events are projected as given.
                postClearGroup = CreateGroup(postClear, ProjectTracked(postClear.Events, searchFieldNames, sources));
            }
            else
            {
                // Uses >= so an event logged exactly at the clear time lands after it and never in
                // both halves; unlike the pre-clear side, input order is kept.
                var postClearLogEvents = group.Events.Where(logEvent => logEvent.LogDateTime >= clear).ToList();
                postClearGroup = CreateGroup(
                    new AckNakReportGroup(group.Values, postClearLogEvents, GroupValues: group.GroupValues),
                    ProjectTracked(postClearLogEvents, searchFieldNames, sources));
            }

            return new AckNakProjectedGroup(group, postClearGroup, preClear, split, sources, beyondMonitoredGroups);
        }

        /// <summary>
        /// Falls back to a one-element list holding Values when no GroupValues were given.
        /// </summary>
        public static IReadOnlyList<string> GroupValuesOf(AckNakReportGroup group) => group.GroupValues ?? new[] { group.Values };

        /// <summary>
        /// Example with clear at 10:00: no clear time gives None; a last event the classifier
        /// places before 10:00 gives WhollyBefore; otherwise a first event at 09:00 gives
        /// Straddling, while a first event at 10:00 or later gives None.
        /// </summary>
        public static ClearTimeSplit SplitOf(AckNackView view, AckNakReportGroup group)
        {
            if (!view.ClearDateTimeUTC.HasValue)
            {
                return ClearTimeSplit.None;
            }

            var clear = view.ClearDateTimeUTC.Value;
            var last = LastLogDateTimeOf(group);
            if (AckNakSegmentedGroupClassifier.PredatesClearTime(view, last))
            {
                return ClearTimeSplit.WhollyBefore;
            }

            var first = FirstLogDateTimeOf(group);
            return first.HasValue && first.Value < clear ? ClearTimeSplit.Straddling : ClearTimeSplit.None;
        }

        private static AckNakCorrelationGroup CreateGroup(AckNakReportGroup group, IReadOnlyList<AckNakCorrelationEvent> events)
        {
            // EventCount prefers the group's own reported count over the number of projected
            // events, and both time bounds come from the source group, not from the projected
            // events.
            return new AckNakCorrelationGroup
            {
                Values = GroupValuesOf(group),
                EventCount = group.EventCount ?? events.Count,
                FirstLogDateTime = FirstLogDateTimeOf(group),
                LastLogDateTime = LastLogDateTimeOf(group),
                Events = events
            };
        }

        /// <summary>
        /// A stored bound wins; otherwise it is taken from the events, and it is null when there
        /// are none.
        /// </summary>
        private static DateTimeOffset? FirstLogDateTimeOf(AckNakReportGroup group) =>
            group.FirstLogDateTime ?? (group.Events.Count > 0 ? group.Events.Min(logEvent => logEvent.LogDateTime) : null);

        private static DateTimeOffset? LastLogDateTimeOf(AckNakReportGroup group) =>
            group.LastLogDateTime ?? (group.Events.Count > 0 ? group.Events.Max(logEvent => logEvent.LogDateTime) : null);

        private static IReadOnlyList<AckNakCorrelationEvent> ProjectTracked(
            List<FlowSearchResultEvent> events,
            IReadOnlyDictionary<int, string> searchFieldNames,
            Dictionary<AckNakCorrelationEvent, FlowSearchResultEvent> sources)
        {
            var projected = AckNakQueryHelper.ProjectEvents(events, searchFieldNames);
            // Pairs outputs with inputs by index, so this relies on ProjectEvents returning one
            // event per input in the same order.
            for (var i = 0; i < projected.Count; i++)
            {
                sources[projected[i]] = events[i];
            }
            return projected;
        }
    }
}
