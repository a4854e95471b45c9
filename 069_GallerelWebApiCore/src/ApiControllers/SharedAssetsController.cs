/*
 * The shared images and files (the Web Client's Images and Files pages and its image picker) through the registered
 * ISharedAssetManager: the list of a kind (the items as JSON, their total in X-Total-Count), an asset, its file and
 * thumbnail, an upload (multipart), metadata edits, a file replaced, archive, restore and permanent delete. Assets are
 * answered as plain JSON, as the Web Client's reference checks read them. Errors as in BizTalkC4Controller: a
 * not-found exception becomes a 404, an argument exception (type or size refused) a 400, a name taken or an asset
 * still in use a 409, anything else a 500 with an ApiCollection error body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Shared image and file assets, under the article permissions (the Web Client's pages ask Repository_A:Repository_Articles);
/// their files, which articles show, for every signed-in reader.
/// </summary>
[ApiController]
[Route("api/SharedAssets")]
public class SharedAssetsController(ISharedAssetManager assets, ILogger<SharedAssetsController> logger) : ControllerBase
{
    /// <summary>A page of the assets of a kind ("image" or "file"), found by text and tags (comma-separated ids).</summary>
    [HttpGet("")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public Task<ActionResult> List(string? search = null, string? tagIds = null, int page = 1, int pageSize = 50, bool includeArchived = false, string? kind = null) =>
        Run("Could not get the shared assets", async () =>
        {
            var (items, total) = await assets.GetAllAsync(search, Other.GetIntListFromString(tagIds), page, pageSize, includeArchived, Kind(kind));
            Response.Headers["X-Total-Count"] = total.ToString();
            return Ok(items);
        });

    [HttpGet("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public Task<ActionResult> Get(int id) => Run("Could not get the shared asset", async () => Ok(await Found(id)));

    /// <summary>The file, for every reader of an article that shows it.</summary>
    [HttpGet("{id:int}/File")]
    [Authorize(Policy = "Authenticated")]
    public Task<ActionResult> GetFile(int id) => Run("Could not get the shared asset's file", async () => Send(await assets.GetFileAsync(id), id.ToString()));

    [HttpGet("name/{name}/File")]
    [Authorize(Policy = "Authenticated")]
    public Task<ActionResult> GetFileByName(string name) => Run("Could not get the shared asset's file", async () => Send(await assets.GetFileByNameAsync(name), name));

    /// <summary>A WebP thumbnail (size: its longer side) of an image larger than that, else (or with forceOriginal) the file itself.</summary>
    [HttpGet("{id:int}/Thumbnail")]
    [Authorize(Policy = "Authenticated")]
    public Task<ActionResult> GetThumbnail(int id, int size = 300, bool forceOriginal = false) => Run("Could not get the shared asset's thumbnail", async () =>
    {
        var file = await assets.GetFileAsync(id);
        var thumbnail = file == null || forceOriginal ? null : SharedAssetManager.CreateThumbnail(file.File, file.ContentType, size);
        return thumbnail == null ? Send(file, id.ToString()) : File(thumbnail, SharedAssetManager.ThumbnailContentType);
    });

    /// <summary>Uploads a new asset: the file and its metadata as form fields.</summary>
    [HttpPost("")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public Task<ActionResult> Upload([FromForm] SharedAssetUpload upload) => Run("Could not upload the shared asset", async () =>
    {
        if (upload.File == null)
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No file was sent.", null));
        var asset = new SharedAsset
        {
            AssetKind = Kind(upload.Kind) ?? AssetKind.Image, Name = upload.Name, Title = upload.Title, AltText = upload.AltText, Description = upload.Description,
            CopyrightText = upload.CopyrightText, CopyrightUrl = upload.CopyrightUrl, FileName = upload.File.FileName, ContentType = upload.File.ContentType ?? string.Empty,
            Tags = Other.GetIntListFromString(upload.TagIds)?.Select(tagId => new Tag { TagId = tagId }).ToList() ?? [],
        };
        return Ok(await assets.GetByIdAsync(await assets.InsertAsync(asset, await Bytes(upload.File), Guid.NewGuid())));
    });

    /// <summary>Saves an asset's metadata and tags (the file stays).</summary>
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public Task<ActionResult> Update(int id, [FromBody] SharedAsset asset) => Run("Could not save the shared asset", async () =>
    {
        asset.SharedAssetId = id;
        await assets.UpdateAsync(asset, Guid.NewGuid());
        return Ok(await Found(id));
    });

    /// <summary>Replaces an asset's file, keeping its metadata.</summary>
    [HttpPost("{id:int}/File")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public Task<ActionResult> ReplaceFile(int id, IFormFile file) => Run("Could not replace the shared asset's file", async () =>
    {
        var asset = await Found(id);
        await assets.ReplaceFileAsync(id, asset.AssetKind, file.FileName, file.ContentType, await Bytes(file), Guid.NewGuid());
        return Ok(await Found(id));
    });

    /// <summary>Archives an asset (a soft delete).</summary>
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public Task<ActionResult> Delete(int id) => Run("Could not archive the shared asset", async () =>
    {
        await assets.DeleteAsync(id, Guid.NewGuid());
        return Ok();
    });

    [HttpPut("{id:int}/Restore")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public Task<ActionResult> Restore(int id) => Run("Could not restore the shared asset", async () =>
    {
        await assets.RestoreAsync(id, Guid.NewGuid());
        return Ok();
    });

    /// <summary>Erases an archived asset for good.</summary>
    [HttpDelete("{id:int}/HardDelete")]
    [Authorize(Policy = "Administrator")]
    public Task<ActionResult> HardDelete(int id) => Run("Could not delete the shared asset", async () =>
    {
        await assets.HardDeleteAsync(id, Guid.NewGuid());
        return Ok();
    });

    private static AssetKind? Kind(string? kind) => Enum.TryParse<AssetKind>(kind, true, out var value) ? value : null;

    private async Task<SharedAsset> Found(int id) => await assets.GetByIdAsync(id) ?? throw new KeyNotFoundException($"The shared asset {id} was not found.");

    private ActionResult Send(ImageAssetFile? file, string key) => file == null
        ? NotFound(ApiCollectionHelper.GetApiCollection(404, $"The shared asset {key} was not found.", null))
        : File(file.File, string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType, file.ContentType.StartsWith("image/") ? null : file.FileName);

    private static async Task<byte[]> Bytes(IFormFile file)
    {
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return stream.ToArray();
    }

    private async Task<ActionResult> Run(string failure, Func<Task<ActionResult>> action)
    {
        try
        {
            return await action();
        }
        catch (KeyNotFoundException e)
        {
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (ArgumentException e)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, e.Message, null));
        }
        catch (InvalidOperationException e)
        {
            return Conflict(ApiCollectionHelper.GetApiCollection(409, e.Message, null));
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, failure, e);
            logger.LogError(e, "{Failure}: {ErrorMessage}", failure, error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }
}

/// <summary>The upload form: the file, its kind ("image" or "file") and its metadata.</summary>
public class SharedAssetUpload
{
    public IFormFile? File { get; set; }
    public string? Kind { get; set; }
    public string? Name { get; set; }
    public string? Title { get; set; }
    public string? AltText { get; set; }
    public string? Description { get; set; }
    public string? CopyrightText { get; set; }
    public string? CopyrightUrl { get; set; }
    public string? TagIds { get; set; }
}
