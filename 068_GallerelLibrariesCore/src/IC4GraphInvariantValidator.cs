using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Validates fail-closed graph invariants for C4Workspace diagram graphs (SaveContract 7.1/7.3/7.8,
    /// Scope.md section 7 rules 2, 3, 6, 7, 8, 9, 10, 14, 15, 17, 18). C4 parent boundaries and the
    /// collapsed group hierarchy are DISTINCT relations and must not be conflated (section 7.A.2).
    /// </summary>
    public interface IC4GraphInvariantValidator
    {
        /// <summary>
        /// Never returns null; a null diagram gives a single invalid result.
        /// </summary>
        C4GraphInvariantResult Validate(C4DiagramModel diagram);
    }
}
