/*
 * Applies a fixed line-chart style to a LineDoubleDataSet. SetColor writes the line and point
 * settings onto the given dataset and returns that same instance, so calls can be chained. Its
 * colors come from a ColorPallet for the chosen DefaultColor at three opacity levels, and
 * SetCPUColor simply forwards to SetColor.
 */
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    internal static class DataSetHelper
    {
        internal static LineDoubleDataSet SetColor(this LineDoubleDataSet dataSet, DefaultColor color)
        {
            // Default opacities are 0.5 for the background, 0.8 for the border and point border,
            // and 1 for hover.
            float transparent = 0.5f;
            float border = 0.8f;
            float hover = 1;

            ColorPallet colorPallet = new(color);

            if (color == DefaultColor.Black)
            {
                // Black uses lower opacities of 0.3, 0.5 and 0.8.
                transparent = 0.3f;
                border = 0.5f;
                hover = 0.8f;
            }

            dataSet.fill = false;
            dataSet.lineTension = 0;
            dataSet.borderWidth = 2;

            dataSet.backgroundColor = colorPallet.GetRGBA(transparent);
            dataSet.borderColor = colorPallet.GetRGBA(border);
            dataSet.borderCapStyle = "butt";

            dataSet.borderDash = [];

            dataSet.borderDashOffset = 0;

            dataSet.borderJoinStyle = "miter";

            dataSet.pointBorderColor = colorPallet.GetRGBA(border);

            // Point fill is fixed white whatever color is chosen.
            dataSet.pointBackgroundColor = "#fff";

            dataSet.pointBorderWidth = 1;

            dataSet.pointHoverRadius = 2;

            dataSet.pointHoverBackgroundColor = colorPallet.GetRGBA(hover);

            dataSet.pointHoverBorderColor = colorPallet.GetRGBA(hover);

            dataSet.pointHoverBorderWidth = 2;

            dataSet.pointRadius = 1;

            dataSet.pointHitRadius = 2;

            return dataSet;
        }
        internal static LineDoubleDataSet SetCPUColor(LineDoubleDataSet dataSet, DefaultColor color)
        {
            return dataSet.SetColor(color);
        }
    }
}
