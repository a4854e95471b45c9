/*
 * Defines the styling of one line series and a subclass that adds its numeric values. Each series
 * is one object whose lower-case property names are its chart keys, split between a style base and
 * a data-carrying subclass.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

namespace Gallerel.Libraries.Models.Generic.Metrics.DataSet
{
    /// <summary>
    /// The styling of one line series; lower-case names are the chart's dataset keys.
    /// </summary>
    public class GraphDataSetLine : IGraphDataSetLine
    {
        /// <summary>
        /// None of these properties has an initializer. Unset ones stay null, zero or false, and
        /// get written that way unless the serializer skips defaults.
        /// </summary>
        public string label { get; set; }
        public string backgroundColor { get; set; }
        public string borderCapStyle { get; set; }
        public string borderColor { get; set; }
        public List<string> borderDash { get; set; }
        public float borderDashOffset { get; set; }
        public string borderJoinStyle { get; set; }
        public int borderWidth { get; set; }
        public bool fill { get; set; }
        public float lineTension { get; set; }
        public string pointBackgroundColor { get; set; }
        public string pointBorderColor { get; set; }
        public int pointBorderWidth { get; set; }
        public int pointHitRadius { get; set; }
        public string pointHoverBackgroundColor { get; set; }
        public string pointHoverBorderColor { get; set; }
        public int pointHoverBorderWidth { get; set; }
        public int pointHoverRadius { get; set; }
        public int pointRadius { get; set; }
    }

    /// <summary>
    /// A line series of decimal values; NaN leaves a gap.
    /// </summary>
    public class LineDoubleDataSet : GraphDataSetLine
    {
        /// <summary>
        /// Only this list separates the subclass from its base. All styling is inherited from
        /// GraphDataSetLine.
        /// </summary>
        public List<double> data { get; set; }
    }
}
