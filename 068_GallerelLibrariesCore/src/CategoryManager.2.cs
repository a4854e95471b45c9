using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class CategoryManager.
///     Implements the <see cref="BaseManager" />
///     Implements the <see cref="ICategoryManager" />
/// </summary>
/// <seealso cref="BaseManager" />
/// <seealso cref="ICategoryManager" />
public class CategoryManager : BaseManager, ICategoryManager
{
    /// <summary>
    /// This is the single data access object for all category reads and writes, created once per
    /// manager.
    /// </summary>
    private readonly Categories categoryContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="CategoryManager" /> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public CategoryManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        => categoryContext = new Categories(connectionString, domainUser);

    /// <summary>
    ///     Gets all.
    /// </summary>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetAll() => categoryContext.SelectAll();

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetAllActive() => categoryContext.SelectAll(false);

    /// <summary>
    ///     Gets all.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        => categoryContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        => categoryContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns>System.Int32.</returns>
    public int CountAll(string filter = "", string sourceIds = "") => categoryContext.CountAll(true, filter, sourceIds);

    /// <summary>
    ///     Counts all active.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns>System.Int32.</returns>
    public int CountAllActive(string filter = "", string sourceIds = "") => categoryContext.CountAll(false, filter, sourceIds);

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    /// <returns>Category.</returns>
    [Obsolete("Use GetById")]
    public Category GetByKey(int categoryId) => categoryContext.SelectById(categoryId);

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    /// <returns>Category.</returns>
    public Category GetById(int categoryId) => categoryContext.SelectById(categoryId);

    /// <summary>
    ///     Gets the by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Category.</returns>
    public Category GetByName(string name) => categoryContext.SelectByName(name);

    /// <summary>
    ///     Gets the by monitor agent identifier.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetByMonitorAgentId(int sourceId) => categoryContext.SelectByMonitorAgentId(sourceId);

    /// <summary>
    ///     Gets the by article identifier.
    /// </summary>
    /// <param name="articleId">The article id.</param>
    /// <returns>List&lt;Category&gt;.</returns>
    public List<Category> GetByArticleId(int articleId) => categoryContext.SelectAllByArticleId(articleId);

    /// <summary>
    ///     Gets the active by monitor agent identifier.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetActiveByMonitorAgentId(int sourceId) => categoryContext.SelectByMonitorAgentId(sourceId, false);

    /// <summary>
    ///     Gets all related by message view id.
    /// </summary>
    /// <param name="messageViewId">The message view id.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns>IList&lt;Category&gt;.</returns>
    public IList<Category> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
        => categoryContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds)
            ;

    /// <summary>
    ///     Counts all related by message view id.
    /// </summary>
    /// <param name="messageViewId">The message view id.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns>System.Int32.</returns>
    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
        => categoryContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);

    /// <summary>
    ///     Inserts the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Category.</returns>
    public Category Insert(Category category, Guid correlationId)
    {
        // A null description is replaced with an empty string before insert, so the stored value
        // is never null on this path.
        if (string.IsNullOrEmpty(category.Description))
        {
            category.Description = "";
        }

        // The correlation id goes through GetGuid, whose handling of an empty Guid is set in
        // BaseManager.
        return categoryContext.Insert(category, GetGuid(correlationId));
    }

    /// <summary>
    ///     Updates the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Category.</returns>
    public Category Update(Category category, Guid correlationId) => categoryContext.Update(category, GetGuid(correlationId));

    /// <summary>
    ///     Restores the specified category.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Category.</returns>
    public Category Restore(int categoryId, Guid correlationId)
    {
        // There is no null check. If the id does not exist, the next line throws
        // NullReferenceException.
        var category = GetById(categoryId);
        category.IsDeleted = false;

        // Save goes to Update because a loaded category has an id. The only change sent is
        // IsDeleted = false.
        return Save(category, GetGuid(correlationId));
    }

    /// <summary>
    ///     Saves the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Category.</returns>
    public Category Save(Category category, Guid correlationId)
    {
        // An id means the row already exists, so it is updated. Without an id it is inserted,
        // which also normalises an empty description.
        if (category.CategoryId.HasValue)
        {
            return Update(category, GetGuid(correlationId));
        }

        return Insert(category, GetGuid(correlationId));
    }

    /// <summary>
    ///     Deletes the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Delete(Category category, Guid correlationId) => categoryContext.Delete(category, GetGuid(correlationId));

    /// <summary>
    ///     Determines whether [is name available] [the specified category name].
    /// </summary>
    /// <param name="categoryName">Name of the category.</param>
    /// <returns><c>true</c> if [is name available] [the specified category name]; otherwise, <c>false</c>.</returns>
    public bool IsNameAvailable(string categoryName)
    {
        // This is true only when no category with the name is found. Each call costs a lookup, and
        // nothing reserves the name before a later insert.
        if (categoryContext.SelectByName(categoryName) is null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Gets all categories that are linked to the specified Services or Contracts.
    /// </summary>
    /// <param name="serviceIds">List of Service IDs.</param>
    /// <param name="contractIds">List of Contract IDs.</param>
    /// <param name="numberOfItems">The number of items per page (-1 for all).</param>
    /// <param name="page">The page number (-1 for all).</param>
    /// <param name="filter">Optional name filter.</param>
    /// <returns>List of categories that are linked to the specified Services or Contracts.</returns>
    public List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
    {
        // Passing -1 for both numberOfItems and page returns every match without paging.
        return categoryContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
    }

    /// <summary>
    ///     Gets light category entities by category IDs. Returns ID, Name, IsDefault, IsDeleted.
    /// </summary>
    /// <param name="categoryIds">List of Category IDs.</param>
    /// <param name="includeDeleted">Whether to include soft-deleted categories.</param>
    /// <returns>List of light categories.</returns>
    public List<Category> GetLightByCategoryIds(List<int> categoryIds, bool includeDeleted)
    {
        // The returned objects hold only id, name, IsDefault and IsDeleted, so other properties
        // must not be relied on.
        return categoryContext.SelectLightByCategoryIds(categoryIds, includeDeleted);
    }
}
