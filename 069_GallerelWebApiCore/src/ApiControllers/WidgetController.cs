using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Api;

namespace Gallerel.WebApiCore.ApiControllers;

[ApiController]
[Route("api/Widgets")]
public class WidgetController : ControllerBase
{
    private readonly IHttpClientFactory _httpClientFactory;

    public WidgetController(IHttpClientFactory httpClientFactory) => _httpClientFactory = httpClientFactory;

    [HttpGet]
    [ProducesResponseType(200)]
    [Route("ExternalApi")]
    [ActionName("ExternalApi")]
    [Authorize(Policy = "Authenticated")]
    public async Task<IActionResult> ExternalApiGet(string url)
    {
        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        var apiResponseCore = await apiConnectionManagerCore.GetRequest("");

        var memoryStream = Libraries.Common.Generic.Strings.GenerateStreamFromString(apiResponseCore.Body);
        var bytes = memoryStream.ToArray();

        return StatusCode((int)apiResponseCore.StatusCode, bytes);
    }

    [HttpPost]
    [ProducesResponseType(200)]
    [Route("ExternalApi")]
    [ActionName("ExternalApi")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult> ExternalApiPost([FromBody] string body, string url)
    {
        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        var apiResponseCore = await apiConnectionManagerCore.PostRequest("", body);

        var memoryStream = Libraries.Common.Generic.Strings.GenerateStreamFromString(apiResponseCore.Body);
        var bytes = memoryStream.ToArray();

        return StatusCode((int)apiResponseCore.StatusCode, bytes);
    }

    [HttpPut]
    [ProducesResponseType(200)]
    [Route("ExternalApi")]
    [ActionName("ExternalApi")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult> ExternalApiPut([FromBody] string body, string url)
    {
        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        var apiResponseCore = await apiConnectionManagerCore.PostRequest("", body);

        var memoryStream = Libraries.Common.Generic.Strings.GenerateStreamFromString(apiResponseCore.Body);
        var bytes = memoryStream.ToArray();

        return StatusCode((int)apiResponseCore.StatusCode, bytes);
    }
}
