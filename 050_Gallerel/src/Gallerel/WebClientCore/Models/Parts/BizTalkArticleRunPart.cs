namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Parameters for _BizTalkArticleRunFooter partial view.
/// Drives the shared article-debug action cluster.
/// </summary>
public class BizTalkArticleRunPart
{
    /// <summary>
    /// Optional AngularJS initializer for the host. Leave null for inline consumers.
    /// </summary>
    public string? NgInit { get; set; }

    /// <summary>
    /// AngularJS parent context for the Run/Compare actions. Defaults to "endPointArticle".
    /// </summary>
    public string Runner { get; set; } = "endPointArticle";

    /// <summary>
    /// Stable prefix used for automated grid coverage attributes. Defaults to "endpoint-article".
    /// </summary>
    public string TestIdPrefix { get; set; } = "endpoint-article";

    /// <summary>
    /// Render the route picker? Set to false when the consumer already renders its own route picker.
    /// </summary>
    public bool IncludeRoutePicker { get; set; } = true;
}
