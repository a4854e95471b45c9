/*
 * Keeps one tag string per integer source id in a concurrent dictionary that all instance methods
 * share, so callers on different threads always see whole entries. Setting a tag replaces any
 * earlier one, reading a missing id yields null, and removing a missing id does nothing.
 */
using System.Collections.Concurrent;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Provides methods and properties for managing and retrieving ETags associated with source identifiers in a
/// thread-safe manner.
/// </summary>
/// <remarks>SourceETagHelper enables storage, update, and removal of ETag values by source ID, ensuring that each
/// source ID is uniquely associated with a single ETag value. All operations are safe for concurrent use by multiple
/// threads. This class is typically used to manage optimistic concurrency for HTTP resources by tracking current ETags
/// for sources.</remarks>
public class SourceETagHelper
{
    /// <summary>
    /// Keyed by source id, each id maps to at most one tag: the latest one set.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _sourceETags = new();

    /// <summary>
    /// Retrieves the e-tag associated with the specified source identifier.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source for which to retrieve the e-tag.</param>
    /// <returns>The e-tag string if a value exists for the specified source identifier; otherwise, <see langword="null"/>.</returns>
    public string GetETag(int sourceId)
    {
        // A single lookup avoids a race between checking for the key and reading its value.
        if (!this._sourceETags.TryGetValue(sourceId, out var eTag))
        {
            return null;
        }
        return eTag;
    }

    /// <summary>
    /// Associates an ETag value with the specified source identifier.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to associate with the ETag.</param>
    /// <param name="eTag">The ETag value to associate with the source.</param>
    public void SetETag(int sourceId, string eTag)
    {
        // The update delegate ignores the old value, so the last writer wins; for example, setting
        // "a" and then "b" for id 3 leaves "b".
        this._sourceETags.AddOrUpdate(sourceId, eTag, (key, oldValue) => eTag);
    }

    /// <summary>
    /// Removes the e-tag associated with the specified source identifier from the collection.
    /// </summary>
    /// <remarks>If the specified source identifier does not exist in the collection, no action is taken.
    /// This method is thread-safe.</remarks>
    /// <param name="sourceId">The unique identifier of the source whose e-tag should be removed.</param>
    public void RemoveETag(int sourceId)
    {
        // The result is discarded because a missing id is not an error.
        _ = this._sourceETags.TryRemove(sourceId, out _);
    }
}
