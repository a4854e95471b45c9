/*
 * Regenerates stored articles and reads back their saved selection and rendering options, using
 * only the stored rows returned by the writer. Every public call reloads those rows through
 * LoadDocuments or LoadIntegrations, so no state is kept between calls. Reading a selection parses
 * an article's generation key and stored definition into a DTO. The three refresh entry points all
 * go through RunAsync. RunAsync lets the refresh planner group the ids, sends each planned request
 * to the generation service, and turns validation messages and thrown failures into refusals
 * listed for each article.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System.Globalization;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Runs the refresh planner, delegates each planned request to the generation service,
/// and reports refusals back as DTOs. Nothing leaves a refusal in a catch-and-log; the UI shows
/// exactly which document was refused and why.
/// </summary>
public sealed class BizTalkArticleRefreshService : IBizTalkArticleRefreshService
{
  private readonly IGeneratedDocumentWriter _writer;
  private readonly IBizTalkArticleGenerationService _generation;
  private readonly ILogger<BizTalkArticleRefreshService> _logger;

  /// <summary>
  /// Creates the service.
  /// </summary>
  /// <param name="writer">Data access to the SQL stored generated BizTalk article documents use.</param>
  /// <param name="generation">Creates, updates, and skips generated BizTalk article documents.</param>
  /// <param name="logger">Application log.</param>
  public BizTalkArticleRefreshService(IGeneratedDocumentWriter writer, IBizTalkArticleGenerationService generation, ILogger<BizTalkArticleRefreshService> logger)
  {
    // Each dependency is checked once here, so the methods below never test these fields for null.
    _writer = writer ?? throw new ArgumentNullException(nameof(writer));
    _generation = generation ?? throw new ArgumentNullException(nameof(generation));
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
  }

  /// <inheritdoc />
  public BizTalkArticleSelectionDto? GetSelection(int articleId)
  {
    // An id with no stored row, or with a deleted row, gives null.
    var article = LoadDocuments().GetValueOrDefault(articleId);
    return article is not null && !article.IsDeleted ? SelectionOf(article) : null;
  }

  /// <inheritdoc />
  public BizTalkArticleSelectionDto? FindSelectionByTitle(long logAgentValueId, string title)
  {
    // A blank or null title returns null before any rows are loaded.
    if (string.IsNullOrWhiteSpace(title))
    {
      return null;
    }

    // The log agent id becomes its plain invariant digits, for example 42 becomes "42".
    // SelectionOf parses the environment key back the same way.
    var environmentKey = logAgentValueId.ToString(System.Globalization.CultureInfo.InvariantCulture);
    return FindSelectionByTitle(environmentKey, title, LoadIntegrations(environmentKey));
  }

  private static BizTalkArticleSelectionDto? FindSelectionByTitle(string environmentKey, string title, List<Article> integrations)
  {
    // The title is trimmed before matching, so " Orders " and "Orders" resolve to the same key.
    var definition = new BizTalkIntegrationArticleDefinition { Title = title.Trim() };
    // The planner fills in the definition's generation key name against the stored integrations.
    // This must run before the key is built on the next line.
    BizTalkArticleRunPlanner.ResolveIntegrationKeys(environmentKey, [definition], integrations);
    var key = BizTalkGenerationKeys.Integration(environmentKey, definition.GenerationKeyName);
    // The key is matched exactly and by case, and the first stored row with that key wins. A
    // deleted match gives null, not a selection.
    var stored = integrations.FirstOrDefault(stored => string.Equals(stored.GenerationKey, key, StringComparison.Ordinal));
    return stored is not null && !stored.IsDeleted ? SelectionOf(stored) : null;
  }

  private List<Article> LoadIntegrations(string environmentKey)
  {
    // Building the integration key with an empty name gives the prefix shared by every integration
    // in this environment. Rows that are null or have no id or key are dropped, so the matching
    // code can rely on both.
    return [.. _writer.FindByKeyPrefix(
        "BizTalk",
        BizTalkGenerationKeys.Integration(environmentKey, string.Empty))
        .Where(article => article?.ArticleId is not null && !string.IsNullOrEmpty(article.GenerationKey))];
  }

  /// <inheritdoc />
  public List<BizTalkArticleSelectionDto> GetSelections(IEnumerable<int> articleIds)
  {
    ArgumentNullException.ThrowIfNull(articleIds);
    var documents = LoadDocuments();
    // Duplicate ids give one entry. Missing and deleted rows are dropped, and OfType drops rows
    // SelectionOf rejects. For example, ids [3, 3, 9] with 9 not stored give at most one
    // selection.
    return [.. articleIds.Distinct()
        .Select(id => documents.GetValueOrDefault(id))
        .Where(article => article is not null && !article.IsDeleted)
        .Select(SelectionOf)
        .OfType<BizTalkArticleSelectionDto>()];
  }

  /// <inheritdoc />
  public List<BizTalkArticleTitleMatchDto> FindSelectionsByTitles(long logAgentValueId, IEnumerable<string> titles)
  {
    ArgumentNullException.ThrowIfNull(titles);
    var matches = new List<BizTalkArticleTitleMatchDto>();
    var environmentKey = logAgentValueId.ToString(CultureInfo.InvariantCulture);
    // The integrations are loaded once and shared by every title lookup below.
    var integrations = LoadIntegrations(environmentKey);

    // Blank titles are skipped and duplicates are removed by exact ordinal comparison. Trimming
    // happens later, so "A" and " A" are both looked up and can both match the same article.
    foreach (var title in titles.Where(title => !string.IsNullOrWhiteSpace(title)).Distinct(StringComparer.Ordinal))
    {
      var selection = FindSelectionByTitle(environmentKey, title, integrations);
      if (selection is not null)
      {
        // The match keeps the caller's title exactly as sent, so the caller can pair results with
        // its own input.
        matches.Add(new BizTalkArticleTitleMatchDto { Title = title, Selection = selection });
      }
    }

    return matches;
  }

  private static BizTalkArticleSelectionDto? SelectionOf(Article? article)
  {
    // Returns null for a missing article or id, an unparsable key, a kind other than integration,
    // or an environment key that is not bare digits. NumberStyles.None rejects a sign or spaces,
    // so "-5" and " 5" give null.
    if (article?.ArticleId is not { } articleId ||
        !BizTalkGenerationKeys.TryParse(article.GenerationKey, out var key) ||
        key.DocumentKind != "BizTalk Integration" ||
        !long.TryParse(key.EnvironmentKey, NumberStyles.None, CultureInfo.InvariantCulture, out var logAgentValueId))
    {
      return null;
    }

    // A stored definition that cannot be parsed also gives null, so a selection is never half
    // filled.
    var definition = BizTalkIntegrationGenerationDefinition.Parse(article.GenerationDefinition);
    if (definition is null)
    {
      return null;
    }

    var selection = new BizTalkArticleSelectionDto
    {
      ArticleId = articleId,
      Title = article.Title,
      SelectionTitle = definition.Title ?? article.Title,
      LogAgentValueId = logAgentValueId,
      IntegrationKey = definition.IntegrationKey,
      IntegrationKeyPattern = definition.IntegrationKeyPattern
    };
    selection.Routes.AddRange(definition.Routes.Select(route => new BizTalkArticleSelectionRouteDto
    {
      Id = route.Id,
      SubscriberName = route.SubscriberName
    }));
    selection.UnknownRouteIds.AddRange(definition.UnknownRouteIds);
    // Blank application names are dropped. Names that differ only in case are merged, keeping the
    // first spelling seen, and the result is sorted ordinally. For example, "Orders", "orders" and
    // "Billing" become "Billing", "Orders".
    selection.Applications.AddRange(definition.Artifacts
        .Select(artifact => artifact.ApplicationName)
        .Where(name => !string.IsNullOrWhiteSpace(name))
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(name => name, StringComparer.Ordinal));
    return selection;
  }

  /// <inheritdoc />
  public Task<BizTalkArticleRefreshResultDto> RefreshAsync(
      IReadOnlyCollection<int> articleIds, string? domainUser, Guid correlationId, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(articleIds);
    // A plain refresh passes no overrides and no options, so the planner works only from what each
    // article stored.
    return RunAsync(articleIds, overrides: null, options: null, bizTalkMonitorAgentId: null, domainUser, correlationId, ct);
  }

  /// <inheritdoc />
  public Task<BizTalkArticleRefreshResultDto> RefreshWithOptionsAsync(
      IReadOnlyCollection<int> articleIds, BizTalkRenderOptions options, int? bizTalkMonitorAgentId,
      string? domainUser, Guid correlationId, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(articleIds);
    ArgumentNullException.ThrowIfNull(options);
    // Caller options are passed to the planner for every article in the run. The monitor agent id
    // also turns on the flag in each run context.
    return RunAsync(articleIds, overrides: null, options, bizTalkMonitorAgentId, domainUser, correlationId, ct);
  }

  /// <inheritdoc />
  public BizTalkArticleStoredOptionsDto? GetStoredOptions(int articleId)
  {
    var article = LoadDocuments().GetValueOrDefault(articleId);
    // Missing, deleted and unparsable rows all give null, matching the filters used by
    // GetSelections.
    if (article is null || article.IsDeleted || !BizTalkGenerationKeys.TryParse(article.GenerationKey, out var key))
    {
      return null;
    }

    // When no options were stored, the defaults of a new BizTalkRenderOptions are reported.
    var options = BizTalkArticleRefreshPlanner.StoredOptions(article, key) ?? new BizTalkRenderOptions();
    return new BizTalkArticleStoredOptionsDto
    {
      ArticleId = articleId,
      DocumentKind = key.DocumentKind,
      IsOrchestrationBlock = key.BlockKind == BizTalkBuildingBlockKind.Orchestration,
      IncludePipelineStages = options.IncludePipelineStages,
      IncludeConfiguration = options.IncludeConfiguration,
      FollowTransportLoopbacks = options.FollowTransportLoopbacks,
      OrchestrationDesign = string.IsNullOrWhiteSpace(options.OrchestrationDesign) ? "Odx" : options.OrchestrationDesign
    };
  }

  /// <inheritdoc />
  public Task<BizTalkArticleRefreshResultDto> UpdateSelectionAsync(
      int articleId, BizTalkArticleSelectionUpdateRequest change, string? domainUser, Guid correlationId, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(change);
    // Runs as a one-article refresh whose override is keyed by the same id, so the planner applies
    // the change only to that article.
    return RunAsync(
        [articleId],
        new Dictionary<int, BizTalkArticleSelectionUpdateRequest> { [articleId] = change },
        options: null,
        bizTalkMonitorAgentId: null,
        domainUser, correlationId, ct);
  }

  private async Task<BizTalkArticleRefreshResultDto> RunAsync(
      IReadOnlyCollection<int> articleIds,
      IReadOnlyDictionary<int, BizTalkArticleSelectionUpdateRequest>? overrides,
      BizTalkRenderOptions? options,
      int? bizTalkMonitorAgentId,
      string? domainUser,
      Guid correlationId,
      CancellationToken ct)
  {
    var documents = LoadDocuments();
    // The planner splits the ids into groups to run and refusals it decided itself. Its refusals
    // are copied into the result before any generation starts.
    var (groups, refused) = BizTalkArticleRefreshPlanner.Plan(articleIds, documents, overrides, options);
    var result = new BizTalkArticleRefreshResultDto { CorrelationId = correlationId };
    result.Refused.AddRange(refused);

    foreach (var group in groups)
    {
      // One context is built per group and shared by all of that group's requests. The monitor
      // flag is true only when a monitor agent id was supplied.
      var context = new BizTalkArticleRunContext(
          group.LogAgentValueId, [], null, false,
          bizTalkMonitorAgentId.HasValue, bizTalkMonitorAgentId, domainUser, correlationId);
      foreach (var request in group.Requests)
      {
        // Cancellation is checked before each request and escapes to the caller, so a partly built
        // result is never returned.
        ct.ThrowIfCancellationRequested();
        // A non-null validation result is the refusal reason, and generation is skipped for that
        // request.
        var validation = _generation.Validate(request);
        if (validation is not null)
        {
          RefuseGroup(result, documents, group, request, validation);
          continue;
        }

        try
        {
          // A thrown dependency failure is turned into a visible refusal per document,
          // never a swallowed log entry.
          result.Runs.Add(await _generation.GenerateAsync(context, request, ct));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
          _logger.LogError(ex, "BizTalk refresh {CorrelationId} failed for Log Agent {LogAgentValueId}.", correlationId, group.LogAgentValueId);
          RefuseGroup(
              result, documents, group, request,
              ex is ArgumentException or KeyNotFoundException ? ex.Message : "The run failed: " + ex.Message);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Reports a whole group refusal against the requested ids the group covers.
  /// </summary>
  private static void RefuseGroup(
      BizTalkArticleRefreshResultDto result, Dictionary<int, Article> documents,
      BizTalkArticleRefreshGroup group, BizTalkArticleGenerationRequest request, string reason)
  {
    // Only ids that belong to this group, are loaded, and are covered by the failing request get a
    // refusal. Other articles in the group are not blamed.
    foreach (var id in group.ArticleIds.Where(id => documents.TryGetValue(id, out var article) && Belongs(article, request)))
    {
      result.Refused.Add(new BizTalkArticleRefusedDto { ArticleId = id, Title = documents[id].Title, Reason = reason });
    }
  }

  /// <summary>
  /// Whether a stored document is covered by the request; anything the request does not
  /// advertise is never refused on its behalf.
  /// </summary>
  private static bool Belongs(Article article, BizTalkArticleGenerationRequest request)
  {
    // An article whose key cannot be parsed is never refused on a request's behalf.
    if (!BizTalkGenerationKeys.TryParse(article.GenerationKey, out var key))
    {
      return false;
    }

    // Integration articles match when their stored definition title equals a requested definition
    // title exactly. Entry points and overviews match their name case-insensitively. Every other
    // kind is compared as "typecode:name" against the requested building blocks.
    return key.DocumentKind switch
    {
      "BizTalk Integration" =>
          request.IntegrationArticles.Any(definition =>
              string.Equals(
                  BizTalkIntegrationGenerationDefinition.Parse(article.GenerationDefinition)?.Title,
                  definition.Title, StringComparison.Ordinal)),
      "BizTalk Entry Point" => request.EntryPointReceivePortNames.Contains(key.Name, StringComparer.OrdinalIgnoreCase),
      "BizTalk Application Overview" => request.ApplicationOverviewApplicationNames.Contains(key.Name, StringComparer.OrdinalIgnoreCase),
      _ => request.BuildingBlocks.Contains(
          BizTalkGenerationKeys.TypeCode(key.BlockKind!.Value) + ":" + key.Name, StringComparer.OrdinalIgnoreCase)
    };
  }

  private Dictionary<int, Article> LoadDocuments()
  {
    // Reads every row under the generation prefix and drops rows without an id. When several rows
    // share an id, the first one returned is kept.
    return _writer.FindByKeyPrefix(
      "BizTalk",
      "gen:biztalk:")
      .Where(article => article.ArticleId.HasValue)
      .GroupBy(article => article.ArticleId!.Value)
      .ToDictionary(group => group.Key, group => group.First());
  }
}
