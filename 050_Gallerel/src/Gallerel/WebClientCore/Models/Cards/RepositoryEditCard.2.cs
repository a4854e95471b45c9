using Gallerel.WebClientCore.Models.Cards.Contracts;
using Gallerel.WebClientCore.Models.WebApp;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
///     RepositoryEditCard
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Cards.Contracts.EditCard" />
public class RepositoryEditCard : EditCard
{
    /// <summary>
    ///     Disabled parameter.
    /// </summary>
    public string DisabledParameter { get; set; } = "";

    /// <summary>
    /// Can Use Artifact Renaming?
    /// </summary>
    public bool HasArtifactRenaming { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [show include deleted checkbox].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show include deleted checkbox]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowIncludeDeletedCheckbox { get; set; } = true;
    /// <summary>
    /// Gets or sets a value indicating whether this instance is visible in search.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is visible in search; otherwise, <c>false</c>.
    /// </value>
    public bool VisibleInSearch { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [show delete button].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show delete button]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowDeleteButton { get; set; } = true;

    /// <summary>
    /// Gets or sets the right side button.
    /// </summary>
    /// <value>
    /// The right side button.
    /// </value>
    public string RightSideButton { get; set; }

    /// <summary>
    /// Gets or sets the empty text.
    /// </summary>
    /// <value>
    /// The empty text.
    /// </value>
    public string EmptyText { get; set; }
}
