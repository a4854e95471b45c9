/*
 * Builds the view models and action responses that the monitoring UI requests for Boomi accounts:
 * process threshold editing, failed-execution details, per-execution process logs, account-level
 * reporting, certificate threshold saving and bulk re-running of failed documents. Most paths take
 * the account name from the first slash-separated segment of applicationName, match it against the
 * monitoring accounts in the current settings snapshot, and then read data through
 * _boomiApiService. The overridden view-model methods catch every exception and return a fallback
 * view model. The HTTP endpoints turn failures into 400, 404 or 500 responses, and several of them
 * run their body inside HandleActionRequestAsync, which passes the resolved account into a lambda.
 * Threshold edits change the settings snapshot object in place and then hand the whole snapshot to
 * the injected save service.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Requests;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SecretManagement.Services;
using Gallerel.SourceGenerators.ActionControllerBase;
using Boomi.ErrorStore;
using Boomi.Execution;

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
            // Any exception below, including a failed API call, ends in the catch block, which
            // returns a minimal new-entry view model instead of throwing.
            try
            {
                (resourceName, var categoryType, applicationName) = ValidateArgsAndConnection(
                    resourceName: resourceName,
                    categoryName: _categoryTypes.Process.Name,
                    applicationName: applicationName);

                _logger.LogDebug("Getting Process Edit settings for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

                // Parse ApplicationName: {AccountName}/{EnvironmentName}/{AtomName}/{FolderPath}
                var applicationNameParts = applicationName.Split('/');
                // string.Split always returns at least one element, so the first check always
                // holds. Example: "Acme/Prod/Atom1/Sales/Orders" gives account "Acme", environment
                // "Prod", atom "Atom1" and folder "Sales/Orders". Segments from the fourth onward
                // are joined back together because the folder path can itself contain slashes.
                var accountName = applicationNameParts.Length > 0 ? applicationNameParts[0] : applicationName;
                var environmentName = applicationNameParts.Length > 1 ? applicationNameParts[1] : string.Empty;
                var atomName = applicationNameParts.Length > 2 ? applicationNameParts[2] : string.Empty;
                var folderFullPath = applicationNameParts.Length > 3 ? string.Join("/", applicationNameParts.Skip(3)) : string.Empty;

                // Get account from settings
                var settings = _agentSettingsMonitor.CurrentValue;
                // String == is a case-sensitive match here, unlike the case-insensitive lookups in
                // the other endpoints. A null Monitoring section or account list yields null
                // instead of throwing.
                var account = settings.Monitoring?.Accounts?.FirstOrDefault(a => a.Name == accountName);

                // A disabled account is handled the same way as a missing one: no API call is
                // made, and the UI gets a new-entry form that carries the hard-coded fallback
                // thresholds (four hours and one hour in TimeSpan text form).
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

                // An entry counts as existing only when both the process name (exact case) and the
                // normalized folder path match, so the same process name in two folders yields two
                // separate entries.
                var isNew = existingProcess == null;

                // Get atoms and environments from API
                var atoms = await _boomiApiService.GetAtomsAsync(account);
                // The two API calls run one after the other. If either one fails, the catch block
                // below produces the fallback view model.
                var environments = await _boomiApiService.GetEnvironmentsAsync(account);

                // Find current atom and environment by name
                var currentAtom = atoms.FirstOrDefault(a => a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase));
                // Atoms and environments are matched case-insensitively. When no match is found,
                // the view model gets a placeholder object that carries only the name from
                // applicationName.
                var currentEnvironment = environments.FirstOrDefault(e => e.Name.Equals(environmentName, StringComparison.OrdinalIgnoreCase));

                // For a new entry, the thresholds come from the account defaults. Otherwise they
                // come from the matching ProcessSpecific entry. The retry, clear-date and trend
                // flags fall back to false, null or 0 when no entry exists.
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
                // The exception is logged, and the UI still receives a usable form in place of an
                // error.
                _logger.LogError(ex, "Error getting Process Edit settings for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);

                // This fallback sets only the name and thresholds, unlike the disabled-account
                // fallback, which also fills in atom, environment and folder.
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
            // Every failure below, including a null Monitoring section in the account lookup,
            // becomes a view model whose Message carries the exception text.
            try
            {
                (resourceName, var categoryType, applicationName) = ValidateArgsAndConnection(
                    resourceName: resourceName,
                    categoryName: _categoryTypes.ProcessFailedExecution.Name,
                    applicationName: applicationName);

                _logger.LogDebug("Getting Failed Execution details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

                // The execution data is read from the failed-execution processor's in-memory
                // monitoring data, not from the Boomi API, so this method makes no network call.
                var processData = _failedExecutionProcessor.GetProcessExecutionData(resourceName, applicationName);

                if (processData == null)
                {
                    _logger.LogWarning("Failed Execution data not found for '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
                    // The method has no real asynchronous work, so each result is wrapped with
                    // Task.FromResult to satisfy the async signature.
                    return await Task.FromResult<object>(new FailedExecutionDetailsViewModel
                    {
                        ProcessName = resourceName,
                        Message = "Resource not found in monitoring data"
                    });
                }

                var settings = _agentSettingsMonitor.CurrentValue;
                // When no account matches, accountId becomes an empty string. Every item then
                // carries an empty AccountId, but the items are still returned.
                var accountName = applicationName.Split('/').FirstOrDefault() ?? string.Empty;
                var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);
                var accountId = account?.AccountId?.ToString() ?? string.Empty;

                // This stays null unless the matching process entry has clearing enabled and a
                // ClearDateTime set, so the UI can tell whether a clear filter was applied.
                string? clearDateTime = null;

                // Normalize folder path from monitoring data
                var normalizedFolderPath = FolderPathHelper.NormalizeForComparison(processData.FolderFullPath);

                // Search in ProcessSpecific for matching ProcessName AND FolderPath
                var processThreshold = account?.ProcessSpecific?.FirstOrDefault(p =>
                    p.Name == processData.ProcessName &&
                    FolderPathHelper.NormalizeForComparison(p.FolderFullPath) == normalizedFolderPath);

                // ClearDateTime is converted to the server's local time zone for display only. The
                // filtering below compares against the original value.
                if (processThreshold?.EnableClearDateTime == true && processThreshold?.ClearDateTime != null)
                {
                    // Format ClearDateTime to local timezone for display
                    clearDateTime = processThreshold.ClearDateTime.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }

                var filteredExecutions = processData.FailedExecutions.AsEnumerable();

                // The comparison is strictly greater than, so an execution recorded at exactly the
                // clear time is hidden along with all earlier ones.
                if (processThreshold?.EnableClearDateTime == true && processThreshold?.ClearDateTime != null)
                {
                    filteredExecutions = filteredExecutions.Where(exec => exec.ExecutionTime > processThreshold.ClearDateTime.Value);
                }

                // Example: executions at 10:00, 12:00 and 11:00 come out ordered 12:00, 11:00,
                // 10:00, and only the 12:00 item gets IsNewest. An empty list produces no item
                // marked newest.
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

                // The view model uses the process name from the monitoring data, not resourceName,
                // so it shows the name as recorded by monitoring.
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
                // The returned Message exposes the exception's message text to the UI.
                _logger.LogError(ex, "Error getting Failed Execution details for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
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
            // Missing parameters return 400 and an unknown account returns 404. Any exception,
            // including a failed log download, returns 500 with an ApiCollectionDto error body.
            try
            {
                _logger.LogDebug("GetProcessLogView started for ExecutionId: {ExecutionId}", executionId);

                // Both checks run before any settings or API access, so a bad request never
                // reaches Boomi.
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
                // Only the first segment is used, so "Acme/Prod/Atom1" resolves account "Acme",
                // and the remaining segments are ignored here.
                var accountName = parts.Length > 0 ? parts[0] : applicationName;

                // Get account settings
                var settings = _agentSettingsMonitor.CurrentValue;
                // The match is case-insensitive, so "acme" finds an account named "Acme".
                var account = settings.Monitoring?.Accounts?
                    .FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

                if (account == null)
                {
                    _logger.LogWarning("Account not found: {AccountName} (from applicationName: {ApplicationName})", accountName, applicationName);
                    return NotFound(new { error = $"Account '{accountName}' not found" });
                }

                // Get log from Boomi API
                var logContent = await _boomiApiService.GetProcessLogAsync(account, executionId, "ALL");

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
                                // The index is echoed back to the caller unchanged and is not
                                // validated, so the UI can tell which document the content belongs
                                // to.
                                Data = new { content = logContent, executionId = executionId, index = index }
                            }
                        }
                    }
                };

                // This POST endpoint and the GET overload further below map to the same route text
                // when matched case-insensitively. The HTTP verb is what separates them.
                return Ok(logDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetProcessLogView error for ExecutionId: {ExecutionId}", executionId);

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

                return StatusCode(500, errorDto);
            }
        }

        /// <summary>
        /// Creates or updates a certificate expiry threshold on the account named by the first
        /// segment of applicationName, then persists the whole settings object. Results: 400 for
        /// missing or unreadable data, 404 for an unknown account or unknown threshold, 500 for any
        /// exception, including malformed JSON in Data.
        /// </summary>
        [HttpPost]
        [Route("savecertificatethreshold")]
        public async Task<IActionResult> SaveCertificateThreshold([FromBody] ActionPostRequestDto request, [FromServices] Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService saveSettingsService)
        {
            // Any exception in here, such as a JsonException from malformed Data or a failed save,
            // leads to the 500 response in the catch block.
            try
            {
                // Validate args and connection
                var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
                    request.ResourceName,
                    request.CategoryName,
                    request.ApplicationName
                );

                _logger.LogInformation("Saving certificate threshold settings for certificate '{ResourceName}' in account '{ApplicationName}'",
                    resourceName, applicationName);

                // Validate that data is provided
                if (string.IsNullOrEmpty(request.Data))
                {
                    // The threshold values travel as a JSON string inside request.Data, not as
                    // fields of the DTO itself, so an empty string rejects the request.
                    _logger.LogWarning("SaveCertificateThreshold: data parameter is null or empty");
                    return BadRequest(new { Message = "Data object should not be null" });
                }

                // Deserialize request body
                var certRequest = JsonSerializer.Deserialize<SaveCertificateThresholdRequest>(request.Data, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
                });

                // Deserializing the JSON literal "null" yields null and ends here. Malformed JSON
                // throws instead and ends in the 500 handler.
                if (certRequest == null)
                {
                    _logger.LogWarning("SaveCertificateThreshold: Failed to deserialize request data");
                    return BadRequest(new { Message = "Failed to deserialize request data" });
                }

                // Get current settings
                var appSettings = _agentSettingsMonitor.CurrentValue;

                // Extract account name from application name
                var appParts = applicationName.Split('/');
                // Example: "Acme/Prod" gives account "Acme" and environment "Prod". A single
                // segment "Acme" gives an empty environment, which the update lookup below treats
                // the same as a null environment.
                string accountName = appParts.Length > 0 ? appParts[0] : applicationName;
                string environmentName = appParts.Length > 1 ? appParts[1] : string.Empty;

                // Certificate threshold uses the resourceName (certificate name) to identify the threshold
                string certificateName = resourceName;

                _logger.LogDebug("SaveCertificateThreshold: accountName='{AccountName}', environmentName='{EnvironmentName}', certificateName='{CertificateName}'",
                    accountName, environmentName, certificateName);

                // Accounts is read without a null check. A missing Monitoring section throws and
                // ends in the 500 handler.
                var account = appSettings.Monitoring.Accounts.FirstOrDefault(a =>
                    a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

                if (account == null)
                {
                    _logger.LogWarning("Boomi account '{AccountName}' not found", accountName);
                    return NotFound(new { Message = $"Boomi account '{accountName}' not found" });
                }

                // Handle new threshold creation vs. updating existing one
                if (certRequest.IsNew)
                {
                    // Create a new CertificateThreshold object
                    var newThreshold = new CertificateThreshold
                    {
                        Name = certificateName,
                        EnvironmentName = environmentName,
                        WarningDays = certRequest.WarningDays,
                        ErrorDays = certRequest.ErrorDays,
                        Description = certRequest.Description
                    };

                    // The new entry is appended without checking for an existing entry with the
                    // same name and environment, so saving with IsNew twice leaves two entries.
                    // The change is made directly on the CurrentValue snapshot object, which is
                    // what SaveAsync later persists.
                    account.CertificateSpecific.Add(newThreshold);
                    _logger.LogInformation("Created new CertificateThreshold for certificate '{CertificateName}', environment '{EnvironmentName}'",
                        certificateName, environmentName ?? "All");
                }
                else
                {
                    // Update existing threshold
                    var certificateThreshold = account.CertificateSpecific.FirstOrDefault(ct =>
                        string.Equals(ct.Name, certificateName, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(ct.EnvironmentName ?? "", environmentName ?? "", StringComparison.OrdinalIgnoreCase));

                    // Name and environment are compared case-insensitively, and a null stored
                    // environment is compared as an empty string, so an entry without an
                    // environment matches a request whose application name has no environment
                    // segment.
                    if (certificateThreshold != null)
                    {
                        // Only the three threshold fields are overwritten. The name and
                        // environment used for the lookup are left as they were.
                        certificateThreshold.WarningDays = certRequest.WarningDays;
                        certificateThreshold.ErrorDays = certRequest.ErrorDays;
                        certificateThreshold.Description = certRequest.Description;
                        _logger.LogInformation("Updated existing CertificateThreshold for certificate '{CertificateName}', environment '{EnvironmentName}'",
                            certificateName, environmentName ?? "All");
                    }
                    else
                    {
                        _logger.LogWarning("CertificateThreshold not found for certificate '{CertificateName}', environment '{EnvironmentName}'",
                            certificateName, environmentName ?? "All");
                        // Returning here skips SaveAsync, so a failed update leaves the persisted
                        // settings untouched. The in-memory snapshot is also unchanged on this
                        // path.
                        return NotFound(new { Message = $"Certificate threshold for '{certificateName}' not found" });
                    }
                }

                // Save settings
                await saveSettingsService.SaveAsync(appSettings);

                // By this point SaveAsync has completed. A save failure throws before this line
                // and ends in the 500 handler, so a success response always means the save
                // returned.
                _logger.LogInformation("Successfully saved certificate threshold settings for certificate '{CertificateName}'", certificateName);

                var response = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto>
                        {
                            new ItemDto
                            {
                                // Besides the success data, the collection carries the request's
                                // display URL as Href and the agent assembly's file version as
                                // Version.
                                Data = new
                                {
                                    Success = true,
                                    Message = "Certificate threshold settings saved successfully",
                                    CertificateName = certificateName,
                                    EnvironmentName = environmentName
                                }
                            }
                        },
                        Href = new Uri(Request.GetDisplayUrl()),
                        Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving certificate threshold settings for certificate '{ResourceName}' in account '{ApplicationName}'",
                    request.ResourceName, request.ApplicationName);
                // The error response is a plain object with a Message, not an ApiCollectionDto,
                // unlike the success response.
                return StatusCode(500, new { Message = $"Failed to save certificate threshold settings: {ex.Message}" });
            }
        }

        /// <summary>
        /// Re-runs all execution records from the current account by submitting ProcessData entries
        /// to Boomi Platform via the Atom Submit API, then marks the original records as reprocessed.
        /// </summary>
        [HttpPost]
        [Route("rerunalldocuments")]
        public async Task<IActionResult> ReRunAllDocuments([FromBody] ActionPostRequestDto request)
        {
            // The lambda runs through these steps: fetch ERROR and INPROCESS execution records
            // within the account's MaxLookbackTime, fetch their document metadata, download the
            // process data for each document in parallel, drop ineligible documents, build one
            // properties override, and then resubmit the documents one at a time. Each early exit
            // returns 200 with a Summary, except for the two override failures, which return 400.
            return await HandleActionRequestAsync(
                request,
                "ReRunAllDocuments",
                async (resourceName, categoryName, applicationName, account) =>
                {
                    _logger.LogInformation("ReRunAllDocuments: starting for account '{ApplicationName}'", applicationName);

                    var accountId = account.AccountId;

                    // 1. Fetch failed execution records within the lookback period
                    var statuses = new List<ExecutionRecordStatus>
                    {
                        ExecutionRecordStatus.ERROR,
                        ExecutionRecordStatus.INPROCESS
                    };
                    // Only records with these two statuses and inside the account's lookback
                    // window are candidates, so older failures are never re-run.
                    var executionRecords = await _boomiApiService.GetExecutionRecordsAsync(account, statuses, account.MaxLookbackTime);

                    _logger.LogInformation("ReRunAllDocuments: found {Count} execution records to re-run", executionRecords.Count);

                    // An empty result is reported as success, because there is nothing to do, and
                    // no further API calls are made.
                    if (executionRecords.Count == 0)
                    {
                        return Ok(new
                        {
                            Success = true,
                            Message = $"No failed documents found to re-run.",
                            Summary = new { TotalFound = 0, Successful = 0, Failed = 0, Skipped = 0 }
                        });
                    }

                    // The execution IDs are materialized into a list once, so the metadata request
                    // receives the full set in a single call.
                    var executionIds = executionRecords.Select(r => r.ExecutionId).ToList();

                    // 2. Fetch document metadata for all execution records
                    var documentMetadataList = await _boomiApiService.GetDocumentMetadataAsync(account, executionIds);

                    _logger.LogInformation("ReRunAllDocuments: retrieved {Count} document metadata records", documentMetadataList.Count);

                    // This outcome reports Success = false, since failed records exist but none of
                    // them could be resolved to documents.
                    if (documentMetadataList.Count == 0)
                    {
                        return Ok(new
                        {
                            Success = false,
                            Message = "No document metadata found for any execution records.",
                            Summary = new { TotalFound = executionRecords.Count, Successful = 0, Failed = 0, Skipped = 0 }
                        });
                    }

                    // 3. Fetch ProcessData for each document (parallel)
                    var processDataTasks = documentMetadataList.Select(meta =>
                        _boomiApiService.GetProcessDataXmlAsync(account, meta.ExecutionId, meta.DocumentIndex, meta.Attempt)
                            .ContinueWith(t => new { Metadata = meta, ProcessDataXml = t.IsCompletedSuccessfully ? t.Result : string.Empty })
                    ).ToList();

                    // Every download starts at once. ContinueWith turns a faulted or cancelled
                    // download into an empty string, so one failed download cannot fail WhenAll.
                    // Such documents are then counted in noProcessData instead of aborting the
                    // run.
                    var processDataResults = await Task.WhenAll(processDataTasks);

                    _logger.LogInformation("ReRunAllDocuments: retrieved ProcessData for {Count} documents", processDataResults.Length);

                    // 4. Prepare submissions: skip ReportingOnly records, submit the rest
                    var eligibleItems = new List<(string AtomId, string ProcessId, string ExecutionId, byte[] Payload)>();
                    // skipped counts documents without a matching execution record as well as
                    // ReportingOnly documents. noProcessData counts empty downloads. Both are
                    // added together in the reported Skipped total.
                    var skipped = 0;
                    var noProcessData = 0;

                    // Build a lookup from ExecutionId to ExecutionRecord for eligibility check
                    var executionRecordMap = executionRecords.ToDictionary(r => r.ExecutionId);

                    // ToDictionary above throws if two execution records share an ExecutionId, and
                    // that exception leaves the lambda before this loop runs.
                    foreach (var item in processDataResults)
                    {
                        // Find the matching execution record to check eligibility
                        if (!executionRecordMap.TryGetValue(item.Metadata.ExecutionId, out var execRecord))
                        {
                            // Metadata can refer to an execution that is not in the fetched record
                            // set. Such a document is skipped, not submitted.
                            _logger.LogWarning("ReRunAllDocuments: no matching execution record for ExecutionId={ExecutionId}, skipping",
                                item.Metadata.ExecutionId);
                            skipped++;
                            continue;
                        }

                        // Skip ReportingOnly documents — only actual Inbound documents can be re-run
                        if (execRecord.DocumentType == ExecutionRecordDocumentType.ReportingOnly)
                        {
                            // ReportingOnly documents are counted as skipped before the
                            // empty-payload check, so a ReportingOnly document with no data still
                            // counts in skipped.
                            skipped++;
                            continue;
                        }

                        if (string.IsNullOrEmpty(item.ProcessDataXml))
                        {
                            // An empty string here comes either from a failed download, through
                            // the ContinueWith above, or from a download that returned no content.
                            noProcessData++;
                            continue;
                        }

                        // The atom and process IDs are read out of the downloaded process data XML
                        // first, because that is what gets resubmitted.
                        var (atomGuid, processGuid) = BoomiApiService.ExtractIdsFromProcessData(item.ProcessDataXml);

                        // Use ExtractIdsFromProcessData values, falling back to execution record properties
                        var effectiveAtomGuid = !string.IsNullOrEmpty(atomGuid) ? atomGuid : execRecord.AtomId.ToString();
                        // When the XML has no ID, the record's AtomId or ProcessId is used in its
                        // place. Example: XML with a process GUID but no atom GUID gives the XML
                        // process GUID and the record's AtomId.
                        var effectiveProcessGuid = !string.IsNullOrEmpty(processGuid) ? processGuid : execRecord.ProcessId.ToString();

                        // The payload is the UTF-8 encoding of the downloaded XML text, stored
                        // together with the IDs it will be submitted under.
                        eligibleItems.Add((effectiveAtomGuid, effectiveProcessGuid, item.Metadata.ExecutionId, System.Text.Encoding.UTF8.GetBytes(item.ProcessDataXml)));
                    }

                    _logger.LogInformation("ReRunAllDocuments: eligible={Eligible}, skipped={Skipped}, noProcessData={NoProcessData}",
                        eligibleItems.Count, skipped, noProcessData);

                    // Skipped in the summary again combines both counters, so it can be larger
                    // than the count of ReportingOnly records.
                    if (eligibleItems.Count == 0)
                    {
                        return Ok(new
                        {
                            Success = false,
                            Message = $"No eligible documents to re-run. Skipped {skipped} ReportingOnly records.",
                            Summary = new { TotalFound = executionRecords.Count, Successful = 0, Failed = 0, Skipped = skipped + noProcessData }
                        });
                    }

                    // 5. Create a process properties override to disable notifications during reprocessing
                    // Extract AtomId from execution records
                    var atomId = executionRecords.FirstOrDefault()?.AtomId.ToString();
                    // executionRecords is known to be non-empty here, so the first record's AtomId
                    // is used to build the one override shared by every submission, including
                    // documents whose effective atom came from their own XML.
                    if (string.IsNullOrEmpty(atomId))
                    {
                        return BadRequest(new
                        {
                            Success = false,
                            Message = "Failed to extract AtomId from execution records. Cannot proceed without it."
                        });
                    }

                    _logger.LogInformation("ReRunAllDocuments: Creating process properties override for AtomId={AtomId}", atomId);

                    // The override is built before any submission. If it comes back empty, nothing
                    // is submitted and the request fails with 400.
                    var overrideXml = await _boomiApiService.CreateProcessPropertiesOverrideXml(account, atomId);
                    if (string.IsNullOrEmpty(overrideXml))
                    {
                        return BadRequest(new
                        {
                            Success = false,
                            Message = $"Failed to create process properties override for AtomId={atomId}. Cannot proceed with reprocessing."
                        });
                    }

                    _logger.LogInformation("ReRunAllDocuments: Successfully created process properties override for AtomId={AtomId}", atomId);

                    // 6. Resubmit each document and mark as reprocessed
                    var successful = 0;
                    var failed = 0;
                    var reprocessedExecutionIds = new List<string>();

                    // Submissions run one after another, not in parallel, and each one carries the
                    // same override XML.
                    foreach (var doc in eligibleItems)
                    {
                        // Each submission has its own try/catch, so an exception for one document
                        // is counted as failed and the loop continues with the next document.
                        try
                        {
                            // Submit to Atom
                            var (success, message) = await _boomiApiService.ResubmitDocumentToAtomAsync(
                                account, doc.AtomId, doc.ProcessId, doc.ProcessId, doc.Payload, overrideXml);

                            // A false success flag is treated like an exception: the document
                            // counts as failed and the returned message is logged.
                            if (success)
                            {
                                successful++;
                                reprocessedExecutionIds.Add(doc.ExecutionId);
                            }
                            else
                            {
                                _logger.LogWarning("ReRunAllDocuments: Failed to submit document ExecutionId={ExecutionId}: {Message}",
                                    doc.ExecutionId, message);
                                failed++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged as a warning only. The endpoint still
                            // returns 200 with the counts.
                            _logger.LogWarning(ex, "ReRunAllDocuments: Exception submitting document ExecutionId={ExecutionId}", doc.ExecutionId);
                            failed++;
                        }
                    }

                    _logger.LogInformation("ReRunAllDocuments: successful={Successful}, failed={Failed}", successful, failed);

                    // Example: 10 records, 8 metadata rows, 1 row without a matching record, 2
                    // ReportingOnly and 1 empty download give 4 eligible documents and Skipped =
                    // 4. If 3 submissions succeed, the result is Successful 3 and Failed 1.
                    // Success stays true even when every submission fails.
                    return Ok(new
                    {
                        Success = true,
                        Message = $"Re-running completed. Submitted {successful} documents successfully with notifications disabled. {failed} failed. Skipped {skipped} ReportingOnly records.",
                        NotificationsDisabled = true,
                        Summary = new
                        {
                            TotalFound = executionRecords.Count,
                            Successful = successful,
                            Failed = failed,
                            Skipped = skipped + noProcessData
                        }
                    });
                }
            );
        }

        /// <summary>
        /// Returns the text after the first colon of the first line whose trimmed text starts with
        /// key + ":", trimmed, or an empty string when no line matches. Example: for "Status:
        /// ERROR\nTime: 10:05" and key "Time", the line "Time: 10:05" yields "10:05", because only
        /// the first colon is used as the separator. The prefix match is case-sensitive.
        /// </summary>
        private string ExtractValue(string logText, string key)
        {
            var lines = logText.Split('\n');
            var keyPrefix = key + ":";
            var line = lines.FirstOrDefault(l => l.Trim().StartsWith(keyPrefix));
            if (line != null)
            {
                return line.Substring(line.IndexOf(':') + 1).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when no account matches, so callers cannot tell a missing
        /// account from an account with an empty AccountId.
        /// </summary>
        private string GetAccountIdFromApplication(string applicationName)
        {
            var account = GetAccountFromApplication(applicationName);
            return account?.AccountId ?? string.Empty;
        }

        /// <summary>
        /// A null applicationName leaves accountName null, and the case-insensitive Equals against
        /// null is false, so the result is null. Otherwise only the first slash-separated segment
        /// is compared, ignoring case. A missing Monitoring section or account list also yields
        /// null.
        /// </summary>
        private Settings.Models.BoomiAccount? GetAccountFromApplication(string applicationName)
        {
            // Boomi: application name is "Platform" when committed to Boomi, or boomiAccountName when in accumulate mode
            var accountName = applicationName?.Split('/').FirstOrDefault() ?? applicationName;
            var settings = _agentSettingsMonitor.CurrentValue;
            return settings.Monitoring?.Accounts?.FirstOrDefault(a =>
                a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fills ExecutionFullFolderPath on the given records in place by resolving each record's
        /// ProcessId to its component folder ID and then to the folder's full path. Any failure is
        /// logged as a warning and swallowed, so records keep whatever paths were set before the
        /// failure, or none at all.
        /// </summary>
        private async Task PopulateExecutionFolderPathsAsync(BoomiAccount account, List<ExecutionRecord> executions)
        {
            try
            {
                // Step 1: Get ComponentMetadata for all unique process IDs
                var processIds = executions.Select(e => e.ProcessId.ToString()).Distinct().ToList();
                // Distinct keeps each process ID once, so an execution list that repeats the same
                // process costs only one metadata lookup entry.
                if (!processIds.Any())
                {
                    _logger.LogDebug("No process IDs found in execution records");
                    return;
                }

                // Each of the three early returns leaves every record's folder path untouched,
                // without raising an error.
                var componentMetadataList = await _boomiApiService.GetComponentMetadataAsync(account, processIds);
                if (!componentMetadataList.Any())
                {
                    _logger.LogDebug("No ComponentMetadata found for processes");
                    return;
                }

                // Step 2: Extract unique folder IDs and resolve them
                var folderIds = componentMetadataList
                    .Select(cm => cm.FolderId)
                    .Where(fid => !string.IsNullOrEmpty(fid))
                    .Distinct()
                    .ToList();

                // Components without a folder ID are dropped first. If none remain, the folder API
                // is not called.
                if (!folderIds.Any())
                {
                    _logger.LogDebug("No folder IDs found in ComponentMetadata");
                    return;
                }

                // One folder request covers all distinct folder IDs, and the loop below matches
                // records against the result in memory.
                var folders = await _boomiApiService.GetFoldersAsync(account, folderIds);

                // Step 3: Populate ExecutionFullFolderPath for each execution record
                foreach (var execution in executions)
                {
                    // Matching is a linear search per record, comparing the component's
                    // ComponentId with the record's ProcessId. Records whose process has no
                    // metadata keep their existing path.
                    var componentData = componentMetadataList.FirstOrDefault(cm => cm.ComponentId == execution.ProcessId);
                    if (componentData != null)
                    {
                        // A record whose folder was not returned, or whose folder has an empty
                        // FullPath, is left unchanged.
                        var folder = folders.FirstOrDefault(f => f.Id == componentData.FolderId);
                        if (folder != null && !string.IsNullOrEmpty(folder.FullPath))
                        {
                            // The path is stored in the form produced by
                            // FolderPathHelper.NormalizeBoomiPath, not in the raw form returned by
                            // the API.
                            execution.ExecutionFullFolderPath = FolderPathHelper.NormalizeBoomiPath(folder.FullPath);
                        }
                    }
                }

                _logger.LogDebug("Populated folder paths for {Count} execution records", executions.Count);
            }
            catch (Exception ex)
            {
                // The warning is the only sign of failure. Callers carry on with records that may
                // lack folder paths.
                _logger.LogWarning(ex, "Error populating execution folder paths - folder paths will be empty");
            }
        }

        /// <summary>
        /// Action: GetProcessLogView - Get process log view for a specific document index within an execution
        /// Returns a modal with links to the main log, payloads, and error log
        /// </summary>
        [HttpGet]
        [Route("getprocesslogview")]
        public async Task<IActionResult> GetProcessLogView(
            [FromQuery] string resourceName,
            [FromQuery] string categoryName,
            [FromQuery] string applicationName,
            [FromQuery] string executionId,
            [FromQuery] string index)
        {
            // The query parameters are packed into an ActionPostRequestDto so that this GET
            // endpoint can reuse HandleActionRequestAsync for argument validation and account
            // resolution, the same way the POST actions do.
            return await HandleActionRequestAsync(
                new ActionPostRequestDto
                {
                    ResourceName = resourceName,
                    CategoryName = categoryName,
                    ApplicationName = applicationName
                },
                "GetProcessLogView",
                async (resourceName, categoryName, applicationName, account) =>
                {
                    _logger.LogInformation("GetProcessLogView for {ResourceName} (Execution {ExecutionId}, Index {Index})",
                        resourceName, executionId, index);

                    // Both values are required before any API call. Validation runs inside the
                    // lambda, so it happens after HandleActionRequestAsync has resolved the
                    // account.
                    if (string.IsNullOrEmpty(executionId) || string.IsNullOrEmpty(index))
                    {
                        _logger.LogWarning("Missing executionId or index parameter");
                        return BadRequest(new { Message = "Execution ID and document index are required" });
                    }

                    // Any exception below, including int.Parse rejecting a non-numeric index,
                    // returns 400 with the exception message instead of propagating.
                    try
                    {
                        // Build execution URL: filter to the specific document index
                        var executionUrl = $"{clearQueryParams()}&executionId={executionId}";
                        if (!string.IsNullOrEmpty(index))
                        {
                            executionUrl = $"{executionUrl}&index={index}";
                        }

                        // Fetch document metadata and execution record in parallel
                        var documentLogTask = _boomiApiService.GetDocumentLogDataAsync(account, executionId, int.Parse(index));
                        // All three requests are started before any of them is awaited, so they
                        // run concurrently. int.Parse on the line above runs first and throws for
                        // a non-numeric index before any request is issued.
                        var logTask = _boomiApiService.GetExecutionLogAsync(account, executionId, -1);
                        // The record list is fetched for the whole account within MaxLookbackTime
                        // and then searched for this execution ID, so an execution older than the
                        // lookback window is not found and leaves executionRecord null.
                        var executionsTask = _boomiApiService.GetExecutionRecordsAsync(account, new List<ExecutionRecordStatus>(), account.MaxLookbackTime);

                        // If any of the three tasks fails, WhenAll throws and the catch below
                        // returns 400. The awaits that follow only read results that have already
                        // completed.
                        await Task.WhenAll(documentLogTask, logTask, executionsTask);

                        var documentLog = await documentLogTask;
                        var executionRecords = await executionsTask;

                        // The execution ID is compared case-insensitively. A missing record leaves
                        // executionRecord null, an empty StatusMessage and a null ErrorRowId.
                        var executionRecord = executionRecords.FirstOrDefault(er =>
                            string.Equals(er.ExecutionId, executionId, StringComparison.OrdinalIgnoreCase));

                        // Always fetch the document's StatusMessage from execution record
                        var documentStatusMessage = executionRecord?.StatusMessage ?? string.Empty;

                        // Calculate the error rowid the same way GetErrors action does
                        // so the modal links to the correct error detail page
                        string? errorRowId = null;
                        // The single record goes through the same ClearDateTime filter as the
                        // error list, so an execution cleared by the process's clear time gets no
                        // error row ID, and the modal shows no error link.
                        if (executionRecord != null)
                        {
                            var filteredExecutions = FilterExecutionsByClearDateTime(account, new List<ExecutionRecord> { executionRecord });
                            var errors = await GetErrorsFromExecutionsAsync(account, filteredExecutions);
                            var matchingError = errors.FirstOrDefault(e => e.ExecutionId == executionId);
                            if (matchingError != null)
                            {
                                // The row ID is Base64URL-encoded so it can be placed in a URL to
                                // the error detail page.
                                errorRowId = EncodeToBase64Url(matchingError.RowId);
                            }
                        }

                        // Fetch error log
                        string errorLogContent = string.Empty;
                        bool hasErrorLog = false;
                        string? errorLogFileName = null;

                        // Failures in the error-log fetch are contained here: the view still
                        // renders, with a placeholder message and HasErrorLog false.
                        try
                        {
                            // Fetch error log from Log API (error.log only)
                            var errorLog = await _boomiApiService.GetErrorLogFromLogAPIAsync(account, resourceName);

                            // The error log is requested by resource name, not by execution ID. A
                            // file name is produced only when the log is not empty.
                            if (!string.IsNullOrEmpty(errorLog))
                            {
                                errorLogContent = errorLog;
                                hasErrorLog = true;

                                // Characters that Path.GetInvalidFileNameChars reports for the
                                // platform are removed. Example: execution ID "a/b" with index "3"
                                // becomes "ab_3_error-log.txt", since '/' is invalid on every
                                // platform.
                                var safeExecutionId = string.Concat(executionId.Split(Path.GetInvalidFileNameChars()));
                                errorLogFileName = $"{safeExecutionId}_{index}_error-log.txt";

                                _logger.LogInformation("✅ Fetched error log for execution {ExecutionId}", executionId);
                            }
                            else
                            {
                                _logger.LogDebug("No error log available for execution {ExecutionId}", executionId);
                                errorLogContent = "No error log available for this execution.";
                                hasErrorLog = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Error fetching error log for execution {ExecutionId}", executionId);
                            errorLogContent = "Error log could not be retrieved.";
                            hasErrorLog = false;
                        }

                        // Format log content for better readability
                        var formattedLog = documentLog;

                        // The same character stripping is applied to the document log file name,
                        // so "a/b" with index "3" gives "ab_3_log.txt".
                        var safeExecutionIdForFiles = string.Concat(executionId.Split(Path.GetInvalidFileNameChars()));
                        var logFileName = $"{safeExecutionIdForFiles}_{index}_log.txt";

                        // Index was already parsed successfully by int.Parse above, so the
                        // TryParse fallback of 0 does not take effect on this path. HasDocumentLog
                        // reflects whether the document log returned any text.
                        var viewModel = new ProcessLogViewModel
                        {
                            ResourceId = resourceName,
                            CategoryName = categoryName,
                            ApplicationName = applicationName,
                            ExecutionId = executionId,
                            Index = int.TryParse(index, out var parsedIndex) ? parsedIndex : 0,
                            ViewModalTitle = $"Process Log - {resourceName} (Execution {executionId}, Index #{index})",
                            DocumentLog = formattedLog,
                            HasDocumentLog = !string.IsNullOrEmpty(documentLog),
                            ErrorLog = errorLogContent,
                            HasErrorLog = hasErrorLog,
                            FileNameDocumentLog = logFileName,
                            FileNameErrorLog = errorLogFileName,
                            ExecutionUrl = executionUrl,
                            ExecutionRecord = executionRecord,
                            StatusMessage = documentStatusMessage,
                            ErrorRowId = errorRowId
                        };

                        _logger.LogInformation("✅ Process log view retrieved for {ResourceName}, execution {ExecutionId}, index {Index}",
                            resourceName, executionId, index);

                        return Ok(viewModel);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "❌ Error retrieving process log view for {ResourceName}, execution {ExecutionId}",
                            resourceName, executionId);
                        // This error path returns 400 with a Success flag, not 500, for every
                        // failure inside the try block.
                        return BadRequest(new
                        {
                            Success = false,
                            Message = $"Error retrieving process log view: {ex.Message}"
                        });
                    }
                }
            );
        }

        /// <summary>
        /// Returns one page of 20 ERROR and INPROCESS execution records for the account, newest
        /// first, after filling in folder paths and applying ClearDateTime filtering. An unknown
        /// account or any exception yields an empty page 1 view model instead of an error.
        /// </summary>
        protected override async Task<object?> GetAccountReportingViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                var categoryName = _categoryTypes.Account.Name;
                var (rn, cn, an) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
                resourceName = rn;
                categoryName = cn;
                applicationName = an;

                _logger.LogDebug("Getting Account Reporting for resource {ResourceName} in application {ApplicationName}",
                    resourceName, applicationName);

                // A query value that fails to parse sets page to 0 through TryParse's out
                // parameter. The Math.Max below turns that into page 1, and it does the same for
                // negative values such as "-3".
                var page = 1;
                if (HttpContext.Request.Query.TryGetValue("page", out var pageValues))
                {
                    int.TryParse(pageValues, out page);
                }
                page = Math.Max(1, page);

                // For Boomi, applicationName is "Platform" for committed accounts (look up by resource name)
                // or boomiAccountName for accumulate accounts
                var account = GetAccountFromApplication(applicationName);
                // An unknown account returns an empty report at the requested page, with zero
                // items, rather than an error.
                if (account == null)
                {
                    _logger.LogWarning("Account not found for application {ApplicationName}", applicationName);
                    return await Task.FromResult<object?>(new ProcessReportingViewModel
                    {
                        ViewModalTitle = $"Process report for Account {resourceName}",
                        ActionName = "Reporting",
                        ExecutionRecords = new List<ExecutionRecord>(),
                        Page = page,
                        TotalItems = 0,
                        AccountId = string.Empty
                    });
                }

                // Initialize Boomi API with account credentials
                _boomiApiService.Initialize(account);

                // Get failed execution records within the account's lookback period
                var statuses = new List<Gallerel.Agent.Boomi.Models.Boomi.ExecutionRecordStatus> { ExecutionRecordStatus.ERROR, ExecutionRecordStatus.INPROCESS };
                
                // Initialize is called with the account before this request, so the service is set
                // up with this account's credentials before any report data is fetched.
                var executionRecords = await _boomiApiService.GetExecutionRecordsAsync(account, statuses, account.MaxLookbackTime);
                
                _logger.LogDebug("Retrieved {Count} execution records for account {AccountName}", 
                    executionRecords.Count, account.Name);
                
                // Populate ExecutionFullFolderPath for each execution record
                if (executionRecords.Any())
                {
                    // Folder paths are filled in before the ClearDateTime filter and the sort, so
                    // every record that survives filtering already carries its path.
                    await PopulateExecutionFolderPathsAsync(account, executionRecords);
                }
                
                // Filter executions by ClearDateTime (exclude executions before clear time)
                executionRecords = FilterExecutionsByClearDateTime(account, executionRecords);
                
                // Sort by execution time descending (most recent first)
                executionRecords = executionRecords.OrderByDescending(e => e.ExecutionTime).ToList();

                // Paginate
                var totalItems = executionRecords.Count;
                // Example: 45 records give Ceiling(45 / 20) = 3 pages. A requested page 5 is
                // clamped to 3, and Skip(40).Take(20) returns the last 5 records.
                var totalPages = (int)Math.Ceiling(totalItems / 20d);
                // With zero records totalPages is 0, and Math.Max(1, 0) keeps the page at 1, so an
                // empty report always shows page 1.
                page = Math.Min(page, Math.Max(1, totalPages));

                var pagedRecords = executionRecords.Skip((page - 1) * 20).Take(20).ToList();

                // The custom "hh\:mm\:ss" format prints only the hours component from 0 to 23, so
                // a threshold of 1 day 2 hours is shown as "02:00:00". TotalItems counts all
                // filtered records, not only those on this page.
                var viewModel = new ProcessReportingViewModel
                {
                    ExecutionRecords = pagedRecords,
                    AccountId = account.AccountId,
                    ViewModalTitle = $"Process report for Account {resourceName}",
                    ActionName = "Reporting",
                    Page = page,
                    PageSize = 20,
                    TotalItems = totalItems,
                    WarningTimeSpan = account.WarningTimeSpan.ToString(@"hh\:mm\:ss"),
                    ErrorTimeSpan = account.ErrorTimeSpan.ToString(@"hh\:mm\:ss"),
                    EnableThresholdEvaluation = account.EnableThresholdEvaluation
                };

                return await Task.FromResult<object?>(viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Account Reporting for resource {ResourceName}", resourceName);
                // The fallback model resets to page 1 and leaves AccountId empty, so the UI shows
                // an empty report whatever page was requested.
                return await Task.FromResult<object?>(new ProcessReportingViewModel
                {
                    ViewModalTitle = $"Process report for Account {resourceName}",
                    ActionName = "Reporting",
                    ExecutionRecords = new List<ExecutionRecord>(),
                    Page = 1,
                    TotalItems = 0,
                    AccountId = string.Empty
                });
            }
        }
    }
}
