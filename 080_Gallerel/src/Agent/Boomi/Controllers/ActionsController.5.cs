/*
 * Handles two POST actions for Boomi monitoring. UpdateAtomProperties runs inside
 * HandleActionRequestAsync. It reads a JSON payload from request.Data and sends it down one of
 * three paths: saving a max capacity threshold, saving a certificate threshold, or updating the
 * Atom through the Boomi API service. ClearFailedRuns does its own argument validation and error
 * handling. It finds the matching monitoring account, stamps that account's ClearDateTime with the
 * current UTC time, persists the whole settings object through the injected save service, and
 * returns a single-item collection response.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http.Extensions;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Models.Responses;
using Gallerel.Agent.Boomi.Models.Requests;
using Gallerel.ClaimsAgent.Helpers;
using Gallerel.Libraries.Agent.Dtos.ActionControllerBase.GetAccountProofOfWork;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Enums;
using Gallerel.Libraries.PdfGenerator;
using Gallerel.Libraries.PdfGenerator.HtmlConverters;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Services.LLM;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Mail;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.SourceGenerators.Attributes;
using Gallerel.SourceGenerators.ActionControllerBase;
using Boomi.Environment;
using Boomi.ErrorStore;
using Boomi.Execution;

namespace Gallerel.Agent.Boomi.Controllers
{
    public partial class ActionsController: ActionsControllerGenerated
    {
        /// <summary>
        /// UpdateAtomProperties action - Updates Atom disk settings in Boomi Platform via Components API
        /// Expects IsCertificateThreshold, PreferredFreeSpaceMb, and CriticalFreeSpaceMb in request.Data
        /// </summary>
        [HttpPost]
        [Route("updateatomproperties")]
        public async Task<IActionResult> UpdateAtomProperties([FromBody] ActionPostRequestDto request)
        {
            // HandleActionRequestAsync passes resource, category and application names plus the
            // account into this lambda. Of these, only the account is used below, along with
            // fields of the request itself.
            return await HandleActionRequestAsync(
                request,
                "UpdateAtomProperties",
                async (resourceName, categoryName, applicationName, account) =>
                {
                    // ResourceId is logged as the Atom guid and is also the identifier passed to
                    // every branch below.
                    _logger.LogInformation("Updating Atom properties for resourceName: {ResourceName}, guid: {AtomGuid}",
                        resourceName, request.ResourceId);

                    // Validate and deserialize request body
                    if (string.IsNullOrEmpty(request.Data))
                    {
                        _logger.LogWarning("UpdateAtomProperties: data parameter is null or empty");
                        // The empty-data check happens before deserialization, so a missing
                        // payload never reaches the JSON parser.
                        return BadRequest(new { Success = false, Message = "Request data is required" });
                    }

                    // Property names bind regardless of case, and a trailing comma is tolerated,
                    // so {"preferredFreeSpaceMb":500,} still binds. A malformed body throws
                    // JsonException, which is not caught in this lambda.
                    var updateRequest = JsonSerializer.Deserialize<UpdateAtomPropertiesRequest>(request.Data, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        AllowTrailingCommas = true
                    });

                    // A JSON literal null deserializes to a null object. A missing ResourceId is
                    // also rejected here, after parsing, so both cases return the same "Invalid
                    // request data" response.
                    if (updateRequest == null || string.IsNullOrEmpty(request.ResourceId))
                    {
                        _logger.LogWarning("UpdateAtomProperties: Invalid deserialization result");
                        return BadRequest(new { Success = false, Message = "Invalid request data" });
                    }

                    // Check if this is a max capacity threshold update (for Host Queue)
                    if (updateRequest.IsMaxCapacityThreshold)
                    {
                        // Max capacity is checked first. If both flags are set, only the max
                        // capacity path runs, and neither threshold path reaches the Boomi Atom
                        // update.
                        return await SaveMaxCapacityThreshold(request.ResourceId, updateRequest);
                    }

                    // Check if this is a certificate threshold update
                    if (updateRequest.IsCertificateThreshold)
                    {
                        return await SaveCertificateThreshold(request.ResourceId, updateRequest);
                    }

                    // Update Atom via Boomi Platform CreateOrUpdate API
                    var result = await _boomiApiService.UpdateAtomAsync(account, request.ResourceId, updateRequest.Name ?? "", updateRequest.PreferredFreeSpaceMb, updateRequest.CriticalFreeSpaceMb);

                    // A null Name is sent to UpdateAtomAsync as an empty string. The outcome
                    // depends solely on result.Success.
                    if (result.Success)
                    {
                        _logger.LogInformation("Successfully updated Atom: {AtomGuid}", request.ResourceId);
                        return Ok(new { Success = true, Message = result.Message });
                    }
                    else
                    {
                        _logger.LogWarning("Failed to update Atom: {AtomGuid}", request.ResourceId);
                        // The service's own message is passed back unchanged in both success and
                        // failure responses.
                        return BadRequest(new { Success = false, Message = result.Message });
                    }
                }
            );
        }

        /// <summary>
        /// ClearFailedRuns action - Clears failed runs and updates ClearDateTime threshold
        /// Records from ErrorRange created before ClearDateTime are filtered out in Get actions
        /// </summary>
        [HttpPost]
        [Route("clearfailedruns")]
        public async Task<IActionResult> ClearFailedRuns([FromBody] ActionPostRequestDto request, [FromServices] Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService saveSettingsService)
        {
            // This action does not go through HandleActionRequestAsync. Any exception, including a
            // failure in ValidateArgsAndConnection, ends in the catch block as a 500.
            try
            {
                // Validate args and connection
                var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
                    request.ResourceName,
                    request.CategoryName,
                    request.ApplicationName
                );

                _logger.LogInformation("Clearing failed runs for account '{ApplicationName}' with scope: {Scope}",
                    applicationName, request.Scope);

                // Get current time
                var clearTime = DateTimeOffset.UtcNow;

                // Update ClearDateTime in memory settings
                var appSettings = _agentSettingsMonitor.CurrentValue;
                // Only the part before the first slash is kept: "acme/prod" gives "acme", and a
                // name with no slash is used whole.
                var accountName = applicationName.Split('/')[0]; // Extract account name from "accountName/environmentName" format

                // Matching ignores case and takes the first hit, so with duplicate account names
                // only the first one gets a new ClearDateTime.
                var account = appSettings.Monitoring.Accounts.FirstOrDefault(a =>
                    a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

                if (account == null)
                {
                    _logger.LogWarning("Boomi account '{AccountName}' not found", accountName);
                    return NotFound(new { Message = $"Boomi account '{accountName}' not found" });
                }

                // This changes the account object obtained from CurrentValue before SaveAsync
                // runs, so the change exists in memory before it is persisted.
                account.ClearDateTime = clearTime;

                // Save settings
                await saveSettingsService.SaveAsync(appSettings);

                _logger.LogInformation("Successfully cleared failed runs for account '{AccountName}' at {ClearTime}",
                    accountName, clearTime);

                // The result is wrapped in the collection shape: one item, Href set to the current
                // request URL, and Version read from the file version of this controller's
                // assembly.
                var response = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto>
                        {
                            new ItemDto
                            {
                                // The message shows clearTime to the second in 24-hour form, while
                                // ClearedAt carries the full DateTimeOffset value.
                                Data = new
                                {
                                    Success = true,
                                    Message = $"Failed runs cleared successfully at {clearTime:yyyy-MM-dd HH:mm:ss} UTC",
                                    ProcessName = resourceName,
                                    ApplicationName = applicationName,
                                    ClearedAt = clearTime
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
                _logger.LogError(ex, "Error clearing failed runs for account '{ApplicationName}'", request.ApplicationName);
                // The exception message is copied into the 500 response body, prefixed with
                // "Failed to clear failed runs:".
                return StatusCode(500, new { Message = $"Failed to clear failed runs: {ex.Message}" });
            }
        }
    }
}
