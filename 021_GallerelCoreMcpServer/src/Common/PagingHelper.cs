/*
 * Clamps take into 1..200 (defaulting non-positive values to 50) and raises negative skip to 0,
 * e.g. take 0 → 50, take 500 → 200, skip -5 → 0.
 */
namespace Gallerel.Core.McpServer.Common;

/// <summary>
/// Centralises take/skip normalisation for every paged MCP read tool. Keeps the defaults
/// + the max in one place so tools can consume take/skip directly without fanning out the
/// same defaulting logic across every Manager method.
/// </summary>
internal static class PagingHelper
{
    public const int DefaultPageSize = 50;
    public const int MaxPageSize = 200;

    /// <summary>
    /// Callers can pass their own defaultTake and maxTake; skip has no upper bound and is returned
    /// unchanged when non-negative.
    /// </summary>
    public static (int Take, int Skip) Normalize(
        int take,
        int skip,
        int defaultTake = DefaultPageSize,
        int maxTake = MaxPageSize)
    {
        if (take <= 0) take = defaultTake;
        if (take > maxTake) take = maxTake;
        if (skip < 0) skip = 0;
        return (take, skip);
    }
}
