namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Parameters for _BizTalkRefreshOptionsToggle partial view.
/// Drives the shared split-button that toggles the refresh options of the BizTalk article content.
/// </summary>
public class BizTalkRefreshOptionsTogglePart
{
    /// <summary>
    /// Optional CSS class for the surrounding button-group wrapper. Empty by default.
    /// </summary>
    public string ButtonClass { get; set; } = string.Empty;

    /// <summary>
    /// AngularJS expression for the disabled state of the toggle buttons and dropdown trigger. Defaults to "false".
    /// </summary>
    public string NgDisabled { get; set; } = "false";

    /// <summary>
    /// Stable prefix for automated grid coverage attributes. Defaults to "article-reader".
    /// Use a different prefix per surface so toggle test ids stay unique.
    /// </summary>
    public string TestIdPrefix { get; set; } = "article-reader";
}
