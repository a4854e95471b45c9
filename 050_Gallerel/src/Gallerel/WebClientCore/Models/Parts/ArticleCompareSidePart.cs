namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Parameters for one compare side (left or right) used by _ArticleCompareLayout.
/// </summary>
public class ArticleCompareSidePart
{
    /// <summary>
    /// AngularJS side path. Defaults to "compare.left".
    /// </summary>
    public string Side { get; set; } = "compare.left";

    /// <summary>
    /// Article key suffix for this side. Defaults to "left".
    /// </summary>
    public string Key { get; set; } = "left";

    /// <summary>
    /// Visible side label rendered in the compare toolbar.
    /// </summary>
    public string Label { get; set; } = "Left";
}
