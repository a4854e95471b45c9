/*
 * Builds the log-search statistics rows and serves the flow and event-detail pages for a log view.
 * SetStatistics runs on a filled search model: it reads totals from the search response headers
 * and from the grouped or lazily grouped results, and adds readable min/max/average rows to
 * model.Statistics. ViewFlow starts one event lookup per posted event item together with the log
 * view lookup. It awaits the event lookups only once the log view allows searching. ViewDetails
 * loads a single event through GetFlowEventViewModel and counts its visible search field values
 * for the view.
 */
#nullable disable
#pragma warning disable IDE0074, IDE0039, IDE0300, CS4014, CS9113, CS0169, CS0219, CS0414, CS8981, CA1416, CA1418
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class LogController : Controller
    {
        private static void SetStatistics(Task<Libraries.Authorization.Model.ApiCollectionAndHeaders> searchResultTask, FlowSearchResultViewModel model, Libraries.Models.Generic.Api.Collection_Json.Pagination numberOfSearchResults)
        {
            // Reading Result waits for the task if it has not finished. Only the first header
            // value is parsed, and if the header is absent or not a number, TotalEventsCount keeps
            // whatever value it had before.
            if (searchResultTask.Result.Headers.TryGetValues("X-Total-Number-Of-Events", out var totalValues) 
                && long.TryParse(totalValues.FirstOrDefault(), out long totalEvents))
            {
                model.TotalEventsCount = (long)totalEvents;
            }

            // The list is reset on every call, so a model with no groups ends up with an empty
            // statistics list rather than rows left over from before.
            model.Statistics = [];

            if ((model.SearchResultGroupBy != null && model.SearchResultGroupBy.Count > 0) ||
                (model.SearchResultLazyGroupBy != null && model.SearchResultLazyGroupBy.Count > 0))
            {
                long totalCount = 0L;
                long minCount = 0L;
                long maxCount = 0L;

                TimeSpan elapsesTime = TimeSpan.Zero;
                long spanCount = 0L;
                // These start at the opposite extremes so that the first real span replaces them.
                // If either is still at its start value after both loops, no group had a span and
                // the row shows "N/A".
                TimeSpan elapsesTimeMin = TimeSpan.MaxValue;
                TimeSpan elapsesTimeMax = TimeSpan.MinValue;

                if (model.SearchResultGroupBy != null)
                {
                    // For example, groups holding 1, 3 and 5 events give a total of 9, a min of 1
                    // and a max of 5.
                    totalCount = (long)model.SearchResultGroupBy.Sum(sr => sr.Events.Count);
                    minCount = (long)model.SearchResultGroupBy.Min(sr => sr.Events.Count);
                    maxCount = (long)model.SearchResultGroupBy.Max(sr => sr.Events.Count);

                    foreach (FlowSearchResultGroupBy group in model.SearchResultGroupBy)
                    {
                        // A group with a single event has no time span, so it is left out of the
                        // span sum, the span count and the min/max.
                        if (group.Events.Count > 1)
                        {
                            TimeSpan timeDiff = GetTimeDiffrence(group);

                            elapsesTime = elapsesTime.Add(timeDiff);
                            spanCount++;

                            if (timeDiff < elapsesTimeMin)
                            {
                                elapsesTimeMin = timeDiff;
                            }

                            if (timeDiff > elapsesTimeMax)
                            {
                                elapsesTimeMax = timeDiff;
                            }
                        }
                    }
                }

                if (model.SearchResultLazyGroupBy != null)
                {
                    // When both lists are set, these counts replace the ones taken from
                    // SearchResultGroupBy, while the spans from both lists keep adding up in the
                    // shared accumulators.
                    totalCount = (long)model.SearchResultLazyGroupBy.Sum(sr => sr.NumberOfEvents);
                    minCount = (long)model.SearchResultLazyGroupBy.Min(sr => sr.NumberOfEvents);
                    maxCount = (long)model.SearchResultLazyGroupBy.Max(sr => sr.NumberOfEvents);

                    foreach (FlowSearchResultLazyGroupBy lazyGroup in model.SearchResultLazyGroupBy)
                    {
                        if (lazyGroup.NumberOfEvents > 1)
                        {
                            // Lazy groups carry their first and last timestamps directly, so the
                            // span is taken from those without scanning individual events.
                            TimeSpan timeDiff = lazyGroup.LastLogDateTime - lazyGroup.FirstLogDateTime;

                            elapsesTime = elapsesTime.Add(timeDiff);
                            spanCount++;

                            if (timeDiff < elapsesTimeMin)
                            {
                                elapsesTimeMin = timeDiff;
                            }

                            if (timeDiff > elapsesTimeMax)
                            {
                                elapsesTimeMax = timeDiff;
                            }
                        }
                    }
                }

                // Avg divides the summed group spans by the number of groups that have a span. For
                // example, spans of 10 s and 20 s give 30 s / 2 = 15 s.
                model.Statistics.Add(new FlowSearchStatisticViewModel
                {
                    Name = "Elapsed Time on this page",
                    Min = elapsesTimeMin != TimeSpan.MaxValue ? Libraries.Common.Generic.TimeSpans.ToReadableString(elapsesTimeMin) : "N/A",
                    Max = elapsesTimeMax != TimeSpan.MinValue ? Libraries.Common.Generic.TimeSpans.ToReadableString(elapsesTimeMax) : "N/A",
                    Avg = spanCount != 0 ? Libraries.Common.Generic.TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(elapsesTime.TotalMilliseconds / spanCount)) : "N/A",
                });

                // Avg is the page total divided by model.Count and rounded to one decimal, so 9
                // events over a count of 3 shows "3".
                model.Statistics.Add(new FlowSearchStatisticViewModel
                {
                    Name = "Events per Group on this page",
                    Min = minCount.ToString(),
                    Max = maxCount.ToString(),


                    Avg = $"{Math.Round((double)totalCount / (double)model.Count, 1)}",
                });

                // These stay null when the matching response header is missing or cannot be
                // parsed, which makes the "Events per Group" row show "N/A" for them.
                long? maxNumberOfEvents = null;
                long? minNumberOfEvents = null;

                if (searchResultTask.Result.Headers.TryGetValues("X-Max-Number-Of-Events-Per-Group", out var maxValues) 
                    && long.TryParse(maxValues.FirstOrDefault(), out long maxEvt))
                {
                    maxNumberOfEvents = maxEvt;
                }

                if (searchResultTask.Result.Headers.TryGetValues("X-Min-Number-Of-Events-Per-Group", out var minValues) 
                    && long.TryParse(minValues.FirstOrDefault(), out long minEvt))
                {
                    minNumberOfEvents = minEvt;
                }

                // Avg here uses the header-based TotalEventsCount over TotalNumberOfItemsAvailable
                // from the pagination. For example, 250 events over 30 items gives 8.333…, which
                // rounds to 8.3.
                model.Statistics.Add(new FlowSearchStatisticViewModel
                {
                    Name = "Events per Group",
                    Min = minNumberOfEvents.HasValue ? minNumberOfEvents.ToString() : "N/A",
                    Max = maxNumberOfEvents.HasValue ? maxNumberOfEvents.ToString() : "N/A",
                    Avg = $"{Math.Round((double)model.TotalEventsCount / (double)numberOfSearchResults.TotalNumberOfItemsAvailable, 1)}",
                });

                if (model.SearchResultGroupBy != null || model.SearchResultLazyGroupBy != null)
                {
                    GroupCountFilter groupCountFilter = model.GroupCountFilter;

                    // The filter row is added only when at least one bound is non-zero, so From 2
                    // with To 0 is shown as "2" and "0" with an empty Avg.
                    if (groupCountFilter.From != 0 || groupCountFilter.To != 0)
                    {
                        model.Statistics.Add(new FlowSearchStatisticViewModel
                        {
                            Name = "Group count filter",
                            Min = groupCountFilter.From.ToString(),
                            Max = groupCountFilter.To.ToString(),
                            Avg = ""
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Takes the latest LogDateTime minus the earliest. DateTimeOffset subtraction compares UTC
        /// instants, so events logged with different offsets still give the real elapsed time.
        /// SetStatistics calls it only for groups with more than one event, and Min on an empty
        /// Events list would throw.
        /// </summary>
        public static TimeSpan GetTimeDiffrence(FlowSearchResultGroupBy group)
        {
            DateTimeOffset min = group.Events.Min(e => e.LogDateTime);
            DateTimeOffset max = group.Events.Max(e => e.LogDateTime);

            TimeSpan diff = max.Subtract(min);

            return diff;
        }
        /// <summary>
        ///     Returns all filters in the filter groups, including nested groups.
        /// </summary>
        private List<FlowSearchFilter> FilterRecursive(List<FlowSearchFilterGroup> filterGroups)
        {
            List<FlowSearchFilter> result = [];

            if (filterGroups is not null)
            {
                // The walk is depth first, and each group's own filters come before those of its
                // nested groups. For example, a group with filter A and a child group with filter
                // B yields [A, B]. Null Filters or FilterGroups are skipped, so a null input gives
                // an empty list.
                foreach (FlowSearchFilterGroup subGroup in filterGroups)
                {
                    if (subGroup.Filters is not null)
                    {
                        result.AddRange(subGroup.Filters);
                    }

                    if (subGroup.FilterGroups is not null)
                    {
                        result.AddRange(this.FilterRecursive(subGroup.FilterGroups));
                    }
                }
            }

            return result;
        }

        public async Task<ActionResult> ViewFlow(int logViewId, string events)
        {
            // events is a JSON array of event items posted by the caller. Each item supplies the
            // EventId and LogDatabaseId for one FlowEvent lookup.
            List<EventItem> flowViewModel = JsonConvert.DeserializeObject<List<EventItem>>(events);

            Task<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> logViewTask = this._getDataService.GetDataInApiCollection($"api/logViews/{logViewId}");

            List<Task<Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> eventTasks = [];

            foreach (EventItem eventItem in flowViewModel)
            {
                // The event lookups are started here, before the permission check, so that they
                // run at the same time as the log view request.
                Task<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> eventAfterSearchTask = this._getDataService.GetDataInApiCollection($"api/Search/FlowEvent?eventId={eventItem.EventId}&logViewId={logViewId}&logDatabaseId={eventItem.LogDatabaseId}");

                eventTasks.Add(eventAfterSearchTask);
            }

            // Only the log view is awaited at this point, because its permissions decide whether
            // the event results are used at all.
            await Task.WhenAll(logViewTask);

            LogView logView = logViewTask.Result.ToObject<LogView>();

            if (logView.IsPermitted(PermissionObjectTypes.SearchThisLogView))
            {
                await Task.WhenAll(eventTasks);

                ViewFlowViewModel model = new();

                // Iterating eventTasks in insertion order keeps model.Events in the same order as
                // the posted events.
                foreach (Task<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> task in eventTasks)
                {
                    Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent = task.Result.ToObject<Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent>();

                    model.Events.Add(flowEvent);
                }

                ViewBag.logViewId = logViewId;

                return View(model);
            }
            else
            {
                // When SearchThisLogView is not permitted, the event lookups are never awaited and
                // their results are not shown.
                return this.UnauthorizedToAccessThisLogView(logViewId);
            }
        }

        public async Task<ActionResult> ViewDetails(int logViewId, Guid eventId, int logDatabaseId)
        {
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
            // These ids are put on the ViewBag before the try block, so they are set for the
            // detail view.
            ViewBag.eventId = eventId;
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
            ViewBag.logViewId = logViewId;
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
            ViewBag.logDatabaseId = logDatabaseId;
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer

            try
            {
                // Any exception from this load or from the field counting below ends in the catch,
                // which shows the ViewDetailsNoEvent partial instead of the detail view.
                FlowEventViewModel flowEvent = await this.GetFlowEventViewModel(logViewId, eventId, logDatabaseId);

                // If summary does not have any data, then we don't want to show it.
                if (flowEvent.FlowEvent.EventDetailsSearchFields == null || flowEvent.FlowEvent.EventDetailsSearchFields.Count == 0)
                {
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
                    ViewBag.additionalFieldsActive = "active";
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
                    ViewBag.VisibleSearchFieldValues = 0;
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
                }
                else
                {
#pragma warning disable ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
                    // Sums TotalNumberOfSearchFieldValues over the fields flagged neither Hidden
                    // nor Protected. For example, fields with 3 (no flags), 2 (Hidden) and 4
                    // (Protected) values give 3.
                    ViewBag.VisibleSearchFieldValues = flowEvent.FlowEvent.EventDetailsSearchFields
                        .Where(sf => !sf.SearchFieldState.HasFlag(Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldState.Hidden)
                            && !sf.SearchFieldState.HasFlag(Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldState.Protected))
                        .Sum(sf => sf.TotalNumberOfSearchFieldValues);
#pragma warning restore ASP0019 // Suggest using IHeaderDictionary.Append or the indexer
                }
                return View(flowEvent);
            }
            catch
            {
                // The catch takes every exception type and drops its details, so a missing event
                // and a failed request both produce this partial.
                return PartialView("ViewDetailsNoEvent");
            }
        }
    }
}
