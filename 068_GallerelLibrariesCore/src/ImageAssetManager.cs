using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using SkiaSharp;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Manager for image asset CRUD facade.
/// Delegates to <see cref="SharedAssetRepository"/> and translates between
/// <see cref="SharedAsset"/> (storage model) and <see cref="ImageAsset"/> (domain contract).
/// </summary>
public partial class ImageAssetManager : BaseManager, IImageAssetManager
{
    /// <summary>
    /// All reads and writes go through this repository, and every write passes the correlation id
    /// through to it.
    /// </summary>
    private readonly SharedAssetRepository _repository;
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; a file of exactly this size is accepted, one byte more
    /// is rejected.
    /// </summary>
    private const int MaxFileSizeBytes = 10 * 1024 * 1024; // 10 MB
    /// <summary>
    /// Compared ignoring case, so "IMAGE/PNG" passes; any type not listed here is rejected before
    /// anything is stored.
    /// </summary>
    private static readonly HashSet<string> AllowedContentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/png",
        "image/jpeg",
        "image/gif",
        "image/webp",
        "image/svg+xml",
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageAssetManager"/> class.
    /// </summary>
    /// <param name="connectionString">The SQL connection string.</param>
    /// <param name="currentUser">The current user identity for audit trail.</param>
    public ImageAssetManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        _repository = new SharedAssetRepository(connectionString, currentUser);
    }

    /// <summary>
    /// Internal constructor for unit testing — injects a mocked repository.
    /// </summary>
    internal ImageAssetManager(string connectionString, string currentUser, SharedAssetRepository repository)
        : base(connectionString, currentUser)
    {
        _repository = repository;
    }

    /// <summary>
    /// Maps every field one to one; AssetKind is dropped because callers only ever get image-kind
    /// rows.
    /// </summary>
    private static ImageAsset ToImageAsset(SharedAsset shared) => new()
    {
        ImageAssetId = shared.SharedAssetId,
        Name = shared.Name,
        Title = shared.Title,
        Description = shared.Description,
        AltText = shared.AltText,
        FileName = shared.FileName,
        ContentType = shared.ContentType,
        FileSize = shared.FileSize,
        Width = shared.Width,
        Height = shared.Height,
        CopyrightText = shared.CopyrightText,
        CopyrightUrl = shared.CopyrightUrl,
        Created = shared.Created,
        CreatedBy = shared.CreatedBy,
        Changed = shared.Changed,
        ChangedBy = shared.ChangedBy,
        IsDeleted = shared.IsDeleted,
        Tags = shared.Tags,
    };

    /// <summary>
    /// Always stamps AssetKind.Image, so whatever goes through this manager is stored as an image.
    /// </summary>
    private static SharedAsset ToSharedAsset(ImageAsset image) => new()
    {
        SharedAssetId = image.ImageAssetId,
        AssetKind = AssetKind.Image,
        Name = image.Name,
        Title = image.Title,
        Description = image.Description,
        AltText = image.AltText,
        FileName = image.FileName,
        ContentType = image.ContentType,
        FileSize = image.FileSize,
        Width = image.Width,
        Height = image.Height,
        CopyrightText = image.CopyrightText,
        CopyrightUrl = image.CopyrightUrl,
        Created = image.Created,
        CreatedBy = image.CreatedBy,
        Changed = image.Changed,
        ChangedBy = image.ChangedBy,
        IsDeleted = image.IsDeleted,
        Tags = image.Tags,
    };

    /// <inheritdoc />
    public async Task<(IEnumerable<ImageAsset> Items, int Total)> GetAllAsync(string search, string tag, int page, int pageSize, bool includeArchived = false)
    {
        // Paging, search and tag filtering happen in the repository; Total is whatever count it
        // returns for the image kind.
        var (Items, Total) = await _repository.GetAll(search, tag, page, pageSize, includeArchived, AssetKind.Image);
        return (Items.Select(ToImageAsset), Total);
    }

    /// <inheritdoc />
    public async Task<ImageAsset?> GetByIdAsync(int id)
    {
        // The shared table holds other asset kinds too, so an id from another kind must not be
        // exposed as an image.
        var sharedAsset = await _repository.GetById(id);

        // Return null if asset not found or is not an image kind
        return sharedAsset?.AssetKind == AssetKind.Image ? ToImageAsset(sharedAsset) : null;
    }

    /// <inheritdoc />
    public Task<Gallerel.Libraries.Model.Config.ImageAssetFile?> GetFileAsync(int id)
    {
        // Unlike GetByIdAsync, the asset kind is not checked here.
        return _repository.GetFile(id);
    }

    /// <inheritdoc />
    public Task<Gallerel.Libraries.Model.Config.ImageAssetFile?> GetFileByNameAsync(string name)
    {
        return _repository.GetFileByName(name);
    }

    /// <inheritdoc />
    public async Task<int> InsertAsync(ImageAsset asset, byte[] file, Guid correlationId)
    {
        // Validate content type allowlist
        ValidateContentType(asset.ContentType);

        // Validate file size
        ValidateFileSize(file.Length);

        // When the caller gives no name, a slug from the file name is used, so "My Photo (1).PNG"
        // becomes "my-photo-1".
        if (string.IsNullOrWhiteSpace(asset.Name))
        {
            asset.Name = GenerateSlug(asset.FileName);
        }

        // Check uniqueness for (Name) among image assets
        await CheckUniqueness(asset.Name);

        // Extract image dimensions from uploaded file bytes
        ExtractDimensions(asset, file);

        // FileSize is the ground truth — always derived from the uploaded bytes
        asset.FileSize = file.Length;

        var shared = ToSharedAsset(asset);

        // SharedAssetRepository.Insert returns int (the new SharedAssetId = new ImageAssetId)
        var newId = await _repository.Insert(shared, file, correlationId);

        // Persist tags as normalized rows (SVC5)
        if (asset.Tags is { Count: > 0 })
        {
            // One lookup or create plus one link per tag, run in sequence; a failure partway
            // leaves the asset row and earlier tags in place.
            foreach (var tagName in asset.Tags)
            {
                var tagId = await _repository.ResolveOrCreateTagId(tagName, correlationId);
                await _repository.AddTag(newId, tagId, correlationId);
            }
        }

        return newId;
    }

    /// <inheritdoc />
    public async Task UpdateAsync(ImageAsset asset, Guid correlationId)
    {
        // Full overwrite from the given object: fields left unset on it are written as they are.
        var shared = ToSharedAsset(asset);
        await _repository.Update(shared, correlationId);

        // Persist updated tags: replace all existing tag rows with the new set (SVC5)
        await _repository.DeleteTagsByAssetId(asset.ImageAssetId, correlationId);
        // Tags are replaced, not merged; an empty or null list leaves the asset with no tags after
        // the delete above.
        if (asset.Tags is { Count: > 0 })
        {
            foreach (var tagName in asset.Tags)
            {
                var tagId = await _repository.ResolveOrCreateTagId(tagName, correlationId);
                await _repository.AddTag(asset.ImageAssetId, tagId, correlationId);
            }
        }
    }

    /// <inheritdoc />
    public Task DeleteAsync(int id, Guid correlationId)
    {
        return _repository.Delete(id, correlationId);
    }

    /// <inheritdoc />
    public Task HardDeleteAsync(int id, Guid correlationId)
    {
        return _repository.HardDelete(id, correlationId);
    }

    /// <inheritdoc />
    public Task RestoreAsync(int id, Guid correlationId)
    {
        return _repository.Restore(id, correlationId);
    }

    /// <inheritdoc />
    public async Task ReplaceFileAsync(int id, string fileName, string contentType, byte[] file, Guid correlationId)
    {
        ValidateContentType(contentType);
        ValidateFileSize(file.Length);

        // Extract dimensions for the new file bytes (FileSize is the ground truth)
        var tempAsset = new ImageAsset { ContentType = contentType };
        // The temporary asset exists only so the SVG rule and decode fallback in ExtractDimensions
        // apply here as well.
        ExtractDimensions(tempAsset, file);

        // Size is taken from the byte array, not from the caller, so it always matches the stored
        // file.
        await _repository.ReplaceFile(id, fileName, contentType, file.Length, tempAsset.Width, tempAsset.Height, file, correlationId);
    }

    /// <inheritdoc />
    public Task<IEnumerable<string>> GetAllTagsAsync()
    {
        return _repository.GetAllTags(null);
    }

    /// <summary>
    /// Can return an empty string when the file name has no letters or digits, e.g. "___.png".
    /// </summary>
    internal static string GenerateSlug(string fileName)
    {
        var slug = Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
        // Runs after lower-casing, so only a-z, 0-9 and '-' survive; anything else, including
        // non-ASCII letters, becomes '-'.
        slug = NonAlphanumericRegex().Replace(slug, "-");
        // Collapses runs such as "a---b" to "a-b" before the trim removes leading and trailing
        // hyphens.
        slug = ConsecutiveHyphensRegex().Replace(slug, "-");
        return slug.Trim('-');
    }

    private static void ValidateContentType(string contentType)
    {
        if (!AllowedContentTypes.Contains(contentType))
        {
            throw new ArgumentException(
                $"Content type '{contentType}' is not allowed. Allowed types: {string.Join(", ", AllowedContentTypes)}.",
                nameof(contentType));
        }
    }

    private static void ValidateFileSize(int fileSizeBytes)
    {
        // Only an upper bound is enforced; a zero-length file passes this check.
        if (fileSizeBytes > MaxFileSizeBytes)
        {
            throw new ArgumentException(
                $"File size {fileSizeBytes} bytes exceeds the maximum allowed size of {MaxFileSizeBytes} bytes (10 MB).",
                nameof(fileSizeBytes));
        }
    }

    private async Task CheckUniqueness(string name)
    {
        // Uses the name as a search term and reads every matching row; the exact
        // case-insensitive match is then checked across all of them.
        var (items, total) = await _repository.GetAll(name, null, 1, 1, includeArchived: false, AssetKind.Image);
        if (total > 1)
        {
            (items, _) = await _repository.GetAll(name, null, 1, total, includeArchived: false, AssetKind.Image);
        }
        var existing = items.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

        // Archived assets are excluded from the search, so an archived asset's name does not block
        // a new insert.
        if (existing != null)
        {
            throw new InvalidOperationException(
                $"An image asset with the name '{name}' already exists (Id: {existing.SharedAssetId}).");
        }
    }

    /// <summary>
    /// Extracts width and height from raster image bytes using SkiaSharp.
    /// SVG (<c>image/svg+xml</c>) assets are set to <c>null</c> — rasterization not performed (SVC1).
    /// Non-SVG images that SkiaSharp cannot decode also set both to <c>null</c> without throwing.
    /// </summary>
    private static void ExtractDimensions(ImageAsset asset, byte[] file)
    {
        // SVG dimension extraction is out of MVP scope — leave as null (SVC1).
        if (string.Equals(asset.ContentType, "image/svg+xml", StringComparison.OrdinalIgnoreCase))
        {
            asset.Width = null;
            asset.Height = null;
            return;
        }

        using var ms = new MemoryStream(file);
        // SKCodec.Create returns null for bytes it cannot recognise, so corrupt or unsupported
        // data yields null dimensions rather than an exception.
        using var codec = SKCodec.Create(ms);
        if (codec != null)
        {
            // Read from the encoded header only; pixels are not decoded.
            asset.Width = codec.Info.Width;
            asset.Height = codec.Info.Height;
        }
        else
        {
            asset.Width = null;
            asset.Height = null;
        }
    }

    [GeneratedRegex("[^a-z0-9-]")]
    private static partial Regex NonAlphanumericRegex();

    [GeneratedRegex("-{2,}")]
    private static partial Regex ConsecutiveHyphensRegex();
}
