using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

/// <summary>
/// Processes Boomi Process schedule data into Gallerel Resource objects.
/// Maps Boomi Process concepts to Gallerel hierarchy and evaluates health based on schedule status.
/// </summary>
public class BoomiProcessProcessor(
    CategoryTypeService categoryTypes,
    ILogger<BoomiProcessProcessor> logger,
    IOptionsMonitor<AgentSettingsModel> settingsMonitor) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<BoomiProcessProcessor> _logger = logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor = settingsMonitor;

    public SourceType HandledType => SourceType.Process;
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Fast dictionary for identifying Process resources by unique key: Name + Application + CategoryId.
    /// Enables O(1) lookups instead of O(n) linear search in ResourceCollection.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    /// <summary>
    /// Index to map Boomi ResourceId to ResourceKey for fast deletion lookups.
    /// </summary>
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = new();

    /// <summary>
    /// Key last added for each ResourceId and Boomi ProcessId, so a process moved to another
    /// folder is told from another process of the same name in another folder.
    /// </summary>
    private readonly Dictionary<(string ResourceId, Guid ProcessId), ResourceKey> _processKeyIndex = new();

    public async Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var boomiData = message.BoomiMonitoringType;
            
            if (boomiData == null)
            {
                _logger.LogWarning("Received message with null BoomiMonitoringType");
                return;
            }
            
            // Check for initial collection complete marker
            if (boomiData.InitialCollectionComplete)
            {
                // The marker carries no resource data; it only flags that the initial pass is
                // done.
                InitialProsessingComplete = true;
                _logger.LogDebug("Boomi Process: Initial processing complete flag set");
                return;
            }
            
            // Handle deletion message using ResourceId lookup
            if (boomiData.Delete)
            {
                HandleResourceDeletion(message);
                return;
            }
            
            // Convert Boomi Schedule data to Gallerel Resource
            var (resource, resourceId) = GetResource(message, token);
            
            // Add or update resource in collection
            AddOrUpdate(resource, resourceId, boomiData.ProcessScheduleStatus!.ProcessId);
        }
        catch (Exception ex)
        {
            // Resource-level error isolation - log and continue
            var resourceName = message?.BoomiMonitoringType?.ProcessScheduleStatus?.ProcessId is Guid scheduleId && 
                              message?.BoomiMonitoringType?.ProcessScheduleStatus?.AtomId is Guid atomId
                ? $"{scheduleId}_{atomId}"  // Use schedule + atom ID as identifier
                : "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";
            _logger.LogError(ex, "Error processing Process resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                resourceName, accountName);
        }

        // No awaited work happens above; this only satisfies the async signature.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Handles resource deletion using ResourceId and backward-compatible schedule-based lookup.
    /// </summary>
    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var boomiData = message.BoomiMonitoringType;
        
        if (boomiData == null)
        {
            _logger.LogWarning("Received deletion message with null BoomiMonitoringType");
            return;
        }
        
        // Primary deletion path: use ResourceId
        if (!string.IsNullOrEmpty(boomiData.ResourceId))
        {
            // Fast O(1) lookup using dictionaries
            if (_resourceIdIndex.TryGetValue(boomiData.ResourceId, out var resourceKey) && 
                _resourceIndex.TryGetValue(resourceKey, out var existingResource))
            {
                // Remove from all data structures
                Resources.Remove(existingResource);
                _resourceIndex.Remove(resourceKey);
                _resourceIdIndex.Remove(boomiData.ResourceId);
                
                _logger.LogInformation("Boomi: Removed Process '{ResourceName}' (ResourceId: {ResourceId})",
                    resourceKey.Name, boomiData.ResourceId);
            }
            else
            {
                _logger.LogDebug("Boomi: Process with ResourceId '{ResourceId}' not found in index", boomiData.ResourceId);
            }
            return;
        }
        
        // Fallback for backward compatibility
        if (boomiData.ProcessScheduleStatus != null && boomiData.AccountName != null)
        {
            // Key and id must be built exactly as in GetResource or the lookup misses; an absent
            // ProcessName falls back to the same "Process_" plus id name.
            var categoryId = _categoryTypes.Process.CategoryId;
            var scheduleName = boomiData.ProcessName ?? $"Process_{boomiData.ProcessScheduleStatus.ProcessId}";
            var applicationName = BuildApplicationName(
                boomiData.AccountName,
                boomiData.EnvironmentName,
                boomiData.AtomName,
                boomiData.FolderFullPath);
            
            var resourceKey = new ResourceKey(scheduleName, applicationName, categoryId);
            
            // Construct stable ResourceId from schedule identifiers
            var resourceId = ResourceIdHelper.ForProcess(
                boomiData.AccountId,
                boomiData.EnvironmentName,
                boomiData.AtomName ?? string.Empty,
                scheduleName);
            
            // When no resource matches the rebuilt key, control falls through to the warning below
            // rather than returning.
            if (_resourceIndex.TryGetValue(resourceKey, out var existingResource))
            {
                Resources.Remove(existingResource);
                _resourceIndex.Remove(resourceKey);
                // The id is rebuilt from the same inputs as in GetResource, so it removes the
                // entry AddOrUpdate stored for this resource.
                _resourceIdIndex.Remove(resourceId);
                _logger.LogInformation("Boomi: Removed Process '{ResourceName}' from Application '{ApplicationName}'",
                    scheduleName, applicationName);
                return;
            }
        }

        _logger.LogWarning("Received deletion message but could not identify Process resource to delete");
    }

    private (Resource resource, string resourceId) GetResource(MonitorUnionType message, CancellationToken token)
    {
        var boomiData = message.BoomiMonitoringType;

        if (boomiData.ProcessScheduleStatus == null || boomiData.AccountName == null)
        {
            // Only deletion and the completion marker may arrive without schedule data; an update
            // lacking it throws here and the catch in ProcessAsync logs and skips it.
            throw new InvalidOperationException("GetResource called with incomplete Boomi Process data");
        }

        var processSchedule = boomiData.ProcessScheduleStatus;

        // Extract Boomi-specific parameters
        var categoryId = _categoryTypes.Process.CategoryId;
        var scheduleName = boomiData.ProcessName ?? $"Process_{processSchedule.ProcessId}";
        var applicationName = BuildApplicationName(
            boomiData.AccountName,
            boomiData.EnvironmentName,
            boomiData.AtomName,
            boomiData.FolderFullPath);

        var status = EvaluateScheduleStatus(processSchedule);
        
        var processStatusCode = status.statusCode;
        var processLogText = status.logText;

        // If schedule is enabled, evaluate process threshold based on in-process executions
        if (processStatusCode == ResourceStatusCodeDto.Ok && boomiData.InProcessExecutions != null)
        {
            var thresholdResult = EvaluateProcessThreshold(boomiData.InProcessExecutions, 
                boomiData.AccountName, 
                scheduleName, 
                boomiData.AtomName ?? string.Empty,
                boomiData.FolderFullPath ?? string.Empty);
            
            // An Ok threshold result keeps the empty log text from the schedule evaluation rather
            // than replacing it.
            if (thresholdResult.statusCode != ResourceStatusCodeDto.Ok)
            {
                processStatusCode = thresholdResult.statusCode;
                processLogText = thresholdResult.logText;
            }
        }

        var resource = new Resource
        {
            Application = applicationName,
            ApplicationDescription = $"Boomi Account: {boomiData.AccountName}",
            CategoryId = categoryId,
            Name = scheduleName,
            Description = $"Process: {scheduleName}, Atom: {boomiData.AtomName ?? "Unknown"}",
            StatusCode = processStatusCode,
            LogText = processLogText,
            ErrorCode = processStatusCode != ResourceStatusCodeDto.Ok ? 1 : 0
        };
        
        // Must produce the same id as the fallback in HandleResourceDeletion, otherwise a later
        // delete by ResourceId cannot find what was added here.
        var resourceId = ResourceIdHelper.ForProcess(
            boomiData.AccountId,
            boomiData.EnvironmentName,
            boomiData.AtomName ?? string.Empty,
            scheduleName);

        return (resource, resourceId);
    }

    /// <summary>
    /// Builds the Application name by truncating the first folder since Account = Organization.
    /// For /Test/Library: Account/Environment/Atom/Library (not Account/Environment/Atom/Test/Library)
    /// </summary>
    private static string BuildApplicationName(string accountName, string? environmentName, string? atomName, string? folderFullPath)
    {
        var parts = new List<string>();
        
        if (!string.IsNullOrEmpty(accountName))
            parts.Add(accountName);
            
        // A missing environment still takes a path segment, so detached atoms group under
        // "Detached" instead of shifting the atom into that position.
        if (!string.IsNullOrEmpty(environmentName))
            parts.Add(environmentName);
        else
            parts.Add("Detached");
            
        if (!string.IsNullOrEmpty(atomName))
            parts.Add(atomName);

        // Truncate first folder since Account = Organization
        // E.g., /Test/Library -> Library, /Folder1/SubFolder -> SubFolder
        if (!string.IsNullOrEmpty(folderFullPath))
        {
            // Example: account "Acme", no environment, atom "A1", folder "/Test/Library" gives
            // "Acme/Detached/A1/Library".
            var folderPathToAdd = TruncateFolderPath(folderFullPath.Trim());
            if (!string.IsNullOrEmpty(folderPathToAdd))
            {
                parts.Add(folderPathToAdd.Trim());
            }
        }

        return string.Join("/", parts);
    }

    /// <summary>
    /// Truncates the first folder level from the folder path.
    /// Since Account = Organization, the first folder is redundant.
    /// 
    /// Examples:
    /// - /Test/Library -> Library
    /// - /Folder1/SubFolder -> SubFolder
    /// - /SingleFolder -> SingleFolder (don't truncate if only 1 level)
    /// </summary>
    private static string? TruncateFolderPath(string folderFullPath)
    {
        if (string.IsNullOrEmpty(folderFullPath))
            return null;

        // Split by '/' and remove empty entries (handles leading, trailing, and double slashes)
        var folders = folderFullPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

        // If no folders, return null (root level)
        if (folders.Length == 0)
            return null;

        // If only 1 folder level, don't truncate (it might be intentional)
        if (folders.Length == 1)
            return folders[0];

        // Join all folders except the first one
        return string.Join("/", folders.Skip(1));
    }
    
    /// <summary>
    /// Evaluates reported process schedule status based on schedule enabled flag.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string logText) EvaluateScheduleStatus(ProcessScheduleStatus processSchedule)
    {
        if (processSchedule.Enabled)
        {
            // Schedule is enabled - process will be evaluated by the service
            return (ResourceStatusCodeDto.Ok, string.Empty);
        }
        
        // Schedule is disabled - this is an error state
        return (ResourceStatusCodeDto.Error, "Process schedules are stopped");
    }
    
    /// <summary>
    /// Evaluates process execution against configured thresholds for InProgress executions.
    /// Checks if any in-process execution has exceeded the warning or error time span.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string logText) EvaluateProcessThreshold(
        List<ExecutionRecord> inProcessExecutions,
        string accountName,
        string processName,
        string atomName,
        string folderFullPath)
    {
        if (inProcessExecutions == null || inProcessExecutions.Count == 0)
        {
            return (ResourceStatusCodeDto.Ok, string.Empty);
        }
        
        // Get account configuration
        var settings = _settingsMonitor.CurrentValue;
        // Account names are compared case-sensitively here, unlike the case-insensitive match on
        // process overrides below.
        var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);
        if (account == null)
        {
            _logger?.LogDebug("Could not find account '{AccountName}' in settings - skipping threshold evaluation", accountName);
            return (ResourceStatusCodeDto.Ok, string.Empty);
        }
        
        // Get applicable thresholds (account level)
        bool enableThresholdEvaluation;
        TimeSpan errorTimeSpan;
        TimeSpan warningTimeSpan;
        
        // Check for process-specific overrides
        // Match based on: Name, AtomName, AND FolderFullPath
        var processThreshold = account.ProcessSpecific?.FirstOrDefault(pt =>
            string.Equals(pt.Name, processName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(pt.AtomName, atomName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(pt.FolderFullPath, folderFullPath, StringComparison.OrdinalIgnoreCase));
        
        // A process-specific entry replaces all three account values together, including the
        // enable flag, so it can switch evaluation on or off for that process alone.
        if (processThreshold != null)
        {
            enableThresholdEvaluation = processThreshold.EnableThresholdEvaluation;
            errorTimeSpan = processThreshold.ErrorTimeSpan;
            warningTimeSpan = processThreshold.WarningTimeSpan;
            
            _logger?.LogDebug(
                "Using process-specific threshold for '{ProcessName}' on '{AtomName}': EnableThresholdEvaluation={Enable}, ErrorTimeSpan={Error}, WarningTimeSpan={Warning}",
                processName, atomName, enableThresholdEvaluation, errorTimeSpan, warningTimeSpan);
        }
        else
        {
            enableThresholdEvaluation = account.EnableThresholdEvaluation;
            errorTimeSpan = account.ErrorTimeSpan;
            warningTimeSpan = account.WarningTimeSpan;
            
            _logger?.LogDebug(
                "Using account-level threshold for '{ProcessName}' on '{AtomName}': EnableThresholdEvaluation={Enable}, ErrorTimeSpan={Error}, WarningTimeSpan={Warning}",
                processName, atomName, enableThresholdEvaluation, errorTimeSpan, warningTimeSpan);
        }
        
        // Skip evaluation if disabled
        if (!enableThresholdEvaluation)
        {
            _logger?.LogDebug("Threshold evaluation disabled for '{ProcessName}' on '{AtomName}'", processName, atomName);
            return (ResourceStatusCodeDto.Ok, string.Empty);
        }
        
        // Calculate thresholds from current time
        var now = DateTimeOffset.UtcNow;
        var errorThreshold = errorTimeSpan;
        var warningThreshold = warningTimeSpan;
        
        // Check for executions exceeding error threshold
        var hasErrorThresholdExceeded = inProcessExecutions.Any(e => (now - e.ExecutionTime) > errorThreshold);
        
        if (hasErrorThresholdExceeded)
        {
            var logText = $"Found executions that exceeded the Error Time Span '{errorTimeSpan}'";
            _logger?.LogWarning("Process threshold ERROR for '{ProcessName}' on '{AtomName}': {LogText}", processName, atomName, logText);
            return (ResourceStatusCodeDto.Error, logText);
        }
        
        // Check for executions exceeding warning threshold (but not error threshold)
        var hasWarningThresholdExceeded = inProcessExecutions.Any(e => (now - e.ExecutionTime) > warningThreshold);
        
        if (hasWarningThresholdExceeded)
        {
            var logText = $"Found executions that exceeded the Warning Time Span '{warningTimeSpan}'";
            _logger?.LogWarning("Process threshold WARNING for '{ProcessName}' on '{AtomName}': {LogText}", processName, atomName, logText);
            return (ResourceStatusCodeDto.Warning, logText);
        }
        
        // All executions are within thresholds
        _logger?.LogDebug("Process '{ProcessName}' on '{AtomName}' has {Count} in-process executions, all within thresholds", 
            processName, atomName, inProcessExecutions.Count);
        return (ResourceStatusCodeDto.Ok, string.Empty);
    }

    private void AddOrUpdate(Resource resource, string resourceId, Guid processId)
    {
        // Create resource key for fast dictionary lookup
        var resourceKey = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        // Check if resource already exists
        if (_resourceIndex.TryGetValue(resourceKey, out var existingResource))
        {
            // Replace existing resource
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
            // The key index points at the new instance so the next update's reference match in
            // AddOrReplace finds it rather than the replaced one.
            _resourceIndex[resourceKey] = resource;
            // Re-pointing the id covers a schedule whose name or path changed but whose id stayed
            // the same; the key it used to reach is left in _resourceIndex.
            _resourceIdIndex[resourceId] = resourceKey;
            
            _logger.LogDebug("Updated Process resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            // A known id and process under a new key means the process moved to another folder;
            // drop the resource it reached before.
            if (_processKeyIndex.TryGetValue((resourceId, processId), out var previousKey) &&
                _resourceIndex.TryGetValue(previousKey, out var previousResource))
            {
                Resources.Remove(previousResource);
                _resourceIndex.Remove(previousKey);
            }

            // Add new resource
            Resources.Add(resource);
            _resourceIndex[resourceKey] = resource;
            _resourceIdIndex[resourceId] = resourceKey;
            // The key now belongs to this process alone, so an earlier process that reached it is
            // not taken for this one when it comes back elsewhere.
            foreach (var staleProcess in _processKeyIndex.Where(entry => entry.Value == resourceKey).Select(entry => entry.Key).ToList())
                _processKeyIndex.Remove(staleProcess);
            _processKeyIndex[(resourceId, processId)] = resourceKey;
            
            _logger.LogDebug("Added NEW Process resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
    }
}
