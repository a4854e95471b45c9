using Flurl;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Extensions;
using Gallerel.Libraries.Azure.Models;

namespace Gallerel.Libraries.Azure.Connections.Abstracts;

/// <summary>
/// Base class for API clients that share one connection; each instance fixes the base URL and the
/// API type used to pick credentials on every call.
/// </summary>
public abstract class Azure_Api
{
    protected AzureApiConnection _azureApiConnection;
    private readonly string _baseUrl;
    private readonly AzureApiType _azureApiType;

    protected Azure_Api(AzureApiConnection azureApiConnection, string baseUrl, AzureApiType azureApiType)
    {
        _azureApiConnection = azureApiConnection;
        _baseUrl = baseUrl;
        _azureApiType = azureApiType;
    }

    /// <summary>
    /// This method sends a GET request to the specified URL with the given API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpGet(string partUrl, ApiVersion apiVersion)
    {
        // No query parameters are passed, so the resulting URL carries only the path and, unless
        // the version is Null, the api-version parameter.
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiGetRequest(url), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a GET request to the specified URL with the given query parameters and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpGet(string partUrl, QueryParamCollection queryParameters, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, queryParameters, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiGetRequest(url), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a GET request to the nextLink specified with paging support
    /// </summary>
    public ApiResponse HttpGet(Models.Base.IApiResultNextLink apiResultNextLink)
    {
        // The next link is sent as given, with no base URL or api-version added, because it is
        // already a complete URL.
        var response = _azureApiConnection.SendRequest(new ApiGetRequest(apiResultNextLink.NextLink), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a GET request to the specified URL, and returns the API response.
    /// </summary>
    public ApiResponse HttpGet(Url url)
    {
        // The URL is used unchanged; no api-version is appended here.
        var response = _azureApiConnection.SendRequest(new ApiGetRequest(url), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a POST request to the specified URL with the given API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(string partUrl, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiPostRequest(url), _azureApiType);

        return response;
    }
    /// <summary>
    /// This method sends a POST request to the specified URL with the given body and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(string partUrl, string body, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiPostRequest(url, body), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a POST request to the specified URL with the given headers, query parameters, and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(string partUrl, QueryParamCollection queryParameters, Dictionary<string, string> headers, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, queryParameters, apiVersion);
        // Headers replace the request's header dictionary as a whole; passing null leaves the
        // request with no headers.
        var response = _azureApiConnection.SendRequest(new ApiPostRequest(url) {Headers = headers}, _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a POST request to the specified URL with the given headers, body, query parameters, and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(string partUrl, QueryParamCollection queryParameters, Dictionary<string, string> headers, string body, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, queryParameters, apiVersion);
        var request = new ApiPostRequest(url, body) {Headers = headers};
        var response = _azureApiConnection.SendRequest(request, _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a POST request to the specified URL with the given body, query parameters, and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(string partUrl, QueryParamCollection queryParameters, string body, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, queryParameters, apiVersion);
        var request = new ApiPostRequest(url, body);
        var response = _azureApiConnection.SendRequest(request, _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a POST request to the specified URL, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(Url url)
    {
        var response = _azureApiConnection.SendRequest(new ApiPostRequest(url), _azureApiType);

        return response;
    }
    /// <summary>
    /// This method sends a POST request to the specified URL with the given body, and returns the API response.
    /// </summary>
    public ApiResponse HttpPost(Url url, string body)
    {
        var response = _azureApiConnection.SendRequest(new ApiPostRequest(url, body), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a PUT request to the specified URL with the given API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPut(string partUrl, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiPutRequest(url), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a PUT request to the specified URL with the given body and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPut(string partUrl, string body, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiPutRequest(url, body), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a PUT request to the specified URL with the given headers, body, query parameters, and API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpPut(string partUrl, QueryParamCollection queryParameters, Dictionary<string, string> headers, string body, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, queryParameters, apiVersion);
        var request = new ApiPutRequest(url, body) {Headers = headers};
        var response = _azureApiConnection.SendRequest(request, _azureApiType);

        return response;
    }

    /// <summary>
    /// This method sends a DELETE request to the specified URL with the given API version, and returns the API response.
    /// </summary>
    public ApiResponse HttpDelete(string partUrl, ApiVersion apiVersion)
    {
        var url = FinalizeUrl(partUrl, null, apiVersion);
        var response = _azureApiConnection.SendRequest(new ApiDeleteRequest(url), _azureApiType);

        return response;
    }

    /// <summary>
    /// This method is used to construct the complete API URL by combining the base URL, part URL, query parameters, and API version.
    /// </summary>
    public Url FinalizeUrl(string partUrl, QueryParamCollection queryParameters,  ApiVersion apiVersion)
    {
        // The path is split on '/', so a leading or trailing slash yields empty segments that
        // Flurl's AppendPathSegments handles.
        return FinalizeUrl(partUrl.Split('/'), queryParameters, apiVersion);
    }

    /// <summary>
    /// This method is used to construct the complete API URL by combining the base URL, path segments, query parameters, and API version.
    /// </summary>
    public Url FinalizeUrl(IEnumerable<string> pathSegments, QueryParamCollection queryParameters,  ApiVersion apiVersion)
    {
        // Segments are appended to the base URL, so the base URL decides scheme, host and any
        // fixed path prefix.
        var url = new Url(_baseUrl);

        url.AppendPathSegments(pathSegments);

        // Null query values are dropped rather than sent as empty parameters.
        if(queryParameters != null)
            url.SetQueryParams(queryParameters, NullValueHandling.Remove);

        // ApiVersion.Null means no api-version parameter; calls that need none, or already carry
        // one, pass it.
        if (apiVersion != ApiVersion.Null)
            url.QueryParams.AddApiVersion(apiVersion);

        return url;
    }

    /// <summary>
    /// Asks the connection to discard its cached token for the given API type so the next request
    /// gets a fresh one.
    /// </summary>
    internal void ForceNewAuthenticationToken(AzureApiType azureApiType)
    {
        _azureApiConnection.ForceNewAuthenticationToken(azureApiType);
    }
}
