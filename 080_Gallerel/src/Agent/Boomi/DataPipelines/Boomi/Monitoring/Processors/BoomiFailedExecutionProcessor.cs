/*
 * Keeps an in-memory set of failed-execution monitoring resources for Boomi processes, built from
 * a stream of monitoring messages. ProcessAsync routes each message: a completion marker sets a
 * flag, a delete removes a resource, and execution data is turned by GetResource into a Resource
 * before AddOrUpdate stores it. GetResource sets the status by first filtering failures by a
 * configured ClearDateTime and then applying either simple or sliding-window evaluation. Resources
 * and several dictionaries share state, keyed by resource key, resource id, and id plus process
 * id, along with the stored execution data. These are changed together on add, move and delete.
 * GetProcessExecutionData and GetAllProcessExecutionData read the stored data back.
 */
using System.Text;

using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

/// <summary>
/// Settings are read through settingsMonitor.CurrentValue at every evaluation, so a settings change
/// applies from the next message on.
/// </summary>
public class BoomiFailedExecutionProcessor(
    CategoryTypeService categoryTypes,
    ILogger<BoomiFailedExecutionProcessor> logger,
    IOptionsMonitor<AgentSettingsModel> settingsMonitor) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType => SourceType.FailedExecution;

    /// <summary>
    /// Becomes true when a message marks the initial collection as complete; no code here sets it
    /// back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Every add, replace and removal here is mirrored in the dictionaries below, which locate the
    /// exact instance to replace or remove.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Maps the name/application/category key to the Resource instance held in Resources.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = [];
    /// <summary>
    /// The id is built from account id, environment, atom and process name but not the folder, so
    /// same-named processes in two folders share one id and this map holds only the key stored
    /// last.
    /// </summary>
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = [];
    /// <summary>
    /// Stored under the same key as the resource, so GetProcessExecutionData can return the data
    /// behind a reported resource.
    /// </summary>
    private readonly Dictionary<ResourceKey, ProcessExecutionData> _processExecutionDataIndex = [];
    // Key last added for each ResourceId and Boomi ProcessId, so a process moved to another folder
    // is told from another process of the same name in another folder.
    private readonly Dictionary<(string ResourceId, Guid ProcessId), ResourceKey> _processKeyIndex = [];

    /// <summary>
    /// The folder path in this key is the raw path from the message, not the normalised one used
    /// when matching settings.
    /// </summary>
    private readonly Dictionary<(string accountName, string processName, string atomName, string folderPath), List<DateTimeOffset>> _failureHistory
        = [];

    /// <summary>
    /// All work is synchronous, so a completed task is returned. The checks run in order: the
    /// completion marker wins over a delete flag, and a delete wins over attached data, so a
    /// message carrying both a delete flag and data is handled only as a delete.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.BoomiMonitoringType is not null)
            {
                if (message.BoomiMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                    logger.LogDebug("Boomi Failed Execution: Initial processing complete flag set");
                }
                else if (message.BoomiMonitoringType.Delete)
                {
                    HandleResourceDeletion(message);
                }
                else if (message.BoomiMonitoringType.ProcessExecutionData is not null)
                {
                    (Resource resource, string resourceId) = GetResource(message, token);
                    // GetResource throws when AccountName is null; the catch below logs it and no
                    // index is touched for that message.
                    AddOrUpdate(resource, resourceId, message.BoomiMonitoringType.ProcessExecutionData);
                }
                else
                {
                    logger.LogWarning("Received message without ProcessExecutionData data");
                }
            }
            else
            {
                logger.LogWarning("Received message with null BoomiMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed so later messages are still processed; the
            // null-conditional chains let the log line be built even when the message itself is
            // incomplete.
            var resourceName = message?.BoomiMonitoringType?.ProcessExecutionData?.ProcessName ?? "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";
            logger.LogError(ex,
                "Error processing Failed Execution resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                resourceName,
                accountName);
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var deleteMessage = message.BoomiMonitoringType;
        if (deleteMessage is null)
        {
            logger.LogWarning("Received deletion message with null BoomiMonitoringType");
            return;
        }

        // Handle deletion using ResourceId
        if (!string.IsNullOrEmpty(deleteMessage.ResourceId))
        {
            // Both lookups must succeed; an id whose key is no longer in the resource index is
            // logged as not found.
            if (_resourceIdIndex.TryGetValue(deleteMessage.ResourceId, out var key) &&
                _resourceIndex.TryGetValue(key, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                _resourceIdIndex.Remove(deleteMessage.ResourceId);
                _processExecutionDataIndex.Remove(key);

                // Clean up failure history for deleted resource
                CleanupFailureHistory(deleteMessage.AccountName!, key.Name);

                logger.LogInformation(
                    "Boomi: Removed Failed Execution '{ResourceName}' (ResourceId: {ResourceId})",
                    key.Name, deleteMessage.ResourceId);
            }
            else
            {
                logger.LogDebug("Boomi: FailedExecution with ResourceId '{ResourceId}' not found in index", deleteMessage.ResourceId);
            }

            // A delete that carries a ResourceId never falls through to the key-based path below,
            // even when the id is unknown.
            return;
        }

        // Fallback: Try to delete by old ResourceKey format
        if (deleteMessage.ProcessExecutionData != null && deleteMessage.AccountName != null)
        {
            var data = deleteMessage.ProcessExecutionData;
            var categoryId = categoryTypes.ProcessFailedExecution.CategoryId;
            var resourceName = data.ProcessName;
            var applicationName = BuildApplicationName(deleteMessage.AccountName, data.EnvironmentName, data.AtomName, data.FolderFullPath);
            // Built the same way as in GetResource, so it matches only when account name,
            // environment, atom and folder in the delete message equal those of the stored
            // resource.
            var key = new ResourceKey(resourceName, applicationName, categoryId);

            // Uses the same parts GetResource uses for the id, so the id entry is dropped together
            // with the key.
            var legacyResourceId = ResourceIdHelper.ForFailedExecution(
                deleteMessage.AccountId,
                data.EnvironmentName,
                data.AtomName,
                data.ProcessName);

            if (_resourceIndex.TryGetValue(key, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                _resourceIdIndex.Remove(legacyResourceId);
                _processExecutionDataIndex.Remove(key);

                // Clean up failure history
                var historyKey = (deleteMessage.AccountName, data.ProcessName, data.AtomName, data.FolderFullPath);
                // Unlike the id path, this removes only the history entry for this exact atom and
                // raw folder path.
                _failureHistory.Remove(historyKey);

                logger.LogInformation(
                    "Boomi: Removed Failed Execution '{ResourceName}' from Application '{ApplicationName}'",
                    resourceName, applicationName);
                return;
            }
        }

        // Reached when there is no ResourceId and either the data or the account name is missing,
        // or the rebuilt key is not indexed.
        logger.LogWarning("Received deletion message but could not identify FailedExecution resource to delete");
    }

    private void CleanupFailureHistory(string accountName, string processName)
    {
        if (string.IsNullOrEmpty(accountName))
        {
            return;
        }

        // Matching keys are copied to a list first because the dictionary cannot be changed while
        // its keys are being enumerated.
        var keysToRemove = _failureHistory.Keys
            .Where(k => k.accountName == accountName && k.processName == processName)
            .ToList();

        foreach (var key in keysToRemove)
        {
            _failureHistory.Remove(key);
            logger.LogDebug("Cleaned up failure history for '{AccountName}/{ProcessName}/{AtomName}/{FolderPath}'",
                key.accountName, key.processName, key.atomName, key.folderPath);
        }
    }

    /// <summary>
    /// Builds a fresh Resource on each call and stores nothing itself; AddOrUpdate decides whether
    /// it replaces an existing entry. Throws InvalidOperationException when the account name is
    /// missing.
    /// </summary>
    private (Resource resource, string resourceId) GetResource(MonitorUnionType message, CancellationToken token)
    {
        var monitoringType = message.BoomiMonitoringType;
        var processData = monitoringType.ProcessExecutionData;

        if (monitoringType.AccountName is null)
        {
            throw new InvalidOperationException("GetResource called with incomplete Boomi Failed Execution data");
        }

        var categoryId = categoryTypes.ProcessFailedExecution.CategoryId;

        // Filter failures using ClearDateTime (configuration-driven)
        var filteredFailures = FilterFailuresByClearDateTime(processData, monitoringType.AccountName);

        // Evaluate status (ERROR if failures exist after clear datetime filter)
        var (statusCode, logText) = EvaluateFailedExecutionStatus(processData, filteredFailures, monitoringType.AccountName);

        // Build description with technical details
        var descriptionBuilder = new StringBuilder();
        // Each line ends with a newline; TrimEnd below strips the last one so the description has
        // no trailing break.
        descriptionBuilder.AppendLine($"Process ID: {processData.ProcessId}");
        descriptionBuilder.AppendLine($"Atom ID: {processData.AtomId}");
        descriptionBuilder.AppendLine($"Account: {monitoringType.AccountId}");

        var applicationName = BuildApplicationName(monitoringType.AccountName, processData.EnvironmentName, processData.AtomName, processData.FolderFullPath);
        // LogText is emptied for OK and ErrorCode is 1 only for Error, so a process that passes
        // the trend check carries no leftover text.
        var resource = new Resource
        {
            Application = applicationName,
            ApplicationDescription = "Boomi Account: " + monitoringType.AccountName,
            CategoryId = categoryId,
            Name = processData.ProcessName,
            Description = descriptionBuilder.ToString().TrimEnd(),
            StatusCode = statusCode,
            LogText = statusCode == ResourceStatusCodeDto.OK ? string.Empty : logText,
            ErrorCode = statusCode == ResourceStatusCodeDto.Error ? 1 : 0
        };

        // The folder is not part of the id, which is why AddOrUpdate also tracks the Boomi
        // ProcessId to tell processes apart.
        var resourceId = ResourceIdHelper.ForFailedExecution(
            monitoringType.AccountId,
            processData.EnvironmentName,
            processData.AtomName,
            processData.ProcessName);

        return (resource, resourceId);
    }

    /// <summary>
    /// Filters failed executions based on ClearDateTime threshold.
    /// Only failures at or after ClearDateTime are returned.
    /// Respects EnableClearDateTime flag (if false, ClearDateTime is ignored).
    /// </summary>
    private List<ExecutionRecord> FilterFailuresByClearDateTime(ProcessExecutionData processData, string accountName)
    {
        // With no failures a new empty list is returned rather than the original one.
        if (!processData.FailedExecutions.Any())
        {
            return [];
        }

        var settings = settingsMonitor.CurrentValue;
        var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);

        // An account missing from settings gets its failures unfiltered, and
        // EvaluateFailedExecutionStatus then reports Error for it.
        if (account is null)
        {
            return processData.FailedExecutions;
        }

        var normalizedFolderPath = NormalizeFolderPath(processData.FolderFullPath);
        // Name, atom and normalised folder are compared ignoring case; if several entries match,
        // the first one wins, and a null ProcessSpecific list leaves the threshold null.
        var processThreshold = account.ProcessSpecific?.FirstOrDefault(pt =>
            string.Equals(pt.Name, processData.ProcessName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(pt.AtomName, processData.AtomName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(NormalizeFolderPath(pt.FolderFullPath), normalizedFolderPath, StringComparison.OrdinalIgnoreCase));

        // Respect EnableClearDateTime flag and filter by ClearDateTime
        if (processThreshold?.EnableClearDateTime is true && processThreshold.ClearDateTime.HasValue)
        {
            // With ClearDateTime 10:00 and failures at 09:55, 10:00 and 10:05, the two at or after
            // 10:00 are kept and the count goes from 3 to 2.
            var filtered = processData.FailedExecutions
                .Where(f => f.ExecutionTime >= processThreshold.ClearDateTime.Value)
                .ToList();

            logger.LogDebug(
                "Filtered failures for '{ProcessName}' by ClearDateTime ({ClearDateTime}): {Original} -> {Filtered}",
                processData.ProcessName,
                processThreshold.ClearDateTime.Value,
                processData.FailedExecutions.Count,
                filtered.Count);

            return filtered;
        }

        return processData.FailedExecutions;
    }

    /// <summary>
    /// Evaluates failed execution status based on configuration.
    /// If trend-based evaluation is enabled, uses sliding window detection.
    /// Otherwise, any non-empty failure list means ERROR status.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string logText) EvaluateFailedExecutionStatus(
        ProcessExecutionData processData,
        List<ExecutionRecord> filteredFailures,
        string accountName)
    {
        // No failures = OK
        if (!filteredFailures.Any())
        {
            logger.LogDebug("No failures for process '{ProcessName}' on '{AtomName}' - status is OK",
                processData.ProcessName, processData.AtomName);
            // Also reached when an enabled ClearDateTime filtered out every failure, so failures
            // before that time leave the process OK.
            return (ResourceStatusCodeDto.OK, string.Empty);
        }

        // Check if trend evaluation is enabled
        var settings = settingsMonitor.CurrentValue;
        var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);

        if (account is null)
        {
            // Such failures were not filtered either, so an account missing from settings always
            // yields Error once any failure exists.
            logger.LogWarning("Could not find account '{AccountName}' in settings - defaulting to ERROR status", accountName);
            return (ResourceStatusCodeDto.Error, "Failed execution records found");
        }

        var normalizedFolderPath = NormalizeFolderPath(processData.FolderFullPath);
        var processThreshold = account.ProcessSpecific?.FirstOrDefault(pt =>
            string.Equals(pt.Name, processData.ProcessName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(pt.AtomName, processData.AtomName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(NormalizeFolderPath(pt.FolderFullPath), normalizedFolderPath, StringComparison.OrdinalIgnoreCase));

        // Either flag turns trend evaluation on; a process-level false does not switch off an
        // account-level true.
        var trendEnabled = (processThreshold?.EnabledTrendErrorEvaluation == true) || account.EnabledTrendErrorEvaluation;

        if (trendEnabled)
        {
            // Use configuration from process threshold or account level
            var numberOfRetries = processThreshold?.NumberOfRetries ?? account.NumberOfRetries;
            var totalTimeForRetrying = processThreshold?.TotalTimeForRetrying ?? account.TotalTimeForRetrying;

            return EvaluateTrendBasedStatus(
                processData,
                filteredFailures,
                accountName,
                numberOfRetries,
                totalTimeForRetrying);
        }

        // No trend evaluation = simple failure detection
        logger.LogDebug("Simple failed execution evaluation for '{ProcessName}' on '{AtomName}' - marking as ERROR",
            processData.ProcessName, processData.AtomName);
        return (ResourceStatusCodeDto.Error, "Failed execution records found");
    }

    /// <summary>
    /// Evaluates failed execution using sliding window trend detection.
    /// Returns ERROR if the number of failures within the configured window reaches the retry threshold.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string logText) EvaluateTrendBasedStatus(
        ProcessExecutionData processData,
        List<ExecutionRecord> filteredFailures,
        string accountName,
        int numberOfRetries,
        int totalTimeForRetrying)
    {
        // Build key for failure history
        var key = (accountName, processData.ProcessName, processData.AtomName, processData.FolderFullPath);

        // Track failure timestamps in history
        if (!_failureHistory.TryGetValue(key, out var failureTimestamps))
        {
            failureTimestamps = [];
            // Stores the new list in the dictionary so the entry persists for later deletes and
            // cleanups.
            _failureHistory[key] = failureTimestamps;
        }

        // Reset history for this check - replace with current filtered failures
        failureTimestamps.Clear();
        // The list is emptied and refilled on every call, so it holds only this message's filtered
        // failures and nothing carries over from earlier messages.
        failureTimestamps.AddRange(filteredFailures.Select(f => f.ExecutionTime));

        // Calculate sliding window: look back TotalTimeForRetrying minutes from NOW
        var windowDuration = TimeSpan.FromMinutes(totalTimeForRetrying);
        // The window ends at the current time, not at the message time. With a 60-minute window
        // and failures 10, 30 and 90 minutes ago, two count; with numberOfRetries 3 the result is
        // OK, and with 2 it is Error. A threshold of 0 or less gives Error even when no failure
        // falls in the window.
        var windowStart = DateTimeOffset.UtcNow - windowDuration;

        // Count failures in current window (these are all from current check)
        var failuresInWindow = failureTimestamps.Count(time => time >= windowStart);

        // Cleanup old failures outside window
        failureTimestamps.RemoveAll(time => time < windowStart);

        logger.LogDebug(
            "Trend-based evaluation for '{ProcessName}' on '{AtomName}': {FailureCount} failures in last {WindowMinutes} minutes (threshold: {MaxRetries})",
            processData.ProcessName,
            processData.AtomName,
            failuresInWindow,
            totalTimeForRetrying,
            numberOfRetries);

        // ERROR when failures >= retry threshold in the time window
        if (failuresInWindow >= numberOfRetries)
        {
            // The count in the text is the number of failures inside the window, not the full
            // filtered count.
            var logText = $"The process is error-prone, experiencing more failed executions than the permitted number of retries, with ({failuresInWindow} failures in the last {totalTimeForRetrying} minutes)";

            logger.LogWarning(
                "Trend-based ERROR triggered for '{ProcessName}' on '{AtomName}': {FailureCount} failures >= threshold of {MaxRetries} in {WindowMinutes} minutes",
                processData.ProcessName,
                processData.AtomName,
                failuresInWindow,
                numberOfRetries,
                totalTimeForRetrying);

            return (ResourceStatusCodeDto.Error, logText);
        }

        logger.LogDebug("Trend-based: Failures ({FailureCount}) under threshold ({MaxRetries}) - marking as OK",
            failuresInWindow, numberOfRetries);
        return (ResourceStatusCodeDto.OK, string.Empty);
    }

    private void AddOrUpdate(Resource resource, string resourceId, ProcessExecutionData processData)
    {
        // Same name/application/category key that the deletion paths and GetProcessExecutionData
        // rebuild.
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            // The old instance is matched by reference, so only the exact stored object is
            // replaced.
            Resources.AddOrReplace(resource, r => r == existingResource);
            _resourceIndex[key] = resource;
            // This branch leaves the id-plus-process map unchanged, since the key already belongs
            // to this process.
            _resourceIdIndex[resourceId] = key;

            logger.LogDebug(
                "Updated Failed Execution resource: ProcessName='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            // A known id and process under a new key means the process moved to another folder;
            // drop the resource it reached before.
            if (_processKeyIndex.TryGetValue((resourceId, processData.ProcessId), out var previousKey) &&
                _resourceIndex.TryGetValue(previousKey, out var previousResource))
            {
                // A process moved from folder Root/A to Root/B gets a new application name, hence
                // a new key; the pair of id and ProcessId finds the Root/A key, and that resource
                // is dropped so the move does not leave a duplicate.
                Resources.Remove(previousResource);
                _resourceIndex.Remove(previousKey);
                _processExecutionDataIndex.Remove(previousKey);
            }

            Resources.Add(resource);
            _resourceIndex[key] = resource;
            _resourceIdIndex[resourceId] = key;
            // The key now belongs to this process alone, so an earlier process that reached it is
            // not taken for this one when it comes back elsewhere.
            foreach (var staleProcess in _processKeyIndex.Where(entry => entry.Value == key).Select(entry => entry.Key).ToList())
                _processKeyIndex.Remove(staleProcess);
            // Recorded last, after stale pairs pointing at this key are removed, so each key is
            // reached from at most one id-and-process pair.
            _processKeyIndex[(resourceId, processData.ProcessId)] = key;

            logger.LogDebug(
                "Added NEW Failed Execution resource: ProcessName='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }

        // Store the full ProcessExecutionData for this resource (keyed by ResourceKey)
        _processExecutionDataIndex[key] = processData;
    }

    /// <summary>
    /// applicationName must be the full name BuildApplicationName produces, including the truncated
    /// folder, or the lookup misses.
    /// </summary>
    public ProcessExecutionData? GetProcessExecutionData(string resourceName, string applicationName)
    {
        var categoryId = categoryTypes.ProcessFailedExecution.CategoryId;
        var key = new ResourceKey(resourceName, applicationName, categoryId);

        logger.LogDebug("Looking up ProcessExecutionData with key: Name='{Name}', Application='{Application}', CategoryId={CategoryId}",
            resourceName, applicationName, categoryId);

        if (_processExecutionDataIndex.TryGetValue(key, out var processData))
        {
            return processData;
        }

        // On a miss, the count and at most ten stored keys are logged to help compare against the
        // requested key.
        logger.LogWarning("Key not found. Available keys ({Count}):", _processExecutionDataIndex.Count);
        foreach (var availableKey in _processExecutionDataIndex.Keys.Take(10))
        {
            logger.LogWarning("  - Name='{Name}', Application='{Application}', CategoryId={CategoryId}",
                availableKey.Name, availableKey.Application, availableKey.CategoryId);
        }

        return null;
    }

    /// <summary>
    /// Returns the dictionary's live value collection, so it reflects later adds and removals.
    /// </summary>
    public IEnumerable<ProcessExecutionData> GetAllProcessExecutionData() => _processExecutionDataIndex.Values;

    /// <summary>
    /// For account "A1", an empty environment, atom "Atom1" and folder "Root/Integrations/Orders",
    /// the result is "A1/Detached/Atom1/Integrations/Orders"; an empty account or atom is simply
    /// left out.
    /// </summary>
    private static string BuildApplicationName(string accountName, string environmentName, string atomName, string? folderFullPath)
    {
        var segments = new List<string>();

        if (!string.IsNullOrEmpty(accountName))
        {
            segments.Add(accountName);
        }

        if (!string.IsNullOrEmpty(environmentName))
        {
            segments.Add(environmentName);
        }
        else
        {
            // A missing environment still takes a segment, so names keep the same shape with or
            // without one.
            segments.Add("Detached");
        }

        if (!string.IsNullOrEmpty(atomName))
        {
            segments.Add(atomName);
        }

        if (!string.IsNullOrEmpty(folderFullPath))
        {
            // Trimmed before truncation and again after, and the folder segment is skipped when
            // truncation returns null.
            var truncated = TruncateFolderPath(folderFullPath.Trim());
            if (!string.IsNullOrEmpty(truncated))
            {
                segments.Add(truncated.Trim());
            }
        }

        return string.Join("/", segments);
    }

    private static string? NormalizeFolderPath(string? folderFullPath)
    {
        // Applied to both the message folder and each settings folder, so they are compared in the
        // same form.
        return FolderPathHelper.NormalizeForComparison(folderFullPath);
    }

    /// <summary>
    /// Removes the first segment from a folder path.
    /// Example: "Root/Integrations/Orders" -> "Integrations/Orders"
    /// Example: "Root" -> "Root" (single segment is kept)
    /// </summary>
    private static string? TruncateFolderPath(string? folderFullPath)
    {
        if (string.IsNullOrEmpty(folderFullPath))
        {
            return null;
        }

        // Empty entries are dropped, so "Root//Orders" gives "Orders" and a path of only slashes
        // gives null.
        var segments = folderFullPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0)
        {
            return null;
        }

        if (segments.Length == 1)
        {
            // A single-segment path is kept whole rather than emptied.
            return segments[0];
        }

        // Skip first segment, keep the rest
        return string.Join("/", segments.Skip(1));
    }
}
