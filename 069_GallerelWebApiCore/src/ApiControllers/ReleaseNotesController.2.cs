/*
 * Forwards release-note and agent searches as GET requests to a fixed remote catalog API and
 * passes the result straight back. Each action builds a query string in which text parameters are
 * URI-escaped and null text becomes empty, then calls ApiGet. ApiGet deserializes the response
 * body into an ApiCollection and turns any failure into null.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

[ApiController]
[Route("api/ReleaseNotes")]
public class ReleaseNotesController : ControllerBase
{
    private readonly ILogger<ReleaseNotesController> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public ReleaseNotesController(ILogger<ReleaseNotesController> logger,
        IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    internal static string RoutePrefix = "ReleaseNotes";

    private static string BaseApiAddress = @"https://api.releasecatalog.example/api/";

    /// <summary>
    /// Builds a new connection manager for each call, sends the GET, and deserializes the response
    /// body as an ApiCollection.
    /// </summary>
    private async Task<ApiCollection> ApiGet(string url,
        string query)
    {
        try
        {
            var api = new ApiConnectionManagerCore(_httpClientFactory, BaseApiAddress, @"x")
            {
                Timeout = 9
            };

            var response = await api.GetRequest(url, query);

            var collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            return collection;
        }
        catch
        {
            return null;
        }
    }

    [Route("SearchAgents")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> SearchAgents(string keyword = @"",
        int numberOfItems = 30,
        int page = 1,
        bool includePreRelease = false)
    {
        // The keyword is escaped before it goes into the query string, so an ampersand or equals sign
        // in keyword stays part of its value.
        var result = await ApiGet(@"Agents/List", $"keyword={System.Uri.EscapeDataString(keyword ?? @"")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");

        return Ok(result);
    }


    [Route("")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> ReleaseNotes(string slug = @"",
        string versions = @"",
        int numberOfItems = 1,
        int page = 1,
        bool includePreRelease = false)
    { 

        // Numbers and the bool are interpolated unescaped, and C# formats the bool as True or
        // False, so the default sends includePreRelease=False. By default this returns a single
        // note.
        var result = await ApiGet(@"ReleaseNotes", $"slug={System.Uri.EscapeDataString(slug ?? @"")}&versions={System.Uri.EscapeDataString(versions ?? @"")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");

        return Ok(result);
    }

    [Route("List")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> ReleaseNotesList(string slug = @"",
        string versions = @"",
        int numberOfItems = 10,
        int page = 1,
        bool includePreRelease = false)
    {

        // Uses the same query as ReleaseNotes, but targets the ReleaseNotes/List path and defaults
        // to 10 items.
        var result = await ApiGet(@"ReleaseNotes/List", $"slug={System.Uri.EscapeDataString(slug ?? @"")}&versions={System.Uri.EscapeDataString(versions ?? @"")}&numberOfItems={numberOfItems}&page={page}&includePreRelease={includePreRelease}");

        return Ok(result);
    }
}
