namespace Gallerel.Agent.WebServices.Models.Metrics;

/// <summary>
/// A response-time sample; NaN marks a slot without samples, which the chart shows as a gap.
/// </summary>
public class ResponseTimeStatistic : IStatistic
{
    public ResponseTimeStatistic()
    {
    }

    /// <summary>
    /// Stamps the sample with the current UTC time.
    /// </summary>
    public ResponseTimeStatistic(double milliseconds)
    {
        LogDateTime = DateTime.UtcNow;
        Milliseconds = milliseconds;
    }

    public DateTime LogDateTime { get; set; }

    public double Milliseconds { get; set; }
}

/// <summary>
/// Content of the metrics file: the saved response-time windows of every enabled web service.
/// </summary>
public class MetricsModel
{
    public List<MetricsInFile> Metrics { get; set; } = [];
}

/// <summary>
/// One web service's saved windows, matched to the service by Name and Uri.
/// </summary>
public class MetricsInFile
{
    public string? Name { get; set; }

    public string? Uri { get; set; }

    public ResponseTimeMetricsInFile? ResponseTime { get; set; }
}

public class ResponseTimeMetricsInFile
{
    public ResponseTimeMetricsInFile()
    {
    }

    public ResponseTimeMetricsInFile(ValueMetrics metrics)
    {
        LastUpdated = metrics.LastUpdated;
        PastHour = metrics.PastHour.GetData().Cast<ResponseTimeStatistic>().ToList();
        PastDay = metrics.PastDay.GetData().Cast<ResponseTimeStatistic>().ToList();
        PastWeek = metrics.PastWeek.GetData().Cast<ResponseTimeStatistic>().ToList();
    }

    public DateTime LastUpdated { get; set; }

    public List<ResponseTimeStatistic> PastHour { get; set; } = [];

    public List<ResponseTimeStatistic> PastDay { get; set; } = [];

    public List<ResponseTimeStatistic> PastWeek { get; set; } = [];
}
