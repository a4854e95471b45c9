/*
 * The POST, PUT and GET endpoints the Web Client's BizTalk C4 wizard, end point, integration and system buttons,
 * route picker and Refresh from BizTalk call: each passes its body to one registered BizTalk C4 or article service and returns
 * what it produces. Errors as in BizTalkDiscoveryController: a not-found exception becomes a 404, an
 * argument exception a 400, anything else a 500 with an ApiCollection error body.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Services.BizTalkArticles;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// BizTalk C4 diagram and documentation article generation, gated like the Discovery API.
/// </summary>
[ApiController]
[Route("api/C4/BizTalk")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[Authorize(Policy = "Administrator")]
public class BizTalkC4Controller(
    IBizTalkDiscoveryService discovery,
    IBizTalkC4PersistenceService persistence,
    IBizTalkArticleGenerationService articles,
    IBizTalkArticleRefreshService refresh,
    IBizTalkEndPointArticleService endPoints,
    IBizTalkSystemArticleService systems,
    ILogger<BizTalkC4Controller> logger) : ControllerBase
{
    private string DomainUser => HttpContext.User?.Identity?.Name ?? "unknown";

    /// <summary>
    /// Generates the C4 diagram set of the selected applications (and, when asked, their articles).
    /// A set of the same name answers 409 until the request says "update" (add to it) or "new-version".
    /// </summary>
    [HttpPost("generate")]
    public Task<ActionResult> Generate([FromBody] BizTalkC4GenerateRequest request, CancellationToken ct) => Run("Could not generate the BizTalk C4 diagrams", async () =>
    {
        var applications = request.BizTalkApplicationNames is { Count: > 0 } names ? names : [request.BizTalkApplicationName];
        if (!BizTalkRuntimeEvidenceBoundsResolver.TryResolve(request.FromDate, request.ToDate, request.MaxEntries, out var bounds, out var boundsError))
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, boundsError, null));
        var articlesError = request.GenerateArticles ? articles.Validate(request.Articles) : null;
        if (articlesError != null)
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, articlesError, null));

        var name = request.DiagramSetName ?? request.TargetSetName ?? string.Join(", ", applications);
        var response = new BizTalkC4GenerateResponse { DiagramsGenerated = false };
        if (request.GenerateC4Diagrams)
        {
            if (request.ConflictResolution == null && await persistence.FindConflictingSetAsync(name) is int existing)
                return Conflict(new BizTalkC4ConflictResponse { Message = $"A diagram set named '{name}' already exists.", ExistingDiagramSetId = existing, Options = ["update", "new-version"] });

            var graphs = new List<BizTalkTopologyGraphDto>();
            foreach (var application in applications)
                graphs.Add(Ground(await discovery.BuildTopologyGraphAsync(request.LogAgentValueId, application, request.IncludeReferencedApplications, bounds, ct: ct), request));
            var options = new BizTalkC4IntegrationOptions(request.UpdateIntegrationLandscape, request.TargetIntegrationId, request.TargetIntegrationName);
            response = request.ConflictResolution switch
            {
                "update" => await persistence.AddToExistingSetAsync(request.ExistingDiagramSetId ?? 0, request.DiagramTypesToGenerate, graphs, name, DomainUser, options),
                "new-version" => await persistence.CreateNewVersionAsync(name, request.DiagramTypesToGenerate, graphs, name, DomainUser, options),
                _ => await persistence.GenerateAsync(name, request.DiagramTypesToGenerate, graphs, name, DomainUser, options),
            };
        }

        if (request.GenerateArticles)
            response.Articles = await articles.GenerateAsync(new BizTalkArticleRunContext(request.LogAgentValueId, applications, response.DiagramsGenerated ? response.DiagramSetId : null,
                request.GenerateGallerelRepositoryArtifacts, request.AddMonitoring, request.BizTalkMonitorAgentId, DomainUser, Guid.NewGuid()), request.Articles, ct);
        return Ok(response);
    });

    /// <summary>Plans the articles without writing and returns one rendered sample.</summary>
    [HttpPost("articles/preview")]
    public Task<ActionResult> Preview([FromBody] BizTalkArticlePreviewRequest request, CancellationToken ct) =>
        Run("Could not preview the BizTalk Articles", async () => Ok(await articles.PreviewAsync(request, ct)));

    /// <summary>Generates or updates the articles the request defines.</summary>
    [HttpPost("articles/generate")]
    public Task<ActionResult> GenerateArticles([FromBody] BizTalkArticleGenerateRequest request, CancellationToken ct) => Run("Could not generate the BizTalk Articles", async () =>
    {
        if (articles.Validate(request.Articles) is string error)
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, error, null));
        return Ok(await articles.GenerateAsync(new BizTalkArticleRunContext(request.LogAgentValueId, request.BizTalkApplicationNames, request.DiagramSetId,
            request.GenerateGallerelRepositoryArtifacts, request.AddMonitoring, request.BizTalkMonitorAgentId, DomainUser, Guid.NewGuid()), request.Articles, ct));
    });

    /// <summary>Re-renders saved articles, with their stored options or with the options sent.</summary>
    [HttpPost("articles/refresh")]
    public Task<ActionResult> Refresh([FromBody] BizTalkArticleRefreshRequest request, CancellationToken ct) => Run("Could not refresh the BizTalk Articles", async () =>
        Ok(request.Options is { } o
            ? await refresh.RefreshWithOptionsAsync(request.ArticleIds, new BizTalkRenderOptions { FollowTransportLoopbacks = o.FollowTransportLoopbacks, IncludePipelineStages = o.IncludePipelineStages,
                IncludeConfiguration = o.IncludeConfiguration, OrchestrationDesign = o.OrchestrationDesign }, request.BizTalkMonitorAgentId, DomainUser, Guid.NewGuid(), ct)
            : await refresh.RefreshAsync(request.ArticleIds, DomainUser, Guid.NewGuid(), ct)));

    /// <summary>The source options a saved article was generated with.</summary>
    [HttpGet("articles/{articleId:int}/options")]
    public Task<ActionResult> GetStoredOptions(int articleId) => Run("Could not read the BizTalk Article options", () =>
        Task.FromResult<ActionResult>(refresh.GetStoredOptions(articleId) is { } options ? Ok(options) : NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article {articleId} is not a generated BizTalk Article.", null))));

    /// <summary>The route selection of a saved Integration Article.</summary>
    [HttpGet("articles/{articleId:int}/selection")]
    public Task<ActionResult> GetSelection(int articleId) => Run("Could not read the BizTalk Article selection", () =>
        Task.FromResult<ActionResult>(refresh.GetSelection(articleId) is { } selection ? Ok(selection) : NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article {articleId} is not a generated BizTalk Integration Article.", null))));

    /// <summary>Changes the routes of a saved Integration Article and regenerates it.</summary>
    [HttpPut("articles/{articleId:int}/selection")]
    public Task<ActionResult> UpdateSelection(int articleId, [FromBody] BizTalkArticleSelectionUpdateRequest request, CancellationToken ct) =>
        Run("Could not update the BizTalk Article selection", async () => Ok(await refresh.UpdateSelectionAsync(articleId, request, DomainUser, Guid.NewGuid(), ct)));

    /// <summary>The route selections of those of the articles that are generated Integration Articles.</summary>
    [HttpPost("articles/select")]
    public Task<ActionResult> GetSelections([FromBody] BizTalkArticleSelectionsRequest request) => Run("Could not read the BizTalk Article selections", () =>
        Task.FromResult<ActionResult>(request.ArticleIds.Count > BizTalkArticleSelectionsRequest.MaxArticles
            ? BadRequest(ApiCollectionHelper.GetApiCollection(400, $"At most {BizTalkArticleSelectionsRequest.MaxArticles} articles a request.", null))
            : Ok(refresh.GetSelections(request.ArticleIds))));

    /// <summary>The Integration Articles of an environment that carry one of the titles, with their selections.</summary>
    [HttpPost("articles/resolve")]
    public Task<ActionResult> ResolveTitles([FromQuery] long logAgentValueId, [FromBody] BizTalkArticleTitlesRequest request) => Run("Could not resolve the BizTalk Article titles", () =>
        Task.FromResult<ActionResult>(request.Titles.Count > BizTalkArticleTitlesRequest.MaxTitles
            ? BadRequest(ApiCollectionHelper.GetApiCollection(400, $"At most {BizTalkArticleTitlesRequest.MaxTitles} titles a request.", null))
            : Ok(refresh.FindSelectionsByTitles(logAgentValueId, request.Titles))));

    /// <summary>The BizTalk applications a System stands for, in each environment, for its Document this application.</summary>
    [HttpGet("articles/systems/{systemId:int}/context")]
    public Task<ActionResult> GetSystemContext(int systemId, CancellationToken ct) =>
        Run("Could not read the BizTalk context of the System", async () => Ok(await systems.GetContextAsync(systemId, ct)));

    /// <summary>Of the Systems given, those that stand for a BizTalk application.</summary>
    [HttpGet("articles/systems/with-application")]
    public Task<ActionResult> GetSystemIdsWithApplication([FromQuery] List<int> systemIds, CancellationToken ct) =>
        Run("Could not read the Systems of the BizTalk applications", async () => Ok(await systems.GetSystemIdsWithApplicationAsync(systemIds, ct)));

    /// <summary>The Systems the applications of an environment are assigned to.</summary>
    [HttpGet("articles/environments/{logAgentValueId:long}/application-systems")]
    public Task<ActionResult> GetApplicationSystems(long logAgentValueId) => Run("Could not read the Systems of the BizTalk applications", () =>
        Task.FromResult<ActionResult>(Ok(systems.GetApplicationSystems(logAgentValueId))));

    /// <summary>The BizTalk port and routes a log End Point resolves to, for its document buttons.</summary>
    [HttpGet("articles/endpoints/{endPointId:int}/context")]
    public Task<ActionResult> GetEndPointContext(int endPointId, CancellationToken ct) =>
        Run("Could not read the BizTalk context of the End Point", async () => Ok(await endPoints.GetContextAsync(endPointId, ct)));

    // The persistence service reads the wizard's groundings from the graph: an application's system scope from the graph's
    // properties, an external party's system from its ExternalEndpoint node (modes Existing and Create).
    private static BizTalkTopologyGraphDto Ground(BizTalkTopologyGraphDto graph, BizTalkC4GenerateRequest request)
    {
        if (request.ApplicationGroundings?.FirstOrDefault(g => string.Equals(g.BizTalkApplicationName, graph.ApplicationName, StringComparison.OrdinalIgnoreCase)) is { } scope)
        {
            graph.Properties ??= [];
            graph.Properties[BizTalkC4PersistenceService.GroundingScopeEntityTypePropertyKey] = scope.ScopeEntityType;
            graph.Properties[BizTalkC4PersistenceService.GroundingScopeEntityIdPropertyKey] = scope.ScopeEntityId?.ToString(CultureInfo.InvariantCulture);
            graph.Properties[BizTalkC4PersistenceService.GroundingScopeEntityNamePropertyKey] = scope.ScopeEntityName;
            graph.Properties[BizTalkC4PersistenceService.GroundingCreateIfMissingPropertyKey] = (scope.CreateIfMissing ?? true).ToString();
        }

        foreach (var node in graph.Nodes.Where(n => n.Properties != null))
        {
            if (request.ExternalPartyGroundings?.FirstOrDefault(g => g.PartyKey == node.Properties.GetValueOrDefault("BizTalk.ExternalParty.Key")) is not { } party)
                continue;
            node.Properties[BizTalkC4PersistenceService.ExternalPartyGroundingModePropertyKey] = party.Mode switch
            {
                "BindExisting" => BizTalkC4PersistenceService.ExternalPartyGroundingModeExisting,
                "CreateAndBind" => BizTalkC4PersistenceService.ExternalPartyGroundingModeCreate,
                _ => BizTalkC4PersistenceService.ExternalPartyGroundingModeUnbound,
            };
            node.Properties[BizTalkC4PersistenceService.ExternalPartyGroundingSystemIdPropertyKey] = party.SystemId?.ToString(CultureInfo.InvariantCulture);
            node.Properties[BizTalkC4PersistenceService.ExternalPartyGroundingSystemNamePropertyKey] = party.SystemName;
        }

        return graph;
    }

    private async Task<ActionResult> Run(string failure, Func<Task<ActionResult>> action)
    {
        try
        {
            return await action();
        }
        catch (KeyNotFoundException e)
        {
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (ArgumentException e)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, e.Message, null));
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, failure, e);
            logger.LogError(e, "{Failure}: {ErrorMessage}", failure, error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }
}
