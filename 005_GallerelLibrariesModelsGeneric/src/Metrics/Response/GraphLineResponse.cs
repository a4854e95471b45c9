using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options;

namespace Gallerel.Libraries.Models.Generic.Metrics.Response
{
    /// <summary>
    /// A line chart over time: one label per point (Unix time in milliseconds), one data set per series.
    /// </summary>
    public class GraphLineResponse : IGraphResponse
    {
        public string Name { get; set; }
        public GraphType GraphType => GraphType.Line;
        public ScalesResponsiveTooltipsOptions Options { get; set; }
        public List<double> Labels { get; set; } = [];
        public List<IGraphDataSetLine> Datasets { get; set; } = [];
    }
}
