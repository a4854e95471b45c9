using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options;

namespace Gallerel.Libraries.Models.Generic.Metrics.Response
{
    /// <summary>
    /// A bar chart over time: one label per time bucket, one data set per series.
    /// </summary>
    public class GraphBarDateTimeResponse : IGraphResponse
    {
        public string Name { get; set; }
        public GraphType GraphType => GraphType.Bar;
        public ScalesResponsiveTooltipsOptions Options { get; set; }
        public List<DateTime> Labels { get; set; } = [];
        public List<BarLongDataSet> Datasets { get; set; } = [];

        public void AddLabel(DateTime label) => Labels.Add(label);
    }
}
