
using LazyCache;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Exposes the cached summary list of a controller so that actions which change
/// what the list shows can drop it.
/// </summary>
public interface IListCacheOwner
{
    /// <summary>The list cache of the controller/repository, or null when it has none.</summary>
    IAppCache? ListCache { get; }

    /// <summary>The key of the list cache; null when it has no cache.</summary>
    string? ListCacheKey { get; }
}
