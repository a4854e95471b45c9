using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using System.Text;

namespace Gallerel.Agent.IBM.Services.Algorithms
{
	/// <summary>
	/// Builds LCP (longest-common-prefix-first) wildcard patterns from a set of queue names.
	/// Compacts many queue names into relatively few wildcard patterns.
	/// </summary>
	public static class LcpWildcardBuilder
	{
		/// <summary>
		/// Builds a list of wildcard patterns from the provided queue names.
		/// </summary>
		/// <param name="names">Hashset of queue names to process.</param>
		/// <param name="targetGroupSize">Maximum number of queues per group before recursion is needed.</param>
		/// <param name="minPrefixLength">Minimum prefix length to prevent overly generic patterns.</param>
		/// <param name="maxGroups">Maximum number of patterns to generate (safeguard against combinatorial explosion).</param>
		/// <param name="logger">Optional logger for diagnostics.</param>
		/// <returns>List of wildcard patterns (e.g., "APP.O*", "APP.IN.ORDERS.*").</returns>
		public static List<string> Build(
			HashSet<string> names,
			int targetGroupSize,
			int minPrefixLength,
			int maxGroups,
			ILogger? logger = null)
		{
			// A null or empty set yields the single catch-all pattern, so callers always get at
			// least one pattern to subscribe with.
			if (names == null || names.Count == 0)
				return ["*"];

			// One name needs no wildcard: the exact name is returned, with no check against the
			// minimum prefix length.
			if (names.Count == 1)
				return [names.First()];

			var root = new TrieNode();
			foreach (var name in names)
			{
				var node = root;
				// The root counts every name, so the first call into Dfs sees the whole set size.
				node.Count++;
				foreach (var ch in name)
				{
					if (!node.Children.TryGetValue(ch, out var child))
						node.Children[ch] = child = new TrieNode();
					node = child;
					node.Count++;
				}
				// Terminal marks that a name ends here; a name that is a prefix of another still
				// passes through deeper nodes.
				node.Terminal = true;
			}

			var result = new List<string>();
			var sb = new StringBuilder(IBMMQConstants.DefaultStringBuilderCapacity);
			Dfs(root, depth: 0, parent: null, sb, result, targetGroupSize, minPrefixLength, maxGroups);

			if (result.Count == 0)
			{
				logger?.LogWarning("LCP DFS produced no patterns for {Count} queues - using wildcard fallback", names.Count);
				result.Add("*");
			}

			// Dfs can stop early at maxGroups or reach a full-name leaf whose prefix was never
			// emitted, so exact names left uncovered are appended; the result may then exceed
			// maxGroups.
			var missingQueues = FindMissingQueues(names, result);
			if (missingQueues.Count > 0)
			{
				LogMissingQueuesAnalysis(names, result, missingQueues, logger);
				result.AddRange(missingQueues);
			}

			return result;
		}

		private static List<string> FindMissingQueues(HashSet<string> names, List<string> patterns)
		{
			var covered = new HashSet<string>(StringComparer.Ordinal);
			foreach (var pattern in patterns)
			{
				if (pattern.EndsWith('*'))
				{
					// Only a trailing star is treated as a wildcard; the rest of the pattern must
					// be an ordinal prefix of the name.
					var prefix = pattern[..^1];
					foreach (var name in names)
					{
						if (name.StartsWith(prefix, StringComparison.Ordinal))
							covered.Add(name);
					}
				}
				else
				{
					covered.Add(pattern);
				}
			}

			return names.Except(covered, StringComparer.Ordinal).ToList();
		}

		private static void LogMissingQueuesAnalysis(HashSet<string> names, List<string> patterns, List<string> missingQueues, ILogger? logger)
		{
			if (logger == null)
				return;

			var samples = missingQueues.Take(IBMMQConstants.MissingQueueSampleSize).ToList();
			var sb = new StringBuilder();
			sb.AppendLine($"LCP wildcard algorithm missed {missingQueues.Count} queues. Analysis:");

			foreach (var missed in samples)
			{
				// A missed name that still prefix-matches a wildcard means the coverage check and
				// the generated patterns disagree, which is why it is flagged.
				var wildcards = patterns.Where(p => p.EndsWith('*')).ToList();
				var shouldMatch = wildcards.Where(p => missed.StartsWith(p[..^1], StringComparison.Ordinal)).ToList();

				if (shouldMatch.Any())
				{
					sb.Append($"  - '{missed}' SHOULD match patterns: ");
					sb.AppendJoin(", ", shouldMatch);
					sb.AppendLine(" ← BUG!");
				}
				else
				{
					var similar = wildcards
						.Select(p => new { Pattern = p, Prefix = p[..^1] })
						.Where(x => missed.StartsWith(x.Prefix[..Math.Min(x.Prefix.Length, missed.Length)], StringComparison.Ordinal))
						.OrderByDescending(x => x.Prefix.Length)
						.FirstOrDefault();

					if (similar != null)
						sb.AppendLine($"  - '{missed}' not covered (closest: {similar.Pattern})");
					else
						sb.AppendLine($"  - '{missed}' not covered (no close patterns)");
				}
			}

			if (missingQueues.Count > IBMMQConstants.MissingQueueSampleSize)
				sb.AppendLine($"  ... and {missingQueues.Count - IBMMQConstants.MissingQueueSampleSize} more");

			logger.LogWarning("{Analysis}", sb.ToString());
		}

		private sealed class TrieNode
		{
			public int Count;
			public bool Terminal;
			public readonly Dictionary<char, TrieNode> Children = [];
		}

		private static void Dfs(
			TrieNode node,
			int depth,
			TrieNode? parent,
			StringBuilder sb,
			List<string> result,
			int targetGroupSize,
			int minPrefixLength,
			int maxGroups)
		{
			// A node becomes a wildcard only when its parent was too big or too short to be one, so
			// each group is emitted at the shallowest level that fits.
			var parentTooLarge = parent == null || parent.Count > targetGroupSize || depth - 1 < minPrefixLength;
			// Example: with a target of 400 and a minimum of 3, a depth-3 prefix "APP" holding 350
			// names, under a root of 5000, becomes "APP*".
			if (node.Count <= targetGroupSize && depth >= minPrefixLength && parentTooLarge)
			{
				result.Add(sb.ToString() + "*");
				return;
			}

			// A single full name that is too short for a wildcard is emitted exactly.
			if (node.Count == 1 && node.Terminal && node.Children.Count == 0)
			{
				result.Add(sb.ToString());
				return;
			}

			// Children are visited in character order, so the pattern list is deterministic for
			// the same input.
			foreach (var kv in node.Children.OrderBy(k => k.Key))
			{
				sb.Append(kv.Key);
				Dfs(kv.Value, depth + 1, node, sb, result, targetGroupSize, minPrefixLength, maxGroups);
				// Removes the character appended above, so the shared builder holds the current
				// prefix on return.
				sb.Length--;
				// Stops after the group limit is reached; remaining names are later added exactly
				// by FindMissingQueues.
				if (result.Count >= maxGroups)
					return;
			}
		}
	}
}
