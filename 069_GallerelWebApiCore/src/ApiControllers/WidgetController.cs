/*
 * Proxies authenticated GET, POST and PUT calls to an outside URL given in the query string, and
 * passes the upstream status code and body back to the caller. Each action first runs
 * IsPublicUrlAsync, which resolves the host and refuses loopback, private, link-local, shared and
 * multicast addresses. A refused or malformed URL answers 400. Otherwise the action builds a
 * connection for the URL and sends the request through the injected HTTP client factory.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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

    /// <summary>
    /// Returns true only when the URL is absolute http or https and every address its host resolves
    /// to passes the checks below. One blocked address among several fails the whole URL.
    /// </summary>
    private static async Task<bool> IsPublicUrlAsync(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return false;
        }

        IPAddress[] addresses;
        try
        {
            // DNS failures and invalid host names count as not public, so they yield 400 rather
            // than an unhandled error.
            addresses = await Dns.GetHostAddressesAsync(uri.DnsSafeHost);
        }
        catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
        {
            return false;
        }

        if (addresses.Length == 0)
        {
            return false;
        }

        foreach (var address in addresses)
        {
            var ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
            if (IPAddress.IsLoopback(ip) || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any)
                || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || ip.IsIPv6UniqueLocal || ip.IsIPv6Multicast)
            {
                return false;
            }

            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                var b = ip.GetAddressBytes();
                if (b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224
                    || (b[0] == 169 && b[1] == 254)
                    || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                    || (b[0] == 192 && b[1] == 168)
                    || (b[0] == 100 && b[1] >= 64 && b[1] <= 127))
                {
                    return false;
                }
            }
        }

        return true;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    [Route("ExternalApi")]
    [ActionName("ExternalApi")]
    [Authorize(Policy = "Authenticated")]
    public async Task<IActionResult> ExternalApiGet(string url)
    {
        // A missing url parameter fails Uri.TryCreate inside the check and also returns 400.
        if (!await IsPublicUrlAsync(url))
        {
            return BadRequest();
        }

        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        var apiResponseCore = await apiConnectionManagerCore.GetRequest("");

        // The upstream body string is turned into bytes and returned with the upstream status
        // code, so a 404 from the target reaches the caller as 404.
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
        if (!await IsPublicUrlAsync(url))
        {
            return BadRequest();
        }

        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        // The request body is forwarded unchanged to the target URL.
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
        if (!await IsPublicUrlAsync(url))
        {
            return BadRequest();
        }

        ApiConnectionCore apiConnectionCore = new(url, "test");
        ApiConnectionManagerCore apiConnectionManagerCore = new(_httpClientFactory, apiConnectionCore);
        // Same flow as POST, sending the body with PUT instead.
        var apiResponseCore = await apiConnectionManagerCore.PutRequest("", body);

        var memoryStream = Libraries.Common.Generic.Strings.GenerateStreamFromString(apiResponseCore.Body);
        var bytes = memoryStream.ToArray();

        return StatusCode((int)apiResponseCore.StatusCode, bytes);
    }
}
