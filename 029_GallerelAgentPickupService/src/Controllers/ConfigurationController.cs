using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.CertificateStores;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Controllers;

/// <summary>
/// Api controller for the Configuration.
/// </summary>
[ApiController]
public class ConfigurationController(ILogger<ConfigurationController> logger, IRemoteConfigJsonService remoteConfigJsonService, IWebHostEnvironment webHostEnvironment) : ControllerBase
{
   private readonly ILogger<ConfigurationController> _logger = logger;
   private readonly IRemoteConfigJsonService _remoteConfigJsonService = remoteConfigJsonService;

   /// <summary>
   /// Get configuration of the agent.
   /// </summary>
   /// <returns>Configuration.</returns>
   /// <response code="200">Configuration retrieved successfully.</response>
   /// <response code="500">Server side error after retrieving the configuration.</response>
   [HttpGet]
   [Route("configuration")]
#pragma warning disable ASPDEPR006 // Type or member is obsolete
   public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
#pragma warning restore ASPDEPR006 // Type or member is obsolete
   {
      // Any failure is rethrown as a new exception that carries only the original message; no
      // error body is built here.
      _logger.LogDebug("GET /configuration endpoint called");
      try
      {
         // Get Settings
         var (settingsText, version) = this.GetSettingsAndVersion(versionModel, webHostEnvironment);

         // Construct the ApiCollection response
         var configurationDto = this.GetApiCollection(settingsText, version);

         _logger.LogDebug("Configuration retrieved successfully");

         return configurationDto;
      }
      catch (Exception ex)
      {
         throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
      }
   }

   /// <summary>
   /// Saves the configuration changes made to the agent.
   /// </summary>
   /// <param name="settings">The settings to be saved, typically in JSON format.</param>
   /// <param name="windowsCertificateStore">Backend service for certificates.</param>
   /// <param name="serviceScopeFactory">The IServiceScopeFactory to create scopes for backend services.</param>
   /// <param name="versionModel">Version data model</param>
   /// <param name="webHostEnvironment">Web host environment</param>
   /// <param name="cancellationToken">CancellationToken</param>
   /// <returns>An action result: 200 OK or 400 Bad Request.</returns>
   [HttpPut]
   [Route("saveconfiguration")]
#pragma warning disable ASPDEPR006 // Type or member is obsolete
   public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration([FromBody] string? settings,
                                                                       [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
                                                                       [FromServices] IServiceScopeFactory serviceScopeFactory,
                                                                       [FromServices] WindowsCertificateStore windowsCertificateStore,
                                                                       [FromServices] IWebHostEnvironment webHostEnvironment,
                                                                       CancellationToken cancellationToken)
#pragma warning restore ASPDEPR006 // Type or member is obsolete
   {
      this._logger.LogDebug("PUT /saveconfiguration endpoint called");
      try
      {
         this._logger.LogDebug("Validating settings before saving");

         // The body is bound as a single JSON string whose content is the settings JSON, so the
         // client sends the settings document encoded as a string literal. On false, agentSettings
         // is null and deserializationErrors holds the 400 body.
         var isDeserializationOk = ValidateDeserialization(settings ?? string.Empty, out SettingsRoot? agentSettings, out ApiCollectionDto? deserializationErrors);
         if (!isDeserializationOk)
         {
            return this.BadRequest(deserializationErrors);
         }

         // This runs before validation so that new sources sent with an empty ConfigurationId get
         // distinct IDs. Left empty, two new sources in one list would both hold Guid.Empty and be
         // reported as duplicate IDs. The generated IDs are part of what gets saved.
         GenerateGuids(agentSettings);

         // The certificate is created only after the fields validate, so a refused save leaves the
         // store as it was. Any non-null error object
         // leaves this action as HTTP 400, including the ones whose inner code reads "404" or
         // "500".
         var (validationErrors, certificateCreated) = await ValidateSettingsBeforeSaving(agentSettings, windowsCertificateStore);
         if (validationErrors is not null)
         {
            return this.BadRequest(validationErrors);
         }
         ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

         this._logger.LogDebug("Saving configuration settings");

         // Resolve scoped ISaveProtectedSettingsService from a new scope
         using (var scope = serviceScopeFactory.CreateScope())
         {
            var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            await saveSettingsService.SaveAsync(agentSettings);
         }

         // From here on the settings are already written. A failure or cancellation below still
         // ends in the 500 response, although the new settings stay saved.
         this._logger.LogDebug("Configuration saved successfully");

         // Re-crypt / re-encrypt of all data using new cert.
         if (certificateCreated == true)
         {
            this._logger.LogDebug("A new certificate was created for Secret Management. Data rotaion is needed");
            // Cancelling the request during this wait throws before any rotation runs, and the
            // outer catch turns that into the 500 response.
            await Task.Delay(1000, cancellationToken); // Give some time for file and certificate creation to propagate

            // A fresh scope, separate from the one used for saving, so rotation services are
            // resolved only after the save scope and its services have been disposed.
            using (var scope = serviceScopeFactory.CreateScope())
            {
               var dataRotationServices = scope.ServiceProvider.GetRequiredService<IEnumerable<IDataRotationService>>();
               foreach (var dataRotationService in dataRotationServices)
               {
                  // Each rotation service is isolated. A failure, including a cancellation, is
                  // logged, the loop moves on to the next service, and the request still succeeds.
                  try
                  {
                     var needsRotation = await dataRotationService.IsDataRotationNeededAsync(cancellationToken).ConfigureAwait(false);
                     if (needsRotation)
                     {
                        await dataRotationService.RotateDataAsync(cancellationToken).ConfigureAwait(false);
                     }
                  }
                  catch (Exception ex)
                  {
                     this._logger.LogError(ex, "An error occurred while rotating data.");
                  }
               }
            }
         }

         // Reload Settings
         var (settingsText, version) = this.GetSettingsAndVersion(versionModel, webHostEnvironment);

         // Construct the ApiCollection response
         return this.Ok(this.GetApiCollection(settingsText, version));
      }
      catch (Exception ex)
      {
         this._logger.LogError(ex, "Error while saving the configuration");

         // The body gives no exception detail; the details go only to the log entry written above.
         var apiCollectionDto = new ApiCollectionDto
         {
            Collection = new CollectionDto
            {
               Error = new ErrorDto
               {
                  Code = "500",
                  Title = "Error while saving the configuration",
                  Message = "Please review the diagnostic file for additional information."
               },
               Items = []
            }
         };

         return this.StatusCode(StatusCodes.Status500InternalServerError, apiCollectionDto);
      }
   }

   /// <summary>
   /// Generates a new GUID for the SourceConfigId of each configuration in the respective lists.
   /// </summary>
   /// <remarks>This method iterates through the lists of various propertys and assigns a new GUID 
   /// to the SourceConfigId  property of any configuration that has an empty GUID. The method is used to set the source configuration GUID.
   /// </remarks>
   /// <param name="agentSettings">Sources holding GUIDs</param>
   public static void GenerateGuids(SettingsRoot agentSettings)
   {
      // Every list must be non-null here, since Where throws on a null source.
      GenerateGuids(agentSettings.Settings.Logging.AnypointMQs);
      GenerateGuids(agentSettings.Settings.Logging.ActiveMQs);
      GenerateGuids(agentSettings.Settings.Logging.Amqps);
      GenerateGuids(agentSettings.Settings.Logging.ServiceBusQueues);
      GenerateGuids(agentSettings.Settings.Logging.EventHubs);
      GenerateGuids(agentSettings.Settings.Logging.Files);
      GenerateGuids(agentSettings.Settings.Logging.PostgreSqlServers);
      GenerateGuids(agentSettings.Settings.Logging.SqlServers);
      GenerateGuids(agentSettings.Settings.Logging.BlobContainers);
   }

   private static void GenerateGuids<T>(List<T> configurations) where T : LogSourceConfig
   {
      // Only empty IDs are replaced, so existing IDs stay stable across saves. A repeated
      // non-empty ID is left alone for the duplicate check to report.
      foreach (var config in configurations.Where(c => c.ConfigurationId == Guid.Empty))
      {
         config.ConfigurationId = Guid.NewGuid();
      }
   }

   /// <summary>
   /// Exports the configuration of the agent.
   /// </summary>
   /// <param name="versionModel">Version information.</param>
   /// <param name="webHostEnvironment">Web environment properties.</param>
   /// <returns>The exported configuration.</returns>
   /// <response code="200">OK. Configuration exported successfully.</response>
   /// <response code="500">Error. Errors with configuration exported.</response>
   [HttpGet]
   [Route("exportconfiguration")]
#pragma warning disable ASPDEPR006 // Type or member is obsolete
   public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
#pragma warning restore ASPDEPR006 // Type or member is obsolete
   {
      _logger.LogDebug("GET /exportconfiguration endpoint called");
      try
      {
         var (settingsText, version) = this.GetSettingsAndVersion(versionModel, webHostEnvironment);
         _logger.LogDebug("Configuration exported successfully");

         var createResponse = new ApiCollectionDto()
         {
            Collection = new CollectionDto()
            {
               Version = version,
               Items = [
                  new ItemDto()
                  {
                     Data = settingsText
                  }
               ]
            }
         };

         return createResponse;
      }
      catch (Exception ex)
      {
         throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}");
      }
   }

   /// <summary>
   /// Validates the deserialization of a settings JSON string into a <see cref="SettingsRoot"/> object.
   /// </summary>
   /// <remarks>If the deserialization fails, the method returns <see langword="false"/> and populates  <paramref name="deserializationErrors"/> with error details.</remarks>
   /// <param name="settings">The settings JSON string to be deserialized.</param>
   /// <param name="settingsRoot">When this method returns, contains the deserialized <see cref="SettingsRoot"/> object if deserialization
   /// succeeded; otherwise, contains <see langword="null"/> if deserialization failed.</param>
   /// <param name="deserializationErrors">When this method returns, contains an <see cref="ApiCollectionDto"/> with error details if deserialization
   /// failed; otherwise, contains default if deserialization succeeded.</param>
   /// <returns><see langword="true"/> if deserialization succeeded; otherwise, <see langword="false"/>.</returns>
   private static bool ValidateDeserialization(string settings, [NotNullWhen(true)] out SettingsRoot? settingsRoot, [NotNullWhen(false)] out ApiCollectionDto? deserializationErrors)
   {
      SettingsRoot? root;
      try
      {
         // Default options apply: property names match case-sensitively and unknown properties are
         // ignored. Settings text consisting of just the JSON literal null yields a null root and
         // is reported like invalid JSON.
         root = JsonSerializer.Deserialize<SettingsRoot>(settings);
      }
      catch (JsonException)
      {
         root = null;
      }
      settingsRoot = root;

      deserializationErrors = null;
      if (settingsRoot is null)
      {
         deserializationErrors = new ApiCollectionDto
         {
            Collection = new CollectionDto
            {
               Error = new ErrorDto
               {
                  Code = "400",
                  Title = "Invalid settings",
                  Message = "The provided settings are not valid JSON."
               }
            }
         };
         return false;
      }
      return true;
   }

   /// <summary>
   /// Validates the provided settings before saving and ensures required certificates are available or creates new ones.
   /// </summary>
   /// <param name="settingsRoot">The settings configuration to be validated.</param>
   /// <param name="windowsCertificateStore">Service for providing certificates.</param>
   /// <returns>Validation errors is a collection of errors. CertificateCreated is true, if a new certificate was created.</returns>
   private async Task<(ApiCollectionDto?, bool)> ValidateSettingsBeforeSaving(SettingsRoot? settingsRoot, WindowsCertificateStore windowsCertificateStore)
   {
      var certificateCreated = false;
      if (settingsRoot is null)
      {
         return (null, false);
      }
      try
      {
         if (settingsRoot.SecretManagement.AutoGenerateCertificate == false && settingsRoot.SecretManagement.DefaultCertificateStoreId == @"WindowsCertificateStore")
         {
            try
            {
               // Try to get the certificate, will throw if not found. Uses the configured context setting.
               await windowsCertificateStore.GetEncryptionCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
            }
            catch (NoCertificateFoundException ex)
            {
               this._logger.LogError(ex, "No certificate found in Windows Certificate Store for Secret Management. Please ensure a valid certificate is available.");
               // Returns at once, so none of the field checks below run and the client sees only
               // this error.
               return (new ApiCollectionDto
               {
                  Collection = new CollectionDto
                  {
                     Error = new ErrorDto
                     {
                        Code = "404",
                        Title = "Certificate Not Found",
                        Message = "No valid certificate found in the Windows Certificate Store for Secret Management."
                     }
                  }
               }, certificateCreated);
            }
         }

         var errors = new List<ErrorDto>();

         // 1) Environment
         if (string.IsNullOrWhiteSpace(settingsRoot.Environment))
            errors.Add(new ErrorDto { Code = "SET-001", Title = "Missing Environment", Message = "Environment is required." });

         // 2) Log pipeline settings
         var logPipelineConfiguration = settingsRoot.Settings.Logging.LogPipelinesConfiguration;
         // Accepts 1 to 50,000 inclusive, so 0 and 50,001 are rejected. A missing pipeline section
         // is not checked.
         if (logPipelineConfiguration is not null && (logPipelineConfiguration.MaxBatchSize < 1 || logPipelineConfiguration.MaxBatchSize > 50_000))
         {
            errors.Add(new ErrorDto
            {
               Code = "SET-002",
               Title = "Invalid MaxBatchSize",
               Message = $"MaxBatchSize must be between 1 and 50000 (current={settingsRoot.Settings.Logging.LogPipelinesConfiguration.MaxBatchSize})."
            });
         }

         // —Common checks per source type—
         ValidateSourceList(settingsRoot.Settings.Logging.AnypointMQs, "AnypointMQs", errors, cfg => cfg.ReplaceRules,
            extraChecks: cfg =>
            {
               // AnypoinMq specific: ClientSecret if UseConnectedApp
               if (cfg.UseConnectedApp && string.IsNullOrWhiteSpace(cfg.ClientSecret))
                  errors.Add(new ErrorDto
                  {
                     Code = "ANP-003",
                     Title = "Missing ClientSecret",
                     Message = $"Anypoint MQ '{cfg.ConfigurationId}' requires a ClientSecret when UseConnectedApp is checked."
                  });

               ValidateDestinationStates(cfg, "AnypointMQs", cfg.ConfigurationId.ToString(), errors);
            });

         ValidateSourceList(settingsRoot.Settings.Logging.ActiveMQs, "ActiveMQs", errors, c => c.ReplaceRules,
            extraChecks: cfg => { ValidateDestinationStates(cfg, "ActiveMQs", cfg.ConfigurationId.ToString(), errors); });

         ValidateSourceList(settingsRoot.Settings.Logging.Amqps, "AMQPs", errors, c => c.ReplaceRules,
            extraChecks: cfg => { ValidateDestinationStates(cfg, "AMQPs", cfg.ConfigurationId.ToString(), errors); });

         ValidateSourceList(settingsRoot.Settings.Logging.BlobContainers, "BlobContainers", errors, c => c.ReplaceRules,
            extraChecks: cfg =>
            {
               ValidateDestinationStates(cfg, "BlobContainers", cfg.ConfigurationId.ToString(), errors);
               ValidateAppRegistrationGuids(cfg.AppRegistration, "BlobContainer", cfg.ConfigurationId.ToString(), errors);
            });

         ValidateSourceList(settingsRoot.Settings.Logging.EventHubs, "EventHubs", errors, c => c.ReplaceRules,
            extraChecks: cfg =>
            {
               ValidateDestinationStates(cfg, "EventHubs", cfg.ConfigurationId.ToString(), errors);
               ValidateAppRegistrationGuids(cfg.AppRegistration, "EventHub", cfg.ConfigurationId.ToString(), errors);
               ValidateAppRegistrationGuids(cfg.StorageAppRegistration, "EventHub Storage", cfg.ConfigurationId.ToString(), errors);
            });

         // The Files list is reported under the name "Folders", so its codes read FOLDERS-001 and
         // so on.
         ValidateSourceList(settingsRoot.Settings.Logging.Files, "Folders", errors, c => c.ReplaceRules,
            extraChecks: cfg => { ValidateDestinationStates(cfg, "Folders", cfg.ConfigurationId.ToString(), errors); });

         ValidateSourceList(settingsRoot.Settings.Logging.PostgreSqlServers, "PostgreSQLs", errors, c => c.ReplaceRules,
            extraChecks: cfg => { ValidateDestinationStates(cfg, "PostgreSQLs", cfg.ConfigurationId.ToString(), errors); });

         ValidateSourceList(settingsRoot.Settings.Logging.ServiceBusQueues, "ServiceBusQueues", errors, c => c.ReplaceRules,
            extraChecks: cfg =>
            {
               ValidateDestinationStates(cfg, "ServiceBusQueues", cfg.ConfigurationId.ToString(), errors);
               ValidateAppRegistrationGuids(cfg.AppRegistration, "ServiceBusQueue", cfg.ConfigurationId.ToString(), errors);
            });

         ValidateSourceList(settingsRoot.Settings.Logging.SqlServers, "SqlServers", errors, c => c.ReplaceRules,
            extraChecks: cfg => { ValidateDestinationStates(cfg, "SqlServers", cfg.ConfigurationId.ToString(), errors); });

         if (errors.Count > 0)
         {
            // The version here is the executing assembly's file version, whereas successful
            // responses carry the version from VersionSettingsModel. Each collected error becomes
            // the Data of one item.
            var response = new CollectionDto
            {
               Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
               Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
               Error = new ErrorDto
               {
                  Code = "",
                  Title = "Validation failed",
                  Message = "Please correct the following errors and retry."
               },

               Items = [.. errors.Select(e => new ItemDto { Data = e })]
            };

            // certificateCreated is still false here, because creation only follows the field
            // checks.
            return (new ApiCollectionDto { Collection = response }, certificateCreated);
         }

         // Ensure Secret Management certificate exists.
         if (settingsRoot.SecretManagement.AutoGenerateCertificate == true && settingsRoot.SecretManagement.DefaultCertificateStoreId == @"WindowsCertificateStore")
         {
            // The subject is fixed before the lookup, so lookup and creation both use it, and the
            // saved settings carry it whatever subject the client sent.
            settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore.Subject = "CN=Gallerel-AutoGenerated-SecretManagement-Agent-PickupService";
            try
            {
               // Try to get the certificate, will throw if not found. Uses the configured context setting.
               await windowsCertificateStore.GetEncryptionCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
            }
            catch (NoCertificateFoundException)
            {
               // Try to create a new certificate. Uses the configured context setting.
               this._logger.LogDebug("No certificate found in Windows Certificate Store for Secret Management. A new certificate will be created.");
               // Only NoCertificateFoundException leads to creation. Any other failure from the
               // lookup reaches the outer catch and comes back as a validation error coded "500".
               await windowsCertificateStore.CreateNewCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
               certificateCreated = true;

               this._logger.LogDebug("New certificate created for Secret Management");
            }
         }
      }
      catch (Exception ex)
      {
         this._logger.LogError(ex, "Error while validating settings before saving");

         // propagate it back to the caller
         return (new ApiCollectionDto
         {
            Collection = new CollectionDto
            {
               Error = new ErrorDto
               {
                  Code = "500",
                  Title = "Validation Error",
                  Message = "An error occurred while validating the settings: " + ex.Message
               }
            }
         }, certificateCreated);
      }


      // A null error object is what the caller treats as valid settings.
      return (null, certificateCreated);
   }

   /// <summary>
   /// TenantId and ClientId are checked only when the registration is in use. An empty or
   /// whitespace value passes; only a non-empty value that does not parse as a GUID is reported.
   /// sourceName is singular here, unlike the list names used elsewhere.
   /// </summary>
   private static void ValidateAppRegistrationGuids(AppRegistrationConfiguration appRegistration, string sourceName, string configurationId, List<ErrorDto> errors)
   {
      if (!appRegistration.UseAppRegistration)
         return;

      if (!string.IsNullOrWhiteSpace(appRegistration.TenantId) && !Guid.TryParse(appRegistration.TenantId, out _))
      {
         errors.Add(new ErrorDto
         {
            Code = "APP-001",
            Title = "Invalid TenantId",
            Message = $"{sourceName} '{configurationId}' has an invalid TenantId. It must be a valid GUID."
         });
      }

      if (!string.IsNullOrWhiteSpace(appRegistration.ClientId) && !Guid.TryParse(appRegistration.ClientId, out _))
      {
         errors.Add(new ErrorDto
         {
            Code = "APP-002",
            Title = "Invalid ClientId",
            Message = $"{sourceName} '{configurationId}' has an invalid ClientId. It must be a valid GUID."
         });
      }
   }

   private static Action<T> ValidateLoggingSection<T>(List<ErrorDto> errors) where T : class
   {
      return cfg =>
      {
         dynamic logAPI = cfg;
         if (!logAPI.UseConfigurationDatabase && !logAPI.LogAPI.UseLogApiUrl)
         {
            errors.Add(new ErrorDto
            {
               Code = "ERR-004",
               Title = "Logging Info Missing",
               Message = "Select an option from Destination tab to Log Data."
            });
         }
      };
   }

   /// <summary>
   /// Validates destination and its properties.
   /// </summary>
   /// <typeparam name="T">Log Source item.</typeparam>
   /// <param name="cfg">Config to validate</param>
   /// <param name="sourceName">Name of the item to be validated.</param>
   /// <param name="configurationId">Configuration Id of the item to be validated.</param>
   /// <param name="errors">List of error to add to.</param>
   public static void ValidateDestinationStates<T>(T cfg, string sourceName, string configurationId, List<ErrorDto> errors) where T : LogSourceConfig
   {
      // 1) At least one destination must be ON
      if (!cfg.UseConfigurationDatabase && !cfg.LogAPI.UseLogApiUrl)
      {
         // When neither destination is on, only this error is reported and the field checks below
         // are skipped. When both are on, each one is checked independently.
         errors.Add(new ErrorDto
         {
            Code = "DEST-001",
            Title = "Logging Destination Missing",
            Message = $"{sourceName} '{configurationId}' must have either 'Use Log API' or 'Use Configuration DB' selected."
         });
         return;
      }

      // 2) Only validate the Log API fields if it’s enabled...
      if (cfg.LogAPI.UseLogApiUrl)
      {
         if (string.IsNullOrWhiteSpace(cfg.LogAPI.LogApiBaseUrl))
         {
            errors.Add(new ErrorDto
            {
               Code = "DEST-002",
               Title = "Log API Base URL Missing",
               Message = $"{sourceName} '{configurationId}' has 'Use Log API' enabled but 'Log API Base URL' is empty."
            });
         }

         // Credentials are only required when the Log API is protected.
         if (cfg.LogAPI.LogApiIsProtected)
         {
            if (string.IsNullOrWhiteSpace(cfg.LogAPI.ClientId))
            {
               errors.Add(new ErrorDto
               {
                  Code = "DEST-003",
                  Title = "Client ID Missing",
                  Message = $"{sourceName} '{configurationId}' has protected Log API enabled but 'Client ID' is empty."
               });
            }

            if (string.IsNullOrWhiteSpace(cfg.LogAPI.ClientSecret))
            {
               errors.Add(new ErrorDto
               {
                  Code = "DEST-004",
                  Title = "Client Secret Missing",
                  Message = $"{sourceName} '{configurationId}' has protected Log API enabled but 'Client Secret' is empty."
               });
            }
         }
      }

      // 3) Only validate the DB connection if it’s enabled...
      if (cfg.UseConfigurationDatabase)
      {
         if (string.IsNullOrWhiteSpace(cfg.ConfigurationDatabaseConnectionString))
         {
            errors.Add(new ErrorDto
            {
               Code = "DEST-005",
               Title = "Config DB Connection String Missing",
               Message = $"{sourceName} '{configurationId}' has 'Use Configuration DB' enabled but 'Config DB Connection String' is empty."
            });
         }
      }
   }

#pragma warning disable ASPDEPR006 // Type or member is obsolete
   /// <summary>
   /// Reads the whole file synchronously from the content root on every call. A missing file
   /// throws: Get and ExportConfiguration rethrow it wrapped, and SaveConfiguration turns it into
   /// its 500 response. The version comes from an options snapshot, which is resolved per request.
   /// </summary>
   private (string, string) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment)
#pragma warning restore ASPDEPR006 // Type or member is obsolete
   {
      // Get full path
      var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

      _logger.LogDebug("Reading configuration from file: {FilePath}", settingsPath);

      // Read local settings file
      var settingsText = System.IO.File.ReadAllText(settingsPath);
      var version = this.GetVersion(versionModel.Value);

      return (settingsText, version);
   }

   private string GetVersion(VersionSettingsModel versionModel)
   {
      // Return the version from settings.
      return versionModel.Version;
   }

   /// <summary>
   /// Constructs an <see cref="ApiCollectionDto"/> containing the specified agent settings, schema, and version information.
   /// </summary>
   /// <param name="agentSettings">The agent's settings</param>
   /// <param name="version">The version information to include in the collection's metadata.</param>
   /// <returns>An <see cref="ApiCollectionDto"/> object that encapsulates the provided settings, schema, and version details.</returns>
   private ApiCollectionDto GetApiCollection(string agentSettings, string version)
   {
      var apiCollectionDto = new ApiCollectionDto
      {
         Collection = new CollectionDto
         {
            Version = version,
            Items =
           [
               new ItemDto
               {
                  // Settings holds the raw file text, unparsed. The export endpoint returns the
                  // same text directly as Data, without the schema wrapper.
                  Data = new RemoteConfigurationDto
                  {
                     Settings = agentSettings,
                     Schema  = _remoteConfigJsonService.GetSchema()
                  }
               }
           ]
         }
      };

      return apiCollectionDto;
   }

   /// <summary>
   /// Duplicate checks run over the whole list first, then each item is checked in order, with idx
   /// in messages counted from 1. Codes are prefixed by the upper-cased list name: a duplicate ID
   /// ends in -001 and a duplicate DisplayName in -002, for example SQLSERVERS-001.
   /// </summary>
   private static void ValidateSourceList<T>(List<T> list, string listName, List<ErrorDto> errors, Func<T, IReadOnlyList<ReplaceRule>?> rulesSel, Action<T>? extraChecks = null) where T : LogSourceConfig
   {
      FindPropertyDuplicates(list, listName, errors, config => config.ConfigurationId.ToString(), "ID", "001");
      FindPropertyDuplicates(list, listName, errors, config => config.DisplayName.ToString(), "DisplayName", "002");

      var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      var idx = 0;

      foreach (var cfg in list)
      {
         idx++;

         var id = cfg.ConfigurationId.ToString();

         // basic
         if (!Guid.TryParse(id, out var guid))
         {
            errors.Add(new ErrorDto
            {
               Code = $"{listName.ToUpper()}-002",
               Title = "Invalid ID",
               Message = $"Item #{idx} in {listName} has invalid GUID SourceConfigId: '{id}'."
            });
         }
         else
         {
            seenIds.Add(id);
         }

         // replace rules
         var rules = rulesSel(cfg);
         ValidateReplaceRules(rules, listName, id, errors);

         // callback for any other unique checks
         extraChecks?.Invoke(cfg);
      }
   }

   /// <summary>
   /// Check all replace rules.
   /// </summary>
   /// <param name="rules">Replace rule</param>
   /// <param name="listName">List of replace rules</param>
   /// <param name="id">Identity</param>
   /// <param name="errors">List of errors to add to</param>
   public static void ValidateReplaceRules(IReadOnlyList<ReplaceRule>? rules, string listName, string id, List<ErrorDto> errors)
   {
      // A null rule list is allowed and produces no errors. n counts from 1, so a bad pattern in
      // the third rule of SqlServers gives code SQLSERVERS-RX3, and a missing name gives
      // SQLSERVERS-R3.
      if (rules is null)
         return;

      for (int i = 0; i < rules.Count; i++)
      {
         var r = rules[i];
         var n = i + 1;

         if (string.IsNullOrWhiteSpace(r.Name))
         {
            errors.Add(new ErrorDto
            {
               Code = $"{listName.ToUpper()}-R{n}",
               Title = "Missing rule Name",
               Message = $"ReplaceRule #{n} in {listName} '{id}' has no Name."
            });
         }

         // Validate the regex
         try { _ = new Regex(r.Pattern); }
         catch (Exception ex)
         {
            // The pattern is only compiled to check its syntax, with default options. A null
            // pattern also throws in the constructor and is reported here as an invalid regex.
            errors.Add(new ErrorDto
            {
               Code = $"{listName.ToUpper()}-RX{n}",
               Title = "Invalid regex",
               Message = $"ReplaceRule #{n} in {listName} '{id}' has bad Pattern: {ex.Message}"
            });
         }
      }
   }

   /// <summary>
   /// Comparison is exact and case-sensitive, so "Orders" and "orders" are not duplicates. Null
   /// keys are skipped. Each duplicated value is reported once however often it appears; for
   /// example, an ID present three times yields one error.
   /// </summary>
   private static void FindPropertyDuplicates<T>(List<T> configurations, string listName, List<ErrorDto> errors, Func<T, string?> Selector, string propertyName, string errorNumber)
   {
      var propertyDup = configurations
        .Select(Selector).Where(id => id is not null)
        .GroupBy(id => id)
        .Where(g => g.Count() > 1)
        .Select(g => g.Key);

      foreach (string id in propertyDup)
         errors.Add(new ErrorDto
         {
            Code = $"{listName.ToUpper()}-{errorNumber}",
            Title = $"Duplicate {propertyName}",
            Message = $"The {propertyName} '{id}' appears multiple times in {listName}."
         });
   }
}
