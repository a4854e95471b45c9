/*
 * Adapts the project's caching abstraction to HybridCache by forwarding each call to the injected
 * instance. GetOrCreateAsync and SetAsync first pass their options through ConvertOptions, which
 * yields native entry options plus a tag list, and then hand both to HybridCache. RemoveAsync and
 * RemoveByTagAsync pass their arguments straight through.
 */
namespace Gallerel.Agent.IBM.Services;

using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Agent.IBM.Abstractions;

/// <summary>
/// Implements ICacheService using HybridCache as the backing cache provider.
/// </summary>
public sealed class HybridCacheService : ICacheService
{
	private readonly HybridCache _hybridCache;

	/// <summary>
	/// Initializes a new instance of the <see cref="HybridCacheService"/> class.
	/// </summary>
	/// <param name="hybridCache">The underlying HybridCache instance.</param>
	public HybridCacheService(HybridCache hybridCache)
	{
		this._hybridCache = hybridCache;
	}

	/// <inheritdoc />
	public async ValueTask<T> GetOrCreateAsync<T>(
		string key,
		Func<CancellationToken, ValueTask<T>> factory,
		Gallerel.Agent.IBM.Abstractions.CacheEntryOptions? options = null,
		CancellationToken token = default)
	{
		(HybridCacheEntryOptions? entryOptions, IList<string>? tags) = ConvertOptions(options);

		// The factory is wrapped in a lambda so that HybridCache's cancellation token reaches it
		// only when a value has to be created.
		var result = await _hybridCache.GetOrCreateAsync(
			key,
			ct => factory(ct),
			entryOptions,
			tags,
			token);

		return result;
	}

	/// <inheritdoc />
	public async ValueTask SetAsync<T>(
		string key,
		T value,
		Gallerel.Agent.IBM.Abstractions.CacheEntryOptions? options = null,
		CancellationToken token = default)
	{
		(HybridCacheEntryOptions? entryOptions, IList<string>? tags) = ConvertOptions(options);

		await _hybridCache.SetAsync(key, value, entryOptions, tags, token);
	}

	/// <inheritdoc />
	public async ValueTask RemoveAsync(string key, CancellationToken token = default)
	{
		await _hybridCache.RemoveAsync(key, token);
	}

	/// <inheritdoc />
	public async ValueTask RemoveByTagAsync(string tag, CancellationToken token = default)
	{
		await _hybridCache.RemoveByTagAsync(tag, token);
	}

	/// <summary>
	/// Converts our abstraction options to HybridCache-native options.
	/// </summary>
	private static (HybridCacheEntryOptions?, IList<string>?) ConvertOptions(Gallerel.Agent.IBM.Abstractions.CacheEntryOptions? options)
	{
		// With no options, both values are null, so HybridCache falls back to its own default
		// entry settings and attaches no tags.
		if (options == null)
		{
			return (null, null);
		}

		var entryOptions = new HybridCacheEntryOptions
		{
			Expiration = options.Expiration,
			LocalCacheExpiration = options.LocalCacheExpiration,
			Flags = options.Flags
		};

		// The caller's tag list is passed on as is, and the default empty list means no tags.
		return (entryOptions, options.Tags);
	}
}
