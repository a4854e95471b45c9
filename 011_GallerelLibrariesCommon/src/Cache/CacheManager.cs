using System.Collections.Concurrent;
using System.Runtime.Caching;

namespace Gallerel.Libraries.Common.Cache;

/// <summary>
/// One in-memory cache per name (callers use a connection string or a class name), shared by the
/// whole process.
/// </summary>
public sealed class CacheManager
{
	private readonly ConcurrentDictionary<string, MemoryCache> _caches = new();

	private CacheManager()
	{ }

	public static CacheManager Instance { get; } = new();

	/// <summary>
	/// The cache for the name, made on first use. The name is only the key: a connection string
	/// never becomes the MemoryCache's own name.
	/// </summary>
	public MemoryCache GetCache(string name)
	{
		return _caches.GetOrAdd(name, _ => new MemoryCache(nameof(CacheManager)));
	}
}
