/*
 * Turns a named palette color into the RGB and rgba strings used to style a line chart dataset.
 * GetColor maps the color to an "r,g,b" triplet. SetColor appends an opacity to that triplet for
 * each part of the line, then writes those colors and fixed line, point and hover settings onto
 * the dataset it is given.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
    /// <summary>
    /// Helper class for dataset and charts.
    /// </summary>
    internal class DataSetHelper
    {
        /// <summary>
        /// Returns the bare triplet without the rgba wrapper so the caller can add its own opacity;
        /// any value not matched below falls back to black "0,0,0".
        /// </summary>
        private static string GetColor(DefaultColors color)
        {
            var graphColor = "0,0,0";
            if (color == DefaultColors.Blue) { graphColor = "0,130,202"; }
            else if (color == DefaultColors.Gray) { graphColor = "127,127,127"; }
            else if (color == DefaultColors.Red) { graphColor = "220,0,0"; }
            else if (color == DefaultColors.Yellow) { graphColor = "230,198,1"; }
            else if (color == DefaultColors.Green) { graphColor = "81,163,127"; }
            else if (color == DefaultColors.LightGray) { graphColor = "190,190,190"; }
            return graphColor;
        }

        /// <summary>
        /// Sets the color on the current line.
        /// </summary>
        /// <param name="dataSet">The data set to apply options to.</param>
        /// <param name="color">The defined color.</param>
        /// <returns>Applied dataset.</returns>
        internal static LineDoubleDataSet SetColor(LineDoubleDataSet dataSet, DefaultColors color)
        {
            var graphColor = "0,0,0";
            var lowAlpha = "0.5";
            var middAlpha = "0.8";
            var largeAlpha = "1";

            graphColor = GetColor(color);

            // LightGray gets lower opacities at each level (0.3, 0.5 and 0.8 instead of 0.5, 0.8
            // and 1), so it draws fainter than the other colors.
            if (color == DefaultColors.LightGray)
            {
                lowAlpha = "0.3";
                middAlpha = "0.5";
                largeAlpha = "0.8";
            }

            // The passed dataset is changed in place and the same instance is returned, so any
            // earlier settings on it for these properties are overwritten.
            dataSet.fill = false;
            dataSet.lineTension = 0.0F;
            dataSet.borderWidth = 2;
            // The background uses the lowest opacity, the borders the middle one and hover the
            // full one; for Blue the background becomes "rgba(0,130,202,0.5)".
            dataSet.backgroundColor = "rgba(" + graphColor + "," + lowAlpha + ")";
            dataSet.borderColor = "rgba(" + graphColor + "," + middAlpha + ")";
            dataSet.borderCapStyle = "butt";
            dataSet.borderDash = new List<string>();
            dataSet.borderDashOffset = 0.0F;
            dataSet.borderJoinStyle = "miter";
            dataSet.pointBorderColor = "rgba(" + graphColor + "," + middAlpha + ")";
            dataSet.pointBackgroundColor = "#fff";
            dataSet.pointBorderWidth = 1;
            dataSet.pointHoverRadius = 2;
            dataSet.pointHoverBackgroundColor = "rgba(" + graphColor + "," + largeAlpha + ")";
            dataSet.pointHoverBorderColor = "rgba(" + graphColor + "," + largeAlpha + ")";
            dataSet.pointHoverBorderWidth = 2;
            dataSet.pointRadius = 1;
            dataSet.pointHitRadius = 2;

            return dataSet;
        }
    }
}
