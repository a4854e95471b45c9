/*
 * Async CRUD for icon assets; InsertAsync returns only the new id, and GetByIdAsync has a nullable
 * result that callers must check.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IIconAssetService
{
    Task<List<IconAssetModel>> GetAllAsync();
    Task<IconAssetModel?> GetByIdAsync(int iconAssetId);
    Task<int> InsertAsync(IconAssetModel model, Guid correlationId);
    Task<IconAssetModel> UpdateAsync(IconAssetModel model, Guid correlationId);
    Task DeleteAsync(int iconAssetId, Guid correlationId);
}
