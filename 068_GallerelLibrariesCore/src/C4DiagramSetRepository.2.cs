using System;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Contains Data Access code to manage <see cref="C4DiagramSetModel"/> objects for a given user.
    /// </summary>
    public class C4DiagramSetRepository : BaseManager
    {
        /// <summary>
        /// Every public method forwards to this DAL instance, so its behaviour on paging, filters
        /// and roles is the behaviour callers get.
        /// </summary>
        private readonly C4DiagramSets _c4DiagramSetsContext;

        /// <summary>
        /// Constructor for the <see cref="C4DiagramSetRepository"/> class. 
        /// </summary>
        /// <param name="connectionString">A string that connects to a database.</param>
        /// <param name="currentUser">A string that identifies the user.</param>
        public C4DiagramSetRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            // This constructor builds its own DAL from the same connection string and user given
            // to the base class, so both act as the same user.
            _c4DiagramSetsContext = new C4DiagramSets(connectionString, currentUser);
        }

        /// <summary>
        /// Constructor for the <see cref="C4DiagramSetRepository"/> class. 
        /// </summary>
        /// <param name="connectionString">A string that connects to a database.</param>
        /// <param name="currentUser">A string that identifies the user.</param>
        /// <param name="c4DiagramSets">The <c>C4DiagramSets</c> DAL instance to use for database operations.</param>
        public C4DiagramSetRepository(string connectionString, string currentUser, C4DiagramSets c4DiagramSets) : base(connectionString, currentUser)
        {
            // The injected DAL is stored without a null check. A null here only fails at the first
            // method call.
            _c4DiagramSetsContext = c4DiagramSets;
        }

        /// <summary>
        /// Gets all C4 diagram sets across all roles.
        /// </summary>
        /// <returns>List of all C4 diagram sets.</returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<C4DiagramSetModel>> GetAllAsync()
        {
            // These methods are not async and return the DAL task directly. An exception the DAL
            // throws before it creates the task reaches the caller at call time, not when the task
            // is awaited.
            return _c4DiagramSetsContext.SelectAllAsync();
        }

        /// <summary>
        /// Gets all C4 diagram sets with advanced pagination, filtering, and sorting support.
        /// </summary>
        /// <param name="numberOfItems">Maximum number of items to return.</param>
        /// <param name="page">Current page number (1-based).</param>
        /// <param name="filter">Filter criteria to find with operator support (contains, =, IS NOT NULL, IS NULL).</param>
        /// <param name="orderBy">Order by criteria.</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns>List of C4 diagram sets matching the criteria.</returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<C4DiagramSetModel>> GetAllAsync(int numberOfItems, int page, string filter, string orderBy, System.Collections.Generic.List<int>? tagIds = null)
        {
            // The page number is passed through unchanged, and no range check happens here. Values
            // below 1 or a zero item count go to the DAL exactly as given.
            return _c4DiagramSetsContext.SelectAllAsync(numberOfItems, page, filter, orderBy, tagIds);
        }

        /// <summary>
        /// Gets the total count of C4 diagram sets matching the filter criteria.
        /// </summary>
        /// <param name="filter">Filter criteria to match. Null or empty means no filter.</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns>Total count of matching C4 diagram sets.</returns>
        public System.Threading.Tasks.Task<int> CountAllAsync(string filter = "", System.Collections.Generic.List<int>? tagIds = null)
        {
            // The default filter is an empty string, not null. Callers that omit tagIds pass null
            // through to the DAL.
            return _c4DiagramSetsContext.CountAllAsync(filter, tagIds);
        }

        /// <summary>
        /// Gets C4 diagram sets by role IDs.
        /// </summary>
        /// <param name="roleIds">Collection of role IDs to filter by.</param>
        /// <param name="numberOfItems">Maximum number of items to return.</param>
        /// <param name="page">Current page number (1-based).</param>
        /// <param name="filter">Filter criteria to find with operator support (contains, =, IS NOT NULL, IS NULL).</param>
        /// <param name="orderBy">Order by criteria.</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns>List of C4 diagram sets accessible by the specified roles.</returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<C4DiagramSetModel>> GetAllByRolesAsync(System.Collections.Generic.List<int> roleIds, int numberOfItems, int page, string filter, string orderBy, System.Collections.Generic.List<int>? tagIds = null)
        {
            // A null or empty roleIds list is forwarded as is. This layer adds no role check of
            // its own.
            return _c4DiagramSetsContext.SelectAllByRolesAsync(roleIds, numberOfItems, page, filter, orderBy, tagIds);
        }

        /// <summary>
        /// Gets the total count of C4 diagram sets accessible by the specified roles.
        /// </summary>
        /// <param name="roleIds">Collection of role IDs to filter by.</param>
        /// <param name="filter">Filter criteria to match. Null or empty means no filter.</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns>Total count of matching C4 diagram sets.</returns>
        public System.Threading.Tasks.Task<int> CountAllByRolesAsync(System.Collections.Generic.List<int> roleIds, string filter = "", System.Collections.Generic.List<int>? tagIds = null)
        {
            // The count takes the same roleIds, filter and tagIds as GetAllByRolesAsync. Keep the
            // arguments aligned so page totals match the listed items.
            return _c4DiagramSetsContext.CountAllByRolesAsync(roleIds, filter, tagIds);
        }

        /// <summary>
        /// Checks if a C4 diagram set name is available (not already in use).
        /// </summary>
        /// <param name="name">The name to check availability for.</param>
        /// <param name="excludeId">Optional ID to exclude from the check (e.g., when updating an existing diagram set).</param>
        /// <returns>True if the name is available, false if it's already in use.</returns>
        public System.Threading.Tasks.Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
        {
            // Pass the set's own ID as excludeId when renaming it, so the set's current name does
            // not count as taken.
            return _c4DiagramSetsContext.IsNameAvailableAsync(name, excludeId);
        }

        /// <summary>
        /// Gets a specific C4 diagram set by ID.
        /// </summary>
        /// <param name="c4DiagramSetId">The C4 diagram set ID.</param>
        /// <returns>The C4 diagram set if found, otherwise null.</returns>
        public System.Threading.Tasks.Task<C4DiagramSetModel?> GetByIdAsync(int c4DiagramSetId)
        {
            // A missing ID yields a null model rather than an exception, so callers must check the
            // result.
            return _c4DiagramSetsContext.SelectByIdAsync(c4DiagramSetId);
        }

        /// <summary>
        /// Inserts a new C4 diagram set.
        /// </summary>
        /// <param name="model">The C4 diagram set model to insert.</param>
        /// <param name="correlationId">Correlation ID for tracking.</param>
        /// <returns>The inserted C4 diagram set with generated ID and timestamp.</returns>
        public System.Threading.Tasks.Task<C4DiagramSetModel?> InsertAsync(C4DiagramSetModel model, System.Guid correlationId)
        {
            // The result is nullable, so callers must handle a null instead of assuming an ID was
            // generated.
            return _c4DiagramSetsContext.InsertAsync(model, correlationId);
        }

        /// <summary>
        /// Updates an existing C4 diagram set.
        /// </summary>
        /// <param name="model">The C4 diagram set model to update.</param>
        /// <param name="correlationId">Correlation ID for tracking.</param>
        /// <returns>Updated C4 diagram set model.</returns>
        public System.Threading.Tasks.Task<C4DiagramSetModel> UpdateAsync(C4DiagramSetModel model, System.Guid correlationId)
        {
            // Unlike InsertAsync, the declared result is not nullable.
            return _c4DiagramSetsContext.UpdateAsync(model, correlationId);
        }

        /// <summary>
        /// Deletes a C4 diagram set from the database.
        /// </summary>
        /// <param name="c4DiagramSetId">The ID of the C4 diagram set to delete.</param>
        /// <param name="correlationId">Correlation ID for tracking the operation in audit logs.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public System.Threading.Tasks.Task DeleteAsync(int c4DiagramSetId, System.Guid correlationId)
        {
            // The correlationId is forwarded so this delete can be traced together with the other
            // steps of the same operation.
            return _c4DiagramSetsContext.DeleteAsync(c4DiagramSetId, correlationId);
        }

        /// <summary>
        /// Selects C4 diagram set IDs by role IDs.
        /// </summary>
        /// <param name="roleIds">Collection of role IDs to filter by.</param>
        /// <param name="onlyPermitted">Whether to include only permitted ArticleRoles (Read or Write). Default is true.</param>
        /// <returns>List of C4 diagram set IDs accessible by the specified roles.</returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<int>> SelectIdsByRolesAsync(System.Collections.Generic.List<int> roleIds, bool onlyPermitted = true)
        {
            // With onlyPermitted left at true, only sets with permitted roles are returned. Pass
            // false to include every linked set.
            return _c4DiagramSetsContext.SelectIdsByRolesAsync(roleIds, onlyPermitted);
        }

        /// <summary>
        /// Gets all tags for a specific C4 diagram set.
        /// </summary>
        /// <param name="c4DiagramSetId">C4 diagram set ID.</param>
        /// <returns>List of tags for the C4 diagram set.</returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<ArticleTag>> GetTagsByC4DiagramSetIdAsync(int c4DiagramSetId)
        {
            return _c4DiagramSetsContext.GetTagsByC4DiagramSetIdAsync(c4DiagramSetId);
        }

        /// <summary>
        /// Associates a tag with a C4 diagram set.
        /// </summary>
        /// <param name="tagId">Tag ID to associate.</param>
        /// <param name="c4DiagramSetId">C4 diagram set ID.</param>
        /// <param name="correlationId">Correlation ID for tracking.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public System.Threading.Tasks.Task InsertTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, System.Guid correlationId)
        {
            // The tag and set IDs are forwarded in this order, tag first. Swapping them still
            // compiles, because both are ints.
            return _c4DiagramSetsContext.InsertTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);
        }

        /// <summary>
        /// Removes a tag association from a C4 diagram set.
        /// </summary>
        /// <param name="tagId">Tag ID to remove.</param>
        /// <param name="c4DiagramSetId">C4 diagram set ID.</param>
        /// <param name="correlationId">Correlation ID for tracking.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public System.Threading.Tasks.Task DeleteTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, System.Guid correlationId)
        {
            // The parameter order, tag first and then set, matches InsertTagInC4DiagramSetAsync.
            return _c4DiagramSetsContext.DeleteTagInC4DiagramSetAsync(tagId, c4DiagramSetId, correlationId);
        }

        /// <summary>
        /// Replaces all tag associations for a C4 diagram set.
        /// </summary>
        /// <param name="c4DiagramSetId">C4 diagram set ID.</param>
        /// <param name="tagIds">List of tag IDs to associate.</param>
        /// <param name="correlationId">Correlation ID for tracking.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public System.Threading.Tasks.Task ReplaceTagsInC4DiagramSetAsync(int c4DiagramSetId, System.Collections.Generic.IEnumerable<int> tagIds, System.Guid correlationId)
        {
            // Unlike the insert and delete methods, this one takes the set ID first. Check the
            // argument order when switching between these calls.
            return _c4DiagramSetsContext.ReplaceTagsInC4DiagramSetAsync(c4DiagramSetId, tagIds, correlationId);
        }
    }
}
