using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public partial class SharedAssetManager : BaseManager, ISharedAssetManager
{
	private readonly SharedAssetRepository _repository;
	private readonly SharedFilePolicyResolver _policyResolver;

	/// <summary>
	/// Builds its own repository from the connection string, so data access and the base manager
	/// share the same connection and user.
	/// </summary>
	public SharedAssetManager(string connectionString, string currentUser, SharedFilePolicyResolver policyResolver)
		: base(connectionString, currentUser)
	{
		this._repository = new SharedAssetRepository(connectionString, currentUser);
		this._policyResolver = policyResolver;
	}

	/// <summary>
	/// Additional constructor intended for unit testing, allowing injection of the repository for easier mocking in tests of manager logic without needing to use a real database connection.
	/// </summary>
	/// <remarks>
	/// The repository injected in this constructor is the same instance that the manager will use for all data access operations,
	/// so tests can verify interactions with the repository.
	/// </remarks>
	/// <param name="connectionString"></param>
	/// <param name="currentUser"></param>
	/// <param name="policyResolver"></param>
	/// <param name="repository"></param>
	public SharedAssetManager(string connectionString, string currentUser, SharedFilePolicyResolver policyResolver, SharedAssetRepository repository) 
		: base(connectionString, currentUser)
	{
		this._repository = repository;
		this._policyResolver = policyResolver;
	}

	/// <summary>
	/// 10 * 1024 * 1024 = 10,485,760 bytes. A file of exactly this size passes, because the check
	/// uses a strict greater-than.
	/// </summary>
	public const int MaxFileSizeBytes = 10 * 1024 * 1024; // 10 MB

	/// <summary>
	/// Compared case-insensitively, so "IMAGE/PNG" is accepted the same as "image/png".
	/// </summary>
	public static readonly HashSet<string> ImageAllowedContentTypes = new(StringComparer.OrdinalIgnoreCase)
	{
		"image/png",
		"image/jpeg",
		"image/gif",
		"image/webp",
		"image/svg+xml",
	};

	public Task<(IEnumerable<SharedAsset> items, int totalCount)> GetAllAsync(
		string? search,
		List<int>? tagIds,
		int page,
		int pageSize,
		bool includeArchived = false,
		AssetKind? assetKind = null)
		=> _repository.GetAll(search, tagIds, page, pageSize, includeArchived, assetKind);

	public Task<SharedAsset?> GetByIdAsync(int id)
		=> _repository.GetById(id);

  public Task<ImageAssetFile?> GetFileAsync(int id)
		=> _repository.GetFile(id);

  public Task<ImageAssetFile?> GetFileByNameAsync(string name)
		=> _repository.GetFileByName(name);

	public async Task<int> InsertAsync(SharedAsset asset, byte[] file, Guid correlationId)
	{
		// Both validations run before anything is written, so a rejected file leaves no row
		// behind.
		ValidateContentType(asset.AssetKind, asset.ContentType);
		ValidateFileSize(file.Length);

		// Auto-generate name from filename if not provided
		if (string.IsNullOrWhiteSpace(asset.Name))
		{
			// For example, "My Photo (1).PNG" becomes "my-photo-1". This must happen before the
			// uniqueness check so that the generated name is the one checked.
			asset.Name = GenerateSlug(asset.FileName);
		}

		// Check uniqueness of name
		await CheckUniqueness(asset.Name!);

		// Extract dimensions only for image assets
		if (asset.AssetKind == AssetKind.Image)
		{
			ExtractImageDimensions(asset, file);
		}
		else
		{
			// Non-image assets always get null dimensions, whatever the caller set.
			asset.Width = null;
			asset.Height = null;
		}

		// Set FileSize from actual byte count
		asset.FileSize = file.Length;

		// The insert must come before the tags, because tag rows need the new id. If adding a tag
		// throws, the asset row has already been inserted.
		var id = await _repository.Insert(asset, file, correlationId);

		// Handle tag assignments
		await AddTags(id, asset.Tags, correlationId);

		return id;
	}

	public async Task UpdateAsync(SharedAsset asset, Guid correlationId)
	{
		// Tags are replaced, not merged. If Tags is null, the existing tags are still deleted and
		// none are re-added, so the asset ends up untagged.
		await _repository.Update(asset, correlationId);

		// Replace tags: delete existing then re-add
		await _repository.DeleteTagsByAssetId(asset.SharedAssetId, correlationId);
		await AddTags(asset.SharedAssetId, asset.Tags, correlationId);
	}

	public Task DeleteAsync(int id, Guid correlationId)
		=> _repository.Delete(id, correlationId);

	public Task HardDeleteAsync(int id, Guid correlationId)
		=> _repository.HardDelete(id, correlationId);

	public Task RestoreAsync(int id, Guid correlationId)
		=> _repository.Restore(id, correlationId);

	public async Task ReplaceFileAsync(int id, AssetKind assetKind, string fileName, string contentType, byte[] file, Guid correlationId)
	{
		ValidateContentType(assetKind, contentType);
		ValidateFileSize(file.Length);

		// These stay null for non-image kinds and for SVG, so replacing the file clears any
		// earlier dimensions.
		int? width = null;
		int? height = null;
		if (assetKind == AssetKind.Image)
		{
			// A throwaway asset is used because ExtractImageDimensions reads ContentType to decide
			// whether to skip SVG.
			var imageAsset = new SharedAsset { ContentType = contentType };
			ExtractImageDimensions(imageAsset, file);
			width = imageAsset.Width;
			height = imageAsset.Height;
		}

		await _repository.ReplaceFile(id, fileName, contentType, file.Length, width, height, file, correlationId);
	}

	private async Task AddTags(int sharedAssetId, List<ArticleTag> tags, Guid correlationId)
	{
		if (tags == null)
			return;

		// Tags without an id are ignored, and duplicate ids are collapsed so each tag is added at
		// most once.
		var tagIds = tags
			.Where(tag => tag.ArticleTagId.HasValue)
			.Select(tag => tag.ArticleTagId!.Value)
			.Distinct();

		foreach (var tagId in tagIds)
		{
			await _repository.AddTag(sharedAssetId, tagId, correlationId);
		}
	}

	/// <summary>
	/// Generates a URL-friendly slug from a filename (without extension).
	/// Lowercases, replaces non-alphanumeric characters with hyphens, removes consecutive hyphens.
	/// </summary>
	public static string GenerateSlug(string fileName)
	{
		var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();

		// Replace non-alphanumeric characters (except hyphens) with hyphens
		nameWithoutExtension = NonAlphanumericRegex().Replace(nameWithoutExtension, "-");

		// Remove consecutive hyphens
		nameWithoutExtension = ConsecutiveHyphensRegex().Replace(nameWithoutExtension, "-");

		// Trim leading and trailing hyphens
		nameWithoutExtension = nameWithoutExtension.Trim('-');

		return nameWithoutExtension;
	}

	/// <summary>
	/// Validates that the content type is allowed for the given asset kind.
	/// Image assets must be one of image/png, image/jpeg, image/gif, image/webp, image/svg+xml.
	/// File assets are validated against the SharedFilePolicy.AllowedMimeTypes resolved from
	/// SystemParameters with the canonical fallback when missing/malformed.
	/// </summary>
	public void ValidateContentType(AssetKind assetKind, string contentType)
	{
		if (assetKind == AssetKind.Image)
		{
			if (!ImageAllowedContentTypes.Contains(contentType))
			{
				throw new ArgumentException(
					$"Content type '{contentType}' is not allowed for image assets. Allowed types: {string.Join(", ", ImageAllowedContentTypes)}.",
					nameof(contentType));
			}

			return;
		}

		// The policy is resolved on every call, so a change to the system parameter applies to the
		// next validation.
		var policy = _policyResolver.Resolve();
		// Wrapped in a case-insensitive set to match how image types are compared.
		var allowed = new HashSet<string>(policy.AllowedMimeTypes, StringComparer.OrdinalIgnoreCase);

		if (!allowed.Contains(contentType))
		{
			throw new ArgumentException(
				$"Content type '{contentType}' is not allowed for file assets. Allowed types: {string.Join(", ", policy.AllowedMimeTypes)}.",
				nameof(contentType));
		}
	}

	/// <summary>
	/// Validates that the file size does not exceed the maximum allowed (10 MB).
	/// </summary>
	public static void ValidateFileSize(int fileSizeBytes)
	{
		// Zero-length files pass this check.
		if (fileSizeBytes > MaxFileSizeBytes)
		{
			throw new ArgumentException(
				$"File size {fileSizeBytes} bytes exceeds the maximum allowed size of {MaxFileSizeBytes} bytes (10 MB).",
				nameof(fileSizeBytes));
		}
	}

	/// <summary>
	/// Checks that the name is unique across shared assets.
	/// </summary>
	private async Task CheckUniqueness(string name)
	{
		// Only the first search result is compared. The check relies on the repository returning
		// an exact name match first when one exists. The comparison ignores case, so "Logo"
		// clashes with "logo".
		var result = await _repository.GetAll(search: name, tagIds: null, page: 1, pageSize: 1);

		var existing = result.items.FirstOrDefault(a =>
			string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

		if (existing != null)
		{
			throw new InvalidOperationException($"A shared asset with the name '{name}' already exists (Id: {existing.SharedAssetId}).");
		}
	}

	/// <summary>
	/// Extracts width and height from an image file using SkiaSharp.
	/// Skips dimension extraction for SVG content type.
	/// </summary>
	public static void ExtractImageDimensions(SharedAsset asset, byte[] file)
	{
		// SVG is a vector format — skip dimension extraction
		if (string.Equals(asset.ContentType, "image/svg+xml", StringComparison.OrdinalIgnoreCase))
		{
			asset.Width = null;
			asset.Height = null;
			return;
		}

		// SKCodec.Create returns null for data it cannot recognise. That case leaves the
		// dimensions null instead of throwing.
		using var stream = new MemoryStream(file);
		using var codec = SkiaSharp.SKCodec.Create(stream);
		if (codec != null)
		{
			asset.Width = codec.Info.Width;
			asset.Height = codec.Info.Height;
		}
		else
		{
			asset.Width = null;
			asset.Height = null;
		}
	}

	/// <summary>
	/// Runs after lowercasing, so uppercase letters never reach this pattern.
	/// </summary>
	[System.Text.RegularExpressions.GeneratedRegex("[^a-z0-9-]")]
	private static partial System.Text.RegularExpressions.Regex NonAlphanumericRegex();

	[System.Text.RegularExpressions.GeneratedRegex("-{2,}")]
	private static partial System.Text.RegularExpressions.Regex ConsecutiveHyphensRegex();
}
