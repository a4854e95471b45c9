namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Tracks which resources have been seen across poll cycles so that resources
/// that disappear from the source can be detected and removed via a callback.
/// Callers seed all known resource IDs first via SeedResources, then report each
/// resource encountered during a cycle via MarkResourceAsSeen, before invoking
/// ProcessMissingResourcesAsync.
/// </summary>
public interface IResourceLifecycleTracker<TKey>
{
    /// <summary>
    /// Enumerate all keys currently held in the tracker (seen or pending-expire).
    /// </summary>
    IReadOnlyCollection<TKey> TrackedKeys { get; }

    /// <summary>
    /// Starts a new poll cycle. Must be called before MarkAsSeen/ProcessMissingResourcesAsync.
    /// </summary>
    ICycleSession<TKey> NewCycle<TOption>(IEnumerable<TOption> options, Func<TOption, Guid> configurationIdSelector);

    /// <summary>
    /// Mark a resource as seen in the current cycle.
    /// </summary>
    void MarkAsSeen(TKey key, Guid configurationId);

    /// <summary>
    /// Evaluate all configurations that were run this cycle and call onDeleteAsync
    /// for any resource that was known to be configured but was not seen.
    /// </summary>
    Task ProcessMissingResourcesAsync(
        ICycleSession<TKey> session,
        Func<TKey, CancellationToken, Task> onDeleteAsync,
        CancellationToken cancellationToken);

    /// <summary>
    /// Immediately expires a specific key and fires onDeleteAsync synchronously.
    /// Use when you need guaranteed-at-return deletion rather than the next-cycle sweep.
    /// </summary>
    void ForceExpire(TKey key);
}
