using Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models;

public class CityWeatherMonitoringUnionType
{
    public required string Name { get; set; }
    /// <summary>
    /// Marks this configuration for removal rather than holding a reading; the flag's default is
    /// false.
    /// </summary>
    public bool Delete { get; set; } = false;
    public bool InitialCollectionComplete { get; set; } = false;
    // Keeping the temperature nullable so it can be null when the monitoring hasn't run, but configuration exists
    public int? Temperature { get; set; } = null;
    /// <summary>
    /// Compared as a strict upper bound, so a reading equal to the threshold does not count as
    /// exceeding it.
    /// </summary>
    public int TemperatureError { get; set; }
    public int TemperatureWarning { get; set; }
    public int IntervalInSeconds { get; set; } // Interval for how often the monitoring data should be collected
}
