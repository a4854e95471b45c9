using System;
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// Optional request to restore a historical article revision to the current draft.
/// </summary>
public class ArticleRevisionRestoreRequestDto
{
    /// <summary>
    /// Optional localization part ID whose draft should be restored.
    /// </summary>
    public int? PartId { get; set; }
}

/// <summary>
/// Request to create a duplicated article.
/// </summary>
public class ArticleRevisionDuplicateRequestDto
{
    /// <summary>
    /// Optional override for the duplicate name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// When true, copies the full historical revision trail into the duplicate.
    /// </summary>
    public bool CopyHistory { get; set; }
}

/// <summary>
/// Request to purge historical article revisions.
/// </summary>
public class PurgeArticleRevisionsRequestDto : IdListRequestDto
{
    /// <summary>
    /// Optional number of newest archived historical revisions to keep per article/part.
    /// </summary>
    public int? KeepNewest { get; set; }
}

/// <summary>
/// Request produced by the composable features on the "Generate from BizTalk" page.
/// </summary>
public sealed class BizTalkArticleGenerationRequest
{
    /// <summary>Update artifacts that were generated before.</summary>
    public const string UpdateMode = "Update";

    /// <summary>Create only the articles that do not exist yet.</summary>
    public const string CreateMissingMode = "CreateMissing";

    /// <summary>Technical detail not requested.</summary>
    public const string OrchestrationDesignNone = "None";

    /// <summary>Technical detail: ODX.</summary>
    public const string OrchestrationDesignOdx = "Odx";

    /// <summary>Technical detail: ODX and image.</summary>
    public const string OrchestrationDesignOdxAndImage = "OdxAndImage";

    /// <summary>
    /// Integration-landscape article definitions.
    /// </summary>
    public List<BizTalkIntegrationArticleDefinition> IntegrationArticles { get; set; }

    /// <summary>
    /// Explicit integration-key pattern for this BizTalk system.
    /// </summary>
    public string IntegrationKeyPattern { get; set; }

    /// <summary>One building-block article per compiled orchestration assembly.</summary>
    public bool BuildingBlocksForAllArtifacts { get; set; }

    /// <summary>One entry-point article per receive port.</summary>
    public bool EntryPointArticles { get; set; }

    /// <summary>Limits entry-point generation to these BizTalk application names.</summary>
    public List<string> EntryPointApplicationNames { get; set; }

    /// <summary>
    /// Limits entry-point generation to these exact BizTalk receive-port names.
    /// </summary>
    public List<string> EntryPointReceivePortNames { get; set; }

    /// <summary>
    /// Integration routes to surface as building-block entities on the integration landscape.
    /// </summary>
    public List<string> BuildingBlocks { get; set; }

    /// <summary>When true, generates or updates the landscape's non-integration "Applications" article.</summary>
    public bool ApplicationOverviewArticles { get; set; }

    /// <summary>Limits the Applications article to these BizTalk applications.</summary>
    public List<string> ApplicationOverviewApplicationNames { get; set; }

    /// <summary>Optional profile override for Integrations.</summary>
    public int? IntegrationProfileId { get; set; }

    /// <summary>Optional profile override for building blocks.</summary>
    public int? BuildingBlockProfileId { get; set; }

    /// <summary>Optional profile override for entry points.</summary>
    public int? EntryPointProfileId { get; set; }

    /// <summary>Optional profile override for the Applications article.</summary>
    public int? ApplicationOverviewProfileId { get; set; }

    /// <summary>When true, binds the generated containers/components to C4 nodes.</summary>
    public bool BindC4Nodes { get; set; }

    /// <summary>When true, binds monitoring resources.</summary>
    public bool BindMonitoringResources { get; set; }

    /// <summary>When true, attaches the generated artifacts to BizTalk applications as repository entities.</summary>
    public bool BindRepositoryEntities { get; set; }

    /// <summary>When true, binds the receive/send endpoints.</summary>
    public bool BindEndPoints { get; set; }

    /// <summary>
    /// How to treat an artifact that was generated before: <see cref="UpdateMode"/> or <see cref="CreateMissingMode"/>.
    /// </summary>
    public string ExistingArticlesMode { get; set; }

    /// <summary>Tags applied to newly created articles.</summary>
    public List<string> Tags { get; set; }

    // --- Routing options ---

    /// <summary>
    /// Extend integration routes across transport loopbacks.
    /// </summary>
    public bool FollowTransportLoopbacks { get; set; }

    /// <summary>When true, includes pipeline stage detail.</summary>
    public bool IncludePipelineStages { get; set; }

    /// <summary>When true, includes pipeline configuration detail.</summary>
    public bool IncludePipelineConfiguration { get; set; }

    /// <summary>Which orchestration technical-detail panel, if any, to include. One of the
    /// <c>OrchestrationDesign*</c> constants.</summary>
    public string OrchestrationDesign { get; set; }

    /// <summary>
    /// True when an <c>OrchestrationDesign</c> value arrived explicitly. Serializers ignore this member.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public bool OrchestrationDesignChosen { get; set; }

    /// <summary>
    /// Optional logical BizTalk systems attached while generating entry-point and integration articles.
    /// </summary>
    public List<BizTalkApplicationSystemRequest> ApplicationSystems { get; set; }
}

/// <summary>
/// A logical BizTalk system selected for application article generation.
/// </summary>
public sealed class BizTalkApplicationSystemRequest
{
    /// <summary>
    /// BizTalk application name that owns the receive port or orchestration.
    /// </summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>
    /// Existing system identifier.
    /// </summary>
    public int? SystemId { get; set; }

    /// <summary>
    /// Logical system name to select or create.
    /// </summary>
    public string SystemName { get; set; }
}

/// <summary>
/// One integration-landscape article definition for BizTalk generation.
/// </summary>
public sealed class BizTalkIntegrationArticleDefinition
{
    /// <summary>
    /// BizTalk-defined integration key for a new article.
    /// </summary>
    public string IntegrationKey { get; set; }

    /// <summary>
    /// Optional per-definition key pattern.
    /// </summary>
    public string IntegrationKeyPattern { get; set; }

    /// <summary>
    /// Optional profile override for this article.
    /// </summary>
    public int? DocumentProfileId { get; set; }

    /// <summary>
    /// Title for a new article.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Stable BizTalk route IDs represented by this article.
    /// </summary>
    public List<string> RouteIds { get; set; } = [];

    /// <summary>
    /// Optional existing integration article.
    /// </summary>
    public int? ArticleId { get; set; }

    /// <summary>Internal BizTalk LogAgent provenance key.</summary>
    internal string GenerationKeyName { get; set; }
}

/// <summary>
/// BizTalk article-generation defaults.
/// </summary>
public sealed class BizTalkArticleGenerationSettingsDto
{
    /// <summary>
    /// Default integration key pattern.
    /// </summary>
    public string DefaultIntegrationKeyPattern { get; set; } = string.Empty;

    /// <summary>
    /// Maximum newly-created articles allowed for one run.
    /// </summary>
    public int MaxArticlesPerRun { get; set; }

    /// <summary>
    /// Default tags.
    /// </summary>
    public List<string> DefaultTags { get; set; } = [];

    /// <summary>
    /// Active article Profiles available for selection.
    /// </summary>
    public List<BizTalkArticleProfileOptionDto> Profiles { get; set; } = [];

    /// <summary>
    /// Default option values.
    /// </summary>
    public BizTalkArticleGenerationRequest LogAgentDefaults { get; set; }

    /// <summary>
    /// BizTalk applications available for generation.
    /// </summary>
    public List<BizTalkArticleApplicationOptionDto> Applications { get; set; } = [];
}

/// <summary>
/// A BizTalk application row in the article-generation settings.
/// </summary>
public sealed class BizTalkArticleApplicationOptionDto
{
    /// <summary>Complete BizTalk application name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Number of receive ports.</summary>
    public int ReceivePortCount { get; set; }

    /// <summary>Whether the application is classified as a system.</summary>
    public bool IsSystem { get; set; }
}

/// <summary>
/// One active article Profile in the article-generation settings.
/// </summary>
public sealed class BizTalkArticleProfileOptionDto
{
    /// <summary>
    /// Profile family, or an empty string.
    /// </summary>
    public string ProfileKind { get; set; } = string.Empty;

    /// <summary>
    /// The profile article ID.
    /// </summary>
    public int ArticleId { get; set; }

    /// <summary>
    /// Title shown in dialogs and result counts.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Stable Slug.
    /// </summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// True for shipped Profiles.
    /// </summary>
    public bool IsShipped { get; set; }

    /// <summary>
    /// True for binding Profiles.
    /// </summary>
    public bool IsBinding { get; set; }
}

/// <summary>
/// Preview input for one BizTalk sample.
/// </summary>
public sealed class BizTalkArticlePreviewRequest
{
    /// <summary>
    /// The LogAgent value key.
    /// </summary>
    public long LogAgentValueId { get; set; }

    /// <summary>
    /// BizTalk application names in scope.
    /// </summary>
    public List<string> BizTalkApplicationNames { get; set; } = [];

    /// <summary>
    /// Options from the generation card.
    /// </summary>
    public BizTalkArticleGenerationRequest Articles { get; set; } = new();

    /// <summary>
    /// Zero-based sample selection.
    /// </summary>
    public int? SampleIndex { get; set; }
}

/// <summary>
/// Create/update request body.
/// </summary>
public sealed class BizTalkArticleGenerateRequest
{
    /// <summary>
    /// The LogAgent value key.
    /// </summary>
    public long LogAgentValueId { get; set; }

    /// <summary>
    /// BizTalk application names in scope.
    /// </summary>
    public List<string> BizTalkApplicationNames { get; set; } = [];

    /// <summary>
    /// Options from the generation card.
    /// </summary>
    public BizTalkArticleGenerationRequest Articles { get; set; } = new();

    /// <summary>
    /// Optional diagram set ID.
    /// </summary>
    public int? DiagramSetId { get; set; }

    /// <summary>
    /// Generate the Gallerel repository artifacts.
    /// </summary>
    public bool GenerateGallerelRepositoryArtifacts { get; set; }

    /// <summary>
    /// Adds monitoring.
    /// </summary>
    public bool AddMonitoring { get; set; }

    /// <summary>
    /// Optional BizTalk monitor agent.
    /// </summary>
    public int? BizTalkMonitorAgentId { get; set; }
}

/// <summary>
/// Request to refresh one or more existing generated articles.
/// </summary>
public sealed class BizTalkArticleRefreshRequest
{
    /// <summary>
    /// Articles to refresh.
    /// </summary>
    public List<int> ArticleIds { get; set; } = [];

    /// <summary>
    /// Optional BizTalk monitor agent.
    /// </summary>
    public int? BizTalkMonitorAgentId { get; set; }

    /// <summary>
    /// Optional source option overrides for this refresh request.
    /// </summary>
    public BizTalkArticleRefreshOptionsDto Options { get; set; }
}

/// <summary>
/// Per-article source options used by the refresh action.
/// </summary>
public class BizTalkArticleRefreshOptionsDto
{
    /// <summary>
    /// Include transport-loopback routes.
    /// </summary>
    public bool FollowTransportLoopbacks { get; set; }

    /// <summary>
    /// Include pipeline stage detail.
    /// </summary>
    public bool IncludePipelineStages { get; set; } = true;

    /// <summary>
    /// Include pipeline configuration detail.
    /// </summary>
    public bool IncludeConfiguration { get; set; } = true;

    /// <summary>
    /// None, Odx or OdxAndImage.
    /// </summary>
    public string OrchestrationDesign { get; set; } = BizTalkArticleGenerationRequest.OrchestrationDesignOdx;
}

/// <summary>
/// Stored source options returned for an existing generated BizTalk article.
/// </summary>
public sealed class BizTalkArticleStoredOptionsDto : BizTalkArticleRefreshOptionsDto
{
    /// <summary>
    /// Existing generated article ID.
    /// </summary>
    public int ArticleId { get; set; }

    /// <summary>
    /// Generated document category.
    /// </summary>
    public string DocumentKind { get; set; } = string.Empty;

    /// <summary>
    /// True for orchestration building blocks.
    /// </summary>
    public bool IsOrchestrationBlock { get; set; }
}

/// <summary>
/// Body for a selection edit of one generated BizTalk integration landscape article.
/// </summary>
public sealed class BizTalkArticleSelectionUpdateRequest
{
    /// <summary>
    /// The complete desired route membership.
    /// </summary>
    public List<string> RouteIds { get; set; } = [];

    /// <summary>
    /// Optional replacement integration key pattern.
    /// </summary>
    public string IntegrationKeyPattern { get; set; }
}

/// <summary>
/// Request body for the article-select endpoint.
/// </summary>
public sealed class BizTalkArticleSelectionsRequest
{
    /// <summary>The maximum number of article ids accepted per request.</summary>
    public const int MaxArticles = 500;

    /// <summary>The generated article ids whose selection metadata is read.</summary>
    public List<int> ArticleIds { get; set; } = [];
}

/// <summary>
/// Request body for the article-resolve endpoint.
/// </summary>
public sealed class BizTalkArticleTitlesRequest
{
    /// <summary>The maximum number of titles accepted per request.</summary>
    public const int MaxTitles = 500;

    /// <summary>The titles to resolve.</summary>
    public List<string> Titles { get; set; } = [];
}

/// <summary>
/// A resolved title together with its selection.
/// </summary>
public sealed class BizTalkArticleTitleMatchDto
{
    /// <summary>The queried title that matched this article.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The generated article's selection.</summary>
    public BizTalkArticleSelectionDto Selection { get; set; } = new();
}

/// <summary>
/// One generated article's selection state.
/// </summary>
public sealed class BizTalkArticleSelectionDto
{
    /// <summary>The generated article whose selection metadata was read.</summary>
    public int ArticleId { get; set; }

    /// <summary>The LogAgent value key the article was generated from.</summary>
    public long LogAgentValueId { get; set; }

    /// <summary>The current integration key.</summary>
    public string IntegrationKey { get; set; }

    /// <summary>The article's integration-key pattern.</summary>
    public string IntegrationKeyPattern { get; set; }

    /// <summary>The current generated document title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The selection title.</summary>
    public string SelectionTitle { get; set; } = string.Empty;

    /// <summary>The captured route membership.</summary>
    public List<BizTalkArticleSelectionRouteDto> Routes { get; set; } = [];

    /// <summary>Captured route ids that match no inspected source row.</summary>
    public List<string> UnknownRouteIds { get; set; } = [];

    /// <summary>BizTalk application names.</summary>
    public List<string> Applications { get; set; } = [];
}

/// <summary>
/// One route option inside a generated Integration selection.
/// </summary>
public sealed class BizTalkArticleSelectionRouteDto
{
    /// <summary>The stable BizTalk route ID.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>The route's subscriber name.</summary>
    public string SubscriberName { get; set; }
}

/// <summary>
/// One selected BizTalk source removed from generation.
/// </summary>
public sealed class BizTalkArticleRefusedDto
{
    /// <summary>The generated article ID, or 0 when no article exists.</summary>
    public int ArticleId { get; set; }

    /// <summary>Generated article title, when known.</summary>
    public string Title { get; set; }

    /// <summary>Human-readable removal reason.</summary>
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// Result of refreshing an article selection.
/// </summary>
public sealed class BizTalkArticleRefreshResultDto
{
    /// <summary>Per-generation-run results.</summary>
    public List<BizTalkArticleRunResultDto> Runs { get; set; } = [];

    /// <summary>Correlation identifier shared by every run in this refresh request.</summary>
    public Guid CorrelationId { get; set; }

    /// <summary>Sources removed from the selection, with article IDs and reasons.</summary>
    public List<BizTalkArticleRefusedDto> Refused { get; set; } = [];
}

/// <summary>
/// Result of one BizTalk article generation run; also used for previews.
/// </summary>
public sealed class BizTalkArticleRunResultDto
{
    /// <summary>Per-document results in generation order.</summary>
    public List<BizTalkArticleRunDocumentDto> Documents { get; set; } = [];

    /// <summary>
    /// Outcome totals.
    /// </summary>
    public BizTalkArticleRunCountsDto Counts { get; set; } = new();

    /// <summary>True for preview responses.</summary>
    public bool IsPreview { get; set; }

    /// <summary>The LogAgent value key, for client-side correlation.</summary>
    public long LogAgentValueId { get; set; }

    /// <summary>Correlation identifier shared by every run in a generation request.</summary>
    public Guid CorrelationId { get; set; }

    /// <summary>The in-run cap on newly created articles.</summary>
    public int MaxArticlesPerRun { get; set; }

    /// <summary>Preview sample title.</summary>
    public string SampleTitle { get; set; }

    /// <summary>Preview sample rendered Markdown.</summary>
    public string SampleMarkdown { get; set; }

    /// <summary>The BizTalk application names inspected during this run.</summary>
    public List<string> ApplicationsTouched { get; set; } = [];

    /// <summary>Run warnings.</summary>
    public List<string> Warnings { get; set; } = [];

    /// <summary>Sensitive-data findings.</summary>
    public List<BizTalkSensitiveDataFindingDto> SensitiveFindings { get; set; } = [];
}

/// <summary>
/// Aggregate run counters rendered in the result card.
/// </summary>
public sealed class BizTalkArticleRunCountsDto
{
    /// <summary>All BizTalk articles in this run.</summary>
    public int Articles { get; set; }

    /// <summary>Entry points in this run.</summary>
    public int EntryPoints { get; set; }

    /// <summary>Newly created articles.</summary>
    public int ArticlesCreated { get; set; }

    /// <summary>Existing articles whose content changed.</summary>
    public int ArticlesUpdated { get; set; }

    /// <summary>Existing articles whose content was already current, or preview results.</summary>
    public int ArticlesUnchanged { get; set; }

    /// <summary>Failed requested articles.</summary>
    public int ArticlesFailed { get; set; }

    /// <summary>Articles removed from BizTalk.</summary>
    public int ArticlesRemovedFromBizTalk { get; set; }

    /// <summary>Previously generated articles deleted by the user.</summary>
    public int ArticlesDeletedByUser { get; set; }

    /// <summary>Requested articles that could not be generated.</summary>
    public int ArticlesSkipped { get; set; }

    /// <summary>All orchestration building blocks.</summary>
    public int BuildingBlocks { get; set; }

    /// <summary>Newly created blocks.</summary>
    public int BuildingBlocksCreated { get; set; }

    /// <summary>Existing blocks whose content changed.</summary>
    public int BuildingBlocksUpdated { get; set; }

    /// <summary>Existing blocks whose content was already current, or preview results.</summary>
    public int BuildingBlocksUnchanged { get; set; }

    /// <summary>Requested blocks that could not be generated.</summary>
    public int BuildingBlocksSkipped { get; set; }

    /// <summary>Previously generated blocks deleted by the user.</summary>
    public int BuildingBlocksDeletedByUser { get; set; }

    /// <summary>Requested building blocks that failed.</summary>
    public int BuildingBlocksFailed { get; set; }

    /// <summary>Orchestration design fetches performed.</summary>
    public int OrchestrationDesignsFetched { get; set; }

    /// <summary>Orchestration designs that changed.</summary>
    public int OrchestrationDesignsChanged { get; set; }

    /// <summary>Masked values across all documents.</summary>
    public int MaskedValues { get; set; }

    /// <summary>Sensitive-data findings.</summary>
    public int Findings { get; set; }

    /// <summary>Application overview articles.</summary>
    public int ApplicationOverviews { get; set; }
}

/// <summary>
/// A sensitive-data finding. Returns names only - never a value.
/// </summary>
public sealed class BizTalkSensitiveDataFindingDto
{
    /// <summary>The artifact kind.</summary>
    public string ArtifactKind { get; set; } = string.Empty;

    /// <summary>The artifact name - never a value.</summary>
    public string ArtifactName { get; set; } = string.Empty;

    /// <summary>Where the finding arose.</summary>
    public string Location { get; set; } = string.Empty;

    /// <summary>Finding detail.</summary>
    public string Detail { get; set; } = string.Empty;

    /// <summary>True for "Fix at source" eligibility.</summary>
    public bool FixAtSource { get; set; }
}

/// <summary>
/// One document of a BizTalk article generation run.
/// </summary>
public sealed class BizTalkArticleRunDocumentDto
{
    /// <summary>Document category.</summary>
    public string Kind { get; set; } = string.Empty;

    /// <summary>The generated document title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The generation key.</summary>
    public string GenerationKey { get; set; } = string.Empty;

    /// <summary>The generated article ID, when any.</summary>
    public int? ArticleId { get; set; }

    /// <summary>The document outcome, such as "Created", "Updated", "Unchanged", "Skipped", "Failed" or "Preview".</summary>
    public string Outcome { get; set; } = string.Empty;

    /// <summary>Generated URL segment, when one is assigned.</summary>
    public string Slug { get; set; }

    /// <summary>Section keys whose content differs from the existing record.</summary>
    public List<string> ChangedSectionKeys { get; set; } = [];

    /// <summary>True when the document drifted.</summary>
    public bool Drifted { get; set; }

    /// <summary>Finding count.</summary>
    public int FindingCount { get; set; }

    /// <summary>Findings rendered as Markdown.</summary>
    public string FindingsMarkdown { get; set; }

    /// <summary>Route IDs absent from current source metadata.</summary>
    public List<string> UnknownRouteIds { get; set; } = [];

    /// <summary>Definition position.</summary>
    public int? DefinitionIndex { get; set; }

    /// <summary>Routes added.</summary>
    public int? RoutesAdded { get; set; }

    /// <summary>Routes removed.</summary>
    public int? RoutesRemoved { get; set; }
}

/// <summary>Source topology node for one BizTalk application.</summary>
public sealed class BizTalkTopologyNodeDto
{
    /// <summary>Stable source identity.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Node type.</summary>
    public string NodeType { get; set; } = string.Empty;

    /// <summary>Human-readable source object name.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Optional technology.</summary>
    public string Technology { get; set; }

    /// <summary>Optional description.</summary>
    public string Description { get; set; }

    /// <summary>Source metadata.</summary>
    public Dictionary<string, string> Properties { get; set; }
}

/// <summary>Source edge between BizTalk topology nodes.</summary>
public sealed class BizTalkTopologyEdgeDto
{
    /// <summary>Source node identity.</summary>
    public string SourceId { get; set; } = string.Empty;

    /// <summary>Target node identity.</summary>
    public string TargetId { get; set; } = string.Empty;

    /// <summary>Edge type.</summary>
    public string EdgeType { get; set; } = string.Empty;

    /// <summary>Optional label.</summary>
    public string Label { get; set; }

    /// <summary>Transport adapter or orchestration engine.</summary>
    public string Technology { get; set; }

    /// <summary>Source metadata.</summary>
    public Dictionary<string, string> Properties { get; set; }
}

/// <summary>Single-application topology graph.</summary>
public sealed class BizTalkTopologyGraphDto
{
    /// <summary>The requested BizTalk application.</summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>When true, referenced applications are included.</summary>
    public bool IncludesReferencedApplications { get; set; }

    /// <summary>Optional description.</summary>
    public string Description { get; set; }

    /// <summary>Source nodes.</summary>
    public List<BizTalkTopologyNodeDto> Nodes { get; set; } = [];

    /// <summary>Source edges.</summary>
    public List<BizTalkTopologyEdgeDto> Edges { get; set; } = [];

    /// <summary>Graph metadata.</summary>
    public Dictionary<string, string> Properties { get; set; }
}

/// <summary>
/// Request DTO for the BizTalk C4-diagram generation endpoint.
/// </summary>
public sealed class BizTalkC4GenerateRequest
{
    /// <summary>
    /// The LogAgent value key.
    /// </summary>
    public long LogAgentValueId { get; set; }

    /// <summary>
    /// BizTalk application name.
    /// </summary>
    public string BizTalkApplicationName { get; set; } = string.Empty;

    /// <summary>
    /// Optional selected BizTalk application names.
    /// </summary>
    public List<string> BizTalkApplicationNames { get; set; } = [];

    /// <summary>
    /// Which diagram types to generate.
    /// </summary>
    public List<Libraries.Model.Config.Types.C4DiagramType> DiagramTypesToGenerate { get; set; } = [];

    /// <summary>
    /// Generate the Gallerel repository artifacts.
    /// </summary>
    public bool GenerateGallerelRepositoryArtifacts { get; set; } = true;

    /// <summary>
    /// Generate snapshot provenance custom metadata.
    /// </summary>
    public bool GenerateSnapshotProvenanceCustomMetadata { get; set; } = true;

    /// <summary>
    /// Optional scope entity type.
    /// </summary>
    public string ScopeEntityType { get; set; }

    /// <summary>
    /// Identifier for <see cref="ScopeEntityType"/>.
    /// </summary>
    public int? ScopeEntityId { get; set; }

    /// <summary>
    /// Optional BizTalk application groundings.
    /// </summary>
    public List<BizTalkApplicationGroundingRequest> ApplicationGroundings { get; set; } = [];

    /// <summary>
    /// Optional external-party groundings.
    /// </summary>
    public List<BizTalkExternalPartyGroundingRequest> ExternalPartyGroundings { get; set; } = [];

    /// <summary>
    /// When true, referenced applications are included.
    /// </summary>
    public bool IncludeReferencedApplications { get; set; }

    /// <summary>
    /// Optional target diagram set name.
    /// </summary>
    public string TargetSetName { get; set; }

    /// <summary>
    /// Optional diagram set name.
    /// </summary>
    public string DiagramSetName { get; set; }

    /// <summary>
    /// Adds monitoring.
    /// </summary>
    public bool AddMonitoring { get; set; }

    /// <summary>
    /// Optional BizTalk monitor agent.
    /// </summary>
    public int? BizTalkMonitorAgentId { get; set; }

    /// <summary>
    /// Optional start of the period.
    /// </summary>
    public DateTimeOffset? FromDate { get; set; }

    /// <summary>
    /// Optional end of the period.
    /// </summary>
    public DateTimeOffset? ToDate { get; set; }

    /// <summary>
    /// Optional maximum number of entries.
    /// </summary>
    public int? MaxEntries { get; set; }

    /// <summary>
    /// How to resolve a conflict with an existing diagram set.
    /// </summary>
    public string ConflictResolution { get; set; }

    /// <summary>
    /// The existing diagram set the conflict resolution applies to.
    /// </summary>
    public int? ExistingDiagramSetId { get; set; }

    /// <summary>
    /// When true, updates an integration landscape.
    /// </summary>
    public bool UpdateIntegrationLandscape { get; set; }

    /// <summary>
    /// Target integration ID.
    /// </summary>
    public int? TargetIntegrationId { get; set; }

    /// <summary>
    /// Target integration name.
    /// </summary>
    public string TargetIntegrationName { get; set; }

    /// <summary>
    /// When true, the same run also generates articles.
    /// </summary>
    public bool GenerateArticles { get; set; }

    /// <summary>
    /// Optional article-generation selections.
    /// </summary>
    public BizTalkArticleGenerationRequest Articles { get; set; }

    /// <summary>
    /// When true, C4 diagrams are generated.
    /// </summary>
    public bool GenerateC4Diagrams { get; set; } = true;
}

/// <summary>
/// BizTalk application grounding.
/// </summary>
public sealed class BizTalkApplicationGroundingRequest
{
    /// <summary>BizTalk application name.</summary>
    public string BizTalkApplicationName { get; set; } = string.Empty;

    /// <summary>Scope type.</summary>
    public string ScopeEntityType { get; set; }

    /// <summary>Scope identifier paired with ScopeEntityType.</summary>
    public int? ScopeEntityId { get; set; }

    /// <summary>
    /// Scope entity name.
    /// </summary>
    public string ScopeEntityName { get; set; }

    /// <summary>True creates the entity when missing.</summary>
    public bool? CreateIfMissing { get; set; }
}

/// <summary>
/// Selected BizTalk external party and its system action.
/// </summary>
public sealed class BizTalkExternalPartyGroundingRequest
{
    /// <summary>Party key.</summary>
    public string PartyKey { get; set; } = string.Empty;

    /// <summary>"Unbound", "BindExisting" or "CreateAndBind".</summary>
    public string Mode { get; set; } = "Unbound";

    /// <summary>Existing system ID for BindExisting.</summary>
    public int? SystemId { get; set; }

    /// <summary>System name for CreateAndBind.</summary>
    public string SystemName { get; set; }
}

/// <summary>
/// Integration landscape options for C4 generation.
/// </summary>
public sealed record BizTalkC4IntegrationOptions(bool UpdateIntegrationLandscape, int? TargetIntegrationId, string TargetIntegrationName);

/// <summary>
/// Response of the BizTalk C4-diagram generation endpoint.
/// </summary>
public sealed class BizTalkC4GenerateResponse
{
    /// <summary>
    /// Key of the generated diagram set.
    /// </summary>
    public int DiagramSetId { get; set; }

    /// <summary>
    /// Number of C4 diagrams created.
    /// </summary>
    public int DiagramsCreated { get; set; }

    /// <summary>
    /// Diagram-set viewer path.
    /// </summary>
    public string RedirectUrl { get; set; } = string.Empty;

    /// <summary>
    /// Article-generation results when requested.
    /// </summary>
    public BizTalkArticleRunResultDto Articles { get; set; }

    /// <summary>
    /// Run warnings.
    /// </summary>
    public List<string> Warnings { get; set; } = [];

    /// <summary>
    /// True when diagrams were generated.
    /// </summary>
    public bool DiagramsGenerated { get; set; } = true;
}

/// <summary>
/// Response body when the target set already has an active version.
/// </summary>
public sealed class BizTalkC4ConflictResponse
{
    /// <summary>
    /// Message.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// The existing active version's id.
    /// </summary>
    public int ExistingDiagramSetId { get; set; }

    /// <summary>
    /// The offered resolutions.
    /// </summary>
    public List<string> Options { get; set; }
}

/// <summary>
/// One external BizTalk party.
/// </summary>
public sealed class BizTalkExternalPartyDto
{
    /// <summary>
    /// Stable party key.
    /// </summary>
    public string PartyKey { get; set; } = string.Empty;

    /// <summary>
    /// Party label.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// BizTalk transport protocol(s).
    /// </summary>
    public string Transport { get; set; } = string.Empty;

    /// <summary>
    /// Direction.
    /// </summary>
    public string Direction { get; set; } = string.Empty;

    /// <summary>
    /// Member group key.
    /// </summary>
    public string GroupKey { get; set; } = string.Empty;

    /// <summary>
    /// Member group label.
    /// </summary>
    public string GroupLabel { get; set; } = string.Empty;

    /// <summary>
    /// Members of this party.
    /// </summary>
    public List<BizTalkExternalPartyMemberDto> Members { get; set; } = [];

    /// <summary>
    /// Suggested system name.
    /// </summary>
    public string SuggestedSystemName { get; set; }

    /// <summary>
    /// Suggested system identifier.
    /// </summary>
    public int? SuggestedSystemId { get; set; }

    /// <summary>
    /// Suggested system display name.
    /// </summary>
    public string SuggestedSystemDisplayName { get; set; }

    /// <summary>
    /// Human-readable suggestion reason.
    /// </summary>
    public string SuggestionReason { get; set; }
}

/// <summary>
/// One application/port member of an external party.
/// </summary>
public sealed class BizTalkExternalPartyMemberDto
{
    /// <summary>
    /// BizTalk application name.
    /// </summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>
    /// Member name.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// Bulk assignment of a Document Profile to many generated BizTalk articles.
/// </summary>
public sealed class BulkArticleDocumentProfileRequestDto : IdListRequestDto
{
    /// <summary>
    /// The Document Profile to assign.
    /// </summary>
    public int DocumentProfileId { get; set; }
}

public sealed class BulkArticleTagRequestDto : IdListRequestDto
{
    public int ArticleTagId { get; set; }
}
