/*
 * Line data set options on top of the legend label. They cover line colour, dash, join and cap
 * style, width, fill and curve tension, then point colours and sizes for the normal and hovered
 * states. Widths and radii are ints; dash offset and tension are floats.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Metrics.Interfaces
{
    public interface IGraphDataSetLine : IGraphDataSet
    {
        string backgroundColor { get; set; }
        string borderCapStyle { get; set; } // butt|round|square
        string borderColor { get; set; }
        List<string> borderDash { get; set; }
        float borderDashOffset { get; set; }
        string borderJoinStyle { get; set; } // bevel|round|miter
        int borderWidth { get; set; }
        bool fill { get; set; }
        float lineTension { get; set; }

        /// <summary>
        /// Point options, separate from the line's own border settings above.
        /// </summary>
        string pointBackgroundColor { get; set; }
        string pointBorderColor { get; set; }
        int pointBorderWidth { get; set; }
        int pointHitRadius { get; set; }

        /// <summary>
        /// Colours applied while a point is hovered.
        /// </summary>
        string pointHoverBackgroundColor { get; set; }
        string pointHoverBorderColor { get; set; }

        int pointHoverBorderWidth { get; set; }
        int pointHoverRadius { get; set; } // The pixel size of the non-displayed point that reacts to mouse events.
        int pointRadius { get; set; }
    }
}
