/*
 * Wraps a C4ComponentTypes context for the component type catalogue. Every call goes to that one
 * context. Reads, insert, delete, restore and hard delete hand back the context's task without
 * awaiting it. Only UpdateAsync awaits, because the cached Integrations and Domains lists must be
 * dropped after the update finishes. HardDeleteAsync also awaits so it can wrap the refusals the
 * context returns into a HardDeleteOutcome. The constructor chosen decides whether the context is
 * built here or supplied by the caller; after that it never changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using LazyCache;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Repository for the top-level <em>C4 Component Types</em> administrative taxonomy (<c>GH-C4-064</c>, EPIC-WEBAPP-9 E.A3/E.A4).
/// Sits one abstraction tier above the existing intra-diagram category strings: each C4 component refers to a C4 component
/// type via FK for admin browse/filter, while keeping its free-text <c>Category</c> as a per-diagram canvas label.
/// </summary>
/// <remarks>
/// <para>WHY two constructors: matches the unit-test seam pattern (e.g. <c>C4ArtifactRepository</c>) — production resolution
/// uses the DI container, while tests inject a pre-built <see cref="C4ComponentTypes"/> together with a stub
/// <see cref="IRepositoryCacheService"/>.</para>
/// <para>WHY cache invalidation here: the C4 components list embeds the category, so an update that may change effective
/// category values (rename or description edit) must drop <see cref="RepositoryLists.Integrations"/> and
/// <see cref="RepositoryLists.Domains"/> caches; otherwise the summary endpoint serves stale data.</para>
/// </remarks>
public class C4ComponentTypeRepository : BaseManager, IC4ComponentTypeService
{
    /// <summary>
    /// The only state besides what BaseManager holds; set once by either constructor and shared by
    /// every method call.
    /// </summary>
    private readonly C4ComponentTypes _c4ComponentTypesContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="C4ComponentTypeRepository"/> class with the specified connection string and user.
    /// </summary>
    /// <param name="connectionString">Database connection string.</param>
    /// <param name="currentUser">Current user for auditing and filtering.</param>
    public C4ComponentTypeRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        // Builds the context from the same connection string and user passed to the base, so both
        // act for the same caller against the same database.
        _c4ComponentTypesContext = new C4ComponentTypes(connectionString, currentUser);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="C4ComponentTypeRepository"/> class with the specified context (unit-test seam).
    /// </summary>
    /// <param name="connectionString">Database connection string.</param>
    /// <param name="currentUser">Current user for auditing and filtering.</param>
    /// <param name="c4ComponentTypes">Pre-built <see cref="C4ComponentTypes"/> context (typically wrapping a stub <see cref="IRepositoryCacheService"/>).</param>
    public C4ComponentTypeRepository(string connectionString, string currentUser, C4ComponentTypes c4ComponentTypes) : base(connectionString, currentUser)
    {
        // Stored as given; all later calls use this instance, so a test stub fully controls what
        // the repository returns.
        _c4ComponentTypesContext = c4ComponentTypes;
    }

    /// <summary>See <see cref="C4ComponentTypes.SelectAllAsync"/>.</summary>
    public Task<List<C4ComponentTypeModel>> GetAllAsync(
        string search = null,
        string category = null,
        int numberOfItems = -1,
        int page = -1,
        string orderBy = "Category ASC, SortOrder ASC, Name ASC",
        bool includeDeleted = false)
    {
        // Every argument passes through unchanged, including the default sort string and the -1
        // paging values; what -1 means is decided by the context.
        return _c4ComponentTypesContext.SelectAllAsync(search, category, numberOfItems, page, orderBy, includeDeleted);
    }

    /// <summary>See <see cref="C4ComponentTypes.CountAllAsync"/>.</summary>
    public Task<int> CountAllAsync(string search = null, string category = null, bool includeDeleted = false)
    {
        return _c4ComponentTypesContext.CountAllAsync(search, category, includeDeleted);
    }

    /// <summary>See <see cref="C4ComponentTypes.SearchByNameAsync"/>.</summary>
    public Task<List<C4ComponentTypeModel>> SearchAsync(string searchTerm)
    {
        return _c4ComponentTypesContext.SearchByNameAsync(searchTerm);
    }

    /// <summary>See <see cref="C4ComponentTypes.IsNameAvailableAsync"/>.</summary>
    public Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
    {
        // excludeId passes straight through, so a caller checking an edit can pass the type's own
        // id.
        return _c4ComponentTypesContext.IsNameAvailableAsync(name, excludeId);
    }

    /// <summary>See <see cref="C4ComponentTypes.SelectByIdAsync"/>.</summary>
    public Task<C4ComponentTypeModel> GetByIdAsync(int typeId)
    {
        return _c4ComponentTypesContext.SelectByIdAsync(typeId);
    }

    /// <summary>See <see cref="C4ComponentTypes.SelectUsageAsync"/>.</summary>
    public Task<List<C4ComponentTypeUsageModel>> GetUsageAsync(int typeId)
    {
        return _c4ComponentTypesContext.SelectUsageAsync(typeId);
    }

    /// <summary>See <see cref="C4ComponentTypes.InsertAsync"/>.</summary>
    public Task<C4ComponentTypeModel> InsertAsync(C4ComponentTypeModel model, Guid correlationId)
    {
        return _c4ComponentTypesContext.InsertAsync(model, correlationId);
    }

    /// <summary>
    /// See <see cref="C4ComponentTypes.UpdateAsync"/>; also drops <see cref="RepositoryLists.Integrations"/> + <see cref="RepositoryLists.Domains"/> caches
    /// so the C4 components list summary picks up any rename or description change on the embedded category.
    /// </summary>
    public async Task<C4ComponentTypeModel> UpdateAsync(C4ComponentTypeModel model, Guid correlationId)
    {
        // Awaited before the cache drop so the drop runs only after the update completes; if the
        // update throws, the exception propagates and the caches are left as they were.
        var result = await _c4ComponentTypesContext.UpdateAsync(model, correlationId);

        // WHY (GH-C4-064): a rename or description edit on the type changes the effective category that surfaces inside each
        // C4Component.Category in the embedded summary; drop the C4-components cache so the next list call rebuilds.
        DropRepositoryLists(RepositoryLists.Integrations | RepositoryLists.Domains);

        // The context's result is returned unchanged; the cache drop adds nothing to it.
        return result;
    }

    /// <summary>See <see cref="C4ComponentTypes.DeleteAsync"/>.</summary>
    public Task DeleteAsync(int typeId, Guid correlationId)
    {
        // Unlike UpdateAsync, this path drops no cached lists.
        return _c4ComponentTypesContext.DeleteAsync(typeId, correlationId);
    }

    /// <summary>See <see cref="C4ComponentTypes.RestoreAsync"/>.</summary>
    public Task RestoreAsync(int typeId, Guid correlationId)
    {
        return _c4ComponentTypesContext.RestoreAsync(typeId, correlationId);
    }

    /// <summary>See <see cref="C4ComponentTypes.HardDeleteAsync"/>.</summary>
    public async Task<HardDeleteOutcome> HardDeleteAsync(IEnumerable<int> typeIds, Guid correlationId)
    {
        // Awaited so the refusals can be wrapped; an exception from the context propagates instead
        // of producing an outcome.
        var refusals = await _c4ComponentTypesContext.HardDeleteAsync(typeIds, correlationId);
        // Completed is always true whenever the context call returns, whatever the refusals
        // contain; callers must inspect Refusals to learn which ids were not deleted.
        return new HardDeleteOutcome { Completed = true, Refusals = refusals };
    }
}
