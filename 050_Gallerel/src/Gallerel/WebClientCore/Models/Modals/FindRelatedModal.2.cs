using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// FindRelatedModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class FindRelatedModal : EditModal
{

    /// <summary>
    /// Gets or sets a value indicating whether [show bp ms].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show bp ms]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowBPMs { get; set; } = true;
}
