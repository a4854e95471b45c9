/*
 * Carries filter, direction, time-range, ordering and paging options for a log point lookup;
 * NumberOfItems and Page default to -1 and IncludeDeleted defaults to true.
 */
namespace Gallerel.Libraries.Model.Config;
#nullable disable

public class LogPointsQuery
{
    public string Filter { get; set; }

    public int? Direction { get; set; }

    public DateTime? DateTimeStart { get; set; }

    public DateTime? DateTimeEnd { get; set; }

    public string OrderBy { get; set; }

    public int NumberOfItems { get; set; } = -1;

    public int Page { get; set; } = -1;

    public bool IncludeDeleted { get; set; } = true;
}
