/*
 * Serves the agent's settings file over HTTP: reading it with its schema, exporting it raw, and
 * saving a replacement. Every read goes through GetSettingsAndVersion, which takes the file text
 * straight from the content root and the version from the per-request options snapshot.
 * GetApiCollection then packs both, with the schema from IRemoteConfigJsonService, into a
 * single-item collection. Saving deserializes the body into SettingsRoot, hands it to
 * ISaveProtectedSettingsService, then reads the file back so the reply shows what was written
 * rather than what was sent.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
public class ConfigurationController(ILogger<ConfigurationController> logger, IRemoteConfigJsonService remoteConfigJsonService, IWebHostEnvironment webHostEnvironment) : ControllerBase
{
    private readonly ILogger<ConfigurationController> _logger = logger;
    /// <summary>
    /// Supplies the schema that GetApiCollection places beside the settings text.
    /// </summary>
    private readonly IRemoteConfigJsonService _remoteConfigJsonService = remoteConfigJsonService;

    /// <summary>
    /// Retrieves the current configuration settings together with the schema.
    /// </summary>
    /// <returns>Returns a DTO containing the current settings and schema.</returns>
    [HttpGet]
    [Route("configuration")]
    public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment)
    {
        try
        {
            // The settings come back as raw file text, not parsed JSON, so whatever is on disk is
            // returned unchanged.
            var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            return GetApiCollection(agentSettings, version);
        }
        catch (Exception ex)
        {
            // Any failure here, such as a missing file, becomes a plain Exception whose message
            // embeds the original message; nothing is logged on this path.
            throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves the provided configuration settings.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The request body is the appsettings.json file.
    /// </para>
    /// </remarks>
    /// <returns>Returns a DTO containing the updated settings and schema.</returns>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration([FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory)
    {
        try
        {
            var validSettings = await ValidateSettingsBeforeSaving(settings);

            // A non-null DTO from validation is the rejection body and goes back as 400 before
            // anything is deserialized or written.
            if (validSettings is { } apiCollectionDto)
            {
                return BadRequest(apiCollectionDto);
            }

            // Invalid JSON throws here and lands in the catch below as a 500; a body holding the
            // JSON literal null yields null and is stopped by the next line.
            var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);

            ArgumentNullException.ThrowIfNull(agentSettings, "agentSettings");

            await saveSettingsService.SaveAsync(agentSettings);

            // Reading back after the save means the response carries the file as SaveAsync left
            // it, not the submitted string.
            var (localSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            return Ok(GetApiCollection(localSettings, version));
        }
        catch (Exception ex)
        {
            // The exception detail goes only to the log; the client gets the fixed message below.
            _logger.LogError(ex, "Error while saving the configuration");

            // The error body mirrors the 500 status and carries an empty item list, so clients
            // reading Items still find a collection.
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

            return StatusCode(500, apiCollectionDto);
        }
    }

    /// <summary>
    /// Exports the current configuration settings.
    /// This method retrieves the current configuration settings from the settings file
    /// and returns them as a DTO.
    /// </summary>
    /// <returns>Returns a DTO containing the current settings.</returns>
    [HttpGet]
    [Route("exportconfiguration")]
    public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment)
    {
        try
        {
            var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items =
                    [
                        new ItemDto
                        {
                            // Unlike Get, the item's Data is the bare settings text with no schema
                            // attached.
                            Data = agentSettings
                        }
                    ]
                }
            };
        }
        catch (Exception ex)
        {
            throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}");
        }
    }

    #region Private

    private Task<ApiCollectionDto?> ValidateSettingsBeforeSaving(string settings)
    {
        return Task.FromResult<ApiCollectionDto?>(null);
    }

    private (string agentSettings, string version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel,
        IWebHostEnvironment webHostEnvironment)
    {
        // The file name comes from SettingFileName.Value joined to the content root, the same path
        // the background protection service reads; with a root of /app and a name of settings.json
        // the path would be /app/settings.json.
        var appSettingsJsonFilePath = Path.Combine(webHostEnvironment.ContentRootPath
            , SettingFileName.Value);
        var agentSettings = System.IO.File.ReadAllText(appSettingsJsonFilePath);
        // IOptionsSnapshot is recomputed per request scope, so the version reflects configuration
        // as of this request.
        var version = GetVersion(versionModel.Value);

        return (agentSettings, version);
    }

    private string GetVersion(VersionSettingsModel versionModel)
    {
        var version = versionModel.Version;
        return version;
    }

    private ApiCollectionDto GetApiCollection(string agentSettings, string version)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = version,
                Items =
                [
                    new ItemDto
                    {
                        // The schema is fetched on every call and sent alongside the settings
                        // string.
                        Data = new RemoteConfigurationDto
                        {
                            Settings = agentSettings,
                            Schema = _remoteConfigJsonService.GetSchema()
                        }
                    }
                ]
            }
        };
    }
    #endregion
}
