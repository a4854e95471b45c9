namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Parameters for _ArticleBadge partial view.
/// Drives the shared progress/count badge used in BizTalk debug article components.
/// </summary>
public class ArticleBadgePart(string ngKey, string ngCount)
{
    /// <summary>
    /// Gets the AngularJS expression for the rendered badge key.
    /// </summary>
    public string NgKey { get; } = ngKey;

    /// <summary>
    /// Gets the AngularJS expression for the badge count.
    /// </summary>
    public string NgCount { get; } = ngCount;

    /// <summary>
    /// AngularJS manager name used by the badge. Defaults to "articleBadge".
    /// </summary>
    public string Manager { get; set; } = "articleBadge";
}
