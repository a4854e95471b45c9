/*
 * Holds Page and PageSize as a caller gave them. Clamp returns usable values: Page 0 and PageSize
 * 500 with a maximum of 100 become (1, 100).
 */
namespace Gallerel.Agent.NonEvents.Models.Requests;

/// <summary>
/// Shared paging contract for the ACK/NAK requests.
/// </summary>
public record AckNakPageRequest(int Page, int PageSize)
{
    /// <summary>
    /// PageSize 0 makes Clamp substitute the default size, so this yields page 1 at the default
    /// size.
    /// </summary>
    public static AckNakPageRequest FirstPage { get; } = new(1, 0);

    /// <summary>
    /// Clamps caller supplied page input to known good values, so user error returns a valid
    /// empty or clamped result instead of an unknown error.
    /// </summary>
    public (int Page, int PageSize) Clamp(int defaultPageSize, int maxPageSize) =>
    (
        Page < 1 ? 1 : Page,
        PageSize < 1 ? defaultPageSize : Math.Min(PageSize, maxPageSize)
    );
}
