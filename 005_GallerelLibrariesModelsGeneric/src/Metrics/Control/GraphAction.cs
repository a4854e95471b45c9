using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;

namespace Gallerel.Libraries.Models.Generic.Metrics.Control
{
    /// <summary>
    /// A graph request: the graph type, its options and the resources it covers.
    /// </summary>
    public class GraphAction
    {
        public GraphType GraphType { get; set; }
        public GraphOptions Options { get; set; }
        public List<ControlResource> Resources { get; set; }
    }

    public class GraphOptions
    {
        public string Name { get; set; }
        public string TimeRange { get; set; }
    }
}
