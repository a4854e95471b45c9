/*
 * Async store for shared assets and their files: paged search with a total, lookups by id or
 * unique name, writes carrying a correlation id, a soft delete that RestoreAsync reverses or
 * HardDeleteAsync makes permanent, file replacement, and tag assignment.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces;

public interface ISharedAssetManager
{
	/// <summary>
	/// The tuple returns the page items with the total, so one call fills a pager; includeArchived
	/// defaults to false and assetKind to null.
	/// </summary>
	Task<(IEnumerable<SharedAsset> Items, int TotalCount)> GetAllAsync(string? search, List<int>? tagIds, int page, int pageSize, bool includeArchived = false, AssetKind? assetKind = null);
	Task<SharedAsset?> GetByIdAsync(int id);
	Task<ImageAssetFile?> GetFileAsync(int id);

	/// <summary>
	/// Find an asset file by its unique name (case-insensitive); used by C4 images to resolve an image by name,
	/// with identity preserved on the existing asset.
	/// </summary>
	Task<ImageAssetFile?> GetFileByNameAsync(string name);

	/// <summary>
	/// InsertAsync takes the file bytes together with the metadata and returns the new id.
	/// </summary>
	Task<int> InsertAsync(SharedAsset asset, byte[] file, Guid correlationId);
	Task UpdateAsync(SharedAsset asset, Guid correlationId);
	Task DeleteAsync(int id, Guid correlationId);

	/// <summary>
	/// Permanently erase an already-archived asset (ADR 056). Fails (KeyNotFoundException) when the asset is
	/// not soft-deleted, and (InvalidOperationException) while it is still referenced by an active C4 image.
	/// </summary>
	Task HardDeleteAsync(int id, Guid correlationId);

	Task RestoreAsync(int id, Guid correlationId);
	/// <summary>
	/// ReplaceFileAsync sets the asset kind along with the new bytes, and fileName and contentType
	/// may be null.
	/// </summary>
	Task ReplaceFileAsync(int id, AssetKind assetKind, string? fileName, string? contentType, byte[] file, Guid correlationId);

	/// <summary>Assign an existing Tag to an asset. Returns false when the association already exists.</summary>
	Task<bool> AddTagAsync(int id, int tagId, Guid correlationId);
	/// <summary>Remove a Tag from an asset (database-first; activity-registered). Returns false when not present.</summary>
	Task<bool> RemoveTagAsync(int id, int tagId, Guid correlationId);

}
