/*
 * Wraps the domain data access and the C4 diagram boundary data access. Reads and counts pass
 * straight through. Every write that changes domains (save, delete, restore) then drops the cached
 * Domains and BPMs repository lists. Save chooses between update and insert, with tags ensured
 * first and custom values compressed. SaveWithDiagramDefaults runs Save and the boundary update in
 * one transaction, so a failed boundary update also undoes the domain save.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Manager for domains.
/// </summary>
public class DomainManager : BaseManager
{
	/// <summary>
	/// Data access for domain rows: every read, count, write, delete and restore in this class goes
	/// through it.
	/// </summary>
	private readonly Domains domainContext;
	/// <summary>
	/// Data access for C4 diagram boundaries, used only when domain defaults are applied to
	/// existing boundaries.
	/// </summary>
	private readonly C4DiagramBoundaries boundaryContext;

	/// <summary>
	/// Create a new instance of DomainManager, and connect to the database.
	/// </summary>
	/// <param name="databaseConnectionString">Connect to the database "Default" by using the connectionstring.</param>
	/// <param name="currentUser">Current username.</param>
	public DomainManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
	{
		this.domainContext = new Domains(databaseConnectionString, currentUser);
		this.boundaryContext = new C4DiagramBoundaries(databaseConnectionString, currentUser);
	}

	/// <summary>
	/// Get all domains, including deleted ones.
	/// </summary>
	/// <returns>List of Domain objects</returns>
	public List<Domain> GetAll()
	{
		// Unlike the overload's default of false, this parameterless form includes deleted
		// domains.
		return this.GetAll(true);
	}

	/// <summary>
	/// Get all domains.
	/// </summary>
	/// <param name="includeDeleted">Boolean value, including deleted domains if true.</param>
	/// <param name="numberOfItems">Number of items per page, Default = -1, Infinity.</param>
	/// <param name="page">Page number, 1-based, Default = -1, 1st Page. Will be recalculated to 0-based index in stored procedure</param>
	/// <param name="filter">Search filter, match towards description field.</param>
	/// <param name="bpmIds">Filter by BPM Ids to only match domains related to any of these BPMs.</param>
	/// <param name="customMetaDataFilters">Filter by custom metadata key/value pairs.</param>
	/// <param name="orderBy">Order by field, and direction.</param>
	/// <param name="componentTypeCategory">Optional component/configuration category bucket filter; null applies no constraint.</param>
	/// <param name="componentTypeId">Optional specific ComponentType id filter; null applies no constraint.</param>
	/// <param name="tagIds">Optional tag ids; a resource matches if it carries at least one of them. Null or empty applies no tag constraint.</param>
	/// <returns>List of Domain objects</returns>
	public List<Domain> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", List<int> bpmIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
	{
		return this.domainContext.SelectAll(includeDeleted, numberOfItems, page, filter, bpmIds, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIds);
	}

	/// <summary>
	/// Get a count of all domains.
	/// </summary>
	/// <param name="includeDeleted">Boolean value, including deleted domains if true.</param>
	/// <param name="filter">Search filter, match towards name and description field.</param>
	/// <param name="bpmIds">Filter by BPM Ids to only match domains related to any of these BPMs.</param>
	/// <param name="customMetaDataFilters">Filter by custom metadata key/value pairs.</param>
	/// <param name="componentTypeCategory">Optional component/configuration category bucket filter; null applies no constraint.</param>
	/// <param name="componentTypeId">Optional specific ComponentType id filter; null applies no constraint.</param>
	/// <param name="tagIds">Optional tag ids; a resource matches if it carries at least one of them. Null or empty applies no tag constraint.</param>
	/// <returns>Total number of domains matching query</returns>
	public int CountAll(bool includeDeleted = false, string filter = "", List<int> bpmIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
	{
		// Takes the same filters as GetAll minus paging and ordering, so it can give the total
		// behind a paged list.
		return this.domainContext.CountAll(includeDeleted, filter, bpmIds, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
	}

	/// <summary>
	/// Save Domain information.
	/// </summary>
	/// <param name="domain">Domain object.</param>
	/// <param name="correlationId">Correlation identifier for logging.</param>
	/// <returns>Domain object of updated/inserted Domain.</returns>
	public virtual Domain Save(Domain domain, Guid correlationId)
	{
		// Tags are ensured before either branch, so an insert and an update both see them.
		this.EnsureTagsExist(domain, GetGuid(correlationId));

		// The presence of an id alone decides between update and insert.
		if (domain.DomainId.HasValue)
		{
			// The write runs through the base class's policy, and the domain is written in its
			// compressed form. The returned object, not the argument, is what the caller gets
			// back.
			var validClientEndpoint = this.policy.Execute(() => this.domainContext.Update((Domain)domain.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));

			// Update API and GUI Lists
			DropRepositoryLists(RepositoryLists.Domains | RepositoryLists.BPMs);

			return validClientEndpoint;
		}
		else
		{
			// Same path as the update branch, except that the returned domain carries the newly
			// assigned id.
			var validClientEndpoint = this.policy.Execute(() => this.domainContext.Insert((Domain)domain.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));

			// Update API and GUI Lists
			DropRepositoryLists(RepositoryLists.Domains | RepositoryLists.BPMs);

			return validClientEndpoint;
		}
	}

	/// <summary>
	/// Save a Domain and apply its Default Boundary Type and Default Type Label to its Boundaries
	/// in the same transaction.
	/// </summary>
	/// <param name="domain">Domain object.</param>
	/// <param name="applyToExistingBoundaries">When true, compatible existing Boundaries are updated; incompatible Boundaries are skipped.</param>
	/// <param name="correlationId">Correlation identifier for logging.</param>
	/// <returns>Saved Domain object.</returns>
	public virtual Domain SaveWithDiagramDefaults(Domain domain, bool applyToExistingBoundaries, Guid correlationId)
	{
		// Without applying to boundaries, this is a plain Save: no transaction is opened here and
		// no boundary is touched.
		if (!applyToExistingBoundaries)
		{
			return this.Save(domain, correlationId);
		}

		Domain saved;
		// With Required, Save's writes and the boundary update share a transaction, joining an
		// ambient one if present.
		using (var transaction = new TransactionScope(TransactionScopeOption.Required))
		{
			saved = this.Save(domain, correlationId);

			// The default boundary type is applied only when the rules report no error for it.
			// Otherwise null is passed, and the default type label is still handed over.
			int? boundaryTypeToApply = Gallerel.Libraries.Model.Config.Types.C4ModelRules.GetDomainDefaultBoundaryTypeError(saved.DefaultBoundaryType) is null
				? saved.DefaultBoundaryType
				: null;

			// The diagram types compatible with the boundary type are converted to their int
			// values. With no boundary type to apply, the list is empty.
			var allowedDiagramTypes = boundaryTypeToApply.HasValue
				? Gallerel.Libraries.Model.Config.Types.C4ModelRules.DiagramTypesForBoundaryType((C4BoundaryType)boundaryTypeToApply.Value)
					.Select(diagramType => (int)diagramType).ToList()
				: new List<int>();

			// DomainId.Value throws if the saved domain came back without an id, and the
			// transaction then rolls back.
			this.boundaryContext.ApplyDomainDefaults(
				saved.DomainId.Value,
				boundaryTypeToApply,
				allowedDiagramTypes,
				saved.DefaultTypeLabel,
				GetGuid(correlationId));

			// Without Complete, disposal rolls back the domain save as well as the boundary
			// update.
			transaction.Complete();
		}

		return saved;
	}

	/// <summary>
	/// Restore a deleted domain.
	/// </summary>
	/// <param name="domainId">Numeric ID for domain to restore.</param>
	/// <param name="correlationId">Correlation identifier for logging.</param>
	public void Restore(int domainId, Guid correlationId)
	{
		// The lists are dropped after the restore so that the restored domain shows up in them
		// again.
		this.domainContext.Restore(domainId, GetGuid(correlationId));

		// Update API and GUI Lists
		DropRepositoryLists(RepositoryLists.Domains | RepositoryLists.BPMs);
	}

	/// <summary>
	/// Delete/Soft Deletes a domain.
	/// </summary>
	/// <param name="domainId">Numeric ID for domain to delete.</param>
	/// <param name="correlationId">Correlation identifier for logging.</param>
	public void Delete(int domainId, Guid correlationId)
	{
		// The lists are dropped so the deleted domain leaves them.
		this.domainContext.Delete(domainId, GetGuid(correlationId));

		// Update API and GUI Lists
		DropRepositoryLists(RepositoryLists.Domains | RepositoryLists.BPMs);
	}

	/// <summary>
	/// Get a specific domain.
	/// </summary>
	/// <param name="domainId">Numeric ID for the domain.</param>
	/// <returns>Domain object or null</returns>
	public Domain GetById(int domainId)
	{
		return this.domainContext.SelectById(domainId);
	}

	/// <summary>
	/// Get a specific domain.
	/// </summary>
	/// <param name="name">Name of the domain</param>
	/// <returns>Domain object or null</returns>
	public Domain GetByName(string name)
	{
		return this.domainContext.SelectByName(name);
	}

	/// <summary>
	/// Test if a specific domain name is available, or already taken
	/// </summary>
	/// <param name="name">Name of the domain</param>
	/// <returns>true if name is available</returns>
	public bool IsNameAvailable(string name)
	{
		// A name counts as available only when no domain with that name is found.
		return this.domainContext.SelectByName(name) == null;
	}

	/// <summary>
	/// Returns a list of all domains matching any of the given domain ids, as a light list.
	/// </summary>
	/// <param name="domainIds">The ids of the domains to return.</param>
	/// <param name="includeDeleted">Boolean value, including deleted domains if true.</param>
	/// <returns>A light list of all domains matching any of the given domain ids.</returns>
	public List<Domain> GetLightByDomainIds(List<int> domainIds, bool includeDeleted = false)
	{
		// Returns the light form of the domains, and deleted ones only when asked for.
		return this.domainContext.SelectLightByDomainIds(domainIds, includeDeleted);
	}
}
