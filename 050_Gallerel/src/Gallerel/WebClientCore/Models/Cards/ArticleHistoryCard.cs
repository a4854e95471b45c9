using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Card definition for the Article version history viewer
/// </summary>
public class ArticleHistoryCard : BaseCard
{
    /// <summary>
    /// The history object that contains the JavaScript controller
    /// </summary>
    public string History { get; set; } = "history";

    /// <summary>
    /// Shall the article be cloneable for the current user.
    /// </summary>
    public bool CanClone { get; set; }

    /// <summary>
    /// Is the article allowed to be restored.
    /// </summary>
    public bool CanRestore { get; set; } = true;

    /// <summary>
    /// Schema is used to present artifacts in a intuitive way.
    /// </summary>
    public string DisplayName { get; set; } = "Article"; // Artifact kind
}
