/*
 * Holds an optional date range and entry cap; each value may be left unset.
 */
namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Client-supplied evidence bounds.
/// </summary>
public sealed class BizTalkRuntimeEvidenceBoundsDto
{
    public DateTimeOffset? FromDate { get; set; }
    public DateTimeOffset? ToDate { get; set; }
    public int? MaxEntries { get; set; }
}
