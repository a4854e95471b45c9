using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.WebServices.Comparers;
using Gallerel.Agent.WebServices.Settings;

using Gallerel.Libraries.Agent.Abstractions;

using Gallerel.Libraries.Agent.Dtos.ApiCollection;

using Gallerel.Libraries.Agent.Settings;

using Gallerel.Libraries.SettingsProtection;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Agent.WebServices.Controllers;

/// <summary>
/// ConfigurationController.
/// </summary>
/// <seealso cref="Microsoft.AspNetCore.Mvc.ControllerBase" />
[ApiController]
public class ConfigurationController : ControllerBase
{
    private readonly ILogger<ConfigurationController> _logger;

    private readonly IRemoteConfigJsonService _remoteConfigJsonService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationController"/> class.
    /// </summary>
    /// <param name="logger">Logger to use for logging.</param>
    /// <param name="remoteConfigJsonService">Json Schema Provider</param>
    /// <param name="webHostEnvironment">WebHostEnvironment</param>
    public ConfigurationController(
         ILogger<ConfigurationController> logger,
         IRemoteConfigJsonService remoteConfigJsonService,
         IWebHostEnvironment webHostEnvironment)
    {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
    }

    /// <summary>
    /// Gets the remote configuration.
    /// </summary>
    /// <param name="versionModel">The version model.</param>
    /// <param name="webHostEnvironment">The web host environment.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    [HttpGet]
    [Route("configuration")]
    public ApiCollectionDto Get(
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment)
    {
        try
        {
            // A missing or unreadable settings file throws here. The catch copies only the inner
            // message into the new exception.
            var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            var collection = GetApiCollection(settings, version);

            return collection;
        }
        catch (Exception e)
        {
            throw new Exception($"Error while reading the configuration. Exception: {e.Message}");
        }
    }

    /// <summary>
    /// Saves the configuration.
    /// </summary>
    /// <param name="webHostEnvironment">The web host environment.</param>
    /// <param name="saveSettingsService">The save settings service.</param>
    /// <param name="versionModel">The version model.</param>
    /// <param name="serviceScopeFactory">The service scope factory.</param>
    /// <param name="settings">The settings to save. This should be a JSON string of the settings.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
        [FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory)
    {
        try
        {
            // Validate the configuration.
            if (!ValidateSettingsBeforeSaving(settings, out var validationErrors))
            {
                // Every collected error is returned, each wrapped as one item.
                return GetValidationBadRequest(validationErrors);
            }

            // Deserialized again because the validation copy is not kept. A null result was
            // already rejected during validation, and if ThrowIfNull does throw, the catch turns
            // it into a 500.
            var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            ArgumentNullException.ThrowIfNull(agentSettings);

            // Generate ConfigurationId GUI:s if missing for Web Services
            GenerateGuids(agentSettings);

            // Save
            await saveSettingsService.SaveAsync(agentSettings);

            // Get current settings
            var (settingsJson, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            return Ok(GetApiCollection(settingsJson, version));
        }
        catch (Exception e)
        {
            // Exception details go only to the log. The client gets a generic 500 body with no
            // items.
            _logger.LogError(e, "Error while saving the configuration");

            var errorResponse = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Error = new ErrorDto()
                    {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information."
                    },
                    Items = new List<ItemDto>()
                }
            };

            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Exports the configuration.
    /// </summary>
    /// <param name="versionModel">The version model.</param>
    /// <param name="webHostEnvironment">The web host environment.</param>
    /// <returns>A collection containing the configuration data and its version.</returns>
    /// <exception cref="System.Exception">Thrown when an error occurs while exporting the configuration.</exception>
    [HttpGet]
    [Route("exportconfiguration")]
    public ApiCollectionDto ExportConfiguration(
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment)
    {
        try
        {
            // Unlike Get, the export returns the raw settings string as item data, without the
            // schema.
            var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            // Create an ApiCollection containing the configuration data and the version
            var collection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Version = version,
                    Items = new()
                    {
                        new() // Add new ItemDto to the collection
                        {
                            Data = settings
                        }
                    }
                }
            };

            return collection;
        }
        catch (Exception e)
        {
            throw new Exception($"Error while exporting the configuration. Exception: {e.Message}");
        }
    }

    /// <summary>
    /// Validates the settings before saving.
    /// </summary>
    /// <param name="settings">The settings JSON.</param>
    /// <param name="errors">The list of validation errors.</param>
    /// <returns>True if valid, otherwise false.</returns>
    private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors)
    {
        errors = [];
        try
        {
            var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);

            // The JSON literal null, or a missing Settings or Monitoring object, ends validation
            // at once. Malformed JSON throws instead and is reported by the catch below.
            if (agentSettings?.Settings?.Monitoring == null)
            {
                errors.Add(new ErrorDto()
                {
                    Code = "SETTINGS-001",
                    Title = "Configuration error",
                    Message = "Invalid settings structure."
                });
                return false;
            }

            var monitoringIntervalInSeconds = agentSettings.Settings.Monitoring.IntervalInSeconds;

            var monitoring = agentSettings.Settings.Monitoring;

            // Missing lists are treated as empty, so a configuration with neither list passes
            // these checks.
            var applications = monitoring.Applications ?? new List<Application>();
            var webServices = monitoring.WebServices ?? new List<WebServiceConfiguration>();

            var hasDuplicates = false;

            // Check that all web services have a valid application if they are spread over applications
            if (webServices.Count > 0 && applications.Count == 0)
            {
                errors.Add(new ErrorDto()
                {
                    Code = "APP-001",
                    Title = "Configuration error",
                    Message =
                        "There are no Application entries defined. You must associate all configurations with an Application. Then, add one or more Applications and retry the save operation."
                });

                return false;
            }

            // Check that all Applications have unique names and ids
            if (applications.Count > 0)
            {
                // Check for duplicate Application names
                hasDuplicates = applications
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                if (hasDuplicates)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "APP-002",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names"
                    });
                }

                // Check for duplicate Application IDs
                hasDuplicates = applications
                    .Where(t => t.ApplicationId != 0)
                    .GroupBy(x => x.ApplicationId)
                    .Any(g => g.Count() > 1);

                if (hasDuplicates)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "APP-003",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids"
                    });
                }
            }

            var webServiceNameApplicationComparer = new WebServiceNameApplicationComparer();

            // Deferred query: it runs only when enumerated below, once for Any() and again for the
            // foreach. Unlike the checks in the loop, it covers disabled web services too, and the
            // comparer decides what counts as the same Name and Application.
            var webServicesGroupedByNameApplication = webServices
                .GroupBy(ws => ws, webServiceNameApplicationComparer)
                .Where(wsg => wsg.Count() > 1);

            // Validate Web Services before saving.
            foreach (var ws in webServices.Where(x => x.Enabled))
            {
                // Check that ApplicationId is set to an existing Application
                if (ws.ApplicationId.HasValue && ws.ApplicationId != 0 &&
                    !applications.Any(a => a.ApplicationId == ws.ApplicationId))
                {
                    errors.Add(new ErrorDto()
                    {
                        Title = "Missing application",
                        Message = $"The Web Service with Name: '{ws.Name}' has an Application ID set to '{ws.ApplicationId}' but there is no Application with this ID."
                    });
                }

                try
                {
                    // Just try to create an instance of the WebRequest, it will throw an exception if the URI is invalid.
                    var dummy = WebRequest.Create(ws.Uri);
                }
                catch (Exception e)
                {
                    errors.Add(new ErrorDto()
                    {
                        Title = "URI is invalid",
                        Message = $"The URI '{ws.Uri}' for Web Service with Name: '{ws.Name}' is invalid. '{e.Message}'."
                    });
                }

                // Request, QueryParams and Headers are dereferenced without null checks, so a
                // missing one throws into the outer catch and ends validation with
                // VALIDATION-ERROR.
                if (ws.Request.QueryParams.Count > 0)
                {
                    // hasDuplicates is reused across checks and is assigned before each read.
                    // Unnamed parameters are ignored, as with Applications.
                    hasDuplicates = ws.Request.QueryParams
                       .Where(t => !string.IsNullOrEmpty(t.Name))
                       .GroupBy(x => x.Name)
                       .Any(g => g.Count() > 1);

                    if (hasDuplicates)
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "APP-004",
                            Title = "Duplicate error",
                            Message = $"Duplicate Query Parameters are not allowed in Web Service: '{ws.Name}'."
                        });
                    }

                    // Check that all IsDateTime Query Params are valid
                    foreach (var param in ws.Request.QueryParams)
                    {
                        // A local-time date parameter needs a time zone to be resolved. The three
                        // date checks run independently, so an empty value can produce APP-006 and
                        // APP-007 for the same parameter.
                        if (param.IsDateTime && !param.IsUTC && string.IsNullOrWhiteSpace(param.TimeZoneId))
                        {
                            errors.Add(new ErrorDto()
                            {
                                Code = "APP-005",
                                Title = "Configuration error",
                                Message = $"The Query Param: '{param.Name}' in Web Service Configuration: '{ws.Name}' must have a TimeZone set."
                            });
                        }

                        if (param.IsDateTime && string.IsNullOrWhiteSpace(param.Value))
                        {
                            errors.Add(new ErrorDto()
                            {
                                Code = "APP-006",
                                Title = "Configuration error",
                                Message = $"The Query Param: '{param.Name}' in Web Service Configuration: '{ws.Name}' must have a value set."
                            });
                        }

                        if (param.IsDateTime)
                        {
                            try
                            {
                                // Parsed only to see whether it throws; the result is discarded
                                // and a failure becomes APP-007.
                                var dummy = DateTimeGenerator.Parse(param.Value, param.IsUTC, param.Format, param.TimeZoneId);
                            }
                            catch (Exception e)
                            {
                                errors.Add(new ErrorDto()
                                {
                                    Code = "APP-007",
                                    Title = "Configuration error",
                                    Message = $"The Value is not supported for The Query Param: '{param.Name}' in Web Service Configuration: '{ws.Name}'. Please review the documentation to learn about valid syntax. Error: '{e.Message}'"
                                });
                            }
                        }
                    }
                }

                // Check for duplicate Request headers
                if (ws.Request.Headers.Count > 0)
                {
                    // Header names compare case-sensitively here, so "Accept" and "accept" do not
                    // count as duplicates.
                    hasDuplicates = ws.Request.Headers
                        .Where(t => !string.IsNullOrEmpty(t.Name))
                        .GroupBy(x => x.Name)
                        .Any(g => g.Count() > 1);

                    if (hasDuplicates)
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "APP-010",
                            Title = "Duplicate error",
                            Message = $"Duplicate Headers are not allowed in Web Service: '{ws.Name}'."
                        });
                    }
                }

                // Check that the Web Service polling interval is not less than the global polling interval
                if (ws.PollingInterval > 0 && monitoringIntervalInSeconds > 0)
                {
                    if (ws.PollingInterval < monitoringIntervalInSeconds)
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "APP-INVALID-004",
                            Title = "Invalid Source Polling Interval",
                            Message = $"Web Service config name: '{ws.Name}' , polling interval: ({ws.PollingInterval}) cannot be less than the global polling interval: ({monitoringIntervalInSeconds})."
                        });
                    }
                }
            }

            // Each group's Key is its first element, so the message shows that entry's Name and
            // ApplicationId. Returning false here still hands back every error collected above.
            if (webServicesGroupedByNameApplication.Any())
            {
                foreach (var wsg in webServicesGroupedByNameApplication)
                {
                    var ws = wsg.Key;

                    errors.Add(new ErrorDto()
                    {
                        Title = "Name and Application must be unique",
                        Message = $"Web Services are unique by Name and Application there are one or more Web Services with Name: '{ws.Name}' and ApplicationId: '{ws.ApplicationId}'."
                    });
                }

                return false;
            }

            // True only when no check above added an error.
            return errors.Count == 0;
        }
        catch (Exception e)
        {
            errors.Add(new ErrorDto()
            {
                Code = "VALIDATION-ERROR",
                Title = "Validation error",
                Message = $"An error occurred during validation: {e.Message}"
            });
            return false;
        }
    }

    /// <summary>
    /// Gets the settings and version.
    /// </summary>
    /// <param name="versionModel">The version model.</param>
    /// <param name="webHostEnvironment">The web host environment.</param>
    /// <returns>A tuple containing the settings JSON and version.</returns>
    private (string settingsJson, string version) GetSettingsAndVersion(
        IOptionsSnapshot<VersionSettingsModel> versionModel,
        IWebHostEnvironment webHostEnvironment)
    {
        // The settings file is resolved relative to the content root, not the working directory.
        var settingsFilePath = Path.Combine(webHostEnvironment.ContentRootPath,
            SettingFileName.Value);

        var settingsJson = System.IO.File.ReadAllText(settingsFilePath);

        var version = GetVersion(versionModel.Value);

        return (settingsJson, version);
    }

    /// <summary>
    /// Gets the version from the version model.
    /// </summary>
    /// <param name="versionModel">The version model.</param>
    /// <returns>The version string.</returns>
    private string GetVersion(
        VersionSettingsModel versionModel)
    {
        return versionModel.Version;
    }

    /// <summary>
    /// Retrieves an API collection DTO based on the agent settings and version.
    /// </summary>
    /// <param name="agentSettings">The agent settings in string format.</param>
    /// <param name="version">The version of the API collection.</param>
    /// <returns>The API collection DTO.</returns>
    private ApiCollectionDto GetApiCollection(
        string agentSettings,
        string version)
    {
        // The schema is fetched on every call and returned beside the settings string, which is
        // passed through unparsed.
        var schema = _remoteConfigJsonService.GetSchema();

        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = version,
                Items =
                [
                    new ItemDto
                    {
                        Data = new RemoteConfigurationDto
                        {
                            Settings = agentSettings,
                            Schema = schema
                        }
                    }
                ]
            }
        };
    }

    /// <summary>
    /// Builds a ValidationBadRequest ActionResult that matches the ApiCollectionDto structure.
    /// </summary>
    private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto> errors)
    {
        var errorResponse = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Error = new ErrorDto()
                {
                    Code = "400",
                    Title = "Configuration Error",
                    Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                },
                Items = new List<ItemDto>() // Wrap each error in an ItemDto
            }
        };

        // A null list yields a 400 with an empty item list.
        foreach (var error in errors ?? [])
        {
            errorResponse.Collection.Items.Add(new ItemDto()
            {
                Data = error
            });
        }

        return BadRequest(errorResponse);
    }

    /// <summary>
    /// Iterates over all web service configurations and generates a new GUID if the ID is empty.
    /// </summary>
    /// <param name="agentSettings">The agent settings to process.</param>
    private static void GenerateGuids(SettingsRoot agentSettings)
    {
        foreach (var ws in agentSettings.Settings.Monitoring.WebServices ?? [])
        {
            // Guid.Empty marks a web service that has not been given an ID yet.
            if (ws.ConfigurationId == Guid.Empty)
            {
                ws.ConfigurationId = Guid.NewGuid();
            }
        }
    }
}
