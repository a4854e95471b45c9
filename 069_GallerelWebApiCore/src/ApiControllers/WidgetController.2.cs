using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.MergedCapabilities;
using Gallerel.Libraries.AspNetCore.Widget;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;

using System.Net.Http;
using Microsoft.AspNetCore.Authorization;

namespace Gallerel.WebApiCore.ApiControllers
{
    [ApiController]
    [Route("api/Widgets")]
    public class WidgetController : ControllerBase
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public WidgetController(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        [HttpGet]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [Authorize(Policy = "Authenticated")]
        public async Task<IActionResult> ExternalApiGet(string url)
        {
            ApiConnectionCore connection = new ApiConnectionCore(url, "test");

            // Use HttpClientFactory instead of HttpClient
            ApiConnectionManagerCore apiConnectionManager = new(_httpClientFactory, connection);
            var apiResponse = await apiConnectionManager.GetRequest("");

            var dataStream = Strings.GenerateStreamFromString(apiResponse.Body);

            // Conver to byte[]
            byte[] bytes = dataStream.ToArray();

            return StatusCode((int)apiResponse.StatusCode, bytes);
        }

        [HttpPost]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> ExternalApiPost([FromBody] string body, string url)
        {
            ApiConnectionCore connection = new ApiConnectionCore(url, "test");

            // Use HttpClientFactory instead of HttpClient
            ApiConnectionManagerCore apiConnectionManager = new(_httpClientFactory, connection);
            var apiResponse = await apiConnectionManager.PostRequest("",body);

            var dataStream = Strings.GenerateStreamFromString(apiResponse.Body);

            // Conver to byte[]
            byte[] bytes = dataStream.ToArray();

            return StatusCode((int)apiResponse.StatusCode, bytes);
        }


        [HttpPut]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> ExternalApiPut([FromBody] string body, string url)
        {
            ApiConnectionCore connection = new ApiConnectionCore(url, "test");

            // Use HttpClientFactory instead of HttpClient
            ApiConnectionManagerCore apiConnectionManager = new(_httpClientFactory, connection);
            var apiResponse = await apiConnectionManager.PostRequest("", body);

            var dataStream = Strings.GenerateStreamFromString(apiResponse.Body);

            // Conver to byte[]
            byte[] bytes = dataStream.ToArray();

            return StatusCode((int)apiResponse.StatusCode, bytes);
        }
    }
}
