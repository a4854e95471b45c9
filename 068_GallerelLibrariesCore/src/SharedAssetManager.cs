/*
 * Validates and stores shared assets, which are either images or plain files, through a
 * repository, and keeps their tag links. InsertAsync checks content type and size, derives a slug
 * name when none is given, rejects duplicate names, measures images with SkiaSharp, writes the
 * row, then links tags. UpdateAsync rewrites metadata and replaces the whole tag set, while
 * ReplaceFileAsync swaps only the bytes and derived sizes. Image MIME types come from a fixed
 * allow-list; file types come from the policy resolver on each check. Static helpers build slugs,
 * read dimensions and make WebP thumbnails, and reads, deletes and restores pass straight to the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Config.Types;
using SkiaSharp;

namespace Gallerel.Libraries.Core;
/// <summary>
/// Core manager for <see cref="SharedAsset"/> operations.
/// Provides business validation (name uniqueness, MIME type, file size) and image dimension extraction.
/// </summary>
public partial class SharedAssetManager : BaseManager, ISharedAssetManager
{
    private readonly SharedAssetRepository _repository;
    /// <summary>
    /// Resolve is called on every file-kind content type check rather than once here, so each check
    /// uses whatever policy the resolver returns at that moment.
    /// </summary>
    private readonly SharedFilePolicyResolver _policyResolver;

    /// <summary>
    /// Maximum allowed file size in bytes (10 MB).
    /// </summary>
    public const int MaxFileSizeBytes = 10485760; // 10 * 1024 * 1024

    /// <summary>
    /// MIME types allowed for upload.
    /// </summary>
    public static readonly HashSet<string> ImageAllowedContentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/png",
        "image/jpeg",
        "image/gif",
        "image/webp",
        "image/svg+xml"
    };

    /// <summary>
    /// Content type of server-generated WebP thumbnails.
    /// </summary>
    public const string ThumbnailContentType = "image/webp";

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedAssetManager"/> class.
    /// </summary>
    /// <param name="connectionString">Database connection string.</param>
    /// <param name="currentUser">Current user name.</param>
    public SharedAssetManager(string connectionString, string currentUser, SharedFilePolicyResolver policyResolver)
        : base(connectionString, currentUser)
    {
        // The production constructor builds its own repository from the same connection string and
        // user as the base.
        _repository = new SharedAssetRepository(connectionString, currentUser);
        _policyResolver = policyResolver;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedAssetManager"/> class with an injected repository (for testing).
    /// </summary>
    public SharedAssetManager(string connectionString, string currentUser, SharedFilePolicyResolver policyResolver, SharedAssetRepository repository)
        : base(connectionString, currentUser)
    {
        // The repository is taken from the caller as given, with no null check.
        _repository = repository;
        _policyResolver = policyResolver;
    }

    /// <summary>
    /// Gets a paged list of non-deleted shared assets with optional search and tag filters.
    /// </summary>
    /// <param name="search">Optional free-text search filter.</param>
    /// <param name="tagIds">Optional tag IDs for filtering.</param>
    /// <param name="page">Page number (1-based).</param>
    /// <param name="pageSize">Number of items per page.</param>
    /// <returns>Tuple containing items and total count.</returns>
    public Task<(IEnumerable<SharedAsset> Items, int TotalCount)> GetAllAsync(
        string search,
        List<int> tagIds,
        int page,
        int pageSize,
        bool includeArchived = false,
        AssetKind? assetKind = null)
        => _repository.GetAll(search, tagIds, page, pageSize, includeArchived, assetKind);

    /// <summary>
    /// Gets a shared asset by its ID (metadata only, no file content).
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <returns>The shared asset, or <c>null</c> if not found or deleted.</returns>
    public Task<SharedAsset> GetByIdAsync(int id)
        => _repository.GetById(id);

    /// <summary>
    /// Gets the file content for the specified shared asset.
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <returns>Image file info including metadata and bytes, or <c>null</c> if not found or deleted.</returns>
    public Task<ImageAssetFile> GetFileAsync(int id)
        => _repository.GetFile(id);

    /// <summary>
    /// Gets a non-deleted file-kind image asset by its human-readable name, including file bytes.
    /// </summary>
    /// <param name="name">Unique asset name.</param>
    /// <returns>Image file info, or <c>null</c> if not found.</returns>
    public Task<ImageAssetFile> GetFileByNameAsync(string name)
        => _repository.GetFileByName(name);

    /// <summary>
    /// Inserts a new shared asset after validating name uniqueness, content type, and file size.
    /// Extracts image dimensions using SkiaSharp for image assets.
    /// </summary>
    /// <param name="asset">Shared asset metadata (for image assets, Width/Height is populated from the file).</param>
    /// <param name="file">File content bytes.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    /// <returns>The newly assigned primary key.</returns>
    public async Task<int> InsertAsync(SharedAsset asset, byte[] file, Guid correlationId)
    {

        // Both checks run before any write, so a rejected type or size throws ArgumentException
        // and no row is created; exactly 10,485,760 bytes passes, one more byte fails.
        ValidateContentType(asset.AssetKind, asset.ContentType);
        ValidateFileSize(file.Length);

        // Auto-generate slug if name is empty
        if (string.IsNullOrWhiteSpace(asset.Name))
        {
            // Example: "My Logo (v2).PNG" becomes "my-logo-v2"; see GenerateSlug for the steps.
            asset.Name = GenerateSlug(asset.FileName);
        }

        // Runs after slug generation, so generated names are checked too; this is a read before
        // the insert, not part of the insert.
        await CheckUniqueness(asset.Name);

        // Only image assets get dimensions; for SVG or bytes SkiaSharp can't read, they end up
        // null.
        if (asset.AssetKind == AssetKind.Image)
        {
            ExtractImageDimensions(asset, file);
        }
        else
        {
            // File assets always store null dimensions, whatever the caller put in Width and
            // Height.
            asset.Width = null;
            asset.Height = null;
        }
        // The stored size always comes from the actual byte count, overriding any caller value.
        asset.FileSize = file.Length;

        // Tags are linked only after the insert because they need the generated id; if a tag link
        // fails, the asset row remains with only the tags added so far.
        var generatedId = await _repository.Insert(asset, file, correlationId);

        // Link the supplied tags to the new asset.
        await AddTags(generatedId, asset.Tags, correlationId);

        // The id returned is the repository's, not asset.SharedAssetId, which this method never
        // sets.
        return generatedId;
    }



    /// <summary>
    /// Updates an existing shared asset's metadata.
    /// File content is not updated by this method; use <see cref="ReplaceFileAsync"/> for that.
    /// </summary>
    /// <param name="asset">Shared asset with updated metadata.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    public async Task UpdateAsync(SharedAsset asset, Guid correlationId)
    {
        // Metadata is written first; file bytes, size and dimensions are not touched here.
        await _repository.Update(asset, correlationId);
        // All existing links are removed and the asset's Tags list is re-added, so that list
        // becomes the full tag set; a null list leaves the asset with no tags, since AddTags
        // returns early.
        await _repository.DeleteTagsByAssetId(asset.SharedAssetId, correlationId);
        await AddTags(asset.SharedAssetId, asset.Tags, correlationId);
    }

    /// <summary>
    /// Marks a shared asset as deleted (soft delete).
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    public Task DeleteAsync(int id, Guid correlationId)
        => _repository.Delete(id, correlationId);

    /// <summary>
    /// Physically deletes a shared asset and its tag associations from the database.
    /// Use for permanently removing a soft-deleted asset.
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    public Task HardDeleteAsync(int id, Guid correlationId)
        => _repository.HardDelete(id, correlationId);

    /// <summary>
    /// Restores a soft-deleted shared asset by clearing its IsDeleted flag.
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    public Task RestoreAsync(int id, Guid correlationId)
        => _repository.Restore(id, correlationId);

    /// <summary>
    /// Replaces the file content of an existing shared asset.
    /// Re-validates content type and file size, then re-extracts image dimensions.
    /// </summary>
    /// <param name="id">Shared asset ID.</param>
    /// <param name="assetKind">Required for validation: image vs file MIME-type policy.</param>
    /// <param name="fileName">New file name.</param>
    /// <param name="contentType">New MIME content type.</param>
    /// <param name="file">New file content bytes.</param>
    /// <param name="correlationId">Correlation ID for auditing and logging.</param>
    public async Task ReplaceFileAsync(int id, AssetKind assetKind, string fileName, string contentType, byte[] file, Guid correlationId)
    {
        // Same checks as InsertAsync, run before the repository is called, so a bad type or size
        // leaves the stored file unchanged.
        ValidateContentType(assetKind, contentType);
        ValidateFileSize(file.Length);

        // These stay null for file assets and are passed as null, clearing any stored dimensions.
        int? width = null;
        int? height = null;

        if (assetKind == AssetKind.Image)
        {
            // ExtractImageDimensions reads only ContentType from the asset, so this throwaway
            // object carries just that; an SVG yields null sizes.
            var tempAsset = new SharedAsset { ContentType = contentType };
            ExtractImageDimensions(tempAsset, file);
            width = tempAsset.Width;
            height = tempAsset.Height;
        }

        // Name uniqueness isn't rechecked here, since the asset's name is not part of the
        // replacement.
        await _repository.ReplaceFile(id, fileName, contentType, file.Length, width, height, file, correlationId);
    }

    /// <summary>
    /// Inserts a shared-asset-to-tag link, idempotently: returns false (no-op) if the link
    /// already exists.
    /// </summary>
    public async Task<bool> AddTagAsync(int id, int tagId, Guid correlationId)
    {
        // When the asset id isn't found, HasTag returns false, so the add is still attempted.
        if (await HasTag(id, tagId)) return false;
        await _repository.AddTag(id, tagId, correlationId);
        // True means a link was written; false means the tag was already linked.
        return true;
    }

    /// <summary>
    /// Removes a shared-asset-to-tag link, idempotently: returns false (no-op) when no
    /// matching link exists.
    /// </summary>
    public async Task<bool> RemoveTagAsync(int id, int tagId, Guid correlationId)
    {
        // A missing asset or an unlinked tag returns false without calling the repository.
        if (!await HasTag(id, tagId)) return false;
        await _repository.DeleteTag(id, tagId, correlationId);
        return true;
    }

    /// <summary>
    /// Loads the asset's metadata and scans its Tags, so each check costs a full GetById.
    /// </summary>
    private async Task<bool> HasTag(int id, int tagId)
    {
        var asset = await _repository.GetById(id);
        return asset != null && asset.Tags.Any(tag => tag.TagId == tagId);
    }

    private async Task AddTags(int sharedAssetId, List<Tag> tags, Guid correlationId)
    {
        // A null list adds nothing; tags without an id are skipped and duplicates collapse, so ids
        // [3, 3, none, 5] produce two AddTag calls, for 3 and 5.
        if (tags == null) return;

        var tagIds = tags.Where(tag => tag.TagId.HasValue).Select(tag => tag.TagId.Value).Distinct();
        foreach (var tagId in tagIds)
        {
            await _repository.AddTag(sharedAssetId, tagId, correlationId);
        }
    }

    /// <summary>
    /// Generates a URL-safe slug from a file name.
    /// Lowercases, strips extension, replaces non-alphanumeric chars with hyphens, collapses consecutive hyphens.
    /// </summary>
    /// <param name="fileName">Original file name including extension.</param>
    /// <returns>URL-safe slug string.</returns>
    public static string GenerateSlug(string fileName)
    {
        // Example: "Café Logo.jpg" becomes "café logo", then "caf--logo" because é and the space
        // are outside a-z0-9, then "caf-logo" after collapsing; a leading or trailing hyphen is
        // trimmed last.
        var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();

        // Replace non-alphanumeric characters with hyphens
        var slug = NonAlphanumericRegex().Replace(nameWithoutExtension, "-");

        // Collapse consecutive hyphens
        slug = ConsecutiveHyphensRegex().Replace(slug, "-");

        // Trim leading/trailing hyphens
        slug = slug.Trim('-');

        // The result holds only lowercase ASCII letters, digits and single inner hyphens.
        return slug;
    }

    /// <summary>
    /// Validates that the content type is allowed for the asset kind:
    /// image assets must use an allow-listed image MIME type; file assets must use a MIME type allowed by the resolved shared file policy.
    /// </summary>
    /// <param name="assetKind">Image vs file asset kind.</param>
    /// <param name="contentType">MIME content type to validate.</param>
    public void ValidateContentType(AssetKind assetKind, string contentType)
    {

        // The image allow-list compares case-insensitively, so "IMAGE/PNG" passes, while a null
        // content type doesn't match and throws.
        if (assetKind == AssetKind.Image)
        {
            if (!ImageAllowedContentTypes.Contains(contentType))
                throw new ArgumentException($"Content type '{contentType}' is not allowed for image assets. Allowed types: {string.Join(", ", ImageAllowedContentTypes)}.", nameof(contentType));

            // Image kinds return here, so the file policy is never resolved for images.
            return;
        }

        // Any kind other than Image falls through to the resolved policy's list.
        var policy = _policyResolver.Resolve();
        // The policy list is copied into a case-insensitive set on each call, matching how image
        // types are compared.
        var allowed = new HashSet<string>(policy.AllowedMimeTypes, StringComparer.OrdinalIgnoreCase);
        if (!allowed.Contains(contentType))
            throw new ArgumentException($"Content type '{contentType}' is not allowed for file assets. Allowed types: {string.Join(", ", policy.AllowedMimeTypes)}.", nameof(contentType));
    }

    /// <summary>
    /// Throws rather than returning a flag, so InsertAsync stops before any write when the name is
    /// taken.
    /// </summary>
    private async Task CheckUniqueness(string name)
    {
        // Uses the name as search text, reads the total match count, then fetches every search
        // result so each one is compared.
        var (_, totalCount) = await _repository.GetAll(name, null, 1, 1);
        var (existing, _) = await _repository.GetAll(name, null, 1, Math.Max(totalCount, 1));
        // Matching ignores case, so "Logo" conflicts with an existing "logo".
        var match = existing.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        if (match != null)
        {
            throw new InvalidOperationException($"A shared asset with the name '{name}' already exists (Id: {match.SharedAssetId}).");
        }
    }

    /// <summary>
    /// Validates that the file size does not exceed the maximum allowed size (10 MB).
    /// </summary>
    /// <param name="fileSizeBytes">File size in bytes.</param>
    public static void ValidateFileSize(int fileSizeBytes)
    {
        // The comparison is strictly greater, so a file of exactly MaxFileSizeBytes is allowed and
        // an empty file passes.
        if (fileSizeBytes > MaxFileSizeBytes)
        {
            throw new ArgumentException($"File size {fileSizeBytes} bytes exceeds the maximum allowed size of {MaxFileSizeBytes} bytes (10 MB).", nameof(fileSizeBytes));
        }
    }

    /// <summary>
    /// Extracts image dimensions from the provided file bytes using SkiaSharp.
    /// SVG files do not have intrinsic pixel dimensions and are skipped.
    /// </summary>
    /// <param name="asset">Asset whose Width and Height properties will be populated.</param>
    /// <param name="file">File content bytes.</param>
    public static void ExtractImageDimensions(SharedAsset asset, byte[] file)
    {
        // SVG files do not have intrinsic pixel dimensions
        if (string.Equals(asset.ContentType, "image/svg+xml", StringComparison.OrdinalIgnoreCase))
        {
            // SVG is matched on the declared content type, not by inspecting the bytes.
            asset.Width = null;
            asset.Height = null;
            return;
        }

        using var stream = new MemoryStream(file);
        // SKCodec.Create returns null when it can't recognise the format, which is handled below.
        using var codec = SKCodec.Create(stream);

        if (codec is not null)
        {
            // These are the encoded dimensions; a photo tagged with a rotated orientation keeps
            // its stored width and height unswapped.
            asset.Width = codec.Info.Width;
            asset.Height = codec.Info.Height;
        }
        else
        {
            // Unreadable bytes give null dimensions instead of an exception, so the asset is still
            // saved.
            asset.Width = null;
            asset.Height = null;
        }
    }

    /// <summary>
    /// Creates a WebP thumbnail (at most <paramref name="maxSize"/> px on the longest edge) for images larger than that size.
    /// SVG and GIF are skipped, as are images whose encoded orientation is not top-left.
    /// </summary>
    public static byte[] CreateThumbnail(byte[] file, string contentType, int maxSize)
    {
        // SVG and GIF get no thumbnail; null is the "no thumbnail" result for every case this
        // method skips.
        if (string.Equals(contentType, "image/svg+xml", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(contentType, "image/gif", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        using var stream = new MemoryStream(file);
        using var codec = SKCodec.Create(stream);
        // Anything not stored top-left is skipped, because the decode below doesn't apply
        // orientation and would give a rotated or mirrored thumbnail.
        if (codec == null || codec.EncodedOrigin != SKEncodedOrigin.TopLeft) return null;

        var origWidth = codec.Info.Width;
        var origHeight = codec.Info.Height;
        // Never upscales: if both sides already fit within maxSize, null is returned.
        if (origWidth <= maxSize && origHeight <= maxSize) return null;

        // The smaller ratio fits the longer edge: 4000×3000 with maxSize 400 gives min(0.1, 0.133)
        // = 0.1, so the target is 400×300.
        var scale = Math.Min((float)maxSize / origWidth, (float)maxSize / origHeight);
        // Math.Max keeps extreme shapes from rounding to zero: 10000×10 at scale 0.04 gives a
        // height of 0.4, which rounds to 0 and is raised to 1.
        var displayInfo = new SKImageInfo(
            Math.Max(1, (int)Math.Round(origWidth * scale)),
            Math.Max(1, (int)Math.Round(origHeight * scale)),
            SKColorType.Rgba8888,
            SKAlphaType.Premul);
        // The codec reports the nearest size it can decode directly, which can be larger than the
        // target; decoding there and then resizing avoids decoding at full size.
        var sub = codec.GetScaledDimensions(scale);
        using var decoded = SKBitmap.Decode(codec, new SKImageInfo(sub.Width, sub.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
        if (decoded == null) return null;
        // The Mitchell cubic filter scales from the decoded size to the exact target size.
        using var resized = decoded.Resize(displayInfo, new SKSamplingOptions(SKCubicResampler.Mitchell));
        if (resized == null) return null;
        // Encoded as WebP at quality 80; if encoding returns null, the method returns null rather
        // than throwing.
        using var data = resized.Encode(SKEncodedImageFormat.Webp, 80);
        return data?.ToArray();
    }

    /// <summary>
    /// GeneratedRegex for removing non-alphanumeric characters in slug generation.
    /// </summary>
    [GeneratedRegex("[^a-z0-9-]")]
    private static partial Regex NonAlphanumericRegex();

    /// <summary>
    /// GeneratedRegex for collapsing consecutive hyphens in slug generation.
    /// </summary>
    [GeneratedRegex("-{2,}")]
    private static partial Regex ConsecutiveHyphensRegex();
}
