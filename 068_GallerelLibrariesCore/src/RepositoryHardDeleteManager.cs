/*
 * Permanently deletes repository items of one kind and reports what such a delete would touch.
 * HardDelete validates the kind and ids and runs the DAL HardDelete inside
 * TransactionScopeFactory's read-committed transaction. It then invalidates the service catalogue
 * cache for Integrations and Services and drops all repository list caches.
 * GetHardDeleteImpactAsync checks against the narrower ImpactEntityTypes list and returns the DAL
 * impact query, with no transaction and no cache work. Both use the one RepositoryEntities context
 * created in the constructor.
 */
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core;

/// <summary>
/// The library of Gallerel Studio's Admin &gt; Repository &gt; Permanently
/// Delete action: Integration, BPM or Domain gone for good &mdash; its rows,
/// its children's rows, their attachments, the configured ServiceCallback
/// webhooks keyed on its id, and the permissions granted on it &mdash;
/// everything in one transaction, and every dependent on it refused.
///
/// The delete itself is <see cref="RepositoryEntities.HardDelete"/>; this
/// manager runs it under the read-committed snapshot transaction and, for an
/// Integration, drops the service catalogue cache. Studio owns the dialog:
/// Studio's DashboardController wraps this manager and serves
/// /Dashboard/PermanentlyDelete/{Integration|Bpm|Domain}, shared by the
/// Repository room and every room's Library tab.
///
/// </summary>
public class RepositoryHardDeleteManager : Interfaces.BaseManager
{
	private readonly RepositoryEntities repositoryEntitiesContext;

	public RepositoryHardDeleteManager(string databaseConnectionString, string currentUser)
		: base(databaseConnectionString, currentUser)
	{
		repositoryEntitiesContext = new RepositoryEntities(databaseConnectionString, currentUser);
	}

	/// <summary>
	/// The kinds this library deletes: exactly the kinds Studio serves
	/// /Dashboard/PermanentlyDelete for. Admin &gt; References' job is to walk
	/// dependents the moment it stops resolving &mdash; adding a kind here
	/// without giving it a stored procedure, a picker and a webhook set first
	/// would hand that page a row it cannot clean up. Asset deletion is a
	/// different operation (ArticleManager.HardDeleteAssets), and so is the
	/// manual's row deletion (RepositoryLinkManager.PermanentlyDelete).
	/// </summary>
	public static IReadOnlyList<ArticleLinkEntityType> EntityTypes { get; } =
	[
		ArticleLinkEntityType.BusinessSystemIntegration,
		ArticleLinkEntityType.BusinessSystem,
		ArticleLinkEntityType.BPMProcess,
		ArticleLinkEntityType.BusinessSystemDomain,
		ArticleLinkEntityType.Service
	];

	/// <summary>
	/// What the Delete screen counts, for the kinds it does. Service stays
	/// outside because Admin &gt; Services has delete only and no page that
	/// offers this counter: a request crafted against it still deletes, and
	/// counting it wrongly would turn a Service's rows away.
	/// </summary>
	public static IReadOnlyList<ArticleLinkEntityType> ImpactEntityTypes { get; } =
	[
		ArticleLinkEntityType.BusinessSystemIntegration,
		ArticleLinkEntityType.BusinessSystem,
		ArticleLinkEntityType.BPMProcess,
		ArticleLinkEntityType.BusinessSystemDomain
	];

	/// <summary>
	/// Removes every listed item permanently, with <paramref name="correlationId"/>
	/// stamped on each deleted link row &mdash; the row's record of the batch it
	/// left in. Returns the refusals, so a writer that cannot honour the picker's
	/// rules is told so instead of deleting anyway.
	/// </summary>
	public virtual List<HardDeleteRefusal> HardDelete(ArticleLinkEntityType entityType, IReadOnlyCollection<int> entityIds, Guid correlationId)
	{
		// Validation runs before the transaction, so an uncovered kind or an empty id list throws
		// ArgumentException before any database work.
		Validate(entityType, entityIds);

		// The refusals list is the lambda's result, passed out through the transaction helper. If
		// the delete throws, the cache steps below never run.
		var refusals = TransactionScopeFactory.InReadCommittedTransaction(() =>
			repositoryEntitiesContext.HardDelete(entityType, entityIds, GetGuid(correlationId)));

		//Only an Integration can be referenced from a cached service catalogue.
		//Domains and BPMs are not part of it.
		if (entityType is ArticleLinkEntityType.BusinessSystemIntegration or ArticleLinkEntityType.Service)
		{
			// A new ServiceManager is built on every call, from the connection string and user
			// kept by the base class.
			new ServiceManager(_connectionString, _currentUser).InvalidateCache();
		}

		//Domains, Systems, Integrations and BPMs all feed the picker lists the
		//next open of an editor asks for.
		DropRepositoryLists(RepositoryLists.All);

		// Caches are dropped whether or not any refusals came back.
		return refusals;
	}

	/// <summary>
	/// What <c>HardDelete(IDs)</c> would do, without doing it: the blockers, and
	/// every Article and Asset it would touch with the reference it would touch
	/// it through &mdash; for the permanent delete page's Impact report. <paramref name="entityType"/>
	/// must be one of <see cref="ImpactEntityTypes"/>.
	/// </summary>
	public virtual Task<RepositoryHardDeleteImpact> GetHardDeleteImpactAsync(ArticleLinkEntityType entityType, IReadOnlyCollection<int> entityIds)
	{
		// Service passes HardDelete's check but is rejected here with ArgumentException, because
		// ImpactEntityTypes leaves it out.
		Validate(entityType, entityIds, ImpactEntityTypes);
		return repositoryEntitiesContext.HardDeleteImpactAsync(entityType, entityIds);
	}

	private static void Validate(ArticleLinkEntityType entityType, IReadOnlyCollection<int> entityIds)
	{
		Validate(entityType, entityIds, EntityTypes);
	}

	/// <summary>
	/// The kind is checked before the ids, so a wrong kind with no ids reports the kind. The
	/// message lists the covered kinds joined by commas; for the impact check it names the four
	/// ImpactEntityTypes members.
	/// </summary>
	private static void Validate(ArticleLinkEntityType entityType, IReadOnlyCollection<int> entityIds, IReadOnlyList<ArticleLinkEntityType> covered)
	{
		//Studio's controller already guards this; the library keeps its own line
		//so a caller that does not go through the controller still cannot scope
		//foreign rows by accident.
		if (!covered.Contains(entityType))
		{
			throw new ArgumentException($"Permanently Delete here covers {string.Join(", ", covered)}, not {entityType}.", nameof(entityType));
		}

		// A null list is handled like an empty one and raises ArgumentException, not
		// ArgumentNullException.
		if (entityIds == null || entityIds.Count == 0)
		{
			throw new ArgumentException("No ids were given.", nameof(entityIds));
		}
	}
}
