using LazyCache;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Keys and invalidation of cached C4 exports.
/// </summary>
public static class C4ExportCache
{
    /// <summary>
    /// Prefix of every cached export.
    /// </summary>
    public const string KeyPrefix = "c4export:";

    public const int CacheSeconds = 60;

    /// <summary>
    /// Svg and Png only, on purpose.
    /// </summary>
    private static readonly string[] CachedFormats = { "svg", "png" };

    /// <summary>
    /// Key("svg", 42) gives "c4export:svg:42". Formats must be the lowercase strings in
    /// CachedFormats, or InvalidateForDiagram will not remove them.
    /// </summary>
    public static string Key(string format, int diagramId) => $"{KeyPrefix}{format}:{diagramId}";

    /// <summary>
    /// Drops every export of the diagram, in every cached format.
    /// </summary>
    public static void InvalidateForDiagram(IAppCache cache, int diagramId)
    {
        // Keys for any format not listed in CachedFormats are left in the cache.
        foreach (var format in CachedFormats)
        {
            cache.Remove(Key(format, diagramId));
        }
    }
}
