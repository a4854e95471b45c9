/*
 * Carries the query options of a log points request and maps them to the service-side
 * LogPointsQuery. The paging fields default to -1 and the filters to null. ToLogPointsQuery copies
 * these values unchanged, so the service sees the same values the client left unset.
 * IncludeDeleted defaults to true.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    /// <summary>
    /// Log points query options.
    /// </summary>
    public class LogPointsQueryDto
    {
        /// <summary>
        /// The number of items to filter at maximum.
        /// </summary>
        public int NumberOfItems { get; set; } = -1;


        /// <summary>
        /// With this property, you can by-page the response of log messages.
        /// </summary>
        public int Page { get; set; } = -1;

        /// <summary>
        /// Free-text filter.
        /// </summary>
        public string? Filter { get; set; } = null;

        /// <summary>
        /// Direction filter.
        /// </summary>
        public int? Direction { get; set; } = null;

        /// <summary>
        /// Date or DateTime filter. Can be set independently.
        /// </summary>
        public DateTimeOffset? DateTimeStart { get; set; } = null;

        /// <summary>
        /// Date or DateTime filter. Can be set independently.
        /// </summary>
        public DateTimeOffset? DateTimeEnd { get; set; } = null;

        /// <summary>
        /// Sorting order. AscDatetime , DescDatetime
        /// </summary>
        public string? OrderBy { get; set; } = null;

        /// <summary>
        /// Should the query return log information for the deleted endpoint.
        /// </summary>
        public bool IncludeDeleted { get; set; } = true;

        /// <summary>
        /// Mapper to service class.
        /// </summary>
        public LogPointsQuery ToLogPointsQuery()
        {
            // Only the two timestamps are transformed: each DateTimeOffset becomes its UTC
            // DateTime, so 10:00 at offset +02:00 reaches the service as 08:00 UTC. A missing
            // bound stays null rather than becoming a default date.
            return new LogPointsQuery()
            {
                NumberOfItems = NumberOfItems,
                Page = Page,
                Filter = Filter,
                Direction = Direction,
                DateTimeStart = DateTimeStart == null ? null : DateTimeStart.Value.UtcDateTime,
                DateTimeEnd = DateTimeEnd == null ? null : DateTimeEnd.Value.UtcDateTime,
                OrderBy = OrderBy,
                IncludeDeleted = IncludeDeleted,
            };
        }
    }
}
