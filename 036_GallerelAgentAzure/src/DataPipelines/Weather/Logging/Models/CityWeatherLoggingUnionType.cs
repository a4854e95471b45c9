using Newtonsoft.Json;


namespace Gallerel.Agent.Azure.DataPipelines.Weather.Logging.Models;

public class CityWeatherLoggingUnionType
{
    public required string Name { get; set; }
    // Keeping the temperature nullable so it can be null when the monitoring hasn't run, but configuration exists
    public int? Temperature { get; set; } = null;
    public int TemperatureError { get; set; }
    public int TemperatureWarning { get; set; }
    public int IntervalInSeconds { get; set; } // Interval for how often the monitoring data should be collected
    /// <summary>
    /// Taken from the start of the collection pass, not from the moment of the reading.
    /// </summary>
    public required DateTime LogDateTime { get; set; }
    public int LogAgentId { get; set; }
    /// <summary>
    /// The base URL only, and the batch processor appends the endpoint path to it.
    /// </summary>
    public required string LogApiUrl { get; set; }
}
