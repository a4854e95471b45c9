/*
 * Turns a Log Agent's BizTalk environment model into generated documents and hands each one to
 * IGeneratedDocumentWriter. Validate refuses a bad request up front. PreviewAsync resolves routes,
 * anchors definitions to stored Articles and plans once without writing, then returns a sample.
 * GenerateAsync plans twice: first to check the cap and fix a Slug per Generation Key, then again
 * with the document references and application Systems those Slugs allow. It then resolves links,
 * fetches orchestration designs, writes Building Blocks before Articles, tags designer images and
 * retires definitions whose routes have all gone, keeping shared state in the private Run record
 * and collecting every outcome and warning in one result DTO.
 */
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System.Text.RegularExpressions;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// The BizTalk <see cref="Article"/> generator: routes and diagrams in, plain Markdown Articles out, through
/// <see cref="IGeneratedDocumentWriter"/>.
/// </summary>
public sealed class BizTalkArticleGenerationService : IBizTalkArticleGenerationService
{
  /// <summary>
  /// The tag an entry point Article carries, whatever its Document Profile's own tags are.
  /// </summary>
  public const string EntryPointTag = "BizTalk Entry Point";

  /// <summary>
  /// The tag an application overview Article carries.
  /// </summary>
  public const string ApplicationOverviewTag = "BizTalk Application";

  /// <summary>
  /// Allowed values of ExistingArticlesMode; Validate compares them case-insensitively, so 'update'
  /// is accepted too.
  /// </summary>
  private static readonly string[] Modes = ["Update", "CreateMissing"];
  /// <summary>
  /// Allowed values of OrchestrationDesign, matched the same case-insensitive way.
  /// </summary>
  private static readonly string[] OrchestrationDesigns = ["None", "Odx", "OdxAndImage"];

  /// <summary>
  /// The shape of a route id the UI may send back: a receive location id, or an orchestration port id.
  /// </summary>
  private static readonly Regex RouteIdShape =
    new("^(sp|spg):.+/g\\d+$|^orch:.+/p[^/]+$", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

  /// <summary>
  /// Collaborators injected once and never reassigned; the constructor refuses a null for any of
  /// them.
  /// </summary>
  private readonly IBizTalkRouteSearchService _routes;
  private readonly IBizTalkArticleGenerationSettingsService _settings;
  private readonly IGeneratedDocumentWriter _writer;
  private readonly IBizTalkArticleBindingService _bindings;
  private readonly IBizTalkOrchestrationDesignService _designs;
  private readonly IBizTalkDiscoveryService _discovery;
  private readonly ILogger<BizTalkArticleGenerationService> _logger;

  public BizTalkArticleGenerationService(
    IBizTalkRouteSearchService routes,
    IBizTalkArticleGenerationSettingsService settings,
    IGeneratedDocumentWriter writer,
    IBizTalkArticleBindingService bindings,
    IBizTalkOrchestrationDesignService designs,
    IBizTalkDiscoveryService discovery,
    ILogger<BizTalkArticleGenerationService> logger)
  {
    // Each dependency is checked here, so a missing one fails at construction rather than in the
    // middle of a run.
    this._routes = routes ?? throw new ArgumentNullException(nameof(routes));
    this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
    this._writer = writer ?? throw new ArgumentNullException(nameof(writer));
    this._bindings = bindings ?? throw new ArgumentNullException(nameof(bindings));
    this._designs = designs ?? throw new ArgumentNullException(nameof(designs));
    this._discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
    this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
  }

  /// <summary>Rejects a run that cannot succeed, before any BizTalk call.</summary>
  public string? Validate(BizTalkArticleGenerationRequest request)
  {
    // Returns the first refusal found, or null when the request may run. The cheap shape checks
    // come first, so a malformed request never reaches ResolveProfile.
    if (request == null)
      return "Articles is required when GenerateArticles is enabled.";

    // Null lists count as empty; blank Building Block references are dropped before they are
    // counted or parsed.
    var integrations = request.IntegrationArticles ?? [];
    var references = (request.BuildingBlocks ?? [])
      .Where(reference => !string.IsNullOrWhiteSpace(reference)).ToList();

    // Refused only when nothing at all is asked for: for example, no definitions, both Entry Point
    // and Application Overview switches off, and only blank Building Block references.
    if (integrations.Count == 0 && !request.EntryPointArticles
                                && !request.ApplicationOverviewArticles && references.Count == 0)
      return "No Article would be produced: define at least one Integration Article, accept the suggestions, or" +
             " turn on Entry Point or Application Overview Articles.";

    // Each reference is trimmed before parsing, but the refusal quotes it as sent.
    var badReference = references.FirstOrDefault(reference =>
      !BizTalkArticleRunPlanner.TryParseArtifact(reference.Trim(), out _, out _));
    if (badReference != null)
      return "Building Block '" + badReference + "' is not of the form {type}:{artifact} with type rp, sp, orch, pipe or map.";

    // Only the Integration definitions are counted here; GenerateAsync checks the full planned
    // count, entry points and overviews included, against the same cap.
    var maxPerRun = _settings.GetMaxArticlesPerRun();
    var plannedArticles = integrations.Count;
    if (plannedArticles > maxPerRun)
      return $"The run would produce {plannedArticles} Articles; the cap is {maxPerRun} (system parameter {SystemParameterKeys.BizTalkArticleGenerationMaxPerRun}).";

    for (var index = 0; index < integrations.Count; index++)
    {
      var definition = integrations[index];
      // Definitions are numbered from one, so the first entry is reported as 'Integration Article
      // 1'. A null definition or title is refused here, which the duplicate-title grouping below
      // relies on when it reads Title.
      if (definition == null || string.IsNullOrWhiteSpace(definition.Title))
        return $"Integration Article {index + 1} has no title.";

      if (definition.RouteIds == null || definition.RouteIds.Count == 0)
        return $"Integration Article '{definition.Title.Trim()}' names no route.";

      // A route id must match RouteIdShape: 'sp:Inbound/g3' or 'orch:Flow/pIn' pass, while
      // 'sp:Inbound' fails for lacking the '/g' and digits suffix.
      var malformed = definition.RouteIds.FirstOrDefault(id => string.IsNullOrWhiteSpace(id) || !RouteIdShape.IsMatch(id));
      if (malformed != null)
        return $"Integration Article '{definition.Title.Trim()}' has a malformed route id '{malformed}'.";

      // A null DocumentProfileId passes, since the relational pattern does not match null, and the
      // run's Integration profile is used instead; only zero and negative ids are refused.
      if (definition.DocumentProfileId is <= 0)
        return $"Integration Article '{definition.Title.Trim()}' has an invalid DocumentProfileId.";
    }

    // Titles that give the same slug name the same Article.
    var duplicateTitles = integrations
      .GroupBy(definition => BizTalkArticleRunPlanner.IntegrationSlug(new BizTalkIntegrationSelection
      {
        Title = definition.Title.Trim()
      }), StringComparer.OrdinalIgnoreCase)
      .Where(group => group.Count() > 1 && group.Any(definition => !definition.ArticleId.HasValue))
      .Select(group => string.Join(" / ", group.Select(definition => "'" + definition.Title.Trim() + "'")))
      .ToList();
    // Titles are grouped by their Integration slug, case-insensitively. A group is refused only
    // when one of its definitions names no stored Article; definitions that all name stored
    // Articles take their titles from those Articles during anchoring.
    if (duplicateTitles.Count > 0)
      return "Integration Article titles must be unique within a run; titles that differ only in case, spaces or" +
             " punctuation are the same Article. Duplicates: " + string.Join(", ", duplicateTitles) + ".";

    // A pattern that does not compile would silently tag nothing.
    foreach (var pattern in new[] { request.IntegrationKeyPattern }
               .Concat(integrations.Select(definition => definition.IntegrationKeyPattern))
               .Where(pattern => !string.IsNullOrWhiteSpace(pattern)).Distinct(StringComparer.Ordinal))
    {
      // Each distinct pattern, the run-wide one and every definition's own, is compiled once only
      // to see whether it throws; the instance is discarded.
      try
      {
        _ = new Regex(pattern!, RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
      }
      catch (ArgumentException ex)
      {
        // The Regex constructor throws ArgumentException for an invalid pattern; its message is
        // passed on in the refusal.
        return "The Integration Key pattern '" + pattern + "' does not compile: " + ex.Message;
      }
    }

    // A null mode becomes an empty string, which matches neither allowed value, so the mode is
    // effectively required.
    if (!Modes.Contains(request.ExistingArticlesMode ?? string.Empty, StringComparer.OrdinalIgnoreCase))
      return "ExistingArticlesMode must be 'Update' or 'CreateMissing'.";

    if (!OrchestrationDesigns.Contains(request.OrchestrationDesign ?? string.Empty, StringComparer.OrdinalIgnoreCase))
      return "OrchestrationDesign must be 'None', 'Odx' or 'OdxAndImage'.";

    // A tag is measured after trimming, so 255 characters with surrounding spaces still pass.
    if ((request.Tags ?? []).Any(tag => string.IsNullOrWhiteSpace(tag) || tag.Trim().Length > 255))
      return "Tags must be non-empty names of at most 255 characters.";

    // Application-to-System entries are checked for shape before any settings lookup.
    var systemRule = ValidateApplicationSystems(request.ApplicationSystems);
    if (systemRule != null)
      return systemRule;

    // ResolveProfile returns a pair whose second item is a refusal message. Only that message is
    // used here, while RequireProfile uses both parts at generation time.
    var integrationProfileError = _settings.ResolveProfile(
      "BizTalk Integration", request.IntegrationProfileId).Item2;
    if (integrationProfileError != null)
      return integrationProfileError;

    var blockProfileError = _settings.ResolveProfile(
      "BizTalk Building Block", request.BuildingBlockProfileId).Item2;
    if (blockProfileError != null)
      return blockProfileError;

    // The entry point and overview profiles are required only when their switch is on.
    if (request.EntryPointArticles)
    {
      var entryPointError = _settings.ResolveProfile(
        EntryPointTag, request.EntryPointProfileId).Item2;
      if (entryPointError != null)
        return entryPointError;
    }

    if (request.ApplicationOverviewArticles)
    {
      var overviewError = _settings.ResolveProfile(
        "BizTalk Application Overview", request.ApplicationOverviewProfileId).Item2;
      if (overviewError != null)
        return overviewError;
    }

    // Each per-definition profile override is resolved as an Integration profile, once per
    // distinct id.
    foreach (var profileId in integrations
               .Where(definition => definition.DocumentProfileId.HasValue)
               .Select(definition => definition.DocumentProfileId!.Value).Distinct())
    {
      var overrideError = _settings.ResolveProfile("BizTalk Integration", profileId).Item2;
      if (overrideError != null)
        return overrideError;
    }

    // Null means the request passed every check.
    return null;
  }

  /// <summary>Resolves the routes of the model, following transport loopbacks when the request asks for it.</summary>
  private static BizTalkRouteIndex ResolveRoutes(BizTalkEnvironmentModel model, BizTalkArticleGenerationRequest request) =>
    BizTalkRouteResolver.Resolve(model, request.FollowTransportLoopbacks);

  /// <summary>
  /// Reads the model, resolves the routes, computes what would be generated, and writes nothing.
  /// </summary>
  public async Task<BizTalkArticleRunResultDto> PreviewAsync(BizTalkArticlePreviewRequest request,
    CancellationToken ct = default)
  {
    // A preview writes nothing. It plans with no document references, creates no Systems and uses
    // an empty correlation id, so its result shows titles, counts, findings and one rendered
    // sample.
    ArgumentNullException.ThrowIfNull(request);

    var (model, routes) = await this._routes.GetRoutesAsync(request.LogAgentValueId, ct);
    // Loopbacks are followed as the request's Article settings say, so preview and generation
    // resolve the same routes.
    var routeIndex = ResolveRoutes(model, request.Articles);

    var existing = LoadExisting(model);
    // Anchoring changes the request's definitions, setting their title and Generation Key name
    // from stored Articles. It throws ArgumentException for a definition naming an Article that is
    // not a live Integration Article of this Log Agent.
    AnchorToStoredArticles(request.Articles, existing, model.EnvironmentKey);
    // With createIfMissing false, the preview never creates a Repository System; the warnings list
    // is a throwaway, so System warnings do not reach the preview.
    var systems = await ResolveSystemsAsync(model, request.Articles, existing, createIfMissing: false,
      correlationId: Guid.Empty, warnings: []);
    var plan = BizTalkArticleRunPlanner.Plan(model, routeIndex, request.Articles,
      request.BizTalkApplicationNames, NoBizTalkDocumentReferences.Instance, systems);

    var result = this.ToResult(plan, model, correlationId: Guid.Empty, isPreview: true,
      definitions: request.Articles.IntegrationArticles);
    // Marks which planned Integrations update a stored Article and how many routes each adds or
    // removes.
    DescribeExistingIntegrations(plan, existing, result);
    // Unlike GenerateAsync, an over-cap plan is not refused here; the refusal text is put first
    // among the warnings.
    if (plan.ArticleCount > result.MaxArticlesPerRun)
      result.Warnings.Insert(0, CapMessage(plan.ArticleCount, result.MaxArticlesPerRun));

    var documents = plan.Articles.ToList();
    var sampleIndex = request.SampleIndex ?? 0;
    // With no planned Articles the sample fields stay unset; the sample is drawn from Articles
    // only, never from Building Blocks.
    if (documents.Count > 0)
    {
      // SampleIndex is clamped into range: with three documents, 7 gives the last one and -2 the
      // first; a missing index means the first.
      var index = Math.Clamp(sampleIndex, 0, documents.Count - 1);
      var sample = documents[index];
      result.SampleTitle = sample.Document.Title;
      result.SampleMarkdown = SampleMarkdown(sample.Document);
    }

    return result;
  }

  /// <summary>Generates one Log Agent's Articles and Building Blocks through the shared writer.</summary>
  public async Task<BizTalkArticleRunResultDto> GenerateAsync(BizTalkArticleRunContext context,
    BizTalkArticleGenerationRequest request, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(context);
    ArgumentNullException.ThrowIfNull(request);

    // All profiles are resolved before the model is read, so a missing profile throws
    // ArgumentException before any BizTalk call or write.
    var integrationProfileId = RequireProfile("BizTalk Integration", request.IntegrationProfileId);
    var blockProfileId = RequireProfile("BizTalk Building Block", request.BuildingBlockProfileId);
    var entryPointProfileId = request.EntryPointArticles
      ? RequireProfile(EntryPointTag, request.EntryPointProfileId)
      : (int?)null;
    var overviewProfileId = request.ApplicationOverviewArticles
      ? RequireProfile("BizTalk Application Overview", request.ApplicationOverviewProfileId)
      : (int?)null;

    var (model, routes) = await this._routes.GetRoutesAsync(context.LogAgentValueId, ct);
    var routeIndex = ResolveRoutes(model, request);

    // A stored Article keeps its slug.
    var createMissingOnly = string.Equals(request.ExistingArticlesMode, "CreateMissing", StringComparison.OrdinalIgnoreCase);
    var existing = LoadExisting(model);
    AnchorToStoredArticles(request, existing, model.EnvironmentKey);
    // The first plan has no references and no Systems. It is used only to check the cap and to fix
    // a Slug per Generation Key, because references need Slugs and Slugs need a plan.
    var firstPlan = BizTalkArticleRunPlanner.Plan(model, routeIndex, request,
      context.DiagramApplicationNames, NoBizTalkDocumentReferences.Instance, null);

    var cap = _settings.GetMaxArticlesPerRun();
    // Over the cap, the whole run is refused with ArgumentException before any System is created
    // or any document written.
    if (firstPlan.ArticleCount > cap)
      throw new ArgumentException(CapMessage(firstPlan.ArticleCount, cap));

    var systemWarnings = new List<string>();
    // Repository Systems are created for unmapped applications only when the context asks for
    // repository artifacts; their warnings join the result after it is built.
    var systems = await ResolveSystemsAsync(model, request, existing, context.GenerateGallerelRepositoryArtifacts,
      context.CorrelationId, systemWarnings);

    // One reserved set spans the whole loop, so two new documents of this run with the same
    // planned slug still get distinct Slugs.
    var reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    var slugByKey = new Dictionary<string, string?>(StringComparer.Ordinal);
    // Building Blocks are given Slugs before Articles, so theirs are reserved first. A null Slug
    // marks a document whose stored Article was deleted.
    foreach (var planned in firstPlan.BuildingBlocks.Concat(firstPlan.Articles))
      slugByKey[planned.Document.GenerationKey] = this.ResolveSlug(planned, existing, reserved);

    // The second plan is rendered with references built from these Slugs and with the resolved
    // Systems. Its documents are looked up in slugByKey by Generation Key, so they are expected to
    // carry the same keys as the first plan's.
    var references = References(firstPlan, existing, slugByKey);
    var plan = BizTalkArticleRunPlanner.Plan(model, routeIndex, request, context.DiagramApplicationNames,
      references, systems);
    var result = this.ToResult(plan, model, context.CorrelationId, isPreview: false, definitions: request.IntegrationArticles);
    result.LogAgentValueId = context.LogAgentValueId;
    result.Warnings.AddRange(systemWarnings);

    var runDocuments = result.Documents.ToDictionary(d => d.GenerationKey, StringComparer.Ordinal);
    // Run bundles the state every step below shares.
    var run = new Run(context, request, model, routeIndex, plan, existing, slugByKey, result, createMissingOnly);

    // The designs are fetched before the Building Blocks are written: a changed design rewrites the generated
    // design section.
    var topology = new BizTalkRunTopology(this._discovery, context, this._logger);
    // Bindings and designs share one topology, and only documents the run will actually write are
    // sent to either.
    var bindings = await this.ResolveBindingsAsync(run, topology, ct);
    var designs = await this.FetchDesignsAsync(run, topology, ct);

    // Building Blocks go before Articles; a failure of one document is recorded as Failed and does
    // not stop the others.
    WriteBuildingBlocks(run, bindings, blockProfileId, designs, ct);

    // Images are tagged after the Building Blocks that hold the designs have been written.
    await TagDesignImagesAsync(run, designs, ct);

    // The Articles are written one at a time, so a failure stays local to that Article and the run carries on.
    WriteArticles(run, bindings, integrationProfileId, entryPointProfileId, overviewProfileId, ct);

    // Retirement runs last, after every live document has been written, and adds its own entries
    // to the result.
    RetireGoneDefinitions(run);

    // The final counts are logged once per run, together with the binding totals.
    this._logger.LogInformation(
      "BizTalk Article run {CorrelationId} on Log Agent {LogAgentValueId}: Articles created {Created}, updated {Updated}, unchanged {Unchanged} ({EntryPoints} Entry Points, {Overviews} Application Overviews); Building Blocks created {BlocksCreated}, updated {BlocksUpdated}, unchanged {BlocksUnchanged}; {Integrations} Integrations, {Services} Services and {EndPoints} End Points bound.",
      context.CorrelationId, context.LogAgentValueId,
      result.Counts.ArticlesCreated, result.Counts.ArticlesUpdated, result.Counts.ArticlesUnchanged,
      result.Counts.EntryPoints, result.Counts.ApplicationOverviews,
      result.Counts.BuildingBlocksCreated, result.Counts.BuildingBlocksUpdated, result.Counts.BuildingBlocksUnchanged,
      bindings.IntegrationsBound, bindings.ServicesBound, bindings.EndPointsBound);

    return result;
  }

  /// <summary>
  /// Every document reference the writer may resolve: the generated Building Blocks of this run, and the
  /// references stored Articles already hold.
  /// </summary>
  private static BizTalkDocumentReferenceMap References(BizTalkArticleRunPlan plan,
    IReadOnlyDictionary<string, Article> existing, IReadOnlyDictionary<string, string?> slugByKey)
  {
    // The stored Integration Articles by their Generation Key; the ones this run plans are overlaid below.
    var integrations = new Dictionary<string, (string Slug, string? Title, IReadOnlyCollection<string> RouteIds)>(StringComparer.Ordinal);
    // For Integration Articles, a planned entry replaces the stored one under the same key.
    // Building Blocks and entry points are added to the map from both passes.
    var map = new BizTalkDocumentReferenceMap();

    // Only live stored Articles with a Slug can be referenced; deleted ones are skipped.
    foreach (var stored in existing.Values.Where(article => !article.IsDeleted && !string.IsNullOrEmpty(article.Slug)))
    {
      // A stored Article whose Generation Key does not parse is ignored.
      if (!BizTalkGenerationKeys.TryParse(stored.GenerationKey, out var parts))
        continue;

      if (parts.BlockKind != null)
        map.AddBuildingBlock(parts.BlockKind.Value, parts.Name, stored.Slug!);
      else if (parts.DocumentKind == EntryPointTag)
        map.AddEntryPoint(parts.Name, stored.Slug!);
      else if (parts.DocumentKind == "BizTalk Integration")
      {
        // A stored Integration whose definition does not parse is left out; when the definition
        // holds no title, the Article's own title is used.
        var definition = BizTalkIntegrationGenerationDefinition.Parse(stored.GenerationDefinition);
        if (definition != null)
          integrations[stored.GenerationKey] = (stored.Slug!, definition.Title ?? stored.Title, definition.RouteIds.ToList());
      }
    }

    foreach (var planned in plan.BuildingBlocks.Concat(plan.Articles))
    {
      var key = planned.Document.GenerationKey;
      // A planned document without a Slug, meaning its stored Article was deleted, adds no
      // reference and removes any stored Integration entry under its key.
      if (!slugByKey.TryGetValue(key, out var slug) || slug == null)
        integrations.Remove(key);
      else if (planned.BlockKind != null)
        map.AddBuildingBlock(planned.BlockKind.Value, planned.ArtifactName, slug);
      else if (planned.Selection != null)
        integrations[key] = (slug, planned.Document.Title, planned.Selection.RouteIds);
      else if (planned.ReceivePortName != null)
        map.AddEntryPoint(planned.ReceivePortName, slug);
    }

    // In Slug order: the same Articles are added in the same order on every run.
    foreach (var (slug, title, routeIds) in integrations.Values.OrderBy(entry => entry.Slug, StringComparer.Ordinal))
      map.AddIntegrationArticle(slug, title, routeIds);

    return map;
  }

  /// <summary>Resolves the links of every document this run writes.</summary>
  private async Task<BizTalkArticleBindingResult> ResolveBindingsAsync(Run run, BizTalkRunTopology topology,
    CancellationToken ct)
  {
    // A failure other than cancellation leaves an empty binding result, so every document is
    // written without links and a warning says so; cancellation still ends the run.
    BizTalkArticleBindingResult bindings;
    try
    {
      // The links of every document this run writes are resolved in one pass.
      bindings = await this._bindings.ResolveAsync(run.Context, run.Model, run.Routes,
        run.Plan.Articles.Concat(run.Plan.BuildingBlocks).Where(run.WillWrite).ToList(),
        run.Request, topology, ct);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // The documents are written without links and the run says so.
      this._logger.LogError(ex, "BizTalk Article bindings could not be resolved for Log Agent {LogAgentValueId} (run {CorrelationId}); the Articles are written without links.",
        run.Context.LogAgentValueId, run.Context.CorrelationId);
      bindings = new BizTalkArticleBindingResult();
      bindings.Warnings.Add("The Repository, Resource, End Point and C4 node links could not be resolved: " + ex.Message +
                            ". The Articles were written without them; run again to add them.");
    }

    // The binding step's warnings, whether from success or from the fallback above, go into the
    // run result.
    run.Result.Warnings.AddRange(bindings.Warnings);
    return bindings;
  }

  /// <summary>
  /// Fetches the orchestration designs of this run.
  /// On a failure every Building Block keeps its previously stored design section, and the run carries on.
  /// </summary>
  private async Task<Dictionary<string, BizTalkOrchestrationDesignOutcome>> FetchDesignsAsync(Run run,
    BizTalkRunTopology topology, CancellationToken ct)
  {
    // Designs are keyed by the Building Block's Generation Key, which WriteBuildingBlocks uses to
    // look them up.
    Dictionary<string, BizTalkOrchestrationDesignOutcome> designs;
    try
    {
      // Only orchestrations the run will write are fetched; a deleted one, or one skipped by
      // create-missing, keeps what it has.
      var orchestrations = run.Plan.BuildingBlocks
        .Where(block => block.BlockKind == BizTalkBuildingBlockKind.Orchestration && run.WillWrite(block))
        .ToList();
      designs = await this._designs.FetchAsync(run.Context, run.Model, orchestrations, run.Existing,
        run.Request, topology, ct);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "BizTalk orchestration designs could not be fetched for Log Agent {LogAgentValueId} (run {CorrelationId}); the Building Blocks keep their stored design sections.",
        run.Context.LogAgentValueId, run.Context.CorrelationId);
      // An empty dictionary sends every orchestration down the stored-design branch in
      // WriteBuildingBlocks.
      designs = new Dictionary<string, BizTalkOrchestrationDesignOutcome>(StringComparer.Ordinal);
      run.Result.Warnings.Add("The orchestration designs could not be fetched: " + ex.Message +
                              ". The Building Blocks keep their stored design sections; run again to fetch them.");
    }

    // Each outcome adds at most one to each counter; a design can be both fetched and changed.
    foreach (var outcome in designs.Values)
    {
      run.Result.Counts.OrchestrationDesignsFetched += outcome.Fetched ? 1 : 0;
      run.Result.Counts.OrchestrationDesignsChanged += outcome.Changed ? 1 : 0;
      if (outcome.Warning != null)
        run.Result.Warnings.Add(outcome.Warning);
    }

    return designs;
  }

  /// <summary>Tags the designer images of this run's orchestration designs.</summary>
  private async Task TagDesignImagesAsync(Run run, Dictionary<string, BizTalkOrchestrationDesignOutcome> designs,
    CancellationToken ct)
  {
    // Nothing is tagged unless at least one design produced an image asset.
    if (!designs.Values.Any(design => design.ImageAssetId.HasValue))
      return;

    // A tagging failure becomes a warning; the documents already written stay as they are.
    try
    {
      run.Result.Warnings.AddRange(
        await this._designs.TagImagesAsync(designs, run.Existing, run.Request.Tags ?? [], run.Context.CorrelationId, ct));
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "BizTalk designer images could not be tagged for Log Agent {LogAgentValueId} (run {CorrelationId}).",
        run.Context.LogAgentValueId, run.Context.CorrelationId);
      run.Result.Warnings.Add("The designer images could not be tagged: " + ex.Message + ". Run again to tag them.");
    }
  }

  /// <summary>
  /// Writes every Building Block, with the orchestration design fetched above and, when Monitoring Resources are
  /// bound, the design's Resource.
  /// </summary>
  private void WriteBuildingBlocks(Run run, BizTalkArticleBindingResult bindings, int blockProfileId,
    Dictionary<string, BizTalkOrchestrationDesignOutcome> designs, CancellationToken ct)
  {
    foreach (var planned in run.Plan.BuildingBlocks)
    {
      // Cancellation is checked between documents, so a cancelled run stops before the next write
      // and earlier writes stay.
      ct.ThrowIfCancellationRequested();
      // Building Blocks use the run-wide create-missing switch, not the per-definition rule that
      // Integration Articles use.
      var writeRequest = NewWriteRequest(planned, ArticleDocumentType.BuildingBlock, blockProfileId, run, run.CreateMissingOnly);
      AddBuildingBlockLinks(writeRequest, bindings, planned);

      // Null when the block is not an orchestration, was not fetched, or the fetch failed.
      var design = designs.GetValueOrDefault(planned.Document.GenerationKey);

      // An orchestration without a fetched design keeps its stored design section; any other Building Block
      // gets an empty one.
      if (design?.SectionBody != null)
        writeRequest.Sections.Add(new GeneratedDocumentSection("biztalk-block-orchestration-design", design.SectionBody));
      else if (planned.BlockKind != BizTalkBuildingBlockKind.Orchestration)
        writeRequest.Sections.Add(new GeneratedDocumentSection("biztalk-block-orchestration-design", string.Empty));

      // The stored generation definition is parsed only when an Article already exists under this
      // key; otherwise every stored design field below is null.
      var stored = run.Existing.TryGetValue(planned.Document.GenerationKey, out var storedArticle)
        ? BizTalkBuildingBlockGenerationDefinition.Parse(storedArticle.GenerationDefinition)
        : null;

      // Without a fetched design the stored design state carries over.
      var definition = design != null
        ? BizTalkBuildingBlockGenerationDefinition.From(run.Model, planned.BlockKind!.Value, planned.ArtifactName,
          planned.ApplicationName, design.OdxHash, design.ImageOdxHash, design.ResourceId, design.WithImage,
          design.DesignVersion)
        : BizTalkBuildingBlockGenerationDefinition.From(run.Model, planned.BlockKind!.Value, planned.ArtifactName,
          planned.ApplicationName, stored?.OdxHash, stored?.ImageOdxHash, stored?.ResourceId, stored?.WithImage,
          stored?.DesignVersion);
      // Render options come from the current request, whichever branch built the definition.
      definition.Options = BizTalkArticleRunPlanner.RenderOptions(run.Request);
      writeRequest.GenerationDefinition = definition.Serialize();

      // The design's Resource becomes a link only when the request binds Monitoring Resources;
      // ResourceId is then also declared as a link type this request owns.
      if (design?.ResourceId is { } imageResourceId && run.Request.BindMonitoringResources)
      {
        writeRequest.Links.Add(new GeneratedDocumentLink(ArticleLinkEntityType.ResourceId, imageResourceId));
        writeRequest.OwnedLinkTypes.Add(ArticleLinkEntityType.ResourceId);
      }

      // Write throws only on cancellation; any other failure comes back as a Failed outcome and is
      // counted as such.
      var written = this.Write(writeRequest, planned, run.Context, run.Result);
      Apply(written, run.DocumentOf(planned), run.Result.Counts, isArticle: false);
    }
  }

  /// <summary>Writes the Integration, entry point and application overview Articles.</summary>
  private void WriteArticles(Run run, BizTalkArticleBindingResult bindings,
    int integrationProfileId, int? entryPointProfileId, int? overviewProfileId, CancellationToken ct)
  {
    // Integration Articles come first, then entry points, then application overviews, and each
    // loop checks cancellation before its write.
    foreach (var planned in run.Plan.Integrations)
    {
      ct.ThrowIfCancellationRequested();
      // A definition's own DocumentProfileId overrides the run's Integration profile.
      // Create-missing applies per definition, so an anchored definition is still updated.
      var writeRequest = NewWriteRequest(planned, ArticleDocumentType.BizTalkIntegration,
        planned.Definition?.DocumentProfileId ?? integrationProfileId, run, run.CreateMissingOnlyFor(planned));
      // A planned Integration without a Selection gets no generation definition and no Integration
      // Key tag here.
      if (planned.Selection != null)
      {
        var integrationDefinition = BizTalkIntegrationGenerationDefinition.From(run.Model, run.Routes,
          planned.Selection, planned.Selection.IntegrationKeyPattern,
          planned.UnknownRouteIds, BizTalkArticleRunPlanner.RenderOptions(run.Request), planned.Systems);
        integrationDefinition.SensitiveFindings = SensitiveFindingsOf(planned, run);
        writeRequest.GenerationDefinition = integrationDefinition.Serialize();

        // A non-blank Integration Key adds a prefixed tag: key 'ORD-01' tags 'BizTalk: ORD-01'.
        if (!string.IsNullOrWhiteSpace(planned.Selection.IntegrationKey))
          writeRequest.Tags.Add("BizTalk: " + planned.Selection.IntegrationKey);
      }

      AddLinks(writeRequest, bindings, planned);
      var written = this.Write(writeRequest, planned, run.Context, run.Result);
      Apply(written, run.DocumentOf(planned), run.Result.Counts, isArticle: true);
    }

    foreach (var planned in run.Plan.EntryPoints)
    {
      ct.ThrowIfCancellationRequested();
      // entryPointProfileId is set only when EntryPointArticles is on, so this loop expects the
      // plan to hold entry points only then. Each one carries the fixed entry point tag besides
      // the request's tags.
      var writeRequest = NewWriteRequest(planned, ArticleDocumentType.BizTalkIntegration, entryPointProfileId!.Value, run,
        run.CreateMissingOnly);
      writeRequest.Tags.Add(EntryPointTag);

      writeRequest.GenerationDefinition = new BizTalkEntryPointGenerationDefinition
      {
        EnvironmentKey = run.Model.EnvironmentKey,
        ReceivePortName = planned.ReceivePortName!,
        SensitiveFindings = SensitiveFindingsOf(planned, run),
        Options = BizTalkArticleRunPlanner.RenderOptions(run.Request)
      }.Serialize();

      AddLinks(writeRequest, bindings, planned);
      var written = this.Write(writeRequest, planned, run.Context, run.Result);
      Apply(written, run.DocumentOf(planned), run.Result.Counts, isArticle: true);
    }

    foreach (var planned in run.Plan.ApplicationOverviews)
    {
      ct.ThrowIfCancellationRequested();
      // Overviews follow the same rule, with ApplicationOverviewArticles and overviewProfileId.
      var writeRequest = NewWriteRequest(planned, ArticleDocumentType.BizTalkIntegration, overviewProfileId!.Value, run,
        run.CreateMissingOnly);
      writeRequest.Tags.Add(ApplicationOverviewTag);

      // The first system mapping is the System the overview names.
      writeRequest.GenerationDefinition = new BizTalkApplicationGenerationDefinition
      {
        EnvironmentKey = run.Model.EnvironmentKey,
        ApplicationName = planned.ApplicationName!,
        SystemId = planned.Systems.FirstOrDefault()?.SystemId,
        SensitiveFindings = SensitiveFindingsOf(planned, run),
        Options = BizTalkArticleRunPlanner.RenderOptions(run.Request)
      }.Serialize();

      AddLinks(writeRequest, bindings, planned);
      var written = this.Write(writeRequest, planned, run.Context, run.Result);
      Apply(written, run.DocumentOf(planned), run.Result.Counts, isArticle: true);
    }
  }

  /// <summary>The sensitive findings in the routes and pipelines behind a generated document.</summary>
  private static List<BizTalkSensitiveFindingAtSource>? SensitiveFindingsOf(BizTalkPlannedDocument planned, Run run) =>
    BizTalkSensitiveFindingAtSource.NullIfEmpty(planned.Document.SensitiveScope.Findings(run.Model));

  /// <summary>
  /// Marks the stored Articles of the definitions none of whose routes is found in BizTalk any more as retired.
  /// </summary>
  private void RetireGoneDefinitions(Run run)
  {
    // A definition is retired only when none of its route ids resolves. A definition with no route
    // ids at all also qualifies, since Any over an empty list is false.
    foreach (var definition in run.Request.IntegrationArticles ?? [])
    {
      if ((definition.RouteIds ?? []).Any(id => run.Routes.Find(id) != null))
        continue;

      // The key is rebuilt from the Generation Key name when AnchorToStoredArticles set one;
      // otherwise it comes from the Integration slug of the trimmed title and Integration Key.
      var retirement = new BizTalkIntegrationSelection
      {
        Title = (definition.Title ?? string.Empty).Trim(),
        IntegrationKey = string.IsNullOrWhiteSpace(definition.IntegrationKey) ? null : definition.IntegrationKey.Trim()
      };
      var key = BizTalkGenerationKeys.Integration(run.Model.EnvironmentKey,
        definition.GenerationKeyName ?? BizTalkArticleRunPlanner.IntegrationSlug(retirement));
      // Nothing happens when no live stored Article has that key, for example a definition that
      // was never generated.
      if (!run.Existing.TryGetValue(key, out var stored) || stored.IsDeleted)
        continue;

      var document = new BizTalkArticleRunDocumentDto
      {
        Kind = "BizTalk Integration",
        Title = stored.Title,
        GenerationKey = key,
        ArticleId = stored.ArticleId,
        Slug = stored.Slug,
        Outcome = GeneratedDocumentOutcome.Retired.ToString(),
        UnknownRouteIds = (definition.RouteIds ?? []).ToList()
      };

      // In create-missing mode the stored Article is left untouched but is still reported as
      // retired. Otherwise it is reported only when MarkRetired did not find it deleted by its
      // owner.
      if (!run.CreateMissingOnly && !MarkRetired(run, key, stored, document))
        continue;

      run.Result.Documents.Add(document);
      // Counts.Articles already holds the planned count from ToResult; each retirement adds one to
      // it.
      run.Result.Counts.Articles++;
      run.Result.Counts.ArticlesRemovedFromBizTalk++;
    }
  }

  /// <summary>Writes the retirement section; <c>false</c> when the document was deleted by its owner.</summary>
  private bool MarkRetired(Run run, string key, Article stored, BizTalkArticleRunDocumentDto document)
  {
    try
    {
      // The single placeholder receives the run's UTC day as yyyy-MM-dd, formatted with the
      // invariant culture, so the text does not change with the server's locale.
      const string retiredMarkdown =
        "> **No longer present in BizTalk since {0}.** None of the routes of this Article's selection was found in" +
        " the BizTalk group at the last generation run. The generated sections below are frozen as they were; your own" +
        " sections are kept. Delete the Article when it is no longer needed, or edit its selection if the integration" +
        " moved.";
      // The notice goes into the biztalk-flow-summary section of the stored Article found by the
      // BizTalk source and this key.
      var written = this._writer.MarkRetired("BizTalk", key,
        "biztalk-flow-summary", string.Format(CultureInfo.InvariantCulture, retiredMarkdown,
          DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), "BizTalk: Retired",
        run.Context.CorrelationId);

      document.ChangedSectionKeys.AddRange(written.ChangedSectionKeys);
      run.Result.Warnings.AddRange(
        written.Warnings.Select(warning => "'" + stored.Title + "': " + warning));

      // Only an owner deletion hides the retirement from the result; every other outcome counts as
      // retired.
      return written.Outcome != GeneratedDocumentOutcome.DeletedByUser;
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Could not mark BizTalk document {GenerationKey} as retired (run {CorrelationId}).",
        key, run.Context.CorrelationId);
      run.Result.Warnings.Add("'" + stored.Title + "' is no longer present in BizTalk but could not be marked" +
                              " retired: " + ex.Message);
      // A failure still returns true, so the Article is reported as retired alongside the warning
      // that it could not be marked.
      return true;
    }
  }

  /// <summary>
  /// Resolves each application to a Repository System: the stored binding, the named System, or a new one.
  /// </summary>
  private async Task<Dictionary<string, BizTalkApplicationSystemMapping>> ResolveSystemsAsync(
    BizTalkEnvironmentModel model,
    BizTalkArticleGenerationRequest request, IReadOnlyDictionary<string, Article> existing,
    bool createIfMissing, Guid correlationId, List<string> warnings)
  {
    // The application-to-System mapping already stored in this Log Agent's Articles is both the
    // starting point and the fallback.
    var stored = BizTalkApplicationSystemMap.Of(existing.Values, model.EnvironmentKey);

    try
    {
      // Resolution warnings are appended to the caller's list; GenerateAsync adds that list to the
      // result.
      return await this._bindings.ResolveApplicationSystemsAsync(
        stored, request.ApplicationSystems ?? [], createIfMissing, correlationId, warnings);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // The documents keep the Systems they store, and the run says so.
      this._logger.LogError(ex, "The Repository Systems of the BizTalk applications could not be resolved for Log Agent {EnvironmentKey}; the stored mapping is kept.",
        model.EnvironmentKey);
      warnings.Add("The Repository Systems of the applications could not be resolved: " + ex.Message +
                   ". The documents keep the Systems they store; run again to apply the Grounding.");
      // On failure the stored mapping is returned unchanged, keyed case-insensitively by
      // application name, so documents keep the System they had.
      return stored.ToDictionary(entry => entry.Key,
        entry => new BizTalkApplicationSystemMapping { ApplicationName = entry.Key, SystemId = entry.Value },
        StringComparer.OrdinalIgnoreCase);
    }
  }

  /// <summary>The shape of a binding: every application once, with a System that is named or has an id.</summary>
  private static string? ValidateApplicationSystems(List<BizTalkApplicationSystemRequest>? systems)
  {
    // A null list is valid and means there are no explicit bindings.
    foreach (var system in systems ?? [])
    {
      if (system == null || string.IsNullOrWhiteSpace(system.ApplicationName))
        return "ApplicationSystems entries must name the BizTalk application.";

      // A null, zero or negative SystemId fails the 'is not > 0' test, so such an entry must name
      // a System instead.
      if (system.SystemId is not > 0 && string.IsNullOrWhiteSpace(system.SystemName))
        return "ApplicationSystems entry '" + system.ApplicationName.Trim() + "' names no System: give a positive" +
               " SystemId or a SystemName.";
    }

    // Null entries and blank names were refused above, so ApplicationName is never null here.
    // Names are trimmed and compared case-insensitively, so 'Orders' and ' orders ' count as one
    // application.
    var repeated = (systems ?? []).GroupBy(system => system.ApplicationName.Trim(), StringComparer.OrdinalIgnoreCase)
      .Where(group => group.Count() > 1).Select(group => group.Key).ToList();

    return repeated.Count > 0
      ? "ApplicationSystems names an application twice: " + string.Join(", ", repeated) + "."
      : null;
  }

  /// <summary>The refusal a run gets when it would write more Articles than the system parameter allows.</summary>
  private static string CapMessage(int count, int cap) =>
    $"The run would produce {count} Articles; the cap is {cap} (system parameter {SystemParameterKeys.BizTalkArticleGenerationMaxPerRun})." +
    " Narrow the applications or definitions, or run again with Create missing only.";

  /// <summary>
  /// The Document Profile a kind of document is written through, or the settings' refusal.
  /// </summary>
  private int RequireProfile(string profileKind, int? requestedProfileId)
  {
    // Unlike Validate, this needs the resolved profile itself. A refusal, a missing profile or a
    // profile without an ArticleId throws ArgumentException; otherwise the profile's ArticleId is
    // the id documents are written through.
    var (article, refusal) = _settings.ResolveProfile(profileKind, requestedProfileId);

    if (refusal != null || article?.ArticleId == null)
      throw new ArgumentException(refusal ?? "No Document Profile serves " + profileKind + " documents.");

    return article.ArticleId.Value;
  }

  /// <summary>Attaches the Repository and component links of one document.</summary>
  private static void AddLinks(GeneratedDocumentWriteRequest writeRequest, BizTalkArticleBindingResult bindings,
    BizTalkPlannedDocument planned)
  {
    // A document with no resolved links gets none and declares no owned link types.
    if (!bindings.LinksByGenerationKey.TryGetValue(planned.Document.GenerationKey, out var links))
      return;

    writeRequest.Links.AddRange(links);
    writeRequest.OwnedLinkTypes.AddRange(bindings.OwnedLinkTypes);
  }

  /// <summary>Attaches the links of one Building Block.</summary>
  private static void AddBuildingBlockLinks(GeneratedDocumentWriteRequest writeRequest,
    BizTalkArticleBindingResult bindings, BizTalkPlannedDocument planned)
  {
    if (!bindings.LinksByGenerationKey.TryGetValue(planned.Document.GenerationKey, out var links))
      return;

    writeRequest.Links.AddRange(links);
    // The only difference from AddLinks: Building Blocks declare BuildingBlockOwnedLinkTypes
    // instead of OwnedLinkTypes.
    writeRequest.OwnedLinkTypes.AddRange(bindings.BuildingBlockOwnedLinkTypes);
  }

  /// <summary>The Articles already stored for this Log Agent, by their Generation Key.</summary>
  private Dictionary<string, Article> LoadExisting(BizTalkEnvironmentModel model) =>
    this._writer.FindByKeyPrefix("BizTalk", BizTalkGenerationKeys.EnvironmentPrefix(model.EnvironmentKey))
      .Where(article => article?.ArticleId != null && !string.IsNullOrEmpty(article.GenerationKey))
      .GroupBy(article => article.GenerationKey, StringComparer.Ordinal)
      .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

  /// <summary>
  /// Anchors each definition that names a stored Article to that Article's title and Generation Key name. An
  /// Article that is not a live Integration Article of this Log Agent is refused.
  /// </summary>
  private static void AnchorToStoredArticles(BizTalkArticleGenerationRequest request,
    IReadOnlyDictionary<string, Article> existing, string environmentKey)
  {
    // Every definition's Generation Key name is cleared first, so a value left from an earlier
    // call on the same request cannot carry over; only the anchoring below sets it again.
    foreach (var definition in (request.IntegrationArticles ?? []).Where(d => d != null))
      definition.GenerationKeyName = null;

    var anchored = new HashSet<int>();
    foreach (var definition in (request.IntegrationArticles ?? []).Where(d => d != null && d.ArticleId.HasValue))
    {
      var articleId = definition.ArticleId!.Value;
      // Naming the same ArticleId in two definitions throws, since both would write one Article.
      if (!anchored.Add(articleId))
        throw new ArgumentException($"Integration Article {articleId} is named by two definitions of the run.");

      // The Article is searched for only among this Log Agent's stored Articles, so an id from
      // elsewhere is refused like a missing one.
      var stored = existing.Values.FirstOrDefault(article => article.ArticleId == articleId);
      if (stored == null || stored.IsDeleted || !BizTalkGenerationKeys.TryParse(stored.GenerationKey, out var keyParts)
        || keyParts.DocumentKind != "BizTalk Integration")
        throw new ArgumentException($"Article {articleId} is not a live BizTalk Integration Article of this Log Agent," +
                                    " so its routes cannot be updated.");

      // The title is overwritten with the stored Article's generation title, or else its plain
      // title, so the Slug and Generation Key follow the stored Article rather than the title
      // sent.
      definition.Title = BizTalkArticleRunPlanner.GenerationTitle(stored) ?? stored.Title;
      definition.GenerationKeyName = keyParts.Name;
    }

    // Integration Keys are resolved after anchoring, with the stored Articles at hand.
    BizTalkArticleRunPlanner.ResolveIntegrationKeys(environmentKey, request.IntegrationArticles, existing.Values);
  }

  /// <summary>
  /// Separates, in the preview, the Integration Articles a run updates from the ones it creates, and counts the
  /// Routes the run adds to and removes from each update, against their stored generation definitions.
  /// </summary>
  private static void DescribeExistingIntegrations(BizTalkArticleRunPlan plan,
    IReadOnlyDictionary<string, Article> existing, BizTalkArticleRunResultDto result)
  {
    // Only planned Integrations with a Selection that match a live stored Article are described;
    // the rest stay as new documents.
    foreach (var planned in plan.Integrations.Where(p => p.Selection != null))
    {
      if (!existing.TryGetValue(planned.Document.GenerationKey, out var stored) || stored.IsDeleted)
        continue;

      var definition = BizTalkIntegrationGenerationDefinition.Parse(stored.GenerationDefinition);
      // Both sides include unknown route ids. Stored {a, b} and planned {b, c} give RoutesAdded 1
      // and RoutesRemoved 1.
      var storedIds = new HashSet<string>(
        (definition?.RouteIds ?? []).Concat(definition?.UnknownRouteIds ?? []), StringComparer.Ordinal);
      var plannedIds = new HashSet<string>(
        planned.Selection!.RouteIds.Concat(planned.UnknownRouteIds), StringComparer.Ordinal);

      // First expects ToResult to have made a result document for every planned Article.
      var runDocument = result.Documents.First(d =>
        string.Equals(d.GenerationKey, planned.Document.GenerationKey, StringComparison.Ordinal));
      runDocument.ArticleId = stored.ArticleId;
      runDocument.RoutesAdded = plannedIds.Count(id => !storedIds.Contains(id));
      runDocument.RoutesRemoved = storedIds.Count(id => !plannedIds.Contains(id));
    }
  }

  /// <summary>The Slug the writer should write under: the matched Article's own, or a fresh one.</summary>
  /// <remarks>A document whose stored Article was deleted gets no Slug.</remarks>
  private string? ResolveSlug(BizTalkPlannedDocument planned, Dictionary<string, Article> existing,
    HashSet<string> reserved)
  {
    // A stored Article keeps its Slug, or gets null when it was deleted; NewWriteRequest then
    // falls back to the planned slug.
    if (existing.TryGetValue(planned.Document.GenerationKey, out var stored))
      return stored.IsDeleted ? null : stored.Slug;

    // A new document's Slug is reserved at once, so later documents of the run cannot get it.
    var slug = this._writer.NewUniqueSlug(planned.Slug, reserved);
    reserved.Add(slug);
    return slug;
  }

  private static GeneratedDocumentWriteRequest NewWriteRequest(BizTalkPlannedDocument planned,
    ArticleDocumentType documentType, int profileId, Run run, bool createMissingOnly)
  {
    // Every document is written under the BizTalk generation source and its Generation Key, with
    // the Log Agent name as title qualifier; a null or missing Slug in SlugByKey falls back to the
    // planned slug.
    var writeRequest = new GeneratedDocumentWriteRequest
    {
      GenerationSource = "BizTalk",
      GenerationKey = planned.Document.GenerationKey,
      GeneratorVersion = "1.0",
      DocumentType = documentType,
      Title = planned.Document.Title,
      TitleQualifier = run.Model.LogAgentName,
      Slug = run.SlugByKey.GetValueOrDefault(planned.Document.GenerationKey) is { } storedSlug
        ? storedSlug
        : planned.Slug,
      DocumentProfileId = profileId,
      CreateMissingOnly = createMissingOnly
    };

    // The rendered sections are copied in plan order; WriteBuildingBlocks appends the design
    // section after them.
    writeRequest.Sections.AddRange(
      planned.Document.Sections.Select(section => new GeneratedDocumentSection(section.Key, section.Body)));
    // The request's tags go on every document, trimmed and without blanks; the callers add the
    // kind-specific tags.
    writeRequest.Tags.AddRange((run.Request.Tags ?? []).Where(tag => !string.IsNullOrWhiteSpace(tag)).Select(tag => tag.Trim()));

    return writeRequest;
  }

  private GeneratedDocumentWriteResult Write(GeneratedDocumentWriteRequest writeRequest,
    BizTalkPlannedDocument planned, BizTalkArticleRunContext context, BizTalkArticleRunResultDto result)
  {
    // Drifted sections, unplaced sections and the writer's own warnings are all reported with the
    // document's title as prefix.
    try
    {
      var written = this._writer.Write(writeRequest, context.CorrelationId);

      foreach (var key in written.DriftedSectionKeys)
        result.Warnings.Add($"'{planned.Document.Title}': the section '{key}' had been changed outside the generator" +
                            " and was written again from BizTalk.");

      foreach (var key in written.UnplacedSectionKeys)
        result.Warnings.Add($"'{planned.Document.Title}': its Document Profile has no Generated Part with the Section Key '{key}'," +
                            " so that section was not written.");

      result.Warnings.AddRange(written.Warnings.Select(warning => "'" + planned.Document.Title + "': " + warning));
      return written;
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // Any failure except cancellation is logged and turned into a Failed result, so the run
      // continues with the next document.
      this._logger.LogError(ex, "Could not write BizTalk document {GenerationKey} (run {CorrelationId}).",
        planned.Document.GenerationKey, context.CorrelationId);
      result.Warnings.Add("'" + planned.Document.Title + "' could not be written: " + ex.Message);
      return new GeneratedDocumentWriteResult { Outcome = GeneratedDocumentOutcome.Failed };
    }
  }

  private static void Apply(GeneratedDocumentWriteResult written, BizTalkArticleRunDocumentDto document,
    BizTalkArticleRunCountsDto counts, bool isArticle)
  {
    // The writer's Slug and Title replace the planned ones only when it returns them.
    document.Outcome = written.Outcome.ToString();
    document.ArticleId = written.ArticleId;
    document.Slug = written.Slug ?? document.Slug;
    document.Title = written.Title ?? document.Title;
    document.ChangedSectionKeys.AddRange(written.ChangedSectionKeys);
    document.Drifted = written.DriftedSectionKeys.Count > 0;

    // Each outcome raises the Article or Building Block counter of its name; an outcome not
    // listed, such as Pending or Retired, changes no counter.
    switch (written.Outcome)
    {
      case GeneratedDocumentOutcome.Created:
        if (isArticle) counts.ArticlesCreated++; else counts.BuildingBlocksCreated++;
        break;
      case GeneratedDocumentOutcome.Updated:
        if (isArticle) counts.ArticlesUpdated++; else counts.BuildingBlocksUpdated++;
        break;
      case GeneratedDocumentOutcome.Unchanged:
        if (isArticle) counts.ArticlesUnchanged++; else counts.BuildingBlocksUnchanged++;
        break;
      case GeneratedDocumentOutcome.Skipped:
        if (isArticle) counts.ArticlesSkipped++; else counts.BuildingBlocksSkipped++;
        break;
      case GeneratedDocumentOutcome.DeletedByUser:
        if (isArticle) counts.ArticlesDeletedByUser++; else counts.BuildingBlocksDeletedByUser++;
        break;
      case GeneratedDocumentOutcome.Failed:
        if (isArticle) counts.ArticlesFailed++; else counts.BuildingBlocksFailed++;
        break;
    }
  }

  private BizTalkArticleRunResultDto ToResult(BizTalkArticleRunPlan plan, BizTalkEnvironmentModel model,
    Guid correlationId, bool isPreview, IReadOnlyList<BizTalkIntegrationArticleDefinition>? definitions = null)
  {
    // Serves both preview and generation: every planned Article and Building Block starts as a
    // Pending document, and the writing steps later fill in its outcome, id and Slug.
    var result = new BizTalkArticleRunResultDto
    {
      IsPreview = isPreview,
      CorrelationId = correlationId,
      // The cap is a system parameter, read on every run.
      MaxArticlesPerRun = _settings.GetMaxArticlesPerRun(),
      Counts = new BizTalkArticleRunCountsDto
      {
        Articles = plan.ArticleCount,
        EntryPoints = plan.EntryPoints.Count,
        ApplicationOverviews = plan.ApplicationOverviews.Count,
        BuildingBlocks = plan.BuildingBlocks.Count,
        MaskedValues = model.SensitiveData?.MaskedValueCount ?? 0,
        Findings = plan.Articles.Concat(plan.BuildingBlocks).Sum(d => d.Document.FindingCount)
      }
    };

    result.ApplicationsTouched.AddRange(plan.ApplicationsTouched);
    result.Warnings.AddRange(plan.Warnings);

    result.Documents.AddRange(plan.Articles.Concat(plan.BuildingBlocks).Select(planned => new BizTalkArticleRunDocumentDto
    {
      Kind = planned.Document.Kind,
      Title = planned.Document.Title,
      GenerationKey = planned.Document.GenerationKey,
      Slug = planned.Slug,
      Outcome = GeneratedDocumentOutcome.Pending.ToString(),
      FindingCount = planned.Document.FindingCount,
      UnknownRouteIds = planned.UnknownRouteIds.ToList(),
      DefinitionIndex = DefinitionIndexOf(planned, definitions),
      FindingsMarkdown = FindingsMarkdown(planned.Document)
    }));

    // The whole model's sensitive findings are copied as flat DTOs; a model without sensitive data
    // yields none and zero masked values.
    result.SensitiveFindings.AddRange(
      (model.SensitiveData?.Findings ?? []).Select(finding => new BizTalkSensitiveDataFindingDto
      {
        ArtifactKind = finding.ArtifactKind,
        ArtifactName = finding.ArtifactName,
        Location = finding.Location,
        Detail = finding.Detail,
        FixAtSource = finding.FixAtSource
      }));

    return result;
  }

  private static int? DefinitionIndexOf(BizTalkPlannedDocument planned,
    IReadOnlyList<BizTalkIntegrationArticleDefinition>? definitions)
  {
    // A document that did not come from a definition, or a call without definitions, gets no
    // index.
    if (planned.Definition == null || definitions == null)
      return null;

    // Reference equality: two definitions with the same content must each find their own entry.
    for (var index = 0; index < definitions.Count; index++)
      if (ReferenceEquals(definitions[index], planned.Definition))
        return index;

    // A planned definition not found in the list also gets null.
    return null;
  }

  /// <summary>The body of a document's own findings section, for its result document.</summary>
  private static string? FindingsMarkdown(BizTalkRenderedDocument document)
  {
    // A document without findings returns null before any section is scanned.
    if (document.FindingCount == 0)
      return null;

    // The first non-blank section whose key ends in '-findings' is used, trimmed.
    foreach (var section in document.Sections)
      if (section.Key.EndsWith("-findings", StringComparison.Ordinal)
          && !string.IsNullOrWhiteSpace(section.Body))
        return section.Body.Trim();

    return null;
  }

  /// <summary>The Markdown of the sample document for the preview.</summary>
  private static string SampleMarkdown(BizTalkRenderedDocument document)
  {
    // For a document titled 'Orders' with one non-blank section, the output is '# Orders', a blank
    // line, '## ' and the section heading, a blank line, then the body, ending in one newline.
    var sb = new StringBuilder();
    sb.Append("# ").Append(document.Title).Append("\n\n");

    foreach (var section in document.Sections)
    {
      // Blank sections are left out of the sample.
      if (string.IsNullOrWhiteSpace(section.Body))
        continue;

      // The heading is the catalog title for the section key, or the key itself when the catalog
      // has no entry.
      var definition = GeneratedSectionCatalog.Find(section.Key);
      sb.Append("## ").Append(definition?.Title ?? section.Key).Append("\n\n");
      sb.Append(section.Body.TrimEnd()).Append("\n\n");
    }

    // Trailing whitespace is trimmed, so the text ends in exactly one newline.
    return sb.ToString().TrimEnd() + "\n";
  }

  /// <summary>The state of one generation run.</summary>
  private sealed record Run(
    BizTalkArticleRunContext Context,
    BizTalkArticleGenerationRequest Request,
    BizTalkEnvironmentModel Model,
    BizTalkRouteIndex Routes,
    BizTalkArticleRunPlan Plan,
    Dictionary<string, Article> Existing,
    Dictionary<string, string?> SlugByKey,
    BizTalkArticleRunResultDto Result,
    bool CreateMissingOnly)
  {
    /// <summary>Whether the run writes the document: a new one, or a live stored one it may update.</summary>
    public bool WillWrite(BizTalkPlannedDocument planned) =>
      !Existing.TryGetValue(planned.Document.GenerationKey, out var stored)
      || (!stored.IsDeleted && !CreateMissingOnlyFor(planned));

    /// <summary>Create missing only applies to the documents whose definition names no stored Article.</summary>
    public bool CreateMissingOnlyFor(BizTalkPlannedDocument planned) =>
      CreateMissingOnly && planned.Definition?.ArticleId == null;

    /// <summary>
    /// First expects every planned document to have a result document with its Generation Key, as
    /// ToResult creates them.
    /// </summary>
    public BizTalkArticleRunDocumentDto DocumentOf(BizTalkPlannedDocument planned) =>
      Result.Documents.First(d =>
        string.Equals(d.GenerationKey, planned.Document.GenerationKey, StringComparison.Ordinal));
  }
}
