using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Bounded-hierarchy projection for C4 diagram graphs. C4 parent boundaries and the collapsed group
    /// hierarchy are DISTINCT relations and must not be conflated (SaveContract 7.1, Scope 7.A.4).
    /// </summary>
    public interface IC4ProjectionService
    {
        /// <summary>Project a graph for the given focal scope, returning nodes, edges, and continuation markers.</summary>
        C4ProjectionResult Project(C4DiagramModel graph, C4ProjectionRequest request);
    }
}
