namespace Gallerel.Agent.WebServices.Services.Helpers;

public static class Constants
{
    /// <summary>
    /// The response-time metrics file, under the content root.
    /// </summary>
    public const string MetricFileName = "metric.json";
}
