namespace Gallerel.Libraries.AspNetCore.Api;
/// <summary>
/// Defines the eviction priority for cached entries.
/// </summary>
/// <remarks>
/// Member names are deliberately provider-agnostic so the call-site vocabulary doesn't leak
/// the underlying cache provider and a future additional implementation can be swapped in without
/// re-touching every call-site. The current default implementation is
/// <c>Microsoft.Extensions.Caching.Hybrid</c>.
/// </remarks>
public enum CachePriority
{
    /// <summary>
    /// Standard priority - entry may be evicted under memory pressure.
    /// </summary>
    Default,

    /// <summary>
    /// Never removed - evicted only on explicit key invalidation. Use for correctness-critical
    /// entries (DbContext factory, secrets, JWT signing keys) where eviction means a request
    /// fails - not just slows.
    /// </summary>
    NotRemovable,

    /// <summary>Name used by older callers for <see cref="NotRemovable"/>.</summary>
    NeverRemove = NotRemovable,
}
