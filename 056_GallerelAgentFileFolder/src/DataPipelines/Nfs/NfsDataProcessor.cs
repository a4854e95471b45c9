/*
 * Turns NFS monitoring messages into Resource entries in the Resources collection, and keeps two
 * maps in step: one from configuration id to resource key, and one from key to the Resource
 * instance currently stored. ProcessAsync routes each message. A completion marker sets
 * InitialProsessingComplete, a delete flag goes to HandleResourceDeletion, and any other message
 * is built by CreateResource and stored by AddOrUpdate. CreateResource picks the status from a
 * collection failure, from a scheduled-but-inactive state, or from EvaluateStatus, which grades
 * file timestamps against the warning and error time spans and, optionally, the file count.
 * Exceptions raised while handling a message are logged and that message is dropped, so later
 * messages are still processed.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;
using System.Collections.Concurrent;
using System.Text;

namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs;

/// <summary>
/// Processes NFS pipeline data and converts it to Gallerel resources.
/// </summary>
public sealed class NfsDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<NfsDataProcessor> _logger;
    private readonly CategoryTypeService _categoryTypeService;
    private readonly ILocationsService _locationsService;
    private readonly IResourceFactory _resourceFactory;
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
    private readonly IResourceDeletionService _resourceDeletionService;

    /// <inheritdoc/>
    public bool InitialProsessingComplete { get; private set; }

    /// <inheritdoc/>
    public SourceType HandledType => SourceType.NfsMonitoring;

    /// <inheritdoc/>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Remembers the key each configuration last produced, so AddOrUpdate can find and remove the
    /// old resource when a configuration's name, category or application changes.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ResourceKey> _configurationIdToResourceKey = new();
    /// <summary>
    /// Holds the exact instance stored in Resources for each key; AddOrReplace and removal match
    /// that instance, so this entry must be replaced whenever the collection entry is.
    /// </summary>
    private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="NfsDataProcessor"/> class.
    /// </summary>
    public NfsDataProcessor(
        ILogger<NfsDataProcessor> logger,
        CategoryTypeService categoryTypeService,
        ILocationsService locationsService,
        IResourceFactory resourceFactory,
        IOptionsMonitor<AgentSettingsModel> settingsMonitor,
        IResourceDeletionService resourceDeletionService)
    {
        // Every dependency is required, and a null argument fails construction at once rather than
        // on the first message.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _categoryTypeService = categoryTypeService ?? throw new ArgumentNullException(nameof(categoryTypeService));
        _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
        _resourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
        _settingsMonitor = settingsMonitor ?? throw new ArgumentNullException(nameof(settingsMonitor));
        _resourceDeletionService = resourceDeletionService ?? throw new ArgumentNullException(nameof(resourceDeletionService));
    }

    /// <inheritdoc/>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Messages without NfsType are ignored with a warning; this check sits outside the try
        // block.
        if (message.NfsType is null)
        {
            _logger.LogWarning("Received NFS message with null NfsType");
            return Task.CompletedTask;
        }

        var nfsData = message.NfsType;

        _logger.LogDebug("Processing NFS message for ConfigurationId={ConfigurationId}, Name='{Name}'", nfsData.ConfigurationId, nfsData.Name);

        try
        {
            // The completion marker carries no resource data; it only flips the flag and is
            // checked before the delete and create paths.
            if (nfsData.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for NFS");
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Delete messages skip resource building entirely.
            if (nfsData.Delete)
            {
                HandleResourceDeletion(nfsData);
                return Task.CompletedTask;
            }

            // The resource is stored only after it is fully built, so a throw inside
            // CreateResource leaves both maps and Resources unchanged.
            var resource = CreateResource(nfsData);
            AddOrUpdate(resource, nfsData.ConfigurationId, nfsData.ApplicationId);

            _logger.LogInformation("Processed NFS resource '{ResourceName}' with status {StatusCode}", resource.Name, resource.StatusCode);
        }
        catch (Exception ex)
        {
            // The error is not rethrown; every path returns a completed task, so callers never see
            // a faulted one from this method.
            _logger.LogError(ex, "Error processing NFS folder '{FolderName}' - skipping this resource", nfsData.Name);
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(NfsUnionType nfsData)
    {
        // The name is part of the ResourceKey, so without it no key can be built to look up the
        // resource.
        if (string.IsNullOrEmpty(nfsData.Name))
        {
            _logger.LogWarning("Deletion requested for NFS folder but no name was provided (ConfigurationId={ConfigurationId}, CategoryId={CategoryId}, ApplicationId={ApplicationId})",
                nfsData.ConfigurationId,
                nfsData.CategoryId,
                nfsData.ApplicationId);
            return;
        }

        // Category resolution matches CreateResource, so for resources built there the key equals
        // the one AddOrUpdate stored.
        var effectiveCategoryId = ResourceCategoryHelper.GetEffectiveCategoryId(nfsData.CategoryId, _categoryTypeService.Nfs.CategoryId);
        var resourceKey = new ResourceKey(nfsData.Name, effectiveCategoryId, nfsData.ApplicationId);

        // When nothing is found under the key, the configuration mapping is left in place and only
        // a warning is logged.
        if (!_resourceDeletionService.TryDeleteResource(_resourceByKey, Resources, resourceKey, out _))
        {
            _logger.LogWarning("Deletion requested for NFS folder '{Name}', but resource was not found", nfsData.Name);
            return;
        }

        // The mapping is dropped only after a successful delete, so a later message for this
        // configuration does not look for a key that no longer exists.
        _configurationIdToResourceKey.TryRemove(nfsData.ConfigurationId, out _);

        _logger.LogInformation("Removed NFS resource '{ResourceName}'", nfsData.Name);
    }

    private Resource CreateResource(NfsUnionType data)
    {
        var effectiveCategoryId = ResourceCategoryHelper.GetEffectiveCategoryId(data.CategoryId, _categoryTypeService.Nfs.CategoryId);
        // Resolves the application name and description from current settings; see GetApplication
        // for the empty and unknown cases.
        var (applicationName, applicationDescription) = GetApplication(data.ApplicationId);

        // Starts at OK with empty log text; each branch below either overwrites these values or
        // returns a different resource.
        var resource = new Resource
        {
            Name = data.Name,
            Description = GenerateDescription(data),
            CategoryId = effectiveCategoryId,
            ApplicationId = data.ApplicationId,
            Application = applicationName,
            ApplicationDescription = applicationDescription,
            StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = default
        };

        // Handle collection failure
        if (data.CollectionFailed)
        {
            // Connection errors get a fixed lead-in before ErrorText; other failures use ErrorText
            // alone, or empty text when it is null.
            if (data.IsConnectionError)
            {
                resource.LogText = $"Unable to connect to the NFS share, review the diagnostics log files for more details. Error: {data.ErrorText}";
            }
            else
            {
                resource.LogText = data.ErrorText ?? string.Empty;
            }

            // A failed collection ends here with Unavailable and ErrorCode 1, and file evaluation
            // is skipped.
            resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.ErrorCode = 1;
            return resource;
        }

        // Handle scheduled but not yet active
        if (data.IsScheduledButNotActive)
        {
            // Builds a location configuration from the message for the factory. The resource
            // created above is discarded on this path, and the time spans are passed as
            // TimeSpan.ToString text.
            var config = NfsLocationConfiguration.CreateDefault();
            config.Name = data.Name ?? string.Empty;
            config.Description = data.Description ?? string.Empty;
            config.Folder = data.FolderPath ?? string.Empty;
            config.WarningTimeSpan = data.WarningTimeSpan.ToString();
            config.ErrorTimeSpan = data.ErrorTimeSpan.ToString();
            config.ApplicationId = data.ApplicationId;

            return _resourceFactory.CreateScheduledNotActiveResource(config, effectiveCategoryId, applicationName, applicationDescription);
        }

        // Normal evaluation
        EvaluateStatus(resource, data);

        return resource;
    }

    private void EvaluateStatus(Resource resource, NfsUnionType data)
    {
        var collectionTime = data.CollectionTime;
        // Both thresholds are measured back from the collection time in UTC rather than from the
        // current clock.
        var collectionTimeUtc = collectionTime.UtcDateTime;

        // Resets status so the evaluation starts from OK even if the resource was changed earlier.
        resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK;
        resource.ErrorCode = default;

        int errors = 0;
        int warnings = 0;
        bool inaccessibleFolderFound = false;

        foreach (var file in data.Files)
        {
            // A directory entry named "N/A" marks an unreadable folder. Only the first one sets
            // Unavailable and the log text, and such entries are never graded by age.
            if (file.Name == "N/A" && file.IsDirectory)
            {
                if (!inaccessibleFolderFound)
                {
                    inaccessibleFolderFound = true;
                    resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
                    resource.ErrorCode = 1;
                    resource.LogText = "One or more inaccessible folders found";
                }
                continue;
            }

            // Modified selects the modification timestamp; every other evaluation type uses the
            // creation timestamp.
            var evaluationTime = data.TimeEvaluationType == TimeEvaluationType.Modified
                ? file.ModifiedDateTime
                : file.CreateDateTime;

            // The cutoff is collection time minus the span; for example, 12:00 with a 2-hour error
            // span gives 10:00. Because the error test comes first, a file past both cutoffs
            // counts once, as an error.
            if (_resourceFactory.IsFileOld(evaluationTime, collectionTimeUtc - data.ErrorTimeSpan))
            {
                errors++;
            }
            else if (_resourceFactory.IsFileOld(evaluationTime, collectionTimeUtc - data.WarningTimeSpan))
            {
                warnings++;
            }
        }

        // This count is the raw size of Files, so it includes any "N/A" directory entries.
        var fileCount = data.Files.Count;
        string defaultLogText = data.SuccessMessage ?? string.Empty;
        Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusFromTime = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK;

        // One error file is enough for Error; otherwise one warning file is enough for Warning,
        // and each replaces the success message.
        if (errors > 0)
        {
            statusFromTime = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            defaultLogText = GetLogTextWithPrefix(data.ErrorMessage, $"Files in the specified folder have surpassed the error threshold time limit of {data.ErrorTimeSpan.ToReadableString()}");
        }
        else if (warnings > 0)
        {
            statusFromTime = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
            defaultLogText = GetLogTextWithPrefix(data.WarningMessage, $"Files in the specified folder have surpassed the warning threshold time limit of {data.WarningTimeSpan.ToReadableString()}");
        }

        if (data.CountEvaluationEnabled)
        {
            // Count rules can only raise the status, and both comparisons are strict. For example,
            // a time-based Warning with 5 files and ErrorCount 3 becomes Error, while 3 files
            // stays Warning. The warning count applies only when the status is still OK.
            if (statusFromTime != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error && fileCount > data.ErrorCount)
            {
                statusFromTime = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                defaultLogText = GetLogTextWithPrefix(data.ErrorMessage, $"There are more files in the specified folder than the error threshold count of {data.ErrorCount}");
            }
            else if (statusFromTime == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK && fileCount > data.WarningCount)
            {
                statusFromTime = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                defaultLogText = GetLogTextWithPrefix(data.WarningMessage, $"There are more files in the specified folder than the warning threshold count of {data.WarningCount}");
            }
        }

        // The file listing is added only when no inaccessible folder was found. It lists every
        // entry below any threshold text and uses the same timestamp choice as the grading.
        if (!inaccessibleFolderFound && data.ReturnAllFileNames)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(defaultLogText))
            {
                sb.AppendLine(defaultLogText);
                sb.AppendLine("--------------");
            }

            sb.AppendLine($"Collected {data.Files.Count} files:");
            foreach (var file in data.Files)
            {
                var evaluationTime = data.TimeEvaluationType == TimeEvaluationType.Modified
                    ? file.ModifiedDateTime
                    : file.CreateDateTime;
                sb.AppendLine($"- {file.Name} ({file.Size} bytes, {evaluationTime})");
            }
            defaultLogText = sb.ToString();
        }

        // If we already set LogText due to inaccessible folders, append the threshold info when the status is not OK
        if (inaccessibleFolderFound)
        {
            if (statusFromTime != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK)
            {
                resource.LogText += "\r\n" + defaultLogText;
            }
        }
        else
        {
            // Without inaccessible folders, the evaluated status and text replace the values on
            // the resource.
            resource.StatusCode = statusFromTime;
            resource.LogText = defaultLogText;
        }
    }

    private static string GetLogTextWithPrefix(string? prefix, string defaultLogText)
    {
        // A null, empty or whitespace prefix is dropped; otherwise the prefix and the text are
        // joined by a CRLF.
        if (string.IsNullOrWhiteSpace(prefix))
            return defaultLogText;

        return $"{prefix}\r\n{defaultLogText}";
    }

    private static string GenerateDescription(NfsUnionType data)
    {
        var sb = new StringBuilder();
        // The description and its dashed separator appear only when a non-blank description is
        // present; the folder and time-span lines are always written.
        if (!string.IsNullOrWhiteSpace(data.Description))
        {
            sb.AppendLine(data.Description);
            sb.AppendLine("--------------");
        }

        sb.AppendLine($"Folder: {data.FolderPath}");
        sb.AppendLine($"Warning time span: {data.WarningTimeSpan.ToReadableString()}");
        sb.AppendLine($"Error time span: {data.ErrorTimeSpan.ToReadableString()}");
        
        return sb.ToString();
    }

    private (string ApplicationName, string ApplicationDescription) GetApplication(int applicationId)
    {
        // Zero or a negative id means no application, which gives an empty name and description.
        if (applicationId <= 0)
            return (string.Empty, string.Empty);

        // CurrentValue is read on each call, so a settings change is used from the next message
        // onward.
        var application = _settingsMonitor.CurrentValue.Monitoring.Applications
            .FirstOrDefault(a => a.ApplicationId == applicationId);

        // An id missing from settings gets a placeholder name that contains the id.
        if (application is null)
            return ($"Application {applicationId}", string.Empty);

        return (application.Name, application.Description ?? string.Empty);
    }

    private void AddOrUpdate(Resource resource, Guid configurationId, int applicationId)
    {
        // The key uses the name and category of the built resource, so it reflects any category
        // resolution done while building.
        var resourceKey = new ResourceKey(resource.Name, resource.CategoryId, applicationId);

        // Remove stale entries when configuration identity was unchanged but resource shape changed.
        if (_configurationIdToResourceKey.TryGetValue(configurationId, out var previousKey) &&
            previousKey != resourceKey &&
            _resourceByKey.TryRemove(previousKey, out var staleResource))
        {
            // For example, if a configuration is renamed from A to B, its previous key differs
            // from the new one, so A's resource is removed from both the map and Resources before
            // B is stored.
            Resources.Remove(staleResource);
            _logger.LogInformation("Removed stale NFS resource after configuration rename (ConfigurationId: {ConfigurationId})", configurationId);
        }

        // The latest key is recorded for the configuration whether or not a stale entry was
        // removed.
        _configurationIdToResourceKey[configurationId] = resourceKey;

        if (_resourceByKey.TryGetValue(resourceKey, out var existingResource))
        {
            // Replaces the instance the map points to and then updates the map, so the collection
            // and the map keep referring to the same object.
            Resources.AddOrReplace(resource, r => r == existingResource);
            _resourceByKey[resourceKey] = resource;
            _logger.LogDebug("Updated NFS resource '{ResourceName}' (ConfigurationId: {ConfigurationId})", resource.Name, configurationId);
        }
        else
        {
            // A key seen for the first time is added to both the collection and the map.
            Resources.Add(resource);
            _resourceByKey[resourceKey] = resource;
            _logger.LogInformation("Added NFS resource '{ResourceName}' (ConfigurationId: {ConfigurationId})", resource.Name, configurationId);
        }
    }
}
