/*
 * Works out which applications each monitored system owns in each active environment, for a
 * system's article popup. Application names are pulled page by page from the discovery service and
 * cached per Log Agent value id, and stored assignments come from generated documents grouped by
 * environment key. BelongsTo decides ownership: a stored assignment wins, and otherwise an
 * application whose trimmed name equals the system name, ignoring case, belongs to it.
 * GetContextAsync and GetSystemIdsWithApplicationAsync both walk the active environments this way
 * and skip environments whose names cannot be read, while GetApplicationSystems lists the stored
 * assignments of one environment.
 */
using System.Globalization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Microsoft.Extensions.Caching.Memory;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Backs the BizTalk surface of the system article popup: the per-system application prompt, its candidate pool
/// and the application-to-system assignments.
/// </summary>
public sealed class BizTalkSystemArticleService : IBizTalkSystemArticleService
{
	/// <summary>Upper bound accepted by the discovery applications search.</summary>
	public const int ApplicationPageSize = 200;

	private readonly SystemManager _systems;
	private readonly IBizTalkDiscoveryService _discovery;
	private readonly IGeneratedDocumentWriter _documents;
	private readonly IMemoryCache _cache;

	public BizTalkSystemArticleService(SystemManager systems, IBizTalkDiscoveryService discovery, IGeneratedDocumentWriter documents, IMemoryCache cache)
	{
		_systems = systems ?? throw new ArgumentNullException(nameof(systems));
		_discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
		_documents = documents ?? throw new ArgumentNullException(nameof(documents));
		_cache = cache ?? throw new ArgumentNullException(nameof(cache));
	}

	public async Task<BizTalkSystemArticleContextDto> GetContextAsync(int systemId, CancellationToken ct = default)
	{
		var system = _systems.GetById(systemId);
		// A blank name is rejected because the name fallback in BelongsTo would otherwise compare
		// every unassigned application against an empty name.
		if (system?.SystemId is null || string.IsNullOrWhiteSpace(system.Name))
		{
			throw new KeyNotFoundException($"System {systemId} was not found.");
		}

		var context = new BizTalkSystemArticleContextDto
		{
			SystemId = system.SystemId.Value,
			SystemName = system.Name,
		};

		// The stored documents are read once, before the loop, so every environment is checked
		// against the same snapshot of assignments.
		var stored = BizTalkApplicationSystemMap.ByEnvironment(StoredDocuments());
		foreach (var environment in await _discovery.GetActiveEnvironmentsAsync(ct))
		{
			IReadOnlyList<string> applicationNames;
			List<string> apps;
			try
			{
				// Both the fetch and the filtering sit inside the try, so a failure in either
				// moves the environment to UnreadEnvironments; cancellation is not caught and ends
				// the whole call.
				applicationNames = await ApplicationNamesAsync(environment.LogAgentValueId, ct);
				apps = ApplicationsOf(applicationNames, system.Name, context.SystemId, StoredOf(stored, environment)).ToList();
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				// One unreadable environment must not blank the whole prompt. Surface it instead, so an
				// empty popup caused by a Log Agent outage is not mistaken for "no applications".
				context.UnreadEnvironments.Add(environment.EnvironmentDisplayName);
				continue;
			}

			// Applications are sorted ordinally within each environment, while environments keep
			// the order GetActiveEnvironmentsAsync returns, so "Billing" sorts before "billing"
			// and both come after every application of an earlier environment.
			context.Applications.AddRange(
				apps.OrderBy(app => app, StringComparer.Ordinal)
					.Select(app => new BizTalkSystemApplicationDto
					{
						LogAgentValueId = environment.LogAgentValueId,
						EnvironmentName = environment.EnvironmentDisplayName,
						ApplicationName = app,
					}));
		}

		return context;
	}

	public async Task<List<int>> GetSystemIdsWithApplicationAsync(IEnumerable<int> systemIds, CancellationToken ct = default)
	{
		var ids = ArticleLinkManager.NormalizeEntityIds(systemIds);

		// Resolve each id once and keep only the systems that can own a BizTalk application.
		var systems = new List<(int Id, string Name)>();
		foreach (var id in ids)
		{
			var system = _systems.GetById(id);
			// Deleted systems and systems without an id or name are dropped here, so they can
			// never appear in the result even when an application matches them.
			if (system?.SystemId is not null && !system.IsDeleted && !string.IsNullOrWhiteSpace(system.Name))
			{
				systems.Add((system.SystemId.Value, system.Name));
			}
		}

		if (systems.Count == 0)
		{
			return new List<int>();
		}

		// Applications are read once per environment so the check stays a single discovery pass.
		var matched = new HashSet<int>();
		var stored = BizTalkApplicationSystemMap.ByEnvironment(StoredDocuments());
		foreach (var environment in await _discovery.GetActiveEnvironmentsAsync(ct))
		{
			IReadOnlyList<string> applicationNames;
			try
			{
				applicationNames = await ApplicationNamesAsync(environment.LogAgentValueId, ct);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				// Here an unreadable environment is skipped silently, so a system whose only
				// application lives there is left out of the result.
				continue;
			}

			var storedByApp = StoredOf(stored, environment);
			foreach (var (id, name) in systems)
			{
				// Once a system has matched in one environment it is not checked again in later
				// ones, since a single match is enough.
				if (matched.Contains(id))
				{
					continue;
				}

				if (ApplicationsOf(applicationNames, name, id, storedByApp).Any())
				{
					matched.Add(id);
				}
			}
		}

		// Keep caller order, without duplicates.
		return ids.Where(matched.Contains).ToList();
	}

	public List<BizTalkApplicationSystemDto> GetApplicationSystems(long logAgentValueId)
	{
		var systemNames = new Dictionary<int, string?>();
		var dtos = new List<BizTalkApplicationSystemDto>();

		// The environment key is the Log Agent value id in invariant-culture digits, the same form
		// StoredOf uses, so both methods read the same assignments.
		foreach (var (applicationName, systemId) in BizTalkApplicationSystemMap
			.Of(StoredDocuments(), logAgentValueId.ToString(CultureInfo.InvariantCulture))
			.OrderBy(entry => entry.Key, StringComparer.Ordinal))
		{
			// Lookups are memoised per system id, including a null for a missing system; three
			// applications assigned to system 7 cost one GetById call.
			if (!systemNames.TryGetValue(systemId, out var systemName))
			{
				var system = _systems.GetById(systemId);
				systemName = system?.SystemId is null ? null : system.Name;
				systemNames[systemId] = systemName;
			}

			if (systemName is null)
			{
				// The assigned system no longer exists; leave the application on the UNASSIGNED route.
				continue;
			}

			dtos.Add(new BizTalkApplicationSystemDto
			{
				ApplicationName = applicationName,
				SystemId = systemId,
				SystemName = systemName,
			});
		}

		return dtos;
	}

	/// <summary>
	/// True when <paramref name="applicationName"/> routes to <paramref name="systemId"/>: an explicit assignment
	/// in <paramref name="stored"/> wins, and it falls back to the name heuristic (application named
	/// after the System) when there is none. Visible so the name search can rank systems consistently.
	/// </summary>
	public static bool BelongsTo(
		string applicationName,
		string systemName,
		int systemId,
		IReadOnlyDictionary<string, int> stored)
	{
		// Whether the lookup ignores case depends on the dictionary passed in. With stored
		// {"OrderApp": 5}, application "OrderApp" does not belong to system 7 named "OrderApp",
		// because the assignment wins over the name.
		if (!stored.TryGetValue(applicationName, out var assigned))
		{
			return string.Equals(applicationName?.Trim(), systemName?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		return assigned == systemId;
	}

	/// <summary>The subset of <paramref name="applicationNames"/> that <see cref="BelongsTo(string, string, int, IReadOnlyDictionary{string, int})"/> claims for the system.</summary>
	public static IEnumerable<string> ApplicationsOf(
		IEnumerable<string> applicationNames,
		string systemName,
		int systemId,
		IReadOnlyDictionary<string, int> stored)
	{
		// Blank application names are dropped before BelongsTo runs, so they never match a system
		// by name or by assignment.
		return applicationNames.Where(name =>
			!string.IsNullOrWhiteSpace(name) && BelongsTo(name, systemName, systemId, stored));
	}

	/// <summary>
	/// Every BizTalk application in the environment, cached briefly per Log Agent - the GAC and the mapped-agent
	/// grid are pulled once and then filtered per system, instead of once per system per request. Deliberately not
	/// filtered by name, since an assigned application need not resemble its System.
	/// </summary>
	private async Task<IReadOnlyList<string>> ApplicationNamesAsync(long logAgentValueId, CancellationToken ct)
	{
		// One key per Log Agent value id, so every system and request checked against the same
		// environment shares a single list of names.
		var key = $"{nameof(BizTalkSystemArticleService)}.ApplicationNames.{logAgentValueId.ToString(CultureInfo.InvariantCulture)}";
		// A cached list is returned as is and is shared between callers until CacheLifetime runs
		// out, so callers must treat it as read-only.
		if (_cache.TryGetValue(key, out IReadOnlyList<string>? cached) && cached is not null)
		{
			return cached;
		}

		var names = new List<string>();
		var skip = 0;
		while (true)
		{
			var applications = await _discovery.GetApplicationsAsync(logAgentValueId, term: null, take: ApplicationPageSize, skip: skip, ct: ct);
			names.AddRange(applications.Select(app => app.Name));
			// A short page ends paging: 450 applications take pages of 200, 200 and 50, and
			// exactly 400 take a fourth call that returns none. If any page throws, nothing is
			// cached.
			if (applications.Count < ApplicationPageSize)
			{
				break;
			}

			skip += ApplicationPageSize;
		}

		_cache.Set(key, (IReadOnlyList<string>)names, new MemoryCacheEntryOptions
		{
			AbsoluteExpirationRelativeToNow = BizTalkRouteSearchService.CacheLifetime,
		});
		return names;
	}

	/// <summary>The application-to-system assignments to hold against one environment's applications.</summary>
	private static Dictionary<string, int> StoredOf(
		Dictionary<string, Dictionary<string, int>> mapped,
		BizTalkDiscoveryEnvironmentDto environment)
	{
		// An environment with no stored assignments gets an empty case-insensitive map, so only
		// the name fallback applies there.
		return mapped.GetValueOrDefault(environment.LogAgentValueId.ToString(CultureInfo.InvariantCulture))
			?? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
	}

	private List<Article> StoredDocuments()
		=> _documents.FindByKeyPrefix("BizTalk", "gen:biztalk:");
}
