using System.Collections.Concurrent;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;

namespace Gallerel.Libraries.Common.Cache;

/// <summary>
/// One in-memory cache per name (callers use a connection string or a class name), shared by the
/// whole process.
/// </summary>
public sealed class CacheManager
{
	private readonly ConcurrentDictionary<string, KeyedMemoryCacheProvider> _caches = new();

	private CacheManager()
	{ }

	public static CacheManager Instance { get; } = new();

	/// <summary>
	/// The cache for the name, made on first use. The name is only the key: a connection string
	/// never becomes the MemoryCache's own name.
	/// </summary>
	public KeyedMemoryCacheProvider GetCache(string name)
	{
		return _caches.GetOrAdd(name, _ => new KeyedMemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
	}
}

/// <summary>
/// LazyCache's provider over a memory cache whose keys can be listed (for prefix invalidation).
/// </summary>
public sealed class KeyedMemoryCacheProvider(MemoryCache cache) : MemoryCacheProvider(cache)
{
	public IEnumerable<string> Keys => cache.Keys.OfType<string>();
}
