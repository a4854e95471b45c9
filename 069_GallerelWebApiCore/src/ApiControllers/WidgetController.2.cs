/*
 * Exposes authenticated GET, POST and PUT endpoints that forward a call to a caller-supplied
 * external URL and relay the upstream status and body back. Each action first passes the URL
 * through IsAllowedExternalUrl, which resolves the host by DNS and rejects it when any address is
 * loopback, private, link-local or unspecified; a rejected URL returns 400. An allowed call builds
 * an ApiConnectionCore for the URL and sends it through ApiConnectionManagerCore, using the
 * injected IHttpClientFactory and an empty path argument. The response body is turned into a
 * stream and then a byte array, which is returned with the upstream status code.
 */
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.MergedCapabilities;
using Gallerel.Libraries.AspNetCore.Widget;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;

using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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

        /// <summary>
        /// Returns false for relative or unparsable URLs, non-http(s) schemes, failed or empty DNS
        /// lookups, and whenever even one resolved address is blocked; it returns true only if
        /// every address passes.
        /// </summary>
        private static async Task<bool> IsAllowedExternalUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return false;
            IPAddress[] addresses;
            // A failed lookup counts as not allowed instead of surfacing as a server error;
            // exceptions other than SocketException still propagate.
            try { addresses = await Dns.GetHostAddressesAsync(uri.DnsSafeHost); }
            catch (SocketException) { return false; }
            if (addresses.Length == 0)
                return false;
            foreach (var address in addresses)
            {
                var ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                if (IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || ip.IsIPv6UniqueLocal || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any))
                    return false;
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    var b = ip.GetAddressBytes();
                    if (b[0] == 0 || b[0] == 10 || b[0] == 127 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254))
                        return false;
                }
            }
            return true;
        }

        [HttpGet]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [Authorize(Policy = "Authenticated")]
        public async Task<IActionResult> ExternalApiGet(string url)
        {
            if (!await IsAllowedExternalUrl(url))
                return BadRequest();
            ApiConnectionCore connection = new ApiConnectionCore(url, "test");

            // Use HttpClientFactory instead of HttpClient
            ApiConnectionManagerCore apiConnectionManager = new(_httpClientFactory, connection);
            var apiResponse = await apiConnectionManager.GetRequest("");

            var dataStream = Strings.GenerateStreamFromString(apiResponse.Body);

            // Conver to byte[]
            byte[] bytes = dataStream.ToArray();

            // The upstream status is relayed unchanged, so a 404 from the target becomes this
            // action's 404, carrying the upstream body.
            return StatusCode((int)apiResponse.StatusCode, bytes);
        }

        [HttpPost]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> ExternalApiPost([FromBody] string body, string url)
        {
            if (!await IsAllowedExternalUrl(url))
                return BadRequest();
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
            if (!await IsAllowedExternalUrl(url))
                return BadRequest();
            ApiConnectionCore connection = new ApiConnectionCore(url, "test");

            // Use HttpClientFactory instead of HttpClient
            ApiConnectionManagerCore apiConnectionManager = new(_httpClientFactory, connection);
            var apiResponse = await apiConnectionManager.PutRequest("", body);

            var dataStream = Strings.GenerateStreamFromString(apiResponse.Body);

            // Conver to byte[]
            byte[] bytes = dataStream.ToArray();

            return StatusCode((int)apiResponse.StatusCode, bytes);
        }
    }
}
