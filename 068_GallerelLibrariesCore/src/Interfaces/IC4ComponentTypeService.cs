using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// C4 component type management service: paginated search, lookup, uniqueness checks, insert, update, delete, restore, hard delete.
/// </summary>
public interface IC4ComponentTypeService
{
	/// <summary>
	/// Gets C4 component types with optional search, category filter and pagination.
	/// </summary>
	/// <param name="search">Optional search term for name, description or full name.</param>
	/// <param name="category">Optional category filter.</param>
	/// <param name="numberOfItems">Page size; -1 returns all items.</param>
	/// <param name="page">1-based page index; -1 returns all items.</param>
	/// <param name="orderBy">Stored procedure sort expression, whitelisted by the procedure.</param>
	/// <param name="includeDeleted">Include soft-deleted types.</param>
	Task<List<C4ComponentTypeModel>> GetAllAsync(string? search = null, string? category = null, int numberOfItems = -1, int page = -1, string orderBy = "Category ASC, SortOrder ASC, Name ASC", bool includeDeleted = false);

	/// <summary>
	/// Counts all component types matching the search and category filter.
	/// </summary>
	Task<int> CountAllAsync(string? search = null, string? category = null, bool includeDeleted = false);

	/// <summary>
	/// Full text search in name, description and categories for picker flyouts.
	/// </summary>
	Task<List<C4ComponentTypeModel>> SearchAsync(string searchTerm);

	/// <summary>
	/// Checks if a component type name is available (not used by another active type).
	/// </summary>
	/// <param name="name">Component type name to check</param>
	/// <param name="excludeId">Optional ID of the type being renamed to exclude from the uniqueness check</param>
	/// <returns>True when the name is available; false when another active type uses it</returns>
	Task<bool> IsNameAvailableAsync(string name, int? excludeId = null);

	/// <summary>
	/// Gets a C4 component type by ID.
	/// </summary>
	/// <param name="typeId">The type ID</param>
	/// <returns>The C4 component type, or null when not found</returns>
	Task<C4ComponentTypeModel?> GetByIdAsync(int typeId);

	/// <summary>
	/// Gets the components using a C4 component type.
	/// </summary>
	/// <param name="typeId">The type ID</param>
	Task<List<C4ComponentTypeUsageModel>> GetUsageAsync(int typeId);

	/// <summary>
	/// Inserts a new C4 component type (system protocols are blocked).
	/// </summary>
	/// <param name="model">The component type to insert</param>
	/// <param name="correlationId">Correlation ID for logging</param>
	/// <returns>The inserted component type</returns>
	Task<C4ComponentTypeModel> InsertAsync(C4ComponentTypeModel model, Guid correlationId);

	/// <summary>
	/// Updates a C4 component type (system protocols are blocked; the name cannot be changed).
	/// </summary>
	/// <param name="model">The component type to update</param>
	/// <param name="correlationId">Correlation ID for logging</param>
	/// <returns>The updated component type</returns>
	Task<C4ComponentTypeModel> UpdateAsync(C4ComponentTypeModel model, Guid correlationId);

	/// <summary>
	/// Soft-deletes a C4 component type.
	/// </summary>
	/// <param name="typeId">The type ID to delete</param>
	/// <param name="correlationId">Correlation ID for logging</param>
	Task DeleteAsync(int typeId, Guid correlationId);

	/// <summary>
	/// Restores a soft-deleted C4 component type.
	/// </summary>
	/// <param name="typeId">The type ID to restore</param>
	/// <param name="correlationId">Correlation ID for logging</param>
	Task RestoreAsync(int typeId, Guid correlationId);

	/// <summary>
	/// Hard deletes multiple C4 component types in one call; types still referenced by components are rejected.
	/// </summary>
	/// <param name="typeIds">The type IDs to delete</param>
	/// <param name="correlationId">Correlation ID for logging</param>
	Task<HardDeleteOutcome> HardDeleteAsync(IEnumerable<int> typeIds, Guid correlationId);
}
