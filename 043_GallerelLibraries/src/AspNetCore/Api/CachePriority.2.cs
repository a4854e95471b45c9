namespace Gallerel.Libraries.AspNetCore.Api;

/// <summary>
/// Specifies the priority for removal of cached items from HybridCache when system resources are low.
/// Maps to Microsoft.Extensions.Caching.Hybrid.HybridCacheEntryFlags.
/// </summary>
public enum CachePriority
{
    /// <summary>
    /// Normal priority - item can be removed during cache cleanup (default).
    /// </summary>
    Default = 0,

    /// <summary>
    /// Not removable - item will not be removed from memory, but may expire based on expiration time.
    /// </summary>
    NotRemovable = 1
}
