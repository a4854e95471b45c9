namespace Gallerel.Agent.IBM.Abstractions;

/// <summary>
/// Abstracts caching operations so controllers and consumers do not depend on a specific caching implementation.
/// </summary>
public interface ICacheService
{
	/// <summary>
	/// Gets a value from cache or creates it using the provided factory.
	/// </summary>
	/// <typeparam name="T">The type of the cached value.</typeparam>
	/// <param name="key">The cache key.</param>
	/// <param name="factory">Factory to create the value if not in cache.</param>
	/// <param name="options">Optional cache entry options.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>A value task containing the cached or newly created value.</returns>
	ValueTask<T> GetOrCreateAsync<T>(
		string key,
		Func<CancellationToken, ValueTask<T>> factory,
		CacheEntryOptions? options = null,
		CancellationToken token = default);

	/// <summary>
	/// Sets a value in the cache with the provided options.
	/// </summary>
	/// <typeparam name="T">The type of the value to cache.</typeparam>
	/// <param name="key">The cache key.</param>
	/// <param name="value">The value to cache.</param>
	/// <param name="options">Optional cache entry options.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>A value task.</returns>
	ValueTask SetAsync<T>(
		string key,
		T value,
		CacheEntryOptions? options = null,
		CancellationToken token = default);

	/// <summary>
	/// Removes a cached value by key.
	/// </summary>
	/// <param name="key">The cache key to remove.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>A value task.</returns>
	ValueTask RemoveAsync(string key, CancellationToken token = default);

	/// <summary>
	/// Removes all cached values associated with a tag.
	/// </summary>
	/// <param name="tag">The tag to invalidate.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>A value task.</returns>
	ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
