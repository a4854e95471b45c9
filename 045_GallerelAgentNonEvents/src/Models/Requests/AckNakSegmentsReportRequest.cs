namespace Gallerel.Agent.NonEvents.Models.Requests;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Segments-report page or filter request. The zero default requests the shared default page size.
/// </summary>
/// <param name="Page">One-based current page.</param>
/// <param name="PageSize">Rows per page.</param>
/// <param name="Filter">Selected status filter; <see langword="null"/> or <c>all</c> shows every group.</param>
/// <param name="Mode">Selected presentation; <see langword="null"/>, invalid values and <c>timeline</c> show timeline.</param>
/// <param name="Refresh">Whether a fresh evaluation is requested.</param>
public sealed record AckNakSegmentsReportRequest(
    int Page,
    int PageSize,
    string Filter = null,
    string Mode = null,
    bool Refresh = false) : AckNakPageRequest(Page, PageSize)
{
    /// <summary>Shared all-groups filter value.</summary>
    public const string AllFilter = "all";

    /// <summary>Shared timeline presentation value.</summary>
    public const string TimelineMode = "timeline";

    /// <summary>Shared descending-volume presentation value.</summary>
    public const string SegmentsMode = "segments";

    /// <summary>First page with the default page size.</summary>
    public static AckNakSegmentsReportRequest FirstPage { get; } = new(1, 0);

    /// <summary>Known persisted filter keys in visual navigation order.</summary>
    public static IReadOnlyList<string> FilterKeys { get; } = [AllFilter, "ok", "late", "missing"];

    /// <summary>Normalized filter key, defaulting unknown values to <c>all</c>.</summary>
    public string FilterKey => FilterKeys.FirstOrDefault(key => string.Equals(key, Filter?.Trim(), System.StringComparison.OrdinalIgnoreCase)) ?? AllFilter;

    /// <summary>Normalized mode key, defaulting only absent or unknown values to <c>timeline</c>.</summary>
    public string ModeKey => string.Equals(Mode?.Trim(), SegmentsMode, System.StringComparison.OrdinalIgnoreCase) ? SegmentsMode : TimelineMode;
}
