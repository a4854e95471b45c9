/*
 * A bar chart response over text labels. GraphType is fixed to Bar, and Options carries only the
 * axes. Labels and Datasets start as empty lists, so items can be added without null checks.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options;

namespace Gallerel.Libraries.Models.Generic.Metrics.Response
{
    /// <summary>
    /// A bar chart over text labels.
    /// </summary>
    public class GraphBarResponse : IGraphResponse
    {
        public string Name { get; set; }
        public GraphType GraphType => GraphType.Bar;
        public ScalesOptions Options { get; set; }
        public List<string> Labels { get; set; } = [];
        public List<GraphDataSetBar> Datasets { get; set; } = [];
    }
}
