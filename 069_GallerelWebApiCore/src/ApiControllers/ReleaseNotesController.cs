/*
 * Admin-only controller that forwards GET requests to a remote release service and returns the
 * reply parsed as an ApiCollection. Each action builds a relative path and a query string from its
 * parameters, escaping the string ones, and passes both to ApiGet. ApiGet sends the request and
 * deserializes the body, and it turns any failure into null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Contains Actions for handling Release Notes.
/// </summary>
[ApiController]
[Route("api/ReleaseNotes")]
[Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator")]
public class ReleaseNotesController : ControllerBase
{
  /// <summary>
  /// Matches the segment in the class Route attribute, and as a non-readonly static it is shared by
  /// every instance.
  /// </summary>
  internal static string RoutePrefix = "ReleaseNotes";

  /// <summary>
  /// Base address for the release notes API server.
  /// </summary>
  private static string BaseApiAddress = "https://api.releases.example/api/";

  private readonly Microsoft.Extensions.Logging.ILogger<ReleaseNotesController> _logger;
  private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;

  /// <summary>
  /// The factory, not a client, is stored and given to a fresh connection manager on every ApiGet
  /// call.
  /// </summary>
  public ReleaseNotesController(
    Microsoft.Extensions.Logging.ILogger<ReleaseNotesController> logger,
    System.Net.Http.IHttpClientFactory httpClientFactory
  )
  {
    _logger = logger;
    _httpClientFactory = httpClientFactory;
  }

  /// <summary>
  /// Gets an item from the specified API endpoint.
  /// </summary>
  /// <param name="url">The url to call. Query parameters will be appended to this.</param>
  /// <param name="query">Query parameters.</param>
  /// <returns>The API result.</returns>
  private async System.Threading.Tasks.Task<ApiCollection> ApiGet(string url, string query)
  {
    // The catch takes every exception, including a failed request, a timeout or a body that
    // is not valid JSON, logs it and returns null, which the actions answer with a 502.
    try
    {
      // A new manager is built for every call from the stored factory and the static base address.
      ApiConnectionManagerCore apiManager = new ApiConnectionManagerCore(_httpClientFactory, BaseApiAddress, "x") { Timeout = 9 };
      ApiResponseCore apiResponse = await apiManager.GetRequest(url, query);

      // The status code is not checked here, so any body that parses as an ApiCollection is
      // returned.
      return JsonConvert.DeserializeObject<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>(apiResponse.Body);
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Request to the release notes service failed for {Url}.", url);
      return null;
    }
  }

  /// <summary>
  /// Search Agents.
  /// </summary>
  /// <param name="keyword">Optional keyword.</param>
  /// <param name="numberOfItems">The numberOfItems to return.</param>
  /// <param name="includePreRelease">Determines if the search should return PreRelease notes as well.</param>
  /// <param name="page">The current page.</param>
  [Microsoft.AspNetCore.Mvc.Route("SearchAgents")]
  [Microsoft.AspNetCore.Mvc.HttpGet]
  public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<
    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> SearchAgents(
      string keyword = "",
      int numberOfItems = 30,
      int page = 1,
      bool includePreRelease = false
    )
  {
    string url = $"Agents/List";
    // The int and bool values are written as they are. For keyword "a b" and the defaults, the
    // query is keyword=a%20b&numberOfItems=30&page=1&includePreRelease=False. A null keyword is
    // sent as an empty value.
    ApiCollection result = await this.ApiGet(url, $"keyword={Uri.EscapeDataString(keyword ?? "")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");
    if (result == null)
      return StatusCode(Microsoft.AspNetCore.Http.StatusCodes.Status502BadGateway);

    return Ok(result);
  }

  /// <summary>
  /// Retrieves changes and notes from the specified version to the current.
  /// </summary>
  /// <param name="slug">The GitHub repository slug in owner/repo format.</param>
  /// <param name="versions">The current versions of System, Server and Logger, i.e 2.18.0-1;2.18.0-1;2.4.29</param>
  /// <param name="numberOfItems">The numberOfItems to return.</param>
  /// <param name="includePreRelease">Determines if the search should return PreRelease notes as well.</param>
  /// <param name="page">The current page.</param>
  [Microsoft.AspNetCore.Mvc.Route("")]
  [Microsoft.AspNetCore.Mvc.HttpGet]
  public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<
    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> ReleaseNotes(
      string slug = "",
      string versions = "",
      int numberOfItems = 1,
      int page = 1,
      bool includePreRelease = false
    )
  {
    string url = $"ReleaseNotes";
    // Versions is escaped as a whole, so 2.18.0-1;2.18.0-1;2.4.29 is sent as
    // 2.18.0-1%3B2.18.0-1%3B2.4.29 and the semicolons stay inside one parameter.
    ApiCollection result = await ApiGet(url, $"slug={Uri.EscapeDataString(slug ?? "")}&versions={Uri.EscapeDataString(versions ?? "")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");

    // A null from ApiGet is answered with a 502.
    if (result == null)
      return StatusCode(Microsoft.AspNetCore.Http.StatusCodes.Status502BadGateway);
    return Ok(result);
  }

  /// <summary>
  /// Retrieves changes and notes from the specified version to the current.
  /// </summary>
  /// <param name="slug">The GitHub repository slug in owner/repo format.</param>
  /// <param name="versions">The current versions of System, Server and Logger, i.e 2.18.0-1;2.18.0-1;2.4.29</param>
  /// <param name="numberOfItems">The numberOfItems to return.</param>
  /// <param name="page">The current page.</param>
  /// <param name="includePreRelease">Determines if the search should return PreRelease notes as well.</param>
  [Microsoft.AspNetCore.Mvc.Route("List")]
  [Microsoft.AspNetCore.Mvc.HttpGet]
  public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<
    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> ReleaseNotesList(
      string slug = "",
      string versions = "",
      int numberOfItems = 10,
      int page = 1,
      bool includePreRelease = false
    )
  {
    // Same query as ReleaseNotes, but sent to the List path with a default of 10 items instead of
    // 1.
    string url = $"ReleaseNotes/List";
    ApiCollection result = await this.ApiGet(url, $"slug={Uri.EscapeDataString(slug ?? "")}&versions={Uri.EscapeDataString(versions ?? "")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");
    if (result == null)
      return StatusCode(Microsoft.AspNetCore.Http.StatusCodes.Status502BadGateway);

    return Ok(result);
  }
}
