namespace Gallerel.Libraries.Core.Interfaces;

using System;
using System.Collections.Generic;

using Model.Config;

/// <summary>
/// Contract for monitoring categories. The filters differ in type between overloads: Count/GetAll
/// take sourceIds as a string, while CountAllRelatedByMessageViewId and
/// GetAllRelatedByMessageViewId take an int array. GetById and GetByKey both take a category id, so
/// callers pick whichever lookup they need. IsNameAvailable takes no id to exclude, so renaming an
/// existing category to its own name must be handled by the caller. Restore takes only an id and
/// returns the category, so callers use that return value rather than a Category they held before
/// Delete. Insert, Update, Save and Restore all return a Category, which callers should use in
/// place of the instance they passed in.
/// </summary>
public interface ICategoryManager
{
    /// <summary>
    /// Counts all.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns></returns>
    int CountAll(string filter = "", string sourceIds = "");

    /// <summary>
    /// Counts all active.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns></returns>
    int CountAllActive(string filter = "", string sourceIds = "");

    /// <summary>
    /// Counts all related by message view id.
    /// </summary>
    /// <param name="messageViewId">The message view id.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns></returns>
    int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null);

    /// <summary>
    /// Deletes the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    void Delete(Category category, Guid correlationId);

    /// <summary>
    /// Gets all active by monitor agent id.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    IList<Category> GetActiveByMonitorAgentId(int sourceId);

    /// <summary>
    /// Gets all.
    /// </summary>
    /// <returns></returns>
    IList<Category> GetAll();

    /// <summary>
    /// Gets all.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    IList<Category> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "");

    /// <summary>
    /// Gets all active.
    /// </summary>
    /// <returns></returns>
    IList<Category> GetAllActive();

    /// <summary>
    /// Gets all active.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="sourceIds">The source ids.</param>
    IList<Category> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "");

    /// <summary>
    /// Gets all categories used by the provided services and/or contracts.
    /// </summary>
    /// <param name="serviceIds">List of service IDs to filter by.</param>
    /// <param name="contractIds">List of contract IDs to filter by.</param>
    /// <param name="numberOfItems">Number of items to return.</param>
    /// <param name="page">Page number.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>List of Category objects.</returns>
    List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter ="");

    /// <summary>
    /// Gets all monitor categories that directly use messageViewId or indirectly (as child subscribers) use message view id,
    /// and its active.
    /// </summary>
    /// <param name="messageViewId">The message view id.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="sourceIds">The source ids.</param>
    IList<Category> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null);

    /// <summary>
    /// Gets by article id.
    /// </summary>
    /// <param name="articleId">The article id.</param>
    List<Category> GetByArticleId(int articleId);

    /// <summary>
    /// Gets by category id.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    Category GetById(int categoryId);

    /// <summary>
    /// Gets by category id.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    Category GetByKey(int categoryId);

    /// <summary>
    /// Gets all by monitor agent id.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    IList<Category> GetByMonitorAgentId(int sourceId);

    /// <summary>
    /// Gets the by name.
    /// </summary>
    /// <param name="name">Name to look for.</param>
    Category GetByName(string name);

    /// <summary>
    /// Inserts the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    Category Insert(Category category, Guid correlationId);

    /// <summary>
    /// Determines whether [is name available] [the specified category name].
    /// </summary>
    /// <param name="categoryName">Name of the category.</param>
    bool IsNameAvailable(string categoryName);

    /// <summary>
    /// Restores the specified category id.
    /// </summary>
    /// <param name="categoryId">The category id.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    Category Restore(int categoryId, Guid correlationId);

    /// <summary>
    /// Saves the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    Category Save(Category category, Guid correlationId);

    /// <summary>
    /// Updates the specified category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    Category Update(Category category, Guid correlationId);
}
