/*
 * Turns RepositoryLists flags into list cache key prefixes and invalidates those prefixes in an
 * IAppCache. Prefixes builds the list, and Drop guards against a null cache or None before passing
 * that list to the Invalidate extension.
 */
using LazyCache;
using Gallerel.Libraries.Core.Extensions;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Maps <see cref="RepositoryLists"/> to the <c>.ToString()</c>-derived cache
/// prefixes each manager uses in <c>GetListOfIntegrations()</c>,
/// <c>GetListOfDomains()</c> and <c>GetListOfBPMProcesses()</c>.
///
/// Drop operations live here, beside the prefixes themselves.
///
/// Invalidates <b>only</b> the standard list caches. Request/response and ID-card
/// lookups stay cached &mdash; those entries are valid, they are just filtered at
/// render time.
/// </summary>
public static class RepositoryListCaches
{
	/// <summary>
	/// These are public constants, so code that builds list cache keys can share the exact strings
	/// Drop invalidates.
	/// </summary>
	public const string IntegrationsPrefix = "Integrations_List_";
	public const string DomainsPrefix = "Domains_List_";
	public const string BPMsPrefix = "BPMs_List_";

	/// <summary>
	/// Drops the requested lists. A <see langword="null"/> <paramref name="cache"/>
	/// or a <see cref="RepositoryLists.None"/> value are silent no-ops.
	/// </summary>
	public static void Drop(IAppCache cache, RepositoryLists lists)
	{
		if (cache == null || lists == RepositoryLists.None)
		{
			return;
		}

		cache.Invalidate(Prefixes(lists));
	}

	/// <summary>
	/// Cache prefixes matching the requested <paramref name="lists"/>. Empty for
	/// <see cref="RepositoryLists.None"/>.
	/// </summary>
	public static List<string> Prefixes(RepositoryLists lists)
	{
		// Each flag adds its prefix on its own and in a fixed order. Integrations combined with
		// BPMs yields Integrations_List_ then BPMs_List_, and None yields an empty list.
		var prefixes = new List<string>();

		if (lists.HasFlag(RepositoryLists.Integrations))
		{
			prefixes.Add(IntegrationsPrefix);
		}

		if (lists.HasFlag(RepositoryLists.Domains))
		{
			prefixes.Add(DomainsPrefix);
		}

		if (lists.HasFlag(RepositoryLists.BPMs))
		{
			prefixes.Add(BPMsPrefix);
		}

		return prefixes;
	}
}
