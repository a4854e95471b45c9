/*
 * Turns FTP monitoring messages into Resource entries in the shared Resources collection.
 * ProcessAsync routes each message: a completion signal sets InitialProsessingComplete, a deletion
 * goes to the deletion service, and anything else is built by CreateResource and stored by
 * AddOrUpdate. Two dictionaries are kept in step with Resources: configuration id to the key it
 * last produced, and key to the exact Resource instance held in the collection. Together they let
 * a renamed configuration drop its stale entry and let updates replace the right object.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System.Collections.Concurrent;
using System.Text;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp;

public sealed class FtpDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<FtpDataProcessor> _logger;
    private readonly CategoryTypeService _categoryTypeService;
    private readonly ILocationsService _locationsService;
    private readonly IResourceFactory _resourceFactory;

private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
private readonly IResourceDeletionService _resourceDeletionService;

/// <summary>
/// Holds the key each configuration last produced. AddOrUpdate reads it to spot renames, and it is
/// cleared only after a deletion actually removes a resource.
/// </summary>
private readonly ConcurrentDictionary<Guid, ResourceKey> _configurationIdToResourceKey = new();
/// <summary>
/// Holds the same Resource instance that sits in Resources. AddOrUpdate replaces entries by
/// reference, so this map must always be updated together with the collection.
/// </summary>
private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();
    public ResourceCollection Resources { get; } = new();
    /// <summary>
    /// Set only by a message carrying InitialCollectionComplete, and nothing in this class resets
    /// it.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    /// <summary>
    /// Indicates the source type this processor handles.
    /// </summary>
    public SourceType HandledType => SourceType.FtpMonitoring;

public FtpDataProcessor(
    ILogger<FtpDataProcessor> logger,
    CategoryTypeService categoryTypeService,
    ILocationsService locationsService,
    IResourceFactory resourceFactory,
    IOptionsMonitor<AgentSettingsModel> settingsMonitor,
    IResourceDeletionService resourceDeletionService)
{
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    _categoryTypeService = categoryTypeService ?? throw new ArgumentNullException(nameof(categoryTypeService));
    _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
    _resourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
    _settingsMonitor = settingsMonitor ?? throw new ArgumentNullException(nameof(settingsMonitor));
    _resourceDeletionService = resourceDeletionService ?? throw new ArgumentNullException(nameof(resourceDeletionService));
}

/// <summary>
/// Checks run in a fixed order: the completion signal wins over Delete, and Delete wins over
/// building a resource. The work is synchronous and the token is not used.
/// </summary>
public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
{
    // A message without FtpType is logged and ignored, and no state changes.
    if (message.FtpType == null)
    {
        _logger.LogWarning("Received Ftp message with null FtpType");
        return Task.CompletedTask;
    }

    var ftpData = message.FtpType;

    _logger.LogDebug("Processing FTP message for ConfigurationId={ConfigurationId}, Name='{Name}'",
        ftpData.ConfigurationId, ftpData.Name);

    try
    {
        // Check for initial collection complete signal
        if (ftpData.InitialCollectionComplete)
        {
            _logger.LogDebug("Initial collection complete for FTP");
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

            // Handle deletion requests - immediately remove the resource from the collection
            if (ftpData.Delete)
            {
                HandleResourceDeletion(ftpData);
                return Task.CompletedTask;
            }

        // Create and add the resource
        var resource = CreateResource(ftpData);
        AddOrUpdate(resource, ftpData.ConfigurationId, ftpData.ApplicationId);

        _logger.LogInformation(
            "Processed FTP resource '{ResourceName}' with status {StatusCode}",
            resource.Name, resource.StatusCode);
    }
    catch (Exception ex)
    {
        // Exceptions are logged and not rethrown, so the caller still receives a completed task
        // and the message is simply skipped.
        _logger.LogError(ex,
            "Error processing FTP folder '{FolderName}' - skipping this resource",
            ftpData.Name);
    }

    return Task.CompletedTask;
}

/// <summary>
/// For the deletion to find the entry, this key must equal the one AddOrUpdate built from the
/// resource's name, category and application id.
/// </summary>
private void HandleResourceDeletion(FtpUnionType ftpData)
{
    if (string.IsNullOrEmpty(ftpData.Name))
    {
        _logger.LogWarning(
            "Deletion requested for FTP folder but no name was provided (ConfigurationId={ConfigurationId}, CategoryId={CategoryId}, ApplicationId={ApplicationId})",
            ftpData.ConfigurationId, ftpData.CategoryId, ftpData.ApplicationId);
        return;
    }

    var categoryId = ResourceCategoryHelper.GetEffectiveCategoryId(
        ftpData.CategoryId, _categoryTypeService.FtpFtps.CategoryId);

    var resourceKey = new ResourceKey(ftpData.Name, categoryId, ftpData.ApplicationId);

    if (!_resourceDeletionService.TryDeleteResource(_resourceByKey, Resources, resourceKey, out _))
    {
        _logger.LogWarning(
            "Deletion requested for FTP folder '{Name}', but resource was not found",
            ftpData.Name);
        return;
    }

    // The configuration mapping is dropped only when a resource was actually removed. If the
    // resource is not found, the mapping stays in place.
    _configurationIdToResourceKey.TryRemove(ftpData.ConfigurationId, out _);

    _logger.LogInformation(
        "Removed FTP resource '{ResourceName}'",
        ftpData.Name);
}

/// <summary>
/// Yields one of three outcomes: a failed-collection resource, a scheduled-but-inactive resource
/// from the factory, or a resource whose status comes from EvaluateStatus. A CategoryId of 0 or
/// below falls back to the FtpFtps category, so 0 gives the default category and 7 stays 7.
/// </summary>
private Resource CreateResource(FtpUnionType data)
{
    // Get category and application info
    int categoryId = data.CategoryId > 0
        ? data.CategoryId
        : _categoryTypeService.FtpFtps.CategoryId;

    var (appName, appDescription) = GetApplication(data.ApplicationId);

    // Create base resource
    var resource = new Resource()
    {
        Name = data.Name,
        Description = GenerateDescription(data),
        CategoryId = categoryId,
        ApplicationId = data.ApplicationId,
        Application = appName,
        ApplicationDescription = appDescription,
        StatusCode = ResourceStatusCodeDto.Success,
        LogText = string.Empty,
        ErrorCode = 0,
    };

    // Check if collection failed
    if (data.CollectionFailed)
    {
        // The connection flag only changes the wording. Both branches set UnableToConnect with
        // ErrorCode 1 and skip file evaluation.
        if (data.IsConnectionError)
        {
            resource.LogText = $"Unable to connect to the FTP/FTPS service, review the diagnostics log files for more details. Error: {data.ErrorText} ({data.Host}:{data.Port})";
        }
        else
        {
            resource.LogText = $"There is a problem performing the Monitoring evaluation for files on the FTP/FTPS service. Please check the diagnostics log files for more information. Error: {data.ErrorText} ({data.Host}:{data.Port})";
        }
        resource.StatusCode = ResourceStatusCodeDto.UnableToConnect;
        resource.ErrorCode = 1;
        return resource;
    }

    // Check if folder is scheduled but not active
    if (data.IsScheduledButNotActive)
    {
        // The resource built above is discarded on this path. The factory builds its own resource
        // from a default configuration filled from the message, with both time spans passed as
        // text.
        var config = Settings.Configurations.FtpLocationConfiguration.CreateDefault();
        config.Name = data.Name ?? string.Empty;
        config.Description = data.Description ?? string.Empty;
        config.Folder = data.FolderPath ?? string.Empty;
        config.WarningTimeSpan = data.WarningTimeSpan.ToString();
        config.ErrorTimeSpan = data.ErrorTimeSpan.ToString();
        config.ApplicationId = data.ApplicationId;

        return _resourceFactory.CreateScheduledNotActiveResource(config, categoryId, appName, appDescription);
    }

    // Evaluate file timestamps and count
    EvaluateStatus(resource, data);

    return resource;
}

/// <summary>
/// Status starts at Success, is raised by file age, and can then be raised again by file count.
/// Each file is counted at most once: it is first checked against CollectionTime minus
/// ErrorTimeSpan, and only if that fails, against CollectionTime minus WarningTimeSpan. For
/// example, a collection at 12:00 with a 2h error span and a 1h warning span gives cutoffs of 10:00
/// and 11:00.
/// </summary>
private void EvaluateStatus(Resource resource, FtpUnionType data)
{
    var fileCount = data.Files.Count;
    var currentTime = data.CollectionTime;

    // Initialize to success
    resource.StatusCode = ResourceStatusCodeDto.Success;
    resource.ErrorCode = 0;

    // Count files by their timestamp
    int filesOlderThanErrorThreshold = 0;
    int filesOlderThanWarningThreshold = 0;

    foreach (var file in data.Files)
    {
        var fileTimestamp = file.Modified;

        if (_resourceFactory.IsFileOld(fileTimestamp, currentTime - data.ErrorTimeSpan))
        {
            filesOlderThanErrorThreshold++;
        }
        else if (_resourceFactory.IsFileOld(fileTimestamp, currentTime - data.WarningTimeSpan))
        {
            filesOlderThanWarningThreshold++;
        }
    }

    // SuccessMessage is the default text and is replaced whenever a threshold is crossed.
    var logText = data.SuccessMessage ?? string.Empty;

    // Determine status based on time evaluation
    if (filesOlderThanErrorThreshold > 0)
    {
        resource.StatusCode = ResourceStatusCodeDto.Error;
        logText = GetLogTextWithPrefix(data.ErrorMessage, "Files in the specified folder have surpassed the error threshold time limit of " + data.ErrorTimeSpan.ToReadableString());
    }
    else if (filesOlderThanWarningThreshold > 0)
    {
        resource.StatusCode = ResourceStatusCodeDto.Warning;
        logText = GetLogTextWithPrefix(data.WarningMessage, "Files in the specified folder have surpassed the warning threshold time limit of " + data.WarningTimeSpan.ToReadableString());
    }

    // Check error count evaluation (overrides time-based status if triggered)
    if (data.CountEvaluationEnabled)
    {
        // Count checks use strict greater-than. With ErrorCount 10 and WarningCount 5, 11 files
        // raise the status to Error even if time gave Warning, while 7 files turn only a Success
        // into Warning. A time-based Warning keeps its own text.
        if (resource.StatusCode != ResourceStatusCodeDto.Error && fileCount > data.ErrorCount)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            logText = GetLogTextWithPrefix(data.ErrorMessage, $"There are more files in the specified folder than the error threshold count of {data.ErrorCount}");
        }
        else if (resource.StatusCode == ResourceStatusCodeDto.Success && fileCount > data.WarningCount)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            logText = GetLogTextWithPrefix(data.WarningMessage, $"There are more files in the specified folder than the warning threshold count of {data.WarningCount}");
        }
    }

    // Return all file names if configured
    if (data.ReturnAllFileNames)
    {
        // The file list is appended after any status text and a separator, so the status text is
        // never lost.
        var fileListBuilder = new StringBuilder();

        if (!string.IsNullOrEmpty(logText))
        {
            fileListBuilder.AppendLine(logText);
            fileListBuilder.AppendLine("--------------");
        }

        fileListBuilder.AppendLine($"Collected {data.Files.Count} files:");

        foreach (var file in data.Files)
        {
            fileListBuilder.AppendLine($"- {file.Name} ({file.Size} bytes, {file.Modified})");
        }

        logText = fileListBuilder.ToString();
    }

    resource.LogText = logText;
}

/// <summary>
/// A null, empty or whitespace-only prefix is ignored. Otherwise the prefix and the default text
/// are joined with CRLF.
/// </summary>
private static string GetLogTextWithPrefix(string? prefix, string defaultLogText)
{
    if (string.IsNullOrWhiteSpace(prefix))
    {
        return defaultLogText;
    }
    return prefix + "\r\n" + defaultLogText;
}

/// <summary>
/// Generates a descriptive text for the resource.
/// </summary>
private static string GenerateDescription(FtpUnionType data)
{
    // The user description and its separator appear only when the description has visible text.
    // Folder and both time spans are always listed.
    var description = new StringBuilder();

    if (!string.IsNullOrWhiteSpace(data.Description))
    {
        description.AppendLine(data.Description);
        description.AppendLine("--------------");
    }

    description.AppendLine($"Folder: {data.FolderPath}");
    description.AppendLine($"Warning time span: {data.WarningTimeSpan.ToReadableString()}");
    description.AppendLine($"Error time span: {data.ErrorTimeSpan.ToReadableString()}");

    return description.ToString();
}

/// <summary>
/// Reads CurrentValue on every call, so reloaded settings take effect on the next message. An id of
/// 0 or below gives empty strings, and an id not in the settings gives a placeholder name.
/// </summary>
private (string Name, string Description) GetApplication(int applicationId)
{
    if (applicationId <= 0)
    {
        return (string.Empty, string.Empty);
    }

    var application = _settingsMonitor.CurrentValue.Monitoring.Applications.FirstOrDefault(a => a.ApplicationId == applicationId);

    if (application == null)
    {
        return ($"Application {applicationId}", string.Empty);
    }

    return (application.Name, application.Description ?? string.Empty);
}

/// <summary>
/// The key uses the category already chosen in CreateResource, so a rename of name, category or
/// application all count as a new key.
/// </summary>
private void AddOrUpdate(Resource resource, Guid configurationId, int applicationId)
{
    var resourceKey = new ResourceKey(
        resource.Name,
        resource.CategoryId,
        applicationId);

    // If this configuration previously produced a different resource key/name (e.g., folder rename),
    // remove the stale resource to avoid leaving a "sticky" status in Gallerel.
    if (_configurationIdToResourceKey.TryGetValue(configurationId, out var previousKey) && previousKey != resourceKey)
    {
        // The stale entry is removed from both stores only if it is still present in the key map.
        if (_resourceByKey.TryRemove(previousKey, out var staleResource))
        {
            Resources.Remove(staleResource);
            _logger.LogInformation(
                "Removed stale FTP resource after configuration rename (ConfigurationId: {ConfigurationId})",
                configurationId);
        }
    }

    // The mapping is moved to the new key before storing, so the next message compares against
    // this key.
    _configurationIdToResourceKey[configurationId] = resourceKey;

    if (_resourceByKey.TryGetValue(resourceKey, out var existingResource))
    {
        // The match is on the exact stored instance rather than on equality, so the key map and
        // the collection must hold the same object.
        Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
        _resourceByKey[resourceKey] = resource;

        _logger.LogDebug(
            "Updated FTP resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
            resource.Name, configurationId);
    }
    else
    {
        Resources.Add(resource);
        _resourceByKey[resourceKey] = resource;

        _logger.LogInformation(
            "Added FTP resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
            resource.Name, configurationId);
    }
}
}
