/*
 * Wraps the stored procedures behind a shared media asset store. Each method packs its arguments
 * into Dapper DynamicParameters and runs one or more commands on a connection from the DataAccess
 * base. Every write also sends the current user and the caller's correlation id. List and key
 * lookups read a multi-result set of asset rows followed by tag rows, and ReadAssetsWithTagsAsync
 * stitches the tags onto their assets. Tag writes first look up the asset's kind to pick the item
 * type for the TagsInItems row, so AddTag and DeleteTag must resolve the kind the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Provides data access operations for shared assets.
/// </summary>
public class SharedAssetRepository(string connectionString, string currentUser) : DataAccess(connectionString, currentUser), ISharedAssetRepository
{
    /// <summary>
    /// These parameter names are shared by every write and by the id-keyed procedures, so each
    /// procedure must declare parameters with these exact names.
    /// </summary>
    private const string DomainUserParameterName = "@domainUser";
    private const string CorrelationIdParameterName = "@correlationId";
    private const string SharedAssetIdParameterName = "@sharedAssetId";

    /// <summary>
    /// Gets a page of shared assets matching the provided filters, together with the total count.
    /// </summary>
    /// <param name="search">Optional search term.</param>
    /// <param name="tagIds">Optional tag ids to filter by.</param>
    /// <param name="page">Page number to return.</param>
    /// <param name="pageSize">Page size to return.</param>
    /// <param name="includeArchived">True if archived assets should be included.</param>
    /// <param name="assetKind">Optional asset kind used to filter the result. When null, all asset kinds are returned.</param>
    public virtual async Task<(IEnumerable<SharedAsset> Assets, int TotalCount)> GetAll(string search,
        List<int> tagIds,
        int page,
        int pageSize,
        bool includeArchived = false,
        AssetKind? assetKind = null)
    {
        // Search is passed through unchanged, so a null term reaches the procedure as a database
        // null rather than being turned into an empty string.
        var parameters = new DynamicParameters();
        parameters.Add("@Search", search);
        // Sends the tag ids through the AddIdTable helper under the name TagIds, so the procedure
        // receives the ids as one collection rather than one parameter per id.
        parameters.AddIdTable(tagIds, "TagIds");
        parameters.Add("@PageNumber", page);
        parameters.Add("@PageSize", pageSize);
        parameters.Add("@IncludeArchived", includeArchived);
        // The enum is cast to byte so it travels as its underlying number, the same cast Insert
        // uses to store it.
        parameters.Add("@AssetKind", assetKind.HasValue ? (byte)assetKind.Value : (byte?)null);

        // The procedure must return three result sets in this order: asset rows, then tag rows,
        // then one row holding the total count. The grid reader consumes them in order and cannot
        // go back.
        return await QueryMultipleAsync<(IEnumerable<SharedAsset> Assets, int TotalCount)>(parameters,
            "cnfg_SharedAssets_SelectAll",
            async grid =>
            {
                var assets = await ReadAssetsWithTagsAsync(grid);
                // ReadSingleAsync throws unless the last result set has exactly one row. The count
                // covers every match, not just this page, so callers can work out the page count.
                var totalCount = await grid.ReadSingleAsync<int>();

                return (assets, totalCount);
            });
    }

    /// <summary>
    /// Reads the asset rows followed by the tag rows from a multi-result grid reader and
    /// attaches the tags to the matching assets. Shared by every query that projects
    /// assets together with their tags (paged list and lookup by key).
    /// </summary>
    private static async Task<List<SharedAsset>> ReadAssetsWithTagsAsync(SqlMapper.GridReader grid)
    {
        // The list is built once, so the dictionary below and the returned list hold the same
        // instances, and tags added through the dictionary show up in the returned assets.
        var assets = (await grid.ReadAsync<SharedAsset>()).ToList();

        // ToDictionary throws if the first result set repeats a SharedAssetId, so the procedure
        // must return each asset at most once.
        var assetsById = assets.ToDictionary(asset => asset.SharedAssetId);
        // Multi-mapping splits each tag row at the TagId column: the columns before it become the
        // asset id and the rest become the Tag. Read is buffered by default, so the callback runs
        // for every row before the call returns, even though the returned list of 1s is thrown
        // away.
        grid.Read<int, Tag, int>((sharedAssetId, tag) =>
        {
            // A tag row whose asset id is not in the first result set throws KeyNotFoundException.
            // This also relies on each asset's Tags collection already being created when the row
            // is materialised.
            assetsById[sharedAssetId].Tags.Add(tag);
            return 1;
        }, "TagId");

        return assets;
    }

    /// <summary>
    /// Gets a shared asset by id.
    /// </summary>
    public virtual async Task<SharedAsset> GetById(int id)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@SharedAssetId", id);

        // Reuses the list-and-tags reader, so the key procedure must return the same shape minus
        // the count. SingleOrDefault gives null for no rows and throws if more than one asset
        // comes back.
        return (await QueryMultipleAsync<List<SharedAsset>>(
            parameters,
            "cnfg_SharedAssets_SelectByKey",
            ReadAssetsWithTagsAsync)).SingleOrDefault();
    }

    /// <summary>
    /// Gets the binary content for a shared asset (image by id).
    /// </summary>
    public virtual async Task<ImageAssetFile> GetFile(int id)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@SharedAssetId", id);

        using IDbConnection connection = CreateConnection();
        // FirstOrDefault returns null when there are no rows and ignores any rows past the first.
        var row = (await connection.QueryAsync<SharedAssetFileRow>(
            "cnfg_SharedAssets_SelectFileByKey",
            parameters,
            commandType: CommandType.StoredProcedure)).FirstOrDefault();

        if (row == null)
        {
            return null;
        }

        // The row's IsDeleted flag is exposed as IsArchived, so a soft-deleted asset still returns
        // its bytes and callers decide whether to serve it.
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
    /// Gets the binary content for a shared asset by its unique name.
    /// </summary>
    public virtual async Task<ImageAssetFile> GetFileByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@Name", name);

        using IDbConnection connection = CreateConnection();
        // Same flow as GetFile, keyed by name instead of id; an unknown name gives null.
        var row = (await connection.QueryAsync<SharedAssetFileRow>(
            "cnfg_SharedAssets_SelectFileByName",
            parameters,
            commandType: CommandType.StoredProcedure)).FirstOrDefault();

        if (row == null)
        {
            return null;
        }

        // This mapping duplicates the one in GetFile, so a new field has to be added in both
        // places.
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
    /// Gets the titles for a collection of shared asset names in a single batch round-trip.
    /// Returns a dictionary keyed case-insensitively by the names. Names that do not resolve
    /// are absent from the result.
    /// </summary>
    public virtual async Task<Dictionary<string, string>> GetTitlesByNames(IEnumerable<string> names)
    {
        // Case-insensitive keys let callers look up a title using any casing of the name.
        var titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // A null input counts as empty. Blank names are dropped and case-only duplicates collapse
        // to the first one seen. For example, ["Logo", "logo", " ", null] becomes ["Logo"].
        var nameList = (names ?? System.Array.Empty<string>())
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // With nothing left to look up, the database call is skipped and an empty dictionary comes
        // back.
        if (nameList.Count == 0)
        {
            return titles;
        }

        var parameters = new DynamicParameters();
        // Names travel as one string table parameter through the AddStringTable helper, so the
        // procedure resolves the whole batch in a single call.
        parameters.AddStringTable(nameList, "names");

        using IDbConnection connection = CreateConnection();

        // Dapper fills the value tuple by column position, so the procedure must return the name
        // first and the title second.
        var rows = await connection.QueryAsync<(string Name, string Title)>(
            "cnfg_SharedAssets_SelectTitlesByNames",
            parameters,
            commandType: CommandType.StoredProcedure);

        foreach (var (name, title) in rows)
        {
            // Assigning through the indexer means a repeated name overwrites the earlier entry
            // instead of throwing. The stored key keeps the casing the database returned.
            titles[name] = title;
        }

        return titles;
    }

    /// <summary>
    /// Inserts a shared asset and returns its new identity.
    /// </summary>
    public virtual async Task<int> Insert(SharedAsset asset, byte[] file, System.Guid correlationId)
    {
        // The file bytes come in separately from the asset object, and the kind is stored here but
        // not sent by Update, so an asset's kind is set only at creation.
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
        parameters.Add("@assetKind", (byte)asset.AssetKind);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        using IDbConnection connection = CreateConnection();
        // QuerySingleAsync throws unless the procedure returns exactly one row, and the first
        // column of that row is read as the new identity.
        return await connection.QuerySingleAsync<int>(
            "cnfg_SharedAssets_Insert",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Updates mutable metadata of a shared asset (does not replace file bytes).
    /// </summary>
    public virtual async Task Update(SharedAsset asset, System.Guid correlationId)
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

        using IDbConnection connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Update",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Soft deletes a shared asset.
    /// </summary>
    public virtual async Task Delete(int id, System.Guid correlationId)
    {
        // Marks the asset as deleted through the Delete procedure. GetFile and GetFileByName still
        // return such assets with IsArchived set, and Restore reverses the flag.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        using IDbConnection connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Delete",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Hard deletes a shared asset.
    /// </summary>
    public virtual async Task HardDelete(int id, System.Guid correlationId)
    {
        // Calls a separate procedure from the soft Delete. Restore is meant for soft-deleted
        // assets, so it should not be expected to bring back an asset removed here.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        using IDbConnection connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_HardDelete",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Restores a soft-deleted shared asset.
    /// </summary>
    public virtual async Task Restore(int id, System.Guid correlationId)
    {
        // Clears the soft-delete state set by Delete through the Restore procedure.
        var parameters = new DynamicParameters();
        parameters.Add(SharedAssetIdParameterName, id);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        using IDbConnection connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_Restore",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Replaces the binary of an existing asset and refreshes file metadata.
    /// </summary>
    public virtual async Task ReplaceFile(int id,
        string fileName,
        string contentType,
        int fileSize,
        int? width,
        int? height,
        byte[] file,
        System.Guid correlationId)
    {
        // Null width or height is sent as a database null. Size and content type come from the
        // caller, not from the bytes, so they must describe the file being sent.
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

        using IDbConnection connection = CreateConnection();
        await connection.ExecuteAsync(
            "cnfg_SharedAssets_ReplaceFile",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Associates a tag with a shared asset.
    /// </summary>
    public virtual async Task AddTag(int sharedAssetId, int tagId, System.Guid correlationId)
    {
        using IDbConnection connection = CreateConnection();

        // The item type of the TagsInItems row depends on the asset kind: HTML assets use
        // the card item type, all other kinds use the image item type.
        var assetKind = await connection.ExecuteScalarAsync<AssetKind?>(
            "SELECT [AssetKind] FROM [SharedAssets] WITH (NOLOCK) WHERE [SharedAssetId] = @sharedAssetId",
            new { sharedAssetId });

        // The kind lookup and the insert share one connection. When the asset is not found,
        // ExecuteScalarAsync yields null, which is not Html, so the image item type is used.
        var parameters = new DynamicParameters();
        parameters.Add("@tagId", tagId);
        parameters.Add("@itemId", sharedAssetId);
        // Only Html maps to the card item type. For example, an Html asset gets
        // SharedCardTagInItem, while any other kind, or a missing asset, gets
        // SharedImageTagInItem.
        parameters.Add("@itemType", assetKind == AssetKind.File
            ? (int)ConfigItemTypes.FileAsset
            : (int)ConfigItemTypes.ImageAsset);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        await connection.ExecuteAsync(
            "cnfg_TagsInItems_Insert",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Removes all tags associated with a shared asset. Both the Image and Card variants
    /// are cleared.
    /// </summary>
    public virtual async Task DeleteTagsByAssetId(int sharedAssetId, System.Guid correlationId)
    {
        using IDbConnection connection = CreateConnection();

        // The asset's kind is not looked up here, so both item types are cleared with two separate
        // calls. If the second call fails, the first deletion has already run.
        foreach (var itemType in new[] { ConfigItemTypes.ImageAsset, ConfigItemTypes.FileAsset })
        {
            // A new parameter set is built on each pass so the item type of one call does not
            // carry into the next.
            var parameters = new DynamicParameters();
            parameters.Add("@itemId", sharedAssetId);
            parameters.Add("@itemType", (int)itemType);
            parameters.Add(DomainUserParameterName, currentUser);
            parameters.Add(CorrelationIdParameterName, correlationId);

            await connection.ExecuteAsync("cnfg_TagsInItems_DeleteByItem",
                parameters,
                commandType: CommandType.StoredProcedure);
        }
    }

    /// <summary>
    /// Removes a specific tag from a shared asset.
    /// </summary>
    public virtual async Task DeleteTag(int sharedAssetId, int tagId, System.Guid correlationId)
    {
        using IDbConnection connection = CreateConnection();

        // Resolve the asset's kind so the same item type as in AddTag is used.
        var assetKind = await connection.ExecuteScalarAsync<AssetKind?>(
            "SELECT [AssetKind] FROM [SharedAssets] WITH (NOLOCK) WHERE [SharedAssetId] = @sharedAssetId",
            new { sharedAssetId });

        // The item type must match the one AddTag chose for the same asset, or the delete would
        // target a row that was never inserted.
        var parameters = new DynamicParameters();
        parameters.Add("@tagId", tagId);
        parameters.Add("@itemId", sharedAssetId);
        parameters.Add("@itemType", assetKind == AssetKind.File
            ? (int)ConfigItemTypes.FileAsset
            : (int)ConfigItemTypes.ImageAsset);
        parameters.Add(DomainUserParameterName, currentUser);
        parameters.Add(CorrelationIdParameterName, correlationId);

        // Removes only the row matching this tag, asset id and item type; other tags on the asset
        // stay.
        await connection.ExecuteAsync("cnfg_TagsInItems_Delete",
            parameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Dapper maps the columns from both file procedures onto this row by property name, and only
    /// GetFile and GetFileByName use it, to build ImageAssetFile.
    /// </summary>
    private sealed class SharedAssetFileRow
    {
        /// <summary>
        /// Gets or sets a value indicating whether the asset is soft-deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public string AltText { get; set; }
        public string FileName { get; set; }
        public string CopyrightText { get; set; }
        public string CopyrightUrl { get; set; }
        /// <summary>
        /// These initialisers keep File and ContentType non-null if the procedure leaves those
        /// columns out.
        /// </summary>
        public byte[] File { get; set; } = System.Array.Empty<byte>();
        public string ContentType { get; set; } = string.Empty;
    }
}
