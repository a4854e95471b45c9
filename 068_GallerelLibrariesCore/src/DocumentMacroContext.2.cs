namespace Gallerel.Libraries.Core;

/// <summary>
/// Runtime context used while rendering a document macro.
/// </summary>
public sealed class DocumentMacroContext
{
    /// <summary>
    /// Title of the article or snippet that contains the current preview.
    /// </summary>
    public string? ArticleTitle { get; set; }

    /// <summary>
    /// Description of the article or snippet that contains the current preview.
    /// </summary>
    public string? ArticleDescription { get; set; }

    /// <summary>
    /// Identifier of the article or snippet that contains the current preview.
    /// </summary>
    public int? ArticleId { get; set; }

    /// <summary>
    /// Last update time of the article or snippet that contains the current preview.
    /// </summary>
    public DateTime? ArticleUpdated { get; set; }

    /// <summary>
    /// Creation time of the article or snippet that contains the current preview.
    /// </summary>
    public DateTime? ArticleCreated { get; set; }

    /// <summary>
    /// Public URL for the article or snippet that contains the current preview.
    /// </summary>
    public string? ArticleUrl { get; set; }

    /// <summary>
    /// Slug for the article or snippet that contains the current preview.
    /// </summary>
    public string? ArticleSlug { get; set; }

    /// <summary>
    /// Comma-separated tags for the article or snippet that contains the current preview.
    /// </summary>
    public string? ArticleTags { get; set; }

    /// <summary>
    /// Name of the configured Gallerel customer.
    /// </summary>
    public string? CustomerName { get; set; }

    /// <summary>
    /// Name of the current Gallerel environment.
    /// </summary>
    public string? EnvironmentName { get; set; }

    /// <summary>
    /// Version of the running Gallerel application.
    /// </summary>
    public string? ProductVersion { get; set; }

    /// <summary>
    /// Name of the signed-in user rendering the preview.
    /// </summary>
    public string? CurrentUserName { get; set; }

    /// <summary>
    /// Name of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceName { get; set; }

    /// <summary>
    /// Type of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    /// Technology of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceEnvironment { get; set; }

    /// <summary>
    /// Category of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceCategory { get; set; }

    /// <summary>
    /// Application assigned to the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceApplication { get; set; }

    /// <summary>
    /// Description of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceDescription { get; set; }

    /// <summary>
    /// Creation time of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public DateTime? ResourceCreated { get; set; }

    /// <summary>
    /// Last update time of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public DateTime? ResourceUpdated { get; set; }

    /// <summary>
    /// Insight agent name of the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceAgentName { get; set; }

    /// <summary>
    /// Recent log text for the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceLogText { get; set; }

    /// <summary>
    /// Resource state label for the visible resource in preview, when rendered from logged-in UI.
    /// </summary>
    public string? ResourceState { get; set; }

    /// <summary>
    /// Name of the visible component node in preview, when rendered from a component details page.
    /// </summary>
    public string? NodeName { get; set; }

    /// <summary>
    /// Node kind of the visible component node in preview, when rendered from a component details page.
    /// </summary>
    public string? NodeType { get; set; }

    /// <summary>
    /// Name or display name of the visible component node in preview, when rendered from a component details page.
    /// </summary>
    public string? NodeTechnology { get; set; }

    /// <summary>
    /// Display name of the visible component node kind in preview, when rendered from a component details page.
    /// </summary>
    public string? NodeComponentType { get; set; }

    /// <summary>
    /// HTML icon markup for the visible component node in preview, when rendered from a component details page.
    /// </summary>
    public string? NodeIconHtml { get; set; }

    /// <summary>
    /// Name of the selected Service Instance in agent tree preview.
    /// </summary>
    public string? NodeEntityName { get; set; }

    /// <summary>
    /// Entity kind of the selected Service Instance in agent tree preview.
    /// </summary>
    public string? NodeEntityType { get; set; }

    /// <summary>
    /// Description of the selected Service Instance in agent tree preview.
    /// </summary>
    public string? NodeEntityDescription { get; set; }

    /// <summary>
    /// URL of the selected Service Instance in agent tree preview.
    /// </summary>
    public string? NodeEntityUrl { get; set; }

    /// <summary>
    /// True when preview has resource-specific values.
    /// </summary>
    public bool HasResourceContext => !string.IsNullOrWhiteSpace(ResourceName);

    /// <summary>
    /// True when preview has component node-specific values.
    /// </summary>
    public bool HasNodeContext => !string.IsNullOrWhiteSpace(NodeName) || !string.IsNullOrWhiteSpace(NodeComponentType) || !string.IsNullOrWhiteSpace(NodeEntityName);
}
