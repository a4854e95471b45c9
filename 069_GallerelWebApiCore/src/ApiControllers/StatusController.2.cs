/*
 * Serves the status endpoints of the web API: license checks and updates, a per-user status
 * summary, an administrator overview of databases, services and monitoring agents, and
 * maintenance-mode control of the logging and monitoring services. Each action wraps its work in a
 * try block and turns failures into an ApiCollection with a 500 code, and most actions also log
 * the request URI. Remote checks go through ApiConnectionManagerCore, built from artifact
 * descriptions read from the ProductArtifactsPath system parameter or from monitor agent records.
 * The injected IAppCache is state shared across requests. Status results, service information and
 * notifications are cached for between seconds and a minute, the license update clears two keys
 * that other code reads, and the status summary both reads and writes a maintenance-mode flag.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.Status;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Models.Database;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Every action is routed under api/Status. ProductKeyValid and Get need the Authenticated policy,
/// and all other actions need Administrator.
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
    /// Shared application cache. Entries written here outlive the request, so a later caller can
    /// get a value built for an earlier one until the entry expires.
    /// </summary>
    private readonly IAppCache _cache;

    public StatusController(ILogger<StatusController> logger, IHttpClientFactory httpClientFactory, SystemParameterManager systemParameterManager, MonitorViewManager monitorViewManager, MonitorAgentManager monitorAgentManager, LogDatabasesManager logDatabasesManager, UserNotificationManager userNotificationManager, UserService userService, ProductKeyService productKeyService, AlarmManager alarmManager, IAppCache cache) {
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

    [Route("product")]
    [ActionName("product")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult ProductKeyValid() {
        // Any exception from the key check is swallowed and reported as false, so clients only
        // ever get a 200 with a boolean from this action.
        try {
            bool productKeyValid = _productKeyService.IsValidProductKey();
            return Ok(productKeyValid);
        }
        catch (Exception) {
            return Ok(false);
        }
    }


    /// <summary>
    /// Internal class for ProductKeyAES with the Key = EncryptedProductKey 
    /// </summary>
    private class ProductKeyAESWithKey : ProductKeyAES
    {
        /// <summary>
        /// Holds the encrypted product key string next to the decoded fields, so the license
        /// endpoints can return both in one object.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Validates against this instance's own ProductName and CustomerName, which
        /// GetLicenseWithKey copies from the stored key, with the customer name possibly taken from
        /// system parameters.
        /// </summary>
        public bool IsValid => base.IsValid(ProductName, CustomerName);
    }

    /// <summary>
    /// Builds the license view returned by LicenseInformation and UpdateLicense. It reads the
    /// stored key, fills an empty customer name from the CustomerName system parameter, and copies
    /// the fields into a ProductKeyAESWithKey together with the encrypted key.
    /// </summary>
    private ProductKeyAESWithKey GetLicenseWithKey() {
        var productKey = _productKeyService.GetProductKey();

        // Only a null or empty name is replaced, and the replaced name is the one that IsValid on
        // the result checks against.
        if (string.IsNullOrEmpty(productKey.CustomerName))
            productKey.CustomerName = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;

        var productKeyAesWithKey = new ProductKeyAESWithKey {
            ProductName = productKey.ProductName, CustomerName = productKey.CustomerName, NeverExpires = productKey.NeverExpires, Type = productKey.Type, Data = productKey.Data, ExpiryDate = productKey.ExpiryDate, Key = _productKeyService.GetEncryptedProductKey()
        };
        return productKeyAesWithKey;
    }

    [Route("licenseinformation")]
    [ActionName("licenseinformation")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ProductSecurity.SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> LicenseInformation() {
        try {
            var productKeyAesWithKey = GetLicenseWithKey();
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, productKeyAesWithKey);
            return Ok(apiCollection);
        }
        catch (Exception ex) {
            // The exception details go only to the log; the client gets the fixed message.
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get license information");
            _logger.LogError(ex, "Uri: '{StatusController_LicenseInformation_RequestUri}', {StatusController_LicenseInformation_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [Route("licenseinformation/verify")]
    [ActionName("licenseinformation/verify")]
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(ProductSecurity.SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> VerifyLicense(string customerName, string productKey) {
        try {
            // Checks the supplied customer name and key without saving them. Only UpdateLicense
            // persists a pair, and only one that passes the same check.
            var isValid = _productKeyService.IsValidProductKey(customerName, productKey, false);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isValid);
            return Ok(apiCollection);
        }
        catch (Exception ex) {
            // The exception message is appended to the error text that the client sees, and
            // nothing is logged here.
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to verify license. Error: " + ex.Message);
            return Ok(errorMessageApiCollection);
        }
    }

    [Route("licenseinformation")]
    [ActionName("licenseinformation")]
    [HttpPut]
    [ProducesResponseType(200, Type = typeof(ProductSecurity.SerialKey))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(426, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> UpdateLicense(string customerName, string productKey) {
        try {
            // An invalid pair is ignored without an error. The stored parameters stay unchanged,
            // and the response still shows the current license.
            if (_productKeyService.IsValidProductKey(customerName, productKey, false)) {
                var customerNameSystemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName);
                var productKeySystemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.ProductKey);

                customerNameSystemParameter.Value = customerName;
                productKeySystemParameter.Value = productKey;

                // A freshly generated sequential GUID is passed as the saving user, and both saves
                // carry the same value.
                var user = (Guid)SequentialGuid.NewSequentialGuid();

                _systemParameterManager.Save(customerNameSystemParameter, user);
                _systemParameterManager.Save(productKeySystemParameter, user);
            }

            //Clear cache keys, for proper display of the License
            _cache.Remove("api/settings/ActiveParts");
            _cache.Remove("GallerelFeaturesHelper");

            // The license is read back after the save and the cache clear, so the response
            // reflects what is now stored, whether or not the new pair was accepted.
            var licenseWithKey = GetLicenseWithKey();
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, licenseWithKey);
            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get license information");
            _logger.LogError(ex, "Uri: '{StatusController_UpdateLicense_RequestUri}', {StatusController_UpdateLicense_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ShuttleStatus))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> Get() {
        try {
            var userInfo = _userService.GetCurrentUser();

            //Cache the status for 10 seconds
            const string statusKey = "GetStatus";

            // The key joins the fixed prefix with the current user's CacheKey. For example, a user
            // whose CacheKey is abc gets GetStatus_abc, so each user gets a summary built from
            // their own roles and notifications.
            var cacheKey = $"{statusKey}_{userInfo.CacheKey}";

            // LazyCache runs the factory once per key for overlapping callers. The returned
            // Collection is cached whole, including the Href taken from the request that built it.
            var statusCollection = await _cache.GetOrAddAsync(cacheKey, () => GetStatus(), DateTimeOffset.Now.AddSeconds(10));

            var collected = statusCollection as Collection;

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collected);

            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to fetch status information");
            _logger.LogError(ex, "Uri: '{StatusController_Get_RequestUri}', {StatusController_Get_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [Route("overview")]
    [ActionName("overview")]
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ArtifactInformation))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = $"Administrator")]
    public async Task<ActionResult<ApiCollection>> Overview([FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionsStringsSettingsModelSnapshot) {
        try {
            // Both parameters are read up front. SqlServer may be absent, in which case no cloud
            // host override applies below. A missing artifacts parameter makes the Value access
            // throw, which ends in the outer 500.
            var artifactParameter = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
            var sqlServerParameter = _systemParameterManager.GetByKey(SystemParameterKeys.SqlServer);

            SqlServerDetailsDTO? sqlDetailDTO = null;

            if (sqlServerParameter != null) {
                // The stored JSON supplies IsCloudServer and Host, which are used below to pick
                // the displayed server name.
                sqlDetailDTO = JsonConvert.DeserializeObject<SqlServerDetailsDTO>(sqlServerParameter.Value);
            }
            
            var logAPI = ArtifactExtension.GetArtifactFromJsonString(artifactParameter.Value, ArtifactTypes.LogAPI);
            var webAPI = ArtifactExtension.GetArtifactFromJsonString(artifactParameter.Value, ArtifactTypes.WebAPI);
            var webFrontEnd = ArtifactExtension.GetArtifactFromJsonString(artifactParameter.Value, ArtifactTypes.WebClient);
            var loggingService = ArtifactExtension.GetArtifactFromJsonString(artifactParameter.Value, ArtifactTypes.LoggingService);
            var monitoringService = ArtifactExtension.GetArtifactFromJsonString(artifactParameter.Value, ArtifactTypes.MonitoringService);

            // This order sets the order of the API entries in the response: log API, web API, web
            // client, logging service, then monitoring service.
            var apiList = new List<Artifact> { logAPI, webAPI, webFrontEnd, loggingService, monitoringService };

            var artifactInformationList = new List<ArtifactInformation>();

            var gallerelConfigDatabaseConnectionString = connectionsStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;

            // The connection is only parsed for its Database and DataSource to build the display
            // URI; it is not opened here.
            var sqlConnection = new SqlConnection(gallerelConfigDatabaseConnectionString);

            // Gallerel Configuration Database "Self"
            var configDatabaseArtifactInformation = new ArtifactInformation {
                Artifact = new Artifact {
                    Name = "Configuration Database",
                    Uri = "database: '" + sqlConnection.Database + "' on server: '" + sqlConnection.DataSource + "'"
                },
                IsAlive = true,
                Information = new Information {
                    Errors = new Dictionary<string, string>()
                }
            };

            // The configuration database entry above starts as alive with an empty error map. It
            // is only marked as not alive if the lookup below throws.
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder {
                ConnectionString = gallerelConfigDatabaseConnectionString
            };
            var serverName = sqlConnectionStringBuilder.DataSource;
            try {
                // A cloud server is shown by the Host from the SqlServer parameter instead of the
                // connection string's data source.
                if (sqlDetailDTO is { IsCloudServer: true }) {
                    serverName = sqlDetailDTO.Host;
                }
                else {
                    // "." is resolved to the real server name. Any other data source is shown as
                    // it is.
                    serverName = serverName == "." ? serverName = IMDatabase.GetServerName(gallerelConfigDatabaseConnectionString) : serverName;
                }
                
                // On success this replaces the placeholder Information entirely, so the empty
                // error map set earlier is discarded.
                configDatabaseArtifactInformation.Information = IMDatabase.Information(sqlConnectionStringBuilder.ConnectionString, serverName, sqlConnectionStringBuilder.InitialCatalog);
            }
            catch (Exception ex) {
                var connectionArtifact = serverName == "." ? serverName = IMDatabase.GetServerName(gallerelConfigDatabaseConnectionString) : serverName;

                // The fallback Information keeps the entry in the list with type Database, version
                // UNKNOWN, and the exception text under a single error key.
                configDatabaseArtifactInformation.IsAlive = false;
                _logger.LogError(ex, "Failed to get database information about configuration database '" + connectionArtifact + "'");

                configDatabaseArtifactInformation.Information = new Information {
                    Errors = new Dictionary<string, string>(),
                    Type = ArtifactType.Database,
                    Version = "UNKNOWN"
                };
                configDatabaseArtifactInformation.Information.Errors.Add("Failed to get information", ex.Message);
            }

            // The configuration database is always the first item of the overview.
            artifactInformationList.Add(configDatabaseArtifactInformation);

            //Log Databases
            var logDatabases = _logDatabasesManager.GetAll();

            // Each log database gets an entry even when it is unreachable. Information stays unset
            // unless IsAvailable returns true.
            foreach (var logDatabase in logDatabases) {
                var logDatabaseArtifactInformation = new ArtifactInformation {
                    Artifact = new Artifact {
                        Name = "Log Database",
                        Uri = logDatabase.DatabaseOnServerToString()
                    }
                };

                try {
                    logDatabaseArtifactInformation.IsAlive = _logDatabasesManager.IsAvailable(logDatabase);

                    if (logDatabaseArtifactInformation.IsAlive) {
                        // Cloud databases are looked up by Host and others by Server, in both
                        // cases through the configuration database connection string.
                        logDatabaseArtifactInformation.Information = IMDatabase.Information(sqlConnectionStringBuilder.ConnectionString, logDatabase.IsCloudServer is true ?  logDatabase.Host :logDatabase.Server, logDatabase.Database);

                        logDatabaseArtifactInformation.Information.Properties.Add("Start date", logDatabase.StartDate.ToString());
                        // An EndDate equal to DateTime.MinValue is treated as open-ended and shown
                        // as an empty string.
                        logDatabaseArtifactInformation.Information.Properties.Add("End date", logDatabase.EndDate != DateTime.MinValue ? logDatabase.EndDate.ToString() : "");
                    }
                }
                catch (Exception ex) {
                    // A failure in the availability or information call marks only this database
                    // as not alive, and the loop goes on with the next one.
                    _logger.LogError(ex, "There is a problem to get Information about the Log Database: " + logDatabaseArtifactInformation.Artifact.Uri);
                    logDatabaseArtifactInformation.IsAlive = false;
                }

                artifactInformationList.Add(logDatabaseArtifactInformation);
            }

            //API Artifacts
            foreach (var artifact in apiList) {
                var apiArtifactInformation = new ArtifactInformation {
                    Artifact = new Artifact {
                        Name = artifact.Name,
                        Uri = artifact.Uri,
                        XApiKey = null //Remove your API KEY from being displayed in overview
                    }
                };

                try {
                    // Default credentials are used for the product's own services. Monitoring
                    // agents, by contrast, are called with their own authentication key.
                    var apiManager = new ApiConnectionManagerCore(_httpClientFactory, artifact) { UseDefaultCredentials = true };

                    apiArtifactInformation.IsAlive = await apiManager.IsAlive();

                    // Information is only fetched from a service that answered the alive check.
                    if (apiArtifactInformation.IsAlive)
                        apiArtifactInformation.Information = await apiManager.Information();

                }
                catch (Exception ex) {
                    _logger.LogError(ex, $"There is a problem to get Information about the Artifact Name: {apiArtifactInformation.Artifact.Name}, URI: '{apiArtifactInformation.Artifact.Uri}'");
                    apiArtifactInformation.IsAlive = false;
                }

                artifactInformationList.Add(apiArtifactInformation);
            }

            //Monitor Agents
            var taskMonitorAgents = CallMonitorAgents();
            // Agent entries are appended after the API entries, in the order GetAllActive returned
            // the agents.
            await taskMonitorAgents;

            artifactInformationList.AddRange(taskMonitorAgents.Result);

            var fipolCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, artifactInformationList, new Pagination(artifactInformationList.Count));
            return Ok(fipolCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to load the Gallerel Overview");
            _logger.LogError(ex, "Uri: '{StatusController_Overview_RequestUri}', {StatusController_Overview_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(Information))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = $"Administrator")]
    [Route("Service/{name}/Information")]
    public async Task<ActionResult<ApiCollection>> ServiceInformation(string name) {
        try {
            // Lower-casing makes the match case-insensitive, so both LoggingService and
            // loggingservice reach the first branch.
            name = name.ToLowerInvariant();

            ArtifactInformation artifactInformation = null;

            // Each service has its own 15-second cache entry keyed by the lowered name, for
            // example api/serviceinformation/monitoringservice.
            var cacheKey = "api/serviceinformation/" + name;

            if (string.Equals(name, "loggingservice")) {
                // The factory reads the artifact again each time the entry has expired. An
                // exception from IsAlive or Information propagates out of GetOrAddAsync to the
                // catch below and yields a 500.
                artifactInformation = await _cache.GetOrAddAsync(cacheKey,
                    async () => {
                        var service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.LoggingService);

                        var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service) { Timeout = 9 };
                        // Information is requested even when IsAlive is false; unlike the
                        // overview, no alive check gates it here.
                        var artifactInformation = new ArtifactInformation {
                            IsAlive = await apiConnection.IsAlive(),
                            Information = await apiConnection.Information(),
                            Artifact = service
                        };

                        return artifactInformation;
                    },
                    DateTime.Now.AddSeconds(15));
            }
            else if (string.Equals(name, "monitoringservice")) {
                artifactInformation = await _cache.GetOrAddAsync(cacheKey,
                    async() => {
                        var service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.MonitoringService);

                        var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service) { Timeout = 9 };
                        var artifactInformation = new ArtifactInformation {
                            IsAlive = await apiConnection.IsAlive(),
                            Information = await apiConnection.Information(),
                            Artifact = service
                        };

                        return artifactInformation;
                    },
                    DateTime.Now.AddSeconds(15));
            }
            else {
                // Any other name falls into the catch and is reported as a 500, not a 404.
                throw new Exception("Unknown service name specified");
            }


            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, artifactInformation);

            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to fetch service information");
            _logger.LogError(ex, "Uri: '{StatusController_ServiceInformation_RequestUri}', {StatusController_ServiceInformation_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = $"Administrator")]
    [HttpPut]
    [Route("Service/{name}/Maintenance")]
    public async Task<ActionResult<ApiCollection>> ServiceMaintenance(string name, bool enableMaintenance) {
        try {
            // Name matching and artifact lookup follow the same two-branch pattern as
            // ServiceInformation, but nothing is cached here.
            name = name.ToLowerInvariant();

            Artifact service;
            if (string.Equals(name, "loggingservice")) {
                service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.LoggingService);
            }
            else if (string.Equals(name, "monitoringservice")) {
                service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.MonitoringService);
            }
            else {
                throw new Exception("Unknown service name specified");
            }

            // Timeout 9 is the same value used by the other direct service calls in this
            // controller.
            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service) { Timeout = 9 };

            // Sends the flag as the isMaintenance query value with an empty body. The response
            // content is not inspected, so true is returned whenever PutRequest completes without
            // throwing.
            await apiConnection.PutRequest($"MaintenanceMode?isMaintenance={enableMaintenance}", string.Empty);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to set service maintenance mode");
            _logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = $"Administrator")]
    [HttpGet]
    [Route("Service/{name}/Maintenance")]
    public async Task<ActionResult<ApiCollection>> GetServiceMaintenance(string name) {
        try {
            name = name.ToLowerInvariant();

            Artifact service;
            if (string.Equals(name, "loggingservice")) {
                service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.LoggingService);
            }
            else if (string.Equals(name, "monitoringservice")) {
                service = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.MonitoringService);
            }
            else {
                throw new Exception("Unknown service name specified");
            }

            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service) { Timeout = 9 };
            // Asks the chosen service for its own maintenance flag. This flag is separate from the
            // MaintenanceMode system parameter that GetStatus reads.
            var isInMaintenanceMode = await apiConnection.GetObject<bool>("MaintenanceMode", null, true);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isInMaintenanceMode);

            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to set service maintenance mode");
            _logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(object))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = $"Administrator")]
    [HttpGet]
    [Route("GetConfigDatabaseInformation")]
    public async Task<ActionResult<ApiCollection>> GetConfigDatabaseInformation([FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot, IConfiguration configuration) {
        try {
            var connectionString = connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;

            //Hide the password
            connectionString = Regex.Replace(connectionString, "Password=[^;]+", "Password={your_password}", RegexOptions.IgnoreCase);

            // Parsing runs on the already masked string. For example, Server=db;Password=abc; has
            // become Server=db;Password={your_password}; by now. The builder is only used to pull
            // DataSource for the response.
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, new { ConnectionString = connectionString, DataSource = sqlConnectionStringBuilder.DataSource });

            return Ok(apiCollection);
        }
        catch (Exception ex) {
            var errorMessageApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to set service maintenance mode");
            _logger.LogError(ex, "Uri: '{StatusController_ServiceMaintenance_RequestUri}', {StatusController_ServiceMaintenance_ErrorMessage}",
                HttpContext.GetRequestUriString(), errorMessageApiCollection.GetErrorMessageForLog());

            return StatusCode(500, errorMessageApiCollection);
        }
    }

    /// <summary>
    /// Call all active Monitor Agents
    /// </summary>
    private async Task<List<ArtifactInformation>> CallMonitorAgents() {
        // Loads the active agents once and starts one probe task per agent before awaiting any.
        // The probes therefore run concurrently, and the total wait is about the slowest agent
        // rather than the sum.
        var tasks = new List<Task<ArtifactInformation>>();

        var monitorAgents = _monitorAgentManager.GetAllActive(-1, -1, "", "", true);

        foreach (var monitorAgent in monitorAgents) {
            var task = CallMonitoringAgent(monitorAgent);
            tasks.Add(task);
        }

        // CallMonitoringAgent catches exceptions from both of its network calls. Results keep the
        // agent order because they are read back from the task list.
        await Task.WhenAll(tasks);

        return tasks.Select(m => m.Result).ToList();
    }

    /// <summary>
    /// Calls the Monitoring agent service
    /// </summary>
    /// <param name="monitorAgent"></param>
    private Task<ArtifactInformation> CallMonitoringAgent(MonitorAgent monitorAgent) {
        // Task.Run moves the whole probe off the request thread, and the returned task is what
        // CallMonitorAgents collects.
        var task = Task.Run(async () => {
            var artifactInformation = new ArtifactInformation {
                Artifact = new Artifact {
                    Name = "Monitoring Agent: " + monitorAgent.Name,
                    Uri = monitorAgent.ServiceURL
                }
            };

            // Go out on the network and check Agent's status
            try {
                // The alive probe goes through the named MonitorAgentProbeClient HTTP client,
                // using the agent's own key and no default credentials. The information call below
                // does not set HttpClientName.
                var apiManager = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey) {
                    HttpClientName = "MonitorAgentProbeClient",
                    Timeout = 10,
                    UseDefaultCredentials = false
                };
                artifactInformation.IsAlive = await apiManager.IsAlive();
            }
            catch {
                // Any probe failure counts as not alive and is not logged, so an unreachable agent
                // simply appears as not alive in the overview.
                artifactInformation.IsAlive = false;
            }

            if (artifactInformation.IsAlive) {
                //get monitoring information
                try {
                    var apiManager = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey) {
                        Timeout = 10,
                        UseDefaultCredentials = false
                    };
                    artifactInformation.Information = await apiManager.Information();
                    // The agent type is added as an extra property only when Information came
                    // back. If the call throws, the entry keeps IsAlive true with no Information,
                    // and a warning is logged.
                    artifactInformation.Information.Properties.Add("Agent Type", monitorAgent.AgentType);
                }
                catch (Exception ex) {
                    _logger.LogWarning(ex, "Information call failed for Monitoring Agent '{StatusController_CallMonitoringAgent_MonitorAgentName}' at '{StatusController_CallMonitoringAgent_ServiceUrl}': {StatusController_CallMonitoringAgent_ErrorMessage}",
                        monitorAgent.Name, monitorAgent.ServiceURL, ex.Message);
                }
            }

            return artifactInformation;
        });

        return task;
    }

    /// <summary>
    /// Fetch status information
    /// </summary>
    /// <returns></returns>
    private async Task<Collection> GetStatus() {
        var statusCollection = new Collection();

        #region Get Logging Service Status

        // The two service checks start here and are awaited only near the end, so their network
        // calls overlap with the product key, maintenance, alarm and notification work below.
        // Their cache keys are not per user, so all users share the same 10-second result.
        var loggingServiceStatusPartTask = _cache.GetOrAddAsync("StatusController_GetLoggingServiceStatus", () => GetLoggingServiceStatus(), DateTimeOffset.Now.AddSeconds(10));

        #endregion

        #region Get Monitoring Service Status

        var monitoringServiceStatusPartTask = _cache.GetOrAddAsync("StatusController_GetMonitoringServiceStatus", () => GetMonitoringServiceStatus(), DateTimeOffset.Now.AddSeconds(10));

        #endregion

        #region Create a new shuttle connecting statuses based on modules

        var shuttleStatus = new ShuttleStatus {
            Modules = new List<ModuleStatus>()
        };

        #region Log Modules

        var logModules = new ModuleStatus {
            Name = "Log", 
            Parts = new List<PartStatus>()
        };
        // The Log and Monitor modules are added now while still empty, so they hold the first two
        // positions. Their parts are filled after the service tasks finish.
        shuttleStatus.Modules.Add(logModules);

        #endregion

        #region Monitor Modules

        var monitorModules = new ModuleStatus {
            Name = "Monitor", 
            Parts = new List<PartStatus>()
        };
        shuttleStatus.Modules.Add(monitorModules);

        #endregion

        #region Gallerel Modules

        var gallerelModules = new ModuleStatus {
            Name = "Gallerel", 
            Parts = new List<PartStatus>()
        };

        // Validate the status of the product key
        PartStatus partStatusMessageKeyValid = null;

        // GetProductKey sits outside the try, so an exception there leaves GetStatus and reaches
        // the 500 handler in Get.
        var productKey = _productKeyService.GetProductKey();

        try {
            var customerName = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;

            // A missing customer name becomes an exception, so the catch below reports the key as
            // not valid.
            ArgumentNullException.ThrowIfNull(customerName, nameof(customerName));

            // The product name is fixed to "Gallerel" here, unlike GetLicenseWithKey, which checks
            // against the key's own ProductName.
            if (productKey.IsValid("Gallerel", customerName)) {
                var utcNow = DateTime.UtcNow;
                // For a valid key the result may still be null when no expiry warning is due, and
                // then no key part is shown.
                partStatusMessageKeyValid = KeyExpireWarnings(productKey, utcNow, productKey.Type.ToString());
            }
            else {
                partStatusMessageKeyValid = KeyNotValidMessage();
            }
        }
        catch {
            partStatusMessageKeyValid = KeyNotValidMessage();
        }

        if (partStatusMessageKeyValid != null)
            gallerelModules.Parts.Add(partStatusMessageKeyValid);

        // Only a cached true skips the database read. A cached false or a missing entry both fall
        // through to the MaintenanceMode system parameter.
        var inMaintenanceMode = _cache.Get<bool?>("SystemParameters/MaintenanceMode");

        if (inMaintenanceMode.HasValue && inMaintenanceMode.Value)
            gallerelModules.Parts.Add(AddMaintenanceMode());
        else {
            //Also check if something is wrong with the Cache.
            var maintenanceModeSetting = _systemParameterManager.GetByKey("MaintenanceMode");

            var isMaintenanceMode = false;
            // The parameter must parse as a boolean and be true. A missing parameter, or text such
            // as yes, counts as off.
            if (maintenanceModeSetting != null && bool.TryParse(maintenanceModeSetting.Value, out isMaintenanceMode) && isMaintenanceMode) {
                // Only the true state is written back to the cache, with no expiry given in this
                // call, so later requests take the cache path above.
                _cache.Add("SystemParameters/MaintenanceMode", true);
                gallerelModules.Parts.Add(AddMaintenanceMode());
            }
        }

        #region Alarm Queue

        // The current user is read here for the notification cache key;
        // GetUserNotificationsByRoles and the monitor view query read it again themselves.
        var userInfo = _userService.GetCurrentUser();
        // Any queued alarm adds one promoted part whose Count is the queue length. For example, 3
        // queued alarms give Count 3 with a link to Admin/AlarmQueues.
        var alarmQueueCount = _alarmManager.CountAlarmQueue();
        if (alarmQueueCount > 0) {
            gallerelModules.Parts.Add(new PartStatus {
                Message = "Gallerel is unable to send one or more alerts. Users may not be notified when Monitor Views are in an unexpected state. Contact the System Administrator.", 
                Status = PartStatusCode.InProgress, 
                IsPromoted = true, 
                Count = alarmQueueCount, 
                Link = "Admin/AlarmQueues"
            });
        }

        #endregion

        #region For each User Notification

        // Notifications are cached per user for one minute, longer than the 10-second status
        // entry, so a new notification can take up to a minute to appear.
        var userNotifications = _cache.GetOrAdd<List<UserNotification>>($"User/{userInfo.CacheKey}/UserNotifications", () => GetUserNotificationsByRoles(), DateTimeOffset.Now.AddMinutes(1));

        if (userNotifications != null && userNotifications.Count > 0) {
            // Higher Status values come first, and ties are ordered by Title.
            var sortedlistUserNotification = userNotifications.OrderByDescending(un => un.Status).ThenBy(un => un.Title);

            foreach (var userNotification in sortedlistUserNotification) {
                // A null href leaves Link null, and each notification counts as one.
                var link = ApiCollectionHelper.GetHrefForItem(userNotification, HttpContext);

                gallerelModules.Parts.Add(new PartStatus {
                    Message = userNotification.Title, 
                    Status = userNotification.Status, 
                    IsPromoted = userNotification.IsPromoted, 
                    Count = 1, 
                    Link = link != null ? link.ToString() : null
                });
            }
        }

        #endregion

        #endregion

        #region Get Monitor View Status

        var tasks = new[] { loggingServiceStatusPartTask, monitoringServiceStatusPartTask };

        // The earlier-started checks are awaited here, so Result is only read after both tasks
        // have completed.
        await Task.WhenAll(tasks);

        logModules.Parts.Add(loggingServiceStatusPartTask.Result);
        monitorModules.Parts.Add(monitoringServiceStatusPartTask.Result);

        // Monitor views are limited to those visible to the current user's roles.
        var monitorViews = _monitorViewManager.GetAllStatusByRoles(_userService.GetCurrentUser().Roles.ToList());

        // Views are grouped by status code, with null mapped to -1, and counted, giving one part
        // per code that occurs. For example, statuses 2, 2 and null give a part for -1 with count
        // 1 and a part for 2 with count 2.
        monitorModules.Parts.AddRange(monitorViews
                                                  .GroupBy(ms => ms.StatusCode is null ? -1 : (int)ms.StatusCode)
                                                  .ToDictionary(g => g.Key, g => g.Count())

                                                  .Select(kv => CreateMonitorViewPart(kv.Value, kv.Key))
                                                  .ToList());


        // The Gallerel module is added last and only when it has parts, so a clean state shows
        // just the Log and Monitor modules, and the module order stays Log, Monitor, Gallerel.
        if (gallerelModules.Parts.Count > 0)
            shuttleStatus.Modules.Add(gallerelModules);

        #endregion

        #endregion

        // The summary becomes the single item of the collection. Href is the base URI of the
        // request that built it, and that value is then cached with the rest.
        statusCollection.Items = new List<Item> {
            new() { Data = shuttleStatus }
        };

        statusCollection.Href = HttpContext.GetBaseRequestUri();

        return statusCollection;
    }

    #region Private Functions

    private List<UserNotification> GetUserNotificationsByRoles() {
        // Notifications are matched on the unique role ids the current user has when the cache
        // entry is filled.
        var notificationByRoles = _userNotificationManager.GetActiveByRoles(_userService.GetCurrentUser().Roles.GetUniqueItemIds());
        return notificationByRoles;
    }

    /// <summary>
    /// Returns a fresh promoted part on each call, so no instance is shared between summaries.
    /// </summary>
    private static PartStatus AddMaintenanceMode() {
        var partStatus = new PartStatus {
            IsPromoted = true, 
            Count = 1, 
            Message = "Gallerel is now in Maintenance Mode. This state is set by a Gallerel administrator during the update process to a newer version", 
            Status = PartStatusCode.InProgress
        };

        return partStatus;
    }

    /// <summary>
    /// Used both for a key that fails IsValid and for any exception during the check, including a
    /// missing customer name.
    /// </summary>
    private static PartStatus KeyNotValidMessage() {
        return new PartStatus {
            Message = "Product key not valid", 
            Status = PartStatusCode.InProgress, 
            IsPromoted = true, 
            Count = 1
        };
    }

    /// <summary>
    /// Returns null when the key never expires or has more than 14 whole days left. Otherwise it
    /// returns a promoted part whose message and status tighten as expiry nears.
    /// </summary>
    private static PartStatus? KeyExpireWarnings(ProductKeyAES productKey, DateTime nowUtc, string typeName) {
        PartStatus? partStatusValidKey = null;

        if (productKey.NeverExpires)
            return partStatusValidKey;

        // The cast truncates toward zero, so 14 days and 23 hours still counts as 14 and gets a
        // warning.
        var daysLeftOfLicense = (int)(productKey.ExpiryDate - nowUtc).TotalDays;

        // Worked example: 3 days 5 hours left gives days 3, hours 77 and minutes 4620. The minute
        // and hour tests fail and days <= 5 applies, so the status is Error with the message that
        // the key expires in 3 days.
        if (daysLeftOfLicense <= 14) {
            var hoursLeftOfLicense = (int)(productKey.ExpiryDate - nowUtc).TotalHours;
            var minLeftOfLicense = (int)(productKey.ExpiryDate - nowUtc).TotalMinutes;

            partStatusValidKey = new PartStatus {
                IsPromoted = true, 
                Count = 1, 
                Message = $"{typeName} key expires in {daysLeftOfLicense} days", 
                Status = PartStatusCode.Warning
            };

            // The minute check comes first, so 45 minutes left reads as 45 minutes with status
            // InProgress. An expiry already in the past gives negative counts and also lands here.
            if (minLeftOfLicense <= 60) {
                partStatusValidKey.Message = $"{typeName} key expires in {minLeftOfLicense} minutes";
                partStatusValidKey.Status = PartStatusCode.InProgress;
            }
            else if (hoursLeftOfLicense <= 24) {
                // 10 hours left gives days 0 and is shown in hours. 2 days 3 hours left skips this
                // branch because hours is 51, and it falls to days <= 2, which is InProgress.
                partStatusValidKey.Message = $"{typeName} key expires in {hoursLeftOfLicense} hours";
                partStatusValidKey.Status = PartStatusCode.InProgress;
            }
            else if (daysLeftOfLicense <= 2)
                partStatusValidKey.Status = PartStatusCode.InProgress;
            else if (daysLeftOfLicense <= 5) partStatusValidKey.Status = PartStatusCode.Error;
        }

        return partStatusValidKey;
    }

    /// <summary>
    /// Turns one group of monitor views into a part. Only codes -1 to 4 except 0 are mapped, so 0
    /// or any other value keeps Online with message OK.
    /// </summary>
    private PartStatus CreateMonitorViewPart(int count, int monitorStatusCode) {
        var partStatusCode = PartStatusCode.Online;
        var message = "OK";

        if (count > 0) {
            if (monitorStatusCode == -1) {
                partStatusCode = PartStatusCode.NotApplicable;
                message = "Nothing to Monitor";
            }
            else if (monitorStatusCode == 1) {
                partStatusCode = PartStatusCode.Warning;
                message = "Warning";
            }
            else if (monitorStatusCode == 2) {
                partStatusCode = PartStatusCode.Error;
                message = "Error";
            }
            else if (monitorStatusCode == 3) {
                partStatusCode = PartStatusCode.Unavailable;
                message = "Unavailable";
            }
            else if (monitorStatusCode == 4) {
                partStatusCode = PartStatusCode.ConnectionError;
                message = "Connection Error";
            }
        }

        // The message is plural only when count exceeds 1: count 1 with code 2 gives 1 Error view,
        // and count 3 gives 3 Error views. The link filters the monitor views route by the same
        // code, including -1.
        var partStatus = new PartStatus {
            Message = $"{count} {message} view{(count > 1 ? "s" : "")}", 
            Count = count, 
            IsPromoted = false, 
            Status = partStatusCode, 
            Link = $"{HttpContext.GetBaseRequestUri()}{MonitorViewsController.RoutePrefix}?statusCode={monitorStatusCode}"
        };
        return partStatus;
    }

    private Task<PartStatus> GetLoggingServiceStatus() {
        // Only the artifact lookup runs inside this try. The network check runs in the task from
        // GetServiceStatus, where TryGetIsAlive turns failures into an offline part.
        try {
            var sname = "Logging Service";
            var loggingService = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.LoggingService);

            return GetServiceStatus(loggingService, sname);
        }
        catch (Exception ex) {
            var logText = "Logging Service failed to fetch the service status. Unknown error: " + ex.Message;

            _logger.LogError(ex, logText);

            // The failure is returned as an Unavailable part wrapped in a task, so GetStatus
            // awaits it like a normal result, and it is cached for 10 seconds as well.
            return Task.Run(() =>
                new PartStatus {
                    IsPromoted = true,
                    Message = logText,
                    Count = 1,
                    Status = PartStatusCode.Unavailable
                }
            );
        }
    }

    private Task<PartStatus> GetMonitoringServiceStatus() {
        try {
            var sname = "Monitoring Service";
            // Same flow as GetLoggingServiceStatus, using the monitoring service artifact and its
            // own message text.
            var monitoringService = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.MonitoringService);

            return GetServiceStatus(monitoringService, sname);
        }
        catch (Exception ex) {
            var logText = "Monitoring Service failed to fetch the service status, unknown error: " + ex.Message;

            _logger.LogError(ex, logText);

            return Task.Run(() =>
                new PartStatus {
                    IsPromoted = true,
                    Message = logText,
                    Count = 1,
                    Status = PartStatusCode.Unavailable
                });
        }
    }

    private Task<PartStatus> GetServiceStatus(Artifact service, string serviceName) {
        // The check has two outcomes. Alive gives a promoted Online part, and anything else,
        // including a failed request, gives a promoted Error part saying offline.
        var task = Task.Run(async () => {
            PartStatus partStatus;
            var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, service) { Timeout = 9 };

            var isAlive = await TryGetIsAlive(apiConnection);
            if (isAlive) {
                partStatus = new PartStatus {
                    Message = serviceName + " is now online", 
                    Status = PartStatusCode.Online, 
                    Count = 1, 
                    IsPromoted = true
                };
            }
            else {
                partStatus = new PartStatus {
                    Message = serviceName + " is now offline", 
                    Status = PartStatusCode.Error, 
                    Count = 1,
                    IsPromoted = true
                };
            }

            return partStatus;
        });

        return task;
    }

    /// <summary>
    /// Logs a warning with the exception type and message and returns false, so connection errors
    /// and timeouts read as offline instead of failing the status request.
    /// </summary>
    private async Task<bool> TryGetIsAlive(ApiConnectionManagerCore apiConnection) {
        try {
            return await apiConnection.IsAlive();
        }
        catch (Exception ex) {
            _logger.LogWarning(ex, "IsAlive check failed with {StatusController_TryGetIsAlive_ExceptionType}: {StatusController_TryGetIsAlive_ErrorMessage}",
                ex.GetType().Name, ex.Message);
            return false;
        }
    }

    #endregion
}
