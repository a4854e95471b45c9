namespace Gallerel.Agent.IBM.Abstractions;

using Microsoft.Extensions.Caching.Hybrid;

/// <summary>
/// Configuration for a cached entry.
/// </summary>
public class CacheEntryOptions
{
	/// <summary>
	/// Gets or sets the L2 (primary storage) cache expiration timeout.
	/// </summary>
	public TimeSpan? Expiration { get; set; }

	/// <summary>
	/// Gets or sets the L1 (local in-process) cache expiration.
	/// </summary>
	public TimeSpan? LocalCacheExpiration { get; set; }

	/// <summary>
	/// Gets or sets cache entry flags (e.g., DisableLocalCache, DisableDistributedCache).
	/// </summary>
	public HybridCacheEntryFlags? Flags { get; set; }

	/// <summary>
	/// Gets or sets tags to associate with this cached entry for later invalidation.
	/// </summary>
	public IList<string> Tags { get; set; } = new List<string>();
}
