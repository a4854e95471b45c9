using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

namespace Gallerel.Libraries.Models.Generic.Metrics.DataSet
{
    /// <summary>
    /// A bar series of whole numbers.
    /// </summary>
    public class BarLongDataSet : IGraphDataSetBar
    {
        public string label { get; set; }
        public List<long> data { get; set; }
        public string backgroundColor { get; set; }
        public string hoverBackgroundColor { get; set; }
        public string hoverBorderColor { get; set; }
        public string borderColor { get; set; }

        /// <summary>
        /// Takes the pallet's current colour: fill half transparent, border and hover solid.
        /// </summary>
        public void SetColor(ColorPallet colorPallet)
        {
            backgroundColor = colorPallet.GetRGBA(0.5f);
            hoverBackgroundColor = borderColor = hoverBorderColor = colorPallet.GetRGBA();
        }
    }
}
