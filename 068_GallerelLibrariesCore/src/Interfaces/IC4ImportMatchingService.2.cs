namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Validates a parsed C4 import result against the existing Gallerel repository.
/// Checks service (operation) usage via FK and contract usage via value match on Service_Contract.MessageType.
/// </summary>
public interface IC4ImportMatchingService
{
    /// <summary>
    /// Validates the parsed diagram against the Gallerel repository.
    /// Populates <see cref="C4ImportModel.Repository"/> with PreviouslyUsed flags and carries through diagram metadata.
    /// </summary>
    /// <param name="parsedDiagram">The parsed diagram from visualization markdown generation.</param>
    /// <returns>Validation result containing the repository comparison with per-element flags.</returns>
    C4ImportValidationResult Validate(C4ImportModel parsedDiagram);
}
