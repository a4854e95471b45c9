using Gallerel.Agent.FileFolder.Abstractions;
using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;

namespace Gallerel.Agent.FileFolder.Services
{
	/// <summary>
	/// Tracks resources (files or folders) detected during collection cycles and manages their deletion
	/// when they disappear from the source. Resources are deleted after being
	/// missing for 3 consecutive collection cycles to handle transient network/filesystem hiccups.
	/// 
	/// Thread-safe implementation designed for high-concurrency scenarios with thousands of resources.
	/// </summary>
	/// <typeparam name="TKey">Type of resource identifier (e.g., file path, folder path).</typeparam>
	public class ResourceLifecycleTracker<TKey>(ILogger<ResourceLifecycleTracker<TKey>> logger) : IResourceLifecycleTracker<TKey>
	{
		/// <summary>
		/// Number of missed collection cycles before a resource is considered for deletion.
		/// This threshold prevents false deletions from transient network issues or temporary filesystem unavailability.
		/// </summary>
		private const int DeletionThreshold = 3;

		private readonly ILogger<ResourceLifecycleTracker<TKey>> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

		/// <summary>
		/// Thread-safe dictionary tracking how many consecutive cycles each resource has been missed.
		/// Key: Resource identifier, Value: Number of consecutive misses (0 = seen, 1 = missing for 1 cycle, etc.)
		/// </summary>
		private readonly ConcurrentDictionary<TKey, int> _lastSeenResources = new();

		/// <summary>
		/// Thread-safe set of resources that must be force-deleted on the next <see cref="ProcessMissingResourcesAsync"/> call
		/// in which they do not appear in the seen set.
		/// Populated by <see cref="ForceExpire"/>.
		/// </summary>
		private readonly ConcurrentDictionary<TKey, byte> _pendingForceDeletes = new();

		/// <summary>
		/// Marks a resource as seen in the current collection cycle.
		/// Resets the miss counter to 0, protecting it from deletion in this cycle.
		/// This method is thread-safe and can be called from multiple concurrent threads.
		/// </summary>
		/// <param name="key">Resource identifier (e.g., file path or folder path).</param>
		public void MarkAsSeen(TKey key)
		{
			// AddOrUpdate is thread-safe; if key already exists, update to 0; if new, use 0.
			_lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);

			// Resource is alive — remove any pending force-delete that was set by ForceExpire.
			_ = _pendingForceDeletes.TryRemove(key, out _);
		}

		/// <summary>
		/// Schedules a resource for deletion during the next <see cref="ProcessMissingResourcesAsync"/> call,
		/// bypassing the normal 3-cycle miss threshold.
		/// The resource is added to the miss tracking at threshold level and a pending-delete flag is set,
		/// ensuring the caller's <c>onDeleteAsync</c> callback is invoked on the first cycle
		/// in which the resource is absent from the seen set.
		/// </summary>
		/// <param name="key">Resource identifier to schedule for deletion.</param>
		public void ForceExpire(TKey key)
		{
			// Mark for force deletion — consumed on the next ProcessMissingResourcesAsync call.
			_pendingForceDeletes.TryAdd(key, 0);

			// Also ensure the key is present in the miss tracker at the threshold level so it is not lost
			// between cycles if ProcessMissingResourcesAsync removes it from pending deletes.
			_lastSeenResources.AddOrUpdate(key, DeletionThreshold, (_, _) => DeletionThreshold);
		}

		/// <summary>
		/// Evaluates resources that were not seen in the current collection cycle and deletes them
		/// if they've been missing for <see cref="DeletionThreshold"/> consecutive cycles.
		/// Then invokes the provided delete callback for each identified resource.
		/// 
		/// This method should be called once per collection cycle, after all resources have been collected/updated.
		/// Thread-safe: safe to call concurrently, though typically should be called sequentially per collection cycle.
		/// </summary>
		/// <param name="seenThisCycle">Enumerable of resource identifiers that were found in the current collection cycle.</param>
		/// <param name="onDeleteAsync">Async callback function invoked for each resource to be deleted. Receives the resource identifier and is responsible for the actual deletion (e.g., removal from database).</param>
		/// <param name="cancellationToken">Cancellation token for graceful shutdown.</param>
		/// <returns>Task representing the async operation.</returns>
		public async Task ProcessMissingResourcesAsync(
			IEnumerable<TKey> seenThisCycle,
			Func<TKey, CancellationToken, Task> onDeleteAsync,
			CancellationToken cancellationToken)
		{
			// Identify resources to delete: those that missed too many cycles.
			List<TKey> resourcesToDelete = [];

			// Membership follows the comparer of a set the caller passes in, which may differ from
			// the dictionary's default comparer. Other sequences are enumerated once into a
			// default-comparer set.
			var seenSet = seenThisCycle as ISet<TKey> ?? new HashSet<TKey>(seenThisCycle);

			// Single pass: increment miss count for unseen resources and mark threshold-reaching ones for deletion.
			foreach (var (key, _) in _lastSeenResources.ToArray())
			{
				// Appearing in the seen set only skips the increment. Only MarkAsSeen resets the
				// count to 0.
				if (!seenSet.Contains(key))
				{
					// Atomically increment the miss counter (thread-safe).
					var missedCount = _lastSeenResources.AddOrUpdate(
						key,
						addValue: 1,
						updateValueFactory: (_, oldCount) => oldCount + 1);

					// A key given to ForceExpire starts at 3, so its first absent cycle lifts it
					// to 4 and it is deleted here rather than in the force-delete loop. Normal
					// example: seen (0), then absent for three cycles (1, 2, 3), then deleted on
					// the third.
					if (missedCount >= DeletionThreshold)
					{
						// The snapshot holds each key once, so no key is queued twice in this
						// pass.
						resourcesToDelete.Add(key);
						_logger.LogInformation(
							"Resource {Key} not seen for {Cycles} cycles, marking for deletion",
							key,
							missedCount);
					}
					else
					{
						_logger.LogDebug(
							"Resource {Key} not seen this cycle ({MissedCount}/{Threshold})",
							key,
							missedCount,
							DeletionThreshold);
					}
				}
			}

			// Process deletions: call the callback for each resource identified for deletion due to missing for threshold cycles.
			foreach (var key in resourcesToDelete)
			{
				// Force-delete override: remove any pending force-delete flag — the resource has naturally
				// reached threshold so deletion will proceed via the normal path.
				_ = _pendingForceDeletes.TryRemove(key, out _);

				// If the callback throws, the remaining keys are skipped. This key stays tracked
				// with a count of at least 3, so the next cycle it is absent from retries it. The
				// token only reaches the callback and is never checked between keys.
				await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);

				// Only remove from tracking after the delete callback succeeds.
				// Exceptions propagate to the caller so it can retry next cycle.
				_ = _lastSeenResources.TryRemove(key, out _);

				_logger.LogDebug("Processed deletion for Resource {Key}", key);
			}

			// Process force-delete overrides: resources explicitly expired by ForceExpire that were not
			// seen this cycle and have not yet accumulated enough misses to be handled by the normal path.
			foreach (var key in _pendingForceDeletes.Keys.ToArray())
			{
				// A key in the seen set keeps its pending flag until MarkAsSeen clears it.
				if (!seenSet.Contains(key)) // Only force-delete if absent from this cycle's seen set.
				{
					// Tracking and the pending flag are both dropped before the callback runs, so
					// a throwing callback leaves nothing to retry this key.
					_ = _pendingForceDeletes.TryRemove(key, out _);
					_ = _lastSeenResources.TryRemove(key, out _);

					_logger.LogInformation(
						"Force-deleting Resource {Key} (ForceExpire was called and resource was not seen this cycle)",
						key);

					await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);
				}
			}
		}
	}
}
