/*
 * The custom icon library (cnfg_IconAssets) that the Web Client's icon picker lists, uploads to and deletes from, and
 * whose SVG a custom Component Type's icon shows (api/icons/custom/{id}, the address ComponentTypeIconHtml and the
 * Mermaid generator give; api/icons/resolve, the Mapify modal's header). Reads and changes take the Component Types' policies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// API controller for the custom SVG icons of C4 Component Types.
/// </summary>
[ApiController]
[Route("api/icons/custom")]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
public class IconsController(ILogger<IconsController> logger, IconAssetRepository repository) : ControllerBase
{
    /// <summary>
    /// Every custom icon.
    /// </summary>
    [HttpGet("")]
    public Task<ActionResult> List() => Run("get the custom icons", async () => Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, await repository.GetAllAsync())));

    /// <summary>
    /// One custom icon's SVG, as an image.
    /// </summary>
    [HttpGet("{id:int}")]
    public Task<ActionResult> Svg(int id) => Run("get the custom icon", async () =>
    {
        var icon = await repository.GetByIdAsync(id);
        return icon == null ? NotFound(id) : File(System.Text.Encoding.UTF8.GetBytes(icon.SvgContent), icon.ContentType ?? "image/svg+xml");
    });

    /// <summary>
    /// An icon by its source and reference, as the Web Client's Mapify modal shows an item's own icon: a custom icon is
    /// its SVG (the reference is its id); no Azure or Mermaid icon is served here, so those answer 404.
    /// </summary>
    [HttpGet("~/api/icons/resolve")]
    public Task<ActionResult> Resolve(string source, string reference) =>
        string.Equals(source, "custom", StringComparison.OrdinalIgnoreCase) && int.TryParse(reference, out var id)
            ? Svg(id)
            : Task.FromResult<ActionResult>(NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"No {source} icon is served here.")));

    /// <summary>
    /// Uploads an SVG icon (its Name, Category, FileName and SvgContent); 400 without a name or an SVG.
    /// </summary>
    [HttpPost("")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public Task<ActionResult> Add(IconAssetModel data) => Run("add the custom icon", async () =>
    {
        if (string.IsNullOrWhiteSpace(data?.Name) || data.SvgContent?.Contains("<svg", StringComparison.OrdinalIgnoreCase) != true)
            return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "A name and an SVG file are required."));
        data.ContentType = "image/svg+xml";
        data.IconAssetId = await repository.InsertAsync(data, SequentialGuid.NewSequentialGuid());
        return StatusCode(StatusCodes.Status201Created, ApiCollectionHelper.GetOkApiCollection(HttpContext, data));
    });

    /// <summary>
    /// Renames a custom icon or moves it to another category (its Name and Category; the SVG stays).
    /// </summary>
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public Task<ActionResult> Edit(int id, IconAssetModel data) => Run("change the custom icon", async () =>
    {
        var icon = await repository.GetByIdAsync(id);
        if (icon == null) return NotFound(id);
        if (string.IsNullOrWhiteSpace(data?.Name))
            return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Name is required"));
        icon.Name = data.Name;
        icon.Category = data.Category;
        return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, await repository.UpdateAsync(icon, SequentialGuid.NewSequentialGuid())));
    });

    /// <summary>
    /// Deletes a custom icon.
    /// </summary>
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public Task<ActionResult> Delete(int id) => Run("delete the custom icon", async () =>
    {
        if (await repository.GetByIdAsync(id) == null) return NotFound(id);
        await repository.DeleteAsync(id, SequentialGuid.NewSequentialGuid());
        return NoContent();
    });

    private NotFoundObjectResult NotFound(int id) =>
        NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided icon id '{id}' does not match with any of the existing icons."));

    private async Task<ActionResult> Run(string what, Func<Task<ActionResult>> action)
    {
        try
        {
            return await action();
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not " + what, ex);
            logger.LogError(ex, "Uri: '{Icons_RequestUri}', {Icons_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }
}
