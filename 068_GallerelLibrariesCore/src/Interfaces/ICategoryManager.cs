/*
 * Synchronous contract for categories, with separate all and active-only listings that each have a
 * matching count, lookups by several keys, and writes that carry a correlation id, including
 * Restore after a delete.
 */
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.Interfaces;

public interface ICategoryManager
{
    /// <summary>
    /// The source filter is a string here and in the paged listings, while the message-view members
    /// take the same filter as an int array.
    /// </summary>
    int CountAll(string filter = "", string sourceIds = "");

    int CountAllActive(string filter = "", string sourceIds = "");

    int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null);

    void Delete(Category category, Guid correlationId);
    IList<Category> GetActiveByMonitorAgentId(int sourceId);
    IList<Category> GetAll();
    IList<Category> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "");

    IList<Category> GetAllActive();
    IList<Category> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "");
    /// <summary>
    /// Paging arguments default to -1 here, unlike the paged GetAll and GetAllActive overloads,
    /// where they are required.
    /// </summary>
    List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "");

    IList<Category> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "",
        string orderBy = null, int[] sourceIds = null);
    List<Category> GetByArticleId(int articleId);
    Category GetById(int categoryId);

    Category GetByKey(int categoryId);
    IList<Category> GetByMonitorAgentId(int sourceId);
    Category GetByName(string name);
    Category Insert(Category category, Guid correlationId);
    /// <summary>
    /// IsNameAvailable lets a caller check a name before Insert or Save; Insert, Save, Update and
    /// Restore all return a Category.
    /// </summary>
    bool IsNameAvailable(string categoryName);
    Category Restore(int categoryId, Guid correlationId);
    Category Save(Category category, Guid correlationId);
    Category Update(Category category, Guid correlationId);
}
