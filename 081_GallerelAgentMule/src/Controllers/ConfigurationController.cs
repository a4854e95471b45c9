/*
 * Serves the agent's settings file over HTTP. It reads the raw file text from the content root and
 * pairs it with the configured version, plus a JSON schema when read through the configuration
 * route. Saving takes the whole settings document as a JSON string and checks it with
 * ValidateSettingsBeforeSaving. It is then deserialized into SettingsRoot and handed to
 * ISaveProtectedSettingsService. After that the file is read again, so the reply reflects what is
 * stored. Read failures are rethrown as a plain Exception, while save failures become a 400
 * listing validation errors or a generic 500.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Mule.Controllers
{
    /// <summary>
    /// Each action carries its own absolute route ("configuration", "saveconfiguration",
    /// "exportconfiguration"), since the class has no route prefix.
    /// </summary>
    [ApiController]
    public class ConfigurationController : ControllerBase
    {
        private readonly ILogger<ConfigurationController> _logger;
        /// <summary>
        /// Supplies the schema that GetApiCollection attaches next to the settings text in each
        /// read and save response.
        /// </summary>
        private readonly IRemoteConfigJsonService _remoteConfigJsonService;

        public ConfigurationController(ILogger<ConfigurationController> logger,
            IRemoteConfigJsonService remoteConfigJsonService,
            IWebHostEnvironment webHostEnvironment)
        {
            _logger = logger;
            _remoteConfigJsonService = remoteConfigJsonService;
        }

        /// <summary>
        /// Returns the current settings file text together with the version and the schema. Any
        /// failure surfaces as an unhandled exception rather than a built ApiCollectionDto.
        /// </summary>
        [HttpGet]
        [Route("configuration")]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
            [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try
            {
                var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                var result = GetApiCollection(agentSettings, version);

                return result;
            }
            catch (Exception exception)
            {
                // Only the message of the caught exception is kept, for example a missing settings
                // file. The new Exception has no InnerException, so the original type and stack
                // trace are not carried along.
                throw new Exception(
                    $"Error while reading the configuration. Exception: {exception.Message}");
            }
        }

        /// <summary>
        /// The body is the full settings document as one JSON string, not an object. The same text
        /// is parsed twice: once by the validator and once for saving.
        /// </summary>
        [HttpPut]
        [Route("saveconfiguration")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
            [FromBody] string settings,
            [FromServices] IWebHostEnvironment webHostEnvironment,
            [FromServices] ISaveProtectedSettingsService saveSettingsService,
            [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
            [FromServices] IServiceScopeFactory serviceScopeFactory)
        {
            try
            {
                // Validate settings before saving
                if (!ValidateSettingsBeforeSaving(settings, out var validationErrors))
                {
                    // Each validation ErrorDto becomes the Data of one ItemDto. The client
                    // therefore gets the fixed VALIDATION_FAILED header plus one item per problem
                    // found.
                    var validationResult = new ApiCollectionDto
                    {
                        Collection = new CollectionDto
                        {
                            Error = new ErrorDto
                            {
                                Code = "VALIDATION_FAILED",
                                Title = "Configuration Validation Failed",
                                Message = "The configuration contains validation errors and cannot be saved."
                            },
                            Items = validationErrors.Select(e => new ItemDto { Data = e }).ToList()
                        }
                    };

                    return BadRequest(validationResult);
                }

                // Validation has already returned errors for malformed JSON, a JSON null or a
                // missing Monitoring section. Those cases never reach this deserialization.
                var agentSettings =
                    JsonSerializer.Deserialize<SettingsRoot>(settings);

                ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

                // An exception thrown while persisting falls into the catch block below and is
                // answered with status 500.
                await saveSettingsService.SaveAsync(agentSettings);

                // The file is read back from disk instead of echoing the request body, so the
                // response shows the stored content after the save.
                var (result, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                return Ok(GetApiCollection(result, version));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error while saving the configuration");

                // The full exception goes only to the log. The response carries a fixed message
                // and an empty item list, so exception text does not reach the caller.
                var result = new ApiCollectionDto
                    {
                        Collection =
                            new CollectionDto
                            {
                                Error = new ErrorDto
                                {
                                    Code = "500",
                                    Title = "Error while saving the configuration",
                                    Message = "Please review the diagnostic file for additional information."
                                },
                                Items = new List<ItemDto>()
                            }
                    }
                    ;

                return StatusCode(500, result);
            }
        }

        /// <summary>
        /// Unlike Get, the single item's Data is the raw settings text alone, without a schema or a
        /// RemoteConfigurationDto wrapper.
        /// </summary>
        [HttpGet]
        [Route("exportconfiguration")]
        public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
            [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try
            {
                var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                var settingsApiCollection = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Version = version,
                        Items = [new ItemDto { Data = agentSettings }]
                    }
                };

                return settingsApiCollection;
            }
            catch (Exception exception)
            {
                throw new Exception(
                    $"Error while exporting the configuration. Exception: {exception.Message}");
            }
        }

        private Task<ApiCollectionDto?> ValidateSettingsBeforeSaving(string settings)
        {
            return Task.FromResult<ApiCollectionDto?>(null);
        }

        /// <summary>
        /// Returns true only when no ErrorDto was collected. Every problem found is added before
        /// returning, so one call can report several. Duplicate-name checks cover all entries,
        /// enabled or not, while field checks run only on enabled entries. Example: two Mule 3.x
        /// entries named "A", one of them disabled, still give MULE3-DUPLICATE-001.
        /// </summary>
        private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors)
        {
            // The list is assigned first so the out parameter is set on every path, including the
            // catch block.
            errors = new List<ErrorDto>();

            try
            {
                // Malformed JSON throws here and is reported through the catch block as
                // VALIDATION-ERROR.
                var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);

                // The null-conditional chain covers three cases: a JSON null document, a missing
                // Settings section and a missing Monitoring section.
                if (agentSettings?.Settings?.Monitoring == null)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "SETTINGS-001",
                        Title = "Configuration error",
                        Message = "Invalid settings structure."
                    });
                    // Returns at once because none of the later checks can run without a
                    // Monitoring section.
                    return false;
                }

                var monitoring = agentSettings.Settings.Monitoring;

                // Validate Mule 3.x configurations
                if (monitoring.Mules != null && monitoring.Mules.Count > 0)
                {
                    // Null or empty names are skipped. Grouping uses default ordinal string
                    // equality, so "App" and "app" do not clash. Names made only of spaces still
                    // take part in this check.
                    var duplicateMule3Names = monitoring.Mules
                        .Where(t => !string.IsNullOrEmpty(t.Name))
                        .GroupBy(x => x.Name).Any(g => g.Count() > 1);

                    if (duplicateMule3Names)
                    {
                        errors.Add(new ErrorDto
                        {
                            Code = "MULE3-DUPLICATE-001",
                            Title = "Duplicate error",
                            Message = "Duplicates are not allowed. Make sure to set a unique name for each Mule 3.x configuration"
                        });
                    }

                    // Disabled entries skip the name and address checks, so they may be saved
                    // incomplete.
                    var enabledMules = monitoring.Mules.Where(x => x.Enabled).ToList();
                    foreach (var mule in enabledMules)
                    {
                        if (string.IsNullOrWhiteSpace(mule.Name))
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "MULE3-001",
                                Title = "Missing name",
                                Message = $"Mule 3.x configuration is missing a name."
                            });
                        }

                        if (string.IsNullOrWhiteSpace(mule.Address))
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "MULE3-002",
                                Title = "Missing address",
                                Message = $"Mule 3.x configuration '{mule.Name}' is missing an address."
                            });
                        }
                    }
                }

                // Validate Mule 4.x configurations
                if (monitoring.Mules4 != null && monitoring.Mules4.Count > 0)
                {
                    // Same duplicate rule as for Mule 3.x, applied to the Mule 4.x list on its
                    // own. A 3.x entry and a 4.x entry with the same name do not conflict.
                    var duplicateMule4Names = monitoring.Mules4
                        .Where(t => !string.IsNullOrEmpty(t.Name))
                        .GroupBy(x => x.Name).Any(g => g.Count() > 1);

                    if (duplicateMule4Names)
                    {
                        errors.Add(new ErrorDto
                        {
                            Code = "MULE4-DUPLICATE-001",
                            Title = "Duplicate error",
                            Message = "Duplicates are not allowed. Make sure to set a unique name for each Mule 4.x configuration"
                        });
                    }

                    var enabledMules4 = monitoring.Mules4.Where(x => x.Enabled).ToList();
                    foreach (var mule4 in enabledMules4)
                    {
                        if (string.IsNullOrWhiteSpace(mule4.Name))
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "MULE4-001",
                                Title = "Missing name",
                                Message = $"Mule 4.x configuration is missing a name."
                            });
                        }

                        if (string.IsNullOrWhiteSpace(mule4.OrganizationId))
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "MULE4-002",
                                Title = "Missing organization ID",
                                Message = $"Mule 4.x configuration '{mule4.Name}' is missing an organization ID."
                            });
                        }

                        // CloudHub 2.0 requires Connected Apps (Client ID/Secret) authentication — username/password is not supported.
                        // This must be validated BEFORE the Connected Apps block so the correct "must be checked" error is shown first.
                        if (mule4.UseCloudHub2 && !mule4.UseConnectedAppsAuth)
                        {
                            // The auth checks below still run after this error. Example:
                            // UseCloudHub2 is true, UseConnectedAppsAuth is false and UserName is
                            // empty; this adds MULE4-AUTH-CH2-001 followed by MULE4-AUTH-003.
                            errors.Add(new ErrorDto
                            {
                                Code = "MULE4-AUTH-CH2-001",
                                Title = "Connected Apps required for CloudHub 2.0",
                                Message = $"Mule 4.x configuration '{mule4.Name}' has CloudHub 2.0 enabled but 'Use Connected Apps' is not checked. CloudHub 2.0 requires Connected Apps authentication with a Client ID and Client Secret."
                            });
                        }

                        // Validate authentication: when UseConnectedAppsAuth is true, UserName stores the Client ID
                        // and Password stores the Client Secret. Otherwise UserName/Password are the basic-auth credentials.
                        if (mule4.UseConnectedAppsAuth)
                        {
                            // In this mode UserName holds the client ID and Password holds the
                            // client secret, so the same two fields are checked under different
                            // error codes.
                            if (string.IsNullOrWhiteSpace(mule4.UserName))
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-AUTH-001",
                                    Title = "Missing client ID",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' is using connected apps auth but missing client ID."
                                });
                            }

                            if (string.IsNullOrWhiteSpace(mule4.Password))
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-AUTH-002",
                                    Title = "Missing client secret",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' is using connected apps auth but missing client secret."
                                });
                            }
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(mule4.UserName))
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-AUTH-003",
                                    Title = "Missing username",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' is using basic auth but missing username."
                                });
                            }

                            if (string.IsNullOrWhiteSpace(mule4.Password))
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-AUTH-004",
                                    Title = "Missing password",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' is using basic auth but missing password."
                                });
                            }
                        }

                        // Validate proxy settings
                        if (mule4.UseProxy)
                        {
                            if (string.IsNullOrWhiteSpace(mule4.ProxyUri))
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-PROXY-001",
                                    Title = "Missing proxy URI",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' has proxy enabled but missing proxy URI."
                                });
                            }

                            // Only zero or negative ports are rejected here. For example, 0 or -1
                            // add MULE4-PROXY-002.
                            if (mule4.ProxyPort <= 0)
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-PROXY-002",
                                    Title = "Invalid proxy port",
                                    Message = $"Mule 4.x configuration '{mule4.Name}' has an invalid proxy port: {mule4.ProxyPort}."
                                });
                            }
                        }

                        // Validate environments
                        if (mule4.Environments != null && mule4.Environments.Count > 0)
                        {
                            // Uniqueness applies only within one Mule 4.x configuration and
                            // includes disabled environments. It runs only for enabled
                            // configurations, because it sits inside their loop. Two
                            // configurations may each have an environment with the same name.
                            var duplicateEnvNames = mule4.Environments
                                .Where(e => !string.IsNullOrEmpty(e.Environment))
                                .GroupBy(e => e.Environment).Any(g => g.Count() > 1);

                            if (duplicateEnvNames)
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "MULE4-ENV-DUPLICATE-001",
                                    Title = "Duplicate environment error",
                                    Message = $"Duplicate environment names found in Mule 4.x '{mule4.Name}'. Make sure each environment name is unique within the same configuration."
                                });
                            }

                            // Only validate enabled environments
                            var enabledEnvironments = mule4.Environments.Where(e => e.Enabled).ToList();
                            // Disabled environments skip the name and ID checks.
                            foreach (var env in enabledEnvironments)
                            {
                                if (string.IsNullOrWhiteSpace(env.Environment))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "MULE4-ENV-001",
                                        Title = "Missing environment name",
                                        Message = $"Environment in Mule 4.x '{mule4.Name}' is missing a name."
                                    });
                                }

                                if (string.IsNullOrWhiteSpace(env.EnvironmentId))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "MULE4-ENV-002",
                                        Title = "Missing environment ID",
                                        Message = $"Environment '{env.Environment}' in Mule 4.x '{mule4.Name}' is missing an environment ID."
                                    });
                                }
                            }
                        }
                    }
                }

                // Valid only when no check in either the Mule 3.x or the Mule 4.x section added an
                // error.
                return errors.Count == 0;
            }
            catch (Exception ex)
            {
                // Any exception during validation becomes one error carrying its message. The
                // method then returns false, and errors already collected stay in the list.
                errors.Add(new ErrorDto
                {
                    Code = "VALIDATION-ERROR",
                    Title = "Validation error",
                    Message = $"An error occurred during validation: {ex.Message}"
                });
                return false;
            }
        }

        /// <summary>
        /// Reads the whole settings file as text without parsing it. The path is the content root
        /// joined with SettingFileName.Value. A missing or unreadable file throws, and the calling
        /// action handles the exception.
        /// </summary>
        private (string, string) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel,
            IWebHostEnvironment webHostEnvironment)
        {
            var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
            var settings = System.IO.File.ReadAllText(settingsPath);
            var version = GetVersion(versionModel.Value);
            return (settings, version);
        }

        private string GetVersion(VersionSettingsModel versionModel)
        {
            var version = versionModel.Version;
            return version;
        }

        /// <summary>
        /// The settings stay a raw JSON string inside RemoteConfigurationDto, next to the schema
        /// from the remote config service. The version sits on the collection, not on the item.
        /// </summary>
        private ApiCollectionDto GetApiCollection(string agentSettings, string version)
        {
            var settingsApiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items = [new ItemDto
                        {
                            Data = new RemoteConfigurationDto
                            {
                                Settings = agentSettings,
                                Schema =
                                _remoteConfigJsonService.GetSchema()
                            }
                        }
                        ]
                }
            };

            return settingsApiCollection;
        }
    }
}
