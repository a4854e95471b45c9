using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
///     Edit Card for Resource objects
/// </summary>
/// <seealso cref="StandardEditCard" />
public class ResourceEditCard : StandardEditCard
{
    /// <summary>
    /// Warn on Missing Monitor View?
    /// </summary>
    /// <value>
    ///   <c>true</c> if [warn on missing monitor view]; otherwise, <c>false</c>.
    /// </value>
    public bool WarnOnMissingMonitorView { get; set; }
}
