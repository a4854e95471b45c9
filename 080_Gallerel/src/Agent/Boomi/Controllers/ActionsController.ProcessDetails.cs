/*
 * Builds the details view model for one Boomi process, named by a component name and a
 * slash-separated account/environment/atom/folder path. It splits the path and looks up the
 * matching enabled account in the current monitoring settings. It then fetches atoms,
 * environments, process schedules and schedule statuses from the API service at the same time. The
 * process id comes from component metadata matched by name, and that id selects the schedule
 * status, the atom's schedule and the execution data held by the failed-execution processor.
 * Failed executions can be cut off at a per-process clear date, and only the newest ten are shown,
 * with pagination over the full count. A missing account or atom, or any exception, returns a
 * partial model with the reason written into FolderFullPath instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.SourceGenerators.ActionControllerBase;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Helpers;

// ReSharper disable once CheckNamespace
namespace Gallerel.Agent.Boomi.Controllers
{
    public partial class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Get detailed information about a specific Boomi Process
        /// </summary>
        /// <param name="resourceName">Process component name</param>
        /// <param name="applicationName">Account/Environment/Atom/Folder/ProcessName</param>
        /// <returns>Process details view model</returns>
        protected override async Task<object> GetProcessDetailsViewModelAsync(
            string resourceName,
            string applicationName)
        {
            // Any exception from validation, the API calls or the lookups is caught below, so the
            // caller always receives a view model.
            try
            {
                // ValidateArgsAndConnection may return adjusted values, so all three arguments are
                // reassigned from its result.
                var processCategoryName = _categoryTypes.Process.Name;
                (resourceName, processCategoryName, applicationName) = ValidateArgsAndConnection(resourceName, processCategoryName, applicationName);

                _logger.LogDebug("Getting Process details for resource {ResourceName} in application {ApplicationName}", 
                    resourceName, applicationName);

                // Example: "A1/Prod/AtomX/Sales/Orders" gives account A1, environment Prod, atom
                // AtomX and folder "Sales/Orders"; segments missing from a shorter path become
                // empty strings.
                var parts = applicationName.Split('/');
                var accountName = parts.Length > 0 ? parts[0] : applicationName;
                var environmentName = parts.Length > 1 ? parts[1] : string.Empty;
                var atomName = parts.Length > 2 ? parts[2] : string.Empty;
                // Skip(3) and Join put back the slashes inside the folder part, so nested folders
                // stay one path.
                var folderFullPath = parts.Length > 3 ? string.Join("/", parts.Skip(3)) : string.Empty;

                // The settings are read once here, so every lookup in this call uses the same
                // snapshot.
                var settings = _agentSettingsMonitor.CurrentValue;
                // A null Monitoring or Accounts gives a null account, which is handled the same
                // way as a name that doesn't match.
                var account = settings.Monitoring?.Accounts?.FirstOrDefault(a => string.Equals(a.Name, accountName, StringComparison.OrdinalIgnoreCase));

                if (account == null || !account.Enabled)
                {
                    _logger.LogWarning("Account '{AccountName}' not found or disabled", accountName);
                    return new ProcessDetailsViewModel
                    {
                        ProcessName = resourceName,
                        ScheduleEnabled = false,
                        FolderFullPath = $"Account '{accountName}' not found or disabled"
                    };
                }

                // Fetch only what we need for this specific process
                var atomsTask = _boomiApiService.GetAtomsAsync(account);
                var environmentsTask = _boomiApiService.GetEnvironmentsAsync(account);
                var schedulesTask = _boomiApiService.GetProcessSchedulesAsync(account);
                var schedulesStatusTask = _boomiApiService.GetProcessScheduleStatusAsync(account);

                // The four requests run concurrently. If any of them faults, the await throws into
                // the catch block, and the .Result reads below do not block because every task has
                // already completed.
                await Task.WhenAll(atomsTask, environmentsTask, schedulesTask, schedulesStatusTask);

                var atoms = atomsTask.Result;
                var environments = environmentsTask.Result;
                var schedules = schedulesTask.Result;
                var schedulesStatus = schedulesStatusTask.Result;

                // Find the specific atom
                var atom = atoms.FirstOrDefault(a => string.Equals(a.Name, atomName, StringComparison.OrdinalIgnoreCase));
                if (atom == null)
                {
                    _logger.LogWarning("Atom '{AtomName}' not found", atomName);
                    return new ProcessDetailsViewModel
                    {
                        ProcessName = resourceName,
                        ScheduleEnabled = false,
                        FolderFullPath = $"Atom '{atomName}' not found"
                    };
                }

                // The environment may be missing; the view models below then get a placeholder
                // BoomiEnvironment that carries only the parsed name.
                var environment = environments.FirstOrDefault(e => string.Equals(e.Name, environmentName, StringComparison.OrdinalIgnoreCase));

                // Get component metadata to find processId and folder full path
                var processIds = schedulesStatus.Select(s => s.ProcessId.ToString()).Distinct().ToList();
                
                List<ComponentMetadata> componentMetadata;
                // The metadata call is skipped when there are no ids to ask for.
                if (processIds.Any())
                {
                    componentMetadata = await _boomiApiService.GetComponentMetadataAsync(account, processIds);
                }
                else
                {
                    componentMetadata = new List<ComponentMetadata>();
                }

                // The match is by name only, ignoring case; if two components share a name, the
                // first one wins.
                var processComponent = componentMetadata.FirstOrDefault(m => string.Equals(m.Name, resourceName, StringComparison.OrdinalIgnoreCase));
                if (processComponent == null)
                {
                    _logger.LogWarning("Process component '{ResourceName}' not found in component metadata", resourceName);
                    // This partial model keeps the atom, environment and real folder path, so the
                    // view can still show where the process lives.
                    return new ProcessDetailsViewModel
                    {
                        ProcessName = resourceName,
                        AtomName = atom.Name,
                        Environment = environment ?? new BoomiEnvironment { Name = environmentName },
                        FolderFullPath = folderFullPath,
                        ScheduleEnabled = false
                    };
                }

                var processId = processComponent.ComponentId;
                var scheduleStatus = schedulesStatus.FirstOrDefault(s => s.ProcessId == processId);
                // A process with no status entry is treated as not scheduled.
                var isScheduleEnabled = scheduleStatus?.Enabled ?? false;

                // The schedule must match both the process and this atom; it stays null when none
                // does.
                var schedule = schedules.FirstOrDefault(s => s.ProcessId == processId 
                    && s.AtomId == atom.Id);

                // Get execution data
                var failedExecutions = new List<ExecutionRecord>();
                var inProcessExecutions = new List<ExecutionRecord>();

                // Execution data comes from the processor, not from the API calls above. The
                // ToList calls below make new lists, so the filtering does not change the
                // processor's collections.
                var allProccessData = _failedExecutionProcessor.GetAllProcessExecutionData();
                var processData = allProccessData.FirstOrDefault(p =>
                    p.ProcessId == processId &&
                    p.AtomId == atom.Id);

                if (processData != null)
                {
                    failedExecutions = processData.FailedExecutions.ToList();
                    inProcessExecutions = processData.InProcessExecutions.ToList();
                }

                // Normalize paths for comparison: Boomi UI shows leading/trailing slashes as display artifacts
                var normalizedFolderFullPath = FolderPathHelper.NormalizeForComparison(folderFullPath);

                // Find process threshold configuration
                var processThreshold = account.ProcessSpecific?.FirstOrDefault(f =>
                    string.Equals(f.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(f.AtomName, atom.Name, StringComparison.OrdinalIgnoreCase) &&
                    FolderPathHelper.NormalizeForComparison(f.FolderFullPath).Equals(normalizedFolderFullPath, StringComparison.OrdinalIgnoreCase));

                // Only failures strictly after the clear date are kept. For example, with a clear
                // time of 10:00, failures at 09:59 and 10:00 are both dropped.
                if (processThreshold?.EnableClearDateTime == true)
                {
                    if (processThreshold.ClearDateTime.HasValue)
                    {
                        failedExecutions = failedExecutions.Where(e => e.ExecutionTime > processThreshold.ClearDateTime!.Value).ToList();
                    }
                }


                // Take only first 10 from failed executions
                var failedExecutionsDisplayCount10 = failedExecutions
                    .OrderByDescending(e => e.ExecutionTime)
                    .Take(10)
                    .ToList();

                var detailsViewModel = new ProcessDetailsViewModel
                {
                    ProcessName = resourceName,
                    ProcessId = processId.ToString(),
                    AtomId = atom.Id.ToString(),
                    AtomName = atom.Name ?? string.Empty,
                    FolderFullPath = folderFullPath,
                    ScheduleEnabled = isScheduleEnabled,
                    Schedule = schedule,
                    AccountId = account.AccountId ?? string.Empty,
                    Process = new Gallerel.Agent.Boomi.Models.Boomi.Process
                    {
                        Id = processId,
                        Name = resourceName
                    },
                    Atom = new Atom
                    {
                        Id = atom.Id,
                        Name = atom.Name ?? string.Empty,
                        Status = atom.Status ?? string.Empty,
                        HostName = atom.HostName ?? string.Empty
                    },
                    Environment = environment ?? new BoomiEnvironment { Name = environmentName }
                };

                detailsViewModel.FailedExecutionsViewModel.ExecutionRecords = failedExecutionsDisplayCount10;
                detailsViewModel.FailedExecutionsViewModel.Pagination = new PaginationViewModel(failedExecutions.Count, currentPage: 1, itemsPerPage: 10);

                // In-process executions are neither capped nor filtered by the clear date; they
                // are only sorted newest first.
                detailsViewModel.InProcessExecutionsViewModel.ExecutionRecords = inProcessExecutions.OrderByDescending(e => e.ExecutionTime).ToList();


                return detailsViewModel;
            }
            catch (Exception ex)
            {
                // The exception goes to the log, and the returned model carries only its message.
                _logger.LogError(ex, "Error getting Process details for resource {ResourceName}", resourceName);
                return new ProcessDetailsViewModel
                {
                    ProcessName = resourceName,
                    ScheduleEnabled = false,
                    FolderFullPath = $"Error: {ex.Message}"
                };
            }
        }
    }
}
