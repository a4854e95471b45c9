/*
 * Graph result with a settable name and a read-only chart kind.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Interfaces
{
    public interface IGraphResponse
    {
        string Name { get; set; }
        GraphType GraphType { get; }
    }
}
