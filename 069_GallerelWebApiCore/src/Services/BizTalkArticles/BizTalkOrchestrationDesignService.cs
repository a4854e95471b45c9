/*
 * For each planned orchestration block, FetchAsync compares the stored generation definition with
 * the current ODX and fills one outcome per generation key. The ODX comes from the environment
 * model, or else from the agent Resource found through the run topology. The outcome holds a
 * rendered section, an empty-state body, or null to keep the stored section. When the section
 * carries the designer image, EnsureImageAsync reuses, restores, replaces or inserts the shared
 * image asset named by ImageName and records its id and the ODX hash it was drawn for.
 * TagImagesAsync then takes those outcomes and puts the article's live tags and the run's existing
 * tags on each image. Most per-block failures end as a Warning on the outcome rather than an
 * exception.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services.Monitoring;
using AssetTag = Gallerel.Libraries.Model.Config.Tag;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Fetches the design (the `.odx`) of every BizTalk orchestration of a run, from the
/// environment model or through the BizTalk Monitoring Agent, and renders it as the
/// orchestrations section of its BizTalk Article.
/// 
/// <para>
/// The designer image becomes a shared image asset, named by
/// `BizTalkOrchestrationDesignService.ImageName(environment, block slug)`, that the
/// section references by token (`{ndi}/{name}`).
/// </para>
/// 
/// <para>
/// Versioned per orchestration block: the stored generation definition keeps the ODX
/// hash, the design version and the image's ODX hash, so a run redraws only what changed.
/// </para>
/// </summary>
public sealed class BizTalkOrchestrationDesignService : IBizTalkOrchestrationDesignService
{
    /// <summary>The action (on the BizTalk Monitoring Agent) that returns an orchestration's `.odx`, as text.</summary>
    public const string OdxActionName = "GetOrchestrationOdx";

    /// <summary>The action (on the BizTalk Monitoring Agent) that returns an orchestration's designer image.</summary>
    public const string ImageActionName = "GetOrchestrationImage";

    /// <summary>
    /// Calls agent actions by Resource id and action name, returning a transfer with success flag,
    /// status code, error, content and content type.
    /// </summary>
    private readonly IRemoteActionInvoker _actions;
    private readonly IBizTalkArticleBindingSupport _support;
    /// <summary>
    /// Used to look up, insert, replace, restore and tag the designer image assets.
    /// </summary>
    private readonly ISharedAssetManager _assets;
    /// <summary>
    /// Only read by name here; TagImagesAsync never creates a tag that does not exist yet.
    /// </summary>
    private readonly TagManager _tags;
    private readonly ILogger<BizTalkOrchestrationDesignService> _logger;

    public BizTalkOrchestrationDesignService(
        IRemoteActionInvoker actions,
        IBizTalkArticleBindingSupport support,
        ISharedAssetManager assets,
        TagManager tags,
        ILogger<BizTalkOrchestrationDesignService> logger)
    {
        _actions = actions ?? throw new ArgumentNullException(nameof(actions));
        _support = support ?? throw new ArgumentNullException(nameof(support));
        _assets = assets ?? throw new ArgumentNullException(nameof(assets));
        _tags = tags ?? throw new ArgumentNullException(nameof(tags));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The asset name an orchestration's image goes under. It is also the key the image
    /// is found by again.
    /// </summary>
    public static string ImageName(string environmentKey, string blockSlug) =>
        $"biztalk-orch-{environmentKey}-{blockSlug}";

    /// <inheritdoc />
    public async Task<Dictionary<string, BizTalkOrchestrationDesignOutcome>> FetchAsync(
        BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        IReadOnlyList<BizTalkPlannedDocument> orchestrationBlocks,
        IReadOnlyDictionary<string, Article> existing,
        BizTalkArticleGenerationRequest request,
        BizTalkRunTopology topology,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(orchestrationBlocks);
        ArgumentNullException.ThrowIfNull(existing);
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(topology);

        // Keyed by generation key with ordinal comparison; if two blocks share a key, the later
        // block's outcome replaces the earlier one.
        var outcomes = new Dictionary<string, BizTalkOrchestrationDesignOutcome>(StringComparer.Ordinal);
        if (orchestrationBlocks.Count == 0)
        {
            return outcomes;
        }

        // Any other value, null included, draws the ODX without the image: both flags stay false.
        var noDesign = string.Equals(request.OrchestrationDesign, "None", StringComparison.OrdinalIgnoreCase);
        var withImage = string.Equals(request.OrchestrationDesign, "OdxAndImage", StringComparison.OrdinalIgnoreCase);

        // Without a BizTalk Monitoring Agent the sections are still drawn - as empty
        // state where there is no design - and the run goes on.
        var hasMonitoring = context.AddMonitoring && context.BizTalkMonitorAgentId.HasValue;

        foreach (var block in orchestrationBlocks)
        {
            ct.ThrowIfCancellationRequested();

            var outcome = new BizTalkOrchestrationDesignOutcome();
            // The outcome is registered before any early continue, so every block gets an entry
            // even when nothing is redrawn.
            outcomes[block.Document.GenerationKey] = outcome;

            var isNew = !existing.ContainsKey(block.Document.GenerationKey);
            var stored = existing.TryGetValue(block.Document.GenerationKey, out var storedArticle)
                ? BizTalkBuildingBlockGenerationDefinition.Parse(storedArticle.GenerationDefinition)
                : null;
            var storedOdxHash = stored?.OdxHash;
            var storedImageOdxHash = stored?.ImageOdxHash;
            // The outcome starts as a copy of the stored values, so a block that stops early
            // reports the stored state and the stored definition is kept.
            outcome.OdxHash = storedOdxHash;
            outcome.DesignVersion = stored?.DesignVersion;
            outcome.ImageOdxHash = storedImageOdxHash;
            outcome.ResourceId = stored?.ResourceId;
            outcome.WithImage = stored?.WithImage;

            if (noDesign)
            {
                // Only a new article gets the empty state; an existing one keeps its
                // section and hashes.
                outcome.SectionBody = isNew
                    ? BizTalkOrchestrationDesignRenderer.EmptyStateBody(
                        "the run was made with Orchestration design set to None. Run again with ODX as Mermaid to draw it.")
                    : null;
                // Skips the Resource lookup and every fetch for this block.
                continue;
            }

            (int Id, string Name)? resource = null;
            string? noResourceReason = null;
            if (!hasMonitoring)
            {
                noResourceReason =
                    "the run had no BizTalk Monitoring Agent (Add Monitoring on the Options step). Run again with one to fetch it.";

                // Falls back to the Resource the previous run stored.
                var resourceId = stored?.ResourceId;
                if (resourceId.HasValue)
                {
                    // The stored Resource id is reused without asking the agent, and the artifact
                    // name stands in for the Resource name.
                    resource = (resourceId.Value, block.ArtifactName ?? string.Empty);
                }
            }
            else
            {
                noResourceReason = "no Orchestration Resource of the BizTalk Monitoring Agent matched this orchestration.";
                // The node is looked up by application, the kind "Orchestration" and the model's
                // short name, which falls back to the full name.
                var orchestrationNode = await topology.FindNodeAsync(
                    block.ApplicationName, "Orchestration", OrchestrationLabel(model, block.ArtifactName));
                // A node that is found can still resolve to no Resource, which leaves resource
                // null.
                resource = orchestrationNode != null ? _support.ResolveMonitoringResource(orchestrationNode) : null;
            }

            if (resource.HasValue)
            {
                // When nothing resolves, the ResourceId copied from the stored definition stays on
                // the outcome.
                outcome.ResourceId = resource.Value.Id;
                outcome.ResourceName = resource.Value.Name;
            }

            // Whether this run's section carries the image: with a BizTalk Monitoring
            // Agent, or when the design option was chosen, the request decides; otherwise
            // what the stored section references.
            var carriesImage = hasMonitoring || request.OrchestrationDesignChosen
                ? withImage
                : stored?.WithImage ?? storedImageOdxHash is not null;
            // Example: no agent and no design choice in the request, stored WithImage null but a
            // stored ImageOdxHash present, gives true; the request's withImage is ignored in that
            // case.
            outcome.WithImage = carriesImage;

            // ODX in the model wins; the agent is asked only when the model holds no designer
            // model for this full name, compared case-insensitively.
            var odx = model.Orchestrations.FirstOrDefault(o => string.Equals(o.FullName, block.ArtifactName, StringComparison.OrdinalIgnoreCase))?.DesignerModel;
            if (odx == null)
            {
                if (!resource.HasValue)
                {
                    // An existing article that already has a drawn design keeps its section (null)
                    // instead of being overwritten with the empty state.
                    outcome.SectionBody = isNew || storedOdxHash == null
                        ? BizTalkOrchestrationDesignRenderer.EmptyStateBody(noResourceReason)
                        : null;
                    // The warning is raised only when an agent was present but no Resource
                    // matched.
                    if (!hasMonitoring)
                    {
                        // Expected without a BizTalk Monitoring Agent: no warning.
                        continue;
                    }

                    outcome.Warning = $"Orchestration '{block.ArtifactName}': no Orchestration Resource of the BizTalk Monitoring Agent matched it, so its design was not fetched.";
                    continue;
                }

                // The artifact name is passed as the action's argument; a null name becomes an
                // empty string.
                var odxResult = await _actions.GetTransferAsync(resource.Value.Id, OdxActionName, block.ArtifactName ?? string.Empty, ct);
                if (!odxResult.Succeeded || odxResult.Content == null)
                {
                    // A 404 gets its own reason; any other failure uses the transfer's error text
                    // or a generic reason.
                    var reason = odxResult.StatusCode == 404
                        ? "the BizTalk Monitoring Agent has no ODX for this orchestration (a shipped orchestration, or an assembly outside the GAC)."
                        : odxResult.Error ?? "no BizTalk Monitoring Agent Resource provides it for this orchestration.";
                    outcome.SectionBody = isNew || storedOdxHash == null
                        ? BizTalkOrchestrationDesignRenderer.EmptyStateBody(reason)
                        : null;
                    outcome.Warning = $"Orchestration '{block.ArtifactName}' (Resource '{resource.Value.Name}'): the design could not be fetched: {reason}";
                    continue;
                }

                // The ODX bytes are decoded as UTF-8 before hashing and rendering.
                odx = Encoding.UTF8.GetString(odxResult.Content);
            }

            // Set once an ODX is in hand, whether it came from the model or the agent.
            outcome.Fetched = true;
            var odxHash = BizTalkOrchestrationDesignRenderer.Hash(odx);
            outcome.OdxHash = odxHash;

            var imageName = ImageName(model.EnvironmentKey, block.Slug);

            // The stored image is looked up by name also when this run carries none, so
            // the existing asset can be reused, restored or left out.
            SharedAsset? image = null;
            // The lookup is skipped when this run carries no image and none was stored before.
            if (carriesImage || storedImageOdxHash != null)
            {
                try
                {
                    image = await FindImageAsync(imageName);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogWarning(ex, "The designer image of orchestration '{Orchestration}' could not be looked up.", block.ArtifactName);
                    // The hash is set back, so the next run tries again.
                    outcome.OdxHash = storedOdxHash;
                    outcome.Warning = $"Orchestration '{block.ArtifactName}': the designer image could not be stored: {ex.Message}";
                    continue;
                }
            }

            // Current means the asset exists and the stored image hash equals this ODX's hash; a
            // deleted asset still counts, and EnsureImageAsync restores it.
            var imageCurrent = carriesImage && image != null && string.Equals(storedImageOdxHash, odxHash, StringComparison.OrdinalIgnoreCase);
            // Only a live asset is recorded here; a deleted one gets its id after restoring.
            if (carriesImage && imageCurrent && !image!.IsDeleted)
            {
                outcome.ImageAssetId = image.SharedAssetId;
            }

            // Nothing to do when the ODX, the design version and the image are unchanged.
            var sectionUntouched = !isNew
                && string.Equals(odxHash, storedOdxHash, StringComparison.OrdinalIgnoreCase)
                && stored?.DesignVersion == 6;
            // Without an image the section is left alone only when none was stored; otherwise it
            // is redrawn so the image reference goes away.
            if (sectionUntouched
                && (carriesImage ? imageCurrent && !image!.IsDeleted : storedImageOdxHash == null))
            {
                continue;
            }

            // Set before rendering, so it stays true even when rendering fails below.
            outcome.Changed = true;

            try
            {
                // Render options are built from the request, so the drawing follows the run's
                // settings.
                var document = BizTalkOrchestrationDesignRenderer.Render(odx, BizTalkArticleRunPlanner.RenderOptions(request));
                string? imageToken = null;
                if (carriesImage)
                {
                    // EnsureImageAsync catches every failure except cancellation and then returns
                    // a null token, so the section is still written without the image.
                    imageToken = await EnsureImageAsync(
                        context, model, block, resource, noResourceReason, imageName, image, imageCurrent, odxHash, outcome, ct);
                }
                else
                {
                    // 'Designer only' never carries an image, whatever was stored.
                    outcome.ImageOdxHash = null;
                }

                // The image token is null when this run carries no image or the image could not be
                // stored.
                outcome.SectionBody = BizTalkOrchestrationDesignRenderer.SectionBody(document, imageToken);
                // Written only after a successful render, which matches the version 6 check for
                // unchanged sections.
                outcome.DesignVersion = 6;
            }
            catch (FormatException ex)
            {
                // An ODX that cannot be rendered gives the empty state even for an existing
                // article, and the cleared hash makes the next run try again.
                outcome.SectionBody = BizTalkOrchestrationDesignRenderer.EmptyStateBody(ex.Message);
                outcome.Warning = $"Orchestration '{block.ArtifactName}' (Resource '{resource?.Name}'): the design could not be fetched: {ex.Message}";
                outcome.OdxHash = null;
            }
        }

        return outcomes;
    }

    /// <inheritdoc />
    public async Task<List<string>> TagImagesAsync(
        IReadOnlyDictionary<string, BizTalkOrchestrationDesignOutcome> outcomes,
        IReadOnlyDictionary<string, Article> existing,
        IReadOnlyCollection<string> runTags,
        Guid correlationId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(outcomes);
        ArgumentNullException.ThrowIfNull(existing);
        ArgumentNullException.ThrowIfNull(runTags);

        var warnings = new List<string>();
        var runTagIds = new List<int>();
        // Blank names are dropped, and the rest are trimmed and de-duplicated case-insensitively
        // before lookup.
        foreach (var tagName in runTags
                     .Where(tag => !string.IsNullOrWhiteSpace(tag))
                     .Select(tag => tag.Trim())
                     .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var existingTag = _tags.GetByName(tagName);
            // Only tags that already exist and are not deleted are used.
            if (existingTag?.TagId is { } tagId && !existingTag.IsDeleted)
            {
                runTagIds.Add(tagId);
            }
        }

        foreach (var (generationKey, outcome) in outcomes)
        {
            ct.ThrowIfCancellationRequested();
            // Blocks without an image asset are skipped, including those whose image store failed
            // and cleared the id.
            if (outcome.ImageAssetId is not { } imageId)
            {
                continue;
            }

            // The article's tags count only when they have an id and are not deleted; a block
            // without a stored article adds only the run's tags.
            IEnumerable<int> existingTagIds = existing.TryGetValue(generationKey, out var article)
                ? (article.Tags ?? new List<AssetTag>()).Where(tag => tag.TagId.HasValue && !tag.IsDeleted).Select(tag => tag.TagId!.Value)
                : Array.Empty<int>();
            // Distinct keeps a tag shared by the article and the run from being added twice, and
            // each add has its own try so one failure does not stop the rest.
            foreach (var tagId in existingTagIds.Concat(runTagIds).Distinct())
            {
                try
                {
                    await _assets.AddTagAsync(imageId, tagId, correlationId);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogWarning(ex, "Tag {TagId} could not be put on the designer image {SharedAssetId}.", tagId, imageId);
                    // Failures are returned as warnings rather than thrown, so tagging never stops
                    // the run.
                    warnings.Add($"Designer image {imageId}: a tag could not be put on it: {ex.Message}. The next run tries again.");
                }
            }
        }

        return warnings;
    }

    // Pages through the image assets until one has exactly this name.
    private async Task<SharedAsset?> FindImageAsync(string name)
    {
        // Counts the items seen over all pages, so paging stops against the reported total.
        var seen = 0;
        var page = 1;
        while (true)
        {
            // The name is passed as the search text in pages of 100 image assets, and the
            // exact-name check below guards against broader matches. Example: total 250 reads
            // pages 1 to 3, and after page 3 seen is 250, so the loop returns null.
            var (list, total) = await _assets.GetAllAsync(name, null, page, 100, true, AssetKind.Image);
            var items = list.ToList();
            var match = items.FirstOrDefault(asset => string.Equals(asset.Name, name, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }

            seen += items.Count;
            // An empty page also ends the search, so the loop cannot run on when the reported
            // total is larger than what comes back.
            if (items.Count == 0 || seen >= total)
            {
                return null;
            }

            page++;
        }
    }

    /// <summary>
    /// Makes the orchestration's image exist for the given ODX hash: fetched into a new
    /// asset, replaced in place (same id), restored when deleted, or left as it is when
    /// the asset is already current. Returns the asset token to reference.
    /// </summary>
    private async Task<string?> EnsureImageAsync(
        BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        BizTalkPlannedDocument block,
        (int Id, string Name)? resource,
        string? noResourceReason,
        string name,
        SharedAsset? image,
        bool fileCurrent,
        string odxHash,
        BizTalkOrchestrationDesignOutcome outcome,
        CancellationToken ct)
    {
        // The doubled braces give a literal {ndi}, so the token reads "{ndi}/" followed by the
        // asset name.
        var token = $"{{ndi}}/{name}";
        try
        {
            // A current image is not fetched again; it is only restored when deleted, and then
            // referenced.
            if (image != null && fileCurrent)
            {
                if (image.IsDeleted)
                {
                    await _assets.RestoreAsync(image.SharedAssetId, context.CorrelationId);
                }

                outcome.ImageOdxHash = odxHash;
                outcome.ImageAssetId = image.SharedAssetId;
                return token;
            }

            // The image comes from the Resource of the BizTalk Monitoring Agent.
            if (resource == null)
            {
                // No Resource means the image cannot be fetched, and the section is drawn without
                // it.
                outcome.Warning = $"Orchestration '{block.ArtifactName}': the design is drawn without the designer image, which only the BizTalk Monitoring Agent provides: {noResourceReason}";
                outcome.ImageOdxHash = null;
                return null;
            }

            var transfer = await _actions.GetTransferAsync(resource.Value.Id, ImageActionName, block.ArtifactName ?? string.Empty, ct);
            // An empty image body counts as a failure, like an unsuccessful transfer.
            if (!transfer.Succeeded || transfer.Content == null || transfer.Content.Length == 0)
            {
                outcome.Warning = $"Orchestration '{block.ArtifactName}': the designer image could not be stored: {transfer.Error ?? "no BizTalk Monitoring Agent Resource provides it for this orchestration."}";
                outcome.ImageOdxHash = null;
                return null;
            }

            // Stored as .png; the content type falls back to image/png.
            var fileName = $"{name}.png";
            // The file name always ends in .png, whatever content type the agent reports.
            var contentType = string.IsNullOrWhiteSpace(transfer.ContentType) ? "image/png" : transfer.ContentType;
            int imageId;
            // A new asset is inserted only when none has this name. Otherwise the file is replaced
            // under the same id, so existing token references keep resolving.
            if (image == null)
            {
                imageId = await _assets.InsertAsync(new SharedAsset
                {
                    AssetKind = AssetKind.Image,
                    Name = name,
                    Title = $"Orchestration design: {block.ArtifactName}",
                    Description = $"Designer image of BizTalk orchestration {block.ArtifactName}, fetched from the BizTalk Monitoring Agent by the BizTalk Article generator (Log Agent {model.LogAgentName}). Replaced when the orchestration's ODX changes.",
                    AltText = $"Orchestration design: {block.ArtifactName}",
                    FileName = fileName,
                    ContentType = contentType,
                }, transfer.Content, context.CorrelationId);
            }
            else
            {
                imageId = image.SharedAssetId;
                await _assets.ReplaceFileAsync(imageId, AssetKind.Image, fileName, contentType, transfer.Content, context.CorrelationId);
                if (image.IsDeleted)
                {
                    // The restore comes after the new file is in place, so a deleted asset comes
                    // back with the current image.
                    await _assets.RestoreAsync(imageId, context.CorrelationId);
                }
            }

            // The image hash is recorded only after a successful store, so the next run can
            // recognise the image as current.
            outcome.ImageOdxHash = odxHash;
            outcome.ImageAssetId = imageId;
            return token;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both the hash and the id are cleared, so TagImagesAsync skips this image and the
            // next run fetches it again.
            _logger.LogWarning(ex, "The designer image of orchestration '{Orchestration}' could not be stored.", block.ArtifactName);
            outcome.Warning = $"Orchestration '{block.ArtifactName}': the designer image could not be stored: {ex.Message}";
            outcome.ImageOdxHash = null;
            outcome.ImageAssetId = null;
            return null;
        }
    }

    /// <summary>
    /// The orchestration's name in the environment model, or the full name when the
    /// model does not hold it.
    /// </summary>
    private static string OrchestrationLabel(BizTalkEnvironmentModel model, string fullName) =>
        model.Orchestrations.FirstOrDefault(o => string.Equals(o.FullName, fullName, StringComparison.OrdinalIgnoreCase))?.Name ?? fullName;
}
