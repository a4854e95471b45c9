/*
 * Extension methods that style bar and line graph data sets with colors from a ColorPallet built
 * from one GallerelColor. Each method picks three fading factors, lowers them for Gray, and passes
 * them to GetRGBA to get background, border and hover colors, then sets fixed widths and shapes.
 * Both change the data set they receive and return that same object, so calls can be chained.
 */
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal static class DataSetHelper
    {

        internal static GraphDataSetBar SetColor(this GraphDataSetBar dataSet, GallerelColor color)
        {
            float backgroundFaktor = .5f; // Slightly faded
            float borderFaktor = .8f; // Slightly faded
            float hoverFaktor = 1; // Not faded

            // Gray color set is harder to read with faded colors.
            if (color == GallerelColor.Gray)
            {
                // For Gray each factor drops: background from .5 to .3, border from .8 to .5,
                // hover from 1 to .8.
                backgroundFaktor = .3f;
                borderFaktor = .5f;
                hoverFaktor = .8f;
            }

            var colorPallet = new ColorPallet(color);

            dataSet.borderWidth = 2;
            dataSet.backgroundColor = colorPallet.GetRGBA(backgroundFaktor);
            dataSet.borderColor = colorPallet.GetRGBA(borderFaktor);
            dataSet.borderSkipped = false;
            // Hover background and hover border share one factor, so both hover colors are the
            // same.
            dataSet.hoverBackgroundColor = colorPallet.GetRGBA(hoverFaktor);
            dataSet.hoverBorderColor = colorPallet.GetRGBA(hoverFaktor);
            dataSet.hoverBorderWidth = 2;

            return dataSet;
        }

        /// <summary>
        /// Uses the same factor rules as the bar overload, then adds line and point settings.
        /// </summary>
        internal static GraphDataSetLine SetColor(this GraphDataSetLine dataSet, GallerelColor color)
        {
            float backgroundFaktor = .5f; // Slightly faded
            float borderFaktor = .8f; // Slightly faded
            float hoverFaktor = 1; // Not faded

            // Gray color set is harder to read with faded colors.
            if (color == GallerelColor.Gray)
            {
                backgroundFaktor = .3f;
                borderFaktor = .5f;
                hoverFaktor = .8f;
            }

            var colorPallet = new ColorPallet(color);

            dataSet.fill = false;
            dataSet.lineTension = 0;
            dataSet.borderWidth = 2;
            dataSet.backgroundColor = colorPallet.GetRGBA(backgroundFaktor);
            dataSet.borderColor = colorPallet.GetRGBA(borderFaktor);
            dataSet.borderCapStyle = "butt";
            // A new empty list on each call, so styled data sets never share one dash list.
            dataSet.borderDash = new List<string>();
            dataSet.borderDashOffset = 0;
            dataSet.borderJoinStyle = "miter";
            // Point borders reuse the border factor so points match the line, while their fill
            // stays white.
            dataSet.pointBorderColor = colorPallet.GetRGBA(borderFaktor);
            dataSet.pointBackgroundColor = "#fff";
            dataSet.pointBorderWidth = 1;
            dataSet.pointHoverRadius = 2;
            dataSet.pointHoverBackgroundColor = colorPallet.GetRGBA(hoverFaktor);
            dataSet.pointHoverBorderColor = colorPallet.GetRGBA(hoverFaktor);
            dataSet.pointHoverBorderWidth = 2;
            dataSet.pointRadius = 1;
            dataSet.pointHitRadius = 2;

            return dataSet;
        }
    }
}
