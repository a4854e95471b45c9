/*
 * Builds JSON export files of pallets and hands the caller a short-lived link to fetch them. Both
 * actions call the web API with default credentials, turn the returned collection into a Pallet,
 * serialize it indented into a DownloadModel, and store that in a Cache under a new sequential
 * GUID for 60 seconds. The response is a collection whose single item points to Export/Download,
 * with that GUID as the file value; the link is built from the part of the request URI before
 * "localapi/Export". The POST action has the API complete the posted body and stamps source and
 * creator details on it, while the GET action exports an existing pallet by id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Text;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Processes;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;

namespace Gallerel.WebClientCore.ApiControllers;

[ApiController]
[Route("localapi/Export")]
[Authorize(Policy = "Authenticated")]
public class ExportController : ControllerBase
{
    #region Private Fields

    private readonly ILogger<ExportController> _logger;

    private readonly IHttpClientFactory _httpClientFactory;

    private readonly string _webApiBaseAddress;

    #endregion Private Fields

    #region Public Constructors

    public ExportController(ILogger<ExportController> logger, IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot, IHttpClientFactory httpClientFactory)
    {
        _logger = logger;

        _httpClientFactory = httpClientFactory;

        // Read from a snapshot, so the endpoint follows configuration as bound for the current
        // request. An empty or whitespace value makes construction throw, so the request fails
        // before any action runs.
        _webApiBaseAddress = servicesSettingsModelSnapshot.Value.WebApiCoreEndpoint;

        ArgumentException.ThrowIfNullOrWhiteSpace(_webApiBaseAddress);
    }

    #endregion Public Constructors

    #region Public Methods

    /// <summary>
    /// Create a collection and complement models with infomration to create export.
    /// </summary>
    /// <returns></returns>
    [HttpPost, Route("Download")]
    public async Task<ActionResult<ApiCollection>> Download(string? description = null, string? fileName = null)
    {
        Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
        // json starts empty, so if reading the body throws, the empty text is what gets posted to
        // the API.
        string json = "";

        StreamReader bodyReader = new StreamReader(this.Request.Body, enc);
        try
        {
            json = await bodyReader.ReadToEndAsync();
        }
        catch (Exception)
        {
        }

        ApiConnectionManagerCore ApiConnectionManager = new(_httpClientFactory, _webApiBaseAddress, string.Empty) { UseDefaultCredentials = true };

        // The API completes the posted pallet. If its answer does not deserialize to a collection,
        // 404 is returned; if the collection does not convert to a Pallet, 500 is returned.
        var response10 = await ApiConnectionManager.PostRequest("api/Port/Complement", json);

        dynamic json10 = JsonConvert.DeserializeObject<ApiCollection>(value: response10.Body);

        if (json10 == null)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, "Port/Complement No data found");

            return NotFound(apiCollection); // 404
        }

        Gallerel.Libraries.Model.Parcels.Pallet? pallet = json10?.ToObject<Libraries.Model.Parcels.Pallet>();

        if (pallet == null)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Pallet ToObject failed and return null/empty response");

            return StatusCode((int)System.Net.HttpStatusCode.InternalServerError, apiCollection); // 500
        }

        // Version info and settings feed the source fields stamped below. A missing version falls
        // back to a fixed text, but missing settings end the request with 500.
        Information info = await ApiConnectionManager.Information();

        var response9 = await ApiConnectionManager.GetRequest("api/settings");

        dynamic json9 = JsonConvert.DeserializeObject<ApiCollection>(value: response9.Body);

        Gallerel.Libraries.Model.Api.v1_0.Settings? settings = json9?.ToObject<Gallerel.Libraries.Model.Api.v1_0.Settings>();

        if (settings == null)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "settings ToObject failed and return null/empty response");

            return StatusCode((int)System.Net.HttpStatusCode.InternalServerError, apiCollection); // 500
        }

        pallet.SourceVersion = info?.Version ?? "Information is unavailable";

        pallet.SourceCustomer = settings.CustomerName;

        pallet.SourceEnvironment = settings.Environment;

        // Created is stamped in UTC, whereas the default file name below uses local time.
        pallet.Created = DateTime.UtcNow;

        pallet.CreatedBy = settings.CurrentUser.DomainUserName;

        pallet.Description = description;

        string clientFileName;

        // Without a name, the file is named from customer, environment and local time: customer C1
        // and environment Test give export_C1_Test_, then the yyyy-MM-dd_HHmmss stamp, then .json.
        // A given name such as report becomes report.json before it is cleaned.
        if (String.IsNullOrWhiteSpace(fileName))
        {
            clientFileName = $"export_{pallet.SourceCustomer}_{pallet.SourceEnvironment}_{DateTime.Now.ToString("yyyy-MM-dd_HHmmss")}.json";
        }
        else
        {
            clientFileName = fileName + ".json";
        }

        DownloadModel download = new()
        {
            Data = JsonConvert.SerializeObject(pallet, Formatting.Indented),

            Filename = MessageActions.CleanFileName(clientFileName),
        };

        var cache = new Libraries.AspNetCore.Api.Cache();

        // The sequential GUID serves both as the cache key and as the file value in the returned
        // link, so a download request must present it within the 60-second lifetime.
        var toFileName = SequentialGuid.NewSequentialGuid().ToString();

        cache.Add(toFileName, download, Libraries.AspNetCore.Api.CachePriority.NotRemovable, ttlSeconds: 60);

        Collection collection = new()
        {
            Href = HttpContext.GetRequestUri()
        };

        var portIndex = HttpContext.GetRequestUriString().ToString().IndexOf("localapi/export", StringComparison.OrdinalIgnoreCase);

        var portString = HttpContext.GetRequestUriString().ToString().Substring(0, portIndex);

        collection.Items = [];

        Item item = new()
        {
            Href = new Uri($"{portString}Export/Download?file={toFileName}"),
        };

        collection.Items.Add(item);

        // Wraps the one-item collection, together with the current request context, into the
        // ApiCollection returned with 200.
        var response = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

        return Ok(response);
    }

    /// <summary>
    /// Create a collection and complement models with infomration to create export.
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [Route("Download")]
    public async Task<ActionResult<ApiCollection>> Download(int id)
    {
        ApiConnectionManagerCore APIConnectionManager = new(_httpClientFactory, _webApiBaseAddress, String.Empty) { UseDefaultCredentials = true };

        var response10 = await APIConnectionManager.GetRequest($"api/Port/{id}/Pallet");

        dynamic json10 = JsonConvert.DeserializeObject<ApiCollection>(value: response10.Body);

        // The pallet is read only through null-conditional calls. When it is null, the file name
        // gets empty customer and environment parts (export__ followed by the time stamp), and
        // Json.NET serializes the data as the text null.
        Gallerel.Libraries.Model.Parcels.Pallet? pallet = json10?.ToObject<Libraries.Model.Parcels.Pallet>();

        var clientFileName = $"export_{pallet?.SourceCustomer}_{pallet?.SourceEnvironment}_{DateTime.Now.ToString("yyyy-MM-dd_HHmmss")}.json";

        DownloadModel download = new()
        {
            Data = JsonConvert.SerializeObject(pallet, Formatting.Indented),

            Filename = MessageActions.CleanFileName(clientFileName),
        };

        var cache = new Libraries.AspNetCore.Api.Cache();

        var toFileName = SequentialGuid.NewSequentialGuid().ToString();

        // Same 60-second, not-removable entry as in the POST action, so the same link format
        // applies.
        cache.Add(toFileName, download, Libraries.AspNetCore.Api.CachePriority.NotRemovable, ttlSeconds: 60);

        Collection collection = new()
        {
            Href = HttpContext.GetRequestUri()
        };

        // Same prefix logic as the POST action: the link keeps everything before localapi/Export
        // and appends Export/Download with the cache key.
        var portIndex = HttpContext.GetRequestUriString().ToString().IndexOf("localapi/Export", StringComparison.OrdinalIgnoreCase);

        var portString = HttpContext.GetRequestUriString().ToString().Substring(0, portIndex);

        collection.Items = [];

        Item item = new()
        {
            Href = new Uri($"{portString}Export/Download?file={toFileName}"),
        };

        collection.Items.Add(item);

        var response = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

        return Ok(response);
    }

    #endregion Public Methods
}
