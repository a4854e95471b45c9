namespace Gallerel.Libraries.Core.Interfaces;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Model.Config;
using Model.Config.Types;

/// <summary>
/// Contract for shared file assets. An asset's metadata and its file bytes are separate:
/// InsertAsync takes both, UpdateAsync takes metadata only, and ReplaceFileAsync is the path for
/// changing bytes.
/// </summary>
public interface ISharedAssetManager
{
    /// <summary>
    /// Gets paginated shared assets filtered by search term, tags, and asset kind.
    /// </summary>
    Task<(IEnumerable<SharedAsset> items, int totalCount)> GetAllAsync(string search, List<int> tagIds, int page, int pageSize, bool includeArchived = false, AssetKind? assetKind = null);

    /// <summary>
    /// GetByIdAsync returns metadata only; use GetFileAsync or GetFileByNameAsync to get the file.
    /// </summary>
    Task<SharedAsset> GetByIdAsync(int id);
    Task<ImageAssetFile> GetFileAsync(int id);

    Task<ImageAssetFile> GetFileByNameAsync(string name);

    /// <summary>
    /// The new asset's id is the return value.
    /// </summary>
    Task<int> InsertAsync(SharedAsset asset, byte[] file, Guid correlationId);
    Task UpdateAsync(SharedAsset asset, Guid correlationId);

    /// <summary>
    /// Soft-delete: archives an asset. Blocked if referenced by markdown or any integration slot.
    /// </summary>
    Task DeleteAsync(int id, Guid correlationId);

    /// <summary>
    /// Hard-delete: permanently removes an asset. Blocked if referenced by slots or active markdown.
    /// Archived markdown rows have their references sanitised before the asset is removed.
    /// </summary>
    Task HardDeleteAsync(int id, Guid correlationId);

    /// <summary>
    /// Restores a previously archived (soft-deleted) asset.
    /// </summary>
    Task RestoreAsync(int id, Guid correlationId);

    /// <summary>
    /// Replaces an existing asset's bytes and metadata. Cache TTL applies to clients.
    /// </summary>
    Task ReplaceFileAsync(int id, AssetKind assetKind, string fileName, string contentType, byte[] file, Guid correlationId);
}
