namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Repository item with system connection.
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Cards.RepositoryEditCard" />
public class RepositoryHasSystemEditCard : RepositoryEditCard
{

    /// <summary>
    /// Gets or sets a value indicating whether [hide system].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [hide system]; otherwise, <c>false</c>.
    /// </value>
    public bool HideSystem { get; set; }
}
