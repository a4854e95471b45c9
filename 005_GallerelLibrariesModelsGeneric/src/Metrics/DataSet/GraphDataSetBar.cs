using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

namespace Gallerel.Libraries.Models.Generic.Metrics.DataSet
{
    /// <summary>
    /// The styling of one bar series; lower-case names are the chart's dataset keys.
    /// </summary>
    public class GraphDataSetBar : IGraphDataSetBar
    {
        public string label { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public int borderWidth { get; set; }
        public bool borderSkipped { get; set; }
        public string hoverBackgroundColor { get; set; }
        public string hoverBorderColor { get; set; }
        public int hoverBorderWidth { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Generic.Metrics.DataSet
{
    /// <summary>
    /// A bar series of whole numbers.
    /// </summary>
    public class BarIntDataSet : GraphDataSetBar
    {
        public List<int> data { get; set; }
    }
}
