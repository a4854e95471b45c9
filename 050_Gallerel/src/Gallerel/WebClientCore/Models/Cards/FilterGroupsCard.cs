using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
///     FilterGroupsCard
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Cards.Contracts.EditCard" />
public class FilterGroupsCard : EditCard
{

    /// <summary>
    /// Gets or sets a value indicating whether this instance is restriction.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is restriction; otherwise, <c>false</c>.
    /// </value>
    public bool IsRestriction { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is post group.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is post group; otherwise, <c>false</c>.
    /// </value>
    public bool IsPostGroup { get; set; }
}
