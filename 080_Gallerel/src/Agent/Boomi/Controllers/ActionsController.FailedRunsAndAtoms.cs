/*
 * Three controller actions for monitored Boomi accounts, all reading the live agent settings from
 * `_agentSettingsMonitor.CurrentValue`. `ClearFailedRuns` parses the application name into
 * account, atom and folder. It then stamps a clear time on the matching per-process override, or
 * adds a new override, and persists the changed settings object through the injected save service.
 * `GetAccountDetailsViewModelAsync` looks up an account and adds its environments from the Boomi
 * API. `UpdateAtomProperties` deserializes an atom update from the request data, resolves the
 * atom's id by name and sends the update. Failures surface differently: `ClearFailedRuns` returns
 * 500, `GetAccountDetailsViewModelAsync` returns a view model carrying the error text, and
 * `UpdateAtomProperties` returns 200 with an error body.
 */
namespace Gallerel.Agent.Boomi.Controllers;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Boomi.AdapterDefinitions;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Boomi.Api;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SettingsProtection;

public partial class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
    /// <summary>
    /// Clears failed runs for a specific process.
    /// </summary>
    /// <param name="request">ActionPostRequestDto.</param>
    /// <param name="saveSettingsService">Service used to save the updated settings.</param>
    /// <returns>Success message.</returns>
    [NoCache]
    [HttpPost]
    [Route("clearfailedruns")]
    public async Task<IActionResult> ClearFailedRuns(Libraries.Agent.Dtos.Actions.ActionPostRequestDto request, ISaveProtectedSettingsService saveSettingsService)
    {
        // Any exception, including one thrown by SaveAsync, ends in the catch below and becomes a
        // 500 response carrying the exception message.
        try
        {
            this._logger.LogInformation(
                "ClearFailedRuns called for resource '{ResourceName}' in application '{ApplicationName}'",
                request.ResourceName,
                request.ApplicationName);

            var resourceName = request.ResourceName;
            var applicationName = request.ApplicationName;

            // Parse CategoryInstance: "AccountName/Atom/AtomName/FolderFullPath"
            var categoryParts = applicationName.Split('/');
            if (categoryParts.Length < 1)
            {
                return this.BadRequest(new ReturnCode<string>("Invalid application name format"));
            }

            // For "Acct1/Atom/Atom1/Sales/Orders" this gives account "Acct1", atom "Atom1" and
            // folder "Sales/Orders"; the second segment is never read, and with only "Acct1" both
            // atom and folder are empty strings.
            var accountName = categoryParts[0];
            var atomName = categoryParts.Length > 2 ? categoryParts[2] : string.Empty;
            var folderPath = categoryParts.Length > 3 ? string.Join("/", categoryParts.Skip(3)) : string.Empty;

            // Get current settings
            AgentSettingsModel settings = this._agentSettingsMonitor.CurrentValue;
            // The account is matched by exact, case-sensitive name and the first enabled match wins. This
            // object belongs to the monitor's current settings and is changed in place before
            // SaveAsync persists it.
            BoomiAccount boomiAccount = settings.Monitoring?.Accounts?.FirstOrDefault(a => a.Name == accountName && a.Enabled == true);

            // A missing, disabled or case-mismatched account name ends here with 404, before any
            // settings are changed.
            if (boomiAccount == null)
            {
                return this.NotFound(new ReturnCode<string>($"Account '{accountName}' not found or not enabled"));
            }

            // Set the ClearDateTime to now
            var clearDateTime = DateTimeOffset.Now;

            // Normalize folder path before comparison to handle slash inconsistencies
            var normalizedFolderPath = Helpers.FolderPathHelper.NormalizeForComparison(folderPath);

            // Find or create ProcessThreshold override for this process
            var processOverride = boomiAccount.ProcessSpecific?.FirstOrDefault(p =>
                p.Name == resourceName &&
                p.AtomName == atomName &&
                Helpers.FolderPathHelper.NormalizeForComparison(p.FolderFullPath) == normalizedFolderPath);

            // The override must match the resource name and atom name exactly, and the folder only
            // after both sides are normalized. A match only gets its clear time and the flag
            // turned on; its other threshold settings are left as they were.
            if (processOverride != null)
            {
                // Update existing override
                processOverride.ClearDateTime = clearDateTime;
                processOverride.EnableClearDateTime = true;
            }
            else
            {
                // Create new override
                boomiAccount.ProcessSpecific ??= new();
                // The new override stores the folder path as parsed, not normalized, and copies
                // the account's warning and error time spans so its thresholds start equal to the
                // account defaults.
                boomiAccount.ProcessSpecific.Add(new()
                {
                    Name = resourceName,
                    AtomName = atomName,
                    FolderFullPath = folderPath,
                    ClearDateTime = clearDateTime,
                    EnableClearDateTime = true,
                    EnableThresholdEvaluation = true,
                    WarningTimeSpan = boomiAccount.WarningTimeSpan,
                    ErrorTimeSpan = boomiAccount.ErrorTimeSpan
                });
            }

            // Save the updated settings
            await saveSettingsService.SaveAsync(settings);

            // Reached only after SaveAsync completed, so this log line means the settings were
            // persisted.
            this._logger.LogInformation(
                "Successfully cleared failed runs for process '{ProcessName}' as of {ClearDateTime}",
                resourceName,
                clearDateTime);

            // The response is a single-item collection whose data uses the string code "200". The
            // template is "Execute", Href is the full request URL, and Version is the file version
            // of the assembly that holds this controller's runtime type.
            var apiCollectionDto = new ApiCollectionDto
            {
                Collection = new()
                {
                    Items =
                    [
                        new()
                        {
                            Data = new ReturnCode<string, string, string>(
                                        "200",
                                        "Success",
                                        $"The Failed Boomi Process Executions have been cleared for '{resourceName}' at {clearDateTime:yyyy-MM-dd HH:mm:ss}.")
                        }
                    ],
                    Template = this.GetTemplates(["Execute"]),
                    Href = new(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion,
                }
            };

            return this.Ok(apiCollectionDto);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Error clearing failed runs for resource '{ResourceName}' in application '{ApplicationName}'", request.ResourceName, request.ApplicationName);

            // The exception message goes back to the caller in the response body.
            return this.StatusCode(500, new ReturnCode<string>($"Failed to clear failed runs: {ex.Message}"));
        }
    }

    /// <summary>
    /// Get details of an Account for the Edit Control.
    /// </summary>
    [NoCache]
    protected override async Task<object> GetAccountDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Any failure below, including validation, is turned into a view model whose AccountId
        // holds the error text instead of an HTTP error.
        try
        {
            // Validate parameters
            (resourceName, _, applicationName) = this.ValidateArgsAndConnection(resourceName, this._categoryTypes.Account.Name, applicationName);

            this._logger.LogDebug("Getting Account details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Get account from current settings
            AgentSettingsModel agentSettings = this._agentSettingsMonitor.CurrentValue;
            // The account is matched by the validated application name with case-sensitive
            // equality, and unlike ClearFailedRuns a disabled account is still returned.
            Settings.Models.BoomiAccount boomiAccount = agentSettings.Monitoring?.Accounts?.FirstOrDefault(a => a.Name == applicationName);

            if (boomiAccount == null)
            {
                this._logger.LogWarning("Account not found in settings: {ResourceName}", resourceName);
                // Task.FromResult is awaited directly, so this simply returns a placeholder view
                // model marked "Unknown".
                return await Task.FromResult<object>(new Models.ViewModels.AccountDetailsViewModel
                {
                    DisplayName = resourceName,
                    AccountId = "Unknown"
                });
            }

            // Fetch environments using API with credentials from settings
            List<Models.Boomi.BoomiEnvironment> environments = [];
            // An API failure only logs a warning and leaves the list empty, so the account details
            // are still returned with no environments.
            try
            {
                environments = await this._boomiApiService.GetEnvironmentsAsync(boomiAccount);
            }
            catch (Exception envEx)
            {
                this._logger.LogWarning(envEx, "Failed to fetch environments for account {AccountName}", boomiAccount.Name);
            }

            // Both Type and Classification come from the environment's classification, with null
            // turned into an empty string.
            var environmentViewModels = environments.Select(env => new Models.ViewModels.EnvironmentViewModel
            {
                Id = env.Id.ToString(),
                Name = env.Name,
                Type = env.Classification ?? string.Empty,
                Classification = env.Classification ?? string.Empty
            }).ToList();

            var result = new Models.ViewModels.AccountDetailsViewModel
            {
                DisplayName = boomiAccount.Name,
                AccountId = boomiAccount.AccountId,
                UserName = boomiAccount.Username,
                UseTokenAuthentication = boomiAccount.UseTokenAuthentication,
                Environments = environmentViewModels
            };

            return result;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Error getting Account details for resource '{ResourceName}' in application '{ApplicationName}'", resourceName, applicationName);
            // If validation threw, resourceName still holds the value passed in rather than the
            // validated one.
            return new Models.ViewModels.AccountDetailsViewModel
            {
                DisplayName = resourceName,
                AccountId = $"Error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// UpdateAtomProperties - Update Atom configuration properties.
    /// </summary>
    [HttpPost("UpdateAtomProperties")]
    [Tags("Actions")]
    [ProducesResponseType(typeof(ApiCollectionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [EndpointSummary("Update Atom configuration properties.")]
    public async Task<IActionResult> UpdateAtomProperties([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto request)
    {
        _logger.LogInformation("UpdateAtomProperties endpoint hit");

        try
        {
            // A null request means the body could not be bound to the DTO, so 400 is returned
            // before the try block's general handling.
            if (request == null)
            {
                _logger.LogError("UpdateAtomProperties: request is null - model binding failed");
                return BadRequest(new { message = "Request body could not be deserialized" });
            }

            _logger.LogInformation("UpdateAtomProperties: ResourceName={ResourceName}, ApplicationName={ApplicationName}, CategoryName={CategoryName}, DataLength={DataLength}",
                request.ResourceName, request.ApplicationName, request.CategoryName, request.Data?.Length ?? 0);

            // Data carries the AtomUpdate as a JSON string and is required.
            if (string.IsNullOrEmpty(request.Data))
            {
                _logger.LogError("UpdateAtomProperties: Data property is null or empty");
                return BadRequest(new { message = "Data property is required" });
            }

            var parsed = request.ApplicationName.Split('/');
            // Split always returns at least one element, so "Acct1/Atom/A1" yields "Acct1". Here
            // the account match ignores case and must be enabled, and a miss throws into the catch
            // below.
            var accountName = parsed.Length > 0 ? parsed[0] : request.ApplicationName;
            var agentSettingsModel = _agentSettingsMonitor.CurrentValue;
            var monitoring = agentSettingsModel.Monitoring;
            var account = monitoring?.Accounts?.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase) && a.Enabled)
                          ?? throw new Exception($"Account '{accountName}' not found or not enabled");

            var atomUpdateDataJson = request.Data;
            // Property names match regardless of case, and numbers may arrive as JSON strings, so
            // {"purgeHistoryDays":"30"} reads as 30. Malformed JSON throws and is reported through
            // the catch below.
            var atomUpdateOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            };
            var atomUpdate = JsonSerializer.Deserialize<AtomUpdate>(atomUpdateDataJson, atomUpdateOptions);

            _logger.LogInformation("Deserialized AtomUpdate: PurgeHistoryDays={PurgeHistoryDays}, ForceRestartTime={ForceRestartTime}, PurgeImmediate={PurgeImmediate}",
                atomUpdate?.PurgeHistoryDays, atomUpdate?.ForceRestartTime, atomUpdate?.PurgeImmediate);

            // Deserialize returns null when Data is the JSON literal null.
            if (atomUpdate == null)
                throw new Exception("Invalid atom update data");

            // Atoms are fetched from the API on every call, and the first whose name matches
            // ignoring case is used. Its id overwrites any AtomId supplied in Data.
            var boomiAtoms = await _boomiApiService.GetAtomsAsync(account);
            var targetAtom = boomiAtoms.FirstOrDefault(a => a.Name.Equals(request.ResourceName, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"Atom '{request.ResourceName}' not found");
            atomUpdate.AtomId = targetAtom.Id;

            var updateResult = await _boomiApiService.UpdateAtomPropertiesAsync(account, atomUpdate);
            _logger.LogDebug("Update atom properties Succeeded for {ResourceName}", request.ResourceName);
            // Success is reported once UpdateAtomPropertiesAsync returns without throwing.
            return Ok(CreateSuccessResponse($"Boomi Atom '{request.ResourceName}' properties updated successfully"));
        }
        catch (Exception ex)
        {
            // Errors are answered with HTTP 200 and an error payload, so callers must inspect the
            // body to detect failure.
            _logger.LogError(ex, "UpdateAtomProperties error for '{ResourceName}'", request.ResourceName);
            return Ok(CreateErrorResponse($"Failed to update Atom properties. Exception:{ex.Message}"));
        }
    }
}
