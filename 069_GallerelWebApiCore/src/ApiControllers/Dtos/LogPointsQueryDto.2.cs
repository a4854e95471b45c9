/*
 * Carries log-point query parameters from an API request and copies them into the library's
 * LogPointsQuery model through ToLogPointsQuery, converting the optional date bounds on the way.
 */
using System;

namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    public class LogPointsQueryDto
    {
        /// <summary>
        /// Stays -1 when the request does not set it, and ToLogPointsQuery passes it through
        /// unchanged, as it does Page.
        /// </summary>
        public int NumberOfItems { get; set; } = -1;
        public int Page { get; set; } = -1;
        public string Filter { get; set; }
        public int? Direction { get; set; }
        public bool IncludeDeleted { get; set; } = true;
        public DateTimeOffset? DateTimeStart { get; set; }
        public DateTimeOffset? DateTimeEnd { get; set; }
        public string OrderBy { get; set; }

        /// <summary>
        /// A null date bound stays null, and a set bound becomes its UTC DateTime, so the caller's
        /// offset is not kept in the result.
        /// </summary>
        public Gallerel.Libraries.Model.Config.LogPointsQuery ToLogPointsQuery()
        {
            return new Gallerel.Libraries.Model.Config.LogPointsQuery
            {
                NumberOfItems = NumberOfItems,
                Page = Page,
                Filter = Filter,
                Direction = Direction,
                IncludeDeleted = IncludeDeleted,
                DateTimeStart = DateTimeStart?.UtcDateTime,
                DateTimeEnd = DateTimeEnd?.UtcDateTime,
                OrderBy = OrderBy
            };
        }
    }
}
