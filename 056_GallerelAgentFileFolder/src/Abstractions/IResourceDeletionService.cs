using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

using Gallerel.Agent.FileFolder.Models;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Service responsible for coordinated resource deletion operations across both 
/// resource collections and resource-by-key dictionaries. Ensures atomic deletion
/// where both structures are updated together or deletion fails entirely.
/// </summary>
public interface IResourceDeletionService
{
    /// <summary>
    /// Attempts to delete a resource from both the resource collection and key-based dictionary atomically.
    /// </summary>
    /// <param name="resourceByKey">The dictionary containing resources indexed by resource key. Thread-safe.</param>
    /// <param name="resources">The resource collection from which to remove the resource. Must not be used concurrently.</param>
    /// <param name="expectedKey">The expected resource key to identify the resource for deletion.</param>
    /// <param name="deleted">When this method returns, contains the deleted resource if it existed; otherwise, <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the resource was found and deleted from both collections; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException">Thrown when any parameter is null.</exception>
    /// <remarks>
    /// <para><strong>Thread Safety Level:</strong> Thread-Safe (Full Method)</para>
    /// <para>This method is thread-safe and can be called concurrently with other operations on the same or different collections.</para>
    /// 
    /// <para><strong>Deletion Logic:</strong></para>
    /// <list type="number">
    ///   <item>Verifies the resource exists in the resource collection with the expected resource key</item>
    ///   <item>Attempts to remove the resource from the dictionary using the expected key</item>
    ///   <item>If dictionary removal succeeds, atomically removes the resource from the collection</item>
    ///   <item>If dictionary removal fails, returns <see langword="false"/> without modifying either collection</item>
    ///   <item>If collection removal fails after dictionary removal succeeds, throws <see cref="InvalidOperationException"/></item>
    /// </list>
    /// 
    /// <para><strong>Atomicity Guarantee:</strong></para>
    /// <para>Either both collections are updated (resource deleted from both), or neither collection is modified
    /// (resource remains unchanged in both). This ensures data consistency between the resource collection and the dictionary indexed by resource key.</para>
    /// 
    /// <para><strong>Concurrent Execution Safety:</strong></para>
    /// <para>The <see cref="ConcurrentDictionary{TKey, TValue}"/> is already thread-safe for concurrent operations.
    /// The <see cref="ResourceCollection"/> class guarantees concurrent read safety as of version 9.7.2.26.
    /// Multiple threads can safely iterate over the collection while other threads read from it.
    /// However, write operations (removal) are NOT thread-safe and must be synchronized by the caller.</para>
    /// 
    /// <para><strong>Failure Scenarios:</strong></para>
    /// <list type="bullet">
    ///   <item><term>Resource not found in collection</term>
    ///   <description>Returns <see langword="false"/>. Neither collection is modified.</description></item>
    ///   <item><term>Dictionary removal fails</term>
    ///   <description>Returns <see langword="false"/>. Neither collection is modified. Possible causes: key doesn't exist in dictionary, or another thread removed it concurrently.</description></item>
    ///   <item><term>Collection removal fails after dictionary removal</term>
    ///   <description>Throws <see cref="InvalidOperationException"/>. This indicates an exceptional concurrency issue or logical error. The dictionary has already been modified, leaving an inconsistent state.</description></item>
    /// </list>
    /// 
    /// <para><strong>Example - Single Threaded:</strong></para>
    /// <code>
    /// var service = new ResourceDeletionService();
    /// if (service.TryDeleteResource(resourceByKey, resources, key, out var deleted))
    /// {
    ///     // Resource was successfully deleted from both collections
    /// }
    /// </code>
    /// 
    /// <para><strong>Example - Concurrent Execution:</strong></para>
    /// <code>
    /// var service = new ResourceDeletionService();
    /// 
    /// // Multiple threads can safely iterate over collections
    /// await Parallel.ForEachAsync(items, async (item, ct) =>
    /// {
    ///     // Other threads can be reading from the same collections concurrently
    ///     foreach (var resource in resources)
    ///     {
    ///         // Safe to enumerate while other threads read
    ///     }
    /// });
    /// 
    /// // Coordinated deletion still requires synchronization of mutable operations
    /// lock (resourceDeletionLock)
    /// {
    ///     var wasDeleted = service.TryDeleteResource(resourceByKey, resources, key, out var deleted);
    /// }
    /// </code>
    /// </remarks>
    bool TryDeleteResource(ConcurrentDictionary<ResourceKey, Resource> resourceByKey, ResourceCollection resources, ResourceKey expectedKey, [NotNullWhen(true)] out Resource deleted);
}
