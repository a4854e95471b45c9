namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Domain service for managing C4 diagram component types.
/// </summary>
public interface IC4ComponentTypeService
{
    /// <summary>
    /// Gets all component types with optional search, category filter, and pagination.
    /// </summary>
    Task<List<C4ComponentTypeModel>> GetAllAsync(string search = null, string category = null, int numberOfItems = -1, int page = -1, string orderBy = "Category ASC, SortOrder ASC, Name ASC");

    /// <summary>
    /// Counts component types matching the given filters.
    /// </summary>
    Task<int> CountAllAsync(string search = null, string category = null);

    /// <summary>
    /// Searches for &quot;Used By&quot; discovery — returns component types whose Category or Name matches the search term.
    /// </summary>
    Task<List<C4ComponentTypeModel>> SearchAsync(string searchTerm);

    /// <summary>
    /// Checks if a name is available for use.
    /// </summary>
    Task<bool> IsNameAvailableAsync(string name, int? excludeId = null);

    /// <summary>
    /// Gets a single component type by ID.
    /// </summary>
    Task<C4ComponentTypeModel> GetByIdAsync(int typeId);

    /// <summary>
    /// Inserts a new component type.
    /// </summary>
    Task<C4ComponentTypeModel> InsertAsync(C4ComponentTypeModel model, Guid correlationId);

    /// <summary>
    /// Updates an existing component type.
    /// </summary>
    Task<C4ComponentTypeModel> UpdateAsync(C4ComponentTypeModel model, Guid correlationId);

    /// <summary>
    /// Deletes a component type by ID.
    /// </summary>
    Task DeleteAsync(int typeId, Guid correlationId);
}
