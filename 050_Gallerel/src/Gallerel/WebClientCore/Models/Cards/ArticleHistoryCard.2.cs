using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Article History card model
/// </summary>
public class ArticleHistoryCard : BaseCard
{
    /// <summary>
    /// Gets or sets the history.
    /// </summary>
    /// <value>
    /// The history.
    /// </value>
    public string History { get; set; } = "history";

    /// <summary>
    /// Can Restore?
    /// </summary>
    /// <value>
    ///   <c>true</c> if [can restore]; otherwise, <c>false</c>.
    /// </value>
    public bool CanRestore { get; set; } = true;

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>
    /// The display name.
    /// </value>
    public string DisplayName { get; set; } = "Article";
}
