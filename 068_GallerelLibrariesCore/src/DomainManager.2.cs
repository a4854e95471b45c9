namespace Gallerel.Libraries.Core;
using Polly;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Resilience;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// The class <c>DomainManager</c>.
/// </summary>
/// <seealso cref="Core.Interfaces.BaseManager"/>.
public class DomainManager : BaseManager
{
    private readonly DAL.Config.Domains domainContext;

	/// <summary>
	/// Initializes a new instance of the <see cref="DomainManager"/> class.
	/// </summary>
	/// <param name="databaseConnectionString">The database connection string.</param>
	/// <param name="currentUser">The current user.</param>
	public DomainManager(string databaseConnectionString
		, string currentUser)
		: base(databaseConnectionString
			 , currentUser)
	{
		// Initialize DAL.
		domainContext = new DAL.Config.Domains(databaseConnectionString
											  , currentUser); 
	}

	/// <summary>
	/// Gets all Domains.
	/// </summary>
	/// <returns>List&lt;Domain&gt;.</returns>
	public List<Domain> GetAll()
	{
		// Passes includeDeleted true, unlike the overload's default of false, so deleted domains
		// are included; -1 and empty strings are the same values the overload uses as its
		// defaults.
		return GetAll(includeDeleted: true
			, numberOfItems: -1
			, page: -1
			, filter: ""
			, bpmIds: null
			, customMetaDataFilters: null
			, orderBy: "");
	}

	/// <summary>
	/// Gets all Domains matching any of the filters in the domain search filter.
	/// </summary>
	/// <param name="includeDeleted">If set to <c>true</c> [include deleted].</param>
	/// <param name="numberOfItems">The number of items.</param>
	/// <param name="page">The page.</param>
	/// <param name="filter">The filter.</param>
	/// <param name="bpmIds">The business process ids.</param>
	/// <param name="customMetaDataFilters">The custom meta data filters.</param>
	/// <param name="orderBy">The order by.</param>
	/// <param name="componentTypeCategory">The component type category.</param>
	/// <param name="componentTypeId">The component type identifier.</param>
	/// <returns></returns>
	public List<Domain> GetAll(
		bool includeDeleted = false
		, int numberOfItems = -1
		, int page = -1
		, string filter = ""
		, List<int> bpmIds = null
		, List<CustomMetaDataFilter> customMetaDataFilters = null
		, string orderBy = ""
		, string componentTypeCategory = null
		, int? componentTypeId = null)
	{
		// Parameters are passed through unchanged; filtering, paging and ordering are decided in
		// the data layer.
		return domainContext.SelectAll(includeDeleted : includeDeleted
			, numberOfItems : numberOfItems
			, page : page
			, filter : filter
			, bpmIds : bpmIds
			, customMetaDataFilters : customMetaDataFilters
			, orderBy : orderBy
			, componentTypeCategory : componentTypeCategory
			, componentTypeId : componentTypeId);
	}

	/// <summary>
	/// Counts all Domains filtered as SelectAll, ignoring paging.
	/// </summary>
	/// <param name="includeDeleted">If set to <c>true</c> [include deleted].</param>
	/// <param name="filter">The filter.</param>
	/// <param name="bpmIds">The business process ids.</param>
	/// <param name="customMetaDataFilters">The custom meta data filters.</param>
	/// <param name="componentTypeCategory">The component type category.</param>
	/// <param name="componentTypeId">The component type identifier.</param>
	/// <returns>The total match count ignoring paging.</returns>
	public int CountAll(
		bool includeDeleted = false
		, string filter = ""
		, List<int> bpmIds = null
		, List<CustomMetaDataFilter> customMetaDataFilters = null
		, string componentTypeCategory = null
		, int? componentTypeId = null)
	{
		// Takes the same filters as GetAll but no paging or ordering, so it gives the total for a
		// paged list.
		return domainContext.CountAll(includeDeleted : includeDeleted
			, filter : filter
			, bpmIds : bpmIds
			, customMetaDataFilters : customMetaDataFilters
			, componentTypeCategory : componentTypeCategory
			, componentTypeId : componentTypeId);
	}

	/// <summary>
	/// Saves the specified Domain.
	/// </summary>
	/// <param name="domain">The Domain to save.</param>
	/// <param name="correlationId">The correlation identifier.</param>
	/// <returns>Returns modified row(s).</returns>
	public virtual Domain Save(Domain domain, Guid correlationId)
	{
		// Update info.
		if (domain.DomainId != null)
		{
			// Update and insert both go through the inherited policy, so a failed write may be
			// retried; compression runs inside the lambda and so is repeated on each attempt.
			return policy.Execute(() => this.domainContext.Update(
				CustomValuesExtension.CompressNewCustomValuesFileBase64(domain),
				GetGuid(correlationId)));
		}

		// Insert info.
		return policy.Execute(() => this.domainContext.Insert(
			CustomValuesExtension.CompressNewCustomValuesFileBase64(domain),
			GetGuid(correlationId)));
	}

	/// <summary>
	/// Restores the specified domain identifier.
	/// </summary>
	/// <param name="domainId">The domain identifier.</param>
	/// <param name="correlationId">The correlation identifier.</param>
	public void Restore(int domainId
		, Guid correlationId)
	{
		// Restore and Delete call the data layer directly, outside the retry policy used by Save.
		domainContext.Restore(domainId
			, GetGuid(correlationId));
	}

	/// <summary>
	/// Deletes the specified domain identifier.
	/// </summary>
	/// <param name="domainId">The domain identifier.</param>
	/// <param name="correlationId">The correlation identifier.</param>
	public void Delete(int domainId
		, Guid correlationId)
	{
		domainContext.Delete(domainId
			, GetGuid(correlationId));
	}

	/// <summary>
	/// Gets the requested Domain by its identifier.
	/// </summary>
	/// <param name="domainId">The domain identifier.</param>
	/// <returns>Returns the requested domain's data.</returns>
	public Domain GetById(int domainId)
	{
		return domainContext.SelectById(domainId);
	}

	/// <summary>
	/// Gets the requested Domain by its name.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <returns>Returns the requested domain's data.</returns>
	public Domain GetByName(string name)
	{
		return domainContext.SelectByName(name);
	}

    /// <summary>
    /// Checks if the name is available.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Returns true if the name is available.</returns>
    public bool IsNameAvailable(string name)
    {
		// Any domain with this name makes it unavailable, so the outcome depends on whether
		// SelectByName also returns deleted domains.
		return domainContext.SelectByName(name) == null ? true : false;
    }

	/// <summary>
	/// Gets the light by domain-ids.
	/// </summary>
	/// <param name="domainIds">The domain identifiers.</param>
	/// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
	/// <returns>System.Collections.Generic.List&lt;Gallerel.Libraries.Model.Config.Domain&gt;.</returns>
	public List<Domain> GetLightByDomainIds(List<int> domainIds, bool includeDeleted = false)
	{
		return domainContext.SelectLightByDomainIds(domainIds, includeDeleted);
	}
}
