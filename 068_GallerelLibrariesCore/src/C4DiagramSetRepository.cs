/*
 * Exposes diagram set operations by forwarding each call to one C4DiagramSets context held for the
 * repository's lifetime. Listing, counting, lookup, writes and tag calls pass their arguments
 * through unchanged. Only AddTagAsync and RemoveTagAsync add logic of their own: each reads the
 * set's current tags through HasTagAsync first and writes only when that changes something,
 * reporting with a bool whether it did.
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

public class C4DiagramSetRepository : BaseManager
{
    /// <summary>
    /// Set once by a constructor and never reassigned, so every method in the class talks to the
    /// same context instance.
    /// </summary>
    private readonly C4DiagramSets _c4DiagramSetsContext;

    public C4DiagramSetRepository(string connectionString, string currentUser)
        : base(connectionString, currentUser) => _c4DiagramSetsContext = new C4DiagramSets(connectionString, currentUser);

    /// <summary>
    /// Uses the supplied context instead of building one from the connection string, while the base
    /// class still receives the connection string and user.
    /// </summary>
    public C4DiagramSetRepository(string connectionString, string currentUser, C4DiagramSets c4DiagramSets)
        : base(connectionString, currentUser) => _c4DiagramSetsContext = c4DiagramSets;

    public Task<List<C4DiagramSetModel>> GetAllAsync()
        => _c4DiagramSetsContext.SelectAllAsync();

    /// <summary>
    /// Paging, filter and ordering values reach the context unchanged; a null tagIds and a false
    /// includeDeleted are the defaults.
    /// </summary>
    public Task<List<C4DiagramSetModel>> GetAllAsync(
        int numberOfItems,
        int page,
        string filter,
        string orderBy,
        List<int> tagIds = null,
        bool includeDeleted = false)
        => _c4DiagramSetsContext.SelectAllAsync(numberOfItems, page, filter, orderBy, tagIds, includeDeleted);

    public Task<int> CountAllAsync(
        string filter = "",
        List<int> tagIds = null,
        bool includeDeleted = false)
        => _c4DiagramSetsContext.CountAllAsync(filter, tagIds, includeDeleted);

    /// <summary>
    /// Same paging contract as GetAllAsync, limited to the given readableSetIds; pass identical
    /// filter, tagIds and includeDeleted to CountAllInSetsAsync so totals match the pages.
    /// </summary>
    public Task<List<C4DiagramSetModel>> GetAllInSetsAsync(
        IReadOnlyCollection<int> readableSetIds,
        int numberOfItems,
        int page,
        string filter,
        string orderBy,
        List<int> tagIds = null,
        bool includeDeleted = false)
        => _c4DiagramSetsContext.SelectAllInSetsAsync(readableSetIds, numberOfItems, page, filter, orderBy, tagIds, includeDeleted);

    public Task<int> CountAllInSetsAsync(
        IReadOnlyCollection<int> readableSetIds,
        string filter = "",
        List<int> tagIds = null,
        bool includeDeleted = false)
        => _c4DiagramSetsContext.CountAllInSetsAsync(readableSetIds, filter, tagIds, includeDeleted);

    public Task<bool> IsNameAvailableAsync(
        string name,
        int? excludeId = null)
        => _c4DiagramSetsContext.IsNameAvailableAsync(name, excludeId);

    public Task<C4DiagramSetModel> GetByIdAsync(int c4DiagramSetId)
        => _c4DiagramSetsContext.SelectByIdAsync(c4DiagramSetId);

    public Task<C4DiagramSetModel> InsertAsync(
        C4DiagramSetModel model,
        Guid correlationId)
        => _c4DiagramSetsContext.InsertAsync(model, correlationId);

    public Task<C4DiagramSetModel> UpdateAsync(
        C4DiagramSetModel model,
        Guid correlationId)
        => _c4DiagramSetsContext.UpdateAsync(model, correlationId);

    public Task DeleteAsync(
        int c4DiagramSetId,
        Guid correlationId)
        => _c4DiagramSetsContext.DeleteAsync(c4DiagramSetId, correlationId);

    public Task RestoreAsync(
        int c4DiagramSetId,
        Guid correlationId)
        => _c4DiagramSetsContext.RestoreAsync(c4DiagramSetId, correlationId);

    public Task HardDeleteAsync(
        int c4DiagramSetId,
        Guid correlationId)
        => _c4DiagramSetsContext.HardDeleteAsync(c4DiagramSetId, correlationId);

    /// <summary>
    /// onlyPermitted defaults to true when the caller omits it.
    /// </summary>
    public Task<List<int>> SelectIdsByRolesAsync(
        List<int> roleIds,
        bool onlyPermitted = true)
        => _c4DiagramSetsContext.SelectIdsByRolesAsync(roleIds, onlyPermitted);

    public Task<List<Tag>> GetTagsByC4DiagramSetIdAsync(int c4DiagramSetId)
        => _c4DiagramSetsContext.GetTagsByC4DiagramSetIdAsync(c4DiagramSetId);

    public Task InsertTagInC4DiagramSetAsync(
        int tagId,
        int c4DiagramSetId,
        Guid correlationId)
        => _c4DiagramSetsContext.InsertTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);

    public Task DeleteTagInC4DiagramSetAsync(
        int tagId,
        int c4DiagramSetId,
        Guid correlationId)
        => _c4DiagramSetsContext.DeleteTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);

    /// <summary>
    /// Forwards straight to the context with no membership check, unlike AddTagAsync and
    /// RemoveTagAsync below.
    /// </summary>
    public Task ReplaceTagsInC4DiagramSetAsync(
        int c4DiagramSetId,
        IEnumerable<int> tagIds,
        Guid correlationId)
        => _c4DiagramSetsContext.ReplaceTagsInC4DiagramSetAsync(c4DiagramSetId, tagIds, correlationId);

    /// <summary>
    /// Returns false without writing when the tag is already on the set. For example, with tags {3,
    /// 7}, adding 7 returns false, while adding 5 inserts it and returns true.
    /// </summary>
    public async Task<bool> AddTagAsync(
        int tagId,
        int c4DiagramSetId,
        Guid correlationId)
    {
        if (await HasTagAsync(tagId, c4DiagramSetId))
            return false;

        await InsertTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);
        return true;
    }

    /// <summary>
    /// Mirror of AddTagAsync: with tags {3, 7}, removing 5 returns false and writes nothing, while
    /// removing 3 deletes it and returns true.
    /// </summary>
    public async Task<bool> RemoveTagAsync(
        int tagId,
        int c4DiagramSetId,
        Guid correlationId)
    {
        if (!await HasTagAsync(tagId, c4DiagramSetId))
            return false;

        await DeleteTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);
        return true;
    }

    /// <summary>
    /// Loads the set's whole tag list and matches on TagId, so each add or remove costs one read
    /// plus at most one write; an empty list yields false.
    /// </summary>
    private async Task<bool> HasTagAsync(
        int tagId,
        int c4DiagramSetId)
    {
        var tags = await GetTagsByC4DiagramSetIdAsync(c4DiagramSetId);
        return tags.Any(tag => tag.TagId == tagId);
    }
}
