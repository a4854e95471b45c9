/*
 * Decides, for one workflow in one subscription, whether its name changes are left out of logging,
 * by running case-insensitive regular expressions against its names. Create compiles the enabled
 * patterns once for each enabled subscription whose id parses, splitting them into
 * subscription-wide filters and per-resource-group override lists. Match picks one of those lists
 * and memoizes a single Evaluate call per workflow id for the matcher's lifetime. Each compiled
 * filter holds its own quarantine flag and accumulated match time, shared across all workflows and
 * threads, so a slow pattern found on one workflow is skipped for every later one.
 */
#pragma warning disable SA1649 // File name must match first type name
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.MiddlewareServices;

namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>
/// Compiles and evaluates the logging exclude filters (SubscriptionSettings.Log.LoggingExcludeFilters and
/// ResourceGroupSettings.LoggingExcludeFilters) used to NOT log Azure Logic App workflow name changes.
/// </summary>
public sealed class LoggingExcludeFilterMatcher
	{
	/// <summary>Default per-filter match timeout when none is given.</summary>
	public static readonly TimeSpan DefaultMatchTimeout = TimeSpan.FromMilliseconds(100);

	/// <summary>
	/// Hard cap on the total time a single filter may spend matching; once exceeded the
	/// filter is quarantined until the configuration changes.
	/// </summary>
	public static readonly TimeSpan DefaultEvaluationBudget = TimeSpan.FromSeconds(2);

	/// <summary>
	/// Keyed by parsed subscription id; only enabled subscriptions with a valid id appear here, so
	/// Match returns NotExcluded for any other id.
	/// </summary>
	private readonly Dictionary<Guid, SubscriptionFilters> _filtersBySubscription;
	private readonly ILogger _logger;
	/// <summary>
	/// Per-filter total matching budget in ticks, compared with each filter's accumulated elapsed
	/// ticks in AddElapsed.
	/// </summary>
	private readonly long _budgetTicks;
	/// <summary>
	/// One lazily computed result per workflow id; ExecutionAndPublication makes concurrent callers
	/// for the same workflow run Evaluate once and share its outcome. The key is the workflow id
	/// alone, so the filters and names of the first call decide the result for later calls.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, Lazy<LoggingExcludeMatchResult>> _results = new();
	private int _evaluationCount;

	private LoggingExcludeFilterMatcher(
		Dictionary<Guid, SubscriptionFilters> filtersBySubscription,
		ILogger logger,
		TimeSpan evaluationBudget)
		{
		_filtersBySubscription = filtersBySubscription;
		_logger = logger;
		_budgetTicks = evaluationBudget.Ticks;
		// True only if some subscription or resource group override holds at least one compiled
		// filter; patterns that failed to compile do not count.
		HasFilters = filtersBySubscription.Values.Any(
			s => s.Global.Count > 0 || s.Overrides.Values.Any(o => o.Count > 0));
		}

	/// <summary>True when at least one exclude filter is configured (globally or per ResourceGroup).</summary>
	public bool HasFilters { get; }

	/// <summary>Total number of actual filter evaluations (one per workflow per matching filter set).</summary>
	public int EvaluationCount => Volatile.Read(ref _evaluationCount);

	/// <summary>
	/// Compiles all configured exclude filters.
	/// Invalid RegEx patterns are logged as errors and ignored. The timeout also bounds how long
	/// each individual match may take, protecting the poll loop from pathological RegEx patterns.
	/// </summary>
	public static LoggingExcludeFilterMatcher Create(
		IEnumerable<SubscriptionSettings> subscriptions,
		ILogger logger,
		TimeSpan? matchTimeout = null,
		TimeSpan? evaluationBudget = null)
		{
		var timeout = matchTimeout ?? DefaultMatchTimeout;
		var filtersBySubscription = new Dictionary<Guid, SubscriptionFilters>();

		foreach (var subscription in subscriptions.Where(s => s is { Enabled: true }))
			{
			// Subscriptions whose id is not a Guid are dropped without logging, so none of their
			// workflows is ever excluded.
			if (!Guid.TryParse(subscription.SubscriptionId, out var subscriptionId))
				{
				continue;
				}

			var scopeName = $"subscription '{subscription.Name}'";
			var global = Compile(subscription.Log?.LoggingExcludeFilters, scopeName, timeout, logger);

			// Resource group names are compared case-insensitively, so 'RG' and 'rg' share one
			// entry, and a later duplicate replaces the earlier one.
			var overrides = new Dictionary<string, List<CompiledFilter>>(StringComparer.OrdinalIgnoreCase);

			// Only groups with UseResourceGroupSettings get an entry; an entry with an empty list
			// still replaces the subscription filters, so nothing in that group is excluded.
			foreach (var resourceGroup in subscription.ResourceGroups?.Where(
				r => r is { UseResourceGroupSettings: true }) ?? [])
				{
				overrides[resourceGroup.Name] = Compile(
					resourceGroup.LoggingExcludeFilters,
					$"resource group '{resourceGroup.Name}' of {scopeName}",
					timeout,
					logger);
				}

			filtersBySubscription[subscriptionId] = new SubscriptionFilters(global, overrides);
			}

		return new LoggingExcludeFilterMatcher(filtersBySubscription, logger, evaluationBudget ?? DefaultEvaluationBudget);
		}

	private static List<CompiledFilter> Compile(
		IEnumerable<LoggingExcludeFilter>? configured,
		string scope,
		TimeSpan timeout,
		ILogger logger)
		{
		var compiled = new List<CompiledFilter>();

		// Disabled filters and blank patterns are skipped silently; only patterns the Regex
		// constructor rejects are reported.
		foreach (var filter in configured?.Where(f => f is { Enabled: true } && !string.IsNullOrWhiteSpace(f.Filter)) ?? [])
			{
			// Falls back to the pattern text, so log messages always name the filter.
			var description = string.IsNullOrWhiteSpace(filter.Description) ? filter.Filter : filter.Description;

			try
				{
				compiled.Add(new CompiledFilter(
#pragma warning disable SYSLIB1045 // Timeout-aware Regex; source-generated regex does not cover dynamically configured patterns.
					new Regex(filter.Filter, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, timeout),
#pragma warning restore SYSLIB1045
					description,
					scope));
				}
			catch (ArgumentException ex)
				{
				// An invalid pattern is reported once, here at compile time, and left out of the
				// list, so Evaluate never sees it.
				logger.LogError(ex, "Logging exclude filter '{Description}' of {Scope} is not a valid RegEx and is ignored", description, scope);
				}
			}

		return compiled;
		}

	/// <summary>
	/// Evaluates the filters for one workflow. The result is memoized per workflow, so a
	/// filter set is evaluated at most once per workflow regardless of how many (equivalent)
	/// changed properties or tasks exist for that workflow.
	/// </summary>
	public LoggingExcludeMatchResult Match(
		Guid subscriptionAzureId,
		Guid workflowId,
		string? azureName,
		string? name,
		string? resourceGroupName,
		CancellationToken cancellationToken)
		{
		// Checked before the cache lookup, so a cancelled token throws even when a result is
		// already memoized.
		cancellationToken.ThrowIfCancellationRequested();

		if (!_filtersBySubscription.TryGetValue(subscriptionAzureId, out var subscriptionFilters))
			{
			return LoggingExcludeMatchResult.NotExcluded;
			}

		// ResourceGroupSettings.LoggingExcludeFilters, when present, overrides the subscription
		// LogSettings.LoggingExcludeFilters for that ResourceGroup.
		var filters = resourceGroupName is not null
					  && subscriptionFilters.Overrides.TryGetValue(resourceGroupName, out var overridden)
			? overridden
			: subscriptionFilters.Global;

		// Returns before memoization, so nothing is cached and EvaluationCount does not change.
		if (filters.Count == 0)
			{
			return LoggingExcludeMatchResult.NotExcluded;
			}

		// Only AzureName and Name are matched - Description is intentionally NOT included.
		if (string.IsNullOrWhiteSpace(azureName) && string.IsNullOrWhiteSpace(name))
			{
			return LoggingExcludeMatchResult.Skipped; // Neither name available - log normally
			}

		// There can be several rows for the same workflow. Evaluate the exclude filters only
		// once - for the first row - and reuse the exact same result for every later row.
		var memoized = _results.GetOrAdd(
			workflowId,
			_ => new Lazy<LoggingExcludeMatchResult>(
				() => Evaluate(filters, azureName, name, resourceGroupName, cancellationToken),
				LazyThreadSafetyMode.ExecutionAndPublication));

		// A Lazy keeps the exception its factory threw, so a cancelled evaluation would be
		// returned to every later caller. The removal below takes out only this exact Lazy
		// instance, leaving any newer entry in place.
		try
			{
			return memoized.Value;
			}
		catch (OperationCanceledException)
			{
			// Never cache a cancelled match, the work may continue with a fresh token later.
			_results.TryRemove(new KeyValuePair<Guid, Lazy<LoggingExcludeMatchResult>>(workflowId, memoized));

			// The shared evaluation may have run with another caller's token; retry with ours.
			if (!cancellationToken.IsCancellationRequested)
				{
				return Match(subscriptionAzureId, workflowId, azureName, name, resourceGroupName, cancellationToken);
				}

			throw;
			}
		}

	/// <summary>
	/// Evaluates the filters for one workflow.
	/// A filter that exceeds its own match timeout OR the total evaluation budget is quarantined:
	/// warned about once and then ignored until the configuration changes - the agent never aborts
	/// because of a poorly written RegEx pattern.
	/// </summary>
	private LoggingExcludeMatchResult Evaluate(
		List<CompiledFilter> filters,
		string? azureName,
		string? name,
		string? resourceGroupName,
		CancellationToken cancellationToken)
		{
		// Counts real evaluations only; memoized hits in Match never reach this line.
		Interlocked.Increment(ref _evaluationCount);

		// Builds an extra candidate only when both group and name are present; for example, group
		// 'Ops' and name 'Sync' give 'rg:Ops/Sync'.
		var azureNameCandidate = string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(name)
									 ? null
									 : $"rg:{resourceGroupName}/{name}";

		// Drops blank names and collapses case-insensitive duplicates; with azureName 'Sync', name
		// 'sync' and no group, only 'Sync' is matched.
		var candidates = new[] { azureName, name, azureNameCandidate }
						 .Where(n => !string.IsNullOrWhiteSpace(n))
						 .Cast<string>()
						 .Distinct(StringComparer.OrdinalIgnoreCase)
						 .ToArray();

		// Set when some filter could not be fully checked, so an incomplete check is reported as
		// Skipped rather than NotExcluded.
		var anyQuarantined = false;

		// Filters run in configured order and the first match wins, returning that filter's
		// Description.
		foreach (var filter in filters)
			{
			foreach (var candidate in candidates)
				{
				// A cancellation request always stops the work outright - never quarantines the filter.
				cancellationToken.ThrowIfCancellationRequested();

				if (filter.IsQuarantined) // Quarantined by an earlier workflow
					{
					anyQuarantined = true;

					// Leaves only the candidate loop; the remaining filters are still tried.
					break;
					}

				// Per-filter accounting of the total budget.
				var matchStart = Stopwatch.GetTimestamp();

				try
					{
					if (filter.Regex.IsMatch(candidate))
						{
						return new LoggingExcludeMatchResult(LoggingExcludeMatchKind.Excluded, filter.Description);
						}
					}
				catch (RegexMatchTimeoutException)
					{
					// Marks the result incomplete even when another thread quarantined this filter
					// first; only the thread whose Quarantine call wins writes the error.
					anyQuarantined = true;

					if (filter.Quarantine())
						{
						_logger.LogError(
							"Logging exclude filter '{Description}' of {Scope} exceeded its match timeout and is ignored until the configuration changes",
							filter.Description,
							filter.Scope);
						}

					break;
					}
				finally
					{
					// Runs after a match, a miss and a timeout alike, so every regex run counts
					// toward the budget. For example, runs of 50 ms each reach 2.05 s on the 41st
					// run, which goes past the default 2 s and quarantines the filter.
					var elapsedTicks = Stopwatch.GetElapsedTime(matchStart).Ticks;

					// AddElapsed logs only when it performs the first quarantine; if the timeout
					// path above already quarantined the filter, no second error is written. A
					// match found on the run that goes over the budget is still returned.
					if (filter.AddElapsed(elapsedTicks, _budgetTicks))
						{
						_logger.LogError(
							"Logging exclude filter '{Description}' of {Scope} spent more than {Budget} matching workflow names and is ignored until the configuration changes",
							filter.Description,
							filter.Scope,
							TimeSpan.FromTicks(_budgetTicks));
						}
					}
				}
			}

		// Reached only when no filter matched any candidate.
		return anyQuarantined ? LoggingExcludeMatchResult.Skipped : LoggingExcludeMatchResult.NotExcluded;
		}

	/// <summary>Filters of one subscription: subscription Log filters plus per-ResourceGroup overrides.</summary>
	private sealed record SubscriptionFilters(
		List<CompiledFilter> Global,
		Dictionary<string, List<CompiledFilter>> Overrides);

	/// <summary>
	/// One compiled RegEx filter. Quarantined (set-once) when its own RegEx match timeout is
	/// exceeded, or once it has spent more than the evaluation budget in total (which also
	/// protects against costly patterns that never hit the per-match timeout).
	/// </summary>
	private sealed class CompiledFilter(Regex regex, string description, string scope)
		{
		/// <summary>
		/// Goes only from 0 to 1, so a quarantine lasts as long as this filter object; a matcher
		/// built by a new Create call starts with fresh filters.
		/// </summary>
		private int _quarantined;
		/// <summary>
		/// Running total across all workflows and threads, updated atomically.
		/// </summary>
		private long _elapsedTicks;

		public Regex Regex { get; } = regex;

		public string Description { get; } = description;

		/// <summary>For example "subscription 'Sub'" or "resource group 'RG' of subscription 'Sub'".</summary>
		public string Scope { get; } = scope;

		public bool IsQuarantined => Volatile.Read(ref _quarantined) == 1;

		/// <summary>Marks the filter as quarantined. Returns true only for the first call.</summary>
		public bool Quarantine() => Interlocked.CompareExchange(ref _quarantined, 1, 0) == 0;

		/// <summary>
		/// Accumulates time spent running this filter. Returns true when the evaluation
		/// budget is exceeded - in that case the filter is quarantined as well.
		/// </summary>
		public bool AddElapsed(long ticks, long budgetTicks)
			=> Interlocked.Add(ref _elapsedTicks, ticks) > budgetTicks && Quarantine();
		}
	}
