/*
 * Client for a remote agent's REST API. Every typed call funnels through a verb helper into
 * SendRequest, which joins the path to the connection's base Uri, sends it on a named client from
 * IHttpClientFactory, and packs body, status and headers into an ApiResponseCore. SendRequest
 * never throws: failures are stored in the response's Exception, and each typed caller decides
 * whether to rethrow, wrap or ignore them. Response bodies are unwrapped from the ApiCollection
 * envelope with ToObject. Timeout and HttpClientName are read on every request, so setting them
 * affects all later calls.
 */
using System.Net;
using System.Text;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Polly.Timeout;

namespace Gallerel.Libraries.AspNetCore.Api;

public class ApiConnectionManagerCore
{
    public const string DefaultHttpClientName = "ApiConnectionManagerClient";

    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Each request asks the factory for a client by whatever name this holds at that moment.
    /// </summary>
    public string HttpClientName { get; set; } = DefaultHttpClientName;

    /// <summary>
    /// The four constructors differ only in how the ApiConnectionCore is made; the manager keeps no
    /// other per-connection state.
    /// </summary>
    public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, Artifact artifact)
    {
        _httpClientFactory = httpClientFactory;
        _apiConnection = new(artifact);
    }

    public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, string connectionString)
    {
        _httpClientFactory = httpClientFactory;
        _apiConnection = new(connectionString);
    }

    public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, string uri, string xApiKey)
    {
        _httpClientFactory = httpClientFactory;
        _apiConnection = new(uri, xApiKey);
    }

    public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, ApiConnectionCore apiConnection)
    {
        _httpClientFactory = httpClientFactory;
        _apiConnection = apiConnection;
    }

    /// <summary>
    /// The value is in seconds; SendRequest copies it onto each client it creates, so 30 becomes a
    /// 30-second HttpClient.Timeout. Left unset, the client keeps its own timeout.
    /// </summary>
    public int Timeout
    {
        set { _apiConnection.Timeout = value; }
    }

    public bool UseDefaultCredentials
    {
        set { _apiConnection.UseDefaultCredentials = value; }
    }

    /// <summary>
    /// This is set once in the constructor. Because Timeout and UseDefaultCredentials write into
    /// it, a connection object passed to the fourth constructor sees those changes too.
    /// </summary>
    readonly ApiConnectionCore _apiConnection;

    public async Task<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>> Actions(string? filter = null)
    {
        // The filter is percent-escaped, so "a b&c" is sent as filter=a%20b%26c. A null or empty
        // filter sends no query at all.
        var metrics = string.IsNullOrEmpty(filter)
            ? await GetRequest("Actions")
            : await GetRequest("Actions", $"filter={Uri.EscapeDataString(filter)}");

        // Body stays null when SendRequest caught a transport error other than a timeout, so that
        // case surfaces here in place of the captured Exception.
        if (metrics.Body == null)
        {
            throw new NullReferenceException("Response Body is null");
        }

        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(metrics.Body);

        // A body that deserializes to null yields an empty list, not null.
        return apiCollection?.ToObject<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>>() ?? [];
    }

    /// <summary>
    /// Follows the same flow as Actions against the Metrics endpoint and unwraps into the same
    /// Action list type.
    /// </summary>
    public async Task<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>> Metrics(string? filter = null)
    {
        var metrics = string.IsNullOrEmpty(filter)
            ? await GetRequest("Metrics")
            : await GetRequest("Metrics", $"filter={Uri.EscapeDataString(filter)}");

        if (metrics.Body == null)
        {
            throw new NullReferenceException("Response Body is null");
        }

        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(metrics.Body);

        return apiCollection?.ToObject<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>>() ?? [];
    }

    public async Task<T?> GetObject<T>(string requestUri, string? query = null, bool allowNull = true)
    {
        // A null query reaches the two-argument GetRequest, whose blank check then sends the bare
        // path.
        var result = await GetRequest(requestUri, query!);
        var response = JsonConvert.DeserializeObject<ApiCollection>(result.Body!);

        // Errors in the envelope throw only when allowNull is false. GetObject defaults to
        // returning whatever ToObject gives, while PutObject and PostObject default to throwing.
        if (response?.Collection?.Error != null && !allowNull)
        {
            throw new NullReferenceException(response.Collection.Error.ToString());
        }

        return response is not null ? response.ToObject<T>() : default;
    }

    public async Task<T?> PutObject<T>(string requestUri, object body, bool allowNull = false)
    {
        // Serializes the body object to JSON before sending; the response handling mirrors
        // GetObject.
        var result = await PutRequest(requestUri, JsonConvert.SerializeObject(body));
        var response = JsonConvert.DeserializeObject<ApiCollection>(result.Body!);

        if (response?.Collection.Error != null && !allowNull)
        {
            throw new NullReferenceException(response.Collection.Error.ToString());
        }

        return response is not null ? response.ToObject<T>() : default;
    }

    public async Task<T?> PostObject<T>(string requestUri, object body, bool allowNull = false)
    {
        var result = await PostRequest(requestUri, JsonConvert.SerializeObject(body));
        var response = JsonConvert.DeserializeObject<ApiCollection>(result.Body!);

        if (response?.Collection.Error != null && !allowNull)
        {
            throw new NullReferenceException(response.Collection.Error.ToString());
        }

        return response is not null ? response.ToObject<T>() : default;
    }

    public async Task<Information?> Information()
    {
        var httpResponseMessage = await GetRequest("Information");

        if (httpResponseMessage.Body == null)
        {
            throw new Exception("Information() Response and/or Body is empty");
        }

        var response = JsonConvert.DeserializeObject<ApiCollection>(httpResponseMessage.Body);

        return response?.ToObject<Information>() ?? null;
    }

    public async Task<ApiCollection?> Information_Raw()
    {
        var httpResponseMessage = await GetRequest("Information");

        var response = JsonConvert.DeserializeObject<ApiCollection>(httpResponseMessage.Body!);

        if (response == null)
        {
            return null;
        }

        // Replaces the first item's raw Data with the typed Information, so callers get the
        // envelope with a typed payload. An envelope with no items makes First throw.
        Information o = response.ToObject<Information>()!;
        response.Collection.Items.First().Data = o;

        return response;
    }

    public async Task<RemoteConfiguration?> Configuration()
    {
        var httpResponseMessage = await GetRequest("Configuration");

        // A captured transport or timeout exception is rethrown as is, before any parsing.
        if (httpResponseMessage.Exception != null)
        {
            throw httpResponseMessage.Exception;
        }

        var response = JsonConvert.DeserializeObject<ApiCollection>(httpResponseMessage.Body!);

        return response?.ToObject<RemoteConfiguration>() ?? null;
    }

    public async Task<string?> ExportConfiguration()
    {
        var httpResponseMessage = await GetRequest("ExportConfiguration");

        if (httpResponseMessage.Exception != null)
        {
            throw httpResponseMessage.Exception;
        }

        var response = JsonConvert.DeserializeObject<ApiCollection>(httpResponseMessage.Body!);

        return response?.ToObject<string>() ?? null;
    }

    public async Task<RemoteConfiguration?> SaveConfiguration(string settings, bool isRestore = false)
    {
        var s = string.Empty;
        // A restore is signalled as a literal query string on the path, because PutRequest has no
        // separate query argument.
        if (isRestore)
        {
            s = "?isRestore=true";
        }

        // settings is serialized as a JSON string value, so <a/> is sent wrapped in quotes, with
        // any inner quotes escaped.
        var httpResponseMessage = await PutRequest("SaveConfiguration" + s, JsonConvert.SerializeObject(settings));

        if (httpResponseMessage.Exception != null)
        {
            throw new ApiResponseExceptionCore(httpResponseMessage);
        }

        var response = JsonConvert.DeserializeObject<ApiCollection>(httpResponseMessage.Body!);

        if (response == null)
        {
            throw new ApiResponseExceptionCore(httpResponseMessage);
        }

        var xmlString = response.ToObject<RemoteConfiguration>();

        // A result is accepted only when Schema or Settings came back; otherwise the whole
        // response is wrapped in ApiResponseExceptionCore.
        return xmlString == null || (xmlString.Schema == null && xmlString.Settings == null) ? throw new ApiResponseExceptionCore(httpResponseMessage) : xmlString;
    }

    public async Task<Transfer?> DiagnosticsDownload()
    {
        var metrics = await GetRequest("DiagnosticsDownload");
        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(metrics.Body!);

        return apiCollection?.ToObject<Transfer>() ?? null;
    }

    public async Task<bool> IsAlive()
    {
        var httpResponseMessage = await GetRequest("IsAlive");

        // Only a 200 whose trimmed body matches "true" under Strings.Compare counts as alive, and
        // any other 200 body returns false. Any other status, including 0 when the request never
        // completed, throws with the captured exception as inner.
        if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
        {
            return Strings.Compare(httpResponseMessage.Body!.Trim(), "true");
        }

        // If not OK, Throw Exception
        throw new Exception("IsAlive failed: " + httpResponseMessage.Body, httpResponseMessage.Exception);
    }

    /// <summary>
    /// Returns the raw ApiResponseCore without checking its status or Exception; callers must
    /// inspect it themselves.
    /// </summary>
    public async Task<ApiResponseCore> PostAction(string requestUri, object body)
    {
        return await PostRequest(requestUri, JsonConvert.SerializeObject(body));
    }

    public async Task<ApiResponseCore> PostAction(string requestUri, string query, object body)
    {
        return await PostRequest(requestUri, query, JsonConvert.SerializeObject(body));
    }

    public async Task<ApiResponseCore> PutAction(string requestUri, object body)
    {
        return await PutRequest(requestUri, JsonConvert.SerializeObject(body));
    }

    public async Task<ApiResponseCore> DeleteAction(string requestUri)
    {
        return await DeleteAction(requestUri, "");
    }

    public async Task<ApiResponseCore> DeleteAction(string requestUri, string query)
    {
        // A blank or whitespace query is routed to the path-only overload, so no dangling "?" is
        // appended.
        return string.IsNullOrWhiteSpace(query)
            ? await DeleteRequest(requestUri: requestUri)
            : await DeleteRequest(requestUri: requestUri, query: query);
    }

    public async Task<ApiResponseCore> GetAction(string requestUri)
    {
        return await GetAction(requestUri, "");
    }

    public async Task<ApiResponseCore> GetAction(string requestUri, string query)
    {
        return string.IsNullOrWhiteSpace(query)
            ? await GetRequest(requestUri: requestUri)
            : await GetRequest(requestUri: requestUri, query: query);
    }

    public async Task<ApiResponseCore> GetRequest(string requestUri)
    {
        return await SendRequest(requestUri, null, "GET");
    }

    public async Task<ApiResponseCore> GetRequest(string requestUri, string query)
    {
        // The query is appended after "?" exactly as given, so it must already be escaped, as
        // Actions does with its filter.
        if (!string.IsNullOrWhiteSpace(query))
        {
            return await SendRequest(requestAction: requestUri + "?" + query, null, "GET");
        }

        return await SendRequest(requestUri, null, "GET");
    }

    public async Task<ApiResponseCore> PutRequest(string requestUri, string putData)
    {
        return await SendRequest(requestUri, putData, "PUT");
    }

    public async Task<ApiResponseCore> PostRequest(string requestUri, string postData)
    {
        return await SendRequest(requestUri, postData, "POST");
    }

    public async Task<ApiResponseCore> PostRequest(string requestUri, string query, string postData)
    {
        return string.IsNullOrWhiteSpace(query)
            ? await SendRequest(requestUri, postData, "POST")
            : await SendRequest(requestAction: requestUri + "?" + query, postData, "POST");
    }

    public async Task<ApiResponseCore> DeleteRequest(string requestUri)
    {
        return await SendRequest(requestUri, null, "DELETE");
    }

    public async Task<ApiResponseCore> DeleteRequest(string requestUri, string query)
    {
        return string.IsNullOrWhiteSpace(query)
            ? await SendRequest(requestAction: requestUri, data: null, method: "DELETE")
            : await SendRequest(requestAction: requestUri + "?" + query, data: null, method: "DELETE");
    }

    private async Task<ApiResponseCore> SendRequest(string requestAction, string? data, string method)
    {
        // Path and query are appended to the base Uri with no separator added, so a base ending in
        // "/api/" plus "Actions" gives ".../api/Actions". An empty action uses the base with its
        // trailing slashes trimmed.
        var requestUri = string.IsNullOrWhiteSpace(requestAction)
            ? _apiConnection.Uri!.TrimEnd('/')
            : _apiConnection.Uri + requestAction;

        // StatusCode 0 marks a response that never arrived; it is overwritten only after SendAsync
        // returns.
        var apiResponse = new ApiResponseCore { StatusCode = 0 };

        try
        {
            // For the relay transport the key is passed as a per-request option;
            // otherwise it is sent in the X-ApiKey header.
            var apiKey = _apiConnection.XApiKey == null ? null : (string)_apiConnection.XApiKey;

            // A verb outside these four throws inside the try, so it comes back as
            // apiResponse.Exception instead of escaping.
            var method1 = Strings.Compare(method, "GET")
                ? HttpMethod.Get
                : Strings.Compare(method, "POST")
                    ? HttpMethod.Post
                    : Strings.Compare(method, "PUT")
                        ? HttpMethod.Put
                        : Strings.Compare(method, "DELETE")
                            ? HttpMethod.Delete
                            : throw new Exception($"Method '{method}' is not implemented!");

            using var request = new HttpRequestMessage(method1, new Uri(requestUri));

            // Only POST and PUT carry content; a null body for them throws ArgumentNullException,
            // which is also captured below.
            if (method1 == HttpMethod.Post || method1 == HttpMethod.Put)
            {
                ArgumentNullException.ThrowIfNull(data, "data");

                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
            }

            // The factory returns a new HttpClient on each call, so the header and Timeout set
            // below affect only this request.
            var httpClient = _httpClientFactory.CreateClient(HttpClientName);

            // The relay path applies only with a non-blank key. A relay connection with a blank
            // key fails both branches and sends no key at all.
            var customConnectionString = _apiConnection.ConnectionType == ApiConnectionTypeCore.ServiceBusRelay
                && !string.IsNullOrWhiteSpace(apiKey)
                ? apiKey
                : null;

            if (customConnectionString != null)
            {
                RelayRequestOptions.RequireHandler(httpClient, HttpClientName);
                request.Options.Set(RelayRequestOptions.ConnectionString, customConnectionString);
            }
            else if (!string.IsNullOrWhiteSpace(apiKey))
            {
                httpClient.DefaultRequestHeaders.Add("X-ApiKey", apiKey);
            }

            if (_apiConnection.Timeout != null)
            {
                httpClient.Timeout = TimeSpan.FromSeconds(_apiConnection.Timeout.Value);
            }

            var response = await httpClient.SendAsync(request);

            // The body is read for every status, so error responses keep their text. A header with
            // several values is joined into one comma-separated string.
            apiResponse.Body = await response!.Content.ReadAsStringAsync();
            apiResponse.StatusCode = response.StatusCode;
            apiResponse.Headers = response.Headers.ToDictionary(k => k.Key, v => string.Join(",", v.Value));
        }
        catch (HttpRequestException httpRequestException)
        {
            apiResponse.Exception = httpRequestException;
        }
        catch (Exception e)
        {
            // Polly timeouts and HttpClient.Timeout cancellations both arrive here. They are the
            // only failures that leave a non-null Body.
            if (e is TimeoutRejectedException || e is TaskCanceledException)
            {
                apiResponse.Body = "Request timed out.";
                apiResponse.Exception = e;
            }
            else
            {
                apiResponse.Exception = e;
            }
        }

        return apiResponse;
    }
}
