/*
 * Builds the paged execution report shown for a single Boomi atom. The application name resolves
 * to an account, and the account's atoms are fetched to find the named one. Execution records in
 * ERROR or INPROCESS status within the account's lookback window are fetched and narrowed to that
 * atom's Id. Folder paths are filled in before per-process clear dates drop older records; the
 * list is then sorted newest first and cut into pages of 20. A missing account, a missing atom or
 * any exception yields an empty report instead of an error, and a separate helper builds records
 * from resource log text.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.SecretManagement;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;

/// <summary>
/// API Actions controller for Boomi agent.
/// </summary>
public partial class ActionsController
{
    /// <summary>
    /// Gets the atom reporting view model for an account.
    /// Reporting shows ERROR and INPROCESS execution records from the last configured days (MaxLookbackTime setting).
    /// </summary>
    protected override async Task<object> GetAtomReportingViewModelAsync(string resourceName, string applicationName)
    {
        // Every step, including the API calls, sits inside one try, so any failure produces the
        // empty fallback model at the end instead of propagating.
        try
        {
            // The atom category type name goes through validation together with the resource and
            // application names, and the returned tuple replaces all three values for the rest of
            // the method.
            string categoryTypeName = _categoryTypes.Atom.Name;
            
            // Validate arguments, ensure connection, and validate resource
            (resourceName, categoryTypeName, applicationName) = this.ValidateArgsAndConnection(resourceName, categoryTypeName, applicationName);

            _logger.LogDebug("Getting Atom Reporting for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Get current page from query string (defaults to 1)
            int page = 1;
            if (HttpContext.Request.Query.TryGetValue("page", out var pageValue))
            {
                // A failed parse sets page to 0, and a negative value such as "-3" parses as it
                // stands; the Math.Max clamp below turns both into 1.
                _ = int.TryParse(pageValue, out page);
            }
            page = Math.Max(1, page);

            // Get account from application
            var account = GetAccountFromApplication(applicationName);
            // Without an account there is nothing to query, so an empty model with an empty
            // AccountId is returned, and page keeps the requested value because no page count
            // exists to clamp it.
            if (account == null)
            {
                _logger.LogWarning("Account not found for application {ApplicationName}", applicationName);
                return await Task.FromResult<object>(new ProcessReportingViewModel
                {
                    ViewModalTitle = $"Process report for Atom {resourceName}",
                    ActionName = "Reporting",
                    ExecutionRecords = [],
                    Page = page,
                    TotalItems = 0,
                    AccountId = string.Empty
                });
            }

            // Initialize Boomi API service
            _boomiApiService.Initialize(account);

            // Get all atoms to find the target atom by name
            var atoms = await _boomiApiService.GetAtomsAsync(account);

            // Find atom by name (resourceName is the atom name in folder/atom scenario)
            var atom = atoms.FirstOrDefault(a => a.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase));
            // Atom names are matched ignoring case, and the first match wins; an unknown name
            // returns an empty report that still carries the account Id.
            if (atom == null)
            {
                _logger.LogWarning("Atom {AtomName} not found in account {AccountName}", resourceName, account.Name);
                return await Task.FromResult<object>(new ProcessReportingViewModel
                {
                    ViewModalTitle = $"Process report for Atom {resourceName}",
                    ActionName = "Reporting",
                    ExecutionRecords = [],
                    Page = page,
                    TotalItems = 0,
                    AccountId = account.AccountId
                });
            }

            // Get execution records for the last X days (use MaxLookbackTime) for ERROR and INPROCESS statuses
            List<ExecutionRecordStatus> statusFilter = new()
            {
                ExecutionRecordStatus.ERROR,
                ExecutionRecordStatus.INPROCESS
            };

            // Records are fetched for the whole account, limited only by status and
            // MaxLookbackTime, and are then narrowed to this atom in memory by comparing AtomId
            // with the matched atom's Id.
            var executions = await _boomiApiService.GetExecutionRecordsAsync(account, statusFilter, account.MaxLookbackTime);
            _logger.LogDebug("Retrieved {Count} execution records for account {AccountName}", executions.Count, account.Name);

            // Filter by atom
            List<ExecutionRecord> executionRecords = executions
                .Where(exe => exe.AtomId == atom.Id)
                .ToList();
            
            _logger.LogDebug("Filtered to {Count} execution records for atom {AtomName}", executionRecords.Count, resourceName);

            // Populate execution folder paths
            if (executionRecords.Any())
            {
                // This runs before the clear-date filter, which compares each record's
                // ExecutionFullFolderPath with configured folder paths; it is skipped when no
                // records remain.
                await PopulateExecutionFolderPathsAsync(account, executionRecords);
            }

            // Filter executions that occurred after clearDateTime threshold (resets totals)
            executionRecords = FilterExecutionsByClearDateTime(account, executionRecords);

            // Order by execution time descending
            executionRecords = [.. executionRecords.OrderByDescending(e => e.ExecutionTime)];

            // Calculate pagination
            int totalItems = executionRecords.Count;
            // Dividing by 20d keeps the result fractional so Ceiling rounds up: 45 records give
            // 2.25, so 3 pages. The clamp below then turns a requested page 5 into 3, which skips
            // 40 records and takes the last 5. With no records totalPages is 0, Max lifts it to 1,
            // and page 1 comes back empty.
            int totalPages = (int)Math.Ceiling(totalItems / 20d);

            // Ensure page is valid
            page = Math.Min(page, Math.Max(1, totalPages));

            // Take current page of results
            List<ExecutionRecord> pagedRecords = [.. executionRecords.Skip((page - 1) * 20).Take(20)];

            // WarningTimeSpan and ErrorTimeSpan use the hh format, which shows only the hours
            // component and drops days, so 1 day 2 hours renders as "02:00:00".
            var viewModel = new ProcessReportingViewModel
            {
                ExecutionRecords = pagedRecords,
                AccountId = account.AccountId,
                ViewModalTitle = $"Process report for Atom {resourceName}",
                ActionName = "Reporting",
                Page = page,
                PageSize = 20,
                TotalItems = totalItems,
                WarningTimeSpan = account.WarningTimeSpan.ToString(@"hh\:mm\:ss"),
                ErrorTimeSpan = account.ErrorTimeSpan.ToString(@"hh\:mm\:ss"),
                EnableThresholdEvaluation = account.EnableThresholdEvaluation
            };

            return await Task.FromResult<object>(viewModel);
        }
        catch (Exception errorMessage)
        {
            // The fallback resets Page to 1 and clears AccountId, since the failure may have
            // happened before the account was resolved.
            _logger.LogError(errorMessage, "Error getting Atom Reporting for resource {ResourceName}", resourceName);

            return await Task.FromResult<object>(new ProcessReportingViewModel
            {
                ViewModalTitle = $"Process report for Atom {resourceName}",
                ActionName = "Reporting",
                ExecutionRecords = [],
                Page = 1,
                TotalItems = 0,
                AccountId = string.Empty
            });
        }
    }

    /// <summary>
    /// Filters execution records by clearDateTime threshold.
    /// Only returns executions that started after the clearDateTime.
    /// </summary>
    private List<ExecutionRecord> FilterExecutionsByClearDateTime(
        BoomiAccount account,
        List<ExecutionRecord> executionRecords)
    {
        // With no process-specific settings there are no clear dates to apply, so the same list is
        // returned unchanged.
        if (account.ProcessSpecific == null || !account.ProcessSpecific.Any())
        {
            return executionRecords;
        }

        return [.. executionRecords.Where(e =>
        {
            // The record's folder path is normalized once here rather than again for every
            // threshold compared below.
            string normalizedFolderPath = FolderPathHelper.NormalizeForComparison(e.ExecutionFullFolderPath);
            // A threshold matches only when process name, atom name and normalized folder path all
            // agree, ignoring case; if several match, the first in the list is used.
            ProcessThreshold? processThreshold = account.ProcessSpecific.FirstOrDefault(pt =>
                string.Equals(pt.Name, e.ProcessName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(pt.AtomName, e.AtomName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(FolderPathHelper.NormalizeForComparison(pt.FolderFullPath), normalizedFolderPath, StringComparison.OrdinalIgnoreCase));

            // Records with no matching threshold, a disabled clear date or no clear date value are
            // kept.
            if (processThreshold == null || !processThreshold.EnableClearDateTime || !processThreshold.ClearDateTime.HasValue)
            {
                return true;
            }

            // The boundary is inclusive: an execution at exactly the clear date is kept, and one a
            // second earlier is dropped.
            return e.ExecutionTime >= processThreshold.ClearDateTime.Value;
        })];
    }

    /// <summary>
    /// Extracts execution records from resource LogText.
    /// </summary>
    private List<ExecutionRecord> ExtractExecutionRecords(List<Resource> resources)
    {
        // Each resource contributes at most one record.
        List<ExecutionRecord> records = [];

        foreach (var resource in resources)
        {
            if (string.IsNullOrEmpty(resource.LogText))
            {
                continue;
            }

            try
            {
                // Parse the LogText to extract execution information
                var lines = resource.LogText.Split('\n');
                
                // Look for execution-related information
                foreach (var line in lines)
                {
                    // This line only signals that the log holds an execution; the field values
                    // below are read from the whole LogText, not from this line.
                    if (line.StartsWith("ExecutionId:"))
                    {
                        string executionId = ExtractValue(resource.LogText, "ExecutionId");
                        string processName = ExtractValue(resource.LogText, "Process");
                        string atomName = ExtractValue(resource.LogText, "Atom");
                        string status = ExtractValue(resource.LogText, "Status");
                        string executionTimeStr = ExtractValue(resource.LogText, "Execution Time");
                        string message = ExtractValue(resource.LogText, "Message");
                        string folderPath = ExtractValue(resource.LogText, "Folder Path");
                        string executionDurationStr = ExtractValue(resource.LogText, "Execution Duration");

                        // Text that fails to parse leaves the defaults, DateTimeOffset.MinValue
                        // for the time and TimeSpan.Zero for the duration, and the record is still
                        // added.
                        _ = DateTimeOffset.TryParse(executionTimeStr, out var executionTime);

                        _ = TimeSpan.TryParse(executionDurationStr, out var executionDuration);

                        records.Add(new ExecutionRecord
                        {
                            ExecutionId = executionId,
                            ProcessName = processName,
                            AtomName = atomName,
                            Status = status,
                            ExecutionTime = executionTime,
                            Message = message,
                            ExecutionFullFolderPath = folderPath,
                            ExecutionElapsedTime = executionDuration
                        });

                        // The loop stops after the first "ExecutionId:" line, so later entries in
                        // the same log do not become records.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure in one resource is logged, the loop moves on to the next
                // resource, and records already collected are kept.
                _logger.LogWarning(ex, "Failed to parse execution record from LogText");
            }
        }

        return records;
    }
}
