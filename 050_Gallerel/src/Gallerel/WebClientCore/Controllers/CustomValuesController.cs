/*
 * Serves a stored CustomValue's bytes over HTTP. FileAsync fetches the api/CustomValues/{id}
 * collection through GetDataService and converts it to a CustomValue. It then returns either a 404
 * ApiCollection or the file content.
 */
using System.Net.Http.Headers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClientCore.Controllers;

public class CustomValuesController(
    ILogger<CustomValuesController> logger,
    GetDataService getDataService) : Controller
{
    private readonly ILogger<CustomValuesController> _logger = logger;
    private readonly GetDataService _getDataService = getDataService;

    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult> FileAsync(int id)
    {
        var apiCollection = await _getDataService.GetDataInApiCollection($"api/CustomValues/{id}");
        // The null-conditional keeps a null collection from throwing, so that case also falls into
        // the 404 branch below.
        var customValue = apiCollection?.ToObject<Gallerel.Libraries.Model.Config.CustomValue>();

        if (customValue is null)
        {
            ApiCollection dataResult = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"The specified CustomValue '{id}' does not match with any of the existing CustomValue.");

            return NotFound(dataResult);
        }
        else
        {
            // Web-safe images are sent without a download name, so no attachment disposition is
            // set and they can display inline. Any other type is sent as an attachment named by
            // Value.
            if (customValue.IsContentTypeWebSafeImage())
            {
                return File(customValue.File, customValue.ContentType);
            }
            else
                return File(customValue.File, customValue.ContentType, customValue.Value);
        }
    }
}
