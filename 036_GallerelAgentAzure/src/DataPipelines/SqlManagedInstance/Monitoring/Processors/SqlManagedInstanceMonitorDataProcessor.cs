/*
 * Turns each SQL Managed Instance measurement received in a monitor message into one status
 * resource and keeps those resources in Resources. Stored resources are matched by name and by the
 * subscription/resource-group application text. ProcessAsync routes each message three ways: a
 * completion marker only sets InitialProsessingComplete, a delete message removes matching
 * resources through HandleResourceDeletion, and any other message runs EvaluateInstance for each
 * instance and stores the result through AddOrUpdate. EvaluateInstance uses the public static
 * helpers for storage percent, growth per day, days until full and size text, and gathers error
 * and warning lines before choosing one status. Exceptions raised while handling a message are
 * logged and swallowed, so the caller always gets a completed task.
 */
using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System.Globalization;

namespace Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Processors;

/// <summary>
/// Processes Azure SQL Managed Instance monitoring data for real-time status updates.
/// Updates the resource collection with current instance monitoring information received from the collector.
/// </summary>
public class SqlManagedInstanceMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<SqlManagedInstanceMonitorDataProcessor> _logger;

    /// <summary>
    /// Gets a value indicating whether the initial processing of the queue content has been completed.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Gets the SourceType that this processor can handle.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringSqlManagedInstance;

    /// <summary>
    /// Gets the collection of resources that this processor instance handles.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlManagedInstanceMonitorDataProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes">The category types service.</param>
    /// <param name="logger">The logger instance.</param>
    public SqlManagedInstanceMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<SqlManagedInstanceMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Calculates the storage usage percentage of the instance.
    /// </summary>
    /// <param name="usedStorageMb">The space currently used in megabytes.</param>
    /// <param name="reservedStorageMb">The reserved storage in megabytes.</param>
    /// <returns>The percentage of reserved storage in use; <see langword="null"/> when it cannot be calculated.</returns>
    public static double? CalculateUsedPercent(double? usedStorageMb, double? reservedStorageMb)
    {
        // A missing reading on either side, or a reserved size of zero or less, gives null instead
        // of dividing by zero, and EvaluateInstance treats that null as unreadable storage.
        // Example: 750 MB used of 1000 MB reserved returns 75.
        if (usedStorageMb is null || reservedStorageMb is null || reservedStorageMb.Value <= 0)
        {
            return null;
        }

        return usedStorageMb.Value / reservedStorageMb.Value * 100;
    }

    /// <summary>
    /// Formats a storage size expressed in megabytes for display in log text.
    /// </summary>
    /// <param name="megabytes">The size in megabytes.</param>
    /// <returns>The size with an MB, GB or TB unit suffix.</returns>
    public static string FormatStorageSize(double megabytes)
    {
        // Negative sizes are clamped to zero so they print as "0 MB" instead of a negative figure.
        if (megabytes < 0)
        {
            megabytes = 0;
        }

        // Each unit step divides by 1024: 500 gives "500 MB", 1536 gives "1.5 GB" and 2097152
        // gives "2 TB". The 0.## format drops trailing zeros, and InvariantCulture keeps the dot
        // as the decimal separator whatever the host locale.
        if (megabytes < 1024)
        {
            return $"{megabytes.ToString("0.##", CultureInfo.InvariantCulture)} MB";
        }

        var gigabytes = megabytes / 1024d;

        if (gigabytes < 1024)
        {
            return $"{gigabytes.ToString("0.##", CultureInfo.InvariantCulture)} GB";
        }

        return $"{(gigabytes / 1024d).ToString("0.##", CultureInfo.InvariantCulture)} TB";
    }

    /// <summary>
    /// Calculates the average storage growth per day between two measurements.
    /// </summary>
    /// <param name="usedStorageMb">The current space used in megabytes.</param>
    /// <param name="previousUsedStorageMb">The space used in megabytes at the start of the lookback period.</param>
    /// <param name="lookbackDays">The number of days between the two measurements.</param>
    /// <returns>The growth per day in megabytes; <see langword="null"/> when it cannot be calculated.</returns>
    public static double? CalculateGrowthPerDayMb(double? usedStorageMb, double? previousUsedStorageMb, int lookbackDays)
    {
        // Either reading missing, or a lookback of zero or less, gives null, which also avoids
        // dividing by zero. The result is negative when usage shrank. Example: 1100 MB now and
        // 1000 MB ten days ago gives 10 MB per day.
        if (usedStorageMb is null || previousUsedStorageMb is null || lookbackDays <= 0)
        {
            return null;
        }

        return (usedStorageMb.Value - previousUsedStorageMb.Value) / lookbackDays;
    }

    /// <summary>
    /// Calculates the estimated number of days until the reserved storage is full, assuming the recent growth continues.
    /// </summary>
    /// <param name="usedStorageMb">The current space used in megabytes.</param>
    /// <param name="reservedStorageMb">The reserved storage in megabytes.</param>
    /// <param name="growthPerDayMb">The average growth per day in megabytes.</param>
    /// <returns>The estimated days until full; <see langword="null"/> when it cannot be calculated, including when there is no growth or the space is shrinking.</returns>
    public static double? CalculateDaysUntilFull(double? usedStorageMb, double? reservedStorageMb, double? growthPerDayMb)
    {
        // Zero or negative growth means the storage never fills at this rate, so null is returned
        // and no forecast entry is made.
        if (usedStorageMb is null || reservedStorageMb is null || growthPerDayMb is null || growthPerDayMb.Value <= 0)
        {
            return null;
        }

        // Usage already past the reservation is clamped to zero remaining, which gives 0 days and
        // falls within any positive limit. Example: 1000 MB reserved, 900 MB used and 10 MB per
        // day gives 10 days.
        var remainingMb = Math.Max(reservedStorageMb.Value - usedStorageMb.Value, 0);

        return remainingMb / growthPerDayMb.Value;
    }

    /// <summary>
    /// Builds a fresh resource for one instance, starting at OK, and decides its status in a fixed
    /// order. Not found, stopped, starting or stopping each return at once. Otherwise every check
    /// adds a line to either the error list or the warning list, and the two lists choose the final
    /// status at the end.
    /// </summary>
    private Resource EvaluateInstance(SqlManagedInstanceData instanceData)
    {
        // Joins the subscription name and the resource group with a slash. HandleResourceDeletion
        // rebuilds the same text to find the resource, so both places must change together. A null
        // subscription name gives a leading slash, for example "/rg-sql".
        var application = $"{instanceData.SubscriptionDisplayName}/{instanceData.ResourceGroup}";

        // CategoryId 34 is also the filter used when deleting, so the two values must stay equal.
        var resource = new Resource
        {
            Name = instanceData.Name,
            Description = $"SQL Managed Instance in {instanceData.ResourceGroup}",
            CategoryId = 34,
            Application = application,
            ApplicationDescription = application,
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Checked before any measurement, so a configured instance that was not found reports
        // Unavailable even if other fields carry values.
        if (instanceData.IsSpecificInstanceNotFound)
        {
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText = "The SQL Managed Instance was not found";

            return resource;
        }

        // Computed before the state checks but only used after them; a null here later turns an
        // otherwise error-free result into Unavailable.
        var usedStoragePercent = CalculateUsedPercent(instanceData.UsedStorageMb, instanceData.ReservedStorageMb);

        // A stopped instance is an error with code 1 and skips every later check, so no storage,
        // CPU or database findings are reported while it is stopped.
        if (string.Equals(instanceData.State, "Stopped", StringComparison.OrdinalIgnoreCase))
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = "The instance is stopped";
            resource.ErrorCode = 1;

            _logger.LogWarning("SQL Managed Instance '{Name}' is stopped", instanceData.Name);

            return resource;
        }

        // Transitional states give a warning and return before any metric check, and they are
        // handled whether or not EvaluateInstanceState is set.
        if (string.Equals(instanceData.State, "Starting", StringComparison.OrdinalIgnoreCase) || string.Equals(instanceData.State, "Stopping", StringComparison.OrdinalIgnoreCase))
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = string.Equals(instanceData.State, "Starting", StringComparison.OrdinalIgnoreCase)
                ? "The instance is starting, it may take a few minutes"
                : "The instance is stopping, it may take a few minutes";

            return resource;
        }

        // Errors and warnings are gathered separately; at the end any error decides the status,
        // and error lines are listed before warning lines.
        var logEntries = new List<string>();
        var warningEntries = new List<string>();

        // Only when this is enabled: a failed provisioning is an error and takes precedence over
        // the state check. Any other non-empty state besides Ready, compared case-insensitively,
        // becomes a warning that names the state.
        if (instanceData.EvaluateInstanceState)
        {
            if (string.Equals(instanceData.ProvisioningState, "Failed", StringComparison.OrdinalIgnoreCase))
            {
                logEntries.Add("The last provisioning or update of the instance failed");
            }
            else if (!string.IsNullOrWhiteSpace(instanceData.State) && !string.Equals(instanceData.State, "Ready", StringComparison.OrdinalIgnoreCase))
            {
                warningEntries.Add($"The instance is {instanceData.State}");
            }
        }

        // Resource Health values other than Unavailable and Degraded add nothing, and a null
        // summary leaves the text after the colon empty.
        if (string.Equals(instanceData.AvailabilityState, "Unavailable", StringComparison.OrdinalIgnoreCase))
        {
            logEntries.Add($"Azure Resource Health reports the instance as {instanceData.AvailabilityState}: {instanceData.AvailabilitySummary}");
        }
        else if (string.Equals(instanceData.AvailabilityState, "Degraded", StringComparison.OrdinalIgnoreCase))
        {
            warningEntries.Add($"Azure Resource Health reports the instance as {instanceData.AvailabilityState}: {instanceData.AvailabilitySummary}");
        }

        // Storage limits apply only when the percent could be computed, which also guarantees that
        // both sizes have values for the ! accesses below.
        if (usedStoragePercent is not null)
        {
            var storagePercentText = usedStoragePercent.Value.ToString("0.#", CultureInfo.InvariantCulture);
            var usedStorageText = FormatStorageSize(instanceData.UsedStorageMb!.Value);
            var reservedStorageText = FormatStorageSize(instanceData.ReservedStorageMb!.Value);

            // A limit of zero or less disables that check, and the error limit is tested first, so
            // one reading yields at most one entry. Example: 92 % with a warning limit of 80 and
            // an error limit of 90 gives only an error entry.
            if (instanceData.ErrorLimit > 0 && usedStoragePercent.Value >= instanceData.ErrorLimit)
            {
                logEntries.Add($"Storage used is {storagePercentText} % ({usedStorageText} of {reservedStorageText}), at or above the error limit of {instanceData.ErrorLimit} %");
            }
            else if (instanceData.WarningLimit > 0 && usedStoragePercent.Value >= instanceData.WarningLimit)
            {
                warningEntries.Add($"Storage used is {storagePercentText} % ({usedStorageText} of {reservedStorageText}), at or above the warning limit of {instanceData.WarningLimit} %");
            }
        }

        // daysUntilFull has a value only when growth is positive, which guarantees that
        // growthPerDayMb has a value where it is formatted below.
        var growthPerDayMb = CalculateGrowthPerDayMb(instanceData.UsedStorageMb, instanceData.PreviousUsedStorageMb, instanceData.GrowthLookbackDays);
        var daysUntilFull = CalculateDaysUntilFull(instanceData.UsedStorageMb, instanceData.ReservedStorageMb, growthPerDayMb);

        if (daysUntilFull is not null)
        {
            var growthPerDayText = FormatStorageSize(growthPerDayMb!.Value);
            var daysUntilFullText = daysUntilFull.Value.ToString("0.#", CultureInfo.InvariantCulture);

            // Fewer days is worse, so the test is at or below the limit. Example: 10 days with an
            // error limit of 14 and a warning limit of 30 gives an error entry.
            if (instanceData.DaysUntilFullErrorLimit > 0 && daysUntilFull.Value <= instanceData.DaysUntilFullErrorLimit)
            {
                logEntries.Add($"At the growth of the last {instanceData.GrowthLookbackDays} days ({growthPerDayText} per day) the storage is full in {daysUntilFullText} days, within the error limit of {instanceData.DaysUntilFullErrorLimit} days");
            }
            else if (instanceData.DaysUntilFullWarningLimit > 0 && daysUntilFull.Value <= instanceData.DaysUntilFullWarningLimit)
            {
                warningEntries.Add($"At the growth of the last {instanceData.GrowthLookbackDays} days ({growthPerDayText} per day) the storage is full in {daysUntilFullText} days, within the warning limit of {instanceData.DaysUntilFullWarningLimit} days");
            }
        }

        // A null average means there were no samples, so no CPU entry is made. The limits work as
        // for storage: zero disables a check, and error wins over warning.
        if (instanceData.AverageCpuPercent is not null)
        {
            var averageCpuPercent = instanceData.AverageCpuPercent.Value;
            var averageCpuPercentText = averageCpuPercent.ToString("0.#", CultureInfo.InvariantCulture);

            if (instanceData.CpuErrorLimit > 0 && averageCpuPercent >= instanceData.CpuErrorLimit)
            {
                logEntries.Add($"Average CPU is {averageCpuPercentText} % over the last {instanceData.MetricTimeWindowMinutes} minutes, at or above the error limit of {instanceData.CpuErrorLimit} %");
            }
            else if (instanceData.CpuWarningLimit > 0 && averageCpuPercent >= instanceData.CpuWarningLimit)
            {
                warningEntries.Add($"Average CPU is {averageCpuPercentText} % over the last {instanceData.MetricTimeWindowMinutes} minutes, at or above the warning limit of {instanceData.CpuWarningLimit} %");
            }
        }

        // Worker usage follows the same pattern and reports the same time window as CPU.
        if (instanceData.AverageWorkersPercent is not null)
        {
            var averageWorkersPercent = instanceData.AverageWorkersPercent.Value;
            var averageWorkersPercentText = averageWorkersPercent.ToString("0.#", CultureInfo.InvariantCulture);

            if (instanceData.WorkersErrorLimit > 0 && averageWorkersPercent >= instanceData.WorkersErrorLimit)
            {
                logEntries.Add($"Worker threads in use are {averageWorkersPercentText} % on average over the last {instanceData.MetricTimeWindowMinutes} minutes, at or above the error limit of {instanceData.WorkersErrorLimit} %");
            }
            else if (instanceData.WorkersWarningLimit > 0 && averageWorkersPercent >= instanceData.WorkersWarningLimit)
            {
                warningEntries.Add($"Worker threads in use are {averageWorkersPercentText} % on average over the last {instanceData.MetricTimeWindowMinutes} minutes, at or above the warning limit of {instanceData.WorkersWarningLimit} %");
            }
        }

        // Sorting names case-insensitively keeps the lines in the same order each cycle whatever
        // the dictionary order, so the same input yields the same log text.
        foreach (var database in instanceData.DatabasesNotOnline.OrderBy(databaseStatus => databaseStatus.Key, StringComparer.OrdinalIgnoreCase))
        {
            var text = $"Database '{database.Key}' is {database.Value}";

            // Only these three statuses count as errors; any other status that is not online, such
            // as Restoring, becomes a warning.
            if (string.Equals(database.Value, "Offline", StringComparison.OrdinalIgnoreCase)
                || string.Equals(database.Value, "Inaccessible", StringComparison.OrdinalIgnoreCase)
                || string.Equals(database.Value, "Shutdown", StringComparison.OrdinalIgnoreCase))
            {
                logEntries.Add(text);
            }
            else
            {
                warningEntries.Add(text);
            }
        }

        // Error status uses code 2, distinct from the 1 used for a stopped instance. The log text
        // lists error lines, then warning lines, separated by CRLF.
        if (logEntries.Count > 0)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.ErrorCode = 2;
            resource.LogText = string.Join("\r\n", logEntries.Concat(warningEntries));

            _logger.LogWarning("SQL Managed Instance '{Name}' is in Error: {LogText}", instanceData.Name, resource.LogText);
        }
        else if (usedStoragePercent is null)
        {
            // Reached only when there are no errors: missing storage data outranks warnings, so
            // the status is Unavailable with the storage line first and any warnings after it.
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText = string.Join("\r\n", new[] { "Storage usage could not be read from Azure Monitor" }.Concat(warningEntries));
        }
        else if (warningEntries.Count > 0)
        {
            // Warnings alone give Warning; with no entries at all the resource keeps the OK status
            // and the empty log text set when it was created.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = string.Join("\r\n", warningEntries);

            _logger.LogDebug("SQL Managed Instance '{Name}' is in Warning: {LogText}", instanceData.Name, resource.LogText);
        }

        return resource;
    }

    private void AddOrUpdate(Resource resource)
    {
        // Replacement matches on Name and Application only, while deletion also requires
        // CategoryId 34.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    private void HandleResourceDeletion(SqlManagedInstanceMonitoringUnionType data)
    {
        // Each listed instance is matched by name, by the rebuilt application text and by
        // CategoryId 34; only these identifying fields of the instance are read here.
        foreach (var instance in data.Instances)
        {
            var application = $"{instance.SubscriptionDisplayName}/{instance.ResourceGroup}";

            var removedCount = Resources.RemoveAll(r => r.Name == instance.Name && r.Application == application && r.CategoryId == 34);

            // A count of zero is logged as a warning, and the loop continues with the next
            // instance.
            if (removedCount == 0)
            {
                _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", 
                    instance.Name, 
                    application, 
                    34);
            }
            else
            {
                _logger.LogDebug("Removed deleted SQL Managed Instance '{Name}' from resources", instance.Name);
            }
        }
    }

    /// <summary>
    /// Asynchronously processes the received monitoring data.
    /// </summary>
    /// <param name="message">The message to evaluate.</param>
    /// <param name="token">The cancellation token.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            // A message without SQL Managed Instance content is logged and otherwise ignored.
            if (message.SqlManagedInstanceMonitoringType is not null)
            {
                // The completion flag is tested first, so a marker message is neither evaluated
                // nor deleted even if it carries instances; Delete is considered only when the
                // flag is false.
                if (message.SqlManagedInstanceMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else if (message.SqlManagedInstanceMonitoringType.Delete)
                {
                    // Handle deleted instances
                    HandleResourceDeletion(message.SqlManagedInstanceMonitoringType);
                }
                else
                {
                    // Process each monitored instance
                    foreach (var instanceData in message.SqlManagedInstanceMonitoringType.Instances)
                    {
                        // Each instance is evaluated on its own. An exception here leaves the
                        // earlier instances from the same message already stored and skips the
                        // rest.
                        var resource = EvaluateInstance(instanceData);
                        AddOrUpdate(resource);
                    }
                }
            }
            else
            {
                _logger.LogWarning("Received message with null SqlManagedInstanceMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // Catching every exception keeps one bad message from failing the caller, and the
            // message is not retried here.
            _logger.LogError(ex, "Error processing Azure SQL Managed Instance data - skipping and continuing.");
        }

        // The work runs synchronously, so a completed task is returned on every path, including
        // after an exception.
        return Task.CompletedTask;
    }
}
