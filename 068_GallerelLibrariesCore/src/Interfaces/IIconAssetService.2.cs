namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Domain service for managing shared icon assets referenced by C4 diagram nodes.
/// </summary>
public interface IIconAssetService
{
    /// <summary>
    /// Gets all icon assets ordered by category then sort order.
    /// </summary>
    Task<List<IconAssetModel>> GetAllAsync();

    /// <summary>
    /// Gets a single icon asset by ID.
    /// </summary>
    Task<IconAssetModel> GetByIdAsync(int iconAssetId);

    /// <summary>
    /// Inserts a new icon asset (built-in catalog entry or custom user-uploaded icon).
    /// </summary>
    Task<int> InsertAsync(IconAssetModel model, Guid correlationId);

    /// <summary>
    /// Updates an existing icon asset.
    /// </summary>
    Task<IconAssetModel> UpdateAsync(IconAssetModel model, Guid correlationId);

    /// <summary>
    /// Deletes a custom user-uploaded icon asset.
    /// Built-in icons cannot be deleted.
    /// </summary>
    Task DeleteAsync(int iconAssetId, Guid correlationId);
}
