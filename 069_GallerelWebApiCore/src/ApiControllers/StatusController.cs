/*
 * Serves the administrative status endpoints: licence checks and updates, a per-user status
 * summary, an overview of databases, services and monitoring agents, and reading or setting
 * maintenance mode on the logging and monitoring services. Every service location comes from one
 * JSON system parameter holding the product artifacts. Each action parses that parameter on demand
 * and hands the chosen artifact to ApiConnectionManagerCore for HTTP calls. Results are wrapped in
 * API collections through ApiCollectionHelper, and each action logs its own failures and answers
 * them with an error collection. The shared IAppCache holds short-lived per-user status,
 * per-service information and per-user notifications, and a licence update evicts two cached
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using LazyCache;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.Status;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.ProductSecurity;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Models.Database;
using Gallerel.WebAPICore.Services;
using SettingModels = Gallerel.Libraries.AspNetCore.SettingModels;
using Collection = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// StatusController
/// </summary>
[ApiController]
[Route("api/Status")]
public class StatusController : ControllerBase
{

    private readonly ILogger<StatusController> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly MonitorAgentManager _monitorAgentManager;
    private readonly LogDatabasesManager _logDatabasesManager;
    private readonly UserNotificationManager _userNotificationManager;
    private readonly UserService _userService;
    private readonly ProductKeyService _productKeyService;
    private readonly AlarmManager _alarmManager;
    /// <summary>
    /// Application-wide cache. Entries written here are "GetStatus_" plus the user's cache key,
    /// "api/serviceinformation/" plus the lowercased service name, and the per-user notification
    /// list. UpdateLicense only removes the two keys it names and never writes them.
    /// </summary>
    private readonly IAppCache _cache;

    /// <summary>
    ///     Constructor
    /// </summary>
    public StatusController(ILogger<StatusController> logger,
        IHttpClientFactory httpClientFactory,
        SystemParameterManager systemParameterManager,
        MonitorViewManager monitorViewManager,
        MonitorAgentManager monitorAgentManager,
        LogDatabasesManager logDatabasesManager,
        UserNotificationManager userNotificationManager,
        UserService userService,
        ProductKeyService productKeyService,
        AlarmManager alarmManager,
        IAppCache cache)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _systemParameterManager = systemParameterManager;
        _monitorViewManager = monitorViewManager;
        _monitorAgentManager = monitorAgentManager;
        _logDatabasesManager = logDatabasesManager;
        _userNotificationManager = userNotificationManager;
        _userService = userService;
        _productKeyService = productKeyService;
        _alarmManager = alarmManager;
        _cache = cache;
    }

    /// <summary>
    /// Licence model returned by the licence endpoints. It adds the encrypted key string and a
    /// validity flag from the base check, run against the object's own product and customer names,
    /// so the flag reflects whatever names were copied in.
    /// </summary>
    private class ProductKeyAESWithKey : ProductKeyAES
    {
        public string Key { get; set; }

        public bool IsValid => base.IsValid(this.ProductName, this.CustomerName);
    }

    /// <summary>
    /// Checks if the current product key is valid for the current deployment (based on server name).
    /// </summary>
    /// <returns>True or false.</returns>
    [Route("product")]
    [ActionName("product")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))] // Denied due to invalid product key.
    [Authorize(Policy = "Authenticated")]
    public ActionResult ProductKeyValid()
    {
        // Any exception from the product key service is answered as a normal 200 with false, so a
        // check that fails and a key that is invalid give the same response.
        try
        {
            var valid = this._productKeyService.IsValidProductKey();

            return this.Ok(valid);
        }
        catch
        {
            return this.Ok(false);
        }
    }

    private ProductKeyAESWithKey GetLicenseWithKey()
    {
        // Exceptions from either product key service call are not caught here and reach the
        // calling action's catch.
        var productKey = this._productKeyService.GetProductKey();

        // Compatibility. Use config/systemparameter for customername.
        if (string.IsNullOrEmpty(productKey.CustomerName))
        {
            // If the key carries no customer name, the CustomerName system parameter fills it in,
            // and that substituted name also feeds the IsValid flag of the returned model.
            productKey.CustomerName = this._systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
        }

        // Copies the key fields into the response model and adds the encrypted key from the
        // service as Key.
        var licenseInformationModel = new ProductKeyAESWithKey
        {
            ProductName = productKey.ProductName,
            CustomerName = productKey.CustomerName,
            NeverExpires = productKey.NeverExpires,
            Type = productKey.Type,
            Data = productKey.Data,
            ExpiryDate = productKey.ExpiryDate,
            Key = this._productKeyService.GetEncryptedProductKey()
        };
        return licenseInformationModel;
    }

    /// <summary>
    /// Gets license information.
    /// </summary>
    /// <returns>ApiCollection.</returns>
    [Route("licenseinformation")]
    [ActionName("licenseinformation")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))] // Denied due to invalid product key.
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> LicenseInformation()
    {
        try
        {
            var licenseInformationModel = this.GetLicenseWithKey();

            var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, licenseInformationModel);

            return this.Ok(collection);
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                "Failed to get license information");

            // The log entry uses structured placeholders for the request URI and the error text
            // taken from the response collection. The client gets only the generic message, while
            // the exception detail goes to the log.
            this._logger.LogError(ex, "Uri: '{StatusController_LicenseInformation_RequestUri}', {StatusController_LicenseInformation_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Verifies license
    /// </summary>
    /// <param name="request">The request (ContentType Type).</param>
    /// <returns>True if valid otherwise False.</returns>
    [Route("licenseinformation/verify")]
    [ActionName("licenseinformation/verify")]
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))] // Denied due to invalid product key.
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> VerifyLicense([FromBody] Dtos.LicenseRequestDto request)
    {
        // A null request is answered with 400 before the service is called. Empty fields inside a
        // present body still go on to the validity check.
        if (request == null)
        {
            return this.BadRequest(ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                "The customer name and product key are required"));
        }

        try
        {
            // Only checks the supplied customer name and key pair; nothing is saved, unlike the
            // PUT on the same route.
            var isValid = this._productKeyService.IsValidProductKey(request.CustomerName, request.ProductKey);

            var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isValid);
            return this.Ok(collection);
        }
        catch (Exception ex)
        {
            // The error collection carries the exception message and is sent through Ok. The HTTP
            // status is therefore 200, while the collection itself states 500.
            var errors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                $"Failed to verify license. Error: {ex.Message}");
            return this.Ok(errors);
        }
    }


    /// <summary>
    /// Updates license information.
    /// </summary>
    /// <param name="request">The request (ContentType Type).</param>
    /// <returns>ApiCollection.</returns>
    [Route("licenseinformation")]
    [ActionName("licenseinformation")]
    [HttpPut]
    [ProducesResponseType(200, Type = typeof(SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))] // Denied due to invalid product key.
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> UpdateLicense([FromBody] Dtos.LicenseRequestDto request)
    {
        // Same null guard as the verify endpoint; customer name and key are then read once and
        // reused for the check and the save.
        if (request == null)
        {
            return this.BadRequest(ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                "The customer name and product key are required"));
        }

        var customerName = request.CustomerName;
        var productKey = request.ProductKey;

        try
        {
            // Only a pair that passes the check is written. An invalid pair leaves both parameters
            // unchanged, but the request still goes on, clears the caches and returns the
            // currently stored licence with 200.
            if (this._productKeyService.IsValidProductKey(customerName, productKey))
            {
                var customerNameParameter = this._systemParameterManager.GetByKey(SystemParameterKeys.CustomerName);
                var productKeyParameter = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductKey);

                customerNameParameter.Value = customerName;
                productKeyParameter.Value = productKey;

                // Both saves receive the same sequential GUID, which ties the customer name change
                // and the key change to one value.
                var sequentialGuid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                // We only update the _systemParameterManager if we have a valid key.
                this._systemParameterManager.Save(customerNameParameter, sequentialGuid);
                this._systemParameterManager.Save(productKeyParameter, sequentialGuid);

            }

            // Removing these entries means values cached before the change are not served
            // afterwards; whoever reads these keys next must add them again.
            _cache.Remove("api/settings/ActiveParts");

            _cache.Remove("GallerelFeaturesHelper");

            // The response is built again through GetLicenseWithKey, so it shows what the product
            // key service reports after the save, or the unchanged licence if the pair was
            // rejected.
            var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, this.GetLicenseWithKey());
            return this.Ok(collection);
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                "Failed to get license information");

            this._logger.LogError(ex, "Uri: '{StatusController_UpdateLicense_RequestUri}', {StatusController_UpdateLicense_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Gets information about Gallerel.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ShuttleStatus))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> Get()
    {
        User? currentUser;

        try
        {
            // The cache key includes the user's CacheKey because the status depends on the user's
            // roles and notifications. A null current user makes the dereference throw, which the
            // catch turns into a 500.
            currentUser = this._userService.GetCurrentUser();
            var cacheKey = $"GetStatus_{currentUser!.CacheKey}";
            // GetStatus runs only when no entry exists, and the entry expires 10 seconds after it
            // is added. Repeated polling within that window reuses the same Collection, including
            // the Href taken from the request that filled it.
            var collection = await this._cache.GetOrAddAsync(cacheKey,
	            () => this.GetStatus(currentUser), DateTimeOffset.Now.AddSeconds(10));

            // Converts the possibly cached Collection into the response for the current request.
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection!);

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to fetch status information");

            this._logger.LogError(ex, "Uri: '{StatusController_Get_RequestUri}', {StatusController_Get_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Gets Overview about Gallerel.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [Route("overview")]
    [ActionName("overview")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ArtifactInformation))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult<ApiCollection>> Overview([FromServices] IOptionsSnapshot<SettingModels.ConnectionStringsSettingsModel> connectionsStringsSettingsModelSnapshot)
    {
        try
        {
            // The artifacts parameter is a JSON string describing every service. Each
            // GetArtifactFromJsonString call below picks one entry out of it by artifact type.
            var productArtifactsString = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value;

            // When present, the SqlServer parameter holds JSON for SqlServerDetailsDTO. Its
            // IsCloudServer flag decides below whether the configured Host is reported as the
            // server name.
            var sqlServerString = this._systemParameterManager.GetByKey(SystemParameterKeys.SqlServer);
            SqlServerDetailsDTO? sqlServer = null;

            if (sqlServerString is not null)
            {
                sqlServer = JsonConvert.DeserializeObject<SqlServerDetailsDTO?>(sqlServerString.Value);
            }

            var logService = productArtifactsString.GetArtifactFromJsonString(ArtifactTypes.LogAPI);
            var webAPI = productArtifactsString.GetArtifactFromJsonString(ArtifactTypes.WebAPI);
            var webClient = productArtifactsString.GetArtifactFromJsonString(ArtifactTypes.WebClient);
            var loggingService = productArtifactsString.GetArtifactFromJsonString(ArtifactTypes.LoggingService);
            var monitoringService = productArtifactsString.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

            // This order fixes where the five services appear in the overview: after the
            // configuration database and the log databases, and before the monitoring agents.
            var artifacts = new List<Artifact>
            {
                logService,
                webAPI,
                webClient,
                loggingService,
                monitoringService
            };

            // Entries are appended in a fixed order: configuration database, log databases,
            // services, then monitoring agents.
            var result = new List<ArtifactInformation>();

            // Configuration Database

                var connectionString = connectionsStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;

                // The connection is only constructed to read Database and DataSource from the
                // connection string for the display URI. This method never opens it.
                SqlConnection connection = new SqlConnection(connectionString);

                // The entry starts as alive with an empty error dictionary. The catch below marks
                // it not alive and replaces its information when the database query fails.
                var database = new ArtifactInformation
                {
                    Artifact = new Artifact
                    {
                        Name = "Configuration Database",
                        Uri = "database: '" + connection.Database + "' on server: '" + connection.DataSource + "'"
                    },
                    IsAlive = true,
                    Information = new Information { Errors = new Dictionary<string, string>() }
                };

                // The builder parses the same connection string, so DataSource and InitialCatalog
                // can be passed on separately. The log database loop below also reuses its
                // connection string.
                var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
                {
                    ConnectionString = connectionString // Set basics
                };

                var serverName = sqlConnectionStringBuilder.DataSource;

                try
                {
                    // For a cloud server, the host from the SqlServer parameter is the server name
                    // passed to IMDatabase.Information.
                    if (sqlServer != null && sqlServer.IsCloudServer)
                    {
                        serverName = sqlServer.Host;
                    }
                    else
                    {
                        // Translate . to host name instead.
                        serverName = (serverName == ".") ? IMDatabase.GetServerName(connectionString) : serverName;
                    }

                    database.Information = IMDatabase.Information(sqlConnectionStringBuilder.ConnectionString,
                        serverName, sqlConnectionStringBuilder.InitialCatalog);
                    // On success, the entry keeps IsAlive true and carries the information
                    // returned by IMDatabase.
                    result.Add(database);
                }
                catch (Exception ex)
                {
                    // Translate . to host name instead.
                    var dataSrc = (serverName == ".") ? IMDatabase.GetServerName(connectionString) : serverName;

                    database.IsAlive = false;
                    this._logger.LogError(ex, "Failed to get database information about configuration database '" + dataSrc + "'");

                    // The replacement information marks the entry as a database of unknown version
                    // and records the exception message under "Failed to get information". The
                    // overview therefore still lists the configuration database when it cannot be
                    // reached.
                    database.Information = new Information { Errors = new Dictionary<string, string>(), Type = ArtifactType.Database, Version = "UNKNOWN" };
                    database.Information.Errors.Add("Failed to get information", ex.Message);

                    result.Add(database);
                }

            // Loop Log databases
            foreach (var databaseOnServer in this._logDatabasesManager.GetAll())
            {
                // Each log database from the manager becomes one entry, whose URI is the manager's
                // text form of that database and its server.
                var ai = new ArtifactInformation
                {
                    Artifact = new Artifact
                    {
                        Name = "Log Database",
                        Uri = databaseOnServer.DatabaseOnServerToString()
                    }
                };

                // A failure in the availability check or in the detail query still adds the entry,
                // marked not alive.
                try
                {
                    // Details are fetched only when the availability check passes. An unavailable
                    // database is listed with IsAlive false and no information.
                    ai.IsAlive = this._logDatabasesManager.IsAvailable(databaseOnServer);

                    if (ai.IsAlive)
                    {
                        // For a cloud server the Host is passed as the server name, otherwise
                        // Server. IsCloudServer is nullable, and a null value counts as not cloud.
                        ai.Information = IMDatabase.Information(sqlConnectionStringBuilder.ConnectionString,
                            databaseOnServer.IsCloudServer.HasValue && databaseOnServer.IsCloudServer.Value ? databaseOnServer.Host : databaseOnServer.Server, databaseOnServer.Database);

                        ai.Information.Properties.Add("Start date", databaseOnServer.StartDate.ToString());
                        // An EndDate equal to DateTime.MinValue is shown as an empty string rather
                        // than as that date.
                        ai.Information.Properties.Add("End date", databaseOnServer.EndDate != DateTime.MinValue ? databaseOnServer.EndDate.ToString() : string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "There is a problem to get Information about the Log Database: " + ai.Artifact.Uri);

                    ai.IsAlive = false;
                }

                result.Add(ai);
            }

            // Always show the services with connection string.
            foreach (var artifact in artifacts)
            {
                // Only the name and URI go into the response artifact, and XApiKey is set to null.
                // The probe below still uses the full artifact it was given.
                var ai = new ArtifactInformation()
                {
                    Artifact = new Artifact
                    {
                        Name = artifact.Name,
                        Uri = artifact.Uri,
                        XApiKey = null
                    }
                };

                try
                {
                    {
                        // Services are probed one after another, each awaited before the next,
                        // with a timeout of 9 and default credentials. Information is requested
                        // only from services that answered the alive check.
                        var apiManager = new ApiConnectionManagerCore(_httpClientFactory, artifact);
                        apiManager.UseDefaultCredentials = true;
                        apiManager.Timeout = 9;

                        ai.IsAlive =
                            await apiManager
                                .IsAlive();

                        if (ai.IsAlive)
                        {
                            ai.Information =
                                await apiManager
                                    .Information();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a timeout, marks the service not alive, and it is
                    // still listed.
                    this._logger.LogError(ex, $"There is a problem to get Information about the Artifact Name: {ai.Artifact.Name}, URI: '{ai.Artifact.Uri}'");
                    ai.IsAlive = false;
                }

                result.Add(ai);
            }

            // All active monitoring agents are probed in parallel. The task is awaited first, so
            // reading Result below does not block.
            var monitorAgents = this.CallMonitorAgents();
            await monitorAgents;

            result.AddRange(monitorAgents.Result);

            // The pagination carries the total entry count, and the whole list is returned.
            var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result, new Pagination(result.Count));
            return this.Ok(collection);
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to load the Gallerel Overview");

            this._logger.LogError(ex, "Uri: '{StatusController_Overview_RequestUri}', {StatusController_Overview_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Gets information about Gallerel Monitoring or Logging Service.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(Information))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    [Route("Service/{name}/Information")]
    public async Task<ActionResult<ApiCollection>> ServiceInformation(string name)
    {
        try
        {
            // Lowercasing makes the route name case-insensitive, so "LoggingService" and
            // "loggingservice" select the same service and share one cache entry.
            name = name.ToLowerInvariant();

            // Stays null only if the cache returns null; the unknown-name branch throws instead of
            // leaving it unset.
            ArtifactInformation? result = null;

            var cachekey = "api/serviceinformation/" + name;

            if (name.Equals("loggingservice"))
            {
                // The factory runs only on a cache miss, and its result is kept for 15 seconds per
                // service name, so repeated requests within that window do not contact the
                // service. IsAlive and Information are both called whatever the alive result is,
                // and an exception from either reaches the outer catch.
                result = await this._cache.GetOrAddAsync(cachekey ,  async () =>
                {
                    var service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                        .GetArtifactFromJsonString(ArtifactTypes.LoggingService);

                    var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service)
                    {
                        Timeout = 9
                    };

                    return new ArtifactInformation
                    {
                        IsAlive = await apiConnection.IsAlive(),
                        Information = await apiConnection.Information(),
                        Artifact = service
                    };
                }, DateTime.Now.AddSeconds(15));

            }
            else if (name.Equals("monitoringservice"))
            {
                // Same as the logging branch but for the monitoring service artifact, under its
                // own cache key.
                result = await this._cache.GetOrAddAsync(cachekey, async () =>
                {
                    var service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                        .GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

                    var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service)
                    {
                        Timeout = 9
                    };

                    return new ArtifactInformation
                    {
                        IsAlive = await apiConnection.IsAlive(),
                        Information = await apiConnection.Information(),
                        Artifact = service
                    };
                }, DateTime.Now.AddSeconds(15));

            }
            else
            {
                // Any other name ends in the generic 500 response, not a 400.
                throw new Exception("Unknown service name specified");
            }

            return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result));
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to fetch service information");

            this._logger.LogError(ex, "Uri: '{StatusController_ServiceInformation_RequestUri}', {StatusController_ServiceInformation_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Sets Maintenance mode to a Gallerel Logging Service or Monitoring Service.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    [HttpPut]
    [Route("Service/{name}/Maintenance")]
    public async Task<ActionResult<ApiCollection>> ServiceMaintenance(string name, bool enableMaintenance)
    {
        try
        {
            name = name.ToLowerInvariant();

            Artifact? service;

            // Only the two lowercased service names are accepted; any other name throws and yields
            // 500.
            if (name.Equals("loggingservice"))
            {
                service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                    .GetArtifactFromJsonString(ArtifactTypes.LoggingService);
            }
            else if (name.Equals("monitoringservice"))
            {
                service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                    .GetArtifactFromJsonString(ArtifactTypes.MonitoringService);
            }
            else
            {
                throw new Exception("Unknown service name specified");
            }

            // A new connection manager per request with a timeout of 9; nothing here is cached, so
            // every call reaches the service.
            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service)
            {
                Timeout = 9
            };

            // enableMaintenance is a plain action parameter, so it is bound from the query string.
            // A bool interpolates as "True" or "False": true sends PUT
            // MaintenanceMode?isMaintenance=True with an empty body. The response is true whenever
            // the PUT completes without throwing.
            await apiConnection.PutRequest($"MaintenanceMode?isMaintenance={enableMaintenance}", string.Empty);

            return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, true));
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to set service maintenance mode");

            this._logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }

    /// <summary>
    /// Gets service maintenance mode from Gallerel Logging Service or Monitoring Service.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    [HttpGet]
    [Route("Service/{name}/Maintenance")]
    public async Task<ActionResult<ApiCollection>> GetServiceMaintenance(string name)
    {
        try
        {
            name = name.ToLowerInvariant();

            Artifact? service;

            if (name.Equals("loggingservice"))
            {
                service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                    .GetArtifactFromJsonString(ArtifactTypes.LoggingService);
            }
            else if (name.Equals("monitoringservice"))
            {
                service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                    .GetArtifactFromJsonString(ArtifactTypes.MonitoringService);
            }
            else
            {
                throw new Exception("Unknown service name specified");
            }

            // Chooses the service the same way as the PUT action and reads the flag live on every
            // request, with no caching.
            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service)
            {
                Timeout = 9
            };

            bool isMaintenance = await apiConnection.GetObject<bool>("MaintenanceMode", null, true);

            return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isMaintenance));
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to set service maintenance mode");

            this._logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }


    /// <summary>
    /// Gets Database Information for Gallerel Configuration database.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    [ProducesResponseType(200, Type = typeof(object))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    [HttpGet]
    [Route("GetConfigDatabaseInformation")]
    public async Task<ActionResult<ApiCollection>> GetConfigDatabaseInformation([FromServices] IOptionsSnapshot<SettingModels.ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot, IConfiguration configuration)
    {
        try
        {
            // Uses the unnamed form of the configuration database connection string from the
            // options snapshot.
            var connectionString = connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionStringUnnamed;

            // Secure, hide password:
            connectionString = System.Text.RegularExpressions.Regex.Replace(connectionString, @"Password=[^;]*", "Password={your_password}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // The masking above replaces everything from "Password=" up to the next semicolon,
            // ignoring case. For example, "Server=db1;password=abc;" becomes
            // "Server=db1;Password={your_password};". The builder parses the masked string only to
            // read DataSource for the response.
            var builder = new SqlConnectionStringBuilder(connectionString);

            // The response is an anonymous object holding the masked connection string and the
            // parsed server name.
            return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, new { ConnectionString = connectionString, Server = builder.DataSource }));
        }
        catch (Exception ex)
        {
            var responseError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to set service maintenance mode");

            this._logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                this.HttpContext.GetRequestUriString(), responseError.GetErrorMessageForLog());

            return this.StatusCode(StatusCodes.Status500InternalServerError, responseError);
        }
    }


    /// <summary>
    /// Calls monitor agents that is supposed to be called on demand.
    /// </summary>
    /// <returns>ArtifactInformation</returns>
    private async Task<List<ArtifactInformation>> CallMonitorAgents()
    {
        // Create a list of tasks to run in parallel
        var monitorAgents = new List<Task<ArtifactInformation>>();

        // One task per active agent is started before any of them is awaited, so the probes
        // overlap.
        foreach (var monitorAgent in this._monitorAgentManager.GetAllActive())
        {
            var task = this.CallMonitoringAgent(monitorAgent);
            monitorAgents.Add(task);
        }

        // Wait for all tasks to complete
        await Task.WhenAll(monitorAgents);

        // Collect results from completed tasks
        var results = monitorAgents
            .Select(m => m.Result)
            .ToList();

        // Results follow the order of GetAllActive, because they are read from the task list and
        // not in completion order. Each agent task catches its own probe errors, so a failing
        // agent gives an entry marked not alive instead of failing the whole list.
        return results; // Return the list of results
    }

    /// <summary>
    /// Calls monitor agent.
    /// </summary>
    /// <returns>ArtifactInformation</returns>
    private Task<ArtifactInformation> CallMonitoringAgent(MonitorAgent s)
    {
        // Task.Run puts the whole probe on the thread pool. The response name gets the "Monitoring
        // Agent: " prefix in front of the agent's name.
        var task = Task.Run(async () =>
        {
            var ai = new ArtifactInformation()
            {
                Artifact = new Artifact
                {
                    Name = "Monitoring Agent: " + s.Name,
                    Uri = s.ServiceURL,
                }
            };

            try
            {
                // The alive probe uses the named HttpClient "MonitorAgentProbeClient", a timeout
                // of 10 and the agent's authentication key, without default credentials. Any
                // exception counts as not alive.
                var apiManager = new ApiConnectionManagerCore(_httpClientFactory, s.ServiceURL, s.AuthenticationKey);
                apiManager.HttpClientName = "MonitorAgentProbeClient";
                apiManager.Timeout = 10;
                apiManager.UseDefaultCredentials = false;

                ai.IsAlive = await apiManager
                    .IsAlive();
            }
            catch
            {
                ai.IsAlive = false;
            }

            if (ai.IsAlive)
            {
                try
                {
                    // A second manager, without the probe client name, requests Information. If
                    // that call fails, the entry stays marked alive and the failure is only logged
                    // as a warning.
                    var apiManager = new ApiConnectionManagerCore(_httpClientFactory, s.ServiceURL, s.AuthenticationKey);
                    apiManager.Timeout = 10;
                    apiManager.UseDefaultCredentials = false;

                    ai.Information =
                        await apiManager
                            .Information();

                    // The agent type is added before the version is converted. Both steps sit
                    // inside the try, so a failure in either is logged as a warning, like a failed
                    // request.
                    ai.Information.Properties.Add("Agent Type", s.AgentType);

                    ai.Information.Version = Gallerel.Libraries.AspNetCore.Helpers.Version.ToAgentDisplayVersion(ai.Information.Version, ai.Information.Properties);

                }
                catch (Exception ex)
                {
                    this._logger.LogWarning(ex, "Information call failed for Monitoring Agent '{StatusController_CallMonitoringAgent_MonitorAgentName}' at '{StatusController_CallMonitoringAgent_ServiceUrl}': {StatusController_CallMonitoringAgent_ErrorMessage}", s.Name, s.ServiceURL, ex.Message);
                }
            }

            // Always returns an entry, so the WhenAll in CallMonitorAgents gets a result for every
            // agent.
            return ai;
        });

        return task;
    }

    /// <summary>
    /// Gets status for api/status about Gallerel.
    /// </summary>
    /// <returns>A <see cref="ApiCollection"/></returns>
    private async Task<Collection?> GetStatus(User currentUser)
    {
        // Both service probes start first and run while the product key, the alarm queue and the
        // notifications are read synchronously. They are awaited only just before their parts are
        // added.
        var loggingService = Task.Run(async () => await this.GetLoggingServiceStatus());
        var monitoringService = Task.Run(async () => await this.GetMonitoringServiceStatus());

        // Create ShuttleStatus
        var result = new ShuttleStatus
        {
            Modules = new List<ModuleStatus>(),
        };

        // Create empty container for log
        var log = new ModuleStatus
        {
            Name = "Log",
            Parts = new List<PartStatus>()
        };

        // The Log and Monitor modules are always included, even when empty. The product-level
        // module is added at the end only if it has parts.
        result.Modules.Add(log);

        // Create empty container for monitor
        var monitor = new ModuleStatus
        {
            Name = "Monitor",
            Parts = new List<PartStatus>()
        };

        result.Modules.Add(monitor);

        // Create empty container for gallerel
        var gallerel = new ModuleStatus
        {
            Name = "Gallerel",
            Parts = new List<PartStatus>()
        };

        // Stays null for a valid key that never expires or has more than 14 days left; in that
        // case no key part is shown.
        PartStatus? serialKeyStatus = null;

        // Get Product Key
        var isProductKeyCheckValid = false;

        // Read outside the try, so a failure here reaches Get and becomes a 500 rather than a "not
        // valid" part.
        var productKey = this._productKeyService.GetProductKey();

        try
        {
            var customerName = this._systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;

            // A missing customer name throws here and is caught below, which gives the same "not
            // valid" part as a failed check.
            ArgumentNullException.ThrowIfNull(customerName, nameof(customerName));

            // The key is checked against a fixed product name and the stored customer name. Only a
            // key that passes goes on to the expiry warnings.
            if (productKey.IsValid("Gallerel", customerName))
            {
                var utcNow = DateTime.UtcNow;

                serialKeyStatus = KeyExpireWarnings(productKey, utcNow, productKey.Type.ToString());
            }
            else
            {
                serialKeyStatus = KeyNotValidMessage();
            }
        }
        catch
        {
            serialKeyStatus = KeyNotValidMessage();
        }

        if (serialKeyStatus != null)
        {
            gallerel.Parts.Add(serialKeyStatus);
        }

        var cacheName = currentUser.CacheKey;

        // Add Alarm queues
        var count = this._alarmManager.CountAlarmQueue();

        // A positive count of queued alarms adds one promoted critical part that links to the
        // alarm queue admin page and carries the count.
        if (count > 0)
        {
            gallerel.Parts.Add(new PartStatus
            {
                Message =
                    "Gallerel is unable to send one or more alerts. Users may not be notified when Monitor Views are in an unexpected state. Contact the System Administrator.",
                Status = PartStatusCode.Critical,
                IsPromoted = true,
                Count = count,
                Link = "Admin/AlarmQueues"
            });
        }

        // If current user have any User Notifications connected to any of the roles the user is a member of.
        var userNotifications = this._cache.GetOrAdd($"User/{cacheName}/UserNotifications", () => this.GetUserNotificationsByRoles(currentUser.Roles.GetUniqueItemIds()), DateTimeOffset.Now.AddMinutes(1));

        // Notifications are cached per user for one minute, keyed by the user's cache key, so a
        // change can take up to that minute to appear. A null or empty list adds nothing.
        if (userNotifications is { Count: > 0 })
        {
            // Sorted by status descending, then by title, so the highest status values come first.
            // Each notification becomes a single-count part linking to its own href.
            foreach (var userNotification in userNotifications.OrderByDescending(un => un.Status).ThenBy(un => un.Title))
            {
                var link = ApiCollectionHelper.GetHrefForItem(userNotification, this.HttpContext);

                var us = new PartStatus
                {
                    Message = userNotification.Title,
                    Status = (Libraries.Model.Api.v4.Status.PartStatusCode)userNotification.Status,
                    IsPromoted = userNotification.IsPromoted,
                    Count = 1,
                    Link = link?.ToString()
                };

                gallerel.Parts.Add(us);
            }
        }

        // GetServiceStatus does not throw for probe failures, because TryGetIsAlive turns them
        // into false. Reading Result after WhenAll does not block.
        await Task.WhenAll(loggingService, monitoringService);

        log.Parts.Add(loggingService.Result);
        monitor.Parts.Add(monitoringService.Result);

        // Monitor view statuses are limited to the user's roles and grouped by status code, with a
        // null code grouped as -1, and each group becomes one part. For example, statuses [2, 2,
        // null, 0] give "2 Error views", "1 Nothing to Monitor view" and "1 OK view".
        var monitorViewsStatii = this._monitorViewManager.GetAllStatusByRoles(currentUser.Roles.ToList());

        monitor.Parts.AddRange(monitorViewsStatii.GroupBy(ms => ms.StatusCode.HasValue ? (int)ms.StatusCode : -1).ToDictionary(g => g.Key, g => g.Count())
            .Select(kv => this.CreateMonitorViewPart(kv.Value, kv.Key)).ToList());

        // Show warnings and errors if any.
        if (gallerel.Parts.Count > 0)
        {
            // Added last, so when the product-level module has parts it always follows Log and
            // Monitor.
            result.Modules.Add(gallerel);
        }

        // Wraps the status in a Collection with a single item, which Get can cache and convert for
        // each request. Href is the base URI of the request that built it.
        return new Collection
        {
            Items = new List<Item>
            {
                new Item
                {
                    Data = result,
                }
            },
            Href = this.HttpContext.GetBaseRequestUri(),
        };
    }

    /// <summary>
    /// Thin wrapper, so the notification lookup can serve as the cache factory.
    /// </summary>
    private List<UserNotification> GetUserNotificationsByRoles(List<int> roleIds)
    {
        return this._userNotificationManager.GetActiveByRoles(roleIds);
    }

    /// <summary>
    /// Used for an invalid key, a missing customer name or any exception during validation; it is
    /// always promoted and critical.
    /// </summary>
    private static PartStatus KeyNotValidMessage()
    {
        return new PartStatus
        {
            Message = "Product key not valid",
            Status = PartStatusCode.Critical,
            IsPromoted = true,
            Count = 1
        };
    }

    /// <summary>
    /// Returns null when the key never expires or more than 14 whole days remain. Otherwise it
    /// returns a promoted part whose status escalates as expiry nears.
    /// </summary>
    private static PartStatus? KeyExpireWarnings(ProductKeyAES productKey, DateTime nowUtc, string typeName)
    {
        PartStatus? result = null;

        if (productKey.NeverExpires)
        {
            return result;
        }

        // Compute difference
        var days = (int)(productKey.ExpiryDate - nowUtc).TotalDays;

        // The int cast truncates toward zero, so 14 days 23 hours counts as 14 and gets a warning,
        // while 15 days or more gets nothing.
        if (days <= 14)
        {
            var hours = (int)(productKey.ExpiryDate - nowUtc).TotalHours;
            var minutes = (int)(productKey.ExpiryDate - nowUtc).TotalMinutes;

            result = new PartStatus
            {
                IsPromoted = true,
                Count = 1,
                Message = $"{typeName} key expires in {days} days",
                Status = PartStatusCode.Warning
            };

            // The checks run from the nearest threshold outward, so the most specific message
            // wins. With 20 hours left: days 0, hours 20, minutes 1200, giving "expires in 20
            // hours", Critical. With 3 days 6 hours left: days 3, hours 78, giving "expires in 3
            // days", Error. With 8 days left it stays a Warning. An expiry already passed gives
            // negative minutes and takes the first branch.
            if (minutes <= 60)
            {
                result.Message = $"{typeName} key expires in {minutes} minutes";
                result.Status = PartStatusCode.Critical;
            }
            else if (hours <= 24)
            {
                result.Message = $"{typeName} key expires in {hours} hours";
                result.Status = PartStatusCode.Critical;
            }
            else if (days <= 2)
            {
                result.Status = PartStatusCode.Critical;
            }
            else if (days <= 5)
            {
                result.Status = PartStatusCode.Error;
            }
        }

        return result;
    }

    /// <summary>
    /// Turns one status-code group into a part. When called from GetStatus, count is a group size
    /// and so at least 1. Codes other than -1 and 1 to 4, such as 0, keep the OK status and the
    /// "OK" text.
    /// </summary>
    private PartStatus CreateMonitorViewPart(int count, int monitorStatusCode)
    {
        PartStatusCode statusCode = PartStatusCode.OK;
        string text = "OK";

        if (count > 0)
        {
            if (monitorStatusCode == -1)
            {
                statusCode = PartStatusCode.None;
                text = "Nothing to Monitor";
            }
            else if (monitorStatusCode == 1)
            {
                statusCode = PartStatusCode.Warning;
                text = "Warning";
            }
            else if (monitorStatusCode == 2)
            {
                statusCode = PartStatusCode.Error;
                text = "Error";
            }
            else if (monitorStatusCode == 3)
            {
                statusCode = PartStatusCode.Unavailable;
                text = "Unavailable";
            }
            else if (monitorStatusCode == 4)
            {
                statusCode = PartStatusCode.Failed;
                text = "Connection Error";
            }
        }

        // Example: count 3 with code 2 gives "3 Error views", linking to the monitor views route
        // with ?statusCode=2. A count of 1 drops the plural s, and views without a status code
        // link with -1.
        return new PartStatus
        {
            Message = $"{count} {text} view{(count > 1 ? "s" : "")}",
            Count = count,
            IsPromoted = false,
            Status = statusCode,
            Link = $"{this.HttpContext.GetBaseRequestUri()}{MonitorViewsController.RoutePrefix}?statusCode={monitorStatusCode}"
        };
    }

    /// <summary>
    /// Reading or parsing the artifacts parameter can throw. That failure is logged and returned as
    /// an Unavailable part inside Task.Run, so the method always hands GetStatus a task that yields
    /// a part.
    /// </summary>
    private Task<PartStatus> GetLoggingServiceStatus()
    {
        try
        {
            var serviceName = $"Logging Service";
            var service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                .GetArtifactFromJsonString(ArtifactTypes.LoggingService);

            return this.GetServiceStatus(service, serviceName);
        }
        catch (Exception ex)
        {
            var logText = "Logging Service failed to fetch the service status. Unknown error: " + ex.Message;

            this._logger.LogError(ex, logText);

            return Task.Run(() =>
            {
                return new PartStatus
                {
                    IsPromoted = true,
                    Message = logText,
                    Count = 1,
                    Status = PartStatusCode.Unavailable
                };
            });
        }
    }

    /// <summary>
    /// Mirrors GetLoggingServiceStatus for the monitoring service artifact, with its own name and
    /// error text.
    /// </summary>
    private Task<PartStatus> GetMonitoringServiceStatus()
    {
        try
        {
            var serviceName = $"Monitoring Service";
            var service = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                .GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

            return this.GetServiceStatus(service, serviceName);
        }
        catch (Exception ex)
        {
            var logText = "Monitoring Service failed to fetch the service status, unknown error: " + ex.Message;

            this._logger.LogError(ex, logText);

            return Task.Run(() =>
            {
                return new PartStatus
                {
                    IsPromoted = true,
                    Message = logText,
                    Count = 1,
                    Status = PartStatusCode.Unavailable
                };
            });
        }
    }

    /// <summary>
    /// Probes the service on the thread pool with a timeout of 9. The alive result maps to a
    /// promoted single-count part: OK with "is now online", or Error with "is now offline".
    /// </summary>
    private Task<PartStatus> GetServiceStatus(Artifact service, string serviceName)
    {
        var result = Task.Run(async () =>
        {
            PartStatus instance;

            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service)
            {
                Timeout = 9
            };

            var isAlive = await this.TryGetIsAlive(apiConnection);

            if (isAlive)
            {
                instance = new PartStatus
                {
                    Message = $"{serviceName} is now online",
                    Status = PartStatusCode.OK,
                    Count = 1,
                    IsPromoted = true
                };
            }
            else
            {
                instance = new PartStatus
                {
                    Message = $"{serviceName} is now offline",
                    Status = PartStatusCode.Error,
                    Count = 1,
                    IsPromoted = true
                };
            }

            return instance;
        });

        return result;
    }

    /// <summary>
    /// Turns any exception from the alive check, such as a timeout or a connection error, into
    /// false and logs a warning with the exception type. Callers get a plain offline result instead
    /// of a faulted task.
    /// </summary>
    private async Task<bool> TryGetIsAlive(ApiConnectionManagerCore apiConnection)
    {
        try
        {
            return await apiConnection.IsAlive();
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "IsAlive check failed with {StatusController_TryGetIsAlive_ExceptionType}: {StatusController_TryGetIsAlive_ErrorMessage}",
                ex.GetType().Name, ex.Message);
            return false;
        }
    }
}
