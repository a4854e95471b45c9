/*
 * Decides whether one event or message is visible through a log view by turning the view's rules
 * into a single-item log search and asking whether anything matches. IsInLogViewAsync first builds
 * an equality filter on the message or event id with CreateEventFilter. BuildSearch then wraps
 * that filter with the view's restrictions and applies the view's repository selections through
 * LogViewSearchRestrictions. A null result from BuildSearch means the view's selections can match
 * nothing, and that is reported as false without running a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;

namespace Gallerel.WebAPICore.Services
{
    public class LogViewMessageAccess
    {
        private readonly LogViewSearchRestrictions _restrictions;
        private readonly LogSearchManager _logSearchManager;
        private readonly EventDetailManager _eventDetailManager;
        private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;

        public LogViewMessageAccess(
            LogViewSearchRestrictions restrictions,
            LogSearchManager logSearchManager,
            EventDetailManager eventDetailManager,
            MathematicalOperatorsManager mathematicalOperatorsManager)
        {
            _restrictions = restrictions;
            _logSearchManager = logSearchManager;
            _eventDetailManager = eventDetailManager;
            _mathematicalOperatorsManager = mathematicalOperatorsManager;
        }

        /// <summary>
        /// System-property views return true before any lookup, so an event filter is never built
        /// for them and missing ids are not rejected.
        /// </summary>
        public async Task<bool> IsInLogViewAsync(LogView logView, LogDatabase logDatabase, Guid? eventId = null, Guid? messageId = null)
        {
            if (logView.IsSystemProperty)
            {
                return true;
            }

            // CreateEventFilter runs first, so a call with neither id throws ArgumentException
            // before any search work.
            var searchParameters = BuildSearch(logView, logDatabase, CreateEventFilter(eventId, messageId));
            if (searchParameters == null)
            {
                return false;
            }

            // Only whether any row matches matters here; the row itself is not read.
            return await _logSearchManager.FlowSearchAnyAsync(searchParameters);
        }

        /// <summary>
        /// The window runs from a fixed early date to one year past now, so stored timestamps
        /// slightly ahead of the clock still fall inside it. One item on page one is enough for the
        /// existence check. The event filter sits in its own group, and CombineWithRestrictions
        /// puts the view restrictions beside it.
        /// </summary>
        public SearchParameters BuildSearch(LogView logView, LogDatabase logDatabase, Filter eventFilter)
        {
            var searchParameters = new SearchParameters
            {
                From = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                To = DateTime.UtcNow.AddYears(1),
                Page = 1,
                NumberOfItems = 1,
                CorrelationId = SequentialGuid.NewSequentialGuid(),
                LogDatabases = new List<LogDatabase> { logDatabase },
                FilterGroups = LogViewSearchRestrictions.CombineWithRestrictions(
                    _restrictions.GetRestrictions(logView),
                    new List<FilterGroup>
                    {
                        new()
                        {
                            Filters = new List<Filter>
                            {
                                eventFilter
                            }
                        }
                    })
            };

            // If any of the four selections is invalid, searchParameters is left without
            // repository lists and null is returned, which IsInLogViewAsync turns into false.
            if (!_restrictions.TryApplyRepositoryItems(logView, new FlowSearchJson(), searchParameters).IsValid)
            {
                return null;
            }

            return searchParameters;
        }

        public Filter CreateEventFilter(Guid? eventId, Guid? messageId)
        {
            EventDetail eventDetail;
            string value;

            // messageId takes precedence: with both ids set, only the MessageGuid detail is
            // filtered and eventId is ignored.
            if (messageId.HasValue)
            {
                eventDetail = _eventDetailManager.GetByName("MessageGuid");
                value = $"{messageId}";
            }
            else if (eventId.HasValue)
            {
                eventDetail = _eventDetailManager.GetByName("EventId");
                value = $"{eventId}";
            }
            else
            {
                throw new ArgumentException("Parameter eventId or messageId must be set");
            }

            // The operator is looked up per data type, so the "=" row must exist exactly once for
            // this detail's type; Single throws if there are zero or several matches.
            var dataType = eventDetail.GetKnownSearchFieldDataType();

            return new Filter
            {
                FilterType = FilterType.EventDetail,
                EventDetailId = eventDetail.EventDetailId,
                MathematicalOperatorId = _mathematicalOperatorsManager
                    .GetAll()
                    .Single(mo => mo.SearchFieldDataTypeId == (int)dataType && mo.DisplayName == "=")
                    .MathematicalOperatorId,
                Value = value
            };
        }
    }
}
