/*
 * Handles a POST action that asks the Boomi API service to rerun the failed documents of one
 * execution for a configured monitoring account. The account is found from the application name in
 * the current agent settings. The execution id comes from the request's Data, either as JSON with
 * an executionId field or as raw text, and falls back to ResourceName. The result is returned as
 * an ApiCollectionDto holding one item, the request URL and the assembly file version, and any
 * exception becomes a 500 response that carries its message.
 */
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
using Gallerel.Agent.Boomi.Secrets;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Dtos;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Models.Api.Responses;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;

public partial class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
    /// <summary>
    /// ReRunAllDocuments - Rerun all failed documents for a specific application.
    /// </summary>
    [Consumes("application/json")]
    [Produces("application/json")]
    [Tags("Actions")]
    [ProducesResponseType(typeof(ApiCollectionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    [EndpointSummary("Rerun all failed documents for a specific application.")]
    public async Task<IActionResult> ReRunAllDocuments([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto request)
    {
        _logger.LogInformation("ReRunAllDocuments called for resource '{ResourceName}' in application '{ApplicationName}'", request.ResourceName, request.ApplicationName);

        try
        {
            var executionId = request.ResourceName;
            var applicationName = request.ApplicationName;
            var dataJson = request.Data;

            var parts = applicationName.Split('|');
            if (parts.Length < 1)
            {
                return BadRequest(new { message = "Invalid application name format" });
            }

            // The account name is the text before the first '|', so "Prod|Orders" gives "Prod"; a
            // name with no '|' is used whole.
            var accountName = parts[0];
            var agentSettingsModel = _agentSettingsMonitor.CurrentValue;
            var monitoring = agentSettingsModel.Monitoring;
            // The name match is exact and case-sensitive, and disabled accounts are skipped; a
            // missing Monitoring section or Accounts list also gives null and leads to the 404.
            var account = monitoring?.Accounts?.FirstOrDefault(a => a.Name == accountName && a.Enabled);
            if (account == null)
                return NotFound(new { message = $"Account '{accountName}' not found or not enabled" });

            // With no Data, the ResourceName is the execution to rerun; otherwise the Data text is
            // the starting value and is refined below.
            var rerunExecutionId = string.IsNullOrWhiteSpace(dataJson) ? executionId : dataJson;

            if (!string.IsNullOrWhiteSpace(dataJson))
            {
                try
                {
                    // Data {"executionId":"exec-1"} yields exec-1; JSON without that key, or with
                    // a null value, leaves the whole Data string as the id.
                    var dataObj = JsonSerializer.Deserialize<Dictionary<string, object?>>(dataJson);
                    if (dataObj != null && dataObj.ContainsKey("executionId"))
                    {
                        rerunExecutionId = dataObj["executionId"]?.ToString() ?? rerunExecutionId;
                    }
                }
                catch
                {
                    // Data that is not a JSON object, such as plain exec-2, fails to deserialize
                    // and is used as the id unchanged.
                    rerunExecutionId = dataJson;
                }
            }

            // The "ERROR" argument limits the rerun to failed documents; the result supplies the
            // original execution id and document type for the response.
            var result = await _boomiApiService.RerunDocumentsAsync(account, rerunExecutionId, "ERROR");

            var response = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = [
                        new ItemDto
                        {
                            // executionId echoes the id that was sent, while originalExecutionId
                            // and documentType come from the service result.
                            Data = new
                            {
                                success = true,
                                message = $"Documents have been queued for rerun.",
                                executionId = rerunExecutionId,
                                originalExecutionId = result.OriginalExecutionId,
                                documentType = result.Type
                            }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error rerunning documents for resource '{ResourceName}' in application '{ApplicationName}'", request.ResourceName, request.ApplicationName);
            // The exception text goes back to the caller in the 500 body, and the full exception
            // is only logged.
            return StatusCode(500, new { message = $"Failed to rerun documents: {ex.Message}" });
        }
    }
}
