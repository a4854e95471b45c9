/*
 * Turns response-time samples into a styled chart line dataset. ConvertFreeToLineIntDataSet builds
 * the labelled value list. DataSetHelper.SetColor then sets every styling property from the one
 * RGB triple that GetColor picks, changing only the alpha from property to property. SetCPUColor
 * only forwards to SetColor. Both setters change the instance they are given and return that same
 * instance.
 */
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.Models.Data;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using System.Collections.Generic;
using ResponseTimeStatistic = Gallerel.MonitoringAgent.WebServices.Models.Data.ResponseTimeStatistic;

namespace Gallerel.MonitoringAgent.WebServices.Helpers
{
    internal class DataSetHelper
    {

        /// <summary>
        /// Set CPU Colors- Gaph
        /// </summary>
        internal static LineDoubleDataSet SetCPUColor(LineDoubleDataSet dataSet, DefaultColors color)
        {

            dataSet = SetColor(dataSet, color);

            return dataSet;
        }

        private static string GetColor(DefaultColors color)
        {
            // Values outside the six named cases fall back to black.
            string c = "0,0,0";
            switch (color)
            {
                case DefaultColors.Blue:
                    c = "0,130,202";
                    break;
                case DefaultColors.Gray:
                    c = "127,127,127";
                    break;
                case DefaultColors.Red:
                    c = "220,0,0";
                    break;
                case DefaultColors.Yellow:
                    c = "230,198,1";
                    break;
                case DefaultColors.Green:
                    c = "81,163,127";
                    break;
                case DefaultColors.LightGray:
                    c = "190,190,190";
                    break;
            }
            return c;
        }

        internal static LineDoubleDataSet SetColor(LineDoubleDataSet dataSet, DefaultColors color)
        {
            // These are parts of the later rgba strings: d is the RGB triple, o the background
            // alpha, t the border and point-border alpha, and n the hover alpha.
            string d = "0,0,0";
            string o = "0.5";
            string t = "0.8";
            string n = "1";

            d = GetColor(color);

            // Only LightGray changes an alpha, raising the background from 0.5 to 0.8.
            switch (color)
            {
                case DefaultColors.LightGray:
                    o = "0.8";
                    break;
            }

            dataSet.fill = false;
            dataSet.lineTension = 0f;
            dataSet.borderWidth = 2;
            // Example: Blue gives backgroundColor "rgba(0,130,202,0.5)" and borderColor
            // "rgba(0,130,202,0.8)".
            dataSet.backgroundColor = "rgba(" + d + "," + o + ")";
            dataSet.borderColor = "rgba(" + d + "," + t + ")";
            dataSet.borderCapStyle = "butt";
            dataSet.borderDash = new List<string>();
            dataSet.borderDashOffset = 0.0f;
            dataSet.borderJoinStyle = "miter";
            dataSet.pointBorderColor = "rgba(" + d + "," + t + ")";
            dataSet.pointBackgroundColor = "#fff";
            dataSet.pointBorderWidth = 1;
            dataSet.pointHoverRadius = 2;
            dataSet.pointHoverBackgroundColor = "rgba(" + d + "," + n + ")";
            dataSet.pointHoverBorderColor = "rgba(" + d + "," + n + ")";
            dataSet.pointHoverBorderWidth = 2;
            dataSet.pointRadius = 1;
            dataSet.pointHitRadius = 2;

            return dataSet;
        }
    }
    internal class WebServicesHelper
    {

        /// <summary>
        /// Adds one value per history entry, in history order, so each position matches its sample.
        /// Every entry must be a ResponseTimeStatistic, or the foreach cast throws.
        /// </summary>
        internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history)
        {
            LineDoubleDataSet chartdataSet = new LineDoubleDataSet();
            chartdataSet.label = "Response time (ms)";
            chartdataSet.data = new System.Collections.Generic.List<double>();
            foreach (ResponseTimeStatistic stat in history)
            {
                // A non-negative reading is rounded to two decimals, so 123.456 becomes 123.46. A
                // NaN or negative reading falls to the else branch and is stored as NaN, which
                // keeps its position in the list.
                if (stat.Milliseconds != double.NaN && stat.Milliseconds >= 0)
                {
                    chartdataSet.data.Add(System.Math.Round(stat.Milliseconds, 2));
                }
                else
                {
                    chartdataSet.data.Add(double.NaN);
                }
            }

            return chartdataSet;
        }
    }
}
