using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SecretManagement.Services;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers
{
    /// <summary>
    /// API controller implementing required Action Controller endpoints
    /// Required by Gallerel Event Processor to send actions from monitoring UI
    /// HTTP endpoints matching OpenAPI specification
    /// </summary>
    public partial class ActionsController : ActionsControllerGenerated
    {
        // ==================== JSON SCHEMA ENDPOINTS ====================

        /// <summary>
        /// Gets the JSON schema for Process Edit settings
        /// </summary>
        /// <returns>Process edit schema</returns>
        protected override async Task<object> GetProcessEditViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                (resourceName, var categoryType, applicationName) = ValidateArgsAndConnection(
                    resourceName: resourceName,
                    categoryName: _categoryTypes.Process.Name,
                    applicationName: applicationName);

                _logger.LogDebug("Getting Process Edit settings for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

                // Parse ApplicationName: {AccountName}/{EnvironmentName}/{AtomName}/{FolderPath}
                var applicationNameParts = applicationName.Split('/');
                // Split always returns at least one element, so this is always parts[0]. An empty
                // applicationName gives an empty account name, which matches no account and falls
                // into the defaults branch below.
                var accountName = applicationNameParts.Length > 0 ? applicationNameParts[0] : applicationName;
                var environmentName = applicationNameParts.Length > 1 ? applicationNameParts[1] : string.Empty;
                var atomName = applicationNameParts.Length > 2 ? applicationNameParts[2] : string.Empty;
                // The folder path may itself contain '/', so every segment after the third is
                // joined back together. For example, "Acme/Prod/Atom1/Sales/Orders" gives account
                // "Acme", environment "Prod", atom "Atom1" and folder "Sales/Orders".
                var folderFullPath = applicationNameParts.Length > 3 ? string.Join("/", applicationNameParts.Skip(3)) : string.Empty;

                // Get account from settings
                var settings = _agentSettingsMonitor.CurrentValue;
                // The account name match here is ordinal and case-sensitive. GetProcessLogView
                // matches case-insensitively, so a name can resolve there but not here.
                var account = settings.Monitoring?.Accounts?.FirstOrDefault(a => a.Name == accountName);

                // A missing or disabled account returns a new-entry form without calling the Boomi
                // API. The literals are TimeSpan strings in d.hh:mm:ss form: a 4-hour warning and
                // a 1-hour error threshold.
                if (account == null || !account.Enabled)
                {
                    _logger.LogWarning("Account '{AccountName}' not found or disabled", accountName);

                    return new ProcessEditViewModel
                    {
                        Name = resourceName,
                        ProcessName = resourceName,
                        AtomName = atomName,
                        EnvironmentName = environmentName,
                        FolderFullPath = folderFullPath,
                        IsNew = true,
                        WarningTimeSpan = "0.04:00:00",
                        ErrorTimeSpan = "0.01:00:00",
                    };
                }

                // Normalize folder path from application name for comparison
                var normalizedFolderFullPath = FolderPathHelper.NormalizeForComparison(folderFullPath);

                // Search in ProcessSpecific for existing entry by ProcessName AND FolderPath
                var existingProcess = account.ProcessSpecific?.FirstOrDefault(p =>
                    p.Name == resourceName &&
                    FolderPathHelper.NormalizeForComparison(p.FolderFullPath) == normalizedFolderFullPath);

                // A process-specific entry counts as existing only when both the process name and
                // the normalized folder path match. The same process name in another folder is a
                // new entry.
                var isNew = existingProcess == null;

                // Get atoms and environments from API
                var atoms = await _boomiApiService.GetAtomsAsync(account);
                // Either call throwing ends in the catch below, which returns the minimal default
                // form instead of propagating.
                var environments = await _boomiApiService.GetEnvironmentsAsync(account);

                // Find current atom and environment by name
                var currentAtom = atoms.FirstOrDefault(a => a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase));
                // Atom and environment names are matched case-insensitively. When nothing matches,
                // a placeholder carrying only the name is used so the form still renders.
                var currentEnvironment = environments.FirstOrDefault(e => e.Name.Equals(environmentName, StringComparison.OrdinalIgnoreCase));

                // Thresholds come from the account for new entries and from the process entry
                // otherwise. Every other setting falls back to false, 0 or null when there is no
                // process entry.
                var result = new ProcessEditViewModel
                {
                    // From deployment context
                    Name = resourceName,
                    ProcessName = resourceName,
                    AtomName = atomName,
                    EnvironmentName = environmentName,
                    FolderFullPath = folderFullPath,
                    IsNew = isNew,

                    // Defaults from account or process specific
                    WarningTimeSpan = isNew ? account.WarningTimeSpan.ToString() : existingProcess?.WarningTimeSpan.ToString() ?? account.WarningTimeSpan.ToString(),
                    ErrorTimeSpan = isNew ? account.ErrorTimeSpan.ToString() : existingProcess?.ErrorTimeSpan.ToString() ?? account.ErrorTimeSpan.ToString(),
                    EnabledTrendErrorEvaluation = existingProcess?.EnabledTrendErrorEvaluation ?? false,
                    EnableClearDateTime = existingProcess?.EnableClearDateTime ?? false,
                    ClearDateTime = existingProcess?.ClearDateTime,
                    IgnoreFailedExecutions = existingProcess?.IgnoreFailedExecutions ?? false,
                    NumberOfRetries = existingProcess?.NumberOfRetries ?? 0,
                    TotalTimeForRetrying = existingProcess?.TotalTimeForRetrying ?? 0,

                    // Read-only reference data
                    Process = new Gallerel.Agent.Boomi.Models.Boomi.Process { Name = resourceName },
                    Atom = currentAtom ?? new Gallerel.Agent.Boomi.Models.Boomi.Atom { Name = atomName },
                    Environment = currentEnvironment ?? new Gallerel.Agent.Boomi.Models.Boomi.BoomiEnvironment { Name = environmentName }
                };

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Process Edit settings for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);

                // This fallback sets only Name, IsNew and the default thresholds. Atom,
                // environment and folder are left unset because parsing or lookup may be what
                // failed.
                return new ProcessEditViewModel
                {
                    Name = resourceName,
                    IsNew = true,
                    WarningTimeSpan = "0.04:00:00",
                    ErrorTimeSpan = "0.01:00:00",
                };
            }
        }

        // ==================== FAILED EXECUTION CONTENT ENDPOINTS ====================

        /// <summary>
        /// Gets the failed execution details for a Boomi process
        /// Returns the failed executions, newest first, with the newest one marked
        /// </summary>
        /// <returns>Failed execution details view model</returns>
        protected override async Task<object> GetProcessFailedExecutionContentViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                (resourceName, var categoryType, applicationName) = ValidateArgsAndConnection(
                    resourceName: resourceName,
                    categoryName: _categoryTypes.ProcessFailedExecution.Name,
                    applicationName: applicationName);

                _logger.LogDebug("Getting Failed Execution details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

                // Null means the resource is absent from the processor's monitoring data. The
                // caller then gets a message instead of an empty execution list.
                var processData = _failedExecutionProcessor.GetProcessExecutionData(resourceName, applicationName);

                if (processData == null)
                {
                    _logger.LogWarning("Failed Execution data not found for '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
                    // The method has no awaited work on this path, so results are wrapped with
                    // Task.FromResult to satisfy the async override.
                    return await Task.FromResult<object>(new FailedExecutionDetailsViewModel
                    {
                        ProcessName = resourceName,
                        Message = "Resource not found in monitoring data"
                    });
                }

                var settings = _agentSettingsMonitor.CurrentValue;
                // The first path segment is the account name. FirstOrDefault cannot return null
                // here because Split always yields at least one element.
                var accountName = applicationName.Split('/').FirstOrDefault() ?? string.Empty;
                var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);
                // An unknown account leaves accountId empty but still returns the executions. Each
                // item then carries an empty AccountId.
                var accountId = account?.AccountId?.ToString() ?? string.Empty;

                string? clearDateTime = null;

                // Normalize folder path from monitoring data
                var normalizedFolderPath = FolderPathHelper.NormalizeForComparison(processData.FolderFullPath);

                // Search in ProcessSpecific for matching ProcessName AND FolderPath
                var processThreshold = account?.ProcessSpecific?.FirstOrDefault(p =>
                    p.Name == processData.ProcessName &&
                    FolderPathHelper.NormalizeForComparison(p.FolderFullPath) == normalizedFolderPath);

                // The clear time applies only when the flag is on and a value is set. The same
                // condition gates the filter below, so the displayed clear time and the filtering
                // always agree on whether one is in effect.
                if (processThreshold?.EnableClearDateTime == true && processThreshold?.ClearDateTime != null)
                {
                    // Format ClearDateTime to local timezone for display
                    clearDateTime = processThreshold.ClearDateTime.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }

                var filteredExecutions = processData.FailedExecutions.AsEnumerable();

                if (processThreshold?.EnableClearDateTime == true && processThreshold?.ClearDateTime != null)
                {
                    // The comparison is strictly greater, so a run stamped exactly at the clear
                    // time is hidden along with older ones.
                    filteredExecutions = filteredExecutions.Where(exec => exec.ExecutionTime > processThreshold.ClearDateTime.Value);
                }

                // IsNewest is set from the position after sorting, so exactly one item is flagged
                // when the list is non-empty and none when it is empty.
                var executions = filteredExecutions
                    .OrderByDescending(e => e.ExecutionTime)
                    .Select((execution, index) => new FailedExecutionItemViewModel
                    {
                        ExecutionId = execution.ExecutionId,
                        ExecutionMessage = execution.Message,
                        ExecutionTime = execution.ExecutionTime,
                        AccountId = accountId,  // From account lookup
                        AtomId = processData.AtomId.ToString(),  // From monitoring data
                        IsNewest = index == 0  // Only the first (newest after OrderByDescending) is marked as newest
                    })
                    .ToList();

                var viewModel = new FailedExecutionDetailsViewModel
                {
                    ProcessName = processData.ProcessName,
                    Executions = executions,
                    ClearDateTime = clearDateTime
                };

                return await Task.FromResult<object>(viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Failed Execution details for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
                // The exception message is passed through to the console as the view's Message.
                return await Task.FromResult<object>(new FailedExecutionDetailsViewModel
                {
                    ProcessName = resourceName,
                    Message = $"Failed to load details: {ex.Message}"
                });
            }
        }

        // ==================== LOGS ENDPOINTS ====================

        /// <summary>
        /// Gets log view for specific execution
        /// Implements the required interface for Gallerel View log action
        /// </summary>
        [HttpPost("GetProcessLogView")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiCollectionDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiCollectionDto), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiCollectionDto), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetProcessLogView(string? executionId = null, string? applicationName = null, string? index = null)
        {
            try
            {
                _logger.LogDebug("GetProcessLogView started for ExecutionId: {ExecutionId}", executionId);

                // ExecutionId is checked before ApplicationName, so a request missing both reports
                // only the execution id.
                if (string.IsNullOrEmpty(executionId))
                {
                    return BadRequest(new { error = "ExecutionId is required" });
                }

                if (string.IsNullOrEmpty(applicationName))
                {
                    return BadRequest(new { error = "ApplicationName is required" });
                }

                // Parse ApplicationName to extract Account name
                // Format: {AccountName}/{EnvironmentName}/{AtomName}/{FolderPath}
                var parts = applicationName.Split('/');
                var accountName = parts.Length > 0 ? parts[0] : applicationName;

                // Get account settings
                var settings = _agentSettingsMonitor.CurrentValue;
                // Unlike the settings form, this lookup ignores case and does not check Enabled,
                // so logs can still be fetched for a disabled account.
                var account = settings.Monitoring?.Accounts?
                    .FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

                if (account == null)
                {
                    _logger.LogWarning("Account not found: {AccountName} (from applicationName: {ApplicationName})", accountName, applicationName);
                    return NotFound(new { error = $"Account '{accountName}' not found" });
                }

                // Get log from Boomi API
                var logContent = await _boomiApiService.GetProcessLogAsync(account, executionId, "ALL");

                // "ALL" is passed as the log level filter, so the whole log is returned.
                _logger.LogDebug("GetProcessLogView succeeded for ExecutionId: {ExecutionId}", executionId);

                // Return Gallerel API JSON Collection format with data
                var logDto = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto>
                        {
                            new ItemDto
                            {
                                // The index value is echoed back unchanged, letting the console
                                // match the response to the row it requested.
                                Data = new { content = logContent, executionId = executionId, index = index }
                            }
                        }
                    }
                };

                return Ok(logDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetProcessLogView error for ExecutionId: {ExecutionId}", executionId);

                // Failures use the same collection shape as success, with Error set instead of
                // Items, so the console can read both with one parser.
                var errorDto = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Error = new ErrorDto
                        {
                            Title = "Error",
                            Message = $"Failed to retrieve process log: {ex.Message}"
                        }
                    }
                };

                // Every exception, including one from the Boomi API, is reported as 500 rather
                // than mapped to a more specific status.
                return StatusCode(500, errorDto);
            }
        }
    }
}
