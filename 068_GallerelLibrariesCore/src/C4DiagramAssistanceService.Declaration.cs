using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Computes read-only C4 design-modelling assistance suggestions for a diagram workspace.
/// </summary>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
}
