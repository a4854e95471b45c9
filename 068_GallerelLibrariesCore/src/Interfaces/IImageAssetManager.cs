using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Interface for image asset manager operations.
/// </summary>
public interface IImageAssetManager
{
    /// <summary>
    /// page and pageSize go straight to the repository; includeArchived adds logically deleted
    /// assets to the result.
    /// </summary>
    Task<(IEnumerable<ImageAsset> Items, int Total)> GetAllAsync(string search, string tag, int page, int pageSize, bool includeArchived = false);

    Task<ImageAsset?> GetByIdAsync(int id);

    /// <summary>
    /// Returns null when no file is found for the id.
    /// </summary>
    Task<ImageAssetFile?> GetFileAsync(int id);

    Task<ImageAssetFile?> GetFileByNameAsync(string name);

    Task<int> InsertAsync(ImageAsset asset, byte[] file, Guid correlationId);

    Task UpdateAsync(ImageAsset asset, Guid correlationId);

    /// <summary>
    /// Logical delete (archive); RestoreAsync undoes it and HardDeleteAsync removes the row for
    /// good.
    /// </summary>
    Task DeleteAsync(int id, Guid correlationId);

    /// <summary>
    /// Permanently removes a logically deleted (archived) image asset row from the database (SVC3).
    /// </summary>
    Task HardDeleteAsync(int id, Guid correlationId);

    Task RestoreAsync(int id, Guid correlationId);

    /// <summary>
    /// Checks content type and size, then recalculates dimensions from the new bytes before
    /// storing.
    /// </summary>
    Task ReplaceFileAsync(int id, string fileName, string contentType, byte[] file, Guid correlationId);

    Task<IEnumerable<string>> GetAllTagsAsync();
}
