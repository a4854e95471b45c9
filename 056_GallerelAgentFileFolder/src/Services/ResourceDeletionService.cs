using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Owns the delete-and-reconcile logic shared by the resource deletion API endpoints.
/// After a successful deletion the remaining <see cref="ResourceCollection"/> is kept consistent with
/// <see cref="ConcurrentDictionary{TKey,TValue}"/> so downstream code cannot observe stale resources.
/// </summary>
public sealed class ResourceDeletionService : IResourceDeletionService
{
    /// <inheritdoc />
    public bool TryDeleteResource(ConcurrentDictionary<ResourceKey, Resource> resourceByKey, ResourceCollection resources, ResourceKey expectedKey, [NotNullWhen(true)] out Resource? deleted)
    {
        // Single source of truth: TryRemove atomically claims the exact entry the caller is removing.
        if (resourceByKey.TryRemove(expectedKey, out deleted))
        {
            resources.Remove(deleted);
            return true;
        }

        // The exact key is gone. Never collapse by name when a sibling application still owns that (Name, CategoryId).
        var siblingOwnsKey = resourceByKey.Keys.Any(k => k.Name == expectedKey.Name && k.CategoryId == expectedKey.CategoryId && k.ApplicationId != expectedKey.ApplicationId);
        // Both collections stay untouched here.
        if (siblingOwnsKey)
        {
            deleted = null;
            return false;
        }

        // Reached only when no other application shares this name and category, so the first match
        // is taken whatever its ApplicationId.
        deleted = resources.FirstOrDefault(r => r.Name == expectedKey.Name && r.CategoryId == expectedKey.CategoryId);
        if (deleted is null)
        {
            return false;
        }

        // Legacy cached resources may lack ApplicationId, so the dictionary key might differ from the caller's key
        // despite the matching name. Remove whatever dictionary key maps to this resource.
        foreach (var entry in resourceByKey)
        {
            // Matched by reference, because the stored key may differ from expectedKey while still
            // holding this same instance.
            if (!ReferenceEquals(entry.Value, deleted))
            {
                continue;
            }

            resourceByKey.TryRemove(entry.Key, out _);
            break;
        }

        // Runs even if no dictionary entry held this instance, so the list still drops it.
        resources.Remove(deleted);
        return true;
    }
}
