using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Tracks resources (files/folders) detected during collection cycles and manages their deletion
/// when they disappear. Uses a 3-cycle "miss count" threshold to prevent false deletions
/// from transient network or filesystem hiccups.
/// </summary>
public interface IResourceLifecycleTracker<TKey>
{
	/// <summary>
	/// Mark a resource as seen in this collection cycle. Resets its miss counter to 0,
	/// protecting it from deletion for this cycle.
	/// </summary>
	void MarkAsSeen(TKey key);

	/// <summary>
	/// Process resources that were not seen in this collection cycle. After 3 consecutive
	/// missed cycles, delete via the callback. Should be called once per collection cycle
	/// after all resources have been collected.
	/// </summary>
	/// <param name="seenThisCycle">Identifiers of resources that were detected in this cycle.</param>
	/// <param name="onDeleteAsync">Async callback invoked for each resource to delete (e.g., database removal).</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task ProcessMissingResourcesAsync(
		System.Collections.Generic.IEnumerable<TKey> seenThisCycle,
		System.Func<TKey, System.Threading.CancellationToken, Task> onDeleteAsync,
		System.Threading.CancellationToken cancellationToken);

	/// <summary>
	/// Schedule a resource for deletion during the next <see cref="ProcessMissingResourcesAsync"/> call
	/// in which it is not seen, bypassing the normal 3-cycle miss threshold.
	/// </summary>
	/// <param name="key">Identifier of the resource to expire (e.g., full file path).</param>
	void ForceExpire(TKey key);
}
