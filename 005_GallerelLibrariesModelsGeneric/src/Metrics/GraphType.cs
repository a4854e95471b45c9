/*
 * Chart kinds, used by IGraphResponse.GraphType: line, bar or pie.
 */
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

namespace Gallerel.Libraries.Models.Generic.Metrics;

public enum GraphType
{
    Line,
    Bar,
    Pie
}
