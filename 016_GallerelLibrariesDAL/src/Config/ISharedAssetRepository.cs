using System.Collections.Generic;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Defines the contract for shared asset repository operations.
    /// </summary>
    public interface ISharedAssetRepository
    {
        /// <summary>
        /// Gets all assets with optional search, tag filter, pagination, and kind filter.
        /// Returns a tuple with the asset collection and the total count.
        /// </summary>
        Task<(IEnumerable<SharedAsset> Assets, int TotalCount)> GetAll(
            string search,
            List<int> tagIds,
            int page,
            int pageSize,
            bool includeArchived = false,
            Gallerel.Libraries.Model.Config.Types.AssetKind? assetKind = null);

        /// <summary>
        /// Gets a shared asset by ID.
        /// </summary>
        /// <param name="id">The shared asset unique identifier.</param>
        Task<SharedAsset> GetById(int id);

        /// <summary>
        /// Gets the binary file content for a shared asset by ID.
        /// </summary>
        /// <param name="id">The shared asset unique identifier.</param>
        Task<ImageAssetFile> GetFile(int id);

        /// <summary>
        /// Gets the binary file content for a shared asset by file name.
        /// </summary>
        /// <param name="name">The file name to look up.</param>
        Task<ImageAssetFile> GetFileByName(string name);

        /// <summary>
        /// Inserts a new shared asset with its file content.
        /// </summary>
        /// <param name="asset">The asset metadata.</param>
        /// <param name="file">The asset file content as byte array.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task<int> Insert(SharedAsset asset, byte[] file, System.Guid correlationId);

        /// <summary>
        /// Updates metadata for an existing shared asset.
        /// </summary>
        /// <param name="asset">The updated asset metadata.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task Update(SharedAsset asset, System.Guid correlationId);

        /// <summary>
        /// Soft-deletes a shared asset (archives it and removes tags).
        /// </summary>
        /// <param name="id">The shared asset ID to archive.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task Delete(int id, System.Guid correlationId);

        /// <summary>
        /// Hard-deletes a shared asset permanently (removes or rejects reference rows first).
        /// Intended for Knowledge admins permanently removing archived assets.
        /// </summary>
        /// <param name="id">The shared asset ID to permanently delete.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task HardDelete(int id, System.Guid correlationId);

        /// <summary>
        /// Restores an archived shared asset (unarchives and restores tags).
        /// </summary>
        /// <param name="id">The shared asset ID to restore.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task Restore(int id, System.Guid correlationId);

        /// <summary>
        /// Replaces the file content and metadata of an existing shared asset.
        /// </summary>
        /// <param name="id">The shared asset unique identifier.</param>
        /// <param name="fileName">The new file name.</param>
        /// <param name="contentType">The new MIME content type.</param>
        /// <param name="fileSize">The new file size in bytes.</param>
        /// <param name="width">New width in pixels for image assets; null for diagram assets.</param>
        /// <param name="height">New height in pixels for image assets; null for diagram assets.</param>
        /// <param name="file">The new binary file content.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task ReplaceFile(int id, string fileName, string contentType, int fileSize, int? width, int? height, byte[] file, System.Guid correlationId);

        /// <summary>
        /// Adds a tag association to a shared asset.
        /// </summary>
        /// <param name="sharedAssetId">The shared asset unique identifier internal ID.</param>
        /// <param name="tagId">The tag unique identifier.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task AddTag(int sharedAssetId, int tagId, System.Guid correlationId);

        /// <summary>
        /// Removes all tag associations from a shared asset.
        /// </summary>
        /// <param name="sharedAssetId">The shared asset unique identifier.</param>
        /// <param name="correlationId">The correlation identifier for tracing.</param>
        Task DeleteTagsByAssetId(int sharedAssetId, System.Guid correlationId);

        Task<Dictionary<string, string>> GetTitlesByNames(IEnumerable<string> names);
    }
}
