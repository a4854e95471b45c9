/*
 * Exposes the agent's settings file over HTTP: it reads the file for display or export, and it
 * validates, saves and re-reads an edited copy. Get and ExportConfiguration both read the raw file
 * text and the configured version through GetSettingsAndVersion; Get also attaches a schema
 * through GetApiCollection. SaveConfiguration first runs ValidateSettingsBeforeSaving, which
 * parses the JSON, collects duplicate and required-field errors and, only if none are found, finds
 * or creates the secret-management certificate. Only after validation returns no error does it
 * pass the parsed settings to the protection service and read the file again for the response.
 * Structural failures end validation at once, while content problems are gathered so that the
 * client sees all of them together.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.IBM.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.CertificateStores;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Controllers;

/// <summary>
/// ApiController makes model-binding failures produce an automatic 400 response, before any action
/// body runs.
/// </summary>
[ApiController]
public class ConfigurationController : ControllerBase {
    private readonly ILogger<ConfigurationController> _logger;
    /// <summary>
    /// Source of the schema that GetApiCollection attaches to every configuration response.
    /// </summary>
    private readonly IRemoteConfigJsonService _remoteConfigJsonService;

    /// <summary>
    /// Both dependencies are supplied by dependency injection; per-request services are injected
    /// into the actions through FromServices instead.
    /// </summary>
    public ConfigurationController(ILogger<ConfigurationController> logger, IRemoteConfigJsonService remoteConfigJsonService) {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
    }

    /// <summary>
    /// Failures are not turned into a status code here; they are rethrown wrapped, keeping the
    /// original exception as the inner exception and its message in the new one.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment) {
        try {
            // The settings come back as unparsed text, so the file content is returned exactly as
            // stored.
            var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            var dto = GetApiCollection(agentSettings, version);

            return dto;
        }
        catch(Exception ex) {
            throw new Exception($"Error while reading the configuration. Exception: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Because the body binds to a string, the client must send the settings JSON as one JSON
    /// string literal, meaning the document is quoted and escaped, not sent as a raw object.
    /// </summary>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration([FromBody] string settings, [FromServices] ISaveProtectedSettingsService saveSettingsService, [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] WindowsCertificateStore windowsCertificateStore, [FromServices] IWebHostEnvironment webHostEnvironment) {
        try {
            // The flag saying whether a certificate was created is discarded; only the error and
            // the parsed settings are used.
            var (validationError, settingsRoot, _) = await ValidateSettingsBeforeSaving(settings, windowsCertificateStore);

            // Every error object from validation is returned as a 400, including the ones coded
            // 500 or CERT-404, because this branch does not look at the code.
            if (validationError != null) {
                return BadRequest(validationError);
            }

            // Reaching this line means validation returned a non-null settings object, and that
            // object may already carry a default certificate subject that validation filled in.
            await saveSettingsService.SaveAsync(settingsRoot);

            // The file is read again after saving, so the response shows what is on disk at that
            // moment rather than echoing the request body.
            var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            return Ok(GetApiCollection(agentSettings, version));
        }
        catch (Exception ex) {
            // Reached by exceptions from saving or from re-reading the file; full details go only
            // to the log, while the client gets a fixed message.
            _logger.LogError(ex, "Error while saving the configuration");

            var dto = new ApiCollectionDto {
                Collection = new CollectionDto {
                    Error = new ErrorDto {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information."
                    },
                    Items = new List<ItemDto>()
                }
            };

            // The 500 body has an empty Items list, not a null one, so clients can enumerate it
            // safely.
            return StatusCode(500, dto);
        }
    }

    /// <summary>
    /// Unlike Get, this returns no schema: the raw settings string itself is the single item's
    /// Data.
    /// </summary>
    [HttpGet]
    [Route("exportconfiguration")]
    public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment) {
        try {
            var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            var dto = new ApiCollectionDto {
                Collection = new CollectionDto {
                    Version = version,
                    Items = [
                        new ItemDto {
                            Data = agentSettings
                        }
                    ]
                }
            };

            return dto;
        }
        catch(Exception ex) {
            throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Returns a non-null error, or else the parsed settings with a null error. The flag reports
    /// whether a certificate was newly created. Early returns happen for unparseable JSON, missing
    /// QueueManagers, a missing manually managed certificate and unexpected exceptions; all other
    /// problems accumulate in the error list.
    /// </summary>
    private async Task<(ApiCollectionDto? error, SettingsRoot? settingsRoot, bool certificateCreated)> ValidateSettingsBeforeSaving(
        string settings,
        WindowsCertificateStore windowsCertificateStore) {
        var certificateCreated = false;
        
        // Deserialize to ensure settings are valid
        SettingsRoot? settingsRoot;
        try {
            // Only JsonException is mapped to null here; the JSON literal null also yields null.
            // Any other exception thrown by this call escapes to the caller.
            settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(settings);
        }
        catch (JsonException) {
            settingsRoot = null;
        }

        // Custom validation
        var errors = new List<ErrorDto>();

        // Any exception in the checks or the certificate calls below ends in the catch at the end,
        // which returns a 500-coded error and no settings.
        try {
            if (settingsRoot == null) {
                return (new ApiCollectionDto {
                    Collection = new CollectionDto {
                        Error = new ErrorDto {
                            Code = "400",
                            Title = "Invalid settings",
                            Message = "The provided settings are not valid JSON."
                        }
                    }
                }, null as SettingsRoot, certificateCreated);
            }

            // Validate IBM-specific settings structure
            var queueManagers = settingsRoot.Settings?.Monitoring?.QueueManagers;

            // A null Settings, Monitoring or QueueManagers all end up here through the
            // null-conditional chain; an empty list passes and skips the queue manager checks.
            if (queueManagers == null) {
                return (new ApiCollectionDto {
                    Collection = new CollectionDto {
                        Error = new ErrorDto {
                            Code = "400",
                            Title = "Invalid settings",
                            Message = "The settings structure is incomplete. QueueManagers configuration is missing."
                        }
                    }
                }, null as SettingsRoot, certificateCreated);
            }

            // Check for duplicate Queue Manager names (cross-item validation)
            if (queueManagers.Count > 1) {
                // Names are grouped with the default case-sensitive comparer, so "QM1" and "qm1"
                // are not duplicates. Blank names are ignored, and one error is added no matter
                // how many names repeat.
                var duplicateNames = queueManagers
                    .Where(qm => !string.IsNullOrEmpty(qm.Name))
                    .GroupBy(x => x.Name)
                    .Where(g => g.Count() > 1);

                if (duplicateNames.Any()) {
                    errors.Add(new ErrorDto {
                        Code = "IBM-DUPLICATE-001",
                        Title = "Duplicate Configuration Name",
                        Message = "Each IBM MQ configuration must have a unique name."
                    });
                }

                // Check for duplicate QueueManager.Manager + Server + Port combinations
                var duplicateQueueManagers = queueManagers
                    .Where(qm => !string.IsNullOrEmpty(qm.Manager))
                    .GroupBy(x => new { x.Manager, x.Server, x.Port })
                    .Where(g => g.Count() > 1);

                if (duplicateQueueManagers.Any()) {
                    errors.Add(new ErrorDto {
                        Code = "IBM-DUPLICATE-002",
                        Title = "Duplicate Queue Manager",
                        Message = "Each IBM MQ queue manager (Manager/Server/Port combination) must be unique."
                    });
                }
            }

            // Validate Queue Managers
            foreach (var qm in queueManagers) {
                // Check for duplicate Exclude Filters
                if (qm.ExcludeFilters.Where(f => !string.IsNullOrEmpty(f.Filter))
                    .GroupBy(x => x.Filter)
                    .Any(g => g.Count() > 1)) {
                    // Filters are compared case-sensitively, and each queue manager gets at most
                    // one filter error, whatever the number of repeats.
                    errors.Add(new ErrorDto {
                        Code = "IBM-DUPLICATE-003",
                        Title = "Duplicate Exclude Filter",
                        Message = $"Queue Manager '{qm.Name}' has duplicate exclude filters. Each exclude filter must be unique."
                    });
                }

                // Check for duplicate Specific Queues
                if (qm.SpecificQueues.Where(sq => !string.IsNullOrEmpty(sq.Name))
                    .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                    .Any(g => g.Count() > 1)) {
                    // Queue names here are compared ignoring case, so "Q.IN" and "q.in" count as
                    // duplicates.
                    errors.Add(new ErrorDto {
                        Code = "IBM-DUPLICATE-004",
                        Title = "Duplicate Specific Queue",
                        Message = $"Queue Manager '{qm.Name}' has duplicate specific queues. Each specific queue must be unique."
                    });
                }
            }

            // Validate Log Sources
            var logSources = settingsRoot.Settings?.Logging?.LogSources;
            // A null or empty LogSources list skips every log-source check.
            if (logSources != null && logSources.Count > 0) {
                // Check for duplicate ConfigurationId
                var duplicateIds = logSources
                    .Where(ls => ls.ConfigurationId != Guid.Empty)
                    .GroupBy(x => x.ConfigurationId)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key);

                // Unlike the queue manager checks, this adds one error per repeated id. Guid.Empty
                // ids are excluded, so several sources without an id are not reported.
                foreach (var dupId in duplicateIds) {
                    errors.Add(new ErrorDto {
                        Code = "LOG-DUPLICATE-001",
                        Title = "Duplicate Log Source ID",
                        Message = $"The ConfigurationId '{dupId}' appears multiple times in LogSources."
                    });
                }

                // Check for duplicate Name
                var duplicateNames = logSources
                    .Where(ls => !string.IsNullOrEmpty(ls.Name))
                    .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key);

                // One error per repeated name. The reported key is the spelling of the first entry
                // in the group, since the grouping ignores case.
                foreach (var dupName in duplicateNames) {
                    errors.Add(new ErrorDto {
                        Code = "LOG-DUPLICATE-002",
                        Title = "Duplicate Log Source Name",
                        Message = $"The name '{dupName}' appears multiple times in LogSources. Each log source must have a unique name."
                    });
                }

                // Validate Log Configuration requirements
                foreach (var ls in logSources) {
                    // Names the source in messages; an unnamed source falls back to its id, which
                    // for an empty Guid is all zeros.
                    var identifier = string.IsNullOrWhiteSpace(ls.Name) ? ls.ConfigurationId.ToString() : ls.Name;

                    // Required: BadMessages.QueueName (Backout Queue)
                    if (string.IsNullOrWhiteSpace(ls.BadMessages?.QueueName)) {
                        // Checked even for disabled sources; a null BadMessages counts as missing
                        // because the null-conditional yields null.
                        errors.Add(new ErrorDto {
                            Code = "LOG-REQ-001",
                            Title = "Missing Backout Queue",
                            Message = $"Log source '{identifier}' requires a Backout Queue Name (BadMessages.QueueName). Logging will not function without this configuration."
                        });
                    }

                    // At least one destination must be enabled
                    if (!ls.UseConfigurationDatabase && !ls.LogAPI.UseLogApiUrl) {
                        // Also applies to disabled sources: every log source must name the
                        // database, the LogAPI URL, or both.
                        errors.Add(new ErrorDto {
                            Code = "LOG-REQ-002",
                            Title = "Missing Logging Destination",
                            Message = $"Log source '{identifier}' has no logging destination configured. Enable either 'Use Configuration Database' or 'Use LogAPI URL' in the Destination tab."
                        });
                    }

                    // Configuration Database: Connection string is required when enabled
                    if (ls.UseConfigurationDatabase && string.IsNullOrWhiteSpace(ls.ConfigurationDatabaseConnectionString)) {
                        // The connection string is required only when the database destination is
                        // switched on; an unused one may be left blank.
                        errors.Add(new ErrorDto {
                            Code = "LOG-REQ-003",
                            Title = "Missing Database Connection String",
                            Message = $"Log source '{identifier}' has 'Use Configuration Database' enabled but no connection string is configured."
                        });
                    }

                    // Log API: URL is required when enabled
                    if (ls.LogAPI.UseLogApiUrl && string.IsNullOrWhiteSpace(ls.LogAPI.LogApiBaseUrl)) {
                        // Same rule for the LogAPI: the base URL is required only when
                        // UseLogApiUrl is true.
                        errors.Add(new ErrorDto {
                            Code = "LOG-REQ-004",
                            Title = "Missing LogAPI URL",
                            Message = $"Log source '{identifier}' has 'Use LogAPI URL' enabled but no LogAPI URL is configured."
                        });
                    }

                    // Only validate queue configuration if Enabled = true
                    if (ls.Enabled) {
                        // Server
                        if (string.IsNullOrWhiteSpace(ls.Server)) {
                            // Server, Manager, Channel and Queue are checked only for enabled
                            // sources, so a disabled source may leave them blank. Each one that is
                            // missing adds its own error.
                            errors.Add(new ErrorDto {
                                Code = "LOG-REQ-005",
                                Title = "Missing Server",
                                Message = $"Log source '{identifier}' is enabled but has no Server configured."
                            });
                        }
                        
                        // Queue Manager
                        if (string.IsNullOrWhiteSpace(ls.Manager)) {
                            errors.Add(new ErrorDto {
                                Code = "LOG-REQ-006",
                                Title = "Missing Queue Manager",
                                Message = $"Log source '{identifier}' is enabled but has no Queue Manager configured."
                            });
                        }

                        // Channel
                        if (string.IsNullOrWhiteSpace(ls.Channel)) {
                            errors.Add(new ErrorDto {
                                Code = "LOG-REQ-007",
                                Title = "Missing Channel",
                                Message = $"Log source '{identifier}' is enabled but has no Channel configured."
                            });
                        }

                        // Queue
                        if (string.IsNullOrWhiteSpace(ls.Queue)) {
                            errors.Add(new ErrorDto {
                                Code = "LOG-REQ-008",
                                Title = "Missing Source Queue",
                                Message = $"Log source '{identifier}' is enabled but has no Source Queue configured."
                            });
                        }
                    }
                }
            }

            // If validation errors found, return BadRequest with collection
            if (errors.Count > 0) {
                // The top-level error has an empty code, and each gathered error becomes one
                // item's Data. The version here is the executing assembly's file version, not the
                // configured version used by the other responses.
                var dto = new ApiCollectionDto {
                    Collection = new CollectionDto {
                        Href = new Uri(Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                        Error = new ErrorDto {
                            Code = "",
                            Title = "Validation failed",
                            Message = "Please correct the following errors and retry."
                        },
                        Items = errors.Select(e => new ItemDto { Data = e }).ToList()
                    }
                };
                // Returning here means no certificate is looked up or created while content errors
                // remain. The caller ignores the settings returned alongside the error.
                return (dto, settingsRoot, certificateCreated);
            }

            //Create or update Certifcate for Secret Management
            if (settingsRoot.SecretManagement.AutoGenerateCertificate && settingsRoot.SecretManagement.DefaultCertificateStoreId == "WindowsCertificateStore") {
                //Update the Certificate Subject based on machine name in Windows Certificate Store
                if (string.IsNullOrWhiteSpace(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore.Subject)) {
                    // The default subject is written into the settings object itself, so it is
                    // persisted when the caller saves.
                    settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore.Subject = "CN=Gallerel-AutoGenerated-SecretManagement-Agent-IBM";
                }

                // Try to get existing certificate
                try {
                    // Presence is detected by exception: returning normally means the certificate
                    // was found, and only NoCertificateFoundException leads to creating one. Other
                    // failures go to the catch at the end.
                    await windowsCertificateStore.GetEncryptionCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
                    _logger.LogDebug("Certificate found in Windows Certificate Store for Secret Management");
                }
                catch (NoCertificateFoundException) {
                    _logger.LogDebug("No certificate found in Windows Certificate Store for Secret Management. A new certificate will be created.");

                    // No certificate found, create new one
                    await windowsCertificateStore.CreateNewCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
                    // The only place the flag becomes true.
                    certificateCreated = true;
                    _logger.LogInformation("New certificate created for Secret Management");
                }
            }

            //Verify Certificate for Secret Management if certificate not automatically managed
            if (!settingsRoot.SecretManagement.AutoGenerateCertificate && settingsRoot.SecretManagement.DefaultCertificateStoreId == "WindowsCertificateStore") {
                // In manual mode a missing certificate ends validation. The store id is compared
                // exactly with this literal, so any other store id skips both certificate blocks.
                try { 
                    await windowsCertificateStore.GetEncryptionCertificateAsync(settingsRoot.SecretManagement.CertificateProvider.WindowsCertificateStore);
                    _logger.LogDebug("Certificate found in Windows Certificate Store for Secret Management");
                }
                catch (NoCertificateFoundException ex) {
                    _logger.LogError(ex, "No certificate found in Windows Certificate Store for Secret Management. Please ensure a valid certificate is available.");
                    
                    // Returns no settings, so nothing is saved when the required certificate is
                    // absent.
                    return (new ApiCollectionDto {
                        Collection = new CollectionDto {
                            Error = new ErrorDto {
                                Code = "CERT-404",
                                Title = "Certificate Not Found",
                                Message = "No valid certificate found in the Windows Certificate Store for Secret Management. Either enable 'Automatically Manage Certificate' or manually install a certificate with the configured subject name."
                            }
                        }
                    }, null as SettingsRoot, certificateCreated);
                }
            }

        }
        catch (Exception ex) {
            // Message text from the exception is passed back to the client inside the error, not
            // only logged.
            _logger.LogError(ex, "Error while validating settings before saving");
            
            return (new ApiCollectionDto {
                Collection = new CollectionDto {
                    Error = new ErrorDto {
                        Code = "500",
                        Title = "Validation Error",
                        Message = $"An error occurred while validating the settings: {ex.Message}"
                    }
                }
            }, null as SettingsRoot, certificateCreated);
        }

        // Success: a null error together with the parsed and possibly updated settings.
        return (null, settingsRoot, certificateCreated);
    }

    /// <summary>
    /// Reads the whole file on every call, from the content root plus the configured file name; a
    /// missing or unreadable file throws to the calling action.
    /// </summary>
    private (string agentSettings, string version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment) {
        var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

        var agentSettings = System.IO.File.ReadAllText(settingsPath);

        // Read from an options snapshot, which can pick up a changed version value per request.
        var version = GetVersion(versionModel.Value);

        return (agentSettings, version);
    }

    /// <summary>
    /// Returns the configured value unchanged.
    /// </summary>
    private string GetVersion(VersionSettingsModel versionModel) {
        return versionModel.Version;
    }

    /// <summary>
    /// Wraps the settings text and the current schema as the single item; the schema is requested
    /// again on every call.
    /// </summary>
    private ApiCollectionDto GetApiCollection(string agentSettings, string version) {
        return new ApiCollectionDto {
            Collection = new CollectionDto {
                Version = version,
                Items = new List<ItemDto>(1) {
                    new() {
                        Data = new RemoteConfigurationDto {
                            Settings = agentSettings,
                            Schema = _remoteConfigJsonService.GetSchema()
                        }
                    }
                }
            }
        };
    }
}
