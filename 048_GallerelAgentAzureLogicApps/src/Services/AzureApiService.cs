/*
 * The agent's Azure Resource Manager client: every call takes a bearer token from ITokenService
 * for the subscription's key ("{tenant}_{client}_{secret}") and goes to the management endpoint,
 * the agent's AzureManagementEndpoint setting (https://management.azure.com/ unless set). List
 * calls follow nextLink until ARM stops returning one.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>
/// Each public call builds an ARM path and a token key from the subscription's settings, then goes
/// through SendAsync. The options monitor is read on every request, so a changed
/// AzureManagementEndpoint applies to the next call without a restart.
/// </summary>
public class AzureApiService(ITokenService tokenService, IOptionsMonitor<SettingsModel> settings) : IAzureApiService
{
    /// <summary>
    /// One HttpClient is shared by every instance of the service. Each request carries its own
    /// Authorization header, so nothing tied to a subscription is stored on the client.
    /// </summary>
    private static readonly HttpClient _httpClient = new();

    /// <summary>
    /// Joins tenant, client and secret with underscores into the key that ITokenService is asked
    /// with, so subscriptions whose three values match share one key.
    /// </summary>
    private static string Key(SubscriptionSettings s) => $"{s.TenantId}_{s.ClientId}_{s.ClientSecret}";

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string tokenKey, HttpContent? content = null, Dictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
    {
        var request = new HttpRequestMessage(method, new Uri(new Uri(settings.CurrentValue.AzureManagementEndpoint), url.TrimStart('/'))) { Content = content };
        // A token is requested from ITokenService for every request, and any reuse between calls
        // is left to that service.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await tokenService.GetTokenForAzureApi(tokenKey));
        // Extra headers skip the typed header parsing, and a null dictionary adds none.
        foreach (var header in headers ?? [])
        {
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        var response = await _httpClient.SendAsync(request, cancellationToken);
        // Any non-success status becomes an HttpRequestException with the method, full URI,
        // numeric status and response body in its message, and its StatusCode set so callers can
        // branch on a value such as 404.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"{method} {request.RequestUri} answered {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync(cancellationToken)}", null, response.StatusCode);
        }

        // The response is returned undisposed because callers still read its body.
        return response;
    }

    public async Task<T> GetAsync<T>(string url, string tokenKey, CancellationToken cancellationToken = default) where T : new()
    {
        var response = await SendAsync(HttpMethod.Get, url, tokenKey, cancellationToken: cancellationToken);
        // If the body is the JSON literal null, a new T() is returned instead of null.
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken) ?? new T();
    }

    public async Task<IEnumerable<T>> GetListAsync<T>(string url, string tokenKey, CancellationToken cancellationToken = default)
    {
        // Items from all pages are collected in the order ARM returns them. For example, a first
        // page of 100 with a nextLink and a second page of 20 without one give 120 items.
        var items = new List<T>();
        string? next = url;
        while (!string.IsNullOrEmpty(next))
        {
            // Each page is read as a raw JsonElement so that only its "value" array and "nextLink"
            // are used, and any other properties are ignored.
            var page = await GetAsync<JsonElement>(next, tokenKey, cancellationToken);
            if (page.TryGetProperty("value", out var value))
            {
                // A page without "value" adds nothing. Unlike ReadFromJsonAsync, which uses web
                // defaults, this Deserialize call uses the serializer's default options, so
                // property names are matched case-sensitively here.
                items.AddRange(value.Deserialize<List<T>>() ?? []);
            }

            // The loop stops when nextLink is missing, null or empty.
            next = page.TryGetProperty("nextLink", out var link) ? link.GetString() : null;
        }

        return items;
    }

    public async Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest content, string tokenKey, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(HttpMethod.Post, url, tokenKey, JsonContent.Create(content), cancellationToken: cancellationToken);
        // The null-forgiving operator lets a JSON null body through as null even though the return
        // type is non-nullable.
        return (await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken))!;
    }

    /// <summary>
    /// Sends no body and discards the response after SendAsync's status check.
    /// </summary>
    public async Task PostAsync(string url, string tokenKey, Dictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => await SendAsync(HttpMethod.Post, url, tokenKey, null, headers, cancellationToken);

    public async Task<TResponse> PostAsync<TResponse>(string url, string tokenKey, Dictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(HttpMethod.Post, url, tokenKey, null, headers, cancellationToken);
        return (await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken))!;
    }

    /// <summary>ARM answers a PUT with the resource as stored.</summary>
    public async Task<TRequest> PutAsync<TRequest>(string partUrl, string tokenKey, Dictionary<string, string> headers, TRequest body, CancellationToken cancellationToken = default)
    {
        // The body is serialized from TRequest, and the stored resource ARM returns is read back
        // into the same type.
        var response = await SendAsync(HttpMethod.Put, partUrl, tokenKey, JsonContent.Create(body), headers, cancellationToken);
        return (await response.Content.ReadFromJsonAsync<TRequest>(cancellationToken))!;
    }

    /// <summary>
    /// GetAzureId supplies the subscription segment of the path here and in every call below.
    /// </summary>
    public Task<SubscriptionDTO> GetSubscriptionFromAzure(SubscriptionSettings settingsSubscription, CancellationToken cancellationToken = default)
        => GetAsync<SubscriptionDTO>($"subscriptions/{settingsSubscription.GetAzureId}?api-version=2020-01-01", Key(settingsSubscription), cancellationToken);

    public async Task<List<LocationDto>> GetSubscriptionLocationsFromAzure(SubscriptionSettings subscriptionSettings, CancellationToken cancellationToken = default)
        => [.. await GetListAsync<LocationDto>($"subscriptions/{subscriptionSettings.GetAzureId}/locations?api-version=2020-01-01", Key(subscriptionSettings), cancellationToken)];

    public async Task<List<ResourceGroupDTO>> GetResourceGroupsFromAzure(SubscriptionSettings settingsSubscription, CancellationToken cancellationToken = default)
        => [.. await GetListAsync<ResourceGroupDTO>($"subscriptions/{settingsSubscription.GetAzureId}/resourcegroups?api-version=2021-04-01", Key(settingsSubscription), cancellationToken)];

    /// <summary>
    /// $expand asks ARM to include createdTime and changedTime, which the list call at 340 does not
    /// request.
    /// </summary>
    public Task<ResourceGroupDTO> GetResourceGroupByNameFromAzure(SubscriptionSettings settingsSubscription, string resourceGroupName, CancellationToken cancellationToken = default)
        => GetAsync<ResourceGroupDTO>($"subscriptions/{settingsSubscription.GetAzureId}/resourcegroups/{resourceGroupName}?api-version=2021-04-01&$expand=createdTime,changedTime", Key(settingsSubscription), cancellationToken);

    /// <summary>
    /// Lists the resource group's Consumption workflows (Microsoft.Logic/workflows), following
    /// every page.
    /// </summary>
    public async Task<List<WorkflowDTO>> GetConsumptionWorkflowByResourceGroupFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default)
        => [.. await GetListAsync<WorkflowDTO>($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroup}/providers/Microsoft.Logic/workflows?api-version=2016-06-01", Key(subscriptionSettings), cancellationToken)];

    /// <summary>
    /// The resource group's sites whose kind names a Logic App (Standard).
    /// </summary>
    public async Task<List<WebSiteDto>> GetWebSitesFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default)
        => [.. (await GetListAsync<WebSiteDto>($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroup}/providers/Microsoft.Web/sites?api-version=2022-03-01", Key(subscriptionSettings), cancellationToken))
            .Where(site => site.Kind?.Contains("workflowapp", StringComparison.OrdinalIgnoreCase) == true)];

    /// <summary>
    /// Lists the workflows hosted inside one Standard site.
    /// </summary>
    public async Task<List<StandardWorkFlowDto>> GetStandardWorkflowsBySiteNameFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroupName, string siteName, CancellationToken cancellationToken = default)
        => [.. await GetListAsync<StandardWorkFlowDto>($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/workflows?api-version=2022-03-01", Key(subscriptionSettings), cancellationToken)];

    /// <summary>
    /// Sites are queried one after another, and their workflows are appended in site order. A
    /// resource group with no matching sites gives an empty list.
    /// </summary>
    public async Task<List<StandardWorkFlowDto>> GetStandardWorkflowsFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default)
    {
        var workflows = new List<StandardWorkFlowDto>();
        foreach (var site in await GetWebSitesFromAzure(subscriptionSettings, resourceGroup, cancellationToken))
        {
            workflows.AddRange(await GetStandardWorkflowsBySiteNameFromAzure(subscriptionSettings, resourceGroup, site.Name!, cancellationToken));
        }

        return workflows;
    }

    /// <summary>
    /// AzureId is the run's full resource path and is used directly as the relative URL, with its
    /// leading '/' trimmed by SendAsync. The expansion brings the run's actions and the workflow's
    /// properties in the same answer.
    /// </summary>
    public Task<WorkflowRunDTO> GetConsumptionWorkFlowRunDetailsAsync(Models.Database.DbWorkflowRun dbWorkflowRun, SubscriptionSettings subscriptionSettings, CancellationToken stoppingToken)
        => GetAsync<WorkflowRunDTO>($"{dbWorkflowRun.AzureId}?api-version=2016-06-01&$expand=properties/actions,workflow/properties", Key(subscriptionSettings), stoppingToken);

    /// <summary>
    /// Uses the same expansion with the Standard API version, then passes the built URL to the
    /// ByUrl variant.
    /// </summary>
    public Task<WorkflowRunDTO> GetStandardWorkFlowRunDetailsAsync(Models.Database.DbWorkflowRun dbWorkflowRun, SubscriptionSettings subscriptionSettings, CancellationToken stoppingToken = default)
        => GetStandardWorkFlowRunDetailsAsyncByUrl($"{dbWorkflowRun.AzureId}?api-version=2018-11-01&$expand=properties/actions,workflow/properties", subscriptionSettings, stoppingToken);

    public Task<WorkflowRunDTO> GetStandardWorkFlowRunDetailsAsyncByUrl(string url, SubscriptionSettings subscriptionSettings, CancellationToken cancellationToken = default)
        => GetAsync<WorkflowRunDTO>(url, Key(subscriptionSettings), cancellationToken);

    /// <summary>
    /// The caller supplies the whole URL including api-version, and it is paged like any other
    /// list.
    /// </summary>
    public async Task<List<WorkflowRunActionRepetitionDTO>> GetAllWorkflowRunActionRepetitionsAsync(SubscriptionSettings subscriptionSettings, string requestUrl, CancellationToken stoppingToken = default)
        => [.. await GetListAsync<WorkflowRunActionRepetitionDTO>(requestUrl, Key(subscriptionSettings), stoppingToken)];

    /// <summary>
    /// Diagnostic settings are listed under the given resource's own path.
    /// </summary>
    public async Task<List<DiagnosticSettingsResourceDto>> GetDiagnosticSettingsByResourceIdFromAzure(SubscriptionSettings subscriptionSettings, string azureResourceId, CancellationToken cancellationToken = default)
        => [.. await GetListAsync<DiagnosticSettingsResourceDto>($"{azureResourceId.TrimStart('/')}/providers/Microsoft.Insights/diagnosticSettings?api-version=2021-05-01-preview", Key(subscriptionSettings), cancellationToken)];

    public async Task<DiagnosticSettingsResourceDto> CreateDiagnosticSettings(SubscriptionSettings subscriptionSettings, DiagnosticsSettingsEditModel diagnosticsSettingsToCreate, CancellationToken cancellationToken = default)
    {
        // A PUT to the named setting creates it, or replaces an existing setting with the same
        // name under that resource.
        var response = await SendAsync(HttpMethod.Put, $"{diagnosticsSettingsToCreate.ResourceUri.TrimStart('/')}/providers/Microsoft.Insights/diagnosticSettings/{diagnosticsSettingsToCreate.DiagnosticsName}?api-version=2021-05-01-preview",
            Key(subscriptionSettings), JsonContent.Create(diagnosticsSettingsToCreate.Body), cancellationToken: cancellationToken);
        return (await response.Content.ReadFromJsonAsync<DiagnosticSettingsResourceDto>(cancellationToken))!;
    }

    public async Task<bool> DeleteDiagnosticSettings(SubscriptionSettings subscriptionSettings, DiagnosticSettingsDeleteModel details, CancellationToken cancellationToken = default)
    {
        // Either SendAsync succeeds and true follows, or it throws. No other outcome reaches the
        // return.
        await SendAsync(HttpMethod.Delete, $"{details.Id.TrimStart('/')}?api-version=2021-05-01-preview", Key(subscriptionSettings), cancellationToken: cancellationToken);
        return true;
    }

    /// <summary>
    /// For Consumption workflows, the resubmit path points to the Logic workflow resource itself.
    /// </summary>
    public Task<List<BatchResponse>> ResubmitConsumptionWorkflowRun(SubscriptionSettings subscriptionSettings, string resourceGroup, string name, List<ResubmitWorkflowRun> runs, CancellationToken cancellationToken = default)
        => ResubmitAsync(subscriptionSettings, $"/subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroup}/providers/Microsoft.Logic/workflows/{name}", "2016-06-01", runs, cancellationToken);

    /// <summary>
    /// For Standard workflows, the path goes through the site's host runtime management API, with
    /// that API's own version.
    /// </summary>
    public Task<List<BatchResponse>> ResubmitStandardWorkflowRun(SubscriptionSettings subscriptionSettings, string resourceGroupName, string webSiteName, string name, List<ResubmitWorkflowRun> resubmitWorkflowRuns, CancellationToken cancellationToken = default)
        => ResubmitAsync(subscriptionSettings, $"/subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{name}", "2018-11-01", resubmitWorkflowRuns, cancellationToken);

    /// <summary>
    /// One ARM batch request resubmitting each run through its trigger's history entry.
    /// </summary>
    private async Task<List<BatchResponse>> ResubmitAsync(SubscriptionSettings subscriptionSettings, string workflowPath, string apiVersion, List<ResubmitWorkflowRun> runs, CancellationToken cancellationToken)
    {
        // Each run becomes one POST sub-request named by its id. For example, run "abc" with
        // trigger "manual" gives
        // ".../triggers/manual/histories/abc/resubmit?api-version=2016-06-01". An empty run list
        // sends a batch with no requests.
        var batch = new AzureApiBatchRequest()
        {
            requests = [.. runs.Select(run => new Request() { httpMethod = "POST", name = run.Id!, url = $"{workflowPath}/triggers/{run.Trigger}/histories/{run.Id}/resubmit?api-version={apiVersion}" })]
        };
        // The whole batch goes to ARM's batch endpoint under a single token, and a null Responses
        // list is returned as empty.
        var result = await PostAsync<AzureApiBatchRequest, BatchResponsesList>("batch?api-version=2020-06-01", batch, Key(subscriptionSettings), cancellationToken);
        return result.Responses ?? [];
    }
}
