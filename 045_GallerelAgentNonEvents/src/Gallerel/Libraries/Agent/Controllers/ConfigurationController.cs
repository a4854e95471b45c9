/*
 * Serves the agent settings over HTTP: it reads the stored settings file, validates and saves an
 * edited version, and exports the settings object held by the service container. Successful
 * responses wrap one item in an ApiCollectionDto whose Collection carries the version from
 * VersionSettingsModel. Rejections set Collection.Error instead. Get returns the file text
 * untouched. SaveConfiguration returns the settings object re-serialized after the validation
 * service has adjusted it, and both pair the settings with the schema from
 * IRemoteConfigJsonService. Saving runs in a fixed order: parse, validate, log advisories, name
 * partial intervals, deduplicate configuration IDs, then persist.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
public class ConfigurationController : ControllerBase
{
    private readonly ILogger<ConfigurationController> _logger;
    private readonly IRemoteConfigJsonService _remoteConfigJsonService;
    private readonly ISettingsValidationService _validationService;
    private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public ConfigurationController(
        ILogger<ConfigurationController> logger,
        IRemoteConfigJsonService remoteConfigJsonService,
        SettingsProtection.ISaveProtectedSettingsService settingsProtectionService,
        ISettingsValidationService validationService)
    {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
        _validationService = validationService;
    }

    [HttpGet]
    [Route("configuration")]
    public Dtos.ApiCollection.ApiCollectionDto Get([FromServices] IOptionsSnapshot<Settings.VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
    {
        // Returns the settings file exactly as it is stored under the content root, so its layout
        // and key order reach the client unchanged. Any read failure is rethrown as a plain
        // Exception whose message ends with the original message.
        try
        {
            // Read the SettingsFile content
            var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingsProtection.SettingFileName.Value);
            var gallerelAgentSettings = System.IO.File.ReadAllText(settingsPath);

            var version = GetVersion(versionModel.Value);

            var apiCollection = GetApiCollection(gallerelAgentSettings, version);

            return apiCollection;
        }
        catch (Exception ex)
        {
            throw new Exception("Error while reading the configuration. Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Every rejection that happens before validation succeeds returns 400 through
    /// GetValidationBadRequest. A 500 comes only from exceptions raised in the try block that
    /// starts at validation.
    /// </summary>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<Dtos.ApiCollection.ApiCollectionDto>> SaveConfiguration(
        [FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] SettingsProtection.ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<Settings.VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory)
    {
        SettingsProtection.SettingsRoot? agentSettings;
        try
        {
            // Default serializer options are used here, so property names must match
            // SettingsRoot's casing exactly. Empty or truncated text throws JsonException.
            agentSettings = JsonSerializer.Deserialize<SettingsProtection.SettingsRoot>(settings);
        }
        catch (JsonException jsonException)
        {
            // The exception's Path shows where parsing stopped, in both the log and the client
            // message. It can be null, which is why the message has two forms.
            _logger.LogWarning(jsonException, "Rejected malformed configuration JSON at path {Path}", jsonException.Path);
            return GetValidationBadRequest(new List<Dtos.ApiCollection.ErrorDto>
            {
                new Dtos.ApiCollection.ErrorDto
                {
                    Code = "NE-INVALID-JSON",
                    Title = "Malformed configuration",
                    Message = jsonException.Path is null
                        ? "The configuration could not be parsed as valid JSON."
                        : $"The configuration could not be parsed as valid JSON (near '{jsonException.Path}')."
                }
            });
        }
        // A body holding the JSON literal null parses without error but yields null, so it gets
        // the same rejection as malformed text.
        if (agentSettings is null)
        {
            return GetValidationBadRequest(new List<Dtos.ApiCollection.ErrorDto>
            {
                new Dtos.ApiCollection.ErrorDto
                {
                    Code = "NE-INVALID-JSON",
                    Title = "Malformed configuration",
                    Message = "The configuration could not be parsed as valid JSON."
                }
            });
        }
        try
        {
            // Validate the configuration before saving
            var validationErrors = _validationService.Validate(agentSettings);
            // Blocking errors return before any adjustment or save, so nothing is written for a
            // rejected configuration.
            if (validationErrors.Count > 0)
            {
                return GetValidationBadRequest(validationErrors);
            }

            // Non-blocking advisories (such as event log sources that do not exist at the time
            // of save) are surfaced in the log but never block the save.
            foreach (var advisory in _validationService.GetAdvisories(agentSettings))
            {
                _logger.LogWarning("Configuration accepted with an advisory. {Advisory}", advisory.ToString(" "));
            }

            // Generate partial interval names
            _validationService.GeneratePartialIntervalNames(agentSettings);

            // Fix duplicate configuration IDs across all configurations in the file
            _validationService.FixDuplicateConfigurationIds(agentSettings);

            // Save the configuration
            await saveSettingsService.SaveAsync(agentSettings);

            // The response is built from the in-memory object after interval-name generation and
            // ID deduplication, so it shows those adjustments rather than the exact text the
            // client sent.
            var version = GetVersion(versionModel.Value);
            var apiCollection = GetApiCollection(agentSettings, version);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // The exception detail goes only to the log. The 500 body carries a fixed message and
            // an empty item list.
            _logger.LogError(ex, "Error while saving the configuration");

            var apiCollection = new Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Dtos.ApiCollection.CollectionDto
                {
                    Error = new Dtos.ApiCollection.ErrorDto
                    {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information."
                    },
                    Items = new List<Dtos.ApiCollection.ItemDto>()
                }
            };

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    [HttpGet]
    [Route("exportconfiguration")]
    public Dtos.ApiCollection.ApiCollectionDto ExportConfiguration([FromServices] SettingsProtection.SettingsRoot agentSettings, [FromServices] IOptionsSnapshot<Settings.VersionSettingsModel> version)
    {
        try
        {
            // Serializes the SettingsRoot instance resolved from the service container rather than
            // reading the file. Unlike Get and SaveConfiguration, it puts the JSON string directly
            // into the item's Data with no schema.
            var json = JsonSerializer.Serialize(agentSettings, _jsonSerializerOptions);

            var apiCollection = new Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Dtos.ApiCollection.CollectionDto
                {
                    Version = version.Value.Version,
                    Items = [
                        new Dtos.ApiCollection.ItemDto
                        {
                            Data = json
                        }
                    ]
                }
            };

            return apiCollection;
        }
        catch (Exception ex)
        {
            throw new Exception("Error while exporting the configuration. Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the 400 response from a fixed top-level error in Collection.Error plus one item per
    /// validation error, each item's Data being that ErrorDto. Collection.Version is left unset
    /// here.
    /// </summary>
    private BadRequestObjectResult GetValidationBadRequest(List<Dtos.ApiCollection.ErrorDto> errors)
    {
        var apiCollection = new Dtos.ApiCollection.ApiCollectionDto
        {
            Collection = new Dtos.ApiCollection.CollectionDto
            {
                Error = new Dtos.ApiCollection.ErrorDto
                {
                    Code = "400",
                    Title = "Configuration Error",
                    Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                },
                Items = errors.Select(error => new Dtos.ApiCollection.ItemDto
                {
                    Data = error
                }).ToList()
            }
        };

        return BadRequest(apiCollection);
    }

    private string GetVersion(Settings.VersionSettingsModel versionModel)
    {
        return versionModel.Version;
    }

    /// <summary>
    /// Re-serializes the settings object with the indented options, so the returned Settings text
    /// may differ in layout from what was submitted.
    /// </summary>
    private Dtos.ApiCollection.ApiCollectionDto GetApiCollection(SettingsProtection.SettingsRoot agentSettings, string version)
    {
        var apiCollection = new Dtos.ApiCollection.ApiCollectionDto
        {
            Collection = new Dtos.ApiCollection.CollectionDto
            {
                Version = version,
                Items = [
                    new Dtos.ApiCollection.ItemDto
                    {
                        Data = new Dtos.ApiCollection.RemoteConfigurationDto
                        {
                            Settings = JsonSerializer.Serialize(agentSettings, _jsonSerializerOptions),
                            Schema = _remoteConfigJsonService.GetSchema()
                        }
                    }
                ]
            }
        };

        return apiCollection;
    }

    /// <summary>
    /// Passes the file text through as Settings without parsing it, so the client receives whatever
    /// the file holds, valid JSON or not.
    /// </summary>
    private Dtos.ApiCollection.ApiCollectionDto GetApiCollection(string agentSettings, string version)
    {
        var apiCollection = new Dtos.ApiCollection.ApiCollectionDto()
        {
            Collection = new Dtos.ApiCollection.CollectionDto()
            {
                Version = version,
                Items = [
                    new Dtos.ApiCollection.ItemDto()
                    {
                        Data = new Dtos.ApiCollection.RemoteConfigurationDto()
                        {
                            Settings = agentSettings,
                            Schema = _remoteConfigJsonService.GetSchema()
                        }
                    }
                ]
            }
        };

        return apiCollection;
    }
}
