/*
 * Checks a parsed C4 import synchronously and returns a validation result.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IC4ImportMatchingService
{
    C4ImportValidationResult Validate(C4ImportModel parsedDiagram);
}
