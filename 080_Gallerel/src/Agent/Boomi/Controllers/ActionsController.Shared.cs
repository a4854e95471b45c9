using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;

using Boomi.ErrorStore;

using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;

/// <summary>
/// The steps the POST actions share: reading the request, finding the account, answering errors.
/// </summary>
public partial class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Checks the request's names, finds the enabled account its application names and runs the
    /// action for it; an unknown or disabled account answers 404 and a failure 500.
    /// </summary>
    private async Task<IActionResult> HandleActionRequestAsync(
        ActionPostRequestDto request,
        string actionName,
        Func<string, string, string, BoomiAccount, Task<IActionResult>> action)
    {
        try
        {
            var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
                request.ResourceName, request.CategoryName, request.ApplicationName);

            var account = GetAccountFromApplication(applicationName);
            if (account == null || !account.Enabled)
            {
                _logger.LogWarning("{Action}: account for '{ApplicationName}' not found or disabled", actionName, applicationName);
                return NotFound(new { Success = false, Message = $"Account '{applicationName.Split('/')[0]}' not found or disabled" });
            }

            return await action(resourceName, categoryName, applicationName, account);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Action} failed for '{ResourceName}' in '{ApplicationName}'", actionName, request.ResourceName, request.ApplicationName);
            return StatusCode(500, new { Success = false, Message = $"{actionName} failed: {ex.Message}" });
        }
    }

    /// <summary>
    /// The failed executions among the given ones, as the error list shows them, newest first; each
    /// row is keyed by its account and execution.
    /// </summary>
    private Task<List<ExecutionError>> GetErrorsFromExecutionsAsync(BoomiAccount account, List<ExecutionRecord> executions)
    {
        var errors = executions
            .Where(e => string.Equals(e.Status, nameof(ExecutionRecordStatus.ERROR), StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(e => e.ExecutionTime)
            .Select(e => new ExecutionError
            {
                RowId = $"{account.AccountId}/{e.ExecutionId}",
                ExecutionId = e.ExecutionId,
                ProcessName = e.ProcessName,
                AtomName = e.AtomName,
                ExecutionTime = e.ExecutionTime,
                Message = e.Message ?? string.Empty
            })
            .ToList();

        return Task.FromResult(errors);
    }

    private static string EncodeToBase64Url(string value) => WebEncoders.Base64UrlEncode(System.Text.Encoding.UTF8.GetBytes(value));

    /// <summary>
    /// This request's URL without its executionId and index parameters.
    /// </summary>
    private string clearQueryParams()
    {
        var query = QueryString.Create(Request.Query
            .Where(q => !q.Key.Equals("executionId", StringComparison.OrdinalIgnoreCase) && !q.Key.Equals("index", StringComparison.OrdinalIgnoreCase))
            .SelectMany(q => q.Value.Select(v => new KeyValuePair<string, string?>(q.Key, v))));

        return UriHelper.BuildAbsolute(Request.Scheme, Request.Host, Request.PathBase, Request.Path, query);
    }
}
