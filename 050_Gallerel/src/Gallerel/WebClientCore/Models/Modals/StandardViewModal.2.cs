using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     StandardViewModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class StandardViewModal : EditModal
{
}
