using System.Collections.Concurrent;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Thread-safe store of the last ETag per source id. GetETag returns null when none is stored.
/// </summary>
public class SourceETagHelper
{
    // Store ETags per source ID
    private readonly ConcurrentDictionary<int, string> _sourceETags = [];

    // Gets the last ETag for a specific source
    public string GetETag(int sourceId)
    {
        return _sourceETags.TryGetValue(sourceId, out var etag) ? etag : null;
    }

    // Sets the ETag for a specific source
    public void SetETag(int sourceId, string eTag)
    {
        // Last write wins.
        _sourceETags.AddOrUpdate(sourceId, eTag, (key, oldValue) => eTag);
    }

    // Removes the ETag for a specific source (optional)
    public void RemoveETag(int sourceId)
    {
        _sourceETags.TryRemove(sourceId, out _);
    }
}
