/*
 * Builds the view models for editing a Boomi atom and for a molecule's cluster status, and saves
 * per-process evaluation thresholds into the agent settings. Each path finds the Boomi account by
 * taking the first '/' segment of the application name and matching it against the accounts in the
 * current settings value. The cluster-status path runs a chain of lookups: enabled account,
 * molecule processor, monitored resource, ID parsed from its description, then the Boomi API. At
 * the first failure it returns a placeholder view model carrying a status text and badge class,
 * and on success it pages the nodes 25 at a time. The save path changes the settings object in
 * memory, persists it through the protected settings service and returns a collection envelope.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.Controllers;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Requests;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.SettingsProtection;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Controllers;

public partial class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
    /// <summary>
    /// Account matching here ignores case, as it does in SaveProcessEvaluation, while the
    /// cluster-status method compares names exactly. Any failure is logged and rethrown, so the
    /// caller sees the exception rather than a placeholder model.
    /// </summary>
    protected override async Task<object> GetAtomEditViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Edit Atom {ResourceName}", resourceName);

        try
        {
            var atomName = resourceName;
            // Split always returns at least one element, so index 0 exists even without a '/'; for
            // example "Acme/Prod" gives "Acme" and "Acme" gives "Acme".
            var accountName = applicationName.Split('/')[0];

            // Get Boomi account configuration
            var agentSettings = _agentSettingsMonitor.CurrentValue;
            var accountConfig = agentSettings.Monitoring.Accounts
                .FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

            // A disabled account is treated the same as a missing one: the thrown exception
            // reaches the catch below, is logged and is rethrown.
            if (accountConfig == null || !accountConfig.Enabled)
            {
                throw new Exception($"Account '{accountName}' not found or disabled");
            }

            // Get atom configuration from Boomi API
            var allAtoms = await _boomiApiService.GetAtomsAsync(accountConfig);
            // Every atom of the account is fetched and filtered in memory; if several names match
            // ignoring case, the first one returned by the API wins.
            var atom = allAtoms.FirstOrDefault(a =>
                a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"Atom '{atomName}' not found");

            // Only the purge and forced-restart properties are carried into the edit model.
            return new AtomEditViewModel
            {
                AtomName = atomName,
                PurgeHistoryDays = atom.PurgeHistoryDays,
                PurgeImmediate = atom.PurgeImmediate,
                ForceRestartTime = atom.ForceRestartTime
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "EditAtomProperties error for '{ResourceName}'", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Does not rethrow: every failure, whether a lookup miss, a bad ID, an API error or any other
    /// exception, ends in a view model with a status text and badge class, empty nodes and a
    /// default pagination.
    /// </summary>
    protected override async Task<object> GetMoleculeClusterStatusViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            // Get Boomi account configuration
            var accountConfig = _agentSettingsMonitor.CurrentValue.Monitoring.Accounts
                .FirstOrDefault(a => a.Enabled && a.Name == applicationName.Split('/')[0]);

            if (accountConfig == null)
            {
                _logger.LogWarning("Account '{ApplicationName}' not found or disabled", applicationName);
                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeName = resourceName,
                    Status = "Unknown",
                    StatusBadgeClass = "badge-warning",
                    MoleculeClusterNodes = [],
                    Pagination = new PaginationViewModel()
                });
            }

            // Get Molecule processor from IMonitorProcessor implementations
            var moleculeProcessor = _monitorProcessors.FirstOrDefault(p => p.HandledType == SourceType.Molecule);
            // The first registered processor whose HandledType is Molecule is used; without one,
            // no resource can be found.
            if (moleculeProcessor == null)
            {
                _logger.LogWarning("Molecule processor not found");
                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeName = resourceName,
                    Status = "Not Found",
                    StatusBadgeClass = "badge-secondary",
                    MoleculeClusterNodes = [],
                    Pagination = new PaginationViewModel()
                });
            }

            // Application is compared with the full applicationName, not only the account segment,
            // so both name and application must match exactly.
            var moleculeResource = moleculeProcessor.Resources
                .FirstOrDefault(r => r.Name == resourceName && r.Application == applicationName);

            if (moleculeResource == null)
            {
                _logger.LogWarning("Molecule resource '{ResourceName}' not found in application '{ApplicationName}'", resourceName, applicationName);
                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeName = resourceName,
                    Status = "Not Found",
                    StatusBadgeClass = "badge-secondary",
                    MoleculeClusterNodes = [],
                    Pagination = new PaginationViewModel()
                });
            }

            // Extract MoleculeId from Resource.Description
            string? moleculeId = null;
            if (!string.IsNullOrWhiteSpace(moleculeResource.Description))
            {
                // Captures the run of hex digits and hyphens after "Molecule ID:" and any
                // whitespace. For example, "Molecule ID:  abc-123" yields "abc-123", which passes
                // this step but fails the Guid parse below.
                var match = System.Text.RegularExpressions.Regex.Match(moleculeResource.Description, @"Molecule ID:\s*([a-fA-F0-9\-]+)");
                if (match.Success)
                {
                    moleculeId = match.Groups[1].Value;
                }
            }

            // Reached when the description is blank, lacks the marker, or has no hex or hyphen
            // characters after it.
            if (string.IsNullOrWhiteSpace(moleculeId))
            {
                _logger.LogWarning("Could not extract Molecule ID from resource Description for '{ResourceName}'", resourceName);
                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeName = resourceName,
                    Status = "Unknown",
                    StatusBadgeClass = "badge-warning",
                    MoleculeClusterNodes = [],
                    Pagination = new PaginationViewModel()
                });
            }

            // Get Molecule cluster status from Boomi API
            try
            {
                // The regex does not enforce GUID shape, so this parse can still fail; the result
                // keeps the raw ID so the page can show what was found.
                if (!Guid.TryParse(moleculeId, out var moleculeGuid))
                {
                    _logger.LogWarning("Invalid Molecule ID format: '{MoleculeId}'", moleculeId);
                    return await Task.FromResult(new MoleculeClusterStatusViewModel
                    {
                        MoleculeId = moleculeId,
                        MoleculeName = resourceName,
                        Status = "Error",
                        StatusBadgeClass = "badge-danger",
                        MoleculeClusterNodes = [],
                        Pagination = new PaginationViewModel()
                    });
                }

                // A single-element array is sent, and only the first returned cluster is used.
                var moleculeClusterResult = await _boomiApiService
                    .GetMoleculeClusterStatusAsync(accountConfig, [moleculeGuid]);

                var moleculeCluster = moleculeClusterResult.FirstOrDefault();
                // A null Cluster or a null Node list takes the fallback. An empty but non-null
                // Node list does not, and yields a model with zero nodes.
                if (moleculeCluster == null || moleculeCluster.Cluster?.Node == null)
                {
                    _logger.LogWarning("Molecule cluster with ID '{MoleculeId}' not found or has no nodes", moleculeId);

                    // Fallback to resource status if no cluster or no nodes found
                    var fallbackStatus = "Unknown";
                    if (moleculeResource.LogText?.Contains("Status:") == true)
                    {
                        var lines = moleculeResource.LogText.Split('\n');
                        if (lines.Length > 0)
                        {
                            fallbackStatus = lines[0].Replace("Status:", "").Trim();
                        }
                    }

                    return await Task.FromResult(new MoleculeClusterStatusViewModel
                    {
                        MoleculeId = moleculeId,
                        MoleculeName = resourceName,
                        Status = fallbackStatus,
                        StatusBadgeClass = GetStatusBadgeClass(moleculeResource.StatusCode),
                        MoleculeClusterNodes = [],
                        Pagination = new PaginationViewModel()
                    });
                }

                // Convert nodes to ViewModels
                var clusterNodes = moleculeCluster.Cluster.Node
                    .Select(n => ClusterNodeViewModel.FromNode(n))
                    .ToList();

                // Implement pagination
                var totalNodes = clusterNodes.Count;
                // Defaults to page 1. The query value is used only when it parses as an integer
                // above zero, and there is no upper bound, so a page past the end gives an empty
                // node list.
                var pageNumber = 1;

                // Check if page parameter is provided in query string
                if (HttpContext.Request.Query.TryGetValue("page", out var pageValue) &&
                     int.TryParse(pageValue.ToString(), out var parsedPage) &&
                    parsedPage > 0)
                {
                    pageNumber = parsedPage;
                }

                // The page size of 25 is repeated in the Pagination below, and the two must stay
                // equal. With 60 nodes, page 3 skips 50 and takes 10.
                var paginatedNodes = clusterNodes
                    .Skip((pageNumber - 1) * 25)
                    .Take(25)
                    .ToList();

                // Name and status from the API are preferred; resourceName and "Unknown" fill in
                // when the API leaves them null.
                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeId = moleculeId,
                    MoleculeName = moleculeCluster.Name ?? resourceName,
                    Status = moleculeCluster.Status ?? "Unknown",
                    StatusBadgeClass = GetStatusBadgeClass(moleculeResource.StatusCode),
                    MoleculeClusterNodes = paginatedNodes,
                    Pagination = new PaginationViewModel(totalNodes, pageNumber, 25)
                });
            }
            catch (Exception apiEx)
            {
                // Unlike the outer catch, this one still knows the parsed ID and includes it in
                // the error model.
                _logger.LogError(apiEx, "Error fetching Molecule cluster status from Boomi API for molecule ID '{MoleculeId}'", moleculeId);

                return await Task.FromResult(new MoleculeClusterStatusViewModel
                {
                    MoleculeId = moleculeId,
                    MoleculeName = resourceName,
                    Status = "Error",
                    StatusBadgeClass = "badge-danger",
                    MoleculeClusterNodes = [],
                    Pagination = new PaginationViewModel()
                });
            }
        }
        catch (Exception ex)
        {
            // Covers failures before the ID was parsed, such as settings access or regex errors,
            // so MoleculeId is left unset.
            _logger.LogError(ex, "Error getting Molecule ClusterStatus for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
            return await Task.FromResult(new MoleculeClusterStatusViewModel
            {
                MoleculeName = resourceName,
                Status = "Error",
                StatusBadgeClass = "badge-danger",
                MoleculeClusterNodes = [],
                Pagination = new PaginationViewModel()
            });
        }
    }

    /// <summary>
    /// Maps the monitored resource status to a badge CSS class; any value other than OK, Warning or
    /// Error falls to "badge-secondary".
    /// </summary>
    private static string GetStatusBadgeClass(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.OK => "badge-success",
            ResourceStatusCodeDto.Warning => "badge-warning",
            ResourceStatusCodeDto.Error => "badge-danger",
            _ => "badge-secondary"
        };
    }

    /// <summary>
    /// Saves process evaluation settings for a Boomi process.
    /// </summary>
    [Route("saveprocessevaluation")]
    [HttpPost]
    public async Task<IActionResult> SaveProcessEvaluation(
        [FromBody] ActionPostRequestDto request,
        [FromServices] ISaveProtectedSettingsService saveSettingsService)
    {
        try
        {
            // The second tuple element is discarded. The third holds the '/'-separated path that
            // is split below into account, atom and folder.
            var (processName, _, accountName) = ValidateArgsAndConnection(
                request.ResourceName, request.CategoryName, request.ApplicationName);

            _logger.LogInformation("Saving process evaluation settings for process '{ResourceName}' in account '{ApplicationName}'",
                processName, accountName);

            // Deserialize the data parameter (JSON string from UI)
            if (string.IsNullOrEmpty(request.Data))
            {
                _logger.LogWarning("SaveProcessEvaluation: data parameter is null or empty");
                return BadRequest(new { Message = "Data object should not be null" });
            }

            // Property names match regardless of case, and numbers may arrive as quoted strings.
            // Malformed JSON throws and ends in the 500 response below, while the literal "null"
            // gives a null result that is handled next.
            var requestData = JsonSerializer.Deserialize<SaveProcessEvaluationRequest>(request.Data, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            });

            if (requestData == null)
            {
                _logger.LogWarning("SaveProcessEvaluation: Failed to deserialize request data");
                return BadRequest(new { Message = "Failed to deserialize request data" });
            }

            // Load current settings
            var agentSettings = _agentSettingsMonitor.CurrentValue;

            // Find Boomi account by application name
            var accountNameParts = accountName.Split('/');
            // Path layout: segment 0 is the account, segment 1 is ignored, segment 2 is the atom,
            // and segments 3 onward are rejoined as the folder. For example, "Acme/x/AtomA/F1/Sub"
            // gives account "Acme", atom "AtomA" and folder "F1/Sub". Shorter paths give an empty
            // atom or folder.
            var boomiAccountName = accountNameParts.Length > 0 ? accountNameParts[0] : accountName;
            var atomName = accountNameParts.Length > 2 ? accountNameParts[2] : string.Empty;
            var folderFullPath = accountNameParts.Length > 3 ? string.Join("/", accountNameParts.Skip(3)) : string.Empty;
            var boomiAccount = agentSettings.Monitoring.Accounts
                .FirstOrDefault(a => a.Name.Equals(boomiAccountName, StringComparison.OrdinalIgnoreCase));

            if (boomiAccount == null)
            {
                _logger.LogWarning("Boomi account '{AccountName}' not found", boomiAccountName);
                return NotFound(new { Message = $"Boomi account '{boomiAccountName}' not found" });
            }

            // Parse clear DateTime
            DateTimeOffset? updatedClearDateTime = null;
            // An empty or unparseable ClearDateTime becomes null, and on update that null replaces
            // any stored value.
            if (!string.IsNullOrEmpty(requestData.ClearDateTime))
            {
                if (DateTimeOffset.TryParse(requestData.ClearDateTime, out var parsedDate))
                {
                    updatedClearDateTime = parsedDate;
                }
            }

            // New entries are appended without checking for an existing match; if duplicates
            // exist, the update branch always finds the first one.
            if (requestData.IsNew)
            {
                // Create new process threshold
                var newProcess = new ProcessThreshold
                {
                    Name = processName,
                    AtomName = atomName,
                    FolderFullPath = folderFullPath,
                    EnableThresholdEvaluation = true,
                    WarningTimeSpan = requestData.WarningTimeSpan,
                    ErrorTimeSpan = requestData.ErrorTimeSpan,
                    EnableClearDateTime = requestData.EnableClearDateTime,
                    ClearDateTime = updatedClearDateTime,
                    EnabledTrendErrorEvaluation = requestData.EnabledTrendErrorEvaluation,
                    NumberOfRetries = requestData.NumberOfRetries,
                    TotalTimeForRetrying = requestData.TotalTimeForRetrying,
                    IgnoreFailedExecutions = requestData.IgnoreFailedExecutions
                };

                // The account's list inside the current settings object is changed in place, and
                // the whole object is persisted by SaveAsync after both branches.
                boomiAccount.ProcessSpecific.Add(newProcess);
                _logger.LogInformation("Created new ProcessThreshold for process '{ProcessName}', atom '{AtomName}', folder '{FolderPath}'", processName, atomName, folderFullPath);
            }
            else
            {
                // Find and update existing process threshold
                var normalizedFolderFullPath = FolderPathHelper.NormalizeForComparison(folderFullPath);
                // Name and atom match ignoring case; folders are compared after both sides are
                // normalized, so stored and requested folder spellings that normalize alike are
                // treated as equal.
                var processThreshold = boomiAccount.ProcessSpecific.FirstOrDefault(pt =>
                    string.Equals(pt.Name, processName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(pt.AtomName, atomName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(FolderPathHelper.NormalizeForComparison(pt.FolderFullPath), normalizedFolderFullPath, StringComparison.OrdinalIgnoreCase));

                if (processThreshold == null)
                {
                    _logger.LogWarning("ProcessThreshold not found for process '{ProcessName}', atom '{AtomName}', folder '{FolderPath}'", processName, atomName, folderFullPath);
                    return NotFound(new { Message = "ProcessThreshold not found" });
                }

                // Update properties
                processThreshold!.WarningTimeSpan = requestData.WarningTimeSpan;
                // Every evaluation field is overwritten with the request's values.
                // EnableThresholdEvaluation is left unchanged on update, while new entries set it
                // to true.
                processThreshold.ErrorTimeSpan = requestData.ErrorTimeSpan;
                processThreshold.EnableClearDateTime = requestData.EnableClearDateTime;
                processThreshold.ClearDateTime = updatedClearDateTime;
                processThreshold.EnabledTrendErrorEvaluation = requestData.EnabledTrendErrorEvaluation;
                processThreshold.NumberOfRetries = requestData.NumberOfRetries;
                processThreshold.TotalTimeForRetrying = requestData.TotalTimeForRetrying;
                processThreshold.IgnoreFailedExecutions = requestData.IgnoreFailedExecutions;

                _logger.LogInformation("Updated ProcessThreshold for process '{ProcessName}', atom '{AtomName}', folder '{FolderPath}'", processName, atomName, folderFullPath);
            }

            // Save settings using ISaveProtectedSettingsService
            await saveSettingsService.SaveAsync(agentSettings);

            _logger.LogInformation("Successfully saved process evaluation settings for process '{ProcessName}'", processName);

            // Build response
            var response = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            // Echoes the identifiers parsed from the path. The envelope's Href is
                            // the request's display URL and its Version is this assembly's file
                            // version.
                            Data = new
                            {
                                Success = true,
                                Message = "Process evaluation settings saved successfully",
                                ProcessName = processName,
                                AtomName = atomName,
                                FolderFullPath = folderFullPath
                            }
                        }
                    ],
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving process evaluation settings for process '{ResourceName}' in account '{ApplicationName}'",
                request.ResourceName, request.ApplicationName);

            // Any exception, including JSON and save failures, becomes a 500 whose message
            // includes the exception text. The 400 and 404 cases return earlier and never reach
            // here.
            return StatusCode(500, new { Message = $"Failed to save process evaluation settings: {ex.Message}" });
        }
    }
}
