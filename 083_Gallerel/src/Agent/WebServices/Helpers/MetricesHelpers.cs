using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;

namespace Gallerel.Agent.WebServices.Helpers;

/// <summary>
/// Turns response-time metrics into line chart data for the /Graph route.
/// </summary>
public class MetricesHelpers
{
    /// <summary>
    /// Chart options with a time x-axis whose unit follows the requested range.
    /// </summary>
    public object GetTimeScale(GraphAction graphAction)
    {
        var unit = graphAction.Options?.TimeRange switch
        {
            "past day" => "hour",
            "past week" => "day",
            _ => "minute"
        };

        return new
        {
            scales = new
            {
                xAxes = new[] { new { type = "time", time = new { unit } } },
                yAxes = new[] { new { scaleLabel = new { display = true, labelString = "Milliseconds" } } }
            }
        };
    }

    /// <summary>
    /// The window for the requested range: the last 15 minute slots, the past hour, day or week.
    /// Any other range, such as "last", gives null.
    /// </summary>
    public List<IStatistic>? GetMetrics(GraphAction graphAction, ValueMetrics valueMetrics)
    {
        return graphAction.Options?.TimeRange switch
        {
            "past 15 min" => valueMetrics.PastHour.GetData().TakeLast(15).ToList(),
            "past hour" => valueMetrics.PastHour.GetData(),
            "past day" => valueMetrics.PastDay.GetData(),
            "past week" => valueMetrics.PastWeek.GetData(),
            _ => null
        };
    }

    /// <summary>
    /// Milliseconds since 1970, taking the (UTC) log time.
    /// </summary>
    public double GetUnixTime(IStatistic statistic)
        => new DateTimeOffset(DateTime.SpecifyKind(statistic.LogDateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

    public LineDoubleDataSet ConvertFreeToLineIntDataSet(List<IStatistic> statistics)
        => new()
        {
            label = "Response time (ms)",
            data = [.. statistics.Select(s => s is ResponseTimeStatistic r ? r.Milliseconds : double.NaN)]
        };

    /// <summary>
    /// An unfilled straight line in the given color; returns the same data set.
    /// </summary>
    public LineDoubleDataSet SetColor(LineDoubleDataSet dataSet, DefaultColors color)
    {
        var pallet = new ColorPallet(color switch
        {
            DefaultColors.Blue => DefaultColor.IM_Blue,
            DefaultColors.Gray => DefaultColor.IM_Gray,
            DefaultColors.LightGray => DefaultColor.IM_LightGray,
            DefaultColors.Green => DefaultColor.IM_Green,
            DefaultColors.Yellow => DefaultColor.IM_Yellow,
            _ => DefaultColor.IM_Red
        });

        dataSet.fill = false;
        dataSet.lineTension = 0;
        dataSet.borderWidth = 2;
        dataSet.backgroundColor = pallet.GetRGBA(0.5f);
        dataSet.borderColor = pallet.GetRGBA(0.8f);
        dataSet.pointBorderColor = pallet.GetRGBA(0.8f);
        dataSet.pointBackgroundColor = "#fff";
        dataSet.pointRadius = 1;

        return dataSet;
    }
}
