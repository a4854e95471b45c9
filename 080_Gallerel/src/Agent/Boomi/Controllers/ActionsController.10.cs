using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Models.Boomi.Api;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Dtos;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;

public partial class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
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
            // A null body would otherwise throw below, and the catch block also dereferences
            // request, so this must stay ahead of the try-body work.
            if (request == null)
            {
                _logger.LogError("UpdateAtomProperties: request is null - model binding failed");
                return BadRequest(new { message = "Request body could not be deserialized" });
            }

            _logger.LogInformation("UpdateAtomProperties: ResourceName={ResourceName}, ApplicationName={ApplicationName}, CategoryName={CategoryName}, DataLength={DataLength}",
                request.ResourceName, request.ApplicationName, request.CategoryName, request.Data?.Length ?? 0);

            if (string.IsNullOrEmpty(request.Data))
            {
                _logger.LogError("UpdateAtomProperties: Data property is null or empty");
                return BadRequest(new { message = "Data property is required" });
            }

            // Here the account name is the part before the first '/', a different separator from
            // ReRunAllDocuments; "acct/atom" selects "acct".
            var parsed = request.ApplicationName.Split('/');
            var accountName = parsed.Length > 0 ? parsed[0] : request.ApplicationName;
            var agentSettingsModel = _agentSettingsMonitor.CurrentValue;
            var monitoring = agentSettingsModel.Monitoring;
            var account = monitoring?.Accounts?.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase) && a.Enabled)
                          ?? throw new Exception($"Account '{accountName}' not found or not enabled");

            var atomUpdateDataJson = request.Data;
            // Numbers sent as strings, e.g. "30" for PurgeHistoryDays, are accepted, and property
            // names match regardless of case.
            var atomUpdateOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            };
            var atomUpdate = JsonSerializer.Deserialize<AtomUpdate>(atomUpdateDataJson, atomUpdateOptions);

            _logger.LogInformation("Deserialized AtomUpdate: PurgeHistoryDays={PurgeHistoryDays}, ForceRestartTime={ForceRestartTime}, PurgeImmediate={PurgeImmediate}",
                atomUpdate?.PurgeHistoryDays, atomUpdate?.ForceRestartTime, atomUpdate?.PurgeImmediate);

            // A JSON literal null deserializes to null rather than throwing, hence this explicit
            // check.
            if (atomUpdate == null)
                throw new Exception("Invalid atom update data");

            var boomiAtoms = await _boomiApiService.GetAtomsAsync(account);
            // The atom is matched by name against ResourceName ignoring case, and its Id is then
            // copied into the update, so any AtomId sent in Data is replaced.
            var targetAtom = boomiAtoms.FirstOrDefault(a => a.Name.Equals(request.ResourceName, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"Atom '{request.ResourceName}' not found");
            atomUpdate.AtomId = targetAtom.Id;

            var updateResult = await _boomiApiService.UpdateAtomPropertiesAsync(account, atomUpdate);
            _logger.LogDebug("Update atom properties Succeeded for {ResourceName}", request.ResourceName);
            return Ok(CreateSuccessResponse($"Boomi Atom '{request.ResourceName}' properties updated successfully"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "UpdateAtomProperties error for '{ResourceName}'", request.ResourceName);
            // Failures are reported with HTTP 200 and an error payload, not a 500, so callers must
            // inspect the body to tell success from failure.
            return Ok(CreateErrorResponse($"Failed to update Atom properties. Exception:{ex.Message}"));
        }
    }
}
