namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Lightweight model for C4 Diagram information used in listings.
/// </summary>
public class ArticleRelatedC4DiagramModel
{
    /// <summary>
    /// Gets or sets the C4 diagram identifier.
    /// </summary>
    public int C4DiagramId { get; set; }

    /// <summary>
    /// Gets or sets the C4 diagram name.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}
