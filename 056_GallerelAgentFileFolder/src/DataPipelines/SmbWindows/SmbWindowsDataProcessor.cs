/*
 * Turns SMB/Windows folder-monitoring messages into Resource entries with a colour status and
 * keeps them in the shared Resources collection. ProcessAsync routes each message: an
 * initial-collection marker sets a flag, a delete request goes to HandleResourceDeletion, and any
 * other message is built by CreateResource and stored by AddOrUpdate. CreateResource marks failed
 * collections Pink, hands scheduled-but-inactive folders to the resource factory, and otherwise
 * lets EvaluateStatus grade the listed files by age and count. Two concurrent dictionaries stay in
 * step with Resources: one finds a resource by its name, category and application key, and one
 * remembers the last key used for each configuration id. The trailing record is a separate
 * four-part key that sorts case-insensitively.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.Models;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.SecretManagement;
using System.Collections.Concurrent;
using System.Text;

namespace Gallerel.Agent.FileFolder.DataPipelines.SmbWindows;

/// <summary>
/// Processes SMB/Windows folder monitoring messages and converts them to Resources.
/// </summary>
public sealed class SmbWindowsDataProcessor(
    ILogger<SmbWindowsDataProcessor> logger,
    CategoryTypeService categoryTypes,
    ILocationsService locationsService,
    IResourceFactory resourceFactory,
    IOptionsMonitor<AgentSettingsModel> settings,
    IResourceDeletionService resourceDeletionService) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<SmbWindowsDataProcessor> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly CategoryTypeService _categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
    private readonly ILocationsService _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
    private readonly IResourceFactory _resourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
    private readonly IOptionsMonitor<AgentSettingsModel> _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    private readonly IResourceDeletionService _resourceDeletionService = resourceDeletionService ?? throw new ArgumentNullException(nameof(resourceDeletionService));
    /// <summary>
    /// Index from composite key to the exact Resource instance held in Resources; AddOrUpdate and
    /// HandleResourceDeletion change both together so lookups and the collection agree.
    /// </summary>
    private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();
    /// <summary>
    /// Last key stored for each configuration id, used by AddOrUpdate to find the entry left behind
    /// when a configuration moves to another category or application.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ResourceKey> _configurationIdToResourceKey = new();

    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Whether the initial data collection has been completed.
    /// Set when an InitialCollectionComplete marker message is received.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    public SourceType HandledType => SourceType.SmbWindowsMonitoring;

    /// <summary>
    /// Runs synchronously and always returns a completed task. Any exception from building or
    /// storing a resource is logged and swallowed, so the caller never receives a faulted task for
    /// one bad folder.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (message.SmbWindowsType is null)
        {
            _logger.LogWarning("Received Smb/Windows message with null SmbWindowsType");
            return Task.CompletedTask;
        }

        var smbData = message.SmbWindowsType;

        _logger.LogDebug(
            "Processing Smb/Windows message for ConfigurationId={ConfigurationId}, Name={Name}",
            smbData.ConfigurationId, smbData.Name);

        try
        {
            // The marker is checked before Delete, so a marker message only sets the flag and
            // never removes or builds a resource.
            if (smbData.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for SMB/Windows");
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            if (smbData.Delete)
            {
                HandleResourceDeletion(smbData);
                return Task.CompletedTask;
            }

            var resource = CreateResource(smbData);

            AddOrUpdate(resource, smbData.ConfigurationId, smbData.ApplicationId);

            _logger.LogInformation(
                "Processed Smb/Windows resource '{ResourceName}' with status {StatusCode}",
                resource.Name, resource.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Error processing Smb/Windows folder '{FolderName}' - skipping this resource",
                smbData.Name);
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(SmbWindowsUnionType smbData)
    {
        if (string.IsNullOrEmpty(smbData.Name))
        {
            _logger.LogWarning(
                "Deletion requested for Smb/Windows folder but no name was provided (ConfigurationId={ConfigurationId}, CategoryId={CategoryId}, ApplicationId={ApplicationId})",
                smbData.ConfigurationId, smbData.CategoryId, smbData.ApplicationId);
            return;
        }

        // Uses the same name, category and application parts as AddOrUpdate, so a deletion finds
        // the resource only if all three match the values it was last stored under.
        var key = new ResourceKey(smbData.Name!, smbData.CategoryId, smbData.ApplicationId);

        if (!_resourceDeletionService.TryDeleteResource(
            _resourceByKey, Resources, key, out _))
        {
            _logger.LogWarning(
                "Deletion requested for Smb/Windows folder '{Name}', but resource was not found",
                smbData.Name);

            return;
        }

        // The configuration mapping is dropped only after a successful delete; when the resource
        // is not found, the mapping is left as it was.
        _configurationIdToResourceKey.TryRemove(smbData.ConfigurationId, out _);

        _logger.LogInformation(
            "Removed Smb/Windows resource '{ResourceName}'",
            smbData.Name);
    }

    /// <summary>
    /// Creates a resource from SMB/Windows folder monitoring data.
    /// </summary>
    private Resource CreateResource(SmbWindowsUnionType data)
    {
        int categoryId = data.CategoryId;

        var (applicationName, applicationDescription) = GetApplication(data.ApplicationId);

        // Starts as Green with an empty log; the branches below overwrite status, error code and
        // log text as needed.
        var resource = new Resource
        {
            Name = data.Name,
            Description = GenerateDescription(data),
            CategoryId = categoryId,
            ApplicationId = data.ApplicationId,
            Application = applicationName,
            ApplicationDescription = applicationDescription,
            StatusCode = ResourceStatusCodeDto.Green,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // A failed collection takes priority over the schedule state and over any file evaluation,
        // and its resource gets error code 1.
        if (data.CollectionFailed)
        {
            resource.StatusCode = ResourceStatusCodeDto.Pink;
            resource.ErrorCode = 1;
            resource.LogText = BuildCollectionFailedLogText(data);
            return resource;
        }

        if (data.IsScheduledButNotActive)
        {
            // Rebuilds a configuration model from the message for the factory. The time spans go
            // back to strings through TimeSpan.ToString, so 26 hours becomes "1.02:00:00". No
            // files are evaluated on this path.
            var defaultModel = SmbFolderConfiguration.CreateDefault();
            defaultModel.Name = data.Name ?? string.Empty;
            defaultModel.Description = data.Description ?? string.Empty;
            defaultModel.Folder = data.FolderPath ?? string.Empty;
            defaultModel.WarningTimeSpan = data.WarningTimeSpan.ToString();
            defaultModel.ErrorTimeSpan = data.ErrorTimeSpan.ToString();
            defaultModel.ApplicationId = data.ApplicationId;

            return _resourceFactory.CreateScheduledNotActiveResource(
                defaultModel,
                categoryId,
                applicationName,
                applicationDescription);
        }

        // Used only for the debug log; EvaluateStatus counts the files again itself.
        var fileCount = data.Files?.Count ?? 0;
        EvaluateStatus(resource, data);

        _logger.LogDebug(
            "Evaluated Smb/Windows resource '{ResourceName}': FileCount={FileCount}, Status={Status}",
            resource.Name, fileCount, resource.StatusCode);

        return resource;
    }

    /// <summary>
    /// Curated text is returned unchanged. Otherwise a connection error gets the
    /// network-credentials prefix, and a null ErrorText becomes empty in both remaining cases.
    /// </summary>
    private static string BuildCollectionFailedLogText(SmbWindowsUnionType data)
    {
        if (data.HasCuratedErrorText)
        {
            return data.ErrorText ?? string.Empty;
        }

        var logText = data.IsConnectionError
            ? $"Could not login using network credentials. Error : {data.ErrorText}"
            : data.ErrorText ?? string.Empty;

        return logText;
    }

    /// <summary>
    /// Evaluates resource status based on file ages and counts.
    /// </summary>
    private void EvaluateStatus(Resource resource, SmbWindowsUnionType data)
    {
        var fileCount = data.Files?.Count ?? 0;
        var collectionTime = data.CollectionTime;
        // Ages are measured against the moment the files were collected, not the current time, so
        // a delay in processing does not age the files further.
        var evalTimeUtc = collectionTime.UtcDateTime;

        // Caps the names listed per bucket at 50. A zero or negative setting lists no names,
        // because Count is never below it.
        int maxFilesToList = Math.Min(data.MaxFilesToList, 50);

        resource.StatusCode = ResourceStatusCodeDto.Green;
        resource.ErrorCode = 0;

        int oldFilesCount = 0;
        int oldWarningFilesCount = 0;

        List<string> oldFileNames = new();
        List<string> oldWarningFileNames = new();

        foreach (var file in data.Files ?? Enumerable.Empty<SmbWindowsFileInfo>())
        {
            var evalTime = GetEvaluationTime(file, data.TimeEvaluationType);

            // DateTime.ToUniversalTime treats a Local or Unspecified kind as local time and leaves
            // a Utc kind unchanged.
            var evalTimeForFile = evalTime.ToUniversalTime();

            // The error cutoff is tested first, so each file falls into at most one bucket. With
            // collection at 12:00 UTC, ErrorTimeSpan 2h and WarningTimeSpan 1h, the cutoffs are
            // 10:00 and 11:00; the factory decides whether a file time counts as old against them.
            if (_resourceFactory.IsFileOld(evalTimeForFile, evalTimeUtc - data.ErrorTimeSpan))
            {
                oldFilesCount++;
                if (data.ReturnAllFileNames && oldFileNames.Count < maxFilesToList)
                {
                    // The listed time is the file's own unconverted value, formatted with the
                    // current culture's general pattern.
                    oldFileNames.Add($"{file.FileName} | {evalTime:G}");
                }
            }
            else if (_resourceFactory.IsFileOld(evalTimeForFile, evalTimeUtc - data.WarningTimeSpan))
            {
                oldWarningFilesCount++;
                if (data.ReturnAllFileNames && oldWarningFileNames.Count < maxFilesToList)
                {
                    oldWarningFileNames.Add($"{file.FileName} | {evalTime:G}");
                }
            }
        }

        // Used when no threshold is crossed; a null or empty success message adds no line to the
        // log.
        string resultMessage = data.SuccessMessage ?? string.Empty;

        if (oldFilesCount > 0)
        {
            resource.StatusCode = ResourceStatusCodeDto.Red;
            resultMessage = GetLogTextWithPrefix(
                data.ErrorMessage,
                $"Files in the specified folder have surpassed the error threshold time limit of {ToReadableString(data.ErrorTimeSpan)}.");
        }
        else if (oldWarningFilesCount > 0)
        {
            resource.StatusCode = ResourceStatusCodeDto.Yellow;
            resultMessage = GetLogTextWithPrefix(
                data.WarningMessage,
                $"Files in the specified folder have surpassed the warning threshold time limit of {ToReadableString(data.WarningTimeSpan)}.");
        }

        // Counts must be strictly greater than the thresholds. An error-count breach can raise an
        // age-based Yellow to Red and replace its message, while a warning-count breach applies
        // only while still Green. With WarningCount 10 and ErrorCount 20, 15 fresh files give
        // Yellow and 25 files give Red.
        if (data.CountEvaluationEnabled)
        {
            if (resource.StatusCode != ResourceStatusCodeDto.Red && fileCount > data.ErrorCount)
            {
                resource.StatusCode = ResourceStatusCodeDto.Red;
                resultMessage = GetLogTextWithPrefix(
                    data.ErrorMessage,
                    $"There are more files in the specified folder than the error threshold count of {data.ErrorCount}.");
            }
            else if (resource.StatusCode == ResourceStatusCodeDto.Green && fileCount > data.WarningCount)
            {
                resource.StatusCode = ResourceStatusCodeDto.Yellow;
                resultMessage = GetLogTextWithPrefix(
                    data.WarningMessage,
                    $"There are more files in the specified folder than the warning threshold count of {data.WarningCount}.");
            }
        }

        // Log order: error-age file names, then the status message, then warning-age file names,
        // then any notes about invalid time-span settings.
        var logTextLines = new List<string>();

        logTextLines.AddRange(oldFileNames);

        if (!string.IsNullOrEmpty(resultMessage))
        {
            logTextLines.Add(resultMessage);
        }

        logTextLines.AddRange(oldWarningFileNames);

        if (data.InvalidWarningTimeSpanRaw is not null)
        {
            logTextLines.Add($"The Warning time span is invalid: {data.InvalidWarningTimeSpanRaw}");
        }

        if (data.InvalidErrorTimeSpanRaw is not null)
        {
            logTextLines.Add($"The Error time span is invalid: {data.InvalidErrorTimeSpanRaw}");
        }

        resource.LogText = logTextLines.Count > 0
            ? string.Join(Environment.NewLine, logTextLines)
            : string.Empty;
    }

    /// <summary>
    /// Any other enum value falls back to the creation time.
    /// </summary>
    private static DateTime GetEvaluationTime(SmbWindowsFileInfo file, TimeEvaluationType evaluationType)
    {
        return evaluationType switch
        {
            TimeEvaluationType.Created => file.CreatedTime,
            TimeEvaluationType.Modified => file.LastWriteTime,
            _ => file.CreatedTime
        };
    }

    /// <summary>
    /// The custom message sits on its own line above the default text, joined with a fixed CRLF
    /// rather than Environment.NewLine.
    /// </summary>
    private static string GetLogTextWithPrefix(string? prefix, string defaultLogText)
    {
        if (string.IsNullOrWhiteSpace(prefix))
        {
            return defaultLogText;
        }

        return $"{prefix}\r\n{defaultLogText}";
    }

    /// <summary>
    /// Lists the days, hours and minutes components, and shows seconds only when none of those
    /// appear. For example, 1 day 2 hours 30 seconds gives "1 day, 2 hours". Sub-second or negative
    /// spans produce "0 seconds", because their components are never positive.
    /// </summary>
    private static string ToReadableString(TimeSpan timeSpan)
    {
        var parts = new List<string>();

        if (timeSpan.Days > 0)
        {
            parts.Add($"{timeSpan.Days} day{(timeSpan.Days != 1 ? "s" : "")}");
        }
        if (timeSpan.Hours > 0)
        {
            parts.Add($"{timeSpan.Hours} hour{(timeSpan.Hours != 1 ? "s" : "")}");
        }
        if (timeSpan.Minutes > 0)
        {
            parts.Add($"{timeSpan.Minutes} minute{(timeSpan.Minutes != 1 ? "s" : "")}");
        }
        if (parts.Count == 0 && timeSpan.Seconds > 0)
        {
            parts.Add($"{timeSpan.Seconds} second{(timeSpan.Seconds != 1 ? "s" : "")}");
        }

        return parts.Count > 0 ? string.Join(", ", parts) : "0 seconds";
    }

    /// <summary>
    /// Generates a human-readable description of the resource.
    /// </summary>
    private static string GenerateDescription(SmbWindowsUnionType data)
    {
        // Each AppendLine adds a line break, so the description ends with a trailing newline.
        var sb = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(data.Description))
        {
            sb.AppendLine(data.Description);
            sb.AppendLine("--------------");
        }

        sb.AppendLine($"Folder: {data.FolderPath}");

        if (!string.IsNullOrWhiteSpace(data.Filter))
        {
            sb.AppendLine($"Filter: {data.Filter}");
        }

        sb.AppendLine($"Warning time span: {ToReadableString(data.WarningTimeSpan)}");
        sb.AppendLine($"Error time span: {ToReadableString(data.ErrorTimeSpan)}");

        return sb.ToString();
    }

    /// <summary>
    /// Picks the largest whole unit present and shows the next one or two below it. For example, 90
    /// minutes gives "1h 30m" and 26 hours gives "1d 2h 0m".
    /// </summary>
    private static string FormatTimeSpan(TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            return $"{timeSpan.Days}d {timeSpan.Hours}h {timeSpan.Minutes}m";
        }
        if (timeSpan.TotalHours >= 1)
        {
            return $"{timeSpan.Hours}h {timeSpan.Minutes}m";
        }
        if (timeSpan.TotalMinutes >= 1)
        {
            return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";
        }
        return $"{timeSpan.Seconds}s";
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the TB unit is reached, and keeps up to two
    /// decimals. For example, 1536 bytes gives "1.5 KB".
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        int order = 0;
        double size = bytes;
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        return $"{size:0.##} {sizes[order]}";
    }

    /// <summary>
    /// Reads CurrentValue on each call, so changed settings apply to later messages. A non-positive
    /// id yields empty strings, and an id missing from the settings yields the placeholder name
    /// "Application N".
    /// </summary>
    private (string Name, string Description) GetApplication(int applicationId)
    {
        if (applicationId <= 0)
        {
            return (string.Empty, string.Empty);
        }

        var config = _settings.CurrentValue.Monitoring.Applications
            .FirstOrDefault(a => a.ApplicationId == applicationId);

        return config is null
            ? ($"Application {applicationId}", string.Empty)
            : (config.Name, config.Description ?? string.Empty);
    }

    /// <summary>
    /// Adds or updates a resource in the collection.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    /// <param name="configurationId">The configuration ID for tracking category or application changes.</param>
    /// <param name="applicationId">The application ID for composite key lookup.</param>
    private void AddOrUpdate(Resource resource, Guid configurationId, int applicationId)
    {
        // The key takes its application id from the parameter, matching the id
        // HandleResourceDeletion uses.
        var key = new ResourceKey(resource.Name, resource.CategoryId, applicationId);

        // An old entry is removed only when the name is unchanged but the category or application
        // differs. Under that rule, a previous key with a different name is left in place.
        if (_configurationIdToResourceKey.TryGetValue(configurationId, out var previousKey) &&
            previousKey != key &&
            previousKey.Name == key.Name &&
            _resourceByKey.TryRemove(previousKey, out var staleResource))
        {
            Resources.Remove(staleResource);

            _logger.LogInformation(
                "Removed stale Smb/Windows resource after category or application change (ConfigurationId: {ConfigurationId})",
                configurationId);
        }

        // The mapping is updated before the insert, so the next message for this configuration
        // compares against the new key.
        _configurationIdToResourceKey[configurationId] = key;

        if (_resourceByKey.TryGetValue(key, out var existingResource))
        {
            // Finds the entry to replace by reference to the instance stored under this key, then
            // stores the new instance so later replacements can find it.
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
            _resourceByKey[key] = resource;
            _logger.LogDebug(
                "Updated Smb/Windows resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
                resource.Name, configurationId);
        }
        else
        {
            Resources.Add(resource);
            _resourceByKey[key] = resource;
            _logger.LogInformation(
                "Added Smb/Windows resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
                resource.Name, configurationId);
        }
    }
}

/// <summary>
/// Orders by monitor type, then application id, then category id, then configuration name, each
/// with case-insensitive ordinal comparison. Because the ids are strings, "10" sorts before "9". A
/// null other counts as smaller, so this key compares greater.
/// </summary>
public sealed record SmbWindowsResourceKey(string MonitorType, string ApplicationId, string CategoryId, string ConfigurationName) : IComparable<SmbWindowsResourceKey>
{
    public int CompareTo(SmbWindowsResourceKey? other)
    {
        if (other is null)
        {
            return 1;
        }

        var monitorTypeComparison = string.Compare(
            this.MonitorType,
            other.MonitorType,
            StringComparison.OrdinalIgnoreCase);

        if (monitorTypeComparison != 0)
        {
            return monitorTypeComparison;
        }

        var applicationIdComparison = string.Compare(
            this.ApplicationId,
            other.ApplicationId,
            StringComparison.OrdinalIgnoreCase);

        if (applicationIdComparison != 0)
        {
            return applicationIdComparison;
        }

        var categoryComparison = string.Compare(
            this.CategoryId,
            other.CategoryId,
            StringComparison.OrdinalIgnoreCase);

        if (categoryComparison != 0)
        {
            return categoryComparison;
        }

        return string.Compare(
            this.ConfigurationName,
            other.ConfigurationName,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Joins the four parts with "&gt;&gt;&gt;" in the same order that CompareTo uses.
    /// </summary>
    public override string ToString()
    {
        return $"{this.MonitorType}>>>{this.ApplicationId}>>>{this.CategoryId}>>>{this.ConfigurationName}";
    }
}
