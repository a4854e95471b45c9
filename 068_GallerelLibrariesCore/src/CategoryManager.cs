/*
 * Reads, counts and writes categories by passing every call to one Categories data context, built
 * from the same connection string and user as the base manager. Listing and counting methods come
 * in pairs that differ only in the boolean given to the context: true for the All variants and
 * false for the Active variants. Writes pass the correlation id through the base GetGuid before
 * handing it on. Save is the single entry point that chooses Insert or Update, and Restore relies
 * on it.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using System.Linq;

namespace Gallerel.Libraries.Core
{
  public class CategoryManager : BaseManager, ICategoryManager
  {
    /// <summary>
    /// The only data access object; it is created once in the constructor and never replaced.
    /// </summary>
    private readonly Categories categoryContext;

    public CategoryManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      this.categoryContext = new Categories(connectionString, domainUser);
    }

    public IList<Category> GetAll()
    {
      return categoryContext.SelectAll(true);
    }

    public IList<Category> GetAllActive()
    {
      return categoryContext.SelectAll(false);
    }

    /// <summary>
    /// Paged overload; filter, sourceIds and orderBy pass through unchanged, and the context result
    /// is copied into a list.
    /// </summary>
    public IList<Category> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
    {
      return categoryContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();
    }

    public IList<Category> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
    {
      return categoryContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();
    }

    /// <summary>
    /// Counts with the same filter and sourceIds as the paged GetAll, so a caller can size pages
    /// against it.
    /// </summary>
    public int CountAll(string filter = "", string sourceIds = "")
    {
      return categoryContext.CountAll(true, filter, sourceIds);
    }

    public int CountAllActive(string filter = "", string sourceIds = "")
    {
      return categoryContext.CountAll(false, filter, sourceIds);
    }

    /// <summary>
    /// GetByKey is OBSOLETE, use GetById instead
    /// </summary>
    [Obsolete("Use GetById")]
    public Category GetByKey(int categoryId)
    {
      // Only forwards to GetById, so both return the same category.
      return GetById(categoryId);
    }

    public Category GetById(int categoryId)
    {
      return categoryContext.SelectById(categoryId);
    }

    public Category GetByName(string name)
    {
      return categoryContext.SelectByName(name);
    }

    /// <summary>
    /// Passes true to the context, like the GetAll family; GetActiveByMonitorAgentId is the same
    /// query with false.
    /// </summary>
    public IList<Category> GetByMonitorAgentId(int sourceId)
    {
      return categoryContext.SelectByMonitorAgentId(sourceId, true);
    }

    public List<Category> GetByArticleId(int articleId)
    {
      return categoryContext.SelectAllByArticleId(articleId);
    }

    public IList<Category> GetActiveByMonitorAgentId(int sourceId)
    {
      return categoryContext.SelectByMonitorAgentId(sourceId, false);
    }

    public IList<Category> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
    {
      return categoryContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds);
    }

    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
    {
      return categoryContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);
    }

    public Category Insert(Category category, Guid correlationId)
    {
      // A null Description becomes an empty string before the insert.
      if (string.IsNullOrEmpty(category.Description))
        category.Description = "";

      return categoryContext.Insert(category, GetGuid(correlationId));
    }

    public Category Update(Category category, Guid correlationId)
    {
      return categoryContext.Update(category, GetGuid(correlationId));
    }

    public Category Restore(int categoryId, Guid correlationId)
    {
      // Loads the stored category, clears IsDeleted and saves it, so a restore is an ordinary Save
      // of the reloaded record.
      var category = GetById(categoryId);
      category.IsDeleted = false;

      return this.Save(category, GetGuid(correlationId));
    }

    public Category Save(Category category, Guid correlationId)
    {
      // A set CategoryId means the category already exists and is updated; a null one sends it to
      // Insert, which also applies the Description default.
      if (category.CategoryId != null)
      {
        return this.Update(category, GetGuid(correlationId));
      }
      else
      {
        return this.Insert(category, GetGuid(correlationId));
      }
    }

    public void Delete(Category category, Guid correlationId)
    {
      categoryContext.Delete(category, GetGuid(correlationId));
    }

    public bool IsNameAvailable(string categoryName)
    {
      var categoryWithName = this.categoryContext.SelectByName(categoryName);
      // True only when the name lookup returns null, so any category already holding that name
      // makes it unavailable.
      return categoryWithName == null;
    }

    /// <summary>
    /// Returns all categories related to the given service and/or contract IDs.
    /// </summary>
    public List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
    {
      return categoryContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
    }

    public List<Category> GetLightByCategoryIds(List<int> categoryIds, bool includeDeleted)
    {
      return categoryContext.SelectLightByCategoryIds(categoryIds, includeDeleted);
    }
  }
}
