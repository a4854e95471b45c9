/*
 * Serves three configuration endpoints over one settings file: reading it along with its JSON
 * schema, exporting it as raw text, and validating and saving a replacement. Reads and the
 * post-save response share GetSettingsAndVersion, which loads the settings file from the content
 * root and takes the version from the per-request options snapshot, and GetApiCollection, which
 * wraps both in the collection envelope with the schema attached. Saving must run in order:
 * validate the raw JSON, deserialize it again, fill in missing configuration GUIDs, persist
 * through the protected-settings service, then re-read the file for the response. Validation
 * collects every error it finds and only stops early on structural problems and
 * name-plus-application duplicates.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.LogFileParser.Controllers;

/// <summary>
/// Routes are absolute ("configuration", "saveconfiguration", "exportconfiguration") because no
/// controller-level route prefix is declared; every action replies with the ApiCollectionDto
/// envelope, whose Items list carries either the settings payload or the individual validation
/// errors.
/// </summary>
[ApiController]
public class ConfigurationController : ControllerBase
{
    /// <summary>
    /// Used only by SaveConfiguration, which logs the full exception before returning the generic
    /// 500 body.
    /// </summary>
    private readonly ILogger<ConfigurationController> _logger;
    /// <summary>
    /// Supplies the schema that GetApiCollection attaches next to the settings text, so clients
    /// receive both in one response.
    /// </summary>
    private readonly IRemoteConfigJsonService _remoteConfigJsonService;

    public ConfigurationController(
        ILogger<ConfigurationController> logger,
        IRemoteConfigJsonService remoteConfigJsonService,
        IWebHostEnvironment webHostEnvironment) {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
    }

    /// <summary>
    /// Gets the configuration
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public ApiCollectionDto Get(
        [FromServices]
        IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices]
        IWebHostEnvironment webHostEnvironment) {
        // Returns the settings exactly as they are stored in the file, unparsed, together with the
        // schema; a missing or unreadable file surfaces through the catch below.
        try {
            var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            var apiCollection = GetApiCollection(settings, version);

            return apiCollection;
        } catch (Exception ex) {
            // Only the inner message is carried into the new exception, so the original type and
            // stack trace are not part of what propagates from here.
            throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves the configuration
    /// </summary>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
        [FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory) {
        // Any failure after validation, whether from deserializing, from SaveAsync or from
        // re-reading the file, is handled by the single catch below and becomes the same 500
        // response.
        try {
            // Validate settings before saving
            if (!ValidateSettingsBeforeSaving(settings, out var errors)) {
                return GetValidationBadRequest(errors);
            }

            // Parse to SettingsRoot
            var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // The string is deserialized a second time here because validation keeps its parsed
            // copy to itself; validation has already confirmed Settings.Monitoring is present, so
            // this guard covers only an unexpected null root.
            ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

            // Must run before SaveAsync so that the persisted file, and therefore the response
            // built from it, already holds the newly assigned ConfigurationIds.
            GenerateGuids(agentSettings);

            // Overwrite the settings
            await saveSettingsService.SaveAsync(agentSettings);

            // Reads the file back instead of echoing the request, so the response shows whatever
            // the file holds once SaveAsync has completed.
            var (_settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            // The success body has the same shape as Get, with settings text, schema and version.
            return Ok(GetApiCollection(_settings, version));
        } catch (Exception ex) {
            // The exception details go only to the log; the client gets a fixed message that
            // points to the diagnostic file.
            _logger.LogError(ex, "Error while saving the configuration");
            // Items is set to an empty list rather than left unset, matching the 400 envelope so
            // clients can read Items without a null check.
            var errorApiCollection = new ApiCollectionDto {
                Collection = new CollectionDto {
                    Error = new ErrorDto {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information."
                    },
                    Items = new List<ItemDto>()
                }
            };
            // Status 500 is paired with the error envelope, where an unhandled exception would
            // give no body of this shape.
            return StatusCode(500, errorApiCollection);
        }
    }

    /// <summary>
    /// Exports the configuration
    /// </summary>
    [HttpGet]
    [Route("exportconfiguration")]
    public ApiCollectionDto ExportConfiguration(
        [FromServices]
        IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment) {
        try {
            // Uses the same file read and version lookup as Get, but builds its own envelope so
            // that no schema is attached.
            var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

            var exportApiCollection = new ApiCollectionDto {
                Collection = new CollectionDto {
                    Version = version,
                    Items = new List<ItemDto>(1) {
                        new() {
                            // Data here is the raw settings string, while Get and the save
                            // response wrap the string in a RemoteConfigurationDto together with
                            // the schema.
                            Data = settings
                        }
                    }
                }
            };

            return exportApiCollection;
        } catch (Exception ex) {
            throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Every read path goes through here: the file is read fresh from disk on each call, and the
    /// version comes from an IOptionsSnapshot, so it is re-resolved per request. ReadAllText throws
    /// when the file is missing, and the calling action turns that into its own error.
    /// </summary>
    private (string Settings, string Version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment) {
        // The path is relative to ContentRootPath, not the process working directory; for example
        // a root of /app and a file name of settings.json gives /app/settings.json.
        var settingsFile = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        var settings = System.IO.File.ReadAllText(settingsFile);

        // Version is only copied into the envelope and plays no part in reading or validating the
        // settings.
        var version = GetVersion(versionModel.Value);
        return (settings, version);
    }

    private string GetVersion(VersionSettingsModel versionModel) {
        return versionModel.Version;
    }

    /// <summary>
    /// Builds an envelope with exactly one item, so clients can always read the first item's Data
    /// as the settings-and-schema pair.
    /// </summary>
    private ApiCollectionDto GetApiCollection(string agentSettings, string version) {
        var apiCollection = new ApiCollectionDto {
            Collection = new CollectionDto {
                Version = version,
                Items = new List<ItemDto>(1) {
                    new() {
                        // The schema is requested again from the service on every call instead of
                        // being cached in this controller.
                        Data = new RemoteConfigurationDto {
                            Settings = agentSettings,
                            Schema = _remoteConfigJsonService.GetSchema()
                        }
                    }
                }
            }
        };
        return apiCollection;
    }

    /// <summary>
    /// Returns true only when no error was recorded. Most checks add to errors and carry on, so a
    /// single save can report many problems at once. A few conditions return at once: a missing
    /// Monitoring section, log entries without any Application, and name-plus-application
    /// duplicates. Malformed JSON or any other exception during validation lands in the outer catch
    /// as one VALIDATION-ERROR.
    /// </summary>
    private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors) {
        errors = new List<ErrorDto>();

        try {
            // Deserialize to typed structure
            var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // Catches both a JSON body of null, which deserializes to a null root, and a document
            // that lacks Settings or Monitoring; later steps in this method and in GenerateGuids
            // rely on Monitoring being non-null.
            if (settingsRoot?.Settings?.Monitoring == null) {
                errors.Add(new ErrorDto {
                    Code = "SETTINGS-001",
                    Title = "Configuration error",
                    Message = "Invalid settings structure."
                });
                return false;
            }

            // The interval is read from the typed Monitoring object, so a value that is absent
            // from the JSON takes the property's default from the settings model.
            var globalIntervalInSeconds = settingsRoot.Settings.Monitoring.IntervalInSeconds;
            var monitoring = settingsRoot.Settings.Monitoring;
            // Missing collections are treated as empty, so a document with no Applications,
            // LogFileEvents or LogFiles passes these checks.
            var applications = monitoring.Applications ?? new List<Application>();
            var logFileEvents = monitoring.LogFileEvents ?? new List<LogFileEvent>();
            var logFiles = monitoring.LogFiles ?? new List<LogFile>();

            // Reused for each duplicate check and overwritten each time; the return value depends
            // on errors.Count, not on this flag.
            var validationFailed = false;

            // Validate global interval
            if (globalIntervalInSeconds < 60) {
                // Exactly 60 passes and 59 fails; this adds an error but does not stop validation,
                // so the other checks still report.
                errors.Add(new ErrorDto {
                    Code = "Int-001",
                    Title = "Configuration error",
                    Message = "Global polling interval should be greater than or equals to 60. "
                });
            }

            // Check if any LogFileEvents or LogFiles exist (requiring Applications)
            if (logFileEvents.Count > 0 || logFiles.Count > 0) {
                // Entries of either kind need at least one Application to refer to, so with none
                // defined, the per-entry application checks below would all fail in the same way.
                if (applications.Count == 0) {
                    errors.Add(new ErrorDto {
                        Code = "APP-001",
                        Title = "Configuration error",
                        Message = "There are no Application entries defined. You must associate all configurations with an Application. Then, add one or more Applications and retry the save operation."
                    });
                    // Returns here without the other checks, so the client sees this error plus
                    // any interval error recorded above it.
                    return false;
                }
            }

            // Check for duplicates in Applications only if collection is not empty
            if (applications.Count > 0) {
                // Application names are compared case-sensitively with the default comparer, so
                // "Web" and "web" do not count as duplicates here; null and empty names are left
                // out of the grouping.
                validationFailed = applications.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1);
                if (validationFailed) {
                    errors.Add(new ErrorDto {
                        Code = "APP-002",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names"
                    });
                }

                // An ApplicationId of 0 is skipped, so several Applications with Id 0 never
                // trigger APP-003.
                validationFailed = applications.Where(t => t.ApplicationId != 0).GroupBy(x => x.ApplicationId).Any(g => g.Count() > 1);
                if (validationFailed) {
                    errors.Add(new ErrorDto {
                        Code = "APP-003",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids"
                    });
                }
            }

            // Check for duplicate Names in LogFileEvent collection
            var logFileEventDuplicateNames = logFileEvents
                .Where(lfe => !string.IsNullOrEmpty(lfe.Name))
                .GroupBy(lfe => lfe.Name, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .ToList();

            // Unlike Applications, LogFileEvent names are compared ignoring case: "Import" and
            // "IMPORT" form one group, and the message reports the key of the first one and a
            // count of 2. Disabled entries count too, and one error is added per duplicated name.
            if (logFileEventDuplicateNames.Any()) {
                foreach (var duplicate in logFileEventDuplicateNames) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-NAME-DUPLICATE",
                        Title = "Duplicate name",
                        Message = $"LogFileEvent Name '{duplicate.Key}' is used {duplicate.Count()} times. Each LogFileEvent must have a unique name."
                    });
                }
            }

            // Check for duplicate Names in LogFile collection
            var logFileDuplicateNames = logFiles
                .Where(lf => !string.IsNullOrEmpty(lf.Name))
                .GroupBy(lf => lf.Name, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .ToList();

            // Uses the same case-insensitive rule as LogFileEvents, but it groups only LogFiles
            // with each other, so a LogFile and a LogFileEvent may share a name.
            if (logFileDuplicateNames.Any()) {
                foreach (var duplicate in logFileDuplicateNames) {
                    errors.Add(new ErrorDto {
                        Code = "LF-NAME-DUPLICATE",
                        Title = "Duplicate name",
                        Message = $"LogFile Name '{duplicate.Key}' is used {duplicate.Count()} times. Each LogFile must have a unique name."
                    });
                }
            }

            // Validate LogFileEvents
            foreach (var lfe in logFileEvents.Where(x => x.Enabled)) {
                // Only enabled events get the field checks in this loop. An empty or whitespace
                // ClearDateTime is allowed; a non-empty one must parse with RoundtripKind, which
                // keeps any offset or Z designator when it is present.
                if (!string.IsNullOrWhiteSpace(lfe.ClearDateTime) && !DateTime.TryParse(lfe.ClearDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out _)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-017",
                        Title = "Invalid DateTime format",
                        Message = $"LogFileEvent '{lfe.Name}': ClearDateTime '{lfe.ClearDateTime}' is not in valid ISO 8601 format. Expected format: yyyy-MM-ddTHH:mm:ss.fff+/-timezoneoffset (e.g., '2019-05-17T13:37:00.123+02:00')"
                    });
                }

                // Every enabled event must reference an Application: 0 gives LFE-015, and a
                // nonzero Id with no matching Application gives LFE-016.
                if (lfe.ApplicationId == 0) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-015",
                        Title = "Missing application",
                        Message = $"The LogFileEvent with Name: '{lfe.Name}' does not have an Application ID set. Please assign a valid Application."
                    });
                }
                else if (!applications.Any(a => a.ApplicationId == lfe.ApplicationId)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-016",
                        Title = "Missing application",
                        Message = $"The LogFileEvent with Name: '{lfe.Name}' has an Application ID set to '{lfe.ApplicationId}' but there is no Application with this ID."
                    });
                }

                // Directory.Exists is checked on the machine running this service at the time of
                // the save, so a folder that appears later still fails validation now.
                if (string.IsNullOrWhiteSpace(lfe.Folder)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-001",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': Folder path is required."
                    });
                } else if (!Directory.Exists(lfe.Folder)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-002",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': Folder path '{lfe.Folder}' does not exist."
                    });
                }

                // Each of the six StartMatch and EndMatch fields is checked for presence on its
                // own, so an event missing all of them gets six separate errors.
                if (string.IsNullOrWhiteSpace(lfe.StartMatch.LineContains)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-003",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': StartMatch LineContains is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDate)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-004",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': StartMatch MatchDate is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.StartMatch.MatchValue)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-005",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': StartMatch MatchValue is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.EndMatch.LineContains)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-006",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': EndMatch LineContains is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDate)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-007",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': EndMatch MatchDate is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.EndMatch.MatchValue)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-008",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': EndMatch MatchValue is required."
                    });
                }

                // TimeSpan.TryParse fails on null or empty input as well as on bad syntax; for
                // example "1.02:03:04" is 1 day 2 hours 3 minutes 4 seconds and "00:30:00" is 30
                // minutes.
                if (!TimeSpan.TryParse(lfe.WarningTimeSpan, out _)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-009",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': Invalid WarningTimeSpan format. Use format 'days.hours:minutes:seconds'."
                    });
                }

                if (!TimeSpan.TryParse(lfe.ErrorTimeSpan, out _)) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-010",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': Invalid ErrorTimeSpan format. Use format 'days.hours:minutes:seconds'."
                    });
                }

                // Validate regex patterns
                try {
                    // The Regex is built only to see whether the pattern compiles and is then
                    // discarded. A null pattern throws from the constructor and lands here as
                    // LFE-011 on top of the LFE-003 added above; an empty pattern compiles, so it
                    // produces only LFE-003.
                    new System.Text.RegularExpressions.Regex(lfe.StartMatch.LineContains);
                } catch (Exception ex) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-011",
                        Title = "Invalid Regex",
                        Message = $"LogFileEvent '{lfe.Name}': StartMatch LineContains regex is invalid. Error: {ex.Message}"
                    });
                }

                try {
                    // The MatchDate patterns are compiled only when non-blank, because a blank
                    // value has already been reported as LFE-004 or LFE-007.
                    if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDate)) {
                        new System.Text.RegularExpressions.Regex(lfe.StartMatch.MatchDate);
                    }
                } catch (Exception ex) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-012",
                        Title = "Invalid Regex",
                        Message = $"LogFileEvent '{lfe.Name}': StartMatch MatchDate regex is invalid. Error: {ex.Message}"
                    });
                }

                try {
                    new System.Text.RegularExpressions.Regex(lfe.EndMatch.LineContains);
                } catch (Exception ex) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-013",
                        Title = "Invalid Regex",
                        Message = $"LogFileEvent '{lfe.Name}': EndMatch LineContains regex is invalid. Error: {ex.Message}"
                    });
                }

                try {
                    if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDate)) {
                        new System.Text.RegularExpressions.Regex(lfe.EndMatch.MatchDate);
                    }
                } catch (Exception ex) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-014",
                        Title = "Invalid Regex",
                        Message = $"LogFileEvent '{lfe.Name}': EndMatch MatchDate regex is invalid. Error: {ex.Message}"
                    });
                }
            }

            // Validate LogFiles
            foreach (var lf in logFiles.Where(x => x.Enabled)) {
                // LogFiles follow the same ClearDateTime rule as LogFileEvents, with error code
                // LF-008.
                if (!string.IsNullOrWhiteSpace(lf.ClearDateTime) && !DateTime.TryParse(lf.ClearDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out _)) {
                    errors.Add(new ErrorDto {
                        Code = "LF-008",
                        Title = "Invalid DateTime format",
                        Message = $"LogFile '{lf.Name}': ClearDateTime '{lf.ClearDateTime}' is not in valid ISO 8601 format. Expected format: yyyy-MM-ddTHH:mm:ss.fff+/-timezoneoffset (e.g., '2019-05-17T13:37:00.123+02:00')"
                    });
                }

                // Validate applications
                if (lf.ApplicationId != 0 && !applications.Any(a => a.ApplicationId == lf.ApplicationId)) {
                    // Unlike LogFileEvents, a LogFile may leave ApplicationId at 0; only a nonzero
                    // Id that matches no Application is rejected.
                    errors.Add(new ErrorDto {
                        Code = "LF-009",
                        Title = "Missing application",
                        Message = $"The LogFile with Name: '{lf.Name}' has an Application ID set to '{lf.ApplicationId}' but there is no Application with this ID."
                    });
                }

                if (string.IsNullOrWhiteSpace(lf.Folder)) {
                    errors.Add(new ErrorDto {
                        Code = "LF-001",
                        Title = "Configuration error",
                        Message = $"LogFile '{lf.Name}': Folder path is required."
                    });
                } else if (!Directory.Exists(lf.Folder)) {
                    errors.Add(new ErrorDto {
                        Code = "LF-002",
                        Title = "Configuration error",
                        Message = $"LogFile '{lf.Name}': Folder path '{lf.Folder}' does not exist."
                    });
                }

                if (string.IsNullOrWhiteSpace(lf.Match.LineContains)) {
                    errors.Add(new ErrorDto {
                        Code = "LF-003",
                        Title = "Configuration error",
                        Message = $"LogFile '{lf.Name}': Match LineContains is required."
                    });
                }

                // MatchDate and MatchDateGroups are required only when IsDateMatch is set;
                // MatchDateGroups is checked for presence but never parsed.
                if (lf.IsDateMatch) {
                    if (string.IsNullOrWhiteSpace(lf.Match.MatchDate)) {
                        errors.Add(new ErrorDto {
                            Code = "LF-004",
                            Title = "Configuration error",
                            Message = $"LogFile '{lf.Name}': Match MatchDate is required when IsDateMatch is enabled."
                        });
                    }
                    if (string.IsNullOrWhiteSpace(lf.Match.MatchDateGroups)) {
                        errors.Add(new ErrorDto {
                            Code = "LF-005",
                            Title = "Configuration error",
                            Message = $"LogFile '{lf.Name}': Match MatchDateGroups is required when IsDateMatch is enabled."
                        });
                    }
                }

                // Validate regex patterns
                try {
                    // The same compile check as for events; a null LineContains throws here and
                    // adds LF-006 next to LF-003.
                    new System.Text.RegularExpressions.Regex(lf.Match.LineContains);
                } catch (Exception ex) {
                    errors.Add(new ErrorDto {
                        Code = "LF-006",
                        Title = "Invalid Regex",
                        Message = $"LogFile '{lf.Name}': Match LineContains regex is invalid. Error: {ex.Message}"
                    });
                }

                // The date pattern is compiled only when date matching is on and a pattern is
                // present; otherwise any MatchDate value is accepted without checking.
                if (lf.IsDateMatch && !string.IsNullOrWhiteSpace(lf.Match.MatchDate)) {
                    try {
                        new System.Text.RegularExpressions.Regex(lf.Match.MatchDate);
                    } catch (Exception ex) {
                        errors.Add(new ErrorDto {
                            Code = "LF-007",
                            Title = "Invalid Regex",
                            Message = $"LogFile '{lf.Name}': Match MatchDate regex is invalid. Error: {ex.Message}"
                        });
                    }
                }
            }

            // Check for logical duplicates (same Name + ApplicationId)
            var lfeGroups = logFileEvents
                .GroupBy(lfe => new { lfe.Name, lfe.ApplicationId});
            // Grouping by an anonymous type compares Name case-sensitively and includes disabled
            // entries and null names; for example two events named "Sync" with ApplicationId 3
            // form a duplicate group, while "Sync" and "sync" do not.
            var duplicateLfeGroups = lfeGroups.Where(g => g.Count() > 1);
            if (duplicateLfeGroups.Any()) {
                foreach (var duplicateGroup in duplicateLfeGroups) {
                    errors.Add(new ErrorDto {
                        Code = "LFE-DUPLICATE",
                        Title = "Duplicate configuration",
                        Message = $"LogFileEvents are unique by Name and Application. There are multiple LogFileEvents with Name: '{duplicateGroup.Key.Name}' and ApplicationId: '{duplicateGroup.Key.ApplicationId}'."
                    });
                }
                // Returns before the LogFile duplicate check, so LF-DUPLICATE errors appear only
                // once no LFE-DUPLICATE error was found.
                return false;
            }

            // Uses the same Name-plus-ApplicationId key and the same case-sensitive comparison for
            // LogFiles.
            var lfGroups = logFiles
                .GroupBy(lf => new { lf.Name, lf.ApplicationId });
            var duplicateLfGroups = lfGroups.Where(g => g.Count() > 1);
            if (duplicateLfGroups.Any()) {
                foreach (var duplicateGroup in duplicateLfGroups) {
                    errors.Add(new ErrorDto {
                        Code = "LF-DUPLICATE",
                        Title = "Duplicate configuration",
                        Message = $"LogFiles are unique by Name and Application. There are multiple LogFiles with Name: '{duplicateGroup.Key.Name}' and ApplicationId: '{duplicateGroup.Key.ApplicationId}'."
                    });
                }
                return false;
            }

            // Any error recorded earlier without an early return, such as Int-001 or LFE-009,
            // makes this false.
            return errors.Count == 0;
        } catch (Exception ex) {
            // Covers malformed JSON, a null request body and any other exception during
            // validation; the errors added before the exception are kept.
            errors.Add(new ErrorDto {
                Code = "VALIDATION-ERROR",
                Title = "Validation error",
                Message = $"An error occurred during validation: {ex.Message}"
            });
            return false;
        }
    }

    /// <summary>
    /// Wraps each validation error as the Data of one item under a fixed 400 header, so the client
    /// receives the whole error list in a single response.
    /// </summary>
    private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto> errors) {
        var apiCollection = new ApiCollectionDto {
            Collection = new CollectionDto {
                Error = new ErrorDto {
                    Code = "400",
                    Title = "Configuration Error",
                    Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                },
                Items = new List<ItemDto>()
            }
        };

        // A null list is treated as empty, which yields a 400 envelope with no items.
        foreach (var error in errors ?? new List<ErrorDto>()) {
            apiCollection.Collection.Items.Add(new ItemDto { Data = error });
        }

        return BadRequest(apiCollection);
    }

    /// <summary>
    /// Only a Guid.Empty ConfigurationId is replaced, so existing Ids survive repeated saves. The
    /// method assumes Settings.Monitoring is non-null, which holds because it runs only after
    /// validation has passed.
    /// </summary>
    private static void GenerateGuids(SettingsRoot agentSettings) {
        foreach (var item in agentSettings.Settings.Monitoring.LogFiles ?? new List<LogFile>()) {
            // A value missing from the JSON deserializes to Guid.Empty and receives a fresh Guid
            // here, so each saved entry ends up with a non-empty Id.
            if (item.ConfigurationId == Guid.Empty) {
                item.ConfigurationId = Guid.NewGuid();
            }
        }

        foreach (var item in agentSettings.Settings.Monitoring.LogFileEvents ?? new List<LogFileEvent>()) {
            if (item.ConfigurationId == Guid.Empty) {
                item.ConfigurationId = Guid.NewGuid();
            }
        }
    }
}
