/*
 * Reads and writes shared assets, their file blobs and their tag links through stored procedures,
 * using Dapper on a connection from the DataAccess base. Each public method builds a
 * DynamicParameters set, opens its own connection and runs one procedure, so separate calls share
 * no transaction. Asset lists come back as a multi-result grid that ReadAssetsWithTagsAsync merges
 * into assets with tags. File lookups map a private row type onto ImageAssetFile. Every write
 * sends the current user and a caller-supplied correlation ID with it.
 */
using System.Data;
using Dapper;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Repository for shared assets, tags, and junction table operations.
/// </summary>
public class SharedAssetRepository : DataAccess, ISharedAssetRepository
{
    /// <summary>
    /// Parameter names reused by the write methods, so every procedure that takes the asset ID,
    /// user or correlation ID gets the same spelling.
    /// </summary>
    private const string DomainUserParameterName = "@domainUser";
    private const string CorrelationIdParameterName = "@correlationId";
    private const string SharedAssetIdParameterName = "@sharedAssetId";

    /// <summary>
    /// Reads the asset list plus per-asset tags from a two-result-set grid and returns the merged list.
    /// </summary>
    /// <param name="grid">The multi-result-set reader from a stored procedure returning assets + tags.</param>
    /// <returns>The list of assets with their tags populated.</returns>
    private static async Task<List<SharedAsset>> ReadAssetsWithTagsAsync(SqlMapper.GridReader grid)
    {
        // The grid must be read in result-set order: assets first, then tag rows, and any later
        // set (such as GetAll's count) only after both.
        var assets = (await grid.ReadAsync<SharedAsset>()).ToList();
        // Indexes the assets by ID so each tag row can find its owner directly; ToDictionary
        // throws if the first result set repeats an asset ID.
        var assetsById = assets.ToDictionary(asset => asset.SharedAssetId);
        // Each tag row is split at the ArticleTagId column: the columns before it bind to the int
        // asset ID, and the columns from it onward bind to the ArticleTag. The row must reference
        // an asset from the first set, or the dictionary lookup throws. For example, rows (7, tag
        // 3) and (7, tag 9) both land in asset 7's Tags.
        grid.Read<int, ArticleTag, int>((sharedAssetId, tag) =>
        {
            assetsById[sharedAssetId].Tags.Add(tag);
            // The mapped value is discarded. This Read is buffered by default, so the callback
            // still runs for every row before the call returns.
            return 1;
        },
        splitOn: "ArticleTagId");

        // The same objects stored in the dictionary are returned, so they carry the tags added
        // above, in the first result set's order.
        return assets;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedAssetRepository"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string to use when interacting with the database.</param>
    /// <param name="currentUser">The identity of the caller.</param>
    public SharedAssetRepository(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Retrieves a page of shared assets optionally filtered by search + tags + kind.
    /// </summary>
    public virtual async Task<(IEnumerable<SharedAsset> Assets, int TotalCount)> GetAll(
        string? search,
        List<int> tagIds,
        int page,
        int pageSize,
        bool includeArchived = false,
        AssetKind? assetKind = null)
    {
        // Paging values are passed through unchanged; how page numbers are based and bounded is up
        // to the procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@Search", search);
        // The tag ID list goes through the AddIdTable helper under the name TagIds rather than as
        // a scalar parameter.
        parameters.AddIdTable(tagIds, "TagIds");
        parameters.Add("@PageNumber", page);
        parameters.Add("@PageSize", pageSize);
        parameters.Add("@IncludeArchived", includeArchived);
        // The enum goes over as its byte value; a missing kind is sent as a typed null byte, so no
        // kind produces @AssetKind = NULL rather than 0.
        parameters.Add("@AssetKind", assetKind.HasValue ? (byte)assetKind.Value : (byte?)null);

        return await QueryMultipleAsync<(IEnumerable<SharedAsset>, int)>(
            parameters,
            "cnfg_SharedAssets_SelectAll",
            async grid =>
            {
                // Reads assets and tags first, because the total count is the grid's third result
                // set.
                IEnumerable<SharedAsset> assets = await ReadAssetsWithTagsAsync(grid);
                // ReadSingleAsync throws unless that set has exactly one row, so the procedure
                // must always return one count row, even for an empty page.
                var totalCount = await grid.ReadSingleAsync<int>();

                return (assets, totalCount);
            });
    }

    /// <summary>
    /// Retrieves a single shared asset (with tags), or <c>null</c> when not found.
    /// </summary>
    public virtual async Task<SharedAsset?> GetById(int id)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@SharedAssetId", id);

        // Reuses the same grid reader as GetAll, so this procedure must return the asset set
        // followed by the tag set.
        var assets = await QueryMultipleAsync(
            parameters,
            "cnfg_SharedAssets_SelectByKey",
            ReadAssetsWithTagsAsync);

        // No row gives null, and more than one row throws, so the key is expected to match at most
        // one asset.
        return assets.SingleOrDefault();
    }

    /// <summary>
    /// Retrieves just the file blob + metadata for an asset.
    /// </summary>
    public virtual async Task<ImageAssetFile?> GetFile(int id)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@SharedAssetId", id);

        await using var connection = CreateConnection();
        var rows = await connection.QueryAsync<SharedAssetFileRow>(
            "cnfg_SharedAssets_SelectFileByKey",
            parameters,
            commandType: CommandType.StoredProcedure);

        // Only the first row is used; any further rows are ignored, and no row means no file.
        var row = rows.FirstOrDefault();
        if (row is null)
        {
            return null;
        }

        // The row's IsDeleted flag is exposed to callers as IsArchived. The other fields are
        // copied across by name.
        return new ImageAssetFile
        {
            File = row.File,
            ContentType = row.ContentType,
            IsArchived = row.IsDeleted,
            Title = row.Title,
            Description = row.Description,
            AltText = row.AltText,
            FileName = row.FileName,
            CopyrightText = row.CopyrightText,
            CopyrightUrl = row.CopyrightUrl
        };
    }

    /// <summary>
    /// Retrieves just the file blob + metadata for an image asset by filename.
    /// </summary>
    public virtual async Task<ImageAssetFile?> GetFileByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@Name", name);

        await using var connection = CreateConnection();
        var rows = await connection.QueryAsync<SharedAssetFileRow>(
            "cnfg_SharedAssets_SelectFileByName",
            parameters,
            commandType: CommandType.StoredProcedure);

        // Same rule as GetFile: the first matching row wins and an empty result gives null.
        var row = rows.FirstOrDefault();
        if (row is null)
        {
            return null;
        }

        // This mapping must stay in step with the one in GetFile, since both read the same row
        // type.
        return new ImageAssetFile
        {
            File = row.File,
            ContentType = row.ContentType,
            IsArchived = row.IsDeleted,
            Title = row.Title,
            Description = row.Description,
            AltText = row.AltText,
            FileName = row.FileName,
            CopyrightText = row.CopyrightText,
            CopyrightUrl = row.CopyrightUrl
        };
    }

    /// <summary>
    /// Inserts a new shared asset and returns its generated ID.
    /// </summary>
    public virtual async Task<int> Insert(SharedAsset asset, byte[] file, Guid correlationId)
    {
        // The asset's ID is not sent; the database generates it. The blob is taken from the
        // separate file argument rather than from the asset.
        var parameters = new DynamicParameters();
        parameters.Add("@name", asset.Name);
        parameters.Add("@title", asset.Title);
        parameters.Add("@description", asset.Description);
        parameters.Add("@altText", asset.AltText);
        parameters.Add("@fileName", asset.FileName);
        parameters.Add("@contentType", asset.ContentType);
        parameters.Add("@fileSize", asset.FileSize);
        parameters.Add("@width", asset.Width);
        parameters.Add("@height", asset.Height);
        parameters.Add("@file", file);
        parameters.Add("@CopyrightText", asset.CopyrightText);
        parameters.Add("@CopyrightUrl", asset.CopyrightUrl);
        // The kind is stored as its byte value, matching the conversion GetAll uses for filtering.
        parameters.Add("@assetKind", (byte)asset.AssetKind);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        // The procedure must return exactly one row whose first column is the new ID;
        // QuerySingleAsync throws on zero or several rows.
        return await connection.QuerySingleAsync<int>(
            "cnfg_SharedAssets_Insert",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Updates an existing shared asset's metadata (does not touch the file blob).
    /// </summary>
    public virtual async Task Update(SharedAsset asset, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, asset.SharedAssetId);
        parameters.Add("@name", asset.Name);
        parameters.Add("@title", asset.Title);
        parameters.Add("@altText", asset.AltText);
        parameters.Add("@description", asset.Description);
        parameters.Add("@CopyrightText", asset.CopyrightText);
        parameters.Add("@CopyrightUrl", asset.CopyrightUrl);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Update",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Soft-deletes a shared asset.
    /// </summary>
    public virtual async Task Delete(int id, Guid correlationId)
    {
        // Goes through the Delete procedure, unlike HardDelete, so the asset can later be brought
        // back with Restore.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Delete",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Permanently deletes a shared asset and its file row.
    /// </summary>
    public virtual async Task HardDelete(int id, Guid correlationId)
    {
        // Calls a separate procedure from Delete; what is removed is decided there.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_HardDelete",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Restores a soft-deleted shared asset.
    /// </summary>
    public virtual async Task Restore(int id, Guid correlationId)
    {
        // Takes the same three parameters as Delete and HardDelete, differing only in the
        // procedure called.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Restore",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Replaces the file blob + the dimension/size metadata for an existing asset.
    /// </summary>
    public virtual async Task ReplaceFile(
        int id,
        string fileName,
        string contentType,
        int fileSize,
        int? width,
        int? height,
        byte[] file,
        Guid correlationId)
    {
        // Width and height are nullable, and null values go to the database as nulls. The name and
        // content type are written together with the new blob, so the metadata matches the file.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add("@fileName", fileName);
        parameters.Add("@contentType", contentType);
        parameters.Add("@fileSize", fileSize);
        parameters.Add("@width", width);
        parameters.Add("@height", height);
        parameters.Add("@file", file);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_ReplaceFile",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Adds a tag to a shared asset (junction-table row).
    /// </summary>
    public virtual async Task AddTag(int sharedAssetId, int tagId, Guid correlationId)
    {
        // Adds one link per call; whether adding a link that already exists is rejected is up to
        // the procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@tagId", tagId);
        parameters.Add(SharedAssetIdParameterName, sharedAssetId);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_TagsInSharedAssets_Insert",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Deletes all tag rows for a shared asset.
    /// </summary>
    public virtual async Task DeleteTagsByAssetId(int sharedAssetId, Guid correlationId)
    {
        // Removes every tag link for the asset. To replace an asset's tags, call this first and
        // then AddTag once per tag. Each call opens its own connection, so the sequence is not one
        // atomic step here.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, sharedAssetId);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await using var connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_TagsInSharedAssets_DeleteBySharedAssetId",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Column target for the two file lookups. Dapper fills its properties by column name, and
    /// IsDeleted is renamed only when mapped to ImageAssetFile.
    /// </summary>
    private sealed class SharedAssetFileRow
    {
        /// <summary>
        /// Starts empty rather than null, so File and ContentType stay non-null when the result has
        /// no such column.
        /// </summary>
        public byte[] File { get; set; } = [];
        public string ContentType { get; set; } = string.Empty;
        public bool IsDeleted { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? AltText { get; set; }
        public string? FileName { get; set; }
        public string? CopyrightText { get; set; }
        public string? CopyrightUrl { get; set; }
    }
}
