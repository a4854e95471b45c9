/*
 * Builds a Web API URL step by step and then performs a blocking HTTP GET whose JSON body is
 * turned into a typed object. A call chain starts with the Api property, which resets Url to the
 * controller's base address plus the "api" segment. Route methods then append path segments and
 * optional ids, and Q, Filter and Pagination set query parameters. Every step changes the one
 * shared Url and returns the same instance. Get or GetAsync then sends the request through ApiData
 * and WebRequest and deserializes the body through To.
 */
using System.Text;

using Flurl;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Common;

namespace Gallerel.WebClientCore.Api;

internal class NAgent
{
    /// <summary>
    /// Supplies the base address for Api and gets a chance to configure every outgoing request in
    /// WebRequest.
    /// </summary>
    internal IApiCallController _controller;
    internal Url Url { get; private set; }
    /// <summary>
    /// Reading this discards any earlier path and query, so each chain must begin here. Url is null
    /// until it is first read, so a route or query method called earlier would fail.
    /// </summary>
    internal NAgent Api
    {
        get
        {
            Url = new Url(_controller.WebApiBaseAddress);
            Url.AppendPathSegment("api", fullyEncode: false);
            return this;
        }
    }

    internal NAgent(IApiCallController controller)
    {
        _controller = controller;
    }

    /// <summary>
    /// Only the body is used; the status code, ETag and X headers that ApiData returns are dropped
    /// here.
    /// </summary>
    internal T Get<T>()
    {
        System.Net.HttpStatusCode statusCode;
        string eTag;
        Dictionary<string, string> headers;
        var stream = ApiData(System.Net.Http.HttpMethod.Get, null, out statusCode, out eTag, out headers);
        var returnValue = To<T>(stream);
        return returnValue;
    }

    /// <summary>
    /// The body is read as an ApiCollection envelope and then converted by ToObject. Dates are
    /// parsed as DateTimeOffset in UTC, and reference loops are ignored rather than raising an
    /// error.
    /// </summary>
    private T To<T>(Stream stream)
    {
        using var sr = new StreamReader(stream);
        using JsonReader reader = new JsonTextReader(sr);
        var serializer = new JsonSerializer
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        var apiCollection = serializer.Deserialize<ApiCollection>(reader);
        var objectToDeserialize = apiCollection.ToObject<T>();
        return objectToDeserialize;
    }

    internal NAgent Q(string name, object value)
    {
        // bool.ToString gives "True", which is lowered so that Q("active", true) adds active=true;
        // other values go to Flurl unchanged.
        if (value is bool)
        {
            Url.SetQueryParam(name, value.ToString().ToLower());
        }
        else
        {
            Url.SetQueryParam(name, value);
        }

        return this;
    }

    internal NAgent Filter(string filter)
    {
        // SetQueryParam replaces an existing filter value instead of adding a second one.
        Url.SetQueryParam("filter", filter);

        return this;
    }

    internal NAgent Pagination(bool includeDeleted, int numberOfItems, int page)
    {
        // Pagination(false, 20, 2) adds includeDeleted=false&numberOfItems=20&page=2.
        Url.SetQueryParam("includeDeleted", includeDeleted.ToString().ToLower());
        Url.SetQueryParam("numberOfItems", numberOfItems);
        Url.SetQueryParam("page", page);
        return this;
    }

    internal NAgent LogViews(int? logViewId = null)
    {
        Url.AppendPathSegment("LogViews");
        AddIdIfSet(logViewId);
        return this;
    }

    /// <summary>
    /// Adds the id as a further segment only when one is given, so LogViews(5) gives
    /// .../api/LogViews/5 and LogViews() gives .../api/LogViews.
    /// </summary>
    private void AddIdIfSet(int? id)
    {
        if (id != null)
            Url.AppendPathSegment(id.Value);
    }

    internal async Task<T> GetAsync<T>()
    {
        // Runs the synchronous Execute on a task from Task.Factory.StartNew, so the blocking
        // request ties up that task's thread rather than the caller's.
        var returnValue = await Task.Factory.StartNew(() => Execute<T>());
        return returnValue;
    }

    public NAgent Settings()
    {
        Url.AppendPathSegment("Settings");
        return this;
    }

    internal NAgent ActiveParts()
    {
        Url.AppendPathSegment("ActiveParts");
        return this;
    }

    internal NAgent Resources(int? resourceid = null)
    {
        Url.AppendPathSegment("Resources");
        AddIdIfSet(resourceid);

        return this;
    }
    internal NAgent MonitorEvents()
    {
        Url.AppendPathSegment("MonitorEvents");
        return this;
    }

    internal NAgent MonitorViews(int? monitorViewId = null)
    {
        Url.AppendPathSegment("MonitorViews");
        AddIdIfSet(monitorViewId);
        return this;
    }

    /// <summary>
    /// A response with an error status still yields its status code, ETag and body. On that path
    /// outHeaders stays empty.
    /// </summary>
    private Stream ApiData(System.Net.Http.HttpMethod method, string data, out System.Net.HttpStatusCode statusCode, out string eTag, out Dictionary<string, string> outHeaders)
    {
        MemoryStream? streamData = null;

        outHeaders = [];

        System.Net.HttpWebResponse? response = null;

        try
        {
            response = WebRequest(Url, method, data);
            eTag = response.Headers.Get("ETag");
            foreach (var header in response.Headers.AllKeys)
            {
                // The check is case sensitive, so "X-Total-Count" is kept, while "x-total-count"
                // and headers with blank values are skipped.
                if (header[0] == 'X')
                {
                    string val = response.Headers.Get(header);
                    if (!string.IsNullOrWhiteSpace(val))
                        outHeaders.Add(header, val);
                }
            }
            statusCode = response.StatusCode;
        }
        catch (System.Net.WebException ex)
        {
            // A WebException without a response, such as a failed connection, has nothing to read
            // and is rethrown.
            if (ex.Response == null)
                throw;
            response = (System.Net.HttpWebResponse)ex.Response;
            eTag = response.Headers.Get("ETag");
            statusCode = response.StatusCode;
        }

        // When the length is zero, the method returns null and the body is not read.
        if (response!.ContentLength != 0)
        {
            try
            {
                streamData = new MemoryStream();

                Streams.CopyTo(response.GetResponseStream(), streamData);

            }
            catch (Exception)
            {
                // The response is closed before rethrowing so its connection is not left open.
                response.Close();
                throw;

            }
        }

        response.Close();
        return streamData;
    }

    private System.Net.HttpWebResponse WebRequest(Url url, System.Net.Http.HttpMethod method, string? data)
    {
        // Creates the request from the current Url, so all path and query steps must already be
        // done.
        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url.ToUri());

        _controller.PrepareRequest(request);

        // These are set after PrepareRequest, so they override any values it gave these same
        // properties.
        request.AllowAutoRedirect = true;
        request.Method = method.Method;
        request.UseDefaultCredentials = true;
        request.Accept = "application/json";

        if (!Strings.Compare(method.Method, "GET"))
        {
            request.ContentType = "application/json;charset=UTF-8";

            if (data?.Length > 0)
            {


                // ContentLength is the UTF-8 byte count, not the character count: "é" is one
                // character but two bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = bytes.Length;
                var stream = request.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

            }
            else
            {
                request.ContentLength = 0;
            }
        }

        // GetResponse throws WebException for error status codes; ApiData catches it and uses the
        // attached response.
        var returnValue = (System.Net.HttpWebResponse)request.GetResponse();
        return returnValue;
    }

    internal NAgent TimeIntervalConfigurations(int? timeIntervalConfigId = null)
    {
        Url.AppendPathSegment("TimeIntervalConfigurations");
        AddIdIfSet(timeIntervalConfigId);

        return this;
    }

    internal NAgent TimeIntervals(int? timeIntervalId = null)
    {
        Url.AppendPathSegment("TimeIntervals");
        AddIdIfSet(timeIntervalId);

        return this;
    }

    internal NAgent Integrations(int? integrationId = null)
    {
        Url.AppendPathSegment("Integrations");
        AddIdIfSet(integrationId);

        return this;
    }

    internal NAgent Contracts(int? contractId = null)
    {
        Url.AppendPathSegment("Contracts");
        AddIdIfSet(contractId);

        return this;
    }

    internal NAgent Systems(int? systemId = null)
    {
        Url.AppendPathSegment("Systems");
        AddIdIfSet(systemId);

        return this;
    }

    internal NAgent Services(int? serviceId = null)
    {
        Url.AppendPathSegment("Services");
        AddIdIfSet(serviceId);

        return this;
    }

    internal NAgent Append(params string[] paths)
    {
        // The segments are appended in the order given, after any segments already on Url.
        Url.AppendPathSegments(paths);

        return this;
    }

    private T Execute<T>()
    {
        var result = Get<T>();
        return result;
    }
}
